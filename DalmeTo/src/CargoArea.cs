using System.Windows;

namespace DalmeTo
{
    /// <summary>
    /// 货物区域
    /// </summary>
    [ProtoBuf.ProtoContract()]
    public class CargoArea : ICargoArea, IContainer, IChild
    {
        /// <summary>
        /// Protobuf tags identify fields in stored data, so keep them unchanged. Bound and Position
        /// have no tag. Only their S-typed copies (tags 5 and 4) are serialized.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        /// <summary>
        /// 货物区域信息
        /// </summary>
        public CargoAreaInfo Info { set; get; }
        /// <summary>
        /// 货物区域拥有者
        /// </summary>
        public ICargoAreaOwner Owner { set; get; }
        /// <summary>
        /// 当前绝对边界
        /// </summary>
        public Rect Bound { get; set; }
        [ProtoBuf.ProtoMember(5)]
        public SRect BoundS { get; set; }
        /// <summary>
        /// 当前位置绝对坐标
        /// </summary>
        public Point Position { set; get; }
        [ProtoBuf.ProtoMember(4)]
        public SPoint PositionS { set; get; }
        [ProtoBuf.ProtoMember(2)]
        /// <summary>
        /// 当前区域的方向（角度制）,区域坐标系不会跟随方向旋转，即转换坐标系时使用的方向
        /// </summary>
        public double Radian { set; get; }
        /// <summary>
        /// 当前区域位置是否可以进行旋转(WorldRotate) 这个属性必须要是绝对准确的
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        public double ChangeRadian { get; set; }
        /// <summary>
        /// 父容器
        /// </summary>
        public IContainer ParentContainer { get; set; }
        /// <summary>
        /// 当前不同的货物方位时，会占用的货物方位数量
        /// </summary>
        public double Quanlity { set; get; }

        /// <summary>
        /// 货物区域子区域
        /// </summary>
        public SmartArray<IChild> Children { set; get; } = new SmartArray<IChild>();

        /// <summary>
        /// This explicit IContainer.Info has its own storage, separate from the CargoAreaInfo Info
        /// above. It is not serialized.
        /// </summary>
        IContainerInfo IContainer.Info { set; get; }
    }
}
