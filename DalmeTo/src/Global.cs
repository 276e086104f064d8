/*
 * Finds the map's pocket lines and passageways. AnalysisPocketLines clears earlier results, then
 * classifies each two-station path by how many paths meet at its end stations. It collects the
 * paths of one group with SearchPocketLines or SearchPassageway, which follow chains of stations
 * that each lie on exactly two paths. Pocket groups start at a dead-end station and are marked
 * single-entry; passageways run between stations with more than two paths and contain no dead end.
 * PocketLineReady is false while this runs, and BinarySearch is the key lookup used by map
 * loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using CommonStruct;

namespace DalmeTo
{
    public static partial class Global
    {
        /// <summary>
        /// When true, map loading reads the warehouse row, column and floor from each station's
        /// Mark.
        /// </summary>
        private static bool readWareHouseLocationFromMark = true;  //地图读取站点名称中的行列层
        /// <summary>
        /// Can be called again: it clears each path's pocket fields and disposes and empties both
        /// collections before rebuilding them. Below, a station's degree is its PathInfos count.
        /// </summary>
        public static void AnalysisPocketLines()
        {
            Model.Instance.PocketLineReady = false;
            //先全部重置
            foreach (IPath path in Model.Instance.Paths)
            {
                path.PocketLine = null;
                path.BelongPocketLines?.Dispose();
                path.BelongPocketLines = null;
                path.IsIsolateLine = false;
                path.SingleEnterLine = false;
            }
            PocketLinesCollection.Instance.Collections.Foreach(pocketlines =>
            {
                pocketlines?.Dispose();
            });
            PocketLinesCollection.Instance.Collections.Clear();
            PassageWaysCollection.Instance.Collections.Foreach(passageWays =>
            {
                passageWays?.Dispose();
            });
            PassageWaysCollection.Instance.Collections.Clear();
            foreach (IStation station in Model.Instance.Stations)
            {
                // The first pass marks a two-station path as isolated when either end station lies
                // on exactly two paths.
                station.PathInfos.Foreach(pathInfo =>
                {
                    IPath path = pathInfo.Path;
                    if (path.BelongPocketLines == null)
                    {
                        if (path.StationInfos.Count == 2)
                        {
                            IStation stationA = path.StationInfos[0].Station;
                            IStation stationB = path.StationInfos[1].Station;
                            if (stationA.PathInfos.Count == 2 || stationB.PathInfos.Count == 2)
                                path.IsIsolateLine = true;
                        }
                    }
                });
            }
            #region PocketLine剪枝

            foreach (IPath path in Model.Instance.Paths)
            {
                if (path.StationInfos.Count == 2)
                {
                    // Paths already given a group by an earlier walk are skipped, so that group is
                    // not built again.
                    if (path.BelongPocketLines != null)
                    {
                        continue;
                    }
                    IStation stationA = path.StationInfos[0].Station;
                    IStation stationB = path.StationInfos[1].Station;
                    // Both ends being dead ends means the path stands alone and forms a one-path
                    // pocket.
                    if (stationA.PathInfos.Count == 1 && stationB.PathInfos.Count == 1)
                    {
                        //口袋只有一条边
                        var pocketLines = new PocketLines();
                        path.BelongPocketLines = pocketLines;
                        PocketLineHelper.Add(pocketLines, new PocketLine(path));
                        path.IsIsolateLine = true;
                        path.SingleEnterLine = true;
                        PocketLineHelper.Add(PocketLinesCollection.Instance, pocketLines);
                        pocketLines.Order();
                    }
                    else if (stationA.PathInfos.Count == 1 || stationB.PathInfos.Count == 1)
                    {
                        // The walk starts from the end that is not the dead end. Example: D has
                        // one path, E and F have two and G has four. For path D-E, the walk from E
                        // adds E-F and F-G and stops at G, giving the pocket D-E, E-F, F-G.
                        IStation stationC = stationA.PathInfos.Count == 1 ? stationB : stationA;
                        var pocketPaths = new List<IPath>();
                        pocketPaths.Add(path);
                        SearchPocketLines(path, stationC, pocketPaths);
                        PocketLines pocketLines = new PocketLines();
                        foreach (IPath temp in pocketPaths)
                        {
                            temp.BelongPocketLines = pocketLines;
                            PocketLineHelper.Add(pocketLines, new PocketLine(temp));
                            temp.IsIsolateLine = true;
                            temp.SingleEnterLine = true;
                        }
                        PocketLineHelper.Add(PocketLinesCollection.Instance, pocketLines);
                        pocketLines.Order();
                    }
                    else if ((stationA.PathInfos.Count == 2 && stationB.PathInfos.Count > 2) ||
                        (stationA.PathInfos.Count > 2 && stationB.PathInfos.Count == 2))
                    {
                        //通道
                        IStation stationTmp = stationA.PathInfos.Count > 2 ? stationB : stationA;
                        // Example: hubs H and K have three paths each, and P and Q have two. For
                        // path H-P, the walk from P adds P-Q and Q-K and stops at K.
                        var passagewayPaths = new List<IPath>();
                        passagewayPaths.Add(path);
                        SearchPassageway(path, stationTmp, passagewayPaths);
                        // A chain of one path is not recorded. A chain that reaches a dead-end
                        // station is dropped and left to the pocket walk that starts from that
                        // dead end.
                        if (passagewayPaths.Count > 1)
                        {
                            var listStation = passagewayPaths.SelectMany(x => x.StationInfos.Select(y => y.Station)).Distinct().ToList();
                            if (!listStation.Where(x => x.PathInfos?.Count == 1).Any())//路径上是否出现站点个数等于1的情况
                            {
                                PassageWays passageWays = new PassageWays();
                                foreach (IPath temp in passagewayPaths)
                                {
                                    temp.BelongPocketLines = passageWays;
                                    PocketLineHelper.Add(passageWays, new PocketLine(temp));
                                    temp.IsIsolateLine = true;
                                    // Passageways can be entered from both ends, so
                                    // SingleEnterLine stays false.
                                    temp.SingleEnterLine = false;
                                }
                                PocketLineHelper.Add(PassageWaysCollection.Instance, passageWays);
                                passageWays.Order();
                            }
                        }
                    }
                }
            }
            // Set only after both collections are complete.
            Model.Instance.PocketLineReady = true;

            #endregion
        }
        /// <summary>
        /// Appends the next path of a chain through stations with exactly two paths, entering at
        /// enterStation and recursing from that path's far station. It stops without adding when
        /// enterStation has more than two paths, path lacks two stations, or there is not exactly
        /// one other path. The next path is added before its far end is checked, so a path with no
        /// other station ends the chain after being added.
        /// </summary>
        public static void SearchPocketLines(IPath path, IStation enterStation, List<IPath> mayBePaths)
        {
            if (enterStation.PathInfos.Count > 2)
                return;
            if (path.StationInfos.Count == 2)
            {
                var otherPathInfos = enterStation.PathInfos.Where(x => x.Path != path).ToList();
                if (otherPathInfos.Count == 1)
                {
                    IPath nextPath = otherPathInfos.FirstOrDefault().Path;
                    var infoTmp = nextPath.StationInfos.Where(x => x.Station != enterStation).FirstOrDefault();  //如果是空,就是到尽头了
                    mayBePaths.Add(nextPath);
                    if (infoTmp != null)
                        SearchPocketLines(nextPath, infoTmp.Station, mayBePaths);
                }
            }
        }
        /// <summary>
        /// Walks the chain by the same rules as SearchPocketLines, appending each next path to
        /// mayBePaths; AnalysisPocketLines decides afterwards whether the chain counts as a
        /// passageway.
        /// </summary>
        public static void SearchPassageway(IPath path, IStation enterStation, List<IPath> mayBePaths)
        {
            if (enterStation.PathInfos.Count > 2)
                return;
            if (path.StationInfos.Count == 2)
            {
                var otherPathInfos = enterStation.PathInfos.Where(x => x.Path != path).ToList();
                if (otherPathInfos.Count == 1)
                {
                    IPath nextPath = otherPathInfos.FirstOrDefault().Path;
                    var infoTmp = nextPath.StationInfos.Where(x => x.Station != enterStation).FirstOrDefault();
                    mayBePaths.Add(nextPath);
                    if (infoTmp != null)
                        SearchPassageway(nextPath, infoTmp.Station, mayBePaths);
                }
            }
        }
        /// <summary>
        /// Returns an element whose key equals key, or default(T) when none matches or the list is
        /// empty. The list must be sorted ascending by keySelector, as Stations and Paths are
        /// during map loading. With duplicate keys, any one of them may be returned.
        /// </summary>
        public static T BinarySearch<T, TKey>(this IList<T> list, Func<T, TKey> keySelector, TKey key) where TKey : IComparable<TKey>
        {
            if (list.Count == 0) return default;

            var low = 0;
            // high starts one past the end, and the loop can end with low equal to high at an
            // index not yet compared; the check after the loop covers it. Example with keys 1, 3,
            // 5 and key 1: mid 1 gives 3, high becomes 0, the loop ends with both at 0, and the
            // final check returns the element at 0.
            var high = list.Count;
            while (low < high)
            {
                // Computing mid this way avoids overflowing low + high.
                var mid = low + (high - low) / 2;
                var midVal = list[mid];
                var midValKey = keySelector(midVal);
                var compareRes = midValKey.CompareTo(key);
                if (compareRes < 0) // midValKey小于key
                {
                    low = mid + 1;
                }
                else if (compareRes > 0) // midValKey大于key
                {
                    high = mid - 1;
                }
                else
                {
                    return midVal;
                }
            }
            // low < list.Count guards the case where low has moved past the last element.
            if (low == high && low < list.Count && keySelector(list[low]).CompareTo(key) == 0)
            {
                return list[low];
            }
            return default;
        }
    }
}
