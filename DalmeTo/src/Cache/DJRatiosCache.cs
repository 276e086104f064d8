/*
 * Remembers a nullable ratio for each combination of two agvs, two paths, a cargo flag and an int
 * source, with reads, writes and clearing all under one lock.
 */
using System.Collections.Generic;
using System.Windows;
using System;

namespace DalmeTo.Cache
{
    public class DJRatiosCache : IDisposable
    {
        public Dictionary<(IAgv, IAgv, IPath,IPath, bool, int), double?> Records { get; set; } = new();
        private readonly object _lock = new object();
        public double? GetRecord(IAgv agv, IAgv pushAgv, IPath path, IPath prevPath, bool haveCargo, int src)
        {
            lock (_lock)
            {
                // A stored null ratio and a missing key both come back as null, so a cached null
                // cannot be told apart from a miss.
                if (Records.TryGetValue((agv, pushAgv, path, prevPath, haveCargo, src), out var ratio))
                    return ratio;
                return null;
            }
        }
        public void Add(IAgv agv, IAgv pushAgv, IPath path, IPath prevPath, bool haveCargo, int src, double? ratio)
        {
            lock (_lock)
            {
                // Only the first ratio added for a key is kept; TryAdd ignores later ratios for
                // the same key.
                Records.TryAdd((agv, pushAgv, path, prevPath, haveCargo, src), ratio);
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
