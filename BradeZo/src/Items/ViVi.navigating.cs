/*
 * Searches the station graph for a vehicle route by growing partial routes (ViVi items) in a
 * ViViCollection one station per depth, dropping repeated states and anything costing at least as
 * much as a route already found. Route is the entry point: it chains RouteInner legs through
 * must-visit stations, passing each leg's end angles to the next through runtime entries.
 * RouteInner prepares the collection, bypass list and pocket data, optionally checks a Dijkstra
 * path with TestRoute, and then runs RouteInner2, which repeatedly calls BirthChild to extend each
 * frontier item under vehicle and pocket-line rules. SearchParkingPoint and QuickViViRoute reuse
 * RouteInner2 with their own collections. All searches share the static RouteCount gate and the
 * flags and counters on Global.Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System.Threading.Tasks;
using BradeZo.Model.Navigation;

namespace BradeZo.Items
{
    public partial class ViVi
    {

        /// <summary>
        /// 路由测试
        /// </summary>
        /// <param name="routes">可控路径</param>
        public static async Task<IViViItem> TestRoute(IRunTimeInfoCollection runtimes, IMapAnalysisInfo graph, RuleCollection rules, IAgv agv, int src, int dest,
            List<int> byPassIdx, List<int> routes)
        {
            // Replays a fixed station sequence, normally one produced by Dijkstra, through the
            // same expansion rules as the free search. A route that breaks a station-type,
            // visited, bypass or pocket rule therefore yields null instead of a path. An empty or
            // null routes list returns null at once.
            if (routes?.Count > 0)
            {
                var srcPos = graph[src];
                var destPos = graph[dest];

                // Starting headings come from the vehicle. When Route chains legs, it stores the
                // previous leg's end angles under these runtime keys, and those take precedence,
                // so a leg starts with the heading the last one ended with.
                double lastAngleTemp = agv?.Radian.RadianToAngle() ?? 0;
                if (runtimes != null && runtimes.ExistTake<double>("遗传角度"))
                    lastAngleTemp = runtimes.Take<double>("遗传角度");
                double lastPalletTemp = agv?.CargoPalletAngle ?? 0;
                if (runtimes != null && runtimes.ExistTake<double>("遗传托盘角度"))
                    lastPalletTemp = runtimes.Take<double>("遗传托盘角度");


                IViViCollection collection = new ViViCollection
                {
                    Agv = agv,
                    SrcMark = srcPos?.MarkPoint.GetValue().ToString(),
                    DestMark = destPos?.MarkPoint.GetValue().ToString(),
                    DestSta = destPos,
                    Cache = new Agv.NavigateCache(agv),
                    DestNode = dest
                };

                // The seed holds only the first station of routes; the remaining stations are
                // added one at a time below.
                collection.Add(new ViViItem(new List<int>()
                        {
                            routes.FirstOrDefault()
                        })
                {
                    Distance = 0,
                    Depth = collection.CurrentDepth,
                    Parent = collection,
                    LastAgvAngle = lastAngleTemp,
                    LastPalletAngle = lastPalletTemp
                });

                List<IViViItem> founds = new List<IViViItem>();

                bool birth = false;
                birth = false;
                // The snapshot holds just the seed item, and the inner loop walks routes from the
                // position after what the item already contains. Example: routes [5, 8, 12] with
                // seed [5] skip one entry and then try 8, then 12.
                var testCollection = collection.ViVis.ToList();
                foreach (var vivi in testCollection)
                {
                    var item = vivi;
                    var list = new List<int>();
                    if (vivi.Routes.Count > 0)
                        list = routes.Skip(vivi.Routes.Count).ToList();

                    foreach (var idx in list)
                    {
                        // Before each step, items with the same end station, angles and cached
                        // cost are collapsed, so duplicates from earlier steps are not carried
                        // forward.
                        collection.ViVis = collection.ViVis.DistinctBy(x => new { x.LastIndexCache, x.LastAgvAngle, x.RatioDistanceTemp, x.LastPalletAngle }).ToList();
                        // BirthChild is forced to idx. If that station is rejected (disabled,
                        // unsupported type, already visited, bypassed or blocked by the pocket
                        // rule), the fixed route cannot be followed and the replay stops.
                        if (!BirthChild(runtimes, byPassIdx, agv, graph, item, collection, idx))
                            break;

                        // BirthChild removed the parent, so the next step continues from the
                        // surviving item with the most path segments, with ties broken by the
                        // lowest ratio distance.
                        item = collection.ViVis.OrderByDescending(x => x.PathInfos.Count).ThenBy(x => x.GetRatioDistance(out _)).FirstOrDefault();
                        birth = true;
                    }
                }

                // Only items that reached dest count. If the replay stopped early, none do and
                // null is returned; among several, the one with the smallest HopeDistance wins.
                founds = collection.ViVis.Where(x => x.LastIndexCache == dest).Distinct().ToList();

                collection?.Dispose();
                collection.Cache?.Dispose();

                if (founds.Count > 0)
                    return founds.MinBy(x => x.HopeDistance);
                else
                    return null;
            }
            else
                return null;
        }

        /// <summary>
        /// Extends one partial route by one station. Candidates are the neighbours of its last
        /// station, or only specialIdx when one is given, and each accepted candidate is added
        /// through RoutesAdd. The parent is removed whether or not a child was made, so a dead end
        /// simply disappears. Returns true when at least one child was added.
        /// </summary>
        public static bool BirthChild(IRunTimeInfoCollection runtimes, List<int> byPassIdx, IAgv agvValue,
            IMapAnalysisInfo graph, IViViItem vivi, IViViCollection collection, int? specialIdx = null)
        {
            var tmpList = new List<IStation>();
            IStation ss = null;
            if (!specialIdx.HasValue)
            {
                ss = graph[vivi.LastIndexCache];
                if (ss == null)
                    return false;
                // Neighbours are de-duplicated, so a station listed twice produces one child.
                if (ss.RelationStations.Count > 0)
                    ss.RelationStations.Foreach(station =>
                        {
                            if (tmpList.IndexOf(station) == -1)
                                tmpList.Add(station);
                        });
            }
            else
            {
                var station = graph[specialIdx.Value];
                tmpList.Add(station);
            }

            var currentVivi = vivi;
            bool birth = false;
            foreach (var other in tmpList)
            {
                // A typed station is usable only when the vehicle lists that type among its
                // supported types; a vehicle with no list cannot enter any typed station. Untyped
                // stations pass this check.
                if (other.StationType != null)
                {
                    if (agvValue.SupportStationTypes == null)
                        continue;

                    if (agvValue.SupportStationTypes.IndexOf(other.StationType) == -1)
                        continue;
                }

                if (!other.StaEnable)
                    continue;

                var currentIdx = other.CurrentIdx;

                // A station already on the route is skipped, which keeps routes free of loops. A
                // null route list gives null, which also compares unequal to -1, so it is skipped
                // too.
                if (currentVivi?.Routes?.IndexOf(currentIdx) != -1)
                    continue;

                // Stations on the bypass list are never entered.
                if (byPassIdx != null && byPassIdx.Count > 0 && byPassIdx.IndexOf(currentIdx) != -1)
                    continue;

                // With pocket lines active and the source inside a pocket, a candidate sharing no
                // pocket line with the source (passageways excluded) is only entered through a
                // gate of its own pocket, unless it lies in one of the destination's pockets. When
                // the destination is in no pocket, any pocketed candidate outside the source's
                // pockets must be a gate. With no destination pocket list, this rule rejects
                // nothing.
                if (Global.Instance.PocketLineReady)
                {
                    //防止穿出
                    if (collection.SrcBelongPockets?.Count > 0 && other.BelongPocketLines.Where(x => !(x is IPassageWays)).Intersect(collection.SrcBelongPockets).Count() == 0)
                    {

                        if (collection.DestBelongPockets != null && collection.DestBelongPockets?.Count == 0 && other.BelongPocketLines?.Where(x => !(x is IPassageWays)).Count() > 0)
                        {
                            if (!other.BelongPocketLines.Where(x => !(x is IPassageWays) && x.Gate == other).Any())
                                continue;
                        }
                        else
                        {
                            if (collection.DestBelongPockets != null &&
                                other.BelongPocketLines.Where(x => !(x is IPassageWays)).Intersect(collection.DestBelongPockets).Count() == 0 && other.BelongPocketLines?.Where(x => !(x is IPassageWays)).Count() > 0
                                && !other.BelongPocketLines.Where(x => !(x is IPassageWays) && x.Gate == other).Any())
                                continue;
                        }
                    }
                }

                // NeedRemove is re-read for each candidate, so once it is set on the parent, the
                // remaining candidates are not added.
                if (currentVivi.NeedRemove)
                    continue;

                if (currentVivi.RoutesAdd(collection, runtimes, agvValue, currentIdx))
                    birth = true;
            }

            // Removing the parent keeps only leaves in the frontier; the children added above take
            // its place.
            collection.Remove(currentVivi);

            return birth;
        }

        /// <param name="maxDepth">512</param>
        internal static async Task<IViViItem> RouteInner(IRunTimeInfoCollection runtimes, IMapAnalysisInfo graph, int src, int dest, int maxDepth = 512)
        {
            // Single-leg search from src to dest. Returns null when the endpoints coincide, when
            // either station is disabled, or when the known-distance lookup reports the pair as
            // unreachable.
            if (src == dest)
                return null;

            var sta = graph[src];
            var destSta = graph[dest];

            if (!sta.StaEnable || !destSta.StaEnable)
                return null;

            if (!Global.Instance.DontRoutingTest)
            {
                // GetKnownDistance returning double.MaxValue is taken as "no path", and the search
                // is skipped; DontRoutingTest turns this shortcut off.
                var least = MapAnalysisInfo.Instance.GetKnownDistance(src, dest);
                if (least == double.MaxValue)
                    return null;
            }

            // Each station's CurrentIdx is reset to its position in Global.Instance.Stations, so
            // the indexes used by BirthChild, bypass lists and graph lookups agree before
            // searching.
            for (int i = 0; i < Global.Instance.Stations.Count; i++)
            {
                if (Global.Instance.Stations[i] != null)
                    Global.Instance.Stations[i].CurrentIdx = i;
            }

            var rules = RuleCollection.Take(runtimes, "导航规则");
            var agv = runtimes?.Take<IAgv>();
            // agv is dereferenced here and below, so runtimes must hold an IAgv. Its template path
            // ratio cache is created on first use.
            if (agv.TempletePathRatioCache == null)
                agv.TempletePathRatioCache = new BradeZo.Model.Navigation.RouteHelper.TempletePathRatioCache(agv);

            IViViCollection collection = new ViViCollection();
            collection.RecordTime = DateTime.Now;

            // When the vehicle's task finishes, Cancel is set, and RouteInner2 checks it before
            // every depth. Every exit path below detaches the handler again.
            TaskFinishedEventHandler onFinished = (sender, e) =>
            {
                collection.Cancel = true;
            };

            agv.TaskFinishedEvent += onFinished;

            collection.SrcMark = sta?.MarkPoint.GetValue().ToString();
            collection.DestMark = destSta?.MarkPoint.GetValue().ToString();
            collection.DestSta = destSta;
            // MinResultSum stops the search once that many routes have reached dest, with 0
            // meaning no such limit. MaxNavigateTime is the time budget in seconds once a route
            // has been found.
            collection.MinResultSum = agv == null ? 0 : agv.NavigateDepth;
            collection.MaxNavigateTime = agv == null ? 5 : agv.MaxNavigateTime;
            collection.Cache = new Agv.NavigateCache(agv);
            collection.DestNode = dest;
            collection.Agv = agv;

            double lastAngleTemp = agv?.Radian.RadianToAngle() ?? 0;
            if (runtimes != null && runtimes.ExistTake<double>("遗传角度"))
                lastAngleTemp = runtimes.Take<double>("遗传角度");
            double lastPalletTemp = agv?.CargoPalletAngle ?? 0;
            if (runtimes != null && runtimes.ExistTake<double>("遗传托盘角度"))
                lastPalletTemp = runtimes.Take<double>("遗传托盘角度");

            collection.Add(new ViViItem(new List<int>()
                        {
                            src
                        })
            {
                Distance = 0,
                Depth = collection.CurrentDepth,
                Parent = collection,
                LastAgvAngle = lastAngleTemp,
                LastPalletAngle = lastPalletTemp
            });



            List<IViViItem> vivis = new List<IViViItem>();
            collection.CurrentDepth++;
            IViViItem sim = null;
            // Stations to avoid come from the bypass rule. Stations hit by the destination's
            // avoid-control areas are then appended; any error while collecting them is ignored,
            // leaving the list as it was.
            var ruleN = rules?["必须绕过某些站点"];
            var TestStas = ruleN?.Paras?.Take<List<StationView>>()?.ToList();

            try
            {
                if (destSta != null)
                {
                    if (destSta.AvoidByPassControlAreas?.Count > 0)
                    {
                        var tmp = destSta.AvoidByPassControlAreas.SelectMany(x => x?.HitItems).
                             Where(x => x != null && x is IStation).Select(x => x.View).Cast<StationView>().ToList();
                        if (TestStas == null)
                            TestStas = new List<StationView>();
                        TestStas.AddRange(tmp);
                    }
                }
            }
            catch
            {
            }
            // The list is converted to station indexes because BirthChild and Dijkstra compare
            // indexes.
            var testStaIdxes = TestStas?.Select(x => (x.Model as IStation).CurrentIdx).ToList();

            var routeRealTime = true;

            // With ForceUseShortest set, the vehicle's FirstNavigate flag is consumed once and
            // copied to the collection, so only the first route after it is set sees it.
            if (agv.ForceUseShortest)
            {
                if (agv.FirstNavigate)
                {
                    agv.FirstNavigate = false;
                    collection.FirstNavigate = true;
                }
            }

            // A Dijkstra path is computed first when ViVi search is off or quick navigation is
            // added. TestRoute then checks that path against the vehicle and pocket rules.
            if (!agv.UseViViRoute || agv.AdditionQuickNavigate)
            {
                DateTime startRoute = DateTime.Now;

                List<int> testRoutes = BradeZo.Modules.Algorithm.Dijkstra.DijkstraAlgorithmToRoutes(false, false, false, false, MapAnalysisInfo.Instance, agv, testStaIdxes, src, dest);

                TimeSpan startSpan = startRoute.Subtract(DateTime.Now);
                startSpan = startSpan.Duration();
                double diffTimeStart = startSpan.TotalSeconds;

                IViViItem res = await TestRoute(runtimes, graph, rules, agv, src, dest, testStaIdxes, testRoutes);
                if (res != null)
                    vivis.Add(res);

                // In quick mode, a valid Dijkstra path ends the call without running RouteInner2:
                // timing is recorded, the handler is detached and branch modes are filled in.
                if (agv.AdditionQuickNavigate && res != null)
                {
                    TimeSpan span = collection.RecordTime.Subtract(DateTime.Now);
                    span = span.Duration();
                    double diffTime = span.TotalSeconds;
                    collection.CostTime = diffTime;
                    Global.Instance.RecordNavigateTimes(diffTime);
                    agv.TaskFinishedEvent -= onFinished;
                    collection?.Dispose();
                    collection.Cache?.Dispose();

                    if (res != null)
                    {
                        res.PathInfos.ForEach(path =>
                {
                    if (path.Item3 != null)
                        path.Item3.MaybeBranchMode = DecisionHelper.GetBranchAngle(path.Item3);
                });
                    }
                    return res;
                }
                else
                {
                    // Otherwise the Dijkstra ratio cache is replaced with an empty one before the
                    // main search starts.
                    collection.Cache.DJRatiosCache?.Dispose();
                    collection.Cache.DJRatiosCache = new BradeZo.Model.Navigation.RouteHelper.DJRatiosCache();
                    if (!agv.UseViViRoute)
                        routeRealTime = false;
                    testRoutes = null;
                    res = null;
                }
            }

            // After these lines, routeRealTime equals agv.UseViViRoute whatever the cargo areas
            // hold. The search runs only when ViVi routing is on; otherwise the checked Dijkstra
            // result is used.
            if (agv.CargoAreas?.Count > 0 || agv.UseViViRoute)
            {
                if (agv.CargoAreas?.Where(x => x.Children?.Count > 0).Any() == true || agv.UseViViRoute)
                    routeRealTime = true;
            }

            if (!agv.UseViViRoute)
                routeRealTime = false;

            // A task that finished during the Dijkstra step cancels routing, and this counts as a
            // failed navigation.
            if (collection.Cancel)
            {
                agv.TaskFinishedEvent -= onFinished;
                collection?.Dispose();
                collection.Cache?.Dispose();
                Global.Instance.NavigateFailedCount++;
                Global.Instance.NavigatefFailedAgv = agv.Name;
                return null;
            }

            // The pocket lists feed BirthChild's pocket rule, with passageways excluded to match
            // it. They are left unset when pocket lines are not ready.
            if (Global.Instance.PocketLineReady)
            {
                collection.DestBelongPockets = destSta.BelongPocketLines.Where(x => !(x is IPassageWays)).ToList();
                collection.SrcBelongPockets = sta.BelongPocketLines.Where(x => !(x is IPassageWays)).ToList();
            }
            if (routeRealTime)
            {
                // vivis is passed as the Founds list that RouteInner2 fills with routes reaching
                // dest.
                IViViItem existSpecial = await RouteInner2(runtimes, collection, graph, testStaIdxes, vivis, src, dest, agv, maxDepth);
                sim = existSpecial;
            }
            else
            {
                sim = vivis.FirstOrDefault();
                sim?.PathInfos.ForEach(path =>
                {
                    if (path.Item3 != null)
                        path.Item3.MaybeBranchMode = DecisionHelper.GetBranchAngle(path.Item3);
                });
            }

            // A null result is counted in the global failure counter, together with the vehicle
            // name.
            if (sim == null)
            {
                Global.Instance.NavigateFailedCount++;
                Global.Instance.NavigatefFailedAgv = agv.Name;
            }

            // Subtract gives a negative span and Duration makes it positive: a search started 1.5
            // s ago gives 1.5.
            TimeSpan span2 = collection.RecordTime.Subtract(DateTime.Now);
            span2 = span2.Duration();
            double diffTime2 = span2.TotalSeconds;
            collection.CostTime = diffTime2;
            Global.Instance.RecordNavigateTimes(diffTime2);

            agv.TaskFinishedEvent -= onFinished;
            collection.Cache?.Dispose();
            collection?.Dispose();
            return sim;
        }

        /// <summary>
        /// 默认512
        /// </summary>
        public static async Task<IViViItem> Route(IRunTimeInfoCollection runtimes, IMapAnalysisInfo graph, int src, int dest, int maxDepth = 512)
        {
            // Public entry point. Without must-visit stations, it makes a single RouteInner call.
            // With them, it chains legs greedily through the nearest remaining must-visit station
            // and merges the legs.
            RuleCollection rules = RuleCollection.Take(runtimes, "导航规则");
            if (BradeZo.Model.Global.Instance.UseExAlgorithm)
            {
                if (File.Exists(Global.Instance.ExNavigateAlgorithm) || Global.Instance.UseDllEx)
                {
                    try
                    {
                        List<string> staList = new List<string>();
                        List<string> staList2 = new List<string>();

                        if (rules?["必须经过某些站点"] != null ||
        runtimes.RunTimeInfos.Where(x => x.Name == "必须经过某些站点RT").Any())
                        {
                            var ruleTmp = rules?["必须经过某些站点"];
                            var stations = new List<StationView>();
                            if (ruleTmp != null)
                                stations = ruleTmp.Paras.Take<List<StationView>>().ToList();
                            if (runtimes.RunTimeInfos.Where(x => x.Name == "必须经过某些站点RT").Any())
                                stations.AddRange(runtimes.Take<List<string>>("必须经过某些站点RT").Select(x => API.GetStation(x).View as StationView));
                            if (stations?.Count > 0)
                                staList = stations.Select(x => (x.Model as IStation).Mark).ToList();
                        }

                        if (rules?["必须经过某些站点"] != null ||
                            runtimes.RunTimeInfos.Where(x => x.Name == "必须经过某些站点RT").Any())
                        {
                            var ruleTmp = rules?["必须经过某些站点"];
                            var stations = new List<StationView>();
                            if (ruleTmp != null)
                                stations = ruleTmp.Paras.Take<List<StationView>>().ToList();
                            if (stations?.Count > 0)
                                staList2 = stations.Select(x => (x.Model as IStation).Mark).ToList();
                        }

                        var agvValue = runtimes?.Take<IAgv>();

                        return null;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }

            // Counted before routing, so each call reaching this line raises the global navigation
            // count once.
            Global.Instance.NavigateCount++;

            // Must-visit stations come from the rule and from a runtime entry whose station names
            // are resolved through API.GetStation. A failure while resolving names is swallowed.
            if (rules?["必须经过某些站点"] != null ||
            runtimes.RunTimeInfos.Where(x => x.Name == "必须经过某些站点RT").Any())
            {
                var ruleTmp = rules?["必须经过某些站点"];
                var stations = new List<StationView>();
                if (ruleTmp != null)
                    stations = ruleTmp.Paras.Take<List<StationView>>().ToList();

                try
                {
                    if (runtimes.RunTimeInfos.Where(x => x.Name == "必须经过某些站点RT").Any())
                        stations.AddRange(runtimes.Take<List<string>>("必须经过某些站点RT").Select(x => API.GetStation(x).View as StationView));
                }
                catch
                {
                }

                if (stations != null && stations.Count >= 1)
                {
                    // Duplicates are dropped, so each must-visit station is routed to once.
                    stations = stations.Distinct().ToList();
                    List<IViViItem> result = new List<IViViItem>();
                    int curSrc = src;
                    int curDest = -1;

                    List<(int, IViViItem)> routesTmp = new List<(int, IViViItem)>();

                    // Each round routes from curSrc to every remaining station, takes the one with
                    // the lowest ratio distance and continues from there. Example: from src, A
                    // costs 10 and B costs 7, so B is taken; then comes B→A, then A→dest, and the
                    // three legs are merged.
                    while (true)
                    {
                        if (stations.Count == 0)
                            break;

                        routesTmp.Clear();

                        foreach (var station in stations)
                        {
                            var idx = MapAnalysisInfo.IndexOfStation(station.Model as IStation);

                            if (idx != -1)
                            {
                                curDest = idx;

                                IViViItem routeTest = await RouteInner(runtimes, graph, curSrc, curDest, maxDepth);

                                if (routeTest != null)
                                    routesTmp.Add((curDest, routeTest));
                            }
                        }

                        var shortest = routesTmp.Where(x => x.Item2 != null).OrderBy(x => x.Item2.GetRatioDistance(out _)).FirstOrDefault();
                        // The default tuple means no remaining must-visit station was reachable.
                        // They are skipped: with no leg yet the plain route below is used, else
                        // the route goes on from the last reached one to dest.
                        if (shortest.Item1 == 0 && shortest.Item2 == null)
                        {
                            if (result.Count == 0)
                                break;
                            IViViItem resLast = await RouteInner(runtimes, graph, curSrc, dest, maxDepth);
                            return resLast == null ? null : result.Append(resLast).ToList().Merge();
                        }

                        // The station whose index matches the chosen leg is removed from the
                        // remaining set.
                        stations.Remove(stations.Where(x => MapAnalysisInfo.IndexOfStation(x.Model as IStation) == shortest.Item1).FirstOrDefault());

                        result.Add(shortest.Item2);
                        curSrc = shortest.Item1;
                        // The chosen leg's final vehicle and pallet angles are stored as inherited
                        // angles, so the next RouteInner call starts from them rather than from
                        // the vehicle's current pose.
                        runtimes.Add<double>("遗传角度", shortest.Item2.LastAgvAngle);
                        runtimes.Add<double>("遗传托盘角度", shortest.Item2.LastPalletAngle);

                        // After the last must-visit station, the closing leg to dest is required:
                        // if it fails, the whole route is null.
                        if (stations.Count == 0)
                        {
                            IViViItem resTmp = await RouteInner(runtimes, graph, curSrc, dest, maxDepth);
                            if (resTmp != null)
                                result.Add(resTmp);
                            else
                                return null;
                        }
                    }

                    if (result.Count > 0)
                        return result.Merge();
                }
            }

            // Reached when there are no must-visit stations, or when none was reachable before any
            // leg was taken.
            IViViItem res = await RouteInner(runtimes, graph, src, dest, maxDepth);
            return res;
        }

        /// <summary>
        /// 搜寻停车点
        /// </summary>
        public static async Task<IStation> SearchParkingPoint(IAgv agv, IAgv pushAgv, List<IStation> access)
        {
            // Finds a station from access to move the vehicle to, starting where it stands and
            // without a fixed destination. Returns null when the vehicle or its current station is
            // unknown, or when no access station is reached.
            IStation src = null;

            if (agv == null)
                return null;
            if (agv.Location.OnMarkPoint != null)
                src = agv.Location.OnMarkPoint.RelationSta;
            if (src == null)
                return null;

            if (agv.TempletePathRatioCache == null)
                agv.TempletePathRatioCache = new BradeZo.Model.Navigation.RouteHelper.TempletePathRatioCache(agv);

            IViViCollection collection = new ViViCollection();
            collection.SrcMark = src?.MarkPoint.GetValue().ToString();
            collection.DestSta = null;
            collection.MinResultSum = agv == null ? 0 : agv.NavigateDepth;
            collection.MaxNavigateTime = 2;
            collection.Cache = new Agv.NavigateCache(agv);
            // DestNode -1 and a null DestSta put RouteInner2 in open mode, where it stops on time
            // or coverage rather than on reaching a target.
            collection.DestNode = -1;
            collection.Agv = agv;

            collection.Add(new ViViItem(new List<int>()
                        {
                            src.CurrentIdx
                        })
            {
                Distance = 0,
                Depth = collection.CurrentDepth,
                Parent = collection,
                LastAgvAngle = agv?.Radian.RadianToAngle() ?? 0,
                LastPalletAngle = agv?.CargoPalletAngle ?? 0
            });

            collection.CurrentDepth++;

            if (BradeZo.Model.Global.Instance.PocketLineReady)
            {
                collection.SrcBelongPockets = src.BelongPocketLines.Where(x => !(x is IPassageWays)).ToList();
                collection.DestBelongPockets = null;
            }

            // A fresh runtime set carries only the vehicle and the start and target marks; no
            // rules or inherited angles apply.
            var runtimes = new RunTimeInfoCollection();
            runtimes.Add(agv);
            runtimes.Add("起始点", src.MarkPoint.GetCurrentIndex());
            runtimes.Add("目标点", -1);

            List<IViViItem> vivis = new List<IViViItem>();
            collection.RecordTime = DateTime.Now;
            // Depth is capped at 64. RouteInner2 writes into vivis the cheapest item reaching each
            // access station.
            await RouteInner2(runtimes, collection, MapAnalysisInfo.Instance, null, null, src.CurrentIdx, -1, agv, 64, vivis, access);
            // One route is kept per end station, the cheapest by RatioDistanceTemp, and the kept
            // routes are ordered cheapest first.
            var groups = vivis.Where(x => x != null).GroupBy(x => x.LastIndexCache);
            List<IViViItem> keeps = new List<IViViItem>();
            foreach (var group in groups)
            {
                var shortest = group.MinBy(x => x.RatioDistanceTemp);
                keeps.Add(shortest);
            }
            keeps = keeps.OrderBy(x => x.RatioDistanceTemp).ToList();

            TimeSpan span2 = collection.RecordTime.Subtract(DateTime.Now);
            span2 = span2.Duration();
            double diffTime2 = span2.TotalSeconds;
            collection.CostTime = diffTime2;

            IStation selected = null;

            List<IViViItem> keeps2 = new List<IViViItem>();
            if (keeps.Count > 0)
            {
                bool continueFlag = false;
                foreach (var vivi in keeps)
                {
                    continueFlag = false;
                    //过滤掉需要穿我的车道的路由
                    if (vivi.PathInfos?.Count > 0)
                    {
                        // The route's station sequence is rebuilt as the first segment's
                        // in-station followed by every segment's out-station.
                        var paths = vivi.PathInfos;
                        var stations = paths.Select(x => x.Item2.OutStation).ToList();
                        stations.Insert(0, paths.FirstOrDefault().Item2.InStation);

                        // A route through a station occupied by pushAgv is not dropped, but its
                        // cost is multiplied by 100, so it wins only if nothing cheaper is left.
                        // The change persists into the fallback ordering below.
                        if (stations?.Where(x => x.AgvOns.Contains(pushAgv)).Any() == true)
                            vivi.RatioDistanceTemp = vivi.RatioDistanceTemp * 100;

                        var pockets = stations.SelectMany(x => x.BelongPocketLines).Where(x => !(x is IPassageWays)).ToList();

                        //先进后退导致互相穿插的路线，如果在管制区域内很那一定会有穿插的路段
                        foreach (var pocket in pockets)
                        {
                            // If the route's second station in this pocket lies earlier in the
                            // pocket order than its first, the route moves backwards inside the
                            // pocket. It is rejected when other vehicles occupy more of its pocket
                            // stations up to that first position than there are free, untargeted
                            // stations before its last one. Example: order [P0,P1,P2,P3], route P3
                            // then P1, another vehicle on P1: 1 occupied against P0 free gives
                            // 1>1, false, so it is kept; with P0 taken, 1>0 rejects it.
                            var stasInPocket = stations.Where(x => pocket.OrderStations.Contains(x)).ToList();
                            if (stasInPocket.Count > 1)
                            {
                                var idx1 = pocket.OrderStations.IndexOf(stasInPocket.FirstOrDefault());
                                var idx2 = pocket.OrderStations.IndexOf(stasInPocket[1]);

                                if (idx2 < idx1)
                                {
                                    var otherOccurs = stasInPocket.Where(x => pocket.OrderStations.IndexOf(x) <= idx1 && x.AgvOns.Where(y => y != agv).Count() > 0).ToList();

                                    if (otherOccurs?.Count > 0)
                                    {
                                        var idxLast = pocket.OrderStations.IndexOf(stasInPocket.LastOrDefault());
                                        var freeStas = pocket.OrderStations.Where(x => pocket.OrderStations.IndexOf(x) < idxLast && x.AgvOns?.Count == 0 && x.AsTarget?.Count == 0).ToList();

                                        if (otherOccurs?.Count > freeStas?.Count)
                                        {
                                            continueFlag = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (continueFlag)
                        continue;

                    keeps2.Add(vivi);
                }

                // The chosen station is the out-station of the last segment of the cheapest
                // surviving route. If the filter rejected every route, the cheapest of all is used
                // anyway.
                if (keeps2.Count > 0)
                    selected = keeps2.OrderBy(x => x.RatioDistanceTemp).FirstOrDefault().PathInfos?.LastOrDefault().Item2.OutStation;
                else
                    selected = keeps.OrderBy(x => x.RatioDistanceTemp).FirstOrDefault().PathInfos?.LastOrDefault().Item2.OutStation;
            }

            collection?.Cache?.Dispose();
            collection?.Dispose();
            return selected;
        }


        /// <summary>
        /// Shared by all RouteInner2 calls. RouteCount counts the searches running and is gated at
        /// MaxNavigateCount + 1; accCnt is the number of frontier items expanded per depth on the
        /// first attempt.
        /// </summary>
        static int RouteCount = 0;
        static int MaxNavigateCount = 4;
        static int accCnt = 16;
        /// <param name="maxDepth">512</param>
        public static async Task<IViViItem> RouteInner2(IRunTimeInfoCollection runtimes, IViViCollection collection,
                        IMapAnalysisInfo graph, List<int> byPassIdx,
                        List<IViViItem> Founds, int src, int dest, IAgv agvValue, int maxDepth = 512, List<IViViItem> vivis = null, List<IStation> access = null)
        {
            // Expands the collection's frontier depth by depth, with de-duplication, pruning
            // against found routes, and time limits. With dest set, finished routes go into Founds
            // and the one with the least HopeDistance is returned. With dest -1, it fills vivis
            // with the cheapest route to each access station and returns null. If the capped first
            // attempt finds nothing, it retries once from the original frontier without the cap.
            IViViItem ShortestFound = null;
            bool useAsyncAcc = Global.Instance.UseHardwareAcc;
            var tasks = new List<Task>();
            var accessClone = access?.ToList();

            (agvValue as Agv).NavigateRecordAdd();

            var routeInterval = agvValue.LastRouteTime.Subtract(DateTime.Now).Duration().TotalSeconds;

            while (true)
            {
                // Counting gate: up to 5 searches run at once, and the others undo their increment
                // and poll every 100 ms. The slot is released once, after the retry loop.
                if (Interlocked.Increment(ref RouteCount) <= MaxNavigateCount + 1)
                {
                    break;
                }
                else
                {
                    Interlocked.Decrement(ref RouteCount);
                    await Task.Delay(100);
                }
            }
            bool retry = false;

            // The seeded frontier is saved so a failed first attempt can restart from it.
            List<IViViItem> originViVi = collection.ViVis.ToList();
            while (true)
            {
                collection.CurrentDepth = 0;
                try
                {
                    var recordTimeTmp = DateTime.Now;
                    DateTime? recordTime = null;

                    while (true)
                    {
                        if (collection.Cancel)
                            break;

                        // Yields for 20 ms whenever 20 ms have passed since the last yield, so a
                        // long search lets other work run.
                        var diffTimeTmp = recordTimeTmp.Subtract(DateTime.Now).Duration().TotalSeconds;
                        if (diffTimeTmp >= 0.02)
                        {
                            await Task.Delay(20);
                            recordTimeTmp = DateTime.Now;
                        }

                        // The frontier is ordered by rotation count, then by remaining estimated
                        // distance. The min and max values gathered below normalise the cap score.
                        var currentList = collection.ViVis.OrderBy(x => x.RotateCount).ThenBy(x => x.LastHopeDistance).AsEnumerable();
                        var birthChild = false;

                        double maxManh = double.MinValue, minManh = double.MaxValue;
                        double maxAverage = double.MinValue, minAverage = double.MaxValue;
                        foreach (var item in currentList)
                        {
                            if (item.LastHopeDistance > maxManh)
                                maxManh = item.LastHopeDistance;
                            if (item.LastHopeDistance < minManh)
                                minManh = item.LastHopeDistance;

                            if (item.RatiosAverage > maxAverage)
                                maxAverage = item.RatiosAverage;
                            if (item.RatiosAverage < minAverage)
                                minAverage = item.RatiosAverage;
                        }

                        var rangeManh = maxManh - minManh;
                        var range = maxAverage - minAverage;
                        maxManh = maxManh == 0 ? 1 : maxManh;
                        maxAverage = maxAverage == 0 ? 1 : maxAverage;

                        if (!retry)
                        {
                            // On the first attempt only, a frontier of more than 16 items is cut
                            // to the 16 lowest scores, where score = normalised hope distance + 5
                            // × normalised ratio average. Example: with hope 10..30 and ratio
                            // 1..3, an item with hope 20 and ratio 2 scores 0.5 + 5×0.5 = 3. A
                            // zero range scores 0 for that term.
                            if (currentList.Count() > accCnt)
                            {
                                currentList = currentList.OrderBy(x =>
                                {
                                    var hopeScore = rangeManh == 0 ? 0 : (x.LastHopeDistance - minManh) / rangeManh;
                                    var ratioScore = range == 0 ? 0 : (x.RatiosAverage - minAverage) / range;
                                    return hopeScore + ratioScore * 5;
                                }).Take(accCnt);
                            }
                        }

                        // OrderBy buffers the frontier when enumeration starts, so children added
                        // by BirthChild are not expanded in the same round. Items cut by the cap
                        // are not removed and stay for later rounds.
                        foreach (var vivi in currentList)
                            if (BirthChild(runtimes, byPassIdx, agvValue, graph, vivi, collection))
                                birthChild = true;

                        collection.ClearAll();

                        if (recordTime == null)
                            recordTime = DateTime.Now;
                        var diffTimeAll = recordTime.Value.Subtract(DateTime.Now).Duration().TotalSeconds;

                        recordTime = DateTime.Now;

                        // Records the frontier size and the seconds spent at each depth.
                        collection.EveryDepthViVisCount.Add((collection.ViVis.Count, diffTimeAll));
                        collection.CurrentDepth++;

                        // No item produced a child, so the frontier is exhausted or fully blocked.
                        if (!birthChild)
                        {
                            break;
                        }


                        // Once a route has been found, the search stops at half the depth limit,
                        // e.g. depth 256 with the default 512.
                        if (collection.CurrentDepth >= maxDepth / 2 && ShortestFound != null)
                        {
                            break;
                        }

                        if (collection.CurrentDepth >= maxDepth)
                        {
                            break;
                        }

                        // A RatioDistanceTemp of -1 marks an uncomputed cost; GetRatioDistance
                        // fills it in before the pruning below compares costs.
                        foreach (var item in collection.ViVis)
                        {
                            if (item?.RatioDistanceTemp == -1)
                                item.GetRatioDistance(out _);
                        }

                        // Items ending at the same station with the same simplified vehicle and
                        // pallet angles count as one state, and only the one with the lowest
                        // RatiosAverage survives.
                        var groups = collection.ViVis.Where(x => x != null).GroupBy(x => new { x.LastIndexCache, x.LastAgvAngleSimple, x.LastPalletAngleSimple });

                        List<IViViItem> keep = new List<IViViItem>();

                        foreach (var group in groups)
                        {
                            if (group.Count() == 1)
                                keep.AddRange(group);
                            else
                            {
                                var first = group.MinBy(x => x.RatiosAverage);
                                keep.Add(first);
                            }

                        }

                        collection.ViVis = keep;

                        // Seconds elapsed since collection.RecordTime, i.e. since the search or
                        // its retry started.
                        var diffTime = collection.RecordTime.Subtract(DateTime.Now).Duration().TotalSeconds;

                        // Open mode: for each state, the cheapest item ending on a still-unreached
                        // access station is recorded once, and that station is crossed off. The
                        // search ends when every access station is reached or 0.05 s have passed.
                        if (accessClone != null && vivis != null)
                        {
                            groups = collection.ViVis.Where(x => x != null).GroupBy(x => new { x.LastIndexCache, x.LastAgvAngleSimple, x.LastPalletAngleSimple });

                            foreach (var group in groups)
                            {
                                var first = group.MinBy(x => x.RatioDistanceTemp);
                                var endSta = graph[first.LastIndexCache];

                                if (endSta != null && accessClone.Contains(endSta)
                                && !vivis.Contains(first))
                                {
                                    vivis.Add(first);
                                    accessClone.Remove(endSta);
                                }
                            }

                            if (accessClone.Count == 0) break;
                            if (diffTime > 0.05) break;
                        }


                        if (dest != -1)
                        {
                            // Routes that reached dest leave the frontier, as they need no further
                            // expansion.
                            var founds = collection.ViVis.Where(x => x.LastIndexCache == dest).Distinct().ToList();

                            if (founds.Count > 0)
                            {
                                foreach (var found in founds)
                                    collection.ViVis.Remove(found);
                            }

                            // When a RouteFoundOne API is registered, each found route is replaced
                            // by what its function returns.
                            var foundOneFunc = RouteAPICollection.Instance.GetRouteAPI<RouteFoundOne>()?.FoundOneFunc;
                            //截短导航
                            if (foundOneFunc != null)
                            {
                                for (int i = 0; i < founds.Count; i++)
                                    founds[i] = foundOneFunc(founds[i]);
                            }

                            if (founds.Count > 0)
                            {
                                // Bound step: a frontier item already costing at least as much as
                                // a found route cannot beat it and is dropped.
                                foreach (var found in founds)
                                {
                                    var noHopeChildren = collection.ViVis.Where(x => x != null && x != found && x.RatioDistanceTemp >= found.GetRatioDistance(out _)).ToList();
                                    foreach (var noHopeChild in noHopeChildren)
                                        collection.ViVis.Remove(noHopeChild);

                                    Founds.Add(found);
                                }

                                // ShortestFound is the found route with the least ratio distance
                                // so far.
                                ShortestFound = Founds.OrderBy(w => w.GetRatioDistance(out _)).FirstOrDefault();
                            }

                            if (ShortestFound != null)
                            {
                                // With a route in hand, the search stops once MaxNavigateTime
                                // seconds have passed; without one, it gets twice that. Example:
                                // with 5, it stops at 5 s with a result and at 10 s without.
                                if (agvValue != null && diffTime >= collection.MaxNavigateTime)
                                {
                                    break;
                                }

                                var noHopeChildren = collection.ViVis.Where(x => x != ShortestFound && x.RatioDistanceTemp >= ShortestFound.GetRatioDistance(out _)).ToList();
                                foreach (var noHopeChild in noHopeChildren)
                                    collection.ViVis.Remove(noHopeChild);
                            }
                            else
                            {
                                if (diffTime >= collection.MaxNavigateTime * 2)
                                    break;
                            }

                            // Stops once Founds holds MinResultSum routes, when that value is
                            // non-zero.
                            if (agvValue != null && collection.MinResultSum != 0 && Founds.Count >= collection.MinResultSum)
                            {
                                break;
                            }
                        }

                        if (collection.ViVis.Count == 0)
                            break;
                    }
                }
                catch
                {

                }

                // Leaves the retry loop in open mode (no Founds list), on success, or after the
                // retry.
                if (Founds == null)
                    break;

                if (Founds.Count != 0)
                    break;

                if (retry)
                    break;

                // The retry restores the original frontier, clears the NeedRemove flags and resets
                // the clock; setting retry to true lifts the 16-item cap.
                collection.ViVis.Clear();
                collection.ViVis.AddRange(originViVi);
                foreach (var vivi in collection.ViVis)
                    vivi.NeedRemove = false;
                collection.RecordTime = DateTime.Now;
                retry = true;
            }

            // Releases the slot taken at entry.
            Interlocked.Decrement(ref RouteCount);

            if (dest != -1)
                if (Founds != null)
                {
                    // The final pick uses HopeDistance, not the ratio distance used while
                    // searching. Its Distance is stored through KnownDistanceAdd for this src/dest
                    // pair.
                    ShortestFound = Founds.MinBy(x => x.HopeDistance);

                    if (ShortestFound != null && ShortestFound.Routes != null && ShortestFound.Routes.Count > 0)
                        MapAnalysisInfo.Instance.KnownDistanceAdd(src, dest, ShortestFound.Distance);
                }

            if (ShortestFound != null)
            {
                // Branch mode is computed for each segment of the returned route whose Item3 is
                // set.
                ShortestFound.PathInfos.ForEach(path =>
                {
                    if (path.Item3 != null)
                        path.Item3.MaybeBranchMode = DecisionHelper.GetBranchAngle(path.Item3);
                });
            }

            return ShortestFound;
        }


        /// <summary>
        /// 快速查找路由
        /// </summary>
        public static async Task<IViViItem> QuickViViRoute(IStation src, IStation dest, IAgv agv, int minResultSum = 0, double maxTime = 5)
        {
            // Runs RouteInner2 directly between two stations, without rules, bypass lists,
            // inherited angles, the Dijkstra step or cancellation on task finish. Its limits come
            // from the vehicle's NavigateDepth and MaxNavigateTime.
            if (src == dest)
                return null;

            if (!src.StaEnable || !dest.StaEnable)
                return null;

            if (agv.TempletePathRatioCache == null)
                agv.TempletePathRatioCache = new BradeZo.Model.Navigation.RouteHelper.TempletePathRatioCache(agv);

            IViViCollection collection = new ViViCollection();
            collection.SrcMark = src?.MarkPoint.GetValue().ToString();
            collection.DestMark = dest?.MarkPoint.GetValue().ToString();
            collection.DestSta = dest;
            collection.MinResultSum = agv == null ? 0 : agv.NavigateDepth;
            collection.MaxNavigateTime = agv == null ? 5 : agv.MaxNavigateTime;
            collection.Cache = new Agv.NavigateCache(agv);
            // Found routes are matched by CurrentIdx, which RouteInner realigns with
            // Global.Instance.Stations.
            collection.DestNode = dest.CurrentIdx;
            collection.Agv = agv;

            collection.Add(new ViViItem(new List<int>()
                        {
                            src.CurrentIdx
                        })
            {
                Distance = 0,
                Depth = collection.CurrentDepth,
                Parent = collection,
                LastAgvAngle = agv?.Radian.RadianToAngle() ?? 0,
                LastPalletAngle = agv?.CargoPalletAngle ?? 0
            });

            List<IViViItem> Founds = new List<IViViItem>();

            collection.CurrentDepth++;

            if (BradeZo.Model.Global.Instance.PocketLineReady)
            {
                collection.DestBelongPockets = dest.BelongPocketLines.Where(x => !(x is IPassageWays)).ToList();
                collection.SrcBelongPockets = src.BelongPocketLines.Where(x => !(x is IPassageWays)).ToList();
            }

            RunTimeInfoCollection runtimes = new RunTimeInfoCollection();
            runtimes.Add(agv);
            runtimes.Add("起始点", src.MarkPoint.GetCurrentIndex());
            runtimes.Add("目标点", dest.MarkPoint.GetCurrentIndex());

            collection.RecordTime = DateTime.Now;
            // Uses the default depth of 512; Founds collects every route that reaches dest.
            var ShortestFound = await RouteInner2(runtimes, collection, MapAnalysisInfo.Instance, null, Founds, src.CurrentIdx, dest.CurrentIdx, agv);

            TimeSpan span2 = collection.RecordTime.Subtract(DateTime.Now);
            span2 = span2.Duration();
            double diffTime2 = span2.TotalSeconds;
            collection.CostTime = diffTime2;

            collection?.Cache?.Dispose();
            collection?.Dispose();
            return ShortestFound;
        }


    }
}
