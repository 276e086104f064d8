/*
 * Describes a cargo area placed relative to an owner point, with a name, size, cargo and self
 * angles, a distance offset and a real-size collision flag. Point-typed OwnerDot and PositionCache
 * have serialized SPoint counterparts under protobuf tags 5 and 6.
 */
using ProtoBuf;
using System.Windows;

namespace DalmeTo
{
    [ProtoContract]
    public interface ICargoAreaInfo
    {
        [ProtoMember(1)]
        public string Name { get; set; }
        [ProtoMember(2)]
        public CargoSize Size { get; set; }

        //货物区域以 OwnerDot 为原点，Offset为便宜,Angle 为货物朝向， SelfAngle为自己的朝向， 所有的货物朝向 都是基于区域的朝向
        [ProtoMember(3)]
        public double Angle { get; set; }
        [ProtoMember(4)]
        public double SelfAngle { get; set; }

        /// <summary>
        /// 因为系统是以中心为原点，但是偏移不想用中心，而是真实的位置
        /// </summary>
        public Point OwnerDot { get; set; }
        /// <summary>
        /// The Point members carry no ProtoMember tag, so only their SPoint copies at tags 5 and 6
        /// survive a protobuf round trip.
        /// </summary>
        public Point PositionCache { get; set; }//由计算生成

        [ProtoMember(5)]
        public SPoint OwnerDotS { get; set; }
        [ProtoMember(6)] 
        public SPoint PositionCacheS { get; set; }

        /// <summary>
        /// 偏移
        /// </summary>
        [ProtoMember(7)]
        public double Distance { get; set; }

        //外部不得访问， 由计算生成
        public double DistanceCache { get; set; }
        /// <summary>
        /// AngleCache, like DistanceCache, is untagged, so neither is kept by protobuf
        /// serialization.
        /// </summary>
        public double AngleCache { get; set; }

        /// <summary>
        /// 是否使用真实尺寸， 碰撞时
        /// </summary>
        [ProtoMember(8)]
        public bool UseRealSize { get; set; }
    }

}
