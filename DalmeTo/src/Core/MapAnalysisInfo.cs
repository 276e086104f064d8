using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DalmeTo
{
    /// <summary>
    /// The station graph as route searches see it: stations by their index in
    /// Model.Instance.Stations, the direct path between two of them, shortest known distances and
    /// segments a vehicle should skip for a while.
    /// </summary>
    public class MapAnalysisInfo : IMapAnalysisInfo
    {
        public static MapAnalysisInfo Instance { get; private set; } = new MapAnalysisInfo();

        /// <summary>Replaces Instance with a new, empty analysis (after Dispose on a reload).</summary>
        public static void Rebuild() => Instance = new MapAnalysisInfo();

        public enum GetPathOrderEnum
        {
            Increase,
            Descending,
        }

        public MapAnalysisInfo()
        {
            Init();
        }

        public SmartArray<INavigationIgnore> NavigationIgnores { get; set; } = new SmartArray<INavigationIgnore>();
        public SmartArray<INavigationKnownDistance> KnownDistance { get; set; } = new SmartArray<INavigationKnownDistance>();
        public Dictionary<IStation, IConvStation> ConvStationMap { get; set; } = new Dictionary<IStation, IConvStation>();
        public List<IConvStation> ConvStations { get; set; } = new List<IConvStation>();

        private readonly object _lock = new object();
        private CancellationTokenSource cancellationTokenSource;

        public int Count => Model.Instance.Stations.Count;

        /// <summary>The station at idx; null when idx is out of range.</summary>
        public IStation this[int idx] => idx < 0 || idx >= Model.Instance.Stations.Count ? null : Model.Instance.Stations[idx];

        /// <summary>Length of the shortest path joining the two stations; double.MaxValue when none does.</summary>
        public double this[int idx1, int idx2] => this[this[idx1], this[idx2]];

        public double this[IStation station1, IStation station2]
        {
            get
            {
                var path = GetPath(station1, station2, GetPathOrderEnum.Increase);
                return path == null ? double.MaxValue : path.PathLength;
            }
        }

        /// <summary>
        /// The path joining two stations by index: the shortest (Increase) or longest
        /// (Descending) of those they share, null when they share none.
        /// </summary>
        public static IPath GetPath(int idx1, int idx2, GetPathOrderEnum order = GetPathOrderEnum.Increase)
            => GetPath(Instance[idx1], Instance[idx2], order);

        public static IPath GetPath(IStation station1, IStation station2, GetPathOrderEnum order = GetPathOrderEnum.Increase)
        {
            if (station1 == null || station2 == null) return null;
            var shared = station1.PathInfos.Select(x => x.Path).Intersect(station2.PathInfos.Select(x => x.Path)).Where(x => x != null);
            return order == GetPathOrderEnum.Increase ? shared.OrderBy(x => x.PathLength).FirstOrDefault() : shared.OrderByDescending(x => x.PathLength).FirstOrDefault();
        }

        /// <summary>
        /// Starts the loop that drops ignore entries of a vehicle 10 s after they were recorded;
        /// a second call restarts it.
        /// </summary>
        public void Init()
        {
            cancellationTokenSource?.Cancel();
            var cts = cancellationTokenSource = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    var removes = NavigationIgnores.Where(x => x?.Agv != null && (x.RecordTime - DateTime.Now).Duration().TotalSeconds > 10).ToList();
                    NavigationIgnores.RemoveRange(removes);
                    try { await Task.Delay(1000, cts.Token); } catch (TaskCanceledException) { }
                }
            });
        }

        /// <summary>Stops the loop and forgets ignores, known distances and conversion points.</summary>
        public void Dispose()
        {
            cancellationTokenSource?.Cancel();
            NavigationIgnores.Clear();
            KnownDistance.Clear();
            ConvStationMap.Clear();
            ConvStations.Clear();
        }

        /// <summary>
        /// Neighbours that can be driven to from the station at idx, with the path length
        /// (truncated): a one-way path counts only from its start (StartToEnd) or its end
        /// (EndToStart); disabled stations are left out.
        /// </summary>
        public Dictionary<int, int> GetNearPointDistance(int idx)
        {
            var found = new Dictionary<int, int>();
            var station = this[idx];
            if (station == null) return found;
            foreach (var info in station.PathInfos)
            {
                var path = info?.Path;
                if (path == null || !path.RouteEnable) continue;
                var other = MapAnalysisInfoHelper.GetPair(info, station);
                if (other == null || !other.StaEnable) continue;
                if (path.Direction == DirectionEnum.StartToEnd && path.StationInfos.GetEndPoint(RelationTypeEnum.Start) != station) continue;
                if (path.Direction == DirectionEnum.EndToStart && path.StationInfos.GetEndPoint(RelationTypeEnum.End) != station) continue;
                found.TryAdd(Model.Instance.Stations.IndexOf(other), (int)path.PathLength);
            }
            return found;
        }

        /// <summary>
        /// Shortest drivable distance from startIdx to endIdx (Dijkstra over GetNearPointDistance),
        /// remembered per pair; double.MaxValue when either index is missing or no way exists.
        /// </summary>
        public double GetKnownDistance(int? _startIdx, int? _endIdx)
        {
            var start = _startIdx.HasValue ? this[_startIdx.Value] : null;
            var end = _endIdx.HasValue ? this[_endIdx.Value] : null;
            if (start == null || end == null) return double.MaxValue;
            var exist = KnownDistance.WhereFirstOrDefault(x => x.StartMark == start && x.EndMark == end);
            if (exist != null && exist.Distance != double.MaxValue) return exist.Distance;
            var distance = Dijkstra(_startIdx.Value, _endIdx.Value);
            if (exist == null)
                KnownDistance.Add(new NavigationKnownDistance { StartMark = start, EndMark = end, Distance = distance });
            else
                exist.Distance = distance;
            return distance;
        }

        double Dijkstra(int src, int dest)
        {
            var dist = new Dictionary<int, double> { [src] = 0 };
            var queue = new PriorityQueue<int, double>();
            queue.Enqueue(src, 0);
            while (queue.TryDequeue(out var node, out var d))
            {
                if (node == dest) return d;
                if (d > dist[node]) continue;
                foreach (var (next, length) in GetNearPointDistance(node))
                {
                    var nd = d + length;
                    if (!dist.TryGetValue(next, out var old) || nd < old)
                    {
                        dist[next] = nd;
                        queue.Enqueue(next, nd);
                    }
                }
            }
            return double.MaxValue;
        }

        /// <summary>
        /// Records a distance found by a search; an existing pair keeps the smaller value.
        /// </summary>
        public void KnownDistanceAdd(int startIdx, int endIdx, double distance)
        {
            var start = this[startIdx];
            var end = this[endIdx];
            if (start == null || end == null) return;
            if (double.IsNaN(distance)) distance = double.MaxValue;
            var exist = KnownDistance.WhereFirstOrDefault(x => x.StartMark == start && x.EndMark == end);
            if (exist == null)
                KnownDistance.Add(new NavigationKnownDistance { StartMark = start, EndMark = end, Distance = distance });
            else if (distance < exist.Distance)
                exist.Distance = distance;
        }

        /// <summary>
        /// Groups the stations into conversion points: a junction of several pocket lines stands
        /// alone, the inner stations of a pocket line or passageway form one point (its gates stay
        /// single), and points are related when a path joins their stations. Runs once unless forced.
        /// </summary>
        public void Simplify(bool force = false)
        {
            lock (_lock)
            {
                if (force) ConvStationMap.Clear();
                if (ConvStationMap.Count > 0) return;
                foreach (var pocket in PocketLinesCollection.Instance.Collections.Concat(PassageWaysCollection.Instance.Collections))
                {
                    if (pocket == null) continue;
                    var gates = pocket is IPassageWays ways ? new[] { ways.Gate1, ways.Gate2 } : new[] { pocket.Gate };
                    var conv = new ConvStation { BelongPocket = pocket, Stations = pocket.OrderStations.Where(x => !gates.Contains(x)).ToList() };
                    conv.Init();
                    foreach (var station in conv.Stations)
                        ConvStationMap.TryAdd(station, conv);
                }
                foreach (var station in Model.Instance.Stations)
                {
                    if (station == null || ConvStationMap.ContainsKey(station)) continue;
                    var conv = new ConvStation { MainStation = station };
                    conv.Init();
                    ConvStationMap.Add(station, conv);
                }
                foreach (var (station, conv) in ConvStationMap)
                {
                    foreach (var other in station.RelationStations)
                    {
                        if (other != null && ConvStationMap.TryGetValue(other, out var otherConv) && otherConv != conv && !conv.Relations.Contains(otherConv))
                            conv.Relations.Add(otherConv);
                    }
                }
                ConvStations = ConvStationMap.Values.Distinct().ToList();
                for (int i = 0; i < ConvStations.Count; i++)
                    ConvStations[i].Idx = i;
            }
        }

        /// <summary>
        /// The conversion points related to the one at idx, each weighted 100 per station it holds.
        /// </summary>
        public Dictionary<int, int> GetRelationConvStation(int idx)
        {
            var result = new Dictionary<int, int>();
            if (idx < 0 || idx >= ConvStations.Count) return result;
            foreach (var relation in ConvStations[idx].Relations)
                result.TryAdd(relation.Idx, Math.Max(1, relation.Stations.Count) * 100);
            return result;
        }
    }

    public static class MapAnalysisInfoHelper
    {
        /// <summary>The station at the other end of the path of info, seen from me.</summary>
        public static IStation GetPair(this IOnPathInfo info, IStation me)
            => info?.Path?.StationInfos?.Select(x => x.Station).Where(x => x != null && x != me).FirstOrDefault();
    }

    /// <summary>
    /// A conversion point: one station, or the inner stations of a pocket line (Simplify).
    /// </summary>
    public class ConvStation : IConvStation
    {
        public int Idx { get; set; }
        public bool Single { get; private set; } = true;
        public IStation MainStation { get; set; }
        public List<IStation> Stations { get; set; } = new List<IStation>();
        public IPocketLines BelongPocket { get; set; }
        public List<IConvStation> Relations { get; set; } = new List<IConvStation>();

        /// <summary>
        /// Completes the point once Stations or MainStation is set: a lone MainStation is its only
        /// station, a group is represented by its first station; Single tells a lone station.
        /// </summary>
        public void Init()
        {
            if (MainStation != null && !Stations.Contains(MainStation))
                Stations.Insert(0, MainStation);
            MainStation ??= Stations.FirstOrDefault();
            Single = Stations.Count <= 1;
        }

        public override string ToString() => Single ? $"Single: [{MainStation?.Mark}]" : $"Pocket: [{MainStation?.Mark}]";
    }

    public class NavigationIgnore : INavigationIgnore
    {
        public IAgv Agv { get; set; }
        public DateTime RecordTime { get; set; } = DateTime.Now;
        public object StartMark { get; set; }
        public object EndMark { get; set; }
    }

    public class NavigationKnownDistance : INavigationKnownDistance
    {
        public IAgv Agv { get; set; }
        public double Distance { get; set; }
        public object StartMark { get; set; }
        public object EndMark { get; set; }
    }
}
