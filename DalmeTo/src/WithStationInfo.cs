/*
 * Links a station to a relation type. Serializable string and integer copies are kept next to the
 * object and enum values, which themselves are not serialized.
 */
using Newtonsoft.Json;
using ProtoBuf;
using System.Linq;

namespace DalmeTo
{
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    public class WithStationInfo : IWithStationInfo
    {
        public IStation Station { set; get; }
        [ProtoMember(1)]
        [JsonProperty]
        public string StationStr { set; get; }
        /// <summary>
        /// 此属性不参与序列化
        /// </summary>
        public RelationTypeEnum RelationType { set; get; }
        [ProtoMember(2)]
        [JsonProperty]
        public int RelationTypeInt { set; get; }

        /// <summary>
        /// Written to JSON only, not to protobuf.
        /// </summary>
        [JsonProperty]
        public ulong UIdx { set; get; }
        public WithStationInfo()
        {

        }
        /// <summary>
        /// Does not fill StationStr or RelationTypeInt.
        /// </summary>
        public WithStationInfo(IStation station, RelationTypeEnum relationType)
        {
            Station = station;
            RelationType = relationType;
        }
    }
    public static class WithStationInfoHelper
    {
        /// <summary>
        /// Returns the station of the first info with the given relation type, or null for a null
        /// or empty array or when nothing matches.
        /// </summary>
        public static IStation GetEndPoint(this SmartArray<IWithStationInfo> infos, RelationTypeEnum relationType)
        {
            if (infos == null || infos.Count == 0)
                return null;
            return infos.Where(x => x.RelationType == relationType)?.FirstOrDefault()?.Station;
        }
    }
}
