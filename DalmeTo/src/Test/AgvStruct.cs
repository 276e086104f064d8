using ProtoBuf;
using System.Collections.Generic;

namespace DalmeTo.Test;

/// <summary>
/// Vehicle record: identity, pose, routing weights, motion abilities and emergency-stop zones. Tags
/// 52-59 keep their underscore schema names through Name, so the wire field names differ from the
/// property names.
/// </summary>
[ProtoContract]
public class AgvStruct : IExtensible
{
    /// <summary>
    /// Preserves unknown fields on round trip, so an older reader does not strip newer vehicle
    /// settings.
    /// </summary>
    IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Created lazily by Extensible.GetExtensionObject.
    /// </summary>
    private IExtension __pbn__extensionData;

    /// <summary>
    ///Agv 的ID，该ID需要唯一，且不能为今天程序已启动过的年、月、日、时、分、秒构成的类GUID格式，也即站点ID保证唯一性
    /// </summary>
    [ProtoMember(500)]
    [System.ComponentModel.DefaultValue("")]
    public string IDStr { get; set; } = "";  
    /// <summary>
    ///名称
    /// </summary>
    [ProtoMember(10)]
    [System.ComponentModel.DefaultValue("")]
    public string Name { get; set; }= "";  
    /// <summary>
    ///当前Agv类型名称
    /// </summary>
    [ProtoMember(11)]
    [System.ComponentModel.DefaultValue("")]
    public string AgvTypeName { get; set; } = "";  
    /// <summary>
    ///是否在线状态
    /// </summary>
    [ProtoMember(13)]
    public bool OnLine { get; set; } = false;  
    /// <summary>
    ///物理坐标位置，以中心点表示
    /// </summary>
    [ProtoMember(14)]
    public SPoint PositionS { get; set; }
    /// <summary>
    ///物理坐标位置弧度
    /// </summary>
    [ProtoMember(15)]
    public double Radian { get; set; } = 0.0;  
    /// <summary>
    ///在 AgvOn 的状态值
    /// </summary>
    [ProtoMember(12)]
    [System.ComponentModel.DefaultValue("")]
    public string AgvOn { get; set; }= ""; 
    /// <summary>
    /// TryFrontRun has no initializer; absent or false both read back as false.
    /// </summary>
    [ProtoMember(16)]
    public bool TryFrontRun { get; set; }
    /// <summary>
    ///0 托盘感应IO高于0时才允许托盘旋转
    /// </summary>
    [ProtoMember(17)]
    public bool EnablePalletRotateWithDetect { get; set; } = false;  
    /// <summary>
    ///重定位时是否增加路线权重，调高权重可以使AGV更容易意识到偏移并继续保持行驶，但同时也会导致AGV不会及时的去往更优的路线
    /// </summary>
    [ProtoMember(18)]
    public bool RenavigationIncreaseRatio { get; set; } = false;  
    /// <summary>
    /// False is the implicit default and is omitted when serializing.
    /// </summary>
    [ProtoMember(19)]
    public bool ForceUseShortest { get; set; } = false;  
    /// <summary>
    ///携带的货物区域
    /// </summary>
    [ProtoMember(20)]
    public List<CargoArea> CargoAreas { get; } = new List<CargoArea>();  
    /// <summary>
    /// SupportStationTypes is get-only. protobuf-net adds to the existing list, so deserializing
    /// into an already filled instance appends entries rather than replacing them.
    /// </summary>
    [ProtoMember(21)]
    public List<string> SupportStationTypes { get; } = new List<string>();  
    /// <summary>
    ///速度增益系数，考虑后续AGV调整速度时投机取巧导致的速度不够稳定的问题，以后可以优化到网段策略级别的速度增益偏移
    /// </summary>
    [ProtoMember(22)]
    public double SpeedGain { get; set; } = 0.0;  
    /// <summary>
    ///穿梭车模式，托盘移动站点且选取有托盘类站点路径时等待不到站点路线重新选择
    /// </summary>
    [ProtoMember(23)]
    public bool EnableShuttleCarMode { get; set; } = false;  
    /// <summary>
    ///支持托盘旋转类站点的托盘it角度值
    /// </summary>
    [ProtoMember(24)]
    public double CargoPalletAngle { get; set; } = 0;  
    /// <summary>
    ///是否可以被推走
    /// </summary>
    [ProtoMember(25)]
    public bool CanBePush { get; set; }
    /// <summary>
    ///碰撞继续行驶的AGV优化比例，最小为 0.01，最大为 0.99（只用于RouteManagementParameter下的ReColleRunPathCreateWeightRatio权重的优化）
    /// </summary>
    [ProtoMember(26)]
    public double CollisionRunAgvRatio { get; set; }
    /// <summary>
    ///碰撞停止行驶的AGV优化比例，最小为 0.01，最大为 0.99（只用于RouteManagementParameter下的ReColleBlockPathCreateWeightRatio权重的优化）
    /// </summary>
    [ProtoMember(27)]
    public double CollisionBlockAgvRatio { get; set; }
    /// <summary>
    ///碰撞AGV优化比例，最小为 0.01，最大为 0.99（只用于RouteManagementParameter下的ReColleWeightDifferentPathCreateWeightRatio权重的优化）
    /// </summary>
    [ProtoMember(28)]
    public double SameDirectionRouteRatio { get; set; }
    /// <summary>
    ///同降低权重的AGV相反方向的权重优化比例，最小为 0.01，最大为 0.99（只用于RouteManagementParameter下的ReColleWeightReducePathCreateWeightRatio权重的优化）
    /// </summary>
    [ProtoMember(29)]
    public double DiffDirectionRouteRatio { get; set; }
    /// <summary>
    ///同提高权重的AGV方向的权重优化比例，最小为 0.01，最大为 0.99（只用于RouteManagementParameter下的ReColleWeightIncreasePathCreateWeightRatio权重的优化）
    /// </summary>
    [ProtoMember(30)]
    public double CollisionRatio { get; set; }
    /// <summary>
    ///后续当 ViVi 链接到一个长路线或者无限长的路径时，每段新生成的 ViVi 的长度的最大值
    /// </summary>
    [ProtoMember(31)]
    public double MaxSegmentLength { get; set; }
    /// <summary>
    ///保证第一次 AGV 发送的请求时 ViVi 包中的 ViVi 的路径的数量
    /// </summary>
    [ProtoMember(32)]
    public int MaxSegmentRouteCount { get; set; }
    /// <summary>
    /// NavigateDepth 0 is not written; an absent field reads back as 0.
    /// </summary>
    [ProtoMember(33)]
    public int NavigateDepth { get; set; } = 0;  
    /// <summary>
    /// MaxNavigateTime has no initializer, so it is 0 when the field is absent.
    /// </summary>
    [ProtoMember(34)]
    public double MaxNavigateTime { get; set; }
    /// <summary>
    /// UseViViRoute defaults to false, and false is never written to the wire.
    /// </summary>
    [ProtoMember(35)]
    public bool UseViViRoute { get; set; } = false;  
    /// <summary>
    ///允许额外提速的寻路方式
    /// </summary>
    [ProtoMember(36)]
    public bool AdditionQuickNavigate { get; set; } = false;  
    /// <summary>
    /// RotateOffsetH and RotateOffsetV (next) are written only when non-zero.
    /// </summary>
    [ProtoMember(37)]
    public double RotateOffsetH { get; set; } = 0.0;  
    /// <summary>
    /// Defaults to 0.0 when absent.
    /// </summary>
    [ProtoMember(38)]
    public double RotateOffsetV { get; set; } = 0.0;  
    /// <summary>
    ///AGV水平偏移紧急停止专有区域长度
    /// </summary>
    [ProtoMember(39)]
    public double SensorOffsetH { get; set; } = 0.0;  
    /// <summary>
    ///AGV垂直偏移紧急停止专有区域长度
    /// </summary>
    [ProtoMember(40)]
    public double SensorOffsetV { get; set; } = 0.0;  
    /// <summary>
    /// OffsetRatio, RotateRatio and WorkAngleChangedRatio are described as multiples of this value.
    /// </summary>
    [ProtoMember(41)]
    public double OnlyWithRotateRatio { get; set; }
    /// <summary>
    ///AGV宽度
    /// </summary>
    [ProtoMember(42)]
    public double Width { get; set; }
    /// <summary>
    ///AGV高度
    /// </summary>
    [ProtoMember(43)]
    public double Height { get; set; }
    /// <summary>
    ///是否支持旋转
    /// </summary>
    [ProtoMember(44)]
    public bool SupportRotate { get; set; } = false;  
    /// <summary>
    ///是否支持偏移（为性能考虑暂不做控制）
    /// </summary>
    [ProtoMember(45)]
    public bool SupportOffset { get; set; } = false;  
    /// <summary>
    ///定点偏移调动只在某方向有良好表现
    /// </summary>
    [ProtoMember(46)]
    public bool OneDirectionDev { get; set; } = false;  
    /// <summary>
    ///是否支持左右摆动
    /// </summary>
    [ProtoMember(47)]
    public bool SupportSwing { get; set; } = false;  
    /// <summary>
    /// MaxTurnAngle is 0 when the field is absent; no unit is set by this type.
    /// </summary>
    [ProtoMember(48)]
    public double MaxTurnAngle { get; set; }
    /// <summary>
    /// False is omitted on the wire.
    /// </summary>
    [ProtoMember(49)]
    public bool AnyAngleRotate { get; set; } = false;  
    /// <summary>
    /// False is omitted on the wire.
    /// </summary>
    [ProtoMember(50)]
    public bool AnyDirectionOffset { get; set; } = false;  
    /// <summary>
    /// The eight ExtensionPBS sizes after this flag keep schema names with underscores via Name.
    /// Renaming the properties does not change the wire, but changing their tags does.
    /// </summary>
    [ProtoMember(51)]
    public bool ExtensionPBSAreaLockOnMoving { get; set; } = false;  
    /// <summary>
    ///前向旧版车体紧急停止专用区域宽度
    /// </summary>
    [ProtoMember(52, Name = "ExtensionPBSWidth_Front")]
    public double ExtensionPBSWidthFront { get; set; } = 0.0;  
    /// <summary>
    ///前向旧版车体紧急停止专用区域长度
    /// </summary>
    [ProtoMember(53, Name = "ExtensionPBSLength_Front")]
    public double ExtensionPBSLengthFront { get; set; } = 0.0;  
    /// <summary>
    ///后向旧版车体紧急停止专用区域宽度
    /// </summary>
    [ProtoMember(54, Name = "ExtensionPBSWidth_Back")]
    public double ExtensionPBSWidthBack { get; set; } = 0.0;  
    /// <summary>
    ///后向旧版车体紧急停止专用区域长度
    /// </summary>
    [ProtoMember(55, Name = "ExtensionPBSLength_Back")]
    public double ExtensionPBSLengthBack { get; set; } = 0.0;  
    /// <summary>
    ///左侧旧版车体紧急停止专用区域宽度
    /// </summary>
    [ProtoMember(56, Name = "ExtensionPBSWidth_Left")]
    public double ExtensionPBSWidthLeft { get; set; } = 0.0;  
    /// <summary>
    ///左侧旧版车体紧急停止专用区域长度
    /// </summary>
    [ProtoMember(57, Name = "ExtensionPBSLength_Left")]
    public double ExtensionPBSLengthLeft { get; set; } = 0.0;  
    /// <summary>
    ///右侧旧版车体紧急停止专用区域宽度
    /// </summary>
    [ProtoMember(58, Name = "ExtensionPBSWidth_Right")]
    public double ExtensionPBSWidthRight { get; set; } = 0.0;  
    /// <summary>
    ///右侧旧版车体紧急停止专用区域长度
    /// </summary>
    [ProtoMember(59, Name = "ExtensionPBSLength_Right")]
    public double ExtensionPBSLengthRight { get; set; } = 0.0;  
    /// <summary>
    ///是否做阶梯导航
    /// </summary>
    [ProtoMember(60)]
    public bool StepNavigation { get; set; } = false;  
    /// <summary>
    ///定点偏移比例，为 OnlyWithRotateRatio 变量读取到的值的 OffsetRatio 变量读取到的值的倍数，为 0 的话，则定点偏移场景下统一选取 OnlyWithRotateRatio 变量读取到的值
    /// </summary>
    [ProtoMember(61)]
    public double OffsetRatio { get; set; }
    /// <summary>
    ///定点摆正比例，为 OnlyWithRotateRatio 变量读取到的值的 RotateRatio 变量读取到的值的倍数，为 0 的话，则定点摆正场景下统一选取 OnlyWithRotateRatio 变量读取到的值
    /// </summary>
    [ProtoMember(62)]
    public double RotateRatio { get; set; }
    /// <summary>
    ///定点摆正角度变化时 OnlyWithRotateRatio 变量读取到的值的倍数
    /// </summary>
    [ProtoMember(63)]
    public double WorkAngleChangedRatio { get; set; }
    /// <summary>
    ///是否禁止重定位
    /// </summary>
    [ProtoMember(64)]
    public bool DontReNavigate { get; set; } = false;  
    /// <summary>
    ///携带的货物区域
    /// </summary>
    [ProtoMember(65)]
    [System.ComponentModel.DefaultValue("")]
    public string CargoAreasStrs { get; set; } = "";  
    /// <summary>
    ///简单走货模式下还需要根据区域来判定前方后方精确距离
    /// </summary>
    [ProtoMember(66)]
    public double AreaLockCalcDist { get; set; } = 0.0;  
    /// <summary>
    ///在那个网络
    /// </summary>
    [ProtoMember(501)]
    [System.ComponentModel.DefaultValue("")]
    public string NetworkGUIDStr { get; set; } = ""; 
}
