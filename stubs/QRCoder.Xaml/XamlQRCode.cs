// Stand-in for QRCoder.Xaml.XamlQRCode (the QRCoder.Xaml package is not served here): turns the
// module matrix that QRCoder's QRCodeGenerator makes into a WPF DrawingImage.
using System.Windows;
using System.Windows.Media;

namespace QRCoder.Xaml
{
    public class XamlQRCode
    {
        private readonly QRCodeData data;

        public XamlQRCode(QRCodeData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Dark modules in black on a white square, each module pixelsPerModule units wide; the
        /// quiet zone QRCoder put in the matrix is kept.
        /// </summary>
        public DrawingImage GetGraphic(int pixelsPerModule)
        {
            var matrix = data.ModuleMatrix;
            int size = matrix.Count;
            double side = size * pixelsPerModule;

            var dark = new GeometryGroup { FillRule = FillRule.Nonzero };
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    if (matrix[y][x])
                        dark.Children.Add(new RectangleGeometry(new Rect(x * pixelsPerModule, y * pixelsPerModule, pixelsPerModule, pixelsPerModule)));
                }
            }

            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, side, side))));
            drawing.Children.Add(new GeometryDrawing(Brushes.Black, null, dark));
            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }
    }
}
