// Part of the phone SDK stand-in: the playing position of a media file, run on the wall clock
// for the file's length (no sound is made). Its users hold Dispatcher.UIThread when they call it.
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows.Media
{
    internal sealed class MediaClock
    {
        private readonly Action _ended;
        private readonly Stopwatch _running = new Stopwatch();
        private TimeSpan _start;
        private Timer _endTimer;
        private int _generation;

        /// <param name="ended">Called, under the UI lock, when the position reaches Length while running.</param>
        public MediaClock(Action ended)
        {
            _ended = ended;
        }

        public TimeSpan Length { get; private set; }

        public TimeSpan Position
        {
            get
            {
                TimeSpan position = _start + _running.Elapsed;
                return position > Length ? Length : position;
            }
            set
            {
                _start = value < TimeSpan.Zero ? TimeSpan.Zero : value > Length ? Length : value;
                if (_running.IsRunning)
                    _running.Restart();
                else
                    _running.Reset();
                ScheduleEnd();
            }
        }

        /// <summary>Holds the clock at zero over a new file of the given length.</summary>
        public void Load(TimeSpan length)
        {
            _running.Reset();
            Length = length;
            Position = TimeSpan.Zero;
        }

        public void Run()
        {
            if (!_running.IsRunning)
            {
                _running.Start();
                ScheduleEnd();
            }
        }

        public void Hold()
        {
            _start = Position;
            _running.Reset();
            ScheduleEnd();
        }

        private void ScheduleEnd()
        {
            int generation = ++_generation;
            _endTimer?.Dispose();
            _endTimer = null;
            if (!_running.IsRunning)
                return;
            _endTimer = new Timer(_ =>
            {
                lock (Dispatcher.UIThread)
                {
                    if (generation != _generation)
                        return;
                    Hold();
                    _ended();
                }
            }, null, Length - Position, Timeout.InfiniteTimeSpan);
        }

        /// <summary>The play length of an audio stream, read by TagLibSharp; the stream stays open.</summary>
        public static TimeSpan LengthOf(Stream stream, string extension)
        {
            using (var file = TagLib.File.Create(new Stubs.StreamFileAbstraction(stream), "taglib/" + extension.TrimStart('.').ToLowerInvariant(), TagLib.ReadStyle.Average))
            {
                return file.Properties.Duration;
            }
        }
    }
}
