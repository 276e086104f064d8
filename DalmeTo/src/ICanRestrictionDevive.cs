/*
 * Describes a device with an identifier and restrictions; only IDStr is tagged for protobuf.
 */
using ProtoBuf;

namespace DalmeTo
{
    /// <summary>
    /// 可拥有限制装置
    /// </summary>
    [ProtoContract]
    public interface ICanRestrictionDevive
    {
        System.Guid ID { get; set; }
        [ProtoMember(1)]
        string IDStr { get; set; }
        SmartArray<IRestriction> Restrictions { get; set; }
    }
}
