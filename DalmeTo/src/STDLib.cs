/*
 * Defines the serializable map and vehicle model objects: vehicle type parameters, control areas
 * that track which vehicles occupy them, a vehicle's traversal of a path in one direction, and
 * pocket lines chained along paths. Configuration values and OnPathInfo's path ID and direction
 * carry both protobuf field numbers and Newtonsoft JSON opt-in attributes. Object references such
 * as paths, stations and vehicle lists carry no attributes, so they are runtime-only and must be
 * filled in after loading. OnPathInfo derives its entry and exit stations and headings lazily from
 * its Path and caches them, so Path must be set before those getters run.
 */
using CommonStruct;
using Newtonsoft.Json;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalmeTo
{
    #region AGV Section
    /// <summary>
    /// Vehicle-type parameters. Because of OptIn, only members marked with JsonPropertyAttribute
    /// reach JSON. The protobuf numbers 1 to 21 identify members on the wire, so renumbering one
    /// breaks data already stored.
    /// </summary>
    [ProtoContractAttribute]
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class AgvType : IAgvType
    {

        [ProtoMemberAttribute(1)]
        [JsonPropertyAttribute]
        public string Name { get; set; }

        [ProtoMemberAttribute(2)]
        [JsonPropertyAttribute]
        public string Description { get; set; }

        [ProtoMemberAttribute(3)]
        [JsonPropertyAttribute]
        public bool SupportRotate { get; set; } = false;

        [ProtoMemberAttribute(4)]
        [JsonPropertyAttribute]
        public bool SupportOffset { get; set; } = false;

        [ProtoMemberAttribute(5)]
        [JsonPropertyAttribute]
        public bool AnyAngleRotate { get; set; } = false;

        [ProtoMemberAttribute(6)]
        [JsonPropertyAttribute]
        public bool AnyDirectionOffset { get; set; } = false;

        [ProtoMemberAttribute(7)]
        [JsonPropertyAttribute]
        public bool OneDirectionDev { get; set; } = false;

        [ProtoMemberAttribute(8)]
        [JsonPropertyAttribute]
        public bool SupportSwing { get; set; } = true;

        [ProtoMemberAttribute(9)]
        [JsonPropertyAttribute]
        public double MaxTurnAngle { get; set; } = 30;

        [ProtoMemberAttribute(10)]
        [JsonPropertyAttribute]
        public int NavigateDepth { get; set; } = 0;

        double maxNavigateTime = 5;
        [ProtoMemberAttribute(11)]
        [JsonPropertyAttribute]
        public double MaxNavigateTime
        {
            get
            {
                return maxNavigateTime;
            }
            // The setter clamps the value to at least 1: assigning 0.5 or -3 stores 1, while
            // assigning 7 stores 7.
            set
            {
                if (value < 1)
                    maxNavigateTime = 1;
                else
                    maxNavigateTime = value;
            }
        }

        [ProtoMemberAttribute(12)]
        [JsonPropertyAttribute]
        public double FrontPBSLength { get; set; } = 2;

        [ProtoMemberAttribute(13)]
        [JsonPropertyAttribute]
        public double BackPBSLength { get; set; } = 0.5;

        [ProtoMemberAttribute(14)]
        [JsonPropertyAttribute]
        public double RotateOffsetH { get; set; } = 0;
        [ProtoMemberAttribute(15)]
        [JsonPropertyAttribute]
        public double RotateOffsetV { get; set; } = 0;

        [ProtoMemberAttribute(16)]
        [JsonPropertyAttribute]
        public double SensorOffsetH { get; set; } = 0;

        [ProtoMemberAttribute(17)]
        [JsonPropertyAttribute]
        public double SensorOffsetV { get; set; } = 0;

        double width = 1;
        [ProtoMemberAttribute(18)]
        [JsonPropertyAttribute]
        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        double length = 1.8;
        [ProtoMemberAttribute(19)]
        [JsonPropertyAttribute]
        public double Length
        {
            get { return length; }
            set { length = value; }
        }

        /// <summary>
        /// Height is an alias that shares the length field. It has no protobuf number, so binary
        /// data carries the value only through Length (19), while JSON writes both keys with the
        /// same value.
        /// </summary>
        [JsonPropertyAttribute]
        public double Height { get => length; set => length = value; }

        bool canBePush = true;
        [ProtoMemberAttribute(20)]
        [JsonPropertyAttribute]
        public bool CanBePush
        {
            get { return canBePush; }
            set { canBePush = value; }
        }

        [ProtoMemberAttribute(21)]
        [JsonPropertyAttribute]
        public double SpeedGain
        {
            get;
            set;
        } = 1;

        /// <summary>
        /// Fills this instance from a JSON object by key. Name, Description, SupportRotate,
        /// SupportOffset and OneDirectionDev are read unconditionally, so those keys must be
        /// present: a missing key gives null from the indexer, and calling ToObject on it fails.
        /// MaxTurnAngle falls back to 30 when absent. Every later key is optional and leaves the
        /// current value in place. Values pass through the property setters, so the MaxNavigateTime
        /// clamp applies.
        /// </summary>
        public void Deserialize(Newtonsoft.Json.Linq.JObject jobj)
        {
            Name = jobj["Name"].ToObject<string>();
            Description = jobj["Description"].ToObject<string>();
            SupportRotate = jobj["SupportRotate"].ToObject<bool>();
            SupportOffset = jobj["SupportOffset"].ToObject<bool>();
            OneDirectionDev = jobj["OneDirectionDev"].ToObject<bool>();
            MaxTurnAngle = jobj["MaxTurnAngle"] != null ? jobj["MaxTurnAngle"]!.ToObject<double>() : 30;

            if (jobj["RotateOffsetH"] != null) RotateOffsetH = jobj["RotateOffsetH"]!.ToObject<double>();
            if (jobj["RotateOffsetV"] != null) RotateOffsetV = jobj["RotateOffsetV"]!.ToObject<double>();
            if (jobj["SensorOffsetH"] != null) SensorOffsetH = jobj["SensorOffsetH"]!.ToObject<double>();
            if (jobj["SensorOffsetV"] != null) SensorOffsetV = jobj["SensorOffsetV"]!.ToObject<double>();
            if (jobj["AnyAngleRotate"] != null) AnyAngleRotate = jobj["AnyAngleRotate"]!.ToObject<bool>();
            if (jobj["SupportSwing"] != null) SupportSwing = jobj["SupportSwing"]!.ToObject<bool>();
            if (jobj["AnyDirectionOffset"] != null) AnyDirectionOffset = jobj["AnyDirectionOffset"]!.ToObject<bool>();
            if (jobj["FrontPBSLength"] != null) FrontPBSLength = jobj["FrontPBSLength"]!.ToObject<double>();
            if (jobj["BackPBSLength"] != null) BackPBSLength = jobj["BackPBSLength"]!.ToObject<double>();
            if (jobj["Width"] != null) Width = jobj["Width"]!.ToObject<double>();
            // Both Height and Length write Length. Length is read second, so it wins when both
            // keys exist; for example, Height 2 and Length 1.5 gives 1.5.
            if (jobj["Height"] != null) Length = jobj["Height"]!.ToObject<double>();
            if (jobj["Length"] != null) Length = jobj["Length"]!.ToObject<double>();
            if (jobj["SpeedGain"] != null) SpeedGain = jobj["SpeedGain"]!.ToObject<double>();
            if (jobj["NavigateDepth"] != null) NavigateDepth = jobj["NavigateDepth"]!.ToObject<int>();
            if (jobj["MaxNavigateTime"] != null) MaxNavigateTime = jobj["MaxNavigateTime"]!.ToObject<double>();
        }
    }
    #endregion

    #region Control Area Section
    /// <summary>
    /// Area configuration is serialized. The SmartArray members below have no serialization
    /// attributes and hold runtime occupancy state only.
    /// </summary>
    [ProtoContractAttribute]
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class ControlArea : IControlArea
    {
        [ProtoMemberAttribute(1)]
        [JsonPropertyAttribute]
        public string Name { get; set; }

        [ProtoMemberAttribute(2)]
        [JsonPropertyAttribute]
        public bool CollisionPreventAgvMove { get; set; } = false;

        [ProtoMemberAttribute(3)]
        [JsonPropertyAttribute]
        public bool AutoLetCollisionAgvGoToParking { get; set; } = false;

        [ProtoMemberAttribute(4)]
        [JsonPropertyAttribute]
        public bool AllowMultiPass { get; set; } = false;

        [ProtoMemberAttribute(5)]
        [JsonPropertyAttribute]
        public bool EnterWait { get; set; } = false;

        [ProtoMemberAttribute(6)]
        [JsonPropertyAttribute]
        public int CollisionMaxCapacity { get; set; } = 1;

        [ProtoMemberAttribute(7)]
        [JsonPropertyAttribute]
        public ControlAreaTypeEnum ControlType { get; set; } = ControlAreaTypeEnum.车辆导航控制;

        public SmartArray<IAgv> HitAgvs { get; set; } = new SmartArray<IAgv>();

        public SmartArray<IAgv> AsTargetAgvs { get; set; } = new SmartArray<IAgv>();

        public SmartArray<IItem> HitItems { get; set; } = new SmartArray<IItem>();

        /// <summary>
        /// Only this string form is serialized; HitItems itself is not.
        /// </summary>
        [ProtoMemberAttribute(8)]
        [JsonPropertyAttribute]
        public string HitItemsStr { get; set; } = "";

        public SmartArray<IAgv> Cache { get; set; } = new SmartArray<IAgv>();

        /// <summary>
        /// Collects the vehicles counted as occupying the area in a fixed order: targets, then hit
        /// vehicles, then the cache. Distinct then removes duplicates, keeping the first occurrence
        /// under the default equality comparer. The result is a new list, and none of the stored
        /// collections are changed.
        /// </summary>
        public List<IAgv> GetOccupyAgvs(bool trueOccupy = false)
        {
            List<IAgv> result = AsTargetAgvs.ToList();
            // With trueOccupy, a target counts only when it is not waiting, has a current route
            // item, and that item's OutStation is one of HitItems. A vehicle merely heading for
            // the area is dropped.
            if (trueOccupy)
                result = result.Where(x => !x.Waiting && x.CurRouteItem != null && HitItems.Contains(x.CurRouteItem?.OutStation)).ToList();

            List<IAgv> cache = this.Cache.ToList();
            // Waiting vehicles are always removed from the cache. When multiple passes are
            // allowed, cached vehicles must also pass the same route-item check used for
            // trueOccupy.
            if (!AllowMultiPass)
                cache = cache.Where(x => !x.Waiting).ToList();
            else
                cache = cache.Where(x => !x.Waiting && x.CurRouteItem != null && HitItems.Contains(x.CurRouteItem?.OutStation)).ToList();

            // HitAgvs are added without filtering, so a vehicle already in the area counts even
            // while it is waiting.
            result.AddRange(HitAgvs.ToList());
            result.AddRange(cache);
            List<IAgv> res = result.Distinct().ToList();


            return res;
        }
    }
    #endregion

    #region Location Info
    /// <summary>
    /// Pairs a station reference and a path reference for a location. Both are plain settable
    /// properties, and no check links them.
    /// </summary>
    public class LocationInfo : ILocationInfo
    {
        public IStation OnStation { get; set; }
        public IPath OnPath { get; set; }
    }
    #endregion

    #region OnPath Info
    /// <summary>
    /// Describes travelling one path in a direction. Same runs from the Same-tagged endpoint to the
    /// Opposite-tagged one, and Opposite runs the reverse.
    /// </summary>
    [ProtoContractAttribute]
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class OnPathInfo : IOnPathInfo
    {
        [ProtoMemberAttribute(1)]
        [JsonPropertyAttribute]
        public string PathID { get; set; }

        [ProtoMemberAttribute(2)]
        [JsonPropertyAttribute]
        public RelationTypeEnum RelationType { get; set; }

        /// <summary>
        /// Path is not serialized, and PathID alone does not restore it. It must be set before the
        /// station and angle getters run.
        /// </summary>
        public IPath Path { get; set; }

        IStation inStation = null;

        IStation outStation = null;

        public IStation InStation
        {
            get
            {
                // The lookup takes the first StationInfos entry whose RelationType matches the
                // direction. A non-null result is cached. A null result is not cached, so the
                // lookup repeats on the next access.
                if (inStation == null)
                {
                    if (Path.StationInfos == null || Path.StationInfos.Count < 2)
                    {
                        string msg = "";
                        if (Path is LinePath)
                            msg = "地图路线绘制有误";
                        else if (Path is BezierPath)
                            msg = "地图路线绘制有误，错误路线的定位坐标为";
                    }
                    inStation = RelationType == RelationTypeEnum.Same ?
                            Path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.Same).FirstOrDefault()?.Station
                            :
                            Path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.Opposite).FirstOrDefault()?.Station
                    ;


                }
                return inStation;
            }
        }

        public IStation OutStation
        {
            get
            {
                // Mirror of InStation: the exit is the endpoint tagged with the other relation, so
                // Same travel exits at the Opposite-tagged station.
                if (outStation == null)
                {
                    if (Path.StationInfos == null || Path.StationInfos.Count < 2)
                    {
                        string msg = "";
                        if (Path is LinePath)
                            msg = "地图路线绘制有误，错误路线的定位坐标为";
                        else if (Path is BezierPath)
                            msg = "地图路线绘制有误，错误路线的定位坐标为";
                    }
                    outStation = RelationType == RelationTypeEnum.Same ?
                            Path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.Opposite).FirstOrDefault()?.Station
                            :
                            Path.StationInfos.Where(x => x.RelationType == RelationTypeEnum.Same).FirstOrDefault()?.Station
                    ;
                }
                return outStation;
            }
        }

        double? inAngle;
        public double InAngle
        {
            get
            {
                // Computed once and cached, so later changes to the path's radians are not
                // reflected. Entering against the path means moving along the end heading
                // reversed: an end radian of 0 becomes π before conversion. If the needed radian
                // has no value, .Value throws InvalidOperationException.
                if (!inAngle.HasValue)
                {
                    inAngle = RelationType == RelationTypeEnum.Same ?
                        GeometryHelper.RadianToAngle((Path.StartPointRadian.Value))
                        :
                        GeometryHelper.RadianToAngle((Path.EndPointRadian.Value + Math.PI))
                    ;
                }
                return inAngle.Value;
            }
        }

        double? outAngle;
        public double OutAngle
        {
            get
            {
                if (!outAngle.HasValue)
                {
                    // Travelling Same leaves along the end heading. Travelling Opposite leaves
                    // along the start heading turned by π.
                    outAngle = RelationType == RelationTypeEnum.Same ?
                     GeometryHelper.RadianToAngle((Path.EndPointRadian.Value))
                        :
                        GeometryHelper.RadianToAngle((Path.StartPointRadian.Value + Math.PI))
                    ;

                }
                return outAngle.Value;
            }
        }

        /// <summary>
        /// UIdx is JSON-only; it has no protobuf number.
        /// </summary>
        [JsonPropertyAttribute]
        public ulong UIdx { get; set; }

        /// <summary>
        /// Parameterless constructor for deserializers. Path stays null until it is assigned.
        /// </summary>
        public OnPathInfo()
        {

        }

        /// <summary>
        /// Sets Path and direction only; PathID is left unset.
        /// </summary>
        public OnPathInfo(IPath path, RelationTypeEnum relationType)
        {
            this.Path = path;

            this.RelationType = relationType;
        }
    }
    #endregion

    #region Pocket Spot
    /// <summary>
    /// Wraps one path as a pocket line that can be doubly linked to neighbours through Prev and
    /// Next. The constructor leaves both links null.
    /// </summary>
    public class PocketLine : IPocketLine
    {
        public IPath Path { get; set; }

        /// <summary>
        /// Both endpoints are looked up through GetEndPoint on every access, so they follow the
        /// path's current station infos. Either is null when Path or StationInfos is null.
        /// </summary>
        public IStation Sta1 => Path?.StationInfos?.GetEndPoint(RelationTypeEnum.Same);
        public IStation Sta2 => Path?.StationInfos?.GetEndPoint(RelationTypeEnum.Opposite);

        /// <summary>
        /// Assigns itself to path.PocketLine, which dereferences path, so path must not be null.
        /// </summary>
        public PocketLine(IPath path)
        {
            this.Path = path;
            path.PocketLine = this;
        }

        public IPocketLine Prev { get; set; }

        public IPocketLine Next { get; set; }
    }


}

#endregion
