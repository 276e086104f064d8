/*
 * Holds small helper types nested in Agv. DockingInfo keeps named event and receive counters, and
 * a background loop turns off each counter's Trigger flag about 200 ms after it fires.
 * ResourceManager releases the user's place on one resource point chosen by index. NavigateCache
 * bundles per-vehicle route and lock caches, disposes them together, and shares three static
 * caches among all instances. The remaining types hold plain data: pick-and-drop marks with a step
 * counter, a bypass station stamped with its creation time, a location snapshot, and a movement
 * sample stored as floats.
 */
using BradeZo.Model;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using static BradeZo.Model.Interface.LocationInfo;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BradeZo.Viewer.View;

namespace BradeZo.Items
{
    public partial class Agv
    {
        /// <summary>
        /// Lookups are by counter name; the list is filled once by the constructor.
        /// </summary>
        public class DockingInfo
        {
            /// <summary>
            /// Returns null for an unknown name, and the first match when names repeat.
            /// </summary>
            public DockingCount this[string name] { get => DockingCounts.Where(x => x.Name == name).FirstOrDefault(); }
            public SmartArray<DockingCount> DockingCounts { get; set; } = new SmartArray<DockingCount>();
            bool breakFlag = false;
            public DockingInfo()
            {
                // Eight event counters are registered with ActiveWithEvent mode. The twelve
                // receive counters below use ActiveWithAction mode. All start at Count 0.
                DockingCounts.Add(new DockingCount() { Name = "TaskFinishedEvent", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithEvent, });
                DockingCounts.Add(new DockingCount() { Name = "GetNewRoutesEvent", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithEvent, });
                DockingCounts.Add(new DockingCount() { Name = "EnterNewRouteEvent", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithEvent, });
                DockingCounts.Add(new DockingCount() { Name = "DoActionEvent", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithEvent, });
                DockingCounts.Add(new DockingCount() { Name = "OnlineEvent", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithEvent, });
                DockingCounts.Add(new DockingCount() { Name = "OfflineEvent", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithEvent, });
                DockingCounts.Add(new DockingCount() { Name = "RouteFinishedEvent", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithEvent, });
                DockingCounts.Add(new DockingCount() { Name = "DecisionRestrictionEvent", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithEvent, });

                DockingCounts.Add(new DockingCount() { Name = "DriveDistanceRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });
                DockingCounts.Add(new DockingCount() { Name = "LocationRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });
                DockingCounts.Add(new DockingCount() { Name = "NewMarkPointRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });
                DockingCounts.Add(new DockingCount() { Name = "AngleRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });
                DockingCounts.Add(new DockingCount() { Name = "DoActionRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });
                DockingCounts.Add(new DockingCount() { Name = "WarningRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });
                DockingCounts.Add(new DockingCount() { Name = "PalletRotateRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });
                DockingCounts.Add(new DockingCount() { Name = "CommuQualityRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });
                DockingCounts.Add(new DockingCount() { Name = "BatteryRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });
                DockingCounts.Add(new DockingCount() { Name = "VoltageRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });
                DockingCounts.Add(new DockingCount() { Name = "MarkPointRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });
                DockingCounts.Add(new DockingCount() { Name = "SpeedRecv", Count = 0, Mode = Modules.DockingViewer.DockingShowItem.ModeEnum.ActiveWithAction, });

                // Each instance starts its own polling loop here, and the loop runs until Dispose
                // sets breakFlag.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        if (breakFlag) break;
                        DockingCounts.Foreach(x =>
                        {
                            // A trigger is cleared once 200 ms or more separate TriggerTrueTime
                            // and now. Duration makes the difference absolute, so a time in the
                            // future is measured the same way. With the 50 ms poll, a trigger set
                            // at t=0 is still on at t=150 and is cleared at t=200. It clears no
                            // later than about 250 ms.
                            if (x.Trigger && x.TriggerTrueTime.Subtract(DateTime.Now).Duration().TotalMilliseconds >= 200) x.Trigger = false;
                        });
                        // The delay keeps the loop from spinning and sets how fast both a trigger
                        // reset and a Dispose take effect.
                        await Task.Delay(50);
                    }
                });
            }

            public void Dispose()
            {
                // Only stops the background loop, which exits at its next check, up to about 50 ms
                // later. The counters themselves are left unchanged.
                breakFlag = true;
            }
        }
        public class PickAndDropInfo
        {
            public string? PickMark { get; set; }
            public string? DropMark { get; set; }
            /// <summary>
            /// Step starts at 0; both marks start as null.
            /// </summary>
            public int Step { get; set; } = 0;
            public PickAndDropInfo() { }
        }
        public class BypassStationType
        {
            public IStation Station { get; set; }
            /// <summary>
            /// Reads through Station on every access, so a null Station throws here.
            /// </summary>
            public string Mark => Station.Mark;
            public DateTime CreateTime { get; set; }
            public bool Used { get; set; }

            public BypassStationType(IStation station)
            {
                Station = station;
                // The creation time is taken from the local clock when the record is built.
                CreateTime = DateTime.Now;
            }
        }
        public class ResourceManager
        {
            public IResourceOwner ResourceOwner { get; set; }
            /// <summary>
            /// 准备资源的站点
            /// </summary>
            public IStation PrepareStation { get; set; }
            /// <summary>
            /// 需要的资源的站点
            /// </summary>
            public IStation RequestStation { get; set; }
            /// <summary>
            /// 释放资源的站点
            /// </summary>
            public IStation ReleaseStation { get; set; }
            /// <summary>
            /// 释放的资源的下标
            /// </summary>
            public int ResourcePointIndex { get; set; } = -1;
            /// <summary>
            /// 使用资源的车
            /// </summary>
            public IResourceUser User { get; set; }
            public ResourceManager() { }

            /// <summary>
            /// Frees the user's place on the managed resource point, whatever phase it reached.
            /// </summary>
            public void UnLockRecentlyRes()
            {
                // Returns without effect when the owner or its point list is null or the index is
                // out of range. For example, with two points, index 2 or -1 returns here and index
                // 1 is released.
                if (ResourceOwner?.ResourcePoints == null || ResourcePointIndex < 0 || ResourcePointIndex >= ResourceOwner.ResourcePoints.Count) return;
                // A null entry at a valid index is skipped by the null-conditional call.
                ResourceOwner.ResourcePoints[ResourcePointIndex]?.ForceRelease(User);
            }
        }
        public class NavigateCache : INavigateCache, IDisposable
        {
            public int CalcCount { get; set; }
            public RatiosCache RatiosCache { get; set; }
            public DJRatiosCache DJRatiosCache { get; set; }
            public AreaLockCache AreaLockCache { get; set; }
            public CargoAreaLockCache CargoAreaLockCache { get; set; }
            public RotateAreaLockCache RotateAreaLockCache { get; set; }
            public RouteAPICollection.PathGetterCache PathGetterCache { get; set; }

            /// <summary>
            /// These three static caches are shared by every NavigateCache and are not disposed by
            /// Dispose.
            /// </summary>
            public static RouteItemAreaLockCache RouteItemAreaLockCache { get; set; } = new RouteItemAreaLockCache();
            public static PathAreaLockCache PathAreaLockCacheNoCargo { get; set; } = new PathAreaLockCache();
            public static LongTimeRotateAreaLockCache LongTimeRotateAreaLockCache { get; set; } = new LongTimeRotateAreaLockCache();

            public NavigateCache(IAgv agv)
            {
                // Each instance gets six fresh caches, and Dispose releases each of these six.
                RatiosCache = new RatiosCache();
                DJRatiosCache = new DJRatiosCache();
                AreaLockCache = new AreaLockCache();
                CargoAreaLockCache = new CargoAreaLockCache();
                RotateAreaLockCache = new RotateAreaLockCache();
                PathGetterCache = new RouteAPICollection.PathGetterCache();
            }
            public void Dispose()
            {
                // CalcCount is reset to zero before the caches are disposed. The static caches are
                // left untouched.
                if (CalcCount != 0) CalcCount = 0;
                RatiosCache.Dispose();
                DJRatiosCache.Dispose();
                AreaLockCache.Dispose();
                CargoAreaLockCache.Dispose();
                RotateAreaLockCache.Dispose();
                PathGetterCache.Dispose();
            }
        }
        public class LocationTempInfo
        {
            /// <summary>
            /// The location kind is recorded together with the station, path, route item and
            /// position fields.
            /// </summary>
            public LocationTypeEnum Type { get; set; }
            public IStation Station { get; set; }
            public IPath Path { get; set; }
            public IRouteItem RouteItem { get; set; }
            public Point Position { get; set; }
            public LocationTempInfo()
            {

            }
        }
        public class AgvMovementInfo
        {
            private float x;
            private float y;
            private float angle;
            private DateTime occurTime;

            /// <summary>
            /// This constructor leaves OccurTime at default(DateTime).
            /// </summary>
            public AgvMovementInfo(double x, double y, double angle)
            {
                // Inputs are narrowed to float, which keeps about seven significant digits. For
                // example, 1234567.891 is stored as 1234567.875.
                this.x = (float)x;
                this.y = (float)y;
                this.angle = (float)angle;
            }
            public AgvMovementInfo(double x, double y, double angle, DateTime occurTime)
            {
                this.x = (float)x;
                this.y = (float)y;
                this.angle = (float)angle;
                this.occurTime = occurTime;
            }

            public float X { get => x; set => x = value; }
            public float Y { get => y; set => y = value; }
            public float Angle { get => angle; set => angle = value; }
            public DateTime OccurTime { get => occurTime; set => occurTime = value; }
        }

    }
}
