/*
 * Extension methods that flatten a cargo area's child tree and use the result to decide whether an
 * owner or a set of areas holds anything. IsEmpty relies on GetAllChildren, which walks containers
 * recursively.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalmeTo
{
    public static class CargoHelper
    {
        public static bool IsEmpty(this ICargoAreaOwner owner)
        {
            // A null owner reports false, not empty, whereas a null area array below reports true.
            if (owner == null) return false;
            return owner.CargoAreas.IsEmpty();
        }
        public static bool IsEmpty(this SmartArray<CargoArea> areas)
        {
            if (areas == null) return true;
            if (areas.Count() == 0) return true;
            foreach (var area in areas)
            {
                // Any descendant at all, even an empty sub-container, makes the whole set
                // non-empty.
                if (area.GetAllChildren().Count > 0) return false;
            }
            return true;
        }
        public static List<IChild> GetAllChildren(this ICargoArea area)
        {
            List<IChild> res = new List<IChild>();
            area.GetAllChildren(ref res);
            return res;
        }
        /// <summary>
        /// Depth-first pre-order: a container is added before its own descendants. For [C{a}, b]
        /// the result is [C, a, b]. Children that are neither ICargo nor IContainer are skipped.
        /// </summary>
        public static void GetAllChildren(this IContainer container, ref List<IChild> allCargos)
        {
            if (container.Children == null) return;
            foreach (var child in container.Children)
            {
                if (child is ICargo) allCargos.Add(child);
                else if (child is IContainer childC)
                {
                    allCargos.Add(childC);
                    childC.GetAllChildren(ref allCargos);
                }
            }
        }
    }
}
