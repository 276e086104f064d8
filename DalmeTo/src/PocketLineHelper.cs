/*
 * Extension methods that add and remove pocket lines and pocket-line sets, and that unregister a
 * set from the shared PocketLinesCollection instance once it holds no pockets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalmeTo
{
    public static class PocketLineHelper
    {
        public static void Add(this PocketLinesCollection collection, IPocketLines lines)
        {
            collection.Collections.Add(lines);
        }
        public static void Add(this PassageWaysCollection collection, IPassageWays ways)
        {
            collection.Collections.Add(ways);
        }
        public static void Remove(this PocketLinesCollection collection, IPocketLines lines)
        {
            collection.Collections.Remove(lines);
        }

        public static void Add(this IPocketLines lines, IPocketLine line)
        {
            lines.AddOne(line);
        }
        /// <summary>
        /// Removes line only if it is present. Whenever the set is then empty, it is dropped from
        /// the shared collection and line's path loses its set link, even if line was not in the
        /// set.
        /// </summary>
        public static void Remove(this IPocketLines lines, IPocketLine line)
        {
            if (lines == null) return;
            if (lines.Pockets.IndexOf(line) != -1)
                lines.RemoveOne(line);

            if (lines.Pockets.Count == 0)
            {
                PocketLinesCollection.Instance.Collections.Remove(lines);
                if (line.Path != null)
                    line.Path.BelongPocketLines = null;
            }
        }
        /// <summary>
        /// Only the first pocket on that path is removed.
        /// </summary>
        public static void Remove(this IPocketLines lines, IPath path)
        {
            if (lines == null) return;
            var pocket = lines.Pockets.Where(x => x.Path == path).FirstOrDefault();
            if (pocket != null)
                Remove(lines, pocket);
        }
        /// <summary>
        /// Unlinks every pocket's path, empties the set and unregisters it; each pocket must have a
        /// path.
        /// </summary>
        public static void Delete(this IPocketLines lines)
        {
            if (lines == null) return;
            foreach (var item in lines.Pockets)
            {
                item.Path.BelongPocketLines = null;
            }
            lines.Pockets.Clear();
            PocketLinesCollection.Instance.Collections.Remove(lines);
        }
    }
}
