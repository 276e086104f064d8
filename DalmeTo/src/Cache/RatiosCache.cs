/*
 * Memoizes a nullable ratio computed for a vehicle on a path segment under given vehicle, work,
 * rotation and pallet angles. Both methods reduce the path direction to its in and out stations,
 * so lookups with the same stations and other arguments hit the same entry.
 */
using System;
using System.Collections.Generic;
using Node = DalmeTo.IStation;

namespace DalmeTo.Cache
{
    /// <summary>
    /// Plain Dictionary; reads and writes take the lock, so a read cannot
    /// overlap a write.
    /// </summary>
    public class RatiosCache : IDisposable
    {
        /// <summary>
        /// The last two key parts sit in an inner tuple. Every component, including each nullable
        /// angle, must match for a hit.
        /// </summary>
        public Dictionary<(IAgv, Node inStation, Node outStation, bool needRotate, double? curAgvAngle, double? workAngle, double? rotateAngle, (double? curPalletAngle, double palletRotate)), double?> Records { get; set; } = new Dictionary<(IAgv, Node inStation, Node outStation, bool needRotate, double? curAgvAngle, double? workAngle, double? rotateAngle, (double?, double)), double?>();

        readonly object _lock = new object();
        public double? GetRecord(IAgv agv, IPathDir pathDir, double? curAgvAngle, double? workAngle, double? rotateAngle, bool needRotate, double? curPalletAngle, double palletRotate)
        {
            lock (_lock)
            {
                // A null pathDir yields null for both stations, so such lookups still key on the
                // remaining values.
                if (Records.TryGetValue((agv, pathDir?.InStation, pathDir?.OutStation, needRotate, curAgvAngle, workAngle, rotateAngle, (curPalletAngle, palletRotate)), out var value))
                {
                    return value;
                }
                // A missing key and a stored null ratio both come back as null, so callers cannot
                // tell them apart.
                return null;
            }
        }
        public void Add(IAgv agv, IPathDir pathDir, double? curAgvAngle, double? workAngle, double? rotateAngle, bool needRotate, double? curPalletAngle, double palletRotate, double? ratio)
        {
            lock (_lock)
            {
                // TryAdd keeps the first ratio stored for a key and drops later ones.
                Records.TryAdd((agv, pathDir?.InStation, pathDir?.OutStation, needRotate, curAgvAngle, workAngle, rotateAngle, (curPalletAngle, palletRotate)), ratio);
            }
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
