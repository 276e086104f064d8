/*
 * Keeps the navigation caches of the shared MapAnalysisInfo singleton and builds a condensed graph
 * of the station map. The constructor starts a background loop that, once a second, expires
 * AGV-specific entries from NavigationIgnores; Dispose cancels that loop and empties both caches.
 * Simplify runs under a lock and collapses each pocket line and passage way into one node, while
 * crossing and gate stations get nodes of their own. It links nodes that share a path and numbers
 * them so GetRelationConvStation can address them by position. KnownDistance caches start-to-end
 * distances keyed by mark point values and fills misses through Dijkstra.
 */
using BradeZo.Modules.Algorithm;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Viewer.View;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Items
{
    public partial class MapAnalysisInfo : IMapAnalysisInfo
    {
        public MapAnalysisInfo()
        {
            Init();
        }
        public void Init()
        {
            // Calling Init again cancels the previous loop's token, so that loop stops at its next
            // check instead of running beside the new one.
            if (keepTask != null)
            {
                cancellationTokenSource?.Cancel();
                breakFlag = true;
                keepTask = null;
            }

            // breakFlag is reset so the new loop does not stop at once. The old loop still exits
            // because its own token was cancelled.
            breakFlag = false;
            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;

            keepTask = Task.Run(async () =>
            {
                var removes = new List<INavigationIgnore>();
                while (!token.IsCancellationRequested)
                {
                    removes.Clear();
                    // Expired entries are gathered first and removed after the walk, so the
                    // collection is not changed while Foreach iterates it. Entries with no AGV
                    // never expire here.
                    NavigationIgnores.Foreach(ignore =>
                    {
                        if (ignore.Agv != null)
                        {
                            // Duration makes the age absolute, so a RecordTime more than 10
                            // seconds before or after now counts as expired. For example, an entry
                            // recorded 11 s ago is removed and one recorded 9 s ago stays.
                            double rs = (ignore.RecordTime - DateTime.Now).Duration().TotalSeconds;
                            if (rs > 10) removes.Add(ignore);
                        }
                    });
                    foreach (var remove in removes)
                    {
                        NavigationIgnores.Remove(remove);
                    }

                    if (breakFlag || token.IsCancellationRequested)
                    {
                        break;
                    }
                    // The delay takes no token, so a cancelled loop may take up to about a second
                    // to notice and exit.
                    await Task.Delay(1000);
                }
            }, cancellationTokenSource.Token);
        }
        public void Dispose()
        {
            // Stops the loop and empties NavigationIgnores and KnownDistance. ConvStationMap and
            // ConvStations are left as they are, and Init can start the loop again.
            cancellationTokenSource.Cancel();
            breakFlag = true;
            keepTask = null;
            NavigationIgnores.Clear();
            KnownDistance.Clear();
        }

        /// <summary>
        /// Created when the type is first used, so the expiry loop starts at that point as well.
        /// </summary>
        private static MapAnalysisInfo instance = new MapAnalysisInfo();
        public static MapAnalysisInfo Instance { get { return instance; } }

        public SmartArray<INavigationIgnore> NavigationIgnores { get; set; } = new SmartArray<INavigationIgnore>();
        public SmartArray<INavigationKnownDistance> KnownDistance { get; set; } = new SmartArray<INavigationKnownDistance>();


        /// <summary>
        /// Serialises Simplify so two callers cannot rebuild ConvStationMap at the same time. The
        /// other members do not take this lock.
        /// </summary>
        private readonly object _lock = new object();
        private Task keepTask = null;
        private CancellationTokenSource cancellationTokenSource = null;
        private bool breakFlag = false;
        /// <summary>
        /// Maps each station to the condensed node that stands for it: a line or passage node for
        /// its inner stations, or a node of its own.
        /// </summary>
        public Dictionary<IStation, IConvStation> ConvStationMap { get; set; } = new Dictionary<IStation, IConvStation>();

        /// <summary>
        /// Holds the distinct nodes of ConvStationMap. Each node's Idx equals its position here,
        /// which GetRelationConvStation relies on.
        /// </summary>
        public List<IConvStation> ConvStations { get; set; } = new List<IConvStation>();

        public Dictionary<int, int> GetRelationConvStation(int idx)
        {
            Dictionary<int, int> rs = new Dictionary<int, int>();
            // Edge weights for node idx are 100 for a relation marked Single, otherwise 100 per
            // station in that node, e.g. a pocket line of 4 stations weighs 400. idx must lie
            // within ConvStations, because the List indexer throws otherwise.
            var conv = ConvStations[idx];
            if (conv == null) return rs;

            foreach (var i in conv.Relations)
            {
                int count = 0;

                if (i.Single) count = 100;
                else count = i.Stations.Count * 100;

                rs.TryAdd(i.Idx, count);
            }
            return rs;
        }

        public void Simplify(bool force = false)
        {
            lock (_lock)
            {
                // The graph is built once and then reused; force clears it so the steps below
                // rebuild it from the current stations.
                if (force) ConvStationMap.Clear();
                if (ConvStationMap.Count == 0)
                {
                    //交叉站
                    var mainStation = API.Stations.Where(x => x.BelongPocketLines?.Count > 1 && x.StaEnable).ToList();
                    var singleStation = API.Stations.Where(x => x.BelongPocketLines?.Count == 1).ToList();


                    foreach (var item in mainStation)
                    {
                        // Enabled stations on more than one pocket line get their own nodes first,
                        // so the TryAdd calls below cannot fold them into a line node.
                        var temp = new ConvStation() { MainStation = item };
                        ConvStationMap.TryAdd(item, temp);
                    }

                    foreach (var item in PocketLinesCollection.Instance.Collections)
                    {
                        var temp = new ConvStation()
                        {
                            BelongPocket = item,
                            Stations = item.OrderStations.ToList()
                        };
                        foreach (var Station in temp.Stations)
                        {
                            // TryAdd keeps the first mapping. Inner stations go to the line node
                            // unless they are already mapped, and the second TryAdd succeeds only
                            // for a gate not yet mapped, giving it a node of its own.
                            if (Station != item.Gate) ConvStationMap.TryAdd(Station, temp);

                            var singleStationNode = new ConvStation() { MainStation = Station };
                            ConvStationMap.TryAdd(Station, singleStationNode);
                        }
                        temp.Init();
                    }

                    foreach (var item in PassageWaysCollection.Instance.Collections)
                    {
                        var temp = new ConvStation()
                        {
                            BelongPocket = item,
                            Stations = item.OrderStations.ToList()
                        };
                        foreach (var Station in temp.Stations)
                        {
                            // Works as for pocket lines, except that a passage way has two gates
                            // and each is left out of the passage node.
                            if (Station != (item as IPassageWays).Gate1 && Station != (item as IPassageWays).Gate2) ConvStationMap.TryAdd(Station, temp);

                            var singleStationNode = new ConvStation() { MainStation = Station };
                            ConvStationMap.TryAdd(Station, singleStationNode);
                        }
                        temp.Init();
                    }

                    //路线重复关联的站场（已经关联的不需要再次关联）
                    var stations = ConvStationMap.Where(x => x.Value.MainStation != null).Select(x => x.Value.MainStation).ToList();
                    foreach (var station in stations)
                    {
                        //关联的站点
                        var pathStations = station.PathInfos.SelectMany(x => new List<IStation>() { x.InStation, x.OutStation }).Where(x => x != station).Distinct().ToList();
                        // The station was taken from a node stored under that same station, so
                        // stationNode is always found.
                        ConvStationMap.TryGetValue(station, out var stationNode);
                        // Each link is added from both sides. A neighbour inside a line or passage
                        // resolves to that line's node, so a single station ends up linked to the
                        // whole line; duplicates are removed further down.
                        foreach (var i in pathStations)
                        {
                            ConvStationMap.TryGetValue(i, out var neighbourNode);
                            if (neighbourNode == null) continue;

                            //stationNode neighbourNode 关联
                            stationNode.Relations.Add(neighbourNode);
                            neighbourNode.Relations.Add(stationNode);
                        }
                    }

                    //路线关联的站场
                    foreach (var item in ConvStationMap)
                    {
                        var value = item.Value;
                        //没有路线的不处理
                        if (value.BelongPocket != null)
                        {
                            //通道处理
                            if (value.BelongPocket is IPassageWays Passage)
                            {
                                //获取关口站的关系路径
                                var beforeGateStation1 = Passage.OrderStations1[Passage.OrderStations1.Count - 2];
                                // A passage joins the map at the second-to-last station of
                                // OrderStations1 and of OrderStations2, so both lists need at
                                // least two stations. Neighbours of those stations are linked to
                                // the passage node, skipping the node itself.
                                var beforeGateStation2 = Passage.OrderStations2[Passage.OrderStations2.Count - 2];
                                //关联的站点
                                var pathStations1 = beforeGateStation1.PathInfos.SelectMany(x => new List<IStation>() { x.InStation, x.OutStation }).Where(x => x != beforeGateStation1).Distinct().ToList();
                                var pathStations2 = beforeGateStation2.PathInfos.SelectMany(x => new List<IStation>() { x.InStation, x.OutStation }).Where(x => x != beforeGateStation2).Distinct().ToList();

                                foreach (var i in pathStations1)
                                {
                                    ConvStationMap.TryGetValue(i, out var gate1NeighbourNode);
                                    if (gate1NeighbourNode == null || gate1NeighbourNode == value) continue;
                                    //gate1NeighbourNode value 关联
                                    gate1NeighbourNode.Relations.Add(value);
                                    value.Relations.Add(gate1NeighbourNode);
                                }

                                foreach (var i in pathStations2)
                                {
                                    ConvStationMap.TryGetValue(i, out var gate2NeighbourNode);
                                    if (gate2NeighbourNode == null || gate2NeighbourNode == value) continue;

                                    //gate2NeighbourNode value 关联
                                    gate2NeighbourNode.Relations.Add(value);
                                    value.Relations.Add(gate2NeighbourNode);
                                }
                            }
                            //轨道处理
                            else if (value.BelongPocket is IPocketLines pocketLines)
                            {
                                //获取关口站的关系路径
                                var beforeGateStation = pocketLines.OrderStations[pocketLines.OrderStations.Count - 2];

                                //关联的站点
                                var pathStations = beforeGateStation.PathInfos.SelectMany(x => new List<IStation>() { x.InStation, x.OutStation }).Where(x => x != beforeGateStation).Distinct().ToList();
                                // A pocket line has one such station, the second-to-last of
                                // OrderStations; null endpoints are skipped before the map lookup.
                                foreach (var i in pathStations)
                                {
                                    if (i == null) continue;
                                    ConvStationMap.TryGetValue(i, out var neighbourNode);
                                    if (neighbourNode == null || neighbourNode == value) continue;

                                    //neighbourNode value 关联
                                    neighbourNode.Relations.Add(value);
                                    value.Relations.Add(neighbourNode);
                                }
                            }
                        }
                    }

                    // Links were added from both sides and by several loops, so Distinct leaves
                    // one entry per related node.
                    foreach (var item in ConvStationMap)
                    {
                        var value = item.Value;
                        //去掉重复
                        value.Relations = value.Relations.Distinct().ToList();
                    }

                    // A line node is stored under many stations, so Distinct yields each node
                    // once. Idx is then assigned 0, 1, 2 and so on in that order.
                    ConvStations = ConvStationMap.Select(x => x.Value).Distinct().ToList();
                    int idx = 0;
                    foreach (var item in ConvStations)
                    {
                        item.Idx = idx;
                        idx++;
                    }

                    var error = ConvStationMap.Where(x => x.Value.Relations?.Count == 0).ToList();
                }
            }
        }

        /// <summary>
        /// 已知距离直接保存
        /// </summary>
        /// <param name="startIdx"></param>
        /// <param name="endIdx"></param>
        /// <param name="distance"></param>
        public void KnownDistanceAdd(int startIdx, int endIdx, double distance)
        {
            // Entries are keyed by mark point values, not indexes. If either station or its mark
            // is missing, nothing is stored.
            var startMark = this[startIdx]?.MarkPoint?.GetValue();
            var endMark = this[endIdx]?.MarkPoint?.GetValue();
            if (startMark == null || endMark == null) return;

            // Entries whose marks are null can never be matched, so they are purged on each add.
            var remove = KnownDistance.Where(x => x.StartMark == null || x.EndMark == null).ToList();
            foreach (var item in remove) KnownDistance.Remove(item);

            var exist = KnownDistance.WhereFirstOrDefault(x => x.StartMark?.Equals(startMark) == true && x.EndMark?.Equals(endMark) == true);
            // Keys are ordered, so A→B and B→A are separate entries. An existing entry only ever
            // shrinks: with 50 stored, adding 30 stores 30 and adding 80 keeps 30. NaN becomes
            // double.MaxValue for a new entry and leaves an existing one unchanged, since
            // comparisons with NaN are false.
            if (exist == null) KnownDistance.Add(new NavigationKnownDistance { StartMark = startMark, EndMark = endMark, Distance = double.IsNaN(distance) ? double.MaxValue : distance });
            else exist.Distance = distance < exist.Distance ? distance : exist.Distance;
        }

        /// <summary>
        /// 已知距离直接查找
        /// </summary>
        /// <param name="_startIdx"></param>
        /// <param name="_endIdx"></param>
        public double GetKnownDistance(int? _startIdx, int? _endIdx)
        {
            // A null index is reported like an unreachable pair, as double.MaxValue.
            if (_startIdx == null || _endIdx == null) return double.MaxValue;
            int startIdx = _startIdx.Value;
            int endIdx = _endIdx.Value;
            var startMark = this[startIdx]?.MarkPoint?.GetValue();
            var endMark = this[endIdx]?.MarkPoint?.GetValue();

            var exist = KnownDistance.WhereFirstOrDefault(x => x.StartMark?.Equals(startMark) == true && x.EndMark?.Equals(endMark) == true);
            if(exist==null)
            {
                // A miss runs Dijkstra.DijkstraAlgorithm on the singleton Instance, not on this
                // object. The result is cached, and a NaN is stored and returned as
                // double.MaxValue.
                var distance = Dijkstra.DijkstraAlgorithm(Instance, startIdx, endIdx);
                KnownDistance.Add(new NavigationKnownDistance { StartMark = startMark, EndMark = endMark, Distance = double.IsNaN(distance) ? double.MaxValue : distance });
                return double.IsNaN(distance) ? double.MaxValue : distance;
            }
            else
            {
                var distance = exist.Distance;
                // A cached double.MaxValue is not reused: the search runs again and overwrites the
                // entry, so a pair once unreachable is retried on every request.
                if(distance== double.MaxValue)
                {
                    var newdis = Dijkstra.DijkstraAlgorithm(Instance, startIdx, endIdx);
                    newdis = double.IsNaN(newdis) ? double.MaxValue : newdis;
                    exist.Distance = newdis;
                    return newdis;
                }
                else
                {
                    return exist.Distance;
                }
            }
        }

        public void NavigationIgnoresAdd(IAgv agv, int startIdx, int endIdx)
        {
            var startMark = this[startIdx]?.MarkPoint?.GetValue();
            var endMark = this[endIdx]?.MarkPoint?.GetValue();
            if (startMark == null || endMark == null) return;

            // If a matching entry exists, even one that holds for all AGVs, only its RecordTime is
            // refreshed. For an AGV-specific entry this restarts the 10-second expiry run by the
            // Init loop.
            var exist = NavigationIgnoresExist(agv, startMark, endMark);
            if (exist == null)
            {
                NavigationIgnores.Add(new NavigationIgnore(agv, startMark, endMark));
            }
            else
            {
                exist.RecordTime = DateTime.Now;
            }
        }
        /// <summary>
        /// 查找忽略列表中的数据
        /// </summary>
        /// <param name="agv"></param>
        /// <param name="startMark"></param>
        /// <param name="endMark"></param>
        /// <returns></returns>
        public INavigationIgnore NavigationIgnoresExist(IAgv agv, object startMark, object endMark)
        {
            INavigationIgnore iagv = null;

            // An entry with no AGV holds for every AGV and is returned ahead of one recorded for
            // this agv.
            iagv = NavigationIgnores.Where(x => x.Agv == null && x.StartMark.Equals(startMark) && x.EndMark.Equals(endMark)).FirstOrDefault();
            if (iagv != null) return iagv;

            iagv = NavigationIgnores.Where(x => x.Agv == agv && x.StartMark.Equals(startMark) && x.EndMark.Equals(endMark)).FirstOrDefault();
            if (iagv != null) return iagv;

            return null;
        }
        public INavigationIgnore NavigationIgnoresExist(IAgv agv, int startIdx, int endIdx)
        {
            var startMark = this[startIdx]?.MarkPoint?.GetValue();
            var endMark = this[endIdx]?.MarkPoint?.GetValue();
            // Positions whose station or mark point cannot be resolved give null, the same result
            // as no matching entry.
            if (startMark == null || endMark == null) return null;
            return NavigationIgnoresExist(agv, startMark, endMark);
        }
    }
}
