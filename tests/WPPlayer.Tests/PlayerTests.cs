/*
 * Checks LocalMediaPlayer over a MediaElement and the playlist that Phone.Library builds, with a
 * new player for each test. The constructor hooks TrackChange to record the current title, and
 * Titles uses those records to show which tracks one action moved to. Dispose clears the element's
 * source and resets the static Shuffle and Repeat, which would otherwise carry into the next test.
 * Positions are checked in two ways: _player.Position counts within the track, and
 * _element.Position counts within the file. The two differ for cue tracks that start partway into
 * live.mp3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using WPPlayerAudioPlaybackAgent;
using Xunit;

namespace WPPlayer.Tests
{
    /// <summary>A LocalMediaPlayer made as MainPage makes it, over the playlist that the library built.</summary>
    public class PlayerTests : IDisposable
    {
        private PlaylistXML _playlist = Phone.Library();
        private MediaElement _element = new MediaElement();
        private readonly LocalMediaPlayer _player;
        private readonly List<string> _changes = new List<string>();

        public PlayerTests()
        {
            _player = new LocalMediaPlayer(ref _element, ref _playlist);
            // The lock matches the one in Titles, which clears and copies the list while playback
            // may raise this event.
            _player.TrackChange += (s, e) => { lock (_changes) _changes.Add(_player.CurrentTrack.Title); };
        }

        public void Dispose()
        {
            _element.Source = null;
            LocalMediaPlayer.Shuffle = false;
            LocalMediaPlayer.Repeat = LocalMediaPlayer.ReperatVariant.Off;
        }

        private string[] Titles(Action press)
        {
            lock (_changes) _changes.Clear();
            press();
            lock (_changes) return _changes.ToArray();
        }

        [Fact]
        public void PlayStartsTheFirstTrackAndPauseHoldsIt()
        {
            _player.Play();
            Assert.Same(_playlist.Tracks[0], _player.CurrentTrack);
            Assert.Equal(MediaElementState.Playing, _element.CurrentState);

            // The sleeps let playback run, so the held position is above zero, stays equal through
            // 200 ms of pause and grows once playing resumes.
            Thread.Sleep(100);
            _player.Pause();
            TimeSpan held = _player.Position;
            Thread.Sleep(200);
            Assert.Equal(held, _player.Position);
            Assert.True(held > TimeSpan.Zero);

            _player.Play();
            Thread.Sleep(100);
            Assert.Equal(MediaElementState.Playing, _element.CurrentState);
            Assert.True(_player.Position > held);
        }

        [Fact]
        public void PlayWithAnEmptyPlaylistLeavesTheElementClosed()
        {
            var playlist = new PlaylistXML();
            var element = new MediaElement();
            // With no tracks, Play has nothing to open, so the element is expected to stay Closed.
            new LocalMediaPlayer(ref element, ref playlist).Play();
            Assert.Equal(MediaElementState.Closed, element.CurrentState);
        }

        [Fact]
        public void RepeatOffWalksThePlaylistAndStaysAtItsEnds()
        {
            // Repeat is Off and Shuffle is false here, as Dispose leaves them. At both ends
            // NextTrack and PreviousTrack keep the current track, and at the end no TrackChange is
            // raised.
            _player.SetTrack(_playlist.Tracks[0]);
            _player.PreviousTrack();
            Assert.Same(_playlist.Tracks[0], _player.CurrentTrack);
            for (int i = 1; i < _playlist.Tracks.Count; i++)
            {
                _player.NextTrack();
                Assert.Same(_playlist.Tracks[i], _player.CurrentTrack);
            }
            Assert.Empty(Titles(_player.NextTrack));
            Assert.Same(_playlist.Tracks.Last(), _player.CurrentTrack);

            _player.PreviousTrack();
            Assert.Same(_playlist.Tracks[_playlist.Tracks.Count - 2], _player.CurrentTrack);
        }

        [Fact]
        public void RepeatTrackAndAlbumAndShuffleChooseTheNextTrack()
        {
            // Track repeat restarts Two: TrackChange reports Two again, and after 200 ms of play
            // the position is back under 150 ms.
            LocalMediaPlayer.Repeat = LocalMediaPlayer.ReperatVariant.Track;
            _player.SetTrack(_playlist.Track("Two"));
            Thread.Sleep(200);
            Assert.Equal(new[] { "Two" }, Titles(_player.NextTrack));
            Assert.True(_player.Position < TimeSpan.FromMilliseconds(150));

            // Album repeat steps from Two to Three, then wraps from Three, Live's last track, back
            // to One.
            LocalMediaPlayer.Repeat = LocalMediaPlayer.ReperatVariant.Album;
            Assert.Equal(new[] { "Three" }, Titles(_player.NextTrack));
            Assert.Equal(new[] { "One" }, Titles(_player.NextTrack));

            // At the playlist's last track too, the album starts again.
            PlaylistTrack last = _playlist.Tracks.Last();
            _player.SetTrack(last);
            // The expected title is the first track of the last track's album, in playlist order.
            Assert.Equal(new[] { _playlist.Tracks.First(t => t.Album == last.Album).Title }, Titles(_player.NextTrack));

            // With shuffle on, the test can only check that the new track belongs to the playlist.
            LocalMediaPlayer.Shuffle = true;
            _player.NextTrack();
            Assert.Contains(_player.CurrentTrack, _playlist.Tracks);
        }

        [Fact]
        public void CueTrackPlaysItsSegmentAndMovesOnAtItsEnd()
        {
            // Two's segment begins at 2000 ms of live.mp3, so the element sits there while the
            // player reports a position near 0 and a 2 s duration.
            _player.SetTrack(_playlist.Track("Two"));
            Assert.InRange(_element.Position.TotalMilliseconds, 2000, 2100);
            Assert.True(_player.Position < TimeSpan.FromMilliseconds(100));
            Assert.Equal(TimeSpan.FromSeconds(2), _player.Duration);

            // Seek counts from the segment's start, so 1500 ms maps to 3500 ms of the file. 2500
            // ms lies past the 2000 ms segment, yet the element must stay below 4000 ms, where
            // Three begins.
            _player.Seek(TimeSpan.FromMilliseconds(1500));
            Assert.True(_element.Position >= TimeSpan.FromMilliseconds(3500));
            _player.Seek(TimeSpan.FromMilliseconds(2500));
            Assert.True(_element.Position < TimeSpan.FromMilliseconds(4000));

            // Left playing, Two runs to 4000 ms and the player moves to Three, which continues
            // from 4000 ms of the same file.
            Phone.WaitFor(() => _player.CurrentTrack.Title == "Three" && _element.CurrentState == MediaElementState.Playing, 2);
            Assert.InRange(_element.Position.TotalMilliseconds, 4000, 4300);
        }

        [Fact]
        public void PlainTrackThatEndsIsFollowedByTheNext()
        {
            // The first track not taken from a cue sheet; the track after it in the playlist must
            // start within 3 s.
            int index = _playlist.Tracks.FindIndex(t => !t.FromCue);
            _player.SetTrack(_playlist.Tracks[index]);
            // The window allows for the file being built from whole 24 ms frames around the 1.5 s
            // asked for.
            Assert.InRange(_player.Duration.TotalMilliseconds, 1400, 1600);

            Phone.WaitFor(() => _player.CurrentTrack == _playlist.Tracks[index + 1] && _element.CurrentState == MediaElementState.Playing, 3);
        }

        [Fact]
        public void SetTrackWithAnOffsetResumesThereAndRaisesTrackChange()
        {
            // For a cue track the offset is a file position: 4500 ms lies inside Three's segment
            // from 4000 to 6000 ms, so the element is expected there.
            Assert.Equal(new[] { "Three" }, Titles(() => _player.SetTrack(_playlist.Track("Three"), TimeSpan.FromMilliseconds(4500))));
            Assert.InRange(_element.Position.TotalMilliseconds, 4500, 6000);

            // With false, Alpha is expected to load paused at 300 ms while still raising one
            // TrackChange.
            Assert.Equal(new[] { "Alpha" }, Titles(() => _player.SetTrack(_playlist.Track("Alpha"), TimeSpan.FromMilliseconds(300), false)));
            Assert.Equal(MediaElementState.Paused, _element.CurrentState);
            Assert.InRange(_player.Position.TotalMilliseconds, 300, 400);
        }
    }
}
