using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using BradeZo.Items;
using BradeZo.Modules.Algorithm;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using BradeZo.Model.TaskInfo;

namespace BradeZo.Model.Navigation
{
    public static partial class RouteHelper
    {
        /// <summary>
        /// What LockResPoint hands to CanSegmentSend for one route: the vehicle and route, the
        /// reasons it fills, and the totals and marks that carry from one segment to the next.
        /// </summary>
        private class SegmentSendState
        {
            public IAgv agv;
            public IRoute route;
            public BlockReason reason, reasonPocket, reasonResourcePoint;
            public bool first = true, notLock;
            public double currentRouteLength, maxRouteLength;
            public int currentRouteCount, maxRouteCount;
            public IRouteItem flowControlRouteItem;
            public List<SDrawing.Stick> sticks;
        }

        /// <summary>
        /// Checks one route segment before it is sent. Every stop goes through sth.reason, which
        /// records the Suppose, the blocking station, vehicle or area and the LastCanRouteStation,
        /// and returns its Result(). Passing every check returns false, as a completed segment
        /// does. Two shortcuts return true before most checks. The first flag, the length and count
        /// totals and flowControlRouteItem on sth change with each call, so results depend on the
        /// order in which segments are checked.
        /// </summary>
        private static bool CanSegmentSend(IRouteItem routeItem, SegmentSendState sth, int minIdxSLock, int minIdx, IStation manualTrfficSta,
            List<(List<IAreaLockCollection> collection, int index)> allOtherCollisionAL, IAgv otherVALAgv)
        {
            // The locks this vehicle already holds at the segment's in (prev) or out (next)
            // station; the second pair are its extension-bound locks there.
            bool IsPrevHasCommon(IAreaLockCollection x) => x != null && x.Agv == sth.agv && x.ResPoint == routeItem.InStation.ResPoint && !x.IsExtensionPBSBound;
            bool IsPrevHasCommon2(IAreaLockCollection x) => x != null && x.Agv == sth.agv && x.ResPoint == routeItem.InStation.ResPoint && x.IsExtensionPBSBound;
            bool IsNextHasCommon(IAreaLockCollection x) => x != null && x.Agv == sth.agv && x.ResPoint == routeItem.OutStation.ResPoint && !x.IsExtensionPBSBound;
            bool IsNextHasCommon2(IAreaLockCollection x) => x != null && x.Agv == sth.agv && x.ResPoint == routeItem.OutStation.ResPoint && x.IsExtensionPBSBound;

            if (routeItem.Completed) return false;
            // A virtual path is never sent. Its InStation is reported as the last station that can
            // be reached.
            if (routeItem.Path.IsVirtual) return sth.reason.SetSuppose(Suppose.ByVirtualPath)
                .SetPath(routeItem?.Path)
                .SetRouteItem(routeItem).SetLastCanRouteStation(routeItem.InStation)
                .Result();
            var InStation = routeItem.InStation;
            var OutStation = routeItem.OutStation;

            // not built: written against ControlArea.RoadRule/EnumRoadRule and IVirtualRouteWith.RoutingMode that exist nowhere (README)
#if UNBUILT_MODEL
            if (routeItem.OutStation.ControlAreas?.Count > 0)
            {
                // The same lock guards the EnterWait check further down, so HitAgvs and Cache are
                // read and changed under one lock.
                lock (_lockControlArea)
                {
                    if (Global.Instance.EnableFlowControl)
                    {
                        // Only the first qualifying segment is recorded. Once flowControlRouteItem
                        // is set, this block is skipped.
                        if (sth.flowControlRouteItem == null)//在流控路径字段中并没有记录当前小车动态路径
                        {
                            if (sth.agv.Tasks.FirstOrDefault()?.TaskInfo != "推挤任务" &&
                                !sth.agv.WithBypass)//推挤任务和被推的小车不参与流控
                            {
                                // The area comes from the route's last segment, the destination,
                                // not from this segment. The condition below also requires this
                                // segment's OutStation to belong to it.
                                var controlArea = sth.route.Routes.LastOrDefault().OutStation.ControlAreas.FirstOrDefault(t => t.RoadRule == EnumRoadRule.接管路径);
                                if (controlArea != null && !controlArea.HitAgvs.Contains(sth.agv) &&
                                    routeItem?.OutStation?.ControlAreas.Contains(controlArea) ==
                                    true) //当前小车不在流控区域里面，但是将要进入流控区域
                                {
                                    var end = routeItem;
                                    var state = false;
                                    var nextRouteItem = end;
                                    // Walks from this segment to the end of the route without
                                    // stopping early. One flow-control virtual route anywhere in
                                    // the remaining route is enough.
                                    while (nextRouteItem != null)
                                    {
                                        var path = nextRouteItem.Path;
                                        //检查路线是否出现虚拟路经
                                        List<IVirtualRouteWith> Switchs =
                                            path.VirtualRouteWiths.Where(t => t.RoutingMode == RoutingMode.流控).ToList();
                                        if (Switchs.Count > 0)
                                            state = true;
                                        nextRouteItem = Next(nextRouteItem);
                                    }

                                    if (state)
                                    {
                                        sth.flowControlRouteItem = routeItem;
                                    }
                                }
                            }
                        }
                    }

                    // Only the first takeover area on the OutStation is tested. The vehicle may
                    // not enter it until it is listed in HitAgvs.
                    var takeoverArea = routeItem.OutStation.ControlAreas.FirstOrDefault(t => t.RoadRule == EnumRoadRule.接管路径);
                    if (takeoverArea != null)
                    {
                        if (!takeoverArea.HitAgvs.Contains(sth.agv))
                        {
                            return sth.reason.SetSuppose(Suppose.ByControlArea)
                                .SetPath(routeItem?.Path)
                                .SetControlArea(takeoverArea)
                                .SetRouteItem(routeItem)
                                .SetLastCanRouteStation(routeItem.InStation).Result();
                        }
                    }
                    else
                    {
                        var controlAreas = routeItem.OutStation.ControlAreas
                            .Where(t => t.RoadRule == EnumRoadRule.接管路径).ToList();
                        foreach (var controlArea in controlAreas)
                        {
                            if (!controlArea.Cache.Contains(sth.agv))
                                controlArea.Cache.Add(sth.agv);
                        }
                    }
                        
                }
            }
#endif

            
            if (Global.Instance.EnablePocketLine)
            {
                // Returns true at once and skips every later check for this segment.
                if (InStation == sth.reasonPocket?.LastCanRouteStation)//当新的反馈站点不能发送路段任务时，不进行重调度
                    return true;
            }

            // Compares by Mark, not by reference, so any item with the same in and out marks as
            // the recorded resource-point stop takes this shortcut.
            if (InStation.Mark == sth.reasonResourcePoint?.RouteItem?.InMark
                && OutStation.Mark == sth.reasonResourcePoint?.RouteItem?.OutMark) //解决rou问题
                return true;

            if (InStation == manualTrfficSta)
                return sth.reason.SetSuppose(Suppose.ManualTraffic)
                    .SetStation(InStation)
                    .SetRouteItem(routeItem).SetLastCanRouteStation(InStation)
                    .Result();

            // Reports the InStation of the previous segment, one step further back than most
            // stops. It is null when this is the first segment.
            if (routeItem?.Path.Unavailable ?? false)
                return sth.reason.SetSuppose(Suppose.PathUnavailable)
                    .SetPath(routeItem?.Path)
                    .SetRouteItem(routeItem)
                    .SetLastCanRouteStation(Prev(routeItem)?.InStation)
                    .Result();

            // not built: reads a Show member that ICargoArea does not declare (README)
#if UNBUILT_MODEL
            var haveCargo = sth.agv != null && ((sth.agv.CargoAreas?.Count ?? 0) > 0) &&
                            (sth.agv.CargoAreas?.Where(t => t.Show).Any() ?? false);
#endif
            // The vehicle carries cargo.
            var haveCargo = sth.agv != null && !sth.agv.CargoAreas.IsEmpty();

            // Cleared before the checks run. Even if this block stops, InStation is only checked
            // for the first segment examined. Later segments are checked at their OutStation only.
            if (sth.first)
            {
                sth.first = false;
                if (Global.Instance.EnableResPoint)
                {
                    bool notinterface = false;
                    IRoute sthroute = null;
                    // not built: reads a Show member that IStation does not declare (Station.ElevatorInterface, also called here, exists; README)
#if UNBUILT_MODEL
                    if ((InStation as Station).ElevatorStas?.Count > 0)
                    {
                        var ResPoints = (InStation as Station).ElevatorStas.Where(t => t.Show).Select(t => t.ResPoint).ToList();

                        // Only the first distinct LockAgv is compared with this vehicle. Any other
                        // vehicle there sets notinterface.
                        var LockAgv = ResPoints.Select(t => t.LockAgv).Distinct().ToList();
                        sthroute = ResPoints.Select(t => t.LockRoute).Distinct().FirstOrDefault();
                        if (ResPoints.Count > 0)
                        {
                            if (LockAgv.FirstOrDefault() != sth.agv)
                                notinterface = true;
                        }


                        // With no shown elevator station, the enter-floor station is checked, and
                        // OutStation must be on the vehicle's network. Otherwise the exit-floor
                        // station is checked.
                        if (!notinterface) 
                        {
                            if (!(InStation as Station).ElevatorStas.Any(t => t.Show))
                            {
                                var enterSta = GetElevatorEnterFloorSta(sth.route, InStation);
                                if (!(enterSta as Station).ElevatorInterface(sth.route))
                                    notinterface = true;
                                if (OutStation.Network != sth.agv.Network)
                                    notinterface = true;
                            }
                            else
                            {
                                var exitSta = GetElevatorExitFloorSta(sth.route, InStation);
                                if (!(exitSta as Station).ElevatorInterface(sth.route))
                                    notinterface = true;
                            }
                        }
                    }
#endif

                    // `|` evaluates both sides. The block is entered when the point is locked or
                    // the elevator check failed.
                    if (InStation.ResPoint.IsLock | notinterface)
                    {
                        // A lock held by this vehicle passes, unless the elevator check failed.
                        if (InStation.ResPoint.LockAgv != sth.agv || notinterface)//资源点被其他小车锁定或者出电梯维护
                        {
                            if (InStation.ResPoint.LockRoute == null)
                            {
                                // A locker that is idle with no cached route is reported as ByAgv.
                                // Any other locker is reported as ByResPointOccupy.
                                if ((InStation.ResPoint.LockAgv?.CacheRoute == null || InStation.ResPoint.LockAgv?.CacheRoute?.Empty == true) && InStation.ResPoint.LockAgv?.Idle == true)

                                {
                                    return sth.reason.SetSuppose(Suppose.ByAgv)
                                        .SetAgv(InStation.ResPoint.LockAgv)
                                        .SetStation(InStation)
                                        .SetRouteItem(routeItem)
                                        .SetLastCanRouteStation(Prev(routeItem)?.InStation)
                                        .Result();
                                }
                                
                                return sth.reason.SetSuppose(Suppose.ByResPointOccupy)
                                    .SetAgv(InStation.ResPoint.LockAgv)
                                    .SetStation(InStation)
                                    .SetRouteItem(routeItem)
                                    .SetLastCanRouteStation(Prev(routeItem)?.InStation)
                                    .Result();
                            }

                            // When the lock route matches this route through EqualsWithCloneFrom,
                            // the segment passes, even if notinterface is set.
                            if (InStation.ResPoint.LockRoute?.EqualsWithCloneFrom(sth.route) == false)
                            {
                                return sth.reason.SetSuppose(Suppose.ByResPointOccupy).SetAgv(InStation.ResPoint.LockAgv)
                                    .SetStation(InStation)
                                    .SetRouteItem(routeItem)
                                    .SetLastCanRouteStation(Prev(routeItem)?.InStation)
                                    .Result();
                            }
                        }
                    }

                    // The InStation lock is taken before the S-lock, cargo and blocking-vehicle
                    // checks. Nothing in this method releases it when one of them stops. With
                    // notLock set, no lock is taken.
                    if (!sth.notLock)
                    {
                        InStation.ResPoint.Lock(sth.agv, sth.route);
                    }

                    if (!Global.Instance.EnableCollisionArea)
                    {
                        // minIdxSLock is int.MaxValue when unset. Example: with minIdxSLock 3,
                        // items at index 3 and later stop and index 2 passes. An item not found in
                        // Routes gives -1 and passes.
                        if (minIdxSLock != int.MaxValue && minIdxSLock < sth.route.Routes.Count)
                        {
                            if (!(minIdxSLock > sth.route.Routes.IndexOf(routeItem)))
                                return sth.reason.SetSuppose(Suppose.BySLock).SetStation(OutStation).SetRouteItem(routeItem).SetLastCanRouteStation(routeItem.InStation).Result();
                        }

                        if (sth.agv.EnableShuttleCarMode)
                        {
                            // A vehicle carrying a shown cargo area may not enter a station that
                            // shows one.
                            // not built: reads a Show member that ICargoArea does not declare (README)
#if UNBUILT_MODEL
                            if (haveCargo &&
                                (InStation.CargoAreas?.Where(t => t.Show).Any() ?? false))
#endif
                            // ... a station that holds cargo.
                            if (haveCargo && !InStation.CargoAreas.IsEmpty())
                            {
                                return sth.reason.SetSuppose(Suppose.ByResourcePointOccupy).SetRouteItem(routeItem)
                                    .SetLastCanRouteStation(routeItem.InStation)
                                    .Result();
                            }
                        }
                    }

                    if (HaveOtherAgv(InStation, sth.agv))
                    {
                        var agv = GetBlockAgv(InStation, sth.agv);
                        if (agv.Waiting) //阻挡小车是待命小车
                            return sth.reason.SetSuppose(Suppose.ByBlockAgv).SetAgv(agv).SetStation(InStation).SetRouteItem(routeItem)
                                .SetLastCanRouteStation(Prev(routeItem)?.InStation)
                                .Result();
                        return sth.reason.SetSuppose(Suppose.ByAgv).SetAgv(agv).SetStation(InStation).SetRouteItem(routeItem).SetLastCanRouteStation(Prev(routeItem)?.InStation).Result();
                    }
                }
            }

            // EnterWait never holds back the first segment of the route. A later segment that
            // crosses from outside the area into it waits until the previous segment has
            // completed.
            if (routeItem != sth.route.Routes.FirstOrDefault())
            {
                if (routeItem.OutStation.ControlAreas?.Count > 0)
                {
                    lock (_lockControlArea)
                    {
                        foreach (var controlArea in routeItem.OutStation.ControlAreas)
                        {
                            if (controlArea.EnterWait) //路段任务进入控制区进入等待
                            {
                                if (!controlArea.HitItems.Contains(routeItem.InStation) && controlArea.HitItems.Contains(routeItem.OutStation))
                                {
                                    if (Prev(routeItem) != null && !Prev(routeItem).Completed)
                                        return sth.reason.SetSuppose(Suppose.ByControlArea).SetRouteItem(routeItem).SetControlArea(controlArea).SetStation(routeItem.InStation)
                                            .SetLastCanRouteStation(routeItem.InStation)
                                            .Result();
                                }
                            }
                        }
                    }
                    
                }
            }

            // From here InStation counts as reachable. It moves to OutStation only after every
            // OutStation check has passed.
            sth.reason.SetLastCanRouteStation(routeItem.InStation);
            
            if (Global.Instance.EnableResPoint)
            {
                bool notinterface = false;
                IRoute sthroute = null;
                // not built: reads a Show member that IStation does not declare (Station.ElevatorInterface, also called here, exists; README)
#if UNBUILT_MODEL
                if ((OutStation as Station).ElevatorStas?.Count > 0)
                {
                    var ResPoints = (OutStation as Station).ElevatorStas.Where(t => t.Show).Select(t => t.ResPoint).ToList();

                    var LockAgv = ResPoints.Select(t => t.LockAgv).Distinct().ToList();
                    sthroute = ResPoints.Select(t => t.LockRoute).Distinct().FirstOrDefault();
                    if (ResPoints.Count > 0)
                    {
                        if (LockAgv.FirstOrDefault() != sth.agv)
                            notinterface = true;
                    }
                    

                    if (!notinterface) 
                    {
                        // Any exception is swallowed. notinterface keeps whatever value it had
                        // before the throw.
                        try
                        {
                            if (!(OutStation as Station).ElevatorStas.Any(t => t.Show))
                            {
                                var enterSta = GetElevatorEnterFloorSta(sth.route, OutStation);
                                if (!(enterSta as Station).ElevatorInterface(sth.route))
                                    notinterface = true;
                                if (OutStation.Network != sth.agv.Network)
                                    notinterface = true;
                            }
                            else
                            {
                                var exitSta = GetElevatorExitFloorSta(sth.route, OutStation);
                                if (!(exitSta as Station).ElevatorInterface(sth.route))
                                    notinterface = true;
                            }
                        }
                        catch
                        {

                        }
                    }
                }
#endif

                // Same rules as the InStation check. Stops here report this segment's InStation,
                // because the vehicle can still get that far.
                if (OutStation.ResPoint.IsLock | notinterface)
                {
                    if (OutStation.ResPoint.LockAgv != sth.agv || notinterface)//资源点被其他小车锁定
                    {
                        if (OutStation.ResPoint.LockRoute == null)
                        {
                            if ((OutStation.ResPoint.LockAgv?.CacheRoute == null || OutStation.ResPoint.LockAgv?.CacheRoute?.Empty == true) && OutStation.ResPoint.LockAgv?.Idle == true)
                                return sth.reason.SetSuppose(Suppose.ByAgv).SetAgv(OutStation.ResPoint.LockAgv)
                                    .SetStation(OutStation)
                                    .SetRouteItem(routeItem)
                                    .SetLastCanRouteStation(routeItem.InStation)
                                    .Result();
                            return sth.reason.SetSuppose(Suppose.ByResPointOccupy).SetAgv(OutStation.ResPoint.LockAgv)
                                .SetStation(OutStation)
                                .SetRouteItem(routeItem)
                                .SetLastCanRouteStation(routeItem.InStation)
                                .Result();
                        }

                        if (OutStation.ResPoint.LockRoute?.EqualsWithCloneFrom(sth.route) == false)
                        {
                            return sth.reason.SetSuppose(Suppose.ByResPointOccupy).SetAgv(OutStation.ResPoint.LockAgv)
                                .SetStation(OutStation)
                                .SetRouteItem(routeItem)
                                .SetLastCanRouteStation(routeItem.InStation)
                                .Result();

                        }


                    }
                }

                if (HaveOtherAgv(OutStation, sth.agv))
                {
                    var agv = GetBlockAgv(OutStation, sth.agv);
                    if (agv.Waiting) //阻挡小车是待命小车
                        return sth.reason.SetSuppose(Suppose.ByBlockAgv).SetAgv(agv).SetStation(OutStation)
                            .SetRouteItem(routeItem)
                            .SetLastCanRouteStation(routeItem.InStation)
                            .Result();
                    return sth.reason.SetSuppose(Suppose.ByAgv).SetAgv(agv).SetStation(OutStation).SetRouteItem(routeItem)
                        .SetLastCanRouteStation(routeItem.InStation)
                        .Result();
                }

                if (routeItem.Parent?.Agv?.StepNavigation ?? false)
                {
                    // In step navigation, a rotating segment that is not first in the route is
                    // sent only after the previous one has completed.
                    if (((routeItem.Decision?.NeedRotate ?? false) && sth.route.Routes.IndexOf(routeItem) != 0))//先调度路段任务，任务完成回馈后在调度
                    {
                        if (Prev(routeItem) != null && !Prev(routeItem).Completed)
                            return sth.reason.SetSuppose(Suppose.ByCheckPoint).SetRouteItem(routeItem).SetStation(routeItem.InStation)
                                .SetLastCanRouteStation(routeItem.InStation)
                                .Result();
                    }

                    if (Prev(routeItem) != null)
                    {
                        var prevRouteItem = Prev(routeItem);
                        if (prevRouteItem.Decision.WorkAngle != null && routeItem.Decision.WorkAngle != null)
                        {
                            var prevAngle = (double)prevRouteItem.Decision.WorkAngle;
                            var curAngle = (double)routeItem.Decision.WorkAngle;
                            var digOverAngle = Math.Abs(GeometryHelper.StdDiff2Angle(prevAngle, curAngle).Item2);

                            // The comparison is >=. With MaxTurnAngle 90, a difference of exactly
                            // 90 already waits for the previous segment.
                            if (digOverAngle >= sth.agv.MaxTurnAngle) //先调度路段任务，任务完成回馈后在调度
                            {
                                if (!prevRouteItem.Completed)
                                    return sth.reason.SetSuppose(Suppose.ByCheckPoint).SetRouteItem(routeItem).SetStation(routeItem.InStation)
                                        .SetLastCanRouteStation(routeItem.InStation)
                                        .Result();
                            }
                        }
                    }
                }

                if (Global.Instance.EnableCollisionArea)
                {
                    var otherAreaLockCollisionSegment = new HashSet<ValueTuple<int, int>>();
                    // AreaCollision fills otherAreaLockCollisionSegment. That set then becomes the
                    // extension collection below.
                    var result = AreaLockHelper.AreaCollision(sth.route, routeItem, routeItem.InStation, sth.sticks, sth.notLock, otherAreaLockCollisionSegment);
                    if (result.has) //有其他小车区域锁定该路径
                        return sth.reason.SetSuppose(Suppose.ByAreaLock).SetAreaLocks(result.belocks).
                        SetStation(routeItem.InStation).
                           SetRouteItem(routeItem).
                           SetLastCanRouteStation(routeItem.InStation).Result();


                    if (result.bound != null)
                    {
                        if (minIdx != int.MaxValue && minIdx < sth.route.Routes.Count)
                        {
                            if (!(minIdx > sth.route.Routes.IndexOf(routeItem)))
                            {
                                bool find = false;
                                // Exempts the part of an out-and-back around the bypass station.
                                // Example: the bypass station at Stations index 2 with Stations[1]
                                // == Stations[3] exempts items at Routes index 1 or less.
                                if (sth.agv.BypassStation != null)
                                {
                                    int index = sth.route.Stations.IndexOf(sth.agv.BypassStation.Station);
                                    if (index != -1 && index - 1 >= 0 && index + 1 < sth.route.Stations.Count)
                                    {
                                        var front = sth.route.Stations[index - 1];
                                        var after = sth.route.Stations[index + 1];
                                        if (front == after)
                                        {
                                            int idxRouteItem = sth.route.Routes.IndexOf(routeItem);
                                            if (!(idxRouteItem > index - 1))
                                                find = true;
                                        }
                                    }
                                }

                                if (!find)
                                {
                                    // Reports the other collision with the smallest index.
                                    var max = allOtherCollisionAL.OrderBy(t => t.index).FirstOrDefault();
                                    return sth.reason.SetSuppose(Suppose.ByVirtualAreaLock).SetAgv(otherVALAgv)
                                        .SetAreaLocks(max.collection?.ToList())
                                        .SetStation(routeItem.InStation)
                                        .SetRouteItem(routeItem)
                                        .SetLastCanRouteStation(routeItem.InStation)
                                        .Result();
                                }

                                
                            }
                        }

                        

                        
                        if (!sth.notLock)
                        {
                            // The matching list is taken before the new collection is added.
                            // RemoveRange therefore drops only older collections and never the one
                            // just added.
                            var collection = AreaLockCollections.Where(IsPrevHasCommon).ToList();
                            AreaLockCollection areaLockCollection = new AreaLockCollection(result.Item4, sth.agv,
                               routeItem.InStation.ResPoint)
                            { RouteItem = routeItem, Network = routeItem?.Path.Model.Network};
                            AreaLockCollections.Add(areaLockCollection);
                            routeItem.ALC.Add(areaLockCollection);
                            AreaLockCollections.RemoveRange(collection);


                            // collection2 is taken after the first add; IsPrevHasCommon2 matches
                            // extension-bound locks only, so the collection added above stays.
                            var collection2 = AreaLockCollections.Where(IsPrevHasCommon2).ToList();
                            areaLockCollection = new AreaLockCollection(otherAreaLockCollisionSegment, sth.agv,
                                routeItem.InStation.ResPoint)
                            { RouteItem = routeItem, Network = routeItem?.Path.Model.Network, IsExtensionPBSBound = true };
                            AreaLockCollections.Add(areaLockCollection);
                            routeItem.ALC.Add(areaLockCollection);
                            AreaLockCollections.RemoveRange(collection2);
                        }
                    }

                    // A fresh set, so the OutStation collection does not carry the segments
                    // gathered for InStation.
                    otherAreaLockCollisionSegment = new HashSet<ValueTuple<int, int>>();
                    result = AreaLockHelper.AreaCollision(sth.route, routeItem, routeItem.OutStation, sth.sticks, sth.notLock, otherAreaLockCollisionSegment);
                    if (result.has) //有其他小车区域锁定该路径
                        return sth.reason.SetSuppose(Suppose.ByAreaLock).SetAreaLocks(result.belocks).SetStation(routeItem.OutStation).
                   SetRouteItem(routeItem).
                   SetLastCanRouteStation(routeItem.InStation).Result();

                    
                    // The OutStation side records area locks without the minIdx or virtual-lock
                    // stop.
                    if (result.bound != null)
                    {
                        if (!sth.notLock)
                        {
                            var collection = AreaLockCollections.Where(IsNextHasCommon).ToList();
                            AreaLockCollection areaLockCollection = new AreaLockCollection(result.Item4,
                                sth.agv, routeItem.OutStation.ResPoint)
                            { RouteItem = routeItem, Network = routeItem?.Path.Model.Network };
                            AreaLockCollections.Add(areaLockCollection);
                            routeItem.ALC.Add(areaLockCollection);
                            AreaLockCollections.RemoveRange(collection);

                            var collection2 = AreaLockCollections.Where(IsNextHasCommon2).ToList();
                            areaLockCollection = new AreaLockCollection(otherAreaLockCollisionSegment, sth.agv, routeItem.OutStation.ResPoint)
                            { RouteItem = routeItem, Network = routeItem?.Path.Model.Network, IsExtensionPBSBound = true };
                            AreaLockCollections.Add(areaLockCollection);
                            routeItem.ALC.Add(areaLockCollection);
                            AreaLockCollections.RemoveRange(collection2);
                        }
                    }
                }
                else
                {
                    if (minIdxSLock != int.MaxValue && minIdxSLock < sth.route.Routes.Count)
                    {
                        if (!(minIdxSLock > sth.route.Routes.IndexOf(routeItem)))
                        { 
                            return sth.reason.SetSuppose(Suppose.BySLock).SetStation(OutStation).SetRouteItem(routeItem).SetLastCanRouteStation(routeItem.InStation).Result();
                        }
                    }

                    if (sth.agv.EnableShuttleCarMode)
                    {
                        // not built: reads a Show member that ICargoArea does not declare (README)
#if UNBUILT_MODEL
                        if (haveCargo &&
                            (OutStation.CargoAreas?.Where(t => t.Show).Any() ?? false))
#endif
                        if (haveCargo && !OutStation.CargoAreas.IsEmpty())
                        {
                            return sth.reason.SetSuppose(Suppose.ByResourcePointOccupy).SetRouteItem(routeItem)
                                .SetLastCanRouteStation(routeItem.InStation)
                                .Result();
                        }
                    }
                }

                if (!sth.notLock)
                {
                    // Unlike InStation, OutStation is locked only after all of its checks have
                    // passed.
                    OutStation.ResPoint.Lock(sth.agv, sth.route);
                }
            }
            
            

            if (Next(routeItem) != null)
            {
                // The next segment runs the same path back. Sending stops at OutStation, which
                // stays locked and counts as reachable.
                if (Next(routeItem).Path == routeItem.Path)
                    return sth.reason.SetSuppose(Suppose.CaseBypassStation).SetStation(OutStation).SetRouteItem(Next(routeItem)).SetLastCanRouteStation(OutStation).Result();
            }
            if (OutStation == sth.agv?.BypassStation?.Station)
                return sth.reason.SetSuppose(Suppose.CaseBypassStation).SetStation(OutStation).SetRouteItem(Next(routeItem)).SetLastCanRouteStation(OutStation).Result();



            if (routeItem.NeedSplit)
            {
                var prevRouteItem = Prev(routeItem);

                if (prevRouteItem != null && !prevRouteItem.Completed)
                    return sth.reason.SetSuppose(Suppose.ByCheckPoint).SetRouteItem(routeItem).SetStation(routeItem.InStation)
                        .SetLastCanRouteStation(routeItem.InStation).Result();
            }

            // Reports the next segment and OutStation, not this segment.
            if (routeItem.OutStation.NeedAck) //单电梯使用
            {
                if (Prev(routeItem) != null && !Prev(routeItem).Completed)
                    //有路由项但是未完成
                    return sth.reason.SetSuppose(Suppose.ByCheckPoint).SetRouteItem(Next(routeItem)).SetStation(routeItem.OutStation)
                        .SetLastCanRouteStation(routeItem.OutStation)
                        .Result();
            }

            sth.reason.SetLastCanRouteStation(routeItem.OutStation);

            if (routeItem.Path != null)
            {
                sth.currentRouteLength += routeItem.Path.PathLength;
                // The counter rises before the check, so the first counted segment never stops. A
                // stop reports the next segment, so this one is still sent. Example: with
                // maxRouteCount 3, the third segment reaches 3 and three segments go. With
                // maxRouteLength 10 and lengths of 4, the total reaches 12 on the third. A value
                // of 0 or less turns off that limit. A segment with no path adds to neither total.
                if (++sth.currentRouteCount > 1)
                {
                    var nextroute = Next(routeItem);
                    // The last segment of the route never stops on these limits.
                    if (nextroute != null)
                    {
                        if (sth.maxRouteLength > 0 &&
                            sth.currentRouteLength >= sth.maxRouteLength)
                        {
                            return sth.reason.SetSuppose(Suppose.ByMaxSegmentLength).SetRouteItem(nextroute).SetStation(nextroute.InStation)
                                .SetLastCanRouteStation(nextroute.InStation)
                                .Result();
                        }

                        if (sth.maxRouteCount > 0 && sth.currentRouteCount >= sth.maxRouteCount)
                        {
                            return sth.reason.SetSuppose(Suppose.ByMaxSegmentRouteCount).SetRouteItem(nextroute).SetStation(nextroute.InStation)
                                .SetLastCanRouteStation(nextroute.InStation)
                                .Result();
                        }
                    }
                }
            }
            
            
            return false;
        }
    }
}
