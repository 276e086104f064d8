using BradeZo.Items;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.View.Widgets;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static BradeZo.Model.Navigation.RouteHelper;
using static BradeZo.View.Widgets.RecordRouteLine;
using static BradeZo.Viewer.View.Controls.PolygonView;
using Color = System.Windows.Media.Color;
using IPathShape = System.Geometry.IPathShape;

namespace BradeZo.Viewer.View.Controls
{
    /// <summary>
    /// Base of the path views (LineView, BezierView, ArcView and PolygonView): the path's state
    /// (direction, availability, conveyor, wall, door, window, rail and net looks, station links,
    /// vehicles and cargo on it, forbidden vehicles), the conveyor and event members of IPath and
    /// the part of the path a route covers. The geometry of the single-shape paths is in
    /// ShapePathView; PolygonView has its own for its segments.
    /// </summary>
    public abstract class PathViewBase : SDrawing
    {
        /// <summary>No drawing tool of its own (each control type in this namespace has an Info).</summary>
        public static SDrawingInfo Info { get; set; }
        #region State
        public bool Unavailable { get; set; } = false;
        public bool NeedRestrictionCache { get; set; } = false;
        [Copiable(true)]
        public bool RouteEnable { get; set; } = true;
        /// <summary>False while an end of the path lies on a disabled station.</summary>
        public bool RouteDisableByStaDisable { get; set; } = true;
        [Copiable(true)]
        public bool IsVirtual { get; set; } = false;
        [Copiable(true, true)]
        public string Name { get; set; } = "";
        public virtual string DefaultName => GetType().Name.Replace("View", "");
        public override bool IsPath { get; set; } = true;
        public bool IsSketch { get; set; } = false;
        [Copiable(true)]
        public DirectionEnum Direction { get; set; } = DirectionEnum.Both;
        public bool SelecttedFlag1 { get; set; } = false;
        public Global.SafeList<IAgv> ForbiddenAgvs { get; set; } = new Global.SafeList<IAgv>();
        [Copiable(true, true)]
        public List<string> ForbiddenAgvsString { get; set; } = new List<string>();
        public SmartArray<IWithStationInfo> StationInfos { get; set; } = new SmartArray<IWithStationInfo>();
        public SmartArray<IRelationPathInfo> RelationPathInfos { get; set; } = new SmartArray<IRelationPathInfo>();
        public bool IsIsolateLine { get; set; } = false;
        public bool SingleEnterLine { get; set; } = false;
        public IPocketLines BelongPocketLines { get; set; }
        public IPocketLine PocketLine { get; set; }
        /// <summary>The path's real length in metres: its length in map units times Scale (metres per map unit).</summary>
        public double RealPathLength { get => PathLength.ToWorldSize(); set { } }
        public SmartArray<IRouteWith> RouteWiths { get; set; } = new SmartArray<IRouteWith>();
        public SmartArray<IVirtualRouteWith> VirtualRouteWiths { get; set; } = new SmartArray<IVirtualRouteWith>();
        public SmartArray<IAgv> AgvOns { get; set; } = new SmartArray<IAgv>();
        public string AgvOnsStr => string.Join(",", AgvOns.Select(x => x?.Name));
        public IStation StartStation { get; set; }
        public IStation EndStation { get; set; }
        public SmartArray<IRestriction> Restrictions { get; set; } = new SmartArray<IRestriction>();
        public GPropertyCollection GProperties { get; set; }

        public IPathShape PathShape { get; set; }
        public Point MiddlePoint { get; set; }
        public double MiddlePointAngle { get; set; }
        public Point StartPointPrev { get; set; }
        public Point EndPointPrev { get; set; }
        #endregion

        #region Conveyor, wall, door, window, rail and net looks
        [Copiable(true)] public bool IsConveyor { get; set; } = false;
        [Copiable(true)] public ConveyorTypeEnum ConveyorType { get; set; }
        [Copiable(true)] public double GunTongSpace { get; set; } = 10;
        [Copiable(true)] public bool CutOtherConveyor { get; set; } = false;
        [Copiable(true)] public Color DeskLegColor { get; set; } = IPath.DeskLegColorStatic;
        [Copiable(true)] public Color SideColor { get; set; } = IPath.SideColorStatic;
        [Copiable(true)] public Color BottomBoardColor { get; set; } = IPath.BottomBoardColorStatic;
        [Copiable(true)] public double GunTongRadius { get; set; } = 3;
        [Copiable(true)] public double SideBoardHeight { get; set; } = 5;
        [Copiable(true)] public double DistWithGround { get; set; } = 50;
        [Copiable(true)] public double ConveyorWidth { get; set; } = 60;
        [Copiable(true)] public bool AsWall { get; set; } = false;
        [Copiable(true)] public bool AsDoor { get; set; } = false;
        [Copiable(true)] public double DoorHeight { get; set; } = 200;
        [Copiable(true)] public IPath.DoorTypeEnum DoorType { get; set; } = IPath.DoorTypeEnum.None;
        [Copiable(true)] public bool AsWindow { get; set; } = false;
        [Copiable(true)] public double WindowHeight { get; set; } = 100;
        [Copiable(true)] public double WindowDistGround { get; set; } = 80;
        [Copiable(true)] public IPath.WindowTypeEnum WindowType { get; set; } = IPath.WindowTypeEnum.None;
        [Copiable(true)] public Color WindowFrameColor { get; set; } = IPath.SideColorStatic;
        [Copiable(true)] public bool AsRail { get; set; } = false;
        [Copiable(true)] public double RailDistGround { get; set; } = 0;
        [Copiable(true)] public double RotationAngle { get; set; } = 0;
        [Copiable(true)] public string RailFromModule { get; set; } = "";
        [Copiable(true)] public double RailWidth { get; set; } = 5;
        [Copiable(true)] public double RailHeight { get; set; } = 5;
        [Copiable(true)] public bool AsGroundLine { get; set; } = false;
        [Copiable(true)] public double GroundLineThickness { get; set; } = 2;
        [Copiable(true)] public Color GroundLineColor { get; set; } = IPath.MainColorStatic;
        [Copiable(true)] public double DoorStatus { get; set; } = 0;
        [Copiable(true)] public double WallHeight { get; set; } = 250;
        [Copiable(true)] public double WallThickness { get; set; } = 20;
        [Copiable(true)] public double NetUnitWidth { get; set; } = 50;
        [Copiable(true)] public double NetUnitHeight { get; set; } = 50;
        [Copiable(true)] public int NetBarInterval { get; set; } = 5;
        [Copiable(true)] public double NetDistGround { get; set; } = 0;
        [Copiable(true)] public double WallAlpha { get; set; } = 1;
        [Copiable(true)] public Color MainColor { get; set; } = IPath.MainColorStatic;
        [Copiable(true)] public Color BarColor { get; set; } = IPath.SideColorStatic;
        [Copiable(true)] public Color WallBottomColor { get; set; } = IPath.WallBottomColorStatic;
        [Copiable(true)] public IPath.AsWallTypeEnum AsWallType { get; set; } = IPath.AsWallTypeEnum.Wall;
        #endregion

        #region Conveyor cargo
        /// <summary>Null until cargo is first placed on the path.</summary>
        public SmartArray<MovementCargoInfo> MovementCargos { get; set; } = null;
        public List<double> ConveyorLimitRatios { get; set; } = null;
        public List<Point> ConveyorLimitPoints { get; set; } = null;

        public void ConveyorMove(DirectionEnum direction, double distance) => IPath.ConveyorMoveStatic((IPath)this, direction, distance);
        public void PlaceOnConveyor(ICargoBase cargo, DirectionEnum direction, double distance, Point? originPos, double? originTangent)
            => IPath.PlaceOnConveyorStatic((IPath)this, cargo, direction, distance, originPos, originTangent);
        public ICargoBase TakeFromConveyor(ICargoBase cargo) => IPath.TakeFromConveyorStatic((IPath)this, cargo);
        public void ChangeCargoRatioOnConveyor(ICargoBase cargo, double distance) => IPath.ChangeCargoRatioOnConveyorStatic((IPath)this, cargo, distance);
        #endregion

        #region Conveyor and rail data for the 3D view
        /// <summary>The conveyor's side boards, half its width off the path on either side.</summary>
        public List<PathHelper.SimplePath> ConveyorPath1 { get; set; }
        public List<PathHelper.SimplePath> ConveyorPath2 { get; set; }
        /// <summary>Where the side boards meet the side boards of the conveyors joined to this one.</summary>
        public List<string> ConveyorPath1Points { get; set; }
        public List<string> ConveyorPath2Points { get; set; }
        /// <summary>Stretches of the side boards (start and end point) that a crossing conveyor cuts away.</summary>
        public List<string> ConveyorPath1RemovesPoints { get; set; }
        public List<string> ConveyorPath2RemovesPoints { get; set; }
        /// <summary>Points along the middle of the conveyor.</summary>
        public List<string> MainPathPoints { get; set; }

        public void CalcConveyor()
        {
            double half = (ConveyorWidth / 2d).ToPixelSize();
            var path = (IPath)this;
            ConveyorPath1 = path.GetPolygonOffset(false, half);
            ConveyorPath2 = path.GetPolygonOffset(true, half);
            ConveyorPath1Points = new List<string>();
            ConveyorPath2Points = new List<string>();
            path.CalcConnection(ConveyorPath1, ConveyorPath2,
                (start, end) => ConveyorPath1Points.AddRange(start.Concat(end).Select(x => x.convertToString())),
                (start, end) => ConveyorPath2Points.AddRange(start.Concat(end).Select(x => x.convertToString())));
            MainPathPoints = CalcSamples().Select(x => x.convertToString()).ToList();
        }

        /// <summary>
        /// Marks the stretches of each side board that lie inside a crossing conveyor set to cut
        /// the others (CutOtherConveyor), sampled every 5 map units.
        /// </summary>
        public void ConveyorCut()
        {
            ConveyorPath1RemovesPoints = new List<string>();
            ConveyorPath2RemovesPoints = new List<string>();
            if (PathShape == null || PathLength <= 0)
                return;
            var cutters = Global.Instance.Paths.Where(x => x != (IPath)this && x.IsConveyor && x.CutOtherConveyor && x.Bound.IntersectsWith(Bound)).ToList();
            if (cutters.Count == 0)
                return;
            double half = (ConveyorWidth / 2d).ToPixelSize();
            int n = Math.Max(2, (int)(PathLength / 5));
            foreach (var (side, removes) in new[] { (1, ConveyorPath1RemovesPoints), (-1, ConveyorPath2RemovesPoints) })
            {
                Point? runStart = null;
                Point last = default;
                for (int i = 0; i <= n; i++)
                {
                    float t = i / (float)n;
                    var pos = PathShape.Position(t).ToPoint();
                    var radian = Angle(PathShape.Tangent(t)) + side * Math.PI / 2;
                    var p = GeometryHelper.GetPointOnCircle(pos, half, radian);
                    bool inside = cutters.Any(c => c.PathMouseNearly(p, out _, out _, (c.ConveyorWidth / 2d).ToPixelSize()));
                    if (inside && runStart == null)
                        runStart = p;
                    if (!inside && runStart != null)
                    {
                        removes.Add(runStart.Value.convertToString());
                        removes.Add(last.convertToString());
                        runStart = null;
                    }
                    last = p;
                }
                if (runStart != null)
                {
                    removes.Add(runStart.Value.convertToString());
                    removes.Add(last.convertToString());
                }
            }
        }

        /// <summary>The rollers: one every GunTongSpace along the path, one point per line.</summary>
        public string GetGunTongPointsString()
        {
            double space = GunTongSpace.ToPixelSize();
            if (PathShape == null || space <= 0)
                return "";
            var points = new List<string>();
            for (double d = 0; d <= PathLength; d += space)
                points.Add(PathShape.Position((float)(d / PathLength)).ToPoint().convertToString());
            return string.Join("\r\n", points);
        }

        /// <summary>Points along the path about every 10 map units (rails in the 3D view).</summary>
        public List<Point> CalcSamples()
        {
            if (PathShape == null)
                return new List<Point>();
            int n = Math.Max(1, (int)(PathLength / 10));
            return Enumerable.Range(0, n + 1).Select(i => PathShape.Position(i / (float)n).ToPoint()).ToList();
        }
        #endregion

        #region Enter and leave events
        public event IPath.EnterPathEventHandler EnterPathEvent;
        public event IPath.LeavePathEventHandler LeavePathEvent;

        public void EnterPathEventTrigger(IAgv agv = null, IItem item = null)
            => EnterPathEvent?.Invoke(this, new EnterPathEventArgs { Path = (IPath)this, MaybeAgv = agv, MaybeItem = item });

        public void LeavePathEventTrigger(IAgv agv = null, IItem item = null)
            => LeavePathEvent?.Invoke(this, new LeavePathEventArgs { Path = (IPath)this, MaybeAgv = agv, MaybeItem = item });
        #endregion

        #region Ends
        public abstract Point GetStartPoint();
        public abstract Point GetEndPoint();
        public abstract void SetStartPoint(Point point);
        public abstract void SetEndPoint(Point point);

        public virtual double? StartPointRadian => PathShape == null ? null : Angle(PathShape.Tangent(0));
        public virtual double? EndPointRadian => PathShape == null ? null : Angle(PathShape.Tangent(1));

        protected static double Angle(System.Numerics.Vector2 v) => Math.Atan2(v.Y, v.X);

        /// <summary>The free end while the path is being drawn, else null.</summary>
        public virtual Point? DrawingPoint => IsDrawing && DrawingStep == 1 ? GetEndPoint() : null;

        #endregion

        #region Routes drawn on the path
        /// <summary>
        /// The part of the path a route covers, as parameters of the path from t1 to t2 in the
        /// direction of travel. A route item covers what is left of it (UseRatio up to CanRunRatio
        /// or EndRatio), or what is behind it when inverted; restLength (when not negative) cuts the
        /// part to that length. A recorded direction with a ratio covers what is ahead of it, any
        /// other direction the whole path.
        /// </summary>
        protected (double t1, double t2)? RouteRange(object route, double restLength, bool invert)
        {
            InFromEnum inFrom;
            double u1, u2;
            if (route is IRouteItem irt)
            {
                inFrom = irt.PathDir?.InFrom ?? InFromEnum.Start;
                u1 = irt.UseRatio;
                u2 = irt.CanRunRatio ?? irt.EndRatio;
                if (invert)
                {
                    u2 = u1;
                    u1 = 0;
                }
            }
            else if (route is PathDirEx2 re2)
            {
                inFrom = re2.InFrom;
                u1 = re2.Ratio;
                u2 = 1;
            }
            else if (route is IPathDir dir)
            {
                inFrom = dir.InFrom;
                u1 = 0;
                u2 = 1;
            }
            else
                return null;
            if (restLength >= 0 && PathLength > 0)
                u2 = Math.Min(u2, u1 + restLength / PathLength);
            u1 = Math.Clamp(u1, 0, 1);
            u2 = Math.Clamp(u2, 0, 1);
            return inFrom == InFromEnum.End ? (1 - u1, 1 - u2) : (u1, u2);
        }

        #endregion
    }

    /// <summary>
    /// Base of the single-shape paths (LineView, BezierView, ArcView): hit tests, positions,
    /// routes, drawing, bound, moves and splits worked out on PathShape, which each kind builds
    /// from its points.
    /// </summary>
    public abstract class ShapePathView : PathViewBase
    {
        /// <summary>No drawing tool of its own.</summary>
        public static new SDrawingInfo Info { get; set; }
        public override Point KeyPoint => Center;

        /// <summary>
        /// One click of the creation: the click's point (snapped to an attach point by the canvas)
        /// fixes the current step; after the given number of clicks the path is finished.
        /// </summary>
        protected bool NextPathStep(Point p, int clicks)
        {
            if (IsDrawing && DrawingStep >= 1 && DrawingStep < clicks)
                Drawing(p);
            base.NextStep(p);
            if (DrawingStep == clicks)
            {
                IsDrawing = false;
                CalcBound();
                Analysis();
                return true;
            }
            return false;
        }
        #region Geometry on PathShape
        /// <summary>
        /// The parameter t of the point of the shape nearest p, or -1 when it is farther than
        /// delta: the shape is sampled about every 2 map units, then the best sample is narrowed
        /// down between its neighbours.
        /// </summary>
        public virtual float SearchT(Point p, double delta)
        {
            if (PathShape == null)
                return -1;
            var target = new System.Numerics.Vector2((float)p.X, (float)p.Y);
            int n = Math.Clamp((int)(PathLength / 2), 16, 2000);
            float best = 0;
            float bestDist = float.MaxValue;
            for (int i = 0; i <= n; i++)
            {
                float t = i / (float)n;
                float d = System.Numerics.Vector2.DistanceSquared(PathShape.Position(t), target);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = t;
                }
            }
            float lo = Math.Max(0, best - 1f / n), hi = Math.Min(1, best + 1f / n);
            for (int k = 0; k < 30; k++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (System.Numerics.Vector2.DistanceSquared(PathShape.Position(m1), target) < System.Numerics.Vector2.DistanceSquared(PathShape.Position(m2), target))
                    hi = m2;
                else
                    lo = m1;
            }
            best = (lo + hi) / 2;
            if (System.Numerics.Vector2.Distance(PathShape.Position(best), target) > delta)
                return -1;
            return best;
        }

        /// <summary>Outputs stay NaN when false is returned.</summary>
        public virtual bool PathMouseNearly(Point p, out Point pathPoint, out double radian, double delta = 20)
        {
            pathPoint = new Point(double.NaN, double.NaN);
            radian = double.NaN;
            var t = SearchT(p, delta);
            if (t < 0)
                return false;
            pathPoint = PathShape.Position(t).ToPoint();
            radian = Angle(PathShape.Tangent(t));
            return true;
        }

        /// <summary>
        /// The point at t (0..1) walked from startPoint: from the end point the path is walked
        /// backwards, t is mirrored and the direction turned by π. False for t beyond 1.
        /// </summary>
        public virtual bool GetPosAndTangent(Point startPoint, float t, out Point pos, out double tangent)
        {
            pos = default;
            tangent = 0;
            if (PathShape == null || t > 1 || float.IsNaN(t))
                return false;
            bool reverse = GeometryHelper.PointEquals(startPoint, GetEndPoint(), 5d) && !GeometryHelper.PointEquals(startPoint, GetStartPoint(), 5d);
            if (reverse)
                t = 1 - t;
            pos = PathShape.Position(t).ToPoint();
            tangent = Angle(PathShape.Tangent(t)) + (reverse ? Math.PI : 0);
            return true;
        }

        public virtual bool GetPosAndTangent(Point startPoint, double distance, out Point pos, out double tangent)
        {
            pos = default;
            tangent = 0;
            if (PathLength <= 0)
                return false;
            return GetPosAndTangent(startPoint, (float)(distance / PathLength), out pos, out tangent);
        }

        public virtual Tuple<float, PolygonView.IPathClip> PointIsInside(Point p, double delta = 0.5)
            => new Tuple<float, PolygonView.IPathClip>(SearchT(p, delta), null);

        /// <summary>
        /// Where p lies between startPoint and endPoint as 0..1, measured from startPoint, or -1
        /// when one of them is not on the path or p is outside the span.
        /// </summary>
        public virtual Tuple<float, PolygonView.IPathClip> PointIsInside(Point p, Point startPoint, Point endPoint, double delta = 0.5)
        {
            float t1 = SearchT(startPoint, delta), t2 = SearchT(endPoint, delta), t = SearchT(p, delta);
            if (t1 < 0 || t2 < 0 || t < 0 || t1 == t2)
                return new Tuple<float, PolygonView.IPathClip>(-1, null);
            float lo = Math.Min(t1, t2), hi = Math.Max(t1, t2);
            if (t < lo || t > hi)
                return new Tuple<float, PolygonView.IPathClip>(-1, null);
            float value = (t - lo) / (hi - lo);
            if (t1 > t2)
                value = 1 - value;
            return new Tuple<float, PolygonView.IPathClip>(value, null);
        }

        /// <summary>The part of the shape from t1 to t2 as map points (a line needs only its ends).</summary>
        protected virtual List<Point> SamplePart(double t1, double t2)
        {
            int n = PathShape is System.Geometry.Line ? 1 : Math.Clamp((int)(Math.Abs(t2 - t1) * PathLength / 4), 8, 200);
            var points = new List<Point>(n + 1);
            for (int i = 0; i <= n; i++)
                points.Add(PathShape.Position((float)(t1 + (t2 - t1) * i / n)).ToPoint());
            return points;
        }
        #endregion

        #region Routes drawn on the shape
        public virtual SKPath GetRoutePath(RouteLineInfo info, object route, double restLength, bool invert)
        {
            var range = RouteRange(route, restLength, invert);
            if (range == null || PathShape == null)
                return null;
            var points = SamplePart(range.Value.t1, range.Value.t2);
            var path = new SKPath();
            path.MoveTo(points[0].ToSKPoint());
            foreach (var p in points.Skip(1))
                path.LineTo(p.ToSKPoint());
            return path;
        }

        /// <summary>Draws the part of the path the route covers; the result is its bound in map units.</summary>
        public virtual Rect DrawRoute(SKCanvas canvas, RouteLineInfo info, object route, double restLength, bool invert)
        {
            var range = RouteRange(route, restLength, invert);
            if (range == null || PathShape == null)
                return new Rect();
            var points = SamplePart(range.Value.t1, range.Value.t2);
            using (var path = new SKPath())
            using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = Global.Instance.MapIsAntialias, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
            {
                path.MoveTo(DrawingAsset.ConvertPoint(points[0], false));
                foreach (var p in points.Skip(1))
                    path.LineTo(DrawingAsset.ConvertPoint(p, false));
                paint.Color = info.Stroke.ToSKColor();
                paint.StrokeWidth = DrawingAsset.ConvertWithScale(info.StrokeWidth);
                canvas.DrawPath(path, paint);
            }
            return DrawingAsset.ExpandNormalRect(GeometryHelper.CalcBoundEx(points, 0), (float)info.StrokeWidth);
        }

        public virtual (List<PathShapeType> shapes, Rect bound) GetRouteBound(object route, double restLength = -1, bool invert = false)
        {
            var range = RouteRange(route, restLength, invert);
            if (range == null || PathShape == null)
                return (new List<PathShapeType>(), new Rect());
            var points = SamplePart(range.Value.t1, range.Value.t2);
            return (new List<PathShapeType> { new PathShapeType { Path = (IPath)this, PathS = PathShape } }, GeometryHelper.CalcBoundEx(points, 0));
        }
        #endregion

        #region Drawing
        protected static SKPaint pathPaint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round };
        protected static SKPaint pathOutlinePaint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round };
        protected static SKColor disablePathColor = new SKColor(0xFF, 0x00, 0x00);
        protected static SKColor unavailablePathColor = new SKColor(0xCB, 0xCB, 0xCB);

        /// <summary>The path's outline in screen coordinates.</summary>
        protected abstract SKPath BuildScreenPath();

        /// <summary>Whether the station type filter hides the path (it then cannot be picked either).</summary>
        protected bool HiddenByStationType()
        {
            var stationType = (Model as IPathModel)?.StationType;
            bool hidden;
            if (Global.Instance.SelecttedStationType != null)
                hidden = stationType != Global.Instance.SelecttedStationType;
            else if (Global.Instance.SelecttedSpecialStationType.Count > 0)
                hidden = stationType == null || !Global.Instance.SelecttedSpecialStationType.Contains(stationType);
            else
                hidden = stationType != null;
            if (hidden)
                HitTestEnable |= (int)SCollectionHitTest.NoHit;
            else
                HitTestEnable &= ~(int)SCollectionHitTest.NoHit;
            return hidden;
        }

        /// <summary>
        /// Draws the path: the selection or pocket-line outline, then the line in its state colour
        /// (disabled, unavailable, selected or its own), arrows for a one-way path, the route tags,
        /// the restrictions, cargo on a conveyor and the forbidden-vehicle note; base drawing
        /// (handles, toys) goes on top.
        /// </summary>
        public override void Draw(SKCanvas canvas, DrawingFromEnum from)
        {
            if (Model == null || !GetVisible() || PathShape == null || HiddenByStationType())
                return;
            SBound = DrawingAsset.ConvertRectToWorld(Bound);
            SPos = new SKPoint(SBound.Left, SBound.Top);
            SCenter = DrawingAsset.ConvertPoint(Center, false);
            float width = (float)DrawingAsset.ConvertWithScale(GetStrokeWidth());
            using (var path = BuildScreenPath())
            {
                pathOutlinePaint.IsAntialias = pathPaint.IsAntialias = Global.Instance.MapIsAntialias;
                pathOutlinePaint.StrokeWidth = (float)DrawingAsset.MaxLineWidth(width);
                if (IsSelectted || SelecttedFlag1)
                {
                    pathOutlinePaint.Color = IsSelectted ? Global.SelecttedStrokeColor : Global.Selectted2StrokeColor;
                    canvas.DrawPath(path, pathOutlinePaint);
                }
                else if (Global.Instance.ShowPocketLine && IsIsolateLine)
                {
                    pathOutlinePaint.Color = SingleEnterLine ? Global.SingleEnterLineColor : Global.IsolateLineColor;
                    canvas.DrawPath(path, pathOutlinePaint);
                }

                SKColor color = GetStrokeColor();
                if (Unavailable)
                    color = unavailablePathColor;
                if (!RouteEnable || !RouteDisableByStaDisable)
                    color = disablePathColor;
                pathPaint.Color = color.WithAlpha((byte)(color.Alpha * Alpha));
                pathPaint.StrokeWidth = width;
                pathPaint.PathEffect = IsDash ? SKPathEffect.CreateDash(new[] { width * 3, width * 2 }, 0) : null;
                ChangeAlpha(pathPaint);
                canvas.DrawPath(path, pathPaint);
                pathPaint.PathEffect = null;

                if (!Unavailable && RouteEnable && Direction != DirectionEnum.Both)
                {
                    var arrows = Direction == DirectionEnum.StartToEnd ? PathHelper.ArrowPathPaint : PathHelper.ArrowPathPaintInvert;
                    arrows.Color = SCanvas.bgColor;
                    arrows.StrokeWidth = (float)DrawingAsset.MaxLineWidth(width);
                    canvas.DrawPath(path, arrows);
                }
            }

            IPath.DrawRouteWith(canvas, (IPath)this);
            if (NeedRestrictionCache)
                IPath.DrawRestriction(canvas, (IPath)this);
            if (IsConveyor)
                IPath.DrawCargoOnConveyor(canvas, (IPath)this);
            if (ForbiddenAgvsString?.Count > 0)
            {
                LineView.pathForbiddenAgvs.TextSize = DrawingAsset.ConvertWithScale(10);
                canvas.DrawText("Forbidden Agvs", DrawingAsset.ConvertPoint(MiddlePoint, false), LineView.pathForbiddenAgvs);
            }
            base.Draw(canvas, from);
        }
        #endregion

        #region Bound and analysis
        /// <summary>Rebuilds PathShape from the path's points.</summary>
        protected abstract IPathShape CreateShape();

        /// <summary>Puts the handles and attach points on the path's points.</summary>
        protected abstract void PlaceHandlers();

        /// <summary>Recomputes shape, length, bound, handles and the middle point, and marks the path for redraw.</summary>
        public override void CalcBound()
        {
            if (Global.Instance.LoadingProject)
                return;
            DirtyRectsAdd(IPath.CalcDrawRouteWith((IPath)this));
            PathShape = CreateShape();
            PathLength = PathShape.Length;
            var box = PathShape.BoundingBox;
            var shapeBound = new Rect(box.Min.ToPoint(), box.Max.ToPoint());
            Bound = DrawingAsset.ExpandNormalRect(shapeBound, GetStrokeWidth());
            Center = shapeBound.GetCenter();
            Position = shapeBound.TopLeft;
            Size = new Size(Math.Max(1, shapeBound.Width), Math.Max(1, shapeBound.Height));
            PlaceHandlers();
            if (!Global.Instance.IgnoreAnalysis && !NeedInvalidate && !DontAnalysis)
                Analysis();
            ControlAreaView.ItemDetectControlAreas(Model);
            base.CalcBound();
        }

        Point center;
        public override Point Center { get => center; set => center = value; }

        /// <summary>The middle point and its direction (degrees), then the stations at the ends.</summary>
        public override void Analysis(bool skipRelation = false)
        {
            if (GetPosAndTangent(GetStartPoint(), 0.5f, out Point middle, out double angle))
            {
                MiddlePoint = middle;
                MiddlePointAngle = angle.RadianToAngle();
            }
            if (!skipRelation && !IsDrawing)
                PathHelper.DetectRelationStation((IPath)this);
        }

        /// <summary>Related stations share the path's selection as their secondary flag.</summary>
        public override void SelecttedChanged()
        {
            StationInfos.Foreach(info =>
            {
                info.Station.SelecttedFlag1 = IsSelectted;
                info.Station.Invalidate();
            });
            base.SelecttedChanged();
        }
        #endregion

        #region Moving the whole path
        /// <summary>Applies a map transform to every point of the path.</summary>
        protected abstract void TransformPoints(Func<Point, Point> transform);

        /// <summary>Moves the path so that its centre lands on pos.</summary>
        public override void Move(Point pos, bool manualMove = false, double ignoreValue = -1)
        {
            if (GetIsLock())
                return;
            var vector = pos - Center;
            if (vector.Length == 0)
                return;
            TransformPoints(p => p + vector);
            ManualMove = manualMove;
            CalcBound();
        }

        /// <summary>Turns the path about its centre to the absolute radian.</summary>
        public override void Rotate(double radian, bool manualMove = false)
        {
            var center = Center;
            var delta = radian - Radian;
            TransformPoints(p => center.GetRotatePoint(p, delta));
            Radian = radian;
            ManualMove = manualMove;
            CalcBound();
        }

        public override void Resize(Size size, bool manualMove = false)
        {
            var xscale = Size.Width <= 1 ? 1 : size.Width / Size.Width;
            var yscale = Size.Height <= 1 ? 1 : size.Height / Size.Height;
            var origin = Position;
            TransformPoints(p => new Point(origin.X + (p.X - origin.X) * xscale, origin.Y + (p.Y - origin.Y) * yscale));
            ManualMove = manualMove;
            CalcBound();
        }

        public override void MultiMove(Point center, Vector vector)
        {
            if (GetIsLock())
                return;
            TransformPoints(p => p + vector);
            CalcBound();
        }

        public override void MultiResize(Point center, double xscale, double yscale)
        {
            if (GetIsLock())
                return;
            TransformPoints(p => new Point(center.X + (p.X - center.X) * xscale, center.Y + (p.Y - center.Y) * yscale));
            CalcBound();
        }

        public override void MultiRotate(Point center, double radian)
        {
            if (GetIsLock())
                return;
            TransformPoints(p => center.GetRotatePoint(p, radian));
            Radian += radian;
            CalcBound();
        }
        #endregion

        /// <summary>
        /// Cuts the path at the given parameters (sides on this path), adds the pieces to the map
        /// and deletes this path; the pieces are returned.
        /// </summary>
        public virtual List<IPath> Split(List<ViewSide<float>> sides)
        {
            var cuts = sides?.Where(x => x.Path == (IPath)this).Select(x => x.Value).Where(x => x > 0.001f && x < 0.999f)
                .Distinct().OrderBy(x => x).ToList();
            if (cuts == null || cuts.Count == 0)
                return new List<IPath>();
            var result = new List<IPath>();
            var network = Global.Instance.AgvMapEditorObjectNetWork ?? Model.Network;
            float prev = 0;
            foreach (var t in cuts.Append(1f))
            {
                var item = CreatePiece(prev, t);
                prev = t;
                if (item == null)
                    continue;
                item.View.CalcBound();
                Global.Instance.AddItems(item, Layer, network);
                if (item.View is IPath piece)
                    result.Add(piece);
            }
            Delete(true);
            return result;
        }

        /// <summary>A new item of the path's kind covering the path from t1 to t2, or null for a piece shorter than 1.</summary>
        protected abstract Item CreatePiece(float t1, float t2);

        public override object KeyInfo => GetPoints();

        /// <summary>The path's defining points, in a fixed order (the undo record of a transform).</summary>
        protected abstract Point[] GetPoints();

        protected abstract void SetPoints(Point[] points);

        public override void SetKeyInfo(object keyInfoPrev)
        {
            if (keyInfoPrev is Point[] points)
            {
                SetPoints(points);
                CalcBound();
            }
        }

        public override bool KeyInfoChanged(object keyInfo)
        {
            var now = GetPoints();
            return !(keyInfo is Point[] points && points.Length == now.Length && points.Zip(now).All(x => GeometryHelper.PointEquals(x.First, x.Second, 0.001)));
        }
    }
}
