/*
 * Draws a dashed rectangle outline that is hidden by default, centered on Center and sized by
 * Size. CalcBound derives Position and Bound from those two values, and Draw converts them to
 * screen space and strokes the outline. Its paints are public and static, so all instances share
 * them and code outside the class can reach them.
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
    public class SelectBorder : GlobalView, ISelectionDrawing
    {
        public void baseInit()
        {
            // The size starts at zero, so Position equals Center until Size is set.
            Size = new Size(0, 0);
        }

        public Point Center { get; set; } = new Point(55, 100);

        public double Radian { get; set; } = 0;

        private Point position = new Point(0, 0);
        public override bool WithZoomAndScale { get; set; } = true;
        public override bool CanSelect { get; set; } = false;
        /// <summary>
        /// Draw returns at once until Visible is set to true.
        /// </summary>
        public override bool Visible { get; set; } = false;

        public SelectBorder()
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
                // PrevPosition receives the value that is being replaced.
                PrevPosition = Position;
                position = value;
            }
        }

        static SKImage img = null;
        public static SKPaint SelecttedRectanglePaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#FFF400").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2,
            PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 10)
        };
        public static SKPaint SelecttedRectangleFillPaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#30FFF400").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
            StrokeWidth = 1
        };

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            if (!Visible) return;
            SCenter = DrawingAsset.ConvertPoint(Center);
            SPos = DrawingAsset.ConvertPoint(Position);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);
            // Only the outline is drawn, from the converted top-left corner and size.
            canvas.DrawRect((float)SPos.X, (float)SPos.Y, (float)SSize.Width, (float)SSize.Height,SelecttedRectanglePaint);
            base.Draw(canvas, from);
        }
        public override void CalcBound()
        {
            // Position is the top-left corner, Center minus half of Size; for example, Center (10,
            // 10) with Size 4×6 gives (8, 7).
            Position = Center + new System.Windows.Vector(-Size.Width / 2, -Size.Height / 2);
            var rect = new Rect(Position, Size);
            Bound = rect;
            var width = (float)Global.SelecttedSpace / 2;
            base.CalcBound();

        }

        /// <summary>
        /// Handler drags have no effect.
        /// </summary>
        public override void DragHandler(Handler handler, System.Windows.Point p)
        {

        }
    }
}
