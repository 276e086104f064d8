/*
 * Reads named property values either from the server reached through Program.ServerRPCObj or, for
 * an item, from the item itself when no server object exists. It also declares the message types
 * exchanged about cargo, routes, tasks, waiting state and AGV settings. Each read sends a
 * GetPropertyInfo request as JSON and blocks until the reply arrives. The reply is a
 * GetPropertyReturnInfo holding the value as a string, which is converted to the caller's type
 * parameter. The shared Program.ServerRPCObj decides which path a read takes, so it must be set
 * before server-backed reads can return anything other than default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Timers;
using DalmeTo;
using System.Reflection.Emit;

namespace DalmeTo
{
    public static class AccessHelper
    {

        /// <summary>
        /// Reads a property from the server's "Global" scope. A fresh GUID identifies the request,
        /// and the call blocks on the async RPC. It returns default(T) when there is no server
        /// object, the reply is empty, the reply has no PName, or the reply names a different
        /// property.
        /// </summary>
        public static T GetProperty<T>(string propertyName)
        {
            if (Program.ServerRPCObj == null)
                return default(T);
            var getPropertyInfo = new GetPropertyInfo()
            {
                ID = Guid.NewGuid().ToString(),
                TypeName = "Global",
                PName = propertyName
            };
            var retInfoStr = Program.ServerRPCObj.GetPropertiesAsync(JsonConvert.SerializeObject(getPropertyInfo))
                              .GetAwaiter().GetResult();
            // An empty or null reply means the server had nothing to report, so the method falls
            // through to default(T).
            if (!string.IsNullOrEmpty(retInfoStr))
            {

                var retInfo = JsonConvert.DeserializeObject<GetPropertyReturnInfo>(retInfoStr);
                if (retInfo.PName != null)
                {
                    // This name check ties the reply to this request. A reply for, say, "Speed"
                    // when "Load" was asked for yields default(T) and is never converted.
                    if (retInfo.PName == getPropertyInfo.PName)
                    {
                        var t = Type.GetType(retInfo.TypeFullName);
                        // The reply carries Value as a string, so T must be a type
                        // Convert.ChangeType can parse from a string under the invariant culture, the
                        // one the shell formats it in (CoreHelper.convertToString).
                        // For example, "3.5" becomes 3.5 for T = double. A null Value becomes
                        // default for reference types and throws for value types.
                        return (T)Convert.ChangeType(retInfo.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
                    }
                }

            }
            return default(T);
        }

        /// <summary>
        /// 同时兼容基于SDK的Client
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static T GetProperty<T>(this IItem item, string propertyName)
        {

            // This JObject, with its extra "cmd" field, is used only on the fallback path through
            // the item's own InvokeGetProperty. The server path sends the typed GetPropertyInfo
            // built below.
            var obj = new Newtonsoft.Json.Linq.JObject();
            obj["cmd"] = "GetProperty";
            obj["ID"] = item.ID.ToString();
            obj["TypeName"] = item.GetType().Name.ToString();
            obj["PName"] = propertyName;


            // The request carries the item's ID and its runtime class name, so the receiver can
            // tell which object and type the property belongs to.
            var getPropertyInfo = new GetPropertyInfo()
            {
                ID = item.ID.ToString(),
                TypeName = item.GetType().Name.ToString(),
                PName = propertyName
            };
            string retInfoStr = "";
            // The server takes precedence whenever it exists. The item is asked directly only when
            // Program.ServerRPCObj is null.
            if (Program.ServerRPCObj != null)
                retInfoStr = Program.ServerRPCObj.GetPropertiesAsync(JsonConvert.SerializeObject(getPropertyInfo))
                                   .GetAwaiter().GetResult();

            else
                retInfoStr = item.InvokeGetProperty(obj.ToString());
            if (!string.IsNullOrEmpty(retInfoStr))
            {

                // The item path and the server path share the same reply format, so one parsing
                // and validation routine serves both.
                var retInfo = JsonConvert.DeserializeObject<GetPropertyReturnInfo>(retInfoStr);
                if (retInfo.PName != null)
                {
                    if (retInfo.PName == getPropertyInfo.PName)
                    {

                        var type = Type.GetType(retInfo.TypeFullName);
                        // The conversion works the same way as in the global overload: the string
                        // Value is parsed under the invariant culture into T, or into T's
                        // underlying type when T is nullable.
                        return (T)Convert.ChangeType(retInfo.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
                    }
                }

            }
            return default(T);
        }

        /// <summary>
        /// Selects whether a CargoChangeInfo describes a change to cargo inside a cargo area or a
        /// change to a container.
        /// </summary>
        public enum ChangeTypeEnum
        {
            Cargo,
            Container
        }
        /// <summary>
        /// Tells whether the quantity in a CargoChangeInfo is added, removed, or whether the
        /// holding is cleared.
        /// </summary>
        public enum ChangeCargoTypeEnum
        {
            Add,
            Reduce,
            Clear
        }
        /// <summary>
        /// With OptIn serialization, only members marked JsonProperty reach the JSON. A new
        /// property stays out of the message until it gets that attribute.
        /// </summary>
        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
        public class CargoChangeInfo
        {
            [Newtonsoft.Json.JsonProperty]
            public ChangeTypeEnum ChangeType { get; set; }

            [Newtonsoft.Json.JsonProperty]
            public ChangeCargoTypeEnum ChangeCargoType { get; set; }

            [Newtonsoft.Json.JsonProperty]
            public string OwnerID { get; set; }

            /// <summary>
            /// 仓位名称，ChangeType为Cargo才有
            /// </summary>
            [Newtonsoft.Json.JsonProperty]
            public string CargoAreaName { get; set; }

            [Newtonsoft.Json.JsonProperty]
            public string CargoName { get; set; }

            [Newtonsoft.Json.JsonProperty]
            public string ContainerName { get; set; }

            [Newtonsoft.Json.JsonProperty]
            public double Quanlity { get; set; }

            [Newtonsoft.Json.JsonProperty]
            public bool ContainerHaveOne { get; set; }
        }

        /// <summary>
        /// The protobuf member numbers set the wire order. Changing or reusing a number breaks
        /// compatibility with peers still using the old numbering. In this file the object is sent
        /// through JsonConvert, so property names matter as well.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class GetPropertyInfo
        {
            [ProtoBuf.ProtoMember(1)]
            public string ID { get; set; }
            //LoaderRecord,Cargo,Container
            [ProtoBuf.ProtoMember(2)]
            public string TypeName { get; set; }
            //要获取的属性名
            [ProtoBuf.ProtoMember(3)]
            public string PName { get; set; }
        }

        [ProtoBuf.ProtoContract]
        public class GetPropertyReturnInfo
        {
            /// <summary>
            /// The receiver compares this against the requested PName before it uses Value.
            /// </summary>
            [ProtoBuf.ProtoMember(1)]
            public string PName { get; set; }

            //获得的值，都是字符串
            [ProtoBuf.ProtoMember(2)]
            public string Value { get; set; }

            //属性的类型,是字符全名，比如System.Double
            [ProtoBuf.ProtoMember(3)]
            public string TypeFullName { get; set; }
        }


        /// <summary>
        /// Reports that an AGV has entered a route item. LastRouteItem is nullable, so the first
        /// route item can be sent without a predecessor.
        /// </summary>
        [ProtoBuf.ProtoContractAttribute]
        public class EnterNewRouteInfo
        {
            [ProtoBuf.ProtoMemberAttribute(1)]
            public string AgvName { get; set; }
            [ProtoBuf.ProtoMemberAttribute(2)]
            public RouteItem CurRouteItem { get; set; }
            [ProtoBuf.ProtoMemberAttribute(3)]
            public RouteItem? LastRouteItem { get; set; }
            [ProtoBuf.ProtoMemberAttribute(4)]
            public double UseRatio { get; set; }
            [ProtoBuf.ProtoMemberAttribute(5)]
            public double RoutePercent { get; set; }
            [ProtoBuf.ProtoMemberAttribute(6)]
            public string TaskID { get; set; }
        }

        /// <summary>
        /// Carries the same facts as EnterNewRouteInfo, but with route items as strings and no
        /// protobuf attributes. It suits plain JSON consumers.
        /// </summary>
        public class EnterNewRouteSimpleInfo
        {
            public string Agv { get; set; }
            public string CurRouteItem { get; set; }
            public double UseRatio { get; set; }
            public double RoutePercent { get; set; }
            public string TaskID { get; set; }
            public string? LastRouteItem { get; set; }
        }

        /// <summary>
        /// Identifies a finished task by the AGV that ran it and the task's ID.
        /// </summary>
        [ProtoBuf.ProtoContractAttribute]
        public class TaskFinishedInfo
        {
            [ProtoBuf.ProtoMemberAttribute(1)]
            public string AgvName { get; set; }
            [ProtoBuf.ProtoMemberAttribute(2)]
            public string TaskID { get; set; }
        }

        [ProtoBuf.ProtoContractAttribute]
        public class RouteFinishedInfo
        {
            [ProtoBuf.ProtoMemberAttribute(1)]
            public string AgvName { get; set; }
        }

        [ProtoBuf.ProtoContractAttribute]
        public class CreateTaskInfo
        {
            
            public string cmd { get; set; }

            public string agv { get; set; }

            public int goToRule { get; set; }

            public string dest { get; set; }

            public string id { get; set; }
            public string TaskInfo { get; set; }
            public string throughStas { get; set; }
            public string bypassStas { get; set; }
            public string datetime { get; set; }
        }

        /// <summary>
        /// Reports a change in an AGV's waiting state together with a reason. TrafficJamTimeReal is
        /// sent with it as a double.
        /// </summary>
        [ProtoBuf.ProtoContractAttribute]
        public class WaitingChangedInfo
        {
            [ProtoBuf.ProtoMemberAttribute(1)]
            public string AgvName { get; set; }
            [ProtoBuf.ProtoMemberAttribute(2)]
            public bool Waiting { get; set; }
            [ProtoBuf.ProtoMemberAttribute(3)]
            public double TrafficJamTimeReal { get; set; }
            [ProtoBuf.ProtoMemberAttribute(4)]
            public string Reason { get; set; }
        }

        /// <summary>
        /// 通过Server创建任务
        /// </summary>
        [ProtoBuf.ProtoContractAttribute]
        public class ServerCreateTaskInfo
        {
            [ProtoBuf.ProtoMemberAttribute(1)]
            public string ID { get; set; }

            [ProtoBuf.ProtoMemberAttribute(2)]
            public string AgvName { get; set; }

            [ProtoBuf.ProtoMemberAttribute(3)]
            public string DateTime { get; set; }

            [ProtoBuf.ProtoMemberAttribute(4)]
            public string Dest { get; set; }

            [ProtoBuf.ProtoMemberAttribute(5)]
            public string ThroughSta { get; set; }

            [ProtoBuf.ProtoMemberAttribute(6)]
            public string BypassStas { get; set; }

            [ProtoBuf.ProtoMemberAttribute(7)]
            public string TaskInfo { get; set; }
        }

        /// <summary>
        /// Names an AGV and the point given for it.
        /// </summary>
        [ProtoBuf.ProtoContractAttribute]
        public class ChangeAgvOnInfo
        {
            [ProtoBuf.ProtoMemberAttribute(1)]
            public string AgvName { get; set; }
            [ProtoBuf.ProtoMemberAttribute(2)]
            public string Point { get; set; }
        }

        /// <summary>
        /// Like the property replies, Value travels as a string, and the receiver must parse it
        /// into the property's actual type.
        /// </summary>
        [ProtoBuf.ProtoContractAttribute]
        public class ChangeAgvPropertyInfo
        {
            [ProtoBuf.ProtoMemberAttribute(1)]
            public string AgvName { get; set; }

            [ProtoBuf.ProtoMemberAttribute(2)]
            public string PropertyName { get; set; }

            [ProtoBuf.ProtoMemberAttribute(3)]
            public string Value { get; set; }
        }
    }
}
