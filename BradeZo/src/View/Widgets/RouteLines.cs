/*
 * Draws an AGV's footprint as a rotated rectangle on a Skia canvas and finds where route lines
 * cross that rectangle or each other. BoundLine reads size, rotation and position from its IAgv
 * and places the four corners on a circle around the position. In CalcBound it stores an enclosing
 * Rect and one Line shape per named edge. RouteLine holds RouteLineBase segments; its
 * DetectIntersect overloads first reject by comparing the two Bound rectangles, then intersect
 * shapes segment by segment and turn each hit into a ratio along the whole route. CalcBound, and
 * whatever sets a RouteLine's Bound and segment shapes, must run before DetectIntersect.
 */
using SkiaSharp.Views.WPF;
using System.Geometry;
using System.Linq;
using System.Windows.Media;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using static BradeZo.Viewer.View.DrawingAsset;
using SkiaSharp;
using System.Collections.Generic;
using System;
using System.Windows;
using BradeZo.Viewer.View;

namespace BradeZo.View.Widgets
{
    /// <summary>
    /// Stroke colour and width used by BoundLine.Draw; the width is scaled through
    /// DrawingAsset.ConvertWithScale when drawn.
    /// </summary>
    public class RouteLineInfo
    {
        public System.Windows.Media.Color Stroke { get; set; } = CoreHelper.ToColor("#40FF00");
        public double StrokeWidth { get; set; } = 5d;
    }

    public class BoundLineItem
    {
        public string Name { get; set; }
        public PathShapeType Shape { get; set; }
    }

    public class BoundLine
    {
        /// <summary>
        /// Returns the first edge item with that name, or null when none matches; the four names
        /// added by the constructor are the ones CalcBound looks up.
        /// </summary>
        public BoundLineItem this[string name] => BoundLines.Where(x => x.Name == name).FirstOrDefault<BoundLineItem>();
        public SafeList<BoundLineItem> BoundLines { get; set; } = new SafeList<BoundLineItem>();
        /// <summary>
        /// Set only by CalcBound; until then it is the default zero-size Rect, which makes
        /// RouteLine.DetectIntersect return null for this bound line.
        /// </summary>
        public Rect Bound { get; set; }
        /// <summary>
        /// Size, rotation and position fall back to zero when no AGV is attached, so CalcBound then
        /// returns an empty Rect.
        /// </summary>
        public double Width => BelongAgv == null ? 0 : BelongAgv.Width;
        public double Height => BelongAgv == null ? 0 : BelongAgv.Height;
        public double Radian => BelongAgv == null ? 0 : BelongAgv.Radian;
        public Point Center => BelongAgv == null ? new Point(0, 0) : BelongAgv.Position;
        public IAgv BelongAgv { get; set; }
        public BoundLine(IAgv agv)
        {
            BelongAgv = agv;
            BoundLines.Add(new BoundLineItem() { Name = "左" });
            BoundLines.Add(new BoundLineItem() { Name = "上" });
            BoundLines.Add(new BoundLineItem() { Name = "右" });
            BoundLines.Add(new BoundLineItem() { Name = "下" });
        }

        public void Draw(SKCanvas canvas, RouteLineInfo info)
        {
            // Each corner lies half a diagonal from the centre: a 4 × 3 footprint gives sqrt(16 +
            // 9) / 2 = 2.5 before conversion to pixels.
            double dist = Math.Sqrt(Width * Width + Height * Height) / 2;
            dist = API.ToPixelSize(dist);
            // Each corner's angle is its direction from the origin in the unrotated rectangle,
            // plus the AGV's rotation, plus a quarter turn; point1 and point2 are the corners with
            // x = +Width/2, point3 and point4 those with x = -Width/2.
            double deg1 = GeometryHelper.Radian(new Point(0, 0), new Point(Width / 2, -Height / 2), 0) + Radian + Math.PI / 2;
            double deg2 = GeometryHelper.Radian(new Point(0, 0), new Point(Width / 2, Height / 2), 0) + Radian + Math.PI / 2;
            double deg3 = GeometryHelper.Radian(new Point(0, 0), new Point(-Width / 2, -Height / 2), 0) + Radian + Math.PI / 2;
            double deg4 = GeometryHelper.Radian(new Point(0, 0), new Point(-Width / 2, Height / 2), 0) + Radian + Math.PI / 2;
           
            Point point1 = GeometryHelper.PointOnCircle(Center, dist, deg1);
            Point point2 = GeometryHelper.PointOnCircle(Center, dist, deg2);
            Point point3 = GeometryHelper.PointOnCircle(Center, dist, deg3);
            Point point4 = GeometryHelper.PointOnCircle(Center, dist, deg4);

            // Edges are drawn 1→2→4→3→1, which walks around the rectangle; joining 2 to 3 or 1 to
            // 4 would draw a diagonal instead.
            DrawLine(canvas, DrawingAsset.ConvertPoint(point1), DrawingAsset.ConvertPoint(point2), DrawingAsset.ConvertWithScale(info.StrokeWidth), info.Stroke.ToSKColor());
            DrawLine(canvas, DrawingAsset.ConvertPoint(point2), DrawingAsset.ConvertPoint(point4), DrawingAsset.ConvertWithScale(info.StrokeWidth), info.Stroke.ToSKColor());
            DrawLine(canvas, DrawingAsset.ConvertPoint(point4), DrawingAsset.ConvertPoint(point3), DrawingAsset.ConvertWithScale(info.StrokeWidth), info.Stroke.ToSKColor());
            DrawLine(canvas, DrawingAsset.ConvertPoint(point3), DrawingAsset.ConvertPoint(point1), DrawingAsset.ConvertWithScale(info.StrokeWidth), info.Stroke.ToSKColor());
        }

        /// <summary>
        /// Repeats Draw's corner computation but, instead of drawing, stores the enclosing Rect in
        /// Bound and rebuilds each edge's Line shape, then returns Bound. Draw never calls it, so
        /// Bound and the edge shapes only change when this runs.
        /// </summary>
        public Rect CalcBound()
        {
            if (Width == 0 || Height == 0) return new Rect(0, 0, 0, 0);
            double dist = Math.Sqrt(Width * Width + Height * Height) / 2;
            dist = API.ToPixelSize(dist);
            double deg1 = GeometryHelper.Radian(new Point(0, 0), new Point(Width / 2, -Height / 2), 0) + Radian + Math.PI / 2;
            double deg2 = GeometryHelper.Radian(new Point(0, 0), new Point(Width / 2, Height / 2), 0) + Radian + Math.PI / 2;
            double deg3 = GeometryHelper.Radian(new Point(0, 0), new Point(-Width / 2, -Height / 2), 0) + Radian + Math.PI / 2;
            double deg4 = GeometryHelper.Radian(new Point(0, 0), new Point(-Width / 2, Height / 2), 0) + Radian + Math.PI / 2;

            Point point1 = GeometryHelper.PointOnCircle(Center, dist, deg1);
            Point point2 = GeometryHelper.PointOnCircle(Center, dist, deg2);
            Point point3 = GeometryHelper.PointOnCircle(Center, dist, deg3);
            Point point4 = GeometryHelper.PointOnCircle(Center, dist, deg4);

            // The polygon is closed by repeating point1, in the same corner order as Draw's edges.
            Bound = GeometryHelper.CalcBoundEx(new Point[] { point1, point2, point4, point3, point1 }, 5);
            // These indexer lookups depend on the constructor having added items with exactly
            // these names; a missing name would return null and throw here.
            this["上"].Shape = new PathShapeType() { PathS = new Line(CoreHelper.ToVector(point3), CoreHelper.ToVector(point1)) };
            this["右"].Shape = new PathShapeType() { PathS = new Line(CoreHelper.ToVector(point1), CoreHelper.ToVector(point2)) };
            this["下"].Shape = new PathShapeType() { PathS = new Line(CoreHelper.ToVector(point2), CoreHelper.ToVector(point4)) };
            this["左"].Shape = new PathShapeType() { PathS = new Line(CoreHelper.ToVector(point4), CoreHelper.ToVector(point3)) };

            return Bound;
        }
    }
    
    public class RouteLine
    {
        /// <summary>
        /// One crossing found by DetectIntersect: the AGV and RouteLine owning the crossed segment,
        /// the position along the whole route as a ratio, and the crossing point.
        /// </summary>
        public class RouteLineIntersection
        {
            public IAgv Agv { get; set; }
            public RouteLine RouteLine { get; set; }
            public double Ratio { get; set; }
            public Point Point { get; set; }

            public RouteLineIntersection(IAgv agv, RouteLine routeLine, double ratio, Point point)
            {
                Agv = agv;
                RouteLine = routeLine;
                Ratio = ratio;
                Point = point;
            }
        }

        public SafeList<RouteLineBase> RouteBaseCollection { get; set; } = new SafeList<RouteLineBase>();
        public SafeList<RouteLineIntersection> Intersections { get; set; } = new SafeList<RouteLineIntersection>();

        public RouteLine(string name, IAgv agv)
        {
            Name = name; Agv = agv;
        }

        /// <summary>
        /// Read by both DetectIntersect overloads as a quick reject; nothing in this class sets it,
        /// and a zero-size value makes them return null.
        /// </summary>
        public Rect Bound { get; set; }
        public string Name { get; set; }
        public IAgv Agv { get; set; }
        /// <summary>
        /// The base versions draw nothing and return an empty Rect.
        /// </summary>
        public virtual Rect DrawRoute(SKCanvas canvas, RouteLineInfo info, IRoute routes, IList<IRouteItem> routesList)
        {
            return new Rect(0, 0, 0, 0);
        }

        public virtual Rect GetRouteBound(IRoute routes, IList<IRouteItem> routesList)
        {
            return new Rect(0, 0, 0, 0);
        }

        /// <summary>
        /// Returns null when the bound line is missing or either Bound has zero width and zero
        /// height, and an empty list when the two Bounds do not overlap. Otherwise every segment is
        /// tested against each of the four edge shapes, and only the first hit of each test is
        /// kept. The recorded AGV is the one owning this route's segment, not the bound line's AGV.
        /// </summary>
        public virtual List<RouteLineIntersection> DetectIntersect(BoundLine boundLine)
        {
            List<RouteLineIntersection> Its;
            if (boundLine == null) return null;
            if ((boundLine.Bound.Width == 0 && boundLine.Bound.Height == 0) || 
                (Bound.Width == 0 && Bound.Height == 0)) return null;

            Its = new List<RouteLineIntersection>();

            if(Bound.IntersectsWith(boundLine.Bound))
            {
                RouteBaseCollection.Foreach(_base =>
                {
                    boundLine.BoundLines.Foreach(a =>
                    {
                        List<ViewPair<float>> result = PathHelper.Intersect(_base.Shapes, new List<PathShapeType>()
                        {
                            a.Shape
                        },true);

                        if (result.Count > 0)
                        {
                            // The hit's position on the segment is clamped to 0..1 so the ratio
                            // stays inside the segment's share of the route.
                            if (result[0].Left > 1) result[0].Left = 1;
                            if (result[0].Left < 0) result[0].Left = 0;
                            // Maps the local position to the whole route: StartRatio 0.2,
                            // RatioInWhole 0.3 and a hit at 0.5 give 0.2 + 0.5 × 0.3 = 0.35.
                            double ratio = _base.StartRatio + result[0].Left * _base.RatioInWhole;
                            Point interPoint = CoreHelper.ToPoint(result[0].LeftPathS.Position(result[0].Left));

                            // Either link may be null, in which case the intersection is recorded
                            // with a null AGV or RouteLine.
                            IAgv agv = _base?.RouteItem?.Parent?.Agv;
                            RouteLine routeLine = _base?.Parent;
                            if (!Its.Where(x => x.Agv == agv && x.RouteLine == routeLine && x.Ratio == ratio).Any())
                            {
                                RouteLineIntersection routeLineIntersection = new RouteLineIntersection(agv, routeLine, ratio, interPoint);
                                Its.Add(routeLineIntersection);
                            }
                        }
                    });
                });
            }

            // Collapses entries that share a ratio even when their AGV or RouteLine differ,
            // keeping the first one found.
            Its = Its.DistinctBy(x => x.Ratio).ToList();
            return Its;
        }

        /// <summary>
        /// Same flow as the bound-line overload, but tests each of this route's segments against
        /// each of the other route's segments. The ratio and point always refer to this route, so
        /// calling it from the other side gives positions along that route instead.
        /// </summary>
        public virtual List<RouteLineIntersection> DetectIntersect(RouteLine other)
        {
            List<RouteLineIntersection> Its;
            if (other == null) return null;
            if ((other.Bound.Width == 0 && other.Bound.Height == 0) || 
                (Bound.Width == 0 && Bound.Height == 0)) return null;

            Its = new List<RouteLineIntersection>();

            if(Bound.IntersectsWith(other.Bound))
            {
                RouteBaseCollection.Foreach(_base =>
                {
                    other.RouteBaseCollection.Foreach(_baseOther =>
                    {
                        List<ViewPair<float>> result = PathHelper.Intersect(_base.Shapes, _baseOther.Shapes, true);

                        if (result.Count > 0)
                        {
                            if (result[0].Left > 1) result[0].Left = 1;
                            if (result[0].Left < 0) result[0].Left = 0;

                            double ratio = _base.StartRatio + result[0].Left * _base.RatioInWhole;

                            Point interPoint = CoreHelper.ToPoint(result[0].LeftPathS.Position(result[0].Left));

                            IAgv agv = _base?.RouteItem?.Parent?.Agv;
                            RouteLine routeLine = _base?.Parent;
                            if (!Its.Where(x => x.Agv == agv && x.RouteLine == routeLine && x.Ratio == ratio).Any())
                            {
                                RouteLineIntersection routeLineIntersection = new RouteLineIntersection(agv, routeLine, ratio, interPoint);
                                Its.Add(routeLineIntersection);
                            }
                        }
                    });
                });
            }
           
            Its = Its.DistinctBy(x => x.Ratio).ToList();
            return Its;
        }
    }

    /// <summary>
    /// One piece of a RouteLine; StartRatio and RatioInWhole place its local 0..1 position within
    /// the whole route, and Shapes is what DetectIntersect intersects.
    /// </summary>
    public class RouteLineBase : IRouteLineBase
    {
        public RouteLine Parent { get; set; }
        public IPath Origin { get; set; }
        public IRouteItem RouteItem { get; set; }
        public List<PathShapeType> Shapes { get; set; }
        public double StartLength { get; set; }
        public double EndLength { get; set; }
        public double Length { get; set; }
        public double RatioInWhole { get; set; }
        public double StartRatio { get; set; }
        public double EndRatio { get; set; }
    }
}
