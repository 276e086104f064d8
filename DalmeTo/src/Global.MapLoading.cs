/*
 * Builds the in-memory map held by Model.Instance from one JSON string. CreateMapFunc deserializes
 * it into GetMapAsyncReturnInfo, copies the settings and appends each list to the model, then
 * turns the string forms of IDs, positions and cross-references into Guids, points and object
 * links. Stations and paths are sorted by UIdx before other records look them up with
 * BinarySearch, so those sorts must stay ahead of the lookups. Paths are linked and initialised
 * before stations get their path links, the pocket analysis and their neighbour lists. AGVs are
 * initialised last, and MapIsReady is set at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using CommonStruct;

namespace DalmeTo
{
    public static partial class Global
    {
        /// <summary>
        /// Carries the whole map, with protobuf field numbers 1 to 12 and opt-in JSON, so only the
        /// marked properties are read. The list properties start empty, so a payload that omits one
        /// still gives an empty list to the AddRange calls below. Model has no default and is read
        /// without a null check.
        /// </summary>
        [ProtoContract]
        [JsonObject(MemberSerialization.OptIn)]
        public class GetMapAsyncReturnInfo
        {
            /// <summary>
            /// Carries the map-wide settings; only its flags, Scale and CollisionAreaSize are
            /// copied into Model.Instance.
            /// </summary>
            [ProtoMember(1)]
            [JsonProperty]
            public Model Model { set; get; }
            [ProtoMember(2)]
            [JsonProperty]
            public List<Network> Networks { set; get; } = new List<Network>();
            [ProtoMember(3)]
            [JsonProperty]
            public List<AgvType> AgvTypes { set; get; } = new List<AgvType>();
            [ProtoMember(4)]
            [JsonProperty]
            public List<CargoAreaInfo> CargoAreaInfos { set; get; } = new List<CargoAreaInfo>();
            [ProtoMember(5)]
            [JsonProperty]
            public List<CargoInfo> CargoInfos { set; get; } = new List<CargoInfo>();
            [ProtoMember(6)]
            [JsonProperty]
            public List<ContainerInfo> ContainerInfos { set; get; } = new List<ContainerInfo>();
            [ProtoMember(7)]
            [JsonProperty]
            public List<StationStruct> Stations { set; get; } = new List<StationStruct>();
            [ProtoMember(8)]
            [JsonProperty]
            public List<LinePath> Lines { set; get; } = new List<LinePath>();
            [ProtoMember(9)]
            [JsonProperty]
            public List<BezierPath> Beziers { set; get; } = new List<BezierPath>();
            [ProtoMember(10)]
            [JsonProperty]
            public List<ArcPath> Arcs { set; get; } = new List<ArcPath>();
            [ProtoMember(11)]
            [JsonProperty]
            public List<AgvStruct> Agvs { set; get; } = new List<AgvStruct>();
            [ProtoMember(12)]
            [JsonProperty]
            public List<ControlArea> ControlAreas { set; get; } = new List<ControlArea>();
        }

        /// <summary>
        /// Each block depends on links made by an earlier one: stations need networks, paths need
        /// stations, station path links need sorted paths, and AGVs need stations. The movement and
        /// route singletons are initialised before anything is read.
        /// </summary>
        public static void CreateMapFunc(string str)
        {
            MovementModuleGlobal.Instance.Init();
            RouteAPICollection.Instance.Init();
            GetMapAsyncReturnInfo info = Newtonsoft.Json.JsonConvert.DeserializeObject<GetMapAsyncReturnInfo>(str);

            #region Model_基础数据
            Model.Instance.EnableCollisionArea = info.Model.EnableCollisionArea;
            Model.Instance.EnablePush = info.Model.EnablePush;
            Model.Instance.CollisionOnlyByPlan = info.Model.CollisionOnlyByPlan;
            // The shell's Scale: real metres per map unit (0.01 by default). Positions stay in the
            // map units they are sent in; sizes in metres reach them through ToPixelSize.
            Model.Instance.Scale = info.Model.Scale;
            Model.Instance.DontRoutingTest = info.Model.DontRoutingTest;
            Model.Instance.UseHardwareAcc = info.Model.UseHardwareAcc;
            Model.Instance.EnablePocketLine = info.Model.EnablePocketLine;
            Model.Instance.EnableSameDirectionRatio = info.Model.EnableSameDirectionRatio;
            Model.Instance.EnableResPoint = info.Model.EnableResPoint;
            Model.Instance.EnableFlowControl = info.Model.EnableFlowControl;
            Model.Instance.CollisionAreaSize = info.Model.CollisionAreaSize;
            Model.Instance.Networks.AddRange(info.Networks.ToList());
            foreach (Network item in info.Networks)
            {
                // Network is a reference type, so parsing IDStr after the AddRange still updates
                // the objects now held by Model.Instance.
                item.ID = new Guid(item.IDStr);
            }
            Model.Instance.AgvTypes.AddRange(info.AgvTypes.ToList());
            Model.Instance.CargoAreaInfos.AddRange(info.CargoAreaInfos.ToList());
            foreach (ICargoAreaInfo item in Model.Instance.CargoAreaInfos)
            {
                item.OwnerDot = item.OwnerDotS.ToPoint();
                item.PositionCache = item.PositionCacheS.ToPoint();
            }
            Model.Instance.CargoInfos.AddRange(info.CargoInfos.ToList());
            Model.Instance.ContainerInfos.AddRange(info.ContainerInfos.ToList());
            // Sorting by UIdx here is what lets BinarySearch find stations by UIdx when path
            // records are linked below.
            Model.Instance.Stations.AddRange(info.Stations.OrderBy(x => x.UIdx).ToList());
            Model.Instance.Agvs.AddRange(info.Agvs.ToList());

            // When enabled, a Mark of the form row-column-floor fills the warehouse location; for
            // example "12-4-B" gives row 12, column 4 and floor "B".
            if (readWareHouseLocationFromMark)
            {
                foreach (IStation sta in Model.Instance.Stations)
                {
                    string[] numberAll = sta.Mark.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    // Empty parts are dropped, so "12--4-B" still gives three parts. Marks with
                    // fewer than three parts leave the location fields as they were.
                    if (numberAll.Length >= 3)
                    {
                        // A non-numeric part is swallowed, and assignments made before it stay:
                        // "12-x-B" sets row 12 but neither column nor floor.
                        try
                        {
                            sta.WareHouseRow = Convert.ToInt32(numberAll[0]);
                            sta.WareHouseColumn = Convert.ToInt32(numberAll[1]);
                            sta.WareHouseFloor = numberAll[2];
                        }
                        catch
                        {

                        }
                    }
                }
                List<string> floorNumberAll = Model.Instance.Stations.Select(x => x.WareHouseFloor).Distinct().ToList();
                // Only when the payload brought no networks is one network created per distinct
                // floor, so that stations can be matched to a network by floor below.
                if (Model.Instance.Networks.Count == 0)
                {
                    foreach (string floorNumber in floorNumberAll)
                    {
                        Guid guid = System.Guid.NewGuid();
                        Model.Instance.Networks.Add(new Network
                        {
                            ID = guid,
                            IDStr = guid.ToString(),
                            WareHouseFloorNumber = floorNumber
                        });
                    }
                }
            }
            int stationIdx = 0;
            foreach (IStation sta in Model.Instance.Stations)
            {
                sta.ID = new Guid(sta.IDStr);
                sta.NetworkGUID = new Guid(sta.NetworkGUIDStr);
                // CurrentIdx is the station's position in the UIdx-sorted list; stations with UIdx
                // 7, 3 and 5 get CurrentIdx 2, 0 and 1.
                sta.CurrentIdx = stationIdx;
                sta.Position = sta.PositionS.ToPoint();
                // An empty or missing cargo-area string is replaced by "[]" so JArray.Parse gets
                // valid JSON.
                var cargoAreasJson = string.IsNullOrEmpty(sta.CargoAreasStr) ? "[]" : sta.CargoAreasStr;
                sta.CargoAreas = ModelHelper.ParseCargoAreas(JArray.Parse(cargoAreasJson));
                sta.Network = Model.Instance.Networks.Where(x => x.ID == sta.NetworkGUID).FirstOrDefault() as Network;
                // A station whose network GUID matches none falls back to the first network on the
                // same floor, which covers the per-floor networks created above.
                if (sta.Network == null)
                {
                    sta.Network = Model.Instance.Networks.Where(x => x.WareHouseFloorNumber == sta.WareHouseFloor).FirstOrDefault();
                }
                stationIdx++;
            }

            Model.Instance.Paths.AddRange(info.Lines.ToList());
            Model.Instance.Paths.AddRange(info.Beziers.ToList());
            Model.Instance.Paths.AddRange(info.Arcs.ToList());
            // Lines, Beziers and Arcs share one list, re-sorted by UIdx across all three kinds
            // because station path links are resolved below by BinarySearch on that key.
            Model.Instance.Paths = Model.Instance.Paths.OrderBy(x => x.UIdx).ToList();
            foreach (IPath path in Model.Instance.Paths)
            {
                // Path records name their stations by UIdx; each is looked up in the sorted
                // station list, and the relation number is cast to RelationTypeEnum, which the
                // zero-length line check below reads.
                foreach (var stationInfo in (path as PathStruct).StationInfosList)
                {
                    stationInfo.RelationType = (RelationTypeEnum)stationInfo.RelationTypeInt;
                    stationInfo.Station = Model.Instance.Stations.BinarySearch(x => x.UIdx, stationInfo.UIdx);
                    path.StationInfos.Add(stationInfo);
                }
            }
            foreach (IPath pathItem in Model.Instance.Paths)
            {
                // TypeStr picks which point strings to parse; a path with any other type string
                // skips point parsing but still gets IDs, links and Init.
                var typeStr = pathItem.TypeStr;
                if (typeStr == "Line")
                {
                    LinePath item = pathItem as LinePath;
                    item.P1 = item.P1S.ToPoint();
                    item.P2 = item.P2S.ToPoint();
                }
                else if (typeStr == "Bezier")
                {
                    BezierPath item = pathItem as BezierPath;
                    item.P1 = item.P1S.ToPoint();
                    item.P2 = item.P2S.ToPoint();
                    item.C1 = item.C1S.ToPoint();
                    item.C2 = item.C2S.ToPoint();
                }
                else if (typeStr == "Arc")
                {
                    ArcPath item = pathItem as ArcPath;
                    item.P1 = item.P1S.ToPoint();
                    item.P2 = item.P2S.ToPoint();
                    item.Center = item.CenterS.ToPoint();
                }

                pathItem.ID = new Guid(pathItem.IDStr);
                pathItem.NetworkGUID = new Guid(pathItem.NetworkGUIDStr);
                // ForbiddenAgvsStr is a comma list of AGV ID strings matched against IDStr; an ID
                // with no AGV adds a null entry.
                pathItem.ForbiddenAgvs.AddRange(pathItem.ForbiddenAgvsStr.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(x => Model.Instance.Agvs.FirstOrDefault(y => y.IDStr == x)).ToList());
                // An unmatched network GUID falls back to the first network, unlike stations,
                // which fall back by floor.
                pathItem.Network = Model.Instance.Networks.Where(x => x.ID == pathItem.NetworkGUID).FirstOrDefault() as Network;
                if (pathItem.Network == null)
                    pathItem.Network = Model.Instance.Networks.FirstOrDefault();
                var agvOnsStr = pathItem.AgvOnsStr;
                var agvNames = agvOnsStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // AGV names with no match add null entries to the list passed here.
                pathItem.SetAgvOnsInner(agvNames.Select(x => ModelHelper.GetAgv(x)).ToList());

                if (pathItem is LinePath lineTmp)
                {
                    // A line stored with both ends at one point takes its ends from its stations:
                    // the station with relation Index_0 supplies P1 and Index_1 supplies P2,
                    // before Init sees the geometry.
                    if (GeometryHelper.Dist(lineTmp.P1, lineTmp.P2) == 0)
                    {
                        pathItem.StationInfos.Foreach(stationInfo =>
                        {
                            if (stationInfo.RelationType == RelationTypeEnum.Index_0) lineTmp.P1 = stationInfo.Station.Position;
                            if (stationInfo.RelationType == RelationTypeEnum.Index_1) lineTmp.P2 = stationInfo.Station.Position;
                        });
                    }
                }
                pathItem.Init();
            }

            #region 将station的路径图从引索改成路径图

            foreach (IStation item in Model.Instance.Stations)
            {
                // Station path links are resolved only now, after Paths has been sorted and each
                // path initialised.
                foreach (var pathInfo in ((item as StationStruct).PathInfosList))
                {
                    pathInfo.Path = Model.Instance.Paths.BinarySearch(x => x.UIdx, pathInfo.UIdx);
                    item.PathInfos.Add(pathInfo);
                }
            }

            #endregion

            foreach (IAgv agv in Model.Instance.Agvs)
            {
                agv.ID = new Guid(agv.IDStr);
                // An AGV without a network GUID takes the first network's ID.
                agv.NetworkGUID = string.IsNullOrEmpty(agv.NetworkGUIDStr) ? Model.Instance.Networks.FirstOrDefault().ID : new Guid(agv.NetworkGUIDStr);
                agv.Position = agv.PositionS.ToPoint();
                var cargoAreasJson = string.IsNullOrEmpty(agv.CargoAreasStrs) ? "[]" : agv.CargoAreasStrs;
                agv.CargoAreas = ModelHelper.ParseCargoAreas(JArray.Parse(cargoAreasJson));
                agv.Network = Model.Instance.Networks.Where(x => x.ID == agv.NetworkGUID).FirstOrDefault() as Network;
                if (agv.Network == null)
                    agv.Network = Model.Instance.Networks.FirstOrDefault();
                // AgvType is matched by Name; the first type with that name is used.
                agv.AgvType = Model.Instance.AgvTypes.Where(x => x.Name == agv.AgvTypeName).FirstOrDefault();
                agv.Location = new LocationInfo();
                agv.Location.OnStation = ModelHelper.GetStation(agv.AgvOn);
                if (agv.Location.OnStation != null)
                {
                    // The AGV is added to its station's AgvOns only if it is not already there;
                    // when AgvOns is null the comparison is false, so nothing is added.
                    if (agv.Location.OnStation.AgvOns?.IndexOf(agv) == -1) agv.Location.OnStation.AgvOns?.Add(agv);
                }
            }

            // Items gathers AGVs, stations and paths so that control areas can find any of them by
            // ID.
            Model.Instance.Items.AddRange(Model.Instance.Agvs);
            Model.Instance.Items.AddRange(Model.Instance.Stations);
            Model.Instance.Items.AddRange(Model.Instance.Paths);

            // A control area covers the items whose IDs HitItemsStr lists; each of them lists the area too.
            foreach (ControlArea area in info.ControlAreas)
            {
                var hitIDs = area.HitItemsStr.Split(",", StringSplitOptions.RemoveEmptyEntries);
                // Matching compares each item's Guid.ToString() text, in lowercase hyphenated
                // form, exactly against the listed IDs, so IDs sent in another format do not
                // match.
                area.HitItems.AddRange(Model.Instance.Items.Where(x => hitIDs.Contains(x.ID.ToString())).ToList());
                area.HitItems.Foreach(x => x.ControlAreas.Add(area));
            }
            Model.Instance.ControlAreas.AddRange(info.ControlAreas);

            // The pocket analysis reads path.StationInfos and station.PathInfos, so it must run
            // after both are linked above.
            AnalysisPocketLines(); //口袋口相关

            #region 站点-其他站点
            foreach (IStation station in Model.Instance.Stations)
            {
                // RelationStations is rebuilt from the station's path links: for each path the
                // station lies on, GetPair's result is added when it is not null.
                station.RelationStations.Clear();
                if (station.RelationStations.Count == 0)  //每次比较麻烦,在这里处理好其他站点的信息
                {
                    station.PathInfos.Foreach(onPathInfo =>
                    {
                        IStation res = MapAnalysisInfoHelper.GetPair(onPathInfo, station);
                        if (res != null)
                            station.RelationStations.Add(res);
                    });
                }
            }
            #endregion

            // AGVs are initialised only after stations, paths, control areas and pocket lines are
            // in place.
            foreach (IAgv agv in Model.Instance.Agvs)
            {
                (agv as AgvStruct).Init();
            }

            // MapIsReady is set last, once every list is linked.
            Model.Instance.MapIsReady = true;
            #endregion
        }
    }
}
