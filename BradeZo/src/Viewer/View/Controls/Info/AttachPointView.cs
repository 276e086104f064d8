/*
 * Draws a small circular marker at the canvas-wide attach point,
 * Global.Canvas.AttachPointPosition, and not at its own Position. CalcBound reads that shared
 * point to decide whether the view is visible and to place an 8×8 bound centered on it, so it must
 * run whenever the point changes and before anything relies on Bound. Draw skips the marker when
 * the view is the main attach point or is hidden, while DrawGlobal paints it without either check.
 */
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static System.Windows.Forms.LinkLabel;

namespace BradeZo.Viewer.View.Controls.Info
{
    public class AttachPointView : GlobalView, ISelectionDrawing
    {
        public void baseInit()
        {
            // Size must be set before the constructor's CalcBound runs, because CalcBound offsets
            // Position by half of it.
            Size = new Size(8, 8);
        }

        public Point Center { get; set; } = new Point(55, 100);

        public double Radian { get; set; } = 0;

        public override bool WithZoomAndScale { get; set; } = true;

        private Point position = new Point(0, 0);
        private System.Windows.Media.Color fillColor = CoreHelper.ToColor("#30FFF400");
        private System.Windows.Media.Color strokeColor = CoreHelper.ToColor("#FFF400");

        public override bool CanSelect { get; set; } = false;
        public override bool Visible { get; set; } = true;
        public bool IsMainAttachPoint { get; set; } = false;
        public AttachPointView()
        {
            baseInit();
            CalcBound();
        }

        public Point PrevPosition { get; set; }
        [Copiable(true, false)]
        public Point Position
        {
            get => position;
            set
            {
                // This reads the getter first, so PrevPosition keeps the value that is being
                // replaced.
                PrevPosition = Position;
                position = value;
            }
        }

        static SKImage img = null;
        /// <summary>
        /// The paint is static, so every instance shares it, and its antialias setting is read once
        /// when the type initializes.
        /// </summary>
        static SKPaint AttachPointPaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#B0ff0000").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
            StrokeWidth = 3,
        };

        public void DrawGlobal(SKCanvas canvas, DrawingFromEnum from)
        {
            SCenter = DrawingAsset.ConvertPoint(Center);
            SPos = DrawingAsset.ConvertPoint(Position);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);
            // The radius is 8 converted through the current scale, and the circle is centered on
            // the shared attach point rather than on Position.
            canvas.DrawCircle(DrawingAsset.ConvertPoint(Global.Canvas.AttachPointPosition), (float)DrawingAsset.ConvertWithScale(8), AttachPointPaint);
            base.Draw(canvas, from);
        }

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            if (IsMainAttachPoint) return;
            if (!Visible) return;
            SCenter = DrawingAsset.ConvertPoint(Center);
            SPos = DrawingAsset.ConvertPoint(Position);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);
            canvas.DrawCircle(DrawingAsset.ConvertPoint(Global.Canvas.AttachPointPosition), (float)DrawingAsset.ConvertWithScale(8), AttachPointPaint);
            base.Draw(canvas, from);
        }

        public override void CalcBound()
        {
            // An X of double.MinValue hides the view, and the bound then falls back to the origin.
            if (Global.Canvas.AttachPointPosition.X == double.MinValue)
                Visible = false;
            else Visible = true;
            var center = Global.Canvas.AttachPointPosition.X == double.MinValue ? new Point(0, 0) : Global.Canvas.AttachPointPosition;
            // For example, an attach point of (100, 50) with Size 8×8 gives Position (96, 46) and
            // a Bound reaching to (104, 54).
            Position = center + new System.Windows.Vector(-Size.Width / 2, -Size.Height / 2);
            var rect = new Rect(Position, Size);
            Bound = rect;
            base.CalcBound();
        }
    }
}
