// Stand-in for the phone SDK's MediaElement, a device: it opens a stream for its length and plays
// it on the clock (MediaClock), raising MediaOpened, MediaEnded and CurrentStateChanged. It reads
// the stream for as long as it plays it: a stream closed under it fails the media, which closes.
using System.IO;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Media
{
    /// <summary>
    /// This enum has only four states; the platform's also has Opening and Buffering, among others.
    /// </summary>
    public enum MediaElementState
    {
        Closed,
        Stopped,
        Playing,
        Paused
    }
}

namespace System.Windows.Controls
{
    public class MediaElement : UIElement
    {
        private readonly MediaClock _clock;
        private MediaElementState _state = MediaElementState.Closed;
        private Uri _source;
        private Stream _stream;

        public MediaElement()
        {
            _clock = new MediaClock(() =>
            {
                SetState(MediaElementState.Stopped);
                MediaEnded?.Invoke(this, new RoutedEventArgs());
            });
        }

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event RoutedEventHandler CurrentStateChanged;

        public double Volume { get; set; }
        /// <summary>
        /// This stub never acts on AutoPlay, which defaults to false here; on the platform it
        /// defaults to true and starts playback once media opens.
        /// </summary>
        public bool AutoPlay { get; set; }
        public bool IsMuted { get; set; }
        public object Tag { get; set; }

        public MediaElementState CurrentState { get { return _state; } }

        public bool CanSeek { get { return _state != MediaElementState.Closed; } }

        public Duration NaturalDuration { get { return new Duration(_clock.Length); } }

        public TimeSpan Position
        {
            get { lock (Dispatcher.UIThread) return _clock.Position; }
            set { lock (Dispatcher.UIThread) _clock.Position = value; }
        }

        /// <summary>Setting null closes the media.</summary>
        public Uri Source
        {
            get { return _source; }
            set
            {
                lock (Dispatcher.UIThread)
                {
                    _source = value;
                    if (value == null)
                    {
                        _clock.Load(TimeSpan.Zero);
                        SetState(MediaElementState.Closed);
                    }
                }
            }
        }

        /// <summary>Reads the mp3 stream's length, then raises MediaOpened with the media stopped at zero.</summary>
        public void SetSource(Stream stream)
        {
            lock (Dispatcher.UIThread)
            {
                _stream = stream;
                // The media opens inside the call and stays stopped; the platform opens it
                // asynchronously, raises MediaOpened later and, with AutoPlay on, plays.
                _clock.Load(MediaClock.LengthOf(stream, ".mp3"));
                SetState(MediaElementState.Stopped);
                MediaOpened?.Invoke(this, new RoutedEventArgs());
            }
        }

        public void Play()
        {
            lock (Dispatcher.UIThread)
            {
                if (_state == MediaElementState.Closed)
                    return;
                if (!_stream.CanRead)
                {
                    _clock.Load(TimeSpan.Zero);
                    SetState(MediaElementState.Closed);
                    return;
                }
                _clock.Run();
                SetState(MediaElementState.Playing);
            }
        }

        public void Pause()
        {
            lock (Dispatcher.UIThread)
            {
                if (_state == MediaElementState.Closed)
                    return;
                _clock.Hold();
                SetState(MediaElementState.Paused);
            }
        }

        private void SetState(MediaElementState state)
        {
            if (_state == state)
                return;
            _state = state;
            CurrentStateChanged?.Invoke(this, new RoutedEventArgs());
        }
    }
}
