/*
 * Drives the background audio agent through the BackgroundAudioPlayer.Instance singleton, over the
 * playlist that Phone.Library builds from the synced albums. Before each test, NewAgentProcess
 * sets the agent's static _playlist and _currentTrack to null by reflection, sets canAction to
 * true and attaches a new AudioPlayer. Dispose detaches the agent and clears the track, so the
 * shared player carries nothing into the next test. HandOver puts a resume position in
 * milliseconds into a track's Tag and starts it. The tests then press the system controls and
 * check the title, state and position that the agent leaves.
 */
using System;
using System.Reflection;
using Microsoft.Phone.BackgroundAudio;
using WPPlayerAudioPlaybackAgent;
using Xunit;

namespace WPPlayer.Tests
{
    /// <summary>The background agent as the phone drives it, over the playlist that the library built.</summary>
    public class AgentTests : IDisposable
    {
        /// <summary>
        /// Built again for each test, since xUnit makes a new instance per test; through SyncAlbums
        /// this also rebuilds the store.
        /// </summary>
        private readonly PlaylistXML _playlist = Phone.Library();
        /// <summary>
        /// One player serves the whole process, which is why Dispose has to clear the agent and
        /// track that each test leaves on it.
        /// </summary>
        private readonly BackgroundAudioPlayer _player = BackgroundAudioPlayer.Instance;

        public AgentTests()
        {
            NewAgentProcess();
        }

        /// <summary>Each test is a new agent process on the phone: no playlist or track carried over.</summary>
        private void NewAgentProcess()
        {
            // Static fields outlive any AudioPlayer instance, so a new instance alone would still
            // see the last test's playlist and track; nulling them stands for a process that
            // starts with nothing loaded.
            foreach (string field in new[] { "_playlist", "_currentTrack" })
                typeof(AudioPlayer).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Reset for the same reason: a false value left by an earlier test would otherwise
            // carry over.
            typeof(AudioPlayer).GetField("canAction", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            _player.Agent = new AudioPlayer();
        }

        public void Dispose()
        {
            _player.Agent = null;
            _player.Track = null;
        }

        /// <summary>What MainPage's ps_Deactivated does with the foreground player's track and position.</summary>
        private void HandOver(string title, double positionMs)
        {
            // The Tag carries the offset as text; for example, 1500 becomes "1500". BeginEdit and
            // EndEdit bracket the change, as AudioTrack requires before its properties can be set.
            AudioTrack track = _playlist.Track(title).ToAudioTrack();
            track.BeginEdit();
            track.Tag = positionMs.ToString();
            track.EndEdit();
            _player.Track = track;
            _player.Play();
        }

        [Fact]
        public void HandedOverTrackPlaysFromItsTagAndFollowsTheSystemControls()
        {
            HandOver("One", 1500);
            Assert.Equal(PlayState.Playing, _player.PlayerState);
            // The window from 1500 to 1700 ms allows for the time that playback runs between Play
            // and this check.
            Assert.InRange(_player.Position.TotalMilliseconds, 1500, 1700);

            // At the first track SkipPrevious is expected to stay on One rather than wrap to the
            // end.
            _player.SkipPrevious();
            Assert.Equal("One", _player.Track.Title);
            for (int i = 1; i < _playlist.Tracks.Count; i++)
            {
                _player.SkipNext();
                Assert.Equal(_playlist.Tracks[i].Title, _player.Track.Title);
                Assert.Equal(PlayState.Playing, _player.PlayerState);
            }
            // At the last track SkipNext stays there too, and one SkipPrevious then lands on the
            // second-to-last track.
            _player.SkipNext();
            Assert.Equal(_playlist.Tracks[_playlist.Tracks.Count - 1].Title, _player.Track.Title);
            _player.SkipPrevious();
            Assert.Equal(_playlist.Tracks[_playlist.Tracks.Count - 2].Title, _player.Track.Title);

            _player.Pause();
            // Pause must hold the track, and playing again must not move the position backwards.
            TimeSpan held = _player.Position;
            Assert.Equal(PlayState.Paused, _player.PlayerState);
            _player.Play();
            Assert.Equal(PlayState.Playing, _player.PlayerState);
            Assert.Equal(_playlist.Tracks[_playlist.Tracks.Count - 2].Title, _player.Track.Title);
            Assert.True(_player.Position >= held);

            _player.Position = TimeSpan.FromMilliseconds(400);
            // A seek to 400 ms is accepted if the position reads between 400 and 500 ms, allowing
            // for playback after the seek.
            Assert.InRange(_player.Position.TotalMilliseconds, 400, 500);

            _player.Stop();
            Assert.Equal(PlayState.Stopped, _player.PlayerState);
        }

        [Fact]
        public void TrackThatEndsIsFollowedByTheNext()
        {
            HandOver("Three", 5700);
            // Tracks[3] is the first track after the three cue tracks. The wait allows 2 s for
            // Three to end and for the agent to start that next track, which must then be near its
            // start, at 0 to 300 ms.
            Phone.WaitFor(() => _player.Track.Title == _playlist.Tracks[3].Title && _player.PlayerState == PlayState.Playing, 2);
            Assert.InRange(_player.Position.TotalMilliseconds, 0, 300);
        }

        [Fact]
        public void TrackThatEndsInAFreshAgentProcessIsFollowedByTheNext()
        {
            HandOver("Three", 5500);
            // The agent is replaced after Play, so the end of the track is handled by an agent
            // whose statics were cleared and that never saw the hand-over.
            NewAgentProcess();
            Phone.WaitFor(() => _player.Track.Title == _playlist.Tracks[3].Title && _player.PlayerState == PlayState.Playing, 2);
        }

        [Fact]
        public void TrackMissingFromThePlaylistStillTakesLaterActions()
        {
            AudioTrack track = _playlist.Track("One").ToAudioTrack();
            track.BeginEdit();
            // After the rename the title matches no playlist entry. Pause must still work, and
            // SkipNext is expected to fall back to Tracks[0].
            track.Title = "Renamed";
            track.EndEdit();
            _player.Track = track;
            _player.Play();
            _player.Pause();
            Assert.Equal(PlayState.Paused, _player.PlayerState);
            _player.SkipNext();
            Assert.Equal(_playlist.Tracks[0].Title, _player.Track.Title);
        }

        [Fact]
        public void ActionWithoutACaseLeavesLaterActionsWorking()
        {
            HandOver("One", 0);
            // FastForward stands for an action the agent has no case for; it must not stop later
            // actions, so SkipNext from One still reaches Two.
            _player.FastForward();
            _player.SkipNext();
            Assert.Equal("Two", _player.Track.Title);
        }
    }
}
