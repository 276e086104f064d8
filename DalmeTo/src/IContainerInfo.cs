/*
 * Names a container and gives its size, serialized under protobuf tags 1 and 2.
 */
using ProtoBuf;

namespace DalmeTo
{
    [ProtoContract]
    public interface IContainerInfo
    {
        [ProtoMember(1)]
        public string Name { get; set; }
        [ProtoMember(2)]
        public CargoSize Size { get; set; }

    }
}
