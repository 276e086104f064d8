/*
 * Decides whether an AGV may park at a candidate station, and exposes the AGV's name, position,
 * route marks and motion settings. CheckParking rejects a station in stages, cheapest first: the
 * caller's avoid list, stations already in the AGV's used-parking list, pocket lines, and a
 * one-way path rule relative to the origin station. When collision areas are enabled, it then
 * compares grid cells around the station with the virtual area locks of a pushing AGV, and of AGVs
 * blocked by this one. Most capability properties read from the assigned AgvType and fall back to
 * the AGV's own fields when there is none. Setting the type or the size zeroes View.Size.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using static BradeZo.Model.API;
using BradeZo.Model.TaskInfo;
using BradeZo.Viewer.View.Toys;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetPropertySmartNode;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{
    /// <summary>
    /// Agv
    /// </summary>
    public partial class Agv : Item, IAgv, ICargoAreaOwner, IDev, ISimpleSerialize, IItem, ISystemObj, ICommuOwner, INotifyPropertyChanged, IGlobalPropertyOwner, ReparseObject, IRecordChild, IGPropertyShowInMapOwner, ITaskOwner, IPlacement, IMoveableDev, IResourceUser, ICanGetViewPosition, IPlacementOwner
    {
        #region ---- 静态 ----

        /// <summary>
        /// 判断小车能否在此停靠
        /// </summary>
        /// <param name="agv"></param>
        /// <param name="canUsePocket">为true,绕过小车的停靠区，false,考虑小车的停靠区</param>
        /// <param name="from"></param>
        /// <param name="trySta"></param>
        /// <param name="avoidStations"></param>
        /// <param name="pushAgv"></param>
        /// <returns></returns>
        public static bool CheckParking(IAgv agv, bool canUsePocket, IStation from, IStation trySta, IList<IStation> avoidStations, IAgv pushAgv)
        {
            // A station in the avoid list is rejected before any geometry work; avoidStations is
            // dereferenced directly, so callers pass a list even when it is empty.
            if (avoidStations.Contains(trySta))
                return false;

            // Stations already recorded in this AGV's UsedParkingStas are never offered again.
            if (agv.UsedParkingStas.Contains(trySta))
                return false;

            // When pockets may not be used, a station is rejected if any pocket line it belongs to
            // has a different gate, so it passes only as the gate of every such line; a null or
            // empty BelongPocketLines makes the condition false and the station passes.
            if (!canUsePocket && trySta.BelongPocketLines?.Count > 0 &&
                trySta.BelongPocketLines.Where(x => x.Gate != trySta).Any())
                return false;

            #region 地标点禁停

            // The path-direction rule needs an origin; with from null it is skipped entirely.
            if (from != null)
            {
                //当前站点对应地标点的路径
                var curStaPaths = from.PathInfos.Select(x => x.Path)
                    .Intersect(trySta.PathInfos.Select(x => x.Path)).ToList();
                // Only the first path shared by both stations is examined, even if several are
                // shared.
                var curStaPath = curStaPaths.FirstOrDefault();
                // A directed shared path must begin at the origin's key point, compared by
                // PointEquals with 1 as its last argument. For example, a StartToEnd path whose
                // start is the candidate and whose end is the origin is rejected. Paths with any
                // other direction value pass.
                if (curStaPath != null &&
                    ((curStaPath.Direction == BradeZo.Viewer.View.DirectionEnum.StartToEnd &&
                      !curStaPath.GetStartPoint().PointEquals(from.View.KeyPoint, 1)) ||
                     (curStaPath.Direction == BradeZo.Viewer.View.DirectionEnum.EndToStart &&
                      !curStaPath.GetEndPoint().PointEquals(from.View.KeyPoint, 1))))
                {
                    return false;
                }
            }

            #endregion

            #region 绕行禁停

            // Without collision areas, a station that passed the checks above is accepted here.
            if (Global.Instance.EnableCollisionArea)
            {
                // The probe square uses the shorter side of the AGV in pixels, e.g. 40x60 gives a
                // 40x40 square centred on the station's key point.
                var bLen = agv.Width.ToPixelSize() < agv.Height.ToPixelSize()
                    ? agv.Width.ToPixelSize()
                    : agv.Height.ToPixelSize();

                HashSet<(int, int)> checkAreas = new HashSet<(int, int)>();
                // Collects the grid cells covered by that square, shifted by the view's sensor
                // offsets; the AGV's view is cast to AgvView to read them.
                GeometryHelper.RectGetAreas(checkAreas, trySta.View.KeyPoint, bLen, bLen, 0, 0, ((agv.View as AgvView).SensorOffsetH), ((agv.View as AgvView).SensorOffsetV), true);
                // The bounding rectangle of those cells serves as a quick pre-filter before the
                // exact cell comparison.
                var checkBound = AreaList.GetBound2(checkAreas);

                //可能我们自己没占住，但是因为推车小车会撞上另外的小车占住的区域。
                //所以要检查推车的小车，自己占得块是否会被占用
                if (pushAgv != null)
                {
                    // A pushing AGV matters only while it has a cached route, since its virtual
                    // locks follow that route.
                    if (pushAgv.CacheRoute?.Count > 0)
                    {
                        // ToList takes a snapshot of the pushing AGV's locks; null entries in the
                        // shared collection are skipped.
                        var areaCache = RouteHelper.VirtualAreaLockCollections
                            .Where(x => x != null && x.Agv == pushAgv).ToList();

                        foreach (var lockArea in areaCache)
                        {
                            // Rectangles that do not overlap cannot share cells, so the set
                            // intersection below runs only for locks that pass this test.
                            if (checkBound.IntersectsWith(lockArea.Bound))
                            {
                                // Even if this AGV does not hold these cells, the pushing AGV will
                                // drive into them, so any shared cell rejects the station.
                                if (lockArea.Areas.Intersect(checkAreas).Any())
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

                #region 后面的小车禁止占用本小车会走的区域，禁止停靠

                //false,只要有障碍物，强行转向，也不能转，需要避让到地标点
                var causeBlockAgvs = Global.Instance.Agvs.Where(x => x.CurrentBlockReason?.GetBlockAgvs(x).Contains(agv) ??
                                                                     false).ToList();
                //存在阻挡
                if (causeBlockAgvs.Count > 0)
                {
                    if (Global.Instance.EnableCollisionArea)
                    {
                        // This second cell set uses the AGV's full width and height, not the
                        // square probe, and a rotation span argument of 2π at the station's key
                        // point.
                        var routeCache = new HashSet<(int, int)>();
                        var bLenW = agv.Width.ToPixelSize();
                        var bLenH = agv.Height.ToPixelSize();

                        //小车当前朝向，在当前站点的区域
                        GeometryHelper.RectRotateGetAreas(routeCache, agv, 0, true, trySta.View.KeyPoint, bLenW, bLenH, 0, GeometryHelper.AngleRelation.Anticlockwise_Left, Math.PI * 2, 0, ((agv.View as AgvView).SensorOffsetH), ((agv.View as AgvView).SensorOffsetV), true);
                        // As above, the bounding rectangle screens locks before the exact cell
                        // comparison.
                        var checkAreaBound = AreaList.GetBound2(routeCache);

                        //历史占位区域的小车阻止你
                        foreach (var causeBlockAgv in causeBlockAgvs)
                        {
                            // For each AGV whose current block reason lists this AGV as a blocker,
                            // its locks are compared; parking inside them would keep that AGV
                            // blocked.
                            var lockCaches = RouteHelper.VirtualAreaLockCollections
                                .Where(x => x?.Agv == causeBlockAgv);

                            foreach (var lockCache in lockCaches)
                            {
                                if (!checkAreaBound.IntersectsWith(lockCache.Bound))
                                    continue;
                                // The comparison here uses the lock's AreasCache through
                                // AreaLockHelper, rather than the Areas set used for the pushing
                                // AGV.
                                if (AreaLockHelper.Intersect(routeCache, lockCache.AreasCache))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

                #endregion
            }

            #endregion

            // Reached only when every applicable stage found no conflict.
            return true;
        }

        #endregion

        public AgvType AgvType
        {
            get => agvType;
            set
            {
                agvType = value;
                // Zeroing View.Size drops the size derived from the previous type or fields, since
                // Width and Height now read from the new type.
                View.Size = new Size(0, 0);
            }
        }

        /// <summary>
        /// 名称（用于属性面板）
        /// </summary>
        internal string NameInner => name;

        /// <summary>
        /// 名称
        /// </summary>
        [LowCodeProperty("名称", PropertyRWEnum.RO)]
        public string Name
        {
            get
            {
                // The name is generated lazily and then stored, so it stays stable. At index 2
                // with "Agv-2" already taken, the loop tries "Agv-3", and so on. An AGV not in
                // Global.Instance.Agvs keeps and returns its empty or null name.
                if (string.IsNullOrEmpty(name))
                {
                    if (Global.Instance.Agvs.IndexOf(this) != -1)
                    {
                        var index = Global.Instance.Agvs.IndexOf(this);
                        while (true)
                        {
                            var tmpName = "Agv-" + index;
                            // NameInner reads other AGVs' stored names without running their Name
                            // getters, so the check does not trigger name generation for them.
                            if (!Global.Instance.Agvs.Where(x => !string.IsNullOrEmpty(x.NameInner) && x.NameInner == tmpName).Any())
                            {
                                name = tmpName;
                                break;
                            }

                            index++;
                        }
                    }

                }

                return name;
            }
            set
            {
                //如果已经有名称了，就不要改了
                if (DataModel.model.IsOpenedProject &&
                    Global.Instance.Agvs.Where(x => x.Name == name).FirstOrDefault() != this)
                    return;
                name = value;
            }
        }

        /// <summary>
        /// 小车的状态
        /// </summary>
        public StatusCollection Status { get; set; }

        public Rect AreaLocksBound { get; set; }

        /// <summary>
        /// 电量
        /// </summary>
        [Widgets(typeof(Toy_BatteryStatus),typeof(Toy_ChargingFlag))]
        public double Battery { get; set; }

        /// <summary>
        /// 速度设定
        /// </summary>
        public double SpeedSet { get; set; }

        /// <summary>
        /// 当前速度
        /// </summary>
        [LowCodeProperty("当前速度", PropertyRWEnum.RO)]
        public double Speed { get; set; }

        /// <summary>
        /// 空闲
        /// </summary>
        [LowCodeProperty("空闲中", PropertyRWEnum.RO)]
        public bool Idle { get => idle && !HandLock && OnLine; set => idle = value; }

        /// <summary>
        /// 离线状态
        /// </summary>
        [LowCodeProperty("已离线", PropertyRWEnum.RO)]
        public bool Offline { get => !OnLine; }

        /// <summary>
        /// 坐标
        /// </summary>
        public override Point Coordinate
        {
            // The coordinate is the view's key point; with no view it reads as (0,0) and writes
            // are ignored.
            get => View == null ? new Point(0, 0) : View.KeyPoint;
            set
            {
                if (View == null)
                    return;
                // The key point is the centre, so the view's top-left is offset by half its size:
                // a 40x60 view at (100,100) gets Position (80,70).
                View.Position = value + new Vector(-View.Size.Width / 2, -View.Size.Height / 2);
                View.SafeInvalidate();
            }
        }

        /// <summary>
        /// 位置
        /// </summary>
        public Point Position => View?.KeyPoint ?? new Point();

        /// <summary>
        /// 朝向
        /// </summary>
        public double Radian => View == null ? double.NaN : View.Radian;

        /// <summary>
        /// 预规划的站点数
        /// </summary>
        [Copiable(true, false)]
        public int NavigateDepth { get => AgvType == null ? navigateDepth : AgvType.NavigateDepth; set => navigateDepth = value; }

        /// <summary>
        /// 规划的超时时间
        /// </summary>
        [Copiable(true, false)]
        public double MaxNavigateTime { get => AgvType == null ? maxNavigateTime : AgvType.MaxNavigateTime; set => maxNavigateTime = value; }

        /// <summary>
        /// 支持原地旋转
        /// </summary>
        [Copiable(true, false)]
        public bool SupportRotate { get => AgvType == null ? supportRotate : AgvType.SupportRotate; set => supportRotate = value; }

        /// <summary>
        /// 支持纯平移
        /// </summary>
        [Copiable(true, false)]
        public bool SupportOffset { get => AgvType == null ? supportOffset : AgvType.SupportOffset; set => supportOffset = value; }

        /// <summary>
        /// 支持任意角度转向
        /// </summary>
        [Copiable(true, false)]
        public bool AnyAngleRotate { get => AgvType == null ? anyAngleRotate : AgvType.AnyAngleRotate; set => anyAngleRotate = value; }

        /// <summary>
        /// 支持任意方向平移
        /// </summary>
        [Copiable(true, false)]
        public bool AnyDirectionOffset { get => AgvType == null ? anyDirectionOffset : AgvType.AnyDirectionOffset; set => anyDirectionOffset = value; }

        /// <summary>
        /// 只有单向装置（例如后叉）
        /// </summary>
        [Copiable(true, false)]
        public bool OneDirectionDev { get => AgvType == null ? oneDirectionDev : AgvType.OneDirectionDev; set => oneDirectionDev = value; }

        /// <summary>
        /// 支持摆动
        /// </summary>
        [Copiable(true, false)]
        public bool SupportSwing { get => AgvType == null ? supportSwing : AgvType.SupportSwing; set => supportSwing = value; }

        /// <summary>
        /// 转向时的拐弯角度
        /// </summary>
        [Copiable(true, false)]
        public double MaxTurnAngle { get => AgvType == null ? maxTurnAngle : AgvType.MaxTurnAngle; set => maxTurnAngle = value; }

        /// <summary>
        /// 车头前端的减速距离 （派生类参数）
        /// </summary>
        [Copiable(true, false)]
        public double FrontPBSLength { get => AgvType == null ? frontPBSLength : AgvType.FrontPBSLength; set => frontPBSLength = value; }

        /// <summary>
        /// 车尾后端的减速距离 （派生类参数）
        /// </summary>
        [Copiable(true, false)]
        public double BackPBSLength { get => AgvType == null ? backPBSLength : AgvType.BackPBSLength; set => backPBSLength = value; }

        /// <summary>
        /// 使用ViVi路线取地标点（派生类参数）
        /// </summary>
        [Copiable(true, false)]
        public bool UseViViRoute { get => useViViRoute; set => useViViRoute = value; }

        /// <summary>
        /// 宽
        /// </summary>
        [Copiable(true, false)]
        public double Width { get => AgvType == null ? width : AgvType.Width; set { width = value; View.Size = new Size(0, 0); CalcLockAreas(true); View.SafeInvalidate(); } }

        /// <summary>
        /// 长
        /// </summary>
        [Copiable(true, false)]
        public double Height { get => AgvType == null ? height : AgvType.Height; set { height = value; View.Size = new Size(0, 0); CalcLockAreas(true); View.SafeInvalidate(); } }

        /// <summary>
        /// 被推弹框推动
        /// </summary>
        [Copiable(true, false)]
        public bool CanBePush { get => AgvType == null ? canBePush : AgvType.CanBePush; set => canBePush = value; }

        /// <summary>
        /// 速度增益，起步加速
        /// </summary>
        [Copiable(true, false)]
        public double SpeedGain { get => AgvType == null ? speedGain : AgvType.SpeedGain; set => speedGain = value; }

        /// <summary>
        /// 速度比率
        /// </summary>
        [Copiable(true, false)]
        public double RotateRatio { get => rotateRatio; set { if (value >= 1) rotateRatio = value; } }

        /// <summary>
        /// 速度比率
        /// </summary>
        [Copiable(true, false)]
        public double OffsetRatio { get => offsetRatio; set { if (value >= 1) offsetRatio = value; } }

        /// <summary>
        /// 开始元件动作角度变化率
        /// </summary>
        [Copiable(true, false)]
        public double WorkAngleChangedRatio { get => workAngleChangedRatio; set { if (value > 0) workAngleChangedRatio = value; } }

        /// <summary>
        /// Both mark ids fall back to -1 when there is no route item or it has no mark point; the
        /// previous mark comes from the last route item's entry point, the next from the current
        /// item's exit point.
        /// </summary>
        public long PrevMarkId => LastRouteItem?.InMarkPoint != null ? LastRouteItem.InMarkPoint.NumberValue : -1;
        public long NextMarkId => CurRouteItem?.OutMarkPoint != null ? CurRouteItem.OutMarkPoint.NumberValue : -1;

        /// <summary>
        /// Source and destination marks are stored as strings, unlike the numeric previous and next
        /// mark ids above.
        /// </summary>
        public string SrcMarkId { get => srcMarkId; set => srcMarkId = value; }
        public string DstMarkId { get => dstMarkId; set => dstMarkId = value; }

        public IRouteItem CurRouteItem { get; set; }
        public IRouteItem LastRouteItem { get; set; }

        public bool EnterMousePositionMode { get; set; }

        public PBSStatusEnum CurPBSStatus { get; set; }

        public bool Waiting { get; set; }

        protected DateTime LastControlTime { get; set; }
    }
}
