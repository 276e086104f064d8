/*
 * Links a station to a path with a relation type. Only PathID and RelationType carry protobuf
 * tags, so the Path reference, the stations, the angles and UIdx are not serialized.
 */
using ProtoBuf;


namespace DalmeTo
{
    [ProtoContract]
    public interface IOnPathInfo
    {
        public IPath Path { get; set; }

        //为了本身轨迹通用性,AGV以及Pallet上面抿路径点有记录他们通道。
        //防止相同相对角度的分支路径干扰导致 带载标记
        [ProtoMember(1)]
        public string PathID { get; set; }

        [ProtoMember(2)]
        public RelationTypeEnum RelationType { get; set; }

        public IStation InStation { get; }
        public IStation OutStation { get; }

        public double InAngle { get; }
        public double OutAngle { get; }

        public ulong UIdx { get; set; }
    }
}
