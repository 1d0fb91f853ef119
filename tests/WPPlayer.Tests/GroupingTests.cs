/*
 * Runs album-grouping queries over the library that Phone.Library builds, first over all tracks
 * and then with a search on artist or title that ignores case. Each group is wrapped in a
 * PublicGrouping. Show turns each group into "Album: title, title" and sorts the lines, so the
 * result does not depend on the order of the groups.
 */
using System.Collections.Generic;
using System.Linq;
using WPPlayerAudioPlaybackAgent;
using Xunit;

namespace WPPlayer.Tests
{
    public class GroupingTests
    {
        private static string[] Show(IEnumerable<PublicGrouping<string, PlaylistTrack>> groups)
        {
            return groups.Select(g => g.Key + ": " + string.Join(", ", g.Select(t => t.Title))).OrderBy(g => g).ToArray();
        }

        [Fact]
        public void TracksGroupByAlbumForTheListAndTheSearch()
        {
            PlaylistXML playlist = Phone.Library();

            // MainPage's queries: the whole list, then a search on artist or title in any case.
            var all = from u in playlist.Tracks
                      group u by u.Album into p
                      select new PublicGrouping<string, PlaylistTrack>(p);
            // Album A's titles are taken from the playlist itself, because LibraryTests fixes only
            // the order of the three cue tracks.
            Assert.Equal(new[] { "Album A: " + string.Join(", ", playlist.Tracks.Where(t => t.Album == "Album A").Select(t => t.Title)), "Live: One, Two, Three", "Loose: My Song" }, Show(all));

            // Once both sides are lowered, "ARTIST b" matches only Beta's Artist B, and "группа"
            // matches only Three's performer Группа, so each search leaves one album.
            foreach (var search in new[] { "ARTIST b", "группа" })
            {
                var found = from u in playlist.Tracks
                            where (u.Artist.ToLower().Contains(search.ToLower())
                                  || u.Title.ToLower().Contains(search.ToLower()))
                            group u by u.Album into p
                            select new PublicGrouping<string, PlaylistTrack>(p);
                Assert.Single(found);
            }
            // "o" matches the titles One, Two and My Song. It does not match Three, Alpha or Beta,
            // whose titles and artists contain no Latin o.
            var byTitle = from u in playlist.Tracks
                          where (u.Artist.ToLower().Contains("o") || u.Title.ToLower().Contains("o"))
                          group u by u.Album into p
                          select new PublicGrouping<string, PlaylistTrack>(p);
            Assert.Equal(new[] { "Live: One, Two", "Loose: My Song" }, Show(byTitle));
        }
    }
}
