/*
 * Provides the static helpers a script layer calls: cancellable timeouts and intervals,
 * reflection-based event hooks, ping, HTTP requests, embedded web servers, UDP and TCP endpoints,
 * message boxes and cloud upload and download. Timers and event handlers are recorded under the
 * ToString of their callback's target in TaskControls and ScriptHandler, and EventClearScript
 * later cancels and unhooks every entry whose key matches a script name. Network endpoints live in
 * per-kind registries, so each Send or Recv helper reuses an endpoint with matching addresses or
 * creates and registers a new one, and each endpoint's Shutdown disposes it and removes it from
 * its registry. ToObject turns loosely typed values into typed ones through a converter helper,
 * string parsers, enum parsing and JSON.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Net.NetworkInformation;
using System.IO;
using System.Web;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Debugger.Model.Commu.Low;
using Debugger.Model.Commu;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Http;
using Order;
using static System.Net.Mime.MediaTypeNames;
using System.Reflection;
using System.Windows.Documents;
using ScintillaNET;
using Rect = System.Windows.Rect;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Debugger.Model
{
    public static partial class API
    {
        /// <summary>
        /// Each entry pairs a key, the ToString of the callback's target, with the control returned
        /// by SetTimeout or by a non-internal SetInterval. EventClearScript cancels and removes
        /// entries by that key.
        /// </summary>
        internal static Global.SafeList<ValueTuple<string, TaskControl>> TaskControls { get; set; } = new Global.SafeList<ValueTuple<string, TaskControl>>();

        /// <summary>
        /// Each entry holds the event source object, the event, the key of the script that hooked
        /// it, and the exact delegate attached. RemoveEventHandler needs that same delegate
        /// instance to detach it. EventAdd fills this list.
        /// </summary>
        internal static List<ValueTuple<object, EventInfo, string, Delegate>> ScriptHandler { get; set; } =
            new List<ValueTuple<object, EventInfo, string, Delegate>>();

        /// <summary>
        /// A key matches when it equals scriptName, ends with it or starts with it. For example,
        /// "Main" matches the keys "Main", "Scripts.Main" and "MainHelper". Handlers are detached,
        /// timers cancelled and Timer records dropped.
        /// </summary>
        public static void EventClearScript(string scriptName)
        {
            // ToList takes a snapshot, so the loop can remove items from ScriptHandler without
            // changing the sequence it is walking.
            var removeList = ScriptHandler.Where(x => (x.Item3 == scriptName || x.Item3.EndsWith(scriptName))
                                                    || (x.Item3.StartsWith(scriptName))).ToList();
            foreach (var remove in removeList)
            {
                // The handler is detached from the source object before the record is dropped.
                // Otherwise the source would keep calling into the removed script's callback.
                remove.Item2?.RemoveEventHandler(remove.Item1, remove.Item4);
                ScriptHandler.Remove(remove);
            }
            var cancelAbles = TaskControls.Where(x => (x.Item1 == scriptName || x.Item1.EndsWith(scriptName))
                                                    || (x.Item1.StartsWith(scriptName))).ToList();
            foreach (var cancelAble in cancelAbles)
            {
                // Cancel also sets Break, so a pending timeout or interval skips its action at its
                // next check.
                cancelAble.Item2?.Cancel();
                TaskControls.Remove(cancelAble);
            }

            // The match runs the other way here: a record matches when scriptName ends with the
            // file name of the caller path that Timer captured. For example, "C:\s\Main.cs" gives
            // "Main", which matches the script name "Scripts.Main".
            var delayInfos = DelayInfos.Where(x => scriptName.EndsWith(Path.GetFileNameWithoutExtension(x.SrcFilePath))).ToList();
            foreach(var delayInfo in delayInfos)
            {
                // Dispose does nothing, so dropping the record from DelayInfos is what resets
                // throttling. The next Timer call from that call site starts a new record.
                delayInfo.Dispose();
                DelayInfos.Remove(delayInfo);
            }
        }

        /// <summary>
        /// Filled on the first call to GetLoadableTypes and returned from then on, whatever
        /// assembly is passed in later calls.
        /// </summary>
        private static List<Type> BradeZoTypesCache = null;

        /// <summary>
        /// If some types fail to load, ReflectionTypeLoadException.Types still lists the types that
        /// did load, with null in the slots that failed. Those nulls are filtered out, so the
        /// caller gets a partial list instead of an exception.
        /// </summary>
        public static List<Type> GetLoadableTypes(this Assembly assembly)
        {
            if (BradeZoTypesCache == null)
            {
                try
                {
                    BradeZoTypesCache = assembly.GetTypes().ToList();
                }
                catch (ReflectionTypeLoadException e)
                {
                    BradeZoTypesCache = e.Types.Where(t => t != null).ToList();
                }
            }
            return BradeZoTypesCache;
        }

        /// <summary>
        /// The handle a script gets back from SetTimeout or SetInterval. Break is the flag the
        /// running loops poll, and the Cts token is passed to Task.Run.
        /// </summary>
        public class TaskControl
        {
            public bool Break { get; set; } = false;
            public TaskControl()
            {
                Cts = new CancellationTokenSource();
            }
            public CancellationTokenSource Cts { get; set; }
            /// <summary>
            /// The token is not passed to Task.Delay, so a delay that is already running still
            /// finishes. After that, the Break flag stops the action.
            /// </summary>
            public void Cancel()
            {
                Cts?.Cancel();
                Break = true;
            }
        }


        /// <summary>
        /// Runs the action once, on the thread pool, after ms milliseconds unless it is cancelled
        /// first. It returns null, and schedules nothing, for a null action or an ms below 1, so 0
        /// is rejected. The control is registered so EventClearScript can cancel it.
        /// </summary>
        public static TaskControl SetTimeout(Action<TaskControl> action, int ms)
        {
            if (action == null || ms < 1) return null;
            var taskControl = new TaskControl();
            TaskControls.Add((action.Target.ToString(), taskControl));
            // The task is not awaited, so the caller gets the control back straight away.
            Task task = Task.Run(async () =>
            {
                await Task.Delay(ms);
                // Break is checked after the delay, so a Cancel during the wait stops the action
                // from running.
                if (action != null && !taskControl.Break) action(taskControl);
            }, taskControl.Cts.Token).ContinueWith(task =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
            return taskControl;
        }

        /// <summary>
        /// Repeats the action every ms milliseconds until it is cancelled. With _internal set to
        /// true, the control is not registered, so EventClearScript cannot stop it; only the
        /// returned control's Cancel can.
        /// </summary>
        public static TaskControl SetInterval(Action<TaskControl> action, int ms, bool _internal = false)
        {
            if (action == null || ms < 1) return null;
            var taskControl = new TaskControl();
            if (!_internal) TaskControls.Add((action.Target.ToString(), taskControl));
            Task task = Task.Run(async () =>
            {
                // Each wait starts after the previous action returns. With ms = 1000 and an action
                // that takes 200 ms, calls start at about 1.0 s, 2.2 s, 3.4 s and so on.
                while (true)
                {
                    await Task.Delay(ms);
                    // The check comes after the delay, so a Cancel takes effect at the next tick
                    // without running the action again.
                    if (taskControl.Break)
                    {
                        break;
                    }
                    // The action gets its own control, so it can cancel the interval from inside.
                    if (action != null) action(taskControl);
                }
            }, taskControl.Cts.Token).ContinueWith(task =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
            return taskControl;
        }

        /// <summary>
        /// Finds the event from T's name: every "Args" is removed, so RecvDataEventArgs looks for
        /// "RecvDataEvent". If the item's type has no such event, "Protocol" is inserted before the
        /// first "Event", giving "RecvDataProtocolEvent". If neither name exists, it returns and
        /// nothing is hooked.
        /// </summary>
        public static void EventAdd<T>(this object item, Action<object, T> callBack)
        {
            if (item == null || callBack == null) return;
            Type type = item.GetType();
            string eventName = typeof(T).Name.Replace("Args", "");
            EventInfo eventInfo = type.GetEvent(eventName);
            if(eventInfo == null)
            {
                int index = eventName.IndexOf("Event");
                if(index != -1)
                {
                    eventName = eventName.Insert(index, "Protocol");
                    eventInfo = type.GetEvent(eventName);
                }
                if (eventInfo == null) return;
            }
            // Handlers that the same key attached earlier to this object and event are removed
            // first. Repeated calls therefore replace the handler rather than stacking copies.
            var removes = ScriptHandler.Where(x => x.Item1 == item && x.Item2 == eventInfo && x.Item3 == callBack.Target.ToString()).ToList();
            foreach (var remove in removes)
            {
                // If RemoveEventHandler throws, the exception is swallowed and the record stays in
                // ScriptHandler.
                try
                {
                    eventInfo?.RemoveEventHandler(item, remove.Item4);
                    ScriptHandler.Remove(remove);
                }
                catch
                {

                }
            }
            Delegate handler = null;
            var eventHandlerType = eventInfo.EventHandlerType;
            // Reads the type of the second parameter of the event delegate's Invoke, the args half
            // of a (sender, args) signature. This indexing expects the delegate to take at least
            // two parameters.
            Type EventArgsType = eventHandlerType?.GetMethod("Invoke")?.GetParameters()[1]?.ParameterType;
            if (EventArgsType != null)
            {
                // Builds a delegate of the event's own handler type from the callback's target
                // object and method pointer, using the delegate's (object, IntPtr) constructor.
                // The callback's method is then invoked directly by the event, with no wrapper in
                // between.
                handler = (Delegate)eventInfo.EventHandlerType.GetConstructors()[0].Invoke(new object[]
                {
                    callBack.Target, callBack.Method.MethodHandle.GetFunctionPointer()
                });
                // The handler is recorded under the callback target's key before it is attached,
                // so EventClearScript or a later EventAdd can find and detach it.
                ScriptHandler.Add((item, eventInfo, callBack.Target.ToString(), handler));
                eventInfo?.AddEventHandler(item, handler);
            }
        }

        /// <summary>
        /// The timeout, in milliseconds, that Ping reads at the start of each call.
        /// </summary>
        public static int PingTimeout { get; set; } = 2000;
        /// <summary>
        /// The callback receives (success, message, round-trip ms, TTL). Nothing is sent when the
        /// callback is null. The ip is parsed with IPAddress.Parse before sending, so bad text
        /// throws to the awaiting caller rather than reaching the callback.
        /// </summary>
        public static async Task Ping(string ip, Action<bool, string, long, int?> callback)
        {
            if (callback == null) return;
            Ping pingSender = new Ping();

            PingOptions options = new PingOptions();
            // With DontFragment set, a payload larger than the path MTU yields a failure status
            // instead of being fragmented.
            options.DontFragment = true;

            string data = "hello bradezo!";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            // The timeout is read once, so changing PingTimeout during a ping does not affect that
            // ping.
            int timeout = PingTimeout;

            await pingSender.SendPingAsync(IPAddress.Parse(ip), timeout, buffer, options).ContinueWith(t =>
            {
                // A faulted send is reported here as a failure with a fixed message, a round trip
                // of long.MaxValue and a null TTL. It is checked before t.Result, which would
                // rethrow the exception.
                if(t.Exception != null)
                {
                    callback?.Invoke(false, $"出现异常", long.MaxValue, null);
                    return;
                }
                var reply = t.Result;
                if (reply == null)
                {
                    callback?.Invoke(false, "未收到回复", long.MaxValue, null);
                    return;
                }
                // A non-success status such as TimedOut is reported with the status name as the
                // message. In that branch, Options may be null, which is why the TTL is read with
                // ?.
                if (reply.Status == IPStatus.Success) callback?.Invoke(true, "", reply.RoundtripTime, reply.Options.Ttl);
                else callback?.Invoke(false, reply.Status.ToString(), reply.RoundtripTime, reply?.Options?.Ttl);
            });
        }

        /// <summary>
        /// World units equal pixels times Global.Instance.Scale. With a Scale of 2, 10 pixels
        /// become 20 world units.
        /// </summary>
        public static double ToWorldSize(this double size)
        {
            return size * Global.Instance.Scale;
        }

        /// <summary>
        /// The inverse of ToWorldSize. With a Scale of 2, 20 world units become 10 pixels. A Scale
        /// of 0 gives infinity or NaN, because double division does not throw.
        /// </summary>
        public static double ToPixelSize(this double size)
        {
            return size / Global.Instance.Scale;
        }

        /// <summary>
        /// Scales both coordinates by the same factor as ToWorldSize. With a Scale of 2, (3, 4)
        /// becomes (6, 8).
        /// </summary>
        public static Point ToWorldPoint(this Point pos)
        {
            return new Point(pos.X * Global.Instance.Scale, pos.Y * Global.Instance.Scale);
        }

        /// <summary>
        /// Divides both coordinates by Scale, undoing ToWorldPoint.
        /// </summary>
        public static Point ToPixelPoint(this Point pos)
        {
            return new Point(pos.X / Global.Instance.Scale, pos.Y / Global.Instance.Scale);
        }

        /// <summary>
        /// Lets a script shut down any endpoint through the interface. Each implementation disposes
        /// itself and removes itself from its registry.
        /// </summary>
        public static void Shutdown(this IAPICommu commu)
        {
            commu.Shutdown();
        }

        /// <summary>
        /// Returns (value, true) when Convert.ChangeType succeeds, and (default, false) for null or
        /// for any conversion exception. For example, "12" to int gives (12, true), and "abc" gives
        /// (0, false).
        /// </summary>
        public static (T, bool) TryParse<T>(this object obj)
        {
            if (obj == null) return (default(T), false);
            try
            {
                return ((T)Convert.ChangeType(obj, typeof(T)), true);
            }
            catch
            {

            }
            return (default(T), false);
        }

        /// <summary>
        /// Tries each step in order: null returns default, and an object of exactly type T is cast
        /// directly. Next come the registered converters, then the type-specific branches below.
        /// Any branch that fails ends at default(T). Instances of subclasses do not take the
        /// exact-type shortcut.
        /// </summary>
        public static T ToObject<T>(this object obj)
        {
            var type = typeof(T);
            if (obj == null) return default(T);
            if (obj.GetType() == type) return (T)obj;

            // Converters from ObjectConverterHelper are tried first, so a custom converter
            // overrides every built-in branch below.
            var convertResult = ObjectConverterHelper.GetConverter<T>(obj);
            if(convertResult.Item2)
            {
                return convertResult.Item1;
            }
            else if (type == typeof(Point))
            {
                // Point, Size, Rect and the two list types are parsed from obj.ToString() by
                // CoreHelper.fromString, so the accepted text format is the one that method
                // defines.
                return (T)(object)Debugger.Viewer.View.CoreHelper.fromString<Point>(obj.ToString());
            }
            else if (type == typeof(Size))
            {
                return (T)(object)Debugger.Viewer.View.CoreHelper.fromString<Size>(obj.ToString());
            }
            else if (type == typeof(Rect))
            {
                return (T)(object)Debugger.Viewer.View.CoreHelper.fromString<Rect>(obj.ToString());
            }
            else if (type == typeof(List<int>))
            {
                return (T)(object)Debugger.Viewer.View.CoreHelper.fromString<List<int>>(obj.ToString());
            }
            else if (type == typeof(List<string>))
            {
                return (T)(object)Debugger.Viewer.View.CoreHelper.fromString<List<string>>(obj.ToString());
            }
            else if (type.IsEnum)
            {
                // A string goes through Enum.Parse, which takes a member name or numeric text,
                // case-sensitively. A parse failure falls through to default. Any other value goes
                // through TryParse.
                var str = obj as string;
                if (str != null)
                {
                    try
                    {
                        return (T)Enum.Parse(type, str);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    var enumValue = TryParse<T>(obj);
                    if (enumValue.Item2) return enumValue.Item1;
                }
            }
            else if(type == typeof(string))
            {
                // Strings, bools and numbers are converted by Convert.ChangeType. For example, the
                // double 3.7 to int gives 4, while the string "3.7" to int fails and returns 0.
                var val = TryParse<T>(obj);
                if (val.Item2) return val.Item1;
            }
            else if (type == typeof(bool))
            {
                var val = TryParse<T>(obj);
                if (val.Item2) return val.Item1;
            }
            else if (Debugger.Viewer.View.CoreHelper.IsNumber(type))
            {
                var val = TryParse<T>(obj);
                if (val.Item2) return val.Item1;
            }
            else if (type == typeof(System.Windows.Media.Color))
            {
                // A string is parsed by CoreHelper.ToColor. Any other value is tried with
                // Convert.ChangeType.
                var colorStr = obj as string;
                if (colorStr != null)
                {
                    return (T)(object)Debugger.Viewer.View.CoreHelper.ToColor(colorStr);
                }else
                {
                    var val = TryParse<T>(obj);
                    if (val.Item2) return val.Item1;
                }
            }
            else
            {
                // An ISerialize type is created through its parameterless constructor. Deserialize
                // then receives both the original object and its text parsed as a JObject. Unlike
                // the JSON branch below, this branch has no try, so a parse exception propagates
                // to the caller.
                if (type.GetInterfaces().Contains(typeof(ISerialize)))
                {
                    var str = JObject.Parse(obj.ToString());
                    ISerialize target = Activator.CreateInstance(type) as ISerialize;
                    target.Deserialize(obj, str);
                    return (T)(object)target;
                }else
                {
                    try
                    {
                        // Any other type is deserialized by Newtonsoft from obj.ToString(). A
                        // failure returns default.
                        var r = Newtonsoft.Json.JsonConvert.DeserializeObject(obj.ToString(), type);
                        return (T)r;
                    }
                    catch
                    {

                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// The params keyword collects the arguments into an object[], so a script can build an
        /// array inline, as Test does.
        /// </summary>
        public static object[] Array(params object[] objs)
        {
            return objs;
        }

        /// <summary>
        /// Ajax请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="data"></param>
        /// <param name="success"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static async Task Ajax(string method, string contentType, string url, object data,
                                        Action<string, HttpWebResponse> success, Action<string, HttpWebResponse> error = null, Action<HttpWebRequest> before = null)
        {
            // A string is sent as is, a JObject or JArray as its JSON text, and anything else as
            // indented JSON. A null value serializes to "null". If serialization throws, error
            // receives a message and a null response, and no request is made.
            string dataString = "";
            try
            {
                if (data is string str) dataString = str;
                else if (data is JObject jobj) dataString = jobj.ToString();
                else if (data is JArray jarr) dataString = jarr.ToString();
                else
                {
                    dataString = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);
                }
            }
            catch
            {
                error?.Invoke("数据不正确", null);
                return;
            }
            await Ajax(method, contentType, url, dataString, success, error, before);
            return;
        }

        /// <summary>
        /// Returns true only when the text parses as a JSON object. A JSON array or a bare value
        /// throws JsonReaderException and gives false.
        /// </summary>
        internal static bool IsValidJsonObject(string jsonString)
        {
            try
            {
                JObject.Parse(jsonString);
                return true;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false;
            }
        }

        /// <summary>
        /// Ajax请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="method"></param>
        /// <param name="data"></param>
        /// <param name="success"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static async Task Ajax(string method, string contentType, string url, string data,
                                        Action<string, HttpWebResponse> success, Action<string, HttpWebResponse> error = null, Action<HttpWebRequest> before = null)
        {
            // Returns without calling any callback when method or url is empty, or when the method
            // is not POST, GET, DELETE or PUT, compared case-insensitively. An empty content type
            // defaults to application/json.
            if (String.IsNullOrEmpty(method) || String.IsNullOrEmpty(url)) return;
            string methodUpper = method.ToUpper();
            if (methodUpper != "POST" && methodUpper != "GET" && methodUpper != "DELETE" && methodUpper != "PUT") return;
            string contentTypeConv = "";
            if (String.IsNullOrEmpty(contentType)) contentTypeConv = "application/json"; else contentTypeConv = contentType;
            // For GET, a JSON-object body becomes a query string: each top-level property becomes
            // key=value, joined with '&'. For example, {"a":1,"b":"x"} gives "a=1&b=x". Values are
            // not URL-encoded, and nested objects appear as their JSON text.
            if (methodUpper == "GET")
            {
                try
                {
                    if (!String.IsNullOrEmpty(data))
                    {
                        bool isValid = API.IsValidJsonObject(data);
                        if (isValid)
                        {
                            List<string> strs = new List<string>();
                            JObject jobj = JObject.Parse(data);
                            foreach (var jitem in jobj)
                            {
                                string key = jitem.Key;
                                JToken value = jitem.Value;
                                string strTmp = String.Format("{0}={1}", key, value.ToString());
                                strs.Add(strTmp);
                            }
                            string queryString = String.Join('&', strs);
                            // A "?" is put before the query string unless the url already ends
                            // with one.
                            if (!url.EndsWith("?")) url = url + "?" + queryString;
                            else url += queryString;
                        }
                    }
                }
                catch
                {

                }
            }
            // The request keeps the caller's method casing. ContentLength is 0 for requests
            // without a body. If the before callback throws, error receives the exception message
            // and the request is abandoned.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.ContentLength = 0;
            request.ContentType = contentTypeConv;
            try
            {
                if (before != null) before(request);
            }
            catch (Exception ex)
            {
                error?.Invoke(ex.Message, null);
                return;
            }
            if (methodUpper == "POST" || methodUpper == "PUT")
            {
                // The body is the UTF-8 bytes of data, and ContentLength is the byte count, not
                // the character count. For example, "é" counts as 2.
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                request.ContentLength = bytes.Length;
                // Only the stream-writing continuation is awaited. The response is handled in an
                // inner continuation that is not awaited, so the returned Task can complete before
                // success or error runs.
                await request.GetRequestStreamAsync().ContinueWith(t =>
                {
                    Stream writer = t.Result;//获得写入数据的流
                    writer.Write(bytes, 0, bytes.Length);
                    writer.FlushAsync();
                    writer.Close();
                    var t1 = request.GetResponseAsync();
                    t1.ContinueWith(t2 =>
                    {
                        // HttpWebRequest throws WebException for 4xx and 5xx responses, so those
                        // reach error with a null response. The status check below therefore only
                        // sees non-OK statuses that did not throw, such as 201 or 204.
                        if (t2.Exception != null)
                        {
                            error?.Invoke(t2.Exception.Message, null);
                            return;
                        }
                        var response = t2.Result as HttpWebResponse;
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            var str = String.Format("请求数据失败. 返回的 HTTP 状态码：{0}", response.StatusCode);
                            error?.Invoke(str, response);
                            return;
                        }
                        // success receives the whole body read as a string, together with the
                        // response.
                        var stream = response.GetResponseStream();
                        StreamReader reader = new StreamReader(stream);
                        var strData = reader.ReadToEnd();
                        success?.Invoke(strData, response);
                    });
                });
            }
            else
            {
                // GET and DELETE send no body. This continuation is awaited directly, so the
                // returned Task completes after the callbacks run.
                await request.GetResponseAsync().ContinueWith(t2 =>
                {
                    if (t2.Exception != null)
                    {
                        error?.Invoke(t2.Exception.Message, null);
                        return;
                    }
                    var response = t2.Result as HttpWebResponse;
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        var str = String.Format("请求数据失败. 返回的 HTTP 状态码：{0}", response.StatusCode);
                        error?.Invoke(str, response);
                        return;
                    }
                    var stream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(stream);
                    var strData = reader.ReadToEnd();
                    success?.Invoke(strData, response);
                });
            }
        }

        /// <summary>
        /// Running embedded web servers. Http looks them up by exact Url.
        /// </summary>
        internal static Global.SafeList<HttpCommu> HttpCommus { get; set; } = new Global.SafeList<HttpCommu>();
        /// <summary>
        /// Suffix for server names: "Http0", "Http1" and so on. The counter only grows, so a name
        /// is not reused after a shutdown.
        /// </summary>
        public static int HttpNameIndex { get; set; } = 0;

        /// <summary>
        /// With skipInit set, the server is registered without building its WebApplication.
        /// </summary>
        internal static HttpCommu CreateHttp(string url, bool skipInit = false)
        {
            var http = new HttpCommu("Http" + HttpNameIndex.ToString(), url, skipInit);
            HttpNameIndex++;
            HttpCommus.Add(http);
            return http;
        }
        public static string ContentTypeJson = "application/json";
        public static string ContentTypeForm = "application/x-www-form-urlencoded";

        /// <summary>
        /// Reads the whole request body as UTF-8 and parses it as a JSON object. An empty body,
        /// invalid JSON or an array all give an empty JObject, so callers cannot tell an empty body
        /// from a malformed one. Disposing the reader also disposes the body stream.
        /// </summary>
        public static async Task<JObject> AsJObject(this HttpContext context)
        {
            JObject jobj = new JObject();
            if (context == null || context?.Request?.Body == null) return jobj;
            try
            {
                using (var reader = new StreamReader(context?.Request?.Body, Encoding.UTF8))
                {
                    string jsonstring = await reader.ReadToEndAsync();
                    jobj = JObject.Parse(jsonstring);
                }
            }
            catch
            {

            }
            return jobj;
        }

        /// <summary>
        /// Same as AsJObject but parses a JSON array, returning an empty JArray on any failure.
        /// </summary>
        public static async Task<JArray> AsJArray(this HttpContext context)
        {
            JArray jarr = new JArray();
            if (context == null || context?.Request?.Body == null) return jarr;
            try
            {
                using (var reader = new StreamReader(context?.Request?.Body, Encoding.UTF8))
                {
                    string jsonstring = await reader.ReadToEndAsync();
                    jarr = JArray.Parse(jsonstring);
                }
            }
            catch
            {

            }
            return jarr;
        }





        /// <summary>
        /// Considers only IPv4, non-loopback unicast addresses on interfaces that are up, are not
        /// loopback and have at least one gateway. The first DHCP-assigned, DNS-eligible address is
        /// returned at once. Otherwise the first DNS-eligible address wins, then the first
        /// non-eligible one, and finally "localhost".
        /// </summary>
        public static string GetLocalIpAddress()
        {
            UnicastIPAddressInformation mostSuitableIp = null;

            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var network in networkInterfaces)
            {
                if (network.OperationalStatus != OperationalStatus.Up)
                    continue;
                var properties = network.GetIPProperties();

                if (network.NetworkInterfaceType == NetworkInterfaceType.Loopback || properties.GatewayAddresses.Count == 0)
                    continue;

                foreach (var address in properties.UnicastAddresses)
                {
                    if (address.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                        continue;

                    if (IPAddress.IsLoopback(address.Address))
                        continue;

                    if (!address.IsDnsEligible)
                    {
                        // A non-DNS-eligible address is kept only as a last resort, and only when
                        // nothing has been stored yet.
                        if (mostSuitableIp == null)
                            mostSuitableIp = address;
                        continue;
                    }

                    // The best IP is the IP got from DHCP server
                    if (address.PrefixOrigin != PrefixOrigin.Dhcp)
                    {
                        // A DNS-eligible address that did not come from DHCP replaces a stored
                        // non-eligible one, but not an earlier eligible one.
                        if (mostSuitableIp == null || !mostSuitableIp.IsDnsEligible)
                            mostSuitableIp = address;
                        continue;
                    }

                    return address.Address.ToString();
                }
            }

            return mostSuitableIp != null
                ? mostSuitableIp.Address.ToString()
                : "localhost";
        }

        /// <summary>
        /// Starts an embedded web server at url. An existing server with exactly the same Url is
        /// shut down and replaced. The routes callback gets the new WebApplication to map
        /// endpoints, and nothing happens if routes or url is missing.
        /// </summary>
        public static void Http(string url, Action<WebApplication> routes)
        {
            if (routes == null || string.IsNullOrEmpty(url)) return;
            var text = GetLocalIpAddress();
            string baseAddress = url.Trim();
            HttpCommu? exist = HttpCommus.Where(x => x.Url == url).FirstOrDefault();
            if (exist != null)
            {
                // Shutdown waits for the old app to be disposed and removes it from HttpCommus.
                // The address is then free for the new app, and CreateHttp registers a fresh
                // entry.
                exist.Shutdown();
                exist = null;
            }
            if (exist == null)
            {
                exist = CreateHttp(url);
            }

            if (exist != null)
            {
                // Routes are mapped before Start, because Start begins serving the pipeline as
                // built at that point.
                routes?.Invoke(exist.App);
                exist.Start();
            }
        }






        public static void Test()
        {
            // Builds a nested TestMsg and passes it to the object overload of Ajax. That overload
            // serializes it to JSON, and the empty content type defaults to application/json.
            // "Post" passes the method check because of ToUpper.
            var msg = new TestMsg<int, bool, object[]>(1, true, Array(new TestMsg<int>(1), new TestMsgItem<int>(1),
                                new TestMsgItem<TestMsg<int, int>>(new TestMsg<int, int>(1, 1))));

            string s = Newtonsoft.Json.JsonConvert.SerializeObject(msg, Newtonsoft.Json.Formatting.Indented);

            Ajax("Post", "", "http://localhost:9999", msg, (msg, response) =>
            {
            }, (msg, response) =>
            {
            }, (request) =>
            {

            });
        }

        /// <summary>
        /// The result a message box passes to its close callback.
        /// </summary>
        public enum MsgBoxReturnEnum
        {
            Yes,
            No
        }

        /// <summary>
        /// 显示信息
        /// </summary>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="autoClose"></param>
        /// <param name="closeCallback"></param>
        public static void MsgBox(string title, string content, bool autoClose = false, Action<MsgBoxReturnEnum> closeCallback = null)
        {
            // The viewer is created and shown on the UI thread, since it is a window. Exit is
            // assigned before Show, so the close callback is wired up before the box can close.
            Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>
            {
                Modules.MsgBox.MsgBoxViewer msgBoxViewer = new Modules.MsgBox.MsgBoxViewer();
                msgBoxViewer.Title = title;
                msgBoxViewer.Content = content;
                msgBoxViewer.AutoClose = autoClose;
                // Registering the viewer lets MsgBoxCollection.CloseAll close it later.
                MsgBoxCollection.Instance.MsgBoxViewers.Add(msgBoxViewer);
                msgBoxViewer.Exit = (result) =>
                {
                    closeCallback?.Invoke(result);
                };
                msgBoxViewer.Show();
            });
        }

        /// <summary>
        /// Single shared instance that tracks the open message boxes so they can be closed
        /// together.
        /// </summary>
        internal class MsgBoxCollection
        {
            static MsgBoxCollection instance = new MsgBoxCollection();
            public static MsgBoxCollection Instance => instance;
            public void CloseAll()
            {
                // Each viewer is closed through CloseAuto, and then the list is cleared, so closed
                // viewers are not kept.
                MsgBoxViewers.Foreach(viewer =>
                {
                    viewer.CloseAuto();
                });
                MsgBoxViewers.Clear();
            }

            /// <summary>
            /// 弹窗集合
            /// </summary>
            public SmartArray<Modules.MsgBox.MsgBoxViewer> MsgBoxViewers { get; set; } = new SmartArray<Modules.MsgBox.MsgBoxViewer>();
        }

        /// <summary>
        /// Posts a JSON object holding the device SN and the URL-encoded data and content. finished
        /// receives the "data" field of the reply when "result" is true, and a fixed failure text
        /// otherwise, so callers must tell a returned address from an error text.
        /// </summary>
        public static void UploadToCloud(string content, string data, Action<string> finished)
        {
            JObject jobj = new JObject();
            jobj.Add("SN", Global.Instance.SN);
            jobj.Add("Info", HttpUtility.UrlEncode(data, System.Text.Encoding.UTF8));
            jobj.Add("Content", HttpUtility.UrlEncode(content, System.Text.Encoding.UTF8));

            string data1 = Newtonsoft.Json.JsonConvert.SerializeObject(jobj, Newtonsoft.Json.Formatting.Indented);

            PublicAPI.HttpTool.ajax(new PublicAPI.AJAX()
            {
                type = "POST",
                url = "http://cloud.example/webcommu/clouddata.php?fn=UploadCloudData&XDEBUG_SESSION_START=13988",
                contentType = "application/json",
                data = data1,
                successWhole = (responseStr, response) =>
                {
                    // The reply is expected to be a JSON object with result, message and data
                    // fields.
                    JObject jobj = JObject.Parse(responseStr);
                    bool result = jobj["result"].ToObject<bool>();
                    if (result)
                    {
                        var message = jobj["message"].ToString();
                        var url = jobj["data"].ToString();
                        finished?.Invoke(url);
                    }
                    else
                    {
                        finished?.Invoke("获取失败！");
                    }
                },
                errorWhole = (responseStr, response) =>
                {
                    finished?.Invoke("获取错误！");
                },
            });
        }

        /// <summary>
        /// GETs the given url and passes the body to finished, or a fixed error text on failure.
        /// Exceptions thrown while starting the request are swallowed.
        /// </summary>
        public static void DownloadFromCloud(string url, Action<string> finished)
        {
            try
            {
                PublicAPI.HttpTool.ajax(new PublicAPI.AJAX()
                {
                    type = "GET",
                    url = url,
                    contentType = "application/json",
                    data = null,
                    successWhole = (responseStr, response) =>
                    {
                        // Strips the opening <pre class="box"> tag and every closing </pre> tag,
                        // leaving the inner text.
                        var str = responseStr.Replace("<pre class=\"box\">", "");
                        str = str.Replace("</pre>", "");
                        finished?.Invoke(str);
                    },
                    errorWhole = (responseStr, response) =>
                    {
                        finished?.Invoke("获取错误！");
                    },
                });
            }
            catch
            {

            }
        }

        /// <summary>
        /// One record per Timer call site, identified by member name, file path and line number.
        /// </summary>
        internal static SmartArray<DelayInfo> DelayInfos { get; set; } = new SmartArray<DelayInfo>();

        /// <summary>
        /// Holds the call-site key together with the time of creation or the time Timer last
        /// returned true.
        /// </summary>
        internal class DelayInfo : IDisposable
        {
            public string MemberName { get; set; }
            public string SrcFilePath { get; set; }
            public int LineNumber { get; set; }
            public DateTime RecordTime { get; set; }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Throttles a call site, identified through the caller-info attributes, so it returns true
        /// at most about once every ms milliseconds. The first call creates a record stamped now,
        /// so it returns false unless ms is 0 or less. Polled every 100 ms with ms = 1000, it
        /// returns true about once per second, starting about 1 s after the first call.
        /// </summary>
        public static bool Timer(int ms, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            var info = DelayInfos.Where(x => x.MemberName == memberName && x.SrcFilePath == sourceFilePath && x.LineNumber == sourceLineNumber).FirstOrDefault();
            if (info == null)
            {
                info = new DelayInfo()
                {
                    MemberName = memberName,
                    SrcFilePath = sourceFilePath,
                    LineNumber = sourceLineNumber
                };
                info.RecordTime = DateTime.Now;
                DelayInfos.Add(info);
            }

            var curTime = DateTime.Now;
            var ts = curTime.Subtract(info.RecordTime);
            // Duration makes the span positive, so a clock set backwards still counts as elapsed
            // time.
            ts = ts.Duration();
            double milleSeconds = ts.TotalMilliseconds;
            if (milleSeconds >= ms)
            {
                // The stamp restarts from the current time, not from the previous stamp, so any
                // lateness in polling pushes back every later true.
                info.RecordTime = DateTime.Now;
                return true;
            }
            return false;
        }


        /// <summary>
        /// A context-menu entry: the header text and the action run for it.
        /// </summary>
        public class RightMenu
        {
            public string Header { get; set; }
            public Action<string, object> Func { get; set; }
        }

        public static List<RightMenu> RightMenus { get; set; } = new List<RightMenu>();

        /// <summary>
        /// An entry with the same header is replaced, and the new one moves to the end of the list.
        /// </summary>
        public static void AddRightMenu(string header, Action<string, object> func)
        {
            var target = RightMenus.Where(x => x.Header == header).FirstOrDefault();
            if(target != null) RightMenus.Remove(target);
            RightMenus.Add(new RightMenu { Header = header, Func = func });
        }

        /// <summary>
        /// Open UDP endpoints, looked up by their remote and local addresses.
        /// </summary>
        internal static Global.SafeList<UdpCommu> UdpCommus { get; set; } = new Global.SafeList<UdpCommu>();

        /// <summary>
        /// The endpoint connects during construction, through UdpCommu.Init.
        /// </summary>
        internal static UdpCommu CreateUdp(string ip, int port, string localIP = null, int localPort = -1)
        {
            var udp = new UdpCommu(ip, port, localIP, localPort);
            UdpCommus.Add(udp);
            return udp;
        }

        /// <summary>
        /// A receive-only endpoint with no remote address, bound to the given local address if one
        /// is provided.
        /// </summary>
        internal static UdpCommu CreateUdp(string localIP = null, int localPort = -1)
        {
            var udp = new UdpCommu(localIP, localPort);
            UdpCommus.Add(udp);
            return udp;
        }

        /// <summary>
        /// Reuses an endpoint only when all four values match exactly, so a null localIP matches
        /// only null. A send result of true calls sendCallback, and false calls errorCallback with
        /// "Send failed". An exception from a faulted send or from either callback is traced.
        /// </summary>
        public static async void UdpSend(string ip, int port, string localIP, int localPort, byte[] data, int length, Action sendCallback = null, Action<string> errorCallback = null)
        {
            var exist = UdpCommus.Where(x => x.RemoteIP == ip && x.RemotePort == port && x.LocalIP == localIP && x.LocalPort == localPort).FirstOrDefault();
            if (exist == null) exist = CreateUdp(ip, port, localIP, localPort);
            if (exist != null)
            {
                await exist.Udp.Send(data, length).ContinueWith(t =>
                {
                    try
                    {
                        if (t.Result)
                        {
                            sendCallback?.Invoke();
                        }
                        else
                        {
                            errorCallback?.Invoke("Send failed");
                        }
                    }
                    catch (Exception e)
                    {
                        PublicAPI.Tools.trace(e.Message + "\r\n" + e.StackTrace);
                    }
                });
            }
        }

        /// <summary>
        /// Looks up the endpoint by local address only, creating one if none matches. The callback
        /// is wrapped so its exceptions are traced instead of reaching the receive loop. EventAdd
        /// replaces an earlier handler with the same key on this endpoint.
        /// </summary>
        public static async void UdpRecv(string localIP, int localPort, Action<RecvDataEventArgs> recvDataCallback)
        {
            var exist = UdpCommus.Where(x => x.LocalIP == localIP && x.LocalPort == localPort).FirstOrDefault();
            if (exist == null) exist = CreateUdp(localIP, localPort);
            if (exist != null)
            {
                exist.Udp.EventAdd<RecvDataEventArgs>((sender, e) =>
                {
                    try
                    {
                        recvDataCallback?.Invoke(e);
                    }
                    catch (Exception ex)
                    {
                        PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                    }
                });
            }
        }

        /// <summary>
        /// Open TCP client connections, looked up by remote ip, port and binding IP.
        /// </summary>
        internal static Global.SafeList<TcpClientCommu> TcpClientCommus { get; set; } = new Global.SafeList<TcpClientCommu>();

        /// <summary>
        /// The client connects during construction and starts its reconnect loop.
        /// </summary>
        internal static TcpClientCommu CreateTcpClient(string ip, int port, string bindingIP = null)
        {
            var tcpClient = new TcpClientCommu(ip, port, bindingIP);
            TcpClientCommus.Add(tcpClient);
            return tcpClient;
        }

        /// <summary>
        /// If the client is not connected, one Connect is tried. If it is still not connected,
        /// errorCallback receives "Connection abort" and nothing is sent.
        /// </summary>
        public static async void TcpClientSend(string ip, int port, string bindingIP, byte[] data, int length, Action sendCallback = null, Action<string> errorCallback = null)
        {
            var exist = TcpClientCommus.Where(x => x.IP == ip && x.Port == port && x.BindingIP == bindingIP).FirstOrDefault();
            if (exist == null) exist = CreateTcpClient(ip, port, bindingIP);
            if (exist != null)
            {

                if (exist?.Client?.Connectted == false) exist?.Client?.Connect();
                if (exist?.Client?.Connectted == false)
                {
                    try
                    {
                        errorCallback?.Invoke("Connection abort");
                    }
                    catch (Exception e)
                    {
                        PublicAPI.Tools.trace(e.Message + "\r\n" + e.StackTrace);
                    }
                    return;
                }
                await exist.Client.Send(data, length).ContinueWith(t =>
                {
                    try
                    {
                        if (t.Result)
                        {
                            sendCallback?.Invoke();
                        }
                        else
                        {
                            errorCallback?.Invoke("Send failed");
                        }
                    }
                    catch (Exception e)
                    {
                        PublicAPI.Tools.trace(e.Message + "\r\n" + e.StackTrace);
                    }
                });
            }
        }

        /// <summary>
        /// Hooks the connected, disconnected and received-data events. Each callback is wrapped so
        /// its exceptions are traced.
        /// </summary>
        public static async void TcpClientRecv(string ip, int port, string bindingIP,
                                                Action<ClientConnecttedEventArgs> connecttedCallback, Action<ClientDisconnecttedEventArgs> disconnecttedCallback, Action<RecvDataEventArgs> recvDataCallback)
        {
            var exist = TcpClientCommus.Where(x => x.IP == ip && x.Port == port && x.BindingIP == bindingIP).FirstOrDefault();
            if (exist == null) exist = CreateTcpClient(ip, port, bindingIP);
            if (exist != null)
            {
                exist.Client.EventAdd<ClientConnecttedEventArgs>((sender, e) =>
                {
                    try
                    {
                        connecttedCallback?.Invoke(e);
                    }
                    catch (Exception ex)
                    {
                        PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                    }
                });
                exist.Client.EventAdd<ClientDisconnecttedEventArgs>((sender, e) =>
                {
                    try
                    {
                        disconnecttedCallback?.Invoke(e);
                    }
                    catch (Exception ex)
                    {
                        PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                    }
                });
                exist.Client.EventAdd<RecvDataEventArgs>((sender, e) =>
                {
                    try
                    {
                        recvDataCallback?.Invoke(e);
                    }
                    catch (Exception ex)
                    {
                        PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                    }
                });
            }
        }

        /// <summary>
        /// Listening TCP servers, looked up by local ip and port.
        /// </summary>
        internal static Global.SafeList<TcpServerCommu> TcpServerCommus { get; set; } = new Global.SafeList<TcpServerCommu>();

        /// <summary>
        /// The server starts listening during construction, through TcpServerCommu.Init.
        /// </summary>
        internal static TcpServerCommu CreateTcpServer(string ip, int port)
        {
            var tcpServer = new TcpServerCommu(ip, port);
            TcpServerCommus.Add(tcpServer);
            return tcpServer;
        }

        /// <summary>
        /// The server is found by its own local address, and remoteIP and remotePort pick which
        /// connected client receives the data. If the server is not listening, errorCallback
        /// receives "Connection abort".
        /// </summary>
        public static async void TcpServerSend(string ip, int port, string remoteIP, int remotePort, byte[] data, int length, Action sendCallback = null, Action<string> errorCallback = null)
        {
            var exist = TcpServerCommus.Where(x => x.IP == ip && x.Port == port).FirstOrDefault();
            if (exist == null) exist = CreateTcpServer(ip, port);
            if (exist != null)
            {

                if (exist?.Server?.Listening == false)
                {
                    try
                    {
                        errorCallback?.Invoke("Connection abort");
                    }
                    catch (Exception e)
                    {
                        PublicAPI.Tools.trace(e.Message + "\r\n" + e.StackTrace);
                    }
                    return;
                }
                await exist.Server.Send(remoteIP, remotePort, data, length).ContinueWith(t =>
                {
                    try
                    {
                        if (t.Result)
                        {
                            sendCallback?.Invoke();
                        }
                        else
                        {
                            errorCallback?.Invoke("Send failed");
                        }
                    }
                    catch (Exception e)
                    {
                        PublicAPI.Tools.trace(e.Message + "\r\n" + e.StackTrace);
                    }
                });
            }
        }

        /// <summary>
        /// Hooks a server's client-connected, client-disconnected and received-data events. Each
        /// callback is wrapped so its exceptions are traced.
        /// </summary>
        public static async void TcpServerRecv(string ip, int port,
                                                Action<ClientConnecttedEventArgs> connecttedCallback, Action<ClientDisconnecttedEventArgs> disconnecttedCallback, Action<RecvDataEventArgs> recvDataCallback)
        {
            var exist = TcpServerCommus.Where(x => x.IP == ip && x.Port == port).FirstOrDefault();
            if (exist == null) exist = CreateTcpServer(ip, port);
            if (exist != null)
            {
                exist.Server.EventAdd<ClientConnecttedEventArgs>((sender, e) =>
                {
                    try
                    {
                        connecttedCallback?.Invoke(e);
                    }
                    catch (Exception ex)
                    {
                        PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                    }
                });
                exist.Server.EventAdd<ClientDisconnecttedEventArgs>((sender, e) =>
                {
                    try
                    {
                        disconnecttedCallback?.Invoke(e);
                    }
                    catch (Exception ex)
                    {
                        PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                    }
                });
                exist.Server.EventAdd<RecvDataEventArgs>((sender, e) =>
                {
                    try
                    {
                        recvDataCallback?.Invoke(e);
                    }
                    catch (Exception ex)
                    {
                        PublicAPI.Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                    }
                });
            }
        }


        /// <summary>
        /// The common shutdown contract of the endpoint wrappers.
        /// </summary>
        public interface IAPICommu
        {
            void Shutdown();
        }

        /// <summary>
        /// Wraps an ASP.NET Core WebApplication. With SkipInit set, no app is built, and Dispose
        /// does nothing.
        /// </summary>
        internal class HttpCommu : IDisposable, IAPICommu
        {
            private WebApplicationBuilder builder;
            private WebApplication app;
            public WebApplication App { get => app; set => app = value; }
            public string Name { get; set; } = "Http";
            public bool SkipInit { get; set; } = false;
            public string Url { get; set; } = "";

            public HttpCommu(string name, string url, bool skipInit = false)
            {
                SkipInit = skipInit;
                Name = name;
                Url = url;
                if (!skipInit) Init();
            }

            /// <summary>
            /// The content root is the application directory, and logging is turned off. Services
            /// cover Swagger, session over an in-memory cache, MVC controllers and directory
            /// browsing. Session and static files come before routing in the pipeline, and the
            /// Swagger UI reads /swagger/v1/swagger.json.
            /// </summary>
            public void Init()
            {
                // Add services to the container.
                builder = WebApplication.CreateBuilder(new WebApplicationOptions
                {
                    ContentRootPath = Associate.GetApplicationDirectory(),
                    EnvironmentName = Environments.Staging
                });
                builder.Logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.None);
                builder.Services.AddEndpointsApiExplorer();
                builder.Services.AddSwaggerGen(c =>
                {
                    c.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo { Title = "Api", Version = "v1" });
                });
                builder.Services.AddDistributedMemoryCache();
                builder.Services.AddSession();
                builder.Services.AddControllersWithViews();
                builder.Services.AddDirectoryBrowser();

                app = builder.Build();

                // Configure the HTTP request pipeline.
                if (app.Environment.IsDevelopment())
                {
                    // The environment is set to Staging above, so IsDevelopment is false and this
                    // line is skipped.
                    app.UseDeveloperExceptionPage();
                }
                app.UseSession();
                app.UseStaticFiles();
                app.UseRouting();
                app.UseAuthorization();
                app.MapDefaultControllerRoute();
                app.UseSwagger();
                app.UseSwaggerUI(c => c.SwaggerEndpoint("/swagger/v1/swagger.json", "Api v1"));
            }

            public void Start()
            {
                // RunAsync begins listening on Url. Its task is not awaited, so Start returns at
                // once and the server runs until it is disposed.
                app.RunAsync(Url);
            }

            public void Shutdown()
            {
                // Dispose comes first, so the app has stopped before it leaves the registry.
                Dispose();
                HttpCommus.Remove(this);
            }

            public void Dispose()
            {
                // DisposeAsync is waited on synchronously, so the caller blocks until the app has
                // stopped.
                if (!SkipInit) this.App?.DisposeAsync().AsTask().Wait();
            }
        }

        /// <summary>
        /// Wraps a UdpLow socket with the addresses it was created with. Those addresses serve as
        /// lookup keys for UdpSend and UdpRecv.
        /// </summary>
        internal class UdpCommu : IDisposable, IAPICommu
        {
            public UdpLow Udp { get; set; }
            public string RemoteIP { get; set; }
            public int RemotePort { get; set; } = -1;
            public string LocalIP { get; set; }
            public int LocalPort { get; set; } = -1;
            public UdpCommu(string ip, int port, string localIP = null, int localPort = -1)
            {
                RemoteIP = ip;
                RemotePort = port;
                LocalIP = localIP;
                LocalPort = localPort;
                Init();
            }

            public UdpCommu(string localIP = null, int localPort = -1)
            {
                LocalIP = localIP;
                LocalPort = localPort;
                Init();
            }

            /// <summary>
            /// The remote address is copied as given. The local IP and port are set only when
            /// supplied, otherwise UdpLow's own values apply. The socket connects here.
            /// </summary>
            public void Init()
            {
                Udp = new UdpLow();
                Udp.RemoteIP = RemoteIP;
                Udp.RemotePort = RemotePort;
                if (!string.IsNullOrEmpty(LocalIP)) Udp.LocalIP = LocalIP;
                if (LocalPort != -1) Udp.LocalPort = LocalPort;
                Udp.Connect();
            }

            public void Shutdown()
            {
                Dispose();
                UdpCommus.Remove(this);
            }

            public void Dispose()
            {
                // Udp is set to null after disposal, so a later Dispose call does nothing.
                Udp?.Dispose();
                Udp = null;
            }


        }
        /// <summary>
        /// Wraps a TcpClientLow and keeps a background loop that reconnects it every 500 ms while
        /// it is disconnected.
        /// </summary>
        internal class TcpClientCommu : IDisposable, IAPICommu
        {
            /// <summary>
            /// Tcp监听客户端
            /// </summary>
            public TcpClientLow Client { get; set; }
            public string IP { get; set; }
            public int Port { get; set; }
            public string BindingIP { get; set; }
            public CancellationTokenSource CTS { get; set; }
            public bool Break { get; set; } = false;
            public TcpClientCommu(string ip, int port, string bindingIP = null)
            {
                IP = ip;
                Port = port;
                BindingIP = bindingIP;
                Init();
            }

            public void Init()
            {
                Client = new TcpClientLow();
                Client.RemoteIP = IP;
                Client.RemotePort = Port;
                if (!string.IsNullOrEmpty(BindingIP)) Client.BindingIP = BindingIP;
                Client.Connect();
                CTS = new CancellationTokenSource();
                // The loop checks the connection, then Break, then waits 500 ms. The CTS token
                // only matters if it is cancelled before the task starts.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        if (Client.Connectted == false)
                        {
                            Client.Connect();
                        }
                        if (Break)
                        {
                            break;
                        }
                        await Task.Delay(500);
                    }

                }, CTS.Token);
            }

            public void Shutdown()
            {
                Dispose();
                TcpClientCommus.Remove(this);
            }

            public void Dispose()
            {
                // Break is set first so the reconnect loop exits on its next pass, then the token
                // is cancelled and the client disposed.
                Break = true;
                CTS?.Cancel();
                Client?.Dispose();
                Client = null;
            }
        }
        /// <summary>
        /// Wraps a TcpServerLow bound to a local ip and port. Those values are the lookup keys for
        /// TcpServerSend and TcpServerRecv.
        /// </summary>
        internal class TcpServerCommu : IDisposable, IAPICommu
        {
            /// <summary>
            /// TCP监听服务端
            /// </summary>
            public TcpServerLow Server { get; set; }
            public string IP { get; set; }
            public int Port { get; set; }

            public TcpServerCommu(string ip, int port)
            {
                IP = ip;
                Port = port;
                Init();
            }

            public void Init()
            {
                // The server is bound and started during construction, so creating this object
                // starts listening.
                Server = new TcpServerLow();
                Server.LocalIP = IP;
                Server.LocalPort = Port;
                Server.Start();
            }

            public void Shutdown()
            {
                Dispose();
                TcpServerCommus.Remove(this);
            }

            public void Dispose()
            {
                // Server is set to null after disposal, so a second Dispose does nothing.
                Server?.Dispose();
                Server = null;
            }
        }
    }
}
