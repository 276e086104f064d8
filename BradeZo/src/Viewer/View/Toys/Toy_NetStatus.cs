/*
 * Renders a fixed SVG icon beside a parent element. CalcBound puts its centre at ParentDistance
 * and ParentRadian from Parent.KeyPoint. Draw maps Position, Size and Bound to screen values and
 * draws the image cached under Info.Img.
 */
using Newtonsoft.Json;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using System.Windows;

namespace BradeZo.Viewer.View.Toys
{
    public class Toy_NetStatus : AttachToy
    {
        public static ToyInfo Info { get; set; } = new ToyInfo()
        {
            Enable = true,
            Name = @"网络状态",
            Description = @"表示设备的连接状态或网络优良",
            Type = typeof(Toy_NetStatus),
            Img = Associate.GetApplicationDirectory() + @"\Resources\SysImgs\无线网.svg",
        };

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            // Drawing stops when the parent is missing or not visible. The cached image may be
            // null.
            if (Parent == null || !Parent.GetVisible()) return;
            this.SPos = DrawingAsset.ConvertPoint(Position);
            this.SSize = DrawingAsset.ConvertSize(Size);
            this.SBound = DrawingAsset.ConvertRectToWorld(Bound);
            var skbmp = DrawingAsset.SKImageLib[Info.Img];
            SKImage skImage = skbmp?.SKImageSource;
            DrawingAsset.DrawImage(canvas, skImage, SPos, SSize, 1);
            base.Draw(canvas, from);
        }

        public override void CalcBound()
        {
            // Bound is recalculated only when a parent exists and no project is loading.
            if (Global.Instance.LoadingProject || Parent == null) return;
            // The icon is centred on the circle point. A 30x20 size shifts the corner by
            // (-15,-10).
            Position = GeometryHelper.GetPointOnCircle(Parent.KeyPoint, ParentDistance, ParentRadian) + new Vector(-Size.Width / 2, -Size.Height / 2);
            Bound = new Rect(Position, Size);
            base.CalcBound();
        }
    }
}
