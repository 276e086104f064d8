/*
 * Declares the navigation contracts. IMapAnalysisInfo indexes stations and distances and keeps
 * per-agv ignore and known-distance records. IPathDir is a directed view of an IPath with in and
 * out stations and angles. IResourcePoint pairs Request, Release, Prepare and Pooling with
 * settable delegates of matching shape. IViViCollection holds IViViItem entries that point back
 * through Parent. The rest covers device capability flags, movement modules driven by Decision
 * delegates, linked IStatus objects, INetwork with its item lists, and the shared enums.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Items
{
    public interface IMapAnalysisInfo : IDisposable
    {
        RouteHelper.SmartArray<INavigationIgnore> NavigationIgnores { get; set; }
        RouteHelper.SmartArray<INavigationKnownDistance> KnownDistance { get; set; }
        /// <summary>
        /// ConvStationMap maps IStation to IConvStation while ConvStations lists them; the
        /// interface does not require the two to stay in step.
        /// </summary>
        Dictionary<IStation, IConvStation> ConvStationMap { get; set; }
        List<IConvStation> ConvStations { get; set; }
        /// <summary>
        /// The result is keyed by int. GetNearPointDistance below has the same Dictionary&lt;int,
        /// int&gt; shape, so its values are ints, unlike the doubles the indexers and
        /// GetKnownDistance return.
        /// </summary>
        Dictionary<int, int> GetRelationConvStation(int idx);
        /// <summary>
        /// force defaults to false, and a call through this interface without an argument passes
        /// false.
        /// </summary>
        void Simplify(bool force = false);
        /// <summary>
        /// Takes only start and end indices and a distance, while INavigationKnownDistance records
        /// also carry an Agv and object marks.
        /// </summary>
        void KnownDistanceAdd(int startIdx, int endIdx, double distance);
        /// <summary>
        /// Both indices are nullable int, so a caller can pass null for either end.
        /// </summary>
        double GetKnownDistance(int? _startIdx, int? _endIdx);
        void NavigationIgnoresAdd(IAgv agv, int startIdx, int endIdx);
        /// <summary>
        /// Two overloads find a record by agv and either object marks or int indices.
        /// </summary>
        INavigationIgnore NavigationIgnoresExist(IAgv agv, object startMark, object endMark);
        INavigationIgnore NavigationIgnoresExist(IAgv agv, int startIdx, int endIdx);
        void Init();
        int Count { get; }
        /// <summary>
        /// Three indexers: one int gives an IStation, two ints give a double, and two Station
        /// objects give a double. The last takes the concrete Station class, not IStation.
        /// </summary>
        IStation this[int idx] { get; }
        double this[int idx1, int idx2] { get; }
        double this[Station station1, Station station2] { get; }
        Dictionary<int, int> GetNearPointDistance(int idx);
    }

    public interface IMoveableDev
    {
        /// <summary>
        /// Boolean capability switches plus MaxTurnAngle as a double, with no unit set for the
        /// angle.
        /// </summary>
        bool SupportRotate { get; set; }
        bool SupportOffset { get; set; }
        bool OneDirectionDev { get; set; }
        bool SupportSwing { get; set; }
        double MaxTurnAngle { get; set; }
        bool AnyAngleRotate { get; set; }
        bool AnyDirectionOffset { get; set; }
    }

    public interface IMovementModule
    {
        string Name { get; set; }
        int SpecialCode { get; set; }
        /// <summary>
        /// Match takes a Decision and returns bool, while Calc takes a Decision and returns
        /// nothing. Both are settable delegates, so a module's logic is supplied by assignment, and
        /// invoking one that is still null throws NullReferenceException.
        /// </summary>
        Func<Decision, bool> Match { get; set; }
        Action<Decision> Calc { get; set; }
        /// <summary>
        /// No range is fixed here for Priority, Ratio or RatioAdded.
        /// </summary>
        int Priority { get; set; }     
        ActionMode Mode { get; set; }
        double Ratio { get; set; }
        double RatioAdded { get; set; }
    }

    public interface INavigationIgnore
    {
        /// <summary>
        /// INavigationIgnore and INavigationKnownDistance share Agv, StartMark and EndMark. The
        /// marks are typed object, so whether two records match depends on the objects callers
        /// store there.
        /// </summary>
        IAgv Agv { get; set; }
        DateTime RecordTime { get; set; }
        object StartMark { get; set; }
        object EndMark { get; set; }
    }

    public interface INavigationKnownDistance
    {
        IAgv Agv { get; set; }
        double Distance { get; set; }
        object StartMark { get; set; }
        object EndMark { get; set; }
    }

    public interface INetwork : DalmeTo.ISerialize
    {
        int ID { get; set; }
        Guid GUID { get; set; }
        /// <summary>
        /// Items is a SmartArray and ItemsInner a SafeListObserverable, both of IItem; AddItem and
        /// RemoveItem are the named entry points for changes.
        /// </summary>
        RouteHelper.SmartArray<IItem> Items { get; set; }
        RouteHelper.SmartArray<IAgv> Agvs { get; set; }
        List<IPath> IPathList { get; set; }
        SafeListObserverable<IItem> ItemsInner { get; set; }
        string WareHouseFloorNumber { get; set; }
        void AddItem(IItem item);
        void RemoveItem(IItem item);
        void RefreshDepthDelay();
        void ForeachIPathInvert(Func<IPath, bool> action);
        void RefreshDepth();
        /// <summary>
        /// SerializeNet and Serialize both return a JObject. Deserialize takes an object argument
        /// beside the JObject, the same shape Restriction.Deserialize has; Restriction's CopyTo
        /// passes null for that first argument.
        /// </summary>
        JObject SerializeNet();
        JObject Serialize();
        void Deserialize(object obj, JObject jobj);
        void DeleteItems();
    }

    public interface IPathDir
    {
        InFromEnum InFrom { get; set; }
        /// <summary>
        /// Invert and Clone both return an IPathDir. InStation, OutStation, InAngle and OutAngle
        /// have no setter here.
        /// </summary>
        IPathDir Invert();
        IPath Path { get; set; }
        IStation InStation { get; }
        IStation OutStation { get; }
        double InAngle { get; }
        double OutAngle { get; }
        double Ratio { get; set; }
        IAgv CollisionByWaittingAgv { get; set; }
        void Init();
        IPathDir Clone();
    }

    public interface IResourcePoint : IDisposable
    {
        object Parent { get; set; }
        int MaxCapacity { get; set; }
        /// <summary>
        /// MaxCapacity is settable, while Capacity and RequestCount are read-only.
        /// </summary>
        int Capacity { get; }
        int RequestCount { get; }
        /// <summary>
        /// Request, Release, Prepare and Pooling each take a user and a para object and return
        /// bool. They match the four settable Func properties below, whose first argument is the
        /// point itself. Check takes only the user and has no matching delegate.
        /// </summary>
        bool Request(IResourceUser user, object para);
        bool Release(IResourceUser user, object para);
        bool Prepare(IResourceUser user, object para);
        bool Check(IResourceUser user);
        bool Pooling(IResourceUser user, object para);
        SafeList<IResourceUser> Users { get; set; }
        Func<IResourcePoint, IResourceUser, object, bool> RequestFunc { get; set; }
        Func<IResourcePoint, IResourceUser, object, bool> ReleaseFunc { get; set; }
        Func<IResourcePoint, IResourceUser, object, bool> PrepareFunc { get; set; }
        Func<IResourcePoint, IResourceUser, object, bool> PoolingFunc { get; set; }
    }

    public interface IResourceUser
    {
        object AdditionTag { get; set; }
    }

    public interface IStatus
    {
        string Name { get; set; }
        /// <summary>
        /// Parent is itself an IStatus, so statuses can be linked into a chain or tree.
        /// </summary>
        IStatus Parent { get; set; }
        IAgv Agv { get; set; }
        bool IsMaster { get; set; }
        bool Active { get; set; }
        MasterStatusEnum Enum { get; set; }
        StatusCollection Collection { get; set; }
    }

    public interface IViViCollection : IDisposable
    {
        IAgv Agv { get; set; }
        /// <summary>
        /// Add, Remove and ClearAll are the collection's write methods beside the settable ViVis
        /// list. Each IViViItem's Parent refers back to an IViViCollection.
        /// </summary>
        List<IViViItem> ViVis { get; set; }
        bool FirstNavigate { get; set; }
        int GenerateNumber { get; set; }
        int CalcRatioDistCount { get; set; }
        int RemoveViVisCount { get; set; }
        /// <summary>
        /// Each entry is a value tuple of an int and a double.
        /// </summary>
        List<(int, double)> EveryDepthViVisCount { get; set; }
        int CalcAreaLockCount { get; set; }
        int CalcCargoAreaLockCount { get; set; }
        double CostTime { get; set; }
        string SrcMark { get; set; }
        string DestMark { get; set; }
        IStation DestSta { get; set; }
        Agv.INavigateCache Cache { get; set; }
        bool Cancel { get; set; }
        int DestNode { get; set; }
        int CurrentDepth { get; set; }
        int MinResultSum { get; set; }
        double MaxNavigateTime { get; set; }
        DateTime RecordTime { get; set; }
        /// <summary>
        /// Typed object, the kind of value a C# lock statement accepts.
        /// </summary>
        object Lock { get; set; }
        List<IPocketLines> SrcBelongPockets { get; set; }
        List<IPocketLines> DestBelongPockets { get; set; }
        void Add(IViViItem item);
        void Remove(IViViItem item);
        void ClearAll();
    }

    public interface IViViItem : IDisposable
    {
        IViViCollection Parent { get; set; }
        List<int> Routes { get; set; }
        /// <summary>
        /// Distance and HopeDistance are long, RatioDistanceTemp is int and RealDistanceTemp is
        /// double, so values moved between them need explicit casts where they narrow.
        /// </summary>
        long Distance { get; set; }
        double LastAgvAngle { get; set; }
        int LastIndex { get; }
        long HopeDistance { get; }
        /// <summary>
        /// RoutesAdd and Calc both receive the owning collection and an IRunTimeInfoCollection.
        /// Calc also takes an IPathDir, a Decision and two ints named last and idx.
        /// </summary>
        bool RoutesAdd(IViViCollection collection, IRunTimeInfoCollection runtimes, IAgv agv, int idx);
        double? DistanceToStation(IStation station);
        IViViItem Clone();
        int RatioDistanceTemp { get; set; }
        double RatiosAverage { get; set; }
        double RealDistanceTemp { get; set; }
        IViViItem GetCloneParent(IViViItem current, int matchIdx);
        double GetRatiosAverage();
        /// <summary>
        /// ratioAverage is an out parameter the callee must assign; endStation defaults to null and
        /// force to false.
        /// </summary>
        double GetRatioDistance(out double ratioAverage, IStation endStation = null, bool force = false);
        double GetAllPathDistance();
        int RotateCount { get; set; }
        bool NeedRemove { get; set; }
        int LastAgvAngleSimple { get; }
        int LastPalletAngleSimple { get; }
        double LastPalletAngle { get; set; }
        int Depth { get; set; }
        int LastIndexCache { get; set; }
        bool StopBirth { get; set; }
        int Index { get; set; }
        ViViItem.PathInfo PathInfos { get; set; }
        List<long> InfoCache1 { get; set; }
        long ManhattanDist { get; }
        long LastHopeDistance { get; set; }
        long ManhDistTrend();
        bool Calc(IViViCollection collection, IRunTimeInfoCollection runtimes, IPathDir pathDir, Decision decision, int last, int idx);
        double GetDistance();
        IViViItem CloneParent { get; set; }
    }

    public enum InFromEnum
    {
        /// <summary>
        /// A is declared equal to Start, so both have value 0 and compare equal.
        /// </summary>
        Start,
        End,
        A = Start
    }
    public enum MasterStatusEnum
    {
        /// <summary>
        /// Unknown is first, so it has value 0 and is what an unset MasterStatusEnum field holds.
        /// </summary>
        Unknown,
        Idle,
        Error,
        Moving,
        Action
    }
    public enum OwnerTypeEnum
    {
        Agv,
        Station,
        StorageUnit,
        CargoArea
    }
}
