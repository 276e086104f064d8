// Stand-in for OxyPlot.Wpf.PngExporter (the OxyPlot.Wpf package is not served here): renders a
// plot model to a WPF bitmap through the served OxyPlot.SkiaSharp exporter.
using System.IO;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class PngExporter
    {
        /// <summary>Width of the bitmap in pixels.</summary>
        public int Width { get; set; } = 600;

        /// <summary>Height of the bitmap in pixels.</summary>
        public int Height { get; set; } = 400;

        /// <summary>Resolution in dots per inch; 96 draws at the model's own scale.</summary>
        public double Resolution { get; set; } = 96;

        public BitmapSource ExportToBitmap(IPlotModel model)
        {
            var exporter = new OxyPlot.SkiaSharp.PngExporter
            {
                Width = Width,
                Height = Height,
                Dpi = (float)Resolution,
            };
            using var stream = new MemoryStream();
            exporter.Export(model, stream);
            stream.Position = 0;
            var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            BitmapSource frame = decoder.Frames[0];
            frame.Freeze();
            return frame;
        }
    }
}
