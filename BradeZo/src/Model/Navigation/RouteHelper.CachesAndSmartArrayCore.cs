/*
 * Memoizes the results of route-planning calculations in a set of caches nested in RouteHelper,
 * and also defines SmartArray, a slot-based collection. Each cache maps a composite key (a value
 * tuple or a small Info struct) to a computed result. Each uses TryAdd, so the first value stored
 * for a key wins, and each is emptied only by Dispose. The first caches wrap a plain Dictionary in
 * a private lock for both reads and writes; the Info-keyed ones use a ConcurrentDictionary, read
 * without locking, lock only on Add, and stop accepting new entries at 10000. SmartArray keeps
 * items in a backing array where removals leave empty slots, tracks the live count separately, and
 * compacts the array either at once on Insert or later through a delayed task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System.Windows;
using static BradeZo.Modules.Algorithm.GeometryHelper;

namespace BradeZo.Model.Navigation
{
    public static partial class RouteHelper
    {
        public partial class TempletePathRatioCache : IDisposable
        {
            /// <summary>
            /// Raises the stored ratio for the path and stations of pathDir by increasement, or
            /// creates an entry if GetRatio finds none. With the default of 2, the first call
            /// stores 2 and the next raises it to 4.
            /// </summary>
            public void IncreaseRatio(IAgv agv, IPathDir pathDir, int increasement = 2)
            {
                if (pathDir == null) return;
                // The lifted ! yields null when agv is null, and ?? turns that into false, so a
                // null agv does not stop the update. Only a non-null agv whose
                // RenavigationIncreaseRatio is false returns here.
                if (!agv?.RenavigationIncreaseRatio ?? false) return;
                TempletePathRatio pathRatio = GetRatio(pathDir);
                if (pathRatio != null)
                {
                    pathRatio.CurRatio += increasement;
                }
                else
                {
                    // The new entry copies Path, InStation and OutStation from pathDir and starts
                    // at increasement rather than adding to zero.
                    TempletePathRatio ti = new TempletePathRatio();
                    ti.Path = pathDir.Path;
                    ti.InStation = pathDir.InStation;
                    ti.OutStation = pathDir.OutStation;
                    ti.CurRatio = increasement;
                    Ratios.Add(ti);
                }
            }

            public void Dispose()
            {
                Ratios.Clear();
            }
        }

        /// <summary>
        /// Caches a nullable ratio per combination of AGV, pushing AGV, path, previous path, cargo
        /// flag and src. All access goes through _lock because Records is a plain Dictionary.
        /// </summary>
        public class DJRatiosCache : IDisposable
        {
            /// <summary>
            /// The tuple compares each component with its default equality, so the IAgv and IPath
            /// parts match by whatever Equals those objects provide.
            /// </summary>
            public Dictionary<(IAgv agv, IAgv pushAgv, IPath path, IPath prevPath, bool haveCargo, int src), double?> Records { get; set; } = new Dictionary<(IAgv agv, IAgv pushAgv, IPath path,IPath prevPath,bool HaveCargo,int src), double?>();

            private readonly object _lock = new object();


            /// <summary>
            /// Returns the stored ratio, or null on a miss; a ratio stored as null reads back the
            /// same as a missing key.
            /// </summary>
            public double? GetRecord(IAgv agv, IAgv pushAgv, IPath path, IPath prevPath, bool haveCargo, int src)
            {
                lock (_lock)
                {
                    if (Records.TryGetValue((agv, pushAgv, path,prevPath,haveCargo,src), out var record)) return record;
                }
                return null;
            }

            /// <summary>
            /// TryAdd ignores the call when the key already exists, so the first ratio recorded for
            /// a key stays until Dispose clears all records.
            /// </summary>
            public void Add(IAgv agv, IAgv pushAgv, IPath path, IPath prevPath, bool haveCargo, int src,double? ratio)
            {
                lock (_lock)
                {
                    Records.TryAdd((agv, pushAgv, path,prevPath,haveCargo,src), ratio);
                }
            }

            public void Dispose()
            {
                lock (_lock)
                {
                    Records.Clear();
                }
            }

        }

        /// <summary>
        /// Caches ratios keyed by AGV, the in and out stations of a path direction, the rotation
        /// flag and several angles. Only the stations of pathDir enter the key, so two directions
        /// with the same station pair share a record.
        /// </summary>
        public class RatiosCache : IDisposable
        {
            public Dictionary<(IAgv agv, IStation inStation,IStation outStation, bool needRotate, double? curAgvAngle, double? workAngle, double? rotateAngle, (double? curPalletAngle, double palletRotate)), double?> Records { get; set; } = new Dictionary<(IAgv agv, IStation inStation, IStation outStation, bool needRotate, double? curAgvAngle,double? workAngle,double? rotateAngle, (double?,double) curPalletAngle), double?>();

            private readonly object _lock = new object();


            /// <summary>
            /// A null pathDir gives null for both stations, and all such calls share one key per
            /// set of angles. Angles match exactly, so 90.0 and 90.0000001 are separate entries.
            /// </summary>
            public double? GetRecord(IAgv agv, IPathDir pathDir, double? curAgvAngle, double? workAngle, double? rotateAngle, bool needRotate, double? curPalletAngle, double palletRotate)
            {
                lock (_lock)
                {
                    if (Records.TryGetValue((agv, pathDir?.InStation, pathDir?.OutStation, needRotate, curAgvAngle, workAngle, rotateAngle, (curPalletAngle, palletRotate)), out var record)) return record;
                }
                return null;
            }

            /// <summary>
            /// Builds the same key as GetRecord; both must list the components in the same order,
            /// or lookups will miss what Add stored.
            /// </summary>
            public void Add(IAgv agv, IPathDir pathDir, double? curAgvAngle, double? workAngle, double? rotateAngle, bool needRotate, double? curPalletAngle, double palletRotate, double? ratio)
            {
                lock (_lock)
                {
                    Records.TryAdd((agv, pathDir?.InStation, pathDir?.OutStation, needRotate, curAgvAngle, workAngle, rotateAngle, (curPalletAngle, palletRotate)), ratio);
                }
            }

            public void Dispose()
            {
                lock (_lock)
                {
                    Records.Clear();
                }
            }

        }

        /// <summary>
        /// Caches the grid cells, as (int, int) pairs, found for a rectangle at a position with a
        /// given size, heading, work heading and sensor offsets. The key compares double values
        /// exactly, so only identical geometry hits.
        /// </summary>
        public class AreaLockCache : IDisposable
        {
            public Dictionary<(Point Position, double Width, double Height, double Radian, double WorkRadian, double SensorOffsetH, double SensorOffsetV), List<(int, int)>> Records { get; set; } = new Dictionary<(Point Position, double Width, double Height, double Radian, double WorkRadian, double SensorOffsetH, double SensorOffsetV), List<(int, int)>>();
            int wptr = 0;

            private readonly object _lock = new object();

            /// <summary>
            /// Returns the cached list itself, so a caller that modifies it changes what later
            /// lookups see.
            /// </summary>
            public List<(int, int)> GetRecord(Point Position, double Width, double Height, double Radian, double WorkRadian, double SensorOffsetH, double SensorOffsetV)
            {
                lock (_lock)
                {
                    if (Records.TryGetValue((Position, Width, Height, Radian, WorkRadian, SensorOffsetH, SensorOffsetV), out var record)) return record;
                }
                return null;
            }

            /// <summary>
            /// The list is stored by reference; changing it afterwards also changes the cached
            /// entry.
            /// </summary>
            public void Add(Point Position, double Width, double Height, double Radian, double WorkRadian, double SensorOffsetH, double SensorOffsetV, List<(int, int)> areas)
            {
                lock (_lock)
                {
                    Records.TryAdd((Position, Width, Height, Radian, WorkRadian, SensorOffsetH, SensorOffsetV), areas);
                }
            }

            public void Dispose()
            {
                lock (_lock)
                {
                    Records.Clear();
                }
            }

        }

        /// <summary>
        /// Same cell-list caching as AreaLockCache, keyed by AGV, tangent and a point on the path.
        /// </summary>
        public class CargoAreaLockCache : IDisposable
        {
            public Dictionary<(IAgv agv, double tangent, Point posPath), List<(int, int)>> Records { get; set; } = new Dictionary<(IAgv agv, double tangent, Point posPath), List<(int, int)>>();
            int wptr = 0;

            private readonly object _lock = new object();

            public List<(int, int)> GetRecord(IAgv agv, double tangent, Point posPath)
            {
                lock (_lock)
                {
                    if (Records.TryGetValue((agv, tangent, posPath), out var record)) return record;
                }
                return null;
            }

            /// <summary>
            /// The first list stored for a key wins; later calls with the same key leave it
            /// unchanged.
            /// </summary>
            public void Add(IAgv agv, double tangent, Point posPath,List<(int, int)> areas)
            {
                lock (_lock)
                {
                    Records.TryAdd((agv, tangent, posPath), areas);
                }
            }

            public void Dispose()
            {
                lock (_lock)
                {
                    Records.Clear();
                }
            }

        }
        /// <summary>
        /// Caches cell lists for a rotation footprint, bundling the eleven inputs into the Info
        /// struct that serves as the dictionary key.
        /// </summary>
        public class RotateAreaLockCache : IDisposable 
        {
            public struct Info
            {
                public double PalletRadian { get; set; }
                public bool Rotate { get; set; }
                public Point Center{ get; set; }
                public double Width { get; set; }
                public double Height { get; set; }
                public double Radian { get; set; }
                public AngleRelation Relation { get; set; }
                public double RotateRadian { get; set; }
                public double RadianWork { get; set; }
                public double OffsetH { get; set; }
                public double OffsetV { get; set; }

                /// <summary>
                /// Combines all eleven fields into the hash through a value tuple. Equals is not
                /// overridden, so Dictionary falls back to ValueType.Equals, which compares the
                /// fields; keys that compare equal therefore also hash equal.
                /// </summary>
                public override int GetHashCode()
                {
                    return (Radian, Relation, RotateRadian, PalletRadian, Rotate, Center, Width, Height, RadianWork, OffsetH, OffsetV).GetHashCode();
                }

                public Info(double palletRadian, bool rotate, Point center, double width, double height, double radian, AngleRelation relation, double rotateRadian, double radianWork, double offsetH, double offsetV)
                {
                    PalletRadian = palletRadian;
                    Rotate = rotate;
                    Center = center;
                    Width = width;
                    Height = height;
                    Radian = radian;
                    Relation = relation;
                    RotateRadian = rotateRadian;
                    RadianWork = radianWork;
                    OffsetH = offsetH;
                    OffsetV = offsetV;
                }
            }
            public Dictionary<Info, List<(int, int)>> Records { get; set; } = new Dictionary<Info, List<(int, int)>>();

            private readonly object _lock = new object();

            /// <summary>
            /// The key is built outside the lock because Info is a local value; only the dictionary
            /// lookup needs _lock.
            /// </summary>
            public List<(int, int)> GetRecord(double palletRadian, bool rotate, Point center, double width, double height, double radian, AngleRelation relation, double rotateRadian, double radianWork, double offsetH, double offsetV)
            {
                Info info = new Info(palletRadian, rotate, center, width, height, radian, relation, rotateRadian, radianWork, offsetH, offsetV);
                lock (_lock)
                {
                    if (Records.TryGetValue(info, out var record)) return record;
                }
                return null;
            }

            public void Add(double palletRadian, bool rotate, Point center, double width, double height, double radian, AngleRelation relation, double rotateRadian, double radianWork, double offsetH, double offsetV, List<(int, int)> areas)
            {
                Info info = new Info(palletRadian, rotate, center, width, height, radian, relation, rotateRadian, radianWork, offsetH, offsetV);
                lock (_lock)
                {
                    Records.TryAdd(info, areas);
                }
            }

            public void Dispose()
            {
                lock (_lock)
                {
                    Records.Clear();
                }
            }

        }

        /// <summary>
        /// Caches cell sets for a route item, keyed by path, entry station, the station passed
        /// through, AGV type and integer angles. Records is a ConcurrentDictionary, so reads take
        /// no lock.
        /// </summary>
        public class RouteItemAreaLockCache : IDisposable
        {
            public struct Info : IEquatable<Info>
            {
                public IPath Path { get; set; }
                public IStation InStation { get; set; }
                public IStation ByStation { get; set; }
                public string AgvType { get; set; }
                public int AgvAngle { get; set; }
                public int RadianWork { get; set; }
                public int RotateAngle { get; set; }
                public int TargetAgvAngle { get; set; }

                /// <summary>
                /// IPath and IStation are interfaces, so == compares references: a key matches only
                /// the same path and station objects. AgvType is a string and compares by content.
                /// </summary>
                public bool Equals(Info info)
                {
                    return info.Path == Path && info.InStation == InStation && info.ByStation == ByStation && info.AgvType == AgvType && info.AgvAngle == AgvAngle && info.RotateAngle == RotateAngle && info.TargetAgvAngle == TargetAgvAngle && info.RadianWork == RadianWork;
                }

                public Info(IPath path, IStation inStation, IStation byStation, int agvAngle, int radianWork, int rotateAngle, int targetAgvAngle, string agvType)
                {
                    Path = path;
                    InStation = inStation;
                    AgvType = agvType;
                    RadianWork = radianWork;
                    AgvAngle = agvAngle;
                    ByStation = byStation;
                    RotateAngle = rotateAngle;
                    TargetAgvAngle = targetAgvAngle;
                }
            }
            public ConcurrentDictionary<Info, HashSet<(int, int)>> Records { get; set; } = new ConcurrentDictionary<Info, HashSet<(int, int)>>();

            private readonly object _lock = new object();

            /// <summary>
            /// A null return means no record. No lock is needed here because ConcurrentDictionary
            /// supports lookups that run alongside Add.
            /// </summary>
            public HashSet<(int, int)> GetRecord(IPath path, IStation inStation, IStation byStation, int agvAngle, int radianWork, int rotateAngle, int targetAgvAngle, string agvType)
            {
                Info info = new Info(path, inStation, byStation, agvAngle, radianWork, rotateAngle, targetAgvAngle, agvType);
                if (Records.TryGetValue(info, out var record)) return record;
                return null;
            }

            public void Add(IPath path, IStation inStation, IStation byStation, int agvAngle, int radianWork, int rotateAngle, int targetAgvAngle, string agvType, HashSet<(int, int)> value)
            {
                Info info = new Info(path, inStation, byStation, agvAngle, radianWork, rotateAngle, targetAgvAngle, agvType);
                lock (_lock)
                {
                    // The lock keeps the Count check and TryAdd together, so two Add calls at 9999
                    // entries cannot both pass the check. At 10000 entries, new keys are silently
                    // dropped until Dispose clears the dictionary.
                    if (Records.Count < 10000) Records.TryAdd(info, value);
                }
            }

            public void Dispose()
            {
                lock (_lock)
                {
                    Records.Clear();
                }
            }

        }
        /// <summary>
        /// Caches the outcome of an area-lock calculation for one path: a success flag, the base
        /// set of cells and the lock collections. The key is RouteItemAreaLockCache's without the
        /// by-station and the rotate and target angles.
        /// </summary>
        public class PathAreaLockCache : IDisposable
        {
            public struct Info : IEquatable<Info>
            {
                public IPath Path { get; set; }
                public IStation Instation { get; set; }
                public string AgvType { get; set; }
                public int AgvAngle { get; set; }
                public int RadianWork { get; set; }
                
                /// <summary>
                /// Path and Instation match by reference, AgvType by string content, and the two
                /// angles as integers.
                /// </summary>
                public bool Equals(Info info)
                {
                    return info.Path == Path && info.Instation == Instation && info.AgvType == AgvType && info.AgvAngle == AgvAngle && info.RadianWork == RadianWork;
                }

                public Info(IPath path, IStation inStation, int agvAngle, int radianWork, string agvType)
                {
                    Path = path;
                    Instation = inStation;
                    AgvType = agvType;
                    RadianWork = radianWork;
                    AgvAngle = agvAngle;
                }
            }
            public ConcurrentDictionary<Info, (bool success, HashSet<(int, int)> areaLockBase, List<IAreaLockCollection> areaLocks)> Records { get; set; } = new ConcurrentDictionary<Info, (bool success, HashSet<(int, int)> areaLockBase, List<IAreaLockCollection> areaLocks)>();

            private readonly object _lock = new object();

            /// <summary>
            /// The tuple is wrapped in a nullable, so a miss (null) is distinct from a stored
            /// result whose success is false.
            /// </summary>
            public (bool success, HashSet<(int, int)> areaLockBase, List<IAreaLockCollection> areaLocks)? GetRecord(IPath path, IStation inStation, int agvAngle, int radianWork, string agvType)
            {
                Info info = new Info(path, inStation, agvAngle, radianWork, agvType);
                if (Records.TryGetValue(info, out var record)) return record;

                return null;
            }

            /// <summary>
            /// Same 10000-entry cap as RouteItemAreaLockCache. The tuple is stored as given, so its
            /// set and list are shared with the caller.
            /// </summary>
            public void Add(IPath path, IStation inStation, int agvAngle, int radianWork, string agvType, (bool success, HashSet<(int, int)> areaLockBase, List<IAreaLockCollection> areaLocks) areas)
            {
                Info info = new Info(path, inStation, agvAngle, radianWork, agvType);
                lock (_lock)
                {
                    if (Records.Count < 10000) Records.TryAdd(info, areas);
                }
            }

            /// <summary>
            /// Overload for callers that hold the base cells as a list. It converts them with
            /// AreaLockHelper.SimpleAreasHash, then stores through the set-based Add, so the cap
            /// and the TryAdd rule still apply.
            /// </summary>
            public void Add(IPath path, IStation inStation, int agvAngle, int radianWork, string agvType, (bool success, List<(int, int)> areaLockBase, List<IAreaLockCollection> areaLocks) areas)
            {

                HashSet<(int, int)> areaLocks = AreaLockHelper.SimpleAreasHash(areas.areaLockBase);
                Add(path, inStation, agvAngle, radianWork, agvType, (areas.success, areaLocks, areas.areaLocks));
            }

            public void Dispose()
            {
                lock (_lock)
                {
                    Records.Clear();
                }
            }

        }

        /// <summary>
        /// Caches area-lock results for rotating in place at a station, keyed by station, start
        /// angle, rotation angle, AGV type and cargo flag.
        /// </summary>
        public class LongTimeRotateAreaLockCache : IDisposable
        {
            public struct Info : IEquatable<Info>
            {
                public IStation InStation { get; set; }
                public int StartAngle { get; set; }
                public int RotateAngle { get; set; }
                public string AgvType { get; set; }
                public bool HaveCargo { get; set; }

                /// <summary>
                /// StartAngle and RotateAngle are both in the key, so rotating 90 from 0 and
                /// rotating 90 from 180 are separate records.
                /// </summary>
                public bool Equals(Info info)
                {
                    return info.StartAngle == StartAngle && info.InStation == InStation  && info.AgvType == AgvType && info.HaveCargo == HaveCargo && info.RotateAngle == RotateAngle;
                }

                public Info(IStation station,int startAngle,int rotateAngle,string agvType,bool haveCargo)
                {
                    InStation = station;
                    StartAngle = startAngle;
                    AgvType = agvType;
                    RotateAngle = rotateAngle;
                    HaveCargo = haveCargo;
                }
            }


            public ConcurrentDictionary<Info, (bool success, HashSet<(int, int)> areaLockBase, List<IAreaLockCollection> areaLocks)> Records { get; set; } = new ConcurrentDictionary<Info, (bool success, HashSet<(int, int)> areaLockBase, List<IAreaLockCollection> areaLocks)>();

            private readonly object _lock = new object();

            public (bool success, HashSet<(int, int)> areaLockBase, List<IAreaLockCollection> areaLocks)? GetRecord(IStation station, int startAngle, int rotateAngle, string agvType, bool haveCargo)
            {
                Info info = new Info(station, startAngle, rotateAngle, agvType, haveCargo);
                if (Records.TryGetValue(info, out var record)) return record;
                return null;
            }

            public void Add(IStation station, int startAngle, int rotateAngle, string agvType, bool haveCargo, (bool success, HashSet<(int, int)> areaLockBase, List<IAreaLockCollection> areaLocks) areasInfo)
            {
                Info info = new Info(station, startAngle, rotateAngle, agvType, haveCargo);
                lock (_lock)
                {
                    if (Records.Count < 10000) Records.TryAdd(info, areasInfo);
                }
            }

            /// <summary>
            /// Converts the list of base cells to a set via AreaLockHelper.SimpleAreasHash and
            /// delegates, so both overloads share the cap.
            /// </summary>
            public void Add(IStation station, int startAngle, int rotateAngle, string agvType, bool haveCargo, (bool success, List<(int, int)> areaLockBase, List<IAreaLockCollection> areaLocks) areas)
            {
                HashSet<(int, int)> areaLocks = AreaLockHelper.SimpleAreasHash(areas.areaLockBase);
                Add(station, startAngle, rotateAngle, agvType, haveCargo,(areas.success, areaLocks,areas.areaLocks));
            }

            public void Dispose()
            {
                lock (_lock)
                {
                    Records.Clear();
                }
            }

        }

        public partial class SmartArray<T>:IEnumerable<T>, DalmeTo.ISerialize
        {
            public object Parent { get; set; }
            /// <summary>
            /// Raised with Add by Insert, with Remove by RemoveAt and RemoveRangeBy, and with Reset
            /// by Notify.
            /// </summary>
            public virtual event NotifyCollectionChangedEventHandler CollectionChanged;

            /// <summary>
            /// Backing array. Removals leave default slots (holes) until Arrangement copies the
            /// non-null items to the front, so raw slot numbers and item positions differ while
            /// holes exist.
            /// </summary>
            T[] origin = null;

            /// <summary>
            /// Runs the compaction requested by DelayArrangement, so removals return without
            /// rebuilding the array.
            /// </summary>
            DelayTask delayTask = new DelayTask(50, false);

            /// <summary>
            /// Monitor locks are reentrant, so methods holding _lock can call Arrangement and
            /// ChangeCapacity, which take it again.
            /// </summary>
            private readonly object _lock = new object();

            /// <summary>
            /// Default length of origin; Insert doubles it when fewer than two free slots remain.
            /// </summary>
            int capacity = 32;
            /// <summary>
            /// Number of non-null items; Count, RealCount and Rest are all derived from it.
            /// </summary>
            int _realCount = 0; 
            public SmartArray(object parent)
            {
                Parent = parent;
                origin = new T[capacity];
            }

            public SmartArray()
            {
                origin = new T[capacity];
            }

            public SmartArray(int _capacity)
            {
                capacity = _capacity;
                origin = new T[capacity];
            }

            /// <summary>
            /// Raises a Reset event only; nothing in the array changes.
            /// </summary>
            public void Notify()
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset, null));
            }

            /// <summary>
            /// Inserts item so it keeps its place relative to the items around raw slot idx.
            /// Example: with slots [A, null, B, C], Insert(3, X) sees one hole before slot 3,
            /// giving idx 2. Compaction yields [A, B, C], C shifts right, and the result is [A, B,
            /// X, C].
            /// </summary>
            public void Insert(int idx, T item)
            {

                lock (_lock)
                {
                    // Holes are closed first, so no item lies past slot Count. idx is a raw slot
                    // and moves down by the holes before it.
                    idx -= origin.Take(idx).Count(x => x == null);
                    Arrangement();
                    // Doubling when Rest is 1 or less leaves at least two free slots, so the shift
                    // below, which writes up to slot Count+1, stays inside the array. With
                    // capacity 32 and 31 items, Rest is 1 and the array grows to 64.
                    if (Rest <= 1) ChangeCapacity(capacity * 2); //扩容

                    // Starts at slot Count, which is empty after compaction, and moves each item
                    // one slot right down to idx, opening slot idx for the new item.
                    for (int i = Count; i >= idx; i--)
                    {
                        origin[i + 1] = origin[i];

                    }
                    origin[idx] = item;
                    _realCount++;
                    // Raised while _lock is still held, so handlers run inside the lock.
                    CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
                }
            }
            /// <summary>
            /// _idx is a raw slot read through the getter; an empty slot makes the call return
            /// without an event.
            /// </summary>
            public void RemoveAt(int _idx)
            {
                T item = this[_idx];
                if (item == null) return;

                lock (_lock)
                {
                        // Clears every slot holding an item equal to the one found, one
                        // Array.IndexOf pass at a time. All duplicates of it are removed, and
                        // _realCount drops once per copy. The loop ends when IndexOf returns -1.
                        while (true)
                        {
                            if (item == null)
                            {
                                break;
                            }

                            int idx = Array.IndexOf(origin, item);
                            if (idx != -1)
                            {
                                origin[idx] = default;
                                lock (_lock)
                                {
                                    _realCount--;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                }
                 // Leaves the holes for the delayed compaction; until it runs, the raw slot
                 // numbers of later items stay unchanged.
                 DelayArrangement();
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            }

            public bool Contains(T obj)
            {
                // Scans every slot, holes included.
                return origin.Contains(obj);
            }

            /// <summary>
            /// Rebuilds origin at the current capacity with the non-null items moved to the front
            /// in their existing order, then resets _realCount to their number. Example: [A, null,
            /// B] becomes [A, B, null] with a count of 2.
            /// </summary>
            public void Arrangement()
            {
                lock (_lock)
                {
                    T[] newArr=new T[capacity];
                    T[] values=origin.Where(x=>x!=null).ToArray();
                    Array.Copy(values, newArr, values.Length);
                    origin = newArr;
                    _realCount = values.Length;
                }
            }

            /// <summary>
            /// Hands compaction to delayTask instead of running it here.
            /// </summary>
            internal void DelayArrangement()
            {
                delayTask.Action(() => {
                    Arrangement();
                });
            }

            /// <summary>
            /// The setter only stores the number; origin keeps its length until Arrangement or
            /// ChangeCapacity allocates a new array.
            /// </summary>
            public int Capacity { get=>capacity;
                set=> capacity = value;
            }

            /// <summary>
            /// Counts items, not slots; while holes exist, the highest used slot can be past Count.
            /// </summary>
            public int Count { get=> _realCount; }

            public int RealCount { get=>_realCount;
            }

            /// <summary>
            /// Free slots: capacity minus live items, with holes counted as free.
            /// </summary>
            public int Rest { get => capacity - RealCount; }

            /// <summary>
            /// Copies all of origin into a new array of newCapacity. A newCapacity below
            /// origin.Length makes Array.Copy throw, and capacity is left as it was.
            /// </summary>
            public void ChangeCapacity(int newCapacity)
            {
                lock (_lock)
                {
                    T[] newArr = new T[newCapacity];
                    Array.Copy(origin, newArr, origin.Length);
                    origin = newArr;
                    capacity = newCapacity;
                }
            }

            /// <summary>
            /// Reads and writes use different positions: the getter returns raw slot idx, holes
            /// included, while the setter writes to the idx-th non-null item.
            /// </summary>
            public T this[int idx]
            {
                get
                {
                    return origin[idx];
                }
                // Counts occupied slots until it reaches the idx-th one and overwrites it; an idx
                // at or past the number of items changes nothing. Example: with slots [A, null,
                // B], setting index 1 replaces B in slot 2. No lock is taken and no event is
                // raised.
                set
                {
                    int realIdx = 0;
                    for (int i = 0; i < capacity; i++)
                    {
                        if (origin[i] != null)
                        {
                            if (realIdx == idx)
                            {
                                origin[i] = value;
                                return;
                            }
                            realIdx++;
                        }
                    }
                }
            }

            /// <summary>
            /// Copies the source first, so it is fully read before Clear runs. The items are then
            /// added one by one outside the lock, so other threads can see the collection partly
            /// filled.
            /// </summary>
            public void Replace(IEnumerable<T> list)
            {
                List<T> temp = list.ToList();
                lock (_lock)
                {
                    Clear();
                }
                foreach (var item in temp)
                {
                    Add(item);
                }
            }


            /// <summary>
            /// Returns the raw slot, matching the getter, or -1 when the item is absent.
            /// </summary>
            public int IndexOf(T item)
            {
                return Array.IndexOf(origin, item);
            }

            /// <summary>
            /// Runs the same query as WhereAnyUL, through the class's own enumerator.
            /// </summary>
            internal bool WhereAny(Func<T, bool> predicate)
            {
                return this.Where(predicate).Any();
            }

            internal bool WhereAnyUL(Func<T, bool> predicate)
            {
                return this.Where(predicate).Any();
            }

            internal List<T> WhereToList(Func<T, bool> predicate)
            {
                return this.Where(predicate).ToList();
            }

            internal T WhereFirstOrDefault(Func<T, bool> predicate)
            {
                return this.Where(predicate).FirstOrDefault();
            }

            internal List<TResult> SelectToList<TResult>(Func<T, TResult> predicate)
            {
                return this.Select(predicate).ToList();
            }

            internal List<TResult> SelectToListUL<TResult>(Func<T, TResult> predicate)
            {
                return this.Select(predicate).ToList();
            }


            /// <summary>
            /// Returns a new List, so changes to it do not touch the array.
            /// </summary>
            internal IList<T> ToListUL()
            {
                List<T> list= this.ToList();
                return list;
            }

            /// <summary>
            /// A null predicate returns at once with no event. Otherwise the predicate runs inside
            /// the lock on every non-null slot up to capacity.
            /// </summary>
            public void RemoveRangeBy(Func<T, bool> predicate)
            {
                if (predicate == null) return;
                List<T> list = new List<T>();
                lock (_lock)
                {
                    for (int i = 0; i < capacity; i++)
                    {
                        if (origin[i] != null)
                        {
                            if (predicate(origin[i]))
                            {
                                list.Add(origin[i]);
                                // The slot becomes a hole and the count drops; compaction is left
                                // to DelayArrangement below.
                                origin[i] = default;
                                _realCount--;
                            }
                        }
                    }
                }
                DelayArrangement();
                // The removed items go out as a list in one Remove event, which is raised even
                // when nothing matched.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, list));
            }

        }



    }
}
