/*
 * Builds Newtonsoft JSON objects that describe AGVs, networks, stations, paths and templates for
 * the HTTP server. Each method reads one model object and its view (AgvView, StationView or a path
 * view) and copies selected properties into a JObject. Cargo areas are always serialized through
 * CommandRunHelper.GetCargoAreas. The full AGV and station methods add geometry, live status and
 * elevator details. The Simple and Cargo variants emit smaller subsets under the same key names.
 * GetAgvData also changes state: it attaches a default 3D module to the AGV view when the view has
 * none.
 */
using BradeZo.Modules.Algorithm;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Items;

using BradeZo.Model.Commu;

using BradeZo.Modules.Information;
using BradeZo.Viewer.View.Controls;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

using BradeZo.Viewer.View;

namespace BradeZo.PublicAPI.WebHttp
{
    public partial class HttpServer
    {
        /// <summary>
        /// Produces the full AGV snapshot. It covers name, network, view geometry, rounded
        /// telemetry and warehouse flags, then adds the mesh matrix, 3D model, route marks, status,
        /// warnings, connection flags, animation frames and cargo areas, in that order.
        /// </summary>
        public JObject GetAgvData(IAgv agv)
        {
            // Later lines read SensorOffsetH, SensorOffsetV and MeshMatrix through this cast, so
            // the AGV's view must be an AgvView.
            var agvView = agv?.View as AgvView;
            var jAgv = new JObject {
                new JProperty("name", agv.Name),
                new JProperty("guid", agv.ID),
                new JProperty("network", agv.Network?.GUID),
                new JProperty("position", agv.View.KeyPoint.convertToString()),
                new JProperty("angle", System.Math.Round(agv.View.Radian.RadianToAngle(),2)),
                new JProperty("index", Global.Instance.Agvs.IndexOf(agv as Items.Agv)),
                new JProperty("width", agv.View.Size.Width),
                new JProperty("height", agv.View.Size.Height),
                new JProperty("widthReal", agv.Width.ToPixelSize()),
                new JProperty("heightReal", agv.Height.ToPixelSize()),
                new JProperty("layerName", agv.View.Layer?.Name),
                new JProperty("idle", agv.Idle),
                new JProperty("speed", System.Math.Round(agv.AgvInfo.Speed,2)),
                new JProperty("battery", System.Math.Round(agv.AgvInfo.BatteryCapacity,2)),
                new JProperty("voltage", System.Math.Round(agv.AgvInfo.BatteryVoltage,2)),
                new JProperty("sOffsetH", agvView.SensorOffsetH),
                new JProperty("sOffsetV", agvView.SensorOffsetV),
                new JProperty("agvOn", agv.AgvOn),
                new JProperty("isInWareHouse", agv.API.InWareHouse),
                new JProperty("isInWareHouseElevator", agv.API.InWareHouseElevator),
                new JProperty("inMainElevatorStation", agv.API.InMainElevatorStation), 
                new JProperty("whecf", agv.API.WareHouseElevatorCurrentFloor),
            };
            //3d矩阵
            JArray jarrMatrix = new JArray();
            // Each mesh matrix is serialized with SerializeToPixel into a JSON array, keeping the
            // order of MeshMatrix.
            agvView.MeshMatrix.Foreach(matrix =>
            {
                jarrMatrix.Add(matrix.SerializeToPixel());
            });
            jAgv.Add("matrix", jarrMatrix);
            // Creates the 3D module on first use and stores it on the view, so later calls
            // serialize the same instance instead of a fresh default each time.
            if ((agv.View as AgvView)._3DModule == null)
                (agv.View as AgvView)._3DModule = new _3DModuleInfo();
            jAgv.Add("_3dmodel", (agv.View as AgvView)._3DModule.Serialize());

            // An exception here ends this block silently. The keys after the failing one (marks,
            // status, warnings, location) are then missing, but the later connection, animation
            // and cargo keys are still added and the object is returned.
            try
            {
                JArray jarrListCargoInfos;
                string prevSItem = "";
                string curSItem = "";
                string nextSItem = "";

                // The mark point the AGV stands on is the fallback for curMark when the AGV has no
                // current route item.
                if (agv.Location?.OnMarkPoint != null)
                    curSItem = agv.Location?.OnMarkPoint?.MarkPointValueMirror;

                // When a route item exists it overrides the standing mark. Previous is the
                // previous item's in-station, current is this item's in-station and next is this
                // item's out-station. Missing marks stay as empty strings.
                if (agv.CurRouteItem != null)
                {
                    var prevIte = agv.CurRouteItem.Prev();
                    if (prevIte != null)
                        prevSItem = prevIte.InStation.MarkPointValueMirror;

                    curSItem = agv.CurRouteItem?.InStation.MarkPointValueMirror;
                    nextSItem = agv.CurRouteItem?.OutStation.MarkPointValueMirror;
                }

                jAgv.Add("prevMark", prevSItem);
                jAgv.Add("curMark", curSItem);
                jAgv.Add("nextMark", nextSItem);

                // With no current status the text "未知" is sent in place of a name.
                string sStatus = agv?.Status?.CurStatus == null ? "未知" : agv?.Status?.CurStatus?.Name;
                jAgv.Add("status", sStatus);

                // Only the message text of each carousel warning is sent.
                jarrListCargoInfos = new JArray(agv.AgvInfo.InfoWarningCarousel?.InfoWarnings.Select(x => x.Message));
                jAgv.Add("warnings", jarrListCargoInfos);

                // Formats the reported pose to three decimals. For example, X 12.34567, Y 3.2 and
                // angle 1.57079 become "X: 12.346  Y: 3.2  Yaw: 1.571". The string stays empty
                // when AgvInfo is null.
                string sLocation = "";
                if (agv?.AgvInfo != null)
                {
                    sLocation = $"X: {System.Math.Round(agv.AgvInfo.Location.X, 3)}  Y: {System.Math.Round(agv.AgvInfo.Location.Y, 3)}  Yaw: {System.Math.Round(agv.AgvInfo.Angle, 3)}";
                }
                jAgv.Add("location", sLocation);
            }
            catch { }


            // Three separate flags are sent: waitting from Waiting, online from Connectted and
            // onlineUser from OnLine.
            jAgv.Add("waitting", agv.Waiting);
            jAgv.Add("online", agv.Connectted);
            jAgv.Add("onlineUser", agv.OnLine);
            jAgv.Add("animates", agv.View.ConvertAnimateFrames());

            var jarrCargoAreas = CommandRunHelper.GetCargoAreas(agv.CargoAreas);
            jAgv.Add("palletAngle", agv.CargoPalletAngle);
            jAgv.Add("cargoAreas", jarrCargoAreas);
            return jAgv;
        }



        /// <summary>
        /// Sends only identity and cargo data (name, guid, palletAngle, cargoAreas). These match
        /// the cargo keys of GetAgvData, so cargo changes can be pushed without the full snapshot.
        /// </summary>
        public JObject GetAgvCargoData(IAgv agv)
        {
            var agvView = agv?.View as AgvView;
            var jAgv = new JObject {
                new JProperty("name", agv.Name),
                new JProperty("guid", agv.ID)
            };

            var jarrCargoAreas = CommandRunHelper.GetCargoAreas(agv.CargoAreas);
            jAgv.Add("palletAngle", agv.CargoPalletAngle);
            jAgv.Add("cargoAreas", jarrCargoAreas);
            return jAgv;
        }

        /// <summary>
        /// Sends the network GUID and its warehouse floor number under "whf".
        /// </summary>
        public JObject GetNetworkData(Items.Network network)
        {
            var jStation = new JObject {
                new JProperty("id", network.GUID),
                new JProperty("whf", network.WareHouseFloorNumber),
            };
            return jStation;
        }

        /// <summary>
        /// Produces the full station snapshot. It covers mark, network, StationView colours and
        /// style, geometry, warehouse row, column and floor, and relation marks, then adds elevator
        /// state, relation angles and cargo areas. The station must be a Station whose view is a
        /// StationView, because both casts are dereferenced.
        /// </summary>
        public JObject GetStationData(IStation station)
        {
            var jStation = new JObject {
                new JProperty("mark", station.MarkPointValueMirror),
                new JProperty("guid", station.ID),
                new JProperty("netId", station.Network.GUID),
                new JProperty("fillColor", (station.View as StationView).StationFillColor.convertToString()),
                new JProperty("strokeColor", (station.View as StationView).StationStrokeColor.convertToString()),
                new JProperty("viewType", (station.View as StationView).StationViewStyle),

                new JProperty("position", station.View.KeyPoint.convertToString()),
                new JProperty("width", station.View.Size.Width),
                new JProperty("height", station.View.Size.Height),
                new JProperty("layerName", station.View.Layer?.Name),
                new JProperty("whf", station.WareHouseFloor),
                new JProperty("whr", station.WareHouseRow),
                new JProperty("whc", station.WareHouseColumn),
                new JProperty("visible", station.View.Visible),
                new JProperty("iwhe", (station as Station).IsWareHouseElevator),
                new JProperty("iwhr", (station as Station).IsWareHouseRoad),
                new JProperty("relationStas", string.Join(",", (station as Station).RelationStations.Select(x => x.Mark))),
            };

            // Only main elevator stations report elevator state. The stored indices get one added,
            // so index 0 is sent as floor 1. elvatorAgvOn is an empty string when GetOnElevatorAgv
            // returns null.
            if ((station as Station).IsMainElevatorStation)
            {
                jStation.Add("elvatorFloor", (station as Station).CurrentOrderElevatorStasIndex + 1);
                jStation.Add("elvatorRunning", (station as Station).ElevatorRunning);
                jStation.Add("elvatorTargetFloor", (station as Station).TargetElevatorStasIndex + 1);
                var agv = (station as Station).GetOnElevatorAgv();
                jStation.Add("elvatorAgvOn", agv == null ? "" : agv.Name);
            }

            // The angle key is written only when the station has relations.
            if (station.RelationStations.Count > 0)
            {
                var angles = new List<double>();
                foreach (var item in station.RelationStations)
                {
                    // Radian is taken from the related station's key point toward this station's
                    // and converted with RadianToAngle.
                    var angle = item.View.KeyPoint.Radian(station.View.KeyPoint).RadianToAngle();

                    // A pair where both stations are warehouse elevators adds no angle.
                    if ((station as Station).IsWareHouseElevator && (item as Items.Station).IsWareHouseElevator)
                    {

                    }
                    else
                        angles.Add(System.Math.Round(angle,3));
                }
                // Duplicates are removed after rounding to three decimals, so 45.0001 and 45.0004
                // both round to 45 and appear once in the comma-separated list.
                angles = angles.Distinct().ToList();
                jStation.Add("angles", string.Join(",", angles));
            }

            var jarrCargoAreas = CommandRunHelper.GetCargoAreas(station.CargoAreas);
            jStation.Add("palletAngle", station.CargoPalletAngle);
            jStation.Add("cargoAreas", jarrCargoAreas);
            return jStation;
        }

        /// <summary>
        /// 获取路径的简略信息
        /// </summary>
        public static JObject GetPathSimpleData(IPath path)
        {
            // The geometry keys depend on the concrete view type. A LineView adds only its type. A
            // path of any other type gets no "type" key but still gets the common keys below.
            var jobj = new JObject();
            if (path is LineView)
            {
                jobj.Add("type", "line");
            }
            else if (path is BezierView line)
            {
                jobj.Add("type", "bezier");
                jobj.Add("c1", line.C1.convertToString());
                jobj.Add("c2", line.C2.convertToString());
            }
            else if (path is ArcView arc)
            {
                jobj.Add("type", "arc");

                jobj.Add("center", arc.Center.convertToString());
                jobj.Add("radius", arc.Radius);
                // ArcView angles come from P1Angle and P2Angle.
                jobj.Add("p1Angle", arc.P1Angle);
                jobj.Add("p2Angle", arc.P2Angle);

            }
            else if (path is PolygonView polygonVeiw)
            {
                jobj.Add("type", "polygon");
                var jarr = new JArray();
                // A polygon is sent as an ordered array of segments. Each segment carries its
                // type, any control points or arc data, and its start point sp and end point ep.
                polygonVeiw.Polygons.Foreach(polygonChild =>
                {
                    var jPoly = new JObject();
                    if (polygonChild.VerbType == PolygonView.PolygonInfo.VerbTypeEnum.Line)
                    {
                        jPoly.Add("type", "line");
                    }
                    else if (polygonChild.VerbType == PolygonView.PolygonInfo.VerbTypeEnum.Cubic)
                    {
                        jPoly.Add("type", "bezier");
                        var cubic = polygonChild.Path as PolygonView.CubicClip;
                        jPoly.Add("c1", cubic.C1.Point.convertToString());
                        jPoly.Add("c2", cubic.C2.Point.convertToString());
                    }
                    else if (polygonChild.VerbType == PolygonView.PolygonInfo.VerbTypeEnum.Arc)
                    {
                        jPoly.Add("type", "arc");
                        // Arc clips fill the same p1Angle and p2Angle keys from RadianOriginP1 and
                        // RadianOriginP2.
                        var arc = polygonChild.Path as PolygonView.ArcClip;
                        jPoly.Add("center", arc.Center.convertToString());
                        jPoly.Add("radius", arc.Radius);
                        jPoly.Add("p1Angle", arc.RadianOriginP1);
                        jPoly.Add("p2Angle", arc.RadianOriginP2);
                    }
                    // Start and end points are written for every segment. A segment whose VerbType
                    // is none of the three listed still gets sp and ep, but no "type" key.
                    jPoly.Add("sp", polygonChild.Path.StartPoint.Point.convertToString());
                    jPoly.Add("ep", polygonChild.Path.EndPoint.Point.convertToString());
                    jarr.Add(jPoly);
                });
                jobj.Add("polygons", jarr);

            }

            // These flags are always written, whatever the geometry type.
            jobj.Add("netId", path.Model.Network.GUID);
            jobj.Add("asWall", path.AsWall);
            jobj.Add("asDoor", path.AsDoor);
            jobj.Add("asWindow", path.AsWindow);
            jobj.Add("asGroundLine", path.AsGroundLine);
            jobj.Add("asRail", path.AsRail);
            jobj.Add("isConveyor", path.IsConveyor);

            // A conveyor always gets a conveyorCargos array, which is empty when it has no moving
            // cargo. conveyorType is written only when the array has at least one cargo, so an
            // empty conveyor has no conveyorType key.
            if (path.IsConveyor)
            {
                if (path.MovementCargos?.Count > 0)
                {
                    jobj.Add("conveyorType", (int)path.ConveyorType);
                    JArray jarr = new JArray();
                    path.MovementCargos.Foreach(info =>
                    {
                        jarr.Add(info.SerializeToWeb());
                    });
                    jobj.Add("conveyorCargos", jarr);
                }
                else
                {
                    jobj.Add("conveyorCargos", new JArray());
                }
            }
            if (path.AsWall)
            {
            }
            if (path.AsGroundLine)
            {
            }

            if (path.AsDoor)
            {
                // doorStatus appears only on paths marked as doors.
                jobj.Add("doorStatus", path.DoorStatus);
            }

            if (path.AsWindow)
            {

            }
            // The identifier comes from the path's model ID, while name and keyPoint come from the
            // path itself.
            jobj.Add("keyPoint", path.KeyPoint.convertToString());
            jobj.Add("name", path.Name);
            jobj.Add("guid", path.Model.ID);
            return jobj;
        }


        /// <summary>
        /// 获取站点的简略信息
        /// </summary>
        public static JObject GetStationSimpleData(IStation station)
        {
            // Lighter than GetStationData: it sends only mark, guid, network, elevator state and
            // cargo data, using the same keys and the same plus-one floor numbering.
            var jobj = new JObject {
                new JProperty("mark", station.MarkPointValueMirror),
                new JProperty("guid", station.ID),
                new JProperty("netId", station.Network.GUID)
            };
            if ((station as Station).IsMainElevatorStation)
            {
                jobj.Add("elvatorFloor", (station as Station).CurrentOrderElevatorStasIndex + 1);
                jobj.Add("elvatorRunning", (station as Station).ElevatorRunning);
                jobj.Add("elvatorTargetFloor", (station as Station).TargetElevatorStasIndex + 1);
                var agv = (station as Station).GetOnElevatorAgv();
                jobj.Add("elvatorAgvOn", agv == null ? "" : agv.Name);
            }
            var jarrCargoAreas = CommandRunHelper.GetCargoAreas(station.CargoAreas);
            jobj.Add("cargoAreas", jarrCargoAreas);
            jobj.Add("palletAngle", station.CargoPalletAngle);

            return jobj;
        }

        public JObject GetAllTemplete()
        {
            // Sends the number of templates, then one entry per template built by GetTemplete, in
            // collection order.
            var jobj = new JObject
            {
                new JProperty("sum", Model.TempleteCollection.Instance.Tempeletes.Count)
            };

            var jarr = new JArray();
            foreach (var temp in Model.TempleteCollection.Instance.Tempeletes)
            {
                var jtemp = GetTemplete(temp);
                jarr.Add(jtemp);
            }

            jobj.Add("tempeletes", jarr);
            return jobj;
        }
    }
}
