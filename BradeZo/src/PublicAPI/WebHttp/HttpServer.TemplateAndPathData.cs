/*
 * Turns path geometry into Newtonsoft JSON objects for the HTTP API. GetTemplete reads a template
 * whose Data field holds a JSON array of saved path records, and copies the shape fields of each
 * record that has a non-empty model into an "items" list. GetPathData takes a live path view and
 * builds one flat object in stages: geometry for the view type, then the flags every path has,
 * then extra blocks for each role the path has (conveyor, wall, ground line, rail, door, window),
 * and last its endpoints and identity. The two methods share no state, and neither changes the
 * path or template it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.FileProviders;
using Microsoft.AspNetCore.StaticFiles;
using BradeZo.PublicAPI.WebHttp;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Drawing;
using BradeZo.Viewer.View.Controls;
using static BradeZo.Viewer.View.Controls.PolygonView;
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using BradeZo.Model;
using static BradeZo.Viewer.View.PathHelper;
using BradeZo.Items;

namespace BradeZo.PublicAPI.WebHttp
{
    public partial class HttpServer
    {
        /// <summary>
        /// Builds an object shaped like {name, items, count}. Data must parse as a JSON array of
        /// objects, and each object needs "ID" and "model" keys, while "GUID" is optional. A record
        /// whose model is an empty object {} adds nothing to items. For example, three records
        /// where one has model {} give two entries in items.
        /// </summary>
        public JObject GetTemplete(Model.Templete tempelete)
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("name", tempelete.Name));

            JArray jarr = new JArray();
            // JArray.Parse throws if Data is not valid JSON or is not an array, so the whole call
            // fails and nothing is returned.
            JArray paths = JArray.Parse(tempelete.Data);

            foreach (var item in paths)
            {
                var child = new JObject();
                // The "as" cast gives null when an element is not an object, and the ID read on
                // the next line then throws, so every element must be an object.
                JObject path = item as JObject;
                int id = path["ID"].ToObject<int>();
                INetwork network = null;
                // When a GUID is present, the first network in Global.Instance.Networks with that
                // GUID is looked up, and the result is null if none matches.
                if (path["GUID"] != null)
                {
                    var g = path["GUID"].ToObject<Guid>();
                    network = Global.Instance.Networks.Where(x => x.GUID == g).FirstOrDefault();
                }

                // HasValues is false for an empty object, which is how empty records are skipped.
                // A record with no "model" key at all makes path["model"] null, and this check
                // then throws.
                if (path["model"].HasValues)
                {
                    var model = path["model"] as JObject;
                    var view = path["view"] as JObject;
                    // Type is written before the branches, so a type other than Line, Bezier or
                    // Arc still adds an entry that holds only "Type".
                    child.Add("Type", model["Type"].ToString());
                    if (model["Type"].ToString() == "Line")
                    {
                        // Point values are copied as the text of the view tokens and are never
                        // parsed as points, so the output keeps whatever format the saved data
                        // used.
                        child.Add("P1", view["P1"].ToString());
                        child.Add("P2", view["P2"].ToString());
                    }
                    else if (model["Type"].ToString() == "Bezier")
                    {
                        child.Add("P1", view["P1"].ToString());
                        child.Add("P2", view["P2"].ToString());
                        child.Add("C1", view["C1"].ToString());
                        child.Add("C2", view["C2"].ToString());
                    }
                    else if (model["Type"].ToString() == "Arc")
                    {
                        child.Add("P1", view["P1"].ToString());
                        child.Add("P2", view["P2"].ToString());
                        // Radius is written as a string as well, so a stored number like 12.5
                        // comes out as the text "12.5".
                        child.Add("Radius", view["Radius"].ToString());
                        child.Add("Center", view["Center"].ToString());
                    }
                    jarr.Add(child);
                }
            }
            // items is filled only with records that passed the model check, while count comes
            // from the template itself, so the two need not agree.
            jobj.Add(new JProperty("items", jarr));
            jobj.Add(new JProperty("count", tempelete.Count));
            return jobj;
        }


        /// <summary>
        /// Builds the JSON for one path view. The first matching type branch adds "type" and its
        /// geometry, and a view of none of the four types gets no "type" key at all. The common
        /// fields and role blocks are then added in a fixed order. Start, end and middle points are
        /// turned into text with convertToString.
        /// </summary>
        public JObject GetPathData(IPath path){
            JObject jobj = new JObject();
            if (path as LineView != null)
            {
                jobj.Add(new JProperty("type", "line"));
            }
            else if (path as BezierView != null)
            {
                jobj.Add(new JProperty("type", "bezier"));
                jobj.Add(new JProperty("c1", (path as BezierView).C1.convertToString()));
                jobj.Add(new JProperty("c2", (path as BezierView).C2.convertToString()));
            }
            else if (path as ArcView != null)
            {
                jobj.Add(new JProperty("type", "arc"));
                jobj.Add(new JProperty("center", (path as ArcView).Center.convertToString()));
                // An arc is sent as center, radius and its two endpoint angles rather than as
                // endpoint coordinates.
                jobj.Add(new JProperty("radius", (path as ArcView).Radius));
                jobj.Add(new JProperty("p1Angle", (path as ArcView).P1Angle));
                jobj.Add(new JProperty("p2Angle", (path as ArcView).P2Angle));
            }
            else if (path as PolygonView != null)
            {
                jobj.Add(new JProperty("type", "polygon"));
                var p = path as PolygonView;
                JArray jarr = new JArray();
                // Each polygon segment becomes its own object. Every segment gets sp and ep at the
                // end, and only curves get extra fields before those.
                p.Polygons.Foreach(polygonChild =>
                {
                    var jPolygon=new JObject();
                    // A line segment carries only its sp and ep.
                    if(polygonChild.VerbType== PolygonInfo.VerbTypeEnum.Line)
                    {
                        jPolygon.Add(new JProperty("type", "line"));
                    }
                    else if (polygonChild.VerbType == PolygonInfo.VerbTypeEnum.Cubic)
                    {
                        jPolygon.Add(new JProperty("type", "bezier"));
                        // The cast to CubicClip is only checked through VerbType. If VerbType and
                        // the runtime type of Path differ, the cast gives null and reading C1
                        // throws.
                        jPolygon.Add(new JProperty("c1", ((polygonChild.Path as CubicClip).C1.Point.convertToString())));
                        jPolygon.Add(new JProperty("c2", ((polygonChild.Path as CubicClip).C2.Point.convertToString())));
                    }
                    else if (polygonChild.VerbType == PolygonInfo.VerbTypeEnum.Arc)
                    {
                        jPolygon.Add(new JProperty("type", "arc"));
                        jPolygon.Add(new JProperty("center", ((polygonChild.Path as ArcClip).Center.convertToString())));
                        jPolygon.Add(new JProperty("radius", (polygonChild.Path as ArcClip).Radius));
                        // Arc segments take their angles from RadianOriginP1 and RadianOriginP2,
                        // and these go under the same p1Angle and p2Angle keys that whole arcs
                        // use.
                        jPolygon.Add(new JProperty("p1Angle", (polygonChild.Path as ArcClip).RadianOriginP1));
                        jPolygon.Add(new JProperty("p2Angle", (polygonChild.Path as ArcClip).RadianOriginP2));
                    }
                    jPolygon.Add(new JProperty("sp", polygonChild.Path.StartPoint.Point.convertToString()));
                    jPolygon.Add(new JProperty("ep", polygonChild.Path.EndPoint.Point.convertToString()));
                    jarr.Add(jPolygon);
                });
                jobj.Add(new JProperty("polygons", jarr));
            }
            // True when any station on the path has a non-zero warehouse row or column. For
            // example, row 0 with column 3 counts. A path with no stations gives false.
            jobj.Add(new JProperty("inWarehouse", path.StationInfos.Where(x => x.StationModel.WareHouseRow != 0 || x.StationModel.WareHouseColumn != 0).Any()));
            // Reading Network.GUID needs path.Model and its Network to be set, or this line
            // throws.
            jobj.Add(new JProperty("netId", path.Model.Network.GUID));
            jobj.Add(new JProperty("direction", path.Direction));
            jobj.Add(new JProperty("ealig", path.Model.EnableAreaLocksInGlobal));
            jobj.Add(new JProperty("ocwr", path.Model.OnlyCollisionWithRotate));
            jobj.Add(new JProperty("asWall", path.AsWall));
            jobj.Add(new JProperty("asDoor", path.AsDoor));
            jobj.Add(new JProperty("asWindow", path.AsWindow));
            jobj.Add(new JProperty("asGroundLine", path.AsGroundLine));
            jobj.Add(new JProperty("asRail", path.AsRail));
            jobj.Add(new JProperty("isConveyor", path.IsConveyor));
            // Conveyor settings. Lengths pass through ToPixelSize, while the roller spacing, the
            // cut flag and the colors are sent as stored, with colors as their ToString text.
            if (path.IsConveyor)
            {
                jobj.Add(new JProperty("conveyorType", path.ConveyorType));                          //類型
                jobj.Add(new JProperty("conveyorWidth", Model.API.ToPixelSize(path.ConveyorWidth)));      //整體寬度
                jobj.Add(new JProperty("sideBoardHeight", Model.API.ToPixelSize(path.SideBoardHeight))); //側板高度
                jobj.Add(new JProperty("distWithGround", Model.API.ToPixelSize(path.DistWithGround)));   //離地高度
                jobj.Add(new JProperty("gunTongSpace", path.GunTongSpace));                                //滾筒間隔
                jobj.Add(new JProperty("gunTongRadius", Model.API.ToPixelSize(path.GunTongRadius)));      //滾筒半徑
                jobj.Add(new JProperty("cutOtherConveyor", path.CutOtherConveyor));                        //切割其他輸送線
                jobj.Add(new JProperty("deskLegColor", path.DeskLegColor.ToString()));                     //桌腳顏色
                jobj.Add(new JProperty("sideColor", path.SideColor.ToString()));                           //側面主顏色
                jobj.Add(new JProperty("mainColor", path.MainColor.ToString()));                           //主體顏色
                jobj.Add(new JProperty("bottomBoardColor", path.BottomBoardColor.ToString()));            //底板顏色

                // Only Bezier and line conveyors get roller points and side outlines. Arc and
                // polygon conveyors get just the settings above.
                if (path as BezierView != null)
                {
                    // GetGunTongPointsString already gives one string, and it is stored as is
                    // under "points".
                    jobj.Add(new JProperty("points", (path as BezierView).GetGunTongPointsString()));
                    {
                        // ConveyorPath1 may be null, and the ?. then skips ForEach, so "side1" is
                        // still added as an empty array. The blocks below follow the same rule.
                        JArray jarr1 = new JArray();
                        (path as BezierView).ConveyorPath1?.ForEach(c => 
                        {                                                  //左側圖形資料
                            // Each side shape goes in through its own Serialize result, so what
                            // each element looks like depends on that method.
                            jarr1.Add(c.Serialize());
                        });
                        jobj.Add(new JProperty("side1", jarr1));
                    }
                    {
                        JArray jarr1 = new JArray();
                        (path as BezierView).ConveyorPath2?.ForEach(c =>
                        {                                                  //右側圖形資料
                            jarr1.Add(c.Serialize());
                        });
                        jobj.Add(new JProperty("side2", jarr1));
                    }
                    {
                        JArray jarr1 = new JArray();
                        (path as BezierView).ConveyorPath1Points?.ForEach(pointStr =>
                        {
                            jarr1.Add(pointStr);
                        });
                        jobj.Add(new JProperty("side1P", jarr1));             //左側關鍵點
                    }
                    {
                        JArray jarr1 = new JArray();
                        (path as BezierView).ConveyorPath2Points?.ForEach(pointStr =>
                        {
                            jarr1.Add(pointStr);
                        });
                        jobj.Add(new JProperty("side2P", jarr1));             //右側關鍵點
                    }
                    {
                        JArray jarr1 = new JArray();
                        (path as BezierView).MainPathPoints?.ForEach(pointStr =>
                        {
                            jarr1.Add(pointStr);
                        });
                        // "mainP" is only written for Bezier conveyors, and the line branch below
                        // has no matching key.
                        jobj.Add(new JProperty("mainP", jarr1));              //主區域帶刪去的關鍵點
                    }
                    {
                        JArray jarr1 = new JArray();
                        (path as BezierView).ConveyorPath1RemovesPoints?.ForEach(pointStr =>
                        {
                            jarr1.Add(pointStr);
                        });
                        // The points to remove from each side are sent as lists apart from the
                        // kept side points in side1P and side2P.
                        jobj.Add(new JProperty("removeSide1P", jarr1));       //左側要須除的關鍵點
                    }
                    {
                        JArray jarr1 = new JArray();
                        (path as BezierView).ConveyorPath2RemovesPoints?.ForEach(pointStr =>
                        {
                            jarr1.Add(pointStr);
                        });
                        jobj.Add(new JProperty("removeSide2P", jarr1));       //右側要須除的關鍵點
                    }
                }
                // Same layout as the Bezier branch, but taken from the line view and without
                // "mainP".
                if (path as LineView != null)
                {
                    jobj.Add(new JProperty("points", (path as LineView).GetGunTongPointsString()));
                    {
                        JArray jarr1 = new JArray();
                        (path as LineView).ConveyorPath1?.ForEach(c =>
                        {
                            jarr1.Add(c.Serialize());
                        });
                        jobj.Add(new JProperty("side1", jarr1));
                    }
                    {
                        JArray jarr1 = new JArray();
                        (path as LineView).ConveyorPath2?.ForEach(c =>
                        {
                            jarr1.Add(c.Serialize());
                        });
                        jobj.Add(new JProperty("side2", jarr1));
                    }
                    {
                        JArray jarr1 = new JArray();
                        (path as LineView).ConveyorPath1Points?.ForEach(pointStr =>
                        {
                            jarr1.Add(pointStr);
                        });
                        jobj.Add(new JProperty("side1P", jarr1));
                    }
                    {
                        JArray jarr1 = new JArray();
                        (path as LineView).ConveyorPath2Points?.ForEach(pointStr =>
                        {
                            jarr1.Add(pointStr);
                        });
                        jobj.Add(new JProperty("side2P", jarr1));
                    }
                    {
                        JArray jarr1 = new JArray();
                        (path as LineView).ConveyorPath1RemovesPoints?.ForEach(pointStr =>
                        {
                            jarr1.Add(pointStr);
                        });
                        jobj.Add(new JProperty("removeSide1P", jarr1));
                    }
                    {
                        JArray jarr1 = new JArray();
                        (path as LineView).ConveyorPath2RemovesPoints?.ForEach(pointStr =>
                        {
                            jarr1.Add(pointStr);
                        });
                        jobj.Add(new JProperty("removeSide2P", jarr1));
                    }
                }
            }
            //牆壁的參數設置
            if (path.AsWall)
            {
                // Wall heights, thicknesses and net sizes go through ToPixelSize, while alpha and
                // bar interval are sent as stored.
                jobj.Add(new JProperty("wallHeight", Model.API.ToPixelSize(path.WallHeight)));               // 設置牆壁高度
                jobj.Add(new JProperty("wallThickness", Model.API.ToPixelSize(path.WallThickness)));           // 設置牆壁厚度
                // The wall type enum is sent as its number, so clients must match on the integer
                // and not on a name.
                jobj.Add(new JProperty("asWallType", (int)path.AsWallType));             // 設置牆壁類較
                jobj.Add(new JProperty("wallAlpha", path.WallAlpha));               // 設置牆壁透明度
                jobj.Add(new JProperty("mainColor", path.MainColor.ToString()));              // 設置牆壁主體塗裝顏色
                jobj.Add(new JProperty("barColor", path.BarColor.ToString()));              // 設置牆壁橫格柵欄顏色
                jobj.Add(new JProperty("wallBottomColor", path.WallBottomColor.ToString()));        // 設置牆壁底座顏色
                jobj.Add(new JProperty("netUnitWidth", Model.API.ToPixelSize(path.NetUnitWidth)));
                jobj.Add(new JProperty("netUnitHeight", Model.API.ToPixelSize(path.NetUnitHeight)));// 網狀格子高度
                jobj.Add(new JProperty("netBarInterval", path.NetBarInterval));                              // 柵欄間隔
                jobj.Add(new JProperty("netDistGround", Model.API.ToPixelSize(path.NetDistGround)));// 網狀格子離地高度
            }


            //地線的參數設置
            if (path.AsGroundLine)
            {
                // Ground line thickness is converted to pixels, and the color is sent as text.
                jobj.Add(new JProperty("groundLineThickness", Model.API.ToPixelSize(path.GroundLineThickness))); // 設置地線厚度
                jobj.Add(new JProperty("groundLineColor", path.GroundLineColor.ToString()));                  // 設置地線顏色
            }
            //導軌
            if (path.AsRail)
            {
                jobj.Add(new JProperty("mainColor", path.MainColor.ToString()));
                jobj.Add(new JProperty("railDistGround", Model.API.ToPixelSize(path.RailDistGround)));                                       // 設置導軌高度
                // When RailFromModule is null, the ?. gives null and the property is written as
                // JSON null.
                jobj.Add(new JProperty("railFromModule", path.RailFromModule?.ToString()));        // 設置導軌來自模塊
                jobj.Add(new JProperty("railWidth", Model.API.ToPixelSize(path.RailWidth)));                                               // 設置導軌寬
                jobj.Add(new JProperty("railHeight", Model.API.ToPixelSize(path.RailHeight)));                                              // 設置導軌高
                jobj.Add(new JProperty("rotationAngle", path.RotationAngle));                    // 設置導軌旋轉角度
                if (path as BezierView != null)
                {
                    // Rail samples are one string with each point on its own line, joined by CRLF,
                    // and not a JSON array.
                    jobj.Add(new JProperty("samples", string.Join("\r\n", ((BezierView)path).CalcSamples().Select(x => x.convertToString()))));  // 計算並設置樣本點
                }
                if (path as LineView != null)
                {
                    // A straight rail is sampled only at its two endpoints. For example, P1 and P2
                    // give a two-line string.
                    jobj.Add(new JProperty("samples", string.Join("\r\n", (new List<string>() { ((LineView)path).P1.convertToString(), ((LineView)path).P2.convertToString() }))));                                      // 設置樣本點
                }
                if (path as ArcView != null)
                {
                    // Polygon rails get no "samples" key, since only Bezier, line and arc views
                    // are handled here.
                    jobj.Add(new JProperty("samples", string.Join("\r\n", ((ArcView)path).CalcSamples().Select(x => x.convertToString()))));
                }
            }

            //門
            if (path.AsDoor)
            {
                jobj.Add(new JProperty("mainColor", path.MainColor.ToString()));                                      // 設置門主體塗裝顏色
                jobj.Add(new JProperty("doorHeight", Model.API.ToPixelSize(path.DoorHeight)));               // 設置門高度
                // The door type is sent as its enum number, while doorStatus is added as it is
                // stored.
                jobj.Add(new JProperty("doorType", (int)path.DoorType));                  // 設置門類型
                jobj.Add(new JProperty("doorStatus", path.DoorStatus));                  // 設置門狀態
            }
            //窗
            if (path.AsWindow)
            {
                jobj.Add(new JProperty("mainColor", path.MainColor.ToString()));                                       // 設置窗戶主體塗裝顏色
                jobj.Add(new JProperty("windowHeight", Model.API.ToPixelSize(path.WindowHeight)));             // 設置窗戶高度
                jobj.Add(new JProperty("windowDistGround", Model.API.ToPixelSize(path.WindowDistGround)));              // 設置窗戶離地高度
                // The window type is cast to int like the wall and door types, and the frame color
                // is sent as text.
                jobj.Add(new JProperty("windowType", (int)path.WindowType));                  // 設置窗戶類型
                jobj.Add(new JProperty("windowFrameColor", path.WindowFrameColor.ToString()));                   // 設置窗戶框架顏色
            }

            // These fields are added for every path, whatever its type or roles. The start and end
            // points come from method calls, and the middle point and key point come from
            // properties.
            jobj.Add(new JProperty("sp", path.GetStartPoint().convertToString()));
            jobj.Add(new JProperty("ep", path.GetEndPoint().convertToString()));
            jobj.Add(new JProperty("mp", path.MiddlePoint.convertToString()));
            // mpAngle is the angle of the path at its middle point, paired with "mp" above.
            jobj.Add(new JProperty("mpAngle", path.MiddlePointAngle));
            jobj.Add(new JProperty("keyPoint", path.KeyPoint.convertToString()));
            jobj.Add(new JProperty("name", path.Name));
            // The "guid" key holds path.Model.ID, not the network GUID that was sent as netId.
            jobj.Add(new JProperty("guid", path.Model.ID));
            // layerName is JSON null when the path has no layer.
            jobj.Add(new JProperty("layerName", path.Layer?.Name));
            return jobj;
        }
    }
}
