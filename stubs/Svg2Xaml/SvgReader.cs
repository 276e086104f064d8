// Stand-in for Svg2Xaml's SvgReader (the Svg2Xaml package is not served here): the served Svg
// package reads and draws the SVG; the drawing comes back as a WPF DrawingImage of the SVG's
// own size, holding the picture drawn at a resolution fit for zooming in.
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Svg;

namespace Svg2Xaml
{
    public class SvgReaderOptions
    {
        /// <summary>Leave out filter effects (blur, drop shadows …).</summary>
        public bool IgnoreEffects { get; set; }
    }

    public static class SvgReader
    {
        /// <summary>Pixels on the longer side of the picture kept in the image, unless the SVG is larger.</summary>
        private const double RasterSide = 1024;

        public static DrawingImage Load(Stream stream, SvgReaderOptions options)
        {
            var document = SvgDocument.Open<SvgDocument>(stream);
            if (options?.IgnoreEffects == true)
            {
                foreach (var element in document.Descendants().OfType<SvgVisualElement>())
                    element.Filter = null;
            }

            var size = document.GetDimensions();
            double width = size.Width, height = size.Height;
            if (width <= 0 || height <= 0)
                return null;
            double scale = Math.Max(1, RasterSide / Math.Max(width, height));

            BitmapSource picture;
            using (var bitmap = document.Draw((int)Math.Ceiling(width * scale), (int)Math.Ceiling(height * scale)))
            using (var png = new MemoryStream())
            {
                bitmap.Save(png, ImageFormat.Png);
                png.Position = 0;
                picture = BitmapFrame.Create(png, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            return new DrawingImage(new ImageDrawing(picture, new Rect(0, 0, width, height)));
        }
    }
}
