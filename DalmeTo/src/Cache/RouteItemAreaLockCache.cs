/*
 * Memoizes the set of grid cells locked for a route item, keyed by path, stations, vehicle angles
 * and vehicle type name. Lookups read the concurrent dictionary directly. Add takes a lock so its
 * size check and its insert happen together. Once the cache holds 10000 entries it stops accepting
 * new ones until Dispose clears it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DalmeTo.Cache
{
    public class RouteItemAreaLockCache : IDisposable
    {
        public ConcurrentDictionary<Info, HashSet<(int, int)>> Records { get; set; } = new ConcurrentDictionary<Info, HashSet<(int, int)>>();
        readonly object _lock = new object();
        public HashSet<(int, int)> GetRecord(IPath path, IStation inStation, IStation byStation, int agvAngle, int radianWork, int rotateAngle, int targetAgvAngle, string agvType)
        {
            var info = new Info(path, inStation, byStation, agvAngle, radianWork, rotateAngle, targetAgvAngle, agvType);
            if (Records.TryGetValue(info, out var value))
            {
                // The returned set is the cached instance itself.
                return value;
            }
            return null;
        }

        public void Add(IPath path, IStation inStation, IStation byStation, int agvAngle, int radianWork, int rotateAngle, int targetAgvAngle, string agvType, HashSet<(int, int)> value)
        {
            var info = new Info(path, inStation, byStation, agvAngle, radianWork, rotateAngle, targetAgvAngle, agvType);
            lock (_lock)
            {
                // Holding the lock keeps any other Add from inserting between this check and
                // TryAdd, so Add never pushes the count past 10000. Past the cap, new results are
                // simply not cached.
                if (Records.Count < 10000)
                {
                    Records.TryAdd(info, value);
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                Records.Clear();
            }
        }

        /// <summary>
        /// Info is the dictionary key. Equals compares the path and stations by reference, because
        /// == on interface types is reference equality, and compares the type name by string value.
        /// </summary>
        public struct Info : IEquatable<Info>
        {
            public IPath Path { get; set; }

            public IStation InStation { get; set; }

            public IStation ByStation { get; set; }

            public string AgvType { get; set; }

            public int AgvAngle { get; set; }
            public int RadianWork { get; set; }
            public int RotateAngle { get; set; }

            public int TargetAgvAngle { get; set; }

            public bool Equals(Info info)
            {
                return info.Path == Path && info.InStation == InStation && info.ByStation == ByStation && info.AgvType == AgvType && info.AgvAngle == AgvAngle &&
                    info.RotateAngle == RotateAngle && info.TargetAgvAngle == TargetAgvAngle && info.RadianWork == RadianWork;
            }

            public Info(IPath path, IStation inStation, IStation byStation, int agvAngle, int radianWork, int rotateAngle, int targetAgvAngle, string agvType
                )
            {
                Path = path;
                InStation = inStation;
                AgvType = agvType;
                RadianWork = radianWork;
                AgvAngle = agvAngle;
                ByStation = byStation;
                RotateAngle = rotateAngle;
                TargetAgvAngle = targetAgvAngle;
            }
        }
    }
}
