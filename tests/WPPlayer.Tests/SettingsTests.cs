/*
 * Checks the settings layer in one pass: defaults after a new store, a later write replacing an
 * earlier one, values read back through another class, objects stored and fetched, and removed
 * keys falling back to defaults.
 */
using WPPlayerAudioPlaybackAgent;
using Xunit;

namespace WPPlayer.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreStoredReplacedReadAndRemoved()
        {
            Phone.NewStore();
            Assert.False(LocalMediaPlayer.Shuffle);
            Assert.Equal(LocalMediaPlayer.ReperatVariant.Off, LocalMediaPlayer.Repeat);

            LocalMediaPlayer.Shuffle = true;
            LocalMediaPlayer.Repeat = LocalMediaPlayer.ReperatVariant.Track;
            // The second write to the same setting is expected to replace the first, so Album is
            // read back.
            LocalMediaPlayer.Repeat = LocalMediaPlayer.ReperatVariant.Album;
            // Expects AudioPlayer to see the shuffle value written through LocalMediaPlayer.
            Assert.True(AudioPlayer.Shuffle);
            Assert.Equal(LocalMediaPlayer.ReperatVariant.Album, LocalMediaPlayer.Repeat);

            LocalMediaPlayer.IsBackgroundPlay = false;
            Assert.False(LocalMediaPlayer.IsBackgroundPlay);
            AppSettings.StoreSetting("saveplayerstate", false);
            AppSettings.StoreSetting("mediastate", new PlaylistTrack { Title = "t" });
            PlaylistTrack state;
            Assert.True(AppSettings.TryGetSetting("mediastate", out state));
            Assert.Equal("t", state.Title);

            AppSettings.RemoveSetting("backplay");
            AppSettings.RemoveSetting("mediastate");
            // With "backplay" removed, the test expects background play to read as true, not the
            // false written earlier.
            Assert.True(LocalMediaPlayer.IsBackgroundPlay);
            Assert.False(AppSettings.TryGetSetting("mediastate", out state));
            // The test expects a failed lookup to set the out value to null.
            Assert.Null(state);
            AppSettings.RemoveSetting("shuffle");
        }
    }
}
