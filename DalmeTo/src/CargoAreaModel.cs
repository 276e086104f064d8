/*
 * Plain data types for the cargo model. The Info and size records are written by both protobuf-net
 * and Json.NET. Container and Cargo are in-memory nodes that form a tree through IChild and
 * ParentContainer. The info classes opt in member by member, so only members marked with a
 * ProtoMember tag and JsonProperty are stored. Point members and cache members carry no
 * attributes, so they exist at runtime only and come back at their default values after
 * deserialization.
 */
using System.Windows;
using Newtonsoft.Json;

namespace DalmeTo
{
    /// <summary>
    /// 货物区域信息
    /// </summary>
    [ProtoBuf.ProtoContract()]
    [JsonObject(MemberSerialization.OptIn)]
    public class CargoAreaInfo : ICargoAreaInfo
    {
        /// <summary>
        /// 区域名称
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        [JsonProperty]
        public string Name { get; set; }
        /// <summary>
        /// 区域大小
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        [JsonProperty]
        public CargoSize Size { get; set; }
        /// <summary>
        /// 区域基于原点坐标系方向
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        [JsonProperty]
        public double Angle { set; get; }
        /// <summary>
        /// 基于占用物体基点的坐标系方向
        /// </summary>
        [ProtoBuf.ProtoMember(4)]
        [JsonProperty]
        public double SelfAngle { set; get; }
        /// <summary>
        /// 商品区域在基于原点坐标系中的坐标
        /// </summary>
        public Point OwnerDot { set; get; }
        /// <summary>
        /// Carries no serializer attributes, so it is dropped when written; PositionCacheS below is
        /// the member that both serializers persist.
        /// </summary>
        public Point PositionCache { set; get; }
        /// <summary>
        /// 基于原点坐标的位置坐标
        /// </summary>
        [ProtoBuf.ProtoMember(5)]
        [JsonProperty]
        public SPoint OwnerDotS { get; set; }
        [ProtoBuf.ProtoMember(6)]
        [JsonProperty]
        public SPoint PositionCacheS { get; set; }
        /// <summary>
        /// 当前区域距离区域所有者的距离
        /// </summary>
        [ProtoBuf.ProtoMember(7)]
        [JsonProperty]
        public double Distance { set; get; }
        /// <summary>
        /// This cache and AngleCache below are never serialized, so a freshly deserialized info
        /// holds zero in both.
        /// </summary>
        public double DistanceCache { get; set; }
        public double AngleCache { set; get; }
        [ProtoBuf.ProtoMember(8)]
        [JsonProperty]
        public bool UseRealSize { set; get; }
    }

    /// <summary>
    /// Only Name and Size persist. The tags restart at 1 because protobuf-net numbers fields per
    /// contract type.
    /// </summary>
    [ProtoBuf.ProtoContract()]
    [JsonObject(MemberSerialization.OptIn)]
    public class ContainerInfo : IContainerInfo
    {
        [ProtoBuf.ProtoMember(1)]
        [JsonProperty]
        public string Name { get; set; }
        [ProtoBuf.ProtoMember(2)]
        [JsonProperty]
        public CargoSize Size { get; set; }
    }

    /// <summary>
    /// Carries no serializer attributes. Children has no initializer and stays null until assigned,
    /// which CargoHelper.GetAllChildren tolerates by stopping at that node.
    /// </summary>
    public class Container : IContainer, IChild
    {
        public IContainerInfo Info { set; get; }
        /// <summary>
        /// 父容器
        /// </summary>
        public IContainer ParentContainer { get; set; }
        /// <summary>
        /// 子区域
        /// </summary>
        public SmartArray<IChild> Children { set; get; }
        public double Quanlity { get; set; }
    }


    /// <summary>
    /// CargoSize has no JsonObject attribute, so Json.NET writes every public member of the Size
    /// value it holds.
    /// </summary>
    [ProtoBuf.ProtoContract()]
    [JsonObject(MemberSerialization.OptIn)]
    public class CargoInfo : ICargoInfo
    {
        [ProtoBuf.ProtoMember(1)]
        [JsonProperty]
        public string Name { get; set; }
        [ProtoBuf.ProtoMember(2)]
        [JsonProperty]
        public CargoSize Size { get; set; }
        /// <summary>
        /// 不对其进行缓存
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        [JsonProperty]
        public bool NotCalcAreaLock { set; get; }
    }

    /// <summary>
    /// A leaf of the container tree; CargoHelper.GetAllChildren adds it to results but never
    /// descends into it.
    /// </summary>
    public class Cargo : ICargo, IChild
    {
        public ICargoInfo Info { set; get; }
        public double Quanlity { set; get; }
        public IContainer ParentContainer { get; set; }
    }

    /// <summary>
    /// 货物大小
    /// </summary>
    [ProtoBuf.ProtoContract()]
    public class CargoSize : ICargoSize
    {
        /// <summary>
        /// 货物宽度
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public double Width { get; set; }
        /// <summary>
        /// 货物长度
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        public double Length { get; set; }
        /// <summary>
        /// 货物高度
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        public double Height { get; set; }
    }
}
