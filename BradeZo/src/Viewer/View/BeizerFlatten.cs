/*
 * Builds lookup tables of points along a cubic Bézier curve and answers nearest-key queries
 * against them. Flatten clears the tables, samples the curve with GeometryHelper.FlattenCubic, and
 * stores each sample in three point-and-tangent dictionary pairs. Each pair uses a different key:
 * the sample's index divided by the count, the sample's third value, or its fourth value, which
 * the code treats as a distance. Each pair has its own lock. Flatten takes the locks in the order
 * index, Real, Dist, and LUT_FlattenClear releases them in that same order. The GetNearlyPoint
 * methods return the entry whose key is closest to the query.
 */
using BradeZo.Modules.Algorithm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Viewer.View
{
    public class BeizerFlatten
    {
        public Dictionary<float, System.Windows.Point> LUT_Flatten { get; set; } = new Dictionary<float, System.Windows.Point>();
        public Dictionary<float, double> LUT_Flatten_Tangent { get; set; } = new Dictionary<float, double>();
        /// <summary>
        /// Keyed by the third value of each FlattenCubic sample, cast to float.
        /// </summary>
        public Dictionary<float, System.Windows.Point> LUT_Flatten_Real { get; set; } = new Dictionary<float, System.Windows.Point>();
        public Dictionary<float, double> LUT_Flatten_Tangent_Real { get; set; } = new Dictionary<float, double>();
        /// <summary>
        /// Keyed by the fourth value of each FlattenCubic sample, which GetNearlyPoint_Dist matches
        /// against a distance.
        /// </summary>
        public Dictionary<double, System.Windows.Point> LUT_Flatten_Dist { get; set; } = new Dictionary<double, System.Windows.Point>();
        public Dictionary<double, double> LUT_Flatten_Tangent_Dist { get; set; } = new Dictionary<double, double>();
        private readonly object lockLUT_Flatten = new object();
        private readonly object lockLUT_Flatten_Real = new object();
        private readonly object lockLUT_Flatten_Dist = new object();
        public void LUT_FlattenClear()
        {
            lock (lockLUT_Flatten)
            {
                LUT_Flatten.Clear();
                LUT_Flatten_Tangent.Clear();
            }
            lock (lockLUT_Flatten_Real)
            {
                LUT_Flatten_Real.Clear();
                LUT_Flatten_Tangent_Real.Clear();
            }
            lock (lockLUT_Flatten_Dist)
            {
                LUT_Flatten_Dist.Clear();
                LUT_Flatten_Tangent_Dist.Clear();
            }
        }

        /// <summary>
        /// All three locks are held for the whole fill, so no reader sees a half-built table. The
        /// Add helpers take the same locks again, which works because C# locks are re-entrant.
        /// Index keys run from 0 up to (count-1)/count. With 5 samples, for example, they are 0,
        /// 0.2, 0.4, 0.6 and 0.8.
        /// </summary>
        public void Flatten(System.Windows.Point p1, System.Windows.Point c1, System.Windows.Point c2, System.Windows.Point p2, double pathLength)
        {
            LUT_FlattenClear();
            var l = GeometryHelper.FlattenCubic(p1, c1, c2, p2, pathLength);
            int idx = 0;
            var count = l.Count;
            lock (lockLUT_Flatten)
            {
                lock (lockLUT_Flatten_Real)
                {
                    lock (lockLUT_Flatten_Dist)
                    {
                        foreach (var item in l)
                        {
                            float t = (float)((double)idx / (double)count);
                            LUT_FlattenAdd(t, item.Item1, item.Item2);
                            idx += 1;
                            LUT_FlattenRealAdd((float)item.Item3, item.Item1, item.Item2);
                            LUT_Flatten_DistAdd((double)item.Item4, item.Item1, item.Item2);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// TryAdd keeps the first entry for a key and ignores later duplicates. The same holds for
        /// the Real and Dist variants below.
        /// </summary>
        public void LUT_FlattenAdd(float t, System.Windows.Point p, double tangent)
        {
            lock (lockLUT_Flatten)
            {
                LUT_Flatten.TryAdd(t, p);
                LUT_Flatten_Tangent.TryAdd(t, tangent);
            }
        }
        public void LUT_FlattenRealAdd(float t, System.Windows.Point p, double tangent)
        {
            lock (lockLUT_Flatten_Real)
            {
                LUT_Flatten_Real.TryAdd(t, p);
                LUT_Flatten_Tangent_Real.TryAdd(t, tangent);
            }
        }
        public void LUT_Flatten_DistAdd(double dist, System.Windows.Point p, double tangent)
        {
            lock (lockLUT_Flatten_Dist)
            {
                LUT_Flatten_Dist.TryAdd(dist, p);
                LUT_Flatten_Tangent_Dist.TryAdd(dist, tangent);
            }
        }

        /// <summary>
        /// Picks the index-keyed point whose key has the smallest absolute difference from t. Ties
        /// go to the first such entry in enumeration order.
        /// </summary>
        public System.Windows.Point GetNearlyPoint(float t)
        {
            lock (lockLUT_Flatten)
            {
                var kv = LUT_Flatten.MinBy(x => Math.Abs(x.Key - t));
                return kv.Value;
            }
        }
        /// <summary>
        /// Returns null when the table is empty. Otherwise it returns the nearest point and
        /// tangent. For example, with keys 0, 10 and 20, a query of 13 selects key 10. The point
        /// and the tangent are looked up separately, but both dictionaries are filled with the same
        /// keys.
        /// </summary>
        public (System.Windows.Point, double)? GetNearlyPoint_Dist(double dist)
        {
            lock (lockLUT_Flatten_Dist)
            {
                if (LUT_Flatten_Dist.Count == 0)
                {
                    return default;
                }
                else
                {

                    var kv = LUT_Flatten_Dist.MinBy(x => Math.Abs(x.Key - dist));
                    var kvTangent = LUT_Flatten_Tangent_Dist.MinBy(x => Math.Abs(x.Key - dist));
                    return (kv.Value, kvTangent.Value);
                }
            }
          
        }
        /// <summary>
        /// True only when all three point tables hold at least one entry.
        /// </summary>
        public bool Ready => LUT_Flatten_Dist.Count > 0 && LUT_Flatten_Real.Count > 0 && LUT_Flatten.Count > 0;
        /// <summary>
        /// Works like GetNearlyPoint_Dist, but is keyed by the Real values.
        /// </summary>
        public (System.Windows.Point, double)? GetNearlyPoint_Real(float t)
        {
            lock (lockLUT_Flatten_Real)
            {
                if (LUT_Flatten_Real.Count == 0)
                {
                    return default;
                }
                else
                {

                    var kv = LUT_Flatten_Real.MinBy(x => Math.Abs(x.Key - t));
                    var kvTangent = LUT_Flatten_Tangent_Real.MinBy(x => Math.Abs(x.Key - t));
                    return (kv.Value, kvTangent.Value);
                }
            }
        }

        /// <summary>
        /// Returns the index key of the sample nearest p, or -1 when the table is empty or the
        /// closest sample is farther than delta. The square root of the smallest Dist2 value is
        /// what gets compared with delta.
        /// </summary>
        public float LUT_FlattenSearchPoint(System.Windows.Point p, double delta = 5)
        {
            double minDist = double.MaxValue;
            float prev = -1;
            if (LUT_Flatten.Count == 0) return prev;
            lock (lockLUT_Flatten)
            {
                foreach (var kv in LUT_Flatten)
                {
                    var dist = GeometryHelper.Dist2(kv.Value, p);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        prev = kv.Key;
                    }
                }
                if (Math.Sqrt(minDist) <= delta)
                {
                    return prev;
                }
                else
                {
                    return -1;
                }
            }
        }
    }
}
