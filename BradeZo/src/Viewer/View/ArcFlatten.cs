/*
 * Builds and searches a lookup table of points along a circular arc. Flatten clears the table,
 * samples the arc through GeometryHelper.LerpArc, and stores each sample's point and tangent under
 * a key in [0, 1). LUT_FlattenSearchPoint then maps a screen point back to the key of the nearest
 * sample. Both dictionaries share one lock.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Algorithm;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Windows;

namespace BradeZo.Viewer.View
{
    public class ArcFlatten
    {
        /// <summary>
        /// Maps each sample's key to its point on the arc.
        /// </summary>
        public Dictionary<float, Point> LUT_Flatten { get; set; } = new Dictionary<float, Point>();
        /// <summary>
        /// Holds the tangent for each key in LUT_Flatten, which uses the same keys.
        /// </summary>
        public Dictionary<float, double> LUT_Flatten_Tangent { get; set; } = new Dictionary<float, double>();
        private readonly object lockLUT_Flatten = new object();
        public void LUT_FlattenClear()
        {
            lock (lockLUT_Flatten)
            {
                LUT_Flatten.Clear();
                LUT_Flatten_Tangent.Clear();
            }
        }
        /// <summary>
        /// The sample index divided by the sample count gives the key, so it never reaches 1. For
        /// example, 4 samples get keys 0, 0.25, 0.5 and 0.75. The lock is taken again inside
        /// LUT_FlattenAdd, which works because C# locks are re-entrant on the same thread.
        /// </summary>
        public void Flatten(Point center, double radius, Point p1, Point p2, double pathLength)
        {
            LUT_FlattenClear();
            var l = GeometryHelper.LerpArc(center, radius, p1, p2);
            int idx = 0;
            var count = l.Count;
            lock (lockLUT_Flatten)
            {
                foreach (var item in l)
                {
                    float t = (float)((double)idx / (double)count);
                    LUT_FlattenAdd(t, item.Item1, item.Item2);
                    idx += 1;
                }
            }
        }
        /// <summary>
        /// Dictionary.Add throws on a key that is already present, so the table must be cleared
        /// before it is rebuilt.
        /// </summary>
        public void LUT_FlattenAdd(float t, System.Windows.Point p, double tangent)
        {
            lock (lockLUT_Flatten)
            {
                LUT_Flatten.Add(t, p);
                LUT_Flatten_Tangent.Add(t, tangent);
            }
        }
        /// <summary>
        /// Returns the key of the sample nearest p. It returns -1 when the table is empty or the
        /// nearest sample is farther than delta. The minimum is taken over Dist2 values, and its
        /// square root is compared with delta.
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
