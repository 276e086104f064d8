using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DalmeTo
{
    /// <summary>
    /// Reservation and cutting of routes: which part of a vehicle's route it may drive now
    /// (LockResPoint), the segment cut off for it (Split), and the reservations that keep other
    /// vehicles out (station locks, route withs, sequence locks, area locks).
    /// </summary>
    public static class RouteHelper
    {
        /// <summary>Guards the control areas' vehicle queues.</summary>
        public static readonly object _lockControlArea = new object();
        static readonly object lockRouteSplit = new object();

        /// <summary>
        /// The item after routeItem in routeInner (or routeItem's own route); with
        /// onlyNotCompleted, the first later item not completed. Null at the end or when routeItem
        /// is not in the route.
        /// </summary>
        public static IRouteItem Next(this IRouteItem routeItem, bool onlyNotCompleted = false, IRoute routeInner = null)
        {
            var route = routeInner ?? routeItem?.Parent;
            if (routeItem == null || route?.Routes == null) return null;
            var list = route.Routes.ToList();
            var index = list.FindIndex(x => x != null && x.EqualsWithCloneFrom(routeItem));
            if (index == -1) return null;
            return list.Skip(index + 1).FirstOrDefault(x => x != null && (!onlyNotCompleted || !x.Completed));
        }

        /// <summary>The part of route from startStation up to the item entering splitStation.</summary>
        public static IRoute Split(this IRoute route, IStation startStation, IStation splitStation)
            => new Route(route, startStation, splitStation, null);

        /// <summary>The part of route from startStation up to splitRouteItem (or splitStation when given).</summary>
        public static IRoute Split(this IRoute route, IStation startStation, IStation splitStation, IRouteItem splitRouteItem)
            => new Route(route, startStation, splitStation, splitRouteItem);

        /// <summary>
        /// Registers the route's undriven items with the resource points of their stations, and
        /// its last item as targeting its exit station.
        /// </summary>
        public static void SetResPoint(this IRoute route)
        {
            if (route == null || route.Count == 0) return;
            lock (lockRouteSplit)
            {
                foreach (var item in route.Routes.Where(x => x != null && !x.Completed))
                {
                    item.InStation.ResPoint.RouteItemsAdd(item);
                    item.InStation.ResPoint.InRouteItemsAdd(item);
                    item.OutStation.ResPoint.RouteItemsAdd(item);
                    item.OutStation.ResPoint.OutRouteItemsAdd(item);
                }
                var last = route.Routes.LastOrDefault();
                last?.OutStation?.ResPoint.AsTargetRouteItemsAdd(last);
            }
        }

        /// <summary>
        /// Reserves the undriven items of route on their paths as planned (IPath.VirtualRouteWiths)
        /// unless already reserved. nextTarget tells a route prepared beyond the current task.
        /// </summary>
        public static void LockVirtualRouteWith(this IRoute route, bool nextTarget = false)
        {
            if (route == null || route.Count == 0) return;
            lock (lockRouteSplit)
            {
                foreach (var item in route.Routes.Where(x => x != null && !x.Completed))
                {
                    if (!item.Path.VirtualRouteWiths.WhereAny(x => x?.RouteItem?.EqualsWithCloneFrom(item) == true))
                        item.Path.VirtualRouteWiths.Add(new VirtualRouteWith { RouteItem = item });
                }
            }
        }

        /// <summary>
        /// Puts the route's sequence lock (created on first use) on every station it has still to
        /// pass, the start of the first undriven item included.
        /// </summary>
        public static void LockSLock(this IRoute route)
        {
            if (route == null || route.Count == 0) return;
            lock (lockRouteSplit)
            {
                route.CurSLock ??= new SLock { Agv = route.Agv, LockPriority = SLock.NextPriority() };
                bool first = true;
                foreach (var item in route.Routes.Where(x => x != null && !x.Completed))
                {
                    if (first) item.InStation.ResPoint.SLock_Lock(route.CurSLock);
                    first = false;
                    item.OutStation.ResPoint.SLock_Lock(route.CurSLock);
                }
            }
        }

        /// <summary>
        /// With collision areas on, replaces the vehicle's virtual area locks by those of the
        /// route's undriven items (the footprint swept along each from its entry station).
        /// </summary>
        public static void LockVirtualAreaLock(this IRoute route)
        {
            if (!Model.Instance.EnableCollisionArea || route == null || route.Count == 0 || route.Agv == null) return;
            lock (lockRouteSplit)
            {
                if (route.VirtualAreaLockPriority == -1)
                    route.VirtualAreaLockPriority = AreaLockHelper.GetAreaLockIndex();
                Model.Instance.VirtualAreaLockCollections.RemoveRange(Model.Instance.VirtualAreaLockCollections.Where(x => x != null && x.Agv == route.Agv).ToList());
                foreach (var item in route.Routes.Where(x => x != null && !x.Completed))
                {
                    item.VALC.Clear();
                    AreaLockHelper.VirtualAreaCollisionLock(route, item, item.InStation);
                }
            }
        }

        /// <summary>
        /// Walks the undriven items of route and finds how far the vehicle may go now. It stops
        /// before the first item that is cut off for a split point (NeedSplit), that would pass
        /// MaxSegmentRouteCount items or MaxSegmentLength, whose path is disabled, whose exit
        /// station another vehicle stands on or holds, whose path another vehicle drives the other
        /// way, whose station an earlier route's sequence lock still holds, or whose swept area
        /// meets another vehicle's area lock. Unless notLock, the stations and areas up to there
        /// are locked for the vehicle. The reason names the cause, the item stopped at and the
        /// last station reachable (the route's end when nothing blocks: NoBlock).
        /// </summary>
        public static IBlockReason LockResPoint(this IRoute route, bool notLock = false, IAgv _agv = null)
        {
            if (route == null || route.Count == 0) return new BlockReason { Suppose = Suppose.None, Ignore = true };
            var agv = route.Agv ?? _agv;
            var reason = new BlockReason { Suppose = Suppose.NoBlock };
            var maxLength = agv != null && agv.MaxSegmentLength > 0 ? GeometryHelper.ToPixelSize(agv.MaxSegmentLength) : -1;
            var maxCount = agv != null && agv.MaxSegmentRouteCount > 0 ? agv.MaxSegmentRouteCount : -1;
            lock (lockRouteSplit)
            {
                var items = route.Routes.Where(x => x != null && !x.Completed).ToList();
                IStation lastCan = items.FirstOrDefault()?.InStation;
                double length = 0;
                int count = 0;
                foreach (var item in items)
                {
                    var station = item.OutStation;
                    var res = station.ResPoint;
                    IAgv other;
                    if (count > 0 && item.NeedSplit)
                        reason.SetSuppose(Suppose.DesiredStationSplitPath);
                    else if (maxCount > 0 && count >= maxCount)
                        reason.SetSuppose(Suppose.ActiveStationSplitPathByMaxCount);
                    else if (maxLength > 0 && count > 0 && length + item.Length > maxLength)
                        reason.SetSuppose(Suppose.ActiveStationSplitPathByMaxLength);
                    else if (!item.Path.RouteEnable || item.Path.Unavailable)
                        reason.SetSuppose(Suppose.RouteTemporaryUnavailable).SetPath(item.Path);
                    else if ((other = station.AgvOns.FirstOrDefault(x => x != null && x != agv) ?? (res.IsLock && res.LockAgv != agv ? res.LockAgv : null)) != null)
                        reason.SetSuppose(Suppose.StationOccupied).SetAgv(other).SetStation(station);
                    else if ((other = item.Path.RouteWiths.Where(x => x?.RouteItem?.Parent?.Agv is IAgv a && a != agv && x.RouteItem.Assigned && !x.RouteItem.Completed && x.RouteItem.InStation == station)
                                 .Select(x => x.RouteItem.Parent.Agv).FirstOrDefault()) != null)
                        reason.SetSuppose(Suppose.RouteBlocked).SetAgv(other).SetPath(item.Path);
                    else if (route.CurSLock != null && res.SLocks.Where(x => x != null && x.Agv != agv && x.LockPriority > route.CurSLock.LockPriority).ToList() is var slocks && slocks.Count > 0)
                        reason.SetSuppose(Suppose.SLockBlocked).SetSLocks(slocks).SetStation(station);
                    else if (Model.Instance.EnableCollisionArea && AreaLockHelper.AreaCollision(route, item, item.InStation, notLock) is var (hit, locks, _, areas) && (hit || !notLock))
                    {
                        if (hit)
                            reason.SetSuppose(Suppose.AreaLocked).SetAreaLocks(locks);
                        else if (areas?.Count > 0)
                        {
                            var alc = new AreaLockCollection(areas, agv, item.InStation.ResPoint) { RouteItem = item, Network = item.Path.Network };
                            Model.Instance.AreaLockCollections.Add(alc);
                            item.ALC.Add(alc);
                        }
                    }
                    if (reason.Suppose != Suppose.NoBlock)
                    {
                        reason.SetRouteItem(item);
                        break;
                    }
                    if (!notLock)
                    {
                        item.InStation.ResPoint.Lock(agv, route.CloneFrom ?? route);
                        res.Lock(agv, route.CloneFrom ?? route);
                    }
                    lastCan = station;
                    length += item.Length;
                    count++;
                }
                reason.SetLastCanRouteStation(lastCan);
            }
            return reason;
        }

        /// <summary>
        /// Acts on a block reason: asks a blocking vehicle that can be pushed to move aside (a
        /// "推挤" letter; its answer resets or raises the weight of the blocked path), and
        /// otherwise raises the weight of the blocked path for the vehicle's next search.
        /// </summary>
        public static void BlockProcess(this IBlockReason reason, IAgv agv)
        {
            if (reason == null || agv == null || reason.Suppose == Suppose.None || reason.Suppose == Suppose.NoBlock) return;
            agv.TempletePathRatioCache ??= new Cache.TempletePathRatioCache(agv);
            var pathDir = reason.RouteItem?.PathDir;
            IAgv blocker = reason.Suppose switch
            {
                Suppose.StationOccupied or Suppose.RouteBlocked or Suppose.KeepDistanceWithTailAgv or Suppose.PocketProtect => reason.Agv,
                Suppose.AreaLocked when reason.AreaLocks?.Count == 1 && reason.AreaLocks[0].IsAgvBound && reason.AreaLocks[0].Agv?.Location?.OnStation != null => reason.AreaLocks[0].Agv,
                _ => null
            };
            if (blocker != null && Model.Instance.EnablePush && blocker.CanBePush)
            {
                var json = new JObject(new JProperty("SrcAgv", agv.Name));
                _ = agv.SendLetterTo(blocker, "推挤", json.ToString(), LetterPriority.Normal, reply =>
                {
                    if (reply.ReplyContent == "我将尝试走开") agv.TempletePathRatioCache.ResetRatio(pathDir);
                    else if (reply.ReplyContent == "无法被推挤") agv.TempletePathRatioCache.IncreaseRatio(agv, pathDir);
                });
            }
            else if (pathDir != null && reason.Suppose is not (Suppose.DesiredStationSplitPath or Suppose.ActiveStationSplitPathByMaxCount or Suppose.ActiveStationSplitPathByMaxLength or Suppose.IgnoreWayBreak))
                agv.TempletePathRatioCache.IncreaseRatio(agv, pathDir, reason.Suppose is Suppose.SLockBlocked or Suppose.VirtualAreaLocked ? 2 : 1);
        }
    }
}
