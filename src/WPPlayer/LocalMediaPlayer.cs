/*
 * Plays a playlist through a page's MediaElement, reading each file from isolated storage and
 * treating cue tracks as millisecond windows, from Index to EndIndex, inside a larger file.
 * SetTrack opens a new source or reuses the loaded one. The MediaOpened handler then seeks to the
 * track start plus a stored offset, and either plays or pauses. Tracks advance from three places:
 * MediaEnded, a 100 ms timer that watches for a cue track's end, and explicit NextTrack calls. All
 * of them follow the persisted shuffle and repeat settings.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using WPPlayerAudioPlaybackAgent;
using System.Windows.Threading;

namespace WPPlayer
{
    public class LocalMediaPlayer
    {
        private MediaElement _mediaElement;
        /// <summary>
        /// Next and previous locate the current track with IndexOf, so _currentTrack must be one of
        /// these Tracks entries for a neighbour to be found.
        /// </summary>
        private PlaylistXML _playlist;
        private PlaylistTrack _currentTrack;
        private DispatcherTimer _cueEndTimer;
        /// <summary>
        /// Start position relative to the track, applied by the MediaOpened handler after the
        /// source opens; it is zero unless SetTrack got an offset.
        /// </summary>
        private TimeSpan _offset;
        /// <summary>
        /// Stream feeding the element; SetTrack replaces it only when it opens a different file.
        /// </summary>
        private IsolatedStorageFileStream _fileStream;

        /// <summary>
        /// Raised with null event args at the end of each MediaOpened run, including SetTrack's
        /// reuse path.
        /// </summary>
        public EventHandler TrackChange;

        /// <summary>
        /// Stored under "shuffle" and, being static, shared by every instance; false when nothing
        /// is stored.
        /// </summary>
        public static bool Shuffle
        {
            get
            {
                bool data;
                if (AppSettings.TryGetSetting<bool>("shuffle", out data))
                {
                    return data;
                }
                return false;
            }
            set
            {
                AppSettings.StoreSetting<bool>("shuffle", value);
            }
        }

        /// <summary>
        /// True when no "backplay" setting is stored; nothing in this class reads it.
        /// </summary>
        public static bool IsBackgroundPlay
        {
            get
            {
                bool data;
                if (AppSettings.TryGetSetting<bool>("backplay", out data))
                {
                    return data;
                }
                return true;
            }
            set
            {
                AppSettings.StoreSetting<bool>("backplay", value);
            }
        }

        /// <summary>
        /// Only NextTrack consults this; PreviousTrack ignores it.
        /// </summary>
        public static ReperatVariant Repeat
        {
            get
            {
                ReperatVariant data;
                if (AppSettings.TryGetSetting<ReperatVariant>("repeat", out data))
                {
                    return data;
                }
                return ReperatVariant.Off;
            }
            set
            {
                AppSettings.StoreSetting<ReperatVariant>("repeat", value);
            }
        }

        public MediaElement MediaPlayer
        {
            get
            { return _mediaElement; }
        }

        public PlaylistTrack CurrentTrack
        {
            get { return _currentTrack; }
            set { _currentTrack = value; }
        }

        /// <summary>
        /// For a cue track, the Index in milliseconds is subtracted from the element's position, so
        /// an element at 75000 ms with Index 60000 gives 15 s.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                if (_currentTrack.FromCue)
                {
                    return _mediaElement.Position - TimeSpan.FromMilliseconds(Convert.ToDouble(_currentTrack.Index));
                }
                else
                {
                    return _mediaElement.Position;
                }
            }
        }

        /// <summary>
        /// A cue track's length comes from its stored Duration in milliseconds, not from the whole
        /// file's natural duration.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                if (_currentTrack.FromCue)
                {
                    return TimeSpan.FromMilliseconds(Convert.ToDouble(_currentTrack.Duration));
                }
                else
                {
                    return _mediaElement.NaturalDuration.TimeSpan;
                }
            }
        }

        /// <summary>
        /// Neither ref parameter is reassigned. With AutoPlay off, playback starts only when the
        /// MediaOpened handler calls Play, and the cue-end timer runs from construction onward.
        /// </summary>
        public LocalMediaPlayer(ref MediaElement mediaElement, ref PlaylistXML playlist)
        {
            _playlist = playlist;
            _mediaElement = mediaElement;
            _mediaElement.MediaEnded += new System.Windows.RoutedEventHandler(_mediaElement_MediaEnded);
            _mediaElement.Volume = 1.0;
            _mediaElement.AutoPlay = false;
            _mediaElement.MediaOpened += _mediaElement_MediaOpened;
            _cueEndTimer = new DispatcherTimer();
            _cueEndTimer.Interval = TimeSpan.FromMilliseconds(100);
            _cueEndTimer.Tick += CheckEndCueTrack;
            _cueEndTimer.Start();
        }

        public void SetTrack(PlaylistTrack item, TimeSpan? offset = null, bool PlayOrPause = true)
        {
            // The flag reaches the MediaOpened handler as a string in Tag, where Convert.ToBoolean
            // reads it back.
            _mediaElement.Tag = PlayOrPause.ToString();

            // The offset arrives in file time, so a cue track's Index is subtracted for the
            // handler to add back: offset 70 s with Index 60000 stores 10 s.
            if (offset.HasValue) { _offset = offset.Value - (item.FromCue ? TimeSpan.FromMilliseconds(Convert.ToDouble(item.Index)) : TimeSpan.Zero); }
            else { _offset = TimeSpan.Zero; }
            // A file is opened only for the first track, a different source or a closed element;
            // otherwise the loaded source is reused.
            if (_currentTrack == null || _currentTrack.Source != item.Source || _mediaElement.CurrentState == MediaElementState.Closed)
            {
                _currentTrack = item;
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A missing file returns here with _currentTrack already changed and the old
                    // source still loaded.
                    if (!storage.FileExists(item.Source))
                    {
                        return;
                    }
                    // The element reads the stream for as long as it plays it, so the stream is
                    // closed only once the next one has replaced it.
                    IsolatedStorageFileStream previousStream = _fileStream;
                    _fileStream = storage.OpenFile(item.Source, FileMode.Open, FileAccess.Read);
                    _mediaElement.SetSource(_fileStream);
                    if (previousStream != null)
                    {
                        previousStream.Dispose();
                    }
                }
            }
            else
            {
                _currentTrack = item;
                // Keeping the source raises no MediaOpened event, so the handler is called
                // directly to seek to the new track's start and apply the play or pause choice.
                _mediaElement_MediaOpened(_mediaElement, null);
            }
        }

        /// <summary>
        /// A cue track ends inside its file, so MediaEnded does not mark its end; this tick
        /// advances once the element position reaches EndIndex milliseconds.
        /// </summary>
        private void CheckEndCueTrack(object sender, EventArgs args)
        {
            if (_mediaElement.CurrentState == MediaElementState.Playing && _currentTrack.FromCue)
            {
                if (_mediaElement.Position.TotalMilliseconds >= Convert.ToDouble(_currentTrack.EndIndex))
                {
                    NextTrack();
                }
            }
        }

        public void Seek(TimeSpan position, SeekOrigin seekOrigin = SeekOrigin.Current)
        {
            if (_currentTrack.FromCue)
            {
                double targetPosition = 0;

                switch (seekOrigin)
                {
                    case SeekOrigin.Current:
                        // Position is relative to the track start: Index 60000 with position 5 s
                        // gives 65000 ms.
                        targetPosition = Convert.ToDouble(_currentTrack.Index) + position.TotalMilliseconds;
                        break;
                    case SeekOrigin.Begin:
                        // The Index terms cancel, so Begin uses position as an absolute file time.
                        targetPosition = Convert.ToDouble(_currentTrack.Index) + (position.TotalMilliseconds - Convert.ToDouble(_currentTrack.Index));
                        break;
                }

                // Targets outside Index to EndIndex are dropped without seeking.
                if (_mediaElement.CanSeek && targetPosition >= Convert.ToDouble(_currentTrack.Index) && Convert.ToDouble(_currentTrack.EndIndex) >= targetPosition)
                {
                    _mediaElement.Position = TimeSpan.FromMilliseconds(targetPosition);
                }
            }
            else
            {
                if (_mediaElement.CanSeek && position.TotalMilliseconds > 0 && _mediaElement.NaturalDuration > position) // Prevent the position from going over or below the duration of the song
                {
                    _mediaElement.Position = position;
                }
            }
        }

        public void NextTrack()
        {
            int indexCurrentTrack;

            // Each call uses a fresh Random over the whole playlist, so the current track can be
            // drawn again.
            if (Shuffle)
            {
                Random rnd = new Random();
                indexCurrentTrack = rnd.Next(_playlist.Tracks.Count);
                SetTrack(_playlist.Tracks[indexCurrentTrack]);
                return;
            }

            // Past the album's last track, the playlist's last track too, this goes back to that
            // album's first track in playlist order.
            if (Repeat == ReperatVariant.Album && _currentTrack != null)
            {
                // With tracks A1, A2, B1 and A2 playing, the next entry B1 belongs to another
                // album, so playback returns to A1.
                indexCurrentTrack = _currentTrack == null ? -1 : _playlist.Tracks.IndexOf(_currentTrack);
                indexCurrentTrack++;
                if (indexCurrentTrack == _playlist.Tracks.Count || _playlist.Tracks[indexCurrentTrack].Album != _currentTrack.Album)
                {
                    var track = _playlist.Tracks.Where(u => u.Album == _currentTrack.Album).First();
                    SetTrack(track);
                }
                else
                {
                    SetTrack(_playlist.Tracks[indexCurrentTrack]);
                }
                return;
            }
            if (Repeat == ReperatVariant.Track && _currentTrack != null)
            {
                // The same source with an open element takes SetTrack's reuse path, which seeks
                // back to the track's start.
                SetTrack(_currentTrack);
                return;
            }
            // Also reached when a repeat mode is set but no track is current. At the last track
            // nothing happens, and a track missing from the list (IndexOf -1) moves to the first.
            if (Repeat == ReperatVariant.Off || _currentTrack == null)
            {
                indexCurrentTrack = _currentTrack == null ? -1 : _playlist.Tracks.IndexOf(_currentTrack);
                if (indexCurrentTrack < _playlist.Tracks.Count - 1)
                {
                    indexCurrentTrack++;
                    SetTrack(_playlist.Tracks[indexCurrentTrack]);
                }
                return;
            }
        }
        public void PreviousTrack()
        {
            int indexCurrentTrack;

            if (Shuffle)
            {
                Random rnd = new Random();
                indexCurrentTrack = rnd.Next(_playlist.Tracks.Count);
                SetTrack(_playlist.Tracks[indexCurrentTrack]);
                return;
            }

            // With no current track the start is Count, so stepping back lands on the last track;
            // at the first track, or one not in the list, nothing happens.
            indexCurrentTrack = _currentTrack == null ? _playlist.Tracks.Count : _playlist.Tracks.IndexOf(_currentTrack);
            if (indexCurrentTrack > 0)
            {
                indexCurrentTrack--;
                SetTrack(_playlist.Tracks[indexCurrentTrack]);
            }
        }
        public void Play()
        {
            // SetTrack's default plays once the source opens, so no Play call follows.
            if (_currentTrack == null && _playlist.Tracks.Count > 0)
            {
                SetTrack(_playlist.Tracks[0]);
                return;
            }
            // An empty playlist leaves no track to open.
            if (_mediaElement.CurrentState == MediaElementState.Closed)
            {
                if (_currentTrack != null)
                {
                    SetTrack(_currentTrack);
                }
                return;
            }
            _mediaElement.Play();
        }
        public void Pause()
        {
            _mediaElement.Pause();
        }

        /// <summary>
        /// SetTrack also calls this directly, with null args, when it reuses the source.
        /// </summary>
        void _mediaElement_MediaOpened(object sender, EventArgs args)
        {
            MediaElement mediaElement = (MediaElement)sender;
            // An element that is not playing is started silently before the seek; both branches
            // below restore volume 1.0.
            if (mediaElement.CurrentState != MediaElementState.Playing)
            {
                mediaElement.Volume = 0.0;
                mediaElement.Play();
            }
            if (mediaElement.CanSeek)
            {
                // Seeks to the track start (the cue Index, or zero) plus the relative offset from
                // SetTrack.
                mediaElement.Position = (_currentTrack.FromCue ? TimeSpan.FromMilliseconds(Convert.ToDouble(_currentTrack.Index)) : TimeSpan.Zero) + _offset;
            }
            if (Convert.ToBoolean(_mediaElement.Tag))
            {
                mediaElement.Volume = 1.0;
            }
            else
            {
                mediaElement.Volume = 1.0;
                // Paused when SetTrack was asked not to play.
                mediaElement.Pause();
            }
            if (_offset != TimeSpan.Zero)
            {
                // Blocks the calling thread for 1.2 s whenever playback resumes at an offset.
                Thread.Sleep(1200);
            }
            if (_mediaElement.IsMuted) 
            _mediaElement.IsMuted = false;

            if (TrackChange != null)
            {
                TrackChange.Invoke(this, null);
            }
        }

        void _mediaElement_MediaEnded(object sender, EventArgs args)
        {
            // A file reaching its end advances by the same shuffle and repeat rules as an explicit
            // next.
            NextTrack();
        }

        public enum ReperatVariant
        {
            Album,
            Track,
            Off
        }
    }
}
