/*
 * Part of the Agv class that turns the cached full route (CacheRoute) into the segment the vehicle
 * may drive now, and drives the resource points along it. PlanRouteResPoint refreshes the
 * location, registers the route's unfinished items and picks a start station. It then locks
 * resource points through RouteHelper.LockResPoint and may hold off for split or bypass cooldowns.
 * Otherwise it splits a runnable segment and passes it to GenerateNewRoute, which makes it
 * CurRoute, records it, raises events and enters the first item. GetNextRoute works out the next
 * segment without changing state, and ResourcePointProcess moves each resource point through
 * Prepare, Request and Release. The flags Planning, NeedPlan and Waiting are shared state;
 * ChangeRouteFlag and GenerateNewRouteFlag block re-entry.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.LikeRedis;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Documents;
using static BradeZo.Items.Agv;

namespace BradeZo.Items;

public partial class Agv : IAgv
{
    #region 路由规划进入
    /// <summary>
    /// Sets Planning on and NeedPlan off on entry; each exit that gives up without a new route sets
    /// Waiting or NeedPlan again and clears Planning, so the flags show that planning is still
    /// owed.
    /// </summary>
    public void PlanRouteResPoint(IStation curStartStation = null)
    {
        if (ChangeRouteFlag) return;
        if (GenerateNewRouteFlag) return;
        Planning = true;
        NeedPlan = false;
        if (EnablePocketEnterRotateProtect) SafeCalcLockAreas();

        // A locked vehicle or a missing or empty cache route plans nothing; it only flags that a
        // plan is needed.
        if (IsLock || CacheRoute == null || (CacheRoute?.Empty ?? true))
        {
            NeedPlan = true;
            Planning = false;
        }
        else
        {
            // The location type is reset before Refresh so the start-station choice below uses the
            // freshly computed type, not a stale one.
            Location.LocationType = LocationInfo.LocationTypeEnum.Unknown;
            Location.Refresh();
            string prevEndPoint = CacheRoute?.Routes?.LastOrDefault()?.OutStation?.MarkPointValueMirror;
            // FirstEndPoint is filled only while it is still null, so later replans of the same
            // task keep the first value.
            if ((CacheRoute?.Task != null) && (CacheRoute.Task?.FirstEndPoint == null)) CacheRoute.Task.FirstEndPoint = prevEndPoint;
            CacheRoute.Release();

            // Holds the unfinished items of the full route, so that clone items from the split
            // segment can later be matched back with EqualsWithCloneFrom and the originals marked
            // Assigned.
            var routeItemsCache = new List<IRouteItem>();
            CacheRoute.Routes.Foreach(routeItem =>
            {
                if (!routeItem.Completed)
                {
                    RouteWithHelper.RouteWithAdd(routeItem.Path.RouteWiths, routeItem);
                    routeItemsCache.Add(routeItem);
                }
            });

            CacheRoute.Routes.Foreach(r =>
            {
                if (r == null) return;
                r.OutStation.RouteOnEventTrigger(this, CacheRoute);
            });

            CacheRoute.Agv = this;
            RouteHelper.SetResPoint(CacheRoute);

            // An explicit start station wins. Otherwise a mark point gives its related station; on
            // a path, the start is set only when that path is the same instance as the first route
            // item's path, and any other path leaves CurRouteStartStation unchanged.
            if (curStartStation == null)
            {
                if (Location.LocationType == LocationInfo.LocationTypeEnum.OnMarkPoint && Location?.OnMarkPoint?.RelationSta != null) CurRouteStartStation = Location.OnMarkPoint.RelationSta;
                else if (Location.LocationType == LocationInfo.LocationTypeEnum.OnPath && Location?.OnPath != null)
                {
                    var onPath = Location?.OnPath;
                    var firstPath = CacheRoute?.Routes?.FirstOrDefault().Path;
                    if (ReferenceEquals(onPath, firstPath))
                    {
                        CurRouteStartStation = CacheRoute?.Routes?.FirstOrDefault().InStation;
                    }
                }
                else
                {
                    if (LastRouteItem != null) CurRouteStartStation = LastRouteItem?.InStation;
                    else CurRouteStartStation = CacheRoute.Routes?.WhereFirstOrDefault(x => !x.Completed)?.InStation;
                }
            }
            else CurRouteStartStation = curStartStation;

            CurRoute?.Kill(false);
            // The first time the following item needs a split, a timestamp is taken, resource
            // points are checked with true, blocking vehicles are handled, and the vehicle waits.
            if (CurRouteItem?.Next(false, CacheRoute)?.NeedSplit == true && NeedSplitCount == null)
            {
                NeedSplitCount = DateTime.Now;
                NeedPlan = true;
                Waiting = true;
                Planning = false;
                RefreshView();
                var bReason = RouteHelper.LockResPoint(CacheRoute, true, this);
                var blockAgvs = bReason.GetBlockAgvs(this);
                if (blockAgvs?.Count > 0) RouteHelper.BlockProcess(bReason, this);
                return;
            }
            else if (NeedSplitCount != null)
            {
                // Duration makes the gap absolute. For 8 seconds after the timestamp every call
                // keeps waiting: a call 5 s later waits, while one 9 s later clears the timestamp
                // and goes on planning.
                var interval = NeedSplitCount.Value.Subtract(DateTime.Now).Duration().TotalSeconds;
                if (interval < 8)
                {
                    NeedPlan = true;
                    Waiting = true;
                    Planning = false;
                    RefreshView();
                    return;
                }
                else NeedSplitCount = null;
            }

            // For each item of the prepared next-target route, the matching virtual RouteWith is
            // removed from its path before the prepared route and the cache route lock their
            // virtual RouteWiths again.
            if (NextTargetRoutePrepare != null)
            {
                NextTargetRoutePrepare.Routes.Foreach(routeItem =>
                {
                    var with = routeItem.Path.VirtualRouteWiths.Where(x => x?.RouteItem?.EqualsWithCloneFrom(routeItem) == true).FirstOrDefault();
                    routeItem.Path.VirtualRouteWiths.Remove(with);

                    if (Global.Instance.ShowRouteWithTag) routeItem?.Path?.SafeInvalidate();
                });
            }
            NextTargetRoutePrepare?.LockVirtualRouteWith(true);
            CacheRoute.LockVirtualRouteWith(false);
            CacheRoute.LockSLock();
            CacheRoute.LockVirtualAreaLock();
            // A bypass cooldown follows a CaseBypassStation result. Under 5 s it always waits;
            // under 10 s it waits only if a check with true finds blocking vehicles or any vehicle
            // in blockAgvsTmp is waiting. For example, 7 s with no blockers goes on but keeps
            // prevReason, and from 10 s on prevReason is cleared.
            if (prevReason != null)
            {
                var preBlockReason = RouteHelper.LockResPoint(CacheRoute, true, null);
                int interTime = (int)caseBypassStationTime.Subtract(DateTime.Now).Duration().TotalSeconds;
                if (((preBlockReason?.GetBlockAgvs(this)?.Count > 0
                    || (blockAgvsTmp?.Where(x => x.Waiting)?.Any() ?? false)) && interTime < 10)
                    || interTime < 5)
                {
                    NeedPlan = true;
                    Waiting = true;
                    Planning = false;
                    RefreshView();
                    return;
                }
                else if (interTime >= 10) prevReason = null;
            }

            // Unlike the earlier calls that pass true, this call passes false, and its result
            // becomes CurrentBlockReason, which steers the rest of the planning.
            CurrentBlockReason = RouteHelper.LockResPoint(CacheRoute, false, null);
            RouteHelper.BlockProcess(CurrentBlockReason, this);
            View.SafeInvalidate();
            #region 存日志
            if (CurrentBlockReason.Suppose == RouteHelper.Suppose.CaseBypassStation)
            {
                caseBypassStationTime = DateTime.Now;
                prevReason = CurrentBlockReason.Clone();
            }
            // Logging errors are swallowed so that they cannot stop planning.
            if (CurrentBlockReason.Suppose != RouteHelper.Suppose.None)
            {
                try
                {
                    SLogHelper.SLogCreate($"Agv:{Name} {CurrentBlockReason.ToString()}", SLogTypeEnum.Info, SLogSourceEnum.Task);
                }
                catch { }
            }
            #endregion
            if (CurrentBlockReason.Ignore)
            {
                NeedPlan = true;
                Waiting = true;
                Planning = false;
                RefreshView();
            }
            else
            {
                BlockAgvs.Clear();
                CurRouteEndStation = CurrentBlockReason.LastCanRouteStation;
                CurEndRouteItem = CurrentBlockReason.RouteItem;
                // If an occupied resource point blocks the route and the blocking item has already
                // reached its end ratio or is completed, no segment can be split; resource points
                // are advanced for the start station and the vehicle waits.
                if (CurrentBlockReason.Suppose == RouteHelper.Suppose.ByResourcePointOccupy && CurrentBlockReason.RouteItem != null)
                {
                    if (CurrentBlockReason.RouteItem.UseRatio >= CurrentBlockReason.RouteItem.EndRatio || CurrentBlockReason.RouteItem.Completed)
                    {
                        ResourcePointProcess(CurRouteStartStation?.MarkPointValueMirror);
                        NeedPlan = true;
                        Waiting = true;
                        Planning = false;
                        RefreshView();
                        return;
                    }
                }

                IRoute currentRouteTmp = null;
                // Splits either up to the blocking route item or up to the last station that may
                // be routed.
                if (CurrentBlockReason.RouteItem != null) currentRouteTmp = RouteHelper.Split(CacheRoute, CurRouteStartStation, null, CurrentBlockReason.RouteItem);
                else currentRouteTmp = RouteHelper.Split(CacheRoute, CurRouteStartStation, CurRouteEndStation);

                bool forbid = false, prepare = false;
                #region 检查地图上新添加路径是否含有锁定的信号机
                // Any station in the segment whose resource point is locked by another vehicle
                // forbids the whole segment; the cache route is then released and the vehicle
                // waits, with NeedPlan left as it is.
                if (currentRouteTmp != null)
                {
                    foreach (var sta in currentRouteTmp.Stations)
                    {
                        if (sta.ResPoint.IsLock && sta.ResPoint.LockAgv != this)
                        {
                            forbid = true;
                            break;
                        }
                    }
                };
                #endregion
                if (forbid == true)
                {
                    CacheRoute?.Release();
                    Waiting = true;
                    Planning = false;
                    RefreshView();
                }
                else
                {
                    var currentRouteFirst = currentRouteTmp?.Routes?.FirstOrDefault();
                    // Once the first item's used ratio reaches its CanRunRatio, no new route is
                    // started and the else branch below runs instead.
                    if (currentRouteFirst?.CanRunRatio != null && currentRouteFirst.UseRatio >= currentRouteFirst.CanRunRatio) prepare = true;

                    // tcCount counts how often API.On has changed between planning calls.
                    if (API.On != tcOn)
                    {
                        tcOn = API.On;
                        tcCount++;
                    }

                    var blockAgvs = CurrentBlockReason.GetBlockAgvs(this);
                    if (blockAgvs?.Count > 0)
                    {
                        // Each blocking vehicle is stored with its API.On value at this moment;
                        // BlockAgvs was cleared above, so TryAdd only skips a vehicle already
                        // added in this pass.
                        foreach (var blockAgv in blockAgvs) BlockAgvs.TryAdd(blockAgv, blockAgv.API.On);
                    }

                    if (currentRouteTmp != null && currentRouteTmp.Count != 0 && !prepare)
                    {
                        // Starting a segment clears the temporarily forbidden paths, the
                        // renavigation time and the retry counter.
                        TemporaryForbiddenPath.Clear();
                        RenavigateRecordTime = DateTime.Now;
                        retryPlanCount = 0;

                        // Both the segment's item and its original in the full route are marked
                        // Assigned, so the two lists agree.
                        currentRouteTmp.Routes.Foreach(routeItem =>
                        {
                            var routeItemInRawRoute = routeItemsCache.Where(x => x.EqualsWithCloneFrom(routeItem)).FirstOrDefault();
                            routeItem.Assigned = true;
                            routeItemInRawRoute.Assigned = true;
                        });
                        // When the caller gave the start station, notEnter is true, and
                        // GenerateNewRoute does not call EnterNewRouteItem.
                        GenerateNewRoute(currentRouteTmp, curStartStation != null);
                        Planning = false;
                    }
                    else
                    {
                        // With bypass on, all routes are killed only while the bypass station is
                        // absent or unused; marking it Used limits this to once per bypass
                        // station.
                        if (WithBypass && (BypassStation == null || !BypassStation.Used))
                        {
                            KillAllRoute(true);
                            if (BypassStation != null) BypassStation.Used = true;
                        }
                        CurRouteStartStation?.EnterStationEventTrigger(this, null);
                        ResourcePointProcess(CurRouteStartStation?.MarkPointValueMirror);
                        Waiting = true;
                        RefreshView();
                        Planning = false;
                    }
                }
            }
        }
    }
    #endregion

    #region 规划后保存路由/加锁/启动
    /// <summary>
    /// Works out the next segment from CacheRoute without assigning anything. It starts at the
    /// given station, else the last station of CurRoute, else CurRouteEndStation, and returns null
    /// for an empty cache route, an Ignore result or any exception.
    /// </summary>
    public IRoute GetNextRoute(IStation _startSta = null)
    {
        IRoute nextRoute = null;
        if (CacheRoute == null || (CacheRoute?.Empty ?? true)) return nextRoute;
        try
        {
            var bReason = RouteHelper.LockResPoint(CacheRoute, true, null);
            if (bReason.Ignore) return null;
            IRoute tmpNext = null;
            var curSta = _startSta ?? CurRoute?.Stations?.LastOrDefault();
            if (curSta == null) curSta = CurRouteEndStation;
            if (bReason.RouteItem != null) tmpNext = RouteHelper.Split(CacheRoute, curSta, null, bReason.RouteItem);
            else tmpNext = RouteHelper.Split(CacheRoute, curSta, bReason.LastCanRouteStation, null);
            nextRoute = tmpNext;
        }
        catch
        {
            nextRoute = null;
        }
        return nextRoute;
    }
    public IRoute PrepareRoute { get; set; }
    public void SetPrepareRoute(IRoute route) => PrepareRoute = route;

    /// <summary>
    /// The re-entry flag is cleared in finally, so an exception cannot leave it set and block later
    /// calls.
    /// </summary>
    public void GenerateNewRoute(IRoute route, bool notEnter = false)
    {
        if (GenerateNewRouteFlag) return;

        GenerateNewRouteFlag = true;
        try
        {
            Waiting = false;
            SplitRouteFinished = false;
            CurRoute = route;
            if (CurRoute.Task != null)
            {
                CurRoute.Task.StartPointInfo = route?.Routes?.FirstOrDefault()?.InStation?.MarkPointValueMirror;
                CurRoute.Task.EndPointInfo = route?.Routes?.LastOrDefault()?.OutStation?.MarkPointValueMirror;
                CurRoute.Task.CurrentEndPointInfo = $"{CoreHelper.Map("当前目标点")} {CurRoute?.Stations?.LastOrDefault()?.MarkPointValueMirror}";
            }
            Idle = false;
            if (!route.Empty)
            {
                // Stores the route's mark values, joined by commas, with a timestamp under the key
                // "{Name}_RouteRecord".
                string prosHisKeyStr = $"{Name}_RouteRecord", i = ",";
                LHelper.AddStringDateValue<string>(prosHisKeyStr, string.Join(i, route?.Stations?.Select(x => x.MarkPointValueMirror)), Name, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "", "电量", 256);
            }

            SafeRun(() => { GetNewRoutesEvent?.Invoke(this, new GetNewRoutesEventArgs(CurRoute)); });
            // After the event is raised, subscribers whose Target text does not end with "AllData"
            // are counted and added to the "GetNewRoutesEvent" entry of DockingInfoEntity, whose
            // Trigger is then set.
            if (GetNewRoutesEvent?.GetInvocationList()?.Length > 0)
            {
                var removeCount = GetNewRoutesEvent?.GetInvocationList()?.Select(x => x.Target?.ToString())?.ToList()?.Where(x => !x.EndsWith("AllData")).Count();
                if (DockingInfoEntity["GetNewRoutesEvent"] != null)
                {
                    DockingInfoEntity["GetNewRoutesEvent"].Count += removeCount ?? 0;
                    DockingInfoEntity["GetNewRoutesEvent"].Trigger = true;
                }
            }
            if (!notEnter) EnterNewRouteItem();
            StatusCollectionHelper.Active(Status[MasterStatusEnum.Moving]);

            RefreshView();
        }
        finally
        {
            GenerateNewRouteFlag = false;
        }
    }
    #endregion

    #region 信号机逻辑
    /// <summary>
    /// Skips all work with no managers or when the block reason also holds ByUsedPocket. A manager
    /// is used only if its owner and its three stations are set and its index is not -1.
    /// </summary>
    public void ResourcePointProcess(string mark)
    {
        if (ResourceManagers.Count == 0) return;
        if (CurrentBlockReason?.OtherSupposes?.Where(x => x == RouteHelper.Suppose.ByUsedPocket)?.Any() == true) return;
        ResourceManagers.Foreach(manager =>
        {
            if (manager.ResourceOwner == null) return;
            if (manager.PrepareStation == null) return;
            if (manager.RequestStation == null) return;
            if (manager.ReleaseStation == null) return;
            if (manager.ResourcePointIndex == -1) return;
            // Without a mark, the in-station of the current item is used if that item is
            // unfinished, or else the in-station of CurRoute's first item.
            if (mark == null)
            {
                var routeItem = CurRouteItem != null && !(CurRouteItem?.Completed ?? false) ? CurRouteItem : CurRoute.Routes.FirstOrDefault();
                if (routeItem != null) mark = routeItem.InStation.MarkPointValueMirror;
            }
            if (mark == null) return;
            ResourcePoint rp = manager.ResourceOwner.ResourcePoints[manager.ResourcePointIndex];

            // Manager stations use their last position in the cache route. The current station
            // uses its first position, or its last when the matching current item in the cache
            // route is completed, so a station visited twice is placed correctly.
            int prepareIndex = CacheRoute.Stations.LastIndexOf(manager.PrepareStation);
            int requestIndex = CacheRoute.Stations.LastIndexOf(manager.RequestStation);
            int releaseIndex = CacheRoute.Stations.LastIndexOf(manager.ReleaseStation);

            int currentIndex = CacheRoute.Stations.IndexOf(Global.Instance.GetStation(mark));
            if (CacheRoute?.Routes?.Where(x => x != null ? x.EqualsWithCloneFrom(CurRouteItem) : false).Any() == true
                && CacheRoute?.Routes?.Where(x => x != null ? x.EqualsWithCloneFrom(CurRouteItem) : false)?.FirstOrDefault()?.Completed == true)
            {
                currentIndex = CacheRoute.Stations.LastIndexOf(Global.Instance.GetStation(mark));
            }
            if (currentIndex == -1) return;

            // The ranges are half-open. With prepare at 2, request at 5 and release at 8, index 3
            // calls Prepare, 6 calls Request and 9 calls Release; a request index of -1 makes the
            // Prepare test fail.
            if (prepareIndex != -1 && currentIndex >= prepareIndex && currentIndex < requestIndex) rp.Prepare(this, manager.ResourceOwner);
            if (requestIndex != -1 && currentIndex >= requestIndex && currentIndex < releaseIndex) rp.Request(this, manager.ResourceOwner);
            if (releaseIndex != -1 && currentIndex >= releaseIndex) rp.Release(this, manager.ResourceOwner);
        });
    }

    public void EnterNewRouteItemTrigger(IRouteItem routeItem)
    {
        SafeRun(() => { EnterNewRouteEvent?.Invoke(this, new EnterNewRouteEventArgs(null, routeItem)); });
    }

    /// <summary>
    /// Passes the current route and the result of RouteHelper.Next for CurRouteItem, or null when
    /// there is no cache route; the event is raised inside SafeRun.
    /// </summary>
    public void RouteFinishedEventTrigger()
    {
        SafeRun(() =>
        {
            RouteFinishedEvent?.Invoke(this, new RouteFinishedEventArgs(true, CurRoute, CacheRoute == null ? null : RouteHelper.Next(CacheRoute, CurRouteItem)));
        });
    }
    #endregion
}
