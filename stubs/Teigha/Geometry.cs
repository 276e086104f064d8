// Stand-in for the CAD SDK's geometry types (Teigha.Geometry): a point, and the plane transform that
// places a block's entities where it is inserted.
using System;

namespace Teigha.Geometry
{
    public struct Point3d
    {
        internal Point3d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
    }

    /// <summary>x' = A x + B y + E, y' = C x + D y + F.</summary>
    internal class Transform2d
    {
        public double A = 1, B, C, D = 1, E, F;

        public static readonly Transform2d Identity = new Transform2d();

        /// <summary>Scales, rotates by degrees, then moves to insertPoint.</summary>
        public static Transform2d Insert(Point3d insertPoint, double scaleX, double scaleY, double degrees)
        {
            double r = degrees * Math.PI / 180, cos = Math.Cos(r), sin = Math.Sin(r);
            return new Transform2d { A = cos * scaleX, B = -sin * scaleY, C = sin * scaleX, D = cos * scaleY, E = insertPoint.X, F = insertPoint.Y };
        }

        /// <summary>This transform applied after <paramref name="inner"/>.</summary>
        public Transform2d Then(Transform2d inner)
        {
            return new Transform2d
            {
                A = A * inner.A + B * inner.C, B = A * inner.B + B * inner.D,
                C = C * inner.A + D * inner.C, D = C * inner.B + D * inner.D,
                E = A * inner.E + B * inner.F + E, F = C * inner.E + D * inner.F + F
            };
        }

        public Point3d Apply(Point3d p) { return new Point3d(A * p.X + B * p.Y + E, C * p.X + D * p.Y + F); }

        /// <summary>The direction of a vector, without the move.</summary>
        public Point3d ApplyVector(Point3d v) { return new Point3d(A * v.X + B * v.Y, C * v.X + D * v.Y); }

        public double Determinant { get { return A * D - B * C; } }

        /// <summary>How lengths grow (exact for uniform scales).</summary>
        public double LengthScale { get { return Math.Sqrt(Math.Abs(Determinant)); } }
    }
}
