/*
 * Collects cargos from nested containers and redraws the displays affected by cargo changes.
 */
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;

namespace BradeZo.Items
{
    public static class CargoHelper
    {
        /// <summary>
        /// Depth-first walk: a container's direct cargos are added before its Container children
        /// are visited, and children of other types are ignored.
        /// </summary>
        internal static void GetAllCargosInternal(ICargosContainer container, List<ICargo> cargos)
        {
            var ss = container.Children.Where(x => x is ICargo).Cast<ICargo>().ToList();
            cargos.AddRange(ss);
            var cs = container.Children.Where(x => x is Container).Cast<Container>().ToList();
            foreach (var c in cs)
            {
                GetAllCargosInternal(c, cargos);
            }
        }
        /// <summary>
        /// Like the walk above, but each Container also adds itself after its direct cargos. A root
        /// A holding cargo c1 and container B with cargo c2 gives c1, A, c2, B.
        /// </summary>
        internal static void GetAllInternal(ICargosContainer container, List<ICargoBase> cargos)
        {
            var ss = container.Children.Where(x => x is ICargo).Cast<ICargo>().ToList();
            cargos.AddRange(ss);
            var cp = container as Container;
            if (cp != null)
                cargos.Add(cp);
            var cs = container.Children.Where(x => x is Container).Cast<Container>().ToList();
            foreach (var c in cs)
            {
                GetAllInternal(c, cargos);
            }
        }

        internal static void RefreshOwner(this IContainerChild child)
        {
            if (child == null)
                return;
            ICargoAreaOwner owner = API.GetOwner(child);
            RefreshCargoArea(owner);
        }
        /// <summary>
        /// 刷新可视化显示的货物区域
        /// </summary>
        internal static void RefreshCargoArea(this ICargoAreaOwner owner)
        {
            if (owner == null)
                return;
            if (owner is IItem item)
            {
                // Errors in lock-area recalculation are swallowed so the view is still
                // invalidated. AGVs use their own safe calculation, and other items use their
                // view's calculation.
                try
                {
                    if (item is IAgv agv)
                        agv.SafeCalcLockAreas();
                    else
                        item.View.CalcAreaLocks();
                }
                catch { }
                item.View?.SafeInvalidate();
            }
            else if (owner is Storage.StorageUnit unit)
            {
                // For a storage unit, the parent storage's view is redrawn.
                var storage = unit.Parent;
                storage?.View?.SafeInvalidate();
            }
        }
    }
}
