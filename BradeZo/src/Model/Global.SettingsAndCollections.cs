/*
 * Holds the application-wide state for the shared Global object: settings flags and defaults,
 * display statistics kept as text, and the collections of networks, layers, map items, types and
 * tasks. The constructor registers a primary network, builds four drawing layers and makes the
 * route layer current. It then starts a 250 ms timer and a background loop that runs every 500 ms.
 * While add/delete recording is on, that loop subscribes to item view changes once and drops
 * timestamped add/modify and delete records older than five seconds. On every pass it calls
 * SIGNALProcess and recounts the items across the current and warehouse networks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using AvalonDock.Layout;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Modules.Authority;
using BradeZo.Modules.BlankItem;
using BradeZo.Modules.ConfigCenter;
using BradeZo.Modules.ElevatorDir;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Modules.RegisterDir;
using static BradeZo.Modules.RegisterDir.ArrayBindingWin;
using BradeZo.Modules.Solar;
using BradeZo.Viewer.View;
using BradeZo.Model.TaskInfo;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using static BradeZo.Items.RouteAPICollection;
using static BradeZo.Model.Navigation.RouteHelper;
using Task = System.Threading.Tasks.Task;

namespace BradeZo.Model;

public partial class Global : INotifyPropertyChanged, IDisposable, ITaskOwner, IGPropertyShowInMapOwner, ReparseObject, IRecordChild
{
    #region 全局参数
    public string Name { get; set; } = "Global";
    public SmartArray<ConfigType> ConfigObjs { get; set; } = new SmartArray<ConfigType>();
    public double ShowCargoAreaLayerInfo { get; set; } = 0;
    /// <summary>
    /// Each lock object in this block shares its name with one sample list (tcCounts, _carryCount,
    /// NavigateTimes, WaittingTimes, FPSs, CPUs). The lists themselves are plain List instances, so
    /// they give no locking of their own.
    /// </summary>
    private readonly object _lockRecordTCTime = new object();
    internal List<int> tcCounts = new List<int>();
    public RunInfo RunInfoEntity { get; set; } = new RunInfo();
    private int precCarryCount = 0;
    private readonly object _lockCarryCount = new object();
    internal List<int> _carryCount = new List<int>();
    public RouteAPICollection.PathGetterCache PathGetterCacheGlobal { get; set; } = new PathGetterCache();
    public RouteAPICollection.PathDirCache PathDirCacheGlobal { get; set; } = new PathDirCache();
    public bool Record { get; set; } = false;
    public bool Replay { get; set; } = false;
    internal List<double> NavigateTimes = new List<double>();
    internal List<double> WaittingTimes = new List<double>();

    internal List<double> FPSs = new List<double>();
    internal List<double> CPUs = new List<double>();
    private readonly object _lockNavigateTimes = new object();
    private readonly object _lockWaittingTimes = new object();
    private readonly object _lockFPSs = new object();
    private readonly object _lockCPUs = new object();
    #region 分析统计数据
    public bool Log_TaskFocus { get; set; } = false;
    public bool Log_ConsoleFocus { get; set; } = false;
    public bool Show_PocketProtectAreaLocks { get; set; } = false;
    public bool MoveHandler { get; set; } = false;
    public int MergeTaskAbsoluteValue { get; set; } = 10;
    public int MergeTaskMostValue { get; set; } = 30;
    /// <summary>
    /// The value is in hours, so the default of 720 equals 30 days of logs.
    /// </summary>
    public int MaxLogHour { get; set; } = 720;
    /// <summary>
    /// These statistics are stored as text that is already formatted, with the unit inside the
    /// string, as in "0s" for times and "0%" for rates. The counters beside them stay plain
    /// integers.
    /// </summary>
    private string maxNavigateTime = "0s";//最大寻路耗时
    private string averageNavigateTime = "0s";//平均寻路耗时
    private string maxWaittingTime = "0s";
    private string averageWaittingTime = "0s";
    private int navigateFailedCount = 0;//寻路失败计数
    private string navigateFailedAgv = "";
    private string trafficControlRate = "";//交管率
    private int navigateCount = 0;//寻路计数
    private string idleAgvRate = "";
    private string analysisText = "";//地图分析
    private string averageSpeed = "";//平均速度
    private string averageBattery = "";//平均电量
    private int carryCount = 0;//运货计数
    private string averageCarryCount = "";//平均运货计数
    private string roadComplex = "";//路网复杂度
    private string tcCount = "";//交管数量
    private string renavigateCount = "";//重寻路计数
    private string renavigateRate = "";//重寻路率
    private string haveCargoRate = "";//带货率
    private string distanceTotal = "";//小车行驶总路程
    private string validTaskCount = "";//有效任务个数
    private string trafficRatio = "0%";
    private string devUseage = "0%";

    public bool PocketLineReady { get; set; } = false;
    

    private string averageFPS = "";
    private string averageCPU = "";
    private int viewsCount = 0;
    private double reDrawCount = 0;
    #endregion
    public long RenderCount { get; set; } = 0;
    public long RenderTimeCount { get; set; } = 0;
    public GPropertyInMapInfo GPropertyInMapInfo { get; set; } = new GPropertyInMapInfo();
    public bool UseExAlgorithm { get; set; } = false;
    public string ExTrafficControlAlgorithm { get; set; } = "";
    public string ExNavigateAlgorithm { get; set; } = "";
    public bool UseDllEx { get; set; } = false;
    public bool HideGPropertyInMap { get; set; } = false;
    #endregion
    #region 控件相关
    public bool FocusViewMode { get; set; } = false;

    public ISDrawing FocusObject { get; set; } = null;
    #endregion

    #region 地图控件相关
    public bool EnableBezierG2Continuous { get; set; } = false;//曲线控制连续性
    public double MaxBeizerRadius { get; set; } = 2.5;//曲线控制连续性最大半径
    public double MinPathPixelLength { get; set; } = 5;//最小路径像素长度
    #endregion

    #region Settings
    #region 车辆仿真器设置
    /// <summary>
    /// The run time starts as the text "00:00:00", in hours:minutes:seconds form, not as a
    /// TimeSpan.
    /// </summary>
    private double simulatorRate = 1;
    private bool simulatorEnable = false;
    private SimulatorModeEnum simulatorMode = SimulatorModeEnum.Virtual;
    private string simulatorRunTime = "00:00:00";
    #endregion 
    #region 地图视图设置
    public bool ShowAgvSizeBorder { get; set; } = false;
    #endregion
    
    #region 推进式算法设置
    public bool ShowSimData { get; set; } = true;
    private bool cargoFocusMode = false;
    #endregion
    #region 柔性算法设置
    public bool AccuratePositioning { get; set; } = false;
    public SafeList<ISimpleSerialize> SimpleSerializes { get; set; } = new SafeList<ISimpleSerialize>();
    #endregion 
    #region 其它
    public bool ForceExit { get; set; } = false;
    /// <summary>
    /// ThemeConfig is read once, when the field is initialized. A later change to NotShowBradeZo
    /// does not alter this starting title.
    /// </summary>
    private string windowsTitle = (ThemeConfig.Instance.NotShowBradeZo ? "" : "BradeZo ") + Version;
    private string sn = "";
    #endregion 
    #endregion 
    #region  标记点名称管理
    public SmartArray<string> MarkPoints { get; set; } = new SmartArray<string>();
    /// <summary>
    /// Temporary mark point ids start at 1, not 0.
    /// </summary>
    private int markPointTempId = 1;
    #endregion 
    #region 路径生成
    internal bool MultiMove { get; set; } = false;
    #endregion
    #region 事件列表

    private string supportUpdateStr = "";
    #endregion 
    #region 登录授权
    private SafeListObserverable<BradeZo.Modules.Authority.AuthorityEntity> authorityEntityList = new SafeListObserverable<AuthorityEntity>();
    private string loginAuthority = "";
    private string loginStatus = "";
    private AuthorityEntity loginAuthEntity = null;
    private bool isLoginProject = false;
    #endregion
    #region 任务调度
    public SmartArray<TaskEntity> taskFinished = new SmartArray<TaskEntity>();
    #endregion
    #region 重绘列表
    internal SafeList<long> ReDrawCountList { get; set; } = new SafeList<long>();
    internal bool StopMapAnalysis { get; set; } = false;
    internal bool StopDrawing { get; set; } = false;
    internal bool LoadingProject { get; set; } = false;
    #endregion 重绘列表
    private DelayTask delayTask = new DelayTask(500, true);
    #region PC脚本相关
    public bool NeedRefreshScripts { get; set; } = false;
    #endregion 
    #region 弹出层布置管理
    public bool ShowControlArea { get; set; } = true;
    public bool EnableLRedis { get; set; } = true;
    public bool EnableSameDirectionRatio { get; set; } = true;
    public bool ShowControlAreaInfo { get; set; } = true;
    private bool showFloorSelectorPrev = false;
    private bool showFloorSelector = false;
    public bool EnableLabFunc_QuickGetRatio { get; set; } = true;
    #endregion 弹出层布置管理

    internal bool IgnoreAnalysis { get; set; } = false;
    /// <summary>
    /// Holds Key.None until a key is recorded, so a check against Key.None tells whether any key is
    /// currently stored.
    /// </summary>
    public Key KeyPressed
    {
        get; set;
    } = Key.None;

    public PCLoaderCollection PCLoaderGlobal { get; set; } = new PCLoaderCollection();
    /// <summary>
    /// Each entry pairs a script, named script in the tuple, with an unnamed object value stored
    /// alongside it.
    /// </summary>
    public SafeList<(IPCScript script, object)> PCScripts { get; set; } = new SafeList<(IPCScript script, object)>();

    #region FPS和CPU
    private double fps = 0;
    private double cpu = 0;
    private double ram = 0;
    private Point coordinateInfo = new Point(0, 0);
    private string currentProjectPath = "";

    #endregion FPS和CPU
    private string activeTabName = "Tab_Map";
    #region 低代码编辑器服务
    public SafeListObserverable<BradeZo.Dispatch.LowCode.Network> LowCodes { get; set; } = new SafeListObserverable<BradeZo.Dispatch.LowCode.Network>();
    /// <summary>
    /// breakFlag coordinates the constructor's background tasks. Setting it to true makes the
    /// update loop leave after its current pass. The loop's continuation sets it back to false,
    /// which is the condition the start-up wait spins on.
    /// </summary>
    private bool breakFlag = false;
    private System.Threading.Tasks.Task task = null;
    private CancellationTokenSource cancellationTokenSource = null;
    /// <summary>
    /// The path is built from the application directory with backslash separators. It ends in a
    /// separator, so a file name can be appended directly.
    /// </summary>
    private string lowCodeDBDir = Associate.GetApplicationDirectory() + "\\LowCode\\DataBase\\";
    /// <summary>
    /// Both timestamps take the moment the Global instance is constructed as their starting point.
    /// </summary>
    private DateTime redrawTrimTime = DateTime.Now;
    private DateTime redrawAverageTime = DateTime.Now;
    #endregion 低代码编辑器服务
    #region 碰撞设置

    private bool showGrid = true;
    public bool HasGridLine { get; set; } = true;
    public double GridLineSpace { get; set; } = 50;
    private bool showDirtyArea = false;
    public System.Windows.Media.Color GridLineColor { get; set; } = CoreHelper.ToColor("#585858");
    public bool ShowStaMark { get; set; } = true;
    private System.Windows.Media.Color collisionAreaColor = CoreHelper.ToColor("#50538C19");
    public System.Windows.Media.Color RoutePathColor { get; set; } = CoreHelper.ToColor("#20FFFFFF");
    public bool ShowRoutePath { get; set; } = true;
    public double RoutePathThickness { get; set; } = 26;
        
    #endregion
    #region AR设置
    public bool _3DNeedRefresh { get; set; } = false;
    public int _3DNeedRefreshCnt { get; set; } = 1;
    public System.Windows.Media.Color SkyColor { get; set; } = CoreHelper.ToColor("#343a40");
    public System.Windows.Media.Color GroundColor { get; set; } = CoreHelper.ToColor("#252A34");
    public System.Windows.Media.Color LightColor { get; set; } = CoreHelper.ToColor("#ffffff");
    public double LightWeight { get; set; } = 3;
    #endregion
    #region 日志设置
    public bool OpenLog { get; set; } = true;
    public bool LogWithConsole { get; set; } = true;
    #endregion 
    #region 图片和场景设置
    public double Scale { get; set; } = 0.01;
    #endregion 
    #region 碰撞设置
    public bool RelationDrag { get; set; } = false;
    public bool ShowRoadLength { get; set; } = false;
    public bool ShowStationCoordinate { get; set; } = false;
    public bool ShowAgvName { get; set; } = true;
    public bool ShowStationMarkText { get; set; } = true;

    public bool EnableResPoint { get; set; } = true;
    public bool EnableAutoAttach { get; set; } = false;
    public bool ShowRouteWithTag { get; set; } = false;
    public bool ShowAgvLocationRecv { get; set; } = false;
    public bool ShowCargoAreas { get; set; } = true;
    public bool EnablePocketLine { get; set; } = false;
    public bool ShowPocketLine { get; set; } = false;
    public bool EnableCollisionArea { get; set; } = true;
    public bool CollisionOnlyByPlan { get; set; } = false;
    public bool UseHighAccuracyCollisionArea { get; set; } = false;
    public bool UseSimpleDrawCollisionArea { get; set; } = true;
    public bool UseHardwareAcc { get; set; } = false;
    public bool ShowCollisionArea { get; set; } = false;
    public bool ShowVirtualCollisionArea { get; set; } = false;
    public bool EnableFlowControl { get; set; } = false;
    private double collisionAreaSize = 10;

    #endregion 碰撞设置

    #region 寻路设置
    public int MaxTaskRecord { get; set; } = 512;
    public int MaxAgvTaskRecord { get; set; } = 64;
    public bool EnablePush { get; set; } = true;
    public double SmartGivesWayDistance { get; set; } = 10;
    public bool EnableSmartGivesWay { get; set; } = false;
    public bool EnablePBS { get; set; } = false;
    #endregion 寻路设置

    #region 系统设置
    private string safetyExitPassword = "8888";
    public bool MapIsAntialias { get; set; } = true;
    public bool DontRoutingTest { get; set; } = false;
    #endregion 系统设置

    /// <summary>
    /// The constructor must run its steps in this order. CurrentNetwork must exist before the
    /// layers, because every layer is created against it, and before the background loop, which
    /// reads Instance.CurrentNetwork on each pass.
    /// </summary>
    public Global()
    {
        SLogs sLogs = SLogs.Instance;
        #region NetWork
        // The primary network is added to Networks through NetworksAdd. VirtualNetwork is created
        // alongside it but is not registered in Networks here.
        CurrentNetwork = new BradeZo.Items.Network();
        NetworksAdd(CurrentNetwork);
        VirtualNetwork = new BradeZo.Items.Network();
        #endregion
        #region 图层
        // Four layers are created with depths 0 to 3: auxiliary drawing, route, station and
        // device. CurrentLayer is overwritten after each one is added. Only the auxiliary layer
        // also gets an SKColor, converted from the same WPF color.
        CurrentLayer = new BradeZo.Viewer.View.Layer("辅助绘图层", CurrentNetwork) { Depth = 0, Color = BradeZo.Viewer.View.CoreHelper.ToColor("#C0C0C0"), SColor = BradeZo.Viewer.View.CoreHelper.ToColor("#C0C0C0").ToSKColor() };
        LayersAdd(CurrentLayer);
        CurrentLayer = new BradeZo.Viewer.View.Layer("线路层", CurrentNetwork) { Depth = 1, StrokeWidth = 12, Color = BradeZo.Viewer.View.CoreHelper.ToColor("#20FFFFFF") };
        LayersAdd(CurrentLayer);
        CurrentLayer = new BradeZo.Viewer.View.Layer("站点层", CurrentNetwork) { Depth = 2 };
        LayersAdd(CurrentLayer);
        CurrentLayer = new BradeZo.Viewer.View.Layer("设备层", CurrentNetwork) { Depth = 3 };

        LayersAdd(CurrentLayer);
        // After all four layers are added, the lookup by name makes the route layer (depth 1) the
        // current layer, rather than the device layer that was assigned last.
        CurrentLayer = GetLayerFromName("线路层");
        #endregion
        #region 属性控件定时器
        // The timer is held only in a local variable. AutoReset makes ATimer_Elapsed fire every
        // 250 ms. System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler does
        // not run on the WPF UI thread.
        System.Timers.Timer _ATimer = new System.Timers.Timer(250);
        _ATimer.Elapsed += new System.Timers.ElapsedEventHandler(ATimer_Elapsed);
        _ATimer.AutoReset = true;
        _ATimer.Enabled = true;
        #endregion 
        #region 控件新增删除队列定时更新
        // If an earlier loop task is recorded, this stops it. Setting breakFlag makes that loop
        // exit after its next delay, and the token source is cancelled.
        if(task != null){
            breakFlag = true; 
            cancellationTokenSource?.Cancel();
            task = null;
        }
        // This short task waits before the update loop starts. It polls every 10 ms until
        // breakFlag is false, which means any earlier loop's continuation has reset it. On a fresh
        // instance breakFlag is already false, so it finishes on the first check.
        Task.Run(async () =>
        {
            while (true)
            {
                if (!breakFlag) break;
                else await Task.Delay(10);
            }
        }).ContinueWith((task) => { 
            // A new token source is created for each loop start. The token is passed to Task.Run,
            // but the loop body only checks breakFlag to decide when to stop.
            cancellationTokenSource = new CancellationTokenSource();
            #region 事件新增删除队列定时更新
            task = Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                    // Pruning and handler subscription happen only while recording is enabled.
                    // SIGNALProcess and the item count below still run on every pass.
                    if(NeedRecordAddDeleteItems)
                    {
                        // NeedRecordAddDeleteItemsPrev makes the subscription happen once per loop
                        // lifetime. It is set before subscribing and reset only by the
                        // continuation, so handlers are not attached twice on later passes. Only
                        // items present in the networks at that moment get a handler here.
                        if(!NeedRecordAddDeleteItemsPrev){
                            NeedRecordAddDeleteItemsPrev = true;
                            //添加事件
                            List<INetwork> watchedNetworks = new List<INetwork>(){Instance.CurrentNetwork};
                            watchedNetworks.AddRange(Instance.WareHouseNetworks);
                            foreach(var network in watchedNetworks){
                                network.Items.Foreach((item)=>{
                                    item.View.PropertyChanged += View_PropertyChanged;
                                });
                            }
                        }
                        // Duration() makes the time difference absolute, so any entry whose
                        // timestamp is more than 5 seconds from now is dropped. For example, an
                        // item stamped at t is kept at t+4s (4 ≤ 5) and removed at t+6s. Matches
                        // are collected into a separate list first and then removed one at a time.
                        var removes = NewAddOrModifyItems.WhereToList((x) => {  return (x.Item2.Subtract(DateTime.Now).Duration().TotalSeconds > 5); });
                        foreach (var remove in removes)
                        {
                            NewAddOrModifyItems.Remove(remove);
                        }
                        // Delete records follow the same 5-second absolute rule as the add/modify
                        // records above.
                        var staleDeletes = NewDeleteItems.WhereToList((x) => { return (x.Item2.Subtract(DateTime.Now).Duration().TotalSeconds > 5); });
                        foreach (var remove in staleDeletes)
                        {
                            NewDeleteItems.Remove(remove);
                        }
                    }
                    // SIGNALProcess is awaited, so a slow call delays this pass and stretches the
                    // 500 ms cycle.
                    await SIGNALProcess();
                    System.Collections.Generic.List<BradeZo.Items.INetwork> networks = new System.Collections.Generic.List<BradeZo.Items.INetwork>();
                    networks.Add(BradeZo.Model.Global.Instance.CurrentNetwork);
                    networks.AddRange(BradeZo.Model.Global.Instance.WareHouseNetworks);
                    // The view count is recomputed from scratch on every pass. For example, 120
                    // items in the current network plus warehouses holding 30 and 50 items gives
                    // 200.
                    ViewsCount = networks.Sum((x) => x.Items.Count);
                    }
                    catch (Exception ex)
                    {
                        // An exception anywhere in the pass is written to the debug output and
                        // swallowed. The loop still waits and continues on the next pass.
                        System.Diagnostics.Debug.WriteLine(ex);
                    }
                    await Task.Delay(500);
                    // breakFlag is checked only after the delay, so a stop request takes effect up
                    // to about 500 ms later.
                    if (breakFlag) break;                    
                }
            }, cancellationTokenSource.Token).ContinueWith((f) =>
            {
                // This continuation runs when the loop ends, unless the task ends cancelled.
                // Resetting breakFlag lets a waiting start-up task proceed. Resetting
                // NeedRecordAddDeleteItemsPrev makes the next loop subscribe handlers again.
                breakFlag = false;
                NeedRecordAddDeleteItemsPrev = false;
            },TaskContinuationOptions.NotOnCanceled);
            #endregion 事件更新

            
        });
        #endregion

        #region 任务调度
        // Task polling starts last, after the networks, layers, timer and background loop have
        // been set up.
        API.TaskPolling();
        #endregion
    }

    #region 地图资源管理 
    private readonly object lockGlobalViews = new object();
    /// <summary>
    /// GlobalViews is a plain List, unlike most collections here; lockGlobalViews sits beside it by
    /// name.
    /// </summary>
    public List<IGlobalView> GlobalViews { get; set; } = new List<IGlobalView>();
    /// <summary>
    /// The update loop reads the warehouse networks together with CurrentNetwork, both for handler
    /// subscription and for ViewsCount.
    /// </summary>
    public BradeZo.Model.Navigation.RouteHelper.SmartArray<INetwork> WareHouseNetworks { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<INetwork>();
    public SafeList<ArrayInfo> ArrayInfos { get; set; } = new SafeList<ArrayInfo>();
    public SmartArray<ISDrawing> Views { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<ISDrawing>();
    public SmartArray<Item> Items { get; set; } = new SmartArray<Item>();
    public SmartArray<IPath> Paths { get; set; } = new SmartArray<IPath>();
    public SmartArray<Station> Stations { get; set; } = new SmartArray<Station>();
    public SmartArray<Storage> Storages { get; set; } = new SmartArray<Storage>();
    public SmartArray<SGroup> SGroups { get; set; } = new SmartArray<SGroup>();
    public SmartArray<ControlArea> ControlAreas { get; set; } = new SmartArray<ControlArea>();
    public SmartArray<Agv> Agvs { get; set; } = new SmartArray<Agv>();
    public SafeList<IResourceOwner> ResourceOwners { get; set; } = new SafeList<IResourceOwner>();
    public SafeListObserverable<SignalGenerator> SignalGenerators { get; set; } = new SafeListObserverable<SignalGenerator>();
    public SafeListObserverable<Door> Doors { get; set; } = new SafeListObserverable<Door>();
    public SafeListObserverable<ElevatorConfigType> Elevators { get; set; } = new SafeListObserverable<ElevatorConfigType>();

    public SafeListObserverable<Picture> Pictures { get; set; } = new SafeListObserverable<Picture>();
    public SafeListObserverable<Text> Texts { get; set; } = new SafeListObserverable<Text>();
    public BradeZo.Model.Navigation.RouteHelper.SmartArray<PointCloud> PointClouds { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<PointCloud>();

    public string CurrentModuleMeshName { get; set; } = "";
    public string CurrentFrameItemName { get; set; } = "";

    public bool ApplyCurrentFrameItem { get; set; } = false;

    private INetwork currentAdditionNetwork = null;
    private BradeZo.Viewer.View.Layer currentLayer = null;
    public BradeZo.Viewer.View._3DViewer Current3DViewer { get; set; } = null;
    #endregion
    #region 自动添加的规则实体 
    public SafeListObserverable<RuleEntity> RuleEntitys { get; set; } = new SafeListObserverable<RuleEntity>();
        #endregion 
    
    public SafeListObserverable<BradeZo.Model.Commu.ICommuMedia> CommuEntitys { get; set; } = new SafeListObserverable<BradeZo.Model.Commu.ICommuMedia>();
    public SafeListObserverable<BradeZo.Model.Commu.ICommuMedia> AllCommus { get; set; } = new SafeListObserverable<BradeZo.Model.Commu.ICommuMedia>();

    #region 车辆类型管理
    public SafeListObserverable<AgvType> AgvTypes { get; set; } = new SafeListObserverable<AgvType>();
    #endregion 

    #region 库位类型管理
    public SafeListObserverable<StationType> StationTypes { get; set; } = new SafeListObserverable<StationType>();
    #endregion 
     #region 区块类型管理
    public SafeListObserverable<IBlankChild> BlankChildren { get; set; } = new SafeListObserverable<IBlankChild>();
    #endregion
    #region 轨道类型管理
    public SafeListObserverable<IRailType> BlankTypes { get; set; } = new SafeListObserverable<IRailType>();
    #endregion
    #region 多选库位类型
    private StationType selecttedStationType = null;
    public SafeList<StationType> SelecttedSpecialStationType { get; set; } = new SafeList<StationType>();
    #endregion 多选库位类型
    #region 数据保存相关
    /// <summary>
    /// Each entry pairs an item with its timestamp. While NeedRecordAddDeleteItems is true, the
    /// update loop removes entries whose timestamp is more than 5 seconds from the current time.
    /// </summary>
    public SafeList<(Item, DateTime)> NewAddOrModifyItems { get; set; } = new SafeList<(Item, DateTime)>();
    public SafeList<(Item, DateTime)> NewDeleteItems { get; set; } = new SafeList<(Item, DateTime)>();
    /// <summary>
    /// This switch gates only the background loop's subscription and pruning steps. Turning it off
    /// leaves existing records and handlers as they are.
    /// </summary>
    public bool NeedRecordAddDeleteItems { get; set; } = false;
    internal bool IsMultiSelect { get; set; } = false;
    /// <summary>
    /// The flag is public and only reset by the loop's continuation. Setting it to false by hand
    /// while recording is on makes the next pass attach View_PropertyChanged again to every current
    /// item.
    /// </summary>
    public bool NeedRecordAddDeleteItemsPrev { get; set; } = false;
    #endregion 
    
    #region 地图分析
    public bool AllDirty { get; set; } = true;
    public bool ImportV8Map { get; set; } = false;
    public DirtyList DirtyList { get; set; } = new DirtyList();
    public Navigation.AreaList AreaList { get; set; } = new Navigation.AreaList(400);
    public AnalysisTextType AnalysisText { get; set; } = new AnalysisTextType();
    #endregion
    public SafeListObserverable<BradeZo.Viewer.View.Layer> Layers { get; set; } = new SafeListObserverable<BradeZo.Viewer.View.Layer>();
    public SafeListObserverable<INetwork> Networks { get; set; } = new SafeListObserverable<INetwork>();
    internal System.Windows.Media.Brush PropertyMonitor_PPT_Border1 { get; set; } = BradeZo.Viewer.View.CoreHelper.ToBrush("#ffffa500");
    internal System.Windows.Media.Brush PropertyMonitor_PPT_Border2 { get; set; } = BradeZo.Viewer.View.CoreHelper.ToBrush("#60282828");
    public List<Point> Intersections { get; set; } = new List<Point>();
    private bool editing = true;
    public Point CirclePosition { get; set; } = new Point(0, 0);

    public BradeZo.Viewer.View.Controls.AgvView SelecttedSingleAgv { get; set; } = null;
    public double PointEqualDelta { get; set; } = 3;
    #region 任务调度
    /// <summary>
    /// Tasks holds ITaskEntity values. The suspended, running and finished lists below are typed to
    /// the concrete TaskEntity.
    /// </summary>
    public SmartArray<ITaskEntity> Tasks { get; set; } = new SmartArray<ITaskEntity>();
    public SafeListObserverable<BradeZo.Model.TaskInfo.TaskEntity> SuspendTask { get; set; } = new SafeListObserverable<TaskEntity>();
    public SafeListObserverable<BradeZo.Model.TaskInfo.TaskEntity> RunningTask { get; set; } = new SafeListObserverable<TaskEntity>();
    public SafeListObserverable<BradeZo.Model.TaskInfo.TaskEntity> FinishedTask { get; set; } = new SafeListObserverable<TaskEntity>();
    #endregion 任务调度
}
