// Stand-in for the phone SDK's imaging, a plain renderer: bitmaps hold ARGB pixels, decoded by
// StbImageSharp and encoded to JPEG by StbImageWriteSharp; text is not drawn.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace System.Windows.Media
{
    public readonly record struct Color(byte A, byte R, byte G, byte B);

    public static class Colors
    {
        public static Color White { get { return new Color(255, 255, 255, 255); } }
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class Transform
    {
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Media;

    public class TextBlock : UIElement
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public string Text { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource
    {
        /// <summary>One int a pixel, ARGB, row by row.</summary>
        internal int[] _pixels = new int[0];

        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        public void SetSource(Stream streamSource)
        {
            ImageResult image = ImageResult.FromStream(streamSource, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            PixelWidth = image.Width;
            PixelHeight = image.Height;
            _pixels = new int[image.Width * image.Height];
            for (int i = 0; i < _pixels.Length; i++)
            {
                byte[] d = image.Data;
                // Silverlight's WriteableBitmap keeps its pixels as premultiplied ARGB, but this
                // stub packs the decoded colour straight, without multiplying by alpha, so any
                // pixel that is not fully opaque holds other values than it would on the phone.
                _pixels[i] = d[i * 4 + 3] << 24 | d[i * 4] << 16 | d[i * 4 + 1] << 8 | d[i * 4 + 2];
            }
        }
    }

    public class BitmapImage : BitmapSource
    {
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            _pixels = (int[])source._pixels.Clone();
        }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            _pixels = new int[pixelWidth * pixelHeight];
        }

        public int[] Pixels { get { return _pixels; } }

        /// <summary>A plain renderer: the element leaves the pixels as they are.</summary>
        public void Render(UIElement element, Transform transform)
        {
        }

        /// <summary>
        /// On the phone Invalidate asks for the bitmap to be redrawn on screen; this stub shows
        /// nothing, so the call does nothing.
        /// </summary>
        public void Invalidate()
        {
        }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            int[] pixels = bitmap.Resize(targetWidth, targetHeight, WriteableBitmapExtensions.Interpolation.NearestNeighbor).Pixels;
            var data = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                data[i * 4] = (byte)(pixels[i] >> 16);
                data[i * 4 + 1] = (byte)(pixels[i] >> 8);
                data[i * 4 + 2] = (byte)pixels[i];
                data[i * 4 + 3] = (byte)(pixels[i] >> 24);
            }
            new ImageWriter().WriteJpg(data, targetWidth, targetHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, targetStream, quality);
        }
    }
}
