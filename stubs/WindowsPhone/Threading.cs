// Stand-in for the phone SDK's dispatcher and DispatcherTimer. There is no UI thread here:
// work meant for it runs under one lock, so that timer ticks and media events come one at a time.
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        /// <summary>Held while anything runs that the phone would run on its UI thread.</summary>
        internal static readonly object UIThread = new object();

        public void BeginInvoke(Action a)
        {
            lock (UIThread) a();
        }
    }

    /// <summary>Raises Tick every Interval while enabled, on a timer thread.</summary>
    public class DispatcherTimer
    {
        private Timer _timer;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get { return _timer != null; } }

        public event EventHandler Tick;

        public void Start()
        {
            if (_timer == null)
                _timer = new Timer(_ => OnTick(), null, Interval, Interval);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            lock (Dispatcher.UIThread)
            {
                if (IsEnabled)
                    Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
