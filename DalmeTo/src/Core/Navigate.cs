using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonStruct;

namespace DalmeTo
{
    /// <summary>
    /// Route search over the station graph. Search nodes (ViViItem) grow one station at a time;
    /// each step tries the movement modules (DecisionHelper.CheckMovements through
    /// ViViItem.RoutesAdd) and weighs the segment (RouteRatios). Nodes ending on the same station
    /// with the same headings compete and only the cheapest goes on; a node reaching the
    /// destination bounds the others.
    /// </summary>
    public static class Navigate
    {
        const int FrontierWidth = 16;

        /// <summary>
        /// The cheapest route from station index src to dest for the vehicle in runtimes, passing
        /// the mustCross marks (nearest first) and avoiding the bypass marks; null when none is
        /// found, the vehicle's block reason then being FinalResPointNotRoute.
        /// </summary>
        public static async Task<IViViItem> Route(IRunTimeInfoCollection runtimes, List<string> mustCross, List<string> bypass, IMapAnalysisInfo graph, int src, int dest, int maxDepth = 512)
        {
            Model.Instance.NavigateCount++;
            var avoid = (bypass ?? new List<string>()).Select(ModelHelper.GetStation).Where(x => x != null).Select(ModelHelper.GetCurrentIndex).ToList();
            var through = (mustCross ?? new List<string>()).Select(ModelHelper.GetStation).Where(x => x != null).Select(ModelHelper.GetCurrentIndex)
                .Where(x => x != src && x != dest).Distinct().ToList();
            var legs = new List<IViViItem>();
            int from = src;
            while (through.Count > 0)
            {
                var found = new List<(int idx, IViViItem vivi)>();
                foreach (var idx in through)
                {
                    var leg = await RouteInner(runtimes, graph, from, idx, avoid, maxDepth);
                    if (leg != null) found.Add((idx, leg));
                }
                if (found.Count == 0) break;
                var nearest = found.MinBy(x => x.vivi.GetRatioDistance(out _));
                legs.Add(nearest.vivi);
                through.Remove(nearest.idx);
                from = nearest.idx;
                // The next leg starts with the headings this one ends with.
                RunTimeInfoHelper.Add(runtimes, "遗传角度", nearest.vivi.LastAgvAngle);
                RunTimeInfoHelper.Add(runtimes, "遗传托盘角度", nearest.vivi.LastPalletAngle);
            }
            var last = await RouteInner(runtimes, graph, from, dest, avoid, maxDepth);
            if (last == null)
            {
                var agv = runtimes?.Take<IAgv>();
                Model.Instance.NavigateFailedCount++;
                Model.Instance.NavigatefFailedAgv = agv?.Name ?? "";
                // The vehicle's reason (sent with its status) tells that the destination has no route.
                if (agv != null && from != dest)
                    agv.CurrentBlockReason = new BlockReason { Suppose = Suppose.FinalResPointNotRoute, Station = graph[dest], LastCanRouteStation = graph[from] };
                return null;
            }
            legs.Add(last);
            return legs.Count == 1 ? last : Merge(legs);
        }

        /// <summary>Joins consecutive legs into one node (the first leg's search keeps the counters).</summary>
        static IViViItem Merge(List<IViViItem> legs)
        {
            var merged = new ViViItem(legs[0].Routes) { Parent = legs[0].Parent, PathInfos = new PathInfo() };
            foreach (var leg in legs)
            {
                merged.PathInfos.AddRange(leg.PathInfos);
                if (leg != legs[0]) merged.Routes.AddRange(leg.Routes.Skip(1));
                merged.Distance += leg.Distance;
                merged.RotateCount += leg.RotateCount;
            }
            merged.LastAgvAngle = legs[^1].LastAgvAngle;
            merged.LastPalletAngle = legs[^1].LastPalletAngle;
            merged.LastIndexCache = merged.Routes.Last();
            merged.GetRatioDistance(out _, null, true);
            return merged;
        }

        static async Task<IViViItem> RouteInner(IRunTimeInfoCollection runtimes, IMapAnalysisInfo graph, int src, int dest, List<int> avoid, int maxDepth)
        {
            var agv = runtimes?.Take<IAgv>();
            var srcSta = graph[src];
            var destSta = graph[dest];
            if (agv == null || src == dest || srcSta == null || destSta == null || !srcSta.StaEnable || !destSta.StaEnable) return null;
            if (!Model.Instance.DontRoutingTest && graph.GetKnownDistance(src, dest) == double.MaxValue) return null;
            var collection = NewCollection(agv, runtimes, srcSta, destSta, dest);
            collection.MaxNavigateTime = agv.MaxNavigateTime > 0 ? agv.MaxNavigateTime : 5;
            collection.MinResultSum = agv.NavigateDepth > 0 ? agv.NavigateDepth : 0;
            var founds = new List<IViViItem>();
            await Search(runtimes, collection, graph, avoid, agv, maxDepth, vivi =>
            {
                if (vivi.LastIndexCache != dest) return false;
                founds.Add(vivi);
                return true;
            }, () => founds.Count == 0 ? null : founds.Min(x => x.GetRatioDistance(out _)),
               () => collection.MinResultSum > 0 && founds.Count >= collection.MinResultSum);
            var best = founds.MinBy(x => x.GetRatioDistance(out _));
            collection.CostTime = (DateTime.Now - collection.RecordTime).TotalSeconds;
            collection.Cache.Dispose();
            collection.ClearAll();
            if (best != null)
            {
                graph.KnownDistanceAdd(src, dest, best.Distance);
                foreach (var (_, _, decision) in best.PathInfos)
                    if (decision != null) decision.MaybeBranchMode = decision.GetMaybeBranch();
            }
            return best;
        }

        static ViViCollection NewCollection(IAgv agv, IRunTimeInfoCollection runtimes, IStation srcSta, IStation destSta, int dest)
        {
            agv.TempletePathRatioCache ??= new Cache.TempletePathRatioCache(agv);
            var collection = new ViViCollection
            {
                Agv = agv,
                SrcMark = srcSta.Mark,
                DestMark = destSta?.Mark,
                DestSta = destSta,
                DestNode = dest,
                Cache = new NavigateCache(agv),
                RecordTime = DateTime.Now,
            };
            double agvAngle = runtimes != null && runtimes.ExistTake<double>("遗传角度") ? runtimes.Take<double>("遗传角度") : GeometryHelper.RadianToAngle(agv.Radian);
            double palletAngle = runtimes != null && runtimes.ExistTake<double>("遗传托盘角度") ? runtimes.Take<double>("遗传托盘角度") : agv.CargoPalletAngle;
            collection.Add(new ViViItem(new List<int> { srcSta.CurrentIdx }) { Parent = collection, LastAgvAngle = agvAngle, LastPalletAngle = palletAngle });
            if (Model.Instance.PocketLineReady)
            {
                collection.SrcBelongPockets = srcSta.BelongPocketLines.Where(x => !(x is IPassageWays)).ToList();
                collection.DestBelongPockets = destSta?.BelongPocketLines.Where(x => !(x is IPassageWays)).ToList();
            }
            return collection;
        }

        /// <summary>
        /// Grows the nodes depth by depth until none grows, maxDepth is reached, the time runs
        /// out (MaxNavigateTime once a result bounds the search, twice that before) or enough is
        /// found. reached takes a node that is a result off the frontier; bound gives the best
        /// result's cost, beyond which nodes are dropped.
        /// </summary>
        static async Task Search(IRunTimeInfoCollection runtimes, IViViCollection collection, IMapAnalysisInfo graph, List<int> avoid, IAgv agv, int maxDepth,
            Func<IViViItem, bool> reached, Func<double?> bound, Func<bool> enough)
        {
            var yieldTime = DateTime.Now;
            while (!collection.Cancel && collection.ViVis.Count > 0)
            {
                if ((DateTime.Now - yieldTime).TotalSeconds >= 0.02)
                {
                    await Task.Yield();
                    yieldTime = DateTime.Now;
                }
                var frontier = collection.ViVis.OrderBy(x => x.RotateCount).ThenBy(x => x.LastHopeDistance).ToList();
                if (frontier.Count > FrontierWidth)
                    frontier = frontier.OrderBy(x => x.GetRatioDistance(out _) + (x.LastHopeDistance == long.MaxValue ? 0 : x.LastHopeDistance)).Take(FrontierWidth).ToList();
                bool birth = false;
                foreach (var vivi in frontier)
                    birth |= BirthChild(runtimes, avoid, agv, graph, vivi, collection);
                collection.ClearAll();
                collection.CurrentDepth++;
                if (!birth || collection.CurrentDepth >= maxDepth) break;
                // Only the cheapest node per (station, heading, pallet heading) goes on.
                collection.ViVis = collection.ViVis.GroupBy(x => (x.LastIndexCache, x.LastAgvAngleSimple, x.LastPalletAngleSimple))
                    .Select(g => g.MinBy(x => x.GetRatioDistance(out _))).ToList();
                foreach (var vivi in collection.ViVis.ToList())
                    if (reached(vivi)) collection.ViVis.Remove(vivi);
                var best = bound();
                if (best.HasValue)
                    collection.ViVis.RemoveAll(x => x.GetRatioDistance(out _) >= best.Value);
                var elapsed = (DateTime.Now - collection.RecordTime).TotalSeconds;
                if (elapsed >= collection.MaxNavigateTime * (best.HasValue ? 1 : 2) || enough()) break;
            }
        }

        /// <summary>
        /// Grows vivi by one station towards each neighbour that is enabled, allowed to the
        /// vehicle's station types, not yet on the node, not avoided, and (with pocket lines) not
        /// inside a pocket line the search neither starts nor ends in, except at its gate. vivi
        /// leaves the frontier; true when a child was added.
        /// </summary>
        static bool BirthChild(IRunTimeInfoCollection runtimes, List<int> avoid, IAgv agv, IMapAnalysisInfo graph, IViViItem vivi, IViViCollection collection)
        {
            var station = graph[vivi.LastIndexCache];
            bool birth = false;
            foreach (var other in station?.RelationStations.Distinct().ToList() ?? new List<IStation>())
            {
                if (other == null || !other.StaEnable || vivi.NeedRemove) continue;
                if (!string.IsNullOrEmpty(other.StationTypeName) && agv.SupportStationTypes?.Count > 0 && !agv.SupportStationTypes.Contains(other.StationTypeName)) continue;
                var idx = other.CurrentIdx;
                if (vivi.Routes.Contains(idx) || avoid?.Contains(idx) == true) continue;
                if (Model.Instance.PocketLineReady && collection.SrcBelongPockets?.Count > 0)
                {
                    var pockets = other.BelongPocketLines.Where(x => !(x is IPassageWays)).ToList();
                    if (pockets.Count > 0 && !pockets.Intersect(collection.SrcBelongPockets).Any()
                        && collection.DestBelongPockets != null && !pockets.Intersect(collection.DestBelongPockets).Any()
                        && !pockets.Any(x => x.Gate == other))
                        continue;
                }
                if (vivi.RoutesAdd(collection, runtimes, agv, idx))
                    birth = true;
            }
            collection.Remove(vivi);
            return birth;
        }

        /// <summary>
        /// Of the access stations, the one agv reaches most cheaply from its station; a route over
        /// a station pushAgv stands on counts a hundred times. Null when the vehicle is on no
        /// station or reaches none.
        /// </summary>
        public static async Task<IStation> SearchParkingPoint(IAgv agv, IAgv pushAgv, IList<IStation> access)
        {
            var src = agv?.Location?.OnStation;
            if (src == null || access == null || access.Count == 0) return null;
            var runtimes = new RunTimeInfoCollection();
            RunTimeInfoHelper.Add(runtimes, agv);
            var collection = NewCollection(agv, runtimes, src, null, -1);
            collection.MaxNavigateTime = 2;
            collection.DestBelongPockets = null;
            var left = access.Where(x => x != null).ToList();
            var reachedBy = new Dictionary<IStation, IViViItem>();
            await Search(runtimes, collection, MapAnalysisInfo.Instance, null, agv, 64, vivi =>
            {
                var end = MapAnalysisInfo.Instance[vivi.LastIndexCache];
                if (end == null || !left.Contains(end)) return false;
                if (!reachedBy.TryGetValue(end, out var known) || known.GetRatioDistance(out _) > vivi.GetRatioDistance(out _))
                    reachedBy[end] = vivi;
                return false;
            }, () => null, () => reachedBy.Count == left.Count);
            collection.Cache.Dispose();
            collection.ClearAll();
            double Cost(IViViItem vivi)
            {
                var cost = vivi.GetRatioDistance(out _);
                bool overPusher = pushAgv != null && vivi.PathInfos.Any(x => x.dir.InStation.AgvOns.Contains(pushAgv) || x.dir.OutStation.AgvOns.Contains(pushAgv));
                return overPusher ? cost * 100 : cost;
            }
            return reachedBy.OrderBy(x => Cost(x.Value)).Select(x => x.Key).FirstOrDefault();
        }
    }

    /// <summary>The nodes and counters of one route search.</summary>
    public class ViViCollection : IViViCollection
    {
        public IAgv Agv { get; set; }
        public List<IViViItem> ViVis { get; set; } = new List<IViViItem>();
        public INavigateCache Cache { get; set; }
        public int DestNode { get; set; } = -1;
        public IStation DestSta { get; set; }
        public string SrcMark { get; set; }
        public string DestMark { get; set; }
        public int GenerateNumber { get; set; }
        public int CalcRatioDistCount { get; set; }
        public int RemoveViVisCount { get; set; }
        public int CalcAreaLockCount { get; set; }
        public int CalcCargoAreaLockCount { get; set; }
        public int CurrentDepth { get; set; }
        public double CostTime { get; set; } = -1;
        public DateTime RecordTime { get; set; } = DateTime.Now;
        public double MaxNavigateTime { get; set; } = 5;
        public int MinResultSum { get; set; }
        public bool Cancel { get; set; }
        public List<IPocketLines> SrcBelongPockets { get; set; } = new List<IPocketLines>();
        public List<IPocketLines> DestBelongPockets { get; set; } = new List<IPocketLines>();

        public void Add(IViViItem item)
        {
            if (item == null) return;
            lock (ViVis) ViVis.Add(item);
        }

        /// <summary>Marks item; ClearAll drops it.</summary>
        public void Remove(IViViItem item)
        {
            if (item == null) return;
            RemoveViVisCount++;
            item.NeedRemove = true;
        }

        public void ClearAll() => ViVis.RemoveAll(x => x == null || x.NeedRemove);

        public void Dispose()
        {
            ViVis.Clear();
            SrcBelongPockets?.Clear();
            DestBelongPockets?.Clear();
        }
    }
}
