/*
 * Finds shortest station routes for AGVs with Dijkstra's algorithm and prices each path segment
 * with a cost factor. DijkstraAlgorithmToRoutes is the main entry. When the agv is null or in
 * shuttle-car mode, it first searches the smaller conv-station graph
 * (DijkstraAlgorithmToRoutesSimplify, using a heap), then expands that result into station indices
 * with ToNormal. If that step throws, or returns a single conv while the agv is jammed, it runs a
 * linear-scan search over every station. Edge costs come from GetRatioFromPath: it adds penalties
 * for turns, area locks, reservations and other vehicles, and returns null to drop an edge.
 * GetRatioBySimplity and GetPassageWaysRatio apply it across the links and inner stations of
 * pockets and passageways. Path and path-direction lookups go through global caches, and GetPath
 * keeps its own locked static cache keyed by conv-station pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BradeZo.Items;
using static BradeZo.Items.Agv.AgvAPI;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System.Windows;

namespace BradeZo.Modules.Algorithm;
/// <summary>
/// 迪杰斯特拉算法
/// </summary>
public class Dijkstra
{
    /// <summary>
    /// Heap entry holding a node index and the tentative distance it was pushed with. The same node
    /// can be pushed several times with smaller weights, because the heap has no decrease-key.
    /// </summary>
    public struct PQNode
    {
        public int index, weight;
        public PQNode(int i, int w) { index = i; weight = w; }
    }
    /// <summary>
    ///  迪杰斯特拉算法
    /// </summary>
    /// <param name="graph"></param>
    /// <param name="startIdx"></param>
    /// <param name="endIdx"></param>
    /// <returns></returns>
    public static double DijkstraAlgorithm(IMapAnalysisInfo graph, int startIdx, int endIdx)
    {
        // Returns only the shortest distance from startIdx to endIdx. It returns NaN when endIdx
        // cannot be reached or when anything in reconstruction throws. It uses a plain O(V²) scan
        // rather than a heap, and edge weights are taken from GetNearPointDistance unchanged.
        int size = graph.Count;
        // 每个站点与起点的初始距离都应该为无限大，这里使用int最大值来模拟无限大
        int[] distance = new int[size];
        for (int i = 0; i < size; ++i)
        {
            // int.MaxValue stands for "not yet reached"; every relaxation compares against it.
            distance[i] = int.MaxValue;
        }
        // 起点到起点的距离设置为0
        distance[startIdx] = 0;
        // 每个结点是否被访问的集合(所有位置全部设置为false:未被访问)
        var visited = new bool[size];
        // 父结点集合
        var prev = new int?[size];
        //startIdx the Station Index of your agv curateStaion
        while (true)
        {
            // min starts at MaxValue, so a node whose distance is still MaxValue is never
            // selected. temp's default of 0 is only used after the break test below has passed.
            int min = Int32.MaxValue;
            int temp = 0;
            //首先在还未访问的顶点中找到一个离初始顶点最近的顶点
            for (int i = 0; i < size; i++)
            {
                // The strict comparison keeps the lowest index among equal distances. For example,
                // with distances [5, 3, 3] and nothing visited, node 1 is picked.
                if (!visited[i] && min > distance[i])
                {
                    min = distance[i];
                    temp = i;
                }
            }
            // 表示剩下的顶点都无法访问,没有最短路径
            if (min == Int32.MaxValue)
            {
                // Every unvisited node left is unreachable, so the search ends.
                break;
            }
            // 当前距离最短的结点已经被访问了
            visited[temp] = true;
            // 以当前结点作为起始结点,获取该结点到其他结点的距离（key为结点下标,value为结点间距离）
            var nearPointDis = graph.GetNearPointDistance(temp);
            // 遍历起始结点到所有结点的距离
            foreach (var near in nearPointDis)
            {
                //计算出来的Key 是目标站的id，value是距离
                /// 如果 key的值为-1，说明 这个节点 没有与其他节点有连线关系
                /// 如果 value的值为 0，说明 这个节点道这个节点的距离是 0
                var sta = graph[temp];
                // sta is the node being expanded, so this test is the same for all its neighbours.
                // A disabled station still receives a distance as an endpoint, but no path leads
                // through it. If the start itself is disabled, nothing else becomes reachable.
                if (sta is { StaEnable: false })
                {
                    continue;
                }
                // A key of -1 marks a node with no connection, and this guard keeps it from being
                // used as an index.
                if (near.Key >= 0)
                {
                    // Standard relaxation, for example distance[temp]=120, edge 30,
                    // distance[key]=200 gives 150 with prev[key]=temp. The sum is ordinary
                    // unchecked int addition.
                    if (distance[temp] + near.Value < distance[near.Key])
                    {
                        distance[near.Key] = distance[temp] + near.Value;

                        // 记录父节点
                        prev[near.Key] = temp;
                    }
                }
            }
        }

        // Any exception in the lookup or backtracking below is turned into NaN by the catch.
        try
        {
            // 当前还未访问过的结点中不存在到其他结点的可访问路径
            if (distance[endIdx] == Int32.MaxValue) return double.NaN; ;
            // 求取目的结点到源结点的路径(使用链表存储路径)
            var stackList = new LinkedList<int>();
            // Walks prev links backwards from the end node until it reaches the start, whose prev
            // is null.
            int? lastIndex = endIdx;
            int backCount = 0;
            while (lastIndex.HasValue)
            {
                //防止数据报错
                stackList.AddFirst(lastIndex.Value);
                lastIndex = prev[lastIndex.Value];
                backCount++;
                // Caps the walk at 4×size steps, so a cycle in prev cannot loop forever. The
                // distance returned is unaffected by this cap.
                if (backCount > 4 * size)
                {
                    break;
                }
            }
            // 链表转换为数组返回
            var resultArr = stackList.ToList();
            // 输出到终点的距离
            return distance[endIdx];
        }
        catch
        {
            return double.NaN;
        }
    }


    /// <summary>
    /// Per-pair result cache for GetPath, keyed by (from, to) conv stations. A stored null value
    /// counts as a miss, so pairs that resolved to null are recomputed on every call, and their
    /// later TryAdd finds the key already present.
    /// </summary>
    public static Dictionary<(IConvStation from, IConvStation to), (IStation? from, IStation? to, IPath? path)?> Caches { get; set; } = new Dictionary<(IConvStation from, IConvStation to), (IStation? from, IStation? to, IPath? path)?>();
    /// <summary>
    /// Guards only the lookup and the insert. The computation runs outside the lock, so two threads
    /// may compute the same pair, and TryAdd keeps whichever finishes first.
    /// </summary>
    public static readonly object _lockCaches = new object();

    /// <summary>
    /// Resolves the concrete station pair and the connecting IPath between two conv stations.
    /// Single-to-single uses their main stations. Leaving a pocket uses the second-to-last entry of
    /// the ordered list matching the target gate. Entering a pocket mirrors this, returning (gate
    /// station, inner station, path). Pairs of two non-single convs, or a gate that matches
    /// nothing, leave the result null.
    /// </summary>
    public static (IStation? from, IStation? to, IPath? path)? GetPath(IConvStation from, IConvStation to)
    {
        (IStation? from, IStation? to, IPath? path)? resNullable = null;
        IPath? resPath = null;
        lock (_lockCaches)
        {
            Caches.TryGetValue((from, to), out resNullable);
        }

        if (resNullable == null)
        {
            if (from.Single && to.Single)
            {
                // The path is the first one both stations share. FirstOrDefault gives a null path
                // when they share none, and that tuple (with a null path) is still cached and
                // returned.
                var tmpInterset = from.MainStation.PathInfos.Select(x => x.Path).Intersect(to.MainStation.PathInfos.Select(x => x.Path)).ToList();
                resPath = tmpInterset.FirstOrDefault();
                resNullable = (from.MainStation, to.MainStation, resPath);
            }
            else if (!from.Single && to.Single)
            {
                var pLines = from.BelongPocket;
                if (pLines is IPassageWays passageWaysModel)
                {
                    if (to.MainStation == passageWaysModel.Gate1)
                    {
                        // Example: OrderStations1 = [A, B, C, G] with G the Gate1 station gives
                        // tmpStation = C and the first path shared by C and G.
                        var tmpStation = passageWaysModel.OrderStations1[passageWaysModel.OrderStations1.Count - 2];
                        var tmpInterset = tmpStation.PathInfos.Select(x => x.Path).Intersect(to.MainStation.PathInfos.Select(x => x.Path)).ToList();
                        resPath = tmpInterset.FirstOrDefault();
                        resNullable = (tmpStation, to.MainStation, resPath);
                    }
                    else if (to.MainStation == passageWaysModel.Gate2)
                    {
                        // Same as the Gate1 case, but along OrderStations2 for a target at Gate2.
                        var tmpStation = passageWaysModel.OrderStations2[passageWaysModel.OrderStations2.Count - 2];
                        var tmpInterset = tmpStation.PathInfos.Select(x => x.Path).Intersect(to.MainStation.PathInfos.Select(x => x.Path)).ToList();
                        resPath = tmpInterset.FirstOrDefault();
                        resNullable = (tmpStation, to.MainStation, resPath);
                    }
                }
                else
                {
                    if (pLines is IPocketLines pocketLinesModel)
                    {
                        //到口站
                        if (to.MainStation == pocketLinesModel.Gate)
                        {
                            // A pocket line has a single Gate, so only a target equal to it
                            // produces a result. Any other single target leaves resNullable null.
                            var tmpStation = pocketLinesModel.OrderStations[pocketLinesModel.OrderStations.Count - 2];
                            var tmpInterset = tmpStation.PathInfos.Select(x => x.Path).Intersect(to.MainStation.PathInfos.Select(x => x.Path)).ToList();
                            resPath = tmpInterset.FirstOrDefault();
                            resNullable = (tmpStation, to.MainStation, resPath);
                        }
                    }
                }
            }
            else if (from.Single && !to.Single)
            {
                var pLines = to.BelongPocket;
                if (pLines is IPassageWays passageWaysModel)
                {
                    if (from.MainStation == passageWaysModel.Gate1)
                    {
                        // Entering through Gate1: the inner station is still the second-to-last
                        // entry of OrderStations1, and the tuple is ordered from the gate to that
                        // station.
                        var tmpStation = passageWaysModel.OrderStations1[passageWaysModel.OrderStations1.Count - 2];
                        var tmpInterset = tmpStation.PathInfos.Select(x => x.Path).Intersect(from.MainStation.PathInfos.Select(x => x.Path)).ToList();
                        resPath = tmpInterset.FirstOrDefault();
                        resNullable = (from.MainStation, tmpStation, resPath);
                    }
                    else if (from.MainStation == passageWaysModel.Gate2)
                    {
                        var tmpStation = passageWaysModel.OrderStations2[passageWaysModel.OrderStations2.Count - 2];
                        var tmpInterset = tmpStation.PathInfos.Select(x => x.Path).Intersect(from.MainStation.PathInfos.Select(x => x.Path)).ToList();
                        resPath = tmpInterset.FirstOrDefault();
                        resNullable = (from.MainStation, tmpStation, resPath);
                    }
                }
                else
                {
                    if (pLines is IPocketLines pocketLinesModel)
                    {
                        //来自口站
                        if (from.MainStation == pocketLinesModel.Gate)
                        {
                            // Mirror of the pocket-exit case. The source must be the pocket's
                            // Gate, otherwise no result is produced.
                            var tmpStation = pocketLinesModel.OrderStations[pocketLinesModel.OrderStations.Count - 2];
                            var tmpInterset = tmpStation.PathInfos.Select(x => x.Path).Intersect(from.MainStation.PathInfos.Select(x => x.Path)).ToList();
                            resPath = tmpInterset.FirstOrDefault();
                            resNullable = (from.MainStation, tmpStation, resPath);
                        }
                    }
                }
            }
            //缓存
            lock (_lockCaches)
            {
                // TryAdd never overwrites, so the first cached value for a pair remains.
                Caches.TryAdd((from, to), resNullable);
            }
        }
        return resNullable;
    }

    /// <summary>
    /// 方向正确 <br />
    /// 0,(1),2 <br />
    /// (0,1),2 <br />
    /// (1,2),3 <br />
    /// 1,(2,3) <br />
    /// 1,(2,3),4 <br />
    /// </summary>
    /// <returns></returns>
    public static double? GetPassageWaysRatio(bool skipRatio, bool agvNotSelf, bool collisionToNull, IAgv? agv, SmartArray<IStation> OrderStas, IStation? idxSta, bool invert = false)
    {
        // Sums the cost of walking segment by segment along an ordered station list. The total
        // starts at 1 and adds GetRatioFromPath × path length for each segment from index start to
        // end−1. It returns null when a one-way segment does not begin at its current station, or
        // when a segment's ratio is null. With skipRatio, only the direction checks run and the
        // result stays 1.
        double? resRatio = 1;
        var stationList = OrderStas.ToList();
        if (invert) stationList.Reverse();
        // A null idxSta starts at the first entry. An idxSta missing from the list gives -1, and
        // indexing stationList at -1 throws.
        int start = idxSta == null ? 0 : stationList.IndexOf(idxSta);
        int end = stationList.Count - 1;
        // In inverted mode the list is reversed and walked from entry 1 up to idxSta. Example: [A,
        // B, C, G] reversed is [G, C, B, A]; with idxSta = B, start is 1 and end is 2, so only C→B
        // is priced. Non-inverted with idxSta = B prices B→C and C→G.
        if (invert)
        {
            start = 1;
            end = stationList.IndexOf(idxSta);
        }


        for (int i = start; i < end; i++)
        {
            var prevIndex = i < 1 ? -1 : i - 1;
            var currIndex = i;
            // Because i stays below end, which is at most Count−1, nextIndex is always a valid
            // index here.
            var nextIndex = i + 1 < stationList.Count ? i + 1 : -1;

            // srcPrev is -1 for the first segment, and then the previous-path lookup is skipped
            // entirely.
            var srcPrev = prevIndex == -1 ? -1 : stationList[prevIndex].CurrentIdx;
            var src = stationList[currIndex].CurrentIdx;
            var dest = nextIndex == -1 ? -1 : stationList[nextIndex].CurrentIdx;

            IPath? path1 = null;
            IPath? path2 = null;

            if (srcPrev != -1)
            {
                // Reads the global (from, to) path cache first. On a miss, it asks
                // MapAnalysisInfo.GetPath and stores the result. When the cache object is null,
                // the lookup is treated as a miss and nothing is stored.
                if (Model.Global.Instance.PathGetterCacheGlobal?.TryGetRecord(srcPrev, src, out var cache1) ?? false)
                    path1 = cache1;
                else
                {
                    path1 = MapAnalysisInfo.GetPath(srcPrev, src, MapAnalysisInfo.GetPathOrderEnum.Increase);
                    Model.Global.Instance.PathGetterCacheGlobal?.Add(srcPrev, src, path1);
                }
            }
            if (Model.Global.Instance.PathGetterCacheGlobal?.TryGetRecord(src, dest, out var cache2) ?? false)
                path2 = cache2;
            else
            {
                path2 = MapAnalysisInfo.GetPath(src, dest, MapAnalysisInfo.GetPathOrderEnum.Increase);
                Model.Global.Instance.PathGetterCacheGlobal?.Add(src, dest, path2);
            }
            //单进单出的站
            if (path2 != null)
            {
                // A StartToEnd path must begin at the current station's key point, and an
                // EndToStart path must end there. Otherwise the segment would be driven against
                // its direction, so the whole list is rejected. Other Direction values pass
                // unchecked.
                if (path2.Direction == DirectionEnum.StartToEnd)
                {
                    var path2_tar1 = Global.Instance.Stations[src];
                    if ((!GeometryHelper.PointEquals(path2.GetStartPoint(), path2_tar1.View.KeyPoint)))
                    {
                        return null;
                    }
                }
                else if (path2.Direction == DirectionEnum.EndToStart)
                {
                    var path2_tar1 = Global.Instance.Stations[src];
                    if ((!GeometryHelper.PointEquals(path2.GetEndPoint(), path2_tar1.View.KeyPoint)))
                    {
                        return null;
                    }
                }
            }
            if (skipRatio == false)
            {
                // Passes true as disableAreaLock and null as pushAgv, so the collision-area
                // footprint check in GetRatioFromPath does not run for pocket segments.
                var srcRatio = Dijkstra.GetRatioFromPath(true, agvNotSelf, collisionToNull, agv, null, path2, path1, src, dest);
                if (srcRatio == null)
                {
                    return null;
                }
                // Example: starting from 1, segments with ratio 2 and length 100 and with ratio 1
                // and length 50 give 1 + 200 + 50 = 251.
                resRatio += (srcRatio * path2.PathLength);
            }
        }

        return resRatio;
    }

    /// <summary>
    /// Prices the simplified-graph edge from conv `from` to conv `to`, reached from `prev`. A
    /// single-to-single edge, or a pocket entry that does not end the search, becomes ratio × link
    /// length. Leaving a pocket adds the cost of the inner stations to the base 1. Entering the
    /// pocket that holds the destination adds the cost from the gate inward to ToSta. Null rejects
    /// the edge. Pairs of two non-single convs give 1 once they pass the reversal test.
    /// </summary>
    public static double? GetRatioBySimplity(bool skipRatio, bool agvNotSelf, bool collisionToNull, IAgv? agv, IConvStation? prev, IConvStation from, IConvStation to, int fromIdx, int toIdx, int startConvIdx, int endConvIdx, IStation FromSta, IStation ToSta)
    {
        double? resRatio = 1;
        (IStation? from, IStation? to, IPath? path)? pathPrev = (null, null, null);
        (IStation? from, IStation? to, IPath? path)? pathNow = (null, null, null);
        // With no prev, pathPrev keeps its all-null tuple, so its path is null in the comparison
        // below.
        if (prev != null)
            pathPrev = GetPath(prev, from);
        pathNow = GetPath(from, to);

        #region  是否重复经过了相同的路径
        // Compares path references. Turning back onto the path just arrived by is rejected, and so
        // is the case where both are null. For example, a first step whose GetPath result has no
        // path is rejected.
        if (pathPrev?.path == pathNow?.path)
        {
            return null;
        }
        #endregion

        if (from.Single && to.Single)
        {
            if (pathNow?.path != null)
            {
                // Same one-way check as in GetPassageWaysRatio, but using the `from` station that
                // GetPath resolved.
                if (pathNow.Value.path.Direction == DirectionEnum.StartToEnd)
                {
                    var tar = pathNow.Value.path.GetStartPoint();
                    var tar1 = pathNow.Value.from.View.KeyPoint;
                    if ((!GeometryHelper.PointEquals(tar, tar1)))
                    {
                        return null;
                    }
                }
                else if (pathNow.Value.path.Direction == DirectionEnum.EndToStart)
                {
                    var tar = pathNow.Value.path.GetEndPoint();
                    var tar1 = pathNow.Value.from.View.KeyPoint;
                    if ((!GeometryHelper.PointEquals(tar, tar1)))
                    {
                        return null;
                    }
                }
            }
            if (!skipRatio)
            {
                // This reads pathNow.Value and the path's PathLength, so it relies on GetPath
                // having resolved a pair and a path. disableAreaLock is passed as true here as
                // well.
                var srcRatio = GetRatioFromPath(true, agvNotSelf, collisionToNull, agv, null, pathNow?.path, pathPrev?.path, pathNow.Value.from.CurrentIdx, pathNow.Value.to.CurrentIdx);
                if (srcRatio == null)
                {
                    return null;
                }
                // Assignment, not addition, so the initial 1 is dropped. Example: ratio 3 and
                // length 80 give 240.
                resRatio = srcRatio * pathNow.Value.path.PathLength;
            }
        }
        else if (!from.Single && to.Single)
        {
            // When this pocket is where the search started, its cost is counted from the actual
            // start station FromSta. Otherwise the walk begins at the first entry of the ordered
            // list (idxSta null).
            if (fromIdx == startConvIdx)
            {
                var passageWaysModel = from.BelongPocket as IPassageWays;
                if (passageWaysModel != null)
                {
                    if (to.MainStation == passageWaysModel.Gate1)
                    {
                        // Leaving through Gate1 walks OrderStations1 forward toward that gate.
                        var tmp1 = GetPassageWaysRatio(skipRatio, agvNotSelf, collisionToNull, agv, passageWaysModel.OrderStations1, FromSta, false);
                        if (tmp1 == null)
                        {
                            return null;
                        }
                        resRatio += tmp1;
                    }
                    else if (to.MainStation == passageWaysModel.Gate2)
                    {
                        var tmp2 = GetPassageWaysRatio(skipRatio, agvNotSelf, collisionToNull, agv, passageWaysModel.OrderStations2, FromSta, false);
                        if (tmp2 == null)
                        {
                            return null;
                        }
                        resRatio += tmp2;
                    }
                }
                else
                {
                    if (from.BelongPocket is IPocketLines pocketLinesModel)
                    {
                        // Pocket lines have one ordered list, so only the default non-inverted
                        // walk is needed.
                        var tmp3 = GetPassageWaysRatio(skipRatio, agvNotSelf, collisionToNull, agv, pocketLinesModel.OrderStations, FromSta);
                        if (tmp3 == null)
                        {
                            return null;
                        }
                        resRatio += tmp3;
                    }
                }
            }
            else
            {
                var passageWaysModel = from.BelongPocket as IPassageWays;
                if (passageWaysModel != null)
                {
                    if (to.MainStation == passageWaysModel.Gate1)
                    {
                        // Passing through a pocket that is not the start prices its whole ordered
                        // list, from entry 0 to the gate.
                        var tmp1 = GetPassageWaysRatio(skipRatio, agvNotSelf, collisionToNull, agv, passageWaysModel.OrderStations1, null);
                        if (tmp1 == null)
                        {
                            return null;
                        }
                        resRatio += tmp1;
                    }
                    else if (to.MainStation == passageWaysModel.Gate2)
                    {
                        var tmp2 = GetPassageWaysRatio(skipRatio, agvNotSelf, collisionToNull, agv, passageWaysModel.OrderStations2, null);
                        if (tmp2 == null)
                        {
                            return null;
                        }
                        resRatio += tmp2;
                    }
                }
                else
                {
                    if (from.BelongPocket is IPocketLines pocketLinesModel)
                    {
                        var tmp3 = GetPassageWaysRatio(skipRatio, agvNotSelf, collisionToNull, agv, pocketLinesModel.OrderStations, null);
                        if (tmp3 == null)
                        {
                            return null;
                        }
                        resRatio += tmp3;
                    }
                }
            }
        }
        else if (from.Single && !to.Single)
        {
            if (pathNow?.path != null)
            {
                // Entering a pocket still checks that the gate link is driven in its allowed
                // direction.
                if (pathNow.Value.path.Direction == DirectionEnum.StartToEnd)
                {
                    var tar = pathNow.Value.path.GetStartPoint();
                    var tar1 = pathNow.Value.from.View.KeyPoint;
                    if ((!GeometryHelper.PointEquals(tar, tar1)))
                    {
                        return null;
                    }
                }
                else if (pathNow.Value.path.Direction == DirectionEnum.EndToStart)
                {
                    var tar = pathNow.Value.path.GetEndPoint();
                    var tar1 = pathNow.Value.from.View.KeyPoint;
                    if ((!GeometryHelper.PointEquals(tar, tar1)))
                    {
                        return null;
                    }
                }
            }
            // When the destination lies inside this pocket, its cost is the inverted walk from the
            // gate side inward to ToSta, added to 1. The gate link's own ratio is not added in
            // this branch.
            if (toIdx == endConvIdx)
            {
                var passageWaysModel = to.BelongPocket as IPassageWays;
                if (passageWaysModel != null)
                {
                    if (from.MainStation == passageWaysModel.Gate1)
                    {
                        // Inverted walk along OrderStations1, because the route enters through
                        // Gate1.
                        var tmp1 = GetPassageWaysRatio(skipRatio, agvNotSelf, collisionToNull, agv, passageWaysModel.OrderStations1, ToSta, true);
                        if (tmp1 == null)
                        {
                            return null;
                        }
                        resRatio += tmp1;
                    }
                    else if (from.MainStation == passageWaysModel.Gate2)
                    {
                        var tmp2 = GetPassageWaysRatio(skipRatio, agvNotSelf, collisionToNull, agv, passageWaysModel.OrderStations2, ToSta, true);
                        if (tmp2 == null)
                        {
                            return null;
                        }
                        resRatio += tmp2;
                    }
                }
                else
                {
                    if (to.BelongPocket is IPocketLines pocketLinesModel)
                    {
                        var tmp3 = GetPassageWaysRatio(skipRatio, agvNotSelf, collisionToNull, agv, pocketLinesModel.OrderStations, ToSta, true);
                        if (tmp3 == null)
                        {
                            return null;
                        }
                        resRatio += tmp3;
                    }
                }
            }
            else
            {
                // Otherwise the pocket is only passed into as a link, priced like a
                // single-to-single edge (ratio × length, replacing the 1).
                if (!skipRatio)
                {
                    var srcRatio = GetRatioFromPath(true, agvNotSelf, collisionToNull, agv, null, pathNow?.path, pathPrev?.path, pathNow.Value.from.CurrentIdx, pathNow.Value.to.CurrentIdx);
                    if (srcRatio == null)
                    {
                        return null;
                    }
                    resRatio = srcRatio * pathNow.Value.path.PathLength;
                }
            }
        }


        return resRatio;
    }

    /// <summary>
    /// 简易节点序号转换为站点序号
    /// </summary>
    /// <param name="list">简易节点序号</param>
    /// <param name="sIdx">起点序号</param>
    /// <param name="eIdx">终点序号</param>
    /// <returns></returns>
    public static List<int> ToNormal(List<int> list, int sIdx, int eIdx)
    {
        // Expands a list of conv indices from the simplified search into station CurrentIdx
        // values. A single conv contributes its main station. A pocket or passageway conv
        // contributes a run of its ordered stations, chosen by whether it is the only, first, last
        // or a middle entry of the list. The start and end stations anchor the first and last
        // runs.
        var stations = new List<IStation>();
        var graph = MapAnalysisInfo.Instance;
        var staStart = Global.Instance.Stations[sIdx];
        var staEnd = Global.Instance.Stations[eIdx];
        for (int i = 0; i < list.Count; i++)
        {
            int curIdx = list[i];
            int nextIdx = i < list.Count - 1 ? list[i + 1] : -1;
            int prevIdx = i > 0 ? list[i - 1] : -1;
            // Neighbouring convs are looked up so the first and last runs can tell which gate the
            // route uses. They are null at the ends of the list.
            var currConv = graph.ConvStations[curIdx];
            var nextConv = nextIdx == -1 ? null : graph.ConvStations[nextIdx];
            var prevConv = prevIdx == -1 ? null : graph.ConvStations[prevIdx];
            if (currConv.Single)
            {
                stations.Add(currConv.MainStation);
            }
            else if (currConv.BelongPocket is IPassageWays passageWaysModel)
            {
                // Start and end share one pocket, so the run goes along OrderStations between
                // them, inclusive, in either direction. Example: [P0, P1, P2, P3], start P3 and
                // end P1 give P3, P2, P1. Equal positions give that one station.
                if (list.Count == 1)
                {
                    int startPos = passageWaysModel.OrderStations.IndexOf(staStart);
                    int endPos = passageWaysModel.OrderStations.IndexOf(staEnd);
                    if (startPos < endPos)
                    {
                        for (int k = startPos; k <= endPos; k++) stations.Add(passageWaysModel.OrderStations[k]);
                    }
                    else
                    {
                        for (int k = startPos; k >= endPos; k--) stations.Add(passageWaysModel.OrderStations[k]);
                    }
                }
                else if (i == 0)
                {
                    // The first conv is left toward the next conv's gate, from the start's
                    // position up to but excluding the list's last entry. Example: OrderStations1
                    // [A, B, C, G] with start B gives B, C.
                    if (nextConv != null)
                    {
                        if (nextConv.MainStation == passageWaysModel.Gate1)
                        {
                            int startPos = passageWaysModel.OrderStations1.IndexOf(staStart);
                            for (int k = startPos; k < passageWaysModel.OrderStations1.Count - 1; k++) stations.Add(passageWaysModel.OrderStations1[k]);
                        }
                        else if (nextConv.MainStation == passageWaysModel.Gate2)
                        {
                            int startPos = passageWaysModel.OrderStations2.IndexOf(staStart);
                            for (int k = startPos; k < passageWaysModel.OrderStations2.Count - 1; k++) stations.Add(passageWaysModel.OrderStations2[k]);
                        }
                    }
                }
                else if (i == list.Count - 1)
                {
                    // The last conv is entered from the previous conv's gate, walking back from
                    // the second-to-last entry to the end station. Example: [A, B, C, G] with end
                    // A gives C, B, A.
                    if (prevConv != null)
                    {
                        if (prevConv.MainStation == passageWaysModel.Gate1)
                        {
                            int endPos = passageWaysModel.OrderStations1.IndexOf(staEnd);
                            for (int k = passageWaysModel.OrderStations1.Count - 2; k >= endPos; k--) stations.Add(passageWaysModel.OrderStations1[k]);
                        }
                        else if (prevConv.MainStation == passageWaysModel.Gate2)
                        {
                            int endPos = passageWaysModel.OrderStations2.IndexOf(staEnd);
                            for (int k = passageWaysModel.OrderStations2.Count - 2; k >= endPos; k--) stations.Add(passageWaysModel.OrderStations2[k]);
                        }
                    }
                }
                else
                {
                    // A middle passageway adds entries 1 through Count−2 of the list leading to
                    // the next conv's gate, skipping both ends. Pocket lines have no middle case
                    // and add nothing there.
                    if (nextConv.MainStation == passageWaysModel.Gate1)
                    {
                        for (int k = 1; k < passageWaysModel.OrderStations1.Count - 1; k++) stations.Add(passageWaysModel.OrderStations1[k]);
                    }
                    else if (nextConv.MainStation == passageWaysModel.Gate2)
                    {
                        for (int k = 1; k < passageWaysModel.OrderStations2.Count - 1; k++) stations.Add(passageWaysModel.OrderStations2[k]);
                    }
                }
            }
            else if (currConv.BelongPocket is IPocketLines pocketLinesModel)
            {
                if (list.Count == 1)
                {
                    int startPos = pocketLinesModel.OrderStations.IndexOf(staStart);
                    int endPos = pocketLinesModel.OrderStations.IndexOf(staEnd);
                    if (startPos < endPos)
                    {
                        for (int k = startPos; k <= endPos; k++) stations.Add(pocketLinesModel.OrderStations[k]);
                    }
                    else
                    {
                        for (int k = startPos; k >= endPos; k--) stations.Add(pocketLinesModel.OrderStations[k]);
                    }
                }
                else if (i == 0)
                {
                    // The first pocket-line conv runs from the start station forward and stops
                    // before the last entry.
                    int startPos = pocketLinesModel.OrderStations.IndexOf(staStart);
                    for (int k = startPos; k < pocketLinesModel.OrderStations.Count - 1; k++) stations.Add(pocketLinesModel.OrderStations[k]);
                }
                else if (i == list.Count - 1)
                {
                    // The last pocket-line conv runs back from the second-to-last entry down to
                    // the end station.
                    int endPos = pocketLinesModel.OrderStations.IndexOf(staEnd);
                    for (int k = pocketLinesModel.OrderStations.Count - 2; k >= endPos; k--) stations.Add(pocketLinesModel.OrderStations[k]);
                }
            }
        }
        // Converts the collected stations to their CurrentIdx. A station added twice appears
        // twice.
        return stations.Select(x => x.CurrentIdx).ToList();
    }

    /// <summary>
    /// 简易算法算出通路
    /// </summary>
    /// <param name="graph"></param>
    /// <param name="startIdx"></param>
    /// <param name="endIdx"></param>
    /// <returns></returns>
    public static List<int> DijkstraAlgorithmToRoutesSimplify(bool skipRatio, bool disableAreaLock, bool agvNotSelf, bool collisionToNull, IMapAnalysisInfo graph, IAgv? agv, List<int> byPassIdx, int startIdx, int endIdx, IAgv? pushAgv = null)
    {
        // Dijkstra over the conv-station graph using the binary heap below. Edge weights come from
        // GetRatioBySimplity, or from the raw relation weight when skipRatio is set. It returns
        // conv indices from the start conv to the end conv, or null when unreachable or when
        // reconstruction throws. Simplify(false) runs before ConvStations and ConvStationMap are
        // read.
        graph.Simplify(false);
        #region 简易节点判断算法
        var graphConvList = graph.ConvStations;
        // 简易 节点大小
        int size = graphConvList.Count;
        // 每个站点与起点的初始距离都应该为无限大，这里使用int最大值来模拟无限大
        int[] distance = new int[size];
        var staStart = Global.Instance.Stations[startIdx];
        var staEnd = Global.Instance.Stations[endIdx];
        var convStart = graph.ConvStationMap[staStart];
        var convEnd = graph.ConvStationMap[staEnd];

        // distance, prev and the heap are indexed by conv Idx. startConvIdx and endConvIdx are
        // positions from IndexOf, and GetRatioBySimplity compares them against the current and
        // next indices.
        var startConvIdx = graph.ConvStations.IndexOf(convStart);
        var endConvIdx = graph.ConvStations.IndexOf(convEnd);

        for (int i = 0; i < size; ++i)
            distance[i] = int.MaxValue;
        // 起点到起点的距离设置为0
        distance[convStart.Idx] = 0;

        #region 优先队列实现
        // Every node is pushed once with its initial distance: 0 for the start and MaxValue for
        // the rest. Improvements are pushed again instead of updated in place, and there is no
        // visited set. A node can therefore be popped more than once, and each later pop relaxes
        // its neighbours again using its current distance.
        var visit_order = new PriorityQueue();
        for (int i = 0; i < size; i++)
            visit_order.Push(i, distance[i]);
        // 父结点集合
        var prev = new int?[size];
        while (visit_order.Count != 0)
        {
            PQNode now = visit_order.Pop();
            int minValue = now.weight;
            int minPos = now.index;
            // 表示剩下的顶点都无法访问,没有最短路径
            if (minValue == Int32.MaxValue)
            {
                // The heap is ordered, so once a MaxValue entry is on top, every remaining entry
                // is MaxValue too and unreachable.
                break;
            }
            // 以当前结点作为起始结点,获取该结点到其他结点的距离（key为结点下标,value为结点间距离）

            var nearPointDis = Items.MapAnalysisInfo.Instance.GetRelationConvStation(minPos);
            // 遍历起始结点到所有结点的距离
            var overPrev = prev[minPos] == null ? -1 : prev[minPos].Value;
            // overPrev is the conv this node was reached from, or -1. Passing it as prevConv lets
            // GetRatioBySimplity reject turning back onto the same link.
            var currConv = graph.ConvStations[minPos];
            foreach (var near in nearPointDis)
            {
                int curIdx = minPos;
                int nextIdx = near.Key;
                int nextWeight = near.Value;
                double? ratio = near.Value;
                IConvStation? prevConv = overPrev == -1 ? null : graph.ConvStations[overPrev];
                IConvStation nextConv = graph.ConvStations[nextIdx];

                // When skipRatio is set, ratio keeps the raw relation weight, so the cast below
                // uses near.Value as is.
                if (skipRatio == false)
                {
                    ratio = Dijkstra.GetRatioBySimplity(skipRatio, agvNotSelf, collisionToNull, agv, prevConv, currConv, nextConv, curIdx, nextIdx, startConvIdx, endConvIdx, staStart, staEnd);
                }

                // A null ratio means GetRatioBySimplity forbade the move, and a negative ratio is
                // also discarded. Both skip the edge.
                if (ratio == null || ratio < 0)
                {
                    continue;
                }
                // The ratio from GetRatioBySimplity already includes segment length, so it
                // replaces near.Value as the edge weight instead of scaling it; with skipRatio
                // it stays near.Value. The cast truncates: a ratio of 251.9 becomes a weight of
                // 251.
                nextWeight = (int)(ratio.Value);
                // Relaxation pushes a fresh heap entry rather than adjusting the old one. Example:
                // distance[cur]=100 and weight 251 lower distance[next] from MaxValue to 351 and
                // push (next, 351).
                if (nextIdx >= 0 && distance[curIdx] + nextWeight < distance[nextIdx])
                {
                    distance[nextIdx] = distance[curIdx] + nextWeight;
                    prev[nextIdx] = curIdx;
                    visit_order.Push(nextIdx, distance[nextIdx]);
                }
            }
        }
        #endregion
        try
        {
            // 当前还未访问过的结点中不存在到其他结点的可访问路径
            if (distance[convEnd.Idx] == Int32.MaxValue) return null;
            // 求取目的结点到源结点的路径(使用链表存储路径)
            var stackList = new LinkedList<int>();
            // Backtracks from the end conv through prev, prepending each index, so the list reads
            // start to end. A start equal to the end gives a one-element list.
            int? lastIndex = convEnd.Idx;
            int backCount = 0;
            while (lastIndex.HasValue)
            {
                //防止数据报错
                stackList.AddFirst(lastIndex.Value);
                lastIndex = prev[lastIndex.Value];
                backCount++;
                // Stops after 4×size steps so a prev cycle cannot hang the walk.
                if (backCount > 4 * size)
                {
                    break;
                }
            }
            return stackList.ToList();
        }
        catch
        {
            return null;
        }
        #endregion
    }



    /// <summary>
    ///  迪杰斯特拉算法求取路线
    /// </summary>
    /// <param name="graph">节点栅格图</param>
    /// <param name="startIdx">起点序号</param>
    /// <param name="endIdx">终点序号</param>
    /// <returns></returns>
    public static List<int> DijkstraAlgorithmToRoutes(bool skipRatio, bool disableAreaLock, bool agvNotSelf, bool collisionToNull, IMapAnalysisInfo graph, IAgv? agv, List<int> byPassIdx, int startIdx, int endIdx, IAgv? pushAgv = null)
    {
        // Returns station indices from startIdx to endIdx, or null. Agvs that are null or in
        // shuttle-car mode try the simplified search first. A null from it ends the call with
        // null. An exception, or a single-conv result while the agv has been jammed 10 or more,
        // falls through to the full station-level search below.
        int size = graph.Count;
        var distance = new int[size];
        double duration = 0;
        DateTime startTime = DateTime.Now;
        #region 使用Simplify优化
        if (agv?.EnableShuttleCarMode == true || agv == null)
        {
            try
            {
                List<int>? requestIdx = null;
                requestIdx = DijkstraAlgorithmToRoutesSimplify(skipRatio, disableAreaLock, agvNotSelf, collisionToNull, graph, agv, byPassIdx, startIdx, endIdx, pushAgv);
                // A null from the simplified search is final: the full search is not attempted.
                if (requestIdx == null) return null;
                if (requestIdx.Count == 1 && agv?.TrafficJamTimeReal >= 10)
                {
                    //这都死等？
                }
                else
                {
                    // Only here is the conv list expanded into station indices. An exception
                    // during expansion is caught below, and the full search then runs.
                    List<int> resultReal = ToNormal(requestIdx, startIdx, endIdx);
                    var TimeSpanDijkstra = startTime.Subtract(DateTime.Now).Duration();
                    duration = TimeSpanDijkstra.TotalSeconds;

                    return resultReal;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        // Full linear-scan Dijkstra over every station. Each edge weight is the relation distance
        // multiplied by GetRatioFromPath's factor, which is floored at 1.
        startTime = DateTime.Now;
        //startIdx the Station Index of your agv curateStaion
        for (int i = 0; i < size; ++i)
        {
            distance[i] = int.MaxValue;
        }
        distance[startIdx] = 0;
        var visited = new bool[size];
        var prev = new int?[size];
        while (true)
        {
            int min = Int32.MaxValue;
            int temp = 0;
            for (int i = 0; i < size; i++)
            {
                if (!visited[i] && min > distance[i])
                {
                    min = distance[i];
                    temp = i;
                }
            }
            if (min == Int32.MaxValue)
            {
                break;
            }
            visited[temp] = true;
            var nearPointDis = graph.GetNearPointDistance(temp);
            // The station this one was reached from, or -1 at the start. The path from it (path1)
            // lets the loop detect reversal and turns.
            var prevIdx = prev[temp] == null ? -1 : prev[temp].Value;
            foreach (var near in nearPointDis)
            {
                int curIdx = temp;
                int nextIdx = near.Key;
                int nextWeight = near.Value;
                double? ratio = 1;

                #region Use Cache
                IPath? path1 = null;
                IPath? path2 = null;

                // Same cache-then-GetPath lookup as elsewhere. It also runs with prevIdx -1 for
                // the start station.
                if (Model.Global.Instance.PathGetterCacheGlobal?.TryGetRecord(prevIdx, curIdx, out var cache1) ?? false)
                    path1 = cache1;
                else
                {
                    path1 = MapAnalysisInfo.GetPath(prevIdx, curIdx, MapAnalysisInfo.GetPathOrderEnum.Increase);
                    Model.Global.Instance.PathGetterCacheGlobal?.Add(prevIdx, curIdx, path1);
                }
                if (Model.Global.Instance.PathGetterCacheGlobal?.TryGetRecord(curIdx, nextIdx, out var cache2) ?? false)
                    path2 = cache2;
                else
                {
                    path2 = MapAnalysisInfo.GetPath(curIdx, nextIdx, MapAnalysisInfo.GetPathOrderEnum.Increase);
                    Model.Global.Instance.PathGetterCacheGlobal?.Add(curIdx, nextIdx, path2);
                }

                // A path with RouteEnable false cannot be used as an edge.
                if (path2 != null && path2.RouteEnable == false)
                {
                    continue;
                }
                #endregion

                // sta is the station being left, so the following tests block all of its outgoing
                // edges together. The station itself can still be reached as an endpoint.
                var sta = graph[curIdx];

                if (sta is { StaEnable: false })
                {
                    continue;
                }
                // A station with a StationType can only be left by an agv whose
                // SupportStationTypes contains that type. With a null agv or a null list, such
                // stations are dead ends.
                if (sta?.StationType != null)
                {
                    if (agv?.SupportStationTypes == null)
                    {
                        continue;
                    }
                    else
                    {
                        if (agv.SupportStationTypes.IndexOf(sta.StationType) == -1)
                        {
                            continue;
                        }
                    }
                }
                // Skips going straight back along the path just used. Equal references include
                // both paths being null.
                if (path2 == path1)
                {
                    continue;
                }
                if (byPassIdx != null && byPassIdx.Count > 0)
                {
                    // Stations in byPassIdx can be reached but not left, so a route may end at one
                    // but never pass through it.
                    if (byPassIdx.IndexOf(curIdx) != -1)//Check The BlackList , Avioding Cross 
                    {
                        continue;
                    }
                }

                // When there is no path object, ratio stays 1 and the raw distance is used.
                if (path2 != null)
                    ratio = GetRatioFromPath(disableAreaLock, agvNotSelf, collisionToNull, agv, pushAgv, path2, path1, curIdx, endIdx);

                if (ratio == null)
                {
                    continue;
                }

                // The floor at 1 keeps a factor from making an edge cheaper than its base
                // distance. Example: a weight of 50 with ratio 3.4 gives 170; with ratio 0.5 it
                // stays 50.
                if (ratio < 1)
                {
                    ratio = 1;
                }
                nextWeight = (int)(nextWeight * ratio.Value);

                if (nextIdx >= 0 && distance[curIdx] + nextWeight < distance[nextIdx])
                {
                    distance[nextIdx] = distance[curIdx] + nextWeight;
                    prev[nextIdx] = curIdx;
                }
            }
        }
        try
        {
            // An end distance still at MaxValue means no route exists, so null is returned.
            if (distance[endIdx] == Int32.MaxValue) return null; ;

            var stackList = new LinkedList<int>();
            int? lastIndex = endIdx;
            int backCount = 0;
            while (lastIndex.HasValue)
            {
                //防止数据报错
                stackList.AddFirst(lastIndex.Value);
                // Prepending while walking prev makes the list run from startIdx to endIdx.
                lastIndex = prev[lastIndex.Value];
                backCount++;
                if (backCount > 4 * size)
                {
                    break;
                }
            }
            var resultArr = stackList.ToList();
            var TimeSpan = startTime.Subtract(DateTime.Now).Duration();
            duration = TimeSpan.TotalSeconds;
            return resultArr;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    ///  根据路径，获取权重
    /// </summary>
    public static (double? ratioRes, List<IPathDir>? pathDirs) GetRatioFromRoutes(bool disableAreaLock, bool agvNotSelf, bool collisionToNull, IAgv? agv, IAgv pushAgv, int dest, List<int> routes)
    {
        #region 正常
        // Scores a route that is already known. Each consecutive pair of stations contributes
        // GetRatioFromPath × path length, summed from 0. A PathDir is also collected for each
        // segment whose starting station lies on its path. The result is (null, null) for a route
        // shorter than two stations, and for any segment with no path or a null ratio.
        var pathDirs = new List<IPathDir>();
        double resRatio = 0;
        if (routes.Count > 1)
        {
            for (int i = 0; i < routes.Count - 1; i++)
            {
                double? ratio = null;
                //获取上一段状态
                int sIdx = i > 0 ? routes[i - 1] : -1;
                //获取本段状态
                int curIdx = routes[i];
                //获取下一段状态
                int nextIdx = routes[i + 1];
                IPath? path1 = null;
                IPath? path2 = null;
                if (Model.Global.Instance.PathGetterCacheGlobal?.TryGetRecord(sIdx, curIdx, out var cache1) ?? false)
                    path1 = cache1;
                else
                {
                    path1 = MapAnalysisInfo.GetPath(sIdx, curIdx, MapAnalysisInfo.GetPathOrderEnum.Increase);
                    Model.Global.Instance.PathGetterCacheGlobal?.Add(sIdx, curIdx, path1);
                }
                if (Model.Global.Instance.PathGetterCacheGlobal?.TryGetRecord(curIdx, nextIdx, out var cache2) ?? false)
                    path2 = cache2;
                else
                {
                    path2 = MapAnalysisInfo.GetPath(curIdx, nextIdx, MapAnalysisInfo.GetPathOrderEnum.Increase);
                    Model.Global.Instance.PathGetterCacheGlobal?.Add(curIdx, nextIdx, path2);
                }
                if (path2 != null)
                {
                    // The last flag is true only for the final pair, which triggers the push-agv
                    // checks near the destination.
                    ratio = Dijkstra.GetRatioFromPath(disableAreaLock, agvNotSelf, collisionToNull, agv, pushAgv, path2, path1, curIdx, dest, i + 1 == (routes.Count - 1));
                    var curStation = path2.StationInfos.FirstOrDefault(x => x.StationModel.CurrentIdx == curIdx)?.StationModel;
                    if (curStation != null)
                    {
                        // The entry side is Start when the path's start point lies within
                        // tolerance 1 of the current station's key point, and End otherwise.
                        PathDir pathDir = new PathDir { Path = path2, InFrom = GeometryHelper.PointEquals(path2.GetStartPoint(), (curStation?.View?.KeyPoint).Value, 1) ? InFromEnum.Start : InFromEnum.End };
                        pathDir?.Init();
                        pathDirs.Add(pathDir);
                    }
                }
                // This also covers a segment with no path, whose ratio was never set.
                if (ratio == null)
                {
                    return (null, null);
                }

                if (path2 != null)
                {
                    // Example: segments with ratio 2 and length 100 and with ratio 1.5 and length
                    // 40 total 200 + 60 = 260.
                    ratio *= path2.PathLength;
                }

                resRatio += (double)ratio;
            }
        }
        else return (null, null);

        #endregion

        return (resRatio, pathDirs);
    }

    public static IPathDir? GetPathDir(IPath path, int? src)
    {
        // Builds the direction of `path` as entered from station src: Start if src is the path's
        // start-point station, End if it is the end-point station. It returns null when src is
        // null, when the path lacks start-point info, or on a cache miss when end-point info is
        // missing or src is neither endpoint.
        if (src == null) return null;

        IPathDir? pathDir1 = null;
        var startInfo = path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.StartPoint).FirstOrDefault();
        if (startInfo == null) return null;
        var endInfo = path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.EndPoint).FirstOrDefault();
        // The cache is keyed by the src station's Mark and the path.
        var srcMark = src == startInfo?.StationModel?.CurrentIdx ? startInfo?.StationModel?.Mark : src == endInfo?.StationModel?.CurrentIdx ? endInfo?.StationModel?.Mark : null;
        // The cache is consulted only when src matched an endpoint and yielded a Mark. Otherwise
        // the direction is rebuilt on each call.
        if (srcMark != null && Model.Global.Instance.PathDirCacheGlobal != null && Model.Global.Instance.PathDirCacheGlobal.TryGetRecord(srcMark, path, out var cache))
            pathDir1 = cache;
        else
        {
            if (endInfo == null)
            {
                return null;
            }
            if (src == startInfo?.StationModel?.CurrentIdx)
            {
                pathDir1 = new PathDir(InFromEnum.Start, path);
            }
            else if (src == endInfo?.StationModel?.CurrentIdx)
            {
                pathDir1 = new PathDir(InFromEnum.End, path);
            }
            // Only successful results with a Mark are cached, so failed lookups are never stored.
            if (pathDir1 != null && srcMark != null)
                Global.Instance.PathDirCacheGlobal?.Add(srcMark, path, pathDir1);
        }
        return pathDir1;

    }

    public static double? GetRatioFromPath(bool disableAreaLock, bool agvNotSelf, bool collisionToNull, IAgv? agv, IAgv pushAgv, IPath path, IPath? pathPrev, int src, int dest, bool last = false)
    {
        // Computes the cost factor for driving `path` from src after arriving via pathPrev. It
        // starts at 1 and adds penalties, and a null result forbids the segment. A path without
        // start-point info gives null. When agv is non-null and its GoToRule is not
        // HighestEfficiency, no penalties are checked and the result is 1 times any
        // PathAdditionRatio.
        IPathDir? pathDir = GetPathDir(path, src);
        double? res = 1;
        AgvView? viewAgv = agv?.View as AgvView;
        // Sensor offsets come from the agv's view and default to 0 when the view is not an
        // AgvView.
        var sensorX = ((viewAgv?.SensorOffsetH) ?? 0);
        var sensorY = ((viewAgv?.SensorOffsetV) ?? 0);
        // With agvNotSelf, _agv is null. The x.Agv != _agv filters below then stop excluding this
        // agv's own entries and instead drop entries that have no agv.
        var _agv = agvNotSelf ? null : agv;

        var startInfo = path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.StartPoint).FirstOrDefault();
        if (startInfo != null)
        {
            #region 判断路线是否需要转弯
            bool needRotate = false;
            double rotateAngle = 0;
            GeometryHelper.AngleRelation angleRelation = GeometryHelper.AngleRelation.NoRotate;
            // The previous path's direction is built from its station other than src, so its
            // OutAngle is the heading on arrival at src. Example: pathPrev joins stations 4 and 7
            // and src is 7, so 4 is its entry. A null pathPrev gives null.
            var pathDirPrev = GetPathDir(pathPrev, pathPrev?.StationInfos.Where(x => x.StationModel.CurrentIdx != src)?.Select(x => x.StationModel.CurrentIdx).FirstOrDefault());
            var agvNotEmpty = agv != null && agv.EmptyQuick == false;

            if (agv == null || agv.GoToRule == BradeZo.Items.Agv.AgvAPI.GoToRule.HighestEfficiency)
            {
                if (pathDirPrev != null)
                {
                    var diff = GeometryHelper.StdDiff2Angle(pathDirPrev.OutAngle, pathDir.InAngle);
                    // A turn sharper than MaxTurnAngle needs an in-place rotation. With a null agv
                    // the comparison is false, so no rotation is needed. An Anticlockwise_Left
                    // turn is kept negative, for example 120 becomes −120.
                    if (Math.Abs(diff.angle) > agv?.MaxTurnAngle)
                    {
                        needRotate = true;
                        rotateAngle = diff.angle;
                        angleRelation = diff.angleRelation;
                        if (angleRelation == GeometryHelper.AngleRelation.Anticlockwise_Left)
                        {
                            if (rotateAngle > 0) rotateAngle = -rotateAngle;
                        }
                    }
                }
                #endregion


                #region 检查通路以外的阻碍
                if (BradeZo.Model.Global.Instance.EnablePocketLine && path.BelongPocketLines != null)
                {
                    // Paths owned by a pocket line that is not a passageway add a fixed 2 when
                    // pocket lines are enabled.
                    if (!(path.BelongPocketLines is IPassageWays))
                    {
                        res += 2;
                    }
                }
                #endregion

                if (agvNotSelf == false)
                {
                    // Adds this agv's own cached per-direction ratio for the path, if one exists.
                    var ratio1 = agv?.TempletePathRatioCache?.GetRatio(pathDir);
                    if (ratio1 != null)
                    {
                        res += ratio1.CurRatio;
                    }
                }

                #region 检查上一段路径是否适合
                if (pathPrev != null)
                {
                    var diff = GeometryHelper.StdDiff2Angle(pathDirPrev.OutAngle, pathDir.InAngle);
                    if (agvNotSelf == false)
                    {
                        // Uses ≥ here, whereas the rotation flag above uses >. A turn exactly at
                        // MaxTurnAngle therefore gets this check without a rotation footprint.
                        if (Math.Abs(diff.angle) >= agv?.MaxTurnAngle)
                        {
                            // An active ForbiddenRotateRestriction on the entry station forbids
                            // the segment when a turn is needed. Otherwise RotateRatio is added,
                            // provided it differs from 1 or a work-angle ratio is set.
                            bool rotateForbidden = pathDir.InStation.Restrictions.Where(x =>
                                    x is ForbiddenRotateRestriction restriction && DecisionHelper.CheckRestriction(restriction))
                                .Any();
                            if (rotateForbidden)
                            {
                                return null;
                            }
                            else if (agv?.RotateRatio != 1 || agv?.WorkAngleChangedRatio > 0)
                                res += agv.RotateRatio;
                        }
                    }
                }
                #endregion

                // A lightweight occupancy check used when area locks are disabled. An agv that is
                // null or EmptyQuick pays 1 if the exit station holds no other agv, and 100000
                // otherwise. A loaded agv pays 10000 and returns at once, which also skips
                // PathAdditionRatio.
                if (disableAreaLock)
                {
                    if (!agvNotEmpty)
                    {
                        if (pathDir.InStation?.EmptyQuick == false || pathDir.OutStation?.EmptyQuick == false)
                        {
                            var tmp = pathDir.OutStation.AgvOns.Where(x => x != agv);
                            if (tmp?.Count() == 0)
                            {
                                res += 1;//Avioding Crash some agv go to another , chance that not emply maybe out a chance but not a block
                            }
                            else
                            {
                                res += 100000;
                            }
                        }
                    }
                    else
                    {
                        if (pathDir.InStation?.EmptyQuick == false || pathDir.OutStation?.EmptyQuick == false)
                        {
                            res += 10000;
                            return res;
                        }
                    }
                }


                #region 检查路线的占用情况
                // The footprint collision check runs only when collision areas are enabled, not
                // limited to plan-only, and area locks are not disabled. Callers in this file that
                // pass true for disableAreaLock never reach it.
                if (BradeZo.Model.Global.Instance.EnableCollisionArea && !BradeZo.Model.Global.Instance.CollisionOnlyByPlan && (!disableAreaLock))
                {
                    Rect bound = new Rect();
                    HashSet<(int, int)> areas = new HashSet<(int, int)>();
                    // areas is newly created and empty at this point, so the path footprint is
                    // always built.
                    if (areas == null || areas.Count == 0)
                    {
                        bound = new();
                        var agvWidth = API.ToPixelSize(agv.Width);
                        var agvHeight = API.ToPixelSize(agv.Height);
                        var pixelWithLength = agvWidth < agvHeight ? agvWidth : agvHeight;
                        // Samples the agv rectangle along the path every min(width, height) pixels
                        // from the entry station, plus at the end. Example: length 500 with step
                        // 120 samples at 0, 120, 240, 360 and 480, then 500. A path no longer than
                        // one step samples only its start and end.
                        if ((path.PathLength > pixelWithLength))
                        {
                            var sty = pathDir.InStation.View.KeyPoint;
                            for (double l = 0; l < path.PathLength; l += pixelWithLength)
                            {
                                Point midPoint;
                                double midTangent;
                                path.GetPosAndTangent(sty, l, out midPoint, out midTangent);
                                GeometryHelper.RectGetAreas(areas, midPoint, agvWidth, agvHeight, midTangent, 0, sensorX, sensorY, true);
                            }
                            Point endPoint;
                            double endTangent;
                            path.GetPosAndTangent(sty, path.PathLength, out endPoint, out endTangent);
                            GeometryHelper.RectGetAreas(areas, endPoint, agvWidth, agvHeight, endTangent, 0, sensorX, sensorY, true);
                        }
                        else
                        {
                            Point startPoint;
                            double startTangent;
                            path.GetPosAndTangent(pathDir.InStation.View.KeyPoint, 0, out startPoint, out startTangent);
                            GeometryHelper.RectGetAreas(areas, startPoint, agvWidth, agvHeight, startTangent, 0, sensorX, sensorY, true);
                            Point endPoint;
                            double endTangent;
                            path.GetPosAndTangent(pathDir.InStation.View.KeyPoint, path.PathLength, out endPoint, out endTangent);
                            GeometryHelper.RectGetAreas(areas, endPoint, agvWidth, agvHeight, endTangent, 0, sensorX, sensorY, true);
                        }
                    }

                    if (needRotate)
                    {
                        // Agvs that cannot drive offset also reserve the area swept by rotating at
                        // the entry station.
                        if (!agv.SupportOffset)
                        {
                            GeometryHelper.RectRotateGetAreas(areas, agv, 0, true, pathDir.InStation.View.KeyPoint, API.ToPixelSize(agv.Width), API.ToPixelSize(agv.Height), GeometryHelper.AngleToRadian(pathDir.InAngle),
                                                angleRelation, GeometryHelper.AngleToRadian(rotateAngle), 0, sensorX, sensorY, true);
                        }
                    }
                    // The bounding rectangle is a cheap prefilter, applied before the exact cell
                    // intersection in the lock queries.
                    bound = AreaList.GetBound2(areas);
                    bool haveNotOnMark = false;
                    bool haveNotMoving = false;
                    bool haveNotMovingAndHavePbs = false;
                    bool haveMoving = false;
                    #region 检查推送它的AGV会不会走这边
                    if (pushAgv != null)
                    {
                        bool canPush = true;
                        // For a nearly straight path (entry and exit within 45°), other agvs'
                        // virtual locks overlapping the footprint on the same network are
                        // inspected. One whose route item runs nearly straight on a different
                        // path, with an entry heading more than 45° from ours, blocks pushing. The
                        // first such lock decides.
                        if (Math.Abs(GeometryHelper.StdDiff2Angle(pathDir.InAngle, pathDir.OutAngle).angle) < 45)
                        {
                            var otherPath = RouteHelper.VirtualAreaLockCollections.Where(x => x != null && x.Agv != _agv && x.Network == pathDir?.Path.Model.Network && !x.IsExtensionPBSBound &&
                            !x.IsAgvPocketProtectBound && !x.IsAgvExtendBound &&
                            !x.OnlyWithRotate && x.Bound.IntersectsWith(bound) && x.Areas.Intersect(areas).Any()).ToList();
                            foreach (var path1 in otherPath)
                            {
                                if (path1.RouteItem != null && path1.RouteItem.Path != pathDir.Path)
                                {
                                    if (Math.Abs(GeometryHelper.StdDiff2Angle(path1.RouteItem.InAngle, path1.RouteItem.OutAngle).angle) < 45)
                                    {
                                        var diff = GeometryHelper.StdDiff2Angle(path1.RouteItem.InAngle, pathDir.InAngle);
                                        if (Math.Abs(diff.angle) > 45)
                                        {
                                            canPush = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (!canPush)
                        {
                            // A blocked push adds CollisionRatio, or 10 when no agv is given.
                            res += agv == null ? 10 : agv.CollisionRatio;
                        }
                    }
                    #endregion
                    // Real area locks of other agvs on the same network that overlap the
                    // footprint, excluding extension PBS bounds.
                    var areaLocks = RouteHelper.AreaLockCollections.Where(x => x != null && x.Agv != _agv && !x.IsExtensionPBSBound &&
                         x.Network == pathDir?.Path.Model.Network && x.Bound.IntersectsWith(bound) &&
                        x.Areas.Intersect(areas).Any()).ToList();
                    if (areaLocks.Count > 0)
                    {
                        // Locks with no agv, or whose agv is off a mark point, and that are not
                        // cargo locks. If any lock is a plain reservation with no agv and no route
                        // item that is not rotate-only, the result is +10000, or null with
                        // collisionToNull. Otherwise a needed rotation against a rotate-only lock
                        // adds CollisionRatio.
                        if (areaLocks.Where(x =>
                            (x.Agv == null || x.Agv?.Location?.OnMarkPoint == null) && (!x.IsCargoAreaLock)).Any())
                        {
                            if (areaLocks.Where(x => !x.OnlyWithRotate && x.RouteItem == null && x.Agv == null).Any())
                            {
                                if (!collisionToNull)
                                {
                                    res += 10000;
                                }
                                else
                                {
                                    return null;
                                }
                            }
                            else if (needRotate && areaLocks.Where(x => x.OnlyWithRotate).Any())
                            {
                                res += agv == null ? 100 : agv.CollisionRatio;
                            }
                        }
                        else if (areaLocks.Where(x =>
                                (x.Agv == null || x.Agv?.Location?.OnMarkPoint == null) && x.IsCargoAreaLock).Any())
                        {
                            // Cargo-area locks forbid the segment for a loaded agv. A non-shuttle
                            // agv that is not loaded pays CollisionRatio instead.
                            if (agv.EnableShuttleCarMode)
                            {
                                if (agvNotEmpty)
                                {
                                    return null;
                                }
                            }
                            else
                            {
                                if (agvNotEmpty) return null;
                                res += agv == null ? 100 : agv.CollisionRatio;
                            }
                        }

                        // Classifies the other agvs in the locks. haveMoving means one is on a
                        // mark point with no cached route, an empty route, or idle. The two flags
                        // below split agvs with a cached route by whether they are Waiting.
                        haveMoving = areaLocks.Where(x => x.Agv != null && (x.Agv?.CacheRoute == null || x.Agv?.CacheRoute.Empty == true || x.Agv?.Idle == true) && ((x.Agv?.Location?.OnMarkPoint) != null)).Any();

                        var allOtherAgvs = areaLocks.Where(x => x.Agv != null && (x?.Agv?.CacheRoute != null)).ToList();
                        haveNotMovingAndHavePbs = allOtherAgvs.Where(x => x.Agv?.Waiting == false).Any();
                        haveNotMoving = allOtherAgvs.Where(x => x.Agv?.Waiting == true).Any();
                    }

                    // Only one of these three penalties is added, in this priority: waiting agvs
                    // first, then non-waiting agvs with routes, then those counted by haveMoving.
                    if (haveNotMoving)
                    {
                        res += agv == null ? 100 : agv.CollisionBlockAgvRatio;
                    }
                    else if (haveNotMovingAndHavePbs)
                    {
                        res += agv == null ? 10 : agv.CollisionRunAgvRatio;
                    }
                    else if (haveMoving)
                    {
                        res += agv == null ? 10 : agv.CollisionRatio;
                    }
                    // On the last segment, or one ending at dest, the push agv's virtual locks are
                    // also classified. One more penalty is added, with haveNotOnMark ranked
                    // between the run and the haveMoving cases.
                    if (last || (pathDir?.OutStation?.CurrentIdx == dest))
                    {
                        if (pushAgv != null)
                        {
                            var otherLocks = RouteHelper.VirtualAreaLockCollections.Where(x => x != null && x.Agv == pushAgv).ToList();
                            var otherPath = otherLocks.Where(x => x.Agv != _agv && x.Network == pathDir?.Path.Model.Network && x.Bound.IntersectsWith(bound) && x.Areas.Intersect(areas).Any());
                            haveNotOnMark = otherPath.Where(x => x.Agv == null || x.Agv?.Location?.OnMarkPoint == null).Any();
                            haveMoving = otherPath.Where(x => x.Agv != null && (x.Agv?.CacheRoute == null || x.Agv?.CacheRoute.Empty == true || x.Agv?.Idle == true) && ((x.Agv?.Location?.OnMarkPoint) != null)).Any();
                            haveNotMovingAndHavePbs = otherPath.Where(x => (x.Agv?.CacheRoute != null) && (x?.Agv?.Waiting == false)).Any();
                            haveNotMoving = otherPath.Where(x => (x.Agv?.CacheRoute != null) && (x?.Agv?.Waiting == true)).Any();
                            if (haveNotMoving)
                            {
                                res += agv == null ? 100 : agv.CollisionBlockAgvRatio;
                            }
                            else if (haveNotMovingAndHavePbs)
                            {
                                res += agv == null ? 10 : agv.CollisionRunAgvRatio;
                            }
                            else if (haveNotOnMark)
                            {
                                res += agv == null ? 100 : agv.CollisionRatio;
                            }
                            else if (haveMoving)
                            {
                                res += agv == null ? 10 : agv.CollisionRatio;
                            }
                        }
                    }
                }
                #endregion
                // Both the entry and the exit station are checked. A null entry is skipped.
                var events = new List<IStation>() { pathDir.InStation, pathDir.OutStation };
                foreach (var sta in events)
                {
                    if (sta == null) continue;

                    #region 检查站点是不是有AGV正往这里去
                    if (Global.Instance.EnableSameDirectionRatio)
                    {
                        if (sta.ResPoint.RouteItems.Count > 0 && sta.ResPoint.RouteItems.Where(x => x?.Parent?.Agv != _agv).Any())
                        {
                            // Adds 1 for each other agv's route item passing through the station.
                            res += sta.ResPoint.RouteItems.Where(x => x?.Parent?.Agv != _agv).Count();
                        }
                    }

                    #endregion

                    #region 检查对方有没有锁定这个站点
                    // The station is locked by another agv that is waiting or has no current
                    // route. If that agv has been jammed for 30 or more while waiting, the segment
                    // is forbidden; otherwise CollisionBlockAgvRatio is added.
                    if (sta.ResPoint.IsLock && sta.ResPoint.LockAgv != null && sta.ResPoint.LockAgv != _agv && (sta.ResPoint.LockAgv?.Waiting == true || sta.ResPoint.LockAgv?.CurRoute == null))
                    {
                        if (sta.ResPoint.LockAgv != null && sta.ResPoint.LockAgv != _agv && sta.ResPoint.LockAgv.Waiting && sta.ResPoint.LockAgv.TrafficJamTimeReal >= 30)
                        {
                            return null;
                        }
                        else
                        {
                            res += agv == null ? 100 : agv.CollisionBlockAgvRatio;
                        }
                    }
                    #endregion

                    #region 检查对方有没有正在用这个站点
                    if (Global.Instance.EnableSameDirectionRatio)
                    {
                        if (sta.ResPoint.IsSLock && !sta.ResPoint.SLocksContains(_agv))
                        {
                            // Example: a SameDirectionRouteRatio of 5 with two shared locks adds
                            // 10.
                            res += ((agv == null ? 10 : agv.SameDirectionRouteRatio) * sta.ResPoint.SLocks.RealCount);
                        }
                    }
                    #endregion

                    #region
                    // For a non-null agv, CollisionRunAgvRatio is added in both branches. With a
                    // null agv, _agv is also null, so this always adds 100.
                    if (RouteHelper.HaveOtherAgvNotMoving(sta.AgvOns, _agv))
                    {
                        if (_agv?.CanBePush == true)
                        {
                            res += agv == null ? 10 : agv.CollisionRunAgvRatio;
                        }
                        else
                        {
                            res += agv == null ? 100 : agv.CollisionRunAgvRatio;
                        }
                    }

                    if (pushAgv != null)
                    {
                        // The push agv standing on either station adds a flat 500.
                        if (sta.AgvOns?.Where(x => x == pushAgv)?.Any() == true)
                        {
                            res += 500;
                        }
                    }
                    #endregion
                }

                #region 检测对方有没有要进入这个站点
                if (pathDir.OutStation.ResPoint.AsTargetRouteItems.Count > 0 && pathDir.OutStation.ResPoint.AsTargetRouteItems.WhereAny(x => x?.Parent?.Agv != _agv))
                {
                    // Each other agv that targets the exit station adds CollisionRatio (10 with no
                    // agv). Example: two such targets with ratio 4 add 8.
                    res += ((agv == null ? 10 : agv.CollisionRatio) * pathDir.OutStation.ResPoint.AsTargetRouteItems.Where(x => x?.Parent?.Agv != _agv).Count());
                }
                #endregion

                #region 检测对方有没有正在用这个路径（非常规方式，可能是直道转弯）
                if (path.VirtualRouteWiths.Count > 0)
                {
                    // Counts virtual route-withs on this path that enter from the other side and
                    // belong to other agvs.
                    var Count = path.VirtualRouteWiths.Where(x => x?.RouteItem?.PathDir?.InFrom != pathDir.InFrom && x?.RouteItem?.Parent?.Agv != _agv).Count();
                    res += ((agv == null ? 10 : agv.CollisionRatio) * Count);
                }
                #endregion

                #region 检查路径是不是有相同碰撞
                // Conflicting route-withs each add DiffDirectionRouteRatio, unless collisionToNull
                // turns any conflict into a forbidden segment.
                var tmpRoute = RouteWithHelper.RouteWithHaveCollision(path.RouteWiths, agv, path, pathDir.InStation);
                if (tmpRoute.Count > 0)
                {
                    if (!collisionToNull)
                    {
                        res += ((agv == null ? 10 : agv.DiffDirectionRouteRatio) * tmpRoute.Count);
                    }
                    else
                    {
                        return null;
                    }
                }
                #endregion

                #region ROUTEWith
                if (Global.Instance.EnableSameDirectionRatio)
                {
                    var tmpRoute2 = RouteWithHelper.RouteWithHaveSameDirection(path.RouteWiths, agv, path, pathDir.InStation);
                    if (tmpRoute2.Count > 0)
                    {
                        // When any same-direction route-with exists, the penalty is the path's
                        // total RouteWiths count, not the number of matches.
                        res += path.RouteWiths.Count;
                    }
                }
                #endregion
            }

        }
        else return null;

        if (pathDir?.Path.Model is IPathModel pathModel)
        {
            // A path-specific multiplier greater than 0 and different from 1 scales the total.
            // Example: res 12 with 1.5 becomes 18. A res of 0 is first raised to 1.
            if (pathModel?.PathAdditionRatio > 0 && (pathModel?.PathAdditionRatio != 1))
            {
                if (res == 0)
                    res = 1;
                res *= pathModel.PathAdditionRatio;
            }
        }

        return res;
    }

    /// <summary>
    /// 最小堆实现的优先队列
    /// </summary>
    private class PriorityQueue
    {
        /// <summary>
        /// Binary min-heap ordered by weight, stored in a list. The children of p are at 2p+1 and
        /// 2p+2.
        /// </summary>
        private List<PQNode> InnerList = new List<PQNode>();

        public int Count => InnerList.Count;

        public void Push(int index, int weight)
        {
            int pos = InnerList.Count;
            InnerList.Add(new PQNode(index, weight));
            while (pos != 0)
            {
                // Example: position 5 has parent (5−1)>>1 = 2.
                int parent = (pos - 1) >> 1;
                // The strict comparison leaves equal weights in place, so sift-up stops at the
                // first parent that is not heavier.
                if (InnerList[pos].weight < InnerList[parent].weight)
                {
                    var tmp = InnerList[pos];
                    InnerList[pos] = InnerList[parent];
                    InnerList[parent] = tmp;
                    pos = parent;
                }
                else
                {
                    break;
                }
            }
        }

        public PQNode Pop()
        {
            // Reading index 0 throws when the heap is empty, so callers check Count first. With
            // one element, the root is overwritten by itself and then removed.
            PQNode result = InnerList[0];
            int pos = 0;
            InnerList[0] = InnerList[InnerList.Count - 1];
            InnerList.RemoveAt(InnerList.Count - 1);
            while (true)
            {
                int oldPos = pos;
                int left = (pos << 1) + 1;
                int right = (pos << 1) + 2;
                // Picks the smaller child only if it is lighter than the current node, checking
                // left first, then right against whichever was chosen.
                if (InnerList.Count > left && InnerList[pos].weight > InnerList[left].weight) pos = left;
                if (InnerList.Count > right && InnerList[pos].weight > InnerList[right].weight) pos = right;
                if (pos == oldPos)
                {
                    break;
                }
                var tmp = InnerList[pos];
                InnerList[pos] = InnerList[oldPos];
                InnerList[oldPos] = tmp;
            }
            return result;
        }
    }

    /// <summary>
    /// Object min-heap ordered by an IComparer (Comparer.Default unless given), exposed through
    /// IList. Setting an element through the indexer restores heap order with Update. Removal and
    /// insertion by index, and IndexOf, throw NotSupportedException.
    /// </summary>
    public class SPriorityQueue : IPriorityQueue, ICollection, IEnumerable, ICloneable, IList
    {
        protected IComparer Comparer;
        protected ArrayList InnerList = new ArrayList();

        public SPriorityQueue() : this(System.Collections.Comparer.Default)
        {
        }

        public SPriorityQueue(IComparer c)
        {
            Comparer = c;
        }

        public SPriorityQueue(int C) : this(System.Collections.Comparer.Default, C)
        {
        }

        public SPriorityQueue(IComparer c, int Capacity)
        {
            Comparer = c;
            InnerList.Capacity = Capacity;
        }

        /// <summary>
        /// With Copy the ArrayList is cloned, which is a shallow copy of its references. Without
        /// it, the new queue shares the given list.
        /// </summary>
        protected SPriorityQueue(ArrayList Core, IComparer Comp, bool Copy)
        {
            if (Copy)
                InnerList = Core.Clone() as ArrayList;
            else
                InnerList = Core;
            Comparer = Comp;
        }

        protected void SwitchElements(int i, int j)
        {
            object tmp = InnerList[i];
            InnerList[i] = InnerList[j];
            InnerList[j] = tmp;
        }

        protected virtual int OnCompare(int i, int j)
        {
            // OnCompare is virtual, so a subclass can change the ordering without replacing the
            // comparer.
            return Comparer.Compare(InnerList[i], InnerList[j]);
        }

        public int Push(object O)
        {
            int pos = InnerList.Count;
            InnerList.Add(O);
            while (pos != 0)
            {
                int parent = (pos - 1) / 2;
                if (OnCompare(pos, parent) < 0)
                {
                    SwitchElements(pos, parent);
                    pos = parent;
                }
                else
                {
                    break;
                }
            }
            // Returns the index where the new element settled after sifting up.
            return pos;
        }

        public object Pop()
        {
            object result = InnerList[0];
            int pos = 0;
            InnerList[0] = InnerList[InnerList.Count - 1];
            InnerList.RemoveAt(InnerList.Count - 1);
            while (true)
            {
                int oldPos = pos;
                int left = 2 * pos + 1;
                int right = 2 * pos + 2;
                // Pop throws on an empty queue, unlike Peek, which returns null.
                if (InnerList.Count > left && OnCompare(pos, left) > 0) pos = left;
                if (InnerList.Count > right && OnCompare(pos, right) > 0) pos = right;
                if (pos == oldPos)
                {
                    break;
                }
                SwitchElements(pos, oldPos);
            }
            return result;
        }

        /// <summary>
        /// Restores heap order after the element at i has changed. It sifts up first; if the
        /// element moved up (pos &lt; i), it stops, otherwise it sifts down. Example: a key lowered
        /// below its parent's only goes up.
        /// </summary>
        public void Update(int i)
        {
            int pos = i;
            while (pos != 0)
            {
                int parent = (pos - 1) / 2;
                if (OnCompare(pos, parent) < 0)
                {
                    SwitchElements(pos, parent);
                    pos = parent;
                }
                else
                {
                    break;
                }
            }
            if (pos < i) return;
            while (true)
            {
                int oldPos = pos;
                int left = 2 * pos + 1;
                int right = 2 * pos + 2;
                if (InnerList.Count > left && OnCompare(pos, left) > 0) pos = left;
                if (InnerList.Count > right && OnCompare(pos, right) > 0) pos = right;
                // Returns as soon as neither child is smaller than the current element.
                if (pos == oldPos) return;
                SwitchElements(pos, oldPos);
            }
        }

        public object Peek()
        {
            if (InnerList.Count > 0)
                return InnerList[0];
            // An empty queue returns null instead of throwing.
            return null;
        }

        public bool Contains(object value)
        {
            return InnerList.Contains(value);
        }

        public void Clear()
        {
            InnerList.Clear();
        }

        public int Count => InnerList.Count;

        IEnumerator IEnumerable.GetEnumerator()
        {
            return InnerList.GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            InnerList.CopyTo(array, index);
        }

        public object Clone()
        {
            return new SPriorityQueue(InnerList, Comparer, true);
        }

        public bool IsSynchronized => InnerList.IsSynchronized;

        /// <summary>
        /// SyncRoot is the queue itself, not the inner list.
        /// </summary>
        public object SyncRoot => this;

        bool IList.IsReadOnly => false;

        object IList.this[int index]
        {
            get => InnerList[index];
            set
            {
                InnerList[index] = value;
                // Writes the new value and then re-heapifies around that index, so index-based
                // writes keep the heap valid.
                Update(index);
            }
        }

        int IList.Add(object o)
        {
            // IList.Add pushes in heap order, so its return value is the settled position, not the
            // end of the list.
            return Push(o);
        }

        void IList.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        int IList.IndexOf(object value)
        {
            throw new NotSupportedException();
        }

        bool IList.IsFixedSize => false;

        public static SPriorityQueue Syncronized(SPriorityQueue P)
        {
            // The wrapper shares P's storage through ArrayList.Synchronized, so changes through
            // either queue appear in both.
            return new SPriorityQueue(ArrayList.Synchronized(P.InnerList), P.Comparer, false);
        }

        public static SPriorityQueue ReadOnly(SPriorityQueue P)
        {
            // ArrayList.ReadOnly rejects modification, so Push, Pop and indexer writes on the
            // returned queue throw.
            return new SPriorityQueue(ArrayList.ReadOnly(P.InnerList), P.Comparer, false);
        }
    }

    /// <summary>
    /// Index-and-weight pair for SPriorityQueue. It compares by weight only, so equal weights
    /// compare as 0.
    /// </summary>
    public class QueueElement : IComparable
    {
        public int index;
        public int weight;

        public QueueElement()
        {
        }

        public QueueElement(int i, int val)
        {
            index = i;
            weight = val;
        }

        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException when compared with anything other than a
            // QueueElement.
            QueueElement other = (QueueElement)obj;
            if (weight > other.weight) return 1;
            if (weight < other.weight) return -1;
            return 0;
        }
    }

    /// <summary>
    /// Interface implemented by SPriorityQueue: Push returns the settled position, and Update(i)
    /// repairs order after the item at i changes.
    /// </summary>
    public interface IPriorityQueue : ICollection, IEnumerable, ICloneable, IList
    {
        int Push(object O);
        object Pop();
        object Peek();
        void Update(int i);
    }
}
