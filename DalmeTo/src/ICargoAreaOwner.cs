/*
 * Exposes an owner's cargo areas as one collection serialized under protobuf tag 1.
 */
using ProtoBuf;

namespace DalmeTo
{
    [ProtoContract]
    public interface ICargoAreaOwner
    {
        [ProtoMember(1)]
        public SmartArray<CargoArea> CargoAreas { get; set; }

         
    }
}
