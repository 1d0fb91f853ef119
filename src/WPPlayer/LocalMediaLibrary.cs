/*
 * Builds a playlist of the audio files kept in the app's isolated storage and caches it between
 * runs. Init hashes the list of file paths and compares it with the hash kept in app settings: on
 * a match it loads the saved XML playlist, otherwise a background thread rescans, saves a new
 * playlist and stores the new hash. A rescan reads ID3 tags of .mp3 files, writes embedded
 * pictures into folders without a cover image, expands .cue sheets into one entry per track with
 * start and end offsets, then adds the remaining mp3 files. Progress goes out through the Loading
 * event. Cover helpers return bitmaps or watermarked JPEGs written under "shared", which the
 * constructor clears of .jpg files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Id3;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Resources;
using WPPlayerAudioPlaybackAgent;
using WPPlayer.Utils;
using XMLUtils;
using System.Text;
using System.Security.Cryptography;

namespace WPPlayer
{
    public class LocalMediaLibrary
    {
        /// <summary>
        /// Raised with Loading, then either Update or Ready; after Update, Ready comes from the
        /// worker thread, so UI handlers must marshal back themselves.
        /// </summary>
        public event LoadingLibraryEventHandler Loading;

        /// <summary>
        /// Hash of the file list at the last finished rescan, persisted under "checkSum"; when
        /// nothing is stored it reads "empty", which can never equal a 44-character Base64 SHA-256,
        /// so the first Init always rescans.
        /// </summary>
        private string _checkSum
        {
            get
            {
                string value;
                return AppSettings.TryGetSetting<string>("checkSum", out value) ? value : "empty";
            }

            set
            {
                AppSettings.StoreSetting<string>("checkSum", value);
            }
        }

        private string _playlistFileName = "localplaylist.xml";

        public PlaylistXML Playlist;

        public PlaylistTrack trackItem;

        /// <summary>
        /// Matched case-sensitively against Path.GetExtension, so a file ending in ".MP3" is not
        /// picked up.
        /// </summary>
        private List<string> _supportMedia = new List<string>(new string[] { ".mp3" });

        /// <summary>
        /// Any file with one of these extensions in a folder can become that folder's cover;
        /// GetAlbumCover takes the first one found.
        /// </summary>
        private List<string> _supportMediaIcons = new List<string>(new string[] { ".jpg", ".png", ".jpeg" });

        /// <summary>
        /// Deletes every .jpg directly under "shared", the folder GetCompressedWatermarkCover
        /// writes to; GetFileNames returns bare names, hence the "/shared/" prefix on delete.
        /// </summary>
        public LocalMediaLibrary()
        {
            using (var context = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var names = context.GetFileNames("shared/*.jpg");
                foreach (string name in names)
                {
                    context.DeleteFile("/shared/" + name);
                }
            }
        }

        /// <summary>
        /// With forceUpdate the hash comparison is skipped; on the rescan path the method returns
        /// at once and Playlist keeps its previous value (null on first use) until Ready is raised.
        /// </summary>
        public void Init(bool forceUpdate = false)
        {
            OnLoadingProgress(new LoadingLibraryEventArgs(LoadingLibraryStates.Loading));
            var checkSum = GetCheckSum();
            // Any added, removed or renamed file in a scanned folder changes the hash and triggers
            // a full rebuild.
            if (_checkSum != checkSum || forceUpdate)
            {
                OnLoadingProgress(new LoadingLibraryEventArgs(LoadingLibraryStates.Update));
                new Thread(() => UpdateLibrary()).Start();
                return;
            }
            Playlist = LoadPlaylist();
            OnLoadingProgress(new LoadingLibraryEventArgs(LoadingLibraryStates.Ready));
        }


        /// <summary>
        /// Invokes handlers synchronously on whichever thread calls it.
        /// </summary>
        protected virtual void OnLoadingProgress(LoadingLibraryEventArgs e)
        {
            if (Loading != null)
                Loading(this, e);
        }

        /// <summary>
        /// The hash is stored only after the playlist is saved, so if the scan or save throws, the
        /// old hash stays and the next Init rebuilds again.
        /// </summary>
        private void UpdateLibrary()
        {
            var playlist = CreatePlaylist();
            playlist.Save(_playlistFileName);
            Playlist = playlist;
            // Recomputed rather than reusing the value from Init because CreatePlaylist writes
            // extracted pictures into the scanned folders, which changes the file list; storing
            // the earlier hash would force another rebuild next time.
            _checkSum = GetCheckSum();
            OnLoadingProgress(new LoadingLibraryEventArgs(LoadingLibraryStates.Ready));
        }

        private PlaylistXML LoadPlaylist()
        {
            return PlaylistXML.Load(_playlistFileName);
        }

        /// <summary>
        /// Works in passes over the file list: read tags of every mp3, write embedded pictures
        /// where a folder has no cover, expand each .cue into tracks, then add mp3 files not
        /// claimed by a cue. GetFileList is lazy, so each foreach over files re-enumerates storage.
        /// </summary>
        private PlaylistXML CreatePlaylist()
        {
            var files = GetFileList();
            var cueAudioFiles = new List<string>();
            var playlist = new PlaylistXML();
            String lastCatalog = null;
            String lastCatalogCover = null;

            List<MP3FileInfo> MP3FilesInfo = new List<MP3FileInfo>();

            foreach (var item in files)
            {
                if (_supportMedia.Contains(Path.GetExtension(item)))
                {
                    MP3FilesInfo.Add(GetMP3FileInfo(item));
                }
            }

            String coverCatalog = "";
            String catalog = "";
            String albumCover = "";
            // albumCover is cached per folder and not refreshed after writing, so in a cover-less
            // folder each tagged mp3 writes its pictures under the same names and the last file's
            // pictures remain.
            foreach (var item in MP3FilesInfo)
            {
                if (_supportMedia.Contains(Path.GetExtension(item.File)))
                {
                    catalog = Path.GetDirectoryName(item.File);
                    if (coverCatalog != catalog)
                    {
                        coverCatalog = catalog;
                        albumCover = GetAlbumCover(catalog);
                    }

                    if (String.IsNullOrWhiteSpace(albumCover))
                    {
                        if (item.Tag != null && item.Tag.Pictures.Count > 0)
                        {
                            for (int i = 0; i < item.Tag.Pictures.Count; i++)
                            {
                                // For folder "Album" with two embedded pictures this writes
                                // "Album/0.<ext>" and "Album/1.<ext>"; the later mp3 pass finds
                                // them through GetAlbumCover only if the extension is in
                                // _supportMediaIcons.
                                String imageName = catalog + "/" + i + "." + item.Tag.Pictures[i].GetExtension();
                                byte[] data = item.Tag.Pictures[i].PictureData;
                                using (var context = IsolatedStorageFile.GetUserStoreForApplication())
                                {
                                    using (var stream = context.OpenFile(imageName, FileMode.Create, FileAccess.Write))
                                    {
                                        stream.Write(data, 0, data.Length);
                                        stream.Flush();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Парсим .cue, грузим из него вычисляем длину трека из длинны файла)
            // и делаем трэк.
            foreach (var item in files)
            {
                // Case-sensitive, like the mp3 check.
                if (Path.GetExtension(item) == ".cue")
                {
                    var catalogCue = Path.GetDirectoryName(item);
                    var cs = new CueSheet(item);
                    // The cue's file reference is taken as relative to the cue's own folder; if
                    // that file is absent the whole sheet is skipped.
                    var audioFile = catalogCue + "/" + cs.OriginalFile;
                    if (FileExists(audioFile))
                    {
                        albumCover = GetAlbumCover(catalogCue);

                        // Добавил список уже добавленных файлов, чтобы плейлист не дублировался, 
                        // ибо тегирование невозможно (readonly)
                        cueAudioFiles.Add(audioFile);
                        // Length of the whole audio file, needed only as the end of the last
                        // track.
                        var trackDuration = GetTrackDuration(audioFile);
                        for (int i = 0; i < cs.Tracks.Count(); i++)
                        {
                            var track = cs.Tracks[i];
                            
                            // When a track lists more than one index, the second listed one is its
                            // start, so a track with a pregap INDEX 00 and INDEX 01 starts at
                            // INDEX 01.
                            int indexNumber = track.Indices.Count() > 1 ? 1 : 0;
                            // Frames are dropped and minutes above 59 are normalized by TimeSpan;
                            // an index of 03:25 gives 205000 ms.
                            var indexValue = new TimeSpan(0, track.Indices[indexNumber].Minutes, track.Indices[indexNumber].Seconds);
                            
                            var indexEndValue = new TimeSpan();
                            // Each track ends where the next track starts; the last one ends at
                            // the file's duration.
                            if (i<cs.Tracks.Count()-1)
                            {
                                indexNumber = cs.Tracks[i+1].Indices.Count() > 1 ? 1 : 0;
                                indexEndValue = new TimeSpan(0, cs.Tracks[i+1].Indices[indexNumber].Minutes, cs.Tracks[i+1].Indices[indexNumber].Seconds);
                            }
                            else
                            {
                                indexEndValue = trackDuration;                                
                            }

                            // Example: start 3:25 and next start 7:10 give EndIndex 430000 and
                            // Duration 225000 ms; all tracks of a sheet share the same Source and
                            // differ only in these offsets.
                            var durationValue = (indexEndValue-indexValue).TotalMilliseconds;
                            playlist.Tracks.Add(new PlaylistTrack
                            {
                                Source = audioFile,
                                Title = DecodeText(track.Title) ?? "",
                                Artist = DecodeText(track.Performer) ?? "",
                                Album = catalogCue,
                                AlbumArt = albumCover,
                                Index = indexValue.TotalMilliseconds.ToString(),
                                EndIndex = indexEndValue.TotalMilliseconds.ToString(),
                                Duration = durationValue.ToString(),
                                FromCue = true
                            });
                        }
                    }
                }
            }

            // Skips files already added through a cue sheet so they do not appear twice.
            foreach (var item in MP3FilesInfo)
            {
                if (_supportMedia.Contains(Path.GetExtension(item.File))
                    && !cueAudioFiles.Contains(item.File))
                {
                    catalog = Path.GetDirectoryName(item.File);
                    if (lastCatalog != catalog)
                    {
                        lastCatalog = catalog;
                        // Looked up after the extraction pass, so pictures written there can be
                        // picked up here.
                        lastCatalogCover = GetAlbumCover(catalog);
                    }

                    String fileExtension = Path.GetExtension(item.File);
                    // "My_Song.mp3" becomes "My Song"; every occurrence of the extension text is
                    // removed, not just the trailing one.
                    String fileTitle = Path.GetFileName(item.File).Replace("_", " ").Replace(fileExtension, "");
                    // Tag data is used only when both title and artist are non-empty; otherwise
                    // the cleaned file name is the title and artist stays empty. An empty Index
                    // marks a whole-file track.
                    if (item.Tag != null 
                        && !String.IsNullOrEmpty(item.Tag.Title) 
                        && !String.IsNullOrEmpty(item.Tag.Artists))
                    {                        
                        playlist.Tracks.Add(new PlaylistTrack
                        {
                            Source = item.File,
                            Title = DecodeText(item.Tag.Title) ?? "0",
                            Artist = DecodeText(item.Tag.Artists) ?? "0",
                            Album = catalog,
                            AlbumArt = lastCatalogCover,
                            Index = "",
                            FromCue = false
                        });
                    }
                    else
                    {
                        playlist.Tracks.Add(new PlaylistTrack
                        {
                            Source = item.File,
                            Title = DecodeText(fileTitle),
                            Artist = "",
                            Album = catalog,
                            AlbumArt = lastCatalogCover,
                            Index = "",
                            FromCue = false
                        });
                    }
                }
            }
            return playlist;
        }

        /// <summary>
        /// Adds 0x350 to each character and keeps the result only if it lands in U+0410..U+0451;
        /// otherwise the character is unchanged. So 0xC0..0xFF map to А..я, matching Windows-1251
        /// bytes read as single-byte Latin characters, and genuine accented Latin letters in that
        /// range are converted as well.
        /// </summary>
        public static string ToCyrillic(string text)
        {
            return new string(
                text.ToCharArray().Select(
                    x =>
                        (char)(x + 0x350 >= 0x410 && (x + 0x350 <= 0x451) ? x + 0x350 :
                        x))
            .ToArray());
        }

        /// <summary>
        /// NUL padding is trimmed from both ends before conversion, and characters illegal in XML
        /// are stripped so the text can be saved in the playlist file.
        /// </summary>
        private string DecodeText(string text)
        {
            return XMLUnit.StripIllegalXMLChars(ToCyrillic(text.Trim('\0')));
        }

        /// <summary>
        /// Fills only File and Tag; Duration is left at its default. Tag can be null, which the
        /// callers check.
        /// </summary>
        private static MP3FileInfo GetMP3FileInfo(String path, Id3TagFamily familyTag = default(Id3TagFamily))
        {
            MP3FileInfo fileInfo = new MP3FileInfo();
            fileInfo.File = path;
            using (var context = IsolatedStorageFile.GetUserStoreForApplication())
            {                
                using (var stream = context.OpenFile(path, FileMode.Open, FileAccess.Read))
                {
                    using (Mp3Stream mp3 = new Mp3Stream(stream, Mp3Permissions.Read))
                    {
                        fileInfo.Tag = mp3.GetTag(familyTag);
                    }
                }
            }
            return fileInfo;
        }

        /// <summary>
        /// Opens the file a second time, separately from the tag read.
        /// </summary>
        private static TimeSpan GetTrackDuration(String path)
        {
            TimeSpan trackDuration;
            using (var context = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = context.OpenFile(path, FileMode.Open, FileAccess.Read))
                {
                    using (Mp3Stream mp3 = new Mp3Stream(stream, Mp3Permissions.Read))
                    {
                        trackDuration = mp3.Audio.Duration;
                    }
                }
            }
            return trackDuration;
        }

        /// <summary>
        /// Opens a new store per call; GetCompressedWatermarkCover calls it in a loop.
        /// </summary>
        private static bool FileExists(String path)
        {
            using (var context = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return context.FileExists(path);
            }
        }

        /// <summary>
        /// GetFileNames returns bare names, so the folder is prepended; returns the first image in
        /// enumeration order, or null when the folder has none.
        /// </summary>
        private String GetAlbumCover(String catalog = "")
        {

            String albumCover = null;
            using (var context = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var names = context.GetFileNames(catalog + "/*");
                foreach (String name in names)
                {
                    if (_supportMediaIcons.Contains(Path.GetExtension(name)))
                    {
                        albumCover = catalog + "/" + name;
                        break;
                    }
                }
            }

            return albumCover;
        }

        /// <summary>
        /// Hashes only the paths, one per line in GetFileList order, so replacing a file's contents
        /// under the same name leaves the hash unchanged.
        /// </summary>
        private string GetCheckSum()
        {
            StringBuilder sb = new StringBuilder();
            var items = GetFileList();
            foreach (var item in items)
            {
                sb.AppendLine(item);
            }
            byte[] bb = UTF8Encoding.UTF8.GetBytes(sb.ToString());
            SHA256Managed managed = new SHA256Managed();
            managed.ComputeHash(bb);
            string checkSum = Convert.ToBase64String(managed.Hash);
            managed.Clear();
            return checkSum;
        }

        /// <summary>
        /// Returns null when the AlbumArt path does not exist in storage.
        /// </summary>
        public BitmapImage GetOriginalCover(PlaylistTrack item)
        {
            BitmapImage bitmap = new BitmapImage();

            using (var context = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (context.FileExists(item.AlbumArt))
                {
                    using (var stream = context.OpenFile(item.AlbumArt, FileMode.Open, FileAccess.Read))
                    {
                        bitmap.SetSource(stream);
                    }
                    return bitmap;

                }
                else
                {
                    return null;
                }
            }
        }

        public IsolatedStorageFileStream GetCompressedWatermarkCover(PlaylistTrack item)
        {
            // Открываем картинку
            WriteableBitmap picture;
            // Tracks with no cover use the bundled tile background as the base image.
            if (item.AlbumArt == null)
            {
                BitmapImage bitmap = new BitmapImage();
                StreamResourceInfo _info = Application.GetResourceStream(new Uri("/WPPlayer;component/Images/tileback.png", UriKind.Relative));
                bitmap.SetSource(_info.Stream);
                picture = new WriteableBitmap(bitmap);
            }
            else
            {
                picture = new WriteableBitmap(GetOriginalCover(item));
            }
            
            // Накладываем надпись
            var result = picture.Watermark(item.Title, Colors.White, 20, 1);
            // закончили, записываем и возвращаем

            String resultFileName;
            // Picks a random name 0..999 under "/shared" and retries until it is unused in
            // storage.
            Random rnd = new Random();
            int index = -1;
            do
            {
                index = rnd.Next(1000);
                resultFileName = "/shared/" + index + ".jpg";
            } while (FileExists(resultFileName));
            
            using (var context = IsolatedStorageFile.GetUserStoreForApplication())
            {

                using (var stream = context.OpenFile(resultFileName, FileMode.Create, FileAccess.Write))
                {
                    // Saved as a 173x173 JPEG at quality 100.
                    result.SaveJpeg(stream, 173, 173, 0, 100);                    
                }
                // The caller gets an open read stream and is responsible for disposing it; the
                // file stays until the constructor's cleanup runs again.
                return context.OpenFile(resultFileName, FileMode.Open, FileAccess.Read);
            }

        }

        /// <summary>
        /// Lazy iterator: the store stays open until enumeration ends. It lists only files directly
        /// inside top-level folders other than "shared" (any letter case); files at the root and in
        /// nested subfolders are not included.
        /// </summary>
        private IEnumerable<string> GetFileList()
        {
            using (var context = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var rootAll = context.GetDirectoryNames("*");
                foreach (var folder in rootAll)
                {
                    if (folder.ToLower() != "shared")
                    {
                        var names = context.GetFileNames(folder + "/*");
                        foreach (string track in names)
                        {
                            yield return (folder + "/" + track);
                        }
                    }
                }
            }
        }
    }
}
