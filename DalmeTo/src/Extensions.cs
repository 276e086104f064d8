/*
 * Treats doubles within 1e-10 of zero as zero, absorbing floating-point rounding.
 */
using System;

namespace DalmeTo
{
    public static class Extensions
    {
        private const double Epsilon = 1e-10;

        public static bool IsZero(this double d)
        {
            return Math.Abs(d) < Epsilon;
        }
    }
}
