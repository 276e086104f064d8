/*
 * Equality comparer that treats two points as the same when GeometryHelper.PointEquals finds them
 * within Global.Instance.PointEqualDelta of each other.
 */
using BradeZo.Model;
using BradeZo.Modules;
using BradeZo.Modules.Algorithm;
using System.Collections.Generic;
using System.Windows;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas
    {
        public class PointComparer : IEqualityComparer<Point>
        {
            public bool Equals(Point x, Point y)
            {
                var X = x;
                var Y = y;
                var delta = Global.Instance.PointEqualDelta;

                // The tolerance is read on every comparison, so changing it affects later lookups.
                if (GeometryHelper.PointEquals(X, Y, delta)) return true;
                return false;
            }

            public int GetHashCode(Point obj)
            {
                // Equality is tolerance-based, so only a constant hash stays consistent with Equals.
                return 0;
            }
        }
    }
}
