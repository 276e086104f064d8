/*
 * Defines a nested path-segment contract for PolygonView and a rectangle drawing element,
 * RectangleView, whose four stored corners P1–P4 are its real geometry. CalcBound rebuilds the
 * bound, Center, Size and Position from those corners and moves the handlers and attach points
 * onto them, so each single-item edit (Move, Resize, Rotate) ends in it. Interactive creation runs
 * Create, then repeated Drawing calls while DrawingStep is 1, then NextStep until step 2 ends
 * drawing. Draw converts the corners to canvas space and fills and strokes a closed path. Static
 * members register the tool, its typed creation parameters, and its editable and saved properties.
 */
using Newtonsoft.Json;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.View.Widgets;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Geometry;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Viewer.View.Controls
{
    public partial class PolygonView : PathViewBase, IPath, IAgvOn
    {
        #region 修改Clip介面要注意，有特別東西。例如setter沒有bindableProperty，需要特別處理
        /// <summary>
        /// Contract for one segment of a PolygonView's path: segments link to neighbours through
        /// Next and Prev, keep cached path and bound data with refresh flags, follow the same
        /// Create, Drawing, NextStep lifecycle as drawing items, and answer geometry queries such
        /// as route paths, bounds and positions along the segment.
        /// </summary>
        public interface IPathClip
        {
            object KeyInfo { get; }
            IPathShape PathShape { get; set; }
            PolygonView.PolygonInfo Info { get; set; }
            Point ClipCenter { get; set; }
            bool NeedRefresh { get; set; }
            bool NeedRefreshPath { get; set; }
            Rect BoundCache { get; set; }
            List<Point> PathCache { get; set; }
            bool IsDrawing { get; set; }
            SKPath GetRoutePath(RouteLineInfo info, InFromEnum inFrom, double ratio1, double ratio2);
            Rect DrawRoute(SKCanvas canvas, RouteLineInfo info,InFromEnum inFrom, double ratio1, double ratio2);
            Rect GetRouteBound(InFromEnum inFrom, double ratio1, double ratio2, Action<object[]> Func);
            void Draw(SKCanvas canvas, DrawingFromEnum from);
            int DrawStep { get; set; }
            void CalcBound();
            Rect PrevBound { get; set; }
            Rect Bound { get; set; }
            Point PathCenter { get; set; }
            PointHandler StartPoint { get; set; }
            PointHandler EndPoint { get; set; }
            double StartPointRadian { get; }
            double EndPointRadian { get; }
            double PathLength { get; set; }
            IPathClip Next { get; }
            IPathClip Prev { get; }
            PolygonView Parent { get; set; }
            void Create(Point p);
            void Drawing(Point p);
            bool NextStep(Point p , out Point endPoint);
            void Delete();
            List<Point> GetPath();
            /// <summary>
            /// Two overloads return a position and tangent through out parameters, one measured by
            /// a distance from startPoint and one by a float parameter t; the bool result tells the
            /// caller whether those outputs are usable.
            /// </summary>
            bool GetPosAndTangent(Point startPoint, double distance, out Point pos, out double tangent);
            bool GetPosAndTangent(Point startPoint, float t, out Point pos, out double tangent);
        }
        #endregion
    }
    /// <summary>
    /// The corners are stored independently rather than derived from Position and Size, so after
    /// rotation they can form a tilted rectangle while Size and Position describe only its
    /// axis-aligned box.
    /// </summary>
    public class RectangleView : SDrawing
    {
        /// <summary>
        /// All four corners collapse onto the click point, giving a zero-size rectangle that
        /// Drawing then stretches from Position.
        /// </summary>
        public override ISDrawing? Create(Point p, bool isDrawing = true)
        {
            base.Create(p);
            Position = p;
            P1 = p;
            P2 = p;
            P3 = p;
            P4 = p;
            CalcBound();
            return this;
        }
        public override ISDrawing? Drawing(Point p)
        {
            // Only step 1 of interactive drawing reshapes the corners; at any other step the call
            // leaves the geometry untouched.
            if (IsDrawing)
            {
                if (DrawingStep == 1)
                {
                    // A zero FixedWidth or FixedHeight means that side follows the pointer.
                    // Absolute distances make the shape always grow right and down from Position.
                    // Example: Position (10,10), FixedWidth 50, pointer (0,40) gives P3 = (60,40).
                    if (FixedWidth != 0 && FixedHeight == 0)//寬度固定
                    {
                        P1 = Position;
                        P2 = Position + new Vector(FixedWidth, 0);
                        P3 = Position + new Vector(FixedWidth, Math.Abs(p.Y - Position.Y));
                        P4 = Position + new Vector(0, Math.Abs(p.Y - Position.Y));
                    }
                    else if (FixedWidth != 0 && FixedHeight != 0)//兩者固定
                    {
                        P1 = Position;
                        P2 = Position + new Vector(FixedWidth, 0);
                        P3 = Position + new Vector(FixedWidth, FixedHeight);
                        P4 = Position + new Vector(0, FixedHeight);
                    }
                    else if (FixedWidth == 0 && FixedHeight != 0)//高度固定
                    {
                        P1 = Position;
                        P2 = Position + new Vector(Math.Abs(p.X - Position.X), 0);
                        P3 = Position + new Vector(Math.Abs(p.X - Position.X), FixedHeight);
                        P4 = Position + new Vector(0, FixedHeight);
                    }
                    else
                    {
                        // Shift makes a square whose side is the vertical drag distance only.
                        // Example: Position (0,0), pointer (80,30) gives a 30 by 30 square.
                        if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                        {
                            var hypo = Math.Abs(p.Y - Position.Y);
                            var width = hypo;
                            P1 = Position;
                            P2 = Position + new Vector(width, 0);
                            P3 = Position + new Vector(width, hypo);
                            P4 = Position + new Vector(0, hypo);
                        }
                        else
                        {
                            P1 = Position;
                            P2 = Position + new Vector(Math.Abs(p.X - Position.X), 0);
                            P3 = Position + new Vector(Math.Abs(p.X - Position.X), Math.Abs(p.Y - Position.Y));
                            P4 = Position + new Vector(0, Math.Abs(p.Y - Position.Y));
                        }
                    }
                    // Because the corners extend right and down from Position, CalcBound puts
                    // Position back on the same top-left point, so the next Drawing call stays
                    // anchored at the original click.
                    CalcBound();
                }
            }
            return this;
        }
        /// <summary>
        /// Drawing finishes once the base step counter reaches 2; returning true tells the caller
        /// the item is complete, and a final CalcBound settles the bound.
        /// </summary>
        public override bool NextStep(Point p)
        {
            base.NextStep(p);
            if (DrawingStep == 2)
            {
                IsDrawing = false;
                CalcBound();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Set by the width and height creation parameters in Info; a value of zero leaves that
        /// side under pointer control in Drawing.
        /// </summary>
        public double FixedWidth { get; set; }
        public double FixedHeight { get; set; }
        [Copiable]
        public Point P1 { get; set; }
        [Copiable]
        public Point P2 { get; set; }
        [Copiable]
        public Point P3 { get; set; }
        [Copiable]
        public Point P4 { get; set; }
        [Copiable]
        public double Radius { get; set; }
        /// <summary>
        /// CalcBound looks handlers up by type and attach points by type and name, so the three
        /// handlers and the four corner names registered here must stay in step with it.
        /// Constructors call this before CalcBound.
        /// </summary>
        public override void baseInit()
        {
            IgnoreSelectBorder = true;
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Size });
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Rotate });
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Center });

            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Center });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Normal, Name = nameof(P1) });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Normal, Name = nameof(P2) });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Normal, Name = nameof(P3) });
            AttachPoints.Add(new AttachPoint() { Type = AttachPointTypeEnum.Normal, Name = nameof(P4) });
            base.baseInit();
        }
        /// <summary>
        /// Shared across draws: Draw overwrites its color and stroke width each time, once for the
        /// selection halo and once for the normal outline.
        /// </summary>
        SKPaint linePaint = new SKPaint()
        {
            Color = CoreHelper.ToColor("#f0f0f0").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 5,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };
        SKPaint fillPaint = new SKPaint()
        {
            Color = CoreHelper.ToColor("#f0f0f0").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill
        };
        /// <summary>
        /// Added to the pointer's angle around Center in DragHandler before normalizing, which sets
        /// which pointer direction maps to which Radian.
        /// </summary>
        public override double RadianOffset { get; set; } = Math.PI / 2;
        /// <summary>
        /// Scratch state written only by MultiRotate; RadianChanged declares locals with the same
        /// names and does not touch these fields.
        /// </summary>
        Point centerNew = new Point();
        double radianOrigin = 0, radianOrigin2 = 0, radianOrigin3 = 0, radianOrigin4 = 0, radianOrigin5 = 0;
        double disOrigin2 = 0, disOrigin3 = 0, disOrigin4 = 0, disOrigin5 = 0;
        /// <summary>
        /// baseInit runs first so the handlers exist when CalcBound positions them.
        /// </summary>
        public RectangleView()
        {
            baseInit();
            Position = new Point(0, 0);
            Size = new Size(100, 100);
            CalcBound();
        }
        public RectangleView(Point pos , Size size)
        {
            baseInit();
            Position = pos;
            Size = size;
            CalcBound();
        }
        public override Point KeyPoint => Center;
        /// <summary>
        /// pos is the target center, so the shift applied to every point is pos minus the current
        /// Center.
        /// </summary>
        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            var prevCenter = Center;
            ManualMove = manualMove;
            CenterChanged(prevCenter, pos);
        }
        /// <summary>
        /// Scale factors are relative to the current Size: resizing 100x50 to 200x50 gives xscale 2
        /// and yscale 1. A zero current width or height makes the factor infinite or NaN. A manual
        /// resize clears OriginWidth and OriginHeight.
        /// </summary>
        public override void Resize(Size size, bool manualMove = false)
        {
            var xscale = size.Width / Size.Width;
            var yscale = size.Height / Size.Height;
            SizeChanged(xscale, yscale);
            if (manualMove)
            {
                OriginWidth = null;
                OriginHeight = null;
            }
        }
        public override void Rotate(double radian, bool manualMove = false)
        {
            // Floored modulo keeps the shifted difference non-negative, so diff lands in [-π, π).
            // Example: diff 3π/2 becomes (5π/2 mod 2π) - π = -π/2, the shorter turn the other way.
            Func<double, double, double> mod = (a, n) => a - Math.Floor(a / n) * n;//因為C#計算餘數方式不同，所以用這道公式取代%
            var diff = radian - GeometryHelper.RadianStd(Radian);

            diff = mod(diff + Math.PI, 2.0 * Math.PI) - Math.PI;

            // Radian stores the absolute angle, while the corners are rotated only by the
            // normalized difference.
            Radian = radian;
            RadianChanged(diff);
        }
        public override Point Center { get; set; }
        /// <summary>
        /// Each corner keeps its distance from Center and has its angle advanced by diff, which
        /// rotates the rectangle in place around its current center; CalcBound then refreshes the
        /// box.
        /// </summary>
        public void RadianChanged(double diff)
        {
            var radianOrigin = GeometryHelper.Radian(Center, P1, 0);
            var radianOrigin2 = GeometryHelper.Radian(Center, P2, 0);
            var radianOrigin3 = GeometryHelper.Radian(Center, P3, 0);
            var radianOrigin4 = GeometryHelper.Radian(Center, P4, 0);
            var disOrigin = GeometryHelper.Dist(Center, P1);
            var disOrigin2 = GeometryHelper.Dist(Center, P2);
            var disOrigin3 = GeometryHelper.Dist(Center, P3);
            var disOrigin4 = GeometryHelper.Dist(Center, P4);
            radianOrigin += diff;
            radianOrigin2 += diff;
            radianOrigin3 += diff;
            radianOrigin4 += diff;
            P1 = new Point(Center.X + disOrigin * Math.Cos(radianOrigin), Center.Y + disOrigin * Math.Sin(radianOrigin));
            P2 = new Point(Center.X + disOrigin2 * Math.Cos(radianOrigin2), Center.Y + disOrigin2 * Math.Sin(radianOrigin2));
            P3 = new Point(Center.X + disOrigin3 * Math.Cos(radianOrigin3), Center.Y + disOrigin3 * Math.Sin(radianOrigin3));
            P4 = new Point(Center.X + disOrigin4 * Math.Cos(radianOrigin4), Center.Y + disOrigin4 * Math.Sin(radianOrigin4));
            CalcBound();
        }
        /// <summary>
        /// Center stays fixed while each corner's offset from it is scaled per axis. Example:
        /// Center (50,25), xscale 2, P1 (0,0) has offset (50,25), scaled to (100,25), so P1 becomes
        /// (-50,0).
        /// </summary>
        public void SizeChanged(double xscale, double yscale)
        {
            var vectorX = Center - P1;
            vectorX = new Vector(vectorX.X * xscale, vectorX.Y * yscale);
            var vectorX2 = Center - P2;
            vectorX2 = new Vector(vectorX2.X * xscale, vectorX2.Y * yscale);
            var vectorX3 = Center - P3;
            vectorX3 = new Vector(vectorX3.X * xscale, vectorX3.Y * yscale);
            var vectorX4 = Center - P4;
            vectorX4 = new Vector(vectorX4.X * xscale, vectorX4.Y * yscale);
            var vectorY = Center - Position;
            vectorY = new Vector(vectorY.X * xscale, vectorY.Y * yscale);

            var p1 = Center - vectorX;
            var p2 = Center - vectorX2;
            var p3 = Center - vectorX3;
            var p4 = Center - vectorX4;
            var pos = Center - vectorY;
            Position = pos;
            P1 = p1;
            P2 = p2;
            P3 = p3;
            P4 = p4;
            CalcBound();
        }
        /// <summary>
        /// A plain translation: Position and all corners move by the same vector, so shape and
        /// rotation are unchanged.
        /// </summary>
        public void CenterChanged(Point prevCenter, Point pos)
        {
            var xdif = pos.X - prevCenter.X;
            var ydif = pos.Y - prevCenter.Y;
            var vector = new Vector(xdif, ydif);
            Position += vector;
            P1 += vector;
            P2 += vector;
            P3 += vector;
            P4 += vector;
            CalcBound();
        }
        /// <summary>
        /// Nothing is drawn without a model or when hidden. The S-prefixed values are canvas-space
        /// copies of the world geometry, refreshed on every draw.
        /// </summary>
        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            if (Model == null || !GetVisible()) return;
            SCenter = DrawingAsset.ConvertPoint(Center);
            SPos = DrawingAsset.ConvertPoint(Position);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);
            var S1 = DrawingAsset.ConvertPoint(P1);
            var S2 = DrawingAsset.ConvertPoint(P2);
            var S3 = DrawingAsset.ConvertPoint(P3);
            var S4 = DrawingAsset.ConvertPoint(P4);
            using (SKPath path = new SKPath())
            {
                path.MoveTo(S1);
                path.LineTo(S2);
                path.LineTo(S3);
                path.LineTo(S4);
                path.LineTo(S1);

                // For a selected item a wider outline in the selection color is drawn first; the
                // fill and normal stroke then paint over its inner part, leaving a visible halo.
                // Drawing it later would cover the fill.
                linePaint.Color = Global.SelecttedStrokeColor;
                linePaint.StrokeWidth = (float)DrawingAsset.MaxLineWidth(DrawingAsset.ConvertWithScale(GetStrokeWidth()));
                if (IsSelectted)
                    canvas.DrawPath(path, linePaint);

                fillPaint.Color = GetFillColor();
                canvas.DrawPath(path, fillPaint);
                linePaint.Color = GetStrokeColor();
                linePaint.StrokeWidth = (float)DrawingAsset.ConvertWithScale(GetStrokeWidth());
                canvas.DrawPath(path, linePaint);
            }

            base.Draw(canvas, from);
        }

        /// <summary>
        /// The corner list repeats P1 to close the outline for hit testing. The bound used for
        /// selection and handlers uses the padded call with 5, while Size comes from the unpadded
        /// call with 0. Example: corners spanning 100 by 50 give Size 100x50 and Position = Center
        /// minus (50,25).
        /// </summary>
        public override void CalcBound()
        {
            var itemList = new List<Point>()
                {
                    P1, P2, P3, P4,P1
                };
            PathHit = GeometryHelper.GetHitTestArea(itemList, WidenedPen);
            Bound = GeometryHelper.CalcBoundEx(itemList, 5);
            Center = GeometryHelper.GetCenter(Bound);
            Size = GeometryHelper.CalcBoundEx(itemList, 0).Size;
            Position = new Point(Center.X - Size.Width / 2, Center.Y - Size.Height / 2);
            // Before baseInit has registered anything, the lookups below would have nothing to
            // find, so they are skipped.
            if (Handlers.Count > 0)
            {
                Handlers[HandlerTypeEnum.Center].Position = Center;
                Handlers[HandlerTypeEnum.Size].Position = new Point(Bound.Right, Bound.Bottom);
                Handlers[HandlerTypeEnum.Rotate].Position = new Point(Bound.Right, Bound.Top);
                AttachPoints[AttachPointTypeEnum.Center].Position = Center;
                AttachPoints[AttachPointTypeEnum.Normal, nameof(P1)].Position = P1;
                AttachPoints[AttachPointTypeEnum.Normal, nameof(P2)].Position = P2;
                AttachPoints[AttachPointTypeEnum.Normal, nameof(P3)].Position = P3;
                AttachPoints[AttachPointTypeEnum.Normal, nameof(P4)].Position = P4;
            }
            base.CalcBound();
        }

        /// <summary>
        /// The incoming point is first converted to view coordinates; every branch works in those.
        /// </summary>
        public override void DragHandler(Handler handler, Point p)
        {
            var pView = Global.Canvas.TransPointToView(p);
            if (handler.Type == HandlerTypeEnum.Center)
            {
                Move(pView);
            }
            else if (handler.Type == HandlerTypeEnum.Size)
            {
                // RecordSize is captured once, at the first size drag while its width is zero, so
                // Shift keeps the proportions from that moment. Example: RecordSize 200x100,
                // height 60 gives width 120.
                if (RecordSize.Width == 0)
                    RecordSize = Size;
                var width = pView.X - Position.X;
                var height = pView.Y - Position.Y;
                // A pointer left of or above Position would give a negative extent, so that side
                // is set to 10 instead.
                if (width < 0) width = 10;
                if (height < 0) height = 10;
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    var wRadio = RecordSize.Width / RecordSize.Height;
                    width = wRadio * height;
                }
                Resize(new Size(width, height));
            }
            else if (handler.Type == HandlerTypeEnum.Rotate)
            {
                // Shift calls AttachRadian with π/4 values; without Alt it uses π/2 with π/18;
                // holding Alt alone skips snapping.
                var radian = GeometryHelper.RadianStd(GeometryHelper.Radian(Center, pView) + RadianOffset);
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) radian = GeometryHelper.AttachRadian(radian, Math.PI / 4, Math.PI / 4);
                else if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt) radian = GeometryHelper.AttachRadian(radian, Math.PI / 2, Math.PI / 18);
                Rotate(radian);
            }
            base.DragHandler(handler, p);
        }
        /// <summary>
        /// A group move translates the points directly without CalcBound here, and a locked item
        /// ignores group edits.
        /// </summary>
        public override void MultiMove(Point center, Vector vector)
        {
            if (GetIsLock()) return;
            Position += vector;
            P1 += vector;
            P2 += vector;
            P3 += vector;
            P4 += vector;
            base.MultiMove(center, vector);
        }
        /// <summary>
        /// Corner offsets are scaled relative to Position, then everything shifts by how far
        /// Position moves when scaled about the group center. Example: center (0,0), Position
        /// (100,0), xscale 2 gives a shift of (100,0); a corner at (150,0) has offset (-50,0),
        /// scaled to (-100,0), giving 200 and then 300, which is exactly 150 times 2.
        /// </summary>
        public override void MultiResize(Point center, double xscale, double yscale)
        {
            if (GetIsLock()) return;

            var vectorX = Position - P1;
            vectorX = new Vector(vectorX.X * xscale, vectorX.Y * yscale);
            var vectorX2 = Position - P2;
            vectorX2 = new Vector(vectorX2.X * xscale, vectorX2.Y * yscale);
            var vectorX3 = Position - P3;
            vectorX3 = new Vector(vectorX3.X * xscale, vectorX3.Y * yscale);
            var vectorX4 = Position - P4;
            vectorX4 = new Vector(vectorX4.X * xscale, vectorX4.Y * yscale);


            var diffX = Position.X - center.X;
            var diffY = Position.Y - center.Y;
            var xX = diffX * xscale;
            var yY = diffY * yscale;
            var xDif = xX - diffX;
            var yDif = yY - diffY;
            var vectorXY = new Vector(xDif, yDif);

            //變原本的矩陣
            P1 = Position - vectorX;
            P2 = Position - vectorX2;
            P3 = Position - vectorX3;
            P4 = Position - vectorX4;

            P1 += vectorXY;
            P2 += vectorXY;
            P3 += vectorXY;
            P4 += vectorXY;

            // Size is scaled directly here instead of being rebuilt from the corners.
            Size = new Size(Size.Width * xscale, Size.Height * yscale); //修改size
            Position += vectorXY;
            base.MultiResize(center, xscale, yscale);
        }
        /// <summary>
        /// The item's center orbits the group center by radian, and each corner keeps its distance
        /// and turns by the same angle about the new center. Example: group center (0,0), Center
        /// (10,0), radian π/2 moves Center to a point 10 away at angle π/2.
        /// </summary>
        public override void MultiRotate(Point center, double radian)
        {
            if (GetIsLock()) return;
            var radianCenter = GeometryHelper.Radian(center, Center, 0);
            radianOrigin2 = GeometryHelper.Radian(Center, P1, 0);
            radianOrigin3 = GeometryHelper.Radian(Center, P2, 0);
            radianOrigin4 = GeometryHelper.Radian(Center, P3, 0);
            radianOrigin5 = GeometryHelper.Radian(Center, P4, 0);
            disOrigin2 = GeometryHelper.Dist(Center, P1);
            disOrigin3 = GeometryHelper.Dist(Center, P2);
            disOrigin4 = GeometryHelper.Dist(Center, P3);
            disOrigin5 = GeometryHelper.Dist(Center, P4);

            radianOrigin = radianCenter;
            var disOrigin = GeometryHelper.Dist(Center, center);
            centerNew = GeometryHelper.GetPointOnCircle(center, disOrigin, radianOrigin + radian);

            Radian += radian;
            var radianBigMatix = radianOrigin2 + radian;
            var radianBigMatix2 = radianOrigin3 + radian;
            var radianBigMatix3 = radianOrigin4 + radian;
            var radianBigMatix4 = radianOrigin5 + radian;
    
            P1 = GeometryHelper.GetPointOnCircle(centerNew, disOrigin2, radianBigMatix);
            P2 = GeometryHelper.GetPointOnCircle(centerNew, disOrigin3, radianBigMatix2);
            P3 = GeometryHelper.GetPointOnCircle(centerNew, disOrigin4, radianBigMatix3);
            P4 = GeometryHelper.GetPointOnCircle(centerNew, disOrigin5, radianBigMatix4);
            // Position is rebuilt from the new center and the axis-aligned size of the rotated
            // corners.
            var temp = GeometryHelper.CombinePoints(new List<Point>() { P1, P2, P3, P4 });
            Center = centerNew;
            Position = new Point(centerNew.X - temp.Size.Width / 2, centerNew.Y - temp.Size.Height / 2);
            base.MultiRotate(center, radian);
        }

        /// <summary>
        /// Runs inside PropertyDetail's static initializer: base properties are added first, then
        /// Size; the collection's map is returned for that property.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            //繼承->基礎的物件屬性
            SDrawing.addPropertyDetail(collection);
            //物件本身的屬性
            PropertyDetail pd;
            pd = PPTHelper.PropertyAdd<RectangleView, Size>(collection, c => c.Size,
                CoreHelper.Map("尺寸"),
                BradeZo.Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);//尺寸 -> 編輯時才給設定
            pd.SetControlType(BradeZo.Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            return collection.Map;
        }

        /// <summary>
        /// Beyond the base properties, only the four corners are added for saving; Center, Size and
        /// Position can be recomputed from them by CalcBound.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            //繼承->基礎的物件屬性
            SDrawing.addSavePropertyDetail(collection);
            //物件本身的屬性
            SavePropertyDetail pd;
            pd = SavePropertyDetailHelper.PropertyAdd<RectangleView, Point>(collection, c => c.P1, nameof(P1), SavePropertyDetail.SerializeModeEnum.FileSystem);//P1 -> 檔案系統做存取
            pd = SavePropertyDetailHelper.PropertyAdd<RectangleView, Point>(collection, c => c.P2, nameof(P2), SavePropertyDetail.SerializeModeEnum.FileSystem);//P2 -> 檔案系統做存取
            pd = SavePropertyDetailHelper.PropertyAdd<RectangleView, Point>(collection, c => c.P3, nameof(P3), SavePropertyDetail.SerializeModeEnum.FileSystem);//P3 -> 檔案系統做存取
            pd = SavePropertyDetailHelper.PropertyAdd<RectangleView, Point>(collection, c => c.P4, nameof(P4), SavePropertyDetail.SerializeModeEnum.FileSystem);//P4 -> 檔案系統做存取
            return collection.Map;
        }
        /// <summary>
        /// 需要複製的屬性
        /// 需要顯示在PPT的屬性
        /// 屬性存檔
        /// </summary>
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);
        /// <summary>
        /// Registers the rectangle tool, its item type and icon, and three typed creation steps.
        /// The width and height steps feed FixedWidth and FixedHeight, then call Drawing to reshape
        /// immediately.
        /// </summary>
        public static SDrawingInfo Info { get; set; } =
            new SDrawingInfo
            {
                Name = "矩形",
                ControlType = typeof(RectangleView),
                ItemType = typeof(Items.Rectangle),
                Type = SDrawingTypeCollection.GetSDrawingType(typeof(RectangleView), "一般元件"),
                Icon2 = "\uE7C3",
                IconSize = 15,
                ClickEvent = (sender, e) =>
                {

                },
                ParaCreations = new ParaCreationCollection()
                {
                    Paras = new List<ParaCreation>()
                    {
                        new ParaCreation("坐标","请确认坐标",0,0) { Action = (para,sdrawing,input) =>
                        {

                        } },
                        new ParaCreation("宽度","请设置宽度",1,0) { Action = (para,sdrawing,input) =>
                        {
                            // Empty or non-numeric input is ignored, leaving FixedWidth and
                            // ParaStep as they were. Drawing is called with a default point, so
                            // until a height is given the height is the distance from Position.Y
                            // to zero.
                            if (string.IsNullOrEmpty(input)) return;
                            if (!input.isNumber()) return;
                            (sdrawing as RectangleView).FixedWidth = Convert.ToDouble(input);
                            (sdrawing as RectangleView).Drawing(new Point());
                            (sdrawing as RectangleView).ParaStep++;
                        } },
                        new ParaCreation("高度","请设置高度",1,1){ Action = (para,sdrawing,input) =>
                            {
                                // With both sizes fixed, Drawing ignores the point entirely, and
                                // this last step does not advance ParaStep.
                                if (string.IsNullOrEmpty(input)) return;
                                if (!input.isNumber()) return;
                                (sdrawing as RectangleView).FixedHeight = Convert.ToDouble(input);
                                (sdrawing as RectangleView).Drawing(new Point());
                            } }
                    }
                }
            };
        /// <summary>
        /// The 20-unit pen widens the closed outline in CalcBound, so hit testing accepts clicks
        /// near the edges.
        /// </summary>
        static Pen WidenedPen { get; set; } = new Pen(CoreHelper.ToBrush("#FF000000"), 20);
        /// <summary>
        /// 要給PPT顯示的屬性
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// C# runs static initializers in textual order, so PropertyShow must stay declared above
        /// this line or it would still be null here.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        /// <summary>
        /// 要給存檔的屬性
        /// </summary>
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);

        /// <summary>
        /// Depends on PropertySave being initialized first, in the same way PropertyDetail depends
        /// on PropertyShow.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
    }
}
