/*
 * Decides how AGV routes react to blocking: it finds the first resource point that refuses an AGV
 * along its route, reacts to a filled block reason, and walks and measures route items.
 * ResourcePointDetect writes an IBlockReason, and BlockProcess later reads its Suppose value to
 * pick a reaction. That reaction either sends a letter asking the blocking vehicle to move or
 * raises the weight in the agv's TempletePathRatioCache for the blocked path direction. Reply
 * callbacks reset that weight when the other vehicle agrees to move and raise it when it refuses.
 * Next and Prev find an item in a snapshot of the route's items by EqualsWithCloneFrom, and the
 * detection and distance code walk routes through them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Modules;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Model.Navigation
{
    public static partial class RouteHelper
    {
        /// <summary>
        /// Walks the route's items in order until some owner's resource point fails its Check for
        /// the route's agv. It then fills reason and stops. If no point fails, reason is left
        /// unchanged.
        /// </summary>
        public static void ResourcePointDetect(IRoute route, IBlockReason reason)
        {
            // Without a route or an assigned agv there is nothing to check, so reason stays
            // untouched.
            if (route == null) return;
            if (route.Agv == null) return;
            var agv = route.Agv;
            route.Routes.Foreach(routeItem =>
            {
                // Completed items are skipped, and the walk goes on to the next item.
                if (routeItem.Completed) return false;
                // Area locks are computed lazily, only when the list exists and is empty. A null
                // list compares as not equal to zero here, so it is left alone.
                if (routeItem?.Path?.NormalAreaLocks?.Count == 0) routeItem.Path.CalcAreaLocks();
                // Items that still have no area locks cannot overlap any owner, so they are
                // skipped.
                if (routeItem?.Path?.NormalAreaLocks?.Count > 0)
                {
                    //遍历全局资源点owners
                    Global.Instance.ResourceOwners.Foreach(owner =>
                    {
                        if (owner is IItem item)
                        {
                            var view = item.View;

                            // The cheap bounding-box test runs first, so the set intersection of
                            // the two lock-area lists runs only for owners whose bounds overlap.
                            if (view.NormalAreaLocksBound.IntersectsWith(routeItem.Path.NormalAreaLocksBound))
                                if (view.NormalAreaLocks.SelectToList(x => x.Area).Intersect(routeItem?.Path?.NormalAreaLocks.SelectToList(x => x.Area)).Any())
                                {
                                    if (owner.ResourcePoints?.Count > 0)
                                    {
                                        // Negative configured counts are clamped to 0. Each walk
                                        // below keeps collecting until its count drops below zero,
                                        // so a count of N gathers up to N+1 non-virtual items. For
                                        // example, 0 gathers only the current item, and 2 gathers
                                        // the current item plus two earlier ones.
                                        var advancePrepareCount = owner.AdvancePrepareCount < 0 ? 0 : owner.AdvancePrepareCount;
                                        var advanceRequestCount = owner.AdvanceRequestCount < 0 ? 0 : owner.AdvanceRequestCount;
                                        var delayReleaseCount = owner.DelayReleaseCount < 0 ? 0 : owner.DelayReleaseCount;
                                        foreach (var resPoint in owner.ResourcePoints)
                                        {
                                            // Points are tried in list order, and the first one
                                            // whose Check fails for this agv ends the whole
                                            // detection.
                                            if (!resPoint.Check(agv))
                                            {
                                                var tempList = new List<IRouteItem>();
                                                var current = routeItem;
                                                // Walks backwards from the blocked item. Virtual
                                                // paths are stepped over without using up the count,
                                                // and the walk stops at the route start.
                                                do
                                                {
                                                    if (advancePrepareCount < 0) break;
                                                    if (current != null && !current.Path.IsVirtual)
                                                    {
                                                        tempList.Add(current);
                                                        advancePrepareCount--;
                                                    }
                                                    current = current?.Prev();
                                                } while (current != null);
                                                // tempList runs from near to far, so LastOrDefault
                                                // with this filter picks the farthest collected item
                                                // whose entry station is not an Elevator. The result
                                                // is null when every collected item enters an
                                                // elevator.
                                                var resPointPrepaprePos = tempList?.LastOrDefault(x => x.InStation is not Elevator)?.InStation;

                                                tempList = new List<IRouteItem>();
                                                current = routeItem;
                                                do
                                                {
                                                    if (advanceRequestCount < 0) break;
                                                    if (current != null && !current.Path.IsVirtual)
                                                    {
                                                        tempList.Add(current);
                                                        advanceRequestCount--;
                                                    }
                                                    current = current?.Prev();
                                                } while (current != null);
                                                var resPointRequestPos = tempList?.LastOrDefault(x => x.InStation is not Elevator)?.InStation;
                                                // The request walk's list is kept so that its
                                                // farthest item becomes the reason's route item.
                                                var requestList = tempList;

                                                tempList = new List<IRouteItem>();
                                                current = routeItem;
                                                // The release walk goes forward with Next and uses
                                                // OutStation, so it marks where the point can be
                                                // released after the agv has passed.
                                                do
                                                {
                                                    if (delayReleaseCount < 0) break;
                                                    if (current != null && !current.Path.IsVirtual)
                                                    {
                                                        tempList.Add(current);
                                                        delayReleaseCount--;
                                                    }
                                                    current = current?.Next();
                                                } while (current != null);
                                                var resPointConstantlyPos = tempList?.LastOrDefault(x => x.OutStation is not Elevator)?.OutStation;

                                                // Payload fields: the owner ID, the mirrored mark
                                                // point values of the three positions (null when a
                                                // position was not found), and the point's index in
                                                // the owner's list.
                                                var json = new JObject();
                                                json.Add(new JProperty("ID", owner.ID));
                                                json.Add(new JProperty("Prepare", resPointPrepaprePos?.MarkPointValueMirror));
                                                json.Add(new JProperty("Request", resPointRequestPos?.MarkPointValueMirror));
                                                json.Add(new JProperty("Release", resPointConstantlyPos?.MarkPointValueMirror));
                                                json.Add(new JProperty("Index", owner.ResourcePoints.IndexOf(resPoint)));

                                                // The letter is addressed from the agv to itself,
                                                // and its reply callback does nothing.
                                                LetterHelper.SendLetterTo(agv, agv, "资源点申请要求", json.ToString(), LetterPriority.Normal,
                                                    reply =>
                                                    {
                                                    });

                                                // Records the cause, the farthest request item, the
                                                // failing point and the last station the agv may
                                                // still route to. Once Suppose is set, the item walk
                                                // outside stops after this owner walk.
                                                return reason.SetSuppose(Suppose.ByResourcePointOccupy).SetRouteItem(requestList?.LastOrDefault()).SetResourcePoint(resPoint).SetLastCanRouteStation(resPointRequestPos).Result();
                                            }
                                            // Only points that pass Check reach Pooling, so every
                                            // point before the failing one has already been pooled
                                            // for this agv and owner.
                                            resPoint.Pooling(agv, owner);
                                        }
                                    }

                                }
                        }
                        // Items that are not IItem, and owners that do not overlap, leave the
                        // owner walk running.
                        return false;
                    });
                    // Stops the item walk once Suppose is not None. A reason that is already set
                    // on entry also stops it after the first item that has locks.
                    if (reason.Suppose != Suppose.None) return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Picks one reaction from reason.Suppose. None returns at once, and every other cause
        /// first ensures the agv has a TempletePathRatioCache, because each branch and reply
        /// callback writes to it.
        /// </summary>
        public static void BlockProcess(this IBlockReason reason, IAgv agv)
        {
            if (reason.Suppose == Suppose.None) return;
            if (agv.TempletePathRatioCache == null)
                agv.TempletePathRatioCache = new TempletePathRatioCache(agv);
            if (reason.Suppose == Suppose.ByAgv)
            {
                // A push letter is sent only when pushing is enabled globally and the blocking agv
                // allows it. Otherwise the blocked direction's weight is raised right away.
                if (Global.Instance.EnablePush && reason.Agv.CanBePush == true)
                {
                    var json = new JObject();
                    json.Add(new JProperty("SrcAgv", agv.Name));
                    LetterHelper.SendLetterTo(agv, reason.Agv, "推挤", json.ToString(), LetterPriority.Normal,
                        reply =>
                        {
                            // Exact reply texts are matched: the "will try to move away" reply
                            // resets the direction's weight, and the "cannot be pushed" reply
                            // raises it. Any other reply changes nothing.
                            if (reply.ReplyContent == "我将尝试走开")
                                agv.TempletePathRatioCache.ResetRatio(reason.RouteItem.PathDir);
                            if (reply.ReplyContent == "无法被推挤")
                                agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
                        });
                }
                else
                    agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
            }
            else if (reason.Suppose == Suppose.ByAreaLock)
            {
                // Only a single agv-bound lock is pushed. Its holder must allow pushing and must
                // stand on a mark point, and every other case falls back to raising the weight.
                if (reason.AreaLocks?.Count == 1 && reason.AreaLocks[0].IsAgvBound)
                {
                    var tempAgv = reason.AreaLocks[0].Agv;
                    if (tempAgv != null && Global.Instance.EnablePush && tempAgv.CanBePush == true)
                    {
                        if (tempAgv.Location?.OnMarkPoint != null)
                        {
                            var json = new JObject();
                            json.Add(new JProperty("SrcAgv", agv.Name));
                            LetterHelper.SendLetterTo(agv, tempAgv, "推挤", json.ToString(), LetterPriority.Normal,
                                reply =>
                                {
                                    if (reply.ReplyContent == "我将尝试走开")
                                        agv.TempletePathRatioCache.ResetRatio(reason.RouteItem.PathDir);
                                    if (reply.ReplyContent == "无法被推挤")
                                        agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
                                });
                        }
                        else
                            agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
                    }
                    else
                        agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
                }
                else
                {
                    // Several locks, or unbound locks, raise the weight only when a path direction
                    // is known.
                    if (reason?.RouteItem?.PathDir != null)
                        agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
                }
            }
            else if (reason.Suppose == Suppose.ByUsedPocket)
            {
                IPocketLines pocket = reason.Pocket;
                IAgv retAgv = reason.Agv;
                // This branch sends the push without looking at EnablePush or CanBePush. Only the
                // reason's Ignore flag and a missing agv stop it.
                if (!reason.Ignore && retAgv != null)
                {
                    var json = new JObject();
                    json.Add(new JProperty("SrcAgv", agv.Name));
                    LetterHelper.SendLetterTo(agv, retAgv, "推挤", json.ToString(), LetterPriority.Normal,
                       reply =>
                       {
                           if (reply.ReplyContent == "我将尝试走开")
                               agv.TempletePathRatioCache.ResetRatio(reason.RouteItem.PathDir);
                           if (reply.ReplyContent == "无法被推挤")
                               agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
                       });
                }
                else
                {
                    if (reason?.RouteItem?.PathDir != null)
                        agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
                }
            }
            else if (reason.Suppose == Suppose.ByVirtualAreaLock)
            {
                if (reason?.RouteItem?.PathDir != null)
                {
                    // Virtual area locks raise the weight with an extra argument of 2, as BySLock
                    // and ByResourcePointOccupy do. The other raises use the default.
                    agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir, 2);
                }
            }
            else if (reason.Suppose == Suppose.ByBlockAgv)
            {
                // A blocking agv raises the weight without sending any letter.
                agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
            }
            else if (reason.Suppose == Suppose.ByResPointOccupy)
            {
                // ByResPointOccupy and ByResourcePointOccupy are different values. This one may
                // push a vehicle, while the value set by ResourcePointDetect only raises the
                // weight.
                if (Global.Instance.EnablePush && reason.Agv != null && reason.Agv.CanBePush == true)
                {
                    var json = new JObject();
                    json.Add(new JProperty("SrcAgv", agv.Name));
                    LetterHelper.SendLetterTo(agv, reason.Agv, "推挤", json.ToString(), LetterPriority.Normal,
                       reply =>
                       {
                           if (reply.ReplyContent == "我将尝试走开")
                               agv.TempletePathRatioCache.ResetRatio(reason.RouteItem.PathDir);
                           if (reply.ReplyContent == "无法被推挤")
                               agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
                       });
                }
                else
                    agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
            }
            else if (reason.Suppose == Suppose.BySLock)
            {
                agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir, 2);
            }
            else if (reason.Suppose == Suppose.PathUnavailable)
            {
                agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
            }
            else if (reason.Suppose == Suppose.ByResourcePointOccupy)
            {
                // Set by ResourcePointDetect, so a failed resource-point check ends here as a
                // raise with argument 2.
                agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir, 2);
            }
            else if (reason.Suppose == Suppose.ByVirtualPath)
            {
                // A virtual-path block is left as it is, with no letter and no change of weight.
                return;
            }
            else if (reason.Suppose == Suppose.ByControlArea)/** 推走占据冲突区域的车 */
            {
                var controlArea = reason.ControlArea;
                // 占据冲突范围的其他小车
                var enter = controlArea.HitAgvs.Where(x => x != agv && x.Idle && (x.CacheRoute?.Empty == true || x.CacheRoute == null)).FirstOrDefault();
                if (enter != null)
                {
                    var json = new JObject();
                    json.Add(new JProperty("SrcAgv", agv.Name));

                    // The control area goes with the letter. When no candidate was found, this
                    // branch neither sends a letter nor changes a weight.
                    LetterHelper.SendLetterTo(agv, enter, "请离开冲突区", json.ToString(), LetterPriority.Normal,
                        reply =>
                        {
                            if (reply.ReplyContent == "我将尝试走开")
                                agv.TempletePathRatioCache.ResetRatio(reason.RouteItem?.PathDir);

                            if (reply.ReplyContent == "无法被推挤")
                                agv.TempletePathRatioCache.IncreaseRatio(agv, reason.RouteItem?.PathDir);
                        }, reason.ControlArea);
                }
            }
        }

        /// <summary>
        /// 碰撞假设，假设最近的那个两车不会碰撞,另一辆车加入到他的锁路由
        /// </summary>
        public static void CollisionSuppose()
        {

        }

        /// <summary>
        /// 以世界长度为单位
        /// </summary>
        /// <param name="route"></param>
        /// <param name="agv"></param>
        /// <returns></returns>
        public static double GetSpeed(this IRouteItem route, IAgv agv = null)
        {
            // Returns 0 when the path or its model is missing, or when the model is not an
            // IPathModel.
            if (route == null || route.Path == null || route.Path.Model == null) return 0;
            if (route.Path.Model is IPathModel pathModel)
            {
                double ret = 0;
                // The path model speed is scaled by the agv's gain. For example, a speed of 1.5
                // with a SpeedGain of 0.8 gives 1.2.
                ret = pathModel.AgvSpeed;
                if (agv != null)
                    ret *= agv.SpeedGain;
                return ret;
            }
            return 0;
        }

        /// <summary>
        /// 下一个路由项
        /// </summary>
        /// <returns></returns>
        public static IRouteItem Next(this IRouteItem routeItem, bool onlyNotCompleted = false, IRoute routeInner = null)
        {
            // Finds the item's position in a snapshot of the route's items and returns the entry
            // after it. routeInner lets the lookup run in a route other than the item's parent.
            if (routeItem == null || routeItem.Parent == null) return null;
            var route = routeInner == null ? routeItem.Parent : routeInner;
            if (route == null || route.Routes == null || route.Routes.Count == 0) return null;
            var list = route.Routes.ToListUL();
            var index = 0;
            var contained = false;
            foreach (IRouteItem item in list)
            {
                if (item == null)
                {
                    // Null entries still advance the index, so the position stays aligned with the
                    // snapshot list.
                    index++;
                    continue;
                }

                // EqualsWithCloneFrom is used for matching, so a clone of an item in the list also
                // finds its neighbour.
                if (item.EqualsWithCloneFrom(routeItem))
                {
                    contained = true;
                    break;
                }
                index++;
            }

            if (!contained) return null;
            var indexNext = index + 1;
            // For items [A, B, C], B gives C, while C, or an item not in the list, gives null.
            return (indexNext < 0 || indexNext >= list.Count) ? null : list[indexNext];
        }

        /// <summary>
        /// Route-first form of Next. It has no null-entry skip, and it still requires the item to
        /// have a Parent even though the route is passed in.
        /// </summary>
        public static IRouteItem Next(this IRoute route, IRouteItem routeItem)
        {
            if (routeItem == null || routeItem.Parent == null) return null;
            if (route == null || route.Routes == null || route.Routes.Count == 0) return null;
            var list = route.Routes.ToListUL();
            var index = 0;
            var contained = false;
            foreach (IRouteItem item in list)
            {
                if (item.EqualsWithCloneFrom(routeItem))
                {
                    contained = true;
                    break;
                }
                index++;
            }

            if (!contained) return null;
            var indexNext = index + 1;
            return (indexNext < 0 || indexNext >= list.Count) ? null : list[indexNext];
        }

        /// <summary>
        /// 上一个路由项
        /// </summary>
        /// <returns></returns>
        public static IRouteItem Prev(this IRouteItem routeItem, IRoute routeInner = null)
        {
            // Mirrors Next one step back, so the first item gives null. The backward walks in
            // ResourcePointDetect end at the route start this way.
            if (routeItem == null || routeItem.Parent == null) return null;
            var route = routeInner == null ? routeItem.Parent : routeInner;
            if (route == null || route.Routes == null || route.Routes.Count == 0) return null;
            var list = route.Routes.ToListUL();
            var index = 0;
            var contained = false;
            foreach (IRouteItem item in list)
            {
                if (item.EqualsWithCloneFrom(routeItem))
                {
                    contained = true;
                    break;
                }
                index++;
            }

            if (!contained) return null;
            var indexPrev = index - 1;
            return (indexPrev < 0 || indexPrev >= list.Count) ? null : list[indexPrev];
        }

        /// <summary>
        /// 是否为路由项是否为最后一个
        /// </summary>
        /// <returns></returns>
        public static bool IsLast(this IRouteItem routeItem)
        {
            if (routeItem == null || routeItem.Parent == null) return false;
            var route = routeItem.Parent;
            if (route == null || route.Routes == null || route.Routes.Count == 0) return false;
            // IndexOf is used here instead of EqualsWithCloneFrom, so an item found by Next only
            // through clone matching can still report false.
            var index = route.Routes.IndexOf(routeItem);
            if (index == -1) return false;
            return index == route.Routes.Count - 1;
        }

        /// <summary>
        /// 下一个路由是否需要停下
        /// [1]是末站必停
        /// [2]目标角度与当前路由目标角度反向（与180°相差10°内）必停
        /// [3]需要旋转必停
        /// [4]托举角度不为0必停
        /// </summary>
        /// <returns></returns>
        public static bool NextNeedStop(this IRouteItem routeItem)
        {
            // The last-item check must come first, because Next returns null there and the angle
            // test would then have nothing to compare.
            if (routeItem.IsLast()) return true;
            var next = routeItem.Next();
            if (next == null) return false;
            // Stops when the two target angles are about reversed. For example, 0 and 175 give a
            // difference of 175, |175-180| = 5 < 10, so the vehicle stops.
            if (next != null && Math.Abs(next.Decision.TargetAgvAngle.StdDiff2Angle(routeItem.Decision.TargetAgvAngle).Item2 - 180) < 10) return true;
            if (next.Decision?.NeedRotate == true) return true;
            // A missing Decision also counts as a stop, since the lifted comparison of null with 0
            // is true.
            if (next.Decision?.PalletRotateRadian != 0) return true;
            return false;
        }

        /// <summary>
        /// 其他（非自己）Agv是否在Station上
        /// </summary>
        /// <returns></returns>
        public static bool HaveOtherAgvByAgvOns(this SmartArray<IAgv> agvOns, IAgv agv)
        {
            if (agvOns == null || agvOns.Count == 0) return false;
            if (agv == null) return false;
            var list = agvOns.Distinct().ToList();
            // Decided from the raw count: two or more entries return true even if they are all
            // this agv, and a single entry returns true only when it is another vehicle.
            if (agvOns.Count > 1) return true;
            if (agvOns[0] != agv) return true;
            return false;
        }

        /// <summary>
        /// True when the station's resource point holds an SLock from another agv that ranks above
        /// this slock by SLock's &gt; operator, and whose cached route crosses this route item.
        /// </summary>
        public static bool SLockCollision(this ISLock slock, IRouteItem routeItem, IStation station)
        {
            if (slock == null) return false;
            if (routeItem == null) return false;
            var agv = routeItem?.Parent?.Agv;
            var any = station.ResPoint.SLocks.Where(x => x != null && x.Agv != agv && (x as SLock) > (slock as SLock) && CollisionRouteItem(x, routeItem)).Any();
            return any;
        }

        /// <summary>
        /// Passes only when no path of the route carries a RouteWith from a third agv, and no
        /// station's resource point is locked by one. A null route or a null agvOther fails.
        /// </summary>
        public static bool AllRouteClearExcept(this IRoute route, IAgv agvSelf, IAgv agvOther)
        {
            if (route == null || agvOther == null) return false;
            var failed = false;
            route.Routes.Foreach(routeItem =>
            {
                if (routeItem.Path.RouteWiths.Where(x => x?.RouteItem?.Parent?.Agv != agvOther && x?.RouteItem?.Parent?.Agv != agvSelf).Any())
                {
                    failed = true;
                    return true;
                }

                return false;
            });
            if (failed) return false;
            foreach (var station in route.Stations)
            {
                if (station.ResPoint.IsLock && station.ResPoint.LockAgv != agvSelf && station.ResPoint.LockAgv != agvOther)
                {
                    failed = true;
                    break;
                }
            }
            if (failed) return false;
            return true;
        }

        //获取碰撞距离
        public static double? GetDistanceToCollision(this IRoute route1, IRoute route2, out IStation firstStation)
        {
            // Returns the distance along route1 from the agv's current item to the first item that
            // collides with route2. It also gives the station entered just before that item.
            firstStation = null;
            if (route1?.Routes == null || route2?.Routes == null) return null;
            try
            {
                var pathList1 = route1.Routes?.SelectToList(x => x.Path);
                var pathList2 = route2.Routes?.SelectToList(x => x.Path);

                IPath firstPath = null;
                IRouteItem firstRouteItem = null;
                var intersection = pathList1.Intersect(pathList2).ToList();
                if (intersection?.Count == 0)
                {
                    // With no shared path, the first shared station is used instead, and the
                    // collision item is the route1 item that enters it.
                    var intersectionStation = route1.Stations.Intersect(route2.Stations).FirstOrDefault();
                    if (intersectionStation == null) return null;
                    firstRouteItem = route1.Routes.WhereFirstOrDefault(x => x.InStation == intersectionStation);
                }
                else
                {
                    // Sorts the shared paths by their position in route1, so the earliest
                    // collision along route1 wins.
                    firstPath = intersection.OrderBy(x => pathList1.IndexOf(x))?.FirstOrDefault();
                    firstRouteItem = route1.Routes.WhereFirstOrDefault(x => x.Path == firstPath);
                }

                var agv = route1.Agv;
                var agvCurRouteItem = agv?.CurRouteItem;
                if (agvCurRouteItem == null)
                {
                    // Without a current item, falls back to the item that enters the station under
                    // the agv's mark point.
                    if (agv.Location?.OnMarkPoint?.RelationSta == null) return null;
                    agvCurRouteItem = route1.Routes.WhereFirstOrDefault(x => x.InStation == agv.Location?.OnMarkPoint?.RelationSta);
                }
                firstStation = firstRouteItem?.Prev()?.InStation;
                var start = false;
                var dist = 0d;

                // Sums the remaining length of the current item, then the full Distance of each
                // item up to, but not including, the collision item. For current C (rest 2), then
                // X (3), Y (4) and collision item F, the sum is 2 + 3 + 4 = 9. If C is itself F,
                // the sum is 2.
                route1.Routes.Foreach(routeItem =>
                {
                    if (start)
                    {
                        if (routeItem.EqualsWithCloneFrom(firstRouteItem)) return true;
                        dist += routeItem.Distance;
                    }

                    if (routeItem.EqualsWithCloneFrom(agvCurRouteItem))
                    {
                        dist += routeItem.RestLength;
                        start = true;
                        if (routeItem.EqualsWithCloneFrom(firstRouteItem)) return true;
                    }
                    return false;
                });

                // Converted with API.ToWorldSize. If the current item is never found, nothing is
                // summed and the result is the converted zero.
                return API.ToWorldSize(dist);
            }
            catch
            {
                // Any exception during the search yields null, just as when no collision point
                // exists.
                return null;
            }
        }

        /// <summary>
        /// Reports opposing traffic: true when the slock holder's cached route uses the same path
        /// as this item, or as the item after it, but enters from a different end.
        /// </summary>
        public static bool CollisionRouteItem(this ISLock slock, IRouteItem _routeItem)
        {
            if (_routeItem == null) return false;
            if (slock.Agv == null) return false;
            if (slock.Agv.CacheRoute == null || slock.Agv.CacheRoute.Empty) return false;
            var routeSelf = slock.Agv.CacheRoute;
            IRouteItem _routeItemNext;
            var listCache = routeSelf?.Routes?.ToListUL();
            var routeItem = listCache.Where(x => x.Path == _routeItem.Path).FirstOrDefault();
            // Compares InFrom on the same path. For example, the holder enters path P from one end
            // while this item enters P from the other.
            if (routeItem != null && routeItem.PathDir.InFrom != _routeItem.PathDir.InFrom)
                return true;
            _routeItemNext = _routeItem.Next();
            if (_routeItemNext != null)
            {
                var routeItemNext = listCache.Where(x => x.Path == _routeItemNext.Path).FirstOrDefault();
                if (routeItemNext != null && routeItemNext.PathDir.InFrom != _routeItemNext.PathDir.InFrom)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first other agv whose position matches the station position by PointEquals
        /// with argument 1, or null when none does.
        /// </summary>
        public static IAgv GetBlockAgv(this IStation station, IAgv agv)
        {
            if (station == null || agv == null) return null;
            IAgv other = null;
            Global.Instance.Agvs.Foreach(agvTmp =>
            {
                if (agvTmp == agv) return false;
                if (station.Position.PointEquals(agvTmp.Position, 1))
                {
                    other = agvTmp;
                    return true;
                }
                return false;
            });
            return other;
        }

        /// <summary>
        /// Looks at agvs on the same Network as agv, not counting agv itself, and reports whether
        /// any of them matches the station position by PointEquals with argument 1.
        /// </summary>
        public static bool HaveOtherAgv(this IStation station, IAgv agv)
        {
            if (station == null || agv == null) return false;
            if (station.AgvOns?.Count > 0) HaveOtherAgvByAgvOns(station.AgvOns, agv);
            var have = false;
            Global.Instance.Agvs.Foreach(agvTmp =>
            {
                if (agvTmp.Network != agv.Network) return false;
                if (agvTmp == agv) return false;
                if (station.Position.PointEquals(agvTmp.Position, 1))
                {
                    have = true;
                    return true;
                }
                return false;
            });
            return have;
        }
    }
}
