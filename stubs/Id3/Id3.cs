// Stand-in for the ID3 library that LocalMediaLibrary uses (not served): an mp3 stream's tag and
// play length, read through TagLibSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Id3
{
    public enum Mp3Permissions
    {
        Read
    }

    public enum Id3TagFamily
    {
        Version2x,
        Version1x
    }

    public class Mp3Stream : IDisposable
    {
        private readonly TagLib.File _file;

        /// <summary>Reads the stream, which stays open, as an mp3.</summary>
        public Mp3Stream(Stream stream, Mp3Permissions permissions)
        {
            _file = TagLib.File.Create(new Stubs.StreamFileAbstraction(stream), "taglib/mp3", TagLib.ReadStyle.Average);
            Audio = new Mp3Audio(_file.Properties.Duration);
        }

        public Mp3Audio Audio { get; }

        /// <summary>The file's tag of that family, or null when it has none.</summary>
        public Id3Tag GetTag(Id3TagFamily family)
        {
            TagLib.Tag tag = _file.GetTag(family == Id3TagFamily.Version1x ? TagLib.TagTypes.Id3v1 : TagLib.TagTypes.Id3v2, false);
            return tag == null ? null : new Id3Tag(tag);
        }

        public void Dispose()
        {
            _file.Dispose();
        }
    }

    public class Mp3Audio
    {
        public Mp3Audio(TimeSpan duration)
        {
            Duration = duration;
        }

        public TimeSpan Duration { get; }
    }

    public class Id3Tag
    {
        internal Id3Tag(TagLib.Tag tag)
        {
            Title = tag.Title;
            Artists = tag.JoinedPerformers;
            Pictures = tag.Pictures.Select(p => new Id3Picture(p.Data.Data, p.MimeType)).ToList();
        }

        public string Title { get; }
        public string Artists { get; }
        public List<Id3Picture> Pictures { get; }
    }

    public class Id3Picture
    {
        private readonly string _mimeType;

        internal Id3Picture(byte[] pictureData, string mimeType)
        {
            PictureData = pictureData;
            _mimeType = mimeType ?? "";
        }

        public byte[] PictureData { get; }

        /// <summary>The file extension for the picture's type, without the dot: "jpg" for image/jpeg.</summary>
        public string GetExtension()
        {
            string type = _mimeType.Substring(_mimeType.IndexOf('/') + 1).ToLowerInvariant();
            return type == "jpeg" ? "jpg" : type;
        }
    }
}
