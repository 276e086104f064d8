using System;

namespace DalmeTo
{
    /// <summary>
    /// 资源点 --- 关联路由时， 智能产生 到 位的路由通知如： IAutoSetResFinish
    /// </summary>
    public interface IResPoint : IDisposable
    {
        //Agv 到达 资源点后产生 Agv.Res = 当前资源点
        //AGV走出资源点之前强制释放 agv.Res = null, 并设置LStation 为该资源点
        /// <summary>
        /// station
        /// </summary> 
        public IStation Station { get; set; }


        public bool IsLock { get; }
        /// <summary>
        ///注意 ：锁上了但是没有到达目的地 如果 ToArrivePoint != RouteItem.F,T
        /// </summary>
        public IRoute LockRoute { get; set; }
        public IAgv LockAgv { get; set; }

        public SmartArray<IRouteItem> RouteItems { get; set; }

        /// <summary>
        /// 此点为入点
        /// </summary>
        public SmartArray<IRouteItem> InRouteItems { get; set; }
        /// <summary>
        /// 此点为出点
        /// </summary>
        public SmartArray<IRouteItem> OutRouteItems { get; set; }

        public SmartArray<IRouteItem> AsTargetRouteItems { get; set; }

        /// <summary>
        /// Soft locks held by several AGVs at once, each with its own priority.
        /// </summary>
        public SmartArray<ISLock> SLocks { get; set; }
        public bool IsSLock { get; }

        public void RouteItemsAdd(IRouteItem routeItem);
        public void InRouteItemsAdd(IRouteItem routeItem);
        public void OutRouteItemsAdd(IRouteItem routeItem);
        public void AsTargetRouteItemsAdd(IRouteItem routeItem);
        public void AsTargetRouteItemsRemove(IRouteItem routeItem);
        public void InRouteItemsRemove(IRouteItem routeItem);
        public void RouteItemsRemove(IRouteItem routeItem);
        public void OutRouteItemsRemove(IRouteItem routeItem);
        public bool SLocksContains(IAgv agv);
        public void SLock_Lock(ISLock slock);
        public void SLock_UnLock(ISLock slock);
        /// <summary>
        /// Releases every soft lock held by this AGV.
        /// </summary>
        public void SLock_UnLockAll(IAgv agv);
        /// <summary>
        /// 加锁，并走出RouteItems
        /// </summary>
        public void Lock(IAgv agv, IRoute route);

        public void UnLock();
    }
}
