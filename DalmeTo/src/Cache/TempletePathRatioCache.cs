/*
 * Keeps weight entries for one vehicle's paths, each identified by a path and its entry station.
 * IncreaseRatio creates an entry on first use and adds to it afterwards, while ResetRatio sets an
 * existing entry back to zero. Both find entries through GetRatio's linear search. Entries stay in
 * the list until Dispose clears it.
 */
using System;
using System.Linq;

namespace DalmeTo.Cache
{
    /// <summary>
    /// Per-vehicle path weights, stored in a list and searched linearly. Entries are never removed,
    /// only zeroed, until Dispose.
    /// </summary>
    public class TempletePathRatioCache : ITempletePathRatioCache, IDisposable
    {
        public SmartArray<ITempletePathRatio> Ratios { get; set; } = new SmartArray<ITempletePathRatio>();

        /// <summary>
        /// 所属载具
        /// </summary>
        public IAgv Parent { get; set; }

        public TempletePathRatioCache(IAgv agv)
        {
            Parent = agv;
        }

        /// <summary>
        /// 获取比例
        /// </summary>
        public ITempletePathRatio GetRatio(IPathDir pathDir)
        {
            if (pathDir == null)
                return null;
            return GetRatio(pathDir.Path, pathDir.InStation);
        }

        /// <summary>
        /// 获取比例
        /// </summary>
        public ITempletePathRatio GetRatio(IPath path, IStation inStation)
        {
            // OutStation is not compared, so the first entry with the same path and entry station
            // is returned.
            return Ratios.Where(x => x?.Path == path && x?.InStation == inStation).FirstOrDefault();
        }

        /// <summary>
        /// 重置比例
        /// </summary>
        public void ResetRatio(IPathDir pathDir)
        {
            var ratio = GetRatio(pathDir);
            if (ratio != null)
            {
                ratio.CurRatio = 0;
            }
        }

        /// <summary>
        /// 提升比例
        /// </summary>
        public void IncreaseRatio(IAgv agv, IPathDir pathDir, int increasement = 2)
        {
            if (pathDir == null)
                return;
            // A null agv yields null rather than false, so the increase still happens; only an
            // explicit false stops it.
            if (agv?.RenavigationIncreaseRatio == false)
                return;
            // With the default of 2, the first call creates an entry at 2, the next raises it to
            // 4, and ResetRatio returns it to 0.
            var ratio = GetRatio(pathDir);
            if (ratio != null)
            {
                ratio.CurRatio += increasement;
            }
            else
            {
                var tratio = new TempletePathRatio()
                {
                    Path = pathDir.Path,
                    InStation = pathDir.InStation,
                    OutStation = pathDir.OutStation,
                    CurRatio = increasement,
                };
                Ratios.Add(tratio);
            }
        }

        public void Dispose()
        {
            Ratios.Clear();
        }
    }
}
