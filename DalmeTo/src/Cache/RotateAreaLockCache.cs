/*
 * Memoizes the list of grid cells a rotation would lock, keyed by the full set of pallet,
 * rotation, position, size, angle and offset inputs. GetRecord and Add each pack their arguments
 * into an Info value in the same order and use it with a plain Dictionary under one lock. Their
 * parameter order must therefore stay in step with the Info constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace DalmeTo.Cache
{
    /// <summary>
    /// Caches rotation lock cells keyed by every geometry input. Reads and writes both hold the
    /// lock.
    /// </summary>
    public class RotateAreaLockCache : IDisposable
    {
        /// <summary>
        /// The stored list is handed out as is, so a caller that changes it also changes the cached
        /// entry.
        /// </summary>
        public Dictionary<Info, List<(int, int)>> Records { get; set; } = new Dictionary<Info, List<(int, int)>>();
        readonly object _lock = new object();
        public List<(int, int)> GetRecord(double palletRadian, bool rotate, Point center, double width, double height, double radian, GeometryHelper.AngleRelation relation, double rotateRadian, double radianWork, double offsetH, double offsetV)
        {
            var info = new Info(palletRadian, rotate, center, width, height, radian, relation, rotateRadian, radianWork, offsetH, offsetV);
            lock (_lock)
            {
                if (Records.TryGetValue(info, out var value))
                {
                    return value;
                }
                return null;
            }
        }

        public void Add(double palletRadian, bool rotate, Point center, double width, double height, double radian, GeometryHelper.AngleRelation relation, double rotateRadian, double radianWork, double offsetH, double offsetV, List<(int, int)> areas)
        {
            var info = new Info(palletRadian, rotate, center, width, height, radian, relation, rotateRadian, radianWork, offsetH, offsetV);
            lock (_lock)
            {
                // When the key already exists, the new list is discarded and the first one is
                // kept.
                Records.TryAdd(info, areas);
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
        /// Info overrides only GetHashCode, so dictionary equality comes from the default struct
        /// Equals, which compares field values. Doubles must match exactly, so keys built from 0.1
        /// + 0.2 and from 0.3 are different.
        /// </summary>
        public struct Info
        {
            public double PalletRadian { get; set; }

            public bool Rotate { get; set; }

            public Point Center { get; set; }

            public double Width { get; set; }

            public double Height { get; set; }

            public double Radian { get; set; }

            public GeometryHelper.AngleRelation Relation { get; set; }

            public double RotateRadian { get; set; }

            public double RadianWork { get; set; }

            public double OffsetH { get; set; }

            public double OffsetV { get; set; }

            public override int GetHashCode()
            {
                // The last four fields go into an inner tuple so that all eleven values feed the
                // hash. A field added to Info must also be added here, or keys that differ only in
                // that field share a hash bucket.
                return (Radian, Relation, RotateRadian, PalletRadian, Rotate, Center, Width, (Height, RadianWork, OffsetH, OffsetV)).GetHashCode();
            }
            public Info(double palletRadian, bool rotate, Point center, double width, double height, double radian, GeometryHelper.AngleRelation relation, double rotateRadian, double radianWork, double offsetH, double offsetV)
            {
                PalletRadian = palletRadian;
                Rotate = rotate;
                Center = center;
                Width = width;
                Height = height;
                Radian = radian;
                Relation = relation;
                RotateRadian = rotateRadian;
                RadianWork = radianWork;
                OffsetH = offsetH;
                OffsetV = offsetV;
            }
        }
    }
}
