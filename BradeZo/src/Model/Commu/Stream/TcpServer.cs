/*
 * Runs a TCP listener that accepts clients into sessions, matches each session to a configured
 * device by remote endpoint, and hands received bytes to a protocol object loaded from a script
 * name. Configuration lives in a parameter collection: the constructor seeds it from property
 * defaults, Deserialize restores it from JSON, and Init copies it back into the properties, builds
 * the protocol and calls Start. Start binds the socket and arms one asynchronous accept; each
 * accept callback creates a session, starts its receive loop and arms the next accept. The
 * receive, send and close paths share the Sessions list, the clientCnt counter and the CommuInfo
 * statistics, and each one looks up the bound device again by endpoint. ShutDown and Dispose undo
 * what Start and Init set up.
 */
using BradeZo.Model.Commu;
using BradeZo.PublicAPI.Event;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;

namespace BradeZo.Model.Commu.Stream
{
    public class TcpServer : ICommuMedia, ICommuConfig, ISerialize, System.ComponentModel.INotifyPropertyChanged, IServer
    {
        /// <summary>
        /// Connection, disconnection and byte counters for this server. The accept, receive, send
        /// and close paths increment them, and nothing here resets them.
        /// </summary>
        public ICommuInfo CommuInfo { get; set; } = new CommuInfo();

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed. Only Working
        /// calls this, so changes to other properties are not announced.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

     
        /// <summary>
        /// Editable settings, looked up by the name strings used in InitParas, the constructor and
        /// Init. Those three places must use identical strings and matching generic types.
        /// </summary>
        public ParaCollection Paras { get;set; } = new ParaCollection();

        /// <summary>
        /// 最大客户端数量
        /// </summary>
        public int MaxClient { get; set; } = 4096;

        private bool working = false;
        public bool Enable { get; set; } = true;
        /// <summary>
        /// Start treats an empty string as listening on every IPv4 interface; any other value goes
        /// through IPAddress.Parse. Init replaces this value with the stored parameter.
        /// </summary>
        public string LocalIP { get; set; } = "192.168.1.1";
        public bool IsSimulator { get; set; } = false;

        /// <summary>
        /// Devices bound to this server. The accept, receive, send and close paths each match a
        /// device to a session by comparing its EndPoint with the session's remote endpoint.
        /// </summary>
        public Global.SafeListObserverable<DevWithIpInfo> ClientDevs { get; set; } = new Global.SafeListObserverable<DevWithIpInfo>();

        public int LocalPort { get; set; } = 10000;

        /// <summary>
        /// Number of live sessions. It goes up when an accepted client gets a session, goes down in
        /// CloseSession, and is reset to zero in ShutDown. Rejected clients are not counted.
        /// </summary>
        private int clientCnt = 0;

        public Global.SafeList<ISession> Sessions { get; set; } = new Global.SafeList<ISession>();
        /// <summary>
        /// Set after each receive is processed, and waited on while the next receive is queued
        /// under the lock.
        /// </summary>
        private ManualResetEvent receiveDone = new ManualResetEvent(false);
        private ManualResetEvent sendDone = new ManualResetEvent(false);

        /// <summary>
        /// Builds the four parameter entries, then seeds each one with the current property
        /// default. A fresh server therefore shows and serializes these values before Init reads
        /// them back.
        /// </summary>
        public TcpServer()
        {
            InitParas(this);
            Paras.Get<int>("最大客户端数量").SetValue(MaxClient);
            Paras.Get<string>("侦听IP").SetValue(LocalIP);
            Paras.Get<int>("侦听端口").SetValue(LocalPort);
            Paras.Get<Global.SafeListObserverable<DevWithIpInfo>>("绑定客户端设备").SetValue(ClientDevs);
        }


        /// <summary>
        /// Each entry pairs a name with the viewer control type used to edit it. The entry's
        /// generic type must match the type later passed to Get and Take for that name.
        /// </summary>
        public static void InitParas(TcpServer server)
        {
            var paras = server.Paras;
            paras.AddRange(
                new ParaValue<int>() { Name = "最大客户端数量", ControlType = typeof(View.Commu.TextBoxInputViewer) },
            new ParaValue<string>() { Name = "侦听IP", ControlType = typeof(View.Commu.TextBoxInputViewer) },
            new ParaValue<int>() { Name = "侦听端口", ControlType = typeof(View.Commu.TextBoxInputViewer) },
            new ParaValue<Global.SafeListObserverable<DevWithIpInfo>>() { Name = "绑定客户端设备", ControlType = typeof(View.Commu.TCPIPInfoViewer) }
            );
        }

        /// <summary>
        /// Produces the JSON shape that Deserialize reads back: fixed string fields, the full
        /// runtime type name under Type, and the parameter collection nested under Paras. Live
        /// state such as sessions or the socket is not written.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject Serialize()
        {
            var jobj = new Newtonsoft.Json.Linq.JObject();
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("Name", Name));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("Type", GetType().FullName));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("Description", Description));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("ProtocolScript", ProtocolScript));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("CommuTypeName", CommuTypeName));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("UID", UID));
            jobj.Add(new Newtonsoft.Json.Linq.JProperty("Paras", Paras.Serialize()));
            return jobj;
        }

        /// <summary>
        /// Restores the parameters first, then the plain fields, and registers this server in the
        /// global communication entity list. It does not call Init, so properties such as LocalPort
        /// keep their defaults until Init copies them from Paras.
        /// </summary>
        public void Deserialize(object obj, Newtonsoft.Json.Linq.JObject jobj)
        {
            var paraval = jobj["Paras"];
            Paras.Deserialize(null, paraval as Newtonsoft.Json.Linq.JObject);
            Name = jobj["Name"].ToString();
            Description = jobj["Description"].ToString();
            ProtocolScript = jobj["ProtocolScript"].ToString();
            CommuTypeName = jobj["CommuTypeName"].ToString();
            UID = jobj["UID"].ToObject<int>();
            if (jobj["Owner"] != null) { }
            Global.Instance.CommuEntitys.Add(this);
        }

        /// <summary>
        /// Becomes true when Start begins and false at the end of ShutDown. Its setter raises
        /// PropertyChanged so bound views update. A failed bind leaves it true.
        /// </summary>
        public bool Working
        {
            get
            {
                return working;
            }
            set
            {
                working = value;
                OnPropertyChanged(nameof(Working));
            }
        }

        /// <summary>
        /// The listening socket. Start replaces any previous socket and ShutDown closes it.
        /// </summary>
        internal Socket? Server { get; set; }

        public int UID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProtocolScript { get; set; }

        public Protocol.IProtocol? Protocol {get;set;}

        public Modules.Commu.ProtocolInitEntity ProtocolInitEntity { get; set; }

        public string CommuTypeName { get; set; }

        /// <summary>
        /// True only between a successful Listen in Start and a call to ShutDown. Start refuses to
        /// run while it is true, Send refuses while it is false, and the accept callback returns at
        /// once when it is false.
        /// </summary>
        public bool Listening { get; set; }

        public event ServerNetEvent? ClientConnecttedEvent;
        public event ServerNetEvent? ClientDisconnecttedEvent;
        public event ServerNetEvent? ServerFull;
        public event ServerNetEvent? SendDataEvent;
        public event ServerNetEvent? RecvDataEvent;
        public event ServerNetEvent? ClosedEvent;
        /// <summary>
        /// Packs three 32-bit integers into a 12-byte buffer at offsets 0, 4 and 8, in the
        /// machine's byte order. For example, KeepAlive(1, 5000, 1000) yields four bytes of 1, then
        /// four bytes of 5000, then four bytes of 1000.
        /// </summary>
        private byte[] KeepAlive(int onOff, int keepAliveTime, int keepAliveInterval)
        {
            byte[] buf = new byte[12];

            BitConverter.GetBytes(onOff).CopyTo(buf, 0);
            BitConverter.GetBytes(keepAliveTime).CopyTo(buf, 4);
            BitConverter.GetBytes(keepAliveInterval).CopyTo(buf, 8);

            return buf;
        }

        /// <summary>
        /// Returns false without any change when already listening. Otherwise it tears down any
        /// leftover socket, binds a new IPv4 TCP socket and arms the first asynchronous accept; the
        /// callback arms each later accept.
        /// </summary>
        public bool Start()
        {
            if (Listening) return false;
            Working = true;

            if (Server != null)
            {
                try
                {
                    // Errors from shutting down a socket that never connected, or is already
                    // closed, are ignored so a fresh socket can still be created.
                    Server.Shutdown(SocketShutdown.Both);
                    Server.Close();
                    Server.Dispose();
                }
                catch (Exception) { }
                Server = null;
            }

            Server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            IPEndPoint ipe = null;
            // Init calls Start only when LocalIP is empty or passes isIpAddr, so Parse normally
            // receives well-formed address text.
            if (LocalIP == "")
                ipe = new IPEndPoint(IPAddress.Any, LocalPort);
            else
                ipe = new IPEndPoint(IPAddress.Parse(LocalIP), LocalPort);


            try
            {
                Server.Bind(ipe);

                // Up to 256 pending connections can queue before they are accepted.
                Server.Listen(256);

                Listening = true;
                // Listening is set before the accept is armed so that the callback's first check
                // lets it through.
                Server.BeginAccept(AcceptConnectCallback, Server);
            }
            catch (SocketException e)
            {
                Listening = false;
                Server.Close();
                Server = null;

                // On a bind or listen failure the socket is dropped and Listening is cleared. The
                // result is false for every error code except 10048, for which Start still returns
                // true.
                if (e.ErrorCode != 10048) return false;
            }
            return true;
        }
       

        /// <summary>
        /// Completes one accept, then always arms the next one at the end, whether or not handling
        /// succeeded, so one failing client does not stop the accept loop. It returns immediately
        /// once Listening is false, which ends the loop after ShutDown.
        /// </summary>
        protected virtual void AcceptConnectCallback(IAsyncResult iar)
        {
            if (!Listening) return;
            try
            {
                var server = (Socket)iar.AsyncState!;
                var client = server.EndAccept(iar);
                // If this exact socket is already listed, its entry is removed. Otherwise any
                // session from the same remote IP address, whatever its port, is closed or
                // removed, so each address keeps only its newest connection.
                ISession? find = Sessions.WhereFirstOrDefault(x => x.Client == client);
                if (find != null) Sessions.Remove(find); 
                else
                {
                    IPEndPoint ipeClient = client?.RemoteEndPoint as IPEndPoint;

                    find = Sessions.WhereFirstOrDefault(x =>
                    {
                        IPEndPoint remote = x?.Client?.RemoteEndPoint as IPEndPoint;

                        if (remote.Address != null && remote.Address.Equals(ipeClient?.Address)) return true;
                        else return false;
                    });
                    // Closing through CloseSession also decrements clientCnt; simply removing an
                    // entry that is not a Session does not.
                    if (find is Session old)
                        CloseSession(old);
                    else if (find != null)
                        Sessions.Remove(find);
                }

                // Every accepted socket is counted here, including one about to be rejected for
                // exceeding MaxClient.
                this.CommuInfo.ConnectCount++;
                // With MaxClient at 4096 and 4096 live sessions, clientCnt >= MaxClient holds, so
                // the 4097th client is closed and ServerFull is raised with no session.
                if (clientCnt >= MaxClient)
                {
                    ServerFull?.Invoke(this, new ServerNetEventArgs(null));
                    client.Close();
                }
                else
                {
                    var session = new Session(client);
                    DevWithIpInfo? devInfo = null;
                    // In simulator mode the endpoint comparison always gets false as its third
                    // argument; otherwise it gets the inverse of the device's CheckPort. The
                    // receive and close paths repeat this rule so that every path finds the same
                    // device.
                    if (Global.Instance.SimulatorEnable) devInfo = ClientDevs?.ToList().Where(x => CommuHelper.IsEquals(x.EndPoint, session.RemoteEndPoint, false)).FirstOrDefault();
                    else devInfo = ClientDevs?.ToList().Where(x => CommuHelper.IsEquals(x.EndPoint, session.RemoteEndPoint, !x.CheckPort)).FirstOrDefault();
                    if (devInfo != null)
                        devInfo.Connectted = true;
                    // The device is marked connected and notified before the session is listed and
                    // its receive loop starts.
                    devInfo?.Dev?.ConnecttedCallback(devInfo?.Dev, this);
                    Sessions.Add(session);

                    clientCnt++;
                    try
                    {
                        // Starts this session's receive loop. The socket itself is the async
                        // state, and ReceiveDataCallback maps it back to the session through
                        // FindSession.
                        client.BeginReceive(session.RecvBuf, 0, session.RecvBuf.Length, SocketFlags.None, ReceiveDataCallback, client);
                    }
                    catch (Exception) { }
                    ClientConnecttedEvent?.Invoke(this, new ServerNetEventArgs(session));
                    SLogHelper.SLogCreate($"有新客户端 {session?.RemoteEndPoint} 连接到 Tcp服务器 {Name}", SLogTypeEnum.Warning, SLogSourceEnum.Commu);
                }
            }
            catch { }
            try
            {
                Server.BeginAccept(AcceptConnectCallback, Server);
            }
            catch { }
        }

        /// <summary>
        /// Finds a session by reference equality on its socket. Returns null if the socket is
        /// unknown or the entry is not a Session.
        /// </summary>
        private Session? FindSession(Socket client)
        {
            return Sessions.WhereFirstOrDefault(x => x.Client == client) as Session;
        }

        /// <summary>
        /// Handles one completed receive and then arms the next one, so each session has a single
        /// receive pending at a time.
        /// </summary>
        protected virtual void ReceiveDataCallback(IAsyncResult iar)
        {
            Session? session = FindSession((Socket)iar.AsyncState!);
            // A socket whose session was already removed, for example by CloseSession, ends its
            // loop here without reading.
            if (session == null || session?.Client == null) return;

            try
            {
                int recvLen = session.Client.EndReceive(iar);
                this.CommuInfo.CommuRecvDataCount += recvLen;
                // Zero bytes means the peer closed its side of the connection. The session is
                // closed with a Normal exit, and no further receive is armed.
                if (recvLen == 0)
                {
                    CloseClient(session.Client, ExitTypeEnum.Normal);
                    ClientDisconnecttedEvent?.Invoke(session.Client, new ServerNetEventArgs(session) { ExitType = ExitTypeEnum.Normal });
                    return;
                }

                // Only the first recvLen bytes of the fixed receive buffer are new. They are
                // copied out and appended to the session's accumulating buffer, which is passed
                // whole to the protocol.
                var recv = session.RecvBuf.Take(recvLen).ToArray();
                session.Data.RecvBuf.Append(recv, recvLen);

                DevWithIpInfo? devInfo = null;
                if (Global.Instance.SimulatorEnable) devInfo = ClientDevs?.ToList().Where(x => CommuHelper.IsEquals(x.EndPoint, session.RemoteEndPoint, false)).FirstOrDefault();
                else devInfo = ClientDevs?.ToList().Where(x => CommuHelper.IsEquals(x.EndPoint, session.RemoteEndPoint, !x.CheckPort)).FirstOrDefault();

                // The monitor records received packets only for known devices.
                if (Protocol?.MonitorManager != null && devInfo != null) Protocol.MonitorManager.AddRecord(recv, PacketTypeEnum.ReceiveOrVisit, devInfo, null, null);
                if (devInfo != null)
                {
                    devInfo.DownStreamBytes += recvLen;
                    try
                    {
                        // A protocol exception is turned into a string and dropped, so the receive
                        // loop keeps running.
                        Protocol?.RecvData(this, devInfo, session.Data.RecvBuf);
                    }
                    catch (Exception e)
                    {
                        ExceptionHelper.ToExceptionString(e);
                    }
                }
                else
                {
                    // Data from an endpoint with no bound device is reported as a global
                    // UnknownReceive system event. The event carries the sender and local
                    // addresses and the received bytes.
                    SystemEventArgs systemEventArgs = new SystemEventArgs(SystemEventArgs.SystemBehavior.UnknownReceive);
                    systemEventArgs.ReceiveInfo = new SystemEventArgs.ReceiveDataInfo { ReceiveIp = session.RemoteEndPoint.Address.ToString(), ReceivePort = session.RemoteEndPoint.Port, LocalIp = LocalIP, LocalPort = LocalPort, ReceiveData = recv };
                    Global.Instance.TriggerSystemEvent(systemEventArgs);
                }

                // RecvDataEvent gets its own copy of the received bytes and is raised for known
                // and unknown senders alike.
                RecvDataEvent?.Invoke(session.Client, new ServerNetEventArgs(session) { Data = recv.ToArray() });

                receiveDone.Set();
                try
                {
                    // The lock on this server serializes the re-arming of receives across the
                    // callbacks of all sessions.
                    lock (this)
                    {
                        session.Client.BeginReceive(session.RecvBuf, 0, session.RecvBuf.Length, SocketFlags.None, ReceiveDataCallback, session.Client);
                        receiveDone.WaitOne();
                    }
                }
                catch (Exception) { }

            }
            catch (SocketException e)
            {
                // Any socket error closes the session. It reports an Exception exit with
                // the socket's message.
                if (10054 == e.ErrorCode)
                {
                    try
                    {
                        CloseClient(session.Client, ExitTypeEnum.Normal);
                        ClientDisconnecttedEvent?.Invoke(session.Client, new ServerNetEventArgs(session) { ExitType = ExitTypeEnum.Exception, Message = e.Message });
                    }
                    catch (Exception) { }
                }
                else
                {
                    try
                    {
                        CloseClient(session.Client, ExitTypeEnum.Normal);
                        ClientDisconnecttedEvent?.Invoke(session.Client, new ServerNetEventArgs(session) { ExitType = ExitTypeEnum.Exception, Message = e.Message });
                    }
                    catch (Exception) { }
                }
            }
            catch (ObjectDisposedException e)
            {
                // A socket disposed during shutdown or close ends its receive loop silently here.
                e = null!;
            }
        }

        /// <summary>
        /// Queues an asynchronous send of the first len bytes of data and returns true once the
        /// send is queued, not once it is delivered; SendDataEndCallback reports completion.
        /// Returns false for empty data, when not listening, when the session has no socket, or
        /// when BeginSend throws.
        /// </summary>
        public bool Send(Session session, byte[] data, int len)
        {
            if (data.Length == 0) return false;
            if (!Listening) return false;
            if (session?.Client != null)
            {
                // The counters are updated before the send is attempted, so a failed BeginSend
                // still counts its bytes.
                this.CommuInfo.CommuSendDataCount += len;
                DevWithIpInfo? devInfo = null;
                if (Global.Instance.SimulatorEnable) devInfo = ClientDevs?.WhereFirstOrDefault(x => CommuHelper.IsEquals(x.EndPoint, session.RemoteEndPoint, false));
                else devInfo = ClientDevs?.WhereFirstOrDefault(x => CommuHelper.IsEquals(x.EndPoint, session.RemoteEndPoint, !x.CheckPort));
                if (devInfo != null) devInfo.UpStreamBytes += len;
                try
                {
                    session?.Client?.BeginSend(data, 0, len, SocketFlags.None, SendDataEndCallback, session?.Client);
                    return true;
                }
                catch (Exception) { return false; }
            }
            else return false;
        }

        /// <summary>
        /// Finishes a send. A failure is logged and SendDataEvent is skipped; otherwise the event
        /// is raised with the session found for the socket, which may be null if that session has
        /// since closed.
        /// </summary>
        protected virtual void SendDataEndCallback(IAsyncResult iar)
        {
            var client = (Socket)iar.AsyncState!;
            try
            {
                client.EndSend(iar);
            }
            catch (Exception e)
            {
                SLogHelper.SLogCreate($"Tcp服务器 {Name} 发送失败:{e.Message}", SLogTypeEnum.Warning, SLogSourceEnum.Commu);
                return;
            }
            Session? sendSession = FindSession(client);
            SendDataEvent?.Invoke(client, new ServerNetEventArgs(sendSession));
        }

   


        /// <summary>
        /// Closes the session that owns the socket, if one is listed, updating the disconnect count
        /// and the matched device's state and callback first. An unknown socket is ignored, so
        /// closing the same socket a second time changes nothing.
        /// </summary>
        protected virtual void CloseClient(Socket client, ExitTypeEnum exitType)
        {
            var closeClient = FindSession(client);

            if (closeClient != null)
            {
                this.CommuInfo.DisconnectCount++;
                DevWithIpInfo? find = null;
                if (Global.Instance.SimulatorEnable) find = ClientDevs?.ToList().Where(x => CommuHelper.IsEquals(x.EndPoint, closeClient.RemoteEndPoint, false)).FirstOrDefault();
                else find = ClientDevs?.ToList().Where(x => CommuHelper.IsEquals(x.EndPoint, closeClient.RemoteEndPoint, !x.CheckPort)).FirstOrDefault();
                if (find != null)
                    find.Connectted = false;
                find?.Dev?.DisconnecttedCallback(find?.Dev, this);
                closeClient.ExitType = exitType;
                CloseSession(closeClient);
            }
        }


        /// <summary>
        /// Removes the session, decrements clientCnt and closes the session. clientCnt goes down
        /// whether or not the list held the session, so each listed session should be closed
        /// through here only once.
        /// </summary>
        public virtual void CloseSession(Session session)
        {
            if (session != null)
            {
                SLogHelper.SLogCreate($"Tcp服务器 {Name} 与客户端 {session?.RemoteEndPoint} 连接中断", SLogTypeEnum.Warning, SLogSourceEnum.Commu);
                Sessions.Remove(session);
                clientCnt--;
                session.Close();
            }
        }

        /// <summary>
        /// Rebuilds the protocol and applies the stored parameters. The old protocol's maps are
        /// unregistered and the protocol is disposed first, so calling Init again replaces the
        /// protocol rather than adding another.
        /// </summary>
        public void Init()
        {
            if (Protocol != null)
            {
                Protocol.Maps.Foreach(map =>
                {
                    if (map == null)
                        return;
                    map.UnRegisterSelf();
                });
                Protocol.Dispose();
                Protocol = null;
            }

            var initentity = Modules.Commu.ProtocolInitCollection.Instance[ProtocolScript];
            // The shared init entity is cloned per server. If the script lookup fails, a local
            // protocol type is created instead.
            if (initentity != null) ProtocolInitEntity = initentity.Clone(this);
            else ProtocolInitEntity = null;
            if (ProtocolInitEntity != null)
            {
                ProtocolInitEntity.Load(this);
                // The loaded entity's ProtocolInitObject is cast to IProtocol, and an object of
                // any other type makes this cast throw.
                Protocol = (Protocol.IProtocol)ProtocolInitEntity.ProtocolInitObject;
            }
            else
            {

                var type = BradeZo.Model.Commu.Protocol.ProtocolHelper.GetProtocolType(ProtocolScript);

                // If the script name maps to no protocol type, Protocol stays null, and received
                // data is only counted and raised as events.
                Protocol = type != null ? BradeZo.Model.Commu.Protocol.ProtocolHelper.CreateLocalProtocol(type, this) : null;//创建本地协议


            }

            // The parameters are the source of truth: every Init overwrites these properties from
            // them.
            MaxClient = Paras.Take<int>("最大客户端数量");
            LocalIP = Paras.Take<string>("侦听IP");
            // A missing IP parameter becomes an empty string, which Start treats as every
            // interface.
            if (LocalIP == null) LocalIP = "";
            LocalPort = Paras.Take<int>("侦听端口");
            ClientDevs = Paras.Take<Global.SafeListObserverable<DevWithIpInfo>>("绑定客户端设备");
            // Each bound device restores its own data and is pointed back at this server before
            // the devices are bound.
            foreach (var item in ClientDevs)
            {
                item?.TryDeserialize();
                item.Commu = this;
            }

            // Start runs only for an empty or well-formed LocalIP. Otherwise the server stays
            // idle, but the devices are still bound.
            if (LocalIP == "" || BradeZo.Viewer.View.CoreHelper.isIpAddr(LocalIP)) Start();
            CommuHelper.BindingDevs(this,ClientDevs);
        }

        /// <summary>
        /// Closes the listener, then closes and disposes every session and resets the counters.
        /// Sessions do not go through CloseClient here, so device disconnect callbacks and
        /// DisconnectCount are not triggered.
        /// </summary>
        public void ShutDown()
        {
            if (Listening || (Server != null && Server.Connected))
            {
                try
                {
                    Server!.Shutdown(SocketShutdown.Both);
                }
                catch {; }
                try
                {
                    Server.Close();
                }
                catch { }

                try
                {
                    Server.Dispose();
                }
                catch { }

            }
            // Clearing Listening makes any accept callback that completes afterwards return at its
            // first check without arming another accept.
            Listening = false;
            ClosedEvent?.Invoke(this, new ServerNetEventArgs(null) { ExitType = ExitTypeEnum.Normal });

            if (Server != null)
                Server.Close();


            Sessions.Foreach((session) =>
            {
                session.Close();
                session.Data.Dispose();
            });

            // clientCnt is reset directly because the sessions were closed without CloseSession.
            Sessions.Clear();
            clientCnt = 0;
            Working = false;
            CommuHelper.UnbindingDevs(this, ClientDevs);
        }
        /// <summary>
        /// Detaches this server's cloned init entity from the entity it was cloned from,
        /// unregisters the protocol maps, shuts the server down, and then disposes the protocol.
        /// </summary>
        public void Dispose()
        {
            if (ProtocolInitEntity?.CloneFrom != null)
            {
                // Children holds tuples whose first item is a clone; only the entries pointing at
                // this server's clone are removed.
                var clone = ProtocolInitEntity.CloneFrom.Children.Where(x => x.Item1 == ProtocolInitEntity).ToList();
                ProtocolInitEntity.CloneFrom.Children.RemoveRange(clone);
            }
            Protocol?.Maps.Foreach(map =>
            {
                if (map == null)
                    return;
                map.UnRegisterSelf();
            });
            ShutDown();
            Protocol?.Dispose();
        }
        /// <summary>
        /// 发送测试数据
        /// </summary>
        /// <param name="str"></param>
        public void TestSendData(string str)
        {
            // Encodes the text once as UTF-8 and queues the same bytes to every session. Entries
            // that are not Session instances reach Send as null and are rejected by its checks.
            var send = Encoding.UTF8.GetBytes(str);
            Sessions.Foreach(session =>
            {
                Send(session as Session, send, send.Length);
            });
        }

        /// <summary>
        /// Looks for the device's session with CommuHelper.IsEquals, passing false as the third
        /// argument. If none is found and the device does not check ports, it falls back to any
        /// session whose remote IP string equals the device IP. Only byte[] data is sent, using the
        /// array's full length, with length checked only for zero; a send that is queued
        /// successfully is also recorded in the monitor.
        /// </summary>
        public bool SendData<T>(IDevInfo dev, T data, int length)
        {
            if (length == 0) return false;
            DevWithIpInfo? ipInfo = dev as DevWithIpInfo;
            if (ipInfo == null) return false;
            Session? session = Sessions?.WhereFirstOrDefault(x => CommuHelper.IsEquals(x.RemoteEndPoint, ipInfo.EndPoint, false)) as Session;
            if (session == null && !ipInfo.CheckPort) session = Sessions?.WhereFirstOrDefault(x => x.RemoteEndPoint.Address.ToString() == ipInfo.IP) as Session;
            if (session == null) return false;
            byte[]? send = data as byte[];

            if (send != null)
            {
                bool success = Send(session, send, send.Length);
                if (success)
                {
                    Protocol?.MonitorManager?.AddRecord(send, PacketTypeEnum.TransmitOrCallAPI, ipInfo, null, null);
                }
                return success;
            }
            return false;
        }

        /// <summary>
        /// Resolves the owner's device through CommuHelper.GetDevInfo and delegates to the device
        /// overload. A result that is not a DevWithIpInfo makes the send return false.
        /// </summary>
        public bool SendData<T>(ICommuOwner owner, T data, int length)
        {
            if (length == 0) return false;
            var dev = CommuHelper.GetDevInfo(this, owner);
            return this.SendData(dev, data, length);
        }
    }
}
