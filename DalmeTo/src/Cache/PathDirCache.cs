/*
 * Caches path-direction objects keyed by a string together with a path, so a later lookup for the
 * same pair can reuse an earlier result. Reads go straight to the concurrent dictionary, while Add
 * and Dispose serialize on one lock.
 */
using System;
using System.Collections.Concurrent;

namespace DalmeTo.Cache
{
    public class PathDirCache : IDisposable
    {
        public ConcurrentDictionary<(string, IPath), IPathDir> Records { get; set; } = new ConcurrentDictionary<(string, IPath), IPathDir>();

        int wptr = 0;

        readonly object _lock = new object();

        public bool TryGetRecord(string src, IPath path, out IPathDir pathdir)
        {
            (string, IPath) key = (src, path);
            // The out value is null whenever the method returns false.
            pathdir = null;
            if (Records.TryGetValue(key, out var pd))
            {
                pathdir = pd;
                return true;
            }
            else return false;
        }

        public void Add(string src, IPath path, IPathDir pathdir)
        {
            lock (_lock)
            {
                (string, IPath) key = (src, path);
                // TryAdd keeps the first value stored for a key, so adding the same pair again
                // leaves the cached entry unchanged.
                Records.TryAdd(key, pathdir);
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
