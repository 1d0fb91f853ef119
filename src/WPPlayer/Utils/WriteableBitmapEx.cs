/*
 * Stamps translucent text onto an image. The input is scaled to 173 by 173 pixels, the text is
 * rendered into a bitmap of the same size, and that bitmap is copied onto a clone at offset 10,
 * 10.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WPPlayer.Utils
{
    public static class WriteableBitmapEx
    {
        public static WriteableBitmap Watermark(this WriteableBitmap input, string watermark, Color color = default(Color), double fontSize = 50, double opacity = 0.25)
        {
            // An unset color, the all-zero default, becomes white, so transparent black cannot be
            // requested.
            WriteableBitmap watermarkImage = GetTextBitmap(watermark, fontSize, color == default(Color) ? Colors.White : color, opacity);
            input = input.Resize(173, 173, WriteableBitmapExtensions.Interpolation.NearestNeighbor);

            int width = watermarkImage.PixelWidth;
            int height = watermarkImage.PixelHeight;

            WriteableBitmap result = input.Clone();
            result.Blit(new System.Windows.Rect(10, 10, width, height), watermarkImage, new System.Windows.Rect(0, 0, width, height));

            return result;
        }

        private static WriteableBitmap GetTextBitmap(string text, double fontSize, Color color, double opacity)
        {
            // Wrapping within the 173-pixel width breaks long text into lines instead of clipping
            // it at one line.
            TextBlock textBlock = new TextBlock()
            {
                Width = 173,
                Height = 173,
                TextWrapping = TextWrapping.Wrap,
                Text = text,
                FontSize = fontSize,
                Foreground = new SolidColorBrush(color),
                Opacity = opacity

            };
            // Render draws the text block at its own size and opacity, and Invalidate makes those
            // pixels show in the bitmap.
            WriteableBitmap bitmap = new WriteableBitmap((int)textBlock.Width, (int)textBlock.Height);
            bitmap.Render(textBlock, null);
            bitmap.Invalidate();
            return bitmap;
            
        }
    }
}
