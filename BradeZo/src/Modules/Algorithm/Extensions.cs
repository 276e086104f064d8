/*
 * Tests whether a double lies strictly within 1e-10 of zero.
 */
using System;

namespace BradeZo.Modules.Algorithm;

public static class Extensions
{
    private const double Epsilon = 0.0000000001;

    public static Boolean IsZero(this Double d)
    {
        // NaN compares false here, so NaN never counts as zero.
        return Math.Abs(d) < Epsilon;
    }
}
