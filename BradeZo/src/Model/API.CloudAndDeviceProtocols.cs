/*
 * Provides a static scripting facade over the application: cloud upload and download over HTTP,
 * saving and restoring the canvas map, AGV, station and cargo queries as extension methods, a
 * per-call-site timer, and cached connections for Modbus, MQTT, OPC UA and S7 PLCs. The connection
 * helpers share one pattern: they look in a shared list (ModbusCommus, MQTTClients, MQTTServers,
 * OPC_UA_Clients, S7Nets) for an entry matching the endpoint parameters, and create and register
 * one when none is found. Repeated calls with the same parameters therefore reach the same
 * connection object. The Modbus read and write methods are async void, retry a failed request up
 * to five attempts in total, and report outcomes only through their callbacks. The MQTT client and
 * server setup calls shut down a matching existing instance and create a new one instead of
 * reusing it.
 */
using BradeZo.Dispatch;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.PublicAPI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml;
using S7.Net;
using System.Windows;
using System.IO.Ports;
using static System.Collections.Specialized.BitVector32;
using System.Collections.Concurrent;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using Opc.Ua.Client;
using System.Runtime.InteropServices;
using Opc.Ua;
using System.Data.SQLite;
using System.Text;
using System.Runtime.CompilerServices;

namespace BradeZo.Model
{
    public static partial class API
    {
        /// <summary>
        /// Posts the device serial number plus the given data and content as JSON to the cloud
        /// endpoint, and returns at once. The result arrives later through finished: either the
        /// address the server returns, or a fixed error text.
        /// </summary>
        public static void UploadToCloud(string content, string data, Action<string> finished)
        {
            // Info and Content are URL-encoded as UTF-8 before being placed in the JSON, so the
            // server receives escaped text (for example "a b&c" becomes "a+b%26c"). SN is added
            // as-is.
            var dataObj = new JObject();
            dataObj.Add("SN", Global.Instance.SN);
            dataObj.Add("Info", System.Web.HttpUtility.UrlEncode(data, System.Text.Encoding.UTF8));
            dataObj.Add("Content", System.Web.HttpUtility.UrlEncode(content, System.Text.Encoding.UTF8));
            // Indented formatting only adds whitespace. The server receives the same three keys
            // either way.
            var dataStr = Newtonsoft.Json.JsonConvert.SerializeObject(dataObj, Newtonsoft.Json.Formatting.Indented);
            // The request is handed to HttpTool.ajax, and this method does not wait for it.
            // finished is called from whichever of the success or error handlers runs.
            PublicAPI.HttpTool.ajax(new PublicAPI.AJAX
            {
                type = "POST",
                url = BradeZo.Modules.RegisterDir.ThemeConfig.Server("http://cloud.example") + "/webcommu/clouddata.php?fn=UploadCloudData&XDEBUG_SESSION_START=13988",
                contentType = "application/json",
                data = dataStr,
                successWhole = (responseStr, response) =>
                {
                    // The response must be a JSON object with a boolean "result". When it is true,
                    // the "data" field is handed to finished as the uploaded item's address.
                    JObject respObj = JObject.Parse(responseStr);
                    bool result = respObj["result"].ToObject<bool>();
                    if (result)
                    {
                        var message = respObj["message"].ToString();
                        var url = respObj["data"].ToString();
                        finished?.Invoke(url);
                    }
                    else
                    {
                        // A false result still goes through finished, as a fixed text rather than
                        // an address. Callers must tell the two apart by the string's content.
                        finished?.Invoke("获取失败！");
                    }
                },
                errorWhole = (responseStr, response) =>
                {
                    // Transport or HTTP errors produce a second fixed text. It differs from the
                    // one for a false result, so callers can distinguish a rejected upload from a
                    // failed request.
                    finished?.Invoke("获取错误！");
                },
            });
        }

        /// <summary>
        /// Fetches the text at url with a GET and passes the body to finished, with the HTML pre
        /// wrapper removed. On an HTTP error, finished receives the same fixed error text
        /// UploadToCloud uses.
        /// </summary>
        public static void DownloadFromCloud(string url, Action<string> finished)
        {
            // Any exception thrown inside this try is swallowed, and finished is then never
            // called.
            try
            {
                PublicAPI.HttpTool.ajax(new PublicAPI.AJAX
                {
                    type = "GET",
                    url = url,
                    contentType = "application/json",
                    data = null,
                    successWhole = (responseStr, response) =>
                    {
                        // Both wrapper tags are removed wherever they appear, not only at the
                        // ends. For example, "<pre class=\"box\">1,2,3</pre>" becomes "1,2,3".
                        var sampleData = responseStr.Replace("<pre class=\"box\">", "");
                        sampleData = sampleData.Replace("</pre>", "");
                        finished?.Invoke(sampleData);
                    },
                    errorWhole = (responseStr, response) =>
                    {
                        finished?.Invoke("获取错误！");
                    }
                });
            }
            catch
            {

            }
        }

        /// <summary>
        /// 获取地图情况
        /// </summary>
        public static string GetCurrentMapFileData()
        {
            // Serializes the current canvas map with Global.Canvas.SaveProcess and returns it as
            // JSON text. It returns "" when serializing yields nothing, throws, or does not finish
            // within the polling window below.
            try
            {
                JObject jobj = null;
                bool processed = false;
                // SaveProcess runs through the UI-thread invoker. Its result comes back only
                // through the captured jobj and processed variables, which the loop below polls.
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    jobj = Global.Canvas.SaveProcess();
                    processed = true;
                });

                int cnt = 0;
                // Polls every 10 ms until processed is set or jobj is non-null. The trailing Wait
                // blocks the calling thread for the whole time. If RunByUiThread already ran the
                // work synchronously, the first pass exits without any delay.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        cnt++;
                        if (processed) break;
                        // cnt is checked before the delay, so pass 1000 breaks without sleeping.
                        // At most 999 delays of 10 ms occur, about 10 seconds plus scheduling
                        // time.
                        if (!(cnt < 1000)) break;
                        if (jobj != null) break;
                        await Task.Delay(10);
                    }
                }).Wait();

                // A timeout and a SaveProcess that returned null both end here with an empty
                // string.
                if (jobj == null) return "";
                return jobj.ToString();
            }
            catch
            {
            }
            return "";
        }


        /// <summary>
        /// 设置当前地图
        /// </summary>
        public static void SetCurrentMapFromFileData(string map, Action finished)
        {
            // A null or empty map returns immediately, and finished is not called in that case.
            if (string.IsNullOrEmpty(map)) return;
            try
            {
                // The clear, the load and finished all run together on the UI thread, so finished
                // sees the newly loaded map.
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    // Order matters here: clearing after OpenProcess would wipe out the map that
                    // was just loaded from the map string.
                    API.ClearAllMap();
                    Global.Canvas.OpenProcess(null, map, true);
                    finished?.Invoke();
                });

            }
            catch
            {
            }
        }

        /// <summary>
        /// 保存当前项目
        /// </summary>
        public static void SaveProject()
        {
             // Saves through the save button's click handler, passing null sender and arguments,
             // so a scripted save takes the same path as the UI command.
             Global.Canvas.Save_Click(null, null);
        }

        /// <summary>
        /// AGV是否空闲
        /// </summary>
        public static bool IsFree(this IAgv agv)
        {
            // An AGV counts as free only when all four checks pass: it is idle, has no queued
            // tasks, has no non-empty cached route, and is not waiting.
            if (!agv.Idle) return false;
            if (agv.Tasks.Count > 0) return false;
            // A null CacheRoute gives null from ?.Empty, and null == false is false, so an AGV
            // with no cached route counts as free. Only a route whose Empty is false blocks it.
            if (agv.CacheRoute?.Empty == false) return false;
            if (agv.Waiting) return false;
            return true;
        }

        /// <summary>
        /// 容器是否无内容
        /// </summary>
        public static bool IsEmpty(this Items.ICargoAreaOwner owner)
        {
            // A null owner returns false, so "no container" is not treated as empty. Otherwise the
            // result comes from CargoAreas.IsEmpty().
            if (owner == null) return false;
            return owner.CargoAreas.IsEmpty();
        }

        /// <summary>
        /// 容器是否有指定内容
        /// </summary>
        public static bool HaveCargo(this Items.ICargoAreaOwner owner, string name)
        {
            // True when owner.Contains returns a cargo object for name. A null owner gives false.
            if (owner == null) return false;
            return owner.Contains(name) != null;
        }

        /// <summary>
        /// 从容器中取出指定物料
        /// </summary>
        public static Items.ICargo CargoTake(this Items.ICargoAreaOwner owner, string name, double quanlity)
        {
            // Returns null for a null owner, when no area holds the cargo, or when no single area
            // holds enough of it.
            if (owner == null) return null;
            // Areas are scanned in order, and the whole quantity is taken from the first area
            // whose matching cargo is large enough; amounts are never combined across areas.
            // Example: area A holds 3 and area B holds 10; a request for 5 skips A and takes 5
            // from B, while a request for 12 returns null.
            foreach (var area in owner.CargoAreas)
            {
                var cargo = area.Contains(name);
                if (cargo == null) continue;
                // The comparison is inclusive, so an area holding exactly the requested amount
                // qualifies (5 of 5 is enough).
                if (cargo.Quanlity >= quanlity)
                    return area.CargoTake(name, quanlity);
            }
            return null;
        }

        /// <summary>
        /// 从制定区域容器中取出指定物料
        /// </summary>
        public static Items.ICargo CargoTake(this Items.ICargoAreaOwner owner, string areaName, string name, double quanlity)
        {
            // A null owner or null areaName returns null before any lookup. The area is the first
            // one whose Name matches exactly; if none matches, the result is null and no cargo
            // changes.
            if (owner == null) return null;
            if (areaName == null) return null;
            var area = owner.CargoAreas.Where(x => x.Name == areaName).FirstOrDefault();
            if (area != null)
                return area.CargoTake(name, quanlity);
            else return null;
        }

        /// <summary>
        /// 在指定区域中放置指定物料
        /// </summary>
        public static Items.ICargo CargoPlace(this Items.ICargoAreaOwner owner, string areaName, string name, double quanlity)
        {
            // Uses the same null checks and first-exact-name area lookup as the area-specific
            // CargoTake. It returns whatever the area's CargoPlace returns, or null when no area
            // matches.
            if (owner == null) return null;
            if (areaName == null) return null;
            var area = owner.CargoAreas.Where(x => x.Name == areaName).FirstOrDefault();
            if (area != null)
                return area.CargoPlace(name, quanlity);
            else return null;
        }

        /// <summary>
        /// 是否有AGV正在赶去
        /// </summary>
        public static bool AgvComing(this IStation sta)
        {
            // A station has an AGV coming in two cases: its AsTarget list is non-empty, or some
            // AGV in Agvs has a non-empty cached route whose target is this station.
            if (sta == null) return false;
            if (sta.AsTarget?.Count > 0) return true;
            // TargetStation and sta are both typed as the IStation interface, so == compares
            // references. Only the same station instance matches, not another station with equal
            // data.
            var agvs = Agvs.Where(x => x.CacheRoute?.Empty == false).Where(x => x.CacheRoute?.TargetStation == sta).ToList();
            return agvs.Count > 0;
        }

        /// <summary>
        /// 是否有AGV停靠到站点上了
        /// </summary>
        public static bool AgvOn(this IStation sta)
        {
            if (sta == null) return false;
            // A null AgvOns list makes the comparison null > 0, which is false, so a station
            // without that list reports no AGV on it.
            return sta.AgvOns?.Count > 0;
        }

        /// <summary>
        /// 计时工具
        /// </summary>
        public static bool Timer(int ms, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {

            // Each call site gets its own DelayInfo, keyed by the member, file and line that the
            // compiler fills in through the Caller attributes. Callers should not pass those three
            // arguments themselves. Two Timer calls on the same source line share one record.
            var info = DelayInfos.Where(x => (x.MemberName == memberName) && (x.SrcFilePath == sourceFilePath) && (x.LineNumber == sourceLineNumber)).FirstOrDefault();
            if (info == null)
            {
                info = new DelayInfo() { MemberName=memberName, SrcFilePath= sourceFilePath, LineNumber= sourceLineNumber };
                // The first call at a site starts the clock, so it returns false unless ms is 0 or
                // less. Example: Timer(1000) polled every 200 ms returns false at first, true
                // about 1000 ms later, and then restarts counting.
                info.RecordTime = DateTime.Now;
                DelayInfos.Add(info);
            }
            // Duration() makes the span absolute, so if the system clock moves backwards the
            // elapsed time still grows.
            var span = DateTime.Now.Subtract(info.RecordTime).Duration().TotalMilliseconds;
            if (span>=ms)
            {
                // Restarting the clock on success makes the timer periodic: it returns true at
                // most once per ms interval at each call site.
                info.RecordTime = DateTime.Now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a Modbus connection and registers it in ModbusCommus. The public methods search
        /// that list by mode, IP, port and slave ID first, so each combination is created once and
        /// then reused.
        /// </summary>
        static internal ModbusCommu CreateModbus(ModBusModeEnum mode, string ip, int port, byte slaveID = 1)
        {
            var newOne = new ModbusCommu(ip, port, mode, slaveID);
            ModbusCommus.Add(newOne);
            return newOne;
        }

        /// <summary>
        /// modbus关闭
        /// </summary>
        public static async void ModbusClose(ModBusModeEnum mode, string ip, int port, byte slaveID = 1)
        {
            // Looks up the connection by the same four keys the read and write methods use, and
            // shuts it down. If nothing matches, nothing happens. The method has no awaits, so it
            // runs entirely synchronously.
            var exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
            if (exist != null)
                exist.Shutdown();

        }

        /// <summary>
        /// modbus写入
        /// </summary>
        public static async void ModbusWrite(ModBusModeEnum mode, string ip, int port, ushort addr, ushort value,Action writeCallback=null, Action<string> errorCallback = null,byte slaveID=1)
        {
            // Writes one holding register, reusing or creating the connection for this mode, IP,
            // port and slave ID. As an async void method, callers cannot await it; completion and
            // failure are reported only through writeCallback and errorCallback.
            var exist=ModbusCommus.Where(x=>x.Mode==mode && x.IP==ip && x.Port==port && x.SlaveID==slaveID).FirstOrDefault();
            if (exist == null) exist = CreateModbus(mode,ip,port,slaveID);
            if (exist != null)
            {
                var retry = false;
                // retryCnt is a budget of failed attempts. Each failure lowers it, and a retry
                // follows while it stays above zero. Failures one to four retry and the fifth
                // stops, so there are at most five attempts. errorCallback fires once per failed
                // attempt and writeCallback once on success.
                var retryCnt = 5;
                try
                {
                    while(true)
                    {
                        // This is checked before every attempt. Without a ModBus client, the
                        // method returns silently and neither callback runs.
                        if (exist.ModBus == null) return;
                        // ContinueWith receives both outcomes, so a failed write does not throw
                        // out of the await. The retry flag set inside the continuation is read
                        // only after the await completes.
                        await exist.ModBus.WriteSingleRegisterAsync(addr, value).ContinueWith((arg) => {
                            if (!arg.IsCompletedSuccessfully)
                            {
                                if (arg.Exception != null&&arg.Exception.InnerExceptions!=null&&arg.Exception.InnerExceptions.Count>0)
                                {
                                    errorCallback?.Invoke("Exception:" + arg.Exception.InnerExceptions[0].Message);
                                }

                                retryCnt--;
                                if (retryCnt > 0)
                                {
                                    retry = true;
                                }
                            }
                            else
                            {
                                writeCallback?.Invoke();
                            }
                        });
                        // The loop ends after a success or once the budget is spent. retry is
                        // cleared before the next attempt so only that attempt's outcome decides.
                        if(!retry)
                            break;
                        retry = false;
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// modbus写入
        /// </summary>
        public static async void ModbusWriteCoil(ModBusModeEnum mode, string ip, int port, ushort addr, bool value, Action writeCallback = null, Action<string> errorCallback = null, byte slaveID = 1)
        {
            // Writes a single coil with the same lookup, five-attempt retry and callbacks as
            // ModbusWrite.
            var exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
            if (exist == null) exist = CreateModbus(mode, ip, port, slaveID);
            if (exist != null)
            {
                var retry = false;
                var retryCnt = 5;
                try
                {
                    while (true)
                    {
                        if (exist.ModBus == null) return;
                        await exist.ModBus.WriteSingleCoilAsync(addr, value).ContinueWith((arg) => {
                            if (!arg.IsCompletedSuccessfully)
                            {
                                if (arg.Exception != null && arg.Exception.InnerExceptions != null && arg.Exception.InnerExceptions.Count > 0)
                                {
                                    errorCallback?.Invoke("Exception:" + arg.Exception.InnerExceptions[0].Message);
                                }

                                retryCnt--;
                                if (retryCnt > 0)
                                {
                                    retry = true;
                                }
                            }
                            else
                            {
                                writeCallback?.Invoke();
                            }
                        });
                        if (!retry)
                            break;
                        retry = false;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// modbus写入
        /// </summary>
        public static async void ModbusMultipleWriteCoil(ModBusModeEnum mode, string ip, int port, ushort addr, bool[] value, Action writeCallback = null, Action<string> errorCallback = null, byte slaveID = 1)
        {
            // A null or empty array returns before any connection is looked up or created, and no
            // callback runs.
            if (value == null || value.Length==0) return;
            var exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
            if (exist == null) exist = CreateModbus(mode, ip, port, slaveID);

            if (exist != null)
            {
                var retry = false;
                var retryCnt = 5;
                try
                {
                    while (true)
                    {
                        if (exist.ModBus == null) return;
                        // Writes value.Length consecutive coils starting at addr. For example,
                        // addr 10 with three values sets coils 10, 11 and 12.
                        await exist.ModBus.WriteMultipleCoilsAsync(addr, value).ContinueWith((arg) => {
                            if (!arg.IsCompletedSuccessfully)
                            {
                                if (arg.Exception != null && arg.Exception.InnerExceptions != null && arg.Exception.InnerExceptions.Count > 0)
                                {
                                    errorCallback?.Invoke("Exception:" + arg.Exception.InnerExceptions[0].Message);
                                }

                                retryCnt--;
                                if (retryCnt > 0)
                                {
                                    retry = true;
                                }
                            }
                            else
                            {
                                writeCallback?.Invoke();
                            }
                        });
                        if (!retry)
                            break;
                        retry = false;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// modbus写入
        /// </summary>
        public static async void ModbusMultipleWrite(ModBusModeEnum mode, string ip, int port, ushort addr, ushort[] value, Action writeCallback = null, Action<string> errorCallback = null, byte slaveID = 1)
        {
            // A null or empty array returns before any connection is created, and no callback
            // runs.
            if (value == null || value.Length == 0) return;
            var exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
            if (exist == null) exist = CreateModbus(mode, ip, port, slaveID);

            if (exist != null)
            {
                var retry = false;
                var retryCnt = 5;
                try
                {
                    while (true)
                    {
                        if (exist.ModBus == null) return;
                        // Writes value.Length consecutive holding registers starting at addr. The
                        // retry and callbacks follow ModbusWrite.
                        await exist.ModBus.WriteMultipleRegistersAsync(addr, value).ContinueWith((arg) => {
                            if (!arg.IsCompletedSuccessfully)
                            {
                                if (arg.Exception != null && arg.Exception.InnerExceptions != null && arg.Exception.InnerExceptions.Count > 0)
                                {
                                    errorCallback?.Invoke("Exception:" + arg.Exception.InnerExceptions[0].Message);
                                }

                                retryCnt--;
                                if (retryCnt > 0)
                                {
                                    retry = true;
                                }
                            }
                            else
                            {
                                writeCallback?.Invoke();
                            }
                        });
                        if (!retry)
                            break;
                        retry = false;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// modbus写入
        /// </summary>
        public static async void ModbusSafeWrite(ModBusModeEnum mode, string ip, int port, ushort addr, ushort value, Action writeCallback = null, Action<string> errorCallback = null, byte slaveID = 1)
        {
            // Uses the same lookup, retry budget and callbacks as ModbusWrite and writes a single
            // holding register.
            var exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
            if (exist == null) exist = CreateModbus(mode, ip, port, slaveID);
            if (exist != null)
            {
                var retry = false;
                var retryCnt = 5;
                try
                {
                    while (true)
                    {
                        if (exist.ModBus == null) return;
                        await exist.ModBus.WriteSingleRegisterAsync(addr, value).ContinueWith((arg) => {
                            if (!arg.IsCompletedSuccessfully)
                            {
                                if (arg.Exception != null && arg.Exception.InnerExceptions != null && arg.Exception.InnerExceptions.Count > 0)
                                {
                                    errorCallback?.Invoke("Exception:" + arg.Exception.InnerExceptions[0].Message);
                                }

                                retryCnt--;
                                if (retryCnt > 0)
                                {
                                    retry = true;
                                }
                            }
                            else
                            {
                                writeCallback?.Invoke();
                            }
                        });
                        if (!retry)
                            break;
                        retry = false;
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// modbus写入
        /// </summary>
        public static async void ModbusSafeWriteCoil(ModBusModeEnum mode, string ip, int port, ushort addr, bool value, Action writeCallback = null, Action<string> errorCallback = null, byte slaveID = 1)
        {
            // Uses the same lookup, retry budget and callbacks as ModbusWriteCoil and writes a
            // single coil.
            var exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
            if (exist == null) exist = CreateModbus(mode, ip, port, slaveID);
            if (exist != null)
            {
                var retry = false;
                var retryCnt = 5;
                try
                {
                    while (true)
                    {
                        if (exist.ModBus == null) return;
                        await exist.ModBus.WriteSingleCoilAsync(addr, value).ContinueWith((arg) => {
                            if (!arg.IsCompletedSuccessfully)
                            {
                                if (arg.Exception != null && arg.Exception.InnerExceptions != null && arg.Exception.InnerExceptions.Count > 0)
                                {
                                    errorCallback?.Invoke("Exception:" + arg.Exception.InnerExceptions[0].Message);
                                }

                                retryCnt--;
                                if (retryCnt > 0)
                                {
                                    retry = true;
                                }
                            }
                            else
                            {
                                writeCallback?.Invoke();
                            }
                        });
                        if (!retry)
                            break;
                        retry = false;
                    }
                }
                catch
                {
                }
            }
        }



        /// <summary>
        /// modbus写入
        /// </summary>
        public static async void ModbusSafeMultipleWrite(ModBusModeEnum mode, string ip, int port, ushort addr, ushort[] value, Action writeCallback = null, Action<string> errorCallback = null, byte slaveID = 1)
        {
            // A null or empty array returns before any connection is created. Otherwise the method
            // writes consecutive holding registers as ModbusMultipleWrite does.
            if (value == null || value.Length == 0) return;
            var exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
            if (exist == null) exist = CreateModbus(mode, ip, port, slaveID);

            if (exist != null)
            {
                var retry = false;
                var retryCnt = 5;
                try
                {
                    while (true)
                    {
                        if (exist.ModBus == null) return;
                        await exist.ModBus.WriteMultipleRegistersAsync(addr, value).ContinueWith((arg) => {
                            if (!arg.IsCompletedSuccessfully)
                            {
                                if (arg.Exception != null && arg.Exception.InnerExceptions != null && arg.Exception.InnerExceptions.Count > 0)
                                {
                                    errorCallback?.Invoke("Exception:" + arg.Exception.InnerExceptions[0].Message);
                                }

                                retryCnt--;
                                if (retryCnt > 0)
                                {
                                    retry = true;
                                }
                            }
                            else
                            {
                                writeCallback?.Invoke();
                            }
                        });
                        if (!retry)
                            break;
                        retry = false;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// modbus写入
        /// </summary>
        public static async void ModbusSafeMultipleWriteCoil(ModBusModeEnum mode, string ip, int port, ushort addr, bool[] value, Action writeCallback = null, Action<string> errorCallback = null, byte slaveID = 1)
        {
            // A null or empty array returns before any connection is created. Otherwise the method
            // writes consecutive coils as ModbusMultipleWriteCoil does.
            if (value == null || value.Length == 0) return;
            var exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
            if (exist == null) exist = CreateModbus(mode, ip, port, slaveID);

            if (exist != null)
            {
                var retry = false;
                var retryCnt = 5;
                try
                {
                    while (true)
                    {
                        if (exist.ModBus == null) return;
                        await exist.ModBus.WriteMultipleCoilsAsync(addr, value).ContinueWith((arg) => {
                            if (!arg.IsCompletedSuccessfully)
                            {
                                if (arg.Exception != null && arg.Exception.InnerExceptions != null && arg.Exception.InnerExceptions.Count > 0)
                                {
                                    errorCallback?.Invoke("Exception:" + arg.Exception.InnerExceptions[0].Message);
                                }

                                retryCnt--;
                                if (retryCnt > 0)
                                {
                                    retry = true;
                                }
                            }
                            else
                            {
                                writeCallback?.Invoke();
                            }
                        });
                        if (!retry)
                            break;
                        retry = false;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// modbus读写
        /// </summary>
        public static async void ModbusRead(ModBusModeEnum mode, string ip, int port, ushort addr, ushort length, Action<ushort[]> readCallback = null, Action<string> errorCallback = null, byte slaveID = 1)
        {
            // Reads length holding registers starting at addr. On a successful attempt,
            // readCallback receives the returned array. Failures retry up to five attempts, as in
            // ModbusWrite.
            var exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
            if (exist == null) exist = CreateModbus(mode, ip, port, slaveID);
            if (exist != null)
            {
                var retry = false;
                var retryCnt = 5;
                try
                {
                    while (true)
                    {
                        if (exist.ModBus == null) return;
                        await exist.ModBus.ReadHoldingRegistersAsync(addr, length).ContinueWith((arg) => {
                            if (!arg.IsCompletedSuccessfully)
                            {
                                if (arg.Exception != null && arg.Exception.InnerExceptions != null && arg.Exception.InnerExceptions.Count > 0)
                                {
                                    errorCallback?.Invoke("Exception:" + arg.Exception.InnerExceptions[0].Message);
                                }

                                retryCnt--;
                                if (retryCnt > 0)
                                {
                                    retry = true;
                                }
                            }
                            else
                            {
                                // readCallback fires only after a successful read, never with a
                                // partial or empty result from a failed attempt.
                                readCallback?.Invoke(arg.Result);
                            }
                        });
                        if (!retry)
                            break;
                        retry = false;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// modbus读写
        /// </summary>
        public static async void ModbusRead(ModBusModeEnum mode, string ip, int port, ushort addr, ushort length, Action<bool[]> readCallback = null, Action<string> errorCallback = null, byte slaveID = 1)
        {
            // This overload differs from the one above only in the callback type. An
            // Action<bool[]> selects it and reads coils instead of holding registers.
            var exist = ModbusCommus.Where(x => x.Mode == mode && x.IP == ip && x.Port == port && x.SlaveID == slaveID).FirstOrDefault();
            if (exist == null) exist = CreateModbus(mode, ip, port, slaveID);
            if (exist != null)
            {
                var retry = false;
                var retryCnt = 5;
                try
                {
                    while (true)
                    {
                        if (exist.ModBus == null) return;
                        await exist.ModBus.ReadCoilsAsync(addr, length).ContinueWith((arg) => {
                            if (!arg.IsCompletedSuccessfully)
                            {
                                if (arg.Exception != null && arg.Exception.InnerExceptions != null && arg.Exception.InnerExceptions.Count > 0)
                                {
                                    errorCallback?.Invoke("Exception:" + arg.Exception.InnerExceptions[0].Message);
                                }

                                retryCnt--;
                                if (retryCnt > 0)
                                {
                                    retry = true;
                                }
                            }
                            else
                            {
                                readCallback?.Invoke(arg.Result);
                            }
                        });
                        if (!retry)
                            break;
                        retry = false;
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Builds an MQTT client, adds it to MQTTClients so MQTTCSend can find it by ClientId, and
        /// logs the server, port, user name and topics; the password is not logged.
        /// </summary>
        static internal MQTTClient CreateMQTTClient(string serverIP, int serverPort, string userName, string password, List<string> topics, Action<string, byte[]>recvCallback, string clientId, double keepAlive = 10, MqttProtocolVersion version = MqttProtocolVersion.V311,
            MqttQualityOfServiceLevel qos = MqttQualityOfServiceLevel.AtMostOnce, bool cleanSession = false)
        {
            var newOne = new MQTTClient(serverIP, serverPort, userName, password, clientId, topics, recvCallback, keepAlive, version, qos, cleanSession);
            MQTTClients.Add(newOne);
            SLogHelper.SLogCreate($"MQTT客户端建立成功 serverIP:{serverIP}, serverPort:{serverPort}, userName:{userName}, topics:{string.Join(",",topics)}", SLogTypeEnum.Info, SLogSourceEnum.Commu, null);
            return newOne;
        }

        /// <summary>
        /// Finds the client by ClientId alone. If none exists, the returned task completes without
        /// publishing and callback is not called.
        /// </summary>
        public static async Task MQTTCSend(string clientId, string topic, byte[] data, Action<bool> callback=null)
        {
            var exist = MQTTClients.Where(x => (x.ClientId == clientId)).FirstOrDefault();
            if (exist != null)
                await exist.PublishMessage(topic, data, callback);
        }

        /// <summary>
        /// Converts the integer QoS to the MQTTnet enum, where 0, 1 and 2 mean at most once, at
        /// least once and exactly once. Other integers are cast without a check.
        /// </summary>
        public static string MQTTC(string serverIP, int serverPort, string userName,string password, List<string> topics, Action<string, byte[]> recvCallback, string clientId="", double keepAlive = 10, MqttProtocolVersion version = MqttProtocolVersion.V311,
            int qos = 0, bool cleanSession = false)
        {
            return MQTTC( serverIP, serverPort, userName, password, topics, recvCallback, clientId, keepAlive, version, (MqttQualityOfServiceLevel)qos, cleanSession);
        }


        public static string MQTTC(string serverIP, int serverPort, string userName, string password, List<string> topics, Action<string, byte[]> recvCallback, string clientId="", double keepAlive = 10, MqttProtocolVersion version = MqttProtocolVersion.V311,
            MqttQualityOfServiceLevel qos = MqttQualityOfServiceLevel.AtMostOnce, bool cleanSession = false)
        {
            // An empty or null server address returns "" without creating anything.
            if (string.IsNullOrEmpty(serverIP)) return "";
            // Only an empty string gets a fresh GUID; a null clientId is kept. Because a new GUID
            // never matches an existing entry, such calls always build a new client.
            if(clientId=="")
                clientId = Guid.NewGuid().ToString();
            // A client with the same server, port, credentials and ClientId is shut down and
            // replaced. The newest call's topics, callback and options therefore take effect.
            var exist = MQTTClients.Where(x => (x.ServerIP == serverIP) && (x.ServerPort == serverPort) && (x.UserName == userName) && (x.Password == password) && (x.ClientId==clientId)).FirstOrDefault();
            if (exist != null)
            {
                exist.Shutdown();
                exist = null;
            }
            if (exist == null)
                exist = CreateMQTTClient(serverIP, serverPort, userName, password, topics, recvCallback, clientId, keepAlive, version, qos, cleanSession);
            // The object that recvCallback is bound to is recorded, by its ToString(), next to the
            // client in MQTTClientsInfos, once for every call.
            MQTTClientsInfos.Add(new (recvCallback.Target.ToString(), exist));
            if (exist != null)
            {
                // Returns the ClientId in use, either the one passed in or the generated GUID. It
                // is the key MQTTCSend needs.
                return exist.ClientId;
                
            }
            return "";
        }

        /// <summary>
        /// Builds an MQTT broker on the given port with the given credentials and registers it in
        /// MQTTServers.
        /// </summary>
        static internal MQTTServer CreateMQTTServer(int serverPort, string userName, string password)
        {
            var newOne = new MQTTServer(serverPort, userName, password);
            MQTTServers.Add(newOne);
            return newOne;
        }

        public static void MQTTS(int serverPort, string userName, string password, Action<string> connecttedCallback, Action<string> disconnecttedCallback=null, Action<string, string> subscribedCallback=null, Action<string, string> unsubscribedCallback=null)
        {
            // A server matching port, user name and password is shut down and replaced by a new
            // one, as in MQTTC.
            var exist = MQTTServers.Where(x => (x.ServerPort == serverPort) && (x.UserName == userName) && (x.Password == password)).FirstOrDefault();
            if (exist != null)
            {
                exist.Shutdown();
                exist = null;
            }
            if (exist == null)
                exist = CreateMQTTServer(serverPort, userName, password);
            // The four handlers are assigned after creation. Optional handlers left as null are
            // stored as null.
            exist.ClientConnectted = connecttedCallback;
            exist.ClientDisconnectted = disconnecttedCallback;
            exist.ClientSubscribed = subscribedCallback;
            exist.ClientUnsubscribed = unsubscribedCallback;
            SLogHelper.SLogCreate($"MQTT服务器建立成功 serverPort:{serverPort}, userName:{userName}", SLogTypeEnum.Info, SLogSourceEnum.Commu, null);
            // The connected callback's target is recorded by its ToString(), or as null when no
            // callback is given, together with the server in MQTTServersInfos.
            MQTTServersInfos.Add(new(connecttedCallback?.Target.ToString(),exist));
            
        }


        /// <summary>
        /// Builds an OPC UA client with optional X.509 certificate settings and registers it in
        /// OPC_UA_Clients.
        /// </summary>
        static internal OPC_UA_Client CreateOpc_UA_Client(string url, string userName, string password, string x509CertificatePath = null, string x509CertificateKey = null)
        {
            var newOne = new OPC_UA_Client(url, userName, password, x509CertificatePath, x509CertificateKey);
            OPC_UA_Clients.Add(newOne);
            return newOne;
        }


        public static OPC_UA_Client GetOpcUA(Action<OPC_UA_Client> callback, string url, string userName, string password, string x509CertificatePath = null, string x509CertificateKey = null)
        {
            // Matching uses URL and UserName only. A later call with a different password or
            // certificate gets the existing client with its original settings.
            var exist = OPC_UA_Clients.Where(x => (x.URL == url) && (x.UserName == userName)).FirstOrDefault();
            if (exist == null)
                exist = CreateOpc_UA_Client(url, userName, password, x509CertificatePath, x509CertificateKey);
            // An info entry is added on every call, including when an existing client is reused.
            OPC_UA_ClientInfos.Add(new(callback?.Target.ToString(), exist));
            // callback runs synchronously before the method returns, and receives the same
            // instance that is returned.
            callback?.Invoke(exist);
            return exist;
        }

        /// <summary>
        /// Drops the Z coordinate, so Point3D (1, 2, 3) becomes Point (1, 2).
        /// </summary>
        public static System.Windows.Point ToPoint(this System.Windows.Media.Media3D.Point3D point3D)
        {
            return new System.Windows.Point(point3D.X, point3D.Y);
        }

        /// <summary>
        /// Headers are kept unique: adding an existing header removes the old entry, and the new
        /// one is appended at the end of RightMenus.
        /// </summary>
        public static void AddRightMenu(string header, Action<string,object> func)
        {
            var exist = RightMenus.Where(x => x.Header == header).FirstOrDefault();
            if (exist != null)
                RightMenus.Remove(exist);
            RightMenus.Add(new RightMenu() { Header=header, Func=func});
        }

        /// <summary>
        /// Builds an S7 PLC connection, registers it in S7Nets and logs its IP, rack and slot.
        /// </summary>
        static internal S7Net CreateS7Net(PlcCpuType type, string ip, short rack, short slot)
        {
            var newOne = new S7Net(type, ip, rack, slot);
            S7Nets.Add(newOne);
            SLogHelper.SLogCreate($"S7通讯已建立 IP:{ip}, rack:{rack}, slot:{slot}", SLogTypeEnum.Info, SLogSourceEnum.Commu, null);
            return newOne;
        }

        public static async Task S7Write<T>(PlcCpuType type, string ip, short rack, short slot, string addr, T value, Action<string> callback=null)
        {
            // Connections are keyed by IP, CPU type, rack and slot; a new one is created only when
            // no entry matches.
            var exist=S7Nets.Where(x => (x.IP == ip) && (x.Type == type) && (x.Rack == rack) && (x.Slot == slot)).FirstOrDefault();
            if (exist == null)
                exist=CreateS7Net(type, ip, rack, slot);
            // Without a PLC object, or while it is not connected, the method returns without
            // calling callback. So callback fires only when a write was actually attempted.
            if (exist.Plc == null) return;
            if (!exist.Plc.IsConnected) return;
            // The blocking Write runs on the thread pool under the connection's _Lock. Concurrent
            // S7Write calls to the same PLC are serialized, and the caller's thread is not held.
            await Task.Run(() =>
            {
                lock (exist._Lock)
                {
                    try
                    {
                        exist.Plc.Write(addr, value);
                        // An empty string signals success. On an exception, callback receives the
                        // message, a line break and the stack trace.
                        callback?.Invoke("");
                    }
                    catch(Exception e)
                    {
                        callback?.Invoke(e!.Message + "\r\n" + e.StackTrace);
                        return;
                    }
                }

            });
        }

    }
}
