/*
 * Shows a compass image that the user turns with a single rotate handle. DragHandler turns the
 * pointer's direction from Center into Radian. Draw renders the image rotated by that angle about
 * Center, and CalcBound keeps the handle just outside the bound's top-right corner. The mouse and
 * key overrides only forward to the base view.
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
    public class CompassView : GlobalView, ISelectionDrawing
    {
        static SKImage img;
        public void baseInit()
        {
            // This is the only handle, and CalcBound and DragHandler look it up by
            // HandlerTypeEnum.Rotate.
            Handlers.Add(new Handler { Type = HandlerTypeEnum.Rotate });
        }

        public Point Center { get; set; } = new Point(55, 100);

        public double Radian { get; set; } = 0;

        private double test = 0;
        public CompassView()
        {
            baseInit();
           
            CalcBound();
        }

        

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            // The image is requested from DrawingAsset on every draw, using a path under the
            // application directory.
            img = DrawingAsset.GetImage(Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\compass.png");
            // Save and Restore bracket the rotation, so base.Draw and any later drawing are not
            // rotated.
            canvas.Save();
            var test = Radian;
            float a = 5;
            
            canvas.RotateRadians((float)test, (float)Center.X , (float)Center.Y);
            // The image's top-left corner is Center minus half of Size, so the image turns about
            // its own middle.
            DrawingAsset.DrawImage(canvas, img, (Center + new System.Windows.Vector(-Size.Width / 2, -Size.Height / 2)).ToSKPoint(), Size.ToSKSize(), 1, Global.Instance.MapIsAntialias, SKFilterQuality.High);
            canvas.Restore();
            
            base.Draw(canvas, from);
        }
        public override void CalcBound()
        {
            var rect = new Rect(Center + new System.Windows.Vector(-Size.Width / 2, -Size.Height / 2), Size);
            Bound = rect;
            if (Handlers.Count > 0)
            {
                // The handle sits SelecttedSpace to the right of and above the top-right corner;
                // the count check skips this step when no handle has been added.
                Handlers[HandlerTypeEnum.Rotate].Position = Bound.TopRight + new Vector(Global.SelecttedSpace, -Global.SelecttedSpace);
            }
            
            base.CalcBound();
        }

        

        public override void OnMouseDown(System.Windows.Point p, SCanvas.HitTestMouseClickCount cnt, MouseEventArgs e)
        {
            

            base.OnMouseDown(p, cnt, e);
        }

        public override void OnMouseUp(System.Windows.Point p, MouseEventArgs e)
        {
            

            base.OnMouseUp(p, e);
        }

        public override void OnMouseOver(System.Windows.Point p, MouseEventArgs e)
        {
            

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

        public override void DragHandler(Handler handler, System.Windows.Point p)
        {
            System.Windows.Point po = p;

            if (handler.Type == HandlerTypeEnum.Rotate)
            {

                // This is the angle from Center to the pointer, passed through RadianStd before it
                // is used.
                var rd = GeometryHelper.RadianStd(GeometryHelper.Radian(Center, po,0));
                if((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    rd = GeometryHelper.AttachRadian(rd, Math.PI / 4, Math.PI / 4);
                Radian = rd;
                // Invalidate requests a redraw so that the new Radian appears on screen.
                Invalidate();
            }
            
        }
    }
}
