using System.Windows;
using ProtoBuf;

namespace DalmeTo
{
    /// <summary>
    /// 货物区域
    /// </summary>
    public interface ICargoArea : IContainer, IChild
    {
        /// <summary>
        /// 货物区域信息
        /// </summary>
        CargoAreaInfo Info { get; set; }

        /// <summary>
        /// 归属
        /// </summary>
        ICargoAreaOwner Owner { get; set; }

        /// <summary>
        /// 区域本身的Bound，用于快速定位
        /// </summary>
        Rect Bound { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        Point Position { get; set; }
        /// <summary>
        /// 偏角
        /// </summary>
        double Radian { get; set; }

        /// <summary>
        /// No comment; holds an angle change alongside Radian.
        /// </summary>
        double ChangeRadian { get; set; }

        /// <summary>
        /// The only protobuf member shown here; the other members are not serialized through this
        /// interface.
        /// </summary>
        [ProtoMember(3)]
        SmartArray<IChild> Children { get; set; }
    }
}
