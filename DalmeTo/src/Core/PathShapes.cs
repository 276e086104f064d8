using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace System.Geometry
{
    /// <summary>
    /// A path's curve, sampled by a parameter t from 0 (start) to 1 (end).
    /// </summary>
    public interface IPathShape
    {
        /// <summary>The point at t.</summary>
        Vector2 Position(float t);
        /// <summary>The derivative at t: it points in the direction of travel.</summary>
        Vector2 Tangent(float t);
        /// <summary>The length of the curve.</summary>
        float Length { get; }
        /// <summary>The smallest axis-aligned box holding the curve.</summary>
        BoundingBox BoundingBox { get; }
    }

    /// <summary>
    /// An axis-aligned box from Min to Max.
    /// </summary>
    public struct BoundingBox
    {
        public Vector2 Min { get; set; }
        public Vector2 Max { get; set; }
        public BoundingBox(Vector2 min, Vector2 max) { Min = min; Max = max; }

        public static BoundingBox Of(IEnumerable<Vector2> points)
        {
            var min = new Vector2(float.MaxValue, float.MaxValue);
            var max = new Vector2(float.MinValue, float.MinValue);
            foreach (var p in points)
            {
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            return new BoundingBox(min, max);
        }

        public bool Intersects(BoundingBox other, float margin = 0) =>
            Min.X - margin <= other.Max.X && other.Min.X - margin <= Max.X &&
            Min.Y - margin <= other.Max.Y && other.Min.Y - margin <= Max.Y;
    }

    /// <summary>
    /// Two values that belong together; for an intersection, the parameter t on the first shape
    /// (Left) and on the second (Right).
    /// </summary>
    public class Pair<T>
    {
        public T Left { get; set; }
        public T Right { get; set; }
        public Pair() { }
        public Pair(T left, T right) { Left = left; Right = right; }
    }

    public class Line : IPathShape
    {
        public Vector2 P1 { get; set; }
        public Vector2 P2 { get; set; }
        public Line(Vector2 p1, Vector2 p2) { P1 = p1; P2 = p2; }
        public Vector2 Position(float t) => Vector2.Lerp(P1, P2, t);
        public Vector2 Tangent(float t) => P2 - P1;
        public float Length => Vector2.Distance(P1, P2);
        public BoundingBox BoundingBox => new BoundingBox(Vector2.Min(P1, P2), Vector2.Max(P1, P2));
    }

    /// <summary>
    /// Cubic Bezier curve from P1 to P2 with control points C1 and C2.
    /// </summary>
    public class Bezier : IPathShape
    {
        public Vector2[] Points { get; } = new Vector2[4];
        public Bezier(Vector2 p1, Vector2 c1, Vector2 c2, Vector2 p2) { Points[0] = p1; Points[1] = c1; Points[2] = c2; Points[3] = p2; }
        public Vector2 Position(float t)
        {
            float u = 1 - t;
            return u * u * u * Points[0] + 3 * u * u * t * Points[1] + 3 * u * t * t * Points[2] + t * t * t * Points[3];
        }
        public Vector2 Tangent(float t)
        {
            float u = 1 - t;
            return 3 * u * u * (Points[1] - Points[0]) + 6 * u * t * (Points[2] - Points[1]) + 3 * t * t * (Points[3] - Points[2]);
        }

        /// <summary>The length, summed over 64 chords.</summary>
        public float Length => ExtensionMethods.ChordLength(this, 64);

        /// <summary>The box over the end points and the points where x or y turns (derivative zero).</summary>
        public BoundingBox BoundingBox
        {
            get
            {
                var points = new List<Vector2> { Points[0], Points[3] };
                foreach (var t in ExtremaT(Points[0].X, Points[1].X, Points[2].X, Points[3].X)
                    .Concat(ExtremaT(Points[0].Y, Points[1].Y, Points[2].Y, Points[3].Y)))
                    points.Add(Position(t));
                return BoundingBox.Of(points);
            }
        }

        /// <summary>The t in (0,1) where one coordinate of the curve has a zero derivative.</summary>
        static IEnumerable<float> ExtremaT(float p0, float p1, float p2, float p3)
        {
            // B'(t)/3 = a t² + b t + c
            float a = -p0 + 3 * p1 - 3 * p2 + p3;
            float b = 2 * (p0 - 2 * p1 + p2);
            float c = p1 - p0;
            if (MathF.Abs(a) < 1e-9f)
            {
                if (MathF.Abs(b) > 1e-9f)
                    yield return -c / b;
                yield break;
            }
            float d = b * b - 4 * a * c;
            if (d < 0)
                yield break;
            float sq = MathF.Sqrt(d);
            foreach (var t in new[] { (-b + sq) / (2 * a), (-b - sq) / (2 * a) })
                if (t > 0 && t < 1)
                    yield return t;
        }

        /// <summary>The part of the curve from t0 to t1 (de Casteljau), as a curve of its own.</summary>
        public Bezier Split(float t0, float t1)
        {
            var right = SplitAt(Points, t0).Item2;
            float t = t0 >= 1 ? 0 : (t1 - t0) / (1 - t0);
            var mid = SplitAt(right, t).Item1;
            return new Bezier(mid[0], mid[1], mid[2], mid[3]);
        }

        /// <summary>The curve cut in two at t: Left runs from t = 0 to t, Right from t to 1.</summary>
        public Pair<Bezier> Break(float t)
        {
            var (left, right) = SplitAt(Points, t);
            return new Pair<Bezier>(new Bezier(left[0], left[1], left[2], left[3]), new Bezier(right[0], right[1], right[2], right[3]));
        }

        static (Vector2[], Vector2[]) SplitAt(Vector2[] p, float t)
        {
            var p01 = Vector2.Lerp(p[0], p[1], t);
            var p12 = Vector2.Lerp(p[1], p[2], t);
            var p23 = Vector2.Lerp(p[2], p[3], t);
            var p012 = Vector2.Lerp(p01, p12, t);
            var p123 = Vector2.Lerp(p12, p23, t);
            var p0123 = Vector2.Lerp(p012, p123, t);
            return (new[] { p[0], p01, p012, p0123 }, new[] { p0123, p123, p23, p[3] });
        }

        public List<Pair<float>> Intersects(Line line) => ExtensionMethods.Intersects(this, line).ToList();
        public List<Pair<float>> Intersects(Arc arc, float tolerance) => ExtensionMethods.Intersects(this, arc, tolerance).ToList();
        public List<Pair<float>> Intersects(Bezier bezier, float tolerance) => ExtensionMethods.Intersects(this, bezier, tolerance).ToList();
    }

    /// <summary>
    /// Circular arc around Center, swept from StartAngle to EndAngle (degrees; the sweep runs
    /// from start to end, so an end below the start sweeps the other way).
    /// </summary>
    public class Arc : IPathShape
    {
        public Vector2 Center { get; set; }
        public float Radius { get; set; }
        public float StartAngle { get; set; }
        public float EndAngle { get; set; }
        public Arc(Vector2 center, float radius, float startAngle, float endAngle)
        {
            Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle;
        }
        float RadianAt(float t) => (StartAngle + (EndAngle - StartAngle) * t) * MathF.PI / 180;
        public Vector2 Position(float t)
        {
            var a = RadianAt(t);
            return Center + Radius * new Vector2(MathF.Cos(a), MathF.Sin(a));
        }
        public Vector2 Tangent(float t)
        {
            var a = RadianAt(t);
            float sweep = (EndAngle - StartAngle) * MathF.PI / 180;
            return Radius * sweep * new Vector2(-MathF.Sin(a), MathF.Cos(a));
        }

        public float Length => MathF.Abs((EndAngle - StartAngle) * MathF.PI / 180) * Radius;

        /// <summary>The box over the end points and the axis points (0°, 90°, 180°, 270°) the sweep passes.</summary>
        public BoundingBox BoundingBox
        {
            get
            {
                var points = new List<Vector2> { Position(0), Position(1) };
                float from = MathF.Min(StartAngle, EndAngle), to = MathF.Max(StartAngle, EndAngle);
                for (float axis = MathF.Ceiling(from / 90) * 90; axis <= to; axis += 90)
                {
                    var r = axis * MathF.PI / 180;
                    points.Add(Center + Radius * new Vector2(MathF.Cos(r), MathF.Sin(r)));
                }
                return BoundingBox.Of(points);
            }
        }
    }

    /// <summary>
    /// Operations on any two shapes.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>The length of a polyline through count + 1 points of the shape.</summary>
        public static float ChordLength(IPathShape shape, int count)
        {
            float length = 0;
            var prev = shape.Position(0);
            for (int i = 1; i <= count; i++)
            {
                var p = shape.Position(i / (float)count);
                length += Vector2.Distance(prev, p);
                prev = p;
            }
            return length;
        }

        static int Segments(IPathShape shape) => shape is Line ? 1 : shape is Arc ? 64 : 128;

        /// <summary>
        /// The points where two shapes cross, as pairs of parameters (t on a, t on b). Each shape
        /// is followed as a polyline (a line as itself), crossings of the polylines are refined on
        /// the true curves by Newton steps, and those farther apart than tolerance are dropped.
        /// </summary>
        public static IEnumerable<Pair<float>> Intersects(this IPathShape a, IPathShape b, float tolerance = 0.001f)
        {
            var result = new List<Pair<float>>();
            if (a == null || b == null || !a.BoundingBox.Intersects(b.BoundingBox, MathF.Max(tolerance, 1e-3f)))
                return result;
            int na = Segments(a), nb = Segments(b);
            var pa = Enumerable.Range(0, na + 1).Select(i => a.Position(i / (float)na)).ToArray();
            var pb = Enumerable.Range(0, nb + 1).Select(i => b.Position(i / (float)nb)).ToArray();
            for (int i = 0; i < na; i++)
            {
                var boxA = BoundingBox.Of(new[] { pa[i], pa[i + 1] });
                for (int j = 0; j < nb; j++)
                {
                    if (!boxA.Intersects(BoundingBox.Of(new[] { pb[j], pb[j + 1] }), 1e-3f))
                        continue;
                    if (!SegmentCross(pa[i], pa[i + 1], pb[j], pb[j + 1], out float u, out float v))
                        continue;
                    float ta = (i + u) / na, tb = (j + v) / nb;
                    Refine(a, b, ref ta, ref tb);
                    if (Vector2.Distance(a.Position(ta), b.Position(tb)) > MathF.Max(tolerance, 1e-2f))
                        continue;
                    if (!result.Any(x => MathF.Abs(x.Left - ta) < 1e-4f && MathF.Abs(x.Right - tb) < 1e-4f))
                        result.Add(new Pair<float>(ta, tb));
                }
            }
            return result.OrderBy(x => x.Left).ToList();
        }

        /// <summary>Where segments p1p2 and q1q2 cross: u along the first, v along the second, both in [0,1].</summary>
        static bool SegmentCross(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2, out float u, out float v)
        {
            u = v = 0;
            var r = p2 - p1;
            var s = q2 - q1;
            float denom = r.X * s.Y - r.Y * s.X;
            if (MathF.Abs(denom) < 1e-9f)
                return false;
            var qp = q1 - p1;
            u = (qp.X * s.Y - qp.Y * s.X) / denom;
            v = (qp.X * r.Y - qp.Y * r.X) / denom;
            const float eps = 1e-6f;
            return u >= -eps && u <= 1 + eps && v >= -eps && v <= 1 + eps;
        }

        /// <summary>Newton steps on a(ta) - b(tb) = 0, kept inside [0,1].</summary>
        static void Refine(IPathShape a, IPathShape b, ref float ta, ref float tb)
        {
            for (int k = 0; k < 8; k++)
            {
                var f = a.Position(ta) - b.Position(tb);
                if (f.LengthSquared() < 1e-10f)
                    break;
                var da = a.Tangent(ta);
                var db = -b.Tangent(tb);
                float det = da.X * db.Y - da.Y * db.X;
                if (MathF.Abs(det) < 1e-9f)
                    break;
                float dta = (f.X * db.Y - f.Y * db.X) / det;
                float dtb = (da.X * f.Y - da.Y * f.X) / det;
                ta = Math.Clamp(ta - dta, 0f, 1f);
                tb = Math.Clamp(tb - dtb, 0f, 1f);
            }
        }
    }
}
