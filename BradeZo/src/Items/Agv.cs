/*
 * Holds the state and settings of one AGV item, plus the constructors that tie it to its AgvAPI
 * wrapper and its AgvView. Per-cargo-area settings are stored as lists keyed by name:
 * cargoAreasName gives the expected names, and four info lists carry layer, area-lock-calculation,
 * constant-area-lock and overlap-display values. The three public info getters add a default entry
 * for any expected name that has none. After loading, AllLoaded builds the cargo areas from the
 * global CargoInfoCollection and copies each stored value onto the area with the same name.
 * Connect and disconnect callbacks turn media events into the AGV's online and offline events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using BradeZo.Model;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetPropertySmartNode;
using Point = System.Windows.Point;
using Task = System.Threading.Tasks.Task;

namespace BradeZo.Items
{
    public partial class Agv : Item, IAgv, ICargoAreaOwner,IGlobalPropertyOwner,IRecordChild,IGPropertyShowInMapOwner,BradeZo.Model.TaskInfo.ITaskOwner
    {
        public DateTime LastRouteTime { get; set; } = DateTime.Now;

        public List<DateTime> NavigateRecord { get; set; } = new List<DateTime>();
        /// <summary>
        /// Lock object for NavigateRecord; the list is a plain List, so any code touching it from
        /// more than one thread has to take this lock.
        /// </summary>
        readonly object lockNavigateRecord = new object();

        public DockingInfo DockingInfoEntity { get; set; } = new DockingInfo();

        public bool OnLine { get; set; } = true;

        [NotAPI]
        public SafeList<(int,int)> AreaLocksReply { get; set; } = new SafeList<(int, int)>();

        /// <summary>
        /// One lambda serves every instance. It ignores the media argument and casts the owner back
        /// to Agv, so it fits only owners that really are Agv.
        /// </summary>
        public override Action<ICommuOwner, ICommuMedia> ConnecttedCallback { get; set; } = new Action<ICommuOwner, ICommuMedia>((ICommuOwner owner, ICommuMedia media) =>
        {
            (owner as Agv).InvokeOnlineEvent();
        });
        /// <summary>
        /// Mirror of the connect callback: a disconnect on any media becomes this AGV's offline
        /// event.
        /// </summary>
        public override Action<ICommuOwner, ICommuMedia> DisconnecttedCallback { get; set; } = new Action<ICommuOwner, ICommuMedia>((ICommuOwner owner, ICommuMedia media) =>
        {
            (owner as Agv).InvokeOfflineEvent();
        });
    
        public bool HandLock { get;set; } = false;
        [Copiable]
        public bool StepNavigation { get; set; } = false;

        [Copiable]
        public double MaxSegmentLength { get; set; } = -1;

        [Copiable]
        public int MaxSegmentRouteCount { get; set; } = -1;
        [NotAPI]
        public BradeZo.Model.TaskInfo.TaskEntity FocusHistory { get; set; } = null;

        internal bool Suspend {  get; set; } = false;
        public BradeZo.Model.Navigation.RouteHelper.SmartArray<ICargoArea> CargoAreas { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<ICargoArea>();
        /// <summary>
        /// Names of the cargo areas this AGV owns. The three padding getters compare their list
        /// lengths with this list, and AllLoaded creates one area per name.
        /// </summary>
        List<string> cargoAreasName = new List<string>();
        /// <summary>
        /// Layer data per area name. Unlike the other three info lists it has no padding getter, so
        /// a name without an entry keeps the area's own layer info.
        /// </summary>
        List<CargoAreaLayerInfo> cargoAreasLayerInfos = new List<CargoAreaLayerInfo>();
        List<CargoAreaCalcAreaLockInfo> cargoAreaCalcAreaLockInfos = new List<CargoAreaCalcAreaLockInfo>();
        List<CargoAreaConstantAreaLockInfo> cargoAreaConstantAreaLockInfos = new List<CargoAreaConstantAreaLockInfo>(); 
        List<CargoAreaOverlapShowInfo> cargoAreaOverlapShowInfos = new List<CargoAreaOverlapShowInfo>(); 

        private bool processBreakFlag = false;

        Task routeTask = null;

        CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// For cargoAreasName = [A, B] and a stored list [A], the counts differ, so Except yields
        /// [B], a default entry for B (NotCalc = false) is added, and the getter returns [A, B].
        /// </summary>
        public List<CargoAreaCalcAreaLockInfo> CargoAreaCalcAreaLockInfos
        {
            get
            {
                if (cargoAreaCalcAreaLockInfos.Count != cargoAreasName.Count)
                {
                    // Except returns distinct names, so a name listed twice in cargoAreasName gets
                    // only one new entry.
                    var Names = cargoAreasName.Except(cargoAreaCalcAreaLockInfos.Select(x => x.Name)).ToList(); 
                    foreach (var name in Names)
                    {
                        cargoAreaCalcAreaLockInfos.Add(new CargoAreaCalcAreaLockInfo()
                        {
                            Name = name,
                            NotCalc = false
                        });
                    }
                    // DistinctBy keeps the first entry per name. Existing entries sit before the
                    // defaults just appended, so stored settings win over defaults.
                    cargoAreaCalcAreaLockInfos = cargoAreaCalcAreaLockInfos.DistinctBy(x => x.Name).ToList(); 
                }
                return cargoAreaCalcAreaLockInfos;
            }
            set
            {
                // The list is replaced as given; missing names are only filled in on the next get.
                cargoAreaCalcAreaLockInfos = value;

            }
        }
        /// <summary>
        /// Same padding rule as CargoAreaCalcAreaLockInfos, with ConstantAreaLock defaulting to
        /// CargoAreaConstantAreaLockEnum.None for names that have no entry.
        /// </summary>
        public List<CargoAreaConstantAreaLockInfo> CargoAreaConstantAreaLockInfos
        {
            get
            {
                if (cargoAreaConstantAreaLockInfos.Count != cargoAreasName.Count)
                {
                    var Names = cargoAreasName.Except(cargoAreaConstantAreaLockInfos.Select(x => x.Name)).ToList();
                    foreach (var name in Names)
                    {
                        cargoAreaConstantAreaLockInfos.Add(new CargoAreaConstantAreaLockInfo()
                        {
                            Name = name,
                            ConstantAreaLock = CargoAreaConstantAreaLockEnum.None
                        });
                    }
                    cargoAreaConstantAreaLockInfos = cargoAreaConstantAreaLockInfos.DistinctBy(x => x.Name).ToList();
                }
                return cargoAreaConstantAreaLockInfos;
            }
            set
            {
                cargoAreaConstantAreaLockInfos = value;

            }
        }
        /// <summary>
        /// Same padding rule again; names without an entry default to Show = false.
        /// </summary>
        public List<CargoAreaOverlapShowInfo> CargoAreaOverlapShowInfos
        {
            get
            {
                if (cargoAreaOverlapShowInfos.Count != cargoAreasName.Count)
                {
                    var Names = cargoAreasName.Except(cargoAreaOverlapShowInfos.Select(x => x.Name)).ToList();
                    foreach (var name in Names)
                    {
                        cargoAreaOverlapShowInfos.Add(new CargoAreaOverlapShowInfo()
                        {
                            Name = name,
                            Show = false
                        });
                    }
                    cargoAreaOverlapShowInfos = cargoAreaOverlapShowInfos.DistinctBy(x => x.Name).ToList();
                }
                return cargoAreaOverlapShowInfos;
            }
            set
            {
                cargoAreaOverlapShowInfos = value;
            }
        }
        [NotAPI]
        public override void AllLoaded()
        {
            // Only the width is compared. When the model width in pixels differs from the view's
            // original width by more than one pixel, the view is moved by half the difference on
            // each axis, so its centre stays in place.
            if (Math.Abs( BradeZo.Model.API.ToPixelSize(this.Width) -(this.View as AgvView).OriginSize.Width)>1)
             {
                double deltaX = (this.View as AgvView).OriginSize.Width - BradeZo.Model.API.ToPixelSize(this.Width);
                // Example: original size 40×40 px, new size 30×30 px gives deltas of 10 and 10,
                // and the position moves by (5, 5).
                double deltaY = (this.View as AgvView).OriginSize.Height - BradeZo.Model.API.ToPixelSize(this.Height);
                this.View.Position += new Vector(deltaX/2,deltaY/2);
                this.View.SafeInvalidate();
            }
             // Each stored name is looked up in the global CargoInfoCollection. If no info
             // matches, FirstOrDefault passes null to the factory, and a null area from the
             // factory is skipped rather than registered.
             foreach (var name in cargoAreasName)
            {
                var info = CargoInfoCollection.Instance.CargoAreaInfos.Where(x => x.Name == name).FirstOrDefault();
                var cargoArea = BradeZo.Model.API.CargoAreaFactory(info, this);
                if (cargoArea == null)
                {
                    continue;
                }
                else
                {
                    CargoInfoCollection.Instance.CargoAreaAdd(cargoArea as CargoArea, this);
                }
            }

            // These loops read the private lists directly, not the padding getters, and match
            // areas by name in CargoAreas. They come after the creation loop so that areas
            // registered there can be found; a name with no matching area is ignored.
            foreach(var layerInfo in cargoAreasLayerInfos)
            {
                var area = CargoAreas.Where(x => x.Name == layerInfo.Name).FirstOrDefault();
                if(area!=null)
                    area.LayerInfo = layerInfo.LayerInfo;
            }
            foreach (var info in cargoAreaCalcAreaLockInfos)
            {
                var area = CargoAreas.Where(x => x.Name == info.Name).FirstOrDefault();
                if (area != null)
                    area.NotCalcAreaLock = info.NotCalc;
            }
            foreach (var info in cargoAreaConstantAreaLockInfos)
            {
                var area = CargoAreas.Where(x => x.Name == info.Name).FirstOrDefault();
                if (area != null)
                    area.ConstantAreaLock = info.ConstantAreaLock;
            }
            foreach (var info in cargoAreaOverlapShowInfos)
            {
                var area = CargoAreas.Where(x => x.Name == info.Name).FirstOrDefault();
                if (area != null)
                    area.OverlapShow = info.Show;
            }
            // The base AllLoaded runs last, after the view offset and every cargo-area setting
            // have been applied.
            base.AllLoaded();
        }
        List<(int, int)> areaLocks = new List<(int, int)>();
        IRoute record_RoutePrev = null;
        public List<BradeZo.Modules.Recorder.RecordPlayer.RouteRecordInfo> RouteRecordInfos { get; set; } = new List<BradeZo.Modules.Recorder.RecordPlayer.RouteRecordInfo>();

        public SafeList<IPlacement> Placements { get; set; } = new SafeList<IPlacement>();
        public bool FirstNavigationUseShortest { get; set; } = false;

        /// <summary>
        /// The previous and current pallet angles are kept as a pair so that a change between
        /// updates can be seen.
        /// </summary>
        double cargoPalletAnglePrev = 0;
        double cargoPalletAngle = 0;

        public bool NeedCalcLockAreas { get; set; } = false;

        public IBlockReason CurrentBlockReason { get; set; } = null;

        /// <summary>
        /// A concurrent dictionary keyed by the blocking AGV, each with a string, so it can be
        /// updated from several threads without a separate lock.
        /// </summary>
        public ConcurrentDictionary<IAgv, string> BlockAgvs { get; set; } = new ();
        public IResPoint LockResPoint { get; set; } = null;
        public bool Planning { get; set; } = false;


        /// <summary>
        /// Hidden from debugger variable windows. Null means no time has been recorded.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime? dky = null;
        DateTime caseBypassStationTime = new DateTime();
        IBlockReason prevReason = null;
        private List<IAgv> blockAgvsTmp = null;
        public bool ChangeRouteFlag { get; set; } = false;
        public bool GenerateNewRouteFlag { get; set; } = false;
        IRouteItem CurRouteItemRecord = null;

        [Copiable]
        public double TrafficJamTimeTimeout { get; set; } = 5;

        [Copiable]
        public double RenavigateTimeout { get; set; } = 5;

        public CancellationTokenSource renavigateCTS = null;

        /// <summary>
        /// Lock object set aside for the cached-task list; CacheTask itself is a SafeList.
        /// </summary>
        readonly object lockCacheTask= new object();
        public SafeList<BradeZo.Model.TaskInfo.ITaskEntity> CacheTask { get; set; } = new SafeList<BradeZo.Model.TaskInfo.ITaskEntity>();

        public List<string> MustCrossStations {  get; set; } = new List<string>();
        
        public bool FirstNavigate { get; set; } = false;

        public string TargetMarkPrev = "";

        public bool ForceUseShortest { get; set; } = false;

        /// <summary>
        /// Starts at double.MaxValue so that the first real distance compared against it is
        /// smaller.
        /// </summary>
        public double ShortestRouteDis { get; set; } = double.MaxValue;

        /// <summary>
        /// Each of the three statistic lists below is a plain internal List paired with its own
        /// lock object, so readers and writers of one list use the matching lock.
        /// </summary>
        readonly object _lockNavigateEfficiency = new();
        internal List<double> NavigateEfficiencyList=new List<double>();

        readonly object _lockTCCount = new();
        internal List<int> TCCountList=new List<int>();

        readonly object _lockRenavigateCount = new();
        internal List<int> RenavigateCount = new List<int>();

        /// <summary>
        /// tcCount and renavigateCount are single running values, apart from the per-run lists
        /// TCCountList and RenavigateCount above.
        /// </summary>
        int tcCount = 0;
        string tcOn = "";

        int renavigateCount = 0;

        private int retryPlanCount = 0;

        readonly object _lockSelectParking = new object();

        public bool NeedPlan = false;

        [Copiable]
        public bool BlockAutoBypass { get; set; } = false;
        [Copiable]
        public bool AutoBypassAvoidPocket { get; set; } = true;

        public bool WithBypass { get; set; } = false;

        public int CancelRouteOverTime { get; set; } = 60;

        DateTime searchBypassWayRecord = DateTime.Now;
        public SafeListObserverable<BradeZo.Model.TaskInfo.TaskEntity> SuspendTask { get; set; } = new SafeListObserverable<BradeZo.Model.TaskInfo.TaskEntity>();
        public SafeListObserverable<BradeZo.Model.TaskInfo.TaskEntity> RunningTask { get; set; } = new SafeListObserverable<BradeZo.Model.TaskInfo.TaskEntity>();
        public SafeListObserverable<BradeZo.Model.TaskInfo.TaskEntity> FinishedTask { get; set; } = new SafeListObserverable<BradeZo.Model.TaskInfo.TaskEntity>();

        public SafeList<StationType> SupportStationTypes { get; set; }=new SafeList<StationType>();
        
        public SafeList<RuleRelation> RuleRelations { get; set; } = new SafeList<RuleRelation>();


        string name = "";

        /// <summary>
        /// Starts as (NaN, NaN). NaN is unequal to every value, even itself, so code has to test it
        /// with double.IsNaN and not with ==.
        /// </summary>
        public Point AgvRecvPoint { get; set; } = new Point(double.NaN, double.NaN);

        public BradeZo.Model.Navigation.RouteHelper.SmartArray<BradeZo.Model.TaskInfo.ITaskEntity> Tasks { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<BradeZo.Model.TaskInfo.ITaskEntity>();


        /// <summary>
        /// Shown to the low-code layer under a Chinese label as read-only (PropertyRWEnum.RO); the
        /// two action-finished flags further down are read-write.
        /// </summary>
        [LowCodeProperty("AGV信息", PropertyRWEnum.RO)]
        public IAgvInfo AgvInfo { get; set; } = new AgvInfo();

        public BradeZo.Model.Navigation.RouteHelper.SmartArray<IAreaLock> AreaLocks { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<IAreaLock>();

        /// <summary>
        /// Guards the AERR fields below: the start time, the with-cargo flag and the two interval
        /// lists.
        /// </summary>
        readonly object _lockRecordAERR = new object();

        /// <summary>
        /// Nullable, but it starts set to construction time, so a null value can come only from a
        /// later assignment.
        /// </summary>
        DateTime? RecordAERR_StartTime = DateTime.Now;

        bool RecordAERR_WithCargo = false;

        /// <summary>
        /// Intervals are split into two lists by whether cargo was carried, matching
        /// RecordAERR_WithCargo.
        /// </summary>
        List<double> RecordAERRInterval_WithCargo = new List<double>();

        List<double> RecordAERRInterval_WithoutCargo = new List<double>();

        public IStation CurRouteStartStation { get; set; } = null;

        public IStation CurRouteEndStation { get; set; } = null;

        /// <summary>
        /// Uses the same SmartArray container as CargoAreas, AreaLocks and Tasks.
        /// </summary>
        public BradeZo.Model.Navigation.RouteHelper.SmartArray<IStation> UsedParkingStas { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<IStation>();

        public IRouteItem CurEndRouteItem { get; set; } = null;

        public bool SplitRouteFinished { get; set; } = false;

        [Copiable]
        public bool ExtensionPBSAreaLockOnMoving { get; set; } = false;

        [Copiable]
        public double ExtensionPBSWidth_Front { get; set; } = 0;

        [Copiable]
        public double ExtensionPBSLength_Front { get; set; } = 0;

        [Copiable]
        public double ExtensionPBSWidth_Back { get; set; } = 0;

        [Copiable]
        public double ExtensionPBSLength_Back { get; set; } = 0;

        [Copiable]
        public double ExtensionPBSWidth_Left { get; set; } = 0;

        [Copiable]
        public double ExtensionPBSLength_Left { get; set; } = 0;

        [Copiable]
        public double ExtensionPBSWidth_Right { get; set; } = 0;

        [Copiable]
        public double ExtensionPBSLength_Right { get; set; } = 0;

        public LocationInfo Location { get; set; } = new LocationInfo();

        [Copiable]
        public int AdvanceCalcRouteCount { get; set; } = 0;

        [Copiable]
        public double AdvanceCalcRouteDistance { get; set; } = 0;

        [Copiable]
        public bool EnablePalletRotateWithDetect { get; set; } = false;

        /// <summary>
        /// Lock object set aside for push handling, next to the ResourceManagers list.
        /// </summary>
        readonly object _lockPush = new object();
        public SafeList<ResourceManager> ResourceManagers { get; set; } = new SafeList<ResourceManager>();

        /// <summary>
        /// Three-state flag: null means not yet decided, as opposed to an explicit true or false.
        /// </summary>
        bool? emptyQuick = null;

        bool idle=true;

        public SafeListObserverable<AgvMovementInfo> MovementInfo { get; set; } = new SafeListObserverable<AgvMovementInfo>();
        public AgvAPI.GoToRule GoToRule { get; set; } = AgvAPI.GoToRule.HighestEfficiency;

        protected bool searching=false;

        [Copiable]
        public bool DontReNavigate { get; set; } = false;

        /// <summary>
        /// Built from the application directory with backslash separators, so the default path has
        /// the Windows form.
        /// </summary>
        [Copiable]
        public string ImgPath { get; set; } = Associate.GetApplicationDirectory() +"\\Resources\\Imgs\\agv_0.png";

        public bool IsLock { get; set; } = false;

        public bool NeedCharge { get; set; } = false;

        public bool Charging { get; set; } = false;
        [Copiable]
        public double FittingThreshold { get; set; } = 0.1;

        /// <summary>
        /// The private fields from here down to workAngleChangedRatio hold per-AGV type and motion
        /// defaults, such as rotation and offset support, turn angle, PBS lengths, size and speed
        /// ratios.
        /// </summary>
        AgvType agvType = null;

        int navigateDepth = 0;
        double maxNavigateTime = 5;

        bool supportRotate=true;

        bool supportOffset=false;

        bool anyAngleRotate = false;

        bool anyDirectionOffset=false;

        bool oneDirectionDev=false;

        bool supportSwing=true;

        double maxTurnAngle=30;

        double frontPBSLength = 1;

        double backPBSLength = 0.5;

        bool useViViRoute = true;

        double width = 1;

        double height = 1;

        bool canBePush = true;

        double speedGain = 1;

        double rotateRatio = 2;

        double offsetRatio = 1;

        double workAngleChangedRatio = 0;

        [Copiable]
        public bool EnableShuttleCarMode { get; set; } = false;

        string srcMarkId = "";

        string dstMarkId = "";

        public double DetectCheckAreaLockDistance { get; set; } = -1;
        /// <summary>
        /// Read-write low-code signal for a finished pickup; SendActionFinish below is its
        /// counterpart for a finished delivery.
        /// </summary>
        [LowCodeProperty("取货完成信号", PropertyRWEnum.RW)]
        public bool GetActionFinish { get; set; } = false;

        [LowCodeProperty("送货完成信号", PropertyRWEnum.RW)]
        public bool SendActionFinish { get; set; } = false;

        /// <summary>
        /// Lock object set aside for the current routes, beside CacheRoute and CurRoute.
        /// </summary>
        readonly object lockCurrentRoutes = new object();

        public IRoute CacheRoute { get; set; } = null;

        [LowCodeProperty("当前导航路径", PropertyRWEnum.RO)]
        public IRoute CurRoute { get; set; } = null;

        [Copiable]
        public bool AlwaysUpdateAgvPosition { get; set; } = false;

        public double TrafficJamTime { get; set; } = 0;

        public double TrafficJamTimeReal { get; set; } = 0;

        public int ImmediatelyRenavigation { get; set; } = 0;

        public int ForceRenaCnt { get; set; } = 0;

        protected DateTime WaitTimeCnt { get; set; } = DateTime.Now;

        protected DateTime IdleTimeCnt { get; set; } = DateTime.Now;

        public bool ExchangedIndex { get; set; } = false;

        [Copiable]
        public bool TryFrontRun { get; set; } = false;

        [Copiable]
        public bool AdditionQuickNavigate { get; set; } = false;

        [Copiable]
        public double CollisionRunAgvRatio { get; set; } = 2;

        [Copiable]
        public double CollisionBlockAgvRatio { get; set; } = 50;

        [Copiable]
        public double SameDirectionRouteRatio { get; set; } = 1;

        [Copiable]
        public double DiffDirectionRouteRatio { get; set; } = 50;

        [Copiable]
        public double CollisionRatio { get; set; } = 100;


        [Copiable]
        public bool ParkingWithoutAreaLock { get; set; } = false;

        /// <summary>
        /// The default of 100000 is far larger than the other ratio defaults here, which run from 1
        /// to 100.
        /// </summary>
        public double OnlyWithRotateRatio { get; set; } = 100000;

        [Copiable]
        public bool ForbiddenKillRoutes { get; set; } = false;

        [Copiable]
        public bool RenavigationIncreaseRatio { get; set; } = true;

        [Copiable]
        public int NavigateMaxDepth { get; set; } = 512;

        [Copiable]
        public bool EnableMoveAdditionAreaLock { get; set; } = false;

        [Copiable]
        public double MoveAdditionAreaLockLengthRatio { get; set; } = 2;

        [Copiable]
        public double MoveAdditionAreaLockWidthRatio { get; set; } = 1;

        [Copiable]
        public double AreaLockCalcDist { get; set; } = -1;

        [Copiable]
        public bool ForceFinishedTaskWhenLast { get; set; } = true;

        internal bool BatteryFromRecvFlag { get; set; } = false;

        /// <summary>
        /// The private newMarkPrev field and the public NewMarkPrev property hold separate values;
        /// setting one does not change the other.
        /// </summary>
        string newMarkPrev = "";
        public string NewMarkPrev { get; set; } = "";

        public BradeZo.Model.Navigation.RouteHelper.SmartArray<BradeZo.Viewer.View.IPath> TemporaryForbiddenPath { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<BradeZo.Viewer.View.IPath>();

        [Copiable]
        public double RenavigateOtherAgvMinBlockDis { get; set; } = 20;

        [Copiable]
        public double RenavigateOtherAgvMinBlockTime { get; set; } = 30;

        [Copiable]
        public bool EnableRenavigateCondition { get; set; } = false;

        public double RealRotateTimeIn90Degree { get; set; } = 8;

        public double RealStopAndStartupTime { get; set; } = 8;

        [Copiable]
        public double RenavigateCostTimeAcceptMinScale { get; set; } = 2;

        SignalGenerator relationSignalGenerator=null;

        /// <summary>
        /// Each constructor runs the same steps: create the API wrapper around this instance,
        /// create the view, point the view back at this model, then call Init.
        /// </summary>
        public Agv()
        {
            API = new AgvAPI(this);
            this.View = new AgvView();
            this.View.Model = this;
            Init();
        }

        /// <summary>
        /// Same as the default constructor, except the view is created at the given position.
        /// </summary>
        public Agv(Point pos)
        {
            API = new AgvAPI(this);
            this.View = new AgvView(pos);
            this.View.Model = this;
            Init();
        }

        /// <summary>
        /// Same as the Point constructor, with the coordinates wrapped into a Point first.
        /// </summary>
        public Agv(double x, double y)
        {
            API = new AgvAPI(this);
            this.View = new AgvView(new Point(x, y));
            this.View.Model = this;
            Init();
        }
    }
}
