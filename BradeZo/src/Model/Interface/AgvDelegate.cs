using Modbus.Device;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Model.Navigation;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using RT = BradeZo.Model.TaskInfo.RTInfos;
namespace BradeZo.Model.Interface
{
    /// <summary>
    /// 决策限制事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <returns>圈选区域中存在agv返回true，否则返回false</returns>
    public delegate bool DecisionRestrictionEventHandler(object sender, DecisionRestrictionEventArgs e);

    /// <summary>
    /// 创建决策事件
    /// </summary>
    public delegate void CreateDecisionEventHandler(object sender, CreateDecisionEventArgs e);

    /// <summary>
    /// 锁动态检测区域事件
    /// </summary>
    public delegate void DynamicDetectAreaLockEventHandler(object sender, DynamicDetectAreaLockEventArgs e);

    /// <summary>
    /// 获取路径事件
    /// </summary>
    public delegate void GetNewRoutesEventHandler(object sender, GetNewRoutesEventArgs e);

    /// <summary>
    /// 进入路径事件
    /// </summary>
    public delegate void EnterNewRouteEventHandler(object sender, EnterNewRouteEventArgs e);

    /// <summary>
    /// 切换速度事件
    /// </summary>
    public delegate void ChangeSpeedEventHandler(object sender, ChangeSpeedEventArgs e);

    /// <summary>
    /// 执行动作事件
    /// </summary>
    public delegate void DoActionEventHandler(object sender, DoActionEventArgs e);

    /// <summary>
    /// 错误类型
    /// </summary>
    public enum ErrorTypeEnum
    {
        /// <summary>
        /// 系统内部错误
        /// </summary>
        System,
        /// <summary>
        /// 用户错误
        /// </summary>
        User
    }

    /// <summary>
    /// 错误处理函数
    /// </summary>
    public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

    /// <summary>
    /// 获取标识点事件
    /// </summary>
    public delegate void GetNewMarkIdEventHandler(object sender, GetNewMarkIdEventArgs e);
    /// <summary>
    /// 接口订阅
    /// </summary>
    public interface IAgv : ICargoAreaOwner, IDev, ISimpleSerialize, IItem, ISystemObj, ICommuOwner, INotifyPropertyChanged, IGlobalPropertyOwner, ReparseObject, IRecordChild, IGPropertyShowInMapOwner, ITaskOwner, IPlacement, IMoveableDev, IResourceUser
    {
        event ErrorEventHandler ErrorEvent;
        event GetNewRoutesEventHandler GetNewRoutesEvent;
        event EnterNewRouteEventHandler EnterNewRouteEvent;
        event ChangeSpeedEventHandler ChangeSpeedEvent;
        event DoActionEventHandler DoActionEvent;
        event RouteFinishedEventHandler RouteFinishedEvent;
        event GetNewMarkIdEventHandler GetNewMarkIdEvent;
        event NeedStopEventHandler NeedStopEvent;
        event PBSDetectEventHandler PBSDetectEvent;
        /// <summary>
        /// Pairs with the IsLock flag and the Lock and UnLock methods.
        /// </summary>
        event IsLockEventHandler IsLockEvent;
        /// <summary>
        /// OnlineEvent and OfflineEvent pair with the OnLine and Offline properties.
        /// </summary>
        event OnlineEventHandler OnlineEvent;
        event OfflineEventHandler OfflineEvent;
        /// <summary>
        /// Task lifecycle notifications, alongside the GoTo and GetAndSend callbacks and the
        /// SuspendTask, RunningTask and FinishedTask lists.
        /// </summary>
        event TaskFinishedEventHandler TaskFinishedEvent;
        event TaskAddedEventHandler TaskAddedEvent;
        event TaskErrorEventHandler TaskErrorEvent;
        event TaskRemovedEventHandler TaskRemovedEvent;
        /// <summary>
        /// Handlers are reached through RaiseRoutingEvent, which hands the resulting Decision back
        /// through an out parameter.
        /// </summary>
        event RoutingEventHandler RoutingEvent;
        /// <summary>
        /// Unlike the other events, this handler returns bool. If several handlers are attached, a
        /// plain invoke yields only the last handler's result. Combining all answers needs
        /// GetInvocationList.
        /// </summary>
        event DecisionRestrictionEventHandler DecisionRestrictionEvent;
        event CreateDecisionEventHandler CreateDecisionEvent;
        /// <summary>
        /// Pairs with ReloadProtocolEventFun.
        /// </summary>
        event ReloadProtocolEventHandler ReloadProtocolEvent;
        /// <summary>
        /// Pairs with the dynamic area lock settings, ExtensionPBSAreaLockOnMoving and the
        /// ExtensionPBS values.
        /// </summary>
        event DynamicDetectAreaLockEventHandler DynamicDetectAreaLockEvent;

        /// <summary>
        /// 上一次获取路径的时间
        /// </summary>
        DateTime LastRouteTime { get; set; }
        /// <summary>
        /// 是否需要补电
        /// </summary>
        bool NeedCharge { get; set; }
        /// <summary>
        /// 是否正在补电
        /// </summary>
        bool Charging { get; set; }
        /// <summary>
        /// 是否使用viviroute
        /// </summary>
        bool UseViViRoute { get; set; }
        /// <summary>
        /// Agv转弯角度对应Vivi Route长度的比率
        /// <para>Value >= 0</para>
        /// </summary>
        double RotateRatio { get; set; }
        /// <summary>
        /// Agv偏移距离对应Vivi Route长度的比率
        /// <para>Value >= 0</para>
        /// </summary>
        double OffsetRatio { get; set; }
        /// <summary>
        /// Agv工作角度改变对应Vivi Route长度的比率
        /// <para>Value >= 0</para>
        /// </summary>
        double WorkAngleChangedRatio { get; set; }
        /// <summary>
        /// 旋转模式下Agv对应Vivi Route长度的比率
        /// <para>Value >= 0</para>
        /// </summary>
        double OnlyWithRotateRatio { get; set; }
        /// <summary>
        /// 最大查找深度，用于限制计算的路径数量
        /// <para>Value >= 0</para>
        /// </summary>
        int NavigateMaxDepth { get; set; }
        /// <summary>
        /// 强制使用最短路径
        /// </summary>
        bool ForceUseShortest { get; set; }
        /// <summary>
        /// 第一次路径规划是否使用最短路径
        /// </summary>
        bool FirstNavigationUseShortest { get; set; }
        /// <summary>
        /// 制定选择可用路径规划用的
        /// </summary>
        SignalGenerator RelationSignalGenerator { get; set; }
        /// <summary>
        /// 动态区域锁运动时扩展区域
        /// </summary>
        bool ExtensionPBSAreaLockOnMoving { get; set; }
        /// <summary>
        /// 动态区域锁扩展Front Width
        /// </summary>
        double ExtensionPBSWidth_Front { get; set; }
        // <summary>
        /// 动态区域锁扩展Front Length
        /// </summary>
        double ExtensionPBSLength_Front { get; set; }
        // <summary>
        /// 动态区域锁扩展Back Width
        /// </summary>
        double ExtensionPBSWidth_Back { get; set; }
        // <summary>
        /// 动态区域锁扩展Back Length
        /// </summary>
        double ExtensionPBSLength_Back { get; set; }
        /// <summary>
        /// 动态区域锁扩展Left Width
        /// </summary>
        double ExtensionPBSWidth_Left { get; set; }
        // <summary>
        /// 动态区域锁扩展Left Length
        /// </summary>
        double ExtensionPBSLength_Left { get; set; }
        /// <summary>
        /// 动态区域锁扩展Right Width
        /// </summary>
        double ExtensionPBSWidth_Right { get; set; }
        // <summary>
        /// 动态区域锁扩展Right Length
        /// </summary>
        double ExtensionPBSLength_Right { get; set; }
        /// <summary>
        /// 是否手动锁住agv
        /// </summary>
        bool HandLock { get; set; }
        /// <summary>
        /// 单步运动模式
        /// </summary>
        bool StepNavigation { get; set; }

        /// <summary>
        /// 用于锁视觉暂时强制消除标识，正在单步运动中的任务，用于Focus
        /// <para>由于实体类管理进行了弱引用，该类具有唯一性，因此可以用于判定是否正在进行单步运动</para>
        /// </summary>
        TaskEntity FocusHistory { get; set; }
        /// <summary>
        /// AGV信息管理模块
        /// </summary>
        IAgvInfo AgvInfo { get; set; }
        /// <summary>
        /// 判断Agv是否上线
        /// </summary>
        bool OnLine { get; set; }
        /// <summary>
        /// AGV正在使用停车站表
        /// </summary>
        Navigation.RouteHelper.SmartArray<IStation> UsedParkingStas { get; set; }
        /// <summary>
        /// Agv在列表的位置，防止重复添加
        /// </summary>
        int Index { get; }
        /// <summary>
        /// 第一次获取路径
        /// </summary>
        bool FirstNavigate { get; set; }
        /// <summary>
        /// 下一个目标点，在任务中进行赋值
        /// </summary>
        IStation NextTargetPrepare { get; set; }
        /// <summary>
        /// 下一段路径,在任务中赋值
        /// </summary>
        IRoute NextTargetRoutePrepare { get; set; }
        /// <summary>
        /// 正在工作
        /// </summary>
        IStation WorkingOn { get; set; }
        /// <summary>
        /// AGV状态信息
        /// </summary>
        Items.StatusCollection Status { get; set; }
        /// <summary>
        /// AGV任务
        /// </summary>
        Navigation.RouteHelper.SmartArray<ITaskEntity> Tasks { get; set; }
        /// <summary>
        /// AGV的API封装
        /// </summary>
        Items.Agv.AgvAPI API { get; }
        /// <summary>
        /// AGV个人私有的子地图
        /// </summary>
        INetwork PrivateMapNetwork { get; }
        /// <summary>
        /// 尝试使用任务叠加
        /// </summary>
        bool TryFrontRun { get; set; }
        /// <summary>
        /// 缓存路径比例表格
        /// </summary>
        Navigation.RouteHelper.TempletePathRatioCache TempletePathRatioCache { get; set; }
        /// <summary>
        /// AGV的名称
        /// </summary>
        string Name { get; set; } //Agv的名称
        /// <summary>
        /// 是否被锁
        /// </summary>
        bool IsLock { get; set; } //是否被锁
        /// <summary>
        /// 因为Lock的情况，正在等待Unlock
        /// </summary>
        bool Waiting { get; set; }
        /// <summary>
        /// 锁
        /// 用于规划路径
        /// </summary>
        void Lock();
        /// <summary>
        /// 解锁
        /// 在PBA计算完毕之后执行
        /// </summary>
        void UnLock();
        /// <summary>
        /// 是否空闲
        /// 空闲：不存在任务或者任务没有处理
        /// </summary>
        bool Idle { get; set; }  //空闲：不存在任务或者任务没有处理
        /// <summary>
        /// 是否离线
        /// </summary>
        public bool Offline { get; }
        /// <summary>
        /// 是否支持旋转
        /// </summary>
        bool SupportRotate { get; set; }
        /// <summary>
        /// 是否支持平移
        /// </summary>
        bool SupportOffset { get; set; }
        /// <summary>
        /// 是否单向
        /// </summary>
        bool OneDirectionDev { get; set; }
        /// <summary>
        /// 车辆是否支持 走摆线
        /// </summary>
        bool SupportSwing { get; set; }
        /// <summary>
        /// 车辆支持的最大转弯角
        /// </summary>
        double MaxTurnAngle { get; set; }
        /// <summary>
        /// 导航深度
        /// </summary>
        int NavigateDepth { get; set; }
        /// <summary>
        /// Agv最大导航时间
        /// </summary>
        double MaxNavigateTime { get; set; }
        /// <summary>
        /// 立刻重新规划路径
        /// </summary>
        int ImmediatelyRenavigation { get; set; }
        /// <summary>
        /// 附加的快速导航
        /// </summary>
        bool AdditionQuickNavigate { get; set; }
        /// <summary>
        /// Agv图片路径
        /// </summary>
        string ImgPath { get; set; }
        /// <summary>
        /// 与运行中的agv车相撞的路径计算时的弱化比例
        /// </summary>
        double CollisionRunAgvRatio { get; set; }
        /// <summary>
        /// 与堵塞车相撞的路径计算时的弱化比例
        /// </summary>
        double CollisionBlockAgvRatio { get; set; }
        /// <summary>
        /// 与跟随车相同的方向的优先级比例
        /// </summary>
        double SameDirectionRouteRatio { get; set; }
        /// <summary>
        /// 与跟随车不同的方向的优先级比例
        /// </summary>
        double DiffDirectionRouteRatio { get; set; }
        /// <summary>
        /// 相撞优先级
        /// </summary>
        double CollisionRatio { get; set; }
        /// <summary>
        /// 重新规划路径加优先级
        /// </summary>
        bool RenavigationIncreaseRatio { get; set; }
        /// <summary>
        /// 不覆盖停车区域锁
        /// </summary>
        bool ParkingWithoutAreaLock { get; set; }
        /// <summary>
        /// 区域锁计算距离
        /// </summary>
        double AreaLockCalcDist { get; set; }
        /// <summary>
        /// Agv实时位置
        /// </summary>
        LocationInfo Location { get; set; }
        /// <summary>
        /// 标识Agv类型
        /// </summary>
        AgvType AgvType { get; set; }
        /// <summary>
        /// 允许的越站模式
        /// </summary>
        Items.Agv.BypassStationType BypassStation { get; set; }
        /// <summary>
        /// 缓存Route
        /// </summary>
        IRoute CacheRoute { get; set; }
        /// <summary>
        /// Agv当前正在运动中的路径
        /// </summary>
        IRoute CurRoute { get; set; }
        /// <summary>
        /// Agv当前正在运动中的路径 的 路径节点
        /// </summary>
        Navigation.IRouteItem CurRouteItem { get; set; }

        /// <summary>
        /// 车前部的动态保护区长度
        /// </summary>
        double FrontPBSLength { get; set; }

        /// <summary>
        /// 车后部的动态保护区长度
        /// </summary>
        double BackPBSLength { get; set; }

        /// <summary>
        /// 车身长度
        /// </summary>
        double Width { get; set; }

        /// <summary>
        /// 车身高度
        /// </summary>
        double Height { get; set; }
        /// <summary>
        /// Agv可被推动
        /// </summary>
        bool CanBePush { get; set; }
        /// <summary>
        /// 速度缩放倍数
        /// </summary>
        double SpeedGain { get; set; }
        /// <summary>
        /// 拟合查找的阈值
        /// </summary>
        double FittingThreshold { get; set; }
        // <summary>
        /// 前一个标识点
        /// </summary>
        long PrevMarkId { get; }
        // <summary>
        /// 当前标识点
        /// </summary>
        long NextMarkId { get; }
        // <summary>
        /// 源标识
        /// </summary>
        string SrcMarkId { get; set; }
        // <summary>
        /// 目标标识
        /// </summary>
        string DstMarkId { get; set; }

        /// <summary>
        /// 锁区域的时候加锁的资源点
        /// </summary>
        IResPoint LockResPoint { get; set; }
        /// <summary>
        /// 一段任务路径执行完毕
        /// </summary>
        bool GetActionFinish { get; set; }
        /// <summary>
        /// 发送方动作执行完成
        /// </summary>
        bool SendActionFinish { get; set; }
        /// <summary>
        /// Agv不在本系统Mark点中可用鼠标调整Agv位置
        /// </summary>
        bool EnterMousePositionMode { get; set; }
        /// <summary>
        /// 总是更新位置信息到变量
        /// </summary>
        bool AlwaysUpdateAgvPosition { get; set; }

        /// <summary>
        /// 联系标识，当AGV符合要求时
        /// </summary>
        string AgvOn { get; }
        /// <summary>
        /// 通讯是否连接
        /// </summary>
        bool Connectted { get; }
        /// <summary>
        /// Agv路径最大分段长度
        /// </summary>
        double MaxSegmentLength { get; }
        /// <summary>
        /// 拆分路径的个数
        /// </summary>
        int MaxSegmentRouteCount { get; set; }
        /// <summary>
        /// AGV车支持的站类型
        /// </summary>
        Global.SafeList<StationType> SupportStationTypes { get; set; }

        /// <summary>
        /// Tasks that are suspended. With RunningTask and FinishedTask below, these are observable
        /// lists, so bound views follow tasks as the lists change.
        /// </summary>
        Global.SafeListObserverable<TaskEntity> SuspendTask { get; set; }

        /// <summary>
        /// Tasks currently running. See SuspendTask.
        /// </summary>
        Global.SafeListObserverable<TaskEntity> RunningTask { get; set; }

        /// <summary>
        /// Tasks that have finished. See SuspendTask.
        /// </summary>
        Global.SafeListObserverable<TaskEntity> FinishedTask { get; set; }

        /// <summary>
        /// 获取下一段Route 地图  
        /// </summary>
        IRoute GetNextRoute(IStation _startStation = null);

        /// <summary>
        /// 通过开始站点和目标站点获取一段路径
        /// </summary>
        /// <param name="startSta"></param>
        /// <param name="endSta"></param>
        /// <param name="callback"></param>
        System.Threading.Tasks.Task? GetNavigateRoute(IStation startSta, IStation endSta, bool tryLock, Action<IRoute> getNavigateRouteCallback, Action<string> error);

        /// <summary>
        /// 关闭所有路径
        /// </summary>
        void KillAllRoute(bool remote = false);

        /// <summary>
        /// Relates to the front dynamic protection area described by FrontPBSLength and the _Front
        /// extension values.
        /// </summary>
        void FrontPBSCheck();

        /// <summary>
        /// 通过点刷新位置
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        Items.Agv.LocationTempInfo RefreshLocationFromPoint(Point point);
        /// <summary>
        /// 请求Agv 对接相关信息
        /// </summary>
        Items.Agv.DockingInfo DockingInfoEntity { get; set; }
        /// <summary>
        /// 触发新决策路径事件
        /// </summary>
        /// <param name="markPrev">前一个标识点</param>
        /// <param name="markCur">当前标识点</param>
        /// <param name="inputAgvAngle">输入Agv角度</param>
        /// <param name="pathCur">当前路径</param>
        /// <param name="pathPrev">前一个路径</param>
        /// <param name="paras">新决策产生的决策</param>
        void RaiseRoutingEvent(string markPrev, string markCur, double inputAgvAngle, IPathDir pathCur, IPathDir pathPrev, out Decision paras);

        /// <summary>
        /// 产生新路径，并进入路径
        /// </summary>
        /// <param name="route">指导路径</param>
        /// <param name="notEnter">手动AGV进入路径，规定 标记为TRUE的时候 不进入路径</param>
        void GenerateNewRoute(IRoute route, bool notEnter = false);

        /// <summary>
        /// 重新规划路径
        /// </summary>
        /// <param name="taskfrom">任务起点</param>
        /// <param name="target"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task? Renavigate(ITaskEntity taskFrom = null,IMarkPoint target = null);

        /// <summary>
        /// 必须穿越的站点
        /// </summary>
        List<string> MustCrossStations { get; set; }
        /// <summary>
        /// 前往站点要求属性  
        /// </summary>
        Items.Agv.AgvAPI.GoToRule GoToRule { get; set; }
        /// <summary>
        /// 是否正在路径中
        /// </summary>
        bool Navigating { get; }
        /// <summary>
        /// 在开启新的任务之前预先 计算分段路径的个数
        /// </summary>
        void PlanRouteResPoint(IStation curStartStation=null);
        /// <summary>
        /// 正在规划中
        /// </summary>
        bool Planning { get; set; }
        /// <summary>
        /// 位置接收回调函数
        /// </summary>
        /// <param name="point"></param>
        void LocationRecv(Point point);
        /// <summary>
        /// 角度接收回调函数
        /// </summary>
        /// <param name="angle"></param>
        void AngleRecv(double angle);
        /// <summary>
        /// 行进距离接收回调函数
        /// </summary>
        /// <param name="distance"></param>
        void DriveDistanceRecv(double distance);
        /// <summary>
        /// 电量接收回调函数
        /// </summary>
        /// <param name="battery"></param>
        void BatteryRecv(double battery);
        /// <summary>
        /// 电压接收回调函数
        /// </summary>
        /// <param name="voltage"></param>
        void VoltageRecv(double voltage);
        /// <summary>
        /// 标识点接受回调函数
        /// </summary>
        /// <param name="mark"></param>
        void MarkPointRecv(string mark);
        /// <summary>
        /// 速度接收回调函数
        /// </summary>
        /// <param name="speed"></param>
        void SpeedRecv(double speed);
        /// <summary>
        /// 获取新标识点位置
        /// </summary>
        /// <param name="mark"></param>
        void NewMarkPointRecv(string mark);
        /// <summary>
        /// 关闭任务
        /// </summary>
        /// <param name="task"></param>
        void TaskKill(ITaskEntity task);
        /// <summary>
        /// 关闭所有任务
        /// </summary>
        void TaskKillAll();

        /// <summary>
        /// 执行动作
        /// </summary>
        /// <param name="actionName">动作名称</param>
        /// <param name="infos">IO参数信息,有IO参数时发出方调用传入该参数</param>
        void DoAction(string actionName, IRunTimeInfoCollection infos = null);

        /// <summary>
        /// 如果Task都完成后，仍然有Action与没有完成,执行该函数
        /// </summary>
        /// <param name="action"></param>
        void DoActionRecv(string action);
        /// <summary>
        /// 执行结果回调函数
        /// </summary>
        Action<string> DoActionCallback { get; set; }

        /// <summary>
        /// AGV当前占用的区域，采用动态区域运算
        /// 由三部分组成：
        /// 1. TaskArea，任务区域：正在执行路径的时候产生   Task
        /// 2. 动态区域，路径计算中产生
        /// 3. 叠加区域，路径计算中产生
        /// </summary>
        Navigation.RouteHelper.SmartArray<Navigation.IAreaLock> AreaLocks { get; set; }
        /// <summary>
        /// 计算Agv注册的区域
        /// </summary>
        void CalcLockAreas(bool cancelFlag = true);

        /// <summary>
        /// Parameterless variant of CalcLockAreas, which itself takes cancelFlag with a default of
        /// true.
        /// </summary>
        void SafeCalcLockAreas();
        /// <summary>
        /// 路径堵塞时间
        /// </summary>
        double TrafficJamTimeReal { get; set; }
        /// <summary>
        /// 当前导致堵塞原因
        /// </summary>
        Navigation.IBlockReason CurrentBlockReason { get; set; }
        /// <summary>
        /// 启用重规划条件
        /// </summary>
        bool EnableRenavigateCondition { get; set; }
        /// <summary>
        /// 阻塞时不允许自动避让
        /// </summary>
        bool BlockAutoBypass { get; set; }

        /// <summary>
        /// 是否开启梭车模式
        /// </summary>
        bool EnableShuttleCarMode { get; set; }
        /// <summary>
        /// 在测试AVI的过程中存在锁住路径的功能
        /// </summary>
        bool WithBypass { get; set; }
        /// <summary>
        /// 在有避让的情况下允许递归
        /// </summary>
        bool EnablePalletRotateWithDetect { get; set; }
        bool EnablePocketEnterRotateProtect { get; set; }
        /// <summary>
        /// 暂时阻止AGV在ViVi 路径转弯的时候通过" 标记为true的路径 "
        /// </summary>
        Navigation.RouteHelper.SmartArray<IPath> TemporaryForbiddenPath { get; set; }
        /// <summary>
        /// 取消路径时间
        /// </summary>
        int CancelRouteOverTime { get; set; }
        /// <summary>
        /// 将路径拆分完成
        /// </summary>
        bool SplitRouteFinished { get; set; }
        /// <summary>
        /// 当前路径开始的站
        /// </summary>
        IStation CurRouteStartStation { get; set; }
        /// <summary>
        /// 当前路径结束的站
        /// </summary>
        IStation CurRouteEndStation { get; set; }
        /// <summary>
        /// 删除当前路径
        /// </summary>
        void DeleteCurRoute();
        /// <summary>
        /// 缓存预加载
        /// </summary>
        Global.SafeList<ITaskEntity> CacheTask { get; set; }
        /// <summary>
        /// 恢复器状态并预加载
        /// </summary>
        /// <returns></returns>
        bool DoRecoveryTask();

        /// <summary>
        /// 生成任务并自动分配
        /// 作用：GetAndSend
        /// </summary>
        /// <param name="StationMark">目标标记点</param>
        /// <param name="finishedCallback">完成回调函数</param>
        /// <param name="errorCallback">错误回调函数</param>
        /// <param name="taskInfo">临时保存的用户信息(TaskInfo拷贝到Task中)</param>
        /// <param name="addInfos">添加信息</param>
        /// <returns>生成的任务信息</returns>
        TaskResult GoTo(string StationMark, Action<TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback = null,
                 Action errorCallback = null
           , object taskInfo = null, Action<RT> addInfos = null);
    /// <summary>
    /// 生成任务并自动分配
    /// 作用：GetAndSend
    /// </summary>
    /// <param name="StationMark">目标标记点</param>
    /// <param name="finishedCallback">完成回调函数</param>
    /// <param name="errorCallback">错误回调函数</param>
    /// <param name="taskInfo">临时保存的用户信息(TaskInfo拷贝到Task中)</param>
    /// <param name="addInfos">添加信息</param>
    /// <returns>生成的任务信息</returns>
    TaskResult GoTo(string StationMark,Items.Agv.AgvAPI.GoToRule rule, Action<TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback = null,
                Action errorCallback = null
            , object taskInfo = null, Action<RT> addInfos = null);
        /// <summary>
        /// Two-leg task: pick up at getCargostationName, then deliver to placeCargostationName.
        /// getCargoCallback and sendCargoCallback take the TaskEntity for each leg, and
        /// finishedCallback receives the finish reason. TaskInfo and addInfos follow the same
        /// pattern as in GoTo.
        /// </summary>
        TaskResult GetAndSend(string getCargostationName, string placeCargostationName, Action< TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum> finishedCallback = null,
            Action errorCallback = null, Action<TaskEntity> getCargoCallback = null,
            Action<TaskEntity> sendCargoCallback = null, object TaskInfo = null, Action<RT> addInfos = null);
        /// <summary>
        /// 按像素更新位置
        /// </summary>
        /// <param name="coordinatePoint">坐标</param>
        /// <param name="delta">误差</param>
        void UpdataPositionFromCoordinate(Point coordinatePoint, double delta = 50);
        /// <summary>
        /// 重装协议程序
        /// </summary>
        void ReloadProtocolEventFun();
    }

    /// <summary>
    /// AGV信息
    /// </summary>
    public interface IAgvInfo
    {
        /// <summary>
        /// AGV点位
        /// </summary>
        Point Location { get; set; }
        /// <summary>
        /// AGV标记点
        /// </summary>
        string Mark { get; set; }
        /// <summary>
        /// 警告标签
        /// </summary>
        Modules.Information.InfoWarningCarousel InfoWarningCarousel { get; set; }
        /// <summary>
        /// AGV速度
        /// </summary>
        double Speed { get; set; }
        /// <summary>
        /// AGV角度
        /// </summary>
        double Angle { get; set; }
        /// <summary>
        /// AGV电量
        /// </summary>
        double BatteryCapacity { get; set; }
        /// <summary>
        /// AGV电压
        /// </summary>
        double BatteryVoltage { get; set; }
        /// <summary>
        /// AGV通讯质量
        /// </summary>
        double CommuQuality { get; set; }
        /// <summary>
        /// AGV行进距离
        /// </summary>
        double Distance { get; set; }
        /// <summary>
        /// AGV行经标识点数量
        /// </summary>
        double CrossMarkIdCount { get; set; }
        /// <summary>
        /// AGV出错次数
        /// </summary>
        int ErrorCount { get; set; }
        /// <summary>
        /// 任务总数
        /// </summary>
        int TaskCount { get; set; }
        /// <summary>
        /// 成功完成任务数
        /// </summary>
        int TaskFinishedCount { get; set; }
        /// <summary>
        /// 失败任务数
        /// </summary>
        int TaskErrorCount { get; set; }
        /// <summary>
        /// 总成功完成任务数
        /// </summary>
        int TaskFinishedTotalCount { get; set; }
        /// <summary>
        /// 总失败任务数
        /// </summary>
        int TaskErrorTotalCount { get; set; }
        /// <summary>
        /// 工作时间
        /// </summary>
        double WorkingTime { get; set; }
        /// <summary>
        /// 空闲时间
        /// </summary>
        double IdleTime { get; set; }
        /// <summary>
        /// 离线时间
        /// </summary>
        double OfflineTime { get; set; }
        /// <summary>
        /// 在线时间
        /// </summary>
        double OnlineTime { get; set; }
        /// <summary>
        /// 工作时间(平均)
        /// </summary>
        double WorkingTimeTotal { get; set; }
        /// <summary>
        /// 空闲时间(平均)
        /// </summary>
        double IdleTimeTotal { get; set; }
        /// <summary>
        /// 离线时间(平均)
        /// </summary>
        double OfflineTimeTotal { get; set; }
        /// <summary>
        /// 在线时间(平均)
        /// </summary>
        double OnlineTimeTotal { get; set; }
        /// <summary>
        /// 异常时间
        /// </summary>
        double ErrorTime { get; set; }
        /// <summary>
        /// 运作时间
        /// </summary>
        double NavigationTime { get; set; }
        /// <summary>
        /// AGV行进效率
        /// </summary>
        double DistancePerHour { get; set; }
    }

    /// <summary>
    /// AGV类型
    /// </summary>
    public interface IAgvType
    {
        /// <summary>
        /// 名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// 是否支持旋转
        /// </summary>
        bool SupportRotate { set; get; }
        /// <summary>
        /// 是否支持平移
        /// </summary>
        bool SupportOffset { set; get; }
        /// <summary>
        /// 是否单向
        /// </summary>
        bool OneDirectionDev { set; get; }
        /// <summary>
        /// 车辆是否支持 走摆线
        /// </summary>
        bool SupportSwing { get; set; }
        /// <summary>
        /// 车辆支持的最大转弯角
        /// </summary>
        double MaxTurnAngle { get; set; }
        /// <summary>
        /// 车前部的轮廓长度
        /// </summary>
        double FrontPBSLength { get; set; }
        /// <summary>
        /// 车后部的动态保护区长度
        /// </summary>
        double BackPBSLength { get; set; }
        /// <summary>
        /// 车身长度
        /// </summary>
        double Width { get; set; }
        /// <summary>
        /// 车身高度
        /// </summary>
        double Height { get; set; }
        /// <summary>
        /// 速度倍率
        /// </summary>
        double SpeedGain { get; set; }
        /// <summary>
        /// 导航深度
        /// </summary>
        int NavigateDepth { get; set; }
        /// <summary>
        /// 最大导航时间
        /// </summary>
        double MaxNavigateTime { get; set; }
        /// <summary>
        /// 水平偏置
        /// </summary>
        double RotateOffsetH { get; set; }
        /// <summary>
        /// 垂直偏置
        /// </summary>
        double RotateOffsetV { get; set; }
        /// <summary>
        /// 水平传感器偏置
        /// </summary>
        double SensorOffsetH { get; set; }
        /// <summary>
        /// 垂直传感器偏置
        /// </summary>
        double SensorOffsetV { get; set; }
    }
}
