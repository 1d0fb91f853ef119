using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;

namespace WPPlayer.Utils
{
    /// <summary>
    /// A cue sheet read from isolated storage, one char per byte, so that the caller maps the
    /// sheet's code page as it does for tags. TITLE and PERFORMER before the first TRACK belong to
    /// the sheet and are not kept; REM and other keywords are skipped.
    /// </summary>
    public class CueSheet
    {
        private AudioFile m_File;
        private Track[] m_Tracks;

        public CueSheet(string cuefilename)
        {
            byte[] data;
            using (var context = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = context.OpenFile(cuefilename, FileMode.Open, FileAccess.Read))
                {
                    data = new byte[stream.Length];
                    stream.ReadExactly(data);
                }
            }

            var tracks = new List<Track>();
            Track track = null;
            foreach (string line in Encoding.Latin1.GetString(data).Split('\n'))
            {
                string rest;
                string keyword = ReadField(line.Trim(), out rest).ToUpper();
                switch (keyword)
                {
                    case "FILE":
                        string filename = ReadField(rest, out rest);
                        m_File = new AudioFile(filename, rest);
                        break;
                    case "TRACK":
                        track = new Track();
                        tracks.Add(track);
                        break;
                    case "TITLE":
                        if (track != null) track.Title = ReadField(rest, out rest);
                        break;
                    case "PERFORMER":
                        if (track != null) track.Performer = ReadField(rest, out rest);
                        break;
                    case "INDEX":
                        if (track != null)
                        {
                            // INDEX nn mm:ss:ff
                            int number = Convert.ToInt32(ReadField(rest, out rest));
                            string[] time = ReadField(rest, out rest).Split(':');
                            track.AddIndex(new Index(number, Convert.ToInt32(time[0]), Convert.ToInt32(time[1]), Convert.ToInt32(time[2])));
                        }
                        break;
                }
            }
            m_Tracks = tracks.ToArray();
        }

        /// <summary>The audio file's name, as the FILE line gives it.</summary>
        public string OriginalFile
        {
            get { return m_File.Filename; }
        }

        public Track[] Tracks
        {
            get { return m_Tracks; }
        }

        /// <summary>
        /// Takes the first field of the text, quoted or not, and gives back in rest what follows
        /// it, trimmed.
        /// </summary>
        private static string ReadField(string text, out string rest)
        {
            int end;
            string field;
            if (text.StartsWith("\""))
            {
                end = text.IndexOf('"', 1);
                if (end < 0) end = text.Length;
                field = text.Substring(1, end - 1);
                end++;
            }
            else
            {
                end = text.IndexOfAny(new[] { ' ', '\t' });
                if (end < 0) end = text.Length;
                field = text.Substring(0, end);
            }
            rest = end < text.Length ? text.Substring(end).Trim() : "";
            return field;
        }
    }

    /// <summary>
    /// One TRACK of a cue sheet. Title and Performer are empty, not null, when the sheet gives none.
    /// </summary>
    public class Track
    {
        private string m_Title = "";
        private string m_Performer = "";
        private Index[] m_Indices = new Index[0];

        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        public string Performer
        {
            get { return m_Performer; }
            set { m_Performer = value; }
        }

        public Index[] Indices
        {
            get { return m_Indices; }
        }

        internal void AddIndex(Index index)
        {
            Array.Resize(ref m_Indices, m_Indices.Length + 1);
            m_Indices[m_Indices.Length - 1] = index;
        }
    }
}
