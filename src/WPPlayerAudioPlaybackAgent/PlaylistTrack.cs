/*
 * Holds one playlist entry as string properties filled by XML deserialization, and turns it into
 * the AudioTrack the background player plays.
 */
using System;
using System.Linq;

using Microsoft.Phone.BackgroundAudio;

namespace WPPlayerAudioPlaybackAgent
{
    public class PlaylistTrack
    {
        public string Source { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Index { get; set; }
        public string AlbumArt { get; set; }

        public string EndIndex { get; set; }
        public string Duration { get; set; }
        public bool FromCue { get; set; }

        public EnabledPlayerControls PlayerControls { get; set; }

        public AudioTrack ToAudioTrack()
        {
            // A null AlbumArt gives a track with no album image; otherwise the art path, like
            // Source, is read as a relative URI.
            Uri albumimage = AlbumArt != null ? new Uri(this.AlbumArt, UriKind.Relative) : null;
            // Index becomes the track's Tag, which OnPlayStateChanged reads as a start offset in
            // milliseconds.
            return new AudioTrack(new Uri(this.Source, UriKind.Relative), this.Title, this.Artist, this.Album, albumimage, this.Index, EnabledPlayerControls.FastForward | EnabledPlayerControls.Pause | EnabledPlayerControls.Rewind | EnabledPlayerControls.SkipNext | EnabledPlayerControls.SkipPrevious);
        }
    }
}
