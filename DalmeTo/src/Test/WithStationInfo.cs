/*
 * Records one station against a path as a station string and a relation type held as a plain int
 * rather than an enum; LinePath, BezierPath and ArcPath each keep a list of these.
 */
using ProtoBuf;

namespace DalmeTo.Test;


/// <summary>
/// 站点在路线上的信息
/// </summary>
[ProtoContract]
public class WithStationInfo : IExtensible
{
    IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    private IExtension __pbn__extensionData;

    /// <summary>
    ///站点与当前线在哪个与点的距离
    /// </summary>
    [ProtoMember(1)]
    [System.ComponentModel.DefaultValue("")]
    public string StationStr { get; set; } = "";  
    /// <summary>
    ///站点类型
    /// </summary>
    [ProtoMember(2)]
    public int RelationTypeInt { get; set; } = 0;
}
