using ProtoBuf;
using System.Collections.Generic;

namespace DalmeTo.Test;

/// <summary>
/// 抽象路径定义
/// </summary>
[ProtoContract]
public class LinePath : IExtensible
{
    /// <summary>
    /// Unknown tags survive deserialize and reserialize through this extension store, so a straight
    /// path read from newer data can be passed on unchanged.
    /// </summary>
    IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Stays null until an unknown field is read or an extension is requested.
    /// </summary>
    private IExtension __pbn__extensionData;

    /// <summary>
    ///路径ID，该ID需要唯一，且不能为今天程序已启动过的年、月、日、时、分、秒构成的类GUID格式，也即站点ID保证唯一性
    /// </summary>
    [ProtoMember(500)]
    [System.ComponentModel.DefaultValue("")]
    public string IDStr { get; set; } = ""; 
    /// <summary>
    ///路径起终点1号点的SPoint值，不考虑GPS坐标，采用场景 AGV 定位坐标系
    /// </summary>
    [ProtoMember(12, Name = "P1S")]
    public SPoint P1s { get; set; }
    /// <summary>
    ///路径起终点2号点的SPoint值，不考虑GPS坐标，采用场景 AGV 定位坐标系
    /// </summary>
    [ProtoMember(13, Name = "P2S")]
    public SPoint P2s { get; set; }
    /// <summary>
    ///路径起终点1号点的路线点标记
    /// </summary>
    [ProtoMember(51)]
    [System.ComponentModel.DefaultValue("")]
    public string Mark1 { get; set; } = "";  
    /// <summary>
    ///路径起终点2号点的路线点标记
    /// </summary>
    [ProtoMember(52)]
    [System.ComponentModel.DefaultValue("")]
    public string Mark2 { get; set; } = "";  
    /// <summary>
    ///路径种类，取值包括PathTypeEnum.ptDirect=0（默认为 0，表示直行路线）， PathTypeEnum.ptArc=1(弧线路径）
    /// </summary>
    [ProtoMember(53)]
    [System.ComponentModel.DefaultValue("")]
    public string TypeStr { get; set; } = "";  
    /// <summary>
    ///路径方向，0：双向路线；1：正向路线（起点1，终点2）；2：反向路线（起点2，终点1）
    /// </summary>
    [ProtoMember(54)]
    public DirectionEnum Direction { get; set; }
    /// <summary>
    ///目录区域,如果包含站点，则显示站点到路径P1或P2距离
    /// </summary>
    [ProtoMember(64, Name = "StationInfosList")]
    public List<WithStationInfo> StationInfosLists { get; } = new List<WithStationInfo>();  
    /// <summary>
    ///每个点所有弧线路径或直线路径在组合所有路径中的弧度值总和差的弧度值，规定各点均为从起始点出发，PDT方向为点的正方向
    /// </summary>
    [ProtoMember(66)]
    public double StartPointRadian { get; set; } = 0;  
    /// <summary>
    ///每个点所有弧线路径或直线路径在组合所有路径中的弧度值总和差的弧度值，规定各点均为从起始点出发，PDT方向为点的正方向
    /// </summary>
    [ProtoMember(65)]
    public double EndPointRadian { get; set; } = 0;  
    /// <summary>
    ///路径总长度
    /// </summary>
    [ProtoMember(63)]
    public double PathLength { get; set; } = 0;  
    /// <summary>
    ///该路线是否被阻挡
    /// </summary>
    [ProtoMember(67, Name = "RestrictionsS")]
    public List<Restriction> RestrictionsSs { get; } = new List<Restriction>();  
    /// <summary>
    ///禁止通行的AGV列表
    /// </summary>
    [ProtoMember(62)]
    [System.ComponentModel.DefaultValue("")]
    public string ForbiddenAgvsStr { get; set; } = "";  
    /// <summary>
    ///路径是否可达，0：不可达；1：可达
    /// </summary>
    [ProtoMember(55)]
    public bool RouteEnable { get; set; }
    /// <summary>
    ///是否孤立线，设为 true 可以保证该线与其他路线直线互不干扰情况下进行使用
    /// </summary>
    [ProtoMember(56)]
    public bool IsIsolateLine { get; set; } = false;  
    /// <summary>
    ///选路时，如果存在起点位置包含站点，则需要根据车的方向优先走正方向的路线
    /// </summary>
    [ProtoMember(57)]
    public bool SingleEnterLine { get; set; } = false;  
    /// <summary>
    /// IsVirtual false is the implicit default and is omitted on the wire. An absent field
    /// therefore reads back as false, not as missing.
    /// </summary>
    [ProtoMember(58)]
    public bool IsVirtual { get; set; } = false;  
    /// <summary>
    ///允许 AGV 在本条路径上的 Agv 行驶速度
    /// </summary>
    [ProtoMember(59)]
    public double AgvSpeed { get; set; } = 0.0;  
    /// <summary>
    ///路线权重附加比例，最小为 0，大于 0 的值会使得寻路时的权重变大
    /// </summary>
    [ProtoMember(60)]
    public double PathAdditionRatio { get; set; } = 0.0;  
    /// <summary>
    ///路径包含的AGV
    /// </summary>
    [ProtoMember(61)]
    [System.ComponentModel.DefaultValue("")]
    public string AgvOnsStr { get; set; } = "";
    /// <summary>
    ///路径的宽度
    /// </summary>
    [ProtoMember(502)]
    public double Width { get; set; } = 0;  
    /// <summary>
    ///路径的高度
    /// </summary>
    [ProtoMember(503)]
    public double Height { get; set; } = 0;  
    /// <summary>
    ///在那个网络
    /// </summary>
    [ProtoMember(501)]
    [System.ComponentModel.DefaultValue("")]
    public string NetworkGUIDStr { get; set; } = ""; 
}

/// <summary>
/// 贝塞尔曲线路径定义
/// </summary>
[ProtoContract]
public class BezierPath : IExtensible
{
    /// <summary>
    /// Keeps unrecognised fields of a Bezier path so they are written back out unchanged.
    /// </summary>
    IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Null until protobuf-net needs to store an unknown field.
    /// </summary>
    private IExtension __pbn__extensionData;
    
    /// <summary>
    ///路径ID，该ID需要唯一，且不能为今天程序已启动过的年、月、日、时、分、秒构成的类GUID格式，也即站点ID保证唯一性
    /// </summary>
    [ProtoMember(500)]
    [System.ComponentModel.DefaultValue("")]
    public string IDStr { get; set; } = ""; 
    /// <summary>
    ///路径起终点1号点的SPoint值，不考虑GPS坐标，采用场景 AGV 定位坐标系
    /// </summary>
    [ProtoMember(12, Name = "P1S")]
    public SPoint P1s { get; set; }
    /// <summary>
    ///路径起终点2号点的SPoint值，不考虑GPS坐标，采用场景 AGV 定位坐标系
    /// </summary>
    [ProtoMember(13, Name = "P2S")]
    public SPoint P2s { get; set; }
    /// <summary>
    ///贝塞尔曲线路径的C1坐标，贝塞尔曲线第一个调整点
    /// </summary>
    [ProtoMember(14, Name = "C1S")]
    public SPoint C1s { get; set; }
    /// <summary>
    ///贝塞尔曲线路径的C2坐标，贝塞尔曲线第二个调整点
    /// </summary>
    [ProtoMember(15, Name = "C2S")]
    public SPoint C2s { get; set; }
    /// <summary>
    ///路径起终点1号点的路线点标记
    /// </summary>
    [ProtoMember(51)]
    [System.ComponentModel.DefaultValue("")]
    public string Mark1 { get; set; } = "";  
    /// <summary>
    ///路径起终点2号点的路线点标记
    /// </summary>
    [ProtoMember(52)]
    [System.ComponentModel.DefaultValue("")]
    public string Mark2 { get; set; } = "";  
    /// <summary>
    ///路径种类，取值包括PathTypeEnum.ptDirect=0（默认为 0，表示直行路线）， PathTypeEnum.ptArc=1(弧线路径）
    /// </summary>
    [ProtoMember(53)]
    [System.ComponentModel.DefaultValue("")]
    public string TypeStr { get; set; } = "";  
    /// <summary>
    ///路径方向，0：双向路线；1：正向路线（起点1，终点2）；2：反向路线（起点2，终点1）
    /// </summary>
    [ProtoMember(54)]
    public DirectionEnum Direction { get; set; }
    /// <summary>
    ///目录区域,如果包含站点，则显示站点到路径P1或P2距离
    /// </summary>
    [ProtoMember(64, Name = "StationInfosList")]
    public List<WithStationInfo> StationInfosLists { get; } = new List<WithStationInfo>();  
    /// <summary>
    ///每个点所有弧线路径或直线路径在组合所有路径中的弧度值总和差的弧度值，规定各点均为从起始点出发，PDT方向为点的正方向
    /// </summary>
    [ProtoMember(66)]
    public double StartPointRadian { get; set; } = 0;  
    /// <summary>
    ///每个点所有弧线路径或直线路径在组合所有路径中的弧度值总和差的弧度值，规定各点均为从起始点出发，PDT方向为点的正方向
    /// </summary>
    [ProtoMember(65)]
    public double EndPointRadian { get; set; } = 0;  
    /// <summary>
    ///路径总长度
    /// </summary>
    [ProtoMember(63)]
    public double PathLength { get; set; } = 0;  
    /// <summary>
    ///该路线是否被阻挡
    /// </summary>
    [ProtoMember(67, Name = "RestrictionsS")]
    public List<Restriction> RestrictionsSs { get; } = new List<Restriction>();  
    /// <summary>
    ///禁止通行的AGV列表
    /// </summary>
    [ProtoMember(62)]
    [System.ComponentModel.DefaultValue("")]
    public string ForbiddenAgvsStr { get; set; } = "";  
    /// <summary>
    ///路径是否可达，0：不可达；1：可达
    /// </summary>
    [ProtoMember(55)]
    public bool RouteEnable { get; set; }
    /// <summary>
    ///是否孤立线，设为 true 可以保证该线与其他路线直线互不干扰情况下进行使用
    /// </summary>
    [ProtoMember(56)]
    public bool IsIsolateLine { get; set; } = false;  
    /// <summary>
    ///选路时，如果存在起点位置包含站点，则需要根据车的方向优先走正方向的路线
    /// </summary>
    [ProtoMember(57)]
    public bool SingleEnterLine { get; set; } = false;  
    /// <summary>
    /// Same tag 58 as in LinePath and ArcPath. The three path types share tag numbers for shared
    /// members, so a field keeps its tag across all three.
    /// </summary>
    [ProtoMember(58)]
    public bool IsVirtual { get; set; } = false;  
    /// <summary>
    ///允许 AGV 在本条路径上的 Agv 行驶速度
    /// </summary>
    [ProtoMember(59)]
    public double AgvSpeed { get; set; } = 0.0;  
    /// <summary>
    ///路线权重附加比例，最小为 0，大于 0 的值会使得寻路时的权重变大
    /// </summary>
    [ProtoMember(60)]
    public double PathAdditionRatio { get; set; } = 0.0;  
    /// <summary>
    ///路径包含的AGV
    /// </summary>
    [ProtoMember(61)]
    [System.ComponentModel.DefaultValue("")]
    public string AgvOnsStr { get; set; } = "";
    /// <summary>
    ///路径的宽度
    /// </summary>
    [ProtoMember(502)]
    public double Width { get; set; } = 0;  
    /// <summary>
    ///路径的高度
    /// </summary>
    [ProtoMember(503)]
    public double Height { get; set; } = 0;  
    /// <summary>
    ///在那个网络
    /// </summary>
    [ProtoMember(501)]
    [System.ComponentModel.DefaultValue("")]
    public string NetworkGUIDStr { get; set; } = ""; 
}

/// <summary>
/// 弧线路径定义
/// </summary>
[ProtoContract]
public class ArcPath : IExtensible
{
    /// <summary>
    /// Keeps unrecognised fields of an arc path across a round trip.
    /// </summary>
    IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

    /// <summary>
    /// Null until an unknown field is read or createIfMissing is true.
    /// </summary>
    private IExtension __pbn__extensionData;

    /// <summary>
    ///路径ID，该ID需要唯一，且不能为今天程序已启动过的年、月、日、时、分、秒构成的类GUID格式，也即站点ID保证唯一性
    /// </summary>
    [ProtoMember(500)]
    [System.ComponentModel.DefaultValue("")]
    public string IDStr { get; set; } = ""; 
    /// <summary>
    ///弧线半径
    /// </summary>
    [ProtoMember(15)]
    public double Radius { get; set; }
    /// <summary>
    ///0点相对于中心点的角度
    /// </summary>
    [ProtoMember(16)]
    public double P1Angle { get; set; } = 0;  
    /// <summary>
    ///1点相对于中心点的角度
    /// </summary>
    [ProtoMember(17)]
    public double P2Angle { get; set; }
    /// <summary>
    ///路径起终点1号点的SPoint值，不考虑GPS坐标，采用场景 AGV 定位坐标系
    /// </summary>
    [ProtoMember(12, Name = "P1S")]
    public SPoint P1s { get; set; }
    /// <summary>
    ///路径起终点2号点的SPoint值，不考虑GPS坐标，采用场景 AGV 定位坐标系
    /// </summary>
    [ProtoMember(13, Name = "P2S")]
    public SPoint P2s { get; set; }
    /// <summary>
    ///弧线圆心的 SPoint 坐标，不考虑GPS坐标，采用场景 AGV 定位坐标系
    /// </summary>
    [ProtoMember(14)]
    public SPoint CenterS { get; set; }
    /// <summary>
    ///路径起终点1号点的路线点标记
    /// </summary>
    [ProtoMember(51)]
    [System.ComponentModel.DefaultValue("")]
    public string Mark1 { get; set; } =""; 
    /// <summary>
    ///路径起终点2号点的路线点标记
    /// </summary>
    [ProtoMember(52)]
    [System.ComponentModel.DefaultValue("")]
    public string Mark2 { get; set; } ="";  
    /// <summary>
    ///路径种类，取值包括PathTypeEnum.ptDirect=0（默认为 0，表示直行路线）， PathTypeEnum.ptArc=1(弧线路径）
    /// </summary>
    [ProtoMember(53)]
    [System.ComponentModel.DefaultValue("")]
    public string TypeStr { get; set; } ="";  
    /// <summary>
    ///路径方向，0：双向路线；1：正向路线（起点1，终点2）；2：反向路线（起点2，终点1）
    /// </summary>
    [ProtoMember(54)]
    public DirectionEnum Direction { get; set; }
    /// <summary>
    ///目录区域,如果包含站点，则显示站点到路径P1或P2距离
    /// </summary>
    [ProtoMember(64, Name = "StationInfosList")]
    public List<WithStationInfo> StationInfosLists { get; } = new List<WithStationInfo>();  
    /// <summary>
    ///每个点所有弧线路径或直线路径在组合所有路径中的弧度值总和差的弧度值，规定各点均为从起始点出发，PDT方向为点的正方向
    /// </summary>
    [ProtoMember(66)]
    public double StartPointRadian { get; set; } = 0;  
    /// <summary>
    ///每个点所有弧线路径或直线路径在组合所有路径中的弧度值总和差的弧度值，规定各点均为从起始点出发，PDT方向为点的正方向
    /// </summary>
    [ProtoMember(65)]
    public double EndPointRadian { get; set; } = 0;  
    /// <summary>
    ///路径总长度
    /// </summary>
    [ProtoMember(63)]
    public double PathLength { get; set; } = 0;  
    /// <summary>
    ///该路线是否被阻挡
    /// </summary>
    [ProtoMember(67, Name = "RestrictionsS")]
    public List<Restriction> RestrictionsSs { get; } = new List<Restriction>();  
    /// <summary>
    ///禁止通行的AGV列表
    /// </summary>
    [ProtoMember(62)]
    [System.ComponentModel.DefaultValue("")]
    public string ForbiddenAgvsStr { get; set; } = "";  
    /// <summary>
    ///路径是否可达，0：不可达；1：可达
    /// </summary>
    [ProtoMember(55)]
    public bool RouteEnable { get; set; }
    /// <summary>
    ///是否孤立线，设为 true 可以保证该线与其他路线直线互不干扰情况下进行使用
    /// </summary>
    [ProtoMember(56)]
    public bool IsIsolateLine { get; set; } = false;  
    /// <summary>
    ///选路时，如果存在起点位置包含站点，则需要根据车的方向优先走正方向的路线
    /// </summary>
    [ProtoMember(57)]
    public bool SingleEnterLine { get; set; } = false;  
    /// <summary>
    /// False is not serialized; a reader cannot tell an explicit false from an absent field.
    /// </summary>
    [ProtoMember(58)]
    public bool IsVirtual { get; set; } = false;  
    /// <summary>
    ///允许 AGV 在本条路径上的 Agv 行驶速度
    /// </summary>
    [ProtoMember(59)]
    public double AgvSpeed { get; set; } = 0.0;  
    /// <summary>
    ///路线权重附加比例，最小为 0，大于 0 的值会使得寻路时的权重变大
    /// </summary>
    [ProtoMember(60)]
    public double PathAdditionRatio { get; set; } = 0.0;  
    /// <summary>
    ///路径包含的AGV
    /// </summary>
    [ProtoMember(61)]
    [System.ComponentModel.DefaultValue("")]
    public string AgvOnsStr { get; set; } = ""; 
    /// <summary>
    ///路径的宽度
    /// </summary>
    [ProtoMember(502)]
    public double Width { get; set; } = 0;  
    /// <summary>
    ///路径的高度
    /// </summary>
    [ProtoMember(503)]
    public double Height { get; set; } = 0;  
    /// <summary>
    ///在那个网络
    /// </summary>
    [ProtoMember(501)]
    [System.ComponentModel.DefaultValue("")]
    public string NetworkGUIDStr { get; set; } ="";
}
