using System;
using System.Collections.Generic;
using CommonStruct;

namespace DalmeTo
{
    /// <summary>
    /// One node of a route search: the stations walked so far and the decisions taken (ViViItem).
    /// </summary>
    public interface IViViItem : IDisposable
    {
        IViViCollection Parent { get; set; }
        IViViItem CloneParent { get; set; }
        List<int> Routes { get; set; }
        PathInfo PathInfos { get; set; }
        long Distance { get; set; }
        int RatioDistanceTemp { get; set; }
        double RatiosAverage { get; set; }
        double RealDistanceTemp { get; set; }
        int RotateCount { get; set; }
        bool NeedRemove { get; set; }
        bool StopBirth { get; set; }
        int Depth { get; set; }
        int Index { get; set; }
        /// <summary>
        /// LastIndex has no setter, unlike LastIndexCache, so callers can assign only the cached
        /// value.
        /// </summary>
        int LastIndex { get; }
        int LastIndexCache { get; set; }
        double LastAgvAngle { get; set; }
        double LastPalletAngle { get; set; }
        /// <summary>
        /// The two Simple angles have no setters; only LastAgvAngle and LastPalletAngle can be
        /// assigned.
        /// </summary>
        int LastAgvAngleSimple { get; }
        int LastPalletAngleSimple { get; }
        long LastHopeDistance { get; set; }
        /// <summary>
        /// HopeDistance has no setter; only LastHopeDistance can be assigned.
        /// </summary>
        long HopeDistance { get; }
        List<long> InfoCache1 { get; set; }
        /// <summary>
        /// The result is nullable, so callers must handle null as well as a number.
        /// </summary>
        double? DistanceToStation(IStation station);
        IViViItem Clone();
        /// <summary>
        /// ratioAverage is always assigned through the out parameter; endStation defaults to null
        /// and force to false.
        /// </summary>
        double GetRatioDistance(out double ratioAverage, IStation endStation = null, bool force = false);
        double GetAllPathDistance();
        bool RoutesAdd(IViViCollection collection, IRunTimeInfoCollection runtimes, IAgv agv, int idx);
        bool Calc(IViViCollection collection, IRunTimeInfoCollection runtimes, IPathDir pathDir, IDecision decision, int last, int idx);
    }

    /// <summary>
    /// The nodes and counters of one route search (ViViCollection).
    /// </summary>
    public interface IViViCollection : IDisposable
    {
        IAgv Agv { get; set; }
        /// <summary>
        /// ViVis is a settable list, so it can also be changed without going through Add or Remove.
        /// </summary>
        List<IViViItem> ViVis { get; set; }
        INavigateCache Cache { get; set; }
        int DestNode { get; set; }
        IStation DestSta { get; set; }
        string SrcMark { get; set; }
        string DestMark { get; set; }
        int GenerateNumber { get; set; }
        int CalcRatioDistCount { get; set; }
        int RemoveViVisCount { get; set; }
        int CalcAreaLockCount { get; set; }
        int CalcCargoAreaLockCount { get; set; }
        int CurrentDepth { get; set; }
        double CostTime { get; set; }
        DateTime RecordTime { get; set; }
        double MaxNavigateTime { get; set; }
        int MinResultSum { get; set; }
        bool Cancel { get; set; }
        List<IPocketLines> SrcBelongPockets { get; set; }
        List<IPocketLines> DestBelongPockets { get; set; }
        void Add(IViViItem item);
        void Remove(IViViItem item);
        void ClearAll();
    }
}
