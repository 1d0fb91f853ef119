// Stand-in for the phone SDK's background audio: the track, the agent's base class and the
// player. The player plays the phone's part: the host hands it the agent; a new Track reaches the
// agent as TrackReady; Play, Pause, Stop, SkipNext, SkipPrevious, FastForward and Position set from
// outside the agent reach it as user actions, while the agent's own calls act directly; a track
// plays on the clock for its file's length in isolated storage, then the agent gets TrackEnded.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media;
using System.Windows.Threading;

namespace Microsoft.Phone.BackgroundAudio
{
    [Flags]
    public enum EnabledPlayerControls
    {
        SkipNext = 1,
        SkipPrevious = 2,
        FastForward = 4,
        Rewind = 8,
        Pause = 16
    }

    public enum PlayState
    {
        Stopped,
        Paused,
        Playing,
        TrackReady,
        TrackEnded
    }

    public enum UserAction
    {
        Stop,
        Pause,
        Play,
        SkipNext,
        SkipPrevious,
        FastForward,
        Rewind,
        Seek
    }

    public class AudioTrack
    {
        public AudioTrack(Uri source, string title, string artist, string album, Uri albumArt, string tag, EnabledPlayerControls enabledControls)
        {
            Source = source;
            Title = title;
            Artist = artist;
            Album = album;
            AlbumArt = albumArt;
            Tag = tag;
        }

        public Uri Source { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public Uri AlbumArt { get; set; }
        public string Tag { get; set; }

        /// <summary>The phone locks a track against edits outside BeginEdit/EndEdit; here every edit is let through.</summary>
        public void BeginEdit()
        {
        }

        public void EndEdit()
        {
        }
    }

    public abstract class AudioPlayerAgent
    {
        protected virtual void OnPlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState)
        {
            NotifyComplete();
        }

        protected virtual void OnUserAction(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param)
        {
            NotifyComplete();
        }

        protected virtual void OnError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal)
        {
            NotifyComplete();
        }

        protected virtual void OnCancel()
        {
            NotifyComplete();
        }

        /// <summary>The phone ends the agent's task here; in one process there is no task to end.</summary>
        protected void NotifyComplete()
        {
        }

        protected void Abort()
        {
        }

        internal void PlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState)
        {
            OnPlayStateChanged(player, track, playState);
        }

        internal void UserActionRequested(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param)
        {
            OnUserAction(player, track, action, param);
        }
    }

    public sealed class BackgroundAudioPlayer
    {
        private readonly MediaClock _clock;
        private AudioTrack _track;
        private int _agentCalls;

        private BackgroundAudioPlayer()
        {
            _clock = new MediaClock(() =>
            {
                PlayerState = PlayState.Stopped;
                ToAgent(agent => agent.PlayStateChanged(this, _track, PlayState.TrackEnded));
            });
        }

        public static BackgroundAudioPlayer Instance { get; } = new BackgroundAudioPlayer();

        /// <summary>The agent that the phone would start for this app; handed in by the host.</summary>
        public AudioPlayerAgent Agent { get; set; }

        public PlayState PlayerState { get; private set; }

        public double Volume { get; set; }

        public bool CanSeek { get { return _track != null; } }

        public AudioTrack Track
        {
            get { return _track; }
            set
            {
                lock (Dispatcher.UIThread)
                {
                    _track = value;
                    _clock.Load(value == null ? TimeSpan.Zero : LengthOf(Uri.UnescapeDataString(value.Source.OriginalString)));
                    PlayerState = PlayState.Stopped;
                    if (value != null)
                        ToAgent(agent => agent.PlayStateChanged(this, value, PlayState.TrackReady));
                }
            }
        }

        public TimeSpan Position
        {
            get { lock (Dispatcher.UIThread) return _clock.Position; }
            set { Act(UserAction.Seek, value, () => _clock.Position = value); }
        }

        public void Play()
        {
            Act(UserAction.Play, null, () =>
            {
                if (_track == null)
                    return;
                _clock.Run();
                PlayerState = PlayState.Playing;
            });
        }

        public void Pause()
        {
            Act(UserAction.Pause, null, () =>
            {
                _clock.Hold();
                PlayerState = PlayState.Paused;
            });
        }

        public void Stop()
        {
            Act(UserAction.Stop, null, () =>
            {
                _clock.Hold();
                _clock.Position = TimeSpan.Zero;
                PlayerState = PlayState.Stopped;
            });
        }

        /// <summary>The player keeps no playlist: skipping is the agent's work.</summary>
        public void SkipNext()
        {
            Act(UserAction.SkipNext, null, () => { });
        }

        public void SkipPrevious()
        {
            Act(UserAction.SkipPrevious, null, () => { });
        }

        public void FastForward()
        {
            Act(UserAction.FastForward, null, () => { });
        }

        private void Act(UserAction action, object param, Action direct)
        {
            lock (Dispatcher.UIThread)
            {
                if (_agentCalls == 0 && Agent != null)
                    ToAgent(agent => agent.UserActionRequested(this, _track, action, param));
                else
                    direct();
            }
        }

        private void ToAgent(Action<AudioPlayerAgent> call)
        {
            if (Agent == null)
                return;
            _agentCalls++;
            try
            {
                call(Agent);
            }
            finally
            {
                _agentCalls--;
            }
        }

        private static TimeSpan LengthOf(string path)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(path))
                    return TimeSpan.Zero;
                using (var stream = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                {
                    return MediaClock.LengthOf(stream, Path.GetExtension(path));
                }
            }
        }
    }
}
