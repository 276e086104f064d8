using BradeZo.Model.Interface;
using System;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Model.Navigation
{
    /// <summary>
    /// Reservation state of one station (Viewer.View.ResPoint): the route items that hold, enter,
    /// leave or target it, the exclusive lock of one vehicle and the shared soft locks.
    /// </summary>
    public interface IResPoint : IDisposable
    {
        IStation Station { get; set; }
        bool IsLock { get; }
        IRoute LockRoute { get; set; }
        IAgv LockAgv { get; set; }
        SmartArray<IRouteItem> RouteItems { get; set; }
        SmartArray<IRouteItem> InRouteItems { get; set; }
        SmartArray<IRouteItem> OutRouteItems { get; set; }
        SmartArray<IRouteItem> AsTargetRouteItems { get; set; }
        SmartArray<ISLock> SLocks { get; set; }
        bool IsSLock { get; }
        void RouteItemsAdd(IRouteItem routeItem);
        void InRouteItemsAdd(IRouteItem routeItem);
        void OutRouteItemsAdd(IRouteItem routeItem);
        void AsTargetRouteItemsAdd(IRouteItem routeItem);
        void AsTargetRouteItemsRemove(IRouteItem routeItem);
        void InRouteItemsRemove(IRouteItem routeItem);
        void RouteItemsRemove(IRouteItem routeItem);
        void OutRouteItemsRemove(IRouteItem routeItem);
        bool SLocksContains(IAgv agv);
        void SLock_Lock(ISLock slock);
        void SLock_UnLock(ISLock slock);
        void SLock_UnLockAll(IAgv agv);
        void Lock(IAgv agv, IRoute route);
        void UnLock();
    }

    /// <summary>
    /// Soft lock of one vehicle on a resource point; the lock issued earlier outranks.
    /// </summary>
    public interface ISLock
    {
        long LockPriority { get; set; }
        IAgv Agv { get; set; }
    }

    /// <summary>
    /// A route item that passes over a path (IPath.RouteWiths).
    /// </summary>
    public interface IRouteWith
    {
        IRouteItem RouteItem { get; set; }
    }

    /// <summary>
    /// A route item reserved ahead on a path (IPath.VirtualRouteWiths); NextTarget marks the path
    /// the blocked vehicle may still reach.
    /// </summary>
    public interface IVirtualRouteWith
    {
        IRouteItem RouteItem { get; set; }
        bool NextTarget { get; set; }
    }

    public static partial class RouteHelper
    {
        /// <summary>
        /// Whether the route item leaves through this resource point.
        /// </summary>
        public static bool OutRouteItemsContains(this IResPoint resPoint, IRouteItem routeItem) => resPoint.OutRouteItems.Contains(routeItem);
    }
}
