/*
 * Implements a canvas element that shows a point cloud read from a PCD file. LoadFile reads the
 * raw 3D points into OriginPoints. CalcBound maps them into PointsCloud: it skips points whose Z
 * lies outside MinZ..MaxZ, centres the rest on the element, scales the larger extent to the
 * element's larger side, rotates by Radian and mirrors for XInvert/YInvert. The OriginPoint attach
 * point is placed with the same mapping. Move calls CalcBound, so repositioning refreshes handlers
 * and mapped points; Draw then paints either a small placeholder rectangle or the origin marker
 * and selection overlay.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using static BradeZo.Model.API;
using BradeZo.Modules;
using BradeZo.Modules.Algorithm;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using Svg2Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using BradeZo.Items;
using System.IO;
using Microsoft.Win32;

namespace BradeZo.Viewer.View.Controls
{
    public partial class PointCloudView : SDrawing, IPathUser
    {
        #region 静态構造

        /// <summary>
        /// Registration metadata for the drawing palette: display name, control and item types,
        /// category and icon; the single placement step prompts for a position, and both ClickEvent
        /// and the step's Action have empty bodies.
        /// </summary>
        public static SDrawingInfo Info { get; set; } = new SDrawingInfo()
        {
            Name = "点云",
            ControlType = typeof(PointCloudView),
            ItemType = typeof(BradeZo.Items.PointCloud),
            Type = SDrawingTypeCollection.GetSDrawingType(typeof(PointCloudView), "一般元件"),
            Icon2 = "\uE7E5",
            IconSize = 16,
            ClickEvent = (sender, e) =>
            {
            },
            ParaCreations = new ParaCreationCollection()
            {
                Paras = new List<ParaCreation>()
                {
                    new ParaCreation("起始点","请确认放置位置",0,0)
                    {
                        // Empty action: placement itself goes through Create, Drawing and NextStep
                        // below.
                        Action=(para,sdrawing,input)=>{
                        }
                    }
                }
            }
        };
        /// <summary>
        /// Inside a static initializer, GetCurrentMethod().DeclaringType resolves to
        /// PointCloudView, so the copiable-property list is built for this type without naming it.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        //属性编辑区域
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// Static initializers run in textual order, so PropertyShow must stay declared above this
        /// line or addPropertyDetail would receive null.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        /// <summary>
        /// Same pattern as PropertyShow, for the properties that are persisted.
        /// </summary>
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// Depends on PropertySave having been initialised on the line above.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        /// <summary>
        /// Fill paint for the collapsed placeholder; it is created lazily on the first tiny-size
        /// Draw and then shared by every instance.
        /// </summary>
        static SKPaint paint2 = null;

        static SKColor simpleColor = CoreHelper.ToColor("#B0FFD400").ToSKColor();
        static SKColor whiteColor = CoreHelper.ToColor("#ffffff").ToSKColor();
        static SKColor selecttedColor = CoreHelper.ToColor("#10ffffff").ToSKColor();

        /// <summary>
        /// Filled dot marking the mapped OriginPoint; static, so all instances share one paint
        /// object.
        /// </summary>
        static SKPaint OriginPointPaint = new SKPaint()
        {
            Color = CoreHelper.ToColor("#FF4000").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill
        };

        /// <summary>
        /// Ring drawn around the OriginPoint dot, same colour as the fill but stroked.
        /// </summary>
        static SKPaint OriginPointPaint2 = new SKPaint()
        {
            Color = CoreHelper.ToColor("#FF4000").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Stroke
        };

        static SKImage defaultImg = DrawingAsset.GetImage(Associate.GetApplicationDirectory() + "\\Resources\\Imgs\\default.png");
        /// <summary>
        /// Shared overlay paint for selected elements; ChangeAlpha is applied to this one static
        /// object on each selected draw.
        /// </summary>
        static SKPaint selecttedColorPaint = new SKPaint { Color = selecttedColor, IsAntialias = true, Style = SKPaintStyle.Fill };

        #endregion 静态構造

        #region 打开文件

        /// <summary>
        /// Path of the PCD file; an empty string means no file, and CalcBound loads it lazily when
        /// OriginPoints is empty.
        /// </summary>
        public string PointsCloudFileName { get; set; } = "";

        #endregion 打开文件

        #region MinZ
        /// <summary>
        /// Lower Z limit; CalcBound skips points with Z below it, leaving their PointsCloud slots
        /// at the default (0,0).
        /// </summary>
        public double MinZ { get; set; } = -100;
        #endregion MinZ

        #region MaxZ
        /// <summary>
        /// Upper Z limit; points with Z above it are skipped the same way as those below MinZ.
        /// </summary>
        public double MaxZ { get; set; } = 5000;
        #endregion MaxZ

        #region XInvert
        /// <summary>
        /// Mirrors mapped points horizontally about the rotated cloud centre in CalcBound.
        /// </summary>
        public bool XInvert { get; set; } = false;
        #endregion XInvert

        #region YInvert
        public bool YInvert { get; set; } = false;
        #endregion YInvert

        #region OriginPoint
        /// <summary>
        /// Reference point in the file's coordinate space; CalcBound maps it like a cloud point to
        /// position the "OriginPoint" attach point.
        /// </summary>
        public Point OriginPoint { get; set; } = new Point(0, 0);
        #endregion OriginPoint

        #region PointsCloud
        /// <summary>
        /// View-space positions, index-aligned with OriginPoints; recomputed by CalcBound whenever
        /// it runs with points loaded.
        /// </summary>
        public Point[] PointsCloud { get; set; } = new Point[] { };

        /// <summary>
        /// Raw points from the file with NaN X/Y removed; with SaveOriginPoints set, LoadFile
        /// leaves these untouched.
        /// </summary>
        public Point3D[] OriginPoints { get; set; } = new Point3D[] { };
        #endregion PointsCloud

        #region RotatePoint
        /// <summary>
        /// Scales the offset from centerPoint, rotates it counter to screen-Y convention by
        /// angleInDegrees, adds the centre back and truncates each coordinate toward zero. Example:
        /// point (10,0), centre (0,0), scale 2, angle 90 gives X = (int)(≈0) = 0 and Y =
        /// (int)(1·10·2) = 20, i.e. (0,20).
        /// </summary>
        static Point RotatePoint(Point pointToRotate, Point centerPoint, double scale, double angleInDegrees)
        {
            var angleInRadians = angleInDegrees * (Math.PI / 180);
            var cosTheta = Math.Cos(angleInRadians);
            var sinTheta = Math.Sin(angleInRadians);
            return new Point
            {
                X = (int)
                    (cosTheta * (pointToRotate.X - centerPoint.X) * scale -
                    sinTheta * (pointToRotate.Y - centerPoint.Y) * scale + centerPoint.X),
                Y = (int)
                    (sinTheta * (pointToRotate.X - centerPoint.X) * scale +
                    cosTheta * (pointToRotate.Y - centerPoint.Y) * scale + centerPoint.Y)
            };
        }
        #endregion RotatePoint

        #region LoadFile

        /// <summary>
        /// Reads the PCD file, drops points with NaN X or Y, may adopt the file's extent as Size,
        /// and translates the points so their bounding-box centre lands on Center.
        /// </summary>
        public void LoadFile()
        {
            // Stored points take priority over the file, so nothing is reread while
            // SaveOriginPoints is set.
            if (SaveOriginPoints) return;

            if (!string.IsNullOrEmpty(PointsCloudFileName) && File.Exists(PointsCloudFileName))
            {
                PCDReader reader = new PCDReader();
                reader.ReadFile = PointsCloudFileName;
                var file = reader.Open();

                OriginPoints = file.Points.Select(x => x.Point).Where(x => !double.IsNaN(x.X) && !double.IsNaN(x.Y)).ToArray();

                // With no usable points, OriginPoints stays empty, so the next CalcBound will try
                // the file again.
                if (OriginPoints.Length == 0)
                    return;

                var minX = OriginPoints.Min(x => x.X);
                var maxX = OriginPoints.Max(x => x.X);
                var minY = OriginPoints.Min(x => x.Y);
                var maxY = OriginPoints.Max(x => x.Y);

                System.Windows.Rect bound = new Rect(minX, minY, maxX - minX, maxY - minY);

                // Only an element still sized exactly 1000×1000 takes the cloud's own width and
                // height; any other size is kept.
                if (Size.Width == 1000 && Size.Height == 1000)
                    Size = bound.Size;

                System.Windows.Point center = bound.GetCenter();

                // Offset that moves the cloud's bounding-box centre onto the element centre, e.g.
                // centre (50,50) and Center (1000,1000) give v = (950,950).
                System.Windows.Vector v = Center - center;
                PointsCloud = new Point[OriginPoints.Length];
                for (int i = 0; i < OriginPoints.Length; i++)
                {
                    var point = OriginPoints[i];
                    PointsCloud[i] = point.ToPoint() + v;
                }

                // This provisional translation is overwritten by the scaled and rotated mapping
                // the next time CalcBound runs.
                SafeInvalidate();
            }
        }
        #endregion LoadFile

        #region SaveOriginPoints
        /// <summary>
        /// When true, LoadFile returns immediately, so OriginPoints keeps whatever values it
        /// already holds.
        /// </summary>
        public bool SaveOriginPoints { get; set; } = false;
        #endregion SaveOriginPoints

        #region Func 基本方法

        #region Create
        /// <summary>
        /// Passes true to the base regardless of isDrawing, then centres the element on the click
        /// point.
        /// </summary>
        public override ISDrawing Create(Point p, bool isDrawing = true)
        {
            base.Create(p, true);

            Move(p);
            return this;
        }
        #endregion Create

        #region Drawing
        /// <summary>
        /// While step 1 of interactive placement is active, the element's centre follows the
        /// cursor.
        /// </summary>
        public override ISDrawing Drawing(Point p)
        {
            if (IsDrawing)
            {
                switch (DrawingStep)
                {
                    case 1:
                        Move(p);
                        break;
                }
            }

            return this;
        }
        #endregion Drawing

        #region NextStep
        /// <summary>
        /// Once DrawingStep is 2 after the base call, placement ends and true reports completion;
        /// otherwise false keeps the drawing going.
        /// </summary>
        public override bool NextStep(Point p)
        {
            base.NextStep(p);

            if (DrawingStep == 2)
            {
                IsDrawing = false;
                return true;
            }
            else
                return false;
        }
        #endregion NextStep

        #region baseInit
        /// <summary>
        /// Handlers and attach points must exist before CalcBound runs, because it looks them up by
        /// type and by the name "OriginPoint"; each constructor therefore calls this before Move.
        /// </summary>
        public override void baseInit()
        {
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Center });
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Size });
            Handlers.Add(new Handler() { Type = HandlerTypeEnum.Rotate });

            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Center });
            AttachPoints.Add(new AttachPoint { Type = AttachPointTypeEnum.Normal, Name = "OriginPoint" });

            base.baseInit();
        }
        #endregion baseInit

        #region Delete

        public override void Delete(bool force = false)
        {
            base.Delete(force);
        }

        #endregion Delete

        #endregion Func 基本方法

        #region Draw
        /// <summary>
        /// Added to the pointer angle when dragging the rotate handler.
        /// </summary>
        public override double RadianOffset { get; set; } = Math.PI / 2;

        /// <summary>
        /// The remaining instance fields; pointCloudSKColor starts Empty so PointCloudSKColor
        /// derives it from pointCloudColor on first read.
        /// </summary>
        SKImage img = null;
        Color pointCloudColor = CoreHelper.ToColor("#5490E1");
        SKColor pointCloudSKColor = SKColor.Empty;
        double radianOrigin = 0;

        /// <summary>
        /// Each constructor runs baseInit first, then Move, whose CalcBound needs the handlers;
        /// without an explicit size the element starts at 2000×2000.
        /// </summary>
        public PointCloudView()
        {
            baseInit();
            Move(new System.Windows.Point(0, 0));
            Resize(new Size(2000, 2000));
        }
        public PointCloudView(System.Windows.Point pos)
        {
            baseInit();
            Move(pos);
            Resize(new Size(2000, 2000));
        }

        public PointCloudView(System.Windows.Point pos, Size size)
        {
            baseInit();
            Move(pos);
            Resize(size);
        }

        public override Point KeyPoint => Center;

        /// <summary>
        /// Treats pos as the centre, e.g. pos (100,100) with size 2000×2000 sets Position
        /// (-900,-900), then recomputes the bound, handlers and mapped points through CalcBound.
        /// </summary>
        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            this.Position = new Point(pos.X - this.Size.Width / 2, pos.Y - this.Size.Height / 2);
            ManualMove = manualMove;
            CalcBound();
        }

        bool mouseEnter = false;
        /// <summary>
        /// Converts position, size and bound to screen space, then either paints a plain rectangle
        /// or the rotated origin marker and selection overlay followed by the base drawing.
        /// </summary>
        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            if (Model == null || !GetVisible()) return;

            SPos = DrawingAsset.ConvertPoint(Position);
            SSize = DrawingAsset.ConvertSize(Size);
            SBound = DrawingAsset.ConvertRectToWorld(Bound);

            // Below 10 screen units in both width and height, only a filled rectangle is drawn
            // instead of the detailed rendering.
            if(this.SSize.Width<10 && this.SSize.Height < 10)
            {
                if (paint2 == null)
                    paint2 = new SKPaint()
                    {
                        Color = simpleColor,
                        IsAntialias = Global.Instance.MapIsAntialias,
                        Style = SKPaintStyle.Fill,
                        TextAlign = SKTextAlign.Center,
                        TextSize = 24f,
                    };

                ChangeAlpha(paint2);
                canvas.DrawRect(new SKRect(SPos.X, SPos.Y, SPos.X + SSize.Width, SPos.Y + SSize.Height), paint2);
            }
            else
            {
                canvas.Save();
                var rotate = this.Radian;

                // Rotates about the on-screen centre of the element; Save/Restore limit this
                // rotation to the markers drawn before Restore.
                canvas.RotateRadians((float)rotate, SPos.X + SSize.Width/2, SPos.Y + SSize.Height/2);

                // The attach point lookup may yield null, in which case the origin marker is
                // skipped.
                var originPoint = AttachPoints[AttachPointTypeEnum.Normal, "OriginPoint"]?.Position;
                if (originPoint != null)
                {
                    canvas.DrawCircle(DrawingAsset.ConvertPoint(originPoint.Value), DrawingAsset.ConvertWithScale(5), OriginPointPaint);
                    canvas.DrawCircle(DrawingAsset.ConvertPoint(originPoint.Value), DrawingAsset.ConvertWithScale(10), OriginPointPaint2);
                }

                if (IsSelectted)
                {
                    var p = SPos.ToPoint();

                    ChangeAlpha(selecttedColorPaint);
                    canvas.DrawRect((float)p.X, (float)p.Y, SSize.Width, SSize.Height, selecttedColorPaint);
                }

                canvas.Restore();

                // Called after Restore, so the base drawing uses the unrotated canvas.
                base.Draw(canvas, from);
            }
        }
        #endregion

        #region CalcBound
        /// <summary>
        /// Recomputes the rotated bound and handler positions, lazily loads the file, then maps
        /// OriginPoints and the OriginPoint reference into view space.
        /// </summary>
        public override void CalcBound()
        {
            Rect bound = new Rect(Position, Size);

            Bound = DrawingAsset.GetRectRotateBound(bound, Radian);

            if (Handlers.Count > 0)
            {
                Handlers[HandlerTypeEnum.Center].Position = Position + new Vector(Size.Width / 2, Size.Height / 2);
                // Size and rotate handles sit just outside the rotated bound's bottom-right and
                // top-right corners, offset by Global.SelecttedSpace.
                Handlers[HandlerTypeEnum.Size].Position = Bound.BottomRight + new Vector(Global.SelecttedSpace, Global.SelecttedSpace);
                Handlers[HandlerTypeEnum.Rotate].Position = Bound.TopRight + new Vector(Global.SelecttedSpace, -Global.SelecttedSpace);

                AttachPoints[AttachPointTypeEnum.Center].Position = Center;
            }

            // Lazy load: only attempted when no points are held and a file name is set.
            if (OriginPoints?.Length == 0 && !string.IsNullOrEmpty(PointsCloudFileName))
            {
                if (File.Exists(PointsCloudFileName))
                    LoadFile();
            }

            if (OriginPoints?.Length > 0)
            {
                var oMinX = OriginPoints.Min(x => x.X);
                var oMaxX = OriginPoints.Max(x => x.X);
                var oMinY = OriginPoints.Min(x => x.Y);
                var oMaxY = OriginPoints.Max(x => x.Y);

                System.Windows.Rect oBound = new Rect(oMinX, oMinY, oMaxX - oMinX, oMaxY - oMinY);

                // Uniform scale from the larger side of each box, e.g. a 200×100 cloud in a
                // 2000×1500 element gives 2000 / 200 = 10.
                var oBoundValue = oBound.Size.Width > oBound.Size.Height ? oBound.Size.Width : oBound.Size.Height;
                var size = Size.Width > Size.Height ? Size.Width : Size.Height;
                var scale = size / oBoundValue;

                System.Windows.Point oCenter = oBound.GetCenter();
                Vector v = Center - oCenter;

                PointsCloud = new Point[OriginPoints.Length];

                // Rotated cloud centre, used as the mirror axis for XInvert/YInvert; since it
                // starts at Center, rotating it leaves it at Center up to integer truncation.
                Point center = RotatePoint(oCenter + v, Center,scale, GeometryHelper.RadianToAngle(Radian));

                if (OriginPoints?.Length > 0)
                {
                    Point oOriginPoint = OriginPoint;
                    Point offset = oOriginPoint + v;
                    double angle = GeometryHelper.RadianToAngle(Radian);

                    // Mirroring one axis after rotating reverses the turning direction, so the
                    // angle is negated to keep the mirrored cloud rotated by +Radian; mirroring
                    // both axes is a half-turn, which commutes with rotation, so the angle stays.
                    if (XInvert && !YInvert)
                        angle = -angle;
                    else if (!XInvert && YInvert)
                        angle = -angle;
                    else if (XInvert && YInvert)
                        angle = angle;

                    // Same translate-scale-rotate-mirror chain as the cloud points, so the attach
                    // point stays registered with the cloud.
                    Point outP = RotatePoint(offset, Center, scale, angle);
                    if (XInvert)
                    {
                        double a = outP.X - center.X;
                        outP = new Point(center.X + a * -1, outP.Y);
                    }

                    if (YInvert)
                    {
                        double a = outP.Y - center.Y;
                        outP = new Point(outP.X, center.Y + a * -1);
                    }

                    AttachPoints[AttachPointTypeEnum.Normal, "OriginPoint"].Position = outP;
                }

                // Each point is mapped independently; skipped Z values leave their slot at the
                // default (0,0) in the freshly allocated array.
                for (int i = 0; i < OriginPoints.Length; i++)
                {
                    if (OriginPoints[i].Z<MinZ || OriginPoints[i].Z > MaxZ)
                        continue;

                    // Translation by v moves the raw cloud centre onto the element centre before
                    // scaling and rotating about Center.
                    Point p = OriginPoints[i].ToPoint() + v;

                    double angle = GeometryHelper.RadianToAngle(Radian);

                    if (XInvert && !YInvert)
                        angle = -angle;
                    else if (!XInvert && YInvert)
                        angle = -angle;
                    else if (XInvert && YInvert)
                        angle = angle;

                    Point outP = RotatePoint(p, Center, scale, angle);
                    // Reflects X about the rotated centre, e.g. centre.X 1000 and outP.X 1200
                    // become 800.
                    if (XInvert)
                    {
                        double a = outP.X - center.X;
                        outP = new Point(center.X + a * -1, outP.Y);
                    }

                    if (YInvert)
                    {
                        double a = outP.Y - center.Y;
                        outP = new Point(outP.X, center.Y + a * -1);
                    }

                    PointsCloud[i] = outP;
                }

                SafeInvalidate();


            }
            // The base bound calculation runs last, after handlers and mapped points are updated.
            base.CalcBound();
        }
        #endregion

        #region PointCloudColor

        public Color PointCloudColor {
            get => pointCloudColor;
            set=>pointCloudColor = value; 
        }

        /// <summary>
        /// Cached Skia colour: derived from PointCloudColor only while the cache is Empty, so
        /// changing PointCloudColor afterwards does not update it unless this setter is also used.
        /// </summary>
        public SKColor PointCloudSKColor
        {
            get
            {
                if (pointCloudSKColor == SKColor.Empty
                    )
                    pointCloudSKColor = pointCloudColor.ToSKColor();
                return pointCloudSKColor;
            }
            set
            {
                pointCloudSKColor = value;
            }
        }

        #endregion PointCloudColor

        #region DragHandler
        /// <summary>
        /// Converts the pointer to view coordinates, then moves, resizes or rotates according to
        /// the dragged handler's type.
        /// </summary>
        public override void DragHandler(Handler handler, Point p)
        {
            var point = Global.Canvas.TransPointToView(p);
            if (handler.Type == HandlerTypeEnum.Center)
            {
                Move(point);
            }
            else if (handler.Type == HandlerTypeEnum.Size)
            {
                // RecordSize is captured only while its width is 0, and serves as the reference
                // aspect ratio for Shift-resizing.
                if ((RecordSize.Width == 0))
                    RecordSize = Size;

                // New size is the distance from the top-left Position to the pointer; a negative
                // value on either axis becomes 10.
                double w = point.X - Position.X, h = point.Y - Position.Y;

                if (w < 0)
                    w = 10;

                if (h < 0)
                    h = 10;

                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    // With Shift held, width follows height at the recorded ratio, e.g. RecordSize
                    // 200×100 and h 50 give w = 100.
                    double r = RecordSize.Width / RecordSize.Height;
                    w = r * h;
                }

                Resize(new Size(w, h));
            }
            else if (handler.Type == HandlerTypeEnum.Rotate)
            {
                // Angle from the centre to the pointer plus RadianOffset, normalised by RadianStd
                // and then snapped by AttachRadian.
                double radian = GeometryHelper.RadianStd(GeometryHelper.Radian(Center, point) + RadianOffset);

                // Shift passes π/4 for both AttachRadian arguments; otherwise π/2 and 10 degrees.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    radian = GeometryHelper.AttachRadian(radian, Math.PI / 4, Math.PI / 4);
                else
                    radian = GeometryHelper.AttachRadian(radian, Math.PI / 2, Math.PI / 180 * 10);

                Rotate(radian);
            }

            base.DragHandler(handler, p);
        }
        #endregion DragHandler

        #region mutilTransform

        /// <summary>
        /// Locked elements ignore group moves; otherwise Position shifts by the same vector as the
        /// group.
        /// </summary>
        public override void MultiMove(Point center, Vector vector)
        {
            if (GetIsLock()) return;
            Position += vector;

            base.MultiMove(center, vector);
        }

        /// <summary>
        /// Scales the element's offset from the group centre, e.g. Position (10,0), centre (0,0),
        /// xscale 2 moves Position to (20,0), and scales Size by the same factors.
        /// </summary>
        public override void MultiResize(Point center, double xscale, double yscale)
        {
            if (GetIsLock()) return;
            double x = Position.X - center.X, y = Position.Y - center.Y;
            double nx = x * xscale;
            double ny = y * yscale;

            double xb = nx - x;
            double yb = ny - y;

            Vector v = new Vector(xb, yb);

            Size = new Size(Size.Width * xscale, Size.Height * yscale);

            Position += v;

            base.MultiResize(center, xscale, yscale);
            base.MultiResize(center, xscale, yscale);
        }

        /// <summary>
        /// Turns the element about the group centre: adds radian to its own rotation and places its
        /// centre on the circle of the same radius at the old angle plus radian.
        /// </summary>
        public override void MultiRotate(Point center, double radian)
        {
            if (GetIsLock()) return;
            double rorigin = GeometryHelper.Radian(center, Center);

            // Remembers the pre-rotation angle from the group centre to this element's centre.
            radianOrigin = rorigin;

            double dist = GeometryHelper.Dist(Center, center);
            Radian += radian;

            Point p = GeometryHelper.GetPointOnCircle(center, dist, radianOrigin + radian);

            Position = new Point(p.X - Size.Width / 2, p.Y - Size.Height / 2);

            base.MultiRotate(center, radian);
        }
        #endregion mutilTransform

        /// <summary>
        /// Returns null when the file is missing or loading throws; otherwise the SVG is parsed
        /// with effects ignored.
        /// </summary>
        public static DrawingImage ConvertSvg2Img(string filename)
        {
            if (!File.Exists(filename))
                return null;
            else
            {
                try
                {
                    {
                        DrawingImage? di = null;
                        using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                        {
                            di = Svg2Xaml.SvgReader.Load(fs, new SvgReaderOptions { IgnoreEffects = true });
                        }
                        if (di != null)
                        {
                            // Freezing makes the WPF drawing and image unmodifiable and usable
                            // from other threads.
                            di.Drawing.Freeze();
                            di.Freeze();
                        }
                        return di;
                    }
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Picks the SVG path by a case-sensitive ".svg" suffix, so ".SVG" files go to BitmapImage;
        /// any missing file or load failure yields null.
        /// </summary>
        public static ImageSource PathToImageSrc(string path)
        {
            if (File.Exists(path))
            {
                if (path.EndsWith(".svg"))
                {
                    var di = ConvertSvg2Img(path);
                    return di;
                }
                else
                {
                    try
                    {
                        var bi = new System.Windows.Media.Imaging.BitmapImage(new Uri(path));
                        return bi;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            else
                return null;
        }

        #region Override Event
        public override void OnMouseOver(Point p, System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseOver(p, e);
        }

        public override void OnMouseLeave(Point p, System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(p, e);
        }

        /// <summary>
        /// Marks the routed event handled after the base logic, stopping further propagation of the
        /// press.
        /// </summary>
        public override void OnMouseDown(Point p, SCanvas.HitTestMouseClickCount cnt, System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseDown(p, cnt, e);
            e.Handled = true;
        }

        /// <summary>
        /// Same as OnMouseDown: the release is marked handled once the base handler has run.
        /// </summary>
        public override void OnMouseUp(Point p, System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseUp(p, e);
            e.Handled = true;
        }
        #endregion Override Event
    }
}
