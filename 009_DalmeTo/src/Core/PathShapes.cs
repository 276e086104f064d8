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
    }

    public class Line : IPathShape
    {
        public Vector2 P1 { get; set; }
        public Vector2 P2 { get; set; }
        public Line(Vector2 p1, Vector2 p2) { P1 = p1; P2 = p2; }
        public Vector2 Position(float t) => Vector2.Lerp(P1, P2, t);
        public Vector2 Tangent(float t) => P2 - P1;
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
    }
}
