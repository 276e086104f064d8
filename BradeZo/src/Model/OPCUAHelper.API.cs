/*
 * Wraps an OpcUaHelper client for one server URL and gives callback-based node reads, writes,
 * subscriptions and diagnostic printing. The constructor stores the URL and credentials and calls
 * Init, which picks a user identity and starts connecting without the constructor waiting. Reads
 * reconnect first if the session is down. Results reach callers through callbacks, where an empty
 * string means success and a fixed message marks a failure, while exception details go to
 * Tools.trace. Shutdown tears down subscriptions and the session, then removes the instance from
 * API.OPC_UA_Clients.
 */
using Opc.Ua;
using OpcUaHelper;
using BradeZo.PublicAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace BradeZo.Model
{
    public static partial class API
    {
        /// <summary>
        /// OPC_UA客户端
        /// </summary>
        public class OPC_UA_Client : IDisposable, IAPICommu
        {
            /// <summary>
            /// Created in Init and set to null in Dispose; every method here works through this one
            /// instance.
            /// </summary>
            public OpcUaHelper.OpcUaClient OpcUa { get; set; }
            public string URL { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public string X509CertificatePath { get; set; }
            /// <summary>
            /// Passed as the password argument of X509Certificate2 when loading the file at
            /// X509CertificatePath.
            /// </summary>
            public string X509CertificateKey { get; set; }

            /// <summary>
            /// The two certificate arguments are optional. When they are left null, Init uses
            /// either anonymous or user name and password login.
            /// </summary>
            public OPC_UA_Client(string url, string userName, string password, 
                string x509CertificatePath = null, string x509CertificateKey = null)
            {
                this.URL = url;
                this.UserName = userName;
                this.Password = password;
                this.X509CertificateKey = x509CertificateKey;
                this.X509CertificatePath = x509CertificatePath;
                
                Init();
            }

            /// <summary>
            /// Being async void, Init returns to the constructor at its first await, so the object
            /// exists before the connection is made, and callers cannot await it. The identity is
            /// chosen in this order: anonymous when both user name and password are empty, even if
            /// a certificate is given; then a certificate when both path and key are set; otherwise
            /// user name and password.
            /// </summary>
            public async void Init()
            {
                OpcUa = new OpcUaHelper.OpcUaClient();
                // Create a OPC UA client
                try
                {
                    if (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password)) // 匿名登录
                    {
                        OpcUa.UserIdentity = new Opc.Ua.UserIdentity(new Opc.Ua.AnonymousIdentityToken());
                    }
                    else if (!string.IsNullOrEmpty(X509CertificatePath) && !string.IsNullOrEmpty(X509CertificateKey))
                    {
                        // MachineKeySet puts the private key in the machine key store rather than
                        // the user's, and Exportable lets that key be exported.
                        X509Certificate2 certificate = new X509Certificate2(X509CertificatePath, X509CertificateKey, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
                        OpcUa.UserIdentity = new Opc.Ua.UserIdentity(certificate);
                    }
                    else // 账户密码登录
                        OpcUa.UserIdentity = new Opc.Ua.UserIdentity(UserName, Password);
                    // The continuation traces a failed connect and completes normally, so the
                    // catch below only sees exceptions thrown before the connect task exists, such
                    // as a failed certificate load.
                    await OpcUa.ConnectServer(URL).ContinueWith(t =>
                    {
                        if (t.Exception != null)
                            Tools.trace(t.Exception.Message + "\r\n" + t.Exception.StackTrace);
                    });
                }
                catch (Exception ex)
                {
                    Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                }
            }

            /// <summary>
            /// Writes without checking the connection first. The callback gets an empty string on
            /// success, a failure message when the server call returns false, and an exception
            /// message when the write task faults.
            /// </summary>
            public async Task WriteNode<T>(string node, T value, Action<string> callback)
            {
                try
                {
                    await OpcUa.WriteNodeAsync<T>(node, value).ContinueWith(t =>
                    {
                        if (t.Exception != null) 
                            callback?.Invoke("节点写入异常");
                        else if (!t.Result)
                            callback?.Invoke("节点写入失败");
                        else
                            callback?.Invoke("");
                    });
                }
                catch (Exception ex)
                {
                    callback?.Invoke("节点写入异常");
                    Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                }
            }

            /// <summary>
            /// If the session is down it reconnects first. A failed reconnect is only traced, and
            /// the read is still tried. Any failure yields default(T) with an error message;
            /// success yields the value with an empty string.
            /// </summary>
            public async Task ReadNode<T>(string node, Action<T, string> callback)
            {
                try
                {
                    if (!OpcUa.Connected)
                    {
                        await OpcUa.ConnectServer(URL).ContinueWith(t =>
                        {
                            if (t.Exception != null)
                                Tools.trace(t.Exception.Message + "\r\n" + t.Exception.StackTrace);
                        });
                    }
                    await OpcUa.ReadNodeAsync<T>(node).ContinueWith(t =>
                    {
                        if (t.Exception != null)
                            callback?.Invoke(default(T), "节点读取异常");
                        else
                            callback?.Invoke(t.Result, "");
                    });
                }
                catch(Exception ex)
                {
                    callback?.Invoke(default(T), "节点读取异常");
                    Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                }
            }

            /// <summary>
            /// The array overload converts to a List and defers to the List version.
            /// </summary>
            public async Task ReadMultipleNodes(string[] nodes, Action<List<object>, string> callback) => await ReadMultipleNodes(nodes.ToList(), callback);
            /// <summary>
            /// Each string is parsed by the NodeId(string) constructor, and all nodes are read in
            /// one ReadNodesAsync call. The values are copied out by index, so vars[i] belongs to
            /// nodes[i]. For example, reading ["ns=2;s=A", "ns=2;s=B"] yields a two-item list in
            /// that order.
            /// </summary>
            public async Task ReadMultipleNodes(List<string> nodes, Action<List<object>, string> callback)
            {
                try
                {
                    if (!OpcUa.Connected)
                    {
                        await OpcUa.ConnectServer(URL).ContinueWith(t =>
                        {
                            if (t.Exception != null)
                                Tools.trace(t.Exception.Message + "\r\n" + t.Exception.StackTrace);
                        });
                    }

                    List<object> vars = new List<object>();
                    List<NodeId> nodeIds = new List<NodeId>();
                    foreach (var node in nodes)
                        nodeIds.Add(new NodeId(node));

                    await OpcUa.ReadNodesAsync(nodeIds.ToArray()).ContinueWith(t =>
                    {
                        if (t.Exception != null)
                            callback?.Invoke(vars, "节点连续读取异常");
                        else
                        {
                            List<DataValue> tempV = t.Result;
                            // A null or empty result list is reported as no data, together with
                            // the still-empty vars list.
                            if (tempV?.Count > 0)
                            {
                                for (int i = 0; i < nodes.Count; i++)
                                {
                                    string tempN = nodes[i];
                                    object tempVC = tempV[i].Value;
                                    vars.Add(tempVC);
                                }
                                callback?.Invoke(vars, "");
                            }
                            else
                            {
                                callback?.Invoke(vars, "没有读到任何数据");
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    callback?.Invoke(new List<object>(), "节点连续读取异常");
                    Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                }
            }

            /// <summary>
            /// Converts both arrays to lists and defers to the List overload.
            /// </summary>
            public async Task WriteMultipleNodes(string[] nodes, object[] value, Action<string> callback) => await WriteMultipleNodes(nodes.ToList(), value.ToList(), callback);
            /// <summary>
            /// The synchronous WriteNodes runs on the thread pool, with the names and values passed
            /// as parallel arrays. An exception thrown there surfaces through the await into the
            /// catch, which reports the exception message.
            /// </summary>
            public async Task WriteMultipleNodes(List<string> nodes, List<object> value, Action<string> callback)
            {
                try
                {
                    await Task.Run(() =>
                    {
                        var flag = OpcUa.WriteNodes(nodes?.ToArray(), value?.ToArray());
                        if (!flag) callback?.Invoke("多个节点写入失败");       
                        else callback?.Invoke("");
                    });
                }
                catch (Exception ex)
                {
                    callback?.Invoke("多个节点写入异常");
                    Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                }
            }

            /// <summary>
            /// Formats each attribute as fixed-width columns, with name left-aligned in 30, type
            /// and status left-aligned in 20 each, and value right-aligned in 20. All rows are
            /// traced as one CRLF-joined block.
            /// </summary>
            public void PrintNodeAttribute(string node)
            {
                try
                {
                    OpcNodeAttribute[] opcNodeAttributes = OpcUa.ReadNoteAttributes(node);         // 打印节点信息
                    List<string> strList = new List<string>();
                    foreach (OpcNodeAttribute opcNodeAttribute in opcNodeAttributes)
                    {
                        string str = $"{string.Format("{0,-30}", opcNodeAttribute.Name)}{string.Format("{0,-20}", opcNodeAttribute.Type)}{string.Format("{0,-20}", opcNodeAttribute.StatusCode)}{string.Format("{0,20}", opcNodeAttribute.Value)}";
                        strList.Add(str);
                    }
                    Tools.trace(string.Join("\r\n", strList));
                }
                catch (Exception ex)
                {
                    Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                }
            }

            /// <summary>
            /// Browses the node's references and traces one fixed-width row per reference: node
            /// class, browse name, display name, then the node id right-aligned.
            /// </summary>
            public void PrintNodeReference(string node)
            {
                try
                {
                    ReferenceDescription[] opcReference = OpcUa.BrowseNodeReference(node);  // 获取子节点引用
                    List<string> strList = new List<string>();
                    foreach (ReferenceDescription opcNodeReference in opcReference)
                    {
                        string str = $"{string.Format("{0,-30}", opcNodeReference.NodeClass)}{string.Format("{0,-20}", opcNodeReference.BrowseName)}{string.Format("{0,-20}", opcNodeReference.DisplayName)}{string.Format("{0,20}", opcNodeReference.NodeId.ToString())}";
                        strList.Add(str);
                    }
                    Tools.trace(string.Join("\r\n", strList));
                }
                catch (Exception ex)
                {
                    Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                }
            }

            /// <summary>
            /// The topic is the subscription key given to OpcUaHelper. The handler forwards only
            /// notifications whose key equals this topic and that are MonitoredItemNotification,
            /// and it unwraps the DataValue down to its plain value before calling back.
            /// </summary>
            public void AddSubscribe(string topic, string node, Action<string, object> callback)
            {
                try
                {
                    OpcUa.AddSubscription(topic, node, (topicIn, item, args) =>
                    {
                        if (topicIn == topic)
                        {
                            if (args.NotificationValue is MonitoredItemNotification notification)
                            {
                                callback?.Invoke(topic, notification.Value.WrappedValue.Value);
                            }
                        }
                    });                    // 添加订阅
                }
                catch (Exception ex)
                {
                    Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
                }
            }
            public void Reconnect()
            {
                
            }

            /// <summary>
            /// Dispose runs first, and the instance is then dropped from API.OPC_UA_Clients.
            /// </summary>
            public void Shutdown()
            {
                Dispose();
                API.OPC_UA_Clients.Remove(this);
            }

            /// <summary>
            /// Order: remove all subscriptions, dispose the session, disconnect, then drop the
            /// reference to the helper client.
            /// </summary>
            public void Dispose()
            {
                OpcUa.RemoveAllSubscription();
                OpcUa?.Session?.Dispose();
                OpcUa.Disconnect();
                OpcUa = null;
            }
        }
    }
}
