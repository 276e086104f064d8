/*
 * Contract for a cargo's name, size and NotCalcAreaLock flag, serialized as protobuf tags 1 to 3.
 */
using ProtoBuf;

namespace DalmeTo
{
    [ProtoContract]
    public interface ICargoInfo
    {
        [ProtoMember(1)]
        public string Name { get; set; }
        [ProtoMember(2)]
        public CargoSize Size { get; set; }


        [ProtoMember(3)]
        public bool NotCalcAreaLock { get; set; }
    }
}
