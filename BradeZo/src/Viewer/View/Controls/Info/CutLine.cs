/*
 * Provides an interactive two-click cutting line. The first click anchors both ends at the click
 * point, and moving the pointer then drags the second end. The second click hands the segment to
 * Global.Canvas.SplitCrossPaths and flags the line for deletion. Step counts the clicks and
 * decides which of these happens, and CalcBound keeps Center and Bound in step with P1 and P2
 * after every change.
 */
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using static System.Windows.Forms.LinkLabel;

namespace BradeZo.Viewer.View.Controls.Info
{
    public class CutLine : GlobalView,ISelectionDrawing
    {
        public void baseInit()
        {
            // The size is zero because the line's extent comes from P1 and P2, not from Size.
            Size = new Size(0,0);
        }
        public Point Center { get; set; } = new Point(55, 100);

        public double Radian { get; set; } = 0;
        public override bool WithZoomAndScale { get; set; } = true;
        public Point PrevPosition { get; set; }

        private Point position = new Point(0, 0);


        public override bool CanSelect { get; set; } = false;
        public override bool Visible { get; set; } = true;
        public override bool CanHitTest { get; set; } = false;
        public CutLine()
        {
            baseInit();
            CalcBound();
        }

        [Copiable(true, false)]
        public Point Position
        {
            get => position;
            set
            {
                PrevPosition = Position;
                position = value;
            }
        }


        static SKImage img = null;
        /// <summary>
        /// This static dashed paint (5 on, 5 off, phase 10) is shared by all instances, and Draw
        /// overwrites its StrokeWidth on each call.
        /// </summary>
        static SKPaint SelecttedRectanglePaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#CB723A").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2,
            PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 10)
        };

        public Point P1 { get; set; }
        public Point P2 { get; set; }
        public SKPoint SP1 { get; set; }
        public SKPoint SP2 { get; set; }
        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            // Once the second click sets DeleteFlag, the line is no longer drawn.
            if (!Visible || DeleteFlag) return;

            SCenter = DrawingAsset.ConvertPoint(Center);
            SP1 = DrawingAsset.ConvertPoint(P1);
            SP2 = DrawingAsset.ConvertPoint(P2);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRect(SP1, SP2);
            // The width is recomputed from the current scale on every draw, because the paint is
            // shared.
            SelecttedRectanglePaint.StrokeWidth = (float)DrawingAsset.ConvertWithScale(2);
            canvas.DrawLine(SP1, SP2, SelecttedRectanglePaint);
             base.Draw(canvas, from);
        }
        public override void CalcBound()
        {
            // For example, P1 (0, 0) and P2 (10, 4) give Center (5, 2); Bound comes from
            // GeometryHelper.Rect with 5 as its extra argument.
            Center = GeometryHelper.Center(P1, P2);
            Bound = GeometryHelper.Rect(P1, P2,5);
            base.CalcBound();

        }

        public int Step { get; set; } = 0;
        public override void OnMouseDown(System.Windows.Point p, SCanvas.HitTestMouseClickCount cnt, MouseEventArgs e)
        {
            if(Step == 0)
            {
                // Both ends start at the click point, so the line begins with zero length.
                P1 = p;
                P2 = p;
            }
            else if(Step == 1)
            {
                P2 = p;
                // The canvas splits crossing paths using the final P1–P2 segment, and DeleteFlag
                // then stops the line from being drawn.
                Global.Canvas.SplitCrossPaths(P1, P2);
                DeleteFlag = true;
            }
            // After the second click Step reaches 2, and later clicks change neither end.
            Step++;
            CalcBound();
            base.OnMouseDown(p, cnt, e);
        }

        public override void OnMouseUp(System.Windows.Point p, MouseEventArgs e)
        {


            base.OnMouseUp(p, e);
        }

        public override void OnMouseOver(System.Windows.Point p, MouseEventArgs e)
        {
            // The free end follows the pointer only between the two clicks, but the bound is
            // recomputed on every move.
            if (Step == 1)
            {
                P2 = p;
            }
            CalcBound();
            base.OnMouseOver(p, e);
        }

        public override void OnMouseRightDown(System.Windows.Point p, SCanvas.HitTestMouseClickCount cnt, MouseEventArgs e)
        {
            

            base.OnMouseRightDown(p, cnt, e);
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            

            base.OnKeyDown(e);
        }
    }
}
