/*
 * Draws the frame around a multiple selection and turns drags on its three handles into moves,
 * resizes and rotations of everything selected. The frame's geometry mirrors
 * Global.Canvas.SelecttedRectangle. DragHandler updates that shared rectangle, copies its center
 * and size back into Center and Size, and tells the canvas to move, resize or rotate the selected
 * items. CalcBound then places the handles on the bound, so it must follow any change to Center or
 * Size.
 */
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static System.Windows.Forms.LinkLabel;

namespace BradeZo.Viewer.View.Controls.Info
{
    public class SelectionBorder : GlobalView, ISelectionDrawing
    {
        public void baseInit()
        {
            Size = new Size(0, 0);
            // There are three handles, and CalcBound and DragHandler look each one up by its type.
            Handlers.Add(new Handler { Type = HandlerTypeEnum.Center });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.Rotate });
            Handlers.Add(new Handler { Type = HandlerTypeEnum.Size});
        }

        public Point Center { get; set; } = new Point(55, 100);

        public double Radian { get; set; } = 0;

        private Point position = new Point(0, 0);

        public override bool WithZoomAndScale { get; set; } = true;
        public override bool CanSelect { get; set; } = false;
        public override bool CanHitTest { get; set; } = false;
        public override bool Visible { get; set; } = false;

        public SelectionBorder()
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
                PrevPosition = Position;
                position = value;
            }
        }

        static SKImage img = null;
        /// <summary>
        /// Antialiasing is off for both paints, whatever the map setting is.
        /// </summary>
        public static SKPaint SelecttedRectanglePaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#FFF400").ToSKColor(),
            IsAntialias = false,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2,
        };
        public static SKPaint SelecttedRectangleFillPaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#30FFF400").ToSKColor(),
            IsAntialias = false,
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
            // The fill is drawn first, so the outline lies on top of it.
            canvas.DrawRect((float)SPos.X, (float)SPos.Y, (float)SSize.Width, (float)SSize.Height, SelecttedRectangleFillPaint);
            canvas.DrawRect((float)SPos.X, (float)SPos.Y, (float)SSize.Width, (float)SSize.Height,SelecttedRectanglePaint);
            base.Draw(canvas, from);
        }
        public override void CalcBound()
        {
            Position = Center + new System.Windows.Vector(-Size.Width / 2, -Size.Height / 2);
            var rect = new Rect(Position, Size);
            Bound = rect;
            var width = (float)Global.SelecttedSpace / 2;
            if (Handlers.Count > 0)
            {
                // The handles sit half of SelecttedSpace beyond the corners: rotate above and
                // right of the top-right corner, size below and right of the bottom-right corner,
                // and center on Center.
                Handlers[HandlerTypeEnum.Rotate].Position = Bound.TopRight + new Vector(width, -width);
                Handlers[HandlerTypeEnum.Center].Position = Center;
                Handlers[HandlerTypeEnum.Size].Position = Bound.BottomRight + new Vector(width, width);
            }
            base.CalcBound();

        }

        public override void DragHandler(Handler handler, System.Windows.Point p)
        {
            // The pointer is converted by TransPointToView before it is compared with the
            // selection rectangle.
            var p1 = Global.Canvas.TransPointToView(p);


            // These global flags are set on every drag and are not cleared here.
            Global.Instance.MultiMove = true;
            Global.Instance.IgnoreAnalysis = true;
            if (handler.Type == HandlerTypeEnum.Center)
            {

                // For example, a rectangle center of (50, 50) with the pointer at (60, 45) gives a
                // move of (10, -5), so the rectangle's center lands on the pointer.
                var xx = p1.X - Global.Canvas.SelecttedRectangle.GetCenter().X;
                var yy = p1.Y - Global.Canvas.SelecttedRectangle.GetCenter().Y;
                Global.Canvas.SelecttedRectangle = Global.Canvas.SelecttedRectangle.RectMove(new Vector(xx, yy));
                Center = Global.Canvas.SelecttedRectangle.GetCenter().ToPoint();
                Size = Global.Canvas.SelecttedRectangle.Size.ToSize();
                Global.Canvas.MoveMultiSelectted(new Vector(xx, yy));

            }
            else if (handler.Type == HandlerTypeEnum.Size)
            {
                // A width of zero means no size has been recorded yet, so the current size is
                // stored here and later used as the aspect reference for Shift.
                if (Global.Canvas.RecordSelecttedRectangle.Width == 0)
                    Global.Canvas.RecordSelecttedRectangle = Global.Canvas.SelecttedRectangle.Size.ToSize();
                // The new size is twice the pointer's offset from the center; for example, center
                // (50, 50) with the pointer at (80, 70) gives 60×40.
                var width = (p1.X - Global.Canvas.SelecttedRectangle.GetCenter().X) * 2;
                var height = (p1.Y - Global.Canvas.SelecttedRectangle.GetCenter().Y) * 2;
                // A pointer left of or above the center would give a negative size, which is
                // replaced by 10.
                if (width < 0)
                    width = 10;
                if (height < 0)
                    height = 10;
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {

                    var propotion = Global.Canvas.RecordSelecttedRectangle.Width / Global.Canvas.RecordSelecttedRectangle.Height;

                    // Shift keeps the recorded width-to-height ratio by deriving the width from
                    // the height.
                    width = propotion * height;
                }
                // The previous rectangle is saved before it is replaced.
                Global.Canvas.Prev_SelecttedRectangle = Global.Canvas.SelecttedRectangle;
                Global.Canvas.SelecttedRectangle = Global.Canvas.SelecttedRectangle.RectResize(new Size(width, height));
                Center = Global.Canvas.SelecttedRectangle.GetCenter().ToPoint();
                Size = Global.Canvas.SelecttedRectangle.Size.ToSize();
                Global.Canvas.ResizeMultiSelectted(new Size(width, height));
            }
            else if (handler.Type == HandlerTypeEnum.Rotate)
            {

                // This is the angle from the recorded selection center to the pointer, passed
                // through RadianStd.
                var ra = GeometryHelper.RadianStd(GeometryHelper.Radian(Global.Canvas.RecordSelecttedRectangleCenter, p1, 0));
                // Shift applies AttachRadian with π/4 and π/4; with neither Shift nor Alt it uses
                // π/2 and π/18; Alt alone leaves the angle as computed. Shift takes priority when
                // both keys are held.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    ra = GeometryHelper.AttachRadian(ra, Math.PI / 4, Math.PI / 4);
                else if (!((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt))
                {
                    ra = GeometryHelper.AttachRadian(ra, Math.PI / 2, Math.PI / 18);
                }
                Global.Canvas.MultiSelectionsRotate(ra);
            }
        }
    }
}
