/*
 * Sends HTTP requests, hosts HTTP endpoints, and builds, saves and loads the map for the static
 * API class. Ajax turns any payload into text. The string overload then puts JSON fields in the
 * query for GET or writes the body for POST and PUT, and reports results through the success or
 * error callback. Http picks an address with GetLocalIpAddress and uses either the shared system
 * server on port 10001 or a fresh HttpCommu from CreateHttp. SupportCORS and WriteCorsAsync add
 * cross-origin headers to that server's responses. OutputMap writes layers, dots and items to JSON
 * in a form that InputMap reads back through AddLine, AddArc, AddBezier, AddStation and AddAgv,
 * and ClearAllMap empties the item list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.MsgBox;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BradeZo.Model
{
    public static partial class API
    {
        /// <summary>
        /// Converts the payload to text and passes it to the string overload; the call resolves
        /// there because dataString is declared as string. A string passes through unchanged,
        /// JObject and JArray are written indented, and any other object is serialized with
        /// JsonConvert.
        /// </summary>
        public static async Task Ajax(string method, string contentType, string url, object data, Action<string, HttpWebResponse>? success, Action<string, HttpWebResponse>? error = null, Action<HttpWebRequest>? before = null)
        {
            string dataString = "";
            try
            {
                if (data is string)
                {
                    dataString = (string)data;
                }
                else if (data is JObject)
                {
                    dataString = ((JObject)data).ToString(Formatting.Indented);
                }
                else if (data is JArray)
                {
                    dataString = ((JArray)data).ToString(Formatting.Indented);
                }
                else
                {
                    dataString = JsonConvert.SerializeObject(data, Formatting.Indented);
                }
            }
            catch
            {
                // If conversion throws, error gets "数据不正确" with a null response and no request is
                // made.
                error?.Invoke("数据不正确", null);
                return;
            }
            await Ajax(method, contentType, url, dataString, success, error, before);
        }

        /// <summary>
        /// Returns true only when JObject.Parse succeeds and false on a JsonReaderException; any
        /// other exception reaches the caller. Ajax calls it only with non-empty text.
        /// </summary>
        internal static bool IsValidJsonObject(string jsonString)
        {
            try
            {
                var jobj = Newtonsoft.Json.Linq.JObject.Parse(jsonString);
                return true;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false;
            }
        }

        public static async Task Ajax(string method, string contentType, string url, string data, Action<string, HttpWebResponse>? success, Action<string, HttpWebResponse>? error = null, Action<HttpWebRequest>? before = null)
        {
            // Returns without calling either callback when method or url is empty, or when the
            // method is not POST, GET, DELETE or PUT in any letter case.
            if (string.IsNullOrEmpty(method) || string.IsNullOrEmpty(url))
                return;
            string methodUpper = method.ToUpper();
            if (methodUpper != "POST" && methodUpper != "GET" && methodUpper != "DELETE" && methodUpper != "PUT")
                return;
            string contentTypeConv = "";
            if (string.IsNullOrEmpty(contentType))
                contentTypeConv = "application/json";
            else
                contentTypeConv = contentType;
            if (methodUpper == "GET")
            {
                try
                {
                    if (!string.IsNullOrEmpty(data))
                    {
                        var isValid = IsValidJsonObject(data);
                        if (isValid)
                        {
                            List<string> strs = new List<string>();
                            JObject jobj = JObject.Parse(data);
                            foreach (var jitem in jobj)
                            {
                                string key = jitem.Key;
                                var value = jitem.Value;
                                var strTmp = $"{key}={value.ToString()}";
                                strs.Add(strTmp);
                            }
                            string queryString = string.Join('&', strs);
                            if (url.EndsWith("?") == false)
                                url = url + "?" + queryString;
                            else
                                url += queryString;
                        }
                    }
                }
                catch
                {
                }

            }
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // ContentLength starts at 0, so GET and DELETE send no body; DELETE uses data neither
            // as query nor as body. POST and PUT replace it with the byte count before the request
            // stream is opened.
            request.ContentLength = 0;
            request.ContentType = contentTypeConv;
            try
            {
                // before may change headers or other request settings before anything is sent. If
                // it throws, error gets the message and no request is sent.
                before?.Invoke(request);
            }
            catch (Exception ex)
            {
                error?.Invoke(ex.Message, null);
                return;
            }
            if (methodUpper == "POST" || methodUpper == "PUT")
            {
                // The body is UTF-8, so ContentLength counts bytes, not characters: "é" is one
                // character but two bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                request.ContentLength = bytes.Length;
                // Each ContinueWith returns the next stage's task and Unwrap flattens it, so the
                // await ends only after the success or error callback has run. A failure while
                // opening the stream, writing or reading the response goes to error with a null
                // response.
                await request.GetRequestStreamAsync().ContinueWith((streamTask) =>
                {
                    try
                    {
                        var requestStream = streamTask.Result;
                        return requestStream.WriteAsync(bytes, 0, bytes.Length).ContinueWith((i) =>
                        {
                            try
                            {
                                // Rethrows a failed write so that it reaches the catch below
                                // instead of going on to request the response.
                                i.GetAwaiter().GetResult();
                                return request.GetResponseAsync().ContinueWith((rsp) =>
                                {
                                    try
                                    {
                                        // With HttpWebRequest an HTTP error status faults
                                        // GetResponseAsync. rsp.Result then throws and error gets
                                        // the message instead of success getting the body.
                                        var resp = (rsp.Result as HttpWebResponse);
                                        using (var reader = new StreamReader(resp?.GetResponseStream()))
                                        {
                                            success?.Invoke(reader.ReadToEnd(), resp);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        error?.Invoke(ex.Message, null);
                                    }
                                });
                            }
                            catch (Exception ex)
                            {
                                error?.Invoke(ex.Message, null);
                                return Task.CompletedTask;
                            }
                        }).Unwrap();
                    }
                    catch (Exception ex)
                    {
                        error?.Invoke(ex.Message, null);
                        return Task.CompletedTask;
                    }
                }).Unwrap();
            }
            else
            {
                // GET and DELETE go straight to the response, with the same success and error
                // handling as the POST path.
                await request.GetResponseAsync().ContinueWith((rsp) =>
                {
                    try
                    {
                        var resp = (rsp.Result as HttpWebResponse);
                        using (var reader = new StreamReader(resp?.GetResponseStream()))
                        {
                            success?.Invoke(reader.ReadToEnd(), resp);
                        }
                    }
                    catch (Exception ex)
                    {
                        error?.Invoke(ex.Message, null);
                    }
                });
            }
        }

        /// <summary>
        /// Each server is named Http plus HttpNameIndex, read before the increment, so consecutive
        /// calls get consecutive numbers. It is kept in HttpCommus, where Http looks it up by Url.
        /// </summary>
        internal static HttpCommu CreateHttp(string url, bool skipInit = false)
        {
            var http = new HttpCommu($"Http{HttpNameIndex}", url, skipInit);
            HttpNameIndex++;
            HttpCommus.Add(http);
            return http;
        }

        /// <summary>
        /// Returns an empty JObject when the context or body is null, or when reading or parsing
        /// fails, so the result alone does not tell a missing body from bad JSON.
        /// </summary>
        public static async Task<JObject> AsJObject(this Microsoft.AspNetCore.Http.HttpContext context)
        {
            JObject jobj = new JObject();
            if (context == null || context?.Request?.Body == null)
                return jobj;
            try
            {
                using (var reader = new StreamReader(context?.Request?.Body, Encoding.UTF8))
                {
                    var jsonstring = await reader.ReadToEndAsync();
                    jobj = JObject.Parse(jsonstring);
                }
            }
            catch
            {
            }
            return jobj;
        }

        /// <summary>
        /// Same as AsJObject but for a JSON array; a body holding an object also yields an empty
        /// array, because JArray.Parse throws and the failure is swallowed.
        /// </summary>
        public static async Task<JArray> AsJArray(this Microsoft.AspNetCore.Http.HttpContext context)
        {
            JArray jarr = new JArray();
            if (context == null || context?.Request?.Body == null)
                return jarr;
            try
            {
                using (var reader = new StreamReader(context?.Request?.Body, Encoding.UTF8))
                {
                    var jsonstring = await reader.ReadToEndAsync();
                    jarr = JArray.Parse(jsonstring);
                }
            }
            catch
            {
            }
            return jarr;
        }

        /// <summary>
        /// Looks only at interfaces that are up, not loopback and have a gateway. The first
        /// DHCP-assigned DNS-eligible IPv4 address is returned at once. Otherwise the first
        /// DNS-eligible one wins, then the first other IPv4 one, and "localhost" when none is
        /// found.
        /// </summary>
        public static string GetLocalIpAddress()
        {
            UnicastIPAddressInformation? IPv4 = null; // 用于保存最可能的本机IPv4地址  
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in interfaces)
            {
                if (ni.OperationalStatus != OperationalStatus.Up)
                {
                    continue; // 只处理已连接的接口  
                }
                IPInterfaceProperties ipProps = ni.GetIPProperties();
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback || ipProps.GatewayAddresses.Count == 0)
                {
                    continue; // 跳过回路接口和没有网关的接口  
                }
                foreach (UnicastIPAddressInformation ip in ipProps.UnicastAddresses)
                {
                    if (ip.Address.AddressFamily != AddressFamily.InterNetwork)
                    {
                        continue; // 只考虑IPv4地址  
                    }
                    if (IPAddress.IsLoopback(ip.Address))
                    {
                        continue; // 跳过回环地址  
                    }
                    // 尝试找到DNS已配置的地址  
                    if (ip.IsDnsEligible)
                    {
                        if (ip.PrefixOrigin == PrefixOrigin.Dhcp)
                        {
                            // 如果是DHCP分配的地址，则直接返回  
                            return ip.Address.ToString();
                        }
                        else
                        {
                            // 如果不是DHCP分配，但DNS已配置，且之前没有找到任何可返回的地址，则更新IPv4  
                            if (IPv4 == null || !IPv4.IsDnsEligible)
                            {
                                IPv4 = ip;
                            }
                        }
                    }
                    else
                    {
                        // 如果DNS未配置，但之前没有找到任何可返回的地址，则更新IPv4  
                        if (IPv4 == null)
                        {
                            IPv4 = ip;
                        }
                    }
                }
            }
            // 如果没有找到最可能的IP地址，则返回localhost  
            return IPv4 != null ? IPv4.Address.ToString() : "localhost";
        }

        /// <summary>
        /// routes receives the WebApplication to map endpoints on. Nothing happens when routes or
        /// url is null or empty.
        /// </summary>
        public static void Http(string url, Action<Microsoft.AspNetCore.Builder.WebApplication> routes)
        {
            if (routes == null || string.IsNullOrEmpty(url))
                return;
            var localIp = GetLocalIpAddress();
            var SystemUrl = $"http://{localIp}:10001/";
            var uri = url.Trim();
            var httpCommu = HttpCommus.Where(x => x.Url == url).FirstOrDefault();
            // A server already registered under this url is shut down and a new one is created, so
            // calling Http again for a url sets up a fresh server with the new routes.
            if (httpCommu != null)
            {
                httpCommu.Shutdown();
                httpCommu = null;
            }
            if (httpCommu == null)
                httpCommu = CreateHttp(url, uri == SystemUrl || uri == "http://localhost:10001/");
            if (httpCommu != null)
            {
                if (uri == SystemUrl || uri == "http://localhost:10001/")
                {
                    // The shared server is stopped and its resources rebuilt. Then the built-in
                    // system API and the caller's routes are mapped on its App before StartServer,
                    // since a WebApplication's endpoints must be in place before it starts.
                    PublicAPI.WebHttp.HttpServer.Instance.Stop();
                    PublicAPI.WebHttp.HttpServer.Instance.InitServerResource();
                    httpCommu.App = PublicAPI.WebHttp.HttpServer.Instance.App;
                    PublicAPI.WebHttp.HttpServer.Instance.SystemHttpApi(httpCommu.App);
                    routes?.Invoke(httpCommu.App);
                    httpCommu.Url = $"http://{"*"}:{10001}";
                    PublicAPI.WebHttp.HttpServer.Instance.Url = httpCommu.Url;
                    PublicAPI.WebHttp.HttpServer.Instance.StartServer();
                }
                else
                {
                    // Other urls map the routes on the new HttpCommu's App first and start it
                    // afterwards.
                    routes?.Invoke(httpCommu.App);
                    httpCommu.Start();
                }
            }
        }

        /// <summary>
        /// state is the HttpContext, whether passed through OnStarting or directly by SupportCORS;
        /// the request's Origin header is echoed back as the allowed origin.
        /// </summary>
        internal static Task WriteCorsAsync(object state)
        {
            var context = (Microsoft.AspNetCore.Http.HttpContext)state;
            context.Response.Headers.Add("Access-Control-Allow-Origin", context.Request.Headers.Origin);
            // Credentials only for pages from this server's own host; other origins may read only responses sent without them.
            if (Uri.TryCreate(context.Request.Headers.Origin.ToString(), UriKind.Absolute, out var origin) && string.Equals(origin.Host, context.Request.Host.Host, StringComparison.OrdinalIgnoreCase))
                context.Response.Headers.Add("Access-Control-Allow-Credentials", "true");
            // Allowed methods are the current method plus any named in
            // Access-Control-Request-Method, without duplicates; a preflight asking for PUT gives
            // "OPTIONS, PUT".
            context.Response.Headers.Add("Access-Control-Allow-Methods", string.Join(", ", new[] { context.Request.Method }.Union(context.Request.Headers.AccessControlRequestMethod.Select(v => v))));
            // Allowed headers are every header name on this request plus those listed in
            // Access-Control-Request-Headers, so a preflight's own headers such as Origin are
            // included too.
            context.Response.Headers.Add("Access-Control-Allow-Headers", string.Join(", ", context.Request.Headers.Select(p => p.Key).Union(context.Request.Headers.AccessControlRequestHeaders.Select(v => v))));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Should be added before middleware or endpoints that end the request, because ASP.NET
        /// Core runs middleware in the order it is added.
        /// </summary>
        public static void SupportCORS(this Microsoft.AspNetCore.Builder.WebApplication app)
        {
            app.Use(async (context, next) =>
            {
                // Preflight OPTIONS requests get 200, the CORS headers and an empty body, and the
                // rest of the pipeline is skipped.
                if (context.Request.Method == "OPTIONS")
                {
                    context.Response.StatusCode = 200;
                    await WriteCorsAsync(context);
                    await context.Response.WriteAsync("");
                    return;
                }
                // Other requests register WriteCorsAsync to run just before the response headers
                // are sent, because headers can no longer be changed once the response has
                // started; then the request continues down the pipeline.
                context.Response.OnStarting(WriteCorsAsync, context);
                await next(context);
            });
        }

        public static void Test()
        {
            var data = new ak<int, bool, object[]>(1, true, Array(new object[] { new al<int>(1), new am<int>(1), new am<an<int, int>>(new an<int, int>(1, 1)) }));
            var strTest = JsonConvert.SerializeObject(data, Formatting.Indented);
            Ajax("Post", "", "http://localhost:9999", data, (string msg, HttpWebResponse response) =>
            {

            }, (msg, response) =>
            {

            }, (requst) =>
            {

            });
        }

        /// <summary>
        /// Creates a station at systemPoint and adds it to the global items. An empty dotName falls
        /// back to the current dot's name, which is null when no dot is current.
        /// </summary>
        public static Station AddStation(Point systemPoint,string? mark=null,string? layerName=null,string? dotName=null)
        {
            var stationModel = new Station(systemPoint);
            if (string.IsNullOrEmpty(dotName))
                dotName = DotInfoCollection.Instance.CurrentDot?.Name;
            stationModel.DotInfoName = dotName;
            // A mark is stored both in MarkPointValueMirror and through MarkPoint.SetValue; an
            // empty mark leaves both as the constructor set them.
            if (string.IsNullOrEmpty(mark) == false)
            {
                stationModel.MarkPointValueMirror = mark;
                stationModel.MarkPoint.SetValue(mark);
            }
            if (string.IsNullOrEmpty(layerName) == false)
                stationModel.View.LayerName = layerName;
            // DotInfoName and LayerName are set before AddItems, and SafeInvalidate then redraws
            // the view.
            Global.Instance.AddItems(stationModel);
            stationModel.View.SafeInvalidate();
            return stationModel;
        }

        public static Agv AddAgv(Point systemPoint,string agvType, string? layerName = null, string? dotName = null)
        {
            var agvModel = new Agv(systemPoint);
            if (string.IsNullOrEmpty(dotName))
                dotName = DotInfoCollection.Instance.CurrentDot?.Name;
            // An agvType matching no name in AgvTypes leaves AgvType null; an empty one leaves it
            // as constructed, which is what InputMap relies on by passing "".
            if (string.IsNullOrEmpty(agvType) == false) 
                agvModel.AgvType = Global.Instance.AgvTypes.Where(x => x.Name == agvType).FirstOrDefault();
            if (string.IsNullOrEmpty(layerName) == false)
                agvModel.View.LayerName = layerName;
            agvModel.DotInfoName = dotName;
            Global.Instance.AddItems(agvModel);
            agvModel.View.SafeInvalidate();
            return agvModel;
        }

        /// <summary>
        /// Returns the line's view as IPath, which is null if the view does not implement it;
        /// AddArc and AddBezier return their views the same way.
        /// </summary>
        public static IPath AddLine(Point p1, Point p2, string? layerName = null, string? dotName = null)
        {
            var lineModel = new Line(p1, p2);
            if (string.IsNullOrEmpty(dotName))
                dotName = DotInfoCollection.Instance.CurrentDot?.Name;
            if (string.IsNullOrEmpty(layerName) == false)
                lineModel.View.LayerName = layerName;
            lineModel.DotInfoName = dotName;
            Global.Instance.AddItems(lineModel);            
            lineModel.View.SafeInvalidate();
            return lineModel.View as IPath;
        }

        /// <summary>
        /// Takes end points, then center, then radius; this order differs from the "A" record that
        /// OutputMap writes.
        /// </summary>
        public static IPath AddArc(Point p1, Point p2,Point center,double radius, string? layerName = null, string? dotName = null)
        {
            var arcModel=new Arc(p1,p2,center,radius);
            if (string.IsNullOrEmpty(dotName))
                dotName = DotInfoCollection.Instance.CurrentDot?.Name;
            if (string.IsNullOrEmpty(layerName) == false)
                arcModel.View.LayerName = layerName;
            arcModel.DotInfoName = dotName;
            Global.Instance.AddItems(arcModel);
            arcModel.View.SafeInvalidate();
            return arcModel.View as IPath;
        }

        /// <summary>
        /// Takes the end points first and the control points after them; the "C" record stores P1,
        /// C1, C2, P2.
        /// </summary>
        public static IPath AddBezier(Point p1, Point p2,Point c1,Point c2, string? layerName = null, string? dotName = null)
        {
            var bezierModel = new Bezier(p1,p2, c1, c2);
            if (string.IsNullOrEmpty(dotName))
                dotName = DotInfoCollection.Instance.CurrentDot?.Name;
            if (string.IsNullOrEmpty(layerName) == false)
                bezierModel.View.LayerName = layerName;
            bezierModel.DotInfoName = dotName;
            Global.Instance.AddItems(bezierModel);
            bezierModel.View.SafeInvalidate();
            return bezierModel.View as IPath;
        }

        public static void MapAnalysis()
        {
            Global.Canvas.GlobalAnalysis(true);
        }

        /// <summary>
        /// Serializes the map as one JSON object with Layers, Dots and Items arrays, in the format
        /// InputMap reads.
        /// </summary>
        public static string OutputMap()
        {
            JObject jobj = new JObject();
            JArray jarrLayers = new JArray();
            Global.Instance.Layers.Foreach((layer) =>
            {
                JObject jobjLayer = new JObject();
                jobjLayer.Add(new JProperty("Name", layer.Name));
                jobjLayer.Add(new JProperty("Depth", layer.Depth));
                jobjLayer.Add(new JProperty("Visible", layer.Visible));
                jobjLayer.Add(new JProperty("IsLock", layer.IsLock));
                jobjLayer.Add(new JProperty("IsAllowSelect", layer.IsAllowSelect));
                jarrLayers.Add(jobjLayer);
            });
            jobj.Add(new JProperty("Layers", jarrLayers));
            JArray jarrDots = new JArray();
            DotInfoCollection.Instance.Dots.Foreach((dot) =>
            {
                JObject jobjDot = new JObject();
                jobjDot.Add(new JProperty("Name",dot.Name));
                // Position is X and Y separated by a space, for example "10 20", which InputMap
                // splits back on spaces.
                jobjDot.Add(new JProperty("Position",$"{dot.DotPosition.X} {dot.DotPosition.Y}"));
                jarrDots.Add(jobjDot);
            });
            jobj.Add(new JProperty("Dots", jarrDots));
            JArray jarrItems = new JArray();
            // Each item becomes {D, L, O}: D is a type tag followed by space-separated values, L
            // is the layer name and O is the dot name. An item whose view is none of the five
            // handled kinds still adds an empty object to Items.
            Items.Foreach((item)=>
            {
                JObject jobj = new JObject();
                var view = item.View;
                if (view is LineView)
                {
                    var viewer = view as LineView;
                    jobj.Add("D",$"L {viewer.P1.X} {viewer.P1.Y} {viewer.P2.X} {viewer.P2.Y}");
                    jobj.Add("L", $"{viewer.LayerName}");
                    jobj.Add("O", $"{item.DotInfoName}");
                }
                else if (view is ArcView)
                {
                    var viewer = view as ArcView;
                    // Arc order is center, P1, P2, radius: "A 0 0 10 0 0 10 10" means center
                    // (0,0), P1 (10,0), P2 (0,10), radius 10.
                    jobj.Add("D",$"A {viewer.Center.X} {viewer.Center.Y} {viewer.P1.X} {viewer.P1.Y} {viewer.P2.X} {viewer.P2.Y} {viewer.Radius}");
                    jobj.Add("L", $"{viewer.LayerName}");
                    jobj.Add("O", $"{item.DotInfoName}");
                }
                else if(view is BezierView)
                {
                    var viewer = view as BezierView;
                    jobj.Add("D",$"C {viewer.P1.X} {viewer.P1.Y} {viewer.C1.X} {viewer.C1.Y} {viewer.C2.X} {viewer.C2.Y} {viewer.P2.X} {viewer.P2.Y}");
                    jobj.Add("L", $"{viewer.LayerName}");
                    jobj.Add("O", $"{item.DotInfoName}");
                }
                else if (view is StationView)
                {
                    var viewer = view as StationView;
                    var model = viewer.Model as Station;
                    // A station record ends with its mark and an AGV record with its name, each
                    // written as one space-separated token.
                    jobj.Add("D",$"Sta {viewer.KeyPoint.X} {viewer.KeyPoint.Y} {model.Mark}");
                    jobj.Add("L", $"{viewer.LayerName}");
                    jobj.Add("O", $"{item.DotInfoName}");
                }
                else if (view is AgvView)
                {
                    var viewer = view as AgvView;
                    var model = viewer.Model as Agv;
                    jobj.Add("D",$"Agv {viewer.KeyPoint.X} {viewer.KeyPoint.Y} {model.Name}");
                    jobj.Add("L", $"{viewer.LayerName}");
                    jobj.Add("O", $"{item.DotInfoName}");
                }
                jarrItems.Add(jobj);
            });
            jobj.Add(new JProperty("Items", jarrItems));
            return jobj.ToString();
        }

        /// <summary>
        /// Returns "" on success, or the message of the first exception, whether from parsing or
        /// from any record. Records created before that failure stay on the map.
        /// </summary>
        public static string InputMap(string? map)
        {
            try
            {
                JObject mapJobj = new JObject();
                try
                {
                    mapJobj = JObject.Parse(map);
                }
                catch(Exception ex)
                {
                    return ex.Message;
                }
                // Layers and dots whose name already exists are kept as they are; only new names
                // are created with the stored settings.
                if (mapJobj["Layers"] != null)
                {
                    JArray jarrLayers = mapJobj["Layers"] as JArray;
                    foreach (var item in jarrLayers)
                    {
                        var jobjLayer = item as JObject;
                        var name= jobjLayer["Name"].ToString();
                        var layer = Global.Instance.Layers.Where(x => x.Name == name).FirstOrDefault();
                        if(layer==null)
                        {
                            layer = new Viewer.View.Layer(name, Global.Instance.CurrentNetwork);
                            layer.Depth = jobjLayer["Depth"].ToObject<int>();
                            layer.Visible = jobjLayer["Visible"].ToObject<bool>();
                            layer.IsLock = jobjLayer["IsLock"].ToObject<bool>();
                            layer.IsAllowSelect = jobjLayer["IsAllowSelect"].ToObject<bool>();
                            Global.Instance.Layers.Add(layer);
                        }
                    }
                }
                if (mapJobj["Dots"] != null)
                {
                        JArray jarrDots = mapJobj["Dots"] as JArray;
                        foreach (var item in jarrDots)
                        {
                            var jobjDot = item as JObject;
                            var name = jobjDot["Name"].ToString();
                            var dot=DotInfoCollection.Instance.Dots.Where(x => x.Name == name).FirstOrDefault();
                            if (dot == null)
                            {
                                dot= new DotInfo();
                                dot.Name = name;
                                var dotPos = jobjDot["Position"].ToString();
                                var dotPosArr = dotPos.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                var posX = Convert.ToDouble(dotPosArr[0]);
                                var posY = Convert.ToDouble(dotPosArr[1]);
                                dot.DotPosition = new Point(posX, posY);
                                DotInfoCollection.Instance.Dots.Add(dot);
                            }
                        }
                }
                // Items are rebuilt by their D tag through the Add methods, so each gets layer L
                // and dot O; unknown tags are skipped.
                if (mapJobj["Items"] != null)
                {
                    JArray jarrItems = mapJobj["Items"] as JArray;
                    foreach (var item in jarrItems)
                    {
                        var jobj = item as JObject;
                        var d = jobj["D"].ToString();
                        var l = jobj["L"].ToString();
                        var o= jobj["O"].ToString();
                        var dArr = d.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); 
                        var type = dArr[0];
                        if(type=="L")
                        {
                            var p1X = Convert.ToDouble(dArr[1]);
                            var p1Y = Convert.ToDouble(dArr[2]);
                            var p2X = Convert.ToDouble(dArr[3]);
                            var p2Y = Convert.ToDouble(dArr[4]);
                            var view=AddLine(new Point(p1X, p1Y),new Point(p2X,p2Y),l,o);
                        }
                        else if(type=="A")
                        {
                            // Reads center, P1, P2 and radius from the record and passes them to
                            // AddArc reordered as p1, p2, center, radius.
                            var cX = Convert.ToDouble(dArr[1]);
                            var cY = Convert.ToDouble(dArr[2]);
                            var p1X = Convert.ToDouble(dArr[3]);
                            var p1Y = Convert.ToDouble(dArr[4]);
                            var p2X = Convert.ToDouble(dArr[5]);
                            var p2Y = Convert.ToDouble(dArr[6]);
                            var r = Convert.ToDouble(dArr[7]);
                            AddArc(new Point(p1X,p1Y),new Point(p2X,p2Y),new Point(cX,cY), r,l,o);
                        }
                        else if(type=="C")
                        {
                            var p1X = Convert.ToDouble(dArr[1]);
                            var p1Y = Convert.ToDouble(dArr[2]);
                            var c1X = Convert.ToDouble(dArr[3]);
                            var c1Y = Convert.ToDouble(dArr[4]);
                            var c2X = Convert.ToDouble(dArr[5]);
                            var c2Y = Convert.ToDouble(dArr[6]);
                            var p2X = Convert.ToDouble(dArr[7]);
                            var p2Y = Convert.ToDouble(dArr[8]);
                            AddBezier(new Point(p1X,p1Y),new Point(p2X,p2Y),new Point(c1X,c1Y),new Point(c2X,c2Y),l,o);
                        }
                        else if(type=="Sta")
                        {
                            var pX = Convert.ToDouble(dArr[1]);
                            var pY = Convert.ToDouble(dArr[2]);
                            // Only the fourth token is taken as the station mark; the AGV branch
                            // takes its name the same way.
                            var m = dArr[3];
                            AddStation(new Point(pX, pY), m, l, o);
                        }
                        else if(type=="Agv")
                        {
                            var pX = Convert.ToDouble(dArr[1]);
                            var pY = Convert.ToDouble(dArr[2]);
                            var n = dArr[3];
                            // The AGV is created with no type, because "" skips the AgvTypes
                            // lookup, and its name is set afterwards.
                            var model = AddAgv(new Point(pX, pY), "",l, o);
                            model.Name = n;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                return ex.Message;
            }
            return "";
        }

        /// <summary>
        /// Result passed to the MsgBox close callback.
        /// </summary>
        public enum MsgBoxReturnEnum
        {
            Yes,
            No
        }

        /// <summary>
        /// The box is built and shown through ThreadInvoker's UI-thread call, and the method does
        /// not wait for an answer; the choice arrives only through closeCallback.
        /// </summary>
        public static void MsgBox(string title, string content, bool autoClose = false, Action<MsgBoxReturnEnum>? closeCallback = null)
        {
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                var msgbox = new MsgBoxViewer();
                msgbox.Title = title;
                msgbox.Content = content;
                msgbox.AutoClose = autoClose;
                // The box joins MsgBoxCollection before Show, and Exit forwards the result to
                // closeCallback when one is given.
                MsgBoxCollection.Instance.MsgBoxViewers.Add(msgbox);
                msgbox.Exit = (result) =>
                {
                    closeCallback?.Invoke(result);
                };
                msgbox.Show();
            });
        }

        /// <summary>
        /// Each view is deleted with Delete(false) while Items still lists it, then Items and both
        /// area-lock collections are emptied; layers and dots are left in place.
        /// </summary>
        public static void ClearAllMap()
        {
            Items.Foreach(item =>
            {
                item.View.Delete(false);
            });
            Items.Clear();
            Navigation.RouteHelper.AreaLockCollections.Clear();
            Navigation.RouteHelper.VirtualAreaLockCollections.Clear();
        }

    }

}
