/*
 * Holds one state of a breadth-first route search: the routing indices visited, the directed path
 * segments and movement decisions between them, the accumulated distances and the vehicle and
 * pallet angles at the end of the route. RoutesAdd looks up and validates the path from the last
 * index to a candidate index and runs the movement check. Calc appends a chosen segment, its
 * decision, angles and cost to the state. Clone copies a state so the search can branch, linking
 * the copy back through CloneParent, and GetRatioDistance builds the weighted cost incrementally
 * from the parent's cached cost. HopeDistance adds a Manhattan estimate toward the owning
 * collection's destination, and ListExt keeps InfoCache1 in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;

namespace BradeZo.Items
{
    #region 搜索引擎
    /// <summary>
    /// 用于广度优先搜索，搜索过程的要存储每一次的运行状态
    /// 每一个状态都由三部分组成：  距离，路线，是否带载
    /// </summary>
    public class ViViItem : IViViItem, IDisposable
    {
        /// <summary>
        /// Clears the lists and drops the links to the owning collection and to the parent state,
        /// so this state no longer holds the clone chain.
        /// </summary>
        public void Dispose()
        {
            PathInfos?.Clear();
            Routes?.Clear();
            InfoCache1.Clear();
            Parent = null;
            CloneParent = null;
        }

        /// <summary>
        /// A value of -1 means the weighted cost is not cached; GetRatioDistance fills it with the
        /// cost truncated to int, and Clone resets it on each copy.
        /// </summary>
        public int RatioDistanceTemp { get; set; } = -1;
        /// <summary>
        /// Average path ratio stored alongside RatioDistanceTemp; a clone reads its parent's value
        /// to extend the average by one segment.
        /// </summary>
        public double RatiosAverage { get; set; } = 1;
        /// <summary>
        /// The simple angle fields are set only through the LastAgvAngle and LastPalletAngle
        /// setters.
        /// </summary>
        int lastAgvAngleSimple = 0;
        double lastAgvAngle = 0;
        int lastPalletAngleSimple = 0;
        double lastPalletAngle = 0;
        /// <summary>
        /// Last routing index, refreshed by the list constructor, the LastIndex getter and Calc;
        /// HopeDistance and GetCloneParent read it without touching Routes.
        /// </summary>
        public int LastIndexCache { get; set; } = -1;
        public bool StopBirth { get; set; } = false;
        /// <summary>
        /// One packed key per step from PathInfo.GetValue, kept ascending by AddSorted with
        /// duplicates kept.
        /// </summary>
        public List<long> InfoCache1 { get; set; } = new List<long>();
        /// <summary>
        /// long.MaxValue means no estimate; ManhDistTrend returns 0 when the parent still holds it.
        /// </summary>
        public long LastHopeDistance { get; set; } = long.MaxValue;

        public ViViItem(List<int> routes)
        {
            // The list is copied so the caller's list is not shared; Last throws on an empty list,
            // so routes must hold at least one index.
            Routes = routes.ToList();
            LastIndexCache = Routes.Last();
        }
        public ViViItem()
        {
        }

        public double? DistanceToStation(IStation station)
        {
            double val = 0;
            // Returns null when no segment enters or leaves the station. Otherwise the loop sums
            // segment lengths up to the first segment entering the station. With segments A→B (10)
            // and B→C (5), station B gives 10 and station C gives 15.
            if (!PathInfos.Where(x => x.Item2.InStation == station || x.Item2.OutStation == station).Any())
            {
                return null;                
            }
            foreach (var item in PathInfos)
            {
                if (item.Item2.InStation == station)
                {
                    break;
                }
                val += item.Item2.Path.PathLength;
            }
            return val;              
        }

        public override string ToString()
        {
            if (PathInfos == null || PathInfos.Count ==0) return "";
            string ret = "";
            
            var stations = PathInfos.Select(x=>x.Item2.InStation).ToList();
            // Short routes are shown as their station marks joined in order, with the last
            // segment's out-station appended, as in "A - B - C".
            if(stations.Count<12){
                stations.Add(PathInfos?.LastOrDefault().Item2.OutStation);
                var strs = stations.Select(x=>x.MarkPointValueMirror).ToList();
                ret = string.Join(" - ", strs);
            }else
            {
               // Longer routes are summarised by last station, angles, cached cost, floored
               // average ratio and last estimate.
               ret = string.Format($"LastSta:{MapAnalysisInfo.Instance[LastIndex]?.Mark}, LAA:{LastAgvAngle}, LPA:{LastPalletAngle}, Ratio:{RatioDistanceTemp}, RA:{Math.Floor(RatiosAverage)}, Rest:{LastHopeDistance}");
            }
            return ret;
        }

        /// <summary>
        /// Plain length sum written by GetAllPathDistance and carried over by Clone.
        /// </summary>
        public double RealDistanceTemp { get; set; }

        /// <summary>
        /// 源码获取在静态数据库中匹配的模型, 有误匹配的可能
        /// 此版本用死亡计数来处理
        /// 1. 死亡计数达到Routes.Count的2倍，舍弃
        /// 2. 找到则返回，否则继续
        /// 3. 如果为空，则返回
        /// 不完整：
        /// 无法忽略置换深度（用不用置换深度无关紧要，许多死亡数据就是被洗的）
        /// </summary>
        /// <param name="current"></param>
        /// <param name="matchIdx"></param>
        /// <returns></returns>
        public IViViItem GetCloneParent(IViViItem current, int matchIdx)
        {
            // Walks up the CloneParent chain, starting with current itself, and returns the first
            // state whose last index equals matchIdx. It stops with null on a self-link, at the
            // root, or once the step limit is reached. With 3 routes the limit is 6, so current
            // and up to six ancestors are examined.
            if (current == null) return null;
            int loopI = 0;
            int loopCount = current.Routes.Count * 2;//死亡计数，为forward计算的2折          
            while (true)
            {
                if (current.LastIndexCache == matchIdx) return current;
                if (current == current.CloneParent) return null;
                if(loopI >= loopCount) return null;
                current = current.CloneParent;                
                if (current == null) return null;
                loopI++;
            }
        }

        /// <summary>
        /// Weight of the Manhattan term in HopeDistance; at 1, coordinate differences are added
        /// unscaled.
        /// </summary>
        static double ratioManhattan = 1;

        /// <summary>
        /// 获取比率
        /// 相关逻辑，详见 <see cref="DecisionHelper.CheckMovements"/>
        /// </summary>
        /// <param name="decision"></param>
        /// <returns></returns>
        public static (double, double, double, double) GetRatios(Decision decision, IAgv agv)
        {
            // A null decision yields the neutral tuple (0, 1, 1, 1). Otherwise the decision's
            // correction, movement and swing values are passed through.
            double PassMovementsRatioAdded = 0; //修正额
            double RatioMovement = 1;
            double RouteDirectionRatio = 1;
            double SwingsRatio = 1;

            if (decision != null)
            {
                PassMovementsRatioAdded = decision.PassMovementsRatioAdded;
                RatioMovement = decision.RatioMovement;
                SwingsRatio = decision.SwingsRatio;
                // The route-direction ratio replaces 1 only on a collision, a null ratio counts as
                // 1, and the next line caps it at 1, so 1.4 becomes 1 while 0.6 stays.
                if (decision.RouteDirectionCollision) RouteDirectionRatio = decision.RouteDirectionRatio == null ? 1 : (float)decision.RouteDirectionRatio;

                //如果行走方向比例中与障碍物产生冲撞，将比率修正到最差的情况，让这样路线底权重
                RouteDirectionRatio = RouteDirectionRatio > 1 ? 1 : RouteDirectionRatio; //WeightCorrect
            }

            return (PassMovementsRatioAdded, RatioMovement, RouteDirectionRatio, SwingsRatio);
        }

        public double GetRatiosAverage()
        {
            // Uses the cached average when RatioDistanceTemp is set, otherwise computes and caches
            // the full-route cost first.
            GetRatioDistance(out var ratioAverage, force: true);
            return ratioAverage;
        }

        /// <summary>
        /// 路径上权重 = 所有距离Ratios.Average()
        ///      衡量路径有多长
        /// 路径比例 = 所有比例 / 路径数量        
        ///      衡量路径有多差
        /// 由于获取路径上权重非常消耗性能，所以缓存起来以后会优先使用缓存数据
        /// </summary>
        /// <param name="ratioAverage">平均比例</param>
        /// <param name="endStation">终点站</param>
        /// <param name="force"></param>
        /// <returns></returns>
        public double GetRatioDistance(out double ratioAverage, IStation endStation = null, bool force = false)
        {
            ratioAverage = double.MaxValue;
            // With no segments the cost is NaN and the average double.MaxValue; a cached cost
            // short-circuits everything after this.
            if (PathInfos == null || PathInfos.Count == 0) return double.NaN;
            double curDist = 0;
            if (RatioDistanceTemp != -1)
            {
                ratioAverage = RatiosAverage;
                return RatioDistanceTemp;
            }
            else
            {
                double ratioSum = 1;

                // Counts each computation that misses the cache on the owning collection.
                this.Parent.CalcRatioDistCount++;

                // Incremental case: only the last segment is costed and added to the parent's
                // cached cost, so the parent's cache values are relied on here.
                if (CloneParent != null && endStation == null)
                {
                    var (curIdx, curPath, curDecision) = PathInfos.LastOrDefault();
                    
                    // Rotation adds the canvas's average path length times the vehicle's rotate
                    // ratio; without rotation or a device it adds 0.
                    var PathLengthRotate = curDecision == null || !curDecision.NeedRotate || curDecision?.Info?.Dev == null ? 0 : Global.Canvas.PathAverageLength * (curDecision?.Info?.Dev as IAgv).RotateRatio;
                    //比例公式 = (比例 * 距离) * 运动状态因素 * 行走方向因素 * 摆动因数 + 修正项 + 转弯预计时间
                    double ratio = (curPath.Ratio * curPath.Path.PathLength) * curDecision.RatioMovement * (curDecision.RouteDirectionRatio ?? 1) * curDecision.SwingsRatio + curDecision.PassMovementsRatioAdded + PathLengthRotate;

                    curDist = CloneParent.RatioDistanceTemp + ratio;
                    // Recovers the parent's ratio sum from its average times its segment count and
                    // adds the new ratio. Parent average 1.5 over 2 segments gives 3, plus 1.2
                    // makes 4.2, and 4.2/3 = 1.4 after the division below.
                    double average = (CloneParent.RatiosAverage * CloneParent.PathInfos.Count);
                    average += curPath.Ratio;
                    ratioSum = average;
                }
                else
                {
                    foreach (var item in PathInfos)
                    {
                        var path = item.Item2;
                        // Entries without a decision are skipped.
                        if (item.Item3 == null) continue;//起始Idx没有
                        double ratio = 0;
                        if (path != null)
                        {
                            var PathLengthRotate = item.Item3 == null || !item.Item3.NeedRotate || item.Item3?.Info?.Dev == null ? 0 : Global.Canvas.PathAverageLength * (item.Item3?.Info?.Dev as IAgv).RotateRatio;

                            //比例公式 = (比例 * 距离) * 运动状态因素 * 行走方向因素 * 摆动因数 + 修正项 + 转弯预计时间
                            ratio = (path.Ratio * path.Path.PathLength) * item.Item3.RatioMovement * (item.Item3.RouteDirectionRatio ?? 1) * item.Item3.SwingsRatio + item.Item3.PassMovementsRatioAdded + PathLengthRotate;
                        }
                        curDist += ratio;
                        ratioSum += path.Ratio;
                        // With an end station the sum stops after the segment that leaves at it,
                        // giving a partial cost.
                        if (endStation != null && item.Item2.OutStation == endStation) { break; }
                    }
                }

                // Only full-route costs are cached, so a partial result never overwrites
                // RatioDistanceTemp.
                if (endStation == null)
                {
                    RatioDistanceTemp = (int)curDist;
                    RatiosAverage = ratioSum / PathInfos.Count;
                }
                ratioAverage = RatiosAverage;
                return curDist;
            }
        }
        public double GetAllPathDistance()
        {
            // Raw lengths without ratios; entries lacking a path add nothing.
            if (PathInfos == null || PathInfos.Count == 0) return double.NaN;
            double curDist = 0;
            foreach (var item in PathInfos)
            {
                if (item.Item2?.Path != null)
                    curDist += item.Item2.Path.PathLength;
            }
            RealDistanceTemp = curDist;
            return curDist;
        }

        /// <summary>
        /// 所属集群
        /// </summary>
        public IViViCollection Parent { get; set; }

        /// <summary>
        /// 已有路线信息
        /// </summary>
        public List<int> Routes { get; set; }
        /// <summary>
        /// Incremented by Calc when the decision rotates.
        /// </summary>
        public int RotateCount { get; set; }
        public bool NeedRemove { get; set; }

        /// <summary>
        /// 路径上权重 = 所有距离
        /// </summary>
        public long Distance { get; set; }

        /// <summary>
        /// 获取上一个理想角度(量化)
        /// [0]       0  方块朝向与第一次解析路径的运输方向一致 的情况下的角度
        /// [60]      60  滞后7.5度的情况下向左旋转7.5度的情况下的角度，也就是AbosuletMinus的情况下
        /// [304]  	  -60 滞后7.5度的情况下向右旋转7.5度的情况下的角度，也就是AbosuletPlus的情况下
        /// [30]      30 不滞后的情况下向右旋转15度的情况下的角度，也就是Plus的情况下
        /// [270]    -90 不滞后的情况下向左旋转15度的情况下的角度，也就是Minus的情况下
        /// [150]    150  就是 ±30 * 6度
        /// [180]    180  就是 ±15 * 6度     
        /// </summary>
        public int LastAgvAngleSimple
        {
            get => lastAgvAngleSimple;
        }

        /// <summary>
        /// 获取上一个实际角度
        /// </summary>
        public double LastAgvAngle
        {
            get => lastAgvAngle; set
            {
                // Rounding away from zero makes 92.5 become 93.
                lastAgvAngle = Math.Round(value, MidpointRounding.AwayFromZero);
                // Buckets of 360/60 = 6 degrees, truncated toward zero, so 93 gives 15 and -7
                // gives -1.
                lastAgvAngleSimple = (int)(lastAgvAngle / ((float)360 / 60));
            }
        }

        /// <summary>
        /// 获取上一个理想角度(量化)
        /// 与 LastAgvAngleSimple 先相差 3.75度
        /// </summary>
        public int LastPalletAngleSimple
        {
            get => lastPalletAngleSimple;
        }
        /// <summary>
        /// 获取上一个实际角度
        /// </summary>
        public double LastPalletAngle
        {
            get => lastPalletAngle; set
            {
                lastPalletAngle = Math.Round(value, MidpointRounding.AwayFromZero);
                // Same 6-degree bucketing as the vehicle angle, applied to the pallet angle.
                lastPalletAngleSimple = (int)(lastPalletAngle / ((float)360 / 60));
            }
        }

        /// <summary>
        /// 置换深度，可以简单地理解成重复的路径什么时候结束
        /// 运行集群时，记录下深度最大的那个，找不到最深的节点就会不断重复以前的路径，
        /// 影响搜索效率
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// 最后下表, 最后一个路由的索引
        /// </summary>
        public int LastIndex
        {
            get
            {
                // Reading this also refreshes LastIndexCache; an empty Routes throws.
                LastIndexCache = Routes.Last();
                return LastIndexCache;
            }
        }

        /// <summary>
        /// 本次操作的idx
        /// </summary>
        public int Index { get; set; }


        /// <summary>
        /// 路径信息，不会被克隆
        /// </summary>
        public PathInfo PathInfos { get; set; }

        /// <summary>
        /// 距离终点的希望距离
        /// </summary>
        public long HopeDistance
        {
            get
            {
                // Station of the last index and of the collection's destination; a destination of
                // -1 or a missing station yields long.MaxValue.
                var sta = MapAnalysisInfo.Instance[this.LastIndexCache];
                var stad = this.Parent.DestNode == -1 ? null : MapAnalysisInfo.Instance[this.Parent.DestNode];
                if (sta != null && stad != null)
                {
                    double projectionX = Math.Abs(sta.Position.X - stad.Position.X);
                    double projectionY = Math.Abs(sta.Position.Y - stad.Position.Y);

                    // Weighted cost plus Manhattan distance, for example cost 200 with positions
                    // (10,20) and (40,60) gives 200+30+40 = 270. It may compute and cache the cost
                    // as a side effect.
                    return (long)(GetRatioDistance(out var _, force: true) + (long)((projectionX + projectionY) * ratioManhattan));
                }
                else
                {
                    return long.MaxValue;
                }
            }
        }


        /// <summary>
        /// 距离终点的希望曼哈顿距离代码保留，目前先不使用此代码
        /// </summary>
        public long ManhattanDist { get => LastHopeDistance; }

        /// <summary>
        /// 计算曼哈顿距离的变化量
        /// </summary>
        /// <returns> 距离终点的曼哈顿距离 A - B - C </returns>
        public long ManhDistTrend()
        {
            //非状态0的情况下的评估函数正向趋势和没有评估函数的情况下的评估函数趋势都会导致 式子结果 = 0
            if (CloneParent == null || CloneParent.LastHopeDistance == long.MaxValue) return 0;
            // Negative when this state's estimate dropped, for example 470 against a parent's 500
            // gives -30.
            long val = LastHopeDistance - CloneParent.LastHopeDistance;
            return val;
        }

        /// <summary>
        /// 添加路线信息
        /// </summary>
        /// <param name="collection">父集合</param>
        /// <param name="runtimes">运行库</param>
        /// <param name="agv">时间</param>
        /// <param name="idx">当前节点</param>
        /// <returns>是否成功设定路线</returns>
        public bool RoutesAdd(IViViCollection collection, IRunTimeInfoCollection runtimes, IAgv agv, int idx)
        {
            // Index is recorded before any check, so it changes even when false is returned.
            Index = idx;
            int last = LastIndex;
            IPath path = null;
            // Paths are cached per (last, idx) pair in the collection; a miss queries the map and
            // stores the result, null included.
            if (collection.Cache.PathGetterCache?.TryGetRecord(last, idx, out IPath record) ?? false) path = record;
            else
            {
                path = MapAnalysisInfo.GetPath(last, idx, MapAnalysisInfo.GetPathOrderEnum.Increase);
                collection.Cache.PathGetterCache?.Add(last, idx, path);
            }
            //碰撞判断 (不支持部分forbidden，只支持整体forbidden)
            if (path?.ForbiddenAgvs?.Count > 0) { if (path?.ForbiddenAgvs.IndexOf(agv) != -1) return false; }
            if ((agv.TemporaryForbiddenPath?.IndexOf(path) ?? -1) != -1) return false;
            if (path != null && path.RouteEnable == false) return false;
            if (path == null) return false;
            if (double.IsNaN(path.PathLength)) return false;


            var beginStation = path.StationInfos.Where(x => x.RelationType == DalmeTo.RelationTypeEnum.StartPoint).FirstOrDefault();
            var endStation = path.StationInfos.Where(x => x.RelationType == DalmeTo.RelationTypeEnum.EndPoint).FirstOrDefault();

            //DirectionEnum 选择了按照站点设计的，所以以下代码都应在Path.Controls.cs中修改
            if (path.Direction != DirectionEnum.Both)
            {
                if (path.Direction == DirectionEnum.StartToEnd && beginStation?.StationModel.CurrentIdx != last) return false;
                if (path.Direction == DirectionEnum.EndToStart && beginStation?.StationModel.CurrentIdx != idx) return false;
            }

            IPathDir curPath = null;
            // The end the route arrives from fixes the travel direction; a path touching neither
            // end at last does not connect and is rejected.
            if (last == beginStation?.StationModel.CurrentIdx) curPath = new PathDir(InFromEnum.Start, path);
            else if (last == endStation?.StationModel.CurrentIdx) curPath = new PathDir(InFromEnum.End, path);
            else return false;

            Decision decisionModel = new Decision();
            decisionModel.Parent = this;
            // The previous segment's path is null for the first step, because the null-conditional
            // yields null or the default tuple.
            decisionModel.Info = new Decision.BaseInfo(agv, LastAgvAngle, LastPalletAngle, curPath, PathInfos?.LastOrDefault().Item2);

            // Virtual paths are accepted without the movement check.
            if (decisionModel?.Info?.CurPath?.Path?.IsVirtual == true)
            {
                decisionModel.CanRoute = true;//如果是虚拟路径，那么就用虚拟路径加载
                return true;
            }

            // True when the in-station has at most two paths; a missing station makes the
            // comparison false.
            decisionModel.SimplePaths = decisionModel.Info?.CurPath?.InStation?.PathInfos.Count <= 2;
            var canRoute = DecisionHelper.CheckMovements(decisionModel);
            if (!canRoute) return false;
            return true;
        }

        public bool Calc(IViViCollection collection, IRunTimeInfoCollection runtimes, IPathDir pathDir, Decision decision, int last, int idx)
        {
            IAgv agv = decision?.Info?.Dev as IAgv;
            (double, double) ratios = (0, 1);//记录比例(距离，影响力）
            if (PathInfos == null) PathInfos = new PathInfo();
            // Angles are assigned before the ratio check, so they stay changed when false is
            // returned. The pallet angle is floored before the setter's rounding.
            LastAgvAngle = decision.TargetAgvAngle;
            LastPalletAngle = Math.Floor(decision.TargetPalletAngle);
            // A null ratio from the RouteRatios API rejects the step, with no segment, route or
            // key recorded.
            double? ratio = RouteAPICollection.Instance.GetRouteAPI<RouteRatios>()?.RatioFunc(runtimes, pathDir, decision, this, false);
            if (ratio != null)
            {
                Distance += (long)pathDir.Path.PathLength;
                ratios.Item1 += (long)pathDir.Path.PathLength;                
                PathInfos.Add((new ValueTuple<int, int>(last, idx), pathDir, decision));
            }
            else return false;
            // The path ratio becomes 1 plus the absolute ratio, so -0.3 gives 1.3 and NaN leaves
            // it at 1.
            if (ratio != null && !double.IsNaN((double)ratio)) ratios.Item2 += Math.Abs((double)ratio);
            pathDir.Ratio = ratios.Item2;
            Routes.Add(idx);
            if(decision != null)
            {
                var angle = Math.Round(decision.TargetAgvAngle, MidpointRounding.AwayFromZero);
                // The key packs the index, the rounded vehicle angle and the truncated pallet
                // angle.
                var val = PathInfo.GetValue(idx, (int)angle, (int)decision.TargetPalletAngle);
                InfoCache1.AddSorted(val);
            }
            LastIndexCache = idx;
            if (decision.Action == ActionMode.Rotate || decision.NeedRotate) RotateCount++;  
            return true;
        }

   

        /// <summary>
        /// 获取迭代值
        /// </summary>
        /// <returns></returns>
        public double GetDistance()
        {
            long dis = 0;
            // Sums map distances between consecutive indices, truncating each to long and skipping
            // NaN pairs; fewer than two routes give 0.
            if (Routes.Count > 1)
            {
                for (int i = 0; i < Routes.Count - 1; i++)
                {
                    var start = Routes[i];
                    var end = Routes[i + 1];
                    var val = MapAnalysisInfo.Instance[start, end];
                    if (double.IsNaN(val))
                    {
                        continue;
                    }
                    dis += (long)val;
                }
            }
            return dis;
        }

        /// <summary>
        /// 此元素的父元素
        /// </summary>
        public IViViItem CloneParent { get; set; }

        /// <summary>
        /// 克隆迭代信息
        /// </summary>
        /// <returns></returns>
        public IViViItem Clone()
        {
            // The copy shares Parent and links back to this state. Its lists are new copies so
            // branches grow apart, though the tuple entries inside them are shared.
            ViViItem item = new ViViItem();
            item.Parent = this.Parent;
            item.CloneParent = this;
            // This state gets an empty PathInfo first if it had none, so both sides hold lists.
            if (PathInfos == null) PathInfos = new PathInfo();
            item.PathInfos = PathInfos.Clone();
            item.Routes = Routes.ToList();
            item.InfoCache1 = InfoCache1.ToList();
            item.Distance = Distance;
            // The setters recompute the simple angles from the copied values.
            item.LastAgvAngle = LastAgvAngle;
            item.LastPalletAngle = LastPalletAngle;
            item.Index = Index;
            item.RotateCount = RotateCount;
            // The reset makes the clone's first GetRatioDistance add its last segment to this
            // state's cache. LastIndexCache is not copied; LastIndex or Calc refreshes it.
            item.RatioDistanceTemp = -1;
            item.RealDistanceTemp = RealDistanceTemp;
            item.LastHopeDistance = LastHopeDistance;
            item.Depth = Depth;
            return item;
        }

        public class PathInfoItem
        {
            /// <summary>
            /// Item1 起始路由点坐标
            /// </summary>
            public (int, int) idx { get; set; }
            public IPathDir path { get; set; }
            public Decision decision { get; set; }
            public override int GetHashCode()
            {
                // The hash is computed on first use from the destination index and the two target
                // angles, and kept afterward. int.MaxValue marks it as not yet computed.
                if (hashCodeCahce == int.MaxValue)
                {
                    this.hashCodeCahce = HashCode.Combine(idx.Item2, decision?.TargetAgvAngle, decision?.TargetPalletAngle);
                    return hashCodeCahce;
                }
                else return hashCodeCahce;
            }
            protected int hashCodeCahce = int.MaxValue;

        }

        /// <summary>
        /// 需要被拷贝的线段
        /// </summary>

        public class PathInfo : List<(ValueTuple<int, int>, IPathDir, Decision)>
        {
            /// <summary>
            /// 克隆迭代信息
            /// </summary>
            /// <returns></returns>
            public PathInfo Clone()
            {
                // New list with the same entries; the path and decision objects inside are shared.
                PathInfo info = new PathInfo();
                info.AddRange(this);
                return info;
            }
            /// <summary>        
            /// 路径信息对应值，可以有效的判断一个路径是否也理想路径相等
            /// </summary>
            /// <param name="idx">路由idx</param>
            /// <param name="angle">agv的角度</param>
            /// <param name="pangle">托盘角度</param>
            /// <returns></returns>
            public static long GetValue(int idx, int angle, int pangle)
            {
                // Index in the upper 32 bits, then the two angles as 16-bit fields. Idx 5, angle
                // 90 and pallet 180 give 21474836480 + 5898240 + 180 = 21480734900. A negative
                // angle packs as its ushort value, so -90 becomes 65446.
                long val = (long)idx << 32;
                val |= (long)(ushort)angle << 16;
                val |= (ushort)pangle;
                return val;
            }
        }
    }

    #endregion


    public static class ListExt
    {
        /// <summary>
        /// 添加一条新内容到有序表中
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="self"></param>
        /// <param name="item"></param>
        public static void AddSorted<T>(this List<T> self, T item) where T : IComparable<T>
        {
            // The list must already be ascending. An item at or above the last is appended and one
            // at or below the first is prepended; otherwise a binary search picks the slot. Adding
            // 4 to [1,3,5] gives ~2 and inserts at 2, so duplicates are kept.
            if (self.Count == 0)
            {
                self.Add(item);
            }
            else if (self[self.Count - 1].CompareTo(item) <= 0)
            {
                self.Add(item);
            }
            else if (self[0].CompareTo(item) >= 0)
            {
                self.Insert(0, item);
            }
            else
            {
                int index = self.BinarySearch(item);
                if (index < 0) index = ~index;
                self.Insert(index, item);
            }
        }

        /// <summary>
        /// 添加一条新内容到有序表中
        /// 如果已经有了，那么就跳过
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="self"></param>
        /// <param name="item"></param>
        public static void AddSortedAsHash<T>(this List<T> self, T item) where T : IComparable<T>
        {
            // Same ordering rule, but an item equal to an existing one is not inserted. Adding 3
            // or 5 to [1,3,5] finds a match and returns, and an empty list always takes the item.
            if (self.Count == 0)
            {
                self.Add(item);
            }
            else if (self[self.Count - 1].CompareTo(item) < 0)
            {
                self.Add(item);
            }
            else if (self[0].CompareTo(item) > 0)
            {
                self.Insert(0, item);
            }
            else
            {
                int index = self.BinarySearch(item);
                if (index < 0) index = ~index;
                else return;
                self.Insert(index, item);
            }
        }

    }
}
