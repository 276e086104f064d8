/*
 * Exposes a station distance matrix: a count, an index-to-station lookup, and distances by index
 * pair or by station pair. Known distances and navigation ignores are kept beside it, along with
 * converted-station maps. Init and Simplify are its lifecycle calls, and the matrix is disposable.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DalmeTo
{
    public interface IMapAnalysisInfo : IDisposable
    {
        #region 距离矩阵(最短可达)

        public int Count { get;}
        public IStation this[int idx] { get;}
        /// <summary>
        /// Three indexers coexist: one int yields a station, while two ints or two stations yield a
        /// double distance.
        /// </summary>
        public double this[int idx1, int idx2] { get;}
        public double this[IStation station1, IStation station2] { get; }

        public SmartArray<INavigationIgnore> NavigationIgnores { get; set; }
        public SmartArray<INavigationKnownDistance> KnownDistance { get; set; }

        public void Init();

        public double GetKnownDistance(int? _startIdx, int? _endIdx);

        public void KnownDistanceAdd(int startIdx, int endIdx, double distance);

        public Dictionary<IStation, IConvStation> ConvStationMap { get; set; }
        public List<IConvStation> ConvStations { get; set; }

        public void Simplify(bool force = false);
        #endregion
        public Dictionary<int, int> GetRelationConvStation(int idx);
        public Dictionary<int, int> GetNearPointDistance(int idx);
    }
}
