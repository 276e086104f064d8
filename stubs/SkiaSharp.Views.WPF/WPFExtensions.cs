// Stand-in for SkiaSharp.Views.WPF.WPFExtensions (the package is not served here): conversions
// between WPF values and SkiaSharp values.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SkiaSharp.Views.WPF
{
    public static class WPFExtensions
    {
        public static SKColor ToSKColor(this Color color) => new SKColor(color.R, color.G, color.B, color.A);

        public static Color ToColor(this SKColor color) => Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);

        public static SKPoint ToSKPoint(this Point point) => new SKPoint((float)point.X, (float)point.Y);

        public static Point ToPoint(this SKPoint point) => new Point(point.X, point.Y);

        public static SKSize ToSKSize(this Size size) => new SKSize((float)size.Width, (float)size.Height);

        public static Size ToSize(this SKSize size) => new Size(size.Width, size.Height);

        public static SKRect ToSKRect(this Rect rect) => new SKRect((float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom);

        /// <summary>Copies the bitmap's pixels into a SkiaSharp image (premultiplied BGRA).</summary>
        public static SKImage ToSKImage(this BitmapSource bitmap)
        {
            if (bitmap == null)
                return null;
            BitmapSource source = bitmap.Format == PixelFormats.Pbgra32 ? bitmap : new FormatConvertedBitmap(bitmap, PixelFormats.Pbgra32, null, 0);
            int width = source.PixelWidth, height = source.PixelHeight;
            if (width <= 0 || height <= 0)
                return null;
            int stride = width * 4;
            var pixels = new byte[stride * height];
            source.CopyPixels(pixels, stride, 0);
            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            return SKImage.FromPixelCopy(info, pixels, stride);
        }
    }
}
