/*
 * Describes a station for protobuf-net: its SPoint position, type name, enable and ack flags,
 * pallet angle, size and network, plus nested lists of OnPathInfo and Restriction messages. Cargo
 * areas and the AGVs on the station are carried as single strings, not as nested messages. Tags,
 * not declaration order, fix the wire layout, so Mark uses tag 10 though it is declared last. Tags
 * 500 to 503 hold the ID, network and size, the same tags the AGV and path messages use for those
 * values.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace DalmeTo.Test;

/// <summary>
/// Both lists are get-only and created with the object, so deserialization appends to them and an
/// instance that is reused must have them cleared first.
/// </summary>
[ProtoContract]
public class StationStruct : IExtensible
{
    IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    private IExtension __pbn__extensionData;

    /// <summary>
    ///站点ID，该ID需要唯一，且不能为今天程序已启动过的年、月、日、时、分、秒构成的类GUID格式，也即站点ID保证唯一性
    /// </summary>
    [ProtoMember(500)]
    [System.ComponentModel.DefaultValue("")]
    public string IDStr { get; set; } = "";   
    /// <summary>
    /// StaEnable starts false and, like the other false and zero defaults here, is left out of the
    /// serialized output while unchanged.
    /// </summary>
    [ProtoMember(11)]
    public bool StaEnable { get; set; } = false;  
    /// <summary>
    ///位置
    /// </summary>
    [ProtoMember(12)]
    public SPoint PositionS { get; set; }
    /// <summary>
    ///该站点是否为需要AGV进行确认的站点
    /// </summary>
    [ProtoMember(13)]
    public bool NeedAck { get; set; } = false;  
    /// <summary>
    ///该站点的类型标记有哪些
    /// </summary>
    [ProtoMember(14)]
    [System.ComponentModel.DefaultValue("")]
    public string StationTypeName { get; set; } = "";  
    /// <summary>
    ///获取起点所在路线有哪些，根据方向来决定是那个路径
    /// </summary>
    [ProtoMember(15, Name = "PathInfosList")]
    public List<OnPathInfo> PathInfosLists { get; } = new List<OnPathInfo>();  
    /// <summary>
    ///该站点的货物区域
    /// </summary>
    [ProtoMember(16)]
    [System.ComponentModel.DefaultValue("")]
    public string CargoAreasStr { get; set; } = "";  
    /// <summary>
    ///站点的方位角，仅针对托盘式辊筒站点中的托盘站点起效，单位为度。方向定义：0-正北；90-正东；180-正南；270-正西
    /// </summary>
    [ProtoMember(19)]
    public double CargoPalletAngle { get; set; } = 0;  
    /// <summary>
    ///站点包含的Agv
    /// </summary>
    [ProtoMember(17)]
    [System.ComponentModel.DefaultValue("")]
    public string AgvOnsStr { get; set; } = "";  
    /// <summary>
    ///站点被阻挡该站点的所有Ack点
    /// </summary>
    [ProtoMember(18, Name = "RestrictionsS")]
    public List<Restriction> RestrictionsSs { get; } = new List<Restriction>();  
    /// <summary>
    ///站点的宽度
    /// </summary>
    [ProtoMember(502)]
    public double Width { get; set; } = 0;  
    /// <summary>
    ///站点的高度
    /// </summary>
    [ProtoMember(503)]
    public double Height { get; set; } = 0; 
    /// <summary>
    ///站点的标记
    /// </summary>
    [ProtoMember(10)]
    [System.ComponentModel.DefaultValue("")]
    public string Mark { get; set; } = ""; 
    /// <summary>
    ///在那个网络
    /// </summary>
    [ProtoMember(501)]
    [System.ComponentModel.DefaultValue("")]
    public string NetworkGUIDStr { get; set; } = ""; 
}
