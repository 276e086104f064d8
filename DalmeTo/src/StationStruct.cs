/*
 * Models a station on the map as an Item with a position, cargo areas, the AGVs on it, and the
 * paths and routes that touch it. Saved data is strings and SPoint values. PropertiesChanged
 * rebuilds the runtime ID, NetworkGUID, Position, CargoAreas and Network from them, and must run
 * after loading before those members are read. AsTarget and BelongPocketLines are recomputed on
 * each access from ResPoint and PathInfos.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalmeTo
{
    [ProtoContract, JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class StationStruct : Item, IStation, ICargoAreaOwner, ICanRestrictionDevive
    {
        public SmartArray<IOnPathInfo> PathInfos { get; set; } = new SmartArray<IOnPathInfo>();

        [ProtoMember(15), JsonProperty]
        public List<OnPathInfo> PathInfosList { get; set; } = new List<OnPathInfo>();

        public SmartArray<IStation> RelationStations { get; set; } = new SmartArray<IStation>();

        public SmartArray<CargoArea> CargoAreas { get; set; } = new SmartArray<CargoArea>();

        /// <summary>
        /// [{...},{...}]
        /// </summary>
        [ProtoMember(16), JsonProperty]
        public string CargoAreasStr { get; set; } = "";

        //------------------------------
        public SmartArray<IAgv> AgvOnsInner { get; set; } = new SmartArray<IAgv>();

        private readonly object lockAgvOnsInner = new object();

        [ProtoMember(17), JsonProperty]
        public string AgvOnsStr { get; set; } = "";

        //--------------------------
        [ProtoMember(18), JsonProperty]
        public SmartArray<Restriction> RestrictionsS { get; set; } = new SmartArray<Restriction>();

        public SmartArray<IRestriction> Restrictions { get; set; } = new SmartArray<IRestriction>();

        public StationStruct()
        {
            // ResPoint is created with this station as owner, so AsTarget can read it from
            // construction on.
            ResPoint = new ResPoint(this);
        }

        public override void PropertiesChanged()
        {
            // new Guid throws when IDStr or NetworkGUIDStr is null or not a GUID, which stops the
            // method before Position, CargoAreas and Network are set.
            ID = new Guid(IDStr);
            NetworkGUID = new Guid(NetworkGUIDStr);

            //--------------
            Position = PositionS.ToPoint();

            //------
            var t = string.IsNullOrEmpty(CargoAreasStr) ? "[]" : CargoAreasStr;
            // JArray.Parse throws on the default empty string, so an empty value is read as "[]".
            CargoAreas = ModelHelper.ParseCargoAreas(JArray.Parse(t));
            // Runs after NetworkGUID is parsed because the match compares against it. Network ends
            // up null when no network has that ID or the match is not a Network.
            Network = Model.Instance.Networks.Where(x => x.ID == NetworkGUID).FirstOrDefault() as Network;
        }

        //-------------------
        [JsonProperty]
        public ulong UIdx { get; set; }

        public int CurrentIdx { get; set; }

        [ProtoMember(10), JsonProperty]
        public string Mark { get; set; }

        [ProtoMember(11), JsonProperty]
        public bool StaEnable { get; set; }

        public Point Position { get; set; }//SPoint to Point

        [ProtoMember(12), JsonProperty]
        public SPoint PositionS { get; set; }

        [ProtoMember(13), JsonProperty]
        public bool NeedAck { get; set; }

        [ProtoMember(14), JsonProperty]
        public string StationTypeName { get; set; }

        public IResPoint ResPoint { get; set; }

        //---------------------被控制清除数据的不能用JsonProperty序列化，
        public void SetAgvOnsInner(List<IAgv> agvOns)
        {
            // Same lock as the AgvOns getter, so a read waits for Replace to finish.
            lock (lockAgvOnsInner)
            {
                AgvOnsInner.Replace(agvOns);
            }            
        }

        public SmartArray<IAgv> AgvOns
        {
            get
            {
                lock (lockAgvOnsInner)
                {
                    return AgvOnsInner;
                }
            }
        }

        public List<IRoute> AsTarget
        {
            get
            {
                // Maps each route item that targets this ResPoint to its Parent route; a route
                // that targets it through several items appears once per item.
                return ResPoint.AsTargetRouteItems.Select(x => x.Parent).ToList();
            }
        }

        public List<IPocketLines> BelongPocketLines
        {
            get
            {
                // Paths with no pocket-line group are skipped, and Distinct drops repeats by the
                // group's equality, so a group shared by several paths appears once.
                return PathInfos.Where(x => x.Path.BelongPocketLines != null).Select(x => x.Path.BelongPocketLines).Distinct().ToList();
            }
        }

        //==============================================
        public RotateDirectionEnum RotateDirection { get; set; }

        /// <summary>
        /// 保存在接口中，用于指定AGV取料时的夹叉角度
        /// </summary>
        [ProtoMember(19), JsonProperty]
        public double CargoPalletAngle { get; set; }

        /// <summary>
        /// 站点下料后快速空车
        /// </summary>
        public bool EmptyQuick { get; set; }

        //-------------------------
        [JsonProperty]
        public int WareHouseRow { get; set; }

        [JsonProperty]
        public int WareHouseColumn { get; set; }

        [JsonProperty]
        public string WareHouseFloor { get; set; }
    }
}
