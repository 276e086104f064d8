/*
 * Grid-cell bounding helpers and a per-vehicle holder of navigation caches. Each
 * AreaList.GetBound2 overload turns integer cell coordinates into a Rect in cell units.
 * NavigateCache builds six instance caches in its constructor and disposes them together in
 * Dispose. Its three static caches are shared by every instance and outlive Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DalmeTo.Cache;

namespace DalmeTo
{
    public class AreaList
    {
        /// <summary>
        /// The default is overwritten by the only constructor; none of the static GetBound2 methods
        /// read it.
        /// </summary>
        public double AreaSize { set; get; } = 200;

        public AreaList(double areaSize)
        {
            AreaSize = areaSize;
        }

        public static Rect GetBound2(SmartArray<IAreaLock> areas)
        {
            // A null list gives null == 0, which is false. The r != null check then skips it, so
            // both null and empty input return an empty Rect.
            if (areas?.Count == 0) return new Rect(0, 0, 0, 0);
            Rect ret = new Rect(0, 0, 0, 0);
            var r = areas;
            if (r != null && r.Count > 0)
            {
                // Pads one cell on every side. For cells (2,5) and (4,7), minX=1, maxX=5 and
                // minY=4, maxY=8, which gives Rect(1,4,5,5).
                int minX = r.Min(x => x.Area.Item1) - 1;
                int maxX = r.Max(x => x.Area.Item1) + 1;
                int minY = r.Min(x => x.Area.Item2) - 1;
                int maxY = r.Max(x => x.Area.Item2) + 1;
                ret = new Rect(minX, minY, maxX - minX + 1, maxY - minY + 1);
            }
            return ret;
        }
        /// <summary>
        /// Unlike the IAreaLock overload, this adds no padding. The +1 counts cells inclusively, so
        /// the single cell (3,3) gives Rect(3,3,1,1).
        /// </summary>
        public static Rect GetBound2(List<(int X, int Y)> ret)
        {
            if (ret?.Count == 0) return new Rect(0, 0, 0, 0);
            if (ret != null && ret.Count > 0)
            {
                int minX = int.MaxValue;
                int minY = int.MaxValue;
                int maxX = int.MinValue;
                int maxY = int.MinValue;

                foreach (var item in ret)
                {
                    if (item.X < minX) minX = item.X;
                    if (item.Y < minY) minY = item.Y;
                    if (item.X > maxX) maxX = item.X;
                    if (item.Y > maxY) maxY = item.Y;
                }
                return new Rect(minX, minY, maxX - minX + 1, maxY - minY + 1);
            }
            else return new Rect(0, 0, 0, 0);
        }
        /// <summary>
        /// Same computation as the list overload, with duplicates already collapsed by the set.
        /// </summary>
        public static Rect GetBound2(HashSet<(int X, int Y)> ret)
        {
            if (ret?.Count == 0) return new Rect(0, 0, 0, 0);
            if (ret != null && ret.Count > 0)
            {
                int minX = int.MaxValue;
                int minY = int.MaxValue;
                int maxX = int.MinValue;
                int maxY = int.MinValue;

                foreach (var item in ret)
                {
                    if (item.X < minX) minX = item.X;
                    if (item.Y < minY) minY = item.Y;
                    if (item.X > maxX) maxX = item.X;
                    if (item.Y > maxY) maxY = item.Y;
                }
                return new Rect(minX, minY, maxX - minX + 1, maxY - minY + 1);
            }
            else return new Rect(0, 0, 0, 0);
        }
    }

    /// <summary>
    /// 导航缓存
    /// </summary>
    public class NavigateCache : INavigateCache, IDisposable
    {

        /// <summary>
        /// 可用于计算计数
        /// </summary>
        public int CalcCount { set; get; } = 0;
        /// <summary>
        /// 数量比例缓存
        /// </summary>
        public RatiosCache RatiosCache { set; get; }
        /// <summary>
        /// 数量比例顶帝缓存
        /// </summary>
        public DJRatiosCache DJRatiosCache { set; get; }
        /// <summary>
        /// Static and shared by all instances; Dispose does not touch it, nor the other two static
        /// caches.
        /// </summary>
        public static RouteItemAreaLockCache RouteItemAreaLockCache { set; get; } = new RouteItemAreaLockCache();
        /// <summary>
        /// 区域比例缓存
        /// </summary>
        public AreaLockCache AreaLockCache { set; get; }
        public CargoAreaLockCache CargoAreaLockCache { set; get; }
        /// <summary>
        /// 旋转区域比例缓存
        /// </summary>
        public RotateAreaLockCache RotateAreaLockCache { set; get; }
        public PathGetterCache PathGetterCache { set; get; }

        /// <summary>
        /// 等待区域比例缓存（仅用来获取）
        /// </summary>
        public static PathAreaLockCache PathAreaLockCacheNoCargo { set; get; } = new PathAreaLockCache();
        /// <summary>
        /// 长直线数据缓存（仅用来获取）
        /// </summary>
        public static LongTimeRotateAreaLockCache LongTimeRotateAreaLockCache { set; get; } = new LongTimeRotateAreaLockCache();

        /// <summary>
        /// The agv argument is not used; each instance gets its own fresh set of caches.
        /// </summary>
        public NavigateCache(IAgv agv)
        {
            RatiosCache = new RatiosCache();
            DJRatiosCache = new DJRatiosCache();
            AreaLockCache = new AreaLockCache();
            CargoAreaLockCache = new CargoAreaLockCache();
            RotateAreaLockCache = new RotateAreaLockCache();
            PathGetterCache = new PathGetterCache();
        }

        /// <summary>
        /// Resets the counter, then disposes the six instance caches in construction order. The
        /// static caches stay alive for later instances.
        /// </summary>
        public void Dispose()
        {
            if (CalcCount != 0) CalcCount = 0;
            RatiosCache.Dispose();
            DJRatiosCache.Dispose();
            AreaLockCache.Dispose();
            CargoAreaLockCache.Dispose();
            RotateAreaLockCache.Dispose();
            PathGetterCache.Dispose();
        }
    }
}
