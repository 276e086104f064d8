/*
 * Holds a cargo's width, length and height as a protobuf-net message with tags 1 to 3; zero values
 * match the defaults and are left off the wire.
 */
using ProtoBuf;

namespace DalmeTo.Test;

/// <summary>
/// 货物尺寸定义
/// </summary>
[ProtoContract]
public class CargoSize : IExtensible
{
    /// <summary>
    /// Returns the lazily created store for fields with unknown tags read during deserialization,
    /// so they are written back out on the next serialize.
    /// </summary>
    IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    private IExtension __pbn__extensionData;

    /// <summary>
    ///货物宽度
    /// </summary>
    [ProtoMember(1)]
    public double Width { get; set; } = 0;  
    /// <summary>
    ///货物长度
    /// </summary>
    [ProtoMember(2)]
    public double Length { get; set; } = 0;  
    /// <summary>
    ///货物高度
    /// </summary>
    [ProtoMember(3)]
    public double Height { get; set; } = 0;
}
