using System;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using ProtoBuf;

namespace DalmeTo
{
    /// <summary>
    /// A point as it crosses JSON and protobuf (System.Windows.Point carries no tags).
    /// </summary>
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    public class SPoint
    {
        [ProtoMember(1), JsonProperty]
        public double X { get; set; }
        [ProtoMember(2), JsonProperty]
        public double Y { get; set; }
        public SPoint() { }
        public SPoint(Point point) { X = point.X; Y = point.Y; }
        public Point ToPoint() => new Point(X, Y);
    }

    /// <summary>
    /// A rectangle as it crosses protobuf (CargoArea.BoundS).
    /// </summary>
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    public class SRect
    {
        [ProtoMember(1), JsonProperty]
        public double X { get; set; }
        [ProtoMember(2), JsonProperty]
        public double Y { get; set; }
        [ProtoMember(3), JsonProperty]
        public double Width { get; set; }
        [ProtoMember(4), JsonProperty]
        public double Height { get; set; }
    }

    public class NewLetterEventArgs : EventArgs
    {
        public ILetter Letter { get; set; }
    }

    /// <summary>
    /// A parking station a vehicle is sent through to make way; it expires 10 s after CreateTime
    /// (AgvStruct.Process).
    /// </summary>
    public class BypassStationType
    {
        public IStation Station { get; set; }
        public string Mark => Station.Mark;
        public DateTime CreateTime { get; set; }
        public bool Used { get; set; }
        public BypassStationType(IStation station)
        {
            Station = station;
            CreateTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Marks, paths, vehicle and heading handed to a restriction's TestRoutingEvent.
    /// </summary>
    public class TestRoutingEventArgs : EventArgs
    {
        public string SourceMark { get; set; }
        public string DestMark { get; set; }
        public string PrevMark { get; set; }
        public string CurMark { get; set; }
        public string PrevPath { get; set; }
        public string CurPath { get; set; }
        public IAgv Agv { get; set; }
        public double AgvAngle { get; set; }
    }

    /// <summary>
    /// The whole cache route and the issued segment, both as JSON (AgvStruct.GenerateNewRoute).
    /// </summary>
    public class GenerateNewRouteEventArgs : EventArgs
    {
        public string CacheRoute { get; set; }
        public string CurRoute { get; set; }
        public GenerateNewRouteEventArgs(string cacheRoute, string curRoute)
        {
            CacheRoute = cacheRoute;
            CurRoute = curRoute;
        }
    }

    public delegate void SetCurRouteAsyncEventHandler(IRoute route);
    public delegate void SetCacheRouteAsyncEventHandler(IRoute route);

    /// <summary>
    /// A route item reserved on a path by a route that is planned but not yet driven.
    /// </summary>
    public interface IVirtualRouteWith
    {
        public IRouteItem RouteItem { get; set; }
    }

    internal static class StringExtensions
    {
        /// <summary>
        /// The text itself, or "" for null, so it can be formatted without a check.
        /// </summary>
        public static string ToSafeString(this string str) => str ?? "";
    }

    internal static class AngleExtensions
    {
        /// <summary>
        /// GeometryHelper.AngleStd as an extension (GeometryHelper's own is called by simple name
        /// through "using static", which does not bring extension methods in).
        /// </summary>
        public static double AngleStd(this double angle) => GeometryHelper.AngleStd(angle);
    }

    internal static class ListExt
    {
        /// <summary>
        /// Inserts item keeping an ascending list ascending.
        /// </summary>
        public static void AddSorted(this List<long> list, long item)
        {
            int idx = list.BinarySearch(item);
            list.Insert(idx < 0 ? ~idx : idx, item);
        }
    }
}

namespace CommonStruct
{
    using DalmeTo;

    /// <summary>
    /// The segments of a search node: (from, to) station indexes, the path direction and the
    /// decision taken on it.
    /// </summary>
    public class PathInfo : List<((int, int) idx, IPathDir dir, IDecision decision)>
    {
        public PathInfo Clone()
        {
            var info = new PathInfo();
            info.AddRange(this);
            return info;
        }

        /// <summary>
        /// Packs a lookup key: idx in the upper 32 bits, angle in bits 16 to 31, pallet angle in
        /// bits 0 to 15.
        /// </summary>
        public static long GetValue(int idx, int angle, int pangle)
        {
            long val = (long)idx << 32;
            val |= (long)(ushort)angle << 16;
            val |= (ushort)pangle;
            return val;
        }
    }
}
