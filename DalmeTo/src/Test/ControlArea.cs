using ProtoBuf;

namespace DalmeTo.Test;

/// <summary>
/// 互斥区域
/// </summary>
[ProtoContract]
public class ControlArea : IExtensible
{
    /// <summary>
    /// Keeps unknown fields of a control area across a round trip.
    /// </summary>
    IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Null until needed.
    /// </summary>
    private IExtension __pbn__extensionData;

    /// <summary>
    ///互斥区域名称
    /// </summary>
    [ProtoMember(1)]
    [System.ComponentModel.DefaultValue("")]
    public string Name { get; set; } = "";  
    /// <summary>
    ///碰撞禁止运动
    /// </summary>
    [ProtoMember(2)]
    public bool CollisionPreventAgvMove { get; set; }
    /// <summary>
    ///互斥自动放行到停泊点（暂时无效变量，设为 false 即可）
    /// </summary>
    [ProtoMember(3)]
    public bool AutoLetCollisionAgvGoToParking { get; set; } = false;  
    /// <summary>
    ///允许多个单独AGV通行
    /// </summary>
    [ProtoMember(4)]
    public bool AllowMultiPass { get; set; } = false;  
    /// <summary>
    ///等待进入
    /// </summary>
    [ProtoMember(5)]
    public bool EnterWait { get; set; } = false;  
    /// <summary>
    ///互斥区域可容纳的最高AGV数量，当硬盘控制区域中的 AGV 数量超过此值后，则不再允许其他 AGV 进入
    /// </summary>
    [ProtoMember(6)]
    public int CollisionMaxCapacity { get; set; }
    /// <summary>
    ///互斥区域类型
    /// </summary>
    [ProtoMember(7)]
    public ControlAreaTypeEnum ControlType { get; set; }
    /// <summary>
    ///命中的控制目标
    /// </summary>
    [ProtoMember(8)]
    [System.ComponentModel.DefaultValue("")]
    public string HitItemsStr { get; set; } = ""; 
}
