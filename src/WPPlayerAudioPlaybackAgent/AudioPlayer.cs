using System;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using System.Resources;
using System.Linq;

using Microsoft.Phone.BackgroundAudio;


namespace WPPlayerAudioPlaybackAgent
{
    /// <summary>
    /// Provides the ability to manipulate and customize music playback for foreground and
    /// background audio playback.
    /// </summary>
    public class AudioPlayer : AudioPlayerAgent
    {
        /// <summary>
        /// Static, so every agent instance in the process shares it. Loaded from isolated storage
        /// on the first user action or track end.
        /// </summary>
        private static PlaylistXML _playlist;
        private static PlaylistTrack _currentTrack;
        /// <summary>
        /// Lets OnUserAction handle one action at a time; every action, with a case in the switch
        /// or not, and one that throws, sets it back to true.
        /// </summary>
        private static bool canAction = true;
        /// <summary>
        /// Marks that the unhandled-exception hook is registered; volatile so every thread reads
        /// the latest value.
        /// </summary>
        private static volatile bool _classInitialized;
        /// <summary>
        /// Candidate from GetNextTrack or GetPreviousTrack, checked for null before it replaces the
        /// current track.
        /// </summary>
        private static PlaylistTrack newtrack;

        /// <summary>
        /// Persisted in application settings; reads false when never stored.
        /// </summary>
        public static bool Shuffle
        {
            get
            {
                bool storedValue;

                if (AppSettings.TryGetSetting("shuffle", out storedValue))
                {
                    return storedValue;
                }
                return false;
            }
            set { AppSettings.StoreSetting("shuffle", value); }
        }

        /// <summary>
        /// Persisted in application settings; reads TimeSpan.Zero when never stored.
        /// </summary>
        public static TimeSpan Position
        {
            get
            {
                TimeSpan storedValue;

                if (AppSettings.TryGetSetting("position", out storedValue))
                {
                    return storedValue;
                }
                return TimeSpan.Zero;
            }
            set { AppSettings.StoreSetting("position", value); }
        }

        /// <remarks>
        /// AudioPlayer instances can share the same process. 
        /// Static fields can be used to share state among AudioPlayer instances
        /// because they share the same process.
        /// </remarks>
        public AudioPlayer()
        {
            // Only the first instance registers the handler, so later instances do not attach it a
            // second time.
            if (!_classInitialized)
            {
                _classInitialized = true;
                // Subscribe to the managed exception handler
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += AudioPlayer_UnhandledException;
                });
            }
        }

        /// Code to execute on Unhandled Exceptions
        private void AudioPlayer_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        /// <summary>
        /// Called when the playstate changes, except for the Error state (see OnError)
        /// </summary>
        /// <param name="player"></param>
        /// <param name="track"></param>
        /// <param name="playState"></param>
        /// <remarks>
        /// Play State changes cannot be cancelled. They are raised even if the application
        /// caused the state change itself, assuming the application has opted-in to the callback.
        /// 
        /// Notable playstate events: 
        /// (a) TrackEnded: invoked when the player has no current track. The agent can set the next track.
        /// (a) TrackReady: an audio track has been set and it is now ready for playack.
        /// 
        /// Call NotifyComplete() only once, after the agent request has been completed, including async callbacks.
        /// </remarks>
        protected override void OnPlayStateChanged(BackgroundAudioPlayer player, AudioTrack track, PlayState playState)
        {
            try
            {
                if (playState == PlayState.TrackReady)
                {
                    // Volume is set to its maximum of 1 for every track that becomes ready.
                    player.Volume = 1;
                    // A null or empty Tag (a plain track's Index) means play from the start. Seeking
                    // is tried only when the player allows it. Example: Tag "90000" starts playback
                    // at 1:30.
                    if (player.CanSeek && !String.IsNullOrEmpty(track.Tag))
                    {
                        player.Position = TimeSpan.FromMilliseconds(Convert.ToDouble(track.Tag));
                    }

                    player.Play();
                }
                else if (playState == PlayState.TrackEnded)
                {
                    // A fresh agent process has had no user action yet: the playlist and the
                    // ended track are looked up here as OnUserAction does.
                    if (_playlist == null)
                    {
                        _playlist = PlaylistXML.Load("localplaylist.xml");
                    }
                    if (_currentTrack == null)
                    {
                        _currentTrack = _playlist.Tracks.Where(u => u.Album == (track.Album ?? "") && u.Title == (track.Title ?? "") && u.Artist == (track.Artist ?? "") && u.Source == Uri.UnescapeDataString(track.Source.OriginalString)).FirstOrDefault();
                    }
                    // With shuffle off, the last track ending yields null, and no new track is
                    // set.
                    newtrack = GetNextTrack();
                    if (newtrack != null)
                    {
                        _currentTrack = GetNextTrack();
                        player.Track = _currentTrack.ToAudioTrack();
                    }
                }
            } catch { }
            // Reached whether or not the code above threw, so the request is completed.
            NotifyComplete();
        }

        /// <summary>
        /// Called when the user requests an action using application/system provided UI
        /// </summary>
        /// <param name="player"></param>
        /// <param name="track"></param>
        /// <param name="action"></param>
        /// <param name="param"></param>
        /// <remarks>
        /// User actions do not automatically make any changes in system state; the agent is responsible
        /// for carrying out the user actions if they are supported.
        /// 
        /// Call NotifyComplete() only once, after the agent request has been completed, including async callbacks.
        /// </remarks>
        protected override void OnUserAction(BackgroundAudioPlayer player, AudioTrack track, UserAction action, object param)
        {
            try
            {
                // FileMode.Open throws if localplaylist.xml is missing; the catch below absorbs
                // it.
                if (_playlist == null)
                {
                    _playlist = PlaylistXML.Load("localplaylist.xml");
                }
                if (_currentTrack == null)
                {
                    // Matches the system's current track to a playlist entry. Null fields compare
                    // as empty strings, and Source is compared after unescaping the URI's original
                    // string. With no match it stays null, and skipping starts from the playlist's
                    // ends.
                    _currentTrack = _playlist.Tracks.Where(u => u.Album == (track.Album ?? "") && u.Title == (track.Title ?? "") && u.Artist == (track.Artist ?? "") && u.Source == Uri.UnescapeDataString(track.Source.OriginalString)).FirstOrDefault();
                }
                // Drops the request while another action is being handled; the request is still
                // completed.
                if (!canAction)
                { NotifyComplete(); return; }
                canAction = false;
                switch (action)
                {
                    case UserAction.Play:
                        // Resuming from pause keeps the position; otherwise the current entry is
                        // loaded as a new track.
                        if (player.PlayerState == PlayState.Paused)
                        {
                            player.Play();
                        }
                        else
                        {
                            // A fresh AudioTrack is built and given the incoming Tag, so
                            // TrackReady seeks to that offset.
                            AudioTrack t = _currentTrack.ToAudioTrack();
                            t.BeginEdit();
                            //  copy the position
                            t.Tag = track.Tag;
                            t.EndEdit();
                            // Setting Track raises TrackReady, where playback is started.
                            player.Track = t;
                            if (player.PlayerState == PlayState.Paused)
                            {
                                player.Play();
                            }
                        }

                        canAction = true;
                        break;
                    case UserAction.Pause:
                        player.Pause();
                        canAction = true;
                        break;
                    // With shuffle off, at the last entry nothing changes and the current track
                    // keeps playing.
                    case UserAction.SkipNext:
                        newtrack = GetNextTrack();
                        if (newtrack != null)
                        {
                            _currentTrack = newtrack;
                            player.Track = _currentTrack.ToAudioTrack();
                        }
                        canAction = true;
                        break;
                    // With shuffle off, at the first entry nothing changes and the current track
                    // keeps playing.
                    case UserAction.SkipPrevious:
                        newtrack = GetPreviousTrack();
                        if (newtrack != null)
                        {
                            _currentTrack = newtrack;
                            player.Track = _currentTrack.ToAudioTrack();
                        }
                        canAction = true;
                        break;
                    case UserAction.Seek:
                        // For Seek, param carries the target position as a TimeSpan.
                        player.Position = (TimeSpan)param;
                        canAction = true;
                        break;
                    case UserAction.Stop:
                        player.Stop();
                        canAction = true;
                        break;
                    default:
                        canAction = true;
                        break;
                }
            }catch{ canAction = true; }
            NotifyComplete();
        }

        /// <summary>
        /// Shuffle picks any index in [0, Count), the current one included. In order, returns the
        /// entry after the current one, the first when there is none, and null after the last.
        /// Example: 5 tracks, current at index 4, gives null.
        /// </summary>
        private PlaylistTrack GetNextTrack()
        {
            int i;
            PlaylistTrack newtrack = null;
            if (Shuffle)
            {
                Random r = new Random();
                i = r.Next(_playlist.Tracks.Count);
                newtrack = _playlist.Tracks[i];
            }
            else
            {
                // IndexOf uses reference equality, so _currentTrack must be an object taken from
                // this _playlist. Starting at -1 makes index 0 the next entry.
                i = (_currentTrack == null) ? -1 : _playlist.Tracks.IndexOf(_currentTrack);
                if (i < (_playlist.Tracks.Count - 1))
                {
                    i++;
                    newtrack = _playlist.Tracks[i];
                }
            }
            return newtrack;
        }

        /// <summary>
        /// Mirror of GetNextTrack. With no current track, Count makes the last entry the previous
        /// one; at index 0 it returns null.
        /// </summary>
        private PlaylistTrack GetPreviousTrack()
        {
            int i;
            PlaylistTrack newtrack = null;
            if (Shuffle)
            {
                Random r = new Random();
                i = r.Next(_playlist.Tracks.Count);
                newtrack = _playlist.Tracks[i];
            }
            else
            {
                i = (_currentTrack == null) ? _playlist.Tracks.Count : _playlist.Tracks.IndexOf(_currentTrack);
                if (i > 0)
                {
                    i--;
                    newtrack = _playlist.Tracks[i];
                }
            }
            return newtrack;
        }

        /// <summary>
        /// Implements application specific error handling
        /// </summary>
        /// <param name="player"></param>
        /// <param name="track"></param>
        /// <param name="error"></param>
        /// <param name="isFatal"></param>
        /// <remarks>
        /// This method is invoked when the PlayState becomes Unknown because of an error.
        /// 
        /// Call NotifyComplete() only once, after the agent request has been completed, including async callbacks.
        /// </remarks>
        protected override void OnError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal)
        {
            // A fatal error ends the agent with Abort instead of NotifyComplete; only one of the
            // two is called.
            if (isFatal)
            {
                Abort();
            }
            else
            {
                NotifyComplete();
            }
        }

        /// <summary>
        /// Called when the agent request is getting cancelled
        /// </summary>
        /// <remarks>
        /// Call NotifyComplete() only once, after the agent request has been completed, including async callbacks.
        /// </remarks>
        protected override void OnCancel()
        {
            NotifyComplete();
        }
    }
}
