// Stand-in for the WriteableBitmapEx library's Resize, Clone and Blit, working on the ARGB pixels
// of the imaging stand-in.
namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        public enum Interpolation
        {
            NearestNeighbor
        }

        /// <summary>
        /// The interpolation argument is ignored, and this stub always samples the nearest pixel;
        /// the library can also resize bilinearly.
        /// </summary>
        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            var result = new WriteableBitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result.Pixels[y * width + x] = bmp.Pixels[y * bmp.PixelHeight / height * bmp.PixelWidth + x * bmp.PixelWidth / width];
            return result;
        }

        public static WriteableBitmap Clone(this WriteableBitmap bmp)
        {
            return new WriteableBitmap(bmp);
        }

        /// <summary>Draws sourceRect of source over destRect, scaled to it and blended by the source's alpha.</summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            for (int y = 0; y < (int)destRect.Height; y++)
            {
                for (int x = 0; x < (int)destRect.Width; x++)
                {
                    int dx = (int)destRect.X + x, dy = (int)destRect.Y + y;
                    int sx = (int)(sourceRect.X + x * sourceRect.Width / destRect.Width);
                    int sy = (int)(sourceRect.Y + y * sourceRect.Height / destRect.Height);
                    if (dx < 0 || dy < 0 || dx >= bmp.PixelWidth || dy >= bmp.PixelHeight || sx >= source.PixelWidth || sy >= source.PixelHeight)
                        continue;
                    bmp.Pixels[dy * bmp.PixelWidth + dx] = Blend(source.Pixels[sy * source.PixelWidth + sx], bmp.Pixels[dy * bmp.PixelWidth + dx]);
                }
            }
        }

        private static int Blend(int over, int under)
        {
            int alpha = (over >> 24) & 0xFF;
            int result = (alpha + (((under >> 24) & 0xFF) * (255 - alpha) / 255)) << 24;
            for (int shift = 0; shift < 24; shift += 8)
                result |= ((((over >> shift) & 0xFF) * alpha + ((under >> shift) & 0xFF) * (255 - alpha)) / 255) << shift;
            return result;
        }
    }
}
