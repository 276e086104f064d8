/*
 * Groups the navigation caches (ratio, area-lock, cargo and rotate area-lock, and path-getter
 * caches) with a CalcCount into one disposable holder.
 */
using System;
using DalmeTo.Cache;

namespace DalmeTo
{
    public interface INavigateCache :IDisposable
    {
        public int CalcCount { get; set; }
        public RatiosCache RatiosCache { get; set; }
        public DJRatiosCache DJRatiosCache { get; set; }
        public AreaLockCache AreaLockCache { get; set; }
        public CargoAreaLockCache CargoAreaLockCache { get; set; }
        public RotateAreaLockCache RotateAreaLockCache { get; set; }
        public PathGetterCache PathGetterCache { get; set; }
    }
}
