/*
 * Extension methods step to the neighbouring polygon in a collection's list order. Each returns
 * null when the current polygon is not in the list or is at that end. IndexOf finds the first
 * equal entry, so duplicates resolve to the earliest one. For example, with three polygons, Next
 * from index 2 returns null and Prev returns index 1.
 */
using System.Windows;
using static BradeZo.Viewer.View.Controls.PolygonView;

namespace BradeZo.Viewer.View
{
    public static class PolygonCollectionHelper
    {
        public static PolygonInfo Next(this PolygonInfo current, PolygonCollection collection)
        {
            int index = collection.Polygons.IndexOf(current);

            if (index == -1)
                return null;

            if (index + 1 >= 0 && index + 1 < collection.Polygons.Count)
            {
                return collection.Polygons[index + 1];
            }

            return null;
        }

        public static PolygonInfo Prev(this PolygonInfo current, PolygonCollection collection)
        {

            int index = collection.Polygons.IndexOf(current);

            if(index == -1)
                return null;

            if (index - 1 >= 0 && index - 1 < collection.Polygons.Count)
            {
                return collection.Polygons[index - 1];
            }

            return null;
        }

    }
}
