/*
 * Caches a rotation result for each combination of station, start angle, rotate angle, agv type
 * and cargo flag: a flag, a set of (int, int) cells and a list of area-lock collections. Reads go
 * straight to the ConcurrentDictionary, while Add and Dispose take a lock so that the size check
 * and the insert act as one step. Callers that hold cells as a list go through the second Add,
 * which converts the list to a set first.
 */
using System.Collections.Generic;
using System.Windows;
using System;
using System.Collections.Concurrent;

namespace DalmeTo.Cache
{
    public class LongTimeRotateAreaLockCache : IDisposable
    {
        /// <summary>
        /// Each record is a tuple whose second item is a set, so the cells are kept as a set rather
        /// than in a list's order.
        /// </summary>
        public ConcurrentDictionary<Info, (bool, HashSet<(int, int)>, List<IAreaLockCollection>)> Records { get; set; } = new();
        private readonly object _lock = new object();

        /// <summary>
        /// The dictionary matches keys through this Equals, which compares all five fields: the
        /// station by reference and the agv type as a string value.
        /// </summary>
        public struct Info:IEquatable<Info>
        {
            public IStation InStation { get; set; }
            public int StartAngle { get; set; }
            public int RotateAngle { get; set; }   
            public string AgvType { get; set; }
            public bool HaveCargo { get; set; }
            public bool Equals(Info info)
            {
                return info.StartAngle == StartAngle
                    && info.InStation == InStation
                    && info.AgvType == AgvType
                    && info.HaveCargo == HaveCargo
                    && info.RotateAngle == RotateAngle;
            }
            public Info(IStation station, int startAngle, int rotateAngle,string agvType, bool haveCargo)
            {
                InStation = station;
                StartAngle = startAngle;
                AgvType = agvType;
                RotateAngle = rotateAngle;
                HaveCargo = haveCargo;
            }
        }
        /// <summary>
        /// 45deg 1:1Pixel
        /// </summary>
        /// <param name="station"></param>
        /// <param name="startAngle"></param>
        /// <param name="rotateAngle"></param>
        /// <param name="agvType"></param>
        /// <param name="haveCargo"></param>
        /// <returns></returns>
        public (bool, HashSet<(int, int)>, List<IAreaLockCollection>)? GetRecord(IStation station, int startAngle,int rotateAngle, string agvType, bool haveCargo)
        {
            var info = new Info(station, startAngle,rotateAngle,agvType, haveCargo);
            // This read takes no lock, because TryGetValue on a ConcurrentDictionary can run
            // alongside the locked Add and Clear.
            if (Records.TryGetValue(info, out var areas))
                return areas;
            return null;
        }
        public void Add(IStation station, int startAngle, int rotateAngle,string agvType, bool haveCargo, (bool,HashSet<(int, int)>, List<IAreaLockCollection>) areasInfo)
        {
            var info = new Info(station , startAngle, rotateAngle, agvType, haveCargo);
            lock (_lock)
            {
                // Growth stops at 10000 records; after that, Add drops new keys without any signal
                // until Dispose clears the dictionary.
                if (Records.Count < 10000)
                    Records.TryAdd(info, areasInfo);
            }
        }

        public void Add(IStation station, int startAngle, int rotateAngle, string agvType, bool haveCargo, (bool,List<(int, int)>, List<IAreaLockCollection>) areas)
        {
            // The list is turned into a set by GeometryHelper.SimpleAreasHash, and the result is
            // stored through the set-taking overload, so it is subject to the same 10000-record
            // limit.
            var hash = GeometryHelper.SimpleAreasHash(areas.Item2);
            Add(station, startAngle, rotateAngle, agvType, haveCargo, (areas.Item1, hash, areas.Item3));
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
