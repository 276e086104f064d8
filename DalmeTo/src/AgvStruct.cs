/*
 * Models one AGV that plans, splits and follows routes, and cooperates with other AGVs when
 * traffic blocks it. Process runs a control loop that pauses 500 ms between passes. Each pass
 * measures how long the AGV has waited and then chooses to renavigate (Renavigate, then
 * ChangeRoute), to bypass (SearchBypassWay) or to replan (PlanRouteResPoint). PlanRouteResPoint
 * locks resource points along CacheRoute and passes the part that can run now to GenerateNewRoute.
 * EnterNewRouteItem advances CurRouteItem as stations are reported, and at the end of the whole
 * route it calls TaskKill. The loop, the navigation continuation and incoming letters all share
 * CacheRoute, CurRoute, Waiting and several flags. Notifications go to Program.ServerRPCObj when
 * it is set, otherwise to the matching event.
 */
using CommonStruct;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DalmeTo.Core;

namespace DalmeTo
{
    /// <summary>
    /// With OptIn JSON and a protobuf contract, only members marked ProtoMember or JsonProperty are
    /// stored. Everything else is runtime state, which PropertiesChanged rebuilds after loading.
    /// </summary>
    [ProtoBuf.ProtoContract]
    [Newtonsoft.Json.JsonObject(MemberSerialization.OptIn)]
    public class AgvStruct : Item, IAgv, IItem, ITrans, ICargoAreaOwner, IMoveableDev
    {
        /// <summary>
        /// 空闲，没有任务和未完成的路径
        /// </summary>
        public bool Idle { get; set; } = true;
        /// <summary>
        /// Backing field of Waiting. Writing it directly skips the task mirroring and the
        /// notification that the Waiting setter performs.
        /// </summary>
        private bool waiting = false;
        /// <summary>
        /// 参与者推挤 
        /// </summary>
        public bool WithBypass { get; set; } = false;

        /// <summary>
        /// 临时禁止通行的路径
        /// </summary>
        public SmartArray<IPath> TemporaryForbiddenPath { get; set; } = new SmartArray<IPath>();
        /// <summary>
        /// 起始点
        /// </summary>
        public string SrcMarkId { get; set; } = "";
        /// <summary>
        /// 终点
        /// </summary>
        public string DstMarkId { get; set; } = "";
        /// <summary>
        /// 路径交通阻塞等待 实时
        /// </summary>
        public double TrafficJamTimeReal { get; set; } = 0;
        /// <summary>
        /// 正在执行的任务
        /// </summary>
        public SmartArray<ISTask> Tasks { get; set; } = new SmartArray<ISTask>();
        /// <summary>
        /// 锁住的区域块
        /// </summary>
        public SmartArray<IAreaLock> AreaLocks { get; set; } = new SmartArray<IAreaLock>();
        /// <summary>
        /// 阻塞本AGV的AGV及其当时所在的站点
        /// </summary>
        public ConcurrentDictionary<IAgv, string> BlockAgvs { get; set; } = new ConcurrentDictionary<IAgv, string>();
        /// <summary>
        /// Backing store of NeedSplitCount, hidden from the debugger's variable view.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime? de;
        #region A* Property
        /// <summary>
        /// 停止之前的等待时间记录
        /// </summary>
        protected DateTime WaitTimeCnt { get; set; } = DateTime.Now;
        /// <summary>
        /// 处理Break掉过程标志
        /// </summary>
        private bool processBreakFlag = false;
        /// <summary>
        /// Handle of the control loop started by Process. Process and Dispose check it to decide
        /// whether the previous loop's token source must be cancelled.
        /// </summary>
        private Task routeTask = null;
        /// <summary>
        /// Token source passed to the control loop's Task.Run. Process replaces it on every call.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// 空闲时间记录
        /// </summary>
        protected DateTime IdleTimeCnt { get; set; } = DateTime.Now;
        /// <summary>
        /// 路径交通阻塞等待超时时间
        /// </summary>
        public double TrafficJamTimeTimeout { get; set; } = 5;
        /// <summary>
        /// 等待这么久之后会取消路径或执行推挤
        /// </summary>
        public int CancelRouteOverTime { get; set; } = 60;

        /// <summary>
        /// 马上立刻的导航
        /// </summary>
        public int ImmediatelyRenavigation { get; set; } = 0;
        /// <summary>
        /// 路径交通阻塞等待计时
        /// </summary>
        public double TrafficJamTime { get; set; } = 0;

        #endregion
        #region 重新导航
        /// <summary>
        /// Non-null while a Renavigate call is in progress. Navigating reads it, and Renavigate
        /// refuses to start a second search while it is set. The navigation continuation and
        /// TaskKill set it back to null.
        /// </summary>
        public CancellationTokenSource renavigateCTS = null;
        /// <summary>
        /// 重新导航间隔尺度
        /// </summary>
        public double RenavigateTimeout { get; set; } = 5;
        /// <summary>
        /// 影响本AGV的其他AGV最小距离 在RenavigateTimeout小于其它AGV TrafficJamTimeReal前提下 其它AGV距离该AGV超过此参数 则可变化路径
        /// <para/>如果小于RenavigateTimeout或大于TrafficJamTimeReal则不管
        /// </summary>
        public double RenavigateOtherAgvMinBlockDis { get; set; } = 20;
        /// <summary>
        /// 影响本AGV的其它AGV最小 当在阻塞上时间>0时 会套用本变量
        /// </summary>
        public double RenavigateOtherAgvMinBlockTime { get; set; } = 30;
        /// <summary>
        /// When false, NeedRenavigate does not look at blocking distances or times. Once
        /// RenavigateTimeout has passed it grants renavigation at most once every 5 s.
        /// </summary>
        public bool EnableRenavigateCondition { get; set; } = false;
        /// <summary>
        /// Time at which PlanRouteResPoint last saw a block reason of kind CaseBypassStation. Later
        /// planning passes wait 5 or 10 s counted from here.
        /// </summary>
        DateTime caseBypassStationTime = new DateTime();
        /// <summary>
        /// Clone of that CaseBypassStation reason. While it is non-null, PlanRouteResPoint holds
        /// back replanning for a while; it is cleared once 10 s have passed.
        /// </summary>
        IBlockReason prevReason = null;
        /// <summary>
        /// AGVs that were blocking when an automatic bypass was started. PlanRouteResPoint keeps
        /// waiting up to 10 s while any of them is still waiting.
        /// </summary>
        List<IAgv> blockAgvsTmp = null;
        #endregion
        /// <summary>
        /// Destination mark of the last navigation. With FirstNavigationUseShortest on, a change of
        /// destination forces a shortest-route search once. TaskKill resets it to empty.
        /// </summary>
        public string TargetMarkPrev = "";
        /// <summary>
        /// 第一次导航用短的 期望目标点变化之后自动重置
        /// </summary>
        public bool FirstNavigationUseShortest { get; set; } = false;
        /// <summary>
        /// 必须经过某些站点
        /// </summary>
        public List<string> MustCrossStations { get; set; } = new List<string>();

        /// <summary>
        /// Stamped each time SearchBypassWay starts a search from a station.
        /// </summary>
        DateTime searchBypassWayRecord = DateTime.Now;
        /// <summary>
        /// 已经用过的避让停车点
        /// </summary>
        public SmartArray<IStation> UsedParkingStas { get; set; } = new SmartArray<IStation>();
        /// <summary>
        /// Re-entry guard for SearchParkingPoint. A call that finds it set returns null at once
        /// instead of waiting.
        /// </summary>
        protected bool searching = false;
        /// <summary>
        /// Serializes the handling of push letters, so two letters arriving together cannot both
        /// create push tasks or bypass stations.
        /// </summary>
        private readonly object _lockPush = new object();
        /// <summary>
        /// Guards the test and set of the searching flag.
        /// </summary>
        private readonly object _lockSearching = new object();
        /// <summary>
        /// Guards the killing and clearing of CurRoute, CurRouteItem, LastRouteItem and CacheRoute
        /// in KillAllRoute, DeleteCurRoute and DeleteCacheRoute.
        /// </summary>
        private readonly object lockCurrentRoutes = new object();



        #region 序列化
        /// <summary>
        /// Used by the serializers. Location stays null until PropertiesChanged builds it.
        /// </summary>
        public AgvStruct() { }
        /// <summary>
        /// Places the AGV, registers it on the named station when that mark resolves, and then
        /// starts its loops. With an unknown or empty mark, AgvOn stays unset.
        /// </summary>
        public AgvStruct(Point position, double radian, string agvOn)
        {
            Position = position;
            Radian = radian;
            Location = new LocationInfo();
            if (!string.IsNullOrEmpty(agvOn))
            {
                var tmp = ModelHelper.GetStation(agvOn);
                if (tmp != null)
                {
                    AgvOn = agvOn;
                    Location.OnStation = tmp;
                    // The IndexOf check keeps the AGV from appearing twice in the station's AgvOns
                    // list.
                    if (tmp.AgvOns?.IndexOf(this) == -1)
                        tmp.AgvOns?.Add(this);
                }
            }
            // Must run after Location is assigned, because PositionChanged inside Init reads
            // Location.OnStation.
            Init();
        }
        /// <summary>
        /// One-line debug summary. It marks the case of more than one task, and it marks a single
        /// task whose TaskInfo is "推挤任务".
        /// </summary>
        public override string ToString()
        {
            return $"{Name}, wait:{Waiting}, on:{AgvOn}, taskCnt:{Tasks?.Count}{(Tasks?.Count > 1 ? " [出现两个任务！]" : Tasks?.FirstOrDefault()?.TaskInfo == "推挤任务" ? "推挤" : "")}, cacheRouteCnt:{(CacheRoute == null ? 0 : CacheRoute.Count)}, curRouteCnt:{(CurRoute == null ? 0 : CurRoute.Count)}, block:{(CurrentBlockReason == null ? "none" : CurrentBlockReason?.ToString())}";
        }

        /// <summary>
        /// ProtoMember numbers identify fields in stored protobuf data, so changing or reusing a
        /// number makes previously saved AGVs load wrong values.
        /// </summary>
        [ProtoBuf.ProtoMember(10), Description("Agv名称")]
        [Newtonsoft.Json.JsonProperty]
        public string Name { get; set; }
        [ProtoBuf.ProtoMember(11)]
        [Newtonsoft.Json.JsonProperty]
        public string AgvTypeName { get; set; }
        [ProtoBuf.ProtoMember(12)]
        [Newtonsoft.Json.JsonProperty]
        public string AgvOn { get; set; }
        /// <summary>
        /// Not serialized itself. PositionS carries the stored value, and PropertiesChanged
        /// converts it back into Position.
        /// </summary>
        public Point Position { get; set; }
        [ProtoBuf.ProtoMember(13)]
        [Newtonsoft.Json.JsonProperty]
        public bool OnLine { get; set; } = true;
        [ProtoBuf.ProtoMember(14)]
        [Newtonsoft.Json.JsonProperty]
        public SPoint PositionS { get; set; }
        [ProtoBuf.ProtoMember(15)]
        [Newtonsoft.Json.JsonProperty]
        public double Radian { get; set; } = 0;
        [ProtoBuf.ProtoMember(16)]
        [Newtonsoft.Json.JsonProperty]
        public bool TryFrontRun { get; set; } = false;
        [ProtoBuf.ProtoMember(17)]
        [Newtonsoft.Json.JsonProperty]
        public bool EnablePalletRotateWithDetect { get; set; } = false;
        [ProtoBuf.ProtoMember(18)]
        [Newtonsoft.Json.JsonProperty]
        public bool RenavigationIncreaseRatio { get; set; } = false;
        [ProtoBuf.ProtoMember(19)]
        [Newtonsoft.Json.JsonProperty]
        public bool ForceUseShortest { get; set; } = false;
        [ProtoBuf.ProtoMember(20)]
        [Newtonsoft.Json.JsonProperty]
        public SmartArray<CargoArea> CargoAreas { get; set; } = new SmartArray<CargoArea>();
        [ProtoBuf.ProtoMember(21)]
        [Newtonsoft.Json.JsonProperty]
        public List<string> SupportStationTypes { get; set; } = new List<string>();
        [ProtoBuf.ProtoMember(22)]
        [Newtonsoft.Json.JsonProperty]
        public double SpeedGain { get; set; }
        [ProtoBuf.ProtoMember(23)]
        [Newtonsoft.Json.JsonProperty]
        public bool EnableShuttleCarMode { get; set; } = false;
        [ProtoBuf.ProtoMember(24)]
        [Newtonsoft.Json.JsonProperty]
        public double CargoPalletAngle { get; set; } = 0;
        [ProtoBuf.ProtoMember(25)]
        [Newtonsoft.Json.JsonProperty]
        public bool CanBePush { get; set; } = false;
        [ProtoBuf.ProtoMember(26)]
        [Newtonsoft.Json.JsonProperty]
        public double CollisionRunAgvRatio { get; set; } = 0;
        [ProtoBuf.ProtoMember(27)]
        [Newtonsoft.Json.JsonProperty]
        public double CollisionBlockAgvRatio { get; set; } = 0;
        [ProtoBuf.ProtoMember(28)]
        [Newtonsoft.Json.JsonProperty]
        public double SameDirectionRouteRatio { get; set; } = 0;
        [ProtoBuf.ProtoMember(29)]
        [Newtonsoft.Json.JsonProperty]
        public double DiffDirectionRouteRatio { get; set; } = 0;
        [ProtoBuf.ProtoMember(30)]
        [Newtonsoft.Json.JsonProperty]
        public double CollisionRatio { get; set; } = 0;
        /// <summary>
        /// Default -1. The polling loop in Init overwrites it whenever AccessHelper returns a value
        /// for the property named "MaxSegmentLength", so renaming this property breaks that lookup.
        /// </summary>
        [ProtoBuf.ProtoMember(31)]
        [Newtonsoft.Json.JsonProperty]
        public double MaxSegmentLength { get; set; } = -1;
        /// <summary>
        /// Also refreshed by name ("MaxSegmentRouteCount") in the Init polling loop.
        /// </summary>
        [ProtoBuf.ProtoMember(32)]
        [Newtonsoft.Json.JsonProperty]
        public int MaxSegmentRouteCount { get; set; } = -1;
        /// <summary>
        /// 搜索深度
        /// </summary>
        [ProtoBuf.ProtoMember(33)]
        [Newtonsoft.Json.JsonProperty]
        public int NavigateDepth { get; set; } = 0;
        /// <summary>
        /// 最长导航时间
        /// </summary>
        [ProtoBuf.ProtoMember(34)]
        [Newtonsoft.Json.JsonProperty]
        public double MaxNavigateTime { get; set; } = 0;
        [ProtoBuf.ProtoMember(35)]
        [Newtonsoft.Json.JsonProperty]
        public bool UseViViRoute { get; set; } = false;
        [ProtoBuf.ProtoMember(36)]
        [Newtonsoft.Json.JsonProperty]
        public bool AdditionQuickNavigate { get; set; } = false;
        /// <summary>
        /// Type-backed property: once an AgvType is attached, the getter returns the type's value
        /// and the setter only changes the local fallback. For example, with AgvType.RotateOffsetH
        /// = 0.3 and a local value of 0, reading gives 0.3, and serializing writes 0.3.
        /// </summary>
        [ProtoBuf.ProtoMember(37)]
        [Newtonsoft.Json.JsonProperty]
        public double RotateOffsetH
        {
            get
            {
                if (AgvType == null)
                    return rotateOffsetH;
                return AgvType.RotateOffsetH;
            }
            set
            {
                rotateOffsetH = value;
            }
        }
        /// <summary>
        /// Fallback used only while AgvType is null.
        /// </summary>
        double rotateOffsetH = 0;
        [ProtoBuf.ProtoMember(38)]
        [Newtonsoft.Json.JsonProperty]
        public double RotateOffsetV
        {
            get
            {
                if (AgvType == null)
                    return rotateOffsetV;
                return AgvType.RotateOffsetV;
            }
            set
            {
                rotateOffsetV = value;
            }
        }
        double rotateOffsetV = 0;
        [ProtoBuf.ProtoMember(39)]
        [Newtonsoft.Json.JsonProperty]
        public double SensorOffsetH
        {
            get
            {
                if (AgvType == null)
                    return sensorOffsetH;
                return AgvType.SensorOffsetH;
            }
            set
            {
                sensorOffsetH = value;
            }
        }
        double sensorOffsetH = 0;
        [ProtoBuf.ProtoMember(40)]
        [Newtonsoft.Json.JsonProperty]
        public double SensorOffsetV
        {
            get
            {
                if (AgvType == null)
                    return sensorOffsetV;
                return AgvType.SensorOffsetV;
            }
            set
            {
                sensorOffsetV = value;
            }
        }
        double sensorOffsetV = 0;
        [ProtoBuf.ProtoMember(41)]
        [Newtonsoft.Json.JsonProperty]
        public double OnlyWithRotateRatio { get; set; } = 0;
        /// <summary>
        /// Same type-backed pattern as the offsets. PositionChanged uses it for the footprint size
        /// and CheckParking uses it for the parking radius.
        /// </summary>
        [ProtoBuf.ProtoMember(42)]
        [Newtonsoft.Json.JsonProperty]
        public override double Width
        {
            get
            {
                if (AgvType == null)
                    return width;
                return AgvType.Width;
            }
            set
            {
                width = value;
            }
        }
        /// <summary>
        /// With no AgvType attached, the footprint defaults to 1 by 1 in world units.
        /// </summary>
        double width = 1;
        [ProtoBuf.ProtoMember(43)]
        [Newtonsoft.Json.JsonProperty]
        public override double Length
        {
            get
            {
                if (AgvType == null)
                    return length;
                return AgvType.Length;
            }
            set
            {
                length = value;
            }
        }
        double length = 1;
        /// <summary>
        /// Defaults to true when no AgvType is attached.
        /// </summary>
        [ProtoBuf.ProtoMember(44)]
        [Newtonsoft.Json.JsonProperty]
        public bool SupportRotate
        {
            get
            {
                if (AgvType == null)
                    return supportRotate;
                return AgvType.SupportRotate;
            }
            set
            {
                supportRotate = value;
            }
        }
        bool supportRotate = true;
        [ProtoBuf.ProtoMember(45)]
        [Newtonsoft.Json.JsonProperty]
        public bool SupportOffset
        {
            get
            {
                if (AgvType == null)
                    return supportOffset;
                return AgvType.SupportOffset;
            }
            set
            {
                supportOffset = value;
            }
        }
        bool supportOffset = false;
        [ProtoBuf.ProtoMember(46)]
        [Newtonsoft.Json.JsonProperty]
        public bool OneDirectionDev
        {
            get
            {
                if (AgvType == null)
                    return oneDirectionDev;
                return AgvType.OneDirectionDev;
            }
            set
            {
                oneDirectionDev = value;
            }
        }
        bool oneDirectionDev = false;
        [ProtoBuf.ProtoMember(47)]
        [Newtonsoft.Json.JsonProperty]
        public bool SupportSwing
        {
            get
            {
                if (AgvType == null)
                    return supportSwing;
                return AgvType.SupportSwing;
            }
            set
            {
                supportSwing = value;
            }
        }
        /// <summary>
        /// Defaults to true when no AgvType is attached.
        /// </summary>
        bool supportSwing = true;
        [ProtoBuf.ProtoMember(48)]
        [Newtonsoft.Json.JsonProperty]
        public double MaxTurnAngle
        {
            get
            {
                if (AgvType == null)
                    return maxTurnAngle;
                return AgvType.MaxTurnAngle;
            }
            set
            {
                maxTurnAngle = value;
            }
        }
        /// <summary>
        /// Local default of 30, returned only while AgvType is null.
        /// </summary>
        double maxTurnAngle = 30;
        [ProtoBuf.ProtoMember(49)]
        [Newtonsoft.Json.JsonProperty]
        public bool AnyAngleRotate
        {
            get
            {
                if (AgvType == null)
                    return anyAngleRotate;
                return AgvType.AnyAngleRotate;
            }
            set
            {
                anyAngleRotate = value;
            }
        }
        bool anyAngleRotate = false;
        [ProtoBuf.ProtoMember(50)]
        [Newtonsoft.Json.JsonProperty]
        public bool AnyDirectionOffset
        {
            get
            {
                if (AgvType == null)
                    return anyDirectionOffset;
                return AgvType.AnyDirectionOffset;
            }
            set
            {
                anyDirectionOffset = value;
            }
        }
        bool anyDirectionOffset = false;

        [ProtoBuf.ProtoMember(51)]
        [Newtonsoft.Json.JsonProperty]
        public bool ExtensionPBSAreaLockOnMoving { get; set; } = false;
        [ProtoBuf.ProtoMember(52)]
        [Newtonsoft.Json.JsonProperty]
        public double ExtensionPBSWidth_Front { get; set; } = 0;
        [ProtoBuf.ProtoMember(53)]
        [Newtonsoft.Json.JsonProperty]
        public double ExtensionPBSLength_Front { get; set; } = 0;
        [ProtoBuf.ProtoMember(54)]
        [Newtonsoft.Json.JsonProperty]
        public double ExtensionPBSWidth_Back { get; set; } = 0;
        [ProtoBuf.ProtoMember(55)]
        [Newtonsoft.Json.JsonProperty]
        public double ExtensionPBSLength_Back { get; set; } = 0;
        [ProtoBuf.ProtoMember(56)]
        [Newtonsoft.Json.JsonProperty]
        public double ExtensionPBSWidth_Left { get; set; } = 0;
        [ProtoBuf.ProtoMember(57)]
        [Newtonsoft.Json.JsonProperty]
        public double ExtensionPBSLength_Left { get; set; } = 0;
        [ProtoBuf.ProtoMember(58)]
        [Newtonsoft.Json.JsonProperty]
        public double ExtensionPBSWidth_Right { get; set; } = 0;
        [ProtoBuf.ProtoMember(59)]
        [Newtonsoft.Json.JsonProperty]
        public double ExtensionPBSLength_Right { get; set; } = 0;
        [ProtoBuf.ProtoMember(60)]
        [Newtonsoft.Json.JsonProperty]
        public bool StepNavigation { get; set; } = false;
        [ProtoBuf.ProtoMember(61)]
        [Newtonsoft.Json.JsonProperty]
        public double OffsetRatio { get; set; } = 0;
        [ProtoBuf.ProtoMember(62)]
        [Newtonsoft.Json.JsonProperty]
        public double RotateRatio { get; set; } = 0;
        [ProtoBuf.ProtoMember(63)]
        [Newtonsoft.Json.JsonProperty]
        public double WorkAngleChangedRatio { get; set; } = 0;
        [ProtoBuf.ProtoMember(64)]
        [Newtonsoft.Json.JsonProperty]
        public bool DontReNavigate { get; set; } = false;
        /// <summary>
        /// JSON array text that PropertiesChanged parses into CargoAreas. An empty string is
        /// treated as "[]".
        /// </summary>
        [ProtoBuf.ProtoMember(65)]
        [Newtonsoft.Json.JsonProperty]
        public string CargoAreasStrs { get; set; } = "";
        [ProtoBuf.ProtoMember(66)]
        [Newtonsoft.Json.JsonProperty]
        public double AreaLockCalcDist { get; set; } = 0;
        /// <summary>
        /// JSON only, with no protobuf number. EnterNewRouteItem plans the next segment early once
        /// at most this many items of the current segment are left; 0 turns off this trigger.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public int AdvanceCalcRouteCount { get; set; } = 0;
        /// <summary>
        /// JSON only. The next segment is planned early once the remaining world distance of the
        /// segment is positive and at most this value; 0 turns off this trigger.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public double AdvanceCalcRouteDistance { get; set; } = 0;
        /// <summary>
        /// Rebuilds runtime state after deserialization. IDStr and NetworkGUIDStr must be valid
        /// Guid text, and CargoAreasStrs must be a JSON array or empty, or this throws. Without a
        /// matching AgvType, the local fallback values of the type-backed properties apply.
        /// </summary>
        public override void PropertiesChanged()
        {
            // Network and AgvType are looked up by ID and by name in Model.Instance, so those
            // collections must already be loaded when this runs.
            ID = new Guid(IDStr);
            NetworkGUID = new Guid(NetworkGUIDStr);
            Position = PositionS.ToPoint();
            var jo = JArray.Parse(string.IsNullOrEmpty(CargoAreasStrs) ? "[]" : CargoAreasStrs);
            CargoAreas = ModelHelper.ParseCargoAreas(jo);
            // Becomes null when no network has that ID, or when the match is not a Network.
            Network = Model.Instance.Networks.Where(x => x.ID == NetworkGUID).FirstOrDefault() as Network;
            // Becomes null when no AgvType has that name. The type-backed properties then fall
            // back to their serialized local values.
            AgvType = Model.Instance.AgvTypes.Where(x => x.Name == AgvTypeName).FirstOrDefault();
            // A fresh LocationInfo replaces any earlier one, so the AGV is placed on its stored
            // AgvOn station and on no path.
            Location = new LocationInfo();
            Location.OnStation = ModelHelper.GetStation(AgvOn);
            if (Location.OnStation != null)
            {
                if (Location.OnStation.AgvOns?.IndexOf(this) == -1)
                    Location.OnStation.AgvOns?.Add(this);
            }
        }
        #endregion


        /// <summary>
        /// Starts a polling task and then PositionChanged and Process. Dispose sets
        /// processBreakFlag, which ends both the polling task and the control loop.
        /// </summary>
        public void Init()
        {
            // Each pass reads overrides through AccessHelper.GetProperty as nullable values. A
            // null leaves the current value unchanged, so only supplied settings replace the
            // defaults.
            Task.Run(async () =>
            {
                while (true)
                {
                    // Overrides are applied only after the map reports ready. Before that the loop
                    // just idles.
                    if (Model.Instance.MapIsReady)
                    {
                        var maxSegmentLength = AccessHelper.GetProperty<double?>(this, "MaxSegmentLength");
                        var maxSegmentRouteCount = AccessHelper.GetProperty<int?>(this, "MaxSegmentRouteCount");
                        var navigateDepth = AccessHelper.GetProperty<int?>(this, "NavigateDepth");
                        if (maxSegmentLength.HasValue)
                            MaxSegmentLength = maxSegmentLength.Value;
                        if (maxSegmentRouteCount.HasValue)
                            MaxSegmentRouteCount = maxSegmentRouteCount.Value;
                        if (navigateDepth.HasValue)
                            NavigateDepth = navigateDepth.Value;
                    }
                    // The flag is checked after the refresh, so the pass that sees it still
                    // applies one last refresh.
                    if (processBreakFlag)
                    {
                        break;
                    }
                    await Task.Delay(TimeSpan.FromMilliseconds(500));
                }
            });

            PositionChanged();
            Process();
        }
        /// <summary>
        /// Every assignment, even to the same value, copies the flag and CurrentBlockReason onto
        /// the first task and publishes a WaitingChangedInfo JSON. The JSON goes to the RPC server
        /// when connected, otherwise to CallWaitingChangedAsyncEvent.
        /// </summary>
        public bool Waiting
        {
            get { return waiting; }
            set
            {
                waiting = value;
                if (Tasks?.Count > 0)
                {
                    var task = Tasks.FirstOrDefault();
                    if (task != null)
                    {
                        task.Waiting = waiting;
                        task.BlockReason = this.CurrentBlockReason;
                    }
                }
                var recv = new JObject(new JProperty("Agv", Name),
                new JProperty("Waiting", waiting),
                new JProperty("TrafficJamTimeReal", TrafficJamTimeReal),
                new JProperty("Reason", this.CurrentBlockReason == null ? "" : this.CurrentBlockReason.Serialize()));
                if (Program.ServerRPCObj != null)
                {

                    AccessHelper.WaitingChangedInfo info = new AccessHelper.WaitingChangedInfo()
                    {
                        AgvName = Name,
                        Waiting = waiting,
                        TrafficJamTimeReal = TrafficJamTimeReal,
                        Reason = CurrentBlockReason == null ? "" : CurrentBlockReason.Serialize().ToString()
                    };
                    // The returned task is not awaited, so the setter does not block on the remote
                    // side.
                    Program.ServerRPCObj.CallWaitingChangedAsync(JsonConvert.SerializeObject(info));
                }
                else if (CallWaitingChangedAsyncEvent != null)
                {
                    AccessHelper.WaitingChangedInfo info = new AccessHelper.WaitingChangedInfo()
                    {
                        AgvName = Name,
                        Waiting = waiting,
                        TrafficJamTimeReal = TrafficJamTimeReal,
                        Reason = CurrentBlockReason == null ? "" : CurrentBlockReason.Serialize().ToString()
                    };
                    CallWaitingChangedAsyncEvent(this, new CallWaitingChangedAsyncEventArgs(JsonConvert.SerializeObject(info)));
                }
            }
        }
        public IAgvType AgvType { get; set; }
        /// <summary>
        /// Full route to the task's destination. PlanRouteResPoint cuts from it the part that can
        /// run now and passes that part to GenerateNewRoute.
        /// </summary>
        public IRoute CacheRoute { get; set; }
        /// <summary>
        /// Segment currently released to the AGV, set by GenerateNewRoute and killed before each
        /// new split.
        /// </summary>
        public IRoute CurRoute { get; set; }
        /// <summary>
        /// Item the AGV is on within CurRoute. EnterNewRouteItem moves it forward as station marks
        /// are reported.
        /// </summary>
        public IRouteItem CurRouteItem { get; set; }
        public bool EmptyQuick { get; set; }
        public IResPoint LockResPoint { get; set; }
        public ILocationInfo Location { get; set; }
        public GoToRule GoToRule { get; set; }
        public bool FirstNavigate { get; set; }
        public DalmeTo.Cache.ITempletePathRatioCache TempletePathRatioCache { get; set; }

        /// <summary>
        /// Flattens a route into a RouteOutputStruct. It copies the search statistics of
        /// route.ViVi.Parent and, for each item, the path, marks, angles and movement names. It
        /// needs route.ViVi.Parent and route.Task to be set and every decision's WorkAngle to have
        /// a value. idx is the position that GetIdx finds in CacheRoute.
        /// </summary>
        public RouteOutputStruct GetRouteStruct(IRoute route, int idx = 0)
        {
            RouteOutputStruct output = new RouteOutputStruct();
            output.AgvName = Name;
            output.Idx = idx;
            output.GenerateNumber = route.ViVi.Parent.GenerateNumber;
            output.CalcRatioDistCount = route.ViVi.Parent.CalcRatioDistCount;
            output.RemoveViVisCount = route.ViVi.Parent.RemoveViVisCount;
            output.CostTime = route.ViVi.Parent.CostTime;
            output.CalcAreaLockCount = route.ViVi.Parent.CalcAreaLockCount;
            output.CalcCargoAreaLockCount = route.ViVi.Parent.CalcCargoAreaLockCount;
            output.CurrentDepth = route.ViVi.Parent.CurrentDepth;
            output.RecordTime = route.ViVi.Parent.RecordTime;
            output.SrcMark = route.ViVi.Parent.SrcMark;
            output.DestMark = route.ViVi.Parent.DestMark;
            output.TaskID = route.Task.ID.ToString();
            foreach (var routeItem in route.Routes)
            {
                var pathDir = routeItem.PathDir;
                var decision = routeItem.Decision;
                RouteItemStruct itemStruct = new RouteItemStruct();
                itemStruct.PathID = pathDir.Path.ID.ToString();
                itemStruct.InFrom = pathDir.InFrom;
                itemStruct.ID = routeItem.ID;
                itemStruct.IDStr = itemStruct.ID.ToString();
                itemStruct.FromMark = pathDir.InStation.Mark;
                itemStruct.ToMark = pathDir.OutStation.Mark;
                itemStruct.CurAgvAngle = decision.Info.CurAgvAngle;
                itemStruct.CurPalletAngle = decision.Info.CurPalletAngle;
                itemStruct.WorkAngle = (double)decision.WorkAngle.Value;
                itemStruct.RotateAngle = decision.RotateAngle;
                // PalletRotateRadian is converted to an angle so that every angle field in the
                // output is in the same unit.
                itemStruct.PalletRotateAngle = GeometryHelper.RadianToAngle(decision.PalletRotateRadian);
                itemStruct.TargetPalletAngle = decision.TargetPalletAngle;
                itemStruct.TargetAgvAngle = decision.TargetAgvAngle;
                if (decision.RotateMovement != null)
                    itemStruct.RotateMovementStr = decision.RotateMovement.Name;
                if (decision.PalletRotateMovement != null)
                    itemStruct.PalletRotateMovementStr = decision.PalletRotateMovement.Name;
                if (decision.PassMovements.Count > 0)
                {
                    foreach (var movement in decision.PassMovements)
                        itemStruct.PassMovementsStr.Add(movement.Name);
                }
                output.Routes.Add(itemStruct);
            }
            return output;
        }
        public string GetRouteString(IRoute route)
        {
            var output = GetRouteStruct(route, 0);
            return output.Serialize().ToString();
        }

        /// <summary>
        /// Raised only when Program.ServerRPCObj is null. Each notification goes either over RPC or
        /// to one of these events, never to both.
        /// </summary>
        public event GenerateNewRouteEventHandler GenerateNewRouteEvent;
        public event SetCacheRouteAsyncEventHandler SetCacheRouteAsyncEvent;
        public event SetCurRouteAsyncEventHandler SetCurRouteAsyncEvent;
        public event CallEnterNewRouteItemAsyncEventHandler CallEnterNewRouteItemAsyncEvent;
        public event CallTaskFinishedAsyncEventHandler CallTaskFinishedAsyncEvent;
        public event CallRouteFinishedAsyncEventHandler CallRouteFinishedAsyncEvent;
        public event CallCreateTaskFromClientAsyncEventHandler CallCreateTaskFromClientAsyncEvent;
        public event CallWaitingChangedAsyncEventHandler CallWaitingChangedAsyncEvent;

        /// <summary>
        /// 分段路径在缓存路径中最后一段的索引
        /// </summary>
        public int GetIdx(IRoute route)
        {
            // Returns -1 when either route is missing. Callers pass the result on as the output
            // index.
            if (route == null || CacheRoute == null)
                return -1;
            int idx = -1;
            for (int i = 0; i < CacheRoute.Routes.Count; i++)
            {
                var cacheItem = CacheRoute.Routes[i];
                // Tries each position i of CacheRoute where the segment's first item matches, then
                // checks that the following items line up one to one. EqualsWithCloneFrom lets
                // cloned items match their originals.
                if (route.Routes.FirstOrDefault().EqualsWithCloneFrom(cacheItem))
                {
                    bool match = true;
                    for (int j = 0; j < route.Routes.Count; j++)
                    {
                        var routeItem = route.Routes[j];
                        if (i + j >= CacheRoute.Routes.Count)
                        {
                            match = false;
                            break;
                        }
                        if (!routeItem.EqualsWithCloneFrom(CacheRoute.Routes[i + j]))
                        {
                            match = false;
                            break;
                        }
                    }
                    if (match)
                    {
                        // Example: cache items A,B,C,D,E and segment C,D. The match is at i = 2,
                        // so idx = 2 + 2 - 1 = 3, the position of D. A segment that runs past the
                        // cache end, or has no match, gives -1.
                        idx = i + route.Routes.Count - 1;
                        break;
                    }
                }
            }
            return idx;
        }
        public void GenerateNewRoute(IRoute route, bool notEnter = false)
        {
            // GenerateNewRouteFlag stops re-entry. It also makes PlanRouteResPoint return early
            // while a segment is being published.
            if (GenerateNewRouteFlag)
                return;
            GenerateNewRouteFlag = true;
            Waiting = false;
            SplitRouteFinished = false;
            CurRoute = route;
            if (Tasks.FirstOrDefault() != null)
            {
                // The first task keeps references to both the full route and the new segment.
                Tasks.FirstOrDefault().CurRoute = CurRoute;
                Tasks.FirstOrDefault().CacheRoute = CacheRoute;
            }
            if (Program.ServerRPCObj != null)
            {
                // Both branches serialize the same two structures: the whole cache route at index
                // 0 and the segment at its index in the cache.
                var cacheStruct = GetRouteStruct(CacheRoute, 0);
                int idx = GetIdx(route);
                var curStruct = GetRouteStruct(route, idx);
                Program.ServerRPCObj.GenerateNewRoute(JsonConvert.SerializeObject(cacheStruct), JsonConvert.SerializeObject(curStruct));
            }
            else
            {
                int idx = GetIdx(route);
                var cacheStruct = GetRouteStruct(CacheRoute, 0);
                var curStruct = GetRouteStruct(route, idx);
                GenerateNewRouteEvent?.Invoke(this, new GenerateNewRouteEventArgs(JsonConvert.SerializeObject(cacheStruct), JsonConvert.SerializeObject(curStruct)));
            }
            Idle = false;
            // notEnter is true when PlanRouteResPoint planned ahead from an explicit station. The
            // AGV then keeps its current item instead of jumping to the new segment's first item.
            if (!notEnter)
                EnterNewRouteItem(null);
            GenerateNewRouteFlag = false;
        }
        /// <summary>
        /// 进入新的站点
        /// </summary>
        public string EnterNewRouteItem(string mark)
        {
            // With no segment there is nothing to advance. The empty result skips every
            // notification and progress update.
            if (CurRoute == null)
                return "";
            // A new, known mark moves the AGV's registration from the old station to the new one
            // and snaps Position to the station. PositionChanged then reclaims the area locks
            // around it.
            var station = ModelHelper.GetStation(mark);
            if (mark != null && station != null)
            {
                if (AgvOn != mark)
                {
                    if (station.AgvOns?.IndexOf(this) == -1)
                        station.AgvOns?.Add(this);
                    if (AgvOn != null)
                    {
                        var oldStation = ModelHelper.GetStation(AgvOn);
                        if (oldStation != null)
                            oldStation.AgvOns?.Remove(this);
                    }
                    AgvOn = mark;
                    Location.OnStation = station;
                    Position = station.Position;
                    PositionChanged();
                }
            }
            // A null mark comes from GenerateNewRoute. In that case, or when no item is current,
            // the AGV starts at the segment's first item, unless the current item is not yet
            // completed.
            if (CurRouteItem == null || string.IsNullOrEmpty(mark))
            {
                if (CurRouteItem != null && !(CurRouteItem?.Completed ?? false))
                    CurRouteItem = CurRouteItem;
                else
                    CurRouteItem = CurRoute.Routes.FirstOrDefault();
                LastRouteItem = CurRouteItem;
            }
            else
            {
                try
                {
                    // Marks that are not on CacheRoute are ignored. An exception from this lookup
                    // is swallowed and processing goes on.
                    if (CacheRoute != null && !CacheRoute.Stations.Where(x => x.Mark == mark).Any())
                        return "";
                }
                catch (Exception)
                {
                }
                IRouteItem nextRouteItem = null;
                // FinishLastRouteItems completes the items up to the reported mark and returns the
                // last one it finished. The clone source is updated too, so the original route
                // stays in step.
                CurRoute?.CloneFrom?.FinishLastRouteItems2(mark);
                LastRouteItem = CurRoute?.FinishLastRouteItems(mark);
                if (LastRouteItem != null)
                {
                    // The item after the last finished one becomes current, and its progress
                    // restarts at ratio 0.
                    nextRouteItem = RouteHelper.Next(LastRouteItem, true, null);
                }
                else
                {
                    // Nothing in the segment ended at this mark. If the current item belongs only
                    // to the cache route and the mark is the segment's first station, the AGV
                    // resets to the segment's first item, unless that item is still running below
                    // its EndRatio.
                    bool notInCurRoute = CurRoute != null && !CurRoute.Routes.Where(x => x != null && x.EqualsWithCloneFrom(CurRouteItem)).Any();
                    bool inCacheRoute = notInCurRoute && CacheRoute != null && CacheRoute.Routes.Where(x => x != null && x.EqualsWithCloneFrom(CurRouteItem)).Any();
                    if (inCacheRoute)
                    {
                        if (CurRoute?.Stations?.FirstOrDefault()?.Mark == mark)
                        {
                            if (!(CurRouteItem != null && !(CurRouteItem?.Completed ?? false) && !(CurRouteItem.UseRatio >= CurRouteItem.EndRatio)))
                                CurRouteItem = CurRoute.Routes.FirstOrDefault();
                            LastRouteItem = CurRouteItem;
                        }
                    }
                    return "";
                }
                if (nextRouteItem != null)
                {
                    nextRouteItem.UseRatio = 0;
                    CurRouteItem = nextRouteItem;
                }
                else
                {
                    // No next item means the mark ends the segment. The segment's last item
                    // becomes current when it ends at this mark.
                    var lastItem = CurRoute?.Routes?.LastOrDefault();
                    if (lastItem?.OutStation?.Mark == mark)
                    {
                        if (CurRouteItem != lastItem)
                            CurRouteItem = lastItem;
                    }
                    // True when the finished item is not the last item of the whole cache route,
                    // so more route remains after this segment.
                    bool notLastOfCache = CacheRoute != null && LastRouteItem != null && !LastRouteItem.EqualsWithCloneFrom(CacheRoute.Routes.LastOrDefault());
                    if (notLastOfCache)
                    {
                        // Reaching the planned end station finishes the segment: the AGV waits,
                        // the segment is marked finished, and RouteFinished is reported. The
                        // report blocks on the RPC call, or goes to the event. The control loop
                        // then sees SplitRouteFinished and decides what to do next.
                        if (CurRouteItem?.OutStation == CurRouteEndStation)
                        {
                            //分段路径完成
                            SplitRouteFinished = true;
                            Waiting = true;
                            CurRouteItem.UseRatio = CurRouteItem.EndRatio;
                            CurRouteItem.Completed = true;
                            CurRoute.Finished = true;
                            if (Program.ServerRPCObj != null)
                            {
                                AccessHelper.RouteFinishedInfo info = new AccessHelper.RouteFinishedInfo()
                                {
                                    AgvName = Name
                                };
                                Program.ServerRPCObj.CallRouteFinishedAsync(JsonConvert.SerializeObject(info)).GetAwaiter().GetResult();
                            }
                            else
                            {
                                AccessHelper.RouteFinishedInfo info = new AccessHelper.RouteFinishedInfo()
                                {
                                    AgvName = Name
                                };
                                CallRouteFinishedAsyncEvent?.Invoke(this, new CallRouteFinishedAsyncEventArgs(JsonConvert.SerializeObject(info)));
                            }
                        }
                        else
                        {
                            // The segment ended before its planned end station, so the AGV just
                            // waits for the next planning pass.
                            Waiting = true;
                        }
                    }
                    else
                    {
                        // End of the whole route. The task is marked Arrived, the heading takes
                        // the final target angle, the AGV is registered on the end station, and
                        // the cache route is killed. TaskKill then finishes the task and clears
                        // state, and the empty return skips the notifications below.
                        if (CurRouteItem.OutStation == CacheRoute?.Routes?.LastOrDefault()?.OutStation)
                        {
                            //整条路径完成
                            if (Tasks.FirstOrDefault() != null)
                            {
                                var task = Tasks.FirstOrDefault();
                                task.EndTime = DateTime.Now;
                                task.Reason = FinishedReasonEnum.Arrived;
                            }
                            CurRouteItem.UseRatio = CurRouteItem.EndRatio;
                            CurRoute.Radio = 1;
                            SplitRouteFinished = false;
                            if (CacheRoute != null)
                            {
                                Radian = GeometryHelper.AngleToRadian((double)CurRouteItem.Decision.TargetAgvAngle);
                                if (CurRouteItem.OutStation?.AgvOns?.IndexOf(this) == -1)
                                    CurRouteItem.OutStation?.AgvOns?.Add(this);
                                CacheRoute.Finished = true;
                                CacheRoute?.Kill(false);
                            }
                            LastRouteItem = null;
                            CurRoute.Finished = true;
                            TaskKill(CacheRoute.Task.ID.ToString());
                            return "";
                        }
                    }
                }
                // After an ordinary step the AGV counts as standing on the finished item's out
                // station, not on a path, with that item's target heading. This is skipped when
                // the segment has just finished.
                if (LastRouteItem != null && !SplitRouteFinished)
                {
                    Location.OnStation = LastRouteItem.OutStation;
                    Location.OnPath = null;
                    if (LastRouteItem.Decision != null)
                    {
                        Radian = GeometryHelper.AngleToRadian((double)LastRouteItem.Decision.TargetAgvAngle);
                    }
                }
            }
            if (AdvanceCalcRouteCount != 0 || AdvanceCalcRouteDistance != 0)
            {
                //提前规划下一段路径
                if (CurRoute.Count > 0 && CurRouteItem != null)
                {
                    // Advance planning applies only while the current item is not the segment's
                    // last and the segment does not already end at the route's final station.
                    bool notEnd = !CurRoute.Routes.LastOrDefault().EqualsWithCloneFrom(CurRouteItem)
                        && CurRoute.Routes.LastOrDefault().OutStation != CacheRoute?.Routes.LastOrDefault().OutStation;
                    if (notEnd)
                    {
                        bool started = false;
                        int leftCount = 0;
                        double leftDistance = 0;
                        // Counts the current item and every item after it, and sums their
                        // distances in world units.
                        foreach (var item in CurRoute)
                        {
                            if (item.EqualsWithCloneFrom(CurRouteItem) || started)
                            {
                                started = true;
                                leftCount++;
                                leftDistance += GeometryHelper.ToWorldSize(item.Distance);
                            }
                        }
                        // Example: AdvanceCalcRouteCount = 3 with 2 items left passes the count
                        // test. Alternatively, AdvanceCalcRouteDistance = 10 with 8 units left
                        // passes the distance test. Either test plans the next segment now.
                        if (!(AdvanceCalcRouteCount == 0 || leftCount == 0 || leftCount > AdvanceCalcRouteCount)
                            || AdvanceCalcRouteDistance != 0 && leftDistance != 0 && leftDistance <= AdvanceCalcRouteDistance)
                        {
                            // Planning from the current item's in-station passes a non-null start,
                            // so GenerateNewRoute does not re-enter the route.
                            PlanRouteResPoint(CurRouteItem.InStation);
                        }
                    }
                }
            }
            // This summary is the return value. It and the notifications below need CacheRoute and
            // its Task to be set.
            AccessHelper.EnterNewRouteSimpleInfo simpleInfo = new AccessHelper.EnterNewRouteSimpleInfo()
            {
                Agv = Name,
                CurRouteItem = CurRouteItem == null ? "" : CurRouteItem.ID.ToString(),
                UseRatio = CurRouteItem == null ? 0 : CurRouteItem.UseRatio,
                RoutePercent = CacheRoute.Radio,
                TaskID = CacheRoute.Task.ID.ToString(),
                LastRouteItem = LastRouteItem == null ? "" : LastRouteItem.ID.ToString()
            };
            // The full EnterNewRoute notification is sent only for the null-mark call made by
            // GenerateNewRoute. Station reports only get the summary returned to their caller.
            if (mark == null)
            {
                if (Program.ServerRPCObj != null)
                {
                    AccessHelper.EnterNewRouteInfo info = new AccessHelper.EnterNewRouteInfo();
                    info.AgvName = Name;
                    info.CurRouteItem = CurRouteItem as RouteItem;
                    info.LastRouteItem = LastRouteItem as RouteItem;
                    info.UseRatio = CurRouteItem == null ? 0 : CurRouteItem.UseRatio;
                    info.RoutePercent = CacheRoute.Radio;
                    info.TaskID = CacheRoute.Task.ID.ToString();
                    Program.ServerRPCObj.CallEnterNewRouteItemAsync(JsonConvert.SerializeObject(info));
                }
                else
                {
                    AccessHelper.EnterNewRouteInfo info = new AccessHelper.EnterNewRouteInfo();
                    info.AgvName = Name;
                    info.CurRouteItem = CurRouteItem as RouteItem;
                    info.LastRouteItem = LastRouteItem as RouteItem;
                    info.UseRatio = CurRouteItem == null ? 0 : CurRouteItem.UseRatio;
                    info.RoutePercent = CacheRoute.Radio;
                    info.TaskID = CacheRoute.Task.ID.ToString();
                    CallEnterNewRouteItemAsyncEvent?.Invoke(this, new CallEnterNewRouteItemAsyncEventArgs(JsonConvert.SerializeObject(info)));
                }
            }
            if (Tasks.FirstOrDefault() != null)
            {
                if (CacheRoute.Count > 0)
                {
                    var task = Tasks.FirstOrDefault();
                    int index = 0;
                    foreach (var item in CacheRoute)
                    {
                        if (item.EqualsWithCloneFrom(CurRouteItem))
                            break;
                        index++;
                    }
                    // Progress is the share of cache items before the current one. Example:
                    // current item at index 3 of 12 gives 3 / 12 * 100 = 25.
                    task.Percent = (double)index / CacheRoute.Count * 100;
                }
            }
            return JsonConvert.SerializeObject(simpleInfo);
        }
        public Rect AreaLocksBound { get; set; }
        /// <summary>
        /// 位置变化后刷新本AGV占用的区域块
        /// </summary>
        public void PositionChanged()
        {
            // The old locks are snapshotted so that new locks are added before old ones are
            // removed, and the AGV's own footprint is never missing in between. The collections
            // below follow the same add-then-remove order.
            var oldAreaLocks = AreaLocks.ToList();
            var agvWidth = GeometryHelper.ToPixelSize(Width);
            var agvLength = GeometryHelper.ToPixelSize(Length);
            HashSet<(int, int)> areas = new HashSet<(int, int)>();
            // The footprint is the AGV rectangle in pixel units, rotated by Radian and shifted by
            // the sensor offsets, plus its cargo areas at CargoPalletAngle. It is collected as
            // integer grid cells.
            GeometryHelper.RectGetAreas(areas, Position, agvWidth, agvLength, Radian, 0, SensorOffsetH, SensorOffsetV, true);
            GeometryHelper.CargoAreasLockArea(areas, this, Position, GeometryHelper.AngleToRadian(CargoPalletAngle), 50);
            foreach (var area in areas)
            {
                // IsAgvBound marks these locks as the standing footprint, which TaskKill keeps
                // when it clears route locks.
                AreaLock areaLock = new AreaLock(area, this, null) { IsAgvBound = true };
                AreaLocks.Add(areaLock);
            }
            var oldCollections = Model.Instance.AreaLockCollections.Where(x => x != null && x.Agv == this && x.IsAgvBound).ToList();
            Model.Instance.AreaLockCollections.Add(new AreaLockCollection(areas, this, null) { IsAgvBound = true });
            Model.Instance.AreaLockCollections.RemoveRange(oldCollections);
            if (oldAreaLocks.Count > 0)
            {
                foreach (var item in oldAreaLocks)
                    AreaLocks.Remove(item);
            }
            // The bounding box is cached so later overlap checks can reject far objects quickly.
            AreaLocksBound = AreaList.GetBound2(AreaLocks);
            // Standing on a station locks that station's resource point to this AGV and releases
            // the stale locks elsewhere.
            if (Location.OnStation != null)
            {
                Location.OnStation?.ResPoint?.Lock(this, null);
                RefreshLockPoint(this, Location.OnStation);
            }
        }
        /// <summary>
        /// 没有路径时释放远离当前站点的锁
        /// </summary>
        public void RefreshLockPoint(IAgv agv, IStation targetSta)
        {
            if (targetSta == null)
                return;
            // Only an AGV with no route releases locks here. With a route, the locks along it are
            // managed by planning.
            bool noRoute = agv.CacheRoute == null || (agv.CacheRoute?.Empty ?? false) || agv.CacheRoute.Count == 0;
            if (noRoute)
            {
                foreach (var station in Model.Instance.Stations)
                {
                    if (station == null)
                        continue;
                    // A station is released when its distance from targetSta exceeds that
                    // station's own Width and its resource point is held by agv. Both the point
                    // lock and its SLock entries for agv are cleared.
                    if (GeometryHelper.Dist(station.Position, targetSta.Position) > ((IItem)station).Width)
                    {
                        if (station.ResPoint.IsLock && station.ResPoint.LockAgv == agv)
                        {
                            station.ResPoint.UnLock();
                            station.ResPoint.SLock_UnLockAll(agv);
                        }
                    }
                }
            }
        }
        public void LocationRecv(Point point)
        {
        }
        public void DriveDistanceRecv(double distance)
        {
        }
        public void NewMarkPointRecv(string mark)
        {
        }
        /// <summary>
        /// Set by PlanRouteResPoint from the real lock pass. The Waiting setter, ToString,
        /// NeedRenavigate and CheckParking read it.
        /// </summary>
        public IBlockReason CurrentBlockReason { get; set; }
        public bool Planning { get; set; }
        /// <summary>
        /// 需要立即规划一次路径
        /// </summary>
        public bool NeedPlan { get; set; }
        /// <summary>
        /// 变换路径的标志
        /// </summary>
        public bool ChangeRouteFlag { get; set; }
        /// <summary>
        /// 产生新路径的情况
        /// </summary>
        public bool GenerateNewRouteFlag { get; set; }
        /// <summary>
        /// 是否锁住
        /// </summary>
        public bool IsLock { get; set; }
        /// <summary>
        /// 当前导航的开始站点
        /// </summary>
        public IStation CurRouteStartStation { get; set; }
        /// <summary>
        /// 当前导航的结束站点（期望值的结束）
        /// </summary>
        public IStation CurRouteEndStation { get; set; }
        /// <summary>
        /// 在原始路径上最后一个通行过的RouteItem
        /// (再次指原始路径而非原始路径产生的规划路径)
        /// </summary>
        public IRouteItem LastRouteItem { get; set; }
        public IRouteItem CurEndRouteItem { get; set; }
        /// <summary>
        /// Holds the time at which the AGV stopped at a split point, or null. PlanRouteResPoint
        /// keeps the AGV waiting for 8 s from it.
        /// </summary>
        public DateTime? NeedSplitCount { get => de; set => de = value; }
        /// <summary>
        /// Next destination after the current one. Renavigate precomputes a route from the current
        /// destination to it into NextTargetRoutePrepare, and PlanRouteResPoint re-locks that
        /// route's virtual route withs.
        /// </summary>
        public IStation NextTargetPrepare { get; set; }
        public IRoute NextTargetRoutePrepare { get; set; }



        /// <summary>
        /// Parking station the route must pass through. SearchBypassWay or push letters set it.
        /// Process drops it after 10 s of waiting or idling, and TaskKill clears it.
        /// </summary>
        public BypassStationType BypassStation { get; set; }




        /// <summary>
        /// Refreshed while the AGV moves and after each control decision. TrafficJamTime counts
        /// from it.
        /// </summary>
        protected DateTime LastControlTime { get; set; }
        /// <summary>
        /// Refreshed only while the AGV moves, or idles with no pending route. TrafficJamTimeReal
        /// counts from it, so it measures uninterrupted waiting.
        /// </summary>
        internal DateTime RenavigateRecordTime { get; set; }
        /// <summary>
        /// 分段完成标志
        /// </summary>
        public bool SplitRouteFinished { get; set; }
        /// <summary>
        /// 杀死路径上推任务
        /// </summary>
        public (bool, DateTime) KillPushTask { get; set; }
        public bool Navigating
        {
            get => renavigateCTS != null;
        }

        public IAgv PushAgv { get; set; }
        public bool BlockAutoBypass { get; set; }
        public bool AutoBypassAvoidPocket { get; set; }

        #region 流程
        public override void Dispose()
        {
            // Both background loops check this flag at the end of each pass, so they stop within
            // about one 500 ms delay.
            processBreakFlag = true;
            if (routeTask != null)
                cancellationTokenSource?.Cancel();
        }
        /// <summary>
        /// 这里是AGV处理过程
        /// 状态机 有变化再处理
        /// 处理期间不做变更
        /// 如果为了其它AGV必须挪走则需要处理
        /// 这是一个主控过程
        /// </summary>
        public void Process()
        {
            // Cancels the token of an earlier loop before a new one is started with a fresh token
            // source.
            if (routeTask != null)
                cancellationTokenSource.Cancel();
            DateTime recordTime = DateTime.Now;
            cancellationTokenSource = new CancellationTokenSource();
            routeTask = Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        // True when a task exists but no cached route is there to carry it.
                        bool noRoute = Tasks.Count > 0 && (this.CacheRoute == null || this.CacheRoute.Count == 0);
                        // With no task and no route task left, a leftover waiting state is
                        // cleared.
                        if (this.CacheRoute?.Task == null && Tasks?.Count == 0 && this.Waiting)
                            this.Waiting = false;
                        // While moving, both timestamps are refreshed, so the two jam timers below
                        // only grow while the AGV is waiting.
                        if (!this.Waiting && !noRoute)
                        {
                            LastControlTime = DateTime.Now;
                            RenavigateRecordTime = DateTime.Now;
                        }
                        // Example: RenavigateRecordTime was stamped 12 s ago, so
                        // TrafficJamTimeReal is 12. Duration keeps the value positive.
                        TrafficJamTimeReal = RenavigateRecordTime.Subtract(DateTime.Now).Duration().TotalSeconds;
                        // LastControlTime is also reset after each decision below. TrafficJamTime
                        // therefore re-triggers a decision about every TrafficJamTimeTimeout
                        // seconds (default 5) while the AGV waits.
                        TrafficJamTime = LastControlTime.Subtract(DateTime.Now).Duration().TotalSeconds;
                        var timeoutTmp = TrafficJamTimeTimeout;

                        // After more than 10 s of jam during a push task, if the pushing AGV has
                        // become idle with an empty route, the push is no longer needed and a kill
                        // is requested.
                        if (TrafficJamTimeReal > 10 && PushAgv != null)
                        {
                            if (Tasks.Where(x => x.TaskInfo == "推挤任务").Any())
                            {
                                var pkAgv = PushAgv;
                                if (pkAgv != null && pkAgv.CacheRoute?.Empty == true && pkAgv.Tasks?.Count == 0)
                                {
                                    PushAgv = null;
                                    KillPushTask = (true, DateTime.Now);
                                }
                            }
                        }
                        // 如果之前被要求杀死推挤任务
                        if (KillPushTask.Item1 || KillPushTask.Item2 != new DateTime())
                        {
                            // The kill request stored in KillPushTask, counted as pending when
                            // either part is not its default, is carried out only while waiting.
                            // Every "推挤任务" task is killed, the routes are cleared, and the request
                            // is reset.
                            if (this.Waiting)
                            {
                                var tasks = Tasks.Where(x => x.TaskInfo == "推挤任务").ToList();
                                foreach (var t in tasks)
                                {
                                    TaskKill(t.ID.ToString());
                                }
                                KillAllRoute(true);
                                KillPushTask = (false, new DateTime());
                            }
                        }
                        // A bypass station expires 10 s after its last refresh while the AGV waits
                        // or has no task. While the AGV runs a task, the refresh keeps it alive.
                        if (BypassStation != null)
                        {
                            if (Waiting || Tasks.Count == 0)
                            {
                                var timeSpan = BypassStation.CreateTime.Subtract(DateTime.Now).Duration().TotalSeconds;
                                if (timeSpan > 10)
                                    BypassStation = null;
                            }
                            else
                                BypassStation.CreateTime = DateTime.Now;
                        }

                        double totalTrafficTime = 0;
                        bool cause = false;
                        //判断阻塞本AGV的AGV是否已经离开原来的站点
                        if (BlockAgvs?.Count > 0)
                        {
                            // cause turns true when any recorded blocker now stands on a station
                            // different from the one stored when it blocked. A planning pass is
                            // then forced below.
                            foreach (var item in BlockAgvs)
                            {
                                var oldAgvOn = item.Value;
                                var newAgvOn = item.Key?.AgvOn;
                                if (oldAgvOn != newAgvOn)
                                {
                                    cause = true;
                                    break;
                                }
                                oldAgvOn = newAgvOn = null;
                            }
                        }


                        // Decision point: reached when a segment has finished, when the control
                        // timer passes TrafficJamTimeTimeout, or when an immediate-renavigation
                        // credit is left. It is skipped while a Renavigate search runs.
                        if ((SplitRouteFinished || TrafficJamTime > TrafficJamTimeTimeout || ImmediatelyRenavigation > 0) && !Navigating)
                        {
                            //弹出路径当前分段点完成或路径完成标志 AGV立即停止 等待处理 尝试使用剩余的路径
                            bool renavigate = false;
                            // Each decision pass uses up one credit, so a value of 3 forces three
                            // consecutive decisions.
                            if (ImmediatelyRenavigation > 0)
                                ImmediatelyRenavigation--;

                            // No route after 5 s of waiting always asks for renavigation.
                            if ((this.CacheRoute == null || this.CacheRoute?.Count == 0) && TrafficJamTime >= 5)
                                renavigate = true;
                            // Block reason over the whole cache route. It drives the escalation
                            // below and is passed to NeedRenavigate.
                            IBlockReason blockReason = this.CacheRoute == null ? null : RouteHelper.LockResPoint(this.CacheRoute, true, this);
                            try
                            {
                                if (Waiting)
                                {
                                    bool planAgain = true;
                                    var blockAgvs = blockReason?.GetBlockAgvs(this);
                                    var usedAgvs = new List<IAgv>() { this };
                                    // Sums this AGV's real jam time with that of the chain of
                                    // waiting AGVs that block it.
                                    totalTrafficTime = GetTotalTrafficTime(this, ref usedAgvs, blockAgvs);

                                    {
                                        // A reason of Suppose.None, or blockers that are all
                                        // moving with tasks, means the AGV just waits for them
                                        // instead of escalating.
                                        if (blockReason?.Suppose == Suppose.None)
                                            planAgain = false;
                                        else
                                        {
                                            //阻塞本AGV的AGV全部都在执行任务中时不再重新规划
                                            if (blockAgvs.Count > 0)
                                            {
                                                var list = blockAgvs.Where(x => x != null && !x.Waiting && x.Tasks.Count > 0).ToList();
                                                if (list.Count == blockAgvs.Count)
                                                    planAgain = false;
                                            }

                                        }
                                        if (planAgain)
                                        {
                                            if (TrafficJamTimeReal > 10)
                                            {
                                                // Escalation needs more than 10 s of real jam and
                                                // happens at most once every TrafficJamTimeTimeout
                                                // seconds, measured with recordTime.
                                                if (recordTime.Subtract(DateTime.Now).Duration().TotalSeconds >= TrafficJamTimeTimeout)
                                                {
                                                    recordTime = DateTime.Now;
                                                    // 这里为了提高效率
                                                    bool removePocketRouteSuccess = false;
                                                    {
                                                        // After CancelRouteOverTime seconds (default 60) of
                                                        // real jam, the first remedy is to forbid the path
                                                        // that the route uses to leave the current station
                                                        // and then renavigate.
                                                        if (TrafficJamTimeReal >= CancelRouteOverTime)
                                                        {

                                                            var curOnMark = this.Location?.OnStation;
                                                            if (curOnMark != null)
                                                            {
                                                                // Inside a pocket line that is not a passageway, and
                                                                // away from its gate, the pocket's gate is used as
                                                                // the station to leave from.
                                                                if (curOnMark.BelongPocketLines.Where(x => !(x is IPassageWays)).Count() > 0)
                                                                {
                                                                    var tmp = curOnMark.BelongPocketLines.Where(x => !(x is IPassageWays) && x.Gate != curOnMark).FirstOrDefault();
                                                                    if (tmp != null)
                                                                        curOnMark = tmp.Gate;
                                                                }

                                                                var avoidRoutes = curOnMark.PathInfos.Select(x => x.Path).ToList();
                                                                var linkToOut = this.CacheRoute?.Routes?.Where(x => x.InStation == curOnMark)?.FirstOrDefault()?.Path;
                                                                if (linkToOut != null && avoidRoutes.IndexOf(linkToOut) != -1)
                                                                {
                                                                    //这可以最优快速解局 杀死从起点过来的路径
                                                                    if (this.TemporaryForbiddenPath.IndexOf(linkToOut) == -1)
                                                                    {
                                                                        this.TemporaryForbiddenPath.Add(linkToOut);
                                                                        // If every path at that station would be forbidden,
                                                                        // the list is cleared so the search still has an
                                                                        // exit.
                                                                        var noneAvoidRoutes = avoidRoutes.Except(this.TemporaryForbiddenPath).ToList(); ;
                                                                        if (noneAvoidRoutes?.Count == 0)
                                                                            this.TemporaryForbiddenPath.Clear();
                                                                        renavigate = true;
                                                                        removePocketRouteSuccess = true;
                                                                    }
                                                                    else
                                                                        removePocketRouteSuccess = false;
                                                                }
                                                                else
                                                                    removePocketRouteSuccess = false;
                                                            }
                                                        }
                                                    }
                                                    if (!removePocketRouteSuccess)
                                                    {
                                                        // Fallback: search for a bypass once the chain's
                                                        // total jam reaches half of CancelRouteOverTime,
                                                        // using integer division, so 60 and 61 both give 30.
                                                        // This happens only when no bypass or push task is
                                                        // active.
                                                        if (totalTrafficTime >= CancelRouteOverTime / 2 &&
                                                            this.BypassStation == null && this.Tasks.Where(x => x.TaskInfo == "推挤任务").Any() == false)
                                                        {
                                                            bool autoBypassed = SearchBypassWay(!AutoBypassAvoidPocket, blockAgvs.FirstOrDefault());
                                                            if (autoBypassed)
                                                            {
                                                                // Remembered so that PlanRouteResPoint keeps holding
                                                                // while these blockers still wait.
                                                                blockAgvsTmp = blockAgvs;
                                                                renavigate = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                            if (renavigate || NeedRenavigate(blockReason))
                            {
                                // A killed task is detached, so Renavigate runs without a task and
                                // takes its destination from CacheRoute.TargetStation.
                                if (this.CacheRoute != null && CacheRoute.Task?.Finished == true && CacheRoute.Task?.Reason == FinishedReasonEnum.Killed)
                                    CacheRoute.Task = null;
                                // Only a waiting AGV, or one with no segment, is rerouted, so a
                                // moving segment is not replaced. Renavigate is not awaited, and
                                // Navigating stays true while it runs.
                                if (Waiting || CurRoute == null || CurRoute.Empty)
                                {
                                    Renavigate(CacheRoute?.Task);
                                }
                            }
                            else
                            {
                                // Each decision without renavigation counts as a retry. After 6
                                // retries, NeedRenavigate forces renavigation at most once every 3
                                // s.
                                retryPlanCount++;
                                NeedPlan = true;
                            }
                            SplitRouteFinished = false;
                            LastControlTime = DateTime.Now;
                        }
                        else if (Navigating)
                        {
                            this.LastControlTime = DateTime.Now;
                        }
                        // A waiting AGV with a route replans after 5 s of real jam, or as soon as
                        // a blocker has moved.
                        if (!noRoute && this.Waiting && (this.TrafficJamTimeReal > 5 || cause))
                            NeedPlan = true;

                        if (NeedPlan && !Navigating)
                        {
                            PlanRouteResPoint();
                        }
                        await Task.Delay(500);

                    }
                    catch (Exception)
                    {
                        // Any error in a pass is swallowed and the loop goes on after the usual
                        // delay.
                        await Task.Delay(500);
                    }
                    if (processBreakFlag)
                    {
                        break;
                    }
                }
            }, cancellationTokenSource.Token).ContinueWith(task =>
            {

            });

        }
        /// <summary>
        /// Reset when a segment is published, when a route is replaced, or when the task is killed.
        /// </summary>
        int retryPlanCount = 0;

        /// <summary>
        /// 按缓存路径锁定资源点并切分出可执行的分段路径
        /// </summary>
        public void PlanRouteResPoint(IStation curStartStation = null)
        {
            // Skipped while a route change or a segment publication is in progress, so the two
            // never interleave with a new split.
            if (ChangeRouteFlag)
                return;
            if (GenerateNewRouteFlag)
                return;
            Planning = true;
            NeedPlan = false;
            // With the AGV locked or no route, NeedPlan stays set so the next loop pass tries
            // again.
            if (IsLock || CacheRoute == null || CacheRoute.Empty)
            {
                NeedPlan = true;
                Planning = false;
                return;
            }
            // All holds of the cache route are released. Its uncompleted items are registered
            // again on their paths before SetResPoint recomputes the resource points.
            CacheRoute.Release(false);
            var routeItemsCache = new List<IRouteItem>();
            CacheRoute.Routes.Foreach(routeItem =>
            {
                if (!routeItem.Completed)
                {
                    RouteWithHelper.RouteWithAdd(routeItem.Path.RouteWiths, routeItem);
                    routeItemsCache.Add(routeItem);
                }
            });
            CacheRoute.Agv = this;
            RouteHelper.SetResPoint(CacheRoute);
            // Start station order: explicit argument, then the current station, then the first
            // item's in-station if the AGV is on that item's path, then LastRouteItem's
            // in-station, then the first uncompleted item. On any other path the previous value is
            // kept.
            if (curStartStation == null)
            {
                if (Location.OnStation != null)
                    CurRouteStartStation = Location.OnStation;
                else if (Location.OnPath != null)
                {
                    var onPath = Location?.OnPath;
                    if (onPath == CacheRoute?.Routes?.FirstOrDefault().Path)
                        CurRouteStartStation = CacheRoute?.Routes.FirstOrDefault().InStation;
                }
                else
                {
                    if (LastRouteItem != null)
                        CurRouteStartStation = LastRouteItem?.InStation;
                    else
                        CurRouteStartStation = CacheRoute.Routes?.WhereFirstOrDefault(x => !x.Completed)?.InStation;
                }
            }
            else
                CurRouteStartStation = curStartStation;
            CurRoute?.Kill(false);
            // An item flagged NeedSplit, set by WithByPassCheck for bypass and must-cross
            // stations, makes the AGV stop when that item comes next.
            bool nextNeedSplit = CurRouteItem != null && RouteHelper.Next(CurRouteItem, false, CacheRoute)?.NeedSplit == true;
            // On the first arrival the time is recorded, the AGV waits, and any AGVs blocking the
            // route are handled through BlockProcess.
            if (nextNeedSplit && !NeedSplitCount.HasValue)
            {
                //到达分段点 先停下等待
                NeedSplitCount = DateTime.Now;
                NeedPlan = true;
                Waiting = true;
                Planning = false;
                var blockReason = CacheRoute == null ? null : RouteHelper.LockResPoint(CacheRoute, true, this);
                var reasonAgvs = blockReason.GetBlockAgvs(this);
                if (reasonAgvs?.Count > 0)
                    RouteHelper.BlockProcess(blockReason, this);
                return;
            }
            if (NeedSplitCount.HasValue)
            {
                // Example: 5 s after NeedSplitCount the AGV still waits. From 8 s on, the stamp is
                // cleared and planning continues.
                var splitWaitTime = NeedSplitCount.Value.Subtract(DateTime.Now).Duration().TotalSeconds;
                if (splitWaitTime < 8)
                {
                    NeedPlan = true;
                    Waiting = true;
                    Planning = false;
                    return;
                }
                NeedSplitCount = null;
            }
            if (NextTargetRoutePrepare != null)
            {
                // The prepared next-target route's old virtual route withs are removed first and
                // then locked again as a prepared route.
                NextTargetRoutePrepare.Routes.Foreach(routeItem =>
                {
                    var virtualRouteWith = routeItem.Path.VirtualRouteWiths.Where(x => x != null && x.RouteItem?.EqualsWithCloneFrom(routeItem) == true).FirstOrDefault();
                    routeItem.Path.VirtualRouteWiths.Remove(virtualRouteWith);
                });
            }
            if (NextTargetRoutePrepare != null)
                RouteHelper.LockVirtualRouteWith(NextTargetRoutePrepare, true);
            // Lock order for the cache route: virtual route withs, then SLocks, then virtual area
            // locks, all before the real resource-point pass below.
            RouteHelper.LockVirtualRouteWith(CacheRoute, false);
            RouteHelper.LockSLock(CacheRoute);
            RouteHelper.LockVirtualAreaLock(CacheRoute);
            if (prevReason != null)
            {
                // After a CaseBypassStation block, planning holds for 10 s if the route is still
                // blocked or a remembered blocker still waits, otherwise for 5 s. Example: at 7 s
                // a blocked route waits and a free one goes on, while prevReason stays set until
                // 10 s.
                var reason = RouteHelper.LockResPoint(CacheRoute, true, null);
                var bypassTime = caseBypassStationTime.Subtract(DateTime.Now).Duration().TotalSeconds;
                var reasonAgvs = reason?.GetBlockAgvs(this);
                bool stillBlocked = reasonAgvs?.Count > 0 || blockAgvsTmp?.Where(x => x.Waiting).Any() == true;
                bool wait = stillBlocked ? bypassTime < 10 : bypassTime < 5;
                if (wait)
                {
                    NeedPlan = true;
                    Waiting = true;
                    Planning = false;
                    return;
                }
                if (bypassTime >= 10)
                    prevReason = null;
            }
            // The real lock pass decides how far the route can run. LastCanRouteStation is the
            // reachable end, and RouteItem, when set, is the item where the route is blocked.
            CurrentBlockReason = RouteHelper.LockResPoint(CacheRoute, false, null);
            RouteHelper.BlockProcess(CurrentBlockReason, this);
            if (CurrentBlockReason.Suppose == Suppose.CaseBypassStation)
            {
                caseBypassStationTime = DateTime.Now;
                prevReason = CurrentBlockReason.Clone();
            }
            // A reason marked Ignore leaves the AGV waiting, and planning is tried again on the
            // next pass.
            if (CurrentBlockReason.Ignore)
            {
                NeedPlan = true;
                Waiting = true;
                Planning = false;
                return;
            }
            // BlockAgvs is rebuilt from the new reason further down, together with each blocker's
            // current station.
            BlockAgvs.Clear();
            CurRouteEndStation = CurrentBlockReason.LastCanRouteStation;
            CurEndRouteItem = CurrentBlockReason.RouteItem;
            IRoute splitRoute = null;
            // The split ends at the blocking item when there is one, otherwise at the last
            // reachable station.
            if (CurrentBlockReason.RouteItem != null)
                splitRoute = RouteHelper.Split(CacheRoute, CurRouteStartStation, null, CurrentBlockReason.RouteItem);
            else
                splitRoute = RouteHelper.Split(CacheRoute, CurRouteStartStation, CurRouteEndStation);
            bool lockedByOther = false;
            if (splitRoute != null)
            {
                // If any station of the split is locked by another AGV, the route's holds are
                // released and the AGV waits instead of publishing.
                foreach (var station in splitRoute.Stations)
                {
                    if (station.ResPoint.IsLock && station.ResPoint.LockAgv != this)
                    {
                        lockedByOther = true;
                        break;
                    }
                }
            }
            if (lockedByOther)
            {
                CacheRoute?.Release(false);
                Waiting = true;
                Planning = false;
                return;
            }
            bool reachedCanRun = false;
            var firstItem = splitRoute.Routes.FirstOrDefault();
            // If the first item has already reached its CanRunRatio, no new segment is published.
            if (firstItem != null && firstItem.CanRunRatio.HasValue && firstItem.UseRatio >= firstItem.CanRunRatio)
                reachedCanRun = true;
            var blockAgvs = CurrentBlockReason.GetBlockAgvs(this);
            if (blockAgvs?.Count > 0)
            {
                // Each blocker is stored with the station it stands on, so that Process notices
                // when it leaves.
                foreach (var agv in blockAgvs)
                    BlockAgvs.TryAdd(agv, agv.AgvOn);
            }
            if (splitRoute.Count != 0 && !reachedCanRun)
            {
                // Publishing a segment clears the forbidden paths, links the task, resets the
                // retries and marks each item Assigned in both the split copy and the cache copy.
                TemporaryForbiddenPath.Clear();
                splitRoute.Task = CacheRoute.Task;
                retryPlanCount = 0;
                splitRoute.Routes.Foreach(routeItem =>
                {
                    var cached = routeItemsCache.Where(x => x.EqualsWithCloneFrom(routeItem)).FirstOrDefault();
                    routeItem.Assigned = true;
                    cached.Assigned = true;
                });
                GenerateNewRoute(splitRoute, curStartStation != null);
                Planning = false;
            }
            else
            {
                // When nothing can run and a bypass is pending but not yet used, the whole route
                // is killed so the next Renavigate can rebuild it through the bypass station. The
                // station is then marked used.
                bool killRoute = WithBypass && (BypassStation == null || !BypassStation.Used);
                if (killRoute)
                {
                    KillAllRoute(true);
                    if (BypassStation != null)
                        BypassStation.Used = true;
                }
                Waiting = true;
                Planning = false;
            }
            // The status report after each planning pass goes only to the RPC server. No event
            // carries it.
            if (Program.ServerRPCObj != null)
            {
                var info = new Program.StatusChangedInfo
                {
                    AgvName = Name,
                    AgvOn = AgvOn,
                    Angle = GeometryHelper.RadianToAngle(Radian),
                    TaskID = Tasks.FirstOrDefault()?.ID.ToString(),
                    Time = DateTime.Now.ToString(),
                    Waiting = Waiting,
                    Detail = Tasks.FirstOrDefault()?.Detail,
                    Percent = Tasks.FirstOrDefault() == null ? 0 : Tasks.FirstOrDefault().Percent,
                    BlockReason = CurrentBlockReason.ToShortString()
                };
                Program.ServerRPCObj.CallRouteInfoChanged(JsonConvert.SerializeObject(info));
            }
        }

        /// <summary>
        /// Rate-limit stamp for renavigation requests in NeedRenavigate. It is also set when a
        /// Renavigate search completes.
        /// </summary>
        internal DateTime RenavigateRecordTime2 { get; set; }

        /// <summary>
        /// 有可能需要重新导航的判断
        /// </summary>
        /// <param name="blockReason"></param>
        /// <returns></returns>
        public bool NeedRenavigate(IBlockReason blockReason)
        {
            var blockAgvs = blockReason?.GetBlockAgvs(this);
            // DontReNavigate overrides every rule below.
            if (DontReNavigate)
                return false;
            // After 6 retries, renavigation is granted at most once every 3 s.
            if (retryPlanCount >= 6)
            {
                if (RenavigateRecordTime2.Subtract(DateTime.Now).Duration().TotalSeconds >= 3)
                {
                    RenavigateRecordTime2 = DateTime.Now;
                    return true;
                }
            }

            //无路径情况 要求立刻重新规划
            if ((CacheRoute?.Count == 0 || CacheRoute == null) && BypassStation == null)
            {
                // With no route and no bypass, renavigation is granted at most once every 5 s.
                if (RenavigateRecordTime2.Subtract(DateTime.Now).Duration().TotalSeconds >= 5)
                {
                    RenavigateRecordTime2 = DateTime.Now;
                    return true;
                }
            }

            #region 表示一定要重新规划 否则 任务无路径
            // For a Suppose.None or null reason, only an existing but empty route asks for
            // renavigation. A null CacheRoute gives false here.
            if (blockReason?.Suppose == Suppose.None)
            {
                if (CacheRoute?.Count == 0)
                    return true;
                if (CacheRoute?.Count != 0)
                    return false;
            }
            if (blockReason == null)
            {
                if (CacheRoute?.Count == 0)
                    return true;
                else
                    return false;
            }
            #endregion

            // No renavigation before RenavigateTimeout seconds (default 5) of real jam, with an
            // empty route, or right after a segment has finished.
            var renavigateTimeout = RenavigateTimeout;
            var timeSpan = RenavigateRecordTime.Subtract(DateTime.Now).Duration();
            var timeTotal = timeSpan.TotalSeconds;
            if (timeTotal < renavigateTimeout || CacheRoute?.Count == 0 || SplitRouteFinished)
                return false;
            if (CurrentBlockReason?.Same(blockReason) != true && CacheRoute?.Count == 0 || EnableRenavigateCondition == false)
            {
                // With EnableRenavigateCondition off, requests are spaced at least 5 s apart.
                // Example: 6 s of jam and a last request 4 s ago gives false; one second later it
                // gives true and restamps.
                if (!EnableRenavigateCondition)
                {
                    var timeSpan2 = RenavigateRecordTime2.Subtract(DateTime.Now).Duration();
                    var timeTotal2 = timeSpan2.TotalSeconds;
                    if (timeTotal2 >= 5 || SplitRouteFinished)
                    {
                        RenavigateRecordTime2 = DateTime.Now;
                        return true;
                    }
                }
                else
                {
                    if (blockAgvs?.Count == 0)
                    {
                        if (blockReason.Suppose == Suppose.FinalResPointLock || blockReason.Suppose == Suppose.FinalResPointNotRoute || blockReason.Suppose == Suppose.CrossTrackLimit)
                            return false;
                        return true;
                    }
                    var blockRouteItem = blockReason.RouteItem;
                    if (blockRouteItem != null)
                    {
                        foreach (var item in blockAgvs)
                        {
                            var distTmp = GeometryHelper.ToWorldSize(GeometryHelper.Dist(item.Position, blockRouteItem.InStation.Position));
                            if (item.Waiting == false)
                            {
                                if (distTmp >= RenavigateOtherAgvMinBlockDis)
                                {
                                    return true;
                                }
                            }
                            else if (item.Waiting == true)
                            {
                                if (distTmp >= RenavigateOtherAgvMinBlockDis)
                                {
                                    return true;
                                }
                                //如果等待超时
                                if (item.TrafficJamTimeReal >= RenavigateOtherAgvMinBlockTime)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (TrafficJamTimeReal >= 15 && EnableRenavigateCondition == false)
                    return true;
                else
                    CurrentBlockReason = blockReason;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Precomputed route. Renavigate returns it unchanged when its first and last stations
        /// equal the current source and destination, and drops it once a new CacheRoute is built.
        /// </summary>
        public IRoute PrepareRoute { get; set; }

        /// <summary>
        /// 重新计算到目标点的导航路径
        /// </summary>
        /// <param name="taskFrom"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public async Task Renavigate(ISTask taskFrom = null, IStation target = null)
        {
            // A killed task is never renavigated, and nothing runs before the map is ready.
            if (taskFrom != null && taskFrom.Reason == FinishedReasonEnum.Killed)
                return;
            if (!Model.Instance.MapIsReady)
                return;
            // Only one search at a time: a second call while one runs returns at once without
            // searching.
            if (renavigateCTS == null) renavigateCTS = new CancellationTokenSource();
            else return;
            try
            {
                await Task.Run<IViViItem>(async () =>
                {
                    try
                    {
                        IStation _src = null;
                        IStation _dest = null;
                        // Destination order: explicit target, then the task's ToMark, then
                        // CacheRoute.TargetStation. With none of these the search yields null.
                        if (target == null)
                        {
                            if (taskFrom != null && taskFrom.ToMark != "")
                                _dest = ModelHelper.GetStation(taskFrom.ToMark);
                            if (_dest == null)
                            {
                                if (CacheRoute?.TargetStation != null)
                                    _dest = CacheRoute?.TargetStation;
                            }
                        }
                        else
                        {
                            _dest = target;
                        }
                        if (_dest == null)
                        {
                            return null;
                        }
                        // Example: the first search to mark A forces the shortest route; a
                        // repeated search to A does not. A later change to B forces it again.
                        if (FirstNavigationUseShortest)
                        {
                            if (_dest?.Mark != TargetMarkPrev)
                                ForceUseShortest = true;
                            else
                                ForceUseShortest = false;
                            TargetMarkPrev = _dest?.Mark;
                        }
                        else
                            ForceUseShortest = false;

                        // A route from the destination to the next target is computed in advance
                        // and replaces the previous prepared route after that route's virtual
                        // route withs are removed.
                        if (NextTargetPrepare != null)
                        {
                            RunTimeInfoCollection pathCount = new RunTimeInfoCollection();
                            RunTimeInfoHelper.Add<IAgv>(pathCount, this);
                            RunTimeInfoHelper.Add<int>(pathCount, "起始点", ModelHelper.GetCurrentIndex(_dest));
                            RunTimeInfoHelper.Add<int>(pathCount, "目标点", ModelHelper.GetCurrentIndex(NextTargetPrepare));
                            var tmp = await Navigate.Route(pathCount, new List<string>(), new List<string>(), MapAnalysisInfo.Instance, ModelHelper.GetCurrentIndex(_dest), ModelHelper.GetCurrentIndex(NextTargetPrepare), 512);
                            if (tmp?.PathInfos != null && tmp?.PathInfos.Count > 0)
                            {
                                if (NextTargetRoutePrepare != null)
                                    NextTargetRoutePrepare.Routes.Foreach(routeItem =>
                                    {
                                        var virtualRouteWith = routeItem.Path.VirtualRouteWiths.Where(x => x?.RouteItem?.EqualsWithCloneFrom(routeItem) == true).FirstOrDefault();
                                        routeItem.Path.VirtualRouteWiths.Remove(virtualRouteWith);
                                    });
                                NextTargetRoutePrepare = new Route(tmp, this);
                            }
                        }

                        // The search starts from the station the AGV stands on. If no station is
                        // known, _src stays null, nothing is searched and the result is null.
                        if (this.Location.OnStation != null || CacheRoute?.Empty == false)
                        {
                            _src = this.Location.OnStation;
                            bool IsPrepareRouteUseful = false;
                            if (PrepareRoute != null)
                                if (PrepareRoute?.Stations?.FirstOrDefault() == _src && PrepareRoute?.Stations?.LastOrDefault() == _dest)
                                    IsPrepareRouteUseful = true;
                            if (IsPrepareRouteUseful)
                                return PrepareRoute?.ViVi;

                            if (_src != null && _dest != null)
                            {
                                this.SrcMarkId = _src.Mark;
                                this.DstMarkId = _dest.Mark;
                                RunTimeInfoCollection pathCount = new RunTimeInfoCollection();
                                RunTimeInfoHelper.Add<IAgv>(pathCount, this);
                                RunTimeInfoHelper.Add<int>(pathCount, "起始点", ModelHelper.GetCurrentIndex(_src));
                                RunTimeInfoHelper.Add<int>(pathCount, "目标点", ModelHelper.GetCurrentIndex(_dest));
                                List<string> mustCrossPoints = new List<string>();
                                // A pending bypass station is added to the must-cross points only
                                // once. It is marked used with a fresh time so that later searches
                                // do not add it again.
                                if (BypassStation != null && !BypassStation.Used)
                                {
                                    mustCrossPoints.Add(BypassStation.Mark);
                                    BypassStation.Used = true;
                                    BypassStation.CreateTime = DateTime.Now;
                                }
                                if (MustCrossStations?.Count > 0)
                                    mustCrossPoints.AddRange(MustCrossStations);
                                mustCrossPoints = mustCrossPoints.Distinct().ToList();
                                RunTimeInfoHelper.Add<List<string>>(pathCount, "必须经过某些站点RT", mustCrossPoints);
                                // 路径分析
                                IViViItem viViItem = await Navigate.Route(pathCount, mustCrossPoints, new List<string>(),
                                        MapAnalysisInfo.Instance,
                                        ModelHelper.GetCurrentIndex(_src),
                                        ModelHelper.GetCurrentIndex(_dest),
                                        512);

                                Debug.WriteLine($"{Environment.NewLine}{ToString()} -> {Tasks?.FirstOrDefault()?.Detail}");
                                // A failed search drops the bypass. A route that never enters the
                                // bypass station also drops it, but that route is kept.
                                if (viViItem == null)
                                    BypassStation = null;
                                if (BypassStation != null)
                                {
                                    //路径必须经过避让点
                                    if (viViItem?.PathInfos?.Select(x => x.Item2?.InStation).Where(x => x == BypassStation?.Station).Any() == false)
                                        BypassStation = null;
                                }
                                var tmpDest = viViItem?.PathInfos?.LastOrDefault().Item2?.OutStation?.Mark;

                                // A route that ends somewhere other than the first task's ToMark
                                // is rejected, unless that task is a "推挤任务".
                                if (tmpDest != null && tmpDest != Tasks?.FirstOrDefault()?.ToMark
                                    && Tasks?.FirstOrDefault()?.ToMark != null && Tasks?.FirstOrDefault()?.TaskInfo != "推挤任务")
                                {
                                    viViItem = null;
                                }
                                if (viViItem != null && viViItem.PathInfos != null && viViItem.PathInfos.Count > 0)
                                {
                                    return viViItem;
                                }

                            }
                        }
                        else
                        {
                            // Between two stations, the search runs from each end with the other
                            // end as a must-cross point. Only results that use the current path
                            // are kept, and the one with the shortest Distance wins.
                            if (Location.OnPath != null)
                            {
                                var stations = Location?.OnPath?.StationInfos?.Select(x => x.Station).ToList();
                                {
                                    if (stations?.Count == 2)
                                    {
                                        List<(IStation, IViViItem)> results = new List<(IStation, IViViItem)>();
                                        foreach (var station in stations)
                                        {
                                            _src = station;
                                            RunTimeInfoCollection pathCount = new RunTimeInfoCollection();
                                            RunTimeInfoHelper.Add<IAgv>(pathCount, this);
                                            RunTimeInfoHelper.Add<int>(pathCount, "起始点", ModelHelper.GetCurrentIndex(_src));
                                            RunTimeInfoHelper.Add<int>(pathCount, "目标点", ModelHelper.GetCurrentIndex(_dest));
                                            var otherStation = stations.Where(x => x != station).FirstOrDefault();
                                            List<string> mustCrossPoints = new List<string> { otherStation.Mark };
                                            if (BypassStation != null && !BypassStation.Used)
                                            {
                                                mustCrossPoints.Add(BypassStation.Mark);
                                                BypassStation.Used = true;
                                                BypassStation.CreateTime = DateTime.Now;
                                            }
                                            if (MustCrossStations?.Count > 0)
                                                mustCrossPoints.AddRange(MustCrossStations);
                                            mustCrossPoints = mustCrossPoints.Distinct().ToList();
                                            RunTimeInfoHelper.Add<List<string>>(pathCount, "必须经过某些站点RT", mustCrossPoints);

                                            this.SrcMarkId = _src.Mark;
                                            this.DstMarkId = _dest.Mark;
                                            IViViItem viViItem = await Navigate.Route(pathCount, mustCrossPoints, new List<string> { },
                                                MapAnalysisInfo.Instance,
                                                ModelHelper.GetCurrentIndex(_src),
                                                ModelHelper.GetCurrentIndex(_dest),
                                                512);
                                            if (viViItem?.PathInfos != null && viViItem.PathInfos.Count > 0)
                                            {
                                                results.Add((station, viViItem));
                                            }
                                        }
                                        var resultsOnCurrentPath = results.Where(x => x.Item2?.PathInfos?.Where(y => y.Item2.Path == Location.OnPath).Any() == true).ToList();
                                        if (resultsOnCurrentPath?.Count > 0)
                                        {
                                            return resultsOnCurrentPath.OrderBy(x => x.Item2.Distance)?.FirstOrDefault().Item2;
                                        }
                                    }
                                }

                            }
                        }
                        return null;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }, renavigateCTS.Token).ContinueWith(async (task) =>
                {
                    // Runs after the search unless it was cancelled, and applies the result to the
                    // AGV's routes.
                    try
                    {
                        this.RenavigateRecordTime2 = DateTime.Now;
                        var viViItem = task.Result as ViViItem;
                        // No route found: the status goes to the RPC server, planning is asked
                        // for, bypass participation is dropped and the in-flight marker is
                        // cleared.
                        if (viViItem == null)
                        {
                            if (Program.ServerRPCObj != null)
                            {
                                var statusInfo = new Program.StatusChangedInfo
                                {
                                    AgvName = Name,
                                    AgvOn = AgvOn,
                                    Angle = GeometryHelper.RadianToAngle(Radian),
                                    TaskID = taskFrom?.ID.ToString(),
                                    Time = DateTime.Now.ToString(),
                                    Waiting = Waiting,
                                    Detail = taskFrom?.Detail,
                                    Percent = taskFrom != null ? taskFrom.Percent : 0,
                                    BlockReason = CurrentBlockReason?.ToShortString()
                                };
                                await Program.ServerRPCObj.CallRouteInfoChanged(JsonConvert.SerializeObject(statusInfo));
                            }
                            NeedPlan = true;
                            renavigateCTS = null;
                            WithBypass = false;
                            return;
                        }
                        // Without a route, a new cache route is built, except when no task
                        // remains; the AGV then simply stops waiting.
                        if (CacheRoute == null || CacheRoute.Empty)
                        {
                            {
                                if (Tasks?.Count == 0)
                                {
                                    Waiting = false;
                                    renavigateCTS = null;
                                    return;
                                }
                            }
                            // Building the route also registers it as a target at its final
                            // station and stores a clone of its search result on the task.
                            this.CacheRoute = new Route(viViItem, this);
                            if (PrepareRoute != null)
                            {
                                PrepareRoute = null;
                            }
                            WithByPassCheck();

                            if (taskFrom != null)
                            {
                                taskFrom.WithAgv = this;
                                CacheRoute.Task = taskFrom;
                                CacheRoute?.Routes?.LastOrDefault()?.OutStation?.AsTarget?.Add(CacheRoute);
                                taskFrom.BelongRoute = CacheRoute.ViVi.Clone();
                            }
                        }
                        else if (viViItem != null && viViItem.Routes.Count > 0 && CurEndRouteItem != null && viViItem.PathInfos.FirstOrDefault().Item2?.InStation == CurEndRouteItem.InStation || CacheRoute.Empty)
                        {
                            // An existing route is replaced only when the new one starts at the
                            // in-station of CurEndRouteItem, or when the cache is empty. A refused
                            // change leaves the route as it was.
                            bool changed = ChangeRoute(viViItem);
                            if (!changed)
                            {
                                renavigateCTS = null;
                                return;
                            }
                            WithByPassCheck();

                            if (taskFrom != null)
                            {
                                taskFrom.BelongRoute = CacheRoute.ViVi.Clone();
                            }
                        }
                        // In every outcome that returns normally, planning is requested and the
                        // in-flight marker is cleared, so Process can plan again.
                        NeedPlan = true;
                        renavigateCTS = null;
                    }
                    catch
                    {
                        // On failure the marker is cancelled and cleared, so a later Renavigate
                        // can start.
                        this.renavigateCTS?.Cancel();
                        renavigateCTS = null;
                    }
                }, TaskContinuationOptions.NotOnCanceled);
            }
            catch
            {
                this.renavigateCTS?.Cancel();
                renavigateCTS = null;
            }
        }
        public bool ChangeRoute(ViViItem roads)
        {
            // Null or empty results are refused, and the current route is kept.
            if (roads == null || roads.Routes == null || roads.Routes.Count == 0) return false;
            try
            {
                // The candidate inherits the task and target station and uses itself as its clone
                // source.
                var routeTmp = new Route(roads, this);
                routeTmp.Task = CacheRoute.Task;
                routeTmp.TargetStation = CacheRoute.TargetStation;
                routeTmp.CloneFrom = routeTmp;
                {
                    try
                    {
                        //这种情况表示足够推挤不再生成新路径
                        if (this.BypassStation == null)
                        {
                            //第一次生成绕径临时路径
                            var newBlockReason = RouteHelper.LockResPoint(routeTmp, true, this);
                            var currentBlockReason = this.CurrentBlockReason;
                            bool acceptDetour = false;
                            // A detour that can run while the current route has no reachable end
                            // is accepted at once.
                            if (newBlockReason.LastCanRouteStation != null && currentBlockReason.LastCanRouteStation == null)
                                acceptDetour = true;
                            else
                            {
                                #region 判断锁住路径长短或绕径长短
                                if (newBlockReason.LastCanRouteStation != null)
                                {
                                    // Reach is measured as the Manhattan distance from the AGV to
                                    // each route's last reachable station.
                                    var dist1 = (int)ModelHelper.ManhattanDist(newBlockReason.LastCanRouteStation.Position, Position);
                                    var dist2 = (int)ModelHelper.ManhattanDist(currentBlockReason.LastCanRouteStation.Position, Position);
                                    var maxDist = int.MaxValue;
                                    double yetRatioDist = 0;
                                    if (CacheRoute?.ViVi?.Parent != null)
                                    {
                                        if (CacheRoute != null && !CacheRoute.Empty)
                                            maxDist = (int)CacheRoute.GetRatioDist();
                                        yetRatioDist = roads.RatioDistanceTemp;
                                    }

                                    // Example: the new route reaches 40 and the current one 25, so
                                    // the detour is accepted. Otherwise it is accepted only if its
                                    // ratio distance is at most 1.5 times the remaining cache
                                    // ratio distance, for instance up to 150 against 100.
                                    if (dist2 == 0 && dist1 > 0)
                                        acceptDetour = true;
                                    else if (dist1 > dist2)
                                        acceptDetour = true;
                                    else
                                    {
                                        //距离不能超过一定的限制
                                        if (yetRatioDist != 0 && yetRatioDist <= maxDist * 1.5)
                                            acceptDetour = true;
                                    }
                                }
                                #endregion
                            }

                            // A rejected detour leaves the route unchanged and asks for a plain
                            // replanning pass.
                            if (!acceptDetour)
                            {
                                SplitRouteFinished = false;
                                NeedPlan = true;
                                return false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (CacheRoute != null)
                    {
                        this.retryPlanCount = 0;
                        IStation sTmp = this?.CacheRoute?.Stations?.LastOrDefault();
                        // The route is not replaced while another change or a planning pass is in
                        // progress.
                        if (ChangeRouteFlag || this.Planning)
                            return false;
                        ChangeRouteFlag = true;
                        try
                        {
                            this.CacheRoute?.Release(false);
                            // ReplaceFrom rewrites the cache route in place from the candidate,
                            // keeping CurRouteItem as the join point.
                            this.CacheRoute?.ReplaceFrom(routeTmp, CurRouteItem);
                        }
                        catch
                        {
                        }
                        ChangeRouteFlag = false;
                        SplitRouteFinished = false;
                        CurRouteStartStation = null;
                        CurRouteEndStation = null;
                        // The current segment and the start and end stations are dropped, so the
                        // next planning pass splits the replaced route from scratch.
                        DeleteCurRoute();
                        NeedPlan = true;
                        return true;

                    }
                }
            }
            catch
            {
            }

            return false;
        }


        /// <summary>
        /// Flags a split at each must-cross station, meaning the bypass station and
        /// MustCrossStations, and sets WithBypass to whether any of them lies on the remaining
        /// cache route. A missing CacheRoute ends in the catch with WithBypass false.
        /// </summary>
        public void WithByPassCheck()
        {
            try
            {
                List<string> mustCross = new List<string>();
                if (BypassStation != null)
                    mustCross.Add(BypassStation.Mark);
                if (MustCrossStations?.Count > 0)
                    mustCross.AddRange(MustCrossStations);
                mustCross = mustCross.Distinct().ToList();
                if (mustCross?.Count > 0)
                {
                    bool find = false;
                    foreach (var item in mustCross)
                    {
                        var stationTmp = ModelHelper.GetStation(item);
                        if (stationTmp == null)
                            continue;
                        // Only the first uncompleted item entering that station is flagged.
                        // Unknown marks are skipped.
                        var routeItemTmp = CacheRoute.Routes.Where(x => x.InStation == stationTmp && !x.Completed).FirstOrDefault();
                        if (routeItemTmp != null)
                        {
                            // NeedSplitCount is reset so that the 8 s wait at the new split point
                            // starts fresh.
                            routeItemTmp.NeedSplit = true;
                            NeedSplitCount = null;
                            find = true;
                        }
                    }
                    if (find)
                        WithBypass = true;
                    else
                        WithBypass = false;
                }
                else
                    WithBypass = false;
            }
            catch
            {
                WithBypass = false;
            }
        }
        /// <summary>
        /// 查找被推开的AGV最近的避让停车点
        /// </summary>
        /// <returns></returns>
        public bool SearchBypassWay(bool canUsePocket, IAgv firstBlockAgv)
        {
            // Only one bypass at a time; a pending bypass station blocks a new search.
            if (BypassStation != null)
                return false;
            if (Location?.OnStation != null)
            {
                var src = Location.OnStation;
                searchBypassWayRecord = DateTime.Now;
                // Forbidden paths are cleared before the search, so earlier exclusions do not
                // narrow the parking choice.
                TemporaryForbiddenPath.Clear();
                var parkingSta = SearchParkingPoint(this, firstBlockAgv, null, null, canUsePocket);
                if (parkingSta != null)
                {
                    BypassStation = new BypassStationType(parkingSta);
                    UsedParkingStas.Add(BypassStation.Station);
                    // The used list holds at most 7 stations. On the 8th entry it is emptied, so
                    // stations can be used again.
                    if (UsedParkingStas.Count >= 8)
                        UsedParkingStas.Clear();
                }
                // Returns true whenever the search ran from a station. BypassStation is set only
                // when a parking station was actually found.
                return true;
            }
            return false;
        }
        public IStation SearchParkingPoint(IAgv agv, IAgv pushAgv = null, IList<IStation> _avoidStations = null, IPocketLines avoidPockets = null, bool canUsePocket = true)
        {

            if (agv == null)
                return null;
            if (agv.Location?.OnStation == null)
                return null;
            // Test-and-set of the searching flag under the lock. A concurrent caller gets null
            // instead of waiting.
            lock (_lockSearching)
            {
                if (searching)
                    return null;
                searching = true;
            }
            IStation parkingStation = null;
            try
            {
                var src = agv.Location.OnStation;
                var avoidList = new List<IStation>();
                // Stations to avoid, meaning the given list plus every station on the pusher's
                // route, are collected only when a pushing AGV is given.
                if (pushAgv != null)
                {
                    if (_avoidStations != null)
                        avoidList.AddRange(_avoidStations);
                    if (pushAgv.CacheRoute?.Stations?.Count > 0)
                        avoidList.AddRange(pushAgv.CacheRoute.Stations);
                    avoidList = avoidList.Distinct().ToList();
                }
                var avoidStations = GetTestParkingPoint2(agv, src, avoidList, pushAgv, avoidPockets, canUsePocket);

                // The final choice among the candidates is delegated to
                // Navigate.SearchParkingPoint, whose result is waited for synchronously.
                if (avoidStations.Count > 0)
                    parkingStation = Navigate.SearchParkingPoint(agv, pushAgv, avoidStations).Result;
            }
            finally
            {
                // The flag is reset even when the search throws, so later searches are not locked
                // out.
                searching = false;
            }
            return parkingStation;
        }

        public static List<IStation> GetTestParkingPoint2(IAgv agv, IStation src, IList<IStation> avoidStations, IAgv pushAgv = null, IPocketLines avoidPockets = null, bool canUsePocket = true)
        {
            // Breadth-first growth over RelationStations from src, ring by ring. Each ring keeps
            // the free stations that also pass CheckParking.
            var _station = src;
            var staCanStop = new List<IStation> { src };
            var staStack = new List<IStation>();
            List<IStation> tryStations = new List<IStation>();
            while (true)
            {
                var staCanStopCache = staCanStop.ToList();
                staCanStop.Clear();
                foreach (var _new in staCanStopCache)
                {
                    #region 查找新的可停靠站点
                    // staStack records every station already reached, so no station is expanded
                    // twice.
                    var trySta = _new.RelationStations.Where(x => !staStack.Contains(x)).ToList();
                    if (trySta.Count == 0)
                        continue;
                    staStack.AddRange(trySta);

                    staCanStop.AddRange(trySta);

                    // A candidate must be enabled, have no AGV on it, have an unlocked resource
                    // point, hold no route items and not be anyone's target.
                    var parkableStations = trySta.Where(x => x != null)
                    .Where(x => { return x.AgvOns?.Count == 0 && x.ResPoint.IsLock == false && x.StaEnable && x.ResPoint.RouteItems?.Count == 0 && x.ResPoint.AsTargetRouteItems.Count == 0; })
                    .Where(x =>
                    {
                        return CheckParking(agv, canUsePocket, _new, x, avoidStations, pushAgv);
                    }
                    ).ToList();

                    tryStations.AddRange(parkableStations);
                    #endregion
                }
                if (staCanStop.Count == 0)
                {
                    break;
                }
                // The search stops after the ring in which the count passes 32, so the result can
                // exceed 32. Example: 10 candidates in ring one and 30 in ring two give 40. It
                // also stops when no new stations are reached.
                if (tryStations.Count > 32)
                {
                    break;
                }
            }
            return tryStations;
        }
        public static bool CheckParking(IAgv agv, bool canUsePocket, IStation from, IStation trySta, IList<IStation> avoidStations, IAgv pushAgv)
        {
            // Stations to avoid and stations this AGV already parked on are refused.
            if (avoidStations.Contains(trySta))
                return false;
            if (agv.UsedParkingStas.Contains(trySta))
                return false;
            // Without pocket use, a station that lies in a pocket line and is not that pocket's
            // gate is refused.
            if (!canUsePocket)
            {
                if (trySta.BelongPocketLines?.Count > 0 && trySta.BelongPocketLines.Where(x => x.Gate != trySta).Any())
                    return false;
            }
            if (from != null)
            {
                // Only the first path shared by the two stations is checked. A one-way path must
                // start, for Positive, or end, for Negative, at from within 1 unit, or the station
                // is refused.
                var overlapPaths = from.PathInfos.Select(x => x.Path).Intersect(trySta.PathInfos.Select(x => x.Path)).ToList();
                var overlapPathTmp = overlapPaths.FirstOrDefault();
                if (overlapPathTmp != null && overlapPathTmp.Direction != DirectionEnum.Both)
                {
                    if (overlapPathTmp.Direction == DirectionEnum.Positive)
                    {
                        if (GeometryHelper.PointEquals(overlapPathTmp.GetStartPoint(), from.Position, 1) == false)
                            return false;
                    }
                    else if (overlapPathTmp.Direction == DirectionEnum.Negative)
                    {
                        if (GeometryHelper.PointEquals(overlapPathTmp.GetEndPoint(), from.Position, 1) == false)
                            return false;
                    }
                }
            }
            if (Model.Instance.EnableCollisionArea)
            {
                // With collision areas on, the parking spot is a square whose side is the smaller
                // of the AGV's width and length in pixels. It must not overlap the pushing AGV's
                // virtual area locks.
                var radius = GeometryHelper.ToPixelSize(agv.Width) < GeometryHelper.ToPixelSize(agv.Length) ? GeometryHelper.ToPixelSize(agv.Width) : GeometryHelper.ToPixelSize(agv.Length);
                HashSet<(int, int)> par = new HashSet<(int, int)>();
                GeometryHelper.RectGetAreas(par, trySta.Position, radius, radius, 0, 0,
                    agv.SensorOffsetH, agv.SensorOffsetV, true);
                var boundTmp = AreaList.GetBound2(par);
                if (pushAgv != null)
                {
                    if (pushAgv.CacheRoute?.Count > 0)
                    {
                        var areaLockCollections = Model.Instance.VirtualAreaLockCollections.Where(x => x != null && x.Agv == pushAgv).ToList();
                        foreach (var item in areaLockCollections)
                        {
                            if (boundTmp.IntersectsWith(item.Bound) &&
                                item.Areas.Intersect(par).Any())
                                return false;
                        }
                    }
                }
            }
            // For AGVs that are currently blocked by this AGV, a full turn in place at the
            // candidate station must not sweep into their virtual area locks.
            var blockAgvs = Model.Instance.Agvs.Where(x => x.CurrentBlockReason?.GetBlockAgvs(x).Contains(agv) ?? false).ToList();
            if (blockAgvs.Count > 0)
            {
                if (Model.Instance.EnableCollisionArea)
                {
                    HashSet<(int, int)> turnAreas = new HashSet<(int, int)>();
                    var agvWidth = GeometryHelper.ToPixelSize(agv.Width);
                    var agvLength = GeometryHelper.ToPixelSize(agv.Length);
                    GeometryHelper.RectRotateGetAreas(turnAreas, agv, 0, true, trySta.Position, agvWidth, agvLength, 0, GeometryHelper.AngleRelation.CurrentAngleBasedMap, Math.PI * 2, 0, agv.SensorOffsetH, agv.SensorOffsetV, true);
                    var turnBound = AreaList.GetBound2(turnAreas);
                    foreach (var blockAgv in blockAgvs)
                    {
                        var areaLockCollections = Model.Instance.VirtualAreaLockCollections.Where(x => x != null && x.Agv == blockAgv);
                        foreach (var item in areaLockCollections)
                        {
                            if (turnBound.IntersectsWith(item.Bound) &&
                                RouteAPIHelper.Intersect(turnAreas, item.AreasCache))
                                return false;
                        }
                    }
                }
            }
            return true;
        }
        public double GetTotalTrafficTime(IAgv selfAgv, ref List<IAgv> usedAgvs, List<IAgv> blockAgvs)
        {
            // Example: self 20 s; blocker B waits with reason pointing at C; C waits with no
            // reason, 10 s. The sum is 20 + (15 + 10) = 45. Blockers that are not waiting add
            // nothing.
            double results = 0;
            results += selfAgv.TrafficJamTimeReal;
            if (blockAgvs?.Count > 0)
            {
                foreach (var item in blockAgvs)
                {
                    if (item == null || usedAgvs.Contains(item))
                        continue;
                    // usedAgvs stops the recursion from visiting an AGV twice, so circular
                    // blocking ends.
                    usedAgvs.Add(item);
                    if (item.Waiting)
                    {
                        var itemBlockAgvs = item != null ? item.CurrentBlockReason?.GetBlockAgvs(item) : null;
                        if (itemBlockAgvs != null)
                        {
                            var time = GetTotalTrafficTime(item, ref usedAgvs, itemBlockAgvs);
                            results += time;
                        }
                        else
                            results += item.TrafficJamTimeReal;
                    }
                }
            }
            return results;
        }
        #endregion

        /// <summary>
        /// Result of the GoTo that started a push task. TaskKill clears it when its OriginID
        /// matches the killed task.
        /// </summary>
        public TaskResult CurrentTaskResult { get; set; }
        /// <summary>
        /// While set, every push letter is answered as refused.
        /// </summary>
        public IStation WorkingOn { get; set; }

        public override async Task LetterBox_NewLetterEvent(object sender, NewLetterEventArgs e)
        {
            switch (e.Letter.Title)
            {
                case "推挤":
                    {
                        // Push letters are handled only when pushing is enabled both for the whole
                        // model and for this AGV.
                        if (Model.Instance.EnablePush && CanBePush)
                        {
                            if (WorkingOn != null)
                            {
                                LetterHelper.Reply(e.Letter, $"无法被推挤");
                                return;
                            }

                            // 首先判断是否有多余的推挤 杀死之
                            lock (_lockPush)
                            {
                                // An AGV already running a "推挤任务" never takes a second one. If it
                                // has been stuck for at least 10 s, a kill is requested unless a
                                // search runs.
                                if (Tasks.Count > 0)
                                {
                                    var otherPushTasks = Tasks.Where(x => x.TaskInfo == "推挤任务")?.ToList();

                                    if (otherPushTasks.Count > 0)
                                    {
                                        if (Waiting && TrafficJamTimeReal >= 10)
                                        {
                                            if (!Navigating)
                                                KillPushTask = (true, DateTime.Now);
                                        }
                                        return;
                                    }
                                }
                                // Only a fully idle AGV, with no route, no task and no task
                                // result, accepts the push. It parks away from the pusher's route,
                                // records PushAgv and replies.
                                if (Idle && (CacheRoute == null || CacheRoute.Empty) && CurrentTaskResult == null && Tasks?.Count == 0)
                                {
                                    var jobj = JObject.Parse(e.Letter.Content);
                                    var pushAgv = ModelHelper.GetAgv(jobj["SrcAgv"]?.ToString());
                                    PushAgv = pushAgv;
                                    var parkingStation = SearchParkingPoint(this, pushAgv);
                                    if (parkingStation != null)
                                    {
                                        UsedParkingStas.Add(parkingStation);
                                        // The push is carried out as a "推挤任务" task requested
                                        // through GoTo. The parking station is added to the used
                                        // list so it is not picked again.
                                        CurrentTaskResult = GoTo(parkingStation.Mark, null, null, taskInfo: "推挤任务");
                                        LetterHelper.Reply(e.Letter, $"我将尝试走开");
                                    }
                                    else
                                        LetterHelper.Reply(e.Letter, $"无法被推挤");
                                }
                                else if (Waiting)
                                    LetterHelper.Reply(e.Letter, $"无法被推挤");
                                else if (this.CacheRoute != null && this.CacheRoute.Empty == false)
                                    LetterHelper.Reply(e.Letter, $"我也在移动，等待即可");
                            }
                        }
                        else
                        {
                            LetterHelper.Reply(e.Letter, $"无法被推挤");
                        }
                        break;
                    }
                case "请让出位置":
                    {
                        if (Model.Instance.EnablePush && CanBePush)
                        {
                            if (WorkingOn != null)
                            {
                                LetterHelper.Reply(e.Letter, $"无法被推挤");
                                return;
                            }

                            // 首先判断是否有多余的推挤 杀死之
                            lock (_lockPush)
                            {
                                // Example: CancelRouteOverTime 60 gives a waitTime of 30, and 20
                                // gives 20. A request is ignored while this AGV has a task result
                                // and has waited less than that.
                                int waitTime = CancelRouteOverTime < 30 ? CancelRouteOverTime : 30;
                                if (TrafficJamTimeReal < waitTime && CurrentTaskResult != null)
                                    return;
                                if (BypassStation != null)
                                    return;
                                // A waiting AGV stuck for at least 10 s gets a bypass station. If
                                // it is not planning, its route is killed so the next Renavigate
                                // passes through that station.
                                if (Waiting && TrafficJamTimeReal >= 10)
                                {
                                    if (Tasks.Count > 0)
                                    {
                                        var otherPushTasks = Tasks.Where(x => x.TaskInfo == "推挤任务")?.ToList();
                                        if (otherPushTasks?.Count > 0)
                                        {
                                            if (Waiting && TrafficJamTimeReal >= 10)
                                            {
                                                KillPushTask = (true, DateTime.Now);
                                            }
                                            return;
                                        }
                                    }
                                    {
                                        if (BypassStation != null)
                                            return;

                                        var jobj = JObject.Parse(e.Letter.Content);
                                        var avoidStationsStr = jobj["AvoidStations"]?.ToString();
                                        // AvoidStations is a comma-separated list of marks. Marks
                                        // that are not found become null entries in the list.
                                        var avoidStationsSplit = avoidStationsStr?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                        var avoidStations = avoidStationsSplit?.Select(x => ModelHelper.GetStation(x)).ToList();
                                        var pushAgv = ModelHelper.GetAgv(jobj["SrcAgv"]?.ToString());
                                        PushAgv = pushAgv;
                                        var parkingStation = SearchParkingPoint(this, pushAgv, avoidStations);
                                        if (parkingStation != null)
                                        {
                                            BypassStation = new BypassStationType(parkingStation);
                                            if (Waiting && !Planning)
                                                KillAllRoute(true);
                                        }
                                    }
                                }
                                else
                                {
                                    // An AGV that is not stuck moves only when it has no task. It
                                    // avoids its own pocket line and leaves through a "推挤任务" GoTo.
                                    if (Tasks.Count > 0)
                                        return;
                                    {
                                        var jobj = JObject.Parse(e.Letter.Content);
                                        var avoidStationsStr = jobj["AvoidStations"]?.ToString();
                                        var avoidStationsSplit = avoidStationsStr?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                        var avoidStations = avoidStationsSplit?.Select(x => ModelHelper.GetStation(x)).ToList();
                                        var pushAgv = ModelHelper.GetAgv(jobj["SrcAgv"]?.ToString());
                                        PushAgv = pushAgv;
                                        var parkingStation = SearchParkingPoint(this, pushAgv, avoidStations,
                                            this.Location?.OnStation?.BelongPocketLines?.FirstOrDefault(),
                                            true);
                                        if (parkingStation != null)
                                        {
                                            UsedParkingStas.Add(parkingStation);
                                            if (CurrentTaskResult == null)
                                                CurrentTaskResult = GoTo(parkingStation.Mark, taskInfo: "推挤任务");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            LetterHelper.Reply(e.Letter, $"无法被推挤");
                        }
                        break;
                    }
                case "主动离开口袋":
                    {
                        if (Model.Instance.EnablePush && CanBePush)
                        {
                            // Applies only to an AGV that already has a routed task. It is moved
                            // through a bypass station instead of a new task.
                            if (this.CacheRoute?.Task != null)
                            {
                                bool pushTask = false;
                                if (Tasks.Count > 0)
                                {
                                    var otherPushTasks = Tasks.Where(x => x.TaskInfo == "推挤任务")?.ToList();
                                    if (otherPushTasks?.Count > 0)
                                    {
                                        if (Waiting && TrafficJamTimeReal >= 10)
                                        {
                                            KillPushTask = (true, DateTime.Now);
                                            pushTask = true;
                                            return;

                                        }
                                    }
                                }
                                var jobj = JObject.Parse(e.Letter.Content);
                                var strTmp = jobj["PushAgv"]?.ToString();
                                // PushAgv holds a comma-separated list of AGV names. Their route
                                // stations, plus the stations of this AGV's own pocket line, are
                                // excluded from parking.
                                var agvs = strTmp.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(x => ModelHelper.GetAgv(x)).ToList();
                                var avoidStations = new List<IStation>();
                                foreach (var item in agvs)
                                {
                                    if (item != null && item?.CacheRoute?.Stations?.Count > 0)
                                        avoidStations.AddRange(item?.CacheRoute?.Stations);
                                }
                                PushAgv = agvs.FirstOrDefault();
                                var pocketLines = this.Location?.OnStation?.BelongPocketLines?.Where(x => !(x is IPassageWays))?.FirstOrDefault();
                                if (pocketLines != null)
                                    avoidStations.AddRange(pocketLines.OrderStations);
                                var parkingStation = SearchParkingPoint(this, agvs.FirstOrDefault(), avoidStations, pocketLines, true);
                                if (parkingStation != null)
                                {
                                    UsedParkingStas.Add(parkingStation);
                                    // The bypass station is set, and when waiting and not planning
                                    // the route is killed so the next Renavigate goes through it.
                                    BypassStation = new BypassStationType(parkingStation);
                                    if (!pushTask)
                                        if (Waiting && !Planning)
                                            KillAllRoute(true);
                                }
                            }
                        }
                        break;
                    }
            }
        }

        #region 部分辅助方法
        public TaskResult GoTo(string StationMark, Action<FinishedReasonEnum> finishedCallback = null, Action errorCallback = null, string taskInfo = "")
        {
            // Already at the target: the callback gets Arrived at once, and the result is created
            // with false and a message instead of a task.
            if (StationMark == this.Location?.OnStation?.Mark)
            {
                finishedCallback?.Invoke(FinishedReasonEnum.Arrived);
                return new TaskResult("AGV位于目标点上", false);
            }
            else
            {

                // The task is not created locally. A creation request with a new ID goes over RPC
                // or the event, and the returned result carries that ID as OriginID so TaskKill
                // can match it.
                this.GoToRule = GoToRule.MustReach;
                var id = Guid.NewGuid();


                if (Program.ServerRPCObj != null)
                {
                    AccessHelper.CreateTaskInfo info = new AccessHelper.CreateTaskInfo()
                    {
                        agv = Name,
                        goToRule = (int)this.GoToRule,
                        dest = StationMark,
                        id = id.ToString(),
                        TaskInfo = taskInfo
                    };
                    Program.ServerRPCObj.CallCreateTaskFromClientAsync(JsonConvert.SerializeObject(info));
                }
                else if (CallCreateTaskFromClientAsyncEvent != null)
                {
                    AccessHelper.CreateTaskInfo info = new AccessHelper.CreateTaskInfo()
                    {
                        agv = Name,
                        goToRule = (int)this.GoToRule,
                        dest = StationMark,
                        id = id.ToString(),
                        TaskInfo = taskInfo
                    };
                    CallCreateTaskFromClientAsyncEvent(this, new CallCreateTaskFromClientAsyncEventArgs(JsonConvert.SerializeObject(info)));
                }
                TaskResult result = new TaskResult("", true);
                result.OriginID = id;
                return result;
            }
        }

        public void KillAllRouteIn(string remote)
        {
            // The argument is ignored, and the routes are cleared exactly as by
            // KillAllRoute(false).
            KillAllRoute(false);
        }
        //清空
        public void KillAllRoute(bool remote = false)
        {
            {
                // Clears every route but keeps the tasks. The AGV is left waiting, so the control
                // loop renavigates for the remaining task.
                this.TemporaryForbiddenPath.Clear();
                // The segment's last station is remembered as CurRouteEndStation before the
                // segment is killed.
                CurRouteEndStation = CurRoute?.Routes?.LastOrDefault()?.OutStation;
                CurRoute?.Kill(false);
                // The cache route is killed with true, unlike the segment, which is killed with
                // false.
                CacheRoute?.Kill(true);
                waiting = this.Waiting = true;
                // Items are cleared under lockCurrentRoutes together with their parent routes, so
                // DeleteCurRoute and DeleteCacheRoute do not interleave with this.
                lock (lockCurrentRoutes)
                {
                    CurRouteItem?.Parent?.Kill(false);
                    CurRouteItem = null;
                    LastRouteItem?.Parent?.Kill(false);
                    LastRouteItem = null;
                }
                (TempletePathRatioCache as IDisposable)?.Dispose();
            }
        }
        public void DeleteCurRoute()
        {
            lock (lockCurrentRoutes)
            {
                CurRoute?.Kill(false);
                CurRouteItem = null;
            }
        }
        public void DeleteCacheRoute(bool deleteAll)
        {
            lock (lockCurrentRoutes)
            {
                CacheRoute?.Kill(deleteAll);
            }
        }

        public string TaskKill(string para = "")
        {
            ISTask tmp = null;
            if (para != "")
            {
                // The ID matches with or without surrounding double quotes. An empty argument only
                // resets the AGV's state.
                tmp = Tasks.Where(x => x.ID.ToString() == para.TrimStart('"').TrimEnd('"')).FirstOrDefault();
                if (tmp == null)
                    tmp = Tasks.Where(x => x.ID.ToString() == para).FirstOrDefault();
            }
            if (tmp != null)
            {
                if (CurrentTaskResult != null && CurrentTaskResult?.OriginID == tmp.ID)
                    CurrentTaskResult = null;
            }
            // Resets every push, split, bypass and retry state and the waiting flag before the
            // routes are deleted.
            KillPushTask = (false, new DateTime());
            NeedSplitCount = null;
            WithBypass = false;
            MustCrossStations.Clear();
            GenerateNewRouteFlag = false;
            this.TemporaryForbiddenPath.Clear();
            BypassStation = null;
            UsedParkingStas.Clear();
            retryPlanCount = 0;
            BlockAgvs.Clear();
            waiting = this.Waiting = false;
            SplitRouteFinished = false;
            CurRouteStartStation = null;
            CurRouteEndStation = null;
            (TempletePathRatioCache as IDisposable)?.Dispose();
            TargetMarkPrev = "";
            ForceUseShortest = false;
            // The AGV is removed from every control area's cache, under the helper's shared lock.
            lock (RouteHelper._lockControlArea)
            {
                foreach (var controlArea in Model.Instance.ControlAreas)
                {
                    if (controlArea.Cache.IndexOf(this) != -1)
                        controlArea.Cache.Remove(this);
                }
            }
            DeleteCurRoute();
            DeleteCacheRoute(true);
            if (tmp != null)
            {
                (tmp.BelongRoute as IDisposable)?.Dispose();
                tmp.BelongRoute = null;
                // The task ends here, arrived or killed; Model.Instance.Tasks keeps it for QueryTaskGlobal.
                tmp.Finished = true;
                // An Arrived reason set by EnterNewRouteItem is kept. An unset reason becomes
                // Killed.
                if (tmp.Reason == FinishedReasonEnum.Unknown)
                    tmp.Reason = FinishedReasonEnum.Killed;
                Tasks.Remove(tmp);
            }
            renavigateCTS?.Cancel();
            renavigateCTS = null;
            Idle = true;
            MustCrossStations = new List<string>();
            Planning = false;

            // Route locks and virtual locks of this AGV are removed. The standing footprint locks,
            // marked IsAgvBound, stay.
            var areaLockCollections = Model.Instance.AreaLockCollections.Where(x => x != null && x.Agv == this && !x.IsAgvBound).ToList();
            Model.Instance.AreaLockCollections.RemoveRange(areaLockCollections);
            areaLockCollections = Model.Instance.VirtualAreaLockCollections.Where(x => x != null && x.Agv == this).ToList();
            Model.Instance.VirtualAreaLockCollections.RemoveRange(areaLockCollections);

            // The finish notification is sent only when a task matched. It blocks on the RPC call,
            // otherwise it goes to the event.
            if (tmp != null)
            {
                JObject recv = new JObject(new JProperty("Agv", Name), new JProperty("TaskID", tmp.ID));
                if (Program.ServerRPCObj != null)
                {
                    AccessHelper.TaskFinishedInfo info = new AccessHelper.TaskFinishedInfo()
                    {
                        AgvName = Name,
                        TaskID = tmp.ID.ToString()
                    };
                    Program.ServerRPCObj.CallTaskFinishedAsync(JsonConvert.SerializeObject(info)).GetAwaiter().GetResult();
                }
                else if (CallTaskFinishedAsyncEvent != null)
                {
                    AccessHelper.TaskFinishedInfo info = new AccessHelper.TaskFinishedInfo()
                    {
                        AgvName = Name,
                        TaskID = tmp.ID.ToString()
                    };
                    CallTaskFinishedAsyncEvent(this, new CallTaskFinishedAsyncEventArgs(JsonConvert.SerializeObject(info)));
                }
            }

            return "";
        }
        #endregion

        #region 决策事件
        public event DecisionRestrictionEventHandler DecisionRestrictionEvent;
        public event TaskFinishedEventHandler TaskFinishedEvent;
        public bool DecisionRestriction(string restrictionName, IBaseInfo info)
        {
            // No handler means no restriction applies.
            if (DecisionRestrictionEvent == null)
                return false;
            try
            {
                // With several handlers, only the last one's result counts. A handler that throws
                // also yields false.
                bool? result = DecisionRestrictionEvent?.Invoke(this, new DecisionRestrictionEventArgs()
                {
                    RestrictionName = restrictionName,
                    DecisionInfo = info
                });
                return result.Value;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public event CreateDecisionEventHandler CreateDecisionEvent;
        public void CreateDecisionEventFun(IDecision decision)
        {
            // Passes the decision to any subscribers. Nothing is done when there are none.
            if (CreateDecisionEvent != null)
            {
                CreateDecisionEvent?.Invoke(this, new CreateDecisionEventArgs() { CurrentDecision = decision });
            }
        }
        #endregion

    }
}
