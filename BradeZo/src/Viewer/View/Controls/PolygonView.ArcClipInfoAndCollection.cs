/*
 * Implements the arc segment of a polygon path, plus the per-segment wrapper and the collection
 * that make up the polygon. An ArcClip is drawn interactively: Create puts both endpoints on the
 * first point, Drawing first drags an endpoint and then shapes the bulge, and NextStep finishes
 * once its step counter reaches 3. CalcRadiusPoint turns a handle into a circle through P1, P2 and
 * a point offset from the chord midpoint, and CalcBound and GetPath sample that circle
 * counterclockwise every 10 degrees. PolygonInfo pairs a verb type with a Line, Cubic or Arc clip,
 * snaps input to nearby registered points before forwarding it, and can clone or copy a clip with
 * fresh handlers. PolygonCollection keeps the ordered segments and the snappable handlers under
 * two locks, and maps between a whole-path length ratio and a segment plus local ratio.
 */
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// 路径的绘制
    /// </summary>
    public partial class PolygonView : PathViewBase, IPath
    {

        public partial class ArcClip : PathClip
        {
            /// <summary>
            /// 根据A，B和半径点计算2个逆时针方向扇形的半径
            /// </summary>
            /// <param name="p"></param>
            public void CalcRadiusPoint(System.Windows.Point p)
            {
                // Returns without change when PointEquals (argument 1) matches p to either
                // endpoint, so RadiusPoint, Center and Radius keep their previous values.
                if (GeometryHelper.PointEquals(p, P1.Point, 1) || GeometryHelper.PointEquals(p, P2.Point, 1)) return;

                double r1, x1, y1;
                // Only p's distance to the chord is used: GetDist gives the distance from p to
                // segment P1-P2, and that distance becomes the offset of the new radius point from
                // the chord midpoint.
                r1 = GetDist(P1.Point, P2.Point, p);
                System.Windows.Point PointM = GeometryHelper.Center(P1.Point, P2.Point);
                double rad = GeometryHelper.Radian(P1.Point, P2.Point, 0);
                // Subtracting a quarter turn from the angle Radian returns for P1 and P2 fixes
                // which side of the chord the radius point goes to; that side does not depend on
                // which side of the chord p lies.
                rad -= Math.PI / 2;
                x1 = PointM.X + r1 * Math.Cos(rad);
                y1 = PointM.Y + r1 * Math.Sin(rad);
                RadiusPoint = new System.Windows.Point(x1, y1);
                // RadiusPoint and the RadiusP handle are kept equal here; Clone reads
                // RadiusP.Point while the copying Create reads RadiusPoint.
                RadiusP.Point = RadiusPoint;

                //===根据点坐标得到半径和圆心坐标===//
                double x2, y2;
                double x3, y3;
                double X, Y;
                // The centre is the intersection of the perpendicular bisectors of P1-RadiusPoint
                // and P2-RadiusPoint: (x2,y2) and (x3,y3) are their midpoints and k1, k2 their
                // slopes.
                x2 = (P1.Point.X + RadiusPoint.X) / 2;
                y2 = (P1.Point.Y + RadiusPoint.Y) / 2;
                double k1 = -(RadiusPoint.X - P1.Point.X) / (RadiusPoint.Y - P1.Point.Y);
                x3 = (P2.Point.X + RadiusPoint.X) / 2;
                y3 = (P2.Point.Y + RadiusPoint.Y) / 2;
                double k2 = -(RadiusPoint.X - P2.Point.X) / (RadiusPoint.Y - P2.Point.Y);
                // Solves k1(X-x2)+y2 = k2(X-x3)+y3 for X. Example: P1=(0,0), P2=(4,0),
                // RadiusPoint=(2,-2) gives midpoints (1,-1) and (3,-1), k1=1, k2=-1, X=(0+1+3)/2=2
                // and Y=1*(2-1)-1=0, so Center=(2,0) and Radius=2.
                X = (y3 - y2 + x2 * k1 - x3 * k2) / (k1 - k2);
                Y = k1 * (X - x2) + y2;
                // A radius point level with P1 or P2 makes a slope divide by zero, and collinear
                // points make k1 equal k2; the resulting non-finite X or Y leaves Center and
                // Radius as they were.
                if (double.IsFinite(X) && double.IsFinite(Y))
                {
                    Center = new System.Windows.Point(X, Y);
                    Radius = GeometryHelper.Dist(Center, P1.Point);
                }
            }

            /// <summary>
            /// Recomputes the circle after an endpoint handle moves, using the stored RadiusPoint
            /// as input, so the new bulge is that point's distance to the moved chord; a move of
            /// the radius handle itself changes nothing here.
            /// </summary>
            public void MoveHandler(Handler handler)
            {
                if (handler == P1.Handler)
                {//第一个点

                    CalcRadiusPoint(RadiusPoint);
                }
                else if (handler == P2.Handler)
                {//第二个点

                    CalcRadiusPoint(RadiusPoint);
                }
                else if (handler == RadiusP.Handler)
                {//延伸点
                }
            }

            public override void CalcBound()
            {
                // Bounds are rebuilt only when NeedRefresh is set or the arc is still being drawn;
                // otherwise Bound and BoundCache keep their last values, while start/end, length
                // and shape below are recomputed on every call.
                if (NeedRefresh || IsDrawing)
                {
                    if (!double.IsNaN(Center.X) && !double.IsNaN(Center.Y))
                    {
                        List<System.Windows.Point> list = new List<System.Windows.Point>();


                        double start = GeometryHelper.Radian(Center, P1.Point);
                        double end = GeometryHelper.Radian(Center, P2.Point);
                        if (!double.IsNaN(start) && !double.IsNaN(start))
                        {
                            // NeedRefresh is cleared only once a start angle is obtained, so a NaN
                            // centre leaves the refresh pending for the next call.
                            NeedRefresh = false;
                            // Adding a full turn when end is below start makes the sweep run
                            // counterclockwise from P1 to P2 and keeps it between 0 and 2π.
                            if (end < start) end += 2 * Math.PI;
                            double sweep = end - start;



                            list.Add(new System.Windows.Point(Center.X + Radius * Math.Cos(start), Center.Y + Radius * Math.Sin(start)));

                            var st = start;
                            var arr = sweep;
                            // Samples the arc every π/18 (10 degrees) between the endpoint angles
                            // so the box covers the curve's bulge, not just its ends. Example: a
                            // sweep of π/4 adds points 10, 20, 30 and 40 degrees past start; the
                            // fifth step leaves arr at -π/36 and stops, giving 6 points with both
                            // ends.
                            while (!double.IsNaN(st) && !double.IsNaN(arr))
                            {
                                st += Math.PI / 18;
                                arr -= Math.PI / 18;
                                if (arr < 0) break;
                                list.Add(new System.Windows.Point(Center.X + Radius * Math.Cos(st), Center.Y + Radius * Math.Sin(st)));
                            }

                            list.Add(new System.Windows.Point(Center.X + Radius * Math.Cos(end), Center.Y + Radius * Math.Sin(end)));

                            // BoundCache is what PolygonCollection.GetBoundCache reads, and
                            // PathCenter is the centre of this box.
                            Bound = GeometryHelper.CalcBoundEx(list);
                            BoundCache = Bound;
                            PathCenter = GeometryHelper.GetCenter(Bound);
                        }

                    }
                }

                // StartPoint and EndPoint follow the drawing direction: with ArcOtherSide set, P2
                // is the start and P1 the end.
                if (!ArcOtherSide)
                {
                    StartPoint = P1; EndPoint = P2;
                }
                else
                {
                    StartPoint = P2; EndPoint = P1;
                }
                // Length and the System.Geometry.Arc shape are rebuilt on each call even when
                // bounds were cached; the shape's angles come from StartPointRadian and
                // EndPointRadian passed through RadianToAngle and cast to float.
                PathLength = GeometryHelper.CalcArcLength(Center, Radius, P1.Point, P2.Point);
                PathShape = new System.Geometry.Arc(CoreHelper.ToVector(Center), (float)Radius, (float)GeometryHelper.RadianToAngle(StartPointRadian), (float)GeometryHelper.RadianToAngle(EndPointRadian));
                base.CalcBound();
            }

            /// <summary>
            /// Puts both endpoints and the centre on the first point, a zero-size arc until Drawing
            /// moves an endpoint, and advances DrawStep by one; NextStep advances it further.
            /// </summary>
            public override void Create(System.Windows.Point p)
            {
                P1.SetPoint(p);
                P2.SetPoint(p);
                Center = p;
                DrawStep++;
                base.Create(p);
            }

            /// <summary>
            /// Distance from p to the segment a-b, not the infinite line: the first dot product is
            /// non-positive when p lies past b, the second when it lies past a, otherwise the cross
            /// product over |ab| gives the perpendicular distance. When a equals b the first test
            /// is 0 and the distance to b is returned, so no division by zero occurs. Example with
            /// a=(0,0), b=(4,0): p=(6,3) gives √13, p=(2,2) gives 8/4=2.
            /// </summary>
            public static double GetDist(System.Windows.Point a, System.Windows.Point b, System.Windows.Point p)
            {
                if ((a.X - b.X) * (p.X - b.X) + (a.Y - b.Y) * (p.Y - b.Y) <= 0)
                    return Math.Sqrt((p.X - b.X) * (p.X - b.X) + (p.Y - b.Y) * (p.Y - b.Y));
                else if ((b.X - a.X) * (p.X - a.X) + (b.Y - a.Y) * (p.Y - a.Y) <= 0)
                    return Math.Sqrt((p.X - a.X) * (p.X - a.X) + (p.Y - a.Y) * (p.Y - a.Y));
                else
                    return Math.Abs((b.Y - a.Y) * p.X - (b.X - a.X) * p.Y + b.X * a.Y - b.Y * a.X) / Math.Sqrt((a.Y - b.Y) * (a.Y - b.Y) + (a.X - b.X) * (a.X - b.X));
            }

            public override void Drawing(System.Windows.Point p)
            {
                if (DrawStep == 1)
                {
                    // Normally P2 follows the pointer; with ArcOtherSide, P1 follows it instead.
                    if (!ArcOtherSide)
                        P2.SetPoint(p);
                    else
                    {
                        // Runs once while wrapP1P2 is set: start and end are swapped and P2 is
                        // moved onto P1's current position, so the first point stays fixed as P2
                        // while P1 follows the pointer.
                        if (wrapP1P2)
                        {
                            StartPoint = P2; EndPoint = P1;
                            wrapP1P2 = false;
                            var xx = P1.Point;
                            P2.SetPoint(xx);
                        }
                        P1.SetPoint(p);
                    }
                    // Each move previews a half circle: centre at the chord midpoint and radius
                    // half the chord length.
                    Center = GeometryHelper.Center(P1.Point, P2.Point);
                    Radius = GeometryHelper.Dist(Center, P1.Point);
                }
                else if (DrawStep == 2)
                {
                    if (!ArcOtherSide)
                    {
                        // Step 2 shapes the bulge. dilt is how far the radius handle lies from the
                        // chord; at most 0.5 means it is still essentially on the chord.
                        double dilt = GetDist(P1.Point, P2.Point, RadiusP.Point);

                        // With the pointer within 5 of P2 and the handle still on the chord, the
                        // radius point is placed Radius away from the midpoint on the same offset
                        // direction CalcRadiusPoint uses; CalcRadiusPoint then runs only when
                        // PointEquals (argument 5) matches p to neither endpoint.
                        if (GeometryHelper.Dist(p, P2.Point) < 5 && dilt <= 0.5)
                        {
                            System.Windows.Point PointM = GeometryHelper.Center(P1.Point, P2.Point);
                            double rad = GeometryHelper.Radian(P1.Point, P2.Point, 0);
                            rad -= Math.PI / 2;
                            RadiusPoint = new System.Windows.Point(PointM.X + Radius * Math.Cos(rad), PointM.Y + Radius * Math.Sin(rad));
                            RadiusP.Point = RadiusPoint;

                            if (!GeometryHelper.PointEquals(p, P1.Point, 5) && !GeometryHelper.PointEquals(p, P2.Point, 5))
                                CalcRadiusPoint(RadiusPoint);
                        }
                        else
                        {
                            // Otherwise the pointer itself drives CalcRadiusPoint, unless
                            // PointEquals (argument 5) matches it to an endpoint, in which case
                            // the last circle is kept.
                            if (!GeometryHelper.PointEquals(p, P1.Point, 5) && !GeometryHelper.PointEquals(p, P2.Point, 5))
                                CalcRadiusPoint(p);
                        }
                    }
                    else
                    {
                        // Mirror of the branch above with P1 and P2 swapped in GetDist, Radian and
                        // the pointer test, so the offset direction follows the reversed drawing
                        // order.
                        double dilt = GetDist(P2.Point, P1.Point, RadiusP.Point);
                        if (GeometryHelper.Dist(p, P1.Point) < 5 && dilt <= 0.5)
                        {
                            System.Windows.Point PointM = GeometryHelper.Center(P1.Point, P2.Point);
                            double rad = GeometryHelper.Radian(P2.Point, P1.Point, 0);
                            rad -= Math.PI / 2;
                            RadiusPoint = new System.Windows.Point(PointM.X + Radius * Math.Cos(rad), PointM.Y + Radius * Math.Sin(rad));
                            RadiusP.Point = RadiusPoint;

                            if (!GeometryHelper.PointEquals(p, P1.Point, 5) && !GeometryHelper.PointEquals(p, P2.Point, 5))
                                CalcRadiusPoint(RadiusPoint);
                        }
                        else
                        {
                            if (!GeometryHelper.PointEquals(p, P1.Point, 5) && !GeometryHelper.PointEquals(p, P2.Point, 5))
                                CalcRadiusPoint(p);
                        }
                    }
                }
                base.Drawing(p);
            }

            /// <summary>
            /// Each call advances DrawStep; when it reaches 3 the circle is recomputed from the
            /// final RadiusPoint, drawing stops and endPoint returns EndPoint's position. Any other
            /// step returns false with endPoint left at its default.
            /// </summary>
            public override bool NextStep(System.Windows.Point p, out System.Windows.Point endPoint)
            {
                endPoint = default;
                DrawStep++;
                if (DrawStep == 3)
                {
                    CalcRadiusPoint(RadiusPoint);
                    IsDrawing = false;
                    endPoint = EndPoint.Point;
                    return true;
                }
                return false;
            }

            public override List<System.Windows.Point> GetPath()
            {
                List<System.Windows.Point> list = new List<System.Windows.Point>();
                // Returns the cached polyline unless NeedRefreshPath or IsDrawing forces a
                // rebuild; the rebuilt list runs from P1 to P2 counterclockwise regardless of
                // ArcOtherSide, and holds only the two endpoints when either angle is NaN.
                if (NeedRefreshPath || IsDrawing)
                {
                    NeedRefreshPath = false;
                    double sweep;
                    list.Add(P1.Point);
                    double start = GeometryHelper.Radian(Center, P1.Point);
                    double end = GeometryHelper.Radian(Center, P2.Point);
                    if (!double.IsNaN(start) && !double.IsNaN(end))
                    {
                        if (end < start)
                        {
                            end = end + 2 * Math.PI;
                        }
                        sweep = end - start;
                        double st = start;
                        double arr = sweep;
                        while (!double.IsNaN(st) && !double.IsNaN(arr))
                        {
                            st += Math.PI / 18;
                            arr -= Math.PI / 18;
                            // As in CalcBound, sampling stops once the remaining sweep goes
                            // negative, so the last sample lies less than 10 degrees before P2.
                            if (arr < 0) break;
                            list.Add(new System.Windows.Point(Center.X + Radius * Math.Cos(st), Center.Y + Radius * Math.Sin(st)));
                        }
                    }
                    list.Add(P2.Point);
                    PathCache = list;
                }
                return PathCache;
            }
        }

        /// <summary>
        /// One segment of the polygon: VerbType selects which clip the constructor creates, and
        /// Parent links back to the owning view.
        /// </summary>
        public class PolygonInfo
        {
            [IgnoreDataMember]
            public PolygonView Parent { get; set; }

            public VerbTypeEnum VerbType { get; set; }

            public IPathClip Path { get; set; }

            /// <summary>
            /// Reads through Path, so it requires a segment whose verb type created a clip.
            /// </summary>
            public object KeyInfo { get { return Path.KeyInfo; } }

            public enum VerbTypeEnum
            {
                /// <summary>
                /// Only Line, Cubic and Arc get a clip; None, Move and Close leave Path null, which
                /// the collection's GetBound, GetBoundCache and GetPath skip.
                /// </summary>
                None, Move, Line, Arc, Cubic, Close
            }

            public PolygonInfo(VerbTypeEnum verbType, PolygonView parent)
            {
                Parent = parent;
                VerbType = verbType;
                if (VerbType == VerbTypeEnum.Line)
                {
                    Path = new LineClip(Parent, this);
                }
                else if (VerbType == VerbTypeEnum.Cubic)
                {
                    Path = new CubicClip(Parent, this);
                }
                else if (VerbType == VerbTypeEnum.Arc)
                {
                    Path = new ArcClip(Parent, this);
                }
            }

            /// <summary>
            /// Builds a copy of this segment for another view: every handler is new, shares only
            /// coordinates with the source, and is registered in the target collection's Points and
            /// attach points. Returns null for verb types without a clip.
            /// </summary>
            public PolygonInfo Clone(PolygonCollection collection, PolygonView parent)
            {
                PolygonInfo ret = null;
                if (VerbType == VerbTypeEnum.Line)
                {
                    LineClip line = Path as LineClip;

                    ret = new PolygonInfo(VerbTypeEnum.Line, parent);
                    LineClip lineClip = ret.Path as LineClip;
                    // Fresh PointHandlers keep the copy's handles independent of the source;
                    // CalcBound runs before StartPoint and EndPoint are pointed at the new
                    // handlers.
                    lineClip.P1 = new PointHandler() { Point = line.P1.Point, Parent = parent };
                    lineClip.P2 = new PointHandler() { Point = line.P2.Point, Parent = parent };
                    lineClip.CalcBound();
                    lineClip.StartPoint = lineClip.P1;
                    lineClip.EndPoint = lineClip.P2;
                    if (ret.Path is LineClip l)
                    {
                        collection.PointsAdd(l.P1);
                        collection.PointsAdd(l.P2);
                    }
                }
                else if (VerbType == VerbTypeEnum.Cubic)
                {
                    CubicClip cubic = Path as CubicClip;

                    ret = new PolygonInfo(VerbTypeEnum.Cubic, parent);
                    CubicClip cubicClip = ret.Path as CubicClip;
                    cubicClip.P1 = new PointHandler() { Point = cubic.P1.Point, Parent = parent };
                    cubicClip.P2 = new PointHandler() { Point = cubic.P2.Point, Parent = parent };
                    cubicClip.C1 = new PointHandler() { Point = cubic.C1.Point, Parent = parent };
                    cubicClip.C2 = new PointHandler() { Point = cubic.C2.Point, Parent = parent };
                    cubicClip.CalcBound();

                    cubicClip.StartPoint = cubicClip.P1;
                    cubicClip.EndPoint = cubicClip.P2;

                    if (ret.Path is CubicClip c)
                    {
                        collection.PointsAdd(c.P1);
                        collection.PointsAdd(c.P2);
                    }

                }
                else if (VerbType == VerbTypeEnum.Arc)
                {
                    var arc = Path as ArcClip;
                    ret = new PolygonInfo(VerbTypeEnum.Arc, parent);
                    ArcClip arcClip = ret.Path as ArcClip;
                    arcClip.P1 = new PointHandler { Point = arc.P1.Point, Parent = parent };
                    arcClip.P2 = new PointHandler { Point = arc.P2.Point, Parent = parent };

                    // The arc copy takes its radius point from the source's RadiusP handle, then
                    // CalcRadiusPoint re-derives Center and Radius from it, so the copied Center
                    // survives only when that computation returns early or fails its finite check.
                    var radiusPoint = arc.RadiusP.Point;
                    arcClip.RadiusPoint = radiusPoint;
                    arcClip.RadiusP = new PointHandler { Point = radiusPoint, Parent = parent };
                    arcClip.Center = arc.Center;
                    arcClip.CalcRadiusPoint(radiusPoint);
                    arcClip.CalcBound();
                    // Set after CalcBound, these override the ArcOtherSide-based choice CalcBound
                    // made, so the copy starts at P1.
                    arcClip.StartPoint = arcClip.P1;
                    arcClip.EndPoint = arcClip.P2;
                    if (ret.Path is ArcClip a)
                    {
                        // Endpoints are registered in drawing order, start first, then the radius
                        // handle, which is the order GetAttachPoint searches them in.
                        if (!a.ArcOtherSide)
                        {
                            collection.PointsAdd(a.P1);
                            collection.PointsAdd(a.P2);
                        }
                        else
                        {
                            collection.PointsAdd(a.P2);
                            collection.PointsAdd(a.P1);
                        }
                        collection.PointsAdd(a.RadiusP);
                    }
                }
                return ret;
            }

            /// <summary>
            /// Copies coordinates from clipClone into this segment's existing Path with fresh
            /// handlers; Path must already be the same clip type, since the as-cast otherwise
            /// yields null. Unlike Clone, it neither registers the handlers in the collection nor
            /// resets StartPoint and EndPoint.
            /// </summary>
            public void Create(IPathClip clipClone, bool isDrawing = true)
            {
                if (clipClone is LineClip line)
                {
                    LineClip lineClip = Path as LineClip;
                    lineClip.P1 = new PointHandler() { Point = line.P1.Point, Parent = Parent };
                    lineClip.P2 = new PointHandler() { Point = line.P2.Point, Parent = Parent };
                    lineClip.CalcBound();
                }
                else if (clipClone is ArcClip arc)
                {
                    var arcClip = Path as ArcClip;
                    arcClip.P1 = new PointHandler { Point = arc.P1.Point, Parent = Parent };
                    arcClip.P2 = new PointHandler { Point = arc.P2.Point, Parent = Parent };
                    // Here the radius comes from the source's RadiusPoint field rather than its
                    // RadiusP handle; CalcRadiusPoint then rebuilds Center and Radius from it.
                    arcClip.RadiusPoint = arc.RadiusPoint;
                    arcClip.RadiusP = new PointHandler { Point = arc.RadiusPoint, Parent = Parent };
                    arcClip.Center = arc.Center;
                    arcClip.CalcRadiusPoint(arc.RadiusPoint);
                    arcClip.CalcBound();
                }
                else if (clipClone is CubicClip cubic)
                {
                    CubicClip cubicClip = Path as CubicClip;
                    cubicClip.P1 = new PointHandler() { Point = cubic.P1.Point, Parent = Parent };
                    cubicClip.P2 = new PointHandler() { Point = cubic.P2.Point, Parent = Parent };
                    cubicClip.C1 = new PointHandler() { Point = cubic.C1.Point, Parent = Parent };
                    cubicClip.C2 = new PointHandler() { Point = cubic.C2.Point, Parent = Parent };
                    cubicClip.CalcBound();
                }
            }

            /// <summary>
            /// Forwards to the clip, so Path must not be null.
            /// </summary>
            public void Create(System.Windows.Point p, bool isDrawing = true)
            {
                Path.Create(p);
            }

            public void Drawing(System.Windows.Point p)
            {
                // Snaps p to the first registered point within the collection's attach distance
                // before the clip sees it; GetAttachPoint also updates the canvas attach position.
                PointHandler attachPoint = Parent.Polygons.GetAttachPoint(p);
                if (attachPoint != null)
                    p = attachPoint.Point;
                Path.Drawing(p);
            }
            public void Delete()
            {
                Path.Delete();
            }
            public bool NextStep(System.Windows.Point p, out System.Windows.Point endPoint)
            {
                // Same snapping as Drawing, applied to the point that may finish the segment.
                PointHandler attachPoint = Parent.Polygons.GetAttachPoint(p);
                if (attachPoint != null)
                    p = attachPoint.Point;
                return Path.NextStep(p, out endPoint);
            }
        }

        public partial class PolygonCollection : ISerialize, ICopiable
        {
            [IgnoreDataMember]
            public PolygonView Parent { get; set; }

            private bool arcOtherSide = false;

            [IgnoreDataMember]
            public AttachPointCollection AttachPoints { get; set; }

            /// <summary>
            /// Ordered segments; this order defines the path order used by the length and ratio
            /// methods.
            /// </summary>
            public List<PolygonInfo> Polygons { get; set; } = new List<PolygonInfo>();

            /// <summary>
            /// Handlers that input can snap to, filled by PointsAdd and searched by GetAttachPoint
            /// in insertion order.
            /// </summary>
            public List<PointHandler> Points { get; set; } = new List<PointHandler>();

            /// <summary>
            /// Guards Points; Remove and Clear take it while already holding lockPolygons.
            /// </summary>
            private readonly object lockPoints = new();

            /// <summary>
            /// Snap radius in point-coordinate units; a point at exactly this distance still
            /// attaches.
            /// </summary>
            private double attachDisMin = 5;


            [IgnoreDataMember]
            public double PathLength
            {
                // Sum of every segment's PathLength, read under lockPolygons; CalcBound is not
                // called, so lengths are as last computed.
                get
                {
                    double len = 0;
                    lock (lockPolygons)
                    {
                        foreach (PolygonInfo polygon in Polygons)
                        {
                            len += polygon.Path.PathLength;
                        }
                    }
                    return len;
                }
            }


            public int IndexOf(IPathClip clip)
            {
                lock (lockPolygons)
                {
                    // Returns -1 when clip is no segment's Path.
                    return Polygons.Select(x => x.Path).ToList().IndexOf(clip);
                }
            }

            /// <summary>
            /// Length of all segments before clip, stopping at the first whose Path is clip; if
            /// clip is absent the total of every segment is returned.
            /// </summary>
            public double PrevLength(IPathClip clip)
            {
                var idx = IndexOf(clip);
                lock (lockPolygons)
                {
                    double len = 0;
                    foreach (PolygonInfo polygon in Polygons)
                    {
                        if (polygon.Path == clip)
                        {
                            break;
                        }
                        len += polygon.Path.PathLength;
                    }
                    return len;
                }
            }

            /// <summary>
            /// Converts a position within one clip to a fraction of the whole path. Example:
            /// lengths 10 and 30, clip is the second and clipRatio 0.5: (0.5*30+10)/40 = 0.625. A
            /// zero total length yields NaN or infinity.
            /// </summary>
            public double GetRatio(IPathClip clip, float clipRatio)
            {
                var idx = IndexOf(clip);
                var prevLen = PrevLength(clip);
                var len = clipRatio * clip.PathLength + prevLen;
                return len / PathLength;
            }

            /// <summary>
            /// Inverse of GetRatio: finds the clip containing ratio*PathLength and the position
            /// inside it, or (null, NaN) when there are no segments.
            /// </summary>
            public (IPathClip, double) GetClipRatio(float ratio)
            {
                if (Polygons == null || Polygons.Count == 0) return (null, double.NaN);
                double len = PathLength * ratio;
                lock (lockPolygons)
                {
                    double leng = 0;
                    IPathClip clip = null;
                    double len2 = len;

                    // Subtracts lengths until the target is reached; a ratio above 1 runs past
                    // every segment and ends on the last one with a local ratio above 1. Example:
                    // lengths 10 and 30, ratio 0.625: len 25, len2 15 then -15, so the second clip
                    // is chosen and (25-10)/30 = 0.5.
                    foreach (PolygonInfo polygon in Polygons)
                    {
                        clip = polygon.Path;

                        len2 -= polygon.Path.PathLength;

                        if (len2 <= 0)
                        {
                            break;
                        }

                    }
                    if (clip == null) return (null, double.NaN);
                    double ratioClip = 0;
                    // A clip with no Prev is measured from the path start; otherwise PrevLength,
                    // which locks lockPolygons again, is subtracted. Monitor locks are re-entrant,
                    // so that nested lock on the same thread does not block.
                    var prev = clip.Prev;
                    if (prev == null)
                        ratioClip = len / clip.PathLength;
                    else
                    {
                        var prevLen = PrevLength(clip);
                        ratioClip = (len - prevLen) / clip.PathLength;
                    }
                    return (clip, ratioClip);
                }
            }

            /// <summary>
            /// The segment being drawn; set by Create and cleared by Remove or Clear.
            /// </summary>
            [IgnoreDataMember]
            public PolygonInfo CurrentPolygon { get; set; }

            [IgnoreDataMember]
            public PolygonInfo First
            {
                get
                {
                    lock (lockPolygons)
                    {
                        // Null rather than an exception when there are no segments; Last below
                        // behaves the same.
                        if (Polygons.Count > 0)
                            return Polygons[0];
                        return null;
                    }
                }
            }


            [IgnoreDataMember]
            public PolygonInfo Last
            {
                get
                {
                    lock (lockPolygons)
                    {
                        if (Polygons.Count > 0)
                            return Polygons[^1];
                        return null;
                    }
                }
            }

            public PolygonInfo this[int idx]
            {
                get
                {
                    lock (lockPolygons)
                    {
                        // Out-of-range indexes return null instead of throwing.
                        if (idx < 0 || idx >= Polygons.Count)
                            return null;
                        return Polygons[idx];
                    }
                }
            }

            /// <summary>
            /// Returns the first handler in Points within attachDisMin of p, or null; as a side
            /// effect it moves Global.Canvas.AttachPointPosition to that handler, and returning
            /// true from the callback ends the search.
            /// </summary>
            public PointHandler GetAttachPoint(System.Windows.Point p)
            {
                PointHandler ret = null;
                PointsForeach((point) =>
                {
                    var dist = GeometryHelper.Dist(p, point.Point);
                    if (dist <= attachDisMin)
                    {
                        ret = point;
                        Global.Canvas.AttachPointPosition = point.Point;
                        return true;
                    }
                    return false;
                });
                return ret;
            }

            /// <summary>
            /// Guards Polygons and CurrentPolygon; where both locks are needed it is taken before
            /// lockPoints.
            /// </summary>
            readonly private object lockPolygons = new();

            public PolygonCollection(PolygonView parent)
            {
                Parent = parent;
                // Creates the attach-point collection that PointsAdd and PointsRemove write to.
                AttachPoints = new AttachPointCollection(parent);
            }

            /// <summary>
            /// Leaves Parent and AttachPoints null; PointsAdd and PointsRemove dereference
            /// AttachPoints, so it must be assigned before they are called.
            /// </summary>
            public PolygonCollection()
            {

            }

            public void Add(PolygonInfo polygon)
            {
                lock (lockPolygons)
                {
                    // A segment already in the list is ignored.
                    if (!Polygons.Contains(polygon))
                    {
                        Polygons.Add(polygon);
                    }
                }
            }


            /// <summary>
            /// Besides removing the segment, drops every handler whose Paths include its clip,
            /// which includes a handler shared with a neighbouring segment, and clears
            /// CurrentPolygon if it was this segment.
            /// </summary>
            public void Remove(PolygonInfo polygon)
            {
                lock (lockPolygons)
                {
                    if (Polygons.Contains(polygon))
                    {
                        Polygons.Remove(polygon);
                    }

                    lock (lockPoints)
                    {
                        var list = Points.Where(x => x.Paths.Contains(polygon.Path)).ToList();
                        foreach (var ph in list)
                        {
                            Points.Remove(ph);
                        }
                    }

                    if (polygon == CurrentPolygon)
                        CurrentPolygon = null;
                }
            }

            public void PointsAdd(PointHandler ph)
            {
                // Points stays free of duplicates, but a new OnPath AttachPoint recording ph's
                // position at this moment is added on every call.
                lock (lockPoints)
                {
                    if (!Points.Contains(ph))
                        Points.Add(ph);
                    AttachPoints.Add(new AttachPoint() { PointHandler = ph, Position = ph.Point, Type = AttachPointTypeEnum.OnPath });
                }
            }
            public void PointsRemove(PointHandler ph)
            {
                // Removes ph from both Points and AttachPoints.
                lock (lockPoints)
                {
                    if (Points.Contains(ph))
                        Points.Remove(ph);

                    AttachPoints.Remove(ph);
                }
            }

            public void PointsForeach(Func<PointHandler, bool> action, IPathClip path = null)
            {
                // Visits handlers in insertion order until action returns true; when path is
                // given, handlers whose PathsContains reports that path are skipped. action runs
                // while lockPoints is held.
                lock (lockPoints)
                {
                    foreach (var ph in Points)
                    {
                        if (path != null)
                        {
                            if (ph.PathsContains(path))
                            {
                                continue;
                            }
                        }

                        if (action.Invoke(ph))
                        {
                            break;
                        }
                    }
                }
            }

            public void Clear()
            {
                // Empties segments, CurrentPolygon and Points; AttachPoints is left as it is.
                lock (lockPolygons)
                {
                    Polygons.Clear();
                    CurrentPolygon = null;

                    lock (lockPoints)
                    {
                        Points.Clear();
                    }
                }
            }

            public void Foreach(Action<PolygonInfo> action)
            {
                // Callbacks run while lockPolygons is held.
                lock (lockPolygons)
                {
                    foreach (PolygonInfo polygon in Polygons)
                    {
                        action.Invoke(polygon);
                    }
                }
            }

            public void Foreach(Func<PolygonInfo, bool> action)
            {
                lock (lockPolygons)
                {
                    foreach (PolygonInfo polygon in Polygons)
                    {
                        // Stops at the first segment for which action returns true.
                        if (action.Invoke(polygon))
                        {
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// 倒序遍历
            /// </summary>
            public void ForeachInvert(Func<PolygonInfo, bool> action)
            {
                lock (lockPolygons)
                {
                    if (Polygons.Count == 0) return;
                    for (int i = Polygons.Count - 1; i >= 0; i--)
                    {
                        PolygonInfo polygon = Polygons[i];

                        // Returning true from action stops the backward walk.
                        if (action.Invoke(polygon))
                        {
                            break;
                        }
                    }
                }
            }

            public System.Windows.Rect GetBound()
            {
                // Returns an empty rect at the origin when there are no segments.
                if (Polygons.Count == 0)
                    return new System.Windows.Rect(0, 0, 0, 0);

                List<System.Windows.Rect> rects = new List<System.Windows.Rect>();
                lock (lockPolygons)
                {
                    foreach (PolygonInfo polygon in Polygons)
                    {
                        if (polygon.Path == null)
                        {
                            continue;
                        }
                        // Calling CalcBound on each clip refreshes stale bounds first, and for
                        // arcs also recomputes length and shape; clips without a Path, such as
                        // Move or Close, are skipped.
                        polygon.Path.CalcBound();
                        rects.Add(polygon.Path.Bound);
                    }
                }
                return GeometryHelper.CombineRect(rects);
            }

            /// <summary>
            /// Like GetBound but uses each clip's BoundCache without recalculating.
            /// </summary>
            public System.Windows.Rect GetBoundCache()
            {
                if (Polygons.Count == 0)
                    return new System.Windows.Rect(0, 0, 0, 0);

                List<System.Windows.Rect> rects = new List<System.Windows.Rect>();
                lock (lockPolygons)
                {
                    foreach (PolygonInfo polygon in Polygons)
                    {
                        if (polygon.Path == null)
                        {
                            continue;
                        }
                        rects.Add(polygon.Path.BoundCache);
                        if (!double.IsNaN(polygon.Path.PrevBound.Width))//路线主体件边界扩宽，在导入缩放过程中由于丢失前置对象会造成报错
                            rects.Add(polygon.Path.PrevBound);
                    }
                }
                return GeometryHelper.CombineRect(rects);
            }

            /// <summary>
            /// Concatenates each clip's polyline in segment order; points are appended exactly as
            /// each clip returns them, with no merging of shared endpoints.
            /// </summary>
            public List<System.Windows.Point> GetPath()
            {
                if (Polygons.Count == 0)
                    return new List<System.Windows.Point>();

                List<System.Windows.Point> list = new List<System.Windows.Point>();
                lock (lockPolygons)
                {
                    foreach (PolygonInfo polygon in Polygons)
                    {
                        if (polygon.Path == null)
                        {
                            continue;
                        }
                        list.AddRange(polygon.Path.GetPath());
                    }
                }
                return list;
            }

            /// <summary>
            /// Starts a new segment at p, makes it CurrentPolygon and appends it; type must be
            /// Line, Cubic or Arc, because the other types have no Path for Create to call.
            /// </summary>
            public void Create(System.Windows.Point p, PolygonInfo.VerbTypeEnum type)
            {
                CurrentPolygon = new PolygonInfo(type, Parent);
                CurrentPolygon.Create(p, true);
                Polygons.Add(CurrentPolygon);
            }
        }
    }
}
