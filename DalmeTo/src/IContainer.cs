/*
 * Models a parent and child tree: each IChild refers to its parent container, and an IContainer is
 * itself a child that also holds an info object and a children collection. Quanlity is read-only
 * and carries no protobuf tag.
 */
using ProtoBuf;

namespace DalmeTo
{
    [ProtoContract]
    public interface IChild
    {
        [ProtoMember(1)]
        public IContainer ParentContainer { get; set; }
        //计算解析中用到的获取 数量（stacker 库位数， pallet 所在的库位（0,1），
        //path AGV多可以压挡1个）
        public double Quanlity { get; }
    }


    [ProtoContract]
    public interface IContainer: IChild
    {
        [ProtoMember(1)]
        public IContainerInfo Info { get; set; }
        [ProtoMember(2)]
        public IContainer ParentContainer { get; set; }
        [ProtoMember(3)]
        public SmartArray<IChild> Children { get; set; }

        
    }
}
