/*
 * Declares the contract for a path object on the map and, through static members on the interface,
 * the conveyor cargo logic and restriction-icon drawing that implementations call. Cargo on a
 * conveyor path is held as MovementCargoInfo entries whose Ratio is a position from 0 to 1 along
 * the path. The methods that set a Ratio pass it through LimitRatio, which clamps it into a window
 * that ConveyorIntersection derives from crossings with other conveyors in Global.Instance.Paths.
 * ConveyorMoveStatic also moves cargo from other conveyors onto this one when that cargo lies
 * within 5 units of a window end. The drawing methods render cargo images, a length label, route
 * count tags and a grid of restriction icons, using static paints and colours shared by all paths,
 * so each draw sets the paint values it needs first. BezierGenerator and AddStationBase edit the
 * map by adding new items to the current layer.
 */
using System.Geometry;
using Newtonsoft.Json;
using BradeZo.Items;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.View.Widgets;
using BradeZo.Viewer.View.Controls;
using static BradeZo.Viewer.View.Controls.PolygonView;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using static BradeZo.Model.Navigation.RouteHelper;
using Path = System.IO.Path;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// View definition of navigation path polyline
    /// </summary>
    public interface IPath : IAgvOn, ISDrawing, INotifyPropertyChanged,
        ISystemObj, ISelectionDrawing, IHandlerOwner, IRenderThing, ICanGetViewPosition, BradeZo.Modules.Property.ReparseObject, IGPropertyShowInMapOwner, IMapUnit
        , ISimpleSerialize
        , ICanRestrictionDevive
        , IGlobalPropertyOwner
    {
        /// <summary>
        /// These are static fields on the interface, so a single value is shared by every path and
        /// any write is seen everywhere. Their names match the per-path colour properties declared
        /// below.
        /// </summary>
        public static Color DeskLegColorStatic = CoreHelper.ToColor("#909090");
        public static Color SideColorStatic = CoreHelper.ToColor("#c0c0c0");
        public static Color MainColorStatic = CoreHelper.ToColor("#c0c0c0");
        public static Color BottomBoardColorStatic = CoreHelper.ToColor("#808080");
        public static Color WallBottomColorStatic = CoreHelper.ToColor("#383838");

        /// <summary>
        /// Declared again because ISDrawing and IGlobalPropertyOwner both declare it.
        /// </summary>
        new Guid ID { get; set; }

        /// <summary>
        /// This is a slot owned by the caller, with no meaning inside this interface; none of the
        /// static helpers here read it.
        /// </summary>
        [JsonIgnore]
        object Tag { get; set; }

        /// <summary>
        /// Navigation path unavailable
        /// </summary>
        [JsonIgnore]
        bool Unavailable { get; set; }

        /// <summary>
        /// Whether the path needs to calculate the limit
        /// </summary>
        [JsonIgnore]
        bool NeedRestrictionCache { get; set; }

        /// <summary>
        /// Path enabled
        /// </summary>
        [JsonIgnore]
        bool RouteEnable { get; set; }

        /// <summary>
        /// Path is disabled due to the disable of stations (probably some station is disabled)
        /// </summary>
        [JsonIgnore]
        bool RouteDisableByStaDisable { get; set; }
        /// <summary>
        /// Unlike the properties around it, IsVirtual carries no JsonIgnore attribute.
        /// </summary>
        bool IsVirtual { get; set; }
        /// <summary>
        /// Navigation path name
        /// </summary>
        [JsonIgnore]
        string Name { get; set; }
        /// <summary>
        /// Navigation path default name
        /// </summary>
        [JsonIgnore]
        string DefaultName { get; }

        /// <summary>
        /// Whether to depict conveyor belt
        /// </summary>
        [JsonIgnore]
        bool IsConveyor { get; set; }

        /// <summary>
        /// The cargo helpers in this interface do not read this value; they test only IsConveyor.
        /// </summary>
        [JsonIgnore]
        ConveyorTypeEnum ConveyorType { get; set; }

        /// <summary>
        /// The width of the conveyor belt itself
        /// </summary>
        [JsonIgnore]
        double GunTongSpace { get; set; }

        /// <summary>
        /// Cover the conveyor belts behind
        /// </summary>
        [JsonIgnore]
        bool CutOtherConveyor { get; set; }
        [JsonIgnore]
        Color DeskLegColor { get; set; }
        [JsonIgnore]
        Color SideColor { get; set; }
        [JsonIgnore]
        Color BottomBoardColor { get; set; }
        [JsonIgnore]
        double GunTongRadius { get; set; }
        [JsonIgnore]
        double SideBoardHeight { get; set; }
        [JsonIgnore]
        double DistWithGround { get; set; }
        /// <summary>
        /// DrawCargoOnConveyor converts this value with API.ToPixelSize and uses 80 percent of the
        /// result for both sides of any cargo image whose own size is unset.
        /// </summary>
        [JsonIgnore]
        double ConveyorWidth { get; set; }
        [JsonIgnore]
        bool AsWall { get; set; }
        [JsonIgnore]
        bool AsDoor { get; set; }
        [JsonIgnore]
        double DoorHeight { get; set; }
        [JsonIgnore]
        DoorTypeEnum DoorType { get; set; }
        [JsonIgnore]
        bool AsWindow { get; set; }
        [JsonIgnore]
        double WindowHeight { get; set; }
        [JsonIgnore]
        double WindowDistGround { get; set; }
        [JsonIgnore]
        WindowTypeEnum WindowType { get; set; }
        [JsonIgnore]
        Color WindowFrameColor { get; set; }
        [JsonIgnore]
        bool AsRail { get; set; }

        [JsonIgnore]
        double RailDistGround { get; set; }

        [JsonIgnore]
        double RotationAngle { get; set; }

        /// <summary>
        /// Recording the name of the module that is generated on.
        /// </summary>
        [JsonIgnore]
        string RailFromModule { get; set; }

        [JsonIgnore]
        double RailWidth { get; set; }

        [JsonIgnore]
        double RailHeight { get; set; }
        [JsonIgnore]
        bool AsGroundLine { get; set; }
        [JsonIgnore]
        double GroundLineThickness { get; set; }
        [JsonIgnore]
        Color GroundLineColor { get; set; }
        [JsonIgnore]
        double DoorStatus { get; set; }
        [JsonIgnore]
        double WallHeight { get; set; }
        [JsonIgnore]
        double WallThickness { get; set; }
        [JsonIgnore]
        double NetUnitWidth { get; set; }
        [JsonIgnore]
        double NetUnitHeight { get; set; }
        [JsonIgnore]
        int NetBarInterval { get; set; }
        [JsonIgnore]
        double NetDistGround { get; set; }
        /// <summary>
        /// Browsable(false) hides this property from property grids that honour the
        /// System.ComponentModel attribute, unlike the wall settings around it.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        double WallAlpha { get; set; }
        [JsonIgnore]
        Color MainColor { get; set; }
        [JsonIgnore]
        Color BarColor { get; set; }
        [JsonIgnore]
        Color WallBottomColor { get; set; }
        [JsonIgnore]
        AsWallTypeEnum AsWallType { get; set; }

        /// <summary>
        /// The collision direction (directionality) of the path.
        /// </summary>
        [JsonIgnore]
        DirectionEnum Direction { get; set; }
        /// <summary>
        /// A flag to convert AlgPath to Path
        /// </summary>
        [JsonIgnore]
        bool SelecttedFlag1 { get; set; }
        /// <summary>
        /// Vehicles that forbidden to enter this path
        /// </summary>
        [JsonIgnore]
        Global.SafeList<IAgv> ForbiddenAgvs { get; set; }
        /// <summary>
        /// Vehicles that forbidden to enter this path
        /// </summary>
        [JsonIgnore]
        List<string> ForbiddenAgvsString { get; set; }
        /// <summary>
        /// The station list containing this path
        /// </summary>
        [JsonIgnore]
        SmartArray<IWithStationInfo> StationInfos { get; set; }

        /// <summary>
        /// The station scan (DetectRelationStation) skips this path.
        /// </summary>
        bool DontCalcStationInfo { get; set; }

        /// <summary>
        /// List of related paths
        /// </summary>
        [JsonIgnore]
        SmartArray<IRelationPathInfo> RelationPathInfos { get; set; }

        /// <summary>
        /// A route that cannot enter or exit without going through a station (That is, it must pass through the two endpoints of the path)
        /// </summary>
        [JsonIgnore]
        bool IsIsolateLine { get; set; }

        /// <summary>
        /// A route that only allows entry via the start point (whether it can output from the start point or not)
        /// </summary>
        [JsonIgnore]
        bool SingleEnterLine { get; set; }

        /// <summary>
        /// Affiliated cell
        /// </summary>
        [JsonIgnore]
        IPocketLines BelongPocketLines { get; set; }

        /// <summary>
        /// Portholes
        /// </summary>
        [JsonIgnore]
        IPocketLine PocketLine { get; set; }

        /// <summary>
        /// Area to be locked
        /// </summary>
        [JsonIgnore]
        SmartArray<IAreaLock> NormalAreaLocks { get; set; }

        /// <summary>
        /// boundary of the area to be locked
        /// </summary>
        [JsonIgnore]
        Rect NormalAreaLocksBound { get; set; }

        /// <summary>
        /// Calculate the lock area.
        /// </summary>
        public void CalcAreaLocks();
        /// <summary>
        /// Use splines to splice the path.
        /// </summary>
        [JsonIgnore]
        IPathShape PathShape { get; set; }
        public List<IPath> Split(List<ViewSide<float>> sides);

        /// <summary>
        /// Range location corresponding to the parameter t
        /// </summary>
        [JsonIgnore]
        Point? DrawingPoint { get; }

        /// <summary>
        /// Path length (PKB)
        /// </summary>
        [JsonIgnore]
        double PathLength { get; set; }

        /// <summary>
        /// Path length (From Model - Real)
        /// </summary>
        [JsonIgnore]
        double RealPathLength { get; set; }

        /// <summary>
        /// Whether it is a path or not
        /// </summary>
        [JsonIgnore]
        bool IsPath { get; set; }

        /// <summary>
        /// The model of the input path.
        /// </summary>
        [JsonIgnore]
        Items.Item Model { get; set; }

        [JsonIgnore]
        Rect Bound { get; set; }

        /// <summary>
        /// Range
        /// </summary>
        bool PathMouseNearly(Point p, out Point pathPoint, out double radian, double delta = 20);
        /// <summary>
        /// The two overloads differ only by float versus double. A float argument such as 0.5f
        /// binds to this parameter overload, while a plain double binds to the distance overload
        /// below, which is why ConveyorIntersection casts to float.
        /// </summary>
        bool GetPosAndTangent(Point startPoint, float t, out Point pos, out double tangent);
        bool GetPosAndTangent(Point startPoint, double distance, out Point pos, out double tangent);

        Tuple<bool, double, Point> PathHitTest(Point p, double delta);
        /// <summary>
        /// Start point
        /// </summary>
        Point GetStartPoint();
        /// <summary>
        /// End point
        /// </summary>
        Point GetEndPoint();

        /// <summary>
        /// Start point
        /// </summary>
        void SetStartPoint(Point point);
        /// <summary>
        /// End point
        /// </summary>
        void SetEndPoint(Point point);

        double? StartPointRadian { get; }
        double? EndPointRadian { get; }

        /// <summary>
        /// Split of the contain region.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        Tuple<float, IPathClip> PointIsInside(Point p, double delta = 0.5);

        Tuple<float, IPathClip> PointIsInside(Point p, Point startPoint, Point endPoint, double delta = 0.5);

        /// <summary>
        /// route is a route item, a PathDir or null (the whole path). A restLength of -1 draws
        /// to the end.
        /// </summary>
        Rect DrawRoute(SKCanvas canvas, RouteLineInfo info, object route, double restLength = -1, bool invert = false);

        SKPath GetRoutePath(RouteLineInfo info, object route, double restLength = -1, bool invert = false);
        (List<PathShapeType> shapes, Rect bound) GetRouteBound(object dir, double restLength = -1, bool invert = false);

        bool IsSketch { get; set; }
        Point StartPointPrev { get; set; }
        Point EndPointPrev { get; set; }

        /// <summary>
        /// Dynamic path covering the path.
        /// </summary>
        SmartArray<IRouteWith> RouteWiths { get; set; }

        /// <summary>
        /// Virtual dynamic path covering the path.
        /// </summary>
        SmartArray<IVirtualRouteWith> VirtualRouteWiths { get; set; }

        /// <summary>
        /// AGV vehicles on the road.
        /// </summary>
        SmartArray<IAgv> AgvOns { get; set; }
        string AgvOnsStr { get; }

        /// <summary>
        /// Path midpoint
        /// </summary>
        Point MiddlePoint { get; set; }
        /// <summary>
        /// Median angle
        /// </summary>
        double MiddlePointAngle { get; set; }
        [JsonIgnore]
        IStation StartStation { get; set; }
        [JsonIgnore]
        IStation EndStation { get; set; }
        /// <summary>
        /// Holds one MovementCargoInfo per cargo. PlaceOnConveyorStatic creates the list on first
        /// use and ignores a cargo reference that is already present, and TakeFromConveyorStatic
        /// removes entries. Every static helper here allows this list to be null.
        /// </summary>
        SmartArray<MovementCargoInfo> MovementCargos { get; set; }
        /// <summary>
        /// This default interface implementation forwards to ConveyorMoveStatic; an implementing
        /// type may provide its own.
        /// </summary>
        void ConveyorMove(DirectionEnum direction, double distance) => ConveyorMoveStatic(this, direction, distance);
        /// <summary>
        /// Without a direction and distance the cargo goes at the start of the window, running
        /// from start to end.
        /// </summary>
        void PlaceOnConveyor(ICargoBase cargo, DirectionEnum direction = DirectionEnum.StartToEnd, double distance = 0, Point? originPos = null, double? originTangent = null)
            => PlaceOnConveyorStatic(this, cargo, direction, distance, originPos, originTangent);

        /// <summary>
        /// Returns the cargo and removes it when it was on this path; otherwise returns null.
        /// </summary>
        ICargoBase TakeFromConveyor(ICargoBase cargo) => TakeFromConveyorStatic(this, cargo);

        /// <summary>
        /// The distance sets an absolute position on the path, not a step from the current one.
        /// </summary>
        void ChangeCargoRatioOnConveyor(ICargoBase cargo, double distance) => ChangeCargoRatioOnConveyorStatic(this, cargo, distance);
        /// <summary>
        /// After ConveyorIntersection this list holds the crossing ratios, sorted and strictly
        /// between 0 and 1, or it is empty. LimitRatio takes the window ends from its first and
        /// last entries.
        /// </summary>
        List<double> ConveyorLimitRatios { get; set; }
        /// <summary>
        /// Holds two points: the path positions at the window start and end, or the path's own
        /// endpoints when nothing crosses it. ConveyorMoveStatic measures waiting cargo on other
        /// conveyors against these points.
        /// </summary>
        List<Point> ConveyorLimitPoints { get; set; }

        /// <summary>
        /// Clamps a cargo's Ratio into its path's allowed window. The code reads info.On, so On
        /// must be assigned first, as PlaceOnConveyorStatic does in its initializer. Start is the
        /// first limit when any limit is below 0.5, else 0; End is the last limit when any limit is
        /// at least 0.5, else 1. With limits [0.2, 0.7], a StartToEnd cargo is held to 0.2–0.7.
        /// </summary>
        public static void LimitRatio(MovementCargoInfo info)
        {
            // A null list is replaced by an empty one. Because ConveyorIntersection only computes
            // while the list is null, a path that reaches this line first is skipped by
            // ConveyorIntersection later.
            if (info.On.ConveyorLimitRatios == null)
                info.On.ConveyorLimitRatios = new List<double>();
            double Start = 0;
            double End = 1;
            if (info.On.ConveyorLimitRatios?.Count > 0)
            {
                // When the list is sorted ascending, as ConveyorIntersection leaves it, the first
                // entry is the smallest and so lies below 0.5.
                if (info.On.ConveyorLimitRatios.Where(x => x < 0.5).Any())
                    Start = info.On.ConveyorLimitRatios.FirstOrDefault();

                if (info.On.ConveyorLimitRatios.Where(x => x >= 0.5).Any())
                {
                    End = info.On.ConveyorLimitRatios.LastOrDefault();
                }
            }

            // EndToStart ratios count from the far end, so the window is mirrored to [1 - End, 1 -
            // Start]. With limits [0.2, 0.7] that gives 0.3–0.8, and a ratio of 0.1 is lifted to
            // 0.3. Any other direction value leaves Ratio unchanged.
            if (info.Direction == DirectionEnum.EndToStart)
            {
                if (info.Ratio < (1 - End))
                    info.Ratio = (1 - End);
                else if (info.Ratio > (1 - Start))
                    info.Ratio = (1 - Start);
            }
            else if (info.Direction == DirectionEnum.StartToEnd)//和路线方向相同
            {
                if (info.Ratio > End)
                    info.Ratio = End;
                else if (info.Ratio < Start)
                    info.Ratio = Start;
            }
        }

        #region Conveyor

        /// <summary>
        /// Advances every cargo on the path by one step, after first pulling in cargo that waits on
        /// other conveyors at this path's window ends. The step arrives in model units and is
        /// converted here with API.ToPixelSize. The raw value goes to PlaceOnConveyorStatic, which
        /// does its own conversion.
        /// </summary>
        public static void ConveyorMoveStatic(IPath path, DirectionEnum direction, double _distance)
        {
            var distance = API.ToPixelSize(_distance);
            // Every other conveyor in the global path list is scanned, whether or not it touches
            // this one; only distance to the limit points decides a transfer.
            var allConveyors = Global.Instance.Paths.Where(x => x.IsConveyor && x != path).ToList();
            foreach (var other in allConveyors)
            {
                #region 入
                //判断流出到此路线
                var cargos11 = other.MovementCargos?.Where(x => path.ConveyorLimitPoints != null && GeometryHelper.Dist(path.ConveyorLimitPoints.FirstOrDefault(), x.Position) < 5)?.ToList();
                // Cargo within 5 units of the first limit point, the window start, moves here
                // travelling StartToEnd. The test needs ConveyorLimitPoints, so a path that has
                // never run through ConveyorIntersection takes nothing.
                if (cargos11?.Count > 0)
                {
                    foreach (var info in cargos11)
                    {
                        // The cargo is taken from the other conveyor first and then placed here,
                        // with its last position and tangent kept as OriginPosition and
                        // OriginTangent. Its starting ratio comes from the step distance, not from
                        // where it was.
                        var cargo = TakeFromConveyorStatic(other, info.Cargo);
                        PlaceOnConveyorStatic(path, cargo, DirectionEnum.StartToEnd, _distance, info.Position, info.Tangent);
                    }
                }
                // Cargo near the last limit point, the window end, enters travelling EndToStart
                // instead.
                var cargos12 = other.MovementCargos?.Where(x => path.ConveyorLimitPoints != null && GeometryHelper.Dist(path.ConveyorLimitPoints.LastOrDefault(), x.Position) < 5)?.ToList();
                if (cargos12?.Count > 0)
                {
                    foreach (var info in cargos12)
                    {
                        var cargo = TakeFromConveyorStatic(other, info.Cargo);
                        PlaceOnConveyorStatic(path, cargo, DirectionEnum.EndToStart, _distance, info.Position, info.Tangent);
                    }
                }
                #endregion
            }
            //路线上的货物也要往前推
            if (path.MovementCargos?.Count > 0)
            {
                // This loop runs over the list after the transfers above, so cargo placed earlier
                // in this same call also takes this step.
                path.MovementCargos.Foreach(info =>
                {
                    // The step ratio is the pixel distance divided by the cargo path's PathLength.
                    // A 20 px step on a 400 px path gives 0.05, so a cargo at 0.30 travelling the
                    // same way as direction moves to 0.35, and one travelling the other way moves
                    // to 0.25, before LimitRatio clamps it.
                    var ratio = (distance / info.On.PathLength);
                    info.Ratio += info.Direction == direction ? ratio : -ratio;
                    LimitRatio(info);
                    // Calc runs after clamping, so anything it derives from Ratio uses the clamped
                    // value.
                    info.Calc();
                });
            }
            // The redraw is requested once per call, after all cargo has moved.
            path.SafeInvalidate();
        }
        /// <summary>
        /// Adds a cargo to the path at distance / PathLength from its travel start, clamped by
        /// LimitRatio, and creates the list on first use. A cargo reference already on this path
        /// keeps its entry and position, but the path is still invalidated.
        /// </summary>
        public static void PlaceOnConveyorStatic(IPath path, ICargoBase cargo, DirectionEnum direction, double _distance, Point? originPos, double? originTangent)
        {
            var distance = API.ToPixelSize(_distance);
            if (path.MovementCargos == null)
                path.MovementCargos = new SmartArray<MovementCargoInfo>();
            // A converted distance of 0 gives ratio 0. LimitRatio then lifts it to Start for
            // StartToEnd or to 1 - End for EndToStart, and leaves it at 0 when the path has no
            // limits.
            var ratio = distance / path.PathLength;
            if (!path.MovementCargos.Where(x => x.Cargo == cargo).Any())
            {
                // OriginPosition and OriginTangent stay null when the call comes through
                // PlaceOnConveyor's defaults.
                var oneInfo = new MovementCargoInfo() { Cargo = cargo, Ratio = ratio, On = path, Direction = direction, OriginPosition = originPos, OriginTangent = originTangent };
                LimitRatio(oneInfo);
                oneInfo.Calc();
                path.MovementCargos.Add(oneInfo);
            }
            path.SafeInvalidate();
        }
        /// <summary>
        /// Removes the first entry holding this exact cargo reference and returns that cargo. It
        /// returns null when the list is missing or the cargo is not on this path, and it redraws
        /// only when something was removed.
        /// </summary>
        public static ICargoBase TakeFromConveyorStatic(IPath path, ICargoBase cargo)
        {
            if (path.MovementCargos == null)
                return null;
            var one = path.MovementCargos.Where(x => x.Cargo == cargo).FirstOrDefault();
            if (one != null)
            {
                path.MovementCargos.Remove(one);
                path.SafeInvalidate();
                return one.Cargo;
            }
            return null;
        }
        /// <summary>
        /// Moves a cargo already on the path to an absolute position: distance / PathLength,
        /// clamped to 0..1 and then to the LimitRatio window. A missing list or unknown cargo is
        /// ignored. With PathLength 200 px and a converted distance of 250 px, the ratio 1.25
        /// becomes 1 and then End.
        /// </summary>
        public static void ChangeCargoRatioOnConveyorStatic(IPath path, ICargoBase cargo, double _distance)
        {
            var distance = API.ToPixelSize(_distance);
            if (path.MovementCargos == null)
                return;
            var one = path.MovementCargos.Where(x => x.Cargo == cargo).FirstOrDefault();
            if (one == null)
                return;
            var ratio = distance / path.PathLength;
            ratio = ratio > 1 ? 1 : ratio;
            ratio = ratio < 0 ? 0 : ratio;
            one.Ratio = ratio;
            LimitRatio(one);
            one.Calc();
            path.SafeInvalidate();
        }
        /// <summary>
        /// Computes once per path the window that cargo may occupy, by finding where other
        /// conveyors cross this path. It acts only while ConveyorLimitRatios is null, so a
        /// recompute needs that list set back to null. The crossings are gathered, filtered and
        /// sorted, Start and End are picked the same way LimitRatio picks them, and those two ends
        /// become ConveyorLimitPoints.
        /// </summary>
        public static void ConveyorIntersection(IPath path)
        {
            if (path.ConveyorLimitRatios == null)
            {
                path.ConveyorLimitRatios = new List<double>();
                // Both lists are created together in this branch, so ConveyorLimitPoints is set
                // whenever this branch has run.
                path.ConveyorLimitPoints = new List<Point>();
                var all = new List<double>();
                //求出不允许经过的区域
                var allConveyors = Global.Instance.Paths.Where(x => x.IsConveyor && x != path).ToList();
                foreach (var other in allConveyors)
                {
                    // Each hit's Left and Right are compared with 0..1 thresholds, and Left is
                    // kept as a ratio along this path.
                    var res1 = PathHelper.Intersect(path, other, true);
                    if (res1.Count > 0)
                    {
                        // A hit counts only if it lies strictly between 0.02 and 0.98 on at least
                        // one of the two paths, so two conveyors meeting end to end add no limit.
                        // Only the first such hit from each other conveyor is used.
                        var cross = res1.Where(x => (x.Left > 0.02 && x.Left < 0.98) || (x.Right > 0.02 && x.Right < 0.98)).ToList();
                        if (cross.Count > 0)
                        {
                            var ratio = cross.FirstOrDefault().Left;
                            all.Add(ratio);
                        }
                    }
                }
                // Exact 0 and 1 are dropped and equal values are merged before sorting, so a ratio
                // shared by two conveyors counts once.
                all = all.Where(x => x != 0 && x != 1).ToList();
                all = all.Distinct().ToList();
                if (all.Count > 0)
                {
                    // For example, hits at 0.8, 0.25 and 0.4 sort to [0.25, 0.4, 0.8], making
                    // Start 0.25 and End 0.8. The middle value stays in the list but does not
                    // bound the window.
                    path.ConveyorLimitRatios = all.OrderBy(x => x).ToList();
                    double Start = 0;
                    double End = 1;
                    if (path.ConveyorLimitRatios.Count > 0)
                    {
                        if (path.ConveyorLimitRatios.Where(x => x < 0.5).Any())
                            Start = path.ConveyorLimitRatios.FirstOrDefault();

                        if (path.ConveyorLimitRatios.Where(x => x >= 0.5).Any())
                        {
                            End = path.ConveyorLimitRatios.LastOrDefault();
                        }
                    }

                    // The (float) casts select the parameter overload of GetPosAndTangent, so
                    // Start and End are read as positions along the path rather than as distances.
                    path.GetPosAndTangent(path.GetStartPoint(), (float)Start, out var pos1, out var tangent1);
                    path.GetPosAndTangent(path.GetStartPoint(), (float)End, out var pos2, out var tangent2);
                    path.ConveyorLimitPoints.Add(pos1);
                    path.ConveyorLimitPoints.Add(pos2);
                }
                else
                {
                    // With no crossings the window is the whole path, and its limit points are the
                    // path's endpoints.
                    path.ConveyorLimitPoints.Add(path.GetStartPoint());
                    path.ConveyorLimitPoints.Add(path.GetEndPoint());
                }
            }
        }
        #endregion

        /// <summary>
        /// Generate Bézier curve
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool BezierGenerator(IPath path)
        {
            // Replaces a path that links exactly two neighbours with a cubic Bézier item joining
            // their touching endpoints, then deletes this path and returns true. It returns false
            // and changes nothing unless the path has exactly two relations, reaching two
            // different paths at its start and end. Each neighbour must also list this path back,
            // and Global.Canvas.GetPathRadian must give a direction at both touching ends.
            if (path.RelationPathInfos.Count != 2)
                return false;
            #region 求相邻节点的两头
            var running1 = path.RelationPathInfos.Where(x => x.ConnectType == RelationTypeEnum.StartPoint).FirstOrDefault()?.Other;
            var running2 = path.RelationPathInfos.Where(x => x.ConnectType == RelationTypeEnum.EndPoint).FirstOrDefault()?.Other;
            if (running1 != null && running2 != null && running1 != running2)
            {
                // The neighbour's own relation record tells which of its ends touches this path,
                // and so whether p1 or p2 comes from its start or its end.
                var res1 = running1.RelationPathInfos.Where(x => x.Other == path).FirstOrDefault()?.ConnectType;
                var res2 = running2.RelationPathInfos.Where(x => x.Other == path).FirstOrDefault()?.ConnectType;
                if (res1 != null && res2 != null)
                {
                    var p1 = res1 == RelationTypeEnum.StartPoint ? running1.GetStartPoint() : running1.GetEndPoint();
                    var p2 = res2 == RelationTypeEnum.StartPoint ? running2.GetStartPoint() : running2.GetEndPoint();

                    // These are the neighbours' radians at the touching ends. The control points
                    // below are placed along t + π, the reverse of the value returned here.
                    var t1 = Global.Canvas.GetPathRadian(running1, res1.Value);
                    var t2 = Global.Canvas.GetPathRadian(running2, res2.Value);
                    if (t1 != null && t2 != null)
                    {
                        var xDist = Math.Abs(p1.X - p2.X);
                        var yDist = Math.Abs(p1.Y - p2.Y);
                        // A fixed factor that scales every control-arm length.
                        var eps = 0.594;
                        var dist = Math.Sqrt(xDist * xDist + yDist * yDist);

                        var t11 = GeometryHelper.Radian(p1, p2, 0);
                        var t22 = GeometryHelper.Radian(p2, p1, 0);

                        // diff is the StdDiff between the reversed end direction and the straight
                        // line towards the other endpoint.
                        var diff1 = GeometryHelper.StdDiff(t1 + Math.PI, t11);
                        var diff2 = GeometryHelper.StdDiff(t2 + Math.PI, t22);

                        // Arm length is |dist · cos(diff) · eps|. For endpoints 100 apart, an end
                        // already facing the other point (diff 0) gets an arm of 59.4, while one
                        // at a right angle (diff π/2) gets 0, which leaves its control point on
                        // the endpoint.
                        var len1 = Math.Abs(dist * Math.Cos(diff1) * eps);
                        var len2 = Math.Abs(dist * Math.Cos(diff2) * eps);

                        var c1 = GeometryHelper.PointOnCircle(p1, len1, t1.Value + Math.PI);
                        var c2 = GeometryHelper.PointOnCircle(p2, len2, t2.Value + Math.PI);

                        // P1 and P2 are the neighbours' endpoints and C1 and C2 the control
                        // points. CalcBound must run after all four are set so the bound covers
                        // the new curve.
                        var info = new BradeZo.Items.Bezier();
                        (info.View as BezierView).P1 = p1;
                        (info.View as BezierView).P2 = p2;
                        (info.View as BezierView).C1 = c1;
                        (info.View as BezierView).C2 = c2;
                        info.View.CalcBound();

                        // The new item goes to the editor network when one is set; otherwise it
                        // goes to the network of this path's model.
                        var network = Global.Instance.AgvMapEditorObjectNetWork == null ? path.Model.Network : Global.Instance.AgvMapEditorObjectNetWork;
                        Global.Instance.AddItems(info, Global.Instance.CurrentLayer, network);
                        // This path is deleted only after the curve has been added.
                        path.Delete(true);
                        return true;
                    }
                }
            }
            #endregion
            return false;
        }
        /// <summary>
        /// Creates a station centred on point that shares the path model's Dot and its name, and
        /// adds it to the current layer using the same network choice as BezierGenerator. It
        /// returns null and adds nothing when path or its Model is null, and it does not link the
        /// station to this path.
        /// </summary>
        public static IStation AddStationBase(IPath path, Point point)
        {
            if (path?.Model == null)
                return null;
            Items.Station stationBase = new Items.Station();
            stationBase.DotInfoName = path.Model.Dot.Name;
            stationBase.Dot = path.Model.Dot;
            var view = stationBase.View as StationView;
            // Position is the view's top-left corner, so half the view size is subtracted: a 40 ×
            // 20 view placed at (100, 100) gets Position (80, 90).
            view.Position = point + new System.Windows.Vector(-view.Size.Width / 2, -view.Size.Height / 2);
            view.CalcBound();
            var network = Global.Instance.AgvMapEditorObjectNetWork == null ? path.Model.Network : Global.Instance.AgvMapEditorObjectNetWork;
            Global.Instance.AddItems(stationBase, Global.Instance.CurrentLayer, network);
            return stationBase;
        }
        /// <summary>
        /// DrawRouteWith applies this to textPaint, and DrawRestriction to potPaint, just before
        /// drawing. Whatever it changes on those shared paints carries over to the next path that
        /// uses them unless that path changes it again.
        /// </summary>
        public void ChangeAlpha(SKPaint paint);
        /// <summary>
        /// These colours and sizes are shared by the tag and icon drawing of every path.
        /// </summary>
        public static SKColor virtualRouteWithColor = CoreHelper.ToColor("#46A8A2").ToSKColor();
        public static Color virtualRouteWithTextColor = CoreHelper.ToColor("#2C4C4A");
        public static SKColor simpleColor = CoreHelper.ToColor("#64854E").ToSKColor();
        public static SKColor backColor = CoreHelper.ToColor("#A9EC7B").ToSKColor();
        public static Color textColor = CoreHelper.ToColor("#4A5F3D");
        /// <summary>
        /// widthTmp is the minimum tag width and heightTmp the tag height, in units before
        /// DrawingAsset.ConvertWithScale.
        /// </summary>
        public static double widthTmp = 25;
        public static double heightTmp = 13;

        /// <summary>
        /// Holds the typeface that the default font manager matches for this family name and can
        /// render the given character. It is resolved once, when the interface's statics are
        /// initialized.
        /// </summary>
        public static SKTypeface chinese = SKFontManager.Default.MatchCharacter("Courier New", '年');
        /// <summary>
        /// A single paint shared by every path. DrawRouteWith overwrites TextSize on each call and
        /// ChangeAlpha may alter it further. IsAntialias is read from Global.Instance only when
        /// this static is initialized, so later changes to MapIsAntialias do not reach it.
        /// </summary>
        public static SKPaint textPaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#F0F0F0").ToSKColor(),
            IsAntialias = Global.Instance.MapIsAntialias,
            Style = SKPaintStyle.Fill,
            TextAlign = SKTextAlign.Center,
            TextSize = 30,
            Typeface = chinese
        };
        public static SKPaint MarkInfoPaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#B3FF80").ToSKColor(),
            IsAntialias = false,
            Style = SKPaintStyle.Fill
        };
        public static SKPaint MarkInfoPaintCheckPoint = new SKPaint
        {
            Color = CoreHelper.ToColor("#C900FF").ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill
        };
        public static SKPaint MarkInfoPaintCheckPointLine = new SKPaint
        {
            Color = CoreHelper.ToColor("#C900FF").ToSKColor(),
            StrokeWidth = 2,
            IsAntialias = true,
            Style = SKPaintStyle.Fill
        };
        public static SKPaint MarkInfoPaintRed = new SKPaint
        {
            Color = CoreHelper.ToColor("#D63939").ToSKColor(),
            IsAntialias = false,
            Style = SKPaintStyle.Fill
        };
        public static SKPaint MarkInfoPaintYellow = new SKPaint
        {
            Color = CoreHelper.ToColor("#FC9913").ToSKColor(),
            IsAntialias = false,
            Style = SKPaintStyle.Fill
        };

        /// <summary>
        /// Tag colours for the virtual route count, chosen in DrawRouteWith by how many entries
        /// have a known entry side: up to 1, 2, 3, 4, or more than 4.
        /// </summary>
        public static SKColor virtualRouteWithColor_Normal = CoreHelper.ToColor("#7CD64E").ToSKColor();
        public static SKColor virtualRouteWithColor_Little = CoreHelper.ToColor("#CEC94D").ToSKColor();
        public static SKColor virtualRouteWithColor_Middle = CoreHelper.ToColor("#ECB83C").ToSKColor();
        public static SKColor virtualRouteWithColor_Hot = CoreHelper.ToColor("#E18337").ToSKColor();
        public static SKColor virtualRouteWithColor_VeryHot = CoreHelper.ToColor("#EF3F3F").ToSKColor();
        /// <summary>
        /// Fill colours for each kind of restriction icon. The matching ...2 colour below is passed
        /// as the second colour of the same icon.
        /// </summary>
        public static SKColor GreenColor = CoreHelper.ToColor("#8BC100").ToSKColor();
        public static SKColor RedColor = CoreHelper.ToColor("#C12500").ToSKColor();
        public static SKColor OrangeColor = CoreHelper.ToColor("#DCB600").ToSKColor();
        public static SKColor PurpleColor = CoreHelper.ToColor("#B01596").ToSKColor();
        public static SKColor AllowBackwardColor = CoreHelper.ToColor("#2AABE7").ToSKColor();
        public static SKColor PBSColor = CoreHelper.ToColor("#2A62E7").ToSKColor();

        public static SKColor circle2 = CoreHelper.ToColor("#8BC100").ToSKColor();
        public static SKColor GreenColor2 = CoreHelper.ToColor("#508BC100").ToSKColor();
        public static SKColor RedColor2 = CoreHelper.ToColor("#50C12500").ToSKColor();
        public static SKColor OrangeColor2 = CoreHelper.ToColor("#50DCB600").ToSKColor();
        public static SKColor PurpleColor2 = CoreHelper.ToColor("#50B01596").ToSKColor();
        public static SKColor AllowBackwardColor2 = CoreHelper.ToColor("#502AABE7").ToSKColor();
        public static SKColor PBSColor2 = CoreHelper.ToColor("#502A62E7").ToSKColor();

        public static SKColor strokeColor = CoreHelper.ToColor("#FFFFFF").ToSKColor();
        /// <summary>
        /// Restriction icon geometry before scaling: icons are 2 · radius square, and arrow heads
        /// reach arrowLength back from the tip.
        /// </summary>
        public static double radius = 10;
        public static double arrowLength = 5;
        public static double stroke = 0;

        public static SKPaint potPaint = new SKPaint
        {
            Color = CoreHelper.ToColor("#FFFFFF").ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill
        };
        /// <summary>
        /// Image file drawn for MustWith and MustDontWith restrictions, built from the application
        /// directory. DrawingAsset.SKImageLib is indexed by this path string.
        /// </summary>
        public static string notSupport = Associate.GetApplicationDirectory() + $"\\Resources\\SysImgs\\不支持.png";
        /// <summary>
        /// @StaticMethod
        /// </summary>
        internal static void DrawCargoOnConveyor(SKCanvas canvas, IPath path)
        {
            // Draws each ICargo on a conveyor path as an image rotated to its tangent and centred
            // on its position. Non-conveyor paths, paths without cargo and entries whose cargo is
            // not an ICargo draw nothing.
            if (!path.IsConveyor)
                return;
            if (path.MovementCargos?.Count > 0)
            {
                // The project resource directory is the folder of the current project file joined
                // with the project name as returned by SCanvas.PureString. Image paths starting
                // with \Images are resolved under it; any other path is used as given.
                var ProfPath = Path.GetDirectoryName(Global.Instance.CurrentProjectPath);
                var ProjResDir = ProfPath + "\\" + SCanvas.PureString(DataModel.model.ProjectName);
                path.MovementCargos.Foreach(info =>
                {
                    if (info.Cargo is ICargo model)
                    {
                        string image = "";
                        string imagePath = model.Info.ImagePath;
                        if (imagePath.StartsWith("\\Images"))
                            image = ProjResDir + imagePath;
                        else
                            image = imagePath;
                        SKImage skImage = null;
                        // An empty path falls back to a generated placeholder image.
                        if (string.IsNullOrEmpty(image))
                            skImage = SDrawing.DrawNoPicCargoImage();
                        else
                            skImage = DrawingAsset.SKImageLib[image].SKImageSource;

                        var position = info.Position;
                        var tangent = info.Tangent;
                        //绘制货物
                        var width = API.ToPixelSize(path.ConveyorWidth) * 0.8;
                        var height = API.ToPixelSize(path.ConveyorWidth) * 0.8;
                        if (model.Info.Size.Width != 0 && model.Info.Size.Length != 0)
                        {
                            width = API.ToPixelSize(model.Info.Size.Width);
                            height = API.ToPixelSize(model.Info.Size.Length);
                        }
                        // The canvas is rotated about the cargo position by its tangent in
                        // degrees, and the image is drawn centred on that position. Save and
                        // Restore keep the rotation from affecting later drawing.
                        canvas.Save();
                        var offsetCargo = position - new System.Windows.Vector(width / 2, height / 2);
                        canvas.RotateDegrees((float)GeometryHelper.RadianToAngle(tangent), DrawingAsset.ConvertPoint(position).X, DrawingAsset.ConvertPoint(position).Y);
                        DrawingAsset.DrawImage(canvas, skImage, DrawingAsset.ConvertPoint(offsetCargo), DrawingAsset.ConvertSize(new System.Windows.Size(width, height)));
                        canvas.Restore();
                    }
                });
            }
        }

        /// <summary>
        /// @StaticMethod
        /// </summary>
        internal static void DrawRouteWith(SKCanvas canvas, IPath path)
        {
            // Draws, in order, the length label, the restriction icons and the route count tags.
            // The label appears only when ShowRoadLength is on and the path is not an
            // ElevatorPathView. Restrictions always go to DrawRestriction, which applies its own
            // check, and the tags appear only when ShowRouteWithTag is on.
            if (Global.Instance.ShowRoadLength)
            {
                // don't draw text on elevator
                if (!(path is ElevatorPathView))
                {
                    textPaint.TextSize = DrawingAsset.ConvertWithScale(10);
                    path.ChangeAlpha(textPaint);
                    // When zoomed out far enough that the converted text size falls below 2.5, the
                    // label is skipped.
                    if (textPaint.TextSize >= 2.5)
                    {
                        if (path.GetPosAndTangent(path.GetStartPoint(), 0.5f, out var position, out var tangent))
                        {
                            // The label is offset perpendicular to the tangent by half of 1.25
                            // times the stroke width, with a negative sign, so a stroke of 8
                            // shifts it 5 units. This line requires the path to be an SDrawing.
                            var unit = -((path as SDrawing).GetStrokeWidth() * 1.25) / 2;
                            var angle = tangent + Math.PI / 2;
                            var textPos = new Point(position.X + unit * Math.Cos(angle), position.Y + unit * Math.Sin(angle));
                            // RealPathLength is multiplied by 1000 and floored, so 2.3456 prints
                            // as 2345.
                            var d = Math.Floor(path.RealPathLength * 1000);
                            var Text = d.ToString();
                            var textLoc = DrawingAsset.ConvertPoint(textPos);

                            canvas.Save();

                            // The text is rotated to the tangent at parameter 0.5, so it follows
                            // the path there.
                            canvas.RotateRadians((float)tangent, textLoc.X, textLoc.Y);
                            canvas.DrawText(Text, textLoc, textPaint);

                            canvas.Restore();
                        }
                    }
                }
            }

            DrawRestriction(canvas, path);

            if (!Global.Instance.ShowRouteWithTag)
                return;
            Point p;
            Point topLeft;
            if (path.VirtualRouteWiths?.Count > 0)
            {
                // Entries are counted by the side their route enters from. Entries without a
                // RouteItem count on neither side but are still included in the total printed
                // between the marks.
                int count1 = path.VirtualRouteWiths.Where(x => x?.RouteItem?.PathDir.InFrom == InFromEnum.Start).Count();
                int count2 = path.VirtualRouteWiths.Where(x => x?.RouteItem?.PathDir.InFrom == InFromEnum.End).Count();
                p = path.MiddlePoint + new System.Windows.Vector(0, heightTmp + 2);
                // The tag is 10 units wide per counted entry plus 10, never less than widthTmp: 2
                // + 1 entries give 40, and a single entry gives 25. It sits heightTmp + 2 below
                // the midpoint, clear of the route tag drawn at the midpoint itself.
                var tagWidth = (count1 + count2 + 1) * 10d;
                var widthTmp1 = tagWidth < widthTmp ? widthTmp : tagWidth;
                topLeft = p + new System.Windows.Vector(-widthTmp1 / 2, -heightTmp / 2);
                var trueCount = count1 + count2;
                var PathColor = virtualRouteWithColor_Normal;
                if (trueCount <= 1)
                    PathColor = virtualRouteWithColor_Normal;
                else if (trueCount <= 2)
                    PathColor = virtualRouteWithColor_Little;
                else if (trueCount <= 3)
                    PathColor = virtualRouteWithColor_Middle;
                else if (trueCount <= 4)
                    PathColor = virtualRouteWithColor_Hot;
                else if (trueCount > 4)
                    PathColor = virtualRouteWithColor_VeryHot;

                DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(topLeft).ToPoint(), DrawingAsset.ConvertWithScale(widthTmp1), DrawingAsset.ConvertWithScale(heightTmp),
                    PathColor, DrawingAsset.ConvertWithScale(0), virtualRouteWithColor, DrawingAsset.ConvertWithScale(4)
                    );
                // The text is one = per start entry, then the total count, then one + per end
                // entry, so two start entries, one end entry and three in total print ==3+.
                string lChar = "";
                string rChar = "";
                for (int i = 0; i < count1; i++)
                    lChar += "=";
                for (int i = 0; i < count2; i++)
                    rChar += "+";
                DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(p), string.Format("{0}{1}{2}", lChar, path.VirtualRouteWiths.Count, rChar), virtualRouteWithTextColor, textAlign: SKTextAlign.Center, fontSize: DrawingAsset.ConvertWithScale(10));
            }

            // The route tag is a fixed widthTmp × heightTmp box at the midpoint showing the
            // RouteWiths count; CalcDrawRouteWith returns its bound.
            if (path.RouteWiths == null || path.RouteWiths.Count == 0)
                return;
            p = path.MiddlePoint;
            topLeft = p + new System.Windows.Vector(-widthTmp / 2, -heightTmp / 2);

            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(topLeft).ToPoint(), DrawingAsset.ConvertWithScale(widthTmp), DrawingAsset.ConvertWithScale(heightTmp),
                backColor, DrawingAsset.ConvertWithScale(1), simpleColor, DrawingAsset.ConvertWithScale(4)
                );
            DrawingAsset.DrawText(canvas, DrawingAsset.ConvertPoint(p), $"{path.RouteWiths.Count}", textColor, textAlign: SKTextAlign.Center, fontSize: DrawingAsset.ConvertWithScale(10));
        }

        /// <summary>
        /// @StaticMethod
        /// </summary>
        internal static void DrawRestriction(SKCanvas canvas, IPath path)
        {
            // Lays out the path's restrictions as a grid of icons around MiddlePoint, and only
            // when NeedRestrictionCache is set. The icon count picks the grid: 1 icon at scale 1,
            // 2 in one row or 3–4 in a 2 × 2 grid at 0.75, and 5 or more three per row at 0.5.
            // Cells are 18 units apart, with the first cell offset so the full grid centres on the
            // midpoint. With no restrictions the 2 × 2 branch is chosen and nothing is drawn.
            if (!path.NeedRestrictionCache)
                return;
            Point bP;
            bP = new Point();
            double x = 0;
            double y = 0;
            int countX = 0;
            int countY = 0;
            var Scale = 1f;
            if (path.Restrictions.Count == 1)
            {
                bP = path.MiddlePoint + new System.Windows.Vector(0 - 0, 0);
                x = 0;
                y = 0;
                countX = 1;
                countY = 1;
                Scale = 1f;
            }
            else if (path.Restrictions.Count == 2)
            {
                bP = path.MiddlePoint + new System.Windows.Vector(0 - 9, 0);
                x = 18;
                y = 0;
                countX = 2;
                countY = 1;
                Scale = 0.75f;
            }
            else if (path.Restrictions.Count <= 4)
            {
                bP = path.MiddlePoint + new System.Windows.Vector(0 - 9, 0 - 9);
                x = 18;
                y = 18;
                countX = 2;
                countY = 2;
                Scale = 0.75f;
            }
            else if (path.Restrictions.Count <= 6)
            {
                bP = path.MiddlePoint + new System.Windows.Vector(0 - 18, 0 - 9);
                x = 18;
                y = 18;
                countX = 3;
                countY = 2;
                Scale = 0.5f;
            }
            else
            {
                bP = path.MiddlePoint + new System.Windows.Vector(0 - 18, 0 - 9);
                x = 18;
                y = 18;
                countX = 3;
                countY = 2;
                Scale = 0.5f;
            }

            int idxX = 0;
            int idxY = 0;
            var p = bP;
            // Cells fill left to right. When idxX reaches the last column it is set to -1, so the
            // increment at the end brings it to 0 on the next row. Four icons land at (0,0),
            // (1,0), (0,1) and (1,1); beyond six, rows keep growing downwards because countY is
            // never checked.
            foreach (var one in path.Restrictions)
            {
                p = bP + new System.Windows.Vector(x * idxX, y * idxY);
                // Angle restrictions add 90 degrees to turn the upright cached arrow, and each
                // kind passes its own colour pair.
                if (one is WorkTrueAngleRestriction wta)
                    DrawRestrictionAngle(canvas, wta.WorkTrueAngle + 90, GreenColor, strokeColor, GreenColor2, p, Scale);
                else if (one is ForbiddenAngleRestriction fa)
                    DrawRestrictionAngle(canvas, fa.ForbiddenAngle + 90, RedColor, strokeColor, RedColor2, p, Scale);
                else if (one is AdditionAngleRestriction aa)
                    DrawRestrictionAngle(canvas, aa.AdditionAngle + 90, OrangeColor, strokeColor, OrangeColor2, p, Scale);
                else if (one is RouteDirectionRestriction rd)
                    DrawRestrictionAngle(canvas, rd.RouteDirection + 90, PurpleColor, strokeColor, PurpleColor2, p, Scale);
                else if (one is ForbiddenRotateRestriction fr)
                    DrawForbiddenRotate(canvas, RedColor, strokeColor, RedColor2, p, Scale);
                else if (one is ForbiddenBackwardRestriction fb)
                    DrawForbiddenBackward(canvas, RedColor, strokeColor, RedColor2, p, Scale);
                else if (one is ForbiddenOffsetRestriction fo)
                    DrawForbiddenOffset(canvas, RedColor, strokeColor, RedColor2, p, Scale);
                else if (one is ForbiddenGoRestriction fg)
                    DrawForbiddenGo(canvas, RedColor, strokeColor, RedColor2, p, Scale);
                else if (one is AllowBackwardRestriction ab)
                    DrawAllowBackward(canvas, AllowBackwardColor, strokeColor, AllowBackwardColor2, p, Scale);
                else if (one is OnOffPBSRestriction pb)
                    DrawOnOffPBS(canvas, PBSColor, strokeColor, PBSColor2, p, Scale);
                else if (one is MustWithRotateRestriction mw)
                {
                    // These two kinds show the notSupport image, 16 units square and centred on
                    // the cell, with the canvas scaled about bP, the grid's first cell.
                    canvas.Save();
                    canvas.Scale(Scale, Scale, DrawingAsset.ConvertPoint(bP).X, DrawingAsset.ConvertPoint(bP).Y);
                    var topLeft = bP + new System.Windows.Vector(-radius, -radius);
                    var resImg = DrawingAsset.SKImageLib[notSupport].SKImageSource;
                    var offset = new Point(-DrawingAsset.ConvertWithScale(8), -DrawingAsset.ConvertWithScale(8));
                    DrawingAsset.DrawImage(canvas, resImg, DrawingAsset.AddOffset(DrawingAsset.ConvertPoint(p), offset), DrawingAsset.ConvertSize(new System.Windows.Size(16, 16)));

                    canvas.Restore();
                }
                else if (one is MustDontWithRotateRestriction md)
                {
                    canvas.Save();
                    canvas.Scale(Scale, Scale, DrawingAsset.ConvertPoint(bP).X, DrawingAsset.ConvertPoint(bP).Y);
                    var topLeft = bP + new System.Windows.Vector(-radius, -radius);
                    var resImg = DrawingAsset.SKImageLib[notSupport].SKImageSource;
                    var offset = new Point(-DrawingAsset.ConvertWithScale(8), -DrawingAsset.ConvertWithScale(8));
                    DrawingAsset.DrawImage(canvas, resImg, DrawingAsset.AddOffset(DrawingAsset.ConvertPoint(p), offset), DrawingAsset.ConvertSize(new System.Windows.Size(16, 16)));

                    canvas.Restore();
                }
                // A global restriction gets an extra dot of radius 2 at (+7.5, -7.5) from the cell
                // centre, 2.5 units inside the icon's corner, scaled about the cell.
                if (one.Global)
                {
                    canvas.Save();
                    canvas.Scale(Scale, Scale, DrawingAsset.ConvertPoint(p).X, DrawingAsset.ConvertPoint(p).Y);
                    path.ChangeAlpha(potPaint);
                    canvas.DrawCircle(DrawingAsset.ConvertPoint(p + new System.Windows.Vector(radius - 2.5, 0 - radius + 2.5)), DrawingAsset.ConvertWithScale(2), potPaint);
                    canvas.Restore();
                }
                if (idxX >= countX - 1)
                {
                    idxX = -1;
                    idxY++;
                }
                idxX++;
            }
        }
        /// <summary>
        /// @StaticMethod
        /// </summary>
        public static void DrawRestrictionAngle(SKCanvas canvas, double angle, SKColor fill, SKColor strokeColor, SKColor strokeColor2, Point center, float scale)
        {
            // The image is built once per colour combination and cached under this key; later
            // calls reuse the cached bitmap.
            var image = DrawingAsset.SKImageInfo.GetSKImage($"DrawRestrictionAngle_{fill}_{strokeColor}_{strokeColor2}", () =>
            {
                // The bitmap is radius · 2 + 4 pixels square (24 with radius 10), leaving 2 pixels
                // round the rounded square. Drawing inside it uses raw units without DrawingAsset
                // conversion, and scaling happens when the image is drawn. The cache key holds
                // only the colours, so a change to radius after the first build does not reach
                // images already cached.
                var bitmap = new SKBitmap((int)(radius * 2) + 4, (int)(radius * 2) + 4, false);
                using (var innerCanvas = new SKCanvas(bitmap))
                {
                    innerCanvas.Clear(SKColors.Transparent); //用透明色清理画布
                    var c = new Point(radius + 2, radius + 2);
                    var topLeft = c + new System.Windows.Vector(-radius, -radius);

                    DrawingAsset.DrawRoundRect(innerCanvas, topLeft, radius * 2, radius * 2, fill, BradeZo.Model.Interface.IStation.boundStroke, strokeColor2, 5);

                    using (var path = new SKPath())
                    using (var paint = new SKPaint())
                    {
                        // The arrow is a vertical shaft of half-length radius - 3 (7) through the
                        // centre. Two head strokes run from its top end, arrowLength across and
                        // arrowLength down.
                        var l = radius - 3;

                        var p = c + new System.Windows.Vector(0, -l);
                        var Bottom = c + new System.Windows.Vector(0, l);

                        path.MoveTo(p.ToSKPoint());
                        path.LineTo(Bottom.ToSKPoint());

                        p = c + new System.Windows.Vector(0, -l);
                        var p2 = c + new System.Windows.Vector(-arrowLength, -l + arrowLength);
                        path.MoveTo(p.ToSKPoint());
                        path.LineTo(p2.ToSKPoint());

                        p = c + new System.Windows.Vector(0, -l);
                        p2 = c + new System.Windows.Vector(arrowLength, -l + arrowLength);
                        path.MoveTo(p.ToSKPoint());
                        path.LineTo(p2.ToSKPoint());

                        path.Close();

                        paint.Style = SKPaintStyle.Stroke;
                        paint.StrokeWidth = 2;
                        paint.StrokeJoin = SKStrokeJoin.Round;
                        paint.StrokeCap = SKStrokeCap.Round;
                        paint.Color = strokeColor;
                        paint.IsAntialias = Global.Instance.MapIsAntialias;
                        innerCanvas.DrawPath(path, paint);
                    }
                }
                return SKImage.FromBitmap(bitmap);
            });

            canvas.Save();
            var topLeft1 = center + new System.Windows.Vector(-radius, -radius);
            // The canvas is rotated about the cell centre by angle degrees. The image is then
            // stretched to scale · 2 · radius, with its top-left kept at centre - radius.
            canvas.RotateDegrees((float)angle, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
            var imageSize = new Size(scale * radius * 2, scale * radius * 2);
            DrawingAsset.DrawImage(canvas, image, DrawingAsset.ConvertPoint(topLeft1), DrawingAsset.ConvertSize(imageSize));
            canvas.Restore();
        }
        /// <summary>
        /// @StaticMethod
        /// </summary>
        public static void DrawForbiddenRotate(SKCanvas canvas, SKColor fill, SKColor strokeColor, SKColor strokeColor2, Point center, float scale)
        {
            // Draws the rounded square scaled about center, then a 315-degree circle of radius - 3
            // with a slash across it at 45 and 225 degrees and a two-stroke head on the arc's
            // 0-degree end. The stroke path is scaled about center in the same way, so both layers
            // line up.
            canvas.Save();
            canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
            var topLeft1 = center + new System.Windows.Vector(-radius, -radius);
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(topLeft1).ToPoint(), DrawingAsset.ConvertWithScale(radius * 2), DrawingAsset.ConvertWithScale(radius * 2), fill, DrawingAsset.ConvertWithScale(IStation.boundStroke), strokeColor2, DrawingAsset.ConvertWithScale(5));
            canvas.Restore();

            var cp = DrawingAsset.ConvertPoint(center);
            var pathRadius = DrawingAsset.ConvertWithScale(radius - 3);
            var rect = new SKRect((float)(cp.X - pathRadius), (float)(cp.Y - pathRadius), (float)(cp.X + pathRadius), (float)(cp.Y + pathRadius));
            using (var path = new SKPath())
            using (var paint = new SKPaint())
            {
                var c2 = new Point((radius) * Math.Cos(GeometryHelper.AngleToRadian(225)) + center.X, (radius) * Math.Sin(GeometryHelper.AngleToRadian(225)) + center.Y);
                var c1 = new Point((radius) * Math.Cos(GeometryHelper.AngleToRadian(45)) + center.X, (radius) * Math.Sin(GeometryHelper.AngleToRadian(45)) + center.Y);
                var p1 = new Point((radius - 3) * Math.Cos(GeometryHelper.AngleToRadian(0)) + center.X, (radius - 3) * Math.Sin(GeometryHelper.AngleToRadian(0)) + center.Y);
                var p11 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(155)) + p1.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(155)) + p1.Y);
                var p12 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(65)) + p1.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(65)) + p1.Y);
                // ArcTo with forceMoveTo false on the empty path starts the contour at the
                // 0-degree point and sweeps 315 degrees, leaving a 45-degree gap.
                path.ArcTo(rect, 0, 360 - 45, false);

                path.MoveTo(DrawingAsset.ConvertPoint(c2));
                path.LineTo(DrawingAsset.ConvertPoint(c1));

                path.MoveTo(DrawingAsset.ConvertPoint(p1));
                path.LineTo(DrawingAsset.ConvertPoint(p11));

                path.MoveTo(DrawingAsset.ConvertPoint(p1));
                path.LineTo(DrawingAsset.ConvertPoint(p12));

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
        /// <summary>
        /// @StaticMethod
        /// </summary>
        public static void DrawForbiddenGo(SKCanvas canvas, SKColor fill, SKColor strokeColor, SKColor strokeColor2, Point center, float scale)
        {
            // Draws the same rounded square with a single horizontal bar through the centre, 10
            // units long and 3 wide.
            canvas.Save();
            canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
            var topLeft1 = center + new System.Windows.Vector(-radius, -radius);
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(topLeft1).ToPoint(), DrawingAsset.ConvertWithScale(radius * 2), DrawingAsset.ConvertWithScale(radius * 2), fill, DrawingAsset.ConvertWithScale(IStation.boundStroke), strokeColor2, DrawingAsset.ConvertWithScale(5));
            canvas.Restore();
            var cp = DrawingAsset.ConvertPoint(center);
            var pathRadius = DrawingAsset.ConvertWithScale(radius - 3);
            var rect = new SKRect((float)(cp.X - pathRadius), (float)(cp.Y - pathRadius), (float)(cp.X + pathRadius), (float)(cp.Y + pathRadius));
            using (var path = new SKPath())
            using (var paint = new SKPaint())
            {
                var c1 = center + new System.Windows.Vector(-5, 0);
                var c2 = center + new System.Windows.Vector(5, 0);
                path.MoveTo(DrawingAsset.ConvertPoint(c1));
                path.LineTo(DrawingAsset.ConvertPoint(c2));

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
        /// <summary>
        /// @StaticMethod
        /// </summary>
        public static void DrawForbiddenBackward(SKCanvas canvas, SKColor fill, SKColor strokeColor, SKColor strokeColor2, Point center, float scale)
        {
            // Draws the rounded square crossed by the 45/225-degree slash, with an arrow running
            // from 4 left of centre to 7 right. Its head strokes are 3 long, at 225 and 135
            // degrees from the tip.
            canvas.Save();
            canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
            var topLeft1 = center + new System.Windows.Vector(-radius, -radius);
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(topLeft1).ToPoint(), DrawingAsset.ConvertWithScale(radius * 2), DrawingAsset.ConvertWithScale(radius * 2), fill, DrawingAsset.ConvertWithScale(IStation.boundStroke), strokeColor2, DrawingAsset.ConvertWithScale(5));
            canvas.Restore();
            var cp = DrawingAsset.ConvertPoint(center);
            var pathRadius = DrawingAsset.ConvertWithScale(radius - 3);
            var rect = new SKRect((float)(cp.X - pathRadius), (float)(cp.Y - pathRadius), (float)(cp.X + pathRadius), (float)(cp.Y + pathRadius));
            using (var path = new SKPath())
            using (var paint = new SKPaint())
            {
                //路线
                var c2 = new Point((radius) * Math.Cos(GeometryHelper.AngleToRadian(225)) + center.X, (radius) * Math.Sin(GeometryHelper.AngleToRadian(225)) + center.Y);
                var c1 = new Point((radius) * Math.Cos(GeometryHelper.AngleToRadian(45)) + center.X, (radius) * Math.Sin(GeometryHelper.AngleToRadian(45)) + center.Y);
                //箭头
                var d1 = center + new System.Windows.Vector(0 - 4, 0 - 7);
                var d2 = center + new System.Windows.Vector(0 - 4, 0 + 7);
                var d3 = center + new System.Windows.Vector(0 - 4, 0);
                var d4 = center + new System.Windows.Vector(0 + 7, 0);
                var p1 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(225)) + d4.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(225)) + d4.Y);
                var p2 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(135)) + d4.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(135)) + d4.Y);

                path.MoveTo(DrawingAsset.ConvertPoint(c2));
                path.LineTo(DrawingAsset.ConvertPoint(c1));

                path.MoveTo(DrawingAsset.ConvertPoint(d3));
                path.LineTo(DrawingAsset.ConvertPoint(d4));

                path.MoveTo(DrawingAsset.ConvertPoint(d4));
                path.LineTo(DrawingAsset.ConvertPoint(p1));

                path.MoveTo(DrawingAsset.ConvertPoint(d4));
                path.LineTo(DrawingAsset.ConvertPoint(p2));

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
        /// <summary>
        /// @StaticMethod
        /// </summary>
        public static void DrawForbiddenOffset(SKCanvas canvas, SKColor fill, SKColor strokeColor, SKColor strokeColor2, Point center, float scale)
        {
            // Draws the same as DrawForbiddenBackward plus a vertical bar 14 long at x = -4, at
            // the tail of the arrow.
            canvas.Save();
            canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
            var topLeft1 = center + new System.Windows.Vector(-radius, -radius);
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(topLeft1).ToPoint(), DrawingAsset.ConvertWithScale(radius * 2), DrawingAsset.ConvertWithScale(radius * 2), fill, DrawingAsset.ConvertWithScale(IStation.boundStroke), strokeColor2, DrawingAsset.ConvertWithScale(5));
            canvas.Restore();
            var cp = DrawingAsset.ConvertPoint(center);
            var pathRadius = DrawingAsset.ConvertWithScale(radius - 3);
            var rect = new SKRect((float)(cp.X - pathRadius), (float)(cp.Y - pathRadius), (float)(cp.X + pathRadius), (float)(cp.Y + pathRadius));
            using (var path = new SKPath())
            using (var paint = new SKPaint())
            {
                //路线
                var c2 = new Point((radius) * Math.Cos(GeometryHelper.AngleToRadian(225)) + center.X, (radius) * Math.Sin(GeometryHelper.AngleToRadian(225)) + center.Y);
                var c1 = new Point((radius) * Math.Cos(GeometryHelper.AngleToRadian(45)) + center.X, (radius) * Math.Sin(GeometryHelper.AngleToRadian(45)) + center.Y);
                //箭头
                var d1 = center + new System.Windows.Vector(0 - 4, 0 - 7);
                var d2 = center + new System.Windows.Vector(0 - 4, 0 + 7);
                var d3 = center + new System.Windows.Vector(0 - 4, 0);
                var d4 = center + new System.Windows.Vector(0 + 7, 0);
                var p1 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(225)) + d4.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(225)) + d4.Y);
                var p2 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(135)) + d4.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(135)) + d4.Y);

                path.MoveTo(DrawingAsset.ConvertPoint(c2));
                path.LineTo(DrawingAsset.ConvertPoint(c1));

                path.MoveTo(DrawingAsset.ConvertPoint(d1));
                path.LineTo(DrawingAsset.ConvertPoint(d2));

                path.MoveTo(DrawingAsset.ConvertPoint(d3));
                path.LineTo(DrawingAsset.ConvertPoint(d4));

                path.MoveTo(DrawingAsset.ConvertPoint(d4));
                path.LineTo(DrawingAsset.ConvertPoint(p1));

                path.MoveTo(DrawingAsset.ConvertPoint(d4));
                path.LineTo(DrawingAsset.ConvertPoint(p2));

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
        /// <summary>
        /// @StaticMethod
        /// </summary>
        public static void DrawAllowBackward(SKCanvas canvas, SKColor fill, SKColor strokeColor, SKColor strokeColor2, Point center, float scale)
        {
            // Draws two vertical shafts 14 long, at x = -4 and x = +4, with no slash. Head strokes
            // leave the -7 end of the left shaft at 45 and 135 degrees and the +7 end of the right
            // shaft at 225 and 315 degrees, so the two heads face opposite ways.
            canvas.Save();
            canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
            var topLeft1 = center + new System.Windows.Vector(-radius, -radius);
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(topLeft1).ToPoint(), DrawingAsset.ConvertWithScale(radius * 2), DrawingAsset.ConvertWithScale(radius * 2), fill, DrawingAsset.ConvertWithScale(IStation.boundStroke), strokeColor2, DrawingAsset.ConvertWithScale(5));
            canvas.Restore();
            var cp = DrawingAsset.ConvertPoint(center);
            var pathRadius = DrawingAsset.ConvertWithScale(radius - 3);
            var rect = new SKRect((float)(cp.X - pathRadius), (float)(cp.Y - pathRadius), (float)(cp.X + pathRadius), (float)(cp.Y + pathRadius));
            using (var path = new SKPath())
            using (var paint = new SKPaint())
            {
                //正向箭头
                var d1 = center + new Vector(0 - 4, 0 - 7);
                var d2 = center + new Vector(0 - 4, 0 + 7);
                var d3 = center + new Vector(0 + 4, 0 - 7);
                var d4 = center + new Vector(0 + 4, 0 + 7);
                var p1 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(135)) + d1.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(135)) + d1.Y);
                var p2 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(45)) + d1.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(45)) + d1.Y);
                //反向箭头
                var p3 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(225)) + d4.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(225)) + d4.Y);
                var p4 = new Point(3 * Math.Cos(GeometryHelper.AngleToRadian(315)) + d4.X, 3 * Math.Sin(GeometryHelper.AngleToRadian(315)) + d4.Y);


                path.MoveTo(DrawingAsset.ConvertPoint(d1));
                path.LineTo(DrawingAsset.ConvertPoint(d2));

                path.MoveTo(DrawingAsset.ConvertPoint(d3));
                path.LineTo(DrawingAsset.ConvertPoint(d4));

                path.MoveTo(DrawingAsset.ConvertPoint(d1));
                path.LineTo(DrawingAsset.ConvertPoint(p1));

                path.MoveTo(DrawingAsset.ConvertPoint(d1));
                path.LineTo(DrawingAsset.ConvertPoint(p2));

                path.MoveTo(DrawingAsset.ConvertPoint(d4));
                path.LineTo(DrawingAsset.ConvertPoint(p3));

                path.MoveTo(DrawingAsset.ConvertPoint(d4));
                path.LineTo(DrawingAsset.ConvertPoint(p4));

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
        /// <summary>
        /// @StaticMethod
        /// </summary>
        public static void DrawOnOffPBS(SKCanvas canvas, SKColor fill, SKColor strokeColor, SKColor strokeColor2, Point center, float scale)
        {
            // Draws three concentric 90-degree arcs starting at 225 degrees, at radii 7, 4 and 1.
            // Below them is a bracket: a line from (-7, 3) to (7, 3) with ticks 3 units long at
            // both ends.
            canvas.Save();
            canvas.Scale(scale, scale, DrawingAsset.ConvertPoint(center).X, DrawingAsset.ConvertPoint(center).Y);
            var topLeft1 = center + new System.Windows.Vector(-radius, -radius);
            DrawingAsset.DrawRoundRect(canvas, DrawingAsset.ConvertPoint(topLeft1).ToPoint(), DrawingAsset.ConvertWithScale(radius * 2), DrawingAsset.ConvertWithScale(radius * 2), fill, DrawingAsset.ConvertWithScale(IStation.boundStroke), strokeColor2, DrawingAsset.ConvertWithScale(5));
            canvas.Restore();
            var drawingCenter = DrawingAsset.ConvertPoint(center);
            var pathRadius = DrawingAsset.ConvertWithScale(radius - 3);
            var pathRadius2 = DrawingAsset.ConvertWithScale(radius - 6);
            var pathRadius3 = DrawingAsset.ConvertWithScale(radius - 9);
            var rect = new SKRect((float)(drawingCenter.X - pathRadius), (float)(drawingCenter.Y - pathRadius), (float)(drawingCenter.X + pathRadius), (float)(drawingCenter.Y + pathRadius));
            var rect2 = new SKRect((float)(drawingCenter.X - pathRadius2), (float)(drawingCenter.Y - pathRadius2), (float)(drawingCenter.X + pathRadius2), (float)(drawingCenter.Y + pathRadius2));
            var rect3 = new SKRect((float)(drawingCenter.X - pathRadius3), (float)(drawingCenter.Y - pathRadius3), (float)(drawingCenter.X + pathRadius3), (float)(drawingCenter.Y + pathRadius3));

            using (var path = new SKPath())
            using (var paint = new SKPaint())
            {
                // AddArc starts a new contour for each arc, so the three arcs are not joined to
                // each other.
                path.AddArc(rect, 225, 90);
                path.AddArc(rect2, 225, 90);
                path.AddArc(rect3, 225, 90);
                //箭头
                var start = DrawingAsset.ConvertPoint(center + new Vector(-7, 3));
                var start1 = DrawingAsset.ConvertPoint(center + new Vector(-7, 6));
                var end = DrawingAsset.ConvertPoint(center + new Vector(7, 3));
                var end1 = DrawingAsset.ConvertPoint(center + new Vector(7, 6));
                path.MoveTo(start);
                path.LineTo(start1);

                path.MoveTo(end);
                path.LineTo(end1);

                path.MoveTo(start);
                path.LineTo(end);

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

        /// <summary>
        /// Returns the box, before conversion, of the route count tag drawn by DrawRouteWith, or an
        /// empty rect when that tag would not be drawn. The virtual tag and the restriction icons
        /// are not included. Its 25 × 13 size repeats the initial values of widthTmp and heightTmp,
        /// so a change to those needs a matching change here.
        /// </summary>
        internal static Rect CalcDrawRouteWith(IPath path)
        {
            if (!Global.Instance.ShowRouteWithTag)
                return new Rect(0, 0, 0, 0);
            if (path.RouteWiths == null || path.RouteWiths.Count == 0)
                return new Rect(0, 0, 0, 0);
            double width = 25;
            double height = 13;
            var p = path.MiddlePoint;
            var topLeft = p + new System.Windows.Vector(-width / 2, -height / 2);
            return new Rect(topLeft, p + new System.Windows.Vector(width / 2, height / 2));
        }

        /// <summary>
        /// The value held by AsWallType.
        /// </summary>
        public enum AsWallTypeEnum
        {
            Wall,
            ProtectionNet
        }

        /// <summary>
        /// None is the last member here but the first in WindowTypeEnum, so default(DoorTypeEnum)
        /// is JuanLianMen while default(WindowTypeEnum) is None.
        /// </summary>
        public enum DoorTypeEnum
        {
            JuanLianMen,
            ShuangKaiMen,
            DanKaiMen,
            None
        }

        public enum WindowTypeEnum
        {
            None,
            PinZiChuang,
            ShuangKouChuang,
            DanChuang
        }

        public delegate void EnterPathEventHandler(object sender, EnterPathEventArgs e);

        public delegate void LeavePathEventHandler(object sender, LeavePathEventArgs e);

        /// <summary>
        /// EnterPathEventTrigger and LeavePathEventTrigger below take an optional vehicle or item,
        /// and both arguments default to null.
        /// </summary>
        event EnterPathEventHandler EnterPathEvent;

        event LeavePathEventHandler LeavePathEvent;

        void EnterPathEventTrigger(IAgv agv = null, IItem item = null);
        void LeavePathEventTrigger(IAgv agv = null, IItem item = null);
    }
}
