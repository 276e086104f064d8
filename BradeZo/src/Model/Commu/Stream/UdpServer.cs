/*
 * Runs a UDP endpoint that receives datagrams, maps each sender to a session and to a bound
 * device, and sends data back to those sessions. Init copies the parameter collection into the
 * address, port, device and random-port properties, builds the protocol from ProtocolScript, then
 * starts the server without awaiting it. Start binds a socket and awaits a receive loop. Each
 * datagram is appended to its session's buffer, recorded or reported as unknown, handed to the
 * protocol and raised through RecvDataEvent. Close tears down only the socket; ShutDown also
 * cancels the loop, closes and clears all sessions and unbinds the devices.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Model.Commu.Protocol;
using BradeZo.Modules.Commu;
using BradeZo.PublicAPI.Event;
using BradeZo.View.Commu;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static BradeZo.PublicAPI.Event.SystemEventArgs;

namespace BradeZo.Model.Commu.Stream
{
    /// <summary>
    /// UDP服務端.
    /// 已兼容UDP對方端口隨機的情況, 主要關閉了UDPsocket關閉時候的ICMP消息機制, 關閉了重用地址.
    /// </summary>
    public class UdpServer : ICommuMedia, ICommuConfig, ISerialize, INotifyPropertyChanged, IServer
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called with an explicit name by the Working setter; other properties here are
        /// auto-properties and raise no change notification.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            //如果屬性值更改事件中有訂閱者，就通知訂閱者
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Holds the connect, disconnect, sent-byte and received-byte counters that Start, Close,
        /// Send and both receive paths increment.
        /// </summary>
        public ICommuInfo CommuInfo { get; set; } = new CommuInfo();
        /// <summary>
        /// 對方端口號是否為隨機產生
        /// </summary>
        public bool ClientPortRandom { get; set; } = false;

        /// <summary>
        /// 參數對象
        /// 0 本地服務器IP 1 本地服務器端口
        /// 2 綁定客戶端設備 3 客戶端端口是否隨機
        /// </summary>
        public ParaCollection Paras { get; set; } = new ParaCollection();
        /// <summary>
        /// 最大連接數量
        /// </summary>
        public int MaxClient { get; set; } = 1024;

        /// <summary>
        /// Backing field for Working, whose setter also raises PropertyChanged.
        /// </summary>
        private bool working = false;
        /// <summary>
        /// 工作狀態
        /// </summary>
        public bool Enable { get; set; } = true;

        /// <summary>
        /// 關聯的通信設備
        /// </summary>
        public SafeListObserverable<DevWithIpInfo> ClientDevs { get; set; } = new SafeListObserverable<DevWithIpInfo>();

        /// <summary>
        /// 本地服務端IP
        /// </summary>
        public string LocalIP { get; set; } = "192.168.1.1";

        /// <summary>
        /// 本地服務端端口號
        /// </summary>
        public int LocalPort { get; set; } = 10000;


        /// <summary>
        /// 是否處于模擬通信狀態
        /// </summary>
        public bool IsSimulator { get; set; } = false;

        /// <summary>
        /// Incremented only when a receive path adds a session for an endpoint; the random-port
        /// replacement branch and the sessions created by SendData leave it unchanged.
        /// </summary>
        private int clientCnt { get; set; } = 0;

        /// <summary>
        /// 關閉操作鎖
        /// </summary>
        private readonly object lockClient = new object();

        /// <summary>
        /// 幾個后台使用的端點
        /// </summary>
        private EndPoint localEP = null;
        /// <summary>
        /// Used as the ref target of EndReceiveFrom in ReceiveDataCallback, so after each
        /// completion it holds the last sender; DoReceiveAsync takes the sender from its result
        /// instead.
        /// </summary>
        private EndPoint remoteEP = null;

        /// <summary>
        /// 緩沖區大小1M
        /// </summary>
        protected byte[] RecvBuf { get; set; } = new byte[1024 * 1024];
        /// <summary>
        /// A new source is made on every Start; ShutDown cancels it and sets it to null, and Send
        /// reads its token.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// 空白端點
        /// </summary>
        private static readonly IPEndPoint _blankEndpoint = new IPEndPoint(IPAddress.Any, 0);
        /// <summary>
        /// Both receive paths and SendData call ToList before querying it, so each lookup scans a
        /// snapshot rather than the live collection.
        /// </summary>
        public SafeList<ISession> Sessions { get; set; } = new SafeList<ISession>();

        /// <summary>
        /// 發送完成信號
        /// </summary>
        private ManualResetEvent sendDone = new ManualResetEvent(false);


        /// <summary>
        /// The four parameters must exist before they can be seeded, so InitParas runs first and
        /// the current property defaults are then written into them.
        /// </summary>
        public UdpServer()
        {
            InitParas(this);
            Paras.Get<string>("本地服务器IP").SetValue(LocalIP);
            Paras.Get<int>("本地服务器端口").SetValue(LocalPort);
            Paras.Get<SafeListObserverable<DevWithIpInfo>>("绑定客户端设备").SetValue(ClientDevs);
            Paras.Get<bool>("客户端端口随机").SetValue(ClientPortRandom);
        }
        /// <summary>
        /// Registers the parameters by name in the order given in the Paras summary; the names are
        /// the keys later used by Get and Take, so they must match exactly.
        /// </summary>
        public static void InitParas(UdpServer server)
        {
            ParaCollection paras = server.Paras;
            paras.AddRange(
                new ParaValue<string> { Name = "本地服务器IP", ControlType = typeof(TextBoxInputViewer) },
                new ParaValue<int> { Name = "本地服务器端口", ControlType = typeof(TextBoxInputViewer) },
                new ParaValue<SafeListObserverable<DevWithIpInfo>> { Name = "绑定客户端设备", ControlType = typeof(TCPIPInfoViewer) },
                new ParaValue<bool> { Name = "客户端端口随机", ControlType = typeof(CheckBoxViewer) }
                );
        }

        /// <summary>
        /// 序列化, 只序列化參數
        /// </summary>
        /// <returns></returns>
        public JObject Serialize()
        {
            // Only identity fields and Paras are written; sessions, the socket and the live
            // Protocol are runtime state and are rebuilt by Init.
            JObject jobj = new JObject();
            jobj.Add(new JProperty("Name", Name));
            // The full type name is stored alongside the values so a loader can tell which
            // communication class to recreate.
            jobj.Add(new JProperty("Type", GetType().FullName));
            jobj.Add(new JProperty("Description", Description));
            jobj.Add(new JProperty("ProtocolScript", ProtocolScript));
            jobj.Add(new JProperty("CommuTypeName", CommuTypeName));
            jobj.Add(new JProperty("UID", UID));
            jobj.Add(new JProperty("Paras", Paras.Serialize()));
            return jobj;
        }
        /// <summary>
        /// 反序列化, 公共方法直接吃了
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            // LocalIP, LocalPort, ClientDevs and ClientPortRandom are not set here; they are read
            // back from Paras when Init runs.
            JToken paras = jobj["Paras"];
            Paras.Deserialize(null, (JObject)paras);
            Name = ((object)jobj["Name"]).ToString();
            Description = ((object)jobj["Description"]).ToString();
            ProtocolScript = ((object)jobj["ProtocolScript"]).ToString();
            CommuTypeName = ((object)jobj["CommuTypeName"]).ToString();
            UID = jobj["UID"].ToObject<int>();
            // Every successful call registers this instance in the global entity collection, so
            // deserializing the same object twice adds it twice.
            Instance.CommuEntitys.Add(this);
        }

        public bool Working
        { get => working;
        set
            {
                working = value;
                OnPropertyChanged(nameof(Working));
            } 
        }
        public int UID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProtocolScript { get; set; }
        public IProtocol Protocol { get; set; }
        public ProtocolInitEntity ProtocolInitEntity { get; set; }
        public string CommuTypeName { get; set; }

        /// <summary>
        /// Set to null by Close, which is how ReceiveDataCallback and Send detect a stopped server.
        /// </summary>
        public Socket Server { get; set; }
        public bool Connectted { get; set; }
        public int DefaultBufferSize { get; set; }


        /// <summary>
        /// 數據發送事件
        /// </summary>
        public event NetEvent SendDataEvent;
        /// <summary>
        /// 數據接收事件
        /// </summary>
        public event NetEvent RecvDataEvent;
        /// <summary>
        /// 服務關閉事件
        /// </summary>
        public event NetEvent ClosedEvent;

        /// <summary>
        /// UDP服務端啟動服務
        /// </summary>
        public async Task Start()
        {
            // Start always tears down any previous socket first, so a restart also raises
            // ClosedEvent and increments DisconnectCount once if a socket was open.
            Close();

            cancellationTokenSource = new CancellationTokenSource();

            // Close has just set Server to null, so a socket is created on every call unless
            // another thread assigned Server in between.
            if (Server == null)
            {
                // Create the socket
                Server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                // The socket control code is composed from the input and vendor flags with
                // function number 12, and false is passed as its one-byte input.
                const uint IOC_IN = 0x80000000;
                const uint IOC_VENDOR = 0x18000000;
                uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;

                // With this option disabled, an ICMP "port unreachable" reply to an earlier send
                // no longer surfaces as a connection-reset error on the next receive, which would
                // otherwise end the receive loop.
                Server.IOControl((int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);

                // An empty LocalIP binds all interfaces and a LocalPort of -1 becomes 0, letting
                // the OS choose the port; for example LocalIP "" with LocalPort -1 binds to any
                // address on an ephemeral port. Parse or Bind failures are thrown outside the try
                // and fault the returned task.
                localEP = new IPEndPoint(string.IsNullOrEmpty(LocalIP) == true? IPAddress.Any : IPAddress.Parse(LocalIP), LocalPort != -1 ? LocalPort : 0); // 為了獲取隨機端口號綁定
                Server.Bind(localEP);
                remoteEP = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    // The task returned by Start stays pending until the receive loop ends, so
                    // callers such as Init must not await it on a path that needs to continue.
                    await DoReceiveAsync(this, Server, cancellationTokenSource.Token);
                }
                catch (Exception)
                {
                }
                // Reached only after the loop has stopped, whether by cancellation, socket error
                // or disposal.
                CommuInfo.ConnectCount++;
            }
        }

        /// <summary>
        /// Receives one datagram per iteration into its own pinned buffer, independent of RecvBuf.
        /// The token is checked only between iterations and is not passed to the receive call, so a
        /// pending receive is ended by Close disposing the socket rather than by cancellation
        /// alone.
        /// </summary>
        private static async Task DoReceiveAsync(UdpServer parent, Socket udpSocket, CancellationToken cancelToken)
        {
            byte[] recvBuf = GC.AllocateArray<byte>(65527, pinned: true);
            Memory<byte> memRecvBuf = recvBuf.AsMemory();
            while (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    // The blank endpoint only tells the call which address family to expect; the
                    // actual sender is returned in recvResult.RemoteEndPoint.
                    var recvResult = await udpSocket.ReceiveFromAsync(memRecvBuf, SocketFlags.None, _blankEndpoint);//异步接收信息
                    // The datagram is copied out of the shared buffer because the next iteration
                    // overwrites it while sessions and handlers may still hold the bytes.
                    byte[] data = memRecvBuf.Slice(0, recvResult.ReceivedBytes).ToArray(); // 發出去的數據包應該和自己的ip以及端口號無關了, 近端處理好, 然後底層接收到的數據是乾淨的
                    int len = recvResult.ReceivedBytes;
                    parent.CommuInfo.CommuRecvDataCount += len;
                    EndPoint remoteEP = recvResult.RemoteEndPoint;
                    Session session = null;
                    if (remoteEP is IPEndPoint)
                    {
                        // First match is on address and port both; addresses are compared as
                        // strings.
                        session = parent.Sessions.ToList().Where(x => x.RemoteEndPoint.Address.ToString() == ((IPEndPoint)remoteEP).Address.ToString() && x.RemoteEndPoint.Port == ((IPEndPoint)remoteEP).Port).FirstOrDefault() as Session;
                        if (session == null)
                        {
                            // No exact match, so any session from the same address is looked up,
                            // which decides between a new session and a port change.
                            session = parent.Sessions.ToList().Where(x => x.RemoteEndPoint.Address.ToString() == ((IPEndPoint)remoteEP).Address.ToString()).FirstOrDefault() as Session;
                            if (session == null)
                            {
                                // A rejected sender causes its datagram to be dropped and the loop
                                // waits for the next one.
                                if (!parent.AcceptsNewSession(remoteEP)) continue;
                                session = new Session(remoteEP);
                                parent.Sessions.Add(session);
                                parent.clientCnt++;
                            }
                            else
                            {
                                // With fixed ports a second port on a known address is a separate
                                // peer, so a further session is added alongside the old one. For
                                // example, a session for address A port 4000 plus a datagram from
                                // A port 4001 leaves two sessions.
                                if (parent.ClientPortRandom == false)
                                {
                                    if (!parent.AcceptsNewSession(remoteEP)) continue;
                                    session = new Session(remoteEP);
                                    parent.Sessions.Add(session);
                                    parent.clientCnt++;
                                }
                                else
                                {
                                    // With random ports the new port replaces the old session for
                                    // that address, so the session count and clientCnt stay the
                                    // same; in the example above only A:4001 remains.
                                    parent.Sessions.Remove(session);
                                    session = new Session(remoteEP);
                                    parent.Sessions.Add(session);
                                }
                            }
                        }
                    }
                    DevWithIpInfo devInfo = null;
                    if (session != null)
                    {
                        // The comparison flag passed to IsEquals is true when ports are random or
                        // the bound device's port is 0, and false otherwise.
                        devInfo = parent.ClientDevs?.ToList().Where(x => CommuHelper.IsEquals(x.EndPoint, session.RemoteEndPoint, parent.ClientPortRandom || x.Port == 0)).FirstOrDefault();
                        if(devInfo!=null)
                        {
                            devInfo.Connectted = true;
                        }
                    }

                    session.Data.RecvBuf.Append(data, len);
                    // Known devices go to the protocol monitor; anything else, including a known
                    // device when there is no monitor, is published as an UnknownReceive system
                    // event with both endpoints and the raw bytes.
                    if (parent.Protocol?.MonitorManager is not null && devInfo is not null) parent.Protocol.MonitorManager.AddRecord(data, PacketTypeEnum.ReceiveOrVisit, devInfo);
                    else
                    {
                        SystemEventArgs args = new SystemEventArgs(SystemBehavior.UnknownReceive);
                        args.ReceiveInfo = new ReceiveDataInfo { ReceiveIp = session.RemoteEndPoint.Address.ToString(), ReceivePort = session.RemoteEndPoint.Port, LocalIp = parent.LocalIP, LocalPort = parent.LocalPort, ReceiveData = data };
                        Instance.TriggerSystemEvent(args);
                    }

                    // The protocol receives the session's accumulated buffer, not just this
                    // datagram; its exceptions are swallowed so one bad packet does not end the
                    // loop.
                    try { parent.Protocol?.RecvData(parent, devInfo, session.Data.RecvBuf); } catch (Exception ex) { ex.ToExceptionString(); }

                    // Subscribers get their own copy of the bytes, so changing them does not
                    // affect the buffer the protocol saw.
                    parent.RecvDataEvent?.Invoke(session.RemoteEndPoint, new ServerNetEventArgs(session) { Data = data.ToArray() });
                }
                catch (SocketException)
                {
                    // Other exceptions are logged below and the loop keeps receiving.
                    break;
                }
                catch (ObjectDisposedException)
                {
                    // Disposal happens when Close releases the socket during a pending receive;
                    // breaking here is how the loop ends after Close or ShutDown.
                    break;
                }
                catch (Exception ex)
                {
                    // Any other failure is logged as a warning and the loop continues with the
                    // next datagram.
                    SLogHelper.SLogCreate($"Udp服务器接收异常: {ex.Message}", SLogTypeEnum.Warning, SLogSourceEnum.Commu);
                }
            }
        }
        /// <summary>
        /// 會話數未達到最大連接數, 或發送方為已綁定的設備時, 允許新建會話
        /// </summary>
        private bool AcceptsNewSession(EndPoint ep)
        {
            // A new session is allowed while the snapshot holds fewer than MaxClient sessions;
            // with the default 1024, the 1024th is still accepted because 1023 < 1024.
            if (Sessions.ToList().Count() < MaxClient) return true;
            // At the limit, only a sender matching a bound device is admitted, using the same
            // port-ignoring rule as the device lookup in the receive paths.
            return ep is IPEndPoint ip && ClientDevs?.ToList().Any(x => CommuHelper.IsEquals(x.EndPoint, ip, ClientPortRandom || x.Port == 0)) == true;
        }

        /// <summary>
        /// Callback-style receive path using the shared RecvBuf and remoteEP fields. Each run
        /// re-arms itself in the finally block, so once a BeginReceiveFrom with this callback has
        /// been issued the chain continues until the socket is gone.
        /// </summary>
        protected virtual void ReceiveDataCallback(IAsyncResult iar)
        {
            Socket sock = (Socket)iar.AsyncState;
            if (sock is null)
                return;
            // These early returns come before the try, so no new receive is issued and the
            // callback chain stops once Close has set Server to null.
            if (Server is null)
                return;
            if (sock is not null)
            {
                try
                {
                    // The wait handle is waited on here, and the socket is switched back to
                    // non-blocking right after EndReceiveFrom.
                    sock.Blocking = true;
                    Working = true;
                    iar.AsyncWaitHandle.WaitOne();
                    if (iar.IsCompleted)
                    {
                        Connectted = true;
                        // Overwrites the remoteEP field with the sender of this datagram, which
                        // the session lookup below relies on.
                        int len = sock.EndReceiveFrom(iar, ref remoteEP);
                        byte[] data = RecvBuf.Take(len).ToArray(); // 發出去的數據包應該和自己的ip以及端口號無關了, 近端處理好, 然後底層接收到的數據是乾淨的

                        sock.Blocking = false;
                        CommuInfo.CommuRecvDataCount += len;
                        Session session = null;
                        if (remoteEP is IPEndPoint)
                        {
                            session = Sessions.ToList().Where(x => x.RemoteEndPoint.Address.ToString() == ((IPEndPoint)remoteEP).Address.ToString() && x.RemoteEndPoint.Port == ((IPEndPoint)remoteEP).Port).FirstOrDefault() as Session;
                            if (session == null)
                            {
                                session = Sessions.ToList().Where(x => x.RemoteEndPoint.Address.ToString() == ((IPEndPoint)remoteEP).Address.ToString()).FirstOrDefault() as Session;
                                if (session == null)
                                {
                                    // These returns are inside the try, so the finally still
                                    // re-arms the receive even when a sender is rejected.
                                    if (!AcceptsNewSession(remoteEP)) return;
                                    session = new Session(remoteEP);
                                    Sessions.Add(session);
                                    clientCnt++;
                                }
                                else
                                {
                                    if(ClientPortRandom == false)
                                    {
                                        if (!AcceptsNewSession(remoteEP)) return;
                                        session = new Session(remoteEP);
                                        Sessions.Add(session);
                                        clientCnt++;
                                    }
                                    else
                                    {
                                        Sessions.Remove(session);
                                        session = new Session(remoteEP);
                                        Sessions.Add(session);
                                    }                                  
                                }
                            }
                        }
                        DevWithIpInfo devInfo = null;
                        if (session != null)
                        {
                            devInfo = ClientDevs?.ToList().Where(x => CommuHelper.IsEquals(x.EndPoint, session.RemoteEndPoint, ClientPortRandom || x.Port == 0)).FirstOrDefault();
                            if (devInfo != null)
                            {
                                devInfo.Connectted = true;
                            }
                        }

                        session.Data.RecvBuf.Append(data, len);
                        if (Protocol?.MonitorManager is not null && devInfo is not null) Protocol.MonitorManager.AddRecord(data, PacketTypeEnum.ReceiveOrVisit, devInfo);
                        else
                        {
                            SystemEventArgs args = new SystemEventArgs(SystemBehavior.UnknownReceive);
                            args.ReceiveInfo = new ReceiveDataInfo { ReceiveIp = session.RemoteEndPoint.Address.ToString(), ReceivePort = session.RemoteEndPoint.Port, LocalIp = LocalIP, LocalPort = LocalPort, ReceiveData = data };
                            Instance.TriggerSystemEvent(args);
                        }

                        try { Protocol?.RecvData(this, devInfo, session.Data.RecvBuf); } catch (Exception ex) { ex.ToExceptionString(); }

                        RecvDataEvent?.Invoke(session.RemoteEndPoint, new ServerNetEventArgs(session) { Data = data.ToArray() });
                    }
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                finally
                {
                    try
                    {
                        EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                        // Re-arming reuses RecvBuf; if the socket was closed this throws and the
                        // empty catch ends the chain.
                        sock.BeginReceiveFrom(RecvBuf, 0, RecvBuf.Length, SocketFlags.None, ref remoteEP, new AsyncCallback(ReceiveDataCallback), sock);// 必須啟動套接字的接受, 否則Exception
                    }
                    catch(Exception)
                    {
                        
                    }
                }
            }
        }

        /// <summary>
        /// 服務器异步发送数据
        /// </summary>
        /// <param name="session">要发送的会话</param>
        /// <param name="data">要发送的数据</param>
        public async Task<bool> Send(Session session, byte[] data, int len)
        {
            // A null session or a closed socket yields false without touching the counters.
            if (session is not Session) return false;
            if (Server is not Socket) return false;
            // An empty array is reported as success without sending anything.
            if (data.Length != 0)
            {
                // The send counter is increased before the send, so bytes of a failed send are
                // still counted.
                CommuInfo.CommuSendDataCount += len;
                try
                {
                    // Only the first len bytes are sent. After ShutDown the token source is null,
                    // so sends return false until Start runs again.
                    await Server.SendToAsync(data.AsMemory(0, len), SocketFlags.None, session.RemoteEndPoint, cancellationTokenSource.Token);
                }
                catch (Exception) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Send方法发送时的回调函数
        /// </summary>
        /// <param name="iar"></param>
        protected virtual void SendDateEndCallback(IAsyncResult iar)
        {
            // Completion handler for a callback-style send; it ends the operation and releases
            // anyone waiting on sendDone.
            Socket socket = (Socket)iar.AsyncState;
            if (iar.IsCompleted)
            {
                if (iar.AsyncState is not null) socket.EndSend(iar);
                // Close also sets this event, so a waiter is not left blocked once the server
                // stops.
                sendDone.Set();
            }
        }

        /// <summary>
        /// 服务端关闭调用
        /// </summary>
        public void Close()
        {
            // The lock keeps Close calls from overlapping, for example one from Start and one from
            // ShutDown.
            lock (lockClient)
            {
                // A second Close after the socket is gone returns here, so DisconnectCount and
                // ClosedEvent are applied once per open socket.
                if (Server is null) return;
                CommuInfo.DisconnectCount++;
                try
                {
                    // Errors from any teardown step are swallowed, so the state below is reset
                    // even when the socket is already broken.
                    Server.Shutdown(SocketShutdown.Both);
                    Server.Close();
                    Server.Dispose();
                    Server.Disconnect(true);
                }
                catch { }
                sendDone.Set();
                Connectted = false;
                Working = false;
                Server = null;
                // Close raises a plain NetEventArgs; ShutDown raises a second ClosedEvent with
                // ExitType Normal after calling this.
                ClosedEvent?.Invoke(this, new NetEventArgs { });
            }
        }
        /// <summary>
        /// Rebuilds the server from its configuration: old protocol out, new protocol in,
        /// parameters copied into properties, devices bound, then a background start.
        /// </summary>
        public void Init()
        {
            // The old protocol's maps are unregistered before it is disposed so nothing stays
            // registered against a discarded protocol.
            if (Protocol is not null)
            {
                Protocol.Maps.Foreach(map => { if (map == null) return; map.UnRegisterSelf(); });
                Protocol.Dispose();
                Protocol = null;
            }

            // A registered init entity for the script wins and is cloned for this server;
            // otherwise a protocol type is resolved from the script name.
            ProtocolInitEntity protocolInitEntity = ProtocolInitCollection.Instance[ProtocolScript];

            if (protocolInitEntity is not null)
                ProtocolInitEntity = protocolInitEntity.Clone(this);
            else
                ProtocolInitEntity = null;

            if (ProtocolInitEntity is not null)
            {
                ProtocolInitEntity.Load(this);
                Protocol = ProtocolInitEntity.ProtocolInitObject;
            }
            else
            {
                // If no type matches the script, Protocol stays null and received data is only
                // reported through events.
                Type protocolType = ProtocolHelper.GetProtocolType(ProtocolScript);
                Protocol = protocolType is null ? null : ProtocolHelper.CreateLocalProtocol(protocolType, this);
            }
            // Parameters are copied into properties before Start, so Start binds to the address
            // and port set through the UI or deserialization.
            LocalIP = Paras.Take<string>("本地服务器IP");
            LocalPort = Paras.Take<int>("本地服务器端口");
            ClientDevs = Paras.Take<SafeListObserverable<DevWithIpInfo>>("绑定客户端设备");
            ClientPortRandom = Paras.Take<bool>("客户端端口随机");
            // Each bound device restores its own settings and is pointed back at this server
            // before binding.
            foreach (DevWithIpInfo x in ClientDevs) { x?.TryDeserialize(); x.Commu = this; }
            CommuHelper.BindingDevs(this, ClientDevs);
            // Start is not awaited because its task lasts as long as the receive loop; the
            // continuation logs only a faulted start, such as a failed Parse or Bind.
            Start().ContinueWith(t => SLogHelper.SLogCreate($"Udp服务器启动失败: {t.Exception?.GetBaseException().Message}", SLogTypeEnum.Warning, SLogSourceEnum.Commu), TaskContinuationOptions.OnlyOnFaulted);  // LocalIP can be null, -> ignoreValue
        }

        /// <summary>
        /// Full stop of the server, unlike Close, which releases only the socket and leaves
        /// sessions and device bindings in place.
        /// </summary>
        public void ShutDown()
        {
            SLogHelper.SLogCreate($"Udp服务器关闭", SLogTypeEnum.Warning, SLogSourceEnum.Commu);
            // Cancelling before Close makes the loop stop at its next check; the token source is
            // nulled, so Send fails until Start creates a new one.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource = null;
            Close();
            //点击服务端关闭按钮时，断开所有客户端连接
            ClosedEvent?.Invoke(this, new ServerNetEventArgs(null) { ExitType = ExitTypeEnum.Normal });
            // Each session is closed and its data disposed before the list is cleared, so no
            // session buffers are kept after shutdown.
            Sessions.Foreach(session => 
            {
                session.Close();
                session.Data.Dispose();
            });
            Sessions.Clear();
            Working = false;
            // Devices are unbound last, after all sessions are gone.
            CommuHelper.UnbindingDevs(this, ClientDevs);
        }

        /// <summary>
        /// Teardown order: detach this clone from the entity it was cloned from, unregister the
        /// protocol's maps, shut the server down, then dispose the protocol.
        /// </summary>
        public void Dispose()
        {
            if (ProtocolInitEntity?.CloneFrom is not null)
            {
                // Only the child entries whose entity is this server's clone are removed from the
                // source's Children list.
                List<(ProtocolInitEntity, ICommuMedia)> clones = ProtocolInitEntity.CloneFrom.Children.Where(x => x.Item1 == ProtocolInitEntity).ToList();
                ProtocolInitEntity.CloneFrom.Children.RemoveRange(clones);
            }

            Protocol?.Maps.Foreach(map => { if (map == null) return; map.UnRegisterSelf();  });
            ShutDown();
            Protocol?.Dispose();
        }

        /// <summary>
        /// 給連接的所有對象發送消息
        /// </summary>
        /// <param name="str"></param>
        public void TestSendData(string str)
        {
            // The text is sent as UTF-8 to every current session.
            byte[] data = Encoding.UTF8.GetBytes(str);
            Sessions.Foreach(session =>
            {
                // Each send is started without being awaited, so the method returns before the
                // sends finish and their results are ignored.
                Send(session as Session, data, data.Length); // 通过客户端连接达到发送消息的目地
            });
        }

        /// <summary>
        /// 指定DevInfo端點發送數據
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dev"></param>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <returns></returns>

        public bool SendData<T>(IDevInfo dev, T data, int length)
        {
            // A zero length is rejected, but any other value is not used: the whole byte array is
            // sent.
            if (length == 0) return false;
            DevWithIpInfo destDev = dev as DevWithIpInfo;
            if (destDev == null) return false;
            // Looks for a session at the device's exact endpoint first, passing false as the
            // IsEquals flag, then falls back to any session from the same IP string.
            Session session = Sessions?.ToList().Where(x => CommuHelper.IsEquals(x.RemoteEndPoint, destDev.EndPoint, false)).FirstOrDefault() as Session;
            if (session == null)
            {
                // 有可能是默認Any 0端口
                session = Sessions?.ToList().Where(x => x.RemoteEndPoint.Address.ToString() == destDev.IP).FirstOrDefault() as Session;
            }
            // With no session yet, one is created for the device's endpoint; it does not count
            // toward clientCnt and is not checked against MaxClient.
            if (session == null) { session = new Session(destDev.EndPoint); Sessions.Add(session); }
            if (session == null) return false;
            if (data is byte[] bs)
            {
                // Reading Result blocks the calling thread until the asynchronous send completes.
                Task<bool>  result = Send(session, bs, bs.Length);
                if(result.Result)
                {
                    // Only successful sends are recorded in the monitor, as transmit packets for
                    // the destination device.
                    if (Protocol?.MonitorManager is not null) Protocol.MonitorManager.AddRecord(bs, PacketTypeEnum.TransmitOrCallAPI, destDev);
                }
                return result.Result;
            }

            // Payloads of any type other than byte[] are not sent and return false.
            return false;
        }
        /// <summary>
        /// 向通信所有者對應的設備發送數據
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="data"></param>
        /// <param name="length"></param>
        public bool SendData<T>(ICommuOwner owner, T data, int length)
        {
            if (length == 0) return false;
            // The owner is resolved to its device on this server, and the device overload then
            // does the session lookup and the send.
            DevWithIpInfo dev = CommuHelper.GetDevInfo(this, owner);
            return SendData<T>(dev, data, length);
        }
    }
}
