// Stand-in for the phone SDK's System.Windows members that the built code calls.
using System.IO;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        private static readonly Application _current = new Application();

        public static Application Current { get { return _current; } }

        // The phone raises it for exceptions that nothing handles; nothing here does.
#pragma warning disable CS0067
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
#pragma warning restore CS0067

        /// <summary>
        /// Reads "/Assembly;component/path" from the application's output folder, where the
        /// app project copies its content files; null when there is no such file.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string uri = uriResource.OriginalString;
            string path = Path.Combine(AppContext.BaseDirectory, uri.Substring(uri.IndexOf(";component/") + ";component/".Length));
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path), null) : null;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; }

        public static bool operator >(Duration duration, TimeSpan timeSpan) { return duration.TimeSpan > timeSpan; }

        public static bool operator <(Duration duration, TimeSpan timeSpan) { return duration.TimeSpan < timeSpan; }
    }

    public struct Rect
    {
        /// <summary>
        /// Negative widths and heights are accepted here, whereas the platform's Rect throws for
        /// them.
        /// </summary>
        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    public enum TextWrapping
    {
        Wrap
    }

    public class UIElement
    {
        /// <summary>
        /// Opacity starts at 0 in this stub, whereas the platform's UIElement starts at 1.
        /// </summary>
        public double Opacity { get; set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        /// <summary>
        /// The content type is dropped here; the platform's StreamResourceInfo keeps it in
        /// ContentType.
        /// </summary>
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }
}
