/*
 * Draws a fixed image icon tied to a parent element. CalcBound locates it on a circle around the
 * parent's KeyPoint and centres it there. Draw converts the placement to screen values and draws
 * the cached image for Info.Img.
 */
using Newtonsoft.Json;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using System.Windows;

namespace BradeZo.Viewer.View.Toys
{
    public class Toy_TrafficLight : AttachToy
    {
        public static ToyInfo Info { get; set; } = new ToyInfo()
        {
            Enable = true,
            Name = @"交通灯",
            Description = @"交通灯信号",
            Type = typeof(Toy_TrafficLight),
            Img = Associate.GetApplicationDirectory() + @"\Resources\SysImgs\红绿灯.svg",
        };

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            // No drawing happens when the parent is null or hidden. A missing image reaches
            // DrawImage as null.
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
            // This is skipped during project loading or without a parent, keeping the earlier
            // Position.
            if (Global.Instance.LoadingProject || Parent == null) return;
            // Subtracting half of Size centres the icon. A 16x32 size moves it by (-8,-16).
            Position = GeometryHelper.GetPointOnCircle(Parent.KeyPoint, ParentDistance, ParentRadian) + new Vector(-Size.Width / 2, -Size.Height / 2);
            Bound = new Rect(Position, Size);
            base.CalcBound();
        }
    }
}
