using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
using WPPlayer;
using WPPlayerAudioPlaybackAgent;
using Xunit;

// The tests share the app's isolated storage and settings, as the phone's app and agent do.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WPPlayer.Tests
{
    /// <summary>Plays the phone's part for the tests: the store, what syncing leaves in it, and waits.</summary>
    static class Phone
    {
        /// <summary>An empty store with the phone's shared folder, and no library settings.</summary>
        public static void NewStore()
        {
            using (var old = IsolatedStorageFile.GetUserStoreForApplication())
                old.Remove();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                store.CreateDirectory("shared");
            foreach (string setting in new[] { "checkSum", "shuffle", "repeat" })
                AppSettings.RemoveSetting(setting);
        }

        public static void Put(string path, byte[] data)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = store.CreateFile(path))
                    stream.Write(data, 0, data.Length);
            }
        }

        public static bool Exists(string path)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.FileExists(path);
        }

        /// <summary>Silent MPEG-1 layer III frames (32 kbit/s, 48 kHz, 24 ms each), tagged when a title is given.</summary>
        public static byte[] Mp3(double seconds, string title = null, string artist = null, byte[] jpeg = null)
        {
            byte[] frame = new byte[96];
            frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x14; frame[3] = 0xC0;
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp3");
            File.WriteAllBytes(path, Enumerable.Repeat(frame, (int)Math.Round(seconds / 0.024)).SelectMany(f => f).ToArray());
            if (title != null)
            {
                using (var file = TagLib.File.Create(path))
                {
                    file.Tag.Title = title;
                    file.Tag.Performers = artist == null ? new string[0] : new[] { artist };
                    if (jpeg != null)
                        file.Tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture(new TagLib.ByteVector(jpeg)) { MimeType = "image/jpeg" } };
                    file.Save();
                }
            }
            byte[] data = File.ReadAllBytes(path);
            File.Delete(path);
            return data;
        }

        public static byte[] Jpeg(int width, int height)
        {
            var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(new byte[width * height * 3], width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, 90);
            return stream.ToArray();
        }

        /// <summary>
        /// Three albums: "Album A" with two tagged tracks, the first carrying a JPEG; "Loose" with an
        /// untagged My_Song.mp3; "Live", a 6 s mp3 split by a cue sheet into three 2 s tracks, the
        /// third one's performer in code page 1251.
        /// </summary>
        public static void SyncAlbums()
        {
            NewStore();
            Put("Album A/a.mp3", Mp3(1.5, "Alpha", "Artist A", Jpeg(4, 3)));
            Put("Album A/b.mp3", Mp3(1.5, "Beta", "Artist B"));
            Put("Loose/My_Song.mp3", Mp3(1.5));
            Put("Live/live.mp3", Mp3(6));
            var cue = new List<byte>(Encoding.ASCII.GetBytes(
                "REM GENRE Rock\r\nPERFORMER \"Sheet Artist\"\r\nTITLE \"Live Album\"\r\nFILE \"live.mp3\" MP3\r\n" +
                "  TRACK 01 AUDIO\r\n    TITLE \"One\"\r\n    PERFORMER \"Band\"\r\n    INDEX 01 00:00:00\r\n" +
                "  TRACK 02 AUDIO\r\n    TITLE \"Two\"\r\n    INDEX 00 00:01:00\r\n    INDEX 01 00:02:00\r\n" +
                "  track 03 audio\r\n    title Three\r\n    performer \""));
            cue.AddRange(new byte[] { 0xC3, 0xF0, 0xF3, 0xEF, 0xEF, 0xE0 });
            cue.AddRange(Encoding.ASCII.GetBytes("\"\r\n    index 01 00:04:00\r\n"));
            Put("Live/live.cue", cue.ToArray());
        }

        /// <summary>Runs Init and waits for Ready; the states it raised are returned.</summary>
        public static List<LoadingLibraryStates> Init(LocalMediaLibrary library)
        {
            var states = new List<LoadingLibraryStates>();
            var ready = new ManualResetEventSlim();
            library.Loading += (s, e) =>
            {
                states.Add(e.State);
                if (e.State == LoadingLibraryStates.Ready)
                    ready.Set();
            };
            library.Init();
            Assert.True(ready.Wait(TimeSpan.FromSeconds(20)));
            return states;
        }

        public static PlaylistXML Library()
        {
            SyncAlbums();
            var library = new LocalMediaLibrary();
            Init(library);
            return library.Playlist;
        }

        public static PlaylistTrack Track(this PlaylistXML playlist, string title)
        {
            return playlist.Tracks.Single(t => t.Title == title);
        }

        public static void WaitFor(Func<bool> condition, double seconds = 5)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
