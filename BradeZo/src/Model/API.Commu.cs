/*
 * Wraps MQTTnet in two endpoints. One is a client that connects, keeps reconnecting, subscribes
 * its topic list and hands each received message to a callback. The other is an embedded broker
 * that accepts one user name and password and reports client events through Action properties.
 * Each constructor stores its settings and then calls Init, which builds the options, registers
 * the event handlers and starts the connect loop or the listener, so a new instance is live with
 * no further call. In the client, the Connectted flag is the shared state: the connect and
 * disconnect handlers write it, and the retry loop and PublishMessage read it. Shutdown logs,
 * disposes and removes the instance from API's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Buffers;

using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using MQTTnet.Server;
using MQTTnet.Implementations;

using OpcUaHelper;
using Opc.Ua;

using BradeZo.PublicAPI;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua.Client;
using System.Windows.Media.Media3D;

namespace BradeZo.Model
{
    /// <summary>
    /// API桥接
    /// </summary>
    public static partial class API
    {
        internal partial class MQTTClient : IDisposable, IAPICommu
        {
            /// <summary>
            /// Keep-alive period in seconds, turned into a TimeSpan in Init. Like MqttVersion and
            /// IsCleanSession, it is read only when Init builds Options.
            /// </summary>
            public double KeepAliveTime { get; set; } = 10;
            public MqttProtocolVersion MqttVersion { get; set; } = MqttProtocolVersion.V311;
            /// <summary>
            /// QOS is read at call time in three places: as the will QoS in Options, for each
            /// publish, and for each topic filter in SubscribeTopic.
            /// </summary>
            public MqttQualityOfServiceLevel QOS { get; set; } = MqttQualityOfServiceLevel.AtMostOnce;
                        
            /// <summary>
            /// With false, the MQTT clean-session flag is cleared, so the broker may keep this
            /// client id's session and subscriptions across reconnects.
            /// </summary>
            public bool IsCleanSession { get; set; } = false;
            /// <summary>
            /// Only the Connected and Disconnected handlers change this flag; ConnectAsync itself
            /// never sets it. The retry loop reads it to decide whether to connect, and
            /// PublishMessage reads it to decide whether to send.
            /// </summary>
            public bool Connectted { get; set; } = false;

            /// <summary>
            /// The constructor replaces this default list with the caller's list object, so topics
            /// the caller adds to that list are subscribed on the next connect.
            /// </summary>
            public List<string> Topics { get; set; } = new List<string>();

            /// <summary>
            /// Cancelled only in Dispose; its token is the exit condition of the retry loop started
            /// in Init.
            /// </summary>
            private readonly CancellationTokenSource retryLoopCts = new CancellationTokenSource();

            /// <summary>
            /// All settings are assigned before Init runs, because Init reads them to build Options
            /// and starts connecting right away.
            /// </summary>
            public MQTTClient(
                // 基础参数
                string serverIP, 
                int serverPort,
                string userName,
                string password,
                string clientId,
                List<string> topics,
                Action<string, byte[]> recvCallback,
                // 拓展部分
                double keepAlive = 10,
                MqttProtocolVersion version = MqttProtocolVersion.V311,
                MqttQualityOfServiceLevel qos = MqttQualityOfServiceLevel.AtMostOnce,
                bool cleanSession = false)
            {
                this.ServerIP = serverIP;
                this.ServerPort = serverPort;
                this.UserName = userName;
                this.Password = password;
                this.ClientId = clientId;

                this.KeepAliveTime = keepAlive;
                this.MqttVersion = version;
                this.IsCleanSession = cleanSession;
                this.Topics = topics;
                this.RecvCallback = recvCallback;
                this.QOS = qos;

                Init();
            }

            public void Init()
            {
                // Options are built once from the current property values; the retry loop reuses
                // this same Options object for every connect attempt.
                Factory = new MqttClientFactory();
                Options = new MqttClientOptionsBuilder()
                    .WithTcpServer(ServerIP, ServerPort) // 设置地址和端口
                    .WithProtocolVersion(MqttVersion) // 设置MQTT版本：
                    .WithClientId(ClientId)
                    .WithCleanSession(IsCleanSession) // 如果设置 假 服务器将保留消息
                    .WithKeepAlivePeriod(TimeSpan.FromSeconds(KeepAliveTime)) // 设置保活的时间 最大保活时间的四分之三是尝试重试的
                    .WithCredentials(UserName, Password)
                    .WithWillQualityOfServiceLevel(QOS)
                    .Build();

                Client = Factory.CreateMqttClient();

                // Handlers are attached before the loop starts, so the first successful connect
                // already sets Connectted and triggers SubscribeTopic.
                Client.DisconnectedAsync += MqttClient_DisconnectedAsync;
                Client.ConnectedAsync += MqttClient_ConnectedAsync;
                Client.ApplicationMessageReceivedAsync += MqttClient_ApplicationMessageReceivedAsync;

                // This loop runs until Dispose cancels it. Every 500 ms it tries to connect, but only
                // while Connectted is false. The Disconnected handler clears that flag, so the
                // same loop also does the reconnecting.
                Task.Run(async () =>
                {
                    while (!retryLoopCts.IsCancellationRequested)
                    {
                        if (!Connectted)
                            await Client.ConnectAsync(Options, CancellationToken.None).ContinueWith(t =>
                            {
                                if (t.Exception != null)
                                {
                                }
                            });
                        // The 500 ms pause runs on every pass, connected or not, so while
                        // connected the loop only polls the flag twice a second.
                        await Task.Delay(500);
                    }
                });
            }

            /// <summary>
            /// The callback gets true after PublishAsync completes, and false with nothing sent
            /// when Client is null or Connectted is false. If PublishAsync throws, the exception
            /// reaches the awaiting caller and the callback is not called.
            /// </summary>
            public async Task PublishMessage(string topic, byte[] data, Action<bool> callback)
            {
                if (Client != null && Connectted)
                {
                    // The message is sent with the configured QOS.
                    var applicationMessage = new MqttApplicationMessageBuilder()
                                            .WithTopic(topic)             // Topic 名称
                                            .WithQualityOfServiceLevel(QOS)
                                            .WithPayload(data)   // 消息内容
                                            .Build();
                    await Client.PublishAsync(applicationMessage);
                    callback?.Invoke(true);
                }
                else
                    callback?.Invoke(false);
            }

            /// <summary>
            /// Sends one subscribe request per topic, in list order, each awaited before the next.
            /// An empty Topics list sends nothing.
            /// </summary>
            public async Task SubscribeTopic()
            {
                foreach (var topic in Topics)
                {
                    var mqttSubscribeOptions = Factory.CreateSubscribeOptionsBuilder().
                        WithTopicFilter(f =>
                        {
                            f.WithTopic(topic);
                            f.WithQualityOfServiceLevel(QOS);
                        }).Build();
                    await Client.SubscribeAsync(mqttSubscribeOptions, CancellationToken.None);
                }
            }

            /// <summary>
            /// One unsubscribe request carries every entry of Topics as its filters. Any exception
            /// is discarded, so this can run during teardown even when the broker is gone.
            /// </summary>
            public async Task UnsubscribeTopic()
            {
                var mqttUnsubscribeOptions = Factory.CreateUnsubscribeOptionsBuilder().Build();

                mqttUnsubscribeOptions.TopicFilters = Topics;
                try
                {
                    await Client.UnsubscribeAsync(mqttUnsubscribeOptions);
                }
                catch { }
            }

            private async Task MqttClient_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
            {
                var topic = arg.ApplicationMessage.Topic; // Topic 主题
                // ToArray copies the payload into a new byte array, so the callback owns its data
                // after the handler returns.
                var data = arg.ApplicationMessage.Payload.ToArray(); // 接收到的 payload 数据

                RecvCallback?.Invoke(topic, data);
            }

            /// <summary>
            /// The flag is set before subscribing, so publishing is allowed even while the
            /// subscriptions are still being sent. This runs on every connect, so topics are
            /// subscribed again after each reconnect.
            /// </summary>
            private async Task MqttClient_ConnectedAsync(MqttClientConnectedEventArgs arg)
            {
                Connectted = true;
                // 连接上之后立即订阅
                await SubscribeTopic();
            }

            /// <summary>
            /// Clearing the flag is all the retry loop needs to start connecting again on its next
            /// pass.
            /// </summary>
            private async Task MqttClient_DisconnectedAsync(MqttClientDisconnectedEventArgs arg)
            {
                Connectted = false;
            }

            /// <summary>
            /// Dispose runs before the removal from API.MQTTClients, so the retry loop is already
            /// cancelled when the list drops the instance.
            /// </summary>
            public void Shutdown()
            {
                SLogHelper.SLogCreate($"MQTT客户端关闭 serverIP:{ServerIP}, serverPort:{ServerPort}, userName:{UserName}",
                    SLogTypeEnum.Info, SLogSourceEnum.Commu);
                Dispose();
                API.MQTTClients.Remove(this);
            }

            /// <summary>
            /// Cancelling first stops the loop from starting new connects. The teardown then runs
            /// on a background task and this method returns at once. Handlers are detached before
            /// Client.Dispose.
            /// </summary>
            public void Dispose()
            {
                retryLoopCts.Cancel();
                Task.Run(() =>
                {
                    UnsubscribeTopic();
                    Client.DisconnectAsync();
                    Client.DisconnectedAsync -= MqttClient_DisconnectedAsync;
                    Client.ConnectedAsync -= MqttClient_ConnectedAsync;
                    Client.ApplicationMessageReceivedAsync -= MqttClient_ApplicationMessageReceivedAsync;
                    Client.Dispose();
                }).ConfigureAwait(false);
            }
        }

        internal class MQTTServer : IDisposable, IAPICommu
        {
            public MqttServer Server { get; set; }
            public MqttServerFactory Factory { get; set; }

            public int ServerPort { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            /// <summary>
            /// Kept as a builder; Init calls Build on it once when creating the server.
            /// </summary>
            public MqttServerOptionsBuilder Options { get; set; }
            public List<string> Topics { get; set; } = new List<string>();
            public bool Connectted { get; set; } = false;

            /// <summary>
            /// Each of these four receives the client id. The subscribe and unsubscribe callbacks
            /// also receive the topic.
            /// </summary>
            public Action<string> ClientConnectted { get; set; }
            public Action<string> ClientDisconnectted { get; set; }
            public Action<string, string> ClientSubscribed { get; set; }
            public Action<string, string> ClientUnsubscribed { get; set; }

            /// <summary>
            /// The credentials stored here are the only pair that Server_ValidatingConnectionAsync
            /// accepts.
            /// </summary>
            public MQTTServer(int serverPort, string userName,string password)
            {
                this.ServerPort = serverPort;
                this.UserName = userName;
                this.Password = password;

                Init();
            }

            public void Init()
            {
                Factory = new MqttServerFactory();
                // Listens on MQTTnet's default TCP endpoint, with its port replaced by ServerPort.
                Options = new MqttServerOptionsBuilder()
                    .WithDefaultEndpoint()
                    .WithDefaultEndpointPort(ServerPort);
                Server = new MqttServerFactory().CreateMqttServer(Options.Build());
                // Handlers, including credential validation, are attached before StartAsync, so
                // the first incoming connection is already checked.
                Server.ClientConnectedAsync += Server_ClientConnectedAsync;
                Server.ClientDisconnectedAsync += Server_ClientDisconnectedAsync;
                Server.ClientSubscribedTopicAsync += Server_ClientSubscribedTopicAsync;
                Server.ClientUnsubscribedTopicAsync += Server_ClientUnsubscribedTopicAsync;
                Server.ValidatingConnectionAsync += Server_ValidatingConnectionAsync;
                // Waited on here, so the constructor returns once the broker is listening, and
                // startup errors surface to the caller.
                Task.Run(() => Server.StartAsync()).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Both values are compared with ordinal string equality. For example, if the server
            /// holds "a"/"b" and a client sends "a"/"c", the client gets BadUserNameOrPassword.
            /// When both match, the reason code is left unchanged and the connection proceeds.
            /// </summary>
            private async Task Server_ValidatingConnectionAsync(ValidatingConnectionEventArgs arg)
            {
                if ((arg.UserName != UserName) || (arg.Password != Password))
                    arg.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
            }

            private async Task Server_ClientAcknowledgedPublishPacketAsync(ClientAcknowledgedPublishPacketEventArgs arg)
            {
            }

            private async Task Server_InterceptingPublishAsync(InterceptingPublishEventArgs arg)
            {
                var message = arg.ApplicationMessage != null ? Encoding.UTF8.GetString(arg.ApplicationMessage.Payload.ToArray()) : null;
            }

            /// <summary>
            /// Here the event argument carries the filter as a plain string, while the subscribe
            /// event below carries a filter object whose Topic is passed on.
            /// </summary>
            private async Task Server_ClientUnsubscribedTopicAsync(ClientUnsubscribedTopicEventArgs arg)
            {
                ClientUnsubscribed?.Invoke(arg.ClientId, arg.TopicFilter);
            }

            private async Task Server_ClientSubscribedTopicAsync(ClientSubscribedTopicEventArgs arg)
            {
                ClientSubscribed?.Invoke(arg.ClientId, arg.TopicFilter.Topic);
            }

            private async Task Server_ClientDisconnectedAsync(ClientDisconnectedEventArgs arg)
            {
                ClientDisconnectted?.Invoke(arg.ClientId);
            }

            private async Task Server_ClientConnectedAsync(ClientConnectedEventArgs arg)
            {
                ClientConnectted?.Invoke(arg.ClientId);
            }

            /// <summary>
            /// Same order as the client's Shutdown: log, dispose, then remove from API.MQTTServers.
            /// </summary>
            public void Shutdown()
            {
                SLogHelper.SLogCreate($"MQTT服务器关闭 serverPort:{ServerPort}, userName:{UserName}",
                    SLogTypeEnum.Info, SLogSourceEnum.Commu);
                Dispose();
                API.MQTTServers.Remove(this);
            }

            /// <summary>
            /// Handlers are detached and the server is stopped and disposed on a background task,
            /// so this method returns before the broker has stopped.
            /// </summary>
            public void Dispose()
            {
                Task.Run(() =>
                {
                    Server.InterceptingPublishAsync -= Server_InterceptingPublishAsync;
                    Server.ClientConnectedAsync -= Server_ClientConnectedAsync;
                    Server.ClientDisconnectedAsync -= Server_ClientDisconnectedAsync;
                    Server.ClientSubscribedTopicAsync -= Server_ClientSubscribedTopicAsync;
                    Server.ClientUnsubscribedTopicAsync -= Server_ClientUnsubscribedTopicAsync;
                    Server.ClientAcknowledgedPublishPacketAsync -= Server_ClientAcknowledgedPublishPacketAsync;
                    Server.ValidatingConnectionAsync -= Server_ValidatingConnectionAsync;
                    Server.StopAsync();
                    Server.Dispose();
                }).ConfigureAwait(false);
            }
        }
    }
}
