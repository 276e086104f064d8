/*
 * Draws an AGV's route on a SkiaSharp canvas as three layers and reports the screen rectangles
 * they cover. NormalRouteLine draws the path of every route item, then adds station circles,
 * heading ticks, turn and merge wedges and text labels, and shows more detail only at higher zoom.
 * FrontPBSLine and BackPBSLine start at the AGV's current route item and walk forward or backward
 * until a pixel length taken from FrontPBSLength or BackPBSLength runs out, cutting the last item
 * short. Their GetRouteBound methods also keep RouteBaseCollection matched to the walked items,
 * and RouteLineHelper then gives each entry its running length and its share of the total.
 */
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BradeZo.Viewer.View;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using System.Windows.Media;
using BradeZo.Model.Navigation;

namespace BradeZo.View.Widgets
{
    /// <summary>
    /// Draws the full route with no length limit. The static colours, sizes and paint below are
    /// shared by every instance.
    /// </summary>
    public class NormalRouteLine : RouteLine
    {
        public NormalRouteLine(Model.Interface.IAgv agv) : base("导航线", agv)
        {

        }
        static Color circle1 = "#303030".ToColor();
        static SKColor circle2 = "#80303030".ToColor().ToSKColor();
        static SKColor pathAgv = "#A8FF00".ToColor().ToSKColor();
        static SKColor pathRoute = "#498BFF".ToColor().ToSKColor();
        /// <summary>
        /// Radius and stroke are in map units and go through ConvertWithScale before drawing. The
        /// heading ticks in DrawRoute end at radius - stroke, which is 9 units from the station
        /// centre.
        /// </summary>
        static double radius = 12;
        static double stroke = 3;
        static SKColor rotateColor = "#90A8FF00".ToColor().ToSKColor();
        static SKColor notInNetColor = "#30A8FF00".ToColor().ToSKColor();
        static SKColor mergeInfoColor = "#90FFA300".ToColor().ToSKColor();
        /// <summary>
        /// infoWidth is used as both the width and the height of the label's visibility test.
        /// infoHeight only sizes the rectangle added to the label bound.
        /// </summary>
        static double infoWidth = 40;
        static double infoHeight = 24;
        static SKColor infoColor = "#D0303030".ToColor().ToSKColor();
        static SKColor infoStroke = "#80808080".ToColor().ToSKColor();
        static Color textColor = "#FFFFFF".ToColor();
        static Color textSelecttedColor = "#A8FF00".ToColor();
        static SKColor textColorSK = "#FFFFFF".ToColor().ToSKColor();
        static SKColor textSelecttedColorSK = "#A8FF00".ToColor().ToSKColor();
        /// <summary>
        /// MatchCharacter returns a typeface that can render the given CJK character, so Chinese
        /// label text draws with real glyphs rather than missing-glyph boxes.
        /// </summary>
        static SKTypeface chinese = SKFontManager.Default.MatchCharacter("Courier New", '年');
        /// <summary>
        /// One static paint serves every instance. DrawRouteInfo overwrites its TextSize and Color
        /// on each line it draws, so any other user must set both before drawing.
        /// </summary>
        static SKPaint textPaint3 = new SKPaint()
        {
            Color = "#FFFFFF".ToColor().ToSKColor(),
            IsAntialias = Model.Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
            TextAlign = SKTextAlign.Left,
            FilterQuality = SKFilterQuality.Low,
            TextSize = 30,
            Typeface = chinese
        };
        /// <summary>
        /// Merges the geometry of each route item into one SKPath and skips items whose path is
        /// empty. A route with no items gives an empty path.
        /// </summary>
        public SKPath GetRoutePaths(RouteLineInfo info, Model.Interface.IRoute routes, IList<Model.Navigation.IRouteItem> routesList)
        {
            var agv = routes.Agv;
            List<SKPath> paths = new List<SKPath>();
            var route = routes.Routes.ToListUL();

            foreach (var routeLine in route)
            {
                var path = routeLine.Path.GetRoutePath(info, routeLine);

                if (path.IsEmpty)
                    continue;
                paths.Add(path);
            }

            SKPath skp = new SKPath();
            foreach (var bound in paths)
            {
                skp.AddPath(bound);
            }
            return skp;
        }

        /// <summary>
        /// Draws each item's path first and the decision markers after it, so circles, wedges and
        /// ticks sit on top of the line. The union of the path rectangles is stored in Bound and
        /// also returned.
        /// </summary>
        public override Rect DrawRoute(SKCanvas canvas, RouteLineInfo info, Model.Interface.IRoute routes, IList<Model.Navigation.IRouteItem> routesList)
        {
            var agv = routes.Agv;
            List<Rect> boundList = new List<Rect>();
            var route = routes.Routes.ToListUL();
            // delta is 6 map units in screen pixels and acts as a zoom gauge: circles and wedges
            // need delta >= 2, and the labels in DrawRouteInfo need delta >= 3.
            var delta = DrawingAsset.ConvertWithScale(6);
            foreach (var routeLine in route)
            {
                var bound = routeLine.Path.DrawRoute(canvas, info, routeLine);
                // A path that drew nothing reports a 0×0 rect and is left out. A horizontal or
                // vertical segment has one zero side, which is widened to 1 so CombineRect still
                // counts it.
                if (bound.Width == 0 && bound.Height == 0)
                    continue;
                if (bound.Width == 0)
                    bound = new Rect(bound.Left, bound.Top, 1, bound.Height);
                if (bound.Height == 0)
                    bound = new Rect(bound.Left, bound.Top, bound.Width, 1);

                boundList.Add(bound);
            }

            if (route.Count > 0)
            {
                // Marks where the route begins: the InStation of the first item's CurPath gets the
                // same ringed circle as the decision points, if that station has a position.
                var startd = route.FirstOrDefault().Decision;
                if (startd != null)
                {
                    if (startd.Info.CurPath.InStation?.Position is Point p)
                        DrawingAsset.DrawCircle(canvas, DrawingAsset.ConvertPoint(p).ToPoint(), DrawingAsset.ConvertWithScale(radius), circle1, DrawingAsset.ConvertWithScale(stroke), circle2);
                }
            }

            foreach (var item in route)
            {
                // Only items whose decision leads out to a station get a decision marker.
                if (item.Decision != null &&
                item.Decision.Info.CurPath.OutStation != null)
                {
                    // Both angles go through AngleToRadian for Math.Cos and Math.Sin. The wedges
                    // below pass raw values to ArcTo, which takes degrees.
                    var targetAngleRadius = item.Decision.TargetAgvAngle.AngleToRadian();
                    var angleRadius = item.Decision.Info.PathOutAngle.AngleToRadian();

                    var circleCenter = item.Decision.Info.CurPath.OutStation.Position;
                    if (item.Decision.Info.CurPath != null)
                    {
                        // The item is skipped when the rectangle spanned by its in-station and
                        // out-station positions does not intersect
                        // Model.Global.Canvas.ViewAreaConvert.
                        var rect = new Rect(item.Decision.Info.CurPath.InStation.Position, circleCenter);
                        if (!rect.IntersectsWith(Model.Global.Canvas.ViewAreaConvert))
                        {
                            continue;
                        }
                    }
                    // Tick ends are computed in map units before ConvertPoint, so they scale with
                    // zoom. At angle 0 the end lies at (X + 9, Y); at 90 degrees it lies at (X, Y
                    // + 9).
                    var targetAngle = new Point(circleCenter.X + (radius - stroke) * Math.Cos(targetAngleRadius), circleCenter.Y + (radius - stroke) * Math.Sin(targetAngleRadius));
                    var angle = new Point(circleCenter.X + (radius - stroke) * Math.Cos(angleRadius), circleCenter.Y + (radius - stroke) * Math.Sin(angleRadius));
                    if (delta >= 2)
                    {
                        DrawingAsset.DrawCircle(canvas,
    DrawingAsset.ConvertPoint(circleCenter).ToPoint(),
    DrawingAsset.ConvertWithScale(radius),
    circle1,
    DrawingAsset.ConvertWithScale(stroke),
    circle2);

                        // A pie slice at the in station with a radius of radius - 1 units. It
                        // starts at CurAgvAngle - RotateAngle and sweeps RotateAngle, so it always
                        // ends at CurAgvAngle; for example, CurAgvAngle 90 and RotateAngle 30
                        // cover 60 to 90. ArcTo with forceMoveTo false joins the centre to the arc
                        // start, and Close returns to the centre.
                        if (item.Decision.RotateAngle != 0)
                        {
                            var circleCenterContinue = item.Decision.Info.CurPath.InStation.Position;
                            SKPoint tempCenter = DrawingAsset.ConvertPoint(circleCenterContinue);
                            float roundRadius = (float)DrawingAsset.ConvertWithScale(radius - 1);
                            var tempRect = new SKRect(tempCenter.X - roundRadius, tempCenter.Y - roundRadius, tempCenter.X + roundRadius, tempCenter.Y + roundRadius);
                            using (SKPath path = new SKPath())
                            using (SKPaint renderPaint = new SKPaint())
                            {
                                var arc = item.Decision.RotateAngle;
                                path.MoveTo(tempCenter);
                                path.ArcTo(tempRect, (float)(item.Decision.Info.CurAgvAngle - item.Decision.RotateAngle), (float)arc, false);
                                path.Close();
                                renderPaint.Style = SKPaintStyle.Fill;
                                renderPaint.Color = rotateColor;
                                renderPaint.IsAntialias = Model.Global.Instance.MapIsAntialias;
                                canvas.DrawPath(path, renderPaint);
                            }
                        }


                        // MergeIntoAngle is nullable, and the wedge is drawn only for a non-zero
                        // value. Unlike the rotation wedge, it starts at CurAgvAngle and sweeps
                        // away from it; for example, CurAgvAngle 90 and MergeIntoAngle -45 cover
                        // 45 to 90.
                        if (item.Decision.MergeIntoAngle is not null and not 0)
                        {
                            var circleCenterContinue = item.Decision.Info.CurPath.InStation.Position;
                            SKPoint tempCenter = DrawingAsset.ConvertPoint(circleCenterContinue);
                            float roundRadius = (float)DrawingAsset.ConvertWithScale(radius - 1);
                            var tempRect = new SKRect(tempCenter.X - roundRadius, tempCenter.Y - roundRadius, tempCenter.X + roundRadius, tempCenter.Y + roundRadius);
                            using (SKPath path = new SKPath())
                            using (SKPaint renderPaint = new SKPaint())
                            {
                                var arc = item.Decision.MergeIntoAngle is null ? 0 : item.Decision.MergeIntoAngle;
                                path.MoveTo(tempCenter);
                                path.ArcTo(tempRect, (float)item.Decision.Info.CurAgvAngle, (float)arc, false);
                                path.Close();
                                renderPaint.Style = SKPaintStyle.Fill;
                                renderPaint.Color = mergeInfoColor;
                                renderPaint.IsAntialias = Model.Global.Instance.MapIsAntialias;
                                canvas.DrawPath(path, renderPaint);
                            }
                        }
                    }


                    // Both ticks are drawn at every zoom level, at half the stroke width. The
                    // PathOutAngle tick uses pathRoute and the TargetAgvAngle tick uses pathAgv,
                    // so the two headings can be compared at a glance.
                    DrawingAsset.DrawLine(canvas,
    DrawingAsset.ConvertPoint(circleCenter).ToPoint(),
    DrawingAsset.ConvertPoint(angle).ToPoint(),
    DrawingAsset.ConvertWithScale(stroke / 2),
    pathRoute);

                    DrawingAsset.DrawLine(canvas,
    DrawingAsset.ConvertPoint(circleCenter).ToPoint(),
    DrawingAsset.ConvertPoint(targetAngle).ToPoint(),
    DrawingAsset.ConvertWithScale(stroke / 2),
    pathAgv);
                }
            }
            // Only the path rectangles are combined; markers, ticks and wedges never enlarge
            // Bound.
            Bound = GeometryHelper.CombineRect(boundList);
            return Bound;
        }

        /// <summary>
        /// Draws a text box beside the in station of each decision point and returns the union of
        /// the box rectangles. When delta is below 3, nothing is drawn and no rectangles are
        /// collected.
        /// </summary>
        public Rect DrawRouteInfo(SKCanvas canvas, RouteLineInfo info, Model.Interface.IRoute routes, IList<Model.Navigation.IRouteItem> routesList)
        {
            var agv = routes.Agv;
            List<Rect> boundList = new List<Rect>();
            var route = routes.Routes.ToListUL();
            var delta = DrawingAsset.ConvertWithScale(6);
                if (delta >= 3)
                {
                        foreach (var item in route)
                        {
                            if (item.Decision != null &&
               item.Decision.Info.CurPath.OutStation != null)
                            {
                                var strings = item.Decision.GetInfoString();
                                var circleCenter = item.Decision.Info.CurPath.InStation.Position;
                                // The box's top-left corner sits radius + stroke + 2 = 17 units to
                                // the right of the in station and radius = 12 units above it,
                                // clear of the 12-unit circle. Text starts a further 2 units right
                                // and 4 units down.
                                var bPoint = circleCenter + new Vector(radius + stroke + 2, -radius);
                                var textPoint = bPoint + new Vector(2, 4);
                                var boundRect = new Rect(bPoint, new Size(infoWidth, infoWidth));
                                if (!boundRect.IntersectsWith(Model.Global.Canvas.ViewAreaConvert))
                                {
                                    continue;
                                }
                                // Box height grows with the line count: 10 units for one line plus
                                // 8 for each extra line, so three lines give 10 + 2 × 8 = 26. With
                                // no lines it shrinks to 1 unit.
                                DrawingAsset.DrawRoundRect(canvas,
            DrawingAsset.ConvertPoint(bPoint).ToPoint(),
            DrawingAsset.ConvertWithScale(infoWidth),
            DrawingAsset.ConvertWithScale(strings.Count == 0 ? 1 : (10 + (strings.Count - 1) * 8)),
            infoColor,
            DrawingAsset.ConvertWithScale(1),
            infoStroke, 0);
                                // The reported bound always uses infoHeight (24), whatever height
                                // was drawn.
                                boundList.Add(new Rect(bPoint, new Size(infoWidth, infoHeight)));
                                // Text size follows the zoom through delta, which is at least 3
                                // here.
                                textPaint3.TextSize = (float)delta;
                                for (int i = 0; i < strings.Count; i++)
                                {
                                    textPaint3.Color = strings[i].Item1 ? textSelecttedColorSK : textColorSK;
                                    // Lines are spaced 7.5 units apart, starting 4 units below
                                    // textPoint. A line flagged by Item1 is drawn as-is in the
                                    // selected colour. An unflagged line is wrapped in square
                                    // brackets unless it is the first, so the first line never
                                    // gets brackets.
                                    canvas.DrawText(!(strings[i].Item1 == false && i != 0) ? strings[i].Item2 : string.Format("[{0}]", strings[i].Item2), DrawingAsset.ConvertPoint(textPoint + new Vector(0, i * 7.5 + 4)), textPaint3);
                                }
                            }
                        }
                }
            Bound = GeometryHelper.CombineRect(boundList);
            return Bound;
        }


        /// <summary>
        /// Computes the same path union as DrawRoute without drawing, using each item's
        /// GetRouteBound over routesList rather than routes.Routes. An exception inside the loop is
        /// caught, and the rectangles gathered before it are still combined.
        /// </summary>
        public override Rect GetRouteBound(Model.Interface.IRoute routes, IList<Model.Navigation.IRouteItem> routesList)
        {
            var agv = routes.Agv;
            List<Rect> boundList = new List<Rect>();
            try
            {
                foreach (var routeLine in routesList)
                {
                    var bounds = routeLine.Path.GetRouteBound(routeLine);
                    var bound = bounds.Item2;
                    if (bound.Width == 0 && bound.Height == 0)
                        continue;

                    // Rect is a struct, so these assignments change only the local copy before it
                    // is added.
                    if (bound.Width == 0)
                        bound.Width = 1;
                    if (bound.Height == 0)
                        bound.Height = 1;
                    boundList.Add(bound);
                }
            }
            catch { }

            return GeometryHelper.CombineRect(boundList);
        }
    }
    /// <summary>
    /// Draws only the part of the route ahead of the AGV that its FrontPBSLength covers, plus
    /// markers at Intersections.
    /// </summary>
    public class FrontPBSLine : RouteLine
    {
        public FrontPBSLine(Model.Interface.IAgv agv) : base("前向避障线", agv)
        {

        }
        public override Rect DrawRoute(SKCanvas canvas, RouteLineInfo info, Model.Interface.IRoute routes, IList<Model.Navigation.IRouteItem> routesList)
        {
            var agv = routes.Agv;
            // With no AGV there is no length budget or start item, so an empty rect is returned
            // and nothing is drawn.
            if (agv == null)
                return new Rect(0, 0, 0, 0);

            // lengthRemain is the pixel length still to be drawn, and it is spent item by item.
            double lengthAved = API.ToPixelSize(agv.FrontPBSLength);
            double lengthRemain = lengthAved;


            List<Rect> boundList = new List<Rect>();

            // IndexOf gives -1 when CurRouteItem is not in routesList. Skip(-1) skips nothing, so
            // the walk then starts at the first item.
            var indexOf = routesList.IndexOf(agv.CurRouteItem);
            var route = routesList.Skip(indexOf).ToList();

            foreach (var routeLine in route)
            {
                if (lengthRemain <= 0) break;
                // A limit is passed only for the item where the budget runs out; -1 tells the path
                // to draw its whole remaining length. For example, a budget of 100 over items with
                // RestLength 40 and 80 draws the first item fully (leaving 60), cuts the second at
                // 60, and then the loop stops at zero.
                var bound = routeLine.Path.DrawRoute(canvas, info, routeLine, lengthRemain < routeLine.RestLength ? lengthRemain : -1);
                if (lengthRemain >= routeLine.RestLength)
                    lengthRemain -= routeLine.RestLength;
                else
                    lengthRemain = 0;

                if (bound.Width == 0 && bound.Height == 0)
                    continue;
                if (bound.Width == 0)
                    bound = new Rect(bound.Left, bound.Top, 1, bound.Height);
                if (bound.Height == 0)
                    bound = new Rect(bound.Left, bound.Top, bound.Width, 1);

                boundList.Add(bound);
            }

            // Intersection markers are drawn after the line so they sit on top. They use a 10-unit
            // radius and the shared IntersectionPoint paint, and they do not enter Bound.
            foreach (var intersection in Intersections)
            {
                canvas.DrawCircle(DrawingAsset.ConvertPoint(intersection.Point).X, DrawingAsset.ConvertPoint(intersection.Point).Y, (float)DrawingAsset.ConvertWithScale(10), IntersectionPoint);
            }


            Bound = GeometryHelper.CombineRect(boundList);
            return Bound;
        }
        /// <summary>
        /// IntersectionColor must stay above IntersectionPoint, because static initializers run in
        /// text order. If IntersectionPoint were initialized first, it would read the default
        /// colour.
        /// </summary>
        private static SKColor IntersectionColor { get; set; } = "#8461DE".ToColor().ToSKColor();
        public static SKPaint IntersectionPoint { get; set; } = new SKPaint()
        {
            Color = IntersectionColor,
            IsAntialias = Model.Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill
        };

        /// <summary>
        /// Repeats DrawRoute's length walk without drawing. It also gives each walked item an entry
        /// in RouteBaseCollection holding its current shapes, then recomputes the entries' lengths
        /// and ratios. A null routes gives an empty rect.
        /// </summary>
        public override Rect GetRouteBound(Model.Interface.IRoute routes, IList<Model.Navigation.IRouteItem> routesList)
        {
            var agv = routes?.Agv;
            if (agv == null)
                return new Rect(0, 0, 0, 0);

            double lengthAved = API.ToPixelSize(agv.FrontPBSLength);
            double lengthRemain = lengthAved;


            List<Rect> boundList = new List<Rect>();
            var indexOf = routesList.IndexOf(agv.CurRouteItem);
            var route = routesList.Skip(indexOf).ToList();

            foreach (var item in RouteBaseCollection.ToList())
            {
                // 如果不在 route里面就删除
                if (!route.Where(x => x == item).Any())
                    RouteBaseCollection.Remove(item);
            }

            foreach (var route1 in route)
            {
                if (lengthRemain <= 0) break;
                var bounds = route1.Path.GetRouteBound(route1, lengthRemain < route1.RestLength ? lengthRemain : -1);
                var bound = bounds.Item2;
                if (lengthRemain >= route1.RestLength)
                    lengthRemain -= route1.RestLength;
                else
                    lengthRemain = 0;
                // Items whose bound is empty are skipped before the collection update, so they get
                // no new entry and their shapes are not refreshed.
                if (bound.Width == 0 && bound.Height == 0)
                    continue;

                if (bound.Width == 0)
                    bound = new Rect(bound.Left, bound.Top, 1, bound.Height);
                if (bound.Height == 0)
                    bound = new Rect(bound.Left, bound.Top, bound.Width, 1);
                boundList.Add(bound);
                // Entries are matched by RouteItem reference. A new entry points back to this line
                // through Parent.
                var routeLine = RouteBaseCollection.Where(x => x.RouteItem == route1).FirstOrDefault();
                if (routeLine == null)
                    RouteBaseCollection.Add(new RouteLineBase
                    {
                        Origin = route1.Path,
                        RouteItem = route1,
                        Shapes = bounds.Item1,
                        Parent = this
                    });
                else
                {
                    routeLine.Shapes = bounds.Item1;
                }
            }
            // Runs after every entry is updated, so lengths and ratios reflect the new shapes in
            // collection order.
            RouteLineHelper.RefreshEachRatio(RouteBaseCollection);
            Bound = GeometryHelper.CombineRect(boundList);
            return Bound;
        }
    }



    /// <summary>
    /// Uses the same walk as FrontPBSLine but goes backward from the AGV over BackPBSLength. It
    /// reads UseLength instead of RestLength, passes true to the path calls and draws no
    /// intersection markers.
    /// </summary>
    public class BackPBSLine : RouteLine
    {
        public BackPBSLine(Model.Interface.IAgv agv) : base("反向避障线", agv)
        {
        }
        public override Rect DrawRoute(SKCanvas canvas, RouteLineInfo info, Model.Interface.IRoute routes, IList<Model.Navigation.IRouteItem> routesList)
        {
            var agv = routes.Agv;
            if (agv == null)
                return new Rect(0, 0, 0, 0);

            double lengthAved = API.ToPixelSize(agv.BackPBSLength);
            double lengthRemain = lengthAved;


            List<Rect> boundList = new List<Rect>();

            // Reversing routes.Routes and skipping up to CurRouteItem gives the current item
            // followed by the items before it, nearest first. If the current item is missing,
            // IndexOf is -1 and the whole reversed list is walked.
            var paths = routes.Routes.Reverse().ToList();
            var indexOf = paths.IndexOf(agv.CurRouteItem);
            var route = paths.Skip(indexOf).ToList();

            foreach (var routeLine in route)
            {
                if (lengthRemain <= 0) break;
                // As in the front line, -1 means no cut, but here the budget is spent by each
                // item's UseLength. For example, a budget of 50 over items with UseLength 20 and
                // 45 cuts the second item at 30.
                var bound = routeLine.Path.DrawRoute(canvas, info, routeLine, lengthRemain < routeLine.UseLength ? lengthRemain : -1, true);
                if (lengthRemain >= routeLine.UseLength)
                    lengthRemain -= routeLine.UseLength;
                else
                    lengthRemain = 0;
                if (bound.Width == 0 && bound.Height == 0)
                    continue;
                if (bound.Width == 0)
                    bound = new Rect(bound.Left, bound.Top, 1, bound.Height);
                if (bound.Height == 0)
                    bound = new Rect(bound.Left, bound.Top, bound.Width, 1);

                boundList.Add(bound);
            }
            Bound = GeometryHelper.CombineRect(boundList);
            return Bound;
        }
        /// <summary>
        /// Bound-only twin of DrawRoute. Like FrontPBSLine.GetRouteBound, it also keeps
        /// RouteBaseCollection entries and their ratios current for the backward walk.
        /// </summary>
        public override Rect GetRouteBound(Model.Interface.IRoute routes, IList<Model.Navigation.IRouteItem> routesList)
        {
            var agv = routes?.Agv;
            if (agv == null)
                return new Rect(0, 0, 0, 0);

            double lengthAved = API.ToPixelSize(agv.BackPBSLength);
            double lengthRemain = lengthAved;


            List<Rect> boundList = new List<Rect>();
            var paths = routes.Routes.Reverse().ToList();
            var indexOf = paths.IndexOf(agv.CurRouteItem);
            var route = paths.Skip(indexOf).ToList();

            foreach (var item in RouteBaseCollection.ToList())
            {
                // 如果不在 route里面就删除
                if (!route.Where(x => x == item).Any())
                    RouteBaseCollection.Remove(item);
            }

            foreach (var route1 in route)
            {
                if (lengthRemain <= 0) break;
                var bounds = route1.Path.GetRouteBound(route1, lengthRemain < route1.UseLength ? lengthRemain : -1, true);
                var bound = bounds.Item2;
                if (lengthRemain >= route1.UseLength)
                    lengthRemain -= route1.UseLength;
                else
                    lengthRemain = 0;
                if (bound.Width == 0 && bound.Height == 0)
                    continue;

                if (bound.Width == 0)
                    bound = new Rect(bound.Left, bound.Top, 1, bound.Height);
                if (bound.Height == 0)
                    bound = new Rect(bound.Left, bound.Top, bound.Width, 1);
                boundList.Add(bound);
                var routeLine = RouteBaseCollection.Where(x => x.RouteItem == route1).FirstOrDefault();
                if (routeLine == null)
                    RouteBaseCollection.Add(new RouteLineBase
                    {
                        Origin = route1.Path,
                        RouteItem = route1,
                        Shapes = bounds.Item1,
                        Parent = this
                    });
                else
                {
                    routeLine.Shapes = bounds.Item1;
                }
            }
            RouteLineHelper.RefreshEachRatio(RouteBaseCollection);
            Bound = GeometryHelper.CombineRect(boundList);
            return Bound;
        }
    }

    public static class RouteLineHelper
    {


        /// <summary>
        /// Sums the PathS.Length of every shape, skipping null shapes and shapes without PathS; a
        /// null or empty list gives 0. The sum is kept in a float and widened to double on return.
        /// </summary>
        public static double GetLength(this List<PathShapeType> shapes)
        {
            if (shapes == null || shapes.Count == 0) return 0;
            float result = 0;
            foreach (var shap in shapes)
            {
                if (shap?.PathS == null)
                {
                    continue;
                }
                result += shap.PathS.Length;
            }
            return result;
        }

        /// <summary>
        /// Makes two passes because the second pass needs the finished total, built by the first,
        /// to turn each length into a fraction.
        /// </summary>
        public static void RefreshEachRatio(this Model.Global.SafeList<RouteLineBase> routeLines)
        {
            if (routeLines == null || routeLines.Count == 0) return;
            //直接把总的值遍历了一遍，总的和每一个段的比值
            double prevLength = 0;
            // Lays the entries end to end in collection order. With lengths 30 and 70, the first
            // entry gets StartLength 0 and EndLength 30, the second gets 30 and 100, and
            // prevLength ends at 100.
            routeLines.Foreach(routeLine =>
            {
                routeLine.StartLength = prevLength;
                // An entry with null Shapes gets length 0 through GetLength's null check.
                routeLine.Length = routeLine.Shapes.GetLength();
                prevLength += routeLine.Length;
                routeLine.EndLength = prevLength;

            });
            // With a total of 100, the entries get RatioInWhole 0.3 and 0.7, StartRatio 0 and 0.3,
            // and EndRatio 0.3 and 1. If every length is 0, each division is 0/0 and every ratio
            // becomes NaN.
            routeLines.Foreach(routeLine =>
            {
                routeLine.RatioInWhole = routeLine.Length / prevLength;
                routeLine.StartRatio = routeLine.StartLength / prevLength;
                routeLine.EndRatio = routeLine.EndLength / prevLength;
            });
        }
    }
}
