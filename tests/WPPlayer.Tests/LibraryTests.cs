/*
 * Checks what LocalMediaLibrary.Init makes of the store: the tracks it lists, the Loading states
 * it raises and the playlist it saves to localplaylist.xml. Row joins a track's fields with | so
 * that one string compares a whole track. A first build must raise Loading, Update and Ready. A
 * second library over the same files raises only Loading and Ready, and an added file brings
 * Update back.
 */
using System.Collections.Generic;
using System.Linq;
using WPPlayerAudioPlaybackAgent;
using Xunit;

namespace WPPlayer.Tests
{
    public class LibraryTests
    {
        private static string Row(PlaylistTrack t)
        {
            return string.Join("|", t.Title, t.Artist, t.Album, t.AlbumArt, t.Source, t.FromCue, t.Index, t.EndIndex, t.Duration);
        }

        [Fact]
        public void InitBuildsThePlaylistSavesItAndReusesItForTheSameFiles()
        {
            Phone.SyncAlbums();
            var library = new LocalMediaLibrary();

            Assert.Equal(new[] { LoadingLibraryStates.Loading, LoadingLibraryStates.Update, LoadingLibraryStates.Ready }, Phone.Init(library));

            // Cue tracks take Index and EndIndex in milliseconds from their INDEX 01 times in
            // mm:ss:ff, each ending where the next begins: 00:02:00 gives Two 2000 to 4000 ms, and
            // Three runs to the file's 6 s end. Two's INDEX 00 is not used, and Two has no
            // PERFORMER of its own, so its artist stays empty rather than taking the sheet's. The
            // untagged My_Song.mp3 is titled My Song.
            var expected = new[]
            {
                "One|Band|Live||Live/live.mp3|True|0|2000|2000",
                "Two||Live||Live/live.mp3|True|2000|4000|2000",
                "Three|Группа|Live||Live/live.mp3|True|4000|6000|2000",
                "Alpha|Artist A|Album A|Album A/0.jpg|Album A/a.mp3|False|||",
                "Beta|Artist B|Album A|Album A/0.jpg|Album A/b.mp3|False|||",
                "My Song||Loose||Loose/My_Song.mp3|False|||",
            };
            // Only the three cue tracks have a fixed order; all six rows are then compared after
            // sorting.
            Assert.Equal(expected.Take(3), library.Playlist.Tracks.Take(3).Select(Row));
            Assert.Equal(expected.OrderBy(r => r), library.Playlist.Tracks.Select(Row).OrderBy(r => r));
            // Alpha's embedded picture is written out as Album A/0.jpg, which both Album A tracks
            // use as AlbumArt.
            Assert.True(Phone.Exists("Album A/0.jpg"));

            Assert.Equal(library.Playlist.Tracks.Select(Row), PlaylistXML.Load("localplaylist.xml").Tracks.Select(Row));

            var again = new LocalMediaLibrary();
            // The files are the same, so no Update is raised and the saved playlist must give
            // identical rows.
            Assert.Equal(new[] { LoadingLibraryStates.Loading, LoadingLibraryStates.Ready }, Phone.Init(again));
            Assert.Equal(library.Playlist.Tracks.Select(Row), again.Playlist.Tracks.Select(Row));
        }

        [Fact]
        public void FolderCoverIsKeptAndATagWithoutArtistGivesTheFileNameAsTitle()
        {
            Phone.NewStore();
            Phone.Put("Covered/cover.png", System.IO.File.ReadAllBytes("Images/nocover.png"));
            // The tag has a title but no artist, so the title comes from the file name with _
            // turned to a space: Title Only. The folder's cover.png is used rather than the
            // embedded 2 by 2 JPEG, so no 0.jpg is written.
            Phone.Put("Covered/Title_Only.mp3", Phone.Mp3(1, "Tagged title", null, Phone.Jpeg(2, 2)));
            // Files under shared are left out, so Assert.Single below allows only the Covered
            // track.
            Phone.Put("shared/ignored.mp3", Phone.Mp3(1));
            var library = new LocalMediaLibrary();
            Phone.Init(library);

            PlaylistTrack track = Assert.Single(library.Playlist.Tracks);
            Assert.Equal("Title Only||Covered/cover.png", string.Join("|", track.Title, track.Artist, track.AlbumArt));
            Assert.False(Phone.Exists("Covered/0.jpg"));
        }

        [Fact]
        public void AddedFileRebuildsTheLibrary()
        {
            Phone.SyncAlbums();
            Phone.Init(new LocalMediaLibrary());
            // The extra file changes what the store holds, so the next library must rebuild;
            // untagged, the file takes Other from its name.
            Phone.Put("Loose/Other.mp3", Phone.Mp3(1));

            var library = new LocalMediaLibrary();
            Assert.Contains(LoadingLibraryStates.Update, Phone.Init(library));
            Assert.Contains(library.Playlist.Tracks, t => t.Title == "Other");
        }
    }
}
