/*
 * Caches a path for each ordered pair of station indexes, so the path found from one station to
 * another is reused. TryGetRecord reads the concurrent dictionary without the lock, while Add and
 * Dispose take it.
 */
using System;
using System.Collections.Concurrent;

namespace DalmeTo.Cache
{
    public class PathGetterCache : IDisposable
    {
        public ConcurrentDictionary<(int, int), IPath> Records { get; set; } = new ConcurrentDictionary<(int, int), IPath>();

        int wptr = 0;

        readonly object _lock = new object();

        public bool TryGetRecord(int instation, int outstation, out IPath path)
        {
            (int, int) indexes = (instation, outstation);
            // The out value is null whenever false is returned.
            path = null;
            if (Records.TryGetValue(indexes, out var p))
            {
                path = p;
                return true;
            }
            else return false;
        }

        public void Add(int instation, int outstation, IPath path)
        {
            lock (_lock)
            {
                (int, int) indexes = (instation, outstation);
                // A second Add for the same pair is ignored and the first path stays.
                Records.TryAdd(indexes, path);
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
