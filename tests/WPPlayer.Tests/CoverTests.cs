/*
 * Checks the two cover reads of LocalMediaLibrary over the library that Phone.Library builds,
 * where Alpha's embedded 4 by 3 JPEG sits in Album A/0.jpg. GetOriginalCover must return that
 * image while the file exists and null once it is deleted. GetCompressedWatermarkCover must write
 * a 173 by 173 JPEG into shared for each track asked for, and a new LocalMediaLibrary must remove
 * those files.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using StbImageSharp;
using WPPlayerAudioPlaybackAgent;
using Xunit;

namespace WPPlayer.Tests
{
    public class CoverTests
    {
        [Fact]
        public void OriginalCoverIsReadWhileItsFileExists()
        {
            PlaylistXML playlist = Phone.Library();
            var library = new LocalMediaLibrary();

            BitmapImage cover = library.GetOriginalCover(playlist.Track("Alpha"));
            Assert.Equal(new[] { 4, 3 }, new[] { cover.PixelWidth, cover.PixelHeight });

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                store.DeleteFile("Album A/0.jpg");
            Assert.Null(library.GetOriginalCover(playlist.Track("Alpha")));
        }

        [Fact]
        public void WatermarkCoverIsATileJpegInSharedUntilTheNextLibrary()
        {
            PlaylistXML playlist = Phone.Library();
            var library = new LocalMediaLibrary();

            // My Song has no cover of its own yet still gets a tile, so the two calls leave two
            // files.
            foreach (string title in new[] { "Alpha", "My Song" })
            {
                using (IsolatedStorageFileStream stream = library.GetCompressedWatermarkCover(playlist.Track(title)))
                {
                    ImageResult tile = ImageResult.FromStream(stream);
                    Assert.Equal(new[] { 173, 173 }, new[] { tile.Width, tile.Height });
                }
            }
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                Assert.Equal(2, store.GetFileNames("shared/*.jpg").Length);
                new LocalMediaLibrary();
                Assert.Empty(store.GetFileNames("shared/*.jpg"));
            }
        }
    }
}
