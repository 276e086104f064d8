using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Policy;
using System.Text;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System.Windows;
using System.Security.AccessControl;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Reflection;
using System.Windows.Media.Animation;
using BradeZo.Viewer;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Diagnostics;
using System.Security.Permissions;
using System.Windows.Controls;
using System.Threading;
using System.Numerics;

namespace BradeZo.Model.Navigation
{
    public static partial class RouteHelper
    {
        /// <summary>
        /// Returns why the route cannot be reserved further, combining resource-point, pocket,
        /// collision-area, rotation-protection and flow-control checks. Suppose.None means nothing
        /// blocks. notLock skips pocket locking and rotation protection.
        /// </summary>
        public static IBlockReason LockResPoint(this IRoute route, bool notLock = false, IAgv _agv = null)
        {
            // A null or empty route yields an ignorable reason rather than a block.
            if (route == null || route.Count == 0) return new BlockReason() { Ignore = true };

            var reason = new BlockReason();
            var reasonResourcePoint = new BlockReason();
            var reasonPocket = new BlockReason();

            var first = true;
            var agv = route.Agv;
            // The passed vehicle is used only when the route has none.
            if (agv == null && _agv != null)
            {
                agv = _agv;
            }

            var currentRouteLength = 0.0;
            var currentRouteCount = 0;
            var maxRouteLength = agv == null ? -1 : API.ToPixelSize(agv.MaxSegmentLength);
            var maxRouteCount = agv == null ? -1 : agv.MaxSegmentRouteCount;

            var sticks = SDrawing.CloneSticks(agv);

            IRouteItem? flowControlRouteItem = null;

            // The same lock is taken by SetResPoint and LockVirtualAreaLock, so resource
            // registration and virtual locks do not change while reasons are computed.
            lock (lockRouteSplitLock)
            {
                ResourcePointDetect(route, reasonResourcePoint);

                if (Global.Instance.EnablePocketLine && !notLock)
                {
                    var inPocket = false;

                    // The vehicle counts as in a pocket when its mark point's station belongs to a
                    // pocket line that is not a passage way.
                    if (agv.Location?.OnMarkPoint?.RelationSta?.BelongPocketLines.Where(x => !(x is IPassageWays))?.Count() > 0)
                    {
                        inPocket = true;
                    }

                    route.Routes.Foreach(routeItem =>
                    {
                        // not built: written against IRouteItem.ForwardLockingState/EForwardLockingState and PocketHelper that exist nowhere (README)
#if UNBUILT_MODEL
                        // Outside a pocket, items in the InPocketLock state are passed over.
                        if (!inPocket && routeItem.ForwardLockingState == EForwardLockingState.InPocketLock)
                            return false;

                        if (routeItem.Completed)
                            return false;

                        reasonPocket.SetSuppose(PocketHelper.LockPocket(route, routeItem))
                            .SetRouteItem(routeItem);

                        // True is returned at the first item LockPocket reports as blocked, which
                        // ends the scan there.
                        return reasonPocket!.Suppose != Suppose.None;
#endif
                        // The shell's pocket check fills reasonPocket and stops at the first
                        // blocked item.
                        return CheckUsedPocket_ByReason(agv, route, routeItem, notLock, inPocket, reasonPocket);
                    });
                }

                //路由完全路径
                IRouteItem? curRouteItem = null;
                // not built: written against AreaLockHelper.AreaLockRouteItem, IAgv.Id and BindUtil that exist nowhere (README)
#if UNBUILT_MODEL
                route.Routes.Foreach(routeItem =>
                {
                    if (routeItem.Completed) return false;

                    try
                    {
                        var res = AreaLockHelper.AreaLockRouteItem(route, routeItem, sticks);

                        if (res.Suppose != Suppose.None)
                        {
                            var l = res.Lines;

                            Debug.WriteLine($"{agv.Id} Suppose_{res.Suppose} Lines_{l.Item1.Start}_{l.Item1.End}_{l.Item2.Start}_{l.Item2.End}");
                        }

                        var viewStation = BindUtil.GetView();
                        viewStation?.InvalidateVisual();

                        // reason is overwritten for every item. After the walk it describes the
                        // first blocked item, or the last unfinished item if none blocks.
                        return (reason.SetSuppose(res.Suppose).SetRouteItem(routeItem)
                            .SetMarkPoint(res.EnterMarkPoint).SetLastCanRouteStation(res.LastCanRouteStation).SetStation(res.Station)!).Suppose
                            != Suppose.None;
                    }
                    finally
                    {
                        // Set in finally so that, even when the lambda returns early, curRouteItem
                        // ends as the last item examined. If any item blocked, that is the
                        // blocking item. The neighbour scans below start from it.
                        curRouteItem = routeItem;
                    }
                });
#endif
                // The neighbour scans below start from the first unfinished item.
                curRouteItem = route.Routes.WhereFirstOrDefault(x => !x.Completed);

                var minIdxSLock = int.MaxValue;
                var minIdx = int.MaxValue;
                IRouteItem? _curRouteItem = null;
                IAgv? _otherVALAgv = null;
                var otherVALCs = new List<IAreaLockCollection>();
                var allOtherCollisionAL = new List<(List<IAreaLockCollection>, int)>();
                IAreaLockCollection? combime = null;

                if (Global.Instance.EnableCollisionArea)
                {
                    var _curRouteItem1 = curRouteItem;
                    var otherAgvs = new List<IAgv>();

                    var curAgvRalcs = VirtualAreaLockCollections.Where(x => x.Agv == agv).ToList();
                    // not built: written against IRoute.Network, IAreaLockCollection.Paths/State, EASLockState and IAgv.CurrentPath that exist nowhere (README)
#if UNBUILT_MODEL
                    var spvc = AreaLockCollections.Where(x => x.Network == agv.CurRoute.Network && x.Paths.Contains(agv.CurrentPath) && x.State == EASLockState.Lock).ToList();
#endif
                    // Other vehicles' collections on this route's network.
                    var spvc = AreaLockCollections.Where(x => x.Network == route.Routes.FirstOrDefault()?.Path?.Model?.Network && x.Agv != agv).ToList();
                    var caculatedData = new List<(IAgv Agv, IRouteItem RouteItem, IRouteItem CachedRouteItem)>();
                    var idx = 0;

                    // Scans forward from curRouteItem over at most 2 * Routes.Count + 1 items.
                    // Only locked collections on this route's network that include the vehicle's
                    // current path are compared. An overlap needs the same network, intersecting
                    // bounds and at least one shared area id.
                    while (_curRouteItem1 != null)
                    {
                        if (spvc?.Count == 0)
                            break;

                        if (idx > 2 * route.Routes.Count) break;

                        foreach (var cmb in spvc!)
                        {
                            // Each other vehicle is recorded only once, at the first item where it
                            // overlaps.
                            if (otherAgvs.IndexOf(cmb.Agv) != -1)
                                continue;

                            var curCombimes = _curRouteItem1.VALC;

                            foreach (var curCombime in curCombimes)
                            {
                                if ((curCombime.Network == cmb.Network && curCombime.Bound.IntersectsWith(cmb.Bound)) &&
                                    (curCombime.Areas.Intersect(cmb.Areas).Any()))
                                {
                                    if (cmb.Agv != null)
                                    {
                                        caculatedData.Add((cmb.Agv, _curRouteItem1, cmb.RouteItem));
                                        otherAgvs.Add(cmb.Agv);
                                    }

                                    if (cmb.RouteItem != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        _curRouteItem1 = _curRouteItem1.Next();
                        idx++;
                    }

                    var agvGroups = caculatedData.GroupBy(x => x.Agv).ToList();
                    foreach (var agvGroup in agvGroups)
                    {
                        IRouteItem? last = null;
                        // Keeps the entry whose cached item comes earliest in that vehicle's
                        // cached route.
                        var agvItem = agvGroup.Where(x => x.Agv != null)
                            .OrderBy(x => x.Agv.CacheRoute?.IndexOfPath(x.CachedRouteItem?.Path))
                            .FirstOrDefault();

                        if (agvItem.Agv == null && agvItem.RouteItem == null && agvItem.CachedRouteItem == null)
                            continue;

                        var item_Agv = agvItem.Agv;
                        var item_CurRouteItem = agvItem.RouteItem;
                        var _CacheRouteItem = agvItem.CachedRouteItem;

                        _otherVALAgv = item_Agv;

                        if (item_Agv.CacheRoute == null)
                        {
                            continue;
                        }

                        if (_CacheRouteItem == null && item_Agv.CacheRoute != null) _CacheRouteItem = item_Agv.CacheRoute.Routes.FirstOrDefault(routeItem => !routeItem.Completed);

                        _curRouteItem = last == null ? _CacheRouteItem : last;

                        var _curRouteItemX = item_CurRouteItem;

                        var stretchStart = _curRouteItemX;

                        // Walks our route backwards from the overlapping item while each item's
                        // combined collections still overlap one of the next five items of the
                        // other vehicle's cached route. The search resumes from the last match.
                        // stretchStart ends at the earliest item of that shared stretch.
                        for (; _curRouteItemX != null; _curRouteItemX = _curRouteItemX.Prev())
                        {
                            var ourVALCs = _curRouteItemX.VALC;
                            var ourCombined = Combime(ourVALCs, false);
                            var idxA = 0;
                            var matched = false;

                            if (ourCombined != null)
                            {
                                while (_curRouteItem != null)
                                {
                                    if (idxA >= 5) break;
                                    otherVALCs = _curRouteItem.VALC;
                                    var otherCombined = Combime(otherVALCs, false);

                                    if (otherCombined != null)
                                    {
                                        var overlaps = ourCombined.Network == otherCombined.Network && ourCombined.Bound.IntersectsWith(otherCombined.Bound) &&
                            ourCombined.Areas.Intersect(otherCombined.Areas).Any();

                                        if (overlaps)
                                        {
                                            last = _curRouteItem;
                                            matched = true;
                                            break;
                                        }
                                    }

                                    _curRouteItem = _curRouteItem.Next();
                                    idxA++;
                                }
                            }
                            else
                            {
                                break;
                            }

                            if (!matched) break;

                            stretchStart = _curRouteItemX;
                        }

                        if (stretchStart != null)
                        {
                            // minIdx is the smallest stretch start over all other vehicles and
                            // stays int.MaxValue when none overlaps. For example, stretches
                            // starting at 7 and 4 give 4.
                            var stretchStartIdx = route.Routes.IndexOf(stretchStart);

                            minIdx = stretchStartIdx < minIdx ? stretchStartIdx : minIdx;

                            allOtherCollisionAL.Add((otherVALCs, minIdx));
                        }
                    }
                }
                else
                {
                    var curRouteItemXC = curRouteItem;
                    var steps = 0;
                    var sLockData = new List<(IAgv? Agv, IRouteItem? RouteItem, IRouteItem? CachedRouteItem)>();
                    // Without collision areas, other vehicles are found through the SLocks on each
                    // item's out-station resource point. Null entries and this vehicle are
                    // skipped, and only vehicles whose current route contains the same path are
                    // kept.
                    while (curRouteItemXC != null)
                    {
                        if (steps > 2 * route.Routes.Count) break;

                        foreach (var item in curRouteItemXC.OutStation.ResPoint.SLocks)
                        {
                            if (item == null) continue;
                            if (item.Agv == agv) continue;

                            var otherRouteItem = item.Agv.CurRoute?.IndexOfPath(curRouteItemXC.Path);
                            if (otherRouteItem != null)
                            {
                                otherRouteItem = item.Agv.CacheRoute?.IndexOfPath(curRouteItemXC.Path);
                                sLockData.Add((item.Agv, curRouteItemXC, otherRouteItem));
                            }
                        }

                        curRouteItemXC = curRouteItemXC.Next();
                        steps++;
                    }

                    var agvGroups = sLockData.GroupBy(x => x.Agv).ToList();
                    if (agvGroups.Count > 0)
                    {
                        foreach (var agvGroup in agvGroups)
                        {
                            IRouteItem? cacheRouteItem = null;
                            var toIdx = int.MaxValue;
                            (IAgv? Agv, IRouteItem? RouteItem, IRouteItem? CachedRouteItem)? earliestEntry = null;

                            foreach (var item in agvGroup)
                            {
                                var idx = 0;
                                var foundInCache = false;

                                // Counts the items before the matching cached item in that
                                // vehicle's cached route. The group's entry with the lowest count
                                // is used, or the group's first entry if none matches.
                                item.Agv?.CacheRoute?.Routes.Foreach(routeItem =>
                                {
                                    if (routeItem.EqualsWithCloneFrom(item.CachedRouteItem))
                                    {
                                        foundInCache = true;
                                        return true;
                                    }
                                    else
                                    {
                                        idx++;
                                    }

                                    return false;
                                });

                                if (foundInCache)
                                {
                                    if (idx < toIdx)
                                    {
                                        toIdx = idx;
                                        earliestEntry = item;
                                    }
                                }
                            }

                            if (earliestEntry == null) earliestEntry = agvGroup.FirstOrDefault();

                            var item_CurRouteItem = earliestEntry.Value.CachedRouteItem;

                            _curRouteItem = cacheRouteItem == null ? item_CurRouteItem : cacheRouteItem;

                            var _curRouteItemX = earliestEntry.Value.RouteItem;
                            var stretchStart = _curRouteItemX;

                            // Same backward walk as in the collision-area case, but items match by
                            // equal Path instead of overlapping areas.
                            for (; _curRouteItemX != null; _curRouteItemX = _curRouteItemX.Prev())
                            {
                                var idxA = 0;
                                var matched = false;

                                while (_curRouteItem != null)
                                {
                                    if (idxA >= 5) break;

                                    if (_curRouteItemX.Path == _curRouteItem.Path)
                                    {
                                        cacheRouteItem = _curRouteItem;
                                        matched = true;
                                        break;
                                    }

                                    _curRouteItem = _curRouteItem.Next();
                                    idxA++;
                                }

                                if (!matched) break;

                                stretchStart = _curRouteItemX;
                            }

                            if (stretchStart != null)
                            {
                                var stretchStartIdx = 0;

                                // Steps back one more item so minIdxSLock points just before the
                                // shared stretch. A stretch starting at the first route item gives
                                // 0, and a stretch starting at index 5 gives 4.
                                stretchStart = stretchStart.Prev();
                                if (stretchStart == null) stretchStartIdx = 0;
                                else stretchStartIdx = route.Routes.IndexOf(stretchStart);

                                minIdxSLock = stretchStartIdx < minIdxSLock ? stretchStartIdx : minIdxSLock;
                            }
                        }
                    }
                }

                bool? collisionArea = null;
                // not built: written against AreaLockHelper.AreaLockLinesDetect/VALCWithSameArea, IAgv.Cube2d and IRouteItem.Result that exist nowhere (README)
#if UNBUILT_MODEL
                // Stops at the first item blocked by a circle or single lock, or at the first item
                // where VALCWithSameArea holds. minIdxSLock is passed by ref and may be changed by
                // the detector.
                route.Routes.Foreach(routeItem =>
                {
                    if (routeItem.Completed) return false;

                    reason.SetSuppose(AreaLockHelper.AreaLockLinesDetect(route, routeItem, agv!.Cube2d, ref minIdxSLock, minIdx));

                    if ((reason.Suppose & (Suppose.ByCircleLock | Suppose.BySingleLock)) != 0)
                    {
                        collisionArea = true;
                        reason.SetPath((routeItem.Result as Color?)?.GetString()).SetRouteItem(routeItem);
                        return true;
                    }

                    var sameArea = AreaLockHelper.VALCWithSameArea(route, routeItem);

                    if (sameArea) return true;

                    return false;
                });
#endif

                // With Ignore set, returns at once inside the lock and skips the pocket,
                // resource-point, rotation and flow-control merges below.
                if (reason.Ignore)
                {
                    return reason;
                }

                IStation? trfficSta = route.Stations.Select(x => API.ManualTrafficCollection.Instance.GetControlPointFromCheckFunc(x, route)).Where(x => x != null).MinBy(x => route.Stations.IndexOf(x));
                // not built: written against ICentralLine, IView, IBradeZoView, IPicture, BindUtil and IStation.Parent that exist nowhere (README)
#if UNBUILT_MODEL
                List<IStation> subStas = new List<IStation>();
                route?.Stations?.ForEach(stations =>
                {
                    if (stations?.Parent as ICentralLine != null)
                    {
                        var view11 = BindUtil.GetView();
                        var line = (view11.Parnent as IView).FindLogicViewByLogic((stations.Parent as ICentralLine)!);
                        if ((line as IBradeZoView).Model == stations)
                            subStas.Add(stations!);
                    }
                });

                var vvv = subStas.Where(camera =>
                {
                    var view11 = BindUtil.GetView();
                    if (view11.Pictures.IndexOf(camera as IPicture) == -1) return false;
                    if (view11.Pictures.IndexOf(agv!) == -1) return false;
                    var method = camera!.GetType().GetMethod("Intersects", BindingFlags.NonPublic | BindingFlags.Instance);
                    object obj = method!.Invoke(camera, new object?[] { agv })!;
                    if (obj is bool result)
                    {
                        return result;
                    }

                    return false;
                });

                if (subStas.Count > 0 && vvv.Count() > 0)
                {
                    trfficSta = vvv.MinBy(x => x.Parnent?.Picture.Rotation ?? 0);
                }
#endif

                // not built: written against AreaLockHelper.AreaCollisionLock that exists nowhere (README)
#if UNBUILT_MODEL
                // Stops at the first unfinished item that is blocked, so reason keeps that item's
                // values; when none is blocked it keeps those of the last item processed. Items
                // already listed as in-route items on their out station's resource point are
                // skipped.
                route.Routes.Foreach(routeItem1 =>
                {
                    if (routeItem1.Completed) return false;

                    if (Global.Instance.EnableCollisionArea)
                    {
                        if (routeItem1.OutStation.ResPoint.InRouteItemsContains(routeItem1))
                            return false;

                        reason.SetSuppose(AreaLockHelper.AreaCollisionLock(route, routeItem1, routeItem1.InStation, sticks))
                        .SetRouteItem(routeItem1)
                        .LastCanRouteStation = routeItem1.InStation;
                    }

                    return reason.Suppose != Suppose.None;
                });
#endif

                // Then each unfinished segment is checked in turn until one cannot be sent.
                var sth = new SegmentSendState
                {
                    agv = agv, route = route, reason = reason, reasonPocket = reasonPocket, reasonResourcePoint = reasonResourcePoint,
                    first = first, notLock = notLock, currentRouteLength = currentRouteLength, currentRouteCount = currentRouteCount,
                    maxRouteLength = maxRouteLength, maxRouteCount = maxRouteCount, sticks = sticks
                };
                route.Routes.Foreach(routeItem => CanSegmentSend(routeItem, sth, minIdxSLock, minIdx, trfficSta, allOtherCollisionAL, _otherVALAgv));
                flowControlRouteItem = sth.flowControlRouteItem;
            }

            // A pocket block replaces reason when it lies at or before reason's route item, or
            // when reason has no item in the route. The earlier reason's Suppose is appended to
            // OtherSupposes of the reason that is kept.
            if (Global.Instance.EnablePocketLine && reasonPocket.Suppose != Suppose.None)
            {
                var reasonResourcePointIndex = route.Routes.IndexOf(reasonPocket?.RouteItem!);
                var reasonIndex = route.Routes.IndexOf(reason?.RouteItem!);

                var reasonPvt = reason;
                if (reasonResourcePointIndex <= reasonIndex || reasonIndex == -1) reason = reasonPocket;
                if (reasonPvt?.Suppose != Suppose.None) reason!.OtherSupposes.Add((Suppose)reasonPvt.Suppose);
            }

            if (reasonResourcePoint.Suppose != Suppose.None)
            {
                // Compared by station position rather than by route item. LastIndexOf is used for
                // the resource-point station, so a station visited twice counts at its last visit.
                var reasonResourcePointIndex = route.Stations.LastIndexOf(reasonResourcePoint?.LastCanRouteStation!);
                var reasonIndex = route.Stations.IndexOf(reason?.LastCanRouteStation!);

                var reasonPvt = reason;
                if (reasonResourcePointIndex <= reasonIndex || reasonIndex == -1) reason = reasonResourcePoint;
                if (reasonPvt?.Suppose != Suppose.None) reason!.OtherSupposes.Add((Suppose)reasonPvt.Suppose);
            }

            if (Global.Instance.EnableCollisionArea)
            {
                // Rotation protection runs only when locking is requested.
                var failed = !notLock;

                if (failed)
                {
                    // not built: written against IRouteItem.Cube2d and IAreaLockCollection.SAreaId/EAreaId that exist nowhere (README)
#if UNBUILT_MODEL
                    if (agv.EnablePocketEnterRotateProtect && reason != null)
                    {
                        var sta = reason?.LastCanRouteStation;

                        var routeItem = reason?.RouteItem;
                        IRouteItem? passRouteItem = null;

                        List<IAreaLockCollection> stickCollections1 = new List<IAreaLockCollection>();
                        List<IAreaLockCollection> rotateAreaCollections = new List<IAreaLockCollection>();

                        routeItem = reason.RouteItem;

                        var index233 = 0;
                        var isSame = true;
                        var srcRouteItems = new List<IRouteItem>();

                        // Walks backward from the blocking item, at most 127 steps. It continues
                        // while the item's area belongs to some locked collection whose areas also
                        // hold the start or end area of some collection. For example, if items 6
                        // and 5 qualify and 4 does not, srcRouteItems becomes 6, 5, 4 and the
                        // block moves to item 4.
                        while (routeItem != null)
                        {
                            index233++;
                            if (index233 >= 128) break;

                            var jZhongs = AreaLockCollections.Where(x => x.Areas.Contains((routeItem.Cube2d.Id2d.Item1, routeItem.Cube2d.Id2d.Item2))).ToList();

                            if (jZhongs == null || jZhongs?.Count == 0)
                                break;

                            stickCollections1.AddRange(jZhongs);

                            var needCargoDetect = API.IsEmpty(agv.CargoAreas) ? false : true;
                            var sameArea = true;

                            foreach (var item in jZhongs)
                            {
                                var areas = item.Areas;
                                var bound = item.Bound;

                                var mmm = AreaLockCollections.FirstOrDefault(x => areas.Contains((x.SAreaId.Item1, x.SAreaId.Item2))
                                || areas.Contains((x.EAreaId.Item1, x.EAreaId.Item2)));

                                if (mmm != null)
                                {
                                    rotateAreaCollections.Add(mmm);
                                    sameArea = false;
                                }
                            }

                            if (sameArea)
                                break;

                            srcRouteItems.Add(routeItem);

                            routeItem = routeItem.Prev();
                            // passRouteItem is the item before the last qualifying one. It is null
                            // when the walk passes the first route item, and then nothing is
                            // released or changed.
                            passRouteItem = routeItem;

                            isSame = false;
                        }

                        if (!isSame)
                        {
                            if (passRouteItem != null)
                            {
                                srcRouteItems.Add(passRouteItem);
                                srcRouteItems = srcRouteItems.Distinct().ToList();

                                if (!notLock)
                                {
                                    // Releases every locked collection touching any area of the
                                    // collected items before the block is moved back to
                                    // passRouteItem's in-station, under the shared lock the checks
                                    // above take when they read and register area locks.
                                    lock (lockRouteSplitLock)
                                    {
                                        foreach (var _routeItem in srcRouteItems)
                                        {
                                            var _jZhongs = AreaLockCollections.Where(x => x.Areas.Intersect(_routeItem.Cube2d.SrcGiveAreaIds).Any()
                                            || x.Areas.Intersect(_routeItem.Cube2d.DstGiveAreaIds).Any()
                                            || x.Areas.Intersect(_routeItem.Cube2d.CurGiveAreaIds).Any()
                                            || x.Areas.Intersect(_routeItem.Cube2d.Id2d).Any()
                                            || x.Areas.Intersect(_routeItem.Cube2d.Id2dSrc).Any()
                                            || x.Areas.Intersect(_routeItem.Cube2d.Id2dDst).Any()
                                            || x.Areas.Intersect(_routeItem.Cube2d.targetOrient_2).Any()).ToList();

                                            AreaLockCollections.RemoveRange(_jZhongs);
                                        }
                                    }
                                }

                                reason.SetSuppose(Suppose.ByRotateAreaProtect).SetRouteItem(passRouteItem).
                                    SetRotateAreaLocks(rotateAreaCollections).SetStation(passRouteItem.InStation).
                                    SetLastCanRouteStation(passRouteItem.InStation).Result();
                            }
                        }
                    }
#endif
                }
            }

            if (Global.Instance.EnableFlowControl && reason.Suppose != Suppose.None)
            {
                if (flowControlRouteItem != null)
                {
                    //首先要满足 fck 在 reason 的里面
                    //然后再取较大距离的置为reason.RouteItem
                    var flowControlIdx = route.Routes.IndexOf(flowControlRouteItem!);
                    var reasonItem = route.Routes.IndexOf(reason.RouteItem!);

                    if (flowControlIdx < reasonItem)
                    {
                        route.Routes.Foreach(routeItem =>
                        {
                            if (routeItem.Completed)
                            {
                                return false;
                            }

                            if (routeItem == flowControlRouteItem)
                            {
                                return true;
                            }

                            if (routeItem.OutStation.ResPoint.OutRouteItemsContains(routeItem))
                            {
                                return false;
                            }

                            return true;
                        });

                        reason.SetSuppose(Suppose.ByFlowControl).SetPath(flowControlRouteItem?.Path).
                            SetRouteItem(flowControlRouteItem).SetLastCanRouteStation(flowControlRouteItem.InStation).Result();
                    }
                }
            }

            return reason;
        }

        /// <summary>
        /// 路由转发时进行的资源点锁定
        /// </summary>
        /// <param name="route"></param>
        public static void SetResPoint(this IRoute route)
        {
            // Registers each unfinished item on its in-station and out-station resource points
            // under the shared lock. LockResPoint later reads the in-route sets to skip items.
            if (route == null || route.Count == 0) return;

            lock (lockRouteSplitLock)
            {
                route.Routes.Foreach(routeItem =>
                {
                    if (routeItem.Completed) return false;

                    var inStation = routeItem.InStation;
                    var outStation = routeItem.OutStation;

                    //路由经过inStation
                    inStation.ResPoint.RouteItemsAdd(routeItem);
                    inStation.ResPoint.InRouteItemsAdd(routeItem);

                    //路由经过outStation
                    outStation.ResPoint.RouteItemsAdd(routeItem);
                    outStation.ResPoint.OutRouteItemsAdd(routeItem);

                    if (Global.Instance.ShowRouteWithTag)
                    {
                        inStation.View.SafeInvalidate();
                        outStation.View.SafeInvalidate();
                    }

                    return false;
                });

                // The last item is marked as the target even when completed, since LastOrDefault
                // does not check Completed.
                var routeItem1 = route.Routes.LastOrDefault();
                if (routeItem1 != null)
                {
                    //路由的目的地站点
                    routeItem1.OutStation?.ResPoint.AsTargetRouteItemsAdd(routeItem1);
                    routeItem1.OutStation?.View.SafeInvalidate();
                }
            }
        }

        /// <summary>
        /// Walks backward from belongSta through consecutive warehouse-elevator stations listed in
        /// belongSta's ElevatorStas and returns the earliest one. It returns belongSta itself when
        /// belongSta does not qualify. belongSta must be a Station contained in route.Stations. For
        /// example, stations A, E1, E2, E3, B with belongSta E2 give E1 here and E3 from
        /// GetElevatorExitFloorSta.
        /// </summary>
        public static IStation GetElevatorEnterFloorSta(IRoute route, IStation belongSta)
        {
            var eleStations = (belongSta as Station).ElevatorStas;
            var idx = route.Stations.IndexOf(belongSta);

            IStation result = belongSta;
            while (true)
            {
                var sta = route.Stations[idx];
                if ((sta as Station).IsWareHouseElevator && eleStations.Contains(sta))
                {
                    result = sta;
                    idx--;
                }
                else
                {
                    break;
                }

                if (idx < 0) break;
            }

            return result;
        }

        /// <summary>
        /// Mirror of GetElevatorEnterFloorSta: walks forward and returns the last station of the
        /// run.
        /// </summary>
        public static IStation GetElevatorExitFloorSta(IRoute route, IStation belongSta)
        {
            var eleStations = (belongSta as Station).ElevatorStas;
            var idx = route.Stations.IndexOf(belongSta);

            IStation result = belongSta;
            while (true)
            {
                var sta = route.Stations[idx];
                if ((sta as Station).IsWareHouseElevator && eleStations.Contains(sta))
                {
                    result = sta;
                    idx++;
                }
                else
                {
                    break;
                }

                if (!(idx < route.Stations.Count)) break;
            }

            return result;
        }

        public static void LockVirtualAreaLock(this IRoute route)
        {
            if (!Global.Instance.EnableCollisionArea) return;
            if (route == null || route.Count == 0) return;
            var sticks = SDrawing.CloneSticks(route.Agv);

            lock (lockRouteSplitLock)
            {
                // -1 marks an unset priority. Once assigned, the priority is kept across calls.
                if (route.VirtualAreaLockPriority == -1)
                    route.VirtualAreaLockPriority = AreaLockHelper.GetAreaLockIndex();

                List<IAreaLockCollection> previousCollections = new List<IAreaLockCollection>();

                if (Global.Instance.EnableCollisionArea)
                {
                    // Snapshot of this vehicle's existing virtual locks, detached from their route
                    // items before new ones are made. ToList fixes it to the old entries only.
                    var thisAreaCollections = VirtualAreaLockCollections.Where(x => x != null && x.Agv == route.Agv)
                    .ToList();

                    previousCollections.AddRange(thisAreaCollections);

                    foreach (var item in thisAreaCollections)
                    {
                        if (item?.RouteItem == null) continue;
                        item.RouteItem.VALC.Remove(item);
                    }
                }

                route.Routes.Foreach(routeItem =>
                {
                    if (routeItem.Completed) return false;

                    //路由经过地图节点inStation
                    AreaLockHelper.VirtualAreaCollisionLock(route, routeItem, routeItem.InStation, sticks);
                    return false;
                });

                // Removes only the snapshot, so locks created by VirtualAreaCollisionLock above
                // stay registered.
                VirtualAreaLockCollections.RemoveRange(previousCollections);
            }
        }
    }
}
