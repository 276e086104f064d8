/*
 * Defines the editable segments of a polygon view and the shared point handles that join them.
 * Line, cubic Bézier and arc clips each hold PointHandler objects for their points. Calling
 * SetPoint on a handler flags every clip listed in that handler's Paths. The next CalcBound or
 * GetPath on such a clip then rebuilds its cached bound, sampled points, length and PathShape. For
 * line and cubic clips, Create places the handlers, Drawing follows the pointer, and NextStep
 * commits points until the clip reports that it is finished. Route methods take a ratio range
 * along a clip and return an SKPath, a drawing or a bounding rectangle for that part, locating
 * points with GetPosAndTangent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Net;
using System.IO;
using System.ComponentModel.Design;
using System.CodeDom.Compiler;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using System.Geometry;
using BradeZo.View.Widgets;
using BradeZo.Model;
using BradeZo.Items;
using static BradeZo.View.Widgets.RouteLine;
using BradeZo.Viewer.View.Controls;
using BradeZo.Modules.Algorithm;
using System.IO.Ports;
using Modbus.Device;
using System.Net.Sockets;
using System.Xml.Linq;
using System.Linq.Expressions;
using BradeZo.Model.Interface;
using SkiaSharp.Views.WPF;
using SkiaSharp;
using System.Configuration.Internal;
using Bezier = System.Geometry.Bezier;

namespace BradeZo.Viewer.View.Controls
{
    public partial class PolygonView : PathViewBase, IPath, BradeZo.Model.Interface.IAgvOn, ISDrawing, INotifyPropertyChanged, ISystemObj, ISelectionDrawing, IHandlerOwner, BradeZo.Model.IRenderThing, BradeZo.Model.Interface.ICanGetViewPosition, BradeZo.Modules.Property.ReparseObject, BradeZo.Model.IGPropertyShowInMapOwner, BradeZo.Model.ISimpleSerialize, IMapUnit, BradeZo.Items.RestrictionType.ICanRestrictionDevive, BradeZo.Modules.Property.IGlobalPropertyOwner
    {
        #region PathShape
        public partial class PathClip : IPathClip
        {
            /// <summary>
            /// Neighbour clips are looked up in the parent's polygon collection. The result is null
            /// when Info or Parent is missing, or when the helper finds no neighbour or that
            /// neighbour has no Path.
            /// </summary>
            public IPathClip Next => Info == null || Parent == null ? null : PolygonCollectionHelper.Next(Info, Parent?.Polygons)?.Path;
            public IPathClip Prev => Info == null || Parent == null ? null : PolygonCollectionHelper.Prev(Info, Parent?.Polygons)?.Path;

            /// <summary>
            /// Length in model units, set by each subclass's CalcBound. The distance overload of
            /// GetPosAndTangent divides by it.
            /// </summary>
            public double PathLength { get; set; } = 0;

            /// <summary>
            /// Set by PointHandler.SetPoint and cleared by CalcBound. It controls whether the
            /// cached bound and centre are rebuilt.
            /// </summary>
            public bool NeedRefresh { get; set; } = false;

            /// <summary>
            /// The matching flag for GetPath: SetPoint sets it and GetPath clears it when it
            /// rebuilds PathCache.
            /// </summary>
            public bool NeedRefreshPath { get; set; } = false;
            /// <summary>
            /// Starts with NaN width and height until a CalcBound assigns the computed bound.
            /// </summary>
            public Rect BoundCache { get; set; } = new Rect(0, 0, double.NaN, double.NaN);
            public List<Point> PathCache { get; set; } = new List<Point>();
            /// <summary>
            /// A new clip starts in drawing mode, so CalcBound and GetPath recompute on every call
            /// until NextStep sets this to false.
            /// </summary>
            public bool IsDrawing { get; set; } = true;
            public Rect PrevBound { get; set; } = new Rect(0, 0, double.NaN, double.NaN);

            Rect bound = new Rect(0, 0, double.NaN, double.NaN);
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            Point pwr = new Point(), pws = new Point();

            /// <summary>
            /// Counts the clicks of a multi-click creation. CubicClip uses it to decide which
            /// handler the pointer moves.
            /// </summary>
            public int DrawStep { get; set; } = 0;

            /// <summary>
            /// Converts an absolute distance into a ratio of PathLength. For example, distance 30
            /// on a clip of length 120 gives 0.25, which is cast to float and passed to the ratio
            /// overload.
            /// </summary>
            public bool GetPosAndTangent(Point startPoint, double distance, out Point pos, out double tangent)
            {
                pos = new Point(); tangent = 0;
                var rate = (float)(distance / PathLength);
                return GetPosAndTangent(startPoint, rate, out pos, out tangent);
            }


            /// <summary>
            /// Returns the point and the direction angle, in radians, at ratio t along PathShape,
            /// measured from whichever end startPoint names.
            /// </summary>
            public bool GetPosAndTangent(Point startPoint, float t, out Point pos, out double tangent)
            {
                pos = new Point(); tangent = 0;
                bool reverse = false;
                // If startPoint lies at the clip's end, within a tolerance of 5, the walk runs
                // backwards. The ratio is mirrored, so 0.25 from the end becomes 0.75 on the
                // shape.
                if (Modules.Algorithm.GeometryHelper.PointEquals(startPoint, EndPoint.Point, 5))
                {
                    t = 1 - t;
                    reverse = true;
                }
                // PathShape must already be built by CalcBound. Otherwise these calls have no
                // geometry to evaluate.
                pos = PathShape.Position(t).ToPoint();
                var vec = PathShape.Tangent(t);
                // When walking backwards the tangent is turned by π so it points the other way. A
                // tangent vector (1,0) gives 0 going forwards and π going backwards.
                tangent = reverse ? Math.Atan2(vec.Y, vec.X) + Math.PI : Math.Atan2(vec.Y, vec.X);
                return true;
            }
        }
        /// <summary>
        /// A movable point that several clips can share. Paths lists the clips that depend on it,
        /// so moving the point can mark all of them for recalculation.
        /// </summary>
        public class PointHandler
        {
            /// <summary>
            /// LineClip pairs P1 and P2 with each other. CubicClip pairs C1 with P1 and C2 with P2.
            /// </summary>
            public PointHandler NormalizePair { get; set; }
            public PolygonView Parent { get; set; }
            /// <summary>
            /// Adds and removes take lockPaths and skip duplicates or absent entries, so a clip is
            /// listed at most once.
            /// </summary>
            public void PathsAdd(PathClip path)
            {
                lock (lockPaths)
                {
                    if (!Paths.Contains(path))
                        Paths.Add(path);
                }
            }
            public void PathsRemove(PathClip path)
            {
                lock (lockPaths)
                {
                    if (Paths.Contains(path))
                        Paths.Remove(path);
                }
            }
            /// <summary>
            /// The action runs while the lock is held. An action that adds or removes clips on this
            /// same handler would change the list during enumeration, and List throws on that.
            /// </summary>
            public void Foreach(Action<PathClip> action)
            {
                lock (lockPaths)
                {
                    foreach (var path in Paths)
                    {
                        action(path);
                    }
                }
            }
            /// <summary>
            /// Takes the interface type, so callers can test membership without casting to
            /// PathClip.
            /// </summary>
            public bool PathsContains(IPathClip path)
            {
                lock (lockPaths)
                {
                    return Paths.Contains(path);
                }
            }

            public List<PathClip> Paths { get; set; } = new List<PathClip>();
            private readonly object lockPaths = new object();
            public Point Point { get; set; }
            public Handler Handler { get; set; }
            /// <summary>
            /// Moves the point and propagates the move to everything that depends on it.
            /// </summary>
            public void SetPoint(Point p)
            {
                // Both dirty flags are set on every dependent clip first, so their next CalcBound
                // and GetPath rebuild from the new position.
                lock (lockPaths)
                {
                    foreach (var path in Paths)
                    {
                        path.NeedRefresh = true;
                        path.NeedRefreshPath = true;
                    }
                }

                // The visual handle keeps its former position in PrevPosition before taking the
                // new one.
                Point = p;
                if (this.Handler != null)
                {
                    this.Handler.PrevPosition = this.Handler.Position;
                    this.Handler.Position = p;
                }
                // When the handle belongs to a polygon view, the attach point registered for this
                // handler is moved too. A null entry is skipped.
                if (this.Handler?.Parent is PolygonView polygonView)
                {
                    var attachPoint = polygonView.Polygons.AttachPoints[this];
                    if (attachPoint is not null) attachPoint.Position = p;
                }
            }
        }
        /// <summary>
        /// A straight segment from P1 to P2, created in one step after the first click.
        /// </summary>
        public class LineClip : PathClip
        {
            /// <summary>
            /// A new list is returned on each call, holding the two handler objects rather than
            /// their coordinates.
            /// </summary>
            public override object KeyInfo => new List<object>() { P1, P2 };

            /// <summary>
            /// The two endpoints are each other's normalize pair. They are also the clip's start
            /// and end.
            /// </summary>
            public LineClip(PolygonView parent, PolygonInfo info)
            {
                this.Info = info;
                Parent = parent;
                P1 = new PointHandler() { Parent = Parent };
                P2 = new PointHandler() { Parent = Parent };
                P1.NormalizePair = P2;
                P2.NormalizePair = P1;
                StartPoint = P1;
                EndPoint = P2;
            }

            public double RadianOriginP1 { get; set; }
            public double RadianOriginP2 { get; set; }

            public double DisP1 { get; set; }
            public double DisP2 { get; set; }

            public PointHandler P1 { get; set; }
            public PointHandler P2 { get; set; }

            /// <summary>
            /// A straight line has one direction, so the start and end angles are the same P1-to-P2
            /// angle.
            /// </summary>
            public override double StartPointRadian => GeometryHelper.Radian(P1.Point, P2.Point, 0d);

            public override double EndPointRadian => GeometryHelper.Radian(P1.Point, P2.Point, 0d);

            /// <summary>
            /// A ratio1 of 1 means the route begins at the clip's end, so no path is returned.
            /// Otherwise the path is a straight piece from the point at ratio1 to the point at
            /// ratio2, both measured from StartPoint.
            /// </summary>
            public override SKPath? GetRoutePath(RouteLineInfo info, InFromEnum inFrom, double ratio1, double ratio2) { if (ratio1 == 1) return null; GetPosAndTangent(StartPoint.Point, (float)ratio1, out var p1, out var a); GetPosAndTangent(StartPoint.Point, (float)ratio2, out var p2, out var b); var inPoint = p1; var outPoint = p2; SKPath route = new(); route.MoveTo(inPoint.ToSKPoint()); route.LineTo(outPoint.ToSKPoint()); return route; }

            /// <summary>
            /// Draws the same straight piece with the route's stroke. It returns the rectangle
            /// spanned by the two points in model coordinates, or an empty rectangle when ratio1 is
            /// 1.
            /// </summary>
            public override Rect DrawRoute(SKCanvas canvas, RouteLineInfo info, InFromEnum inFrom, double ratio1, double ratio2) { if (ratio1 == 1) return new Rect(0, 0, 0, 0); GetPosAndTangent(StartPoint.Point, (float)ratio1, out var p1, out var a); GetPosAndTangent(StartPoint.Point, (float)ratio2, out var p2, out var b); var inPoint = p1; var outPoint = p2; DrawingAsset.DrawLine(canvas, DrawingAsset.ConvertPoint(inPoint, false), DrawingAsset.ConvertPoint(outPoint, false), DrawingAsset.ConvertWithScale(info.StrokeWidth), info.Stroke.ToSKColor()); return new Rect(inPoint, outPoint); }

            /// <summary>
            /// Hands the two piece endpoints to the callback, which must not be null, and returns
            /// their spanning rectangle. Returns an empty rectangle without calling back when
            /// ratio1 is 1.
            /// </summary>
            public override Rect GetRouteBound(InFromEnum inFrom, double ratio1, double ratio2, Action<Object[]> Func) { if (ratio1 == 1) return new Rect(0, 0, 0, 0); GetPosAndTangent(StartPoint.Point, (float)ratio1, out var p1, out var a); GetPosAndTangent(StartPoint.Point, (float)ratio2, out var p2, out var b); var inPoint = p1; var outPoint = p2; Func.Invoke(new object[] { inPoint, outPoint }); return new Rect(inPoint, outPoint); }

            public override void Draw(SKCanvas canvas, DrawingFromEnum from)
            {
                #region Draw Line

                // The bound is refreshed from the endpoints on every draw, whatever the dirty
                // flags say.
                Bound = GeometryHelper.Rect(P1.Point, P2.Point);
                var p1 = DrawingAsset.ConvertPoint(P1);
                var p2 = DrawingAsset.ConvertPoint(P2);
                DrawingAsset.DrawLine(canvas, p1, p2, DrawingAsset.ConvertWithScale(Parent.GetStrokeWidth()), Parent.GetStrokeColor());

                base.Draw(canvas, from);
                #endregion
            }
            /// <summary>
            /// The bound and centre are cached behind the dirty flag. Length, endpoints and
            /// PathShape are rebuilt on every call.
            /// </summary>
            public override void CalcBound()
            {
                if (NeedRefresh || IsDrawing)
                {
                    NeedRefresh = false;
                    PathCenter = GeometryHelper.Center(P1.Point, P2.Point);
                    Bound = GeometryHelper.Rect(P1.Point, P2.Point);
                    BoundCache = Bound;
                }

                StartPoint = P1;
                EndPoint = P2;
                // PathShape is replaced here, so GetPosAndTangent and the route methods see the
                // current endpoints after any CalcBound.
                PathLength = GeometryHelper.CalcLineLength(P1.Point, P2.Point);
                PathShape = new System.Geometry.Line(P1.Point.ToVector(), P2.Point.ToVector());
                base.CalcBound();
            }

            /// <summary>
            /// Only P1 is fixed at the click. P2 follows the pointer in Drawing.
            /// </summary>
            public override void Create(Point p)
            {
                P1.SetPoint(p);
                base.Create(p);
            }

            /// <summary>
            /// True while Alt is held. Holding Alt turns off the direction snap below.
            /// </summary>
            bool Ortogonal => (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;

            /// <summary>
            /// Moves P2 under the pointer. If the new direction is within π/18 (10°) of the
            /// previous clip's end direction, the pointer is first pulled onto that direction at
            /// the same distance d from P1, giving a smooth join.
            /// </summary>
            public override void Drawing(Point p)
            {
                var prevInfo = PolygonCollectionHelper.Prev(Info, Parent.Polygons);
                if (prevInfo != null && prevInfo.Path != null)
                {
                    var startRadian = prevInfo.Path.EndPointRadian;
                    var rad = GeometryHelper.Radian(P1.Point, p);
                    var d = GeometryHelper.Dist(P1.Point, p);
                    // Example: the previous clip ends at angle 0 and the pointer lies at 0.1 rad,
                    // about 5.7°. That is under 10°, so p is replaced by PointOnCircle(P1, d, 0).
                    if (GeometryHelper.StdDiff(rad, startRadian) < Math.PI / 18)
                    {
                        if (!Ortogonal)
                            p = GeometryHelper.PointOnCircle(P1.Point, d, startRadian);
                    }
                }

                // The final position passes through DrawingAsset.NormalizeRadian relative to P1
                // before it is stored.
                P2.SetPoint(DrawingAsset.NormalizeRadian(P1.Point, p));
                base.Drawing(p);
            }
            /// <summary>
            /// Applies the same snap as Drawing and commits P2. It returns true at once, because a
            /// line needs only its second click. endPoint gives the committed P2 position to the
            /// caller.
            /// </summary>
            public override bool NextStep(Point p, out Point endPoint)
            {

                var prevInfo = PolygonCollectionHelper.Prev(Info, Parent.Polygons);
                if (prevInfo != null && prevInfo.Path != null)
                {
                    var startRadian = prevInfo.Path.EndPointRadian;
                    var rad = GeometryHelper.Radian(P1.Point, p);
                    var d = GeometryHelper.Dist(P1.Point, p);
                    if (GeometryHelper.StdDiff(rad, startRadian) < Math.PI / 18)
                    {
                        if (!Ortogonal)
                            p = GeometryHelper.PointOnCircle(P1.Point, d, startRadian);
                    }
                }

                P2.SetPoint(DrawingAsset.NormalizeRadian(P1.Point, p));
                // Leaving drawing mode makes CalcBound and GetPath rely on the dirty flags from
                // now on.
                IsDrawing = false;
                endPoint = EndPoint.Point;
                return true;
            }

            /// <summary>
            /// The path of a line is just its two endpoints, cached until a handler moves.
            /// </summary>
            public override List<Point> GetPath()
            {
                if (NeedRefreshPath || IsDrawing)
                {
                    NeedRefreshPath = false;
                    PathCache = new List<Point>() { P1.Point, P2.Point };
                }
                return PathCache;
            }
        }
        /// <summary>
        /// A cubic Bézier from P1 to P2 with control points C1 and C2, built over three clicks
        /// after Create.
        /// </summary>
        public class CubicClip : PathClip
        {
            public override object KeyInfo => new List<object>() { P1, P2, C1, C2 };
            /// <summary>
            /// Holds the flattened curve. It is refreshed in the delayed action inside CalcBound,
            /// not at once.
            /// </summary>
            public BeizerFlatten BeizerFlatten { get; set; } = new BeizerFlatten();

            /// <summary>
            /// Used by CalcBound to defer the costly length and flattening work.
            /// </summary>
            DelayTask delayTask = new DelayTask(100, true);

            /// <summary>
            /// The controls are paired one way: C1 to P1 and C2 to P2. The guide line names P1C1
            /// and P2C2 must match the indexer lookups in CalcBound.
            /// </summary>
            public CubicClip(PolygonView parent, PolygonInfo info)
            {
                this.Info = info;
                Parent = parent;
                P1 = new PointHandler() { Parent = Parent };
                P2 = new PointHandler() { Parent = Parent };
                C1 = new PointHandler() { Parent = Parent };
                C2 = new PointHandler() { Parent = Parent };

                P1.NormalizePair = P2;
                P2.NormalizePair = P1;
                C1.NormalizePair = P1;
                C2.NormalizePair = P2;
                GuideLines = new(Parent);
                GuideLines.Add(new GuideLine() { Name = "P1C1" });
                GuideLines.Add(new GuideLine() { Name = "P2C2" });

                StartPoint = P1;
                EndPoint = P2;
            }
            public GuideLineCollection GuideLines { get; set; }
            public double RadianOriginP1 { get; set; }
            public double RadianOriginP2 { get; set; }
            public double RadianOriginC1 { get; set; }
            public double RadianOriginC2 { get; set; }

            public double DisP1 { get; set; }
            public double DisP2 { get; set; }
            public double DisC1 { get; set; }
            public double DisC2 { get; set; }

            public PointHandler P1 { get; set; }
            public PointHandler P2 { get; set; }
            public PointHandler C1 { get; set; }
            public PointHandler C2 { get; set; }

            /// <summary>
            /// A cubic leaves P1 heading towards C1 and reaches P2 coming from C2. These angles are
            /// the curve's end tangent directions.
            /// </summary>
            public override double StartPointRadian => GeometryHelper.Radian(P1.Point, C1.Point, 0d);

            public override double EndPointRadian => GeometryHelper.Radian(C2.Point, P2.Point, 0d);

            /// <summary>
            /// Split takes the sub-curve between ratio1 and ratio2. When inFrom is not Start, the
            /// four points are taken in reverse, so the path runs from the ratio2 end back to the
            /// ratio1 end with the controls swapped. A ratio1 of 1 returns null. PathShape must be
            /// the Bezier built by CalcBound.
            /// </summary>
            public override SKPath? GetRoutePath(RouteLineInfo info, InFromEnum inFrom, double ratio1, double ratio2) { if (ratio1 == 1) return null; var bezier = (PathShape as Bezier).Split((float)ratio1, (float)ratio2); var stnPoint = inFrom == InFromEnum.Start ? bezier.Points[0].ToPoint() : bezier.Points[3].ToPoint(); var endPoint = inFrom == InFromEnum.Start ? bezier.Points[3].ToPoint() : bezier.Points[0].ToPoint(); var c1Point = inFrom == InFromEnum.Start ? bezier.Points[1].ToPoint() : bezier.Points[2].ToPoint(); var c2Point = inFrom == InFromEnum.Start ? bezier.Points[2].ToPoint() : bezier.Points[1].ToPoint(); SKPath route = new(); route.MoveTo(stnPoint.ToSKPoint()); route.CubicTo(c1Point.ToSKPoint(), c2Point.ToSKPoint(), endPoint.ToSKPoint()); return route; }

            /// <summary>
            /// Draws the same sub-curve, ordered by inFrom, with the route's stroke. It returns the
            /// sub-curve's own bounding box from Split.
            /// </summary>
            public override Rect DrawRoute(SKCanvas canvas, RouteLineInfo info, InFromEnum inFrom, double ratio1, double ratio2) { var bezier = (PathShape as Bezier).Split((float)ratio1, (float)ratio2); var stnPoint = inFrom == InFromEnum.Start ? DrawingAsset.ConvertPoint(bezier.Points[0].ToPoint(), false) : DrawingAsset.ConvertPoint(bezier.Points[3].ToPoint(), false); var endPoint = inFrom == InFromEnum.Start ? DrawingAsset.ConvertPoint(bezier.Points[3].ToPoint(), false) : DrawingAsset.ConvertPoint(bezier.Points[0].ToPoint(), false); var c1Point = inFrom == InFromEnum.Start ? DrawingAsset.ConvertPoint(bezier.Points[1].ToPoint(), false) : DrawingAsset.ConvertPoint(bezier.Points[2].ToPoint(), false); var c2Point = inFrom == InFromEnum.Start ? DrawingAsset.ConvertPoint(bezier.Points[2].ToPoint(), false) : DrawingAsset.ConvertPoint(bezier.Points[1].ToPoint(), false); DrawingAsset.DrawBezier(canvas, stnPoint, endPoint, c1Point, c2Point, DrawingAsset.ConvertWithScale(info.StrokeWidth), info.Stroke.ToSKColor()); return new Rect(bezier.BoundingBox.Min.ToPoint(), bezier.BoundingBox.Max.ToPoint()); }

            /// <summary>
            /// Passes start, end and both controls, in inFrom order, to the callback. It returns
            /// the split sub-curve's bounding box.
            /// </summary>
            public override Rect GetRouteBound(InFromEnum inFrom, double ratio1, double ratio2, Action<Object[]> Func) { var bezier = (PathShape as Bezier).Split((float)ratio1, (float)ratio2); var stnPoint = inFrom == InFromEnum.Start ? bezier.Points[0].ToPoint() : bezier.Points[3].ToPoint(); var endPoint = inFrom == InFromEnum.Start ? bezier.Points[3].ToPoint() : bezier.Points[0].ToPoint(); var c1Point = inFrom == InFromEnum.Start ? bezier.Points[1].ToPoint() : bezier.Points[2].ToPoint(); var c2Point = inFrom == InFromEnum.Start ? bezier.Points[2].ToPoint() : bezier.Points[1].ToPoint(); Func.Invoke(new object[] { stnPoint, endPoint, c1Point, c2Point }); return new Rect(bezier.BoundingBox.Min.ToPoint(), bezier.BoundingBox.Max.ToPoint()); }

            public override void Draw(SKCanvas canvas, DrawingFromEnum from)
            {
                var p1 = DrawingAsset.ConvertPoint(P1);
                var p2 = DrawingAsset.ConvertPoint(P2);
                var c1 = DrawingAsset.ConvertPoint(C1);
                var c2 = DrawingAsset.ConvertPoint(C2);
                #region Draw Guideline
                // Guide lines from each endpoint to its control are drawn only while the parent is
                // being drawn or is selected. They are drawn before the curve, so the curve paints
                // over them.
                if (Parent.IsDrawing || Parent.IsSelectted)
                {
                    GuideLines.Foreach((guideLine) =>
                    {
                        DrawingAsset.DrawGuideLine(guideLine, canvas);
                        return false;
                    });
                }
                #endregion
                #region Draw Bezier
                // Note the argument order the helper expects: start, end, then the two controls.
                DrawingAsset.DrawBezier(canvas, p1, p2, c1, c2, DrawingAsset.ConvertWithScale(Parent.GetStrokeWidth()), Parent.GetStrokeColor());
                #endregion
                base.Draw(canvas, from);
            }
            /// <summary>
            /// When dirty or still drawing, samples the curve to rebuild the bound, centre and
            /// guide lines. Length and PathShape are refreshed on every call.
            /// </summary>
            public override void CalcBound()
            {
                if (NeedRefresh || IsDrawing)
                {
                    NeedRefresh = false;

                    // Both endpoints are added outside the sampling loop, so they are in the list
                    // however the stepped t values land.
                    List<Point> extrme = new List<Point>();
                    extrme.Add(P1.Point);
                    // Evaluates the Bernstein form of the cubic at t = 0, 0.05, 0.10 and so on.
                    // With P1=(0,0), C1=(0,100), C2=(100,100) and P2=(100,0), t=0.5 gives
                    // x=0.375·100+0.125·100=50 and y=0.375·100+0.375·100=75.
                    for (double t = 0; t <= 1; t += 0.05)
                    {
                        double x = (Math.Pow(1.0 - t, 3) * P1.Point.X + 3.0 * t * Math.Pow(1.0 - t, 2.0) * C1.Point.X + 3.0 * t * t * (1.0 - t) * C2.Point.X + t * t * t * P2.Point.X);
                        double y = (Math.Pow(1.0 - t, 3) * P1.Point.Y + 3.0 * t * Math.Pow(1.0 - t, 2.0) * C1.Point.Y + 3.0 * t * t * (1.0 - t) * C2.Point.Y + t * t * t * P2.Point.Y);
                        Point p = new Point(x, y);
                        extrme.Add(p);
                    }
                    extrme.Add(P2.Point);
                    GuideLines["P1C1"].P1 = P1.Point;
                    GuideLines["P1C1"].P2 = C1.Point;
                    GuideLines["P2C2"].P1 = P2.Point;
                    GuideLines["P2C2"].P2 = C2.Point;

                    // The control points are added to the samples, so the bound also encloses the
                    // control handles. In the example above it reaches y=100, even though the
                    // curve peaks at 75.
                    var pts = new List<Point>();
                    pts.AddRange(extrme);
                    pts.Add(C1.Point);
                    pts.Add(C2.Point);
                    Bound = GeometryHelper.CalcBoundEx(pts);
                    BoundCache = Bound;
                    PathCenter = GeometryHelper.GetCenter(Bound);
                }
                StartPoint = P1;
                EndPoint = P2;
                // The length is computed at once so callers have a current value. The delayed
                // action repeats it with the handler positions current at the time it runs, and
                // then flattens the curve with that length.
                PathLength = GeometryHelper.CalcBezierLength(P1.Point, C1.Point, C2.Point, P2.Point);
                delayTask.Action(() =>
                {
                    PathLength = GeometryHelper.CalcBezierLength(P1.Point, C1.Point, C2.Point, P2.Point);
                    BeizerFlatten.Flatten(P1.Point, C1.Point, C2.Point, P2.Point, PathLength);
                });

                // Rebuilt every call, so route splits and GetPosAndTangent always use the current
                // four points.
                PathShape = new Bezier(P1.Point.ToVector(), C1.Point.ToVector(), C2.Point.ToVector(), P2.Point.ToVector());

                base.CalcBound();
            }
            /// <summary>
            /// All four handlers start at the click point, and DrawStep moves from 0 to 1.
            /// </summary>
            public override void Create(Point p)
            {
                P1.SetPoint(p);
                P2.SetPoint(p);
                C1.SetPoint(p);
                C2.SetPoint(p);
                DrawStep++;
                base.Create(p);
            }
            /// <summary>
            /// DrawStep 1 moves P2 under the pointer. Step 2 moves C1 from P1, with the same 10°
            /// snap to the previous clip's end direction used by LineClip, unless Alt is held. Step
            /// 3 moves C2 relative to P2.
            /// </summary>
            public override void Drawing(Point p)
            {
                if (DrawStep == 1)
                {
                    P2.SetPoint(DrawingAsset.NormalizeRadian(P1.Point, p));
                }
                else if (DrawStep == 2)
                {
                    var prevInfo = PolygonCollectionHelper.Prev(Info, Parent.Polygons);
                    if (prevInfo != null && prevInfo.Path != null)
                    {
                        var startRadian = prevInfo.Path.EndPointRadian;
                        var rad = GeometryHelper.Radian(P1.Point, p);
                        var d = GeometryHelper.Dist(P1.Point, p);
                        if (GeometryHelper.StdDiff(rad, startRadian) < Math.PI / 18)
                        {
                            if (!Ortogonal)
                                p = GeometryHelper.PointOnCircle(P1.Point, d, startRadian);
                        }
                    }
                    C1.SetPoint(DrawingAsset.NormalizeRadian(P1.Point, p));
                }
                else if (DrawStep == 3)
                {
                    C2.SetPoint(DrawingAsset.NormalizeRadian(P2.Point, p));
                }

                base.Drawing(p);


            }

            bool Ortogonal => (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
            /// <summary>
            /// Each click advances DrawStep. After Create (step 1), the clicks give 2 and 3, which
            /// return false, and then 4. At step 4, C2 is committed, drawing ends, endPoint gets P2
            /// and the method returns true. Until then endPoint is the default point.
            /// </summary>
            public override bool NextStep(Point p, out Point endPoint)
            {

                endPoint = new Point();

                DrawStep++;
                if (DrawStep == 4)
                {
                    C2.SetPoint(DrawingAsset.NormalizeRadian(P2.Point, p));
                    IsDrawing = false;
                    endPoint = EndPoint.Point;
                    return true;
                }
                return false;

            }

            /// <summary>
            /// Uses the same 0.05-step sampling as CalcBound, cached in PathCache until a handler
            /// moves. Outside drawing mode, a clean cache is returned unchanged.
            /// </summary>
            public override List<Point> GetPath()
            {
                List<Point> extrme = new List<Point>();
                if (NeedRefreshPath || IsDrawing)
                {
                    NeedRefreshPath = false;

                    extrme.Add(P1.Point);
                    for (double t = 0; t <= 1; t += 0.05)
                    {
                        double x = (Math.Pow(1.0 - t, 3) * P1.Point.X + 3.0 * t * Math.Pow(1.0 - t, 2.0) * C1.Point.X + 3.0 * t * t * (1.0 - t) * C2.Point.X + t * t * t * P2.Point.X);
                        double y = (Math.Pow(1.0 - t, 3) * P1.Point.Y + 3.0 * t * Math.Pow(1.0 - t, 2.0) * C1.Point.Y + 3.0 * t * t * (1.0 - t) * C2.Point.Y + t * t * t * P2.Point.Y);
                        Point p = new Point(x, y);
                        extrme.Add(p);
                    }
                    extrme.Add(P2.Point);
                    PathCache = extrme;
                }
                return PathCache;
            }


        }
        public partial class ArcClip : PathClip
        {
            /// <summary>
            /// Unlike the other clips, this key holds the Radius and Center values alongside the
            /// two endpoint handlers.
            /// </summary>
            public override object KeyInfo => new List<object>() { P1, P2, Radius, Center };

            /// <summary>
            /// P1 and P2 are paired as start and end. RadiusP gets a parent but no normalize pair.
            /// </summary>
            public ArcClip(PolygonView parent, PolygonInfo info)
            {
                this.Info = info;
                Parent = parent;
                P1 = new PointHandler() { Parent = Parent };
                P2 = new PointHandler() { Parent = Parent };
                RadiusP = new PointHandler() { Parent = Parent };
                P1.NormalizePair = P2;
                P2.NormalizePair = P1;
                StartPoint = P1;
                EndPoint = P2;
            }
            public double RadianOriginP1 { get; set; }
            public double RadianOriginP2 { get; set; }
            public double RadianOriginRadiusP { get; set; }
            public double RadianOriginCenter { get; set; }

            public double DisP1 { get; set; }
            public double DisP2 { get; set; }
            public double DisRadiusP { get; set; }
            public double DisCenter { get; set; }
            public PointHandler P1 { get; set; }
            public PointHandler P2 { get; set; }
            public PointHandler RadiusP { get; set; }
            public double Radius { get; set; }
            public Point Center { get; set; }
            public Point RadiusPoint { get; set; }

            /// <summary>
            /// Chooses which way the arc runs between the endpoints. It flips which endpoint
            /// defines each end angle and turns that angle by π.
            /// </summary>
            public bool ArcOtherSide { get; set; } = false;

            private bool wrapP1P2 = true;

            /// <summary>
            /// The tangent at a point on a circle is perpendicular to its radius, so π/2 is added
            /// to the centre-to-point angle. For example, if Radian gives 0 for Center to the start
            /// point, the start direction is π/2.
            /// </summary>
            public override double StartPointRadian
            {
                get
                {
                    // On the other side, the start direction comes from the end point's radius
                    // angle, turned by a further π so it points the opposite way.
                    if (!ArcOtherSide)
                        return GeometryHelper.Radian(Center, StartPoint.Point, 0d) + Math.PI / 2;
                    else return GeometryHelper.Radian(Center, EndPoint.Point, 0d) + Math.PI / 2 + Math.PI;
                }
            }

            public override double EndPointRadian
            {
                get
                {
                    if (!ArcOtherSide)
                        return GeometryHelper.Radian(Center, EndPoint.Point, 0d) + Math.PI / 2;
                    else return GeometryHelper.Radian(Center, StartPoint.Point, 0d) + Math.PI / 2 + Math.PI;
                }
            }

            /// <summary>
            /// Finds the points at both ratios from StartPoint and orders them by inFrom. It builds
            /// an arc path on Center with Radius between them. A ratio1 of 1 returns null.
            /// </summary>
            public override SKPath? GetRoutePath(RouteLineInfo info, InFromEnum inFrom, double ratio1, double ratio2) { if (ratio1 == 1) return null; GetPosAndTangent(StartPoint.Point, (float)ratio1, out var p1, out var a); GetPosAndTangent(StartPoint.Point, (float)ratio2, out var p2, out var b); var stnPoint = inFrom == InFromEnum.Start ? p1 : p2; var endPoint = inFrom == InFromEnum.Start ? p2 : p1; SKPath route = DrawingAsset.GetArcPath(Center.ToSKPoint(), Radius, stnPoint.ToSKPoint(), endPoint.ToSKPoint()); return route; }
            /// <summary>
            /// Draws the arc piece between the two ratio points in inFrom order. It returns the
            /// whole clip's Bound rather than a bound of the piece.
            /// </summary>
            public override Rect DrawRoute(SKCanvas canvas, RouteLineInfo info, InFromEnum inFrom, double ratio1, double ratio2) { GetPosAndTangent(StartPoint.Point, (float)ratio1, out var p1, out var a); GetPosAndTangent(StartPoint.Point, (float)ratio2, out var p2, out var b); var stnPoint = inFrom == InFromEnum.Start ? p1 : p2; var endPoint = inFrom == InFromEnum.Start ? p2 : p1; DrawingAsset.DrawArc(canvas, DrawingAsset.ConvertPoint(Center, false), DrawingAsset.ConvertWithScale(Radius), DrawingAsset.ConvertPoint(stnPoint, false), DrawingAsset.ConvertPoint(endPoint, false), DrawingAsset.ConvertWithScale(info.StrokeWidth), info.Stroke.ToSKColor()); return Bound; }

            /// <summary>
            /// Passes start, end, Center and Radius to the callback. Radius is boxed as a double in
            /// the array. Returns the whole clip's Bound.
            /// </summary>
            public override Rect GetRouteBound(InFromEnum inFrom, double ratio1, double ratio2, Action<Object[]> Func) { GetPosAndTangent(StartPoint.Point, (float)ratio1, out var p1, out var a); GetPosAndTangent(StartPoint.Point, (float)ratio2, out var p2, out var b); var stnPoint = inFrom == InFromEnum.Start ? p1 : p2; var endPoint = inFrom == InFromEnum.Start ? p2 : p1; Func.Invoke(new object[] { stnPoint, endPoint, Center, Radius }); return Bound; }

            public override void Draw(SKCanvas canvas, DrawingFromEnum from)
            {
                #region Draw Arc
                var stnPoint = DrawingAsset.ConvertPoint(P1);
                var endPoint = DrawingAsset.ConvertPoint(P2);
                var center = DrawingAsset.ConvertPoint(Center, false);



                // The centre and the stroke width are converted for the canvas, and the radius is
                // scaled with the same helper as the stroke width.
                DrawingAsset.DrawArc(canvas,
                    center,
                    DrawingAsset.ConvertWithScale(Radius),
                    stnPoint,
                    endPoint,
                    DrawingAsset.ConvertWithScale(Parent.GetStrokeWidth()),
                    Parent.GetStrokeColor());
                base.Draw(canvas, from);
                #endregion
            }
        }
        #endregion
    }
}
