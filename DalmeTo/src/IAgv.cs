using System.Collections.Generic;
using System.Threading.Tasks;
using ProtoBuf;
using DalmeTo.Core;

namespace DalmeTo
{
    /// <summary>
    /// Protobuf member numbers are the wire contract. Never renumber or reuse a number; 29 and 30
    /// are declared out of order, but only the numbers matter.
    /// </summary>
    [ProtoContract]
    public interface IAgv : IItem, ITrans, ICargoAreaOwner, IMoveableDev
    {
        #region Ability

        [ProtoMember(1)]
        string Name { get; set; }
        [ProtoMember(2)]
        string AgvTypeName { get; set; }
        [ProtoMember(3)]
        bool Idle { get; set; }
        [ProtoMember(4)]
        bool Waiting { get; set; }
        /// <summary>
        /// 小车类型
        /// </summary>
        IAgvType AgvType { get; set; }

        [ProtoMember(5)]
        string AgvOn { get; set; }

        /// <summary>
        /// Not serialized; IDStr carries the identity on the wire.
        /// </summary>
        System.Guid ID { get; set; }
        [ProtoMember(6)]
        string IDStr { get; set; }

        [ProtoMember(7)]
        bool OnLine { get; set; }
        /// <summary>
        /// 位置x
        /// </summary>
        System.Windows.Point Position { get; set; }

        #region ProtoMemberDevive
        [ProtoMember(8)]
        SPoint PositionS { get; set; }
        #endregion

        /// <summary>
        /// 载具自身的宽度
        /// </summary>
        [ProtoMember(9)]
        double Width { get; set; }

        /// <summary>
        /// 载具自身的长度
        /// </summary>
        [ProtoMember(10)]
        double Length { get; set; }

        /// <summary>
        /// 原点相对边中线的水平偏移
        /// </summary>
        [ProtoMember(11)]
        double RotateOffsetH { get; set; }

        /// <summary>
        /// 原点相对边中线的垂直偏移
        /// </summary>
        [ProtoMember(12)]
        double RotateOffsetV { get; set; }

        /// <summary>
        /// 传感中心相对位置水平偏移
        /// </summary>
        [ProtoMember(13)]
        double SensorOffsetH { get; set; }

        /// <summary>
        /// 传感中心相对位置垂直偏移
        /// </summary>
        [ProtoMember(14)]
        double SensorOffsetV { get; set; }

        /// <summary>
        /// 强制使用最短路，而不考虑效率
        /// </summary>
        [ProtoMember(15)]
        bool ForceUseShortest { get; set; }

        /// <summary>
        /// When false, IncreaseRatio in TempletePathRatioCache does nothing, so repeated
        /// renavigation does not add weight to a path.
        /// </summary>
        [ProtoMember(16)]
        bool RenavigationIncreaseRatio { get; set; }

        /// <summary>
        /// 运行到碰撞区域附近的小车比例
        /// </summary>
        [ProtoMember(17)]
        double CollisionRunAgvRatio { get; set; }

        /// <summary>
        /// 被碰撞区域阻挡的小车比例
        /// </summary>
        [ProtoMember(18)]
        double CollisionBlockAgvRatio { get; set; }

        /// <summary>
        /// 相同方向路线比例
        /// </summary>
        [ProtoMember(19)]
        double SameDirectionRouteRatio { get; set; }

        /// <summary>
        /// 不同方向路线比例
        /// </summary>
        [ProtoMember(20)]
        double DiffDirectionRouteRatio { get; set; }

        /// <summary>
        /// 碰撞比
        /// </summary>
        [ProtoMember(21)]
        double CollisionRatio { get; set; }

        /// <summary>
        /// 偏移比
        /// </summary>
        [ProtoMember(22)]
        double OffsetRatio { get; set; }

        /// <summary>
        /// 出站角度变换比
        /// </summary>
        [ProtoMember(23)]
        double WorkAngleChangedRatio { get; set; }

        /// <summary>
        /// 锁区计算距离(米)
        /// </summary>
        [ProtoMember(24)]
        double AreaLockCalcDist { get; set; }

        /// <summary>
        /// 载具的安装角度 0度朝前
        /// </summary>
        [ProtoMember(25)]
        double Radian { get; set; }

        /// <summary>
        /// 是否尝试虚拟前移
        /// </summary>
        [ProtoMember(26)]
        bool TryFrontRun { get; set; }

        /// <summary>
        /// 去向规则
        /// </summary>
        [ProtoMember(27)]
        GoToRule GoToRule { get; set; }

        /// <summary>
        /// 原载具是否可能成为推动目标
        /// </summary>
        [ProtoMember(28)]
        bool CanBePush { get; set; }
        /// <summary>
        /// 首次行驶
        /// </summary>
        bool FirstNavigate { get; set; }

        /// <summary>
        /// 使用视觉库路线
        /// </summary>
        [ProtoMember(30)]
        bool UseViViRoute { get; set; }

        /// <summary>
        /// 后面附加运算路线
        /// </summary>
        [ProtoMember(29)]
        bool AdditionQuickNavigate { get; set; }


        #endregion

        #region Status
        /// <summary>
        /// Runtime state with no protobuf members; nothing in this region survives serialization.
        /// </summary>
        IBlockReason CurrentBlockReason { get; set; }
        /// <summary>
        /// 可通过站点
        /// </summary>
        BypassStationType BypassStation { get; set; }

        /// <summary>
        /// 禁止通过路段
        /// </summary>
        SmartArray<IPath> TemporaryForbiddenPath { get; set; }

        /// <summary>
        /// 锁住的阻挡点
        /// </summary>
        IResPoint LockResPoint { get; set; }

        #region Location
        /// <summary>
        /// 所在位置信息
        /// </summary>
        ILocationInfo Location { get; set; }
        #endregion

        /// <summary>
        /// 载具路径权重比
        /// </summary>
        Cache.ITempletePathRatioCache TempletePathRatioCache { get; set; }

        #endregion

        #region ProtoMemberDevive
        [ProtoMember(31)]
        double SpeedGain { get; set; }

        [ProtoMember(32)]
        bool EnablePalletRotateWithDetect { get; set; }

        /// <summary>
        /// 货叉朝向
        /// </summary>
        [ProtoMember(33)]
        double CargoPalletAngle { get; set; }

        [ProtoMember(34)]
        bool EnableShuttleCarMode { get; set; }

        [ProtoMember(35)]
        double RotateRatio { get; set; }

        /// <summary>
        /// 当前任务源标志
        /// </summary>
        string SrcMarkId { get; set; }

        /// <summary>
        /// 当前任务目标标志 
        /// </summary>
        string DstMarkId { get; set; }

        #endregion
        /// <summary>
        /// 检查堵塞时间实际时间
        /// </summary>
        double TrafficJamTimeReal { get; set; }

        /// <summary>
        /// 最大导航深度，-2没有限制，-1不准使用深度导航
        /// </summary>
        [ProtoMember(36)]
        int NavigateDepth { get; set; }

        /// <summary>
        /// 最大深度导航时间
        /// </summary>
        [ProtoMember(37)]
        double MaxNavigateTime { get; set; }

        /// <summary>
        /// 导航支持的站点类型 空则支持所有
        /// </summary>
        [ProtoMember(38)]
        List<string> SupportStationTypes { get; set; }

        /// <summary>
        /// 带有旋转比例
        /// </summary>
        [ProtoMember(39)]
        double OnlyWithRotateRatio { get; set; }

        bool EmptyQuick { get; set; }

        string NetworkGUIDStr { get; set; }

        string CargoAreasStrs { get; set; }

        /// <summary>
        /// 缓存路由
        /// </summary>
        IRoute CacheRoute { get; set; }

        /// <summary>
        /// 当前路由
        /// </summary>
        IRoute CurRoute { get; set; }

        /// <summary>
        /// 当前路由段
        /// </summary>
        IRouteItem CurRouteItem { get; set; }

        /// <summary>
        /// 段落最大长度(米)
        /// </summary>
        [ProtoMember(40)]
        double MaxSegmentLength { get; set; }

        /// <summary>
        /// 段落许可最大数量
        /// </summary>
        [ProtoMember(41)]
        int MaxSegmentRouteCount { get; set; }


        #region Method

        bool DecisionRestriction(string restrictionName, IBaseInfo info);

        /// <summary>
        /// 构建决策事件方法
        /// </summary>
        void CreateDecisionEventFun(IDecision decision);

        /// <summary>
        /// 任务容器
        /// </summary>
        SmartArray<ISTask> Tasks { get; set; }
        event TaskFinishedEventHandler TaskFinishedEvent;

        /// <summary>
        /// 移动中延长PBS区域锁时的前向长度
        /// </summary>
        [ProtoMember(42)]
        bool ExtensionPBSAreaLockOnMoving { get; set; }

        /// <summary>
        /// 拓展的PBS区域锁时的前向宽度
        /// </summary>
        [ProtoMember(43)]
        double ExtensionPBSWidth_Front { get; set; }

        /// <summary>
        /// 拓展的PBS区域锁时的前向长度
        /// </summary>
        [ProtoMember(44)]
        double ExtensionPBSLength_Front { get; set; }

        /// <summary>
        /// 拓展的PBS区域锁时的后向宽度
        /// </summary>
        [ProtoMember(45)]
        double ExtensionPBSWidth_Back { get; set; }

        /// <summary>
        /// 拓展的PBS区域锁时的后向长度
        /// </summary>
        [ProtoMember(46)]
        double ExtensionPBSLength_Back { get; set; }

        /// <summary>
        /// 拓展的PBS区域锁时的左边宽度
        /// </summary>
        [ProtoMember(47)]
        double ExtensionPBSWidth_Left { get; set; }

        /// <summary>
        /// 拓展的PBS区域锁时的左边长度
        /// </summary>
        [ProtoMember(48)]
        double ExtensionPBSLength_Left { get; set; }

        /// <summary>
        /// 拓展的PBS区域锁时的右边宽度
        /// </summary>
        [ProtoMember(49)]
        double ExtensionPBSWidth_Right { get; set; }

        /// <summary>
        /// 拓展的PBS区域锁时的右边长度
        /// </summary>
        [ProtoMember(50)]
        double ExtensionPBSLength_Right { get; set; }

        /// <summary>
        /// 启动逐步导航
        /// </summary>
        bool StepNavigation { get; set; }

        /// <summary>
        /// 当前使用避让站点
        /// </summary>
        bool WithBypass { get; set; }

        /// <summary>
        /// 预计算路线数量
        /// </summary>
        int AdvanceCalcRouteCount { get; set; }

        /// <summary>
        /// 预计算路线距离
        /// </summary>
        double AdvanceCalcRouteDistance { get; set; }

        /// <summary>
        /// 当前所使用的停靠点集合
        /// </summary>
        SmartArray<IStation> UsedParkingStas { get; set; }

        Task Renavigate(ISTask taskFrom = null, IStation target = null);

        /// <summary>
        /// 杀死（结束）所有的路由
        /// </summary>
        void KillAllRoute(bool remote = false);

        string EnterNewRouteItem(string mark);

        string TaskKill(string para = "");

        event GenerateNewRouteEventHandler GenerateNewRouteEvent;

        #endregion


        /// <summary>
        /// 设置缓存路由事件
        /// </summary>
        event SetCacheRouteAsyncEventHandler SetCacheRouteAsyncEvent;

        /// <summary>
        /// 呼叫设置当前路由事件
        /// </summary>
        event SetCurRouteAsyncEventHandler SetCurRouteAsyncEvent;

        /// <summary>
        /// 呼叫进入新路线项事件
        /// </summary>
        event CallEnterNewRouteItemAsyncEventHandler CallEnterNewRouteItemAsyncEvent;

        /// <summary>
        /// 呼叫任务结束事件
        /// </summary>
        event CallTaskFinishedAsyncEventHandler CallTaskFinishedAsyncEvent;

        /// <summary>
        /// 呼叫路由结束事件
        /// </summary>
        event CallRouteFinishedAsyncEventHandler CallRouteFinishedAsyncEvent;

        /// <summary>
        /// 呼叫客户端创任务
        /// </summary>
        event CallCreateTaskFromClientAsyncEventHandler CallCreateTaskFromClientAsyncEvent;

        /// <summary>
        /// 呼叫更改路径等待状态(变为不等待或者等待)
        /// </summary>
        event CallWaitingChangedAsyncEventHandler CallWaitingChangedAsyncEvent;
    }
}
