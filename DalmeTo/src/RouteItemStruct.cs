/*
 * Defines two route records that travel both through protobuf and through Json.NET opt-in
 * attributes, and also through hand-written methods that copy them to and from a JObject.
 * RouteOutputStruct holds run counters, endpoint marks and a list of RouteItemStruct entries. Its
 * Serialize hands each entry to the entry's own Serialize and nests the results in an array. Its
 * Deserialize builds a fresh RouteItemStruct for each array element and appends it. The attribute
 * path and the JObject path do not carry the same set of members.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;


namespace DalmeTo
{
    /// <summary>
    /// One route step: the marks it runs between, several angles, an entry direction and movement
    /// strings.
    /// </summary>
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    public class RouteItemStruct
    {
        /// <summary>
        /// Has no attributes, so protobuf and attribute-driven Json.NET skip it; only the
        /// hand-written Serialize and Deserialize carry it, under the key "ID".
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Carried by the attribute path only; the hand-written JObject methods neither write nor
        /// read it.
        /// </summary>
        [ProtoMember(1)]
        [JsonProperty]
        public string IDStr { get; set; }

        [ProtoMember(2)]
        [JsonProperty]
        public string PathID { get; set; }

        [ProtoMember(3)]
        [JsonProperty]
        public string FromMark { get; set; }

        [ProtoMember(4)]
        [JsonProperty]
        public string ToMark { get; set; }

        [ProtoMember(5)]
        [JsonProperty]
        public double CurAgvAngle { get; set; }

        [ProtoMember(6)]
        [JsonProperty]
        public double CurPalletAngle { get; set; }

        [ProtoMember(7)]
        [JsonProperty]
        public double TargetAgvAngle { get; set; }

        [ProtoMember(8)]
        [JsonProperty]
        public double RotateAngle { get; set; }

        [ProtoMember(9)]
        [JsonProperty]
        public double WorkAngle { get; set; }

        [ProtoMember(10)]
        [JsonProperty]
        public double TargetPalletAngle { get; set; }

        [ProtoMember(11)]
        [JsonProperty]
        public double PalletRotateAngle { get; set; }

        [ProtoMember(12)]
        [JsonProperty]
        public InFromEnum InFrom { get; set; }

        [ProtoMember(13)]
        [JsonProperty]
        public string RotateMovementStr { get; set; }

        [ProtoMember(14)]
        [JsonProperty]
        public string PalletRotateMovementStr { get; set; }

        /// <summary>
        /// Starts empty, not null, so Serialize can join it without a null check.
        /// </summary>
        [ProtoMember(15)]
        [JsonProperty]
        public List<string> PassMovementsStr { get; set; } = new List<string>();

        /// <summary>
        /// Writes every field under its own property name, except IDStr, which is not written.
        /// </summary>
        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("ID", ID.ToString()));
            jobj.Add(new JProperty("PathID", PathID));
            jobj.Add(new JProperty("FromMark", FromMark));
            jobj.Add(new JProperty("ToMark", ToMark));
            jobj.Add(new JProperty("CurAgvAngle", CurAgvAngle));
            jobj.Add(new JProperty("TargetAgvAngle", TargetAgvAngle));
            jobj.Add(new JProperty("CurPalletAngle", CurPalletAngle));
            jobj.Add(new JProperty("RotateAngle", RotateAngle));
            jobj.Add(new JProperty("WorkAngle", WorkAngle));
            jobj.Add(new JProperty("TargetPalletAngle", TargetPalletAngle));
            jobj.Add(new JProperty("PalletRotateAngle", PalletRotateAngle));
            // The enum goes out as its integer value, and Deserialize casts it back.
            jobj.Add(new JProperty("InFrom", (int)InFrom));
            jobj.Add(new JProperty("RotateMovementStr", RotateMovementStr));
            jobj.Add(new JProperty("PalletRotateMovementStr", PalletRotateMovementStr));
            // The list is flattened to one comma-joined string. For example, ["a","b"] becomes
            // "a,b", and an empty list becomes "".
            jobj.Add(new JProperty("PassMovementsStr", string.Join(",", PassMovementsStr)));
            return jobj;
        }

        /// <summary>
        /// Reads each key with the indexer, so any missing key throws instead of keeping the
        /// current value. PassMovementsStr is replaced, not appended to.
        /// </summary>
        public void Deserialize(JObject jobj)
        {
            PathID = jobj["PathID"].ToObject<string>();
            // Parses the string written by Serialize back into a Guid; IDStr is left as it was.
            ID = jobj["ID"].ToObject<Guid>();
            FromMark = jobj["FromMark"].ToObject<string>();
            ToMark = jobj["ToMark"].ToObject<string>();
            CurAgvAngle = jobj["CurAgvAngle"].ToObject<double>();
            TargetAgvAngle = jobj["TargetAgvAngle"].ToObject<double>();
            CurPalletAngle = jobj["CurPalletAngle"].ToObject<double>();
            RotateAngle = jobj["RotateAngle"].ToObject<double>();
            WorkAngle = jobj["WorkAngle"].ToObject<double>();
            TargetPalletAngle = jobj["TargetPalletAngle"].ToObject<double>();
            PalletRotateAngle = jobj["PalletRotateAngle"].ToObject<double>();
            InFrom = (InFromEnum)jobj["InFrom"].ToObject<int>();
            RotateMovementStr = jobj["RotateMovementStr"].ToObject<string>();
            PalletRotateMovementStr = jobj["PalletRotateMovementStr"].ToObject<string>();
            var passMovementsStr = jobj["PassMovementsStr"].ToObject<string>();
            // RemoveEmptyEntries turns "" back into an empty list and drops empty entries. An
            // entry that itself held a comma comes back as several entries.
            string[] passMovementsStrArr = passMovementsStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            PassMovementsStr = passMovementsStrArr.ToList();
        }
    }


    /// <summary>
    /// 路径输出结构体
    /// </summary>
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    public class RouteOutputStruct
    {

        /// <summary>
        /// Names the vehicle the route was solved for.
        /// </summary>
        [ProtoMember(1)]
        [JsonProperty]
        public string AgvName { get; set; }


        [ProtoMember(2)]
        [JsonProperty]
        public int GenerateNumber { get; set; } = 0;          //生成数量



        [ProtoMember(3)]
        [JsonProperty]
        public int CalcRatioDistCount { get; set; } = 0;     //比例距离计算次数



        [ProtoMember(4)]
        [JsonProperty]
        public int RemoveViVisCount { get; set; } = 0;      //剔除-可见性计算次数



        /// <summary>
        /// Starts at -1.0, which stays in place until a run stores a solve time.
        /// </summary>
        [ProtoMember(5)]
        [JsonProperty]
        public double CostTime { get; set; } = -1.0;                    //求解路径花费时间(秒)




        [ProtoMember(6)]
        [JsonProperty]
        public int CalcAreaLockCount { get; set; } = 0;



        [ProtoMember(7)]
        [JsonProperty]
        public int CalcCargoAreaLockCount { get; set; } = 0;



        [ProtoMember(8)]
        [JsonProperty]
        public int CurrentDepth { get; set; } = 0;     //最后的节点深度



        /// <summary>
        /// Only this string form is carried by protobuf and attribute JSON. The hand-written
        /// JObject methods use RecordTime instead.
        /// </summary>
        [ProtoMember(9)]
        [JsonProperty]
        public string RecordTimeStr { get; set; }     //计算时间

        /// <summary>
        /// Has no attributes, so only the hand-written Serialize and Deserialize carry it, as a
        /// DateTime under "RecordTime".
        /// </summary>
        public DateTime RecordTime { get; set; }     //计算时间



        [ProtoMember(10)]
        [JsonProperty]
        public string SrcMark { get; set; }



        [ProtoMember(11)]
        [JsonProperty]
        public string DestMark { get; set; }



        [ProtoMember(12)]
        [JsonProperty]
        public string TaskID { get; set; }


        /// <summary>
        /// Carried only by attribute-driven JSON: it has no ProtoMember, and the hand-written
        /// methods do not touch it.
        /// </summary>
        [JsonProperty]
        public int Idx { get; set; }










        /// <summary>
        /// Starts empty so Serialize can loop over it and Deserialize can append to it without a
        /// null check.
        /// </summary>
        [ProtoMember(13)]
        [JsonProperty]
        public List<RouteItemStruct> Routes { get; set; } = new List<RouteItemStruct>();




        /// <summary>
        /// Mirrors the fields into a JObject and nests each route's own Serialize output in a
        /// "Routes" array. Idx and RecordTimeStr are not written.
        /// </summary>
        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("AgvName", AgvName));
            jobj.Add(new JProperty("GenerateNumber", GenerateNumber));
            jobj.Add(new JProperty("CalcRatioDistCount", CalcRatioDistCount));
            jobj.Add(new JProperty("RemoveViVisCount", RemoveViVisCount));
            jobj.Add(new JProperty("CostTime", CostTime));
            jobj.Add(new JProperty("CalcAreaLockCount", CalcAreaLockCount));
            jobj.Add(new JProperty("CalcCargoAreaLockCount", CalcCargoAreaLockCount));
            jobj.Add(new JProperty("CurrentDepth", CurrentDepth));
            // Stored as a DateTime token, which Deserialize reads back with ToObject<DateTime>.
            jobj.Add(new JProperty("RecordTime", RecordTime));
            jobj.Add(new JProperty("SrcMark", SrcMark));
            jobj.Add(new JProperty("DestMark", DestMark));
            jobj.Add(new JProperty("TaskID", TaskID));
            JArray routeArr = new JArray();
            // Keeps list order, so the routes come back in the same sequence.
            foreach (var route in Routes) routeArr.Add(route.Serialize());
            jobj.Add(new JProperty("Routes", routeArr));

            
            return jobj;
        }

        /// <summary>
        /// Every scalar key must be present, or the indexer returns null and the ToObject call
        /// throws. "Routes" may be absent, in which case the list keeps whatever it held.
        /// </summary>
        public void Deserialize(JObject jobj)
        {
            AgvName = jobj["AgvName"].ToObject<string>();
            GenerateNumber = jobj["GenerateNumber"].ToObject<int>();
            CalcRatioDistCount = jobj["CalcRatioDistCount"].ToObject<int>();
            RemoveViVisCount = jobj["RemoveViVisCount"].ToObject<int>();
            CostTime = jobj["CostTime"].ToObject<double>();
            CalcAreaLockCount = jobj["CalcAreaLockCount"].ToObject<int>();
            CalcCargoAreaLockCount = jobj["CalcCargoAreaLockCount"].ToObject<int>();
            CurrentDepth = jobj["CurrentDepth"].ToObject<int>();
            RecordTime = jobj["RecordTime"].ToObject<DateTime>();
            SrcMark = jobj["SrcMark"].ToObject<string>();
            DestMark = jobj["DestMark"].ToObject<string>();
            TaskID = jobj["TaskID"].ToObject<string>();
            // Each element must be a JObject; otherwise the cast yields null and the nested
            // Deserialize throws.
            if (jobj["Routes"] != null)
            {
                var routesArrJobj = jobj["Routes"] as JArray;
                foreach (var route in routesArrJobj)
                {
                    var routeJobj = route as JObject;
                    RouteItemStruct rtis = new RouteItemStruct();
                    rtis.Deserialize(routeJobj);
                    // Appends rather than replaces, so calling Deserialize twice on one instance
                    // leaves both sets of routes in the list.
                    Routes.Add(rtis);
                }
            }
        }
    }
}
