/*
 * Remembers the (int, int) cell list computed for one point plus six double parameters, so that a
 * query repeated with identical inputs can reuse the earlier list; GetRecord and Add share one
 * lock, and Dispose empties the dictionary.
 */
using System.Collections.Generic;
using System.Windows;
using System;

namespace DalmeTo.Cache
{
    public class AreaLockCache : IDisposable
    {
        public Dictionary<(Point, double, double, double, double, double, double), List<(int, int)>> Records { get; set; } = new();
        private int wptr = 0;
        private readonly object _lock = new object();
        public List<(int, int)> GetRecord(Point Position, double Width, double Length, double Radian, double WorkRadian, double SensorOffsetH, double SensorOffsetV)
        {
            lock (_lock)
            {
                // A hit needs every double to match exactly, so a Radian of 1.0 and 1.0000001 are
                // separate keys; the stored list itself is returned, so a caller's edits to it
                // appear in later hits.
                if (Records.TryGetValue((Position, Width, Length, Radian, WorkRadian, SensorOffsetH, SensorOffsetV), out var areas))
                    return areas;
                return null;
            }
        }
        public void Add(Point Position, double Width, double Length, double Radian, double WorkRadian, double SensorOffsetH, double SensorOffsetV, List<(int, int)> areas)
        {
            lock (_lock)
            {
                // TryAdd keeps the first list stored for a key, and later lists for that key are
                // ignored.
                Records.TryAdd((Position, Width, Length, Radian, WorkRadian, SensorOffsetH, SensorOffsetV), areas);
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
