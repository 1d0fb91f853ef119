/*
 * Pairs an mp3's storage path with its ID3 tag for library scanning.
 */
using System;
using Id3;

namespace WPPlayer
{
    public class MP3FileInfo
    {
        public Id3Tag Tag;
        public TimeSpan Duration;
        public String File;
    }
}
