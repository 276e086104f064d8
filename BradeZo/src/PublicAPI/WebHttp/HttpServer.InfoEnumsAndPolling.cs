/*
 * Declares the command names the HTTP server exchanges with clients and runs two endless
 * background loops that keep server-side state current. One loop samples every Agv every 100 ms.
 * It appends a movement record whenever the Agv's key point has changed since the last sample, and
 * it keeps the last sampled point per Agv in a static dictionary until breakFlag is set. The other
 * loop rebuilds JSON snapshots of paths, stations and storage units every 500 ms, storing them in
 * static strings and per-storage caches so request handlers can return them without walking the
 * model. An IResult helper writes raw HTML with a byte-accurate UTF-8 length.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using Swashbuckle.AspNetCore.Filters;
using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Web;
using Point = System.Windows.Point;

namespace BradeZo.PublicAPI.WebHttp
{
    public partial class HttpServer
    {
        /// <summary>
        /// Direction argument for splitPath, given as its param1 (see the splitPath comment); the
        /// members have no explicit values, so they number 0, 1 and 2 in declaration order.
        /// </summary>
        public enum DirectionType
        {
            twoDirection, P1P2, P2P1
        }

        #region 发送信息枚举
        /// <summary>
        /// 需要交互的Agv信息
        /// </summary>

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum SendInfoEnum
        {
            /// <summary>
            /// 移动Agv至目的地
            /// </summary>
            [Description("移动Agv至目的地")]
            move,  //move,station1
            /// <summary>
            /// 找一辆车来站点
            /// </summary>
            [Description("找一辆车来站点")]
            getAgvCome, //getAgvCome station1
            /// <summary>
            /// 取送货
            /// </summary>
            [Description("取送货")]
            pickAndDrop, //pickAndDrop station2 station3
            /// <summary>
            /// 强制结束一个任务
            /// </summary>
            [Description("强制结束一个系统任务")]
            forceTaskDone, //forceTaskDone taskid
            /// <summary>
            /// JsonStringEnumConverter makes System.Text.Json read and write these members by name,
            /// so each member name is the command text clients send; renaming one breaks callers,
            /// and the implicit numeric values shift whenever a member is inserted above another.
            /// </summary>
            [Description("强制结束一个应用任务")]
            forceAppTaskDone, //forceAppTaskDone taskid
            /// <summary>
            /// 重新规划导航路线
            /// </summary>
            [Description("重新规划导航路线")]
            renavigate,   //重新规划导航路线
            /// <summary>
            /// 设置Agv属性
            /// </summary>
            [Description("设置Agv属性(包括自定义属性)")]
            setAgvProperty,  //@type:setVehicleProperty ID:xxx source:iot,web,websocket
            [Description("设置站点属性(包括自定义属性)")]
            setStationProperty, //@type:setStationProperty ID:xxx source:iot,web,websocket

            [Description("设置货物类型信息")]
            setCargoTypeInfo,
            [Description("设置货物信息")]
            setCargoInfo, 



            [Description("取货")]
            cargoTake,       //取货时 传入的位置是栈板位置
            [Description("全部卸货")]
            takeAllCargo,
            [Description("放置托盘")]
            placePallet,
            [Description("放置料架")]
            placeCargoCar,
            [Description("放置料框")]
            placeCargoBox,

            /// <summary>
            /// These four carry the same descriptions as takeAllCargo, placePallet, placeCargoCar
            /// and placeCargoBox, so anything that lists commands by Description shows duplicate
            /// labels and only the member name tells them apart.
            /// </summary>
            [Description("全部卸货")]
            takeAllCargoStation,
            [Description("放置托盘")]
            placePalletStation,
            [Description("放置料架")]
            placeCargoCarStation,
            [Description("放置料框")]
            placeCargoBoxStation,



            [Description("放货")]
            cargoPlace,
            [Description("改变Agv位置")]
            changeAgvLocation,       //@type:changeAgvLocation ID:xxx X1 Y1
            [Description("改变Agv角度")]
            changeAgvAngle,          //@type:changeAgvAngle ID:xxx X 

            [Description("设置对象属性")]
            setObjectProperty,

            [Description("设置全局属性")]
            setGlobalProperty,          //改变某属性 param:属性名称 volume:属性值


            [Description("改变货物区域角度")]
            changeCargoAreaAngle,       //改变角度
            [Description("上线")]
            onLine,
            [Description("下线")]
            offLine,
            
            [Description("删除一个元素")]
            removeUIObject,          //@removeUIObject:删除界面元素 
                                     //param0:元素类型 param1:该元素类型下的序号
                                     //type:removeUIObject param0:MapInfoTypeEnum  param1:对应的Id

            [Description("增加一个元素")]
            addUIObject,

            [Description("分割路径")]
            splitPath, //splitPath param:路径Id direction:分割后哪条路方向单行分割后第一段路和第二段路时单向传1或2 param1[默认值]:DirectionType ex: splitPath 6-7 1
            [Description("移动对象")]
            moveUIObject, //移动对象
            
            [Description("设置对象多个属性")]
            setMultiProperties,

            [Description("触发属性按钮")]
            triggerPropertyButton,

        }
        #endregion

        #region 获取地图信息
        /// <summary>
        /// 需要交互的地图信息
        /// </summary>


        #endregion

        #region 获取信息枚举
        /// <summary>
        /// 需要交互的Agv信息
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum GetInfoEnum
        {
            /// <summary>
            /// As with SendInfoEnum, the string converter makes each member name the literal query
            /// keyword on the wire, so names here must stay in step with clients.
            /// </summary>
            [Description("获取所有Agv")]
            getAgvs,  //getAgvs
            [Description("获取所有空闲Agv")]
            getFreeAgvs, //getFreeAgvs
            [Description("获取所有空闲且上线的Agv")]
            getFreeOnlineAgvs, //getFreeOnLineAgvs

            [Description("获取所有站点")]
            getStations, //getStations
            [Description("获取所有站点信息")]
            getStationsInfo, //getStationsInfo
            [Description("获取所有工作站点")]
            getWorkStations, //getWorkStations


            [Description("获取所有路径")]
            getPathsInfo, // getPathsInfo

            [Description("获取Agv信息")]
            getAgvInfo, //getAgvInfo AGV001

            [Description("获取所有Agv信息")]
            getAllAgvInfo, //getAllAgvInfo

            [Description("获取全部货物信息")]
            getAllCargosInfo,
            

            [Description("获取系统任务情况")]
            getSystemTaskInfo, //getSystemTaskInfo
            [Description("获取应用任务情况")]
            getAppTaskInfo, //getAppTaskInfo


            [Description("获取对象属性")]
            getObjectProperty, //getObjectProperty @taskID : xxx
            [Description("获取全局属性")]
            getGlobalProperty, //getGlobalProperty 名称 param : xxx

        }
        #endregion


        /// <summary>
        /// Last sampled key point per Agv; it is static, so every HttpServer instance shares it,
        /// and an entry is added the first time an Agv is seen.
        /// </summary>
        private static Dictionary<IAgv, Point> pointRecrod = new Dictionary<IAgv, Point>();
        /// <summary>
        /// 记录Agv的移动轨迹
        /// </summary>
        /// <returns></returns>
        private async Task RecordAgvMovementInfo()
        {
            while (true)
            {
                // The lambda is rebuilt each pass. A newly seen Agv starts with a default Point,
                // so its first sample is logged unless PointEquals(..., 1) treats its key point as
                // equal to (0,0).
                Action<Agv> action = (agv) =>
                {
                    if (!pointRecrod.ContainsKey(agv))
                    {
                        pointRecrod.Add(agv, new Point());
                    }
                    // A record is added only when PointEquals reports a difference, so a parked
                    // Agv adds nothing; the stored point is replaced after logging so the next
                    // pass compares against the last logged position.
                    if (!pointRecrod[agv].PointEquals(agv.View.KeyPoint, 1))
                    {
                        // The heading is converted from radians with RadianToAngle and each record
                        // is stamped with local time.
                        agv.MovementInfoAdd(new Agv.AgvMovementInfo(agv.View.KeyPoint.X, agv.View.KeyPoint.Y, agv.Radian.RadianToAngle(), DateTime.Now));
                        pointRecrod[agv] = agv.View.KeyPoint;
                    }
                };
                Global.Instance.Agvs.Foreach(action);
                await Task.Delay(100);
                // breakFlag is read only after the delay, so stopping can take up to one more 100
                // ms pass.
                if (breakFlag)
                    break;
            }
        }

        /// <summary>
        /// There is no break, so the loop runs for the life of the process and refreshes every 500
        /// ms.
        /// </summary>
        private static async Task GetInfoFromUL()
        {
            while (true)
            {
                // Each section is skipped while its collection is empty, and any exception inside
                // a section is swallowed; either way the previous snapshot stays in place until a
                // later pass succeeds.
                if (Global.Instance.Paths.Count > 0)
                {
                    try
                    {
                        JObject res = new JObject();
                        // Only paths flagged as conveyor, wall, door, ground line, rail or window
                        // are sent, and "sum" counts these filtered paths, not all paths.
                        var paths = Global.Instance.Paths.Where(x => x.IsConveyor || x.AsWall || x.AsDoor || x.AsGroundLine || x.AsRail || x.AsWindow).ToList();
                        res.Add(new JProperty("sum", paths.Count));
                        JArray jarr = new JArray();
                        foreach (var item in paths)
                        {
                            var agvInfo = GetPathSimpleData(item);
                            jarr.Add(agvInfo);
                        }
                        res.Add(new JProperty("paths", jarr));
                        SimplePathInfo = res.ToString();
                    }
                    catch
                    {

                    }
                }

                if (Global.Instance.Stations.Count > 0)
                {
                    try
                    {
                        {
                            JObject res = new JObject();
                            res.Add(new JProperty("sum", Global.Instance.Stations.Count));
                            JArray jarr = new JArray();
                            Global.Instance.Stations.Foreach((sta) =>
                            {
                                var staInfo = GetStationSimpleData(sta);
                                jarr.Add(staInfo);
                            });
                            res.Add(new JProperty("stations", jarr));
                            SimpleStasInfo = res.ToString();
                        }
                        {
                            // This second snapshot lists only stations with a changed cargo area,
                            // plus every main-elevator or warehouse-elevator station whether
                            // changed or not. Its "sum" is still the total station count: for
                            // example, 20 stations with 3 included gives sum 20 and three entries.
                            JObject res = new JObject();
                            res.Add(new JProperty("sum", Global.Instance.Stations.Count));
                            JArray jarrChanged = new JArray();
                            Global.Instance.Stations.Foreach((sta) =>
                            {
                                // RefreshChildrenStatus runs before Web_IsChanged is checked, so
                                // the check sees current child state.
                                sta.CargoAreas.Foreach(cargoArea => { cargoArea.RefreshChildrenStatus(); });
                                if (sta.CargoAreas.Where(x => x != null && x.Web_IsChanged()).Any() || sta.IsMainElevatorStation || sta.IsWareHouseElevator)
                                {
                                    var staInfo = GetStationSimpleData(sta);
                                    jarrChanged.Add(staInfo);
                                }
                            });
                            res.Add(new JProperty("stations", jarrChanged));
                            SimpleStasInfoChanged = res.ToString();
                        }
                    }
                    catch (Exception e)
                    {

                    }

                    
                }

                if (Global.Instance.Storages.Count > 0)
                {
                    try
                    {
                        // Each storage gets two fresh arrays per pass: WebCache1 with every unit
                        // and WebCache2 with only units whose cargo areas changed. Both are
                        // assigned after the unit walk finishes, so a throw partway leaves this
                        // storage and later ones with last pass's caches, while earlier storages
                        // are already updated.
                        foreach (var storage in Global.Instance.Storages)
                        {
                            JArray jarrChanged = new JArray();

                            JArray jarr = new JArray();
                            storage.StorageInfoStatus.Units.Foreach((unit) =>
                            {
                                JObject unitinfo = new JObject();
                                unitinfo.Add(new JProperty("id", unit.ToString()));
                                unitinfo.Add(new JProperty("xid", unit.XID));
                                unitinfo.Add(new JProperty("yid", unit.YID));
                                unitinfo.Add(new JProperty("zid", unit.ZID));
                                unitinfo.Add(new JProperty("enable", unit.Enable));
                                unitinfo.Add(new JProperty("connectByID", unit.ConnectByID));
                                unitinfo.Add(new JProperty("connectID", unit.ConnectID));

                                unit.CargoAreas.Foreach(cargoArea => { cargoArea.RefreshChildrenStatus(); });

                                JArray jarrCA = CommandRunHelper.GetCargoAreas(unit.CargoAreas);

                                unitinfo.Add(new JProperty("cargoAreas", jarrCA));
                                jarr.Add(unitinfo);

                                // The same unitinfo JObject is placed in both arrays.
                                if (unit.CargoAreas.Where(x => x != null && x.Web_IsChanged()).Any())
                                    jarrChanged.Add(unitinfo);
                            });

                            storage.WebCache1 = jarr;
                            storage.WebCache2 = jarrChanged;
                        }
                    }
                    catch
                    {
                    }


                }


                // Bumped once per pass, even when every section was skipped or failed.
                GlobalCargoAreasCount++;

                await Task.Delay(500);
            }
        }
    }

    public static class ResultsExtensions
    {
        /// <summary>
        /// Extension on IResultExtensions, so handlers call it as Results.Extensions.Html(markup);
        /// only the extensions argument is null-checked here.
        /// </summary>
        public static IResult Html(this IResultExtensions resultExtensions, string html)
        {
            ArgumentNullException.ThrowIfNull(resultExtensions, nameof(resultExtensions));
            return new HtmlResult(html);
        }
    }

    public class HtmlResult : IResult
    {
        private readonly string _html;

        public HtmlResult(string html)
        {
            _html = html;
        }

        public Task ExecuteAsync(HttpContext httpContext)
        {
            httpContext.Response.ContentType = "text/html";
            // The length is the UTF-8 byte count, matching WriteAsync's default UTF-8 encoding.
            // "é" is one char but two bytes, so using the string length would declare one byte too
            // few and cut off the body.
            httpContext.Response.ContentLength = Encoding.UTF8.GetByteCount(_html);
            return httpContext.Response.WriteAsync(_html);
        }
    }
}
