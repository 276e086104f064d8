/*
 * Declares the contract for a map station: events raised when an AGV or item enters or leaves and
 * when a route is started, plus the station's settings and links to AGVs, paths, related stations,
 * pocket lines and parking areas. Static SkiaSharp routines on the interface draw the station's
 * overlays. DrawResPoint puts a small count badge above the station for its ResPoint, and
 * CalcDrawResPoint returns the rectangles around that area. DrawRestriction lays the station's
 * restrictions out in a small grid under it and sends each type to a painter here, to one of
 * IPath's painters, or to a bitmap. The painters defined here share the static radius and colors,
 * and each uses the same save, scale and restore pattern around the icon center.
 */
using Newtonsoft.Json;
using BradeZo.Items;
using BradeZo.Items.RestrictionType;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer;
using BradeZo.Viewer.View;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using static BradeZo.Model.Global;

namespace BradeZo.Model.Interface
{
    /// <summary>
    /// Restrictions, read by DrawRestriction, and View, read by every drawing routine here, are not
    /// declared in this interface, so they come from the inherited interfaces.
    /// </summary>
    public interface IStation : IDev, ICargoAreaOwner, ICanRestrictionDevive
    {

        // 事件：进站
        public delegate void EnterStationEventHandler(object sender, EnterStationEventArgs e);
        /// <summary>
        /// Raised through EnterStationEventTrigger; both trigger arguments default to null, so a
        /// caller may report only the AGV, only the item, or neither.
        /// </summary>
        event EnterStationEventHandler EnterStationEvent;
        void EnterStationEventTrigger(IAgv agv = null, IItem item = null);

        // 事件：出站
        public delegate void LeaveStationEventHandler(object sender, LeaveStationEventArgs e);
        /// <summary>
        /// Raised through LeaveStationEventTrigger, with the same optional AGV and item arguments
        /// as the enter event.
        /// </summary>
        event LeaveStationEventHandler LeaveStationEvent;
        void LeaveStationEventTrigger(IAgv agv = null, IItem item = null);

        // 事件：启动工艺程序
        public delegate void RouteOnEventHandler(object sender, RouteOnEventArgs e);
        /// <summary>
        /// Raised through RouteOnEventTrigger; the AGV and the route are both optional and default
        /// to null.
        /// </summary>
        event RouteOnEventHandler RouteOnEvent;
        void RouteOnEventTrigger(IAgv agv = null, IRoute route = null);

        /// <summary>
        /// 通用部分
        /// </summary>
        SmartArray<IAgv> AgvOns { get; set; }
        SafeList<StationMatchInfo> StationMatchInfos { get; set; }
        bool UseCargoAreaLock { get; set; }
        bool NeedAck { get; set; }



        string AgvOnsStr { get; }



        BaseItem.RotateDirectionEnum RotateDirection { get; set; }
        bool StaEnable { get; set; }

        string Mark { get; set; }
        IMarkPoint MarkPoint { get; set; }

        bool IsWorkStation { get; set; }
        string MarkPointValueMirror { get; set; }

        SmartArray<IOnPathInfo> PathInfos { get; set; }

        SmartArray<IStation> RelationStations { get; set; }

        int CurrentIdx { get; set; }

        List<IPocketLines> BelongPocketLines { get; set; }

        IResPoint ResPoint { get; set; }

        List<IRoute> AsTarget { get; }

        StationType StationType { get; set; }

        int WareHouseRow { get; set; }

        int WareHouseColumn { get; set; }

        string WareHouseFloor { get; }

        SafeList<ControlArea> SelecttedParkings { get; set; }

        SafeList<ControlArea> AvoidByPassControlAreas { get; set; }

        /// <summary>
        /// ResPoint badge colors: the back pair fills the badge and the simple pair is passed as
        /// its outline, with the Lock variants replacing both while ResPoint.IsLock is set.
        /// </summary>
        static SKColor simpleColor = CoreHelper.ToColor("#5D3F98").ToSKColor();
        static SKColor backColor = CoreHelper.ToColor("#8F62E7").ToSKColor();
        static SKColor backLockColor = CoreHelper.ToColor("#F47A41").ToSKColor();
        static SKColor simpleLockColor = CoreHelper.ToColor("#C66639").ToSKColor();
        static System.Windows.Media.Color textColor = CoreHelper.ToColor("#432D6F");
        static SKColor simpleColorTargetTmp = CoreHelper.ToColor("#A0C9FF00").ToSKColor();
        static SKColor backColorTargetTmp = CoreHelper.ToColor("#10C9FF00").ToSKColor();

        /// <summary>
        /// Restriction badge colors; each numbered variant repeats the RGB of its plain color
        /// behind a 0x50 alpha prefix and is passed as the translucent outline color of the badge.
        /// </summary>
        static SKColor GreenColor = CoreHelper.ToColor("#8BC100").ToSKColor();
        static SKColor RedColor = CoreHelper.ToColor("#C12500").ToSKColor();
        static SKColor OrangeColor = CoreHelper.ToColor("#DCB600").ToSKColor();
        static SKColor PurpleColor = CoreHelper.ToColor("#B01596").ToSKColor();
        static SKColor circle2 = CoreHelper.ToColor("#8BC100").ToSKColor();
        static SKColor GreenColor2 = CoreHelper.ToColor("#508BC100").ToSKColor();
        static SKColor RedColor2 = CoreHelper.ToColor("#50C12500").ToSKColor();
        static SKColor OrangeColor2 = CoreHelper.ToColor("#50DCB600").ToSKColor();
        static SKColor PurpleColor2 = CoreHelper.ToColor("#50B01596").ToSKColor();
        /// <summary>
        /// White line color for the glyph strokes; the painters take it as a parameter of the same
        /// name, which hides this field inside them.
        /// </summary>
        static SKColor strokeColor = CoreHelper.ToColor("#FFFFFF").ToSKColor();
        /// <summary>
        /// Badge half-size in map units, so each restriction badge is 20 by 20 before the per-badge
        /// scale; the glyph lines mostly use radius minus 3, which is 7.
        /// </summary>
        static double radius = 10;
        static double arrowLength = 5;
        static double stroke = 0;
        /// <summary>
        /// White fill used for the small dot that marks a restriction whose Global flag is set.
        /// </summary>
        public static SKPaint potPaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#FFFFFF").ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill
        };

        /// <summary>
        /// Full file paths built once from the application directory; they serve as keys into
        /// DrawingAsset.SKImageLib for the two rotate bitmaps drawn by DrawRestriction.
        /// </summary>
        static string dontRotateWith = Associate.GetApplicationDirectory() + $"\\Resources\\SysImgs\\禁止旋转.png";
        static string rotateWith = Associate.GetApplicationDirectory() + $"\\Resources\\SysImgs\\旋转.png";
        /// <summary>
        /// Width argument passed to DrawRoundRect for the outline of every restriction badge.
        /// </summary>
        static double boundStroke = 5;
        /// <summary>
        /// Draws a 25-by-15 rounded badge above the station showing how many route items its
        /// ResPoint holds, with an L suffix and the lock colors when the point is locked.
        /// </summary>
        public static void DrawResPoint(SKCanvas canvas, IStation station)
        {
            if (!Global.Instance.ShowRouteWithTag)
                return;

            // Because && binds tighter than ||, this skips only a missing ResPoint or one that is
            // both empty and unlocked; a locked point with no route items still gets a badge.
            if (station.ResPoint == null || station.ResPoint.RouteItems.Count == 0 && !station.ResPoint.IsLock)
                return;

            double width = 25;
            double height = 15;
            // Places the badge center above the view's top edge; for a view 30 high the offset is
            // -15 - 15 + 4 = -26, so the badge bottom sits at -18.5, 3.5 units above the top edge
            // at -15.
            double offset = -(station.View.Size.Height / 2) - height + 4;
            
            System.Windows.Point positionLT = station.View.KeyPoint + new System.Windows.Vector(0, offset);
            // Moves from the badge center to its top-left corner, the point DrawRoundRect is
            // given.
            Point pp = positionLT + new System.Windows.Vector(-width / 2, -height / 2);
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pp).ToPoint(),
                DrawingAsset.ConvertWithScale(width),
                DrawingAsset.ConvertWithScale(height), station.ResPoint.IsLock ? backLockColor : backColor,
                DrawingAsset.ConvertWithScale(1),
                station.ResPoint.IsLock ? simpleLockColor : simpleColor,
                DrawingAsset.ConvertWithScale(4));

            // With 3 route items on a locked point the text is "3 L"; the else branch runs only
            // for a locked point with no items, because the guard above returned for the unlocked
            // empty case, so it prints " L".
            if(station.ResPoint.RouteItems.Count > 0)
                DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(positionLT), String.Format("{0}{1}", station.ResPoint.RouteItems.Count, station.ResPoint.IsLock ? " L" : ""),
                textColor, DrawingAsset.ConvertWithScale(10), SKTextAlign.Center);
            else
                DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(positionLT), String.Format("{0}", station.ResPoint.IsLock ? " L" : ""),
                textColor, DrawingAsset.ConvertWithScale(10), SKTextAlign.Center);

        }

        /// <summary>
        /// Draws one small badge per restriction under the station, arranging them in rows whose
        /// column count and spacing depend on how many there are.
        /// </summary>
        internal static void DrawRestriction(SKCanvas canvas, IStation station)
        {
            if (station.Restrictions == null || station.Restrictions.Count == 0)
                return;

            if (station.Restrictions != null && station.Restrictions.Count > 0)
            {
                Point source = new Point();
                double fac = 0;
                double facY = 0;
                int maxCount = 0;
                int maxCountY = 0;
                float scale = 1;

                // Layout table: 1 icon is centered at scale 0.8; 2 sit side by side; 3 or 4 form a
                // 2-column grid; 5 or 6 a 3-column grid; more keep 3 columns; the larger cases use
                // scale 0.6 and a 14-unit pitch.
                if (station.Restrictions.Count == 1)
                {
                    source = station.View.KeyPoint + new System.Windows.Vector(0, station.View.Size.Height / 2 + 10);
                    fac = 0;
                    facY = 0;
                    maxCount = 1;
                    maxCountY = 1;
                    scale = 0.8f;
                }
                else if (station.Restrictions.Count == 2)
                {
                    // The -7 start with a 14 pitch puts two columns at -7 and +7, centered under
                    // the key point; the 3-column cases start at -14 to give -14, 0 and +14.
                    source = station.View.KeyPoint + new System.Windows.Vector(-7, station.View.Size.Height / 2 + 8);
                    fac = 14;
                    facY = 0;
                    maxCount = 2;
                    maxCountY = 1;
                    scale = 0.6f;
                }
                else if (station.Restrictions.Count <= 4)
                {
                    source = station.View.KeyPoint + new System.Windows.Vector(-7, station.View.Size.Height / 2 + 8);
                    fac = 14;
                    facY = 14;
                    maxCount = 2;
                    maxCountY = 2;
                    scale = 0.6f;
                }
                else if (station.Restrictions.Count <= 6)
                {
                    source = station.View.KeyPoint + new System.Windows.Vector(-14, station.View.Size.Height / 2 + 8);
                    fac = 14;
                    facY = 14;
                    maxCount = 3;
                    maxCountY = 2;
                    scale = 0.6f;
                }
                else
                {
                    source = station.View.KeyPoint + new System.Windows.Vector(-14, station.View.Size.Height / 2 + 8);
                    fac = 14;
                    facY = 14;
                    maxCount = 3;
                    maxCountY = 3;
                    scale = 0.6f;
                }

                // Walks the restrictions in their enumeration order, filling each row left to
                // right before moving down one row.
                int count = 0;
                int countY = 0;
                Point position = source;
                foreach (IRestriction restriction in station.Restrictions)
                {
                    // Example with 4 restrictions and maxCount 2: offsets from source are (0,0),
                    // (14,0), (0,14) and (14,14).
                    position = source + new System.Windows.Vector(fac * count, facY * countY);

                    // Each angle gets 90 added because DrawRestrictionAngle builds its arrow along
                    // the Y axis, a quarter turn from the X axis that zero degrees of
                    // RotateDegrees refers to.
                    if (restriction is WorkTrueAngleRestriction workAngle)
                    {
                        DrawRestrictionAngle(canvas, workAngle.WorkTrueAngle + 90, GreenColor, strokeColor, GreenColor2, position, scale);
                    }
                    else if (restriction is ForbiddenAngleRestriction forbiddenAngle)
                    {
                        DrawRestrictionAngle(canvas, forbiddenAngle.ForbiddenAngle + 90, RedColor, strokeColor, RedColor2, position, scale);
                    }
                    else if (restriction is AdditionAngleRestriction additionAngle)
                    {
                        DrawRestrictionAngle(canvas, additionAngle.AdditionAngle + 90, OrangeColor, strokeColor, OrangeColor2, position, scale);
                    }
                    else if (restriction is RouteDirectionRestriction angle)
                    {
                        DrawRestrictionAngle(canvas, angle.RouteDirection + 90, PurpleColor, strokeColor, PurpleColor2, position, scale);
                    }
                    else if (restriction is ForbiddenRotateRestriction)
                    {
                        DrawForbiddenRotate(canvas, RedColor, strokeColor, RedColor2, position, scale);
                    }
                    else if (restriction is ForbiddenOffsetRestriction)
                    {
                        DrawForbiddenOffset(canvas, RedColor, strokeColor, RedColor2, position, scale);
                    }
                    else if (restriction is ForbiddenGoRestriction)
                    {
                        DrawForbiddenGo(canvas, RedColor, strokeColor, RedColor2, position, scale);
                    }
                    else if (restriction is ForbiddenBackwardRestriction)
                    {
                        // These three restriction kinds reuse the badge painters and colors
                        // defined on IPath, drawn at the same grid position and scale.
                        IPath.DrawForbiddenBackward(canvas, RedColor, strokeColor, RedColor2, position, scale);
                    }
                    else if (restriction is AllowBackwardRestriction)
                    {
                        IPath.DrawAllowBackward(canvas, IPath.AllowBackwardColor, strokeColor, IPath.AllowBackwardColor2, position, scale);
                    }
                    else if (restriction is OnOffPBSRestriction)
                    {
                        IPath.DrawOnOffPBS(canvas, IPath.PBSColor, strokeColor, IPath.PBSColor2, position, scale);
                    }
                    else if (restriction is MustWithRotateRestriction)
                    {
                        // The bitmap is drawn 16 by 16 with its top-left corner 8 units up and
                        // left of the position, centering it; the Scale around the position
                        // shrinks it in place and Restore undoes that before the next badge.
                        canvas.Save();
                        canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(position).X, DrawingAsset.ConvertPoint(position).Y);

                        SKImage imageRotate = DrawingAsset.SKImageLib[rotateWith].SKImageSource;
                        Point positionRT = new Point(-DrawingAsset.ConvertWithScale(8), -DrawingAsset.ConvertWithScale(8));                       
                        // Looks the bitmap up by its full path in SKImageLib, so that cache must
                        // already contain an entry under this path.
                        DrawingAsset.DrawImage(canvas, imageRotate, DrawingAsset.AddOffset(DrawingAsset.ConvertPoint(position), positionRT),
                            DrawingAsset.ConvertSize(new Size(16, 16)), 1);

                        canvas.Restore();
                    }
                    else if (restriction is MustDontWithRotateRestriction)
                    {
                        canvas.Save();
                        canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(position).X, DrawingAsset.ConvertPoint(position).Y);

                        SKImage imageDontRotate = DrawingAsset.SKImageLib[dontRotateWith].SKImageSource;
                        Point positionLT = new Point(-DrawingAsset.ConvertWithScale(8), -DrawingAsset.ConvertWithScale(8));
                        DrawingAsset.DrawImage(canvas, imageDontRotate, DrawingAsset.AddOffset(DrawingAsset.ConvertPoint(position), positionLT),
                            DrawingAsset.ConvertSize(new Size(16, 16)), 1);

                        canvas.Restore();
                    }

                    // Adds a white dot of radius 2 at offset (7.5, -7.5), the top-right corner of
                    // the badge, scaled around the same center as the badge.
                    if (restriction.Global)
                    {
                        canvas.Save();
                        canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(position).X, DrawingAsset.ConvertPoint(position).Y);

                        canvas.DrawCircle(DrawingAsset.ConvertPoint(position + new System.Windows.Vector(7.5, -7.5)),
                            (float)DrawingAsset.ConvertWithScale(2), potPaint);

                        canvas.Restore();
                    }

                    // When the last column of a row is reached, count is set to -1 so the
                    // increment below brings it back to 0 while countY moves down a row.
                    if (count >= maxCount - 1)
                    {
                        count = -1;
                        countY++;
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// Draws a direction badge: a rounded square in the given colors with a white arrow rotated
        /// by angle degrees about the center.
        /// </summary>
        public static void DrawRestrictionAngle(SKCanvas canvas, double angle, SKColor fill,
            SKColor strokeColor, SKColor strokeColor2, Point center, float scale)
        {
            // The badge background gets its own scaled layer, restored before the arrow is built,
            // so the arrow's rotation never affects the square.
            canvas.Save();
            canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);

            Point pp = center + new System.Windows.Vector(-(radius), -(radius));
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pp).ToPoint(),
            DrawingAsset.ConvertWithScale(radius * 2),
            DrawingAsset.ConvertWithScale(radius * 2), fill,
            DrawingAsset.ConvertWithScale(boundStroke), strokeColor2, DrawingAsset.ConvertWithScale(5));

            canvas.Restore();

            using (var path = new SKPath())
            {
                using (var paint = new SKPaint())
                {
                    // The shaft runs from 7 units above the center to 7 below, inside the 10-unit
                    // half-size of the badge.
                    double rad = radius - 3;
                    Point p1 = center + new System.Windows.Vector(0, -rad);
                    Point p2 = center + new System.Windows.Vector(0, rad);
                    path.MoveTo(DrawingAsset.ConvertPoint(p1));
                    path.LineTo(DrawingAsset.ConvertPoint(p2));

                    // Two head strokes from the shaft tip at (0, -7) back to (-5, -2) and (5, -2)
                    // make the arrowhead, using arrowLength for both axes.
                    Point pa1 = center + new System.Windows.Vector(0, -rad);
                    Point pa2 = center + new System.Windows.Vector(-arrowLength, -rad + arrowLength);
                    path.MoveTo(DrawingAsset.ConvertPoint(pa1));
                    path.LineTo(DrawingAsset.ConvertPoint(pa2));

                    Point pa11 = center + new System.Windows.Vector(0, -rad);
                    Point pa22 = center + new System.Windows.Vector(arrowLength, -rad + arrowLength);
                    path.MoveTo(DrawingAsset.ConvertPoint(pa11));
                    path.LineTo(DrawingAsset.ConvertPoint(pa22));

                    // Close affects only the last contour, the right head stroke, by drawing it
                    // back to its own start.
                    path.Close();

                    paint.Style = SKPaintStyle.Stroke;
                    paint.StrokeWidth = (float)DrawingAsset.ConvertWithScale(2);
                    paint.StrokeJoin = SKStrokeJoin.Round;
                    paint.StrokeCap = SKStrokeCap.Round;
                    paint.Color = strokeColor;
                    paint.IsAntialias = Global.Instance.MapIsAntialias;

                    // Scale then rotate, both about the converted center, so the arrow shrinks in
                    // place and turns around the badge center.
                    canvas.Save();
                    canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
                    canvas.RotateDegrees((float)angle, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
                    canvas.DrawPath(path, paint);
                    canvas.Restore();

                }
            }
        }

        /// <summary>
        /// Draws a forbidden-rotate badge: a rounded square with a white open circle ending in an
        /// arrowhead and a diagonal slash through it.
        /// </summary>
        public static void DrawForbiddenRotate(SKCanvas canvas, SKColor fill,
            SKColor strokeColor, SKColor strokeColor2, Point center, float scale)
        {
            //circle
            canvas.Save();
            canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);

            Point pp = center + new System.Windows.Vector(-(radius), -(radius));
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pp).ToPoint(),
            DrawingAsset.ConvertWithScale(radius * 2),
            DrawingAsset.ConvertWithScale(radius * 2), fill,
            DrawingAsset.ConvertWithScale(boundStroke), strokeColor2, DrawingAsset.ConvertWithScale(5));

            canvas.Restore();

            var skCenter = DrawingAsset.ConvertPoint(center);
            float rx = (float)DrawingAsset.ConvertWithScale(radius - 3);
            float ry = (float)DrawingAsset.ConvertWithScale(radius - 3);
            // Bounding box of radius 7 in canvas units around the converted center, used by the
            // arc below.
            SKRect box = new SKRect(skCenter.X - rx, skCenter.Y - ry, skCenter.X + rx, skCenter.Y + ry);

            // package
            using (var path = new SKPath())
            {
                using (var paint = new SKPaint())
                {
                    // Slash ends at 225 and 45 degrees on radius 10, offsets of about (-7.07,
                    // -7.07) and (7.07, 7.07), so it crosses the whole badge through the center.
                    Point p1 = new Point((radius) * Math.Cos(GeometryHelper.AngleToRadian(225)) + center.X, (radius) * Math.Sin(GeometryHelper.AngleToRadian(225)) + center.Y);
                    Point p2 = new Point((radius) * Math.Cos(GeometryHelper.AngleToRadian(45)) + center.X, (radius) * Math.Sin(GeometryHelper.AngleToRadian(45)) + center.Y);

                    // The arrowhead sits at (7, 0), the arc's start at 0 degrees; its strokes go 3
                    // units at 155 and 65 degrees, to offsets of about (-2.72, 1.27) and (1.27,
                    // 2.72).
                    Point pa1 = new Point((radius - 3) * Math.Cos(GeometryHelper.AngleToRadian(0)) + center.X, (radius - 3) * Math.Sin(GeometryHelper.AngleToRadian(0)) + center.Y);
                    Point pa2 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(155)) + pa1.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(155)) + pa1.Y);

                    Point pb1 = new Point((radius - 3) * Math.Cos(GeometryHelper.AngleToRadian(0)) + center.X, (radius - 3) * Math.Sin(GeometryHelper.AngleToRadian(0)) + center.Y);
                    Point pb2 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(65)) + pb1.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(65)) + pb1.Y);
                    
                    // The path is empty at this point, so the arc begins at its own start;
                    // sweeping 315 of 360 degrees leaves a 45-degree gap that makes the circle
                    // look like a rotation arrow.
                    path.ArcTo(box, 0, 315, false);

                    path.MoveTo(DrawingAsset.ConvertPoint(p1));
                    path.LineTo(DrawingAsset.ConvertPoint(p2));
                    path.MoveTo(DrawingAsset.ConvertPoint(pa1));
                    path.LineTo(DrawingAsset.ConvertPoint(pa2));
                    path.MoveTo(DrawingAsset.ConvertPoint(pa1));
                    path.LineTo(DrawingAsset.ConvertPoint(pb2));
                    

                    paint.Style = SKPaintStyle.Stroke;
                    paint.StrokeWidth = (float)DrawingAsset.ConvertWithScale(1.5);
                    paint.StrokeJoin = SKStrokeJoin.Round;
                    paint.StrokeCap = SKStrokeCap.Round;
                    paint.Color = strokeColor;
                    paint.IsAntialias = Global.Instance.MapIsAntialias;

                    canvas.Save();
                    canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
                    canvas.DrawPath(path, paint);
                    // Only the glyph is scaled here; the badge was scaled separately above, both
                    // around the same center.
                    canvas.Restore();

                }
            }
        }

        /// <summary>
        /// Draws a forbidden-go badge: a rounded square with one thick white horizontal bar across
        /// its middle.
        /// </summary>
        public static void DrawForbiddenGo(SKCanvas canvas, SKColor fill,
            SKColor strokeColor, SKColor strokeColor2, Point center, float scale)
        {
            //circle
            canvas.Save();
            canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);

            Point pp = center + new System.Windows.Vector(-(radius), -(radius));
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pp).ToPoint(),
            DrawingAsset.ConvertWithScale(radius * 2),
            DrawingAsset.ConvertWithScale(radius * 2), fill,
            DrawingAsset.ConvertWithScale(boundStroke), strokeColor2, DrawingAsset.ConvertWithScale(5));

            canvas.Restore();

            var skCenter = DrawingAsset.ConvertPoint(center);
            float rx = (float)DrawingAsset.ConvertWithScale(radius - 3);
            float ry = (float)DrawingAsset.ConvertWithScale(radius - 3);
            SKRect box = new SKRect(skCenter.X - rx, skCenter.Y - ry, skCenter.X + rx, skCenter.Y + ry);

            // package
            using (var path = new SKPath())
            {
                using (var paint = new SKPaint())
                {                   
                    // The bar runs from -5 to +5 on the center line and uses stroke width 3, twice
                    // the 1.5 used by the other glyphs here.
                    Point p1 = center + new System.Windows.Vector(-5, 0);
                    Point p2 = center + new System.Windows.Vector(5, 0);

                    path.MoveTo(DrawingAsset.ConvertPoint(p1));
                    path.LineTo(DrawingAsset.ConvertPoint(p2));

                    paint.Style = SKPaintStyle.Stroke;
                    paint.StrokeWidth = (float)DrawingAsset.ConvertWithScale(3);
                    paint.StrokeJoin = SKStrokeJoin.Round;
                    paint.StrokeCap = SKStrokeCap.Round;
                    paint.Color = strokeColor;
                    paint.IsAntialias = Global.Instance.MapIsAntialias;

                    canvas.Save();
                    canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
                    canvas.DrawPath(path, paint);
                    canvas.Restore();

                }
            }
        }

        /// <summary>
        /// Draws a forbidden-offset badge: a rounded square holding a white arrow pushed off a
        /// vertical line, with a diagonal slash over both.
        /// </summary>
        public static void DrawForbiddenOffset(SKCanvas canvas, SKColor fill,
            SKColor strokeColor, SKColor strokeColor2, Point center, float scale)
        {
            //circle
            canvas.Save();
            canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);

            Point pp = center + new System.Windows.Vector(-(radius), -(radius));
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(pp).ToPoint(),
            DrawingAsset.ConvertWithScale(radius * 2),
            DrawingAsset.ConvertWithScale(radius * 2), fill,
            DrawingAsset.ConvertWithScale(boundStroke), strokeColor2, DrawingAsset.ConvertWithScale(5));

            canvas.Restore();

            var skCenter = DrawingAsset.ConvertPoint(center);
            float rx = (float)DrawingAsset.ConvertWithScale(radius - 3);
            float ry = (float)DrawingAsset.ConvertWithScale(radius - 3);
            SKRect box = new SKRect(skCenter.X - rx, skCenter.Y - ry, skCenter.X + rx, skCenter.Y + ry);

            // package
            using (var path = new SKPath())
            {
                using (var paint = new SKPaint())
                {
                    // The same corner-to-corner slash as DrawForbiddenRotate, at offsets of about
                    // (-7.07, -7.07) and (7.07, 7.07).
                    Point p1 = new Point((radius) * Math.Cos(GeometryHelper.AngleToRadian(225)) + center.X, (radius) * Math.Sin(GeometryHelper.AngleToRadian(225)) + center.Y);
                    Point p2 = new Point((radius) * Math.Cos(GeometryHelper.AngleToRadian(45)) + center.X, (radius) * Math.Sin(GeometryHelper.AngleToRadian(45)) + center.Y);
                    // Vertical stop line at x = -4 from y -7 to 7, which the arrow shaft starts
                    // from.
                    Point p3 = center + new System.Windows.Vector(-4, -7);
                    Point p4 = center + new System.Windows.Vector(-4, 7);
                    // The shaft runs from the stop line at (-4, 0) to the tip at (7, 0).
                    Point p5 = center + new System.Windows.Vector(-4, 0);
                    Point p6 = center + new System.Windows.Vector(7, 0);

                    Point pa1 = p6;
                    // Head strokes of length 3 at 225 and 135 degrees end near (4.88, -2.12) and
                    // (4.88, 2.12), so the head points toward +X.
                    Point pa2 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(225)) + pa1.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(225)) + pa1.Y);

                    Point pb1 = p6;
                    Point pb2 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(135)) + pb1.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(135)) + pb1.Y);


                    path.MoveTo(DrawingAsset.ConvertPoint(p1));
                    path.LineTo(DrawingAsset.ConvertPoint(p2));
                    path.MoveTo(DrawingAsset.ConvertPoint(p3));
                    path.LineTo(DrawingAsset.ConvertPoint(p4));
                    path.MoveTo(DrawingAsset.ConvertPoint(p5));
                    path.LineTo(DrawingAsset.ConvertPoint(p6));
                    path.MoveTo(DrawingAsset.ConvertPoint(p6));
                    path.LineTo(DrawingAsset.ConvertPoint(pa2));
                    path.MoveTo(DrawingAsset.ConvertPoint(p6));
                    path.LineTo(DrawingAsset.ConvertPoint(pb2));


                    paint.Style = SKPaintStyle.Stroke;
                    paint.StrokeWidth = (float)DrawingAsset.ConvertWithScale(1.5);
                    paint.StrokeJoin = SKStrokeJoin.Round;
                    paint.StrokeCap = SKStrokeCap.Round;
                    paint.Color = strokeColor;
                    paint.IsAntialias = Global.Instance.MapIsAntialias;

                    canvas.Save();
                    canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
                    canvas.DrawPath(path, paint);
                    canvas.Restore();

                }
            }
        }

        /// <summary>
        /// Returns the map-space area covered by a station's ResPoint badge and its surroundings,
        /// or an empty rectangle at the origin when there is nothing to cover.
        /// </summary>
        public static System.Windows.Rect CalcDrawResPoint(IStation station)
        {
            if (station == null)
                return new System.Windows.Rect(0, 0, 0, 0);

            if (!Global.Instance.ShowRouteWithTag)
                return new System.Windows.Rect(0, 0, 0, 0);

            // A zero rectangle comes back for a missing station, a hidden tag display, or a
            // ResPoint that is missing or has no route items.
            if (station.ResPoint == null || station.ResPoint.RouteItems == null || station.ResPoint.RouteItems.Count == 0)
                return new System.Windows.Rect(0, 0, 0, 0);

            double width = 25;
            double height = 15;
            // Fixed -20 offset from the key point, independent of the view height.
            double offset = -20;

            System.Windows.Point positionLT = station.View.KeyPoint + new System.Windows.Vector(0, offset);
            // Badge rectangle: 25 by 15 centered at (0, -20), spanning x -12.5 to 12.5 and y -27.5
            // to -12.5 relative to the key point.
            Rect rect3 = new Rect(positionLT + new Vector(-width / 2, -height / 2), positionLT + new Vector(width / 2, height / 2));


            double angleWidth = 40;
            double angleHeight = 50;
            // Second area centered at offset / 2 + 1.5 = -8.5, a 40-by-50 box spanning x -20 to 20
            // and y -33.5 to 16.5.
            Point positionLT2 = station.View.KeyPoint + new System.Windows.Vector(  0, offset / 2 + 1.5);
            Rect rect4 = new Rect(positionLT2 + new Vector(-angleWidth / 2, -angleHeight / 2), positionLT2 + new Vector(angleWidth / 2, angleHeight / 2));


            // Both rectangles are handed together to GeometryHelper.CombineRect, which produces
            // the value returned.
            return GeometryHelper.CombineRect(new List<Rect>() { rect3 , rect4});
        }


    }

}
