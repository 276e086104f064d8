/*
 * Describes one guide line segment from P1 to P2. It has a name, an owning drawing and stroke
 * settings. By default the colour is parsed from a hex string into an SKColor and the width is 3.
 */
using BradeZo.Modules.Algorithm;
using SkiaSharp.Views.WPF;

namespace BradeZo.Viewer.View
{
    public class GuideLine
    {
        public SDrawing Parent { get; set; }

        public string Name { get; set; }

        public System.Windows.Point P1 { get; set; }

        public System.Windows.Point P2 { get; set; }

        public SkiaSharp.SKColor Color { get; set; } = CoreHelper.ToColor("#FFD400").ToSKColor();

        public double StrokeWidth { get; set; } = 3;
    }
}
