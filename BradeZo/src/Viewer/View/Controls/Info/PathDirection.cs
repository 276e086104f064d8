/*
 * Acts as a brush that follows the pointer and sets the direction of the paths it is dragged
 * across. Keys 1, 2 and 3 choose one of three DirectOperate modes, and each mode has its own icon.
 * OnMouseOver moves the icon to the pointer, and while the left button is held it writes the mode,
 * as a DirectionEnum, into each nearby path in the active networks. Pressing the button turns off
 * canvas dragging, and only a right-click or Delete turns it back on, so releasing the button
 * stops painting but leaves dragging off.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static System.Windows.Forms.LinkLabel;

namespace BradeZo.Viewer.View.Controls.Info
{
    public class PathDirection : GlobalView,ISelectionDrawing
    {
        public void baseInit()
        {
            // The icon is 38×38, and CalcBound centers it on Center.
            Size = new Size(38, 38);
        }

        public Point Center { get; set; } = new Point(55, 100);

        public double Radian { get; set; } = 0;

        public override bool WithZoomAndScale { get; set; } = true;

        private Point position = new Point(0, 0);
        private System.Windows.Media.Color fillColor = CoreHelper.ToColor("#30FFF400");
        private System.Windows.Media.Color strokeColor = CoreHelper.ToColor("#FFF400");

        public override bool CanSelect { get; set; } = false;
        public override bool CanHitTest { get; set; } = false;
        public override bool Visible { get; set; } = true;
      
        public PathDirection()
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
                // PrevPosition keeps the value that is being replaced.
                PrevPosition = Position;
                position = value;
            }
        }

        static SKImage img = null;

        static SKPaint SelecttedRectanglePaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#FFF400").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2,
            PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 10)
        };
        static SKPaint SelecttedRectangleFillPaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#30FFF400").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
            StrokeWidth = 1
        };

        /// <summary>
        /// The values 0, 1 and 2 are cast directly to DirectionEnum, so they must stay numerically
        /// aligned with that enum.
        /// </summary>
        public enum DirectOperate
        {
            Both=0,
            StartEnd=1,
            EndStart=2
        }
        private DirectOperate currentOperate = DirectOperate.Both;

        /// <summary>
        /// The three icons are loaded once when the type initializes, from paths under the
        /// application directory.
        /// </summary>
        static SKImage img_Both = DrawingAsset.GetImage(Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\Z-左右滑动.png");
        static SKImage img_StartEnd = DrawingAsset.GetImage(Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\面性向右图标.png");
        static SKImage img_EndStart = DrawingAsset.GetImage(Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\面性向左图标.png");

        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            if (!Visible|| DeleteFlag) return;
            // Only the icon for the current mode is drawn, at the converted Position and Size.
            if(currentOperate==DirectOperate.Both)
                DrawingAsset.DrawImage(canvas, img_Both, DrawingAsset.ConvertPoint(Position), DrawingAsset.ConvertSize(Size));
            else if (currentOperate==DirectOperate.StartEnd)
                DrawingAsset.DrawImage(canvas, img_StartEnd, DrawingAsset.ConvertPoint(Position), DrawingAsset.ConvertSize(Size));
            else if (currentOperate == DirectOperate.EndStart)
                DrawingAsset.DrawImage(canvas, img_EndStart, DrawingAsset.ConvertPoint(Position), DrawingAsset.ConvertSize(Size));

            base.Draw(canvas, from);
        }
        public override void CalcBound()
        {
            // For example, Center (100, 100) gives Position (81, 81).
            Position = Center+new System.Windows.Vector(-Size.Width/2,-Size.Height/2);
            // Bound is the icon rectangle widened by ExpandNormalRect with 8, and paths must
            // intersect this bound to be changed.
            Bound = DrawingAsset.ExpandNormalRect(new Rect(Position,Size),8);
            base.CalcBound();
        }
        bool mouseDown = false;
        public override void OnMouseDown(System.Windows.Point p, SCanvas.HitTestMouseClickCount cnt, MouseEventArgs e)
        {
            mouseDown = true;
            // Canvas dragging stays off until a right-click or Delete, because OnMouseUp does not
            // restore it.
            Global.Canvas.IsDraggingEnabled = false;
            base.OnMouseDown(p, cnt, e);
        }

        public override void OnMouseUp(System.Windows.Point p, MouseEventArgs e)
        {
            mouseDown = false;
            
            base.OnMouseUp(p, e);
        }

        public override void OnMouseOver(System.Windows.Point p, MouseEventArgs e)
        {
            // The icon follows the pointer on every move, whether or not the button is held.
            Center = p;
            CalcBound();
            Invalidate();
            if (mouseDown)
            {
                
                List<INetwork> nets = new List<INetwork>();
                // When an object network is present, it is the only one searched; otherwise the
                // search covers the current network and, if one exists, the addition network.
                if(Global.Instance.AgvMapEditorObjectNetWork!=null)
                nets.Add(Global.Instance.AgvMapEditorObjectNetWork);
                else
                {
                    nets.Add(Global.Instance.CurrentNetwork);
                    if (Global.Instance.CurrentAdditionNetwork != null)
                        nets.Add(Global.Instance.CurrentAdditionNetwork);
                }
                foreach(var net in nets)
                {
                    net.Items.Foreach(item =>
                    {
                        if (item.View is IPath path)
                        {
                            // The bound test runs first, and PathMouseNearly, with 10 as its last
                            // argument, then decides whether the pointer is close enough to the
                            // path.
                            if(path.Bound.IntersectsWith(Bound))
                            {
                                if(path.PathMouseNearly(p, out Point nearPoint, out double distance, 10))
                                {
                                    // The mode's numeric value becomes the path's direction, and
                                    // the path is redrawn.
                                    path.Direction = (DirectionEnum)currentOperate;
                                    path.Invalidate();
                                }
                            }
                        }
                        return false;
                    });
                }
            }
           
            base.OnMouseOver(p, e);
        }

        public override bool OnMouseWheel(int delta)
        {
            return base.OnMouseWheel(delta);
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // Keys other than 1, 2 and 3 leave the mode unchanged, but the view still redraws.
            if (e.Key == Key.D1)
                currentOperate = DirectOperate.Both;
            if (e.Key == Key.D2)
                currentOperate = DirectOperate.StartEnd;
            if (e.Key == Key.D3)
                currentOperate = DirectOperate.EndStart;
            Invalidate();
            base.OnKeyDown(e);
        }

        public override void OnMouseRightDown(System.Windows.Point p, SCanvas.HitTestMouseClickCount cnt, MouseEventArgs e)
        {
            // A right-click ends painting and gives dragging back to the canvas.
            mouseDown = false;
            Global.Canvas.IsDraggingEnabled = true;
            base.OnMouseRightDown(p, cnt, e);
        }

        public override void Delete()
        {
            // Deleting the brush also restores canvas dragging.
            Global.Canvas.IsDraggingEnabled = true;
            base.Delete();
        }
    }
}
