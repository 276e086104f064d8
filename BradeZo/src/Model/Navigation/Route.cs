/*
 * Holds one AGV's navigation route as an ordered list of route items built from a ViVi's
 * PathInfos, with two swing items placed ahead of a path whose decision carries a pair of swings.
 * Each constructor and ReplaceFrom fills Routes, then recomputes Distance from item lengths and
 * gives every item a cumulative RouteRatio, which GetRatio later reads. The finishing methods walk
 * Routes in order and pass each passed item to RemoveRouteWith and RemoveRouteItem, which release
 * path, resource-point, area-lock and control-area state before the item is marked complete.
 * Release and Kill tear down the same state for every item and dispose the ViVi clone chain.
 * Routes and items derived from one another are matched through their CloneFrom links rather than
 * by reference.
 */
namespace BradeZo.Model.Navigation
{
    using Newtonsoft.Json.Linq;
    using BradeZo.Dispatch.LowCode.Nodes.Logic;
    using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetMethodNode;
    using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetPropertySmartNode;
    using BradeZo.Items;
    using BradeZo.Model.Interface;
    using BradeZo.Model.TaskInfo;
    using BradeZo.Modules.Algorithm;
    using BradeZo.Viewer.View;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Global = BradeZo.Model.Global;

    public class Route : IRoute
    {
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // JObject.ToString() writes Newtonsoft's default indented JSON of the snapshot built
            // by ToJsonObject.
            var jsonObj = ToJsonObject();
            return jsonObj.ToString();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public JObject ToJsonObject()
        {
            // Builds a flat snapshot: AGV name and record count, converted length, generator
            // statistics, start and target marks, every station mark and one nested object per
            // route item.
            var jobj = new JObject();
            jobj.Add(new JProperty("Agv", Agv.Name));
            // Agv must be set and be a BradeZo.Items.Agv, or this line throws.
            jobj.Add(new JProperty("CountInMin", (this.Agv as BradeZo.Items.Agv).GetNavigateRecordCount()));
            // Distance is kept in internal units and converted by API.ToWorldSize only for output.
            jobj.Add(new JProperty("Length", API.ToWorldSize(Distance)));
            jobj.Add(new JProperty("Count", Count));
            jobj.Add(new JProperty("GeneratorTime", GeneratorTime.ToString("yyyy-MM-dd HH:mm:ss")));
            jobj.Add(new JProperty("GenerateNumber", GenerateNumber));
            jobj.Add(new JProperty("CalcRatioDistCount", CalcRatioDistCount));
            jobj.Add(new JProperty("RemoveViVisCount", RemoveViVisCount));
            // Each (depth, value) pair becomes "depth,value" with the value at two decimals, e.g.
            // (3, 0.456) gives "3,0.46" under a culture that uses a dot.
            jobj.Add(new JProperty("EveryDepthViVisCount", (EveryDepthViVisCount.Select(x=>x.Item1+","+x.Item2.ToString("0.00"))).ToList()));
            jobj.Add(new JProperty("CostTime", CostTime));
            // With no route items FromSta and ToSta are null, so Src and Target are written as
            // null.
            jobj.Add(new JProperty("Src", FromSta?.MarkPointValueMirror));
            jobj.Add(new JProperty("Target", ToSta?.MarkPointValueMirror));

            // The Stations getter may yield null entries, which come out as null marks here.
            jobj.Add(new JProperty("Stations", (Stations.Select(x => x.MarkPointValueMirror)).ToList()));

            var jarr = new JArray();
            // Items are written in Routes order, swing items included.
            this.Routes.Foreach(routeItem => {
                jarr.Add(routeItem.ToJsonObject());
            });

            jobj.Add(new JProperty("Routes", jarr));

            return jobj;
        }

        /// <summary>
        /// Points at the route this one was derived from; the ViVi constructor and ReplaceFrom set
        /// it to this route itself, and Release sets it to null. GetCloneRoot and
        /// EqualsWithCloneFrom follow it.
        /// </summary>
        public IRoute CloneFrom { get; set; }

        /// <summary>
        /// 关联AGV
        /// </summary>
        [LowCodeProperty("关联AGV", PropertyRWEnum.RW)]
        public IAgv Agv { get; set; }

        [LowCodeProperty("关联任务", PropertyRWEnum.RW)]
        public ITaskEntity Task { get; set; }

        /// <summary>
        /// Source of the PathInfos that the items are built from and the parent of the decisions
        /// made for swing items; FreeViVi disposes its clone ancestors.
        /// </summary>
        public IViViItem ViVi { get; set; }
        /// <summary>
        /// Taken from the last PathInfo's out station in the ViVi constructor, or copied from the
        /// origin in the clone constructor.
        /// </summary>
        public IStation TargetStation { get; set; }
        /// <summary>
        /// 站点
        /// </summary>
        [LowCodeProperty("导航路径包含的站点列表", PropertyRWEnum.RW)]
        public List<IStation> Stations
        {
            // Rebuilt on each read: the first item's InStation followed by every item's
            // OutStation, so n items give n+1 stations, e.g. A→B and B→C give [A, B, C].
            get
            {
                // An empty route gives an empty list instead of a single null entry.
                if (Routes.Count == 0)
                    return new List<IStation>();

                var routeArr = Routes.ToList();
                var stations = new List<IStation>();
                stations.Add(routeArr.FirstOrDefault()?.InStation);
                // A null item contributes a null entry rather than being skipped.
                stations.AddRange(routeArr.Select(x => x?.OutStation));
                return stations;
            }
        }

        /// <summary>
        /// 完成
        /// </summary>
        [LowCodeProperty("导航路径完成", PropertyRWEnum.RW)]
        public bool Finished { get; set; }

        /// <summary>
        /// 路径总长度
        /// </summary>
        [LowCodeProperty("导航路径长度", PropertyRWEnum.RW)]
        public double Distance { get; set; }

        /// <summary>
        /// Set to the current time by the ViVi constructor and inherited from the origin by the
        /// clone constructor.
        /// </summary>
        public DateTime GeneratorTime { get; set; }


        /// <summary>
        /// Passed to SLock_UnLock when RemoveRouteItem frees a station, and handed on to clones and
        /// to the replacement route in ReplaceFrom.
        /// </summary>
        public ISLock CurSLock { get;set;}

        /// <summary>
        /// 计算每段比例耗时
        /// </summary>
        /// <returns></returns>
        public double GetRatioDist()
        {
            // Sums a weighted cost over the items still to run: (ratio + 1) × PathLength × three
            // multipliers + an additive term. For ratio 0.5, length 10, multipliers 1 and additive
            // 2, an item costs 1.5 × 10 + 2 = 17.
            double distSum = 0d;

            double ratioMovement = 1;
            double routeDirectionCollisionRatio = 1;
            double swingRatio = 1;
            double movementRatioAdd = 0;

            this.Routes.Foreach(routeItem =>
            {
                // Completed items, and items whose UseRatio has reached EndRatio, add nothing.
                if (routeItem.Completed || routeItem.UseRatio == routeItem.EndRatio)
                    return false;

                double dist = 0;

                //就算后面会被寻址器重新分配线程, 他们也是不会触发实际的计算动作的
                var ratio = RouteAPICollection.Instance.GetRouteAPI<RouteRatios>()?.RatioFunc.Invoke(null, routeItem.PathDir, routeItem.Decision, ViVi, true);

                // Items without a Decision are skipped after the ratio call and add nothing.
                if (routeItem.Decision == null)
                    return false;

                (movementRatioAdd
                , ratioMovement
                , routeDirectionCollisionRatio
                , swingRatio) = ViViItem.GetRatios(routeItem.Decision, this.Agv);

                // A missing ratio marks the whole route as unusable with double.MaxValue, and the
                // true return ends the summing at this item.
                if (ratio == null)
                {
                    distSum = double.MaxValue;
                    return true;
                }

                dist = (ratio.Value + 1) * routeItem.Path.PathLength * ratioMovement * routeDirectionCollisionRatio * swingRatio + movementRatioAdd;
                distSum += dist;

                return false;
            });

            return distSum;
        }


        /// <summary>
        /// Follows CloneFrom links up to the first route whose CloneFrom is null, or that links to
        /// itself. For C→B→A with A.CloneFrom == A, the walk steps C, B, A, then A again; prev ==
        /// ret then stops it and returns A. A null route gives null.
        /// </summary>
        public IRoute GetCloneRoot(IRoute route)
        {
            if (route == null)
                return null;

            IRoute ret = route;
            IRoute prev = null;
            while (true)
            {
                if (prev == ret)
                    break;

                if (ret?.CloneFrom != null)
                {
                    prev = ret;
                    ret = ret.CloneFrom;
                }
                else
                {
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Tries cheap matches first: same object, either side being the other's CloneFrom, or a
        /// shared CloneFrom. Only then does it compare clone roots. A null other never matches,
        /// because its root is null while this route's root is not.
        /// </summary>
        public bool EqualsWithCloneFrom(IRoute other) {
            if(this == other)
                return true;
            else if (this.CloneFrom != null && this.CloneFrom == other)
                return true;
            else if (other?.CloneFrom != null && this == other?.CloneFrom)
                return true;
            else if (this.CloneFrom != null && this.CloneFrom == other?.CloneFrom)
                return true;
            else
            {
                var thisRoot = GetCloneRoot(this);
                var otherRoot = GetCloneRoot(other);
                if (thisRoot == otherRoot)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 获取与当前位置匹配的路径
        /// </summary>
        /// <param name="path"></param>
        /// <param name="skipFinished"></param>
        /// <returns></returns>
        public IRouteItem GetCurrentRouteItem(IPath path, bool skipFinished = true)
        {
            // A null path matches nothing.
            if (path == null)
                return null;

            //异常分支
            // Route1=> 1- 2- 3-4-
            // Route2=> 1-"2-3-4"-5- 
            // 情况分析
            // 1- 在读取AGV.Location.OnPath时, 会读取到Path2, 不正常, 故需要记录之前的路径
            return skipFinished ?
                Routes.WhereFirstOrDefault(x => x.Path == path && !x.Completed) :
                Routes.WhereFirstOrDefault(x => x.Path == path);
        }

        /// <summary>
        /// Completes every item up to and including the one that matches lastPrev by clone
        /// identity. For items A1…E1 and lastPrev C1, A1 and B1 are released and completed, C1 is
        /// released and the walk ends, and D1 and E1 stay untouched.
        /// </summary>
        public void FinishLastRouteItems(IRouteItem lastPrev)
        {
            //优化,当当前还未出发时,忽略操作
            if (lastPrev == null)
                return;
            else if (!Routes.WhereAny(x => x.EqualsWithCloneFrom(lastPrev)))
                return;

            // Walks in route order; only the branch for the matching item returns true to end the
            // walk.
            Routes.Foreach(routeItem =>
            {
                //修复, 如果前一个在执行，不应该直接LockClear
                if (routeItem.EqualsWithCloneFrom(lastPrev))
                {
                    // The path's route-with entry and the resource points are released before the
                    // item is flagged completed.
                    RemoveRouteWith(routeItem);
                    RemoveResPoints(routeItem);
                    // Setting UseRatio to EndRatio makes GetRatioDist and the unfinished-item
                    // checks in RemoveRouteItem treat the item as fully run.
                    routeItem.UseRatio = routeItem.EndRatio;
                    routeItem.Completed = true;
                    return true;
                }
                else if (routeItem.Completed)
                {
                    // Already completed items are not released again; only their UseRatio is
                    // brought to EndRatio.
                    routeItem.UseRatio = routeItem.EndRatio;
                    return false;
                }
                else // 第一个LastPrev == null
                {
                    //在Routes{A1B1C1D1E1}
                    //空区状态: lastPrev == null => A1
                    //第二个状态: lastPrev == A1 => B1
                    //第三个状态: lastPrev == B1 => C1
                    //第三个状态: lastPrev == C1 => D1
                    //第五个状态: lastPrev == D1 => E1
                    //只保证执行过的BG点会被释放掉
                    //线编码站点Stack2=> Route 1:C1, Route 2: C2, 所以遍历需要遍历到Route的终点
                    RemoveRouteWith(routeItem);
                    RemoveResPoints(routeItem);
                    routeItem.UseRatio = routeItem.EndRatio;
                    routeItem.Completed = true;

                    //修复, 如果前一个也是当前段路径的场合
                    if (routeItem.EqualsWithCloneFrom(lastPrev))
                        return true;
                    else
                        return false;
                }
            });
        }


        /// <summary>
        /// 解除匹配到的路径
        /// 线路: Start-S1-S2-End
        /// S2是起始路径
        /// 入参: S1
        /// 所以需要找到最后一个同名站点, 释放所有路径
        /// </summary>
        /// <param name="mark"></param>
        public IRouteItem FinishLastRouteItems(string mark)
        {
            // Prefers the first item ending at the mark that is not yet fully done, and falls back
            // to the first item ending there at all. The chosen item, possibly null, is finished
            // up to and returned.
            var routeItem = this.Routes.WhereFirstOrDefault(x => x?.OutStation?.MarkPointValueMirror == mark && (!x.Completed || x.UseRatio != x.EndRatio));
            if (routeItem != null)
                FinishLastRouteItems(routeItem);
            else
            {
                // If no item ends at the mark, routeItem stays null and the overload returns
                // without changing anything.
                routeItem = this.Routes.WhereFirstOrDefault(x => x?.OutStation?.MarkPointValueMirror == mark);
                FinishLastRouteItems(routeItem);
            }

            return routeItem;
        }


        /// <summary>
        /// 解除匹配到的路径
        /// </summary>
        /// <param name="mark"></param>
        public void FinishLastRouteItems2(string mark)
        {
            // Unlike the string overload above, this completes only the unfinished items before
            // the first item whose OutStation.Mark equals mark; that item and all later ones are
            // left as they are. It compares Mark, not MarkPointValueMirror.
            Routes.Foreach(routeItem =>
            {
                if (routeItem.OutStation.Mark == mark)
                    return true;

                if (!routeItem.Completed)
                {
                    RemoveRouteWith(routeItem);
                    RemoveResPoints(routeItem);
                    routeItem.UseRatio = routeItem.EndRatio;
                    routeItem.Completed = true;
                }

                return false;
            });
        }

        /// <summary>
        /// 判断是否存在站点
        /// </summary>
        /// <param name="station"></param>
        /// <returns></returns>
        public bool ContainsStation(IStation station)
        {
            // Matches the station at either end of any item.
            return Routes.WhereAny(x => x.InStation == station || x.OutStation == station);
        }

        /// <summary>
        /// 判断是否存在路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool ContainsPath(IPath path)
        {
            return Routes.WhereAny(x => x.Path == path);
        }

        /// <summary>
        /// 获取站点序号
        /// </summary>
        /// <param name="station"></param>
        /// <returns></returns>
        public IRouteItem IndexOfStation(IStation station)
        {
            // Returns an item, not a position: the first item when the station is the route's
            // start, otherwise the first item ending at the station. For A→B, B→C, station B
            // returns the A→B item and C returns the B→C item.
            if (Routes.Count > 0 && Routes.FirstOrDefault().InStation == station)
                return Routes.FirstOrDefault();

            return Routes.WhereFirstOrDefault(x => x.OutStation == station);
        }

        /// <summary>
        /// 获取站点序号
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IRouteItem IndexOfPath(IPath path)
        {
            // A null path gives null instead of searching.
            if (path == null)
                return null;

            return Routes.WhereFirstOrDefault(x => x.Path == path);
        }

        /// <summary>
        /// Counts every item, swing items included.
        /// </summary>
        public int Count => Routes.Count;

        public IRouteItem this[int idx]
        {
            get
            {
                // An out-of-range index returns null instead of throwing.
                if (idx < 0 || idx >= Count)
                    return null;
                return Routes[idx];
            }
        }

        /// <summary>
        /// 起始站点
        /// </summary>
        [LowCodeProperty("导航路径起点", PropertyRWEnum.RO)]
        public IStation FromSta => Routes?.FirstOrDefault()?.InStation;
        /// <summary>
        /// 结束站点
        /// </summary>
        [LowCodeProperty("导航路径终点", PropertyRWEnum.RO)]
        public IStation ToSta => Routes?.LastOrDefault()?.OutStation;


        /// <summary>
        /// 输出文本
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // An empty route prints a single space; otherwise it prints each item's InMark and
            // then the last OutMark, e.g. "A - B - C".
            if (Routes.Count == 0)
                return " ";

            var marks = new List<string>();
            Routes.Foreach(route =>
            {
                marks.Add(route.InMark);
            });

            IRouteItem last = Routes[Routes.Count - 1];
            marks.Add(last.OutMark);
            return string.Join(" - ", marks);
        }

        /// <summary>
        /// 添加转弯路径
        /// </summary>
        /// <param name="path"></param>
        /// <param name="prevPath"></param>
        /// <param name="routeOrigin"></param>
        /// <returns>转弯路径长度</returns>
        public double AddSwings((ValueTuple<int, int>, IPathDir, Decision) path, (ValueTuple<int, int>, IPathDir, Decision)? prevPath, IRoute routeOrigin)
        {
            // Adds two swing items ahead of the path's own item when its decision has exactly two
            // swings and a previous path exists. It returns their combined PathLength, or 0 when
            // nothing is added.
            double swingDistance = 0;
            RouteItem routeItem = null;
            // A path without a decision never gets swings.
            if (path.Item3 == null)
                return swingDistance;

            // The swing decisions take their device and angles from the previous decision, so the
            // first path of a route never gets swings.
            if (path.Item3.Swings != null && path.Item3.Swings.Count == 2 && prevPath.HasValue)
            {
                var prev = prevPath.Value;

                //第一段转弯路径
                var firstSwing = path.Item3.Swings[0];
                routeItem = new RouteItem();
                routeItem.Parent = this;
                routeItem.CloneFromParent = routeOrigin;
                routeItem.Path = firstSwing.Path;
                // Swing indices come from the stations' CurrentIdx, not from a PathInfos index
                // pair.
                routeItem.StartIdx = firstSwing.InStation.CurrentIdx;
                routeItem.EndIdx = firstSwing.OutStation.CurrentIdx;
                routeItem.PathDir = firstSwing;

                var decision = new Decision();
                decision.Parent = ViVi;
                decision.Info = new Decision.BaseInfo(prev.Item3.Info.Dev, prev.Item3.TargetAgvAngle, prev.Item3.TargetPalletAngle, firstSwing, prev.Item2);
                decision.Action = ActionMode.Go;
                decision.CanRoute = true;
                decision.WorkAngle = prev.Item3.WorkAngle;
                // TargetAgvAngle is the swing's OutAngle minus the work angle, normalized by
                // AngleStd, e.g. OutAngle 90 and WorkAngle 30 give AngleStd(60).
                decision.MergeIntoAngle = DecisionHelper.GetMegerIntoAngle(decision, decision.WorkAngle.Value);
                decision.TargetAgvAngle = GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - decision.WorkAngle.Value);
                decision.PassMovements.AddRange(prev.Item3.PassMovements);
                routeItem.Decision = decision;

                // CloneFrom is the origin item with the same Path, StartIdx, EndIdx and PathDir,
                // or null. When a constructor passes this route, the search covers only the items
                // already added.
                if (routeOrigin != null)
                {
                    routeItem.CloneFrom = routeOrigin.Routes.WhereFirstOrDefault(x => x.Path == routeItem.Path
                                                            && x.StartIdx == routeItem.StartIdx
                                                            && x.EndIdx == routeItem.EndIdx
                                                            && x.PathDir == routeItem.PathDir);
                }

                // This running length is discarded later, because the constructors recompute
                // Distance from item Length.
                swingDistance += firstSwing.Path.PathLength;
                Routes.Add(routeItem);

                //第二段转弯路径
                var secondSwing = path.Item3.Swings[1];
                routeItem = new RouteItem();
                routeItem.Parent = this;
                routeItem.CloneFromParent = routeOrigin;
                routeItem.Path = secondSwing.Path;
                routeItem.StartIdx = secondSwing.InStation.CurrentIdx;
                routeItem.EndIdx = secondSwing.OutStation.CurrentIdx;
                routeItem.PathDir = secondSwing;

                decision = new Decision();
                decision.Parent = ViVi;
                decision.Info = new Decision.BaseInfo(prev.Item3.Info.Dev, prev.Item3.TargetAgvAngle, prev.Item3.TargetPalletAngle, secondSwing, firstSwing);
                decision.Action = ActionMode.Go;
                decision.CanRoute = true;
                // The second swing runs with the work angle turned half a turn, e.g. a previous
                // WorkAngle of 30 gives AngleStd(210).
                decision.WorkAngle = GeometryHelper.AngleStd(prev.Item3.WorkAngle.Value + 180);
                decision.MergeIntoAngle = DecisionHelper.GetMegerIntoAngle(decision, decision.WorkAngle.Value);
                decision.TargetAgvAngle = GeometryHelper.AngleStd(decision.Info.CurPath.OutAngle - decision.WorkAngle.Value);
                // Unlike the first swing, the pass movements come from the current path's
                // decision.
                decision.PassMovements.AddRange(path.Item3.PassMovements);
                routeItem.Decision = decision;

                if (routeOrigin != null)
                {
                    routeItem.CloneFrom = routeOrigin.Routes.WhereFirstOrDefault(x => x.Path == routeItem.Path
                                                            && x.StartIdx == routeItem.StartIdx
                                                            && x.EndIdx == routeItem.EndIdx
                                                            && x.PathDir == routeItem.PathDir);
                }

                swingDistance += secondSwing.Path.PathLength;
                Routes.Add(routeItem);

                // Mutates the current path's decision so that its previous path is the second
                // swing, which places the main item after both swings.
                path.Item3.Info.PrevPath = secondSwing;
            }

            return swingDistance;
        }

        /// <summary>
        /// 路径列表
        /// </summary>
        [LowCodeProperty("导航路径列表", PropertyRWEnum.RW)]
        public RouteHelper.SmartArray<IRouteItem> Routes { get; set; } = new RouteHelper.SmartArray<IRouteItem>();

        /// <summary>
        /// 路径生成次数
        /// </summary>
        public int GenerateNumber { get; set; } = 0;
        /// <summary>
        /// 计数比例长度
        /// </summary>
        public int CalcRatioDistCount { get; set; } = 0;
        /// <summary>
        /// 删除ViVi次数
        /// </summary>
        public int RemoveViVisCount { get; set; } = 0;
        /// <summary>
        /// 记录删除点键值对
        /// </summary>
        public List<(int, double)> EveryDepthViVisCount { get; set; } = new List<(int, double)>();

        /// <summary>
        /// 记录生成路径耗时
        /// </summary>
        public double CostTime { get; set; } = -1;


        /// <summary>
        /// 记录当前生成路径的优先级
        /// </summary>
        public int VirtualAreaLockPriority { get; set; } = -1;

        /// <summary>
        /// Leaves Routes empty and CloneFrom null.
        /// </summary>
        public Route() { }

        /// <summary>
        /// Builds a fresh route from a ViVi, taking the AGV from vivi.Parent when it has one and
        /// from _agv otherwise. CloneFrom is set to this route, so it is its own clone root. The
        /// loop needs a non-null vivi with PathInfos.
        /// </summary>
        public Route(IViViItem vivi, IAgv _agv)
        {
            Agv = vivi?.Parent?.Agv == null ? _agv : vivi?.Parent?.Agv;
            ViVi = vivi;
            CloneFrom = this;
            GeneratorTime = DateTime.Now;
            if (vivi?.Parent != null)
            {
                GenerateNumber = vivi.Parent.GenerateNumber;
                CalcRatioDistCount = vivi.Parent.CalcRatioDistCount;
                RemoveViVisCount = vivi.Parent.RemoveViVisCount;
                EveryDepthViVisCount = vivi.Parent.EveryDepthViVisCount;
                CostTime = vivi.Parent.CostTime;
            }
            
            // With no PathInfos, LastOrDefault yields a default tuple whose Item2 is null, so
            // TargetStation is null.
            TargetStation = vivi?.PathInfos?.LastOrDefault().Item2?.OutStation;

            double totalDistance = 0;
            (ValueTuple<int, int>, IPathDir, Decision)? prevPath = default;
            var idx = 0;

            // Swing items are added before each path's own item, keeping them in travel order.
            foreach (var path in vivi.PathInfos)
            {
                totalDistance += AddSwings(path, prevPath, this);
                RouteItem routeItem = new RouteItem();
                routeItem.Parent = this;
                routeItem.CloneFromParent = this;
                routeItem.Path = path.Item2?.Path;
                // The main item's indices come from the PathInfos index pair.
                routeItem.StartIdx = path.Item1.Item1;
                routeItem.EndIdx = path.Item1.Item2;
                routeItem.PathDir = path.Item2;
                routeItem.Decision = path.Item3;

                //寻址完成后, CloneFrom还是自身
                routeItem.CloneFrom = routeItem;

                Routes.Add(routeItem);
                prevPath = path;
                ++idx;
            }

            //重新计算总路径: 修复了由于寻址器的缘故数值产生变化
            totalDistance = 0;
            // Distance is the sum of item Length, which includes swing items.
            Routes.Foreach(routeItem =>
            {
                totalDistance += routeItem.Length;
            });
            Distance = totalDistance;

            double useDistance = 0;
            // RouteRatio is the cumulative remaining length over the total: fresh items of length
            // 10 and 30 get 10/40 = 0.25 and 40/40 = 1. If every Length is 0, each ratio is 0/0 =
            // NaN.
            Routes.Foreach(routeItem =>
            {
                useDistance += routeItem.Length * (routeItem.EndRatio - routeItem.UseRatio);
                routeItem.RouteRatio = useDistance / totalDistance;
            });
        }

        /// <summary>
        /// Copies part of routeOrigin. Copying starts at the first unfinished item leaving station1
        /// that is not splitItem. It stops before the first unfinished item leaving station2, or
        /// without station2, before the first unfinished item with splitItem's stations. Copied
        /// items inherit state from their matching origin items.
        /// </summary>
        public Route(IRoute routeOrigin, IStation station1, IStation station2, IRouteItem splitItem = null)
        {
            Agv = routeOrigin.Agv;
            TargetStation = routeOrigin.TargetStation;
            Task = routeOrigin.Task;
            ViVi = routeOrigin.ViVi;
            CloneFrom = routeOrigin;
            CurSLock = routeOrigin.CurSLock;
            VirtualAreaLockPriority = routeOrigin.VirtualAreaLockPriority;
            // The clone gets a fresh area-lock priority when the origin had none.
            if (VirtualAreaLockPriority == -1)
                VirtualAreaLockPriority = AreaLockHelper.GetAreaLockIndex();

            GeneratorTime = routeOrigin == null ? DateTime.Now : routeOrigin.GeneratorTime;
            if (routeOrigin != null)
            {
                GenerateNumber = routeOrigin.GenerateNumber;
                CalcRatioDistCount = routeOrigin.CalcRatioDistCount;
                RemoveViVisCount = routeOrigin.RemoveViVisCount;
                EveryDepthViVisCount = routeOrigin.EveryDepthViVisCount;
                CostTime = routeOrigin.CostTime;
            }
            
            double totalDistance = 0;
            (ValueTuple<int, int>, IPathDir, Decision)? prevPath = default;
            bool find = false;
            var paths = ViVi.PathInfos.ToList();
            // Walks the origin through its enumerator, which yields its Routes in order.
            foreach (var route in routeOrigin)
            {
                /*** 该逻辑只用于筛选原始路径, 用于克隆 ***/
                if (route != null && route.InStation == station1 && !route.Completed && !route.EqualsWithCloneFrom(splitItem))
                    find = true;
                // The stop checks run before the copy, so the item that causes the break is never
                // copied.
                if (station2 != null)
                {
                    if (!route.Completed && route.InStation == station2)
                    {
                        // A route that starts and ends at the same station does not stop at
                        // station2, so a return through it does not cut the copy short.
                        if (!(routeOrigin.FromSta == routeOrigin.ToSta))
                            break;
                    }
                }
                else if (splitItem != null)
                {
                    if (!route.Completed)
                    {
                        if (route.InStation == splitItem.InStation && route.OutStation == splitItem.OutStation)
                            break;
                    }
                }
                /*** 该逻辑只用于筛选原始路径 ***/
                if (!find)
                    continue;

                RouteItem routeItem = new RouteItem();
                routeItem.Parent = this;
                routeItem.CloneFromParent = routeOrigin;
                routeItem.Path = route.Path;
                routeItem.StartIdx = route.InStation.CurrentIdx;
                routeItem.EndIdx = route.OutStation.CurrentIdx;
                routeItem.PathDir = route.PathDir;
                routeItem.Decision = route.Decision;

                //克隆完成后, CloneFrom 是原始被克隆路径
                var _cloneItem = routeOrigin.Routes.WhereFirstOrDefault(x => x.Path == routeItem.Path
                                                        && x.StartIdx == routeItem.StartIdx
                                                        && x.EndIdx == routeItem.EndIdx
                                                        && x.PathDir == routeItem.PathDir);
                // The clone item takes its identity and progress (ID, ratios, completion,
                // CanRunRatio, NeedSplit) from the origin item it was matched to; unmatched items
                // keep their defaults.
                routeItem.CloneFrom = _cloneItem;
                if (_cloneItem != null)
                {
                    routeItem.ID = _cloneItem.ID;
                    routeItem.UseRatio = _cloneItem.UseRatio;
                    routeItem.EndRatio = _cloneItem.EndRatio;
                    routeItem.Completed = _cloneItem.Completed;
                    routeItem.CanRunRatio = _cloneItem.CanRunRatio;
                    routeItem.NeedSplit = _cloneItem.NeedSplit;
                }

                // CanRunRatio caps the run, e.g. 0.6 makes EndRatio 0.6, so the item counts as
                // done once UseRatio reaches 0.6.
                if (routeItem.CanRunRatio != null)
                    routeItem.EndRatio = (double)routeItem.CanRunRatio;
                
                if (route.Path != null)
                    totalDistance += route.Path.PathLength;

                Routes.Add(routeItem);
            }

            //重新计算总路径: 修复了由于寻址器的缘故数值产生变化
            totalDistance = 0;
            Routes.Foreach(routeItem =>
            {
                totalDistance += routeItem.Length;
            });
            Distance = totalDistance;

            double useDistance = 0;
            // Same cumulative remaining ratio as the ViVi constructor, now net of progress:
            // lengths 10 (UseRatio 0.5) and 30 (fresh) give 5/40 = 0.125 and 35/40 = 0.875.
            Routes.Foreach(routeItem =>
            {
                useDistance += routeItem.Length * (routeItem.EndRatio - routeItem.UseRatio);
                routeItem.RouteRatio = useDistance / totalDistance;
            });
        }

        public double Radio { get; set; }

        /// <summary>  给自己换线 </summary>
        /// <param name="route"></param>
        public void ReplaceFrom(IRoute route, IRouteItem curRouteItem)
        {
            double totalDistance = 0;

            #region 保存之前线路状态---开始
            var inStation = route?.Routes?.FirstOrDefault()?.InStation; //获取新换线路路径起点站点 -- 确认换线位置

            var _prevRouteItems = new List<IRouteItem>();
            var _prevPaths = new List<(ValueTuple<int, int>, IPathDir, Decision)>();
            
            if (Routes != null)
            {
                int lastIndex = -1;
                // An item counts as passed when UseRatio has reached EndRatio or it is completed.
                // The last such item ending at the switch station is taken, so a station visited
                // twice keeps the later visit.
                var lastPass = Routes.Where(x => x.OutStation == inStation && (x.UseRatio >= x.EndRatio || x.Completed)).LastOrDefault(); //获取旧路线该点的最后的通过点 ,通过点换线得了，优先
                if (lastPass != null)
                {
                    lastIndex = Routes.IndexOf(lastPass);
                    if (lastIndex != -1)
                        _prevRouteItems.AddRange(Routes.Take(lastIndex + 1));
                }
                // lastIndex counts Routes items including swings, so only the kept items that have
                // their own PathInfos entry decide how many leading PathInfos are kept.
                if (lastIndex != -1)
                {
                    // Example: kept items A, swing S1, swing S2, B give a keepCount of 2, because
                    // swing decisions are created in AddSwings and never appear in PathInfos.
                    var keepCount = Routes.Take(lastIndex + 1).Count(x => ViVi.PathInfos.Any(p => p.Item3 == x.Decision && p.Item2 == x.PathDir));
                    _prevPaths.AddRange(ViVi.PathInfos.Take(keepCount));
                }
            }

            Routes.Clear(); //清理旧路线
            CloneFrom = this;
            // The ViVi object stays the same; only its PathInfos and Routes lists are replaced in
            // place.
            ViVi.PathInfos.Clear();
            ViVi.Routes.Clear();
            ViVi.PathInfos.AddRange(route.ViVi.PathInfos); //ViVi赋值
            ViVi.Routes.AddRange(route.ViVi.Routes);
            ViVi.LastIndexCache = ViVi.Routes.Last();
            (ValueTuple<int, int>, IPathDir, Decision)? prevPath = default;

            // The new route now points back to this one, so the two match in EqualsWithCloneFrom
            // through the direct CloneFrom check.
            route.CloneFrom = this;
            route.CurSLock = CurSLock;
            route.VirtualAreaLockPriority = VirtualAreaLockPriority;

            if (route.VirtualAreaLockPriority == -1)
                route.VirtualAreaLockPriority = AreaLockHelper.GetAreaLockIndex();

            #region 将以前的路径插入
            // Kept items go in before the loop so they stay ahead of the rebuilt items.
            if (_prevRouteItems.Count > 0)
                Routes.AddRange(_prevRouteItems);
            #endregion
            #endregion

            // Only the new PathInfos are walked here, because the kept prefix is inserted after
            // the loop.
            foreach (var path in ViVi.PathInfos)
            {
                totalDistance += AddSwings(path, prevPath, this); //添加转弯路径
                RouteItem routeItem = new RouteItem();
                routeItem.Parent = this;
                routeItem.CloneFromParent = this;
                routeItem.Path = path.Item2?.Path;
                routeItem.StartIdx = path.Item1.Item1;
                routeItem.EndIdx = path.Item1.Item2;
                routeItem.PathDir = path.Item2;
                routeItem.Decision = path.Item3;

                //寻址完成后, CloneFrom还是自身
                routeItem.CloneFrom = routeItem;

                //存下原始状态
                var _toType = route.Routes.WhereFirstOrDefault(x => x.InStation == routeItem.InStation
                                                            && x.OutStation == routeItem.OutStation);
                if (_toType != null)
                {
                    _toType.ID = routeItem.ID;
                    _toType.CloneFrom = routeItem;
                    _toType.CloneFromParent = this;
                }
                routeItem.UseRatio = routeItem.CloneFrom.UseRatio;
                routeItem.EndRatio = routeItem.CloneFrom.EndRatio;
                routeItem.Completed = routeItem.CloneFrom.Completed;
                routeItem.CanRunRatio = routeItem.CloneFrom.CanRunRatio;

                // As in the clone constructor, CanRunRatio caps EndRatio.
                if (routeItem.CanRunRatio != null)
                    routeItem.EndRatio = (double)routeItem.CanRunRatio;
                if (path.Item2 != null)
                    totalDistance += path.Item2.Path.PathLength;

                Routes.Add(routeItem);
                prevPath = path;
            }

            #region 将以前的路径插入
            // Inserting only now keeps the prefix PathInfos in order without building items for
            // them a second time.
            if (_prevPaths.Count > 0)
                ViVi.PathInfos.InsertRange(0, _prevPaths); //确保顺序
            #endregion

            //重新计算总路径: 修复了由于寻址器的缘故数值产生变化
            totalDistance = 0;
            Routes.Foreach(routeItem =>
            {
                totalDistance += routeItem.Length;
            });
            Distance = totalDistance;

            double useDistance = 0;
            Routes.Foreach(routeItem =>
            {
                // Unlike the constructors, RouteRatio here ignores progress and uses full lengths:
                // 10 and 30 give 0.25 and 1.
                useDistance += routeItem.Length;
                routeItem.RouteRatio = useDistance / totalDistance;
            });
        }

        /// <summary>
        /// 获取到指定路径项为止的完成比例
        /// </summary>
        /// <param name="routeItem"></param>
        /// <returns></returns>
        public double GetRatio(IRouteItem routeItem)
        {
            // Returns 1 when Finished, and 0 when routeItem is not in Routes by reference.
            // Otherwise each earlier item overwrites ratio with its RouteRatio, and the matching
            // item adds UseRatio × Length / Distance. Example: a previous RouteRatio of 0.25 plus
            // 0.5 × 30 / 40 gives 0.625.
            double ratio = 0;
            if (Finished)
                return 1;
            else if (routeItem != null && Routes.IndexOf(routeItem) == -1)
                return 0;

            // With a null routeItem nothing matches, so the result is the last item's RouteRatio.
            Routes.Foreach(item =>
            {
                if (item.EqualsWithCloneFrom(routeItem))
                {
                    ratio += item.UseRatio * (item.Length / Distance);
                    return true;
                }
                else
                {
                    ratio = item.RouteRatio;
                    return false;
                }
            });

            // The result is clamped to at most 1.
            if (ratio > 1)
                ratio = 1;

            return ratio;
        }

        /// <summary>
        /// 释放路径资源
        /// </summary>
        [LowCodeMethod("释放导航路径", "空", new string[] { "空" })]
        public void Release(bool allRelease = false)
        {
            // Undoes every item's claims for this AGV: route-with entries, SLocks, virtual
            // route-withs, resource-point locks, area locks and control-area targets. With
            // allRelease it also drops virtual area locks and clone links before the ViVi chain is
            // freed.
            var agv = Agv;

            //解除部分路径
            Routes.Foreach(routeItem =>
            {
                routeItem.Path.RouteWiths.RouteWithRemove(routeItem);
                var inStation = routeItem.InStation;
                var outStation = routeItem.OutStation;

                inStation.ResPoint.SLock_UnLockAll(agv);
                outStation.ResPoint.SLock_UnLockAll(agv);

                if (routeItem?.Path != null)
                {
                    var virtualRouteWith = routeItem.Path.VirtualRouteWiths.Where(x => x?.RouteItem?.EqualsWithCloneFrom(routeItem) ?? false).FirstOrDefault();
                    routeItem.Path.VirtualRouteWiths.Remove(virtualRouteWith);
                    if (Global.Instance.ShowRouteWithTag)
                        routeItem?.Path?.SafeInvalidate();
                }

                // If the AGV's location has no mark point, neither resource point is unlocked
                // here.
                if (inStation.ResPoint.LockAgv != null && inStation.ResPoint.LockAgv == agv)
                    if (agv?.Location?.OnMarkPoint != null && inStation != agv?.Location?.OnMarkPoint?.RelationSta) //这样处理除BG点,其他站点释放ResPoints
                        inStation.ResPoint.UnLock();

                if (outStation.ResPoint.LockAgv != null && outStation.ResPoint.LockAgv == agv)
                    if (agv?.Location?.OnMarkPoint != null && outStation != agv?.Location?.OnMarkPoint?.RelationSta)
                        outStation.ResPoint.UnLock();

                // Area-lock collections are only touched when collision areas are enabled.
                if (Global.Instance.EnableCollisionArea)
                {
                    var _inStaRes = inStation.ResPoint;
                    var _outStaRes = outStation.ResPoint;
                    RouteHelper.AreaLockCollections.RemoveRangeBy(x => x != null && x.Agv == agv && x.ResPoint == _inStaRes); //释放区域锁
                    RouteHelper.AreaLockCollections.RemoveRangeBy(x => x != null && x.Agv == agv && x.ResPoint == _outStaRes); //释放区域锁

                    routeItem.ALC.Clear();
                    // A normal release keeps virtual area locks and VALC; only a full release
                    // removes them.
                    if (allRelease)
                    {
                        var arr = RouteHelper.VirtualAreaLockCollections.Where(x => x != null && x.Agv == agv && x.ResPoint == _inStaRes).ToList();
                        RouteHelper.VirtualAreaLockCollections.RemoveRange(arr); //释放虚拟区域锁
                        arr = RouteHelper.VirtualAreaLockCollections.Where(x => x != null && x.Agv == agv && x.ResPoint == _outStaRes).ToList();
                        RouteHelper.VirtualAreaLockCollections.RemoveRange(arr); //释放虚拟区域锁

                        routeItem.VALC.Clear();
                    }
                }

                inStation.ResPoint.RouteItemsRemove(routeItem);
                inStation.ResPoint.InRouteItemsRemove(routeItem);
                outStation.ResPoint.RouteItemsRemove(routeItem);
                outStation.ResPoint.OutRouteItemsRemove(routeItem);
                inStation.ResPoint.AsTargetRouteItemsRemove(routeItem);
                outStation.ResPoint.AsTargetRouteItemsRemove(routeItem);

                foreach (var item in inStation?.ControlAreas)
                {
                    item.AsTargetAgvs.Remove(agv);
                }

                foreach (var item in outStation?.ControlAreas)
                {
                    item.AsTargetAgvs.Remove(agv);
                }

                if (Global.Instance.ShowRouteWithTag)
                {
                    inStation.View.IsDirty = true;
                    outStation.View.IsDirty = true;
                }

                // Clearing the links means later clone comparisons no longer tie these items to
                // their origin.
                if (allRelease)
                {
                    routeItem.CloneFrom = null;
                    routeItem.CloneFromParent = null;
                }
            });

            // The ViVi chain is freed after all items, and then this route's own clone link is
            // cleared.
            FreeViVi(allRelease);
            CloneFrom = null;
        }

        public void FreeViVi(bool allRelease = false)
        {
            // Climbs the CloneParent chain from ViVi and collects each ancestor but not ViVi
            // itself. For V→P1→P2 with P2 having no parent, it disposes P1 and P2. ViVi itself is
            // disposed only with allRelease.
            var parent = ViVi;
            List<IViViItem> parents = new List<IViViItem>();
            while (true)
            {
                if (parent.CloneParent != null)
                {
                    parent = parent.CloneParent;
                    parents.Add(parent);
                }
                else
                {
                    break;
                }

                // A parent that is its own CloneParent ends the climb after being collected once.
                if (parent.CloneParent == parent)
                {
                    break;
                }
            }
            // Distinct keeps an ancestor that appears twice from being disposed twice.
            parents = parents.Distinct().ToList();
            foreach (var item in parents)
            {
                item.Dispose();
            }
            
            //置空自己CloneLevel1-1及克隆的cloneFrom都为0
            if (allRelease)
                ViVi.Dispose();
        }

        /// <summary>
        /// 销毁
        /// </summary>
        public void Kill(bool deleteAll)
        {
            // Release runs first because it walks Routes; the list is cleared only afterwards.
            Release(deleteAll);
            this.Routes.Clear();
        }

        public bool Empty => this.Routes.Count == 0;


        /// <summary>
        /// 删除前面的路径项
        /// </summary>
        /// <param name="routeItem"></param>
        public void RemoveRouteItem(IRouteItem routeItem)
        {
            // Frees what one item holds: its in-station lock and SLock; in collision mode, the
            // cached route's items before it; its area-lock and virtual entries; and its
            // resource-point registrations. The last item of the route keeps its end point locked,
            // and control-area caches are pruned.
            var agv = Agv;

            // The next item is read before any state changes so the same-path checks below see the
            // original order.
            var nextRouteItem = routeItem.Next();
            var inStation = routeItem.InStation;
            var outStation = routeItem.OutStation;

            var stations = routeItem?.Parent?.Stations.Where(x => x.ResPoint.LockAgv == agv).ToList();

            // In-station cleanup only runs when the AGV holds that resource point or the point's
            // lock route matches this item's parent by clone identity.
            if (inStation.ResPoint?.LockAgv == agv || inStation.ResPoint.LockRoute?.EqualsWithCloneFrom(routeItem?.CloneFromParent) == true)
            {
                // When the next item continues on the same Path, the in-station stays held.
                if (nextRouteItem == null || nextRouteItem.Path != routeItem.Path)
                {
                    //不是层上第一跳,第一跳放在callback中解坐标锁
                    if (inStation != agv?.Location?.OnMarkPoint?.RelationSta)
                    {
                        var route = routeItem.Parent;

                        // The lock is kept while any other unfinished item of the route starts at
                        // this station, or ends at it without being the next item, e.g. a route
                        // that passes the station again later.
                        if (route.Routes.Where(x => x != routeItem && (!x.Completed || x.UseRatio != x.EndRatio))
                           .Where(x => x.InStation == inStation || (x != routeItem.Next() && x.OutStation == inStation))
                           .Any() == false)
                            inStation.ResPoint.UnLock();
                    }

                    inStation.ResPoint.SLock_UnLock(routeItem?.Parent?.CurSLock); //解除区域锁
                    if (Global.Instance.EnableCollisionArea)
                    {
                        List<IStation> usedStations = new List<IStation>();
                        // index is int?; a missing CacheRoute gives null, which passes the -1
                        // check, but the null-conditional calls below then do nothing.
                        var index = agv.CacheRoute?.Routes?.IndexOf(routeItem.CloneFrom);
                        if (index != -1)
                        {
                            // Walks the AGV's cached route from its start and releases each item's
                            // stations until it reaches the item matching routeItem.
                            agv.CacheRoute?.Routes?.Foreach(r =>
                            {
                                if (r.EqualsWithCloneFrom(routeItem))
                                    return true;
                                usedStations.Add(r.InStation);
                                r.InStation.ResPoint?.RouteItemsRemove(r);
                                r.InStation.ResPoint?.InRouteItemsRemove(r);
                                r.InStation.ResPoint?.AsTargetRouteItemsRemove(r);

                                r.InStation.ResPoint?.SLock_UnLockAll(agv); //解除区域锁
                                if (r.InStation.ResPoint?.LockAgv != null && r.InStation.ResPoint?.LockAgv == agv)
                                {
                                    // Locks are kept for completed items, for the cached route's
                                    // last item and for the station the AGV stands on.
                                    if (!r.Completed && !r.EqualsWithCloneFrom(agv.CacheRoute?.Routes?.LastOrDefault()))
                                        if (r.InStation != agv?.Location?.OnMarkPoint?.RelationSta)
                                            r.InStation.ResPoint?.UnLock();
                                }

                                r.OutStation.ResPoint?.RouteItemsRemove(r);
                                r.OutStation.ResPoint?.OutRouteItemsRemove(r);
                                r.OutStation.ResPoint?.AsTargetRouteItemsRemove(r);

                                r.OutStation.ResPoint?.SLock_UnLockAll(agv); //解除区域锁
                                if (r.OutStation.ResPoint?.LockAgv != null && r.OutStation.ResPoint?.LockAgv == agv)
                                {
                                    if (!r.Completed && !r.EqualsWithCloneFrom(agv.CacheRoute?.Routes?.LastOrDefault()))
                                        if (r.OutStation != agv?.Location?.OnMarkPoint?.RelationSta)
                                            r.OutStation.ResPoint?.UnLock();
                                }
                                return false;
                            });
                        }
                    }
                }
            }

            // Area-lock entries are matched to this item by clone identity, not by reference.
            var _rcs = RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv == routeItem?.Parent?.Agv && x.RouteItem?.EqualsWithCloneFrom(routeItem) == true).ToList();
            RouteHelper.AreaLockCollections.RemoveRange(_rcs); //释放区域锁

            // Virtual area locks are also dropped by the in-station's resource point, not only by
            // route item.
            _rcs = RouteHelper.VirtualAreaLockCollections.Where(x => x != null && x.Agv == routeItem?.Parent?.Agv
                                                    && ((x.ResPoint == inStation.ResPoint || x.ResPoint?.Station == inStation) //针对类似[AIB + IB]的场合
                                                        || x.RouteItem?.EqualsWithCloneFrom(routeItem) == true)).ToList();
            RouteHelper.VirtualAreaLockCollections.RemoveRange(_rcs); //释放虚拟区域锁

            //释放与自身做的锁, 但为了帮助寻址考虑, 场合受限
            _rcs = RouteHelper.AreaLockCollections.Where(x => x != null
                                                    && x.Agv == routeItem?.Parent?.Agv
                                                    && x.RouteItem?.EqualsWithCloneFrom(routeItem) == true)
                                           .ToList();

            if (routeItem?.Path != null)
            {
                var virtualRouteWith = routeItem.Path.VirtualRouteWiths.Where(x => x.RouteItem.EqualsWithCloneFrom(routeItem)).FirstOrDefault();
                routeItem.Path.VirtualRouteWiths.Remove(virtualRouteWith);
                if (Global.Instance.ShowRouteWithTag)
                    routeItem?.Path?.SafeInvalidate();
            }

            inStation.ResPoint.RouteItemsRemove(routeItem);
            inStation.ResPoint.InRouteItemsRemove(routeItem);
            inStation.ResPoint.AsTargetRouteItemsRemove(routeItem);

            // Only for the route's last item: the end point is locked again for the AGV so it
            // stays held after the final segment is removed, while the SLock is released.
            if (routeItem.EqualsWithCloneFrom(Routes.LastOrDefault()))
            {
                if (outStation.ResPoint?.LockAgv == agv || outStation.ResPoint.LockRoute?.EqualsWithCloneFrom(routeItem?.CloneFromParent) == true)
                    if (nextRouteItem == null || nextRouteItem.Path != routeItem.Path)
                    {
                        outStation.ResPoint.Lock(agv, null);
                        outStation.ResPoint.SLock_UnLock(routeItem?.Parent?.CurSLock); //解除区域锁
                    }
            }


            // Out-station registrations are removed whether or not the lock branch above ran.
            outStation.ResPoint.RouteItemsRemove(routeItem);
            outStation.ResPoint.OutRouteItemsRemove(routeItem);
            outStation.ResPoint.AsTargetRouteItemsRemove(routeItem);

            //删除主动检测的控制区
            lock (RouteHelper._lockControlArea)
            {
                var route = agv.CacheRoute;
                Global.Instance.ControlAreas.Foreach(controlArea =>
                {
                    if (controlArea.Cache.IndexOf(agv) == -1)
                        return;

                    if (route != null)
                    {
                        bool clean = true; //默认已遍历完该agv需要使用的所有控制器

                        route?.Routes?.Foreach(m =>
                        {
                            if (m.OutStation?.ControlAreas?.Contains(controlArea) ?? false)
                            {
                                // An item counts as unfinished when UseRatio differs from EndRatio
                                // or it is not completed.
                                if (m.UseRatio != m.EndRatio || !m.Completed)
                                    clean = false; //有未执行完该控制区的agv将不会清理
                            }
                        });
                        if (clean)
                            controlArea.Cache.Remove(agv); //已执行完成agv, 将移除控制区
                    }
                });
            }

            if (Global.Instance.ShowRouteWithTag)
            {
                inStation.View.IsDirty = true;
                outStation.View.IsDirty = true;
            }
        }

        /// <summary>
        /// Same as RemoveRouteItem; the finishing methods call it after RemoveRouteWith.
        /// </summary>
        public void RemoveResPoints(IRouteItem item)
        {
            RemoveRouteItem(item);
        }

        public void RemoveRouteWith(IRouteItem item)
        {
            // Requires the item to have a Path.
            item.Path.RouteWiths.RouteWithRemove(item);
        }


        /// <summary>
        /// Yields the items in Routes order, which lets the clone constructor iterate an IRoute
        /// directly.
        /// </summary>
        public IEnumerator<IRouteItem> GetEnumerator()
        {
            foreach (var route in Routes)
            {
                yield return route;
            }
        }
    }
}
