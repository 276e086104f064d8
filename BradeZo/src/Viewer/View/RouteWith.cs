/*
 * Defines small records that link a route item to what it occupies, a soft-lock record carrying a
 * priority, and a counter that hands out increasing priorities under a shared lock.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using static BradeZo.Viewer.View.Controls.PolygonView;
using System;
using System.Geometry;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BradeZo.Viewer.View
{
    public class RouteWith : IRouteWith
    {
        public virtual IRouteItem RouteItem { get; set; }
    }
    public class VirtualRouteWith : IVirtualRouteWith, IRouteWith
    {
        public virtual IRouteItem RouteItem { get; set; }
        public bool NextTarget { get; set; }
    }

    public class SLock : ISLock
    {
        public long LockPriority { get; set; }
        public IAgv Agv { get; set; }

        /// <summary>
        /// The comparison is inverted on the number: x &gt; y when x has the smaller LockPriority,
        /// so a lock issued earlier by SLockHelper ranks higher; when the priorities are equal,
        /// both operators return false.
        /// </summary>
        public static bool operator >(SLock x, SLock y)
        {
            if (x.LockPriority < y.LockPriority)
                return true;
            return false;
        }
        public static bool operator <(SLock x, SLock y)
        {
            if (x.LockPriority > y.LockPriority)
                return true;
            return false;
        }
    }
    public static class SLockHelper
    {
        /// <summary>
        /// Shared counter for SLockFactory and GetNewLock; each call reads and increments it inside
        /// lockLock, so concurrent callers get distinct values, for example 0, 1, 2 in the order
        /// they acquire the lock.
        /// </summary>
        public static long SLockIndexCount = 0;
        static readonly Object lockLock = new object();

        public static ISLock SLockFactory(IAgv agv)
        {
            lock (lockLock)
            {
                var slock = new SLock() { LockPriority = SLockIndexCount, Agv = agv };
                SLockIndexCount++;
                return slock;
            }
        }
        public static long GetNewLock()
        {
            lock (lockLock)
            {
                var slockId = SLockIndexCount;
                SLockIndexCount++;
                return slockId;
            }
        }
    }
}
