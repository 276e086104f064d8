/*
 * Checks whether a vehicle's next route step is blocked by other vehicles standing on a pocket
 * line, meaning a line the step's exit station belongs to that is not an IPassageWays, and records
 * the outcome on the block reason. It gathers the vehicles on the exit station and on the
 * following step's path, then walks them in turn. When the vehicle is outside that pocket, it asks
 * vehicles to make room by sending letters. When the vehicle is inside the same pocket and moving
 * against the line's order, it compares the vehicles behind it with the free stations ahead. Each
 * blocking outcome chains setters on the reason with Suppose.ByUsedPocket and returns its
 * Result(). Letters are sent without waiting for replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;

namespace BradeZo.Model.Navigation
{
    public static partial class RouteHelper
    {
        /// <summary>
        /// 口袋检测
        /// </summary>
        private static bool CheckUsedPocket_ByReason(IAgv agv, IRoute route, IRouteItem routeItem, bool notLock, bool inPocket, IBlockReason reason)
        {
            // A finished step can no longer be blocked, so the check reports no pocket conflict.
            if (routeItem.Completed)
                return false;
            // A step still awaiting a split returns true at once, before any pocket inspection.
            if (routeItem.NeedSplit)
                return true;
            IStation outStation = routeItem.OutStation;
            // Only real pocket lines count; a station that belongs solely to passage ways skips
            // the whole check and falls through to the final false.
            if (outStation.BelongPocketLines?.Where(x => !(x is IPassageWays))?.Count() > 0)
            {
                List<IAgv> agvOns = new List<IAgv>();
                agvOns.AddRange(outStation.AgvOns);
                // Vehicles on the following step's path are added as well, so a vehicle just
                // beyond the exit station also counts as occupying the pocket.
                if (routeItem?.Next(false)?.Path?.AgvOns?.Count > 0)
                    agvOns.AddRange(routeItem?.Next(false)?.Path?.AgvOns);
                var other = agvOns.Distinct();
                // Duplicates, null entries and the checking vehicle itself are removed, so every
                // remaining entry is a distinct other vehicle.
                agvOns = other.Where(x => x != null && x != agv).ToList();
                var loca = agv.Location;
                var mark = loca?.OnMarkPoint;
                var achi = mark?.RelationSta;
                var pkst = achi?.BelongPocketLines?.Where(x => !(x is IPassageWays));
                // Prefers the pocket line shared by the vehicle's current station and the exit
                // station; it stays null when the vehicle is not on any of the exit station's
                // pocket lines.
                var pocketLines = pkst?.Intersect(outStation.BelongPocketLines.Where(x => !(x is IPassageWays)))?.FirstOrDefault();
                foreach (var agvOther in agvOns)
                {
                    IStation lastStation = null;
                    // Falls back to the exit station's first pocket line, so pocketLines is set
                    // before it is dereferenced below.
                    if (pocketLines == null)
                        pocketLines = outStation.BelongPocketLines.Where(x => !(x is IPassageWays))?.FirstOrDefault();
                    // A vehicle whose reported mark is not a station of this pocket line does not
                    // block it and is skipped.
                    if (!pocketLines.Stations.Where(x => x.Mark == agvOther.API.On).Any())
                        continue;

                    // Taken when the caller says the vehicle is outside a pocket, or when its
                    // current station demonstrably shares no pocket line with the exit station; a
                    // null chain compares unequal to false and goes to the else branch.
                    if (!inPocket || agv.Location?.OnMarkPoint?.RelationSta?.BelongPocketLines?.Where(x => !(x is IPassageWays))?.Intersect(outStation.BelongPocketLines.Where(x => !(x is IPassageWays)))?.Any() == false)
                    {
                        var pushCan = new List<IAgv>();
                        // Besides the blocking vehicle, the first vehicle on the last occupied
                        // station of the route may be pushed, but only if it is pushable, has no
                        // pending route, and notLock is false.
                        var pushs = route.Stations.Where(x => x.AgvOns?.Count > 0)?.LastOrDefault()?.AgvOns?.FirstOrDefault();
                        if (pushs != null && pushs.CanBePush && (pushs.CacheRoute == null || pushs.CacheRoute.Empty) && !notLock)
                            pushCan.Add(pushs);
                        pushCan.Add(agvOther);
                        pushCan = pushCan.Distinct().ToList();
                        // An idle candidate gets one request and the loop stops. A busy candidate
                        // is asked too, but only when TrafficJamTimeReal exceeds 5 and it is
                        // waiting. Then the loop moves on to the next candidate.
                        foreach (var wait in pushCan)
                        {
                            if (wait?.CacheRoute == null || wait?.CacheRoute?.Count == 0)
                            {
                                var list = new List<IStation>();
                                list.AddRange(route.Stations);
                                JObject jo = new JObject();
                                jo.Add(new JProperty("SrcAgv", agv.Name));
                                jo.Add(new JProperty("AvoidStations", string.Join(",", list.Select(x => x.MarkPointValueMirror))));
                                // The letter names the requesting vehicle and lists every station
                                // of its route as a comma-separated AvoidStations value. The call
                                // is not awaited, so the check goes on without a reply.
                                LetterHelper.SendLetterTo(agv, wait, "请让出位置", jo.ToString(), LetterPriority.Normal, reply =>
                                {

                                }).ConfigureAwait(false);
                                break;
                            }
                            else
                            {
                                if (wait != null && wait.TrafficJamTimeReal > 5 && wait?.Waiting == true)
                                {
                                    var list = new List<IStation>();
                                    list.AddRange(route.Stations);
                                    JObject jo = new JObject();
                                    jo.Add(new JProperty("SrcAgv", agv.Name));
                                    jo.Add(new JProperty("AvoidStations", string.Join(",", list.Select(x => x.MarkPointValueMirror))));
                                    LetterHelper.SendLetterTo(agv, wait, "请让出位置", jo.ToString(), LetterPriority.Normal, reply =>
                                    {

                                    }).ConfigureAwait(false);
                                }
                            }
                        }
                        IRouteItem nextRoutePocket;
                        // If any candidate was idle and therefore asked to move, the vehicle holds
                        // at the first unfinished step and its lock priorities are renewed.
                        if (pushCan.Where(x => x?.CacheRoute == null || x?.CacheRoute?.Count == 0).Any())
                        {
                            nextRoutePocket = route.Routes.Where(x => !x.Completed).FirstOrDefault();
                            route.CurSLock.LockPriority = SLockHelper.GetNewLock();
                            route.VirtualAreaLockPriority = AreaLockHelper.GetAreaLockIndex();
                            return reason.SetSuppose(Suppose.ByUsedPocket).SetRouteItem(nextRoutePocket).SetAgv(null).SetPocket(pocketLines).SetLastCanRouteStation(nextRoutePocket.InStation).Result();
                        }
                        else
                        {
                            // Otherwise the vehicle may advance only up to the pocket's gate
                            // parking station that comes earliest along its route.
                            var pocketRouteTargets = pocketLines.GateParking.Intersect(route.Stations).ToList();
                            lastStation = pocketRouteTargets.OrderBy(x => route.Stations.IndexOf(x))//有口袋停车线出口点
                                .FirstOrDefault();
                            // The step entering that gate station becomes the reported step; it
                            // and its path may be null when no gate station lies on the route.
                            nextRoutePocket = route.Routes.Where(x => !x.Completed && x.InStation == lastStation).FirstOrDefault();
                            return reason.SetSuppose(Suppose.ByUsedPocket).SetPath(nextRoutePocket?.Path).SetRouteItem(nextRoutePocket).SetAgv(null).SetLastCanRouteStation(lastStation).SetPocket(pocketLines).Result();
                        }
                    }
                    else
                    {
                        // Only the case where the vehicle is in a pocket line that the exit
                        // station also belongs to is handled; an unresolved location here returns
                        // nothing for this vehicle.
                        if ((inPocket) && agv.Location?.OnMarkPoint?.RelationSta?.BelongPocketLines?.Where(x => !(x is IPassageWays))?.Intersect(outStation.BelongPocketLines.Where(x => !(x is IPassageWays)))?.Any() == true)
                        {
                            // Positions along the pocket's ordered stations give the travel
                            // direction: inIdx below outIdx means moving with the line's order.
                            int inIdx = pocketLines.OrderStations.IndexOf(routeItem.InStation);
                            int outIdx = pocketLines.OrderStations.IndexOf(routeItem.OutStation);

                            // A pocket whose two end stations each have exactly one path entry is
                            // not treated as blocking in this branch.
                            if (pocketLines?.OrderStations?.FirstOrDefault()?.PathInfos?.Count == 1 && pocketLines?.OrderStations?.LastOrDefault()?.PathInfos?.Count == 1)
                            {
                                //如果两端均一进一出
                                continue;
                            }
                            if (inIdx < outIdx)
                            {
                                //跳过顺向口袋操作
                                continue;
                            }
                            /* 逆向(反向）口袋操作
                             * 条件：
                             * agv不是距离最近车辆
                             * 优先离开/发送消息要求为前方车辆与口袋出入口之间区域离开
                             */
                            else
                            {
                                //是否可以离开口袋
                                var targetIdx = pocketLines.OrderStations.IndexOf(route.Stations.LastOrDefault());
                                // For travel against the order, the route's final station fixes
                                // targetIdx; it is -1 when that station is off this pocket line.
                                var canLeavePocket = false;
                                var backAgvCount = 0;//前方AGV情况
                                var stationAfter = 0;//口袋出入口之后站点
                                // backOnPath collects the other vehicles on stations at or before
                                // the step's entry position.
                                var backOnPath = pocketLines.OrderStations.Where(
                                    x => pocketLines.OrderStations.IndexOf(x) <= inIdx &&
                                      x.AgvOns?.Count > 0).SelectMany(x => x.AgvOns)?.Where(x => x != agv)?.ToList();
                                if (targetIdx != -1)
                                {
                                    // Stations ahead of the target that report an empty, non-null
                                    // vehicle list are counted as free space.
                                    var afterRouteStaions = pocketLines.OrderStations.Where(x => pocketLines.OrderStations.IndexOf(x) < targetIdx
                                     && x.AgvOns?.Count == 0)?.ToList();
                                    backAgvCount = backOnPath?.Count ?? 0;
                                    stationAfter = afterRouteStaions.Count;
                                    // The vehicle can leave when the vehicles behind fit into the
                                    // free stations, e.g. 2 vehicles behind and 3 free stations
                                    // give true; with targetIdx -1 it stays false.
                                    if (backAgvCount <= stationAfter)
                                        canLeavePocket = true;
                                }
                                // Collects every vehicle, except this one, on stations from the
                                // target onward that hold at least one waiting vehicle; with
                                // targetIdx -1 every station of the line qualifies.
                                var leavePocketAgvs = pocketLines.OrderStations.Where(x => pocketLines.OrderStations.IndexOf(x) >= targetIdx
                                  && x.AgvOns?.Count > 0 && x.AgvOns?.Where(y => y.Waiting)?.Count() > 0)?.SelectMany(x => x.AgvOns)?.Where(x => x != agv)?.ToList();
                                if (!canLeavePocket || leavePocketAgvs?.Count > 0)
                                {
                                    //主动离开操作
                                    if (backOnPath?.Count > 0 && notLock == false)
                                    {
                                        JObject jo = new JObject();
                                        jo.Add(new JProperty("PushAgv", backOnPath == null ? null : string.Join(",", backOnPath.Select(x => x.Name))));
                                        // The vehicle sends itself an active-leave letter naming
                                        // the vehicles behind it in PushAgv, provided notLock is
                                        // false.
                                        LetterHelper.SendLetterTo(agv, agv, "主动离开口袋", jo.ToString(), LetterPriority.Normal, reply =>
                                        {

                                        }).ConfigureAwait(false);
                                    }
                                }
                                var sendToPushAgv = false;
                                // When the blocking vehicle's pending target lies on this pocket,
                                // it must be pushed if the route's earliest station on the line is
                                // at or before that target.
                                if (pocketLines.OrderStations.Contains(agvOther?.CacheRoute?.TargetStation))
                                {
                                    var agvOtherTargetIdx = pocketLines.OrderStations.IndexOf(agvOther?.CacheRoute?.TargetStation);
                                    // Route stations that are not on this pocket line index as -1
                                    // and are dropped, so the smallest index on the line is compared
                                    // with the other vehicle's target.
                                    List<int> routeItemTargetIdxs = route.Stations.Select(x =>
                                           pocketLines.OrderStations.IndexOf(x)).Where(x => x >= 0).OrderBy(x => x).ToList();
                                    if (routeItemTargetIdxs?.Count > 0 && routeItemTargetIdxs[0] <= agvOtherTargetIdx)
                                        sendToPushAgv = true;
                                    //后方agv目的站点在目前routeitem之前 发送消息
                                }
                                // An idle blocking vehicle, or one whose target requires pushing,
                                // blocks this vehicle only when it cannot leave; otherwise the
                                // loop continues with the next vehicle.
                                if (agvOther?.CacheRoute == null || (agvOther?.CacheRoute?.Count == 0) || sendToPushAgv)
                                {
                                    if (!canLeavePocket)
                                    {
                                        var nextRoutePocket = route.Routes.Where(x => !x.Completed).FirstOrDefault();
                                        // With no unfinished step left, the result is marked
                                        // ignored and names the blocking vehicle, so this vehicle
                                        // is let through.
                                        if (nextRoutePocket == null)
                                        {
                                            //路线为空，该agv放行

                                            return reason.SetSuppose(Suppose.ByUsedPocket).SetIgnore(true).SetPath(routeItem?.Path).SetRouteItem(routeItem).SetAgv(agvOther).SetPocket(pocketLines).Result();
                                        }
                                        route.CurSLock.LockPriority = SLockHelper.GetNewLock();
                                        route.VirtualAreaLockPriority = AreaLockHelper.GetAreaLockIndex();
                                        return reason.SetSuppose(Suppose.ByUsedPocket).SetRouteItem(nextRoutePocket).SetAgv(null).SetPocket(pocketLines).SetLastCanRouteStation(nextRoutePocket.InStation).Result();
                                    }
                                }
                                else
                                    return reason.SetSuppose(Suppose.ByUsedPocket).SetIgnore(true).SetPath(routeItem?.Path).SetRouteItem(routeItem).SetAgv(agvOther).SetPocket(pocketLines).Result();
                            }
                        }
                    }
                }
            }
            // Reached when no vehicle on the pocket line produced a blocking outcome.
            return false;
        }
    }
}
