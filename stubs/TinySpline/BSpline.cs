// Stand-in for TinySpline's BSpline (the spline library is not served by any registry): the
// members the shell calls (Modules/Algorithm/GeometryHelper.cs GetSplinePath). A spline is kept
// in Bezier form: per segment the control points P0, C0, C1, P1, each of Dimension values.
using System.Collections.Generic;

namespace TinySpline
{
    public class BSpline
    {
        private readonly List<double> controlPoints;

        private BSpline(List<double> controlPoints, uint dimension)
        {
            this.controlPoints = controlPoints;
            Dimension = dimension;
        }

        /// <summary>Control points, Dimension values each.</summary>
        public IList<double> ControlPoints => controlPoints.AsReadOnly();

        /// <summary>Degree + 1: 4 for the cubic splines made here.</summary>
        public uint Order => 4;

        public uint Dimension { get; }

        /// <summary>
        /// The natural cubic spline through the points (given as consecutive tuples of dimension
        /// values), parametrised uniformly, with zero second derivative at both ends.
        /// </summary>
        public static BSpline InterpolateCubicNatural(IList<double> points, uint dimension)
        {
            int d = (int)dimension;
            int n = points.Count / d;
            var result = new List<double>();
            if (n < 2) return new BSpline(result, dimension);
            // Tangents D solve the tridiagonal system
            // 2D0 + D1 = 3(P1 - P0); D(i-1) + 4Di + D(i+1) = 3(P(i+1) - P(i-1)); D(n-2) + 2D(n-1) = 3(P(n-1) - P(n-2)).
            var tangents = new double[n * d];
            for (int k = 0; k < d; k++)
            {
                double P(int i) => points[i * d + k];
                var diag = new double[n];
                var rhs = new double[n];
                for (int i = 0; i < n; i++)
                {
                    diag[i] = (i == 0 || i == n - 1) ? 2 : 4;
                    rhs[i] = 3 * (P(i == n - 1 ? i : i + 1) - P(i == 0 ? i : i - 1));
                }
                // Thomas algorithm: sub- and super-diagonals are all 1.
                for (int i = 1; i < n; i++)
                {
                    double m = 1 / diag[i - 1];
                    diag[i] -= m;
                    rhs[i] -= m * rhs[i - 1];
                }
                tangents[(n - 1) * d + k] = rhs[n - 1] / diag[n - 1];
                for (int i = n - 2; i >= 0; i--)
                    tangents[i * d + k] = (rhs[i] - tangents[(i + 1) * d + k]) / diag[i];
            }
            for (int i = 0; i < n - 1; i++)
            {
                for (int k = 0; k < d; k++) result.Add(points[i * d + k]);
                for (int k = 0; k < d; k++) result.Add(points[i * d + k] + tangents[i * d + k] / 3);
                for (int k = 0; k < d; k++) result.Add(points[(i + 1) * d + k] - tangents[(i + 1) * d + k] / 3);
                for (int k = 0; k < d; k++) result.Add(points[(i + 1) * d + k]);
            }
            return new BSpline(result, dimension);
        }

        /// <summary>The same spline as a sequence of Bezier segments (already the form kept here).</summary>
        public BSpline ToBeziers()
        {
            return new BSpline(new List<double>(controlPoints), Dimension);
        }
    }
}
