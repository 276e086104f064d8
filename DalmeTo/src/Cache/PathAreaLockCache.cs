/*
 * Caches a path-area result for each combination of path, in-station, agv angle, work angle and
 * agv type: a flag, a set of (int, int) cells and a list of area-lock collections. GetRecord reads
 * the ConcurrentDictionary without a lock. Add checks the size and inserts under a lock shared
 * with Dispose. The list-taking Add converts cells to a set and then delegates.
 */
using System.Collections.Generic;
using System.Windows;
using System;
using System.Collections.Concurrent;

namespace DalmeTo.Cache
{
    public class PathAreaLockCache: IDisposable
    {
        /// <summary>
        /// The set in each record holds the cells; a caller that gets a record back receives this
        /// same set and list, not copies.
        /// </summary>
        public ConcurrentDictionary<Info, (bool,HashSet<(int, int)>, List<IAreaLockCollection>)> Records { get; set; } = new();
        private readonly object _lock = new object();
        /// <summary>
        /// All five fields take part in Equals: Path and Instation compare by reference, AgvType by
        /// string value, and both angles as ints.
        /// </summary>
        public struct Info : IEquatable<Info>
        {
            public IPath Path { get; set; }
            public IStation Instation { get; set; }
            public string AgvType { get; set; }
            public int AgvAngle { get; set; }
            public int RadianWork { get; set; }
            public bool Equals(Info info)
            {
                return info.Path == Path
                    && info.Instation == Instation
                    && info.AgvType == AgvType
                    && info.AgvAngle == AgvAngle 
                    && info.RadianWork == RadianWork;
            }
            public Info(IPath path, IStation inStation, int agvAngle, int radianWork,string agvType)
            {
               Path = path;
                Instation= inStation;
                AgvType = agvType;
                RadianWork = radianWork;
                AgvAngle = agvAngle;
            }
        }
        /// <summary>
        /// 45deg 1:1Pixel
        /// </summary>
        /// <param name="path"></param>
        /// <param name="inStation"></param>
        /// <param name="agvAngle"></param>
        /// <param name="radianWork"></param>
        /// <param name="agvType"></param>
        /// <returns></returns>
        public (bool,HashSet<(int, int)>, List<IAreaLockCollection>)? GetRecord(IPath path,IStation inStation, int agvAngle, int radianWork,string agvType)
        {
            var info = new Info(path,inStation, agvAngle, radianWork, agvType);
            // ConcurrentDictionary allows this unlocked lookup to run while another thread is
            // inside the locked Add or Dispose.
            if (Records.TryGetValue(info, out var areasInfo))
                return areasInfo;
            return null;
        }
        public void Add(IPath path, IStation inStation, int agvAngle, int radianWork, string agvType, (bool,HashSet<(int, int)>, List<IAreaLockCollection>) areas)
        {
            var info = new Info(path,inStation, agvAngle, radianWork, agvType);
            lock (_lock)
            {
                // Only the first 10000 distinct keys are stored; later keys are dropped silently,
                // and an existing key keeps its first value because TryAdd does not overwrite.
                if (Records.Count < 10000)
                    Records.TryAdd(info,areas);
            }
        }
        public void Add(IPath path, IStation inStation, int agvAngle, int radianWork, string agvType, (bool,List<(int, int)>, List<IAreaLockCollection>) areas)
        {
            // GeometryHelper.SimpleAreasHash produces the set form, and the set overload above
            // then applies the cap and the first-value-wins rule.
            var hash = GeometryHelper.SimpleAreasHash(areas.Item2);
            Add(path, inStation, agvAngle, radianWork, agvType, (areas.Item1, hash, areas.Item3));
        }

        public void Dispose()
        {
            lock (_lock)
            {
                Records.Clear();
            }
        }
    }
}
