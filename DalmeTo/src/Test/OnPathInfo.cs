/*
 * Links a station to one path by its ID string and a RelationTypeEnum value, as a protobuf message
 * that StationStruct collects under its PathInfosList field.
 */
using ProtoBuf;

namespace DalmeTo.Test;

/// <summary>
/// 站点在路线上的信息
/// </summary>
[ProtoContract]
public class OnPathInfo : IExtensible
{
    /// <summary>
    /// Keeps unknown fields met while deserializing, so data from a newer message survives a read
    /// and rewrite.
    /// </summary>
    IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    private IExtension __pbn__extensionData;

    /// <summary>
    ///在哪个路线上
    /// </summary>
    [ProtoMember(1)]
    [System.ComponentModel.DefaultValue("")]
    public string PathID { get; set; } = "";  
    /// <summary>
    ///站点在路线上还是终点或者规划点
    /// </summary>
    [ProtoMember(2)]
    public RelationTypeEnum RelationType { get; set; }
}
