/*
 * Describes why a vehicle is blocked: the assumed blocking case, the vehicle, route item, path,
 * station and pocket involved, and the area locks, rotation area locks, locks and control area
 * behind it. The Set and Add methods return an IBlockReason, so calls can be chained while a
 * reason is built.
 */
using System.Collections.Generic;
using System.Windows;
using ProtoBuf;

namespace DalmeTo
{
    [ProtoContract]
    public interface IBlockReason
    {
        /// <summary>
        /// Only the members tagged 1 to 9 belong to the protobuf contract. The tags must stay
        /// unchanged for stored or sent data to read back.
        /// </summary>
        [ProtoMember(1)]
        Suppose Suppose { get; set; }
        [ProtoMember(2)]
        List<Suppose> OtherSupposes { get; set; }
        [ProtoMember(3)]
        bool Ignore { get; set; }
        [ProtoMember(4)]
        IStation LastCanRouteStation { get; set; }
        [ProtoMember(5)]
        IAgv Agv { get; set; }
        [ProtoMember(6)]
        IRouteItem RouteItem { get; set; }
        [ProtoMember(7)]
        IPath Path { get; set; }
        [ProtoMember(8)]
        IStation Station { get; set; }
        [ProtoMember(9)]
        IPocketLines Pocket { get; set; }

        /// <summary>
        /// The lock lists, the control area and the methods carry no tag, so protobuf serialization
        /// leaves them out.
        /// </summary>
        List<IAreaLockCollection> AreaLocks { get; set; }
        List<IAreaLockCollection> RotateAreaLocks { get; set; }
        List<ISLock> SLocks { get; set; }
        IControlArea ControlArea { get; set; }
        List<IAgv> GetBlockAgvs(IAgv self);
        string ToShortString();
        string GetSupposeParameters();
        Newtonsoft.Json.Linq.JObject Serialize();
        IBlockReason Clone();

        bool Result();
        IBlockReason AddOtherSuppose(Suppose otherSuppose);
        IBlockReason SetControlArea(IControlArea controlArea);
        IBlockReason SetPocket(IPocketLines pocket);
        IBlockReason SetIgnore(bool ignore);
        IBlockReason SetLastCanRouteStation(IStation station);
        IBlockReason SetSuppose(Suppose suppose);
        IBlockReason SetSLocks(List<ISLock> slocks);
        IBlockReason SetAgv(IAgv agv);
        bool Same(IBlockReason other);
        IBlockReason SetRouteItem(IRouteItem routeItem);
        IBlockReason SetPath(IPath path);
        IBlockReason SetStation(IStation station);
        IBlockReason SetAreaLocks(List<IAreaLockCollection> areaLocks);
        IBlockReason SetRotateAreaLocks(List<IAreaLockCollection> areaLocks);
    }
}
