/*
 * Groups a map's data into one protobuf message: a Model of map-wide settings plus lists of
 * networks, AGV types, cargo data, stations, three kinds of path, AGVs and control areas. Each
 * contract here implements IExtensible, so protobuf-net keeps fields with unknown numbers in the
 * extension object and writes them back on re-serialization. Stations and paths reuse the DalmeTo
 * map classes, so their base Item and PathStruct fields arrive through those classes' ProtoInclude
 * numbers.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.ComponentModel;
using DalmeTo;

namespace DalmeTo.Test
{
    [ProtoContract]
    public class GetMapAsyncReturnInfo : IExtensible
    {
        /// <summary>
        /// Slot for unknown fields; the explicit interface member hands it to protobuf-net,
        /// creating it on demand when createIfMissing is true.
        /// </summary>
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        [ProtoMember(1)]
        public Model Model { get; set; }

        /// <summary>
        /// Network here is DalmeTo.Test.Network, which holds only IDStr, not DalmeTo.Network. The
        /// lists are get-only, so protobuf-net adds decoded items to the existing list.
        /// </summary>
        [ProtoMember(2)]
        public List<Network> Networks { get; } = new List<Network>();

        [ProtoMember(3)]
        public List<AgvType> AgvTypes { get; } = new List<AgvType>();

        [ProtoMember(4)]
        public List<CargoAreaInfo> CargoAreaInfos { get; } = new List<CargoAreaInfo>();

        [ProtoMember(5)]
        public List<CargoInfo> CargoInfos { get; } = new List<CargoInfo>();

        [ProtoMember(6)]
        public List<ContainerInfo> ContainerInfos { get; } = new List<ContainerInfo>();

        /// <summary>
        /// Each StationStruct is written from the Item root. Its own members sit inside the Item
        /// message under ProtoInclude number 10, beside Item's IDStr, NetworkGUIDStr, Width and
        /// Length.
        /// </summary>
        [ProtoMember(7)]
        public List<StationStruct> Stations { get; } = new List<StationStruct>();

        /// <summary>
        /// Lines, Beziers and Arcs are kept in separate lists by concrete type. Each element is
        /// nested twice: Item number 100 for PathStruct, then 100, 150 or 200 for the shape.
        /// </summary>
        [ProtoMember(8)]
        public List<LinePath> Lines { get; } = new List<LinePath>();

        [ProtoMember(9)]
        public List<BezierPath> Beziers { get; } = new List<BezierPath>();

        [ProtoMember(10)]
        public List<ArcPath> Arcs { get; } = new List<ArcPath>();

        [ProtoMember(11)]
        public List<AgvStruct> Agvs { get; } = new List<AgvStruct>();

        [ProtoMember(12)]
        public List<ControlArea> ControlAreas { get; } = new List<ControlArea>();
    }

    [ProtoContract]
    public class Model : IExtensible
    {
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        [ProtoMember(1)]
        public bool EnableResPoint { get; set; }

        [ProtoMember(2)]
        public bool MapIsReady { get; set; }

        [ProtoMember(3)]
        public bool EnableFlowControl { get; set; }

        [ProtoMember(4)]
        public double CollisionAreaSize { get; set; }

        [ProtoMember(5)]
        public bool PocketLineReady { get; set; }

        [ProtoMember(6)]
        public bool EnableCollisionArea { get; set; }

        [ProtoMember(7)]
        public bool EnablePush { get; set; }

        [ProtoMember(8)]
        public bool CollisionOnlyByPlan { get; set; }

        [ProtoMember(9)]
        public double Scale { get; set; }

        [ProtoMember(10)]
        public int NavigateCount { get; set; }

        [ProtoMember(11)]
        public int NavigateFailedCount { get; set; }

        /// <summary>
        /// With DefaultValue("") and the matching initializer, protobuf-net does not write an empty
        /// string, and an absent field reads back as empty rather than null.
        /// </summary>
        [ProtoMember(12)]
        [DefaultValue("")]
        public string NavigatefFailedAgv { get; set; } = "";

        [ProtoMember(13)]
        public bool DontRoutingTest { get; set; }

        [ProtoMember(14)]
        public bool UseHardwareAcc { get; set; }

        [ProtoMember(15)]
        public bool EnablePocketLine { get; set; }

        [ProtoMember(16)]
        public bool EnableSameDirectionRatio { get; set; }
    }

    [ProtoContract]
    public class Network : IExtensible
    {
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// Only IDStr is carried; this record has no Guid or floor fields.
        /// </summary>
        [ProtoMember(1)]
        [DefaultValue("")]
        public string IDStr { get; set; } = "";
    }

    /// <summary>
    /// The two strings default to empty as in Model. The flags and numbers use protobuf's zero
    /// defaults and are left out of the output when zero.
    /// </summary>
    [ProtoContract]
    public class AgvType : IExtensible
    {
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
            => Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        [ProtoMember(1)]
        [DefaultValue("")]
        public string Name { get; set; } = "";

        [ProtoMember(2)]
        [DefaultValue("")]
        public string Description { get; set; } = "";

        [ProtoMember(3)]
        public bool SupportRotate { get; set; }

        [ProtoMember(4)]
        public bool SupportOffset { get; set; }

        [ProtoMember(5)]
        public bool AnyAngleRotate { get; set; }

        [ProtoMember(6)]
        public bool AnyDirectionOffset { get; set; }

        [ProtoMember(7)]
        public bool OneDirectionDev { get; set; }

        [ProtoMember(8)]
        public bool SupportSwing { get; set; }

        /// <summary>
        /// 转弯小于moveLength时
        /// </summary>
        [ProtoMember(9)]
        public double MaxTurnAngle { get; set; }

        /// <summary>
        /// 导航到某Item前方深度
        /// </summary>
        [ProtoMember(10)]
        public int NavigateDepth { get; set; }

        [ProtoMember(11)]
        public double MaxNavigateTime { get; set; }

        [ProtoMember(12)]
        public double FrontPBSLength { get; set; }

        [ProtoMember(13)]
        public double BackPBSLength { get; set; }

        [ProtoMember(14)]
        public double RotateOffsetH { get; set; }

        [ProtoMember(15)]
        public double RotateOffsetV { get; set; }

        [ProtoMember(16)]
        public double SensorOffsetH { get; set; }

        [ProtoMember(17)]
        public double SensorOffsetV { get; set; }

        [ProtoMember(18)]
        public double Width { get; set; }

        [ProtoMember(19)]
        public double Height { get; set; }

        [ProtoMember(20)]
        public bool CanBePush { get; set; }

        [ProtoMember(21)]
        public double SpeedGain { get; set; }
    }
}
