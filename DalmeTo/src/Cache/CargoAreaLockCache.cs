/*
 * Keeps a cell list for each (agv, tangent, path point) key behind one lock; a miss returns null,
 * Add keeps only the first list for a key, and Dispose empties the dictionary.
 */
using System.Collections.Generic;
using System.Windows;
using System;

namespace DalmeTo.Cache
{
    public class CargoAreaLockCache : IDisposable
    {
        public Dictionary<(IAgv, double, Point), List<(int, int)>> Records { get; set; } = new();
        private int wptr = 0;
        private readonly object _lock = new object();
        public List<(int, int)> GetRecord(IAgv agv, double tangent, Point posPath)
        {
            lock (_lock)
            {
                // The tangent must be exactly the same double as the one used in Add, or the
                // lookup misses.
                if (Records.TryGetValue((agv, tangent, posPath), out var areas))
                    return areas;
                return null;
            }
        }
        public void Add(IAgv agv, double tangent, Point posPath, List<(int, int)> areas)
        {
            lock (_lock)
            {
                Records.TryAdd((agv, tangent, posPath), areas);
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
