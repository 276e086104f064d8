/*
 * The three dimensions of a cargo (width, length and height), serialized as protobuf tags 1, 2 and
 * 3.
 */
using ProtoBuf;

namespace DalmeTo
{
    [ProtoContract]
    public interface ICargoSize
    {
        [ProtoMember(1)]
        public double Width { get; set; }
        [ProtoMember(2)]
        public double Length { get; set; }
        [ProtoMember(3)]
        public double Height { get; set; }
    }
}
