/*
 * Answers path and distance questions over the global station list held by Model.Global.Instance.
 * Stations are addressed either directly or by their position in that list. A path between two
 * stations is one that appears in both stations' PathInfos, and its PathLength serves as the
 * distance. The two-index distance indexer resolves the stations and then defers to the
 * station-pair indexer. GetNearPointDistance builds a one-hop neighbour table that respects path
 * direction and skips disabled stations.
 */
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using Station = BradeZo.Items.Station;

namespace BradeZo.Items
{
    public partial class MapAnalysisInfo : IMapAnalysisInfo, IDisposable
    {
        /// <summary>
        /// Multiplying an angle in radians by this factor gives degrees, e.g. Math.PI radians times
        /// 180/π gives 180.
        /// </summary>
        public double RadianToAngleK = (180 / Math.PI);
        public static IPath GetPath(Station station1, Station station2)
        {
            if (station1 is null || station2 is null) return null;

            // Shared paths are those listed in both stations' PathInfos. MinBy picks the shortest
            // by PathLength and gives null when the stations share none, since IPath is a
            // reference type.
            var intersect = station1.PathInfos.Select(x => x.Path).Intersect(station2.PathInfos.Select(x => x.Path));
            if (intersect == null) return null;
            return intersect.MinBy(x => x.PathLength);
        }
        public int Count => Model.Global.Instance.Stations.Count;
        public static int IndexOfStation(IStation station)
        {
            if (station is null) return -1;

            // The as cast turns an IStation that is not a Station into null before the lookup, and
            // a station not in the list gives -1.
            return Model.Global.Instance.Stations.IndexOf(station as Station);
        }


        public IStation this[int idx]
        {
            get
            {
                // Out-of-range positions give null rather than throwing, so callers can test the
                // result instead of checking Count first.
                if (idx < 0) return null;
                if (idx >= Model.Global.Instance.Stations.Count) return null;

                return Model.Global.Instance.Stations[idx];
            }
        }
        /// <summary>
        /// Chooses which of several shared paths GetPath(int, int, ...) returns: Increase gives the
        /// shortest, Descending the longest.
        /// </summary>
        public enum GetPathOrderEnum
        {
            Increase,
            Descending,
        }
        /// <summary>
        /// 根据IDX值获取站间
        /// </summary>
        /// <param name="idx1"></param>
        /// <param name="idx2"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static IPath GetPath(int idx1, int idx2, GetPathOrderEnum order = GetPathOrderEnum.Increase)
        {
            // Only -1, the value IndexOfStation gives for a missing station, is filtered here; any
            // other position goes straight to the station list.
            if (idx1 == -1 || idx2 == -1) return null;
            var model1 = Model.Global.Instance.Stations[idx1];
            var model2 = Model.Global.Instance.Stations[idx2];
            if (model1 is null || model2 is null) return null;

            var intersect = model1.PathInfos.Select(x => x.Path).Intersect(model2.PathInfos.Select(x => x.Path));
            if (intersect == null) return null;
            if (order == GetPathOrderEnum.Increase) return intersect.OrderBy(x => x.PathLength).FirstOrDefault();

            return intersect.OrderByDescending(x => x.PathLength).FirstOrDefault();
        }
        public double this[int idx1, int idx2]
        {
            get
            {
                // NaN marks a missing station at either position. It is kept apart from
                // double.MaxValue, which the station-pair indexer returns when no connecting path
                // is found.
                double distance = double.NaN;
                var model1 = Model.Global.Instance.Stations[idx1];
                var model2 = Model.Global.Instance.Stations[idx2];

                if (model1 != null && model2 != null)
                {
                    distance = this[model1, model2];
                }

                return distance;
            }
        }
        public double this[Station station1, Station station2]
        {
            get
            {
                var intersection = MapAnalysisInfoHelper.GetPath(station1, station2);
                // With no connecting path the pair gets double.MaxValue, so it sorts after any
                // real path length.
                if (intersection == null) return double.MaxValue;
                return intersection.PathLength;
            }
        }
        /// <summary>
        /// 获取对应当前Stationm至相邻相邻站间之间的距离，过滤无效站间
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public Dictionary<int, int> GetNearPointDistance(int idx)
        {
            Dictionary<int, int> foundDic = new Dictionary<int, int>();
            Station station = Model.Global.Instance.Stations[idx];
            if (station is null) return foundDic;

            // Maps each reachable neighbour's CurrentIdx to the connecting path's length truncated
            // to int, e.g. 12.9 becomes 12. TryAdd keeps the first path met for a neighbour, not
            // necessarily the shortest.
            station.PathInfos.Foreach(x =>
            {
                var path = x.Path;
                var another = (x.InStation == station) ? x.OutStation : x.InStation;
                if (another is null)
                {
                    // A path with a missing endpoint is logged as an error and adds nothing to the
                    // table.
                    Model.SLogHelper.SLogCreate($"路径{path.DefaultName} 缺少端点", Model.SLogTypeEnum.Error, Model.SLogSourceEnum.UI);
                }
                else
                {
                    // Disabled neighbours are left out of the table.
                    if (another.StaEnable == false) return false;

                    if (path.Direction == DirectionEnum.Both)
                    {
                        foundDic.TryAdd(another.CurrentIdx, (int)x.Path.PathLength);
                    }
                    else if (path.Direction == DirectionEnum.StartToEnd)
                    {
                        // A StartToEnd path is usable only when leaving its StartPoint station, so
                        // the neighbour is added only when that station is the current one.
                        var first = path.StationInfos.Where(c => c.RelationType == DalmeTo.RelationTypeEnum.StartPoint).FirstOrDefault();
                        if (station == first?.StationModel) foundDic.TryAdd(another.CurrentIdx, (int)x.Path.PathLength);
                    }
                    else if (path.Direction == DirectionEnum.EndToStart)
                    {
                        // Mirror case: an EndToStart path is usable only when leaving its EndPoint
                        // station.
                        var first = path.StationInfos.Where(d => d.RelationType == DalmeTo.RelationTypeEnum.EndPoint).FirstOrDefault();
                        if (station == first?.StationModel) foundDic.TryAdd(another.CurrentIdx, (int)x.Path.PathLength);
                    }
                }
                return false;
            });
            return foundDic;
        }
    }
}
