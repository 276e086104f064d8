/*
 * Joins route items end to end into a new ViViItem. The two-item Merge drops a node shared at the
 * seam, concatenates the nodes and path infos, and recomputes Distance from MapAnalysisInfo for
 * each consecutive node pair. The list overload folds the items left to right through that Merge.
 */
using BradeZo.Model;
namespace BradeZo.Items
{
    public static class ViViHelper
    {
        public static IViViItem Merge(this IViViItem item, IViViItem other)
        {
            ViViItem result = new ViViItem();
            result.Routes = new List<int>();
            result.PathInfos = new ViViItem.PathInfo();
            if (item.Routes.Count > 0 && other.Routes.Count > 0)
            {
                // The duplicate seam node is removed from item itself, so the caller's object is
                // changed. Example: [1,2,3] merged with [3,4] gives [1,2,3,4], and item is left as
                // [1,2].
                if (item.Routes.Last() == other.Routes.First())
                    item.Routes.RemoveAt(item.Routes.Count - 1);
            }
            // This refreshes item's cached last node after the trim, or sets it to -1 when item
            // has no nodes left.
            item.LastIndexCache = item.Routes?.Count == 0 ? -1 : item.Routes.Last();
            if (item.Routes.Count > 0)
                result.Routes.AddRange(item.Routes);
            if (other.Routes.Count > 0)
                result.Routes.AddRange(other.Routes);
            result.LastIndexCache = result.Routes.Count == 0 ? -1 : result.Routes.Last();
            if (item.PathInfos != null && item.PathInfos.Count > 0)
                result.PathInfos.AddRange(item.PathInfos);
            if (other.PathInfos != null && other.PathInfos.Count > 0)
                result.PathInfos.AddRange(other.PathInfos);
            if (result.Routes.Count > 1)
            {
                for (int i = 0; i < result.Routes.Count - 1; i++)
                {
                    int startNode = result.Routes[i];
                    int destNode = result.Routes[i + 1];
                    // Each pair's map distance is truncated to long before it is added, and a NaN
                    // entry adds nothing. Example: a distance of 2.7 for pair (1,2) adds 2.
                    double calcDist = MapAnalysisInfo.Instance[startNode, destNode];
                    if (!double.IsNaN(calcDist))
                        result.Distance += (long)calcDist;
                }
            }

            return result;
        }
        public static IViViItem Merge(this List<IViViItem> items)
        {
            ViViItem result = new ViViItem();
            result.Routes = new List<int>();
            foreach (var item in items)
            {
                // Trimming hits the accumulated item, not the list items. An empty list yields a
                // ViViItem with an empty route list.
                result = result.Merge(item) as ViViItem;
            }
            return result;
        }
    }
}
