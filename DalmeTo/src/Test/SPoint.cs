using ProtoBuf;

namespace DalmeTo.Test;


/// <summary>
/// 结构化坐标
/// </summary>
[ProtoContract]
public class SPoint : IExtensible
{
    /// <summary>
    /// Preserves unrecognised fields of a point. Properties of this type have no initializer
    /// elsewhere, so an absent point field deserializes as null.
    /// </summary>
    IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Null until needed.
    /// </summary>
    private IExtension __pbn__extensionData;

    /// <summary>
    ///X 方向的坐标
    /// </summary>
    [ProtoMember(1)]
    public double X { get; set; } = 0;  
    /// <summary>
    ///Y 方向的坐标
    /// </summary>
    [ProtoMember(2)]
    public double Y { get; set; } = 0;
}
