/*
 * Wraps a UDP socket as a communication medium whose settings live in a named parameter collection
 * that is mirrored into properties. Init rebuilds the protocol from ProtocolScript, copies the
 * parameters back into the IP, port and bound-device properties, then calls Connect. Connect
 * reopens the socket, binds it locally and runs a receive loop that feeds each accepted datagram
 * into the shared receive buffer, the protocol's RecvData and RecvDataEvent. Send targets the
 * remote endpoint fixed at Connect time, so Connect must run before any send succeeds. Close
 * disposes the socket, which ends the loop; ShutDown and Dispose add cancellation, buffer disposal
 * and device unbinding.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Commu.Protocol;
using BradeZo.Model.Commu.Stream;
using BradeZo.Modules.Commu;
using BradeZo.Modules.Warning;
using BradeZo.View;
using BradeZo.View.Commu;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BradeZo.Viewer.View;

namespace BradeZo.Model.Commu.Stream
{
    public class Udp : ICommuMedia, IClient
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Uses the caller's member name by default; in this class only Working calls it, so other
        /// property changes raise no notification.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public ICommuInfo CommuInfo { get; set; } = new CommuInfo();
        public ParaCollection Paras { get; set; } = new ParaCollection();
        #region ----参数设置----

        /// <summary>
        /// Backing field of Working; set true by the receive loop and false by Close.
        /// </summary>
        bool working = false;
        public bool Enable { get; set; } = true;
        public string RemoteIP { get; set; } = @"192.168.1.1";
        /// <summary>
        /// Connect maps a port of -1 to 0 and an empty IP to IPAddress.Any, for both the remote and
        /// the local endpoint.
        /// </summary>
        public int RemotePort { get; set; } = 10000;
        public string LocalIP { get; set; } = @"192.168.1.1";
        public int LocalPort { get; set; } = 10000;

        public bool IsSimulator { get; set; } = false;

        /// <summary>
        /// Shared receive buffer: the loop appends each accepted datagram to RecvBuf and the
        /// protocol reads from it; ShutDown disposes it.
        /// </summary>
        public IDataContext<byte> Data { get; set; } = new DataContext<byte>(DataContext<byte>.BufferTypeEnum.ArrayBuffer, 1048576);
        /// <summary>
        /// Replaced at each Connect before the receive loop starts; Send passes its token, and
        /// ShutDown cancels and disposes the current one.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        #endregion
        #region ----初始化----
        public Udp()
        {
            // InitParas must run first, because the Get calls below look the parameters up by
            // name; the property defaults are then copied into them so the parameters start with
            // the same values.
            InitParas(this);

            Paras.Get<string>("远端服务器IP").SetValue(RemoteIP);
            Paras.Get<int>("远端服务器端口").SetValue(RemotePort);
            Paras.Get<string>("本地服务器IP").SetValue(LocalIP);
            Paras.Get<int>("本地服务器端口").SetValue(LocalPort);
            // A fresh device is made here and its Dev value is stored in the bound-device
            // parameter; Init later replaces Dev with whatever that parameter holds.
            Dev = new DevWithIpInfo();
            Paras.Get<DevWithIpInfo>("绑定设备").SetValue(Dev.Dev);
        }
        /// <summary>
        /// Registers five parameters with their editor controls: remote IP, remote port, local IP,
        /// local port and the bound device. These names are the keys later used by Get and Take, so
        /// they must match exactly.
        /// </summary>
        public static void InitParas(Udp server)
        {
            ParaCollection paras = server.Paras;
            paras.AddRange(new ParaValue<string>() { Name = "远端服务器IP", ControlType = typeof(TextBoxInputViewer) }, new ParaValue<int>() { Name = "远端服务器端口", ControlType = typeof(TextBoxInputViewer) }, new ParaValue<string>() { Name = "本地服务器IP", ControlType = typeof(TextBoxInputViewer) }, new ParaValue<int>() { Name = "本地服务器端口", ControlType = typeof(TextBoxInputViewer) }, new ParaValue<DevWithIpInfo>() { Name = "绑定设备", ControlType = typeof(SelecttedItemContainer) });
        }
        #endregion
        #region ----序列化与反序列化----
        /// <summary>
        /// Writes the identity fields, the concrete type's full name and the serialized parameters;
        /// the endpoint properties are not written on their own and travel only inside Paras.
        /// </summary>
        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("Name", Name));
            jobj.Add(new JProperty("Type", this.GetType().FullName));
            jobj.Add(new JProperty("Description", Description));
            jobj.Add(new JProperty("ProtocolScript", ProtocolScript));
            jobj.Add(new JProperty("CommuTypeName", CommuTypeName));
            jobj.Add(new JProperty("UID", UID));
            jobj.Add(new JProperty("Paras", Paras.Serialize()));
            return jobj;
        }

        /// <summary>
        /// Restores Paras first, then the identity fields; the endpoint properties are not updated
        /// here and keep their values until Init takes them from Paras. Each call adds this
        /// instance to Global.Instance.CommuEntitys.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            //处理绑定信息
            JToken jtparas = jobj["Paras"];
            Paras.Deserialize(null, jtparas as JObject);
            // A missing key makes the indexer return null and ToString then throws, so Name,
            // Description, ProtocolScript, CommuTypeName and UID must all be present.
            Name = jobj["Name"].ToString();
            Description = jobj["Description"].ToString();
            ProtocolScript = jobj["ProtocolScript"].ToString();
            CommuTypeName = jobj["CommuTypeName"].ToString();
            UID = jobj["UID"].ToObject<int>();
            Global.Instance.CommuEntitys.Add(this);
        }

        #endregion

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value does not change.
        /// </summary>
        public bool Working { get => working; set { working = value; OnPropertyChanged(nameof(Working)); } }
        public int UID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProtocolScript { get; set; }
        public IProtocol Protocol { get; set; }
        public ProtocolInitEntity ProtocolInitEntity { get; set; }
        public string CommuTypeName { get; set; }
        /// <summary>
        /// Null while no socket is open; Send and Close test it, and Connect builds a new socket
        /// only when it is null.
        /// </summary>
        public Socket Client { get; set; }
        /// <summary>
        /// Set true by the receive loop when a datagram arrives, not by Connect, and set false by
        /// Close.
        /// </summary>
        public bool Connectted { get; set; }
        public int DefaultBufferSize { get; set; }
        public DevWithIpInfo Dev { get; set; }

        #region ----事件处理----
        public event NetEvent SendDataEvent;
        public event NetEvent RecvDataEvent;
        public event NetEvent ClosedEvent;
        public event NetEvent ConnecttedEvent;
        public event NetEvent DisconnecttedEvent;

        #endregion
        #region ----通讯请求----
        /// <summary>
        /// Returns false until Connect has made a socket and remote endpoint. Empty data returns
        /// true without sending. Only the first len bytes are sent; the counter grows by len even
        /// when the send fails.
        /// </summary>
        public async Task<bool> Send(byte[] data, int len)
        {
            // Client is null before Connect and after Close; remoteEP stays null until the first
            // Connect.
            if (Client == null)
                return false;
            if (remoteEP == null)
                return false;
            if (data.Length != 0)
            {
                CommuInfo.CommuSendDataCount += len;
                try
                {
                    // AsMemory(0, len) throws if len exceeds data.Length; that exception, like a
                    // send error or cancellation, is caught below and reported as false.
                    await Client.SendToAsync(data.AsMemory(0, len), SocketFlags.None, remoteEP, cancellationTokenSource.Token);
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Signalled by SendDateEndCallback and by Close, so a thread waiting on it is also
        /// released when the socket closes.
        /// </summary>
        ManualResetEvent sendDone = new ManualResetEvent(false);
        /// <summary>
        /// Completion callback for the Begin/End send pattern: the socket comes from AsyncState,
        /// and EndSend finishes the operation before sendDone is signalled.
        /// </summary>
        protected virtual void SendDateEndCallback(IAsyncResult iar)
        {
            var so = (Socket)iar.AsyncState;
            if (iar.IsCompleted)
            {
                if (iar.AsyncState != null)
                    so.EndSend(iar);
                sendDone.Set();
            }
        }
        #endregion
        #region ----请求/释放连接----
        /// <summary>
        /// Serializes Close, so when two closes race, the second sees Client already null and
        /// returns without counting another disconnect.
        /// </summary>
        readonly object lockClient = new object();

        /// <summary>
        /// Being async void, Connect returns to its caller at its first pending await while the
        /// receive loop keeps running; the caller gets no task to await.
        /// </summary>
        public async void Connect()
        {
            // Closing first means a reconnect drops any previous socket, so the null test below
            // builds a new one.
            Close();
            try
            {
                if (Client == null)
                {
                    Client = new(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // The control code is IOC_IN | IOC_VENDOR | 12 = 0x80000000 | 0x18000000 |
                    // 0x0C = 0x9800000C, the Winsock SIO_UDP_CONNRESET code.
                    uint IOC_IN = 0x80000000;
                    uint IOC_VENDOR = 0x18000000;
                    uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
                    // Passing false turns off connection-reset reporting, so an ICMP
                    // port-unreachable reply to an earlier send does not make the pending receive
                    // fail with a SocketException, which would end the receive loop.
                    Client.IOControl((int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);
                    localEP = new IPEndPoint((string.IsNullOrEmpty(LocalIP) ? IPAddress.Any : IPAddress.Parse(LocalIP)), LocalPort != -1 ? LocalPort : 0);
                    Client.Bind(localEP);
                    // The remote endpoint is fixed here, so later changes to RemoteIP or
                    // RemotePort take effect only at the next Connect.
                    remoteEP = new IPEndPoint((string.IsNullOrEmpty(RemoteIP) ? IPAddress.Any : IPAddress.Parse(RemoteIP)), RemotePort != -1 ? RemotePort : 0);
                    // The Any address here makes the receive filter accept datagrams from every
                    // sender.
                    recvRemoteEP = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        // A new source for each connection, so a token that ShutDown already
                        // cancelled does not stop the next loop at once.
                        cancellationTokenSource = new CancellationTokenSource();
                        await DoReceiveAsync(this, Client, cancellationTokenSource.Token);
                    }
                    catch (Exception err)
                    {

                    }
                    CommuInfo.ConnectCount++;
                }
            }
            catch (Exception err)
            {
                // Failures while creating, configuring or binding the socket are reported as a
                // warning rather than thrown.
                DWarningHelper.WarningFactory(WarningTypeEnum.Warning, "UDP服务错误", "系统", err.Message);
            }
        }

        /// <summary>
        /// Passed to every ReceiveFromAsync as the template for the sender's address; the actual
        /// sender comes back in the result.
        /// </summary>
        private readonly static IPEndPoint _blankEndpoint = new IPEndPoint(IPAddress.Any, 0);
        /// <summary>
        /// Runs until the token is cancelled or the socket fails or is disposed. Each datagram
        /// marks the parent Working and Connectted. When it passes the sender filter, it is
        /// counted, appended to Data.RecvBuf, recorded by the monitor, handed to the protocol and
        /// raised as RecvDataEvent, in that order.
        /// </summary>
        private static async Task DoReceiveAsync(Udp parent, Socket udpSocket, CancellationToken cancelToken)
        {
            // A pinned buffer reused for every receive; each datagram is copied out with ToArray
            // before the next receive overwrites it.
            var buffer = GC.AllocateArray<byte>(65527, true);
            Memory<byte> bufferMem = buffer.AsMemory<byte>();
            while (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    var result = await udpSocket.ReceiveFromAsync(bufferMem, SocketFlags.None, _blankEndpoint);
                    var data = bufferMem.Slice(0, result.ReceivedBytes).ToArray();
                    int recv = result.ReceivedBytes;
                    var remoteEP = result.RemoteEndPoint;
                    parent.Working = true;
                    parent.Connectted = true;
                    // recvRemoteEP holds IPAddress.Any from Connect, so the second test passes for
                    // any sender and every datagram is accepted.
                    if (CommuHelper.IsEquals(remoteEP, parent.recvRemoteEP, false) || ((parent.recvRemoteEP as IPEndPoint).Address == IPAddress.Any))
                    {
                        parent.CommuInfo.CommuRecvDataCount += recv;
                        // Appended before RecvData runs, so the protocol reads the accumulated
                        // buffer rather than this datagram alone.
                        parent.Data.RecvBuf.Append(data, recv);
                        if (parent.Protocol?.MonitorManager != null) parent.Protocol.MonitorManager.AddRecord(data, PacketTypeEnum.ReceiveOrVisit, parent.Dev);
                        try
                        {
                            // Protocol exceptions are caught so one bad packet does not stop the
                            // loop, and RecvDataEvent still fires afterwards.
                            parent.Protocol?.RecvData(parent, parent.Dev, parent.Data.RecvBuf);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHelper.ToExceptionString(ex);
                        }
                        // Handlers get another copy of the datagram, separate from the array the
                        // monitor recorded.
                        parent.RecvDataEvent?.Invoke(parent, new NetEventArgs() { Data = data.ToArray() });
                    }
                }
                catch (SocketException ex)
                {
                    // A socket error, for example after Close, ends the loop; other exceptions
                    // are logged below and the loop keeps receiving.
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Any other error is logged, and the loop receives again.
                    SLogHelper.SLogCreate($"Udp客户端接收异常: {ex.Message}", SLogTypeEnum.Warning, SLogSourceEnum.Commu);
                }
            }
        }
        public string BindingIP { get; set; }
        public int BindingPort { get; set; }
        /// <summary>
        /// Under lockClient, it counts a disconnect, shuts down and disposes the socket, which ends
        /// a pending receive, then resets Connectted, Working and Client and raises ClosedEvent
        /// inside the lock. It returns at once when no socket is open. The cancellation token is
        /// not touched here; ShutDown cancels it separately.
        /// </summary>
        public void Close()
        {
            lock (lockClient)
            {
                if (Client == null)
                    return;
                CommuInfo.DisconnectCount++;
                try
                {
                    // Errors here are swallowed so that disposal and the state reset below still
                    // run.
                    Client.Shutdown(SocketShutdown.Both);
                }
                catch (Exception err)
                {

                }
                try
                {
                    Client.Close();
                    Client.Dispose();
                    Client.Disconnect(true);
                }
                catch (Exception err)
                {

                }
                SLogHelper.SLogCreate($"Udp客户端关闭", SLogTypeEnum.Warning, SLogSourceEnum.Commu);
                sendDone.Set();
                Connectted = false;
                Working = false;
                Client = null;
                ClosedEvent?.Invoke(this, new NetEventArgs());
            }
        }
        #endregion
        #region ----接口实现----
        /// <summary>
        /// Rebuilds the protocol and reconnects. It unregisters the old protocol's maps and
        /// disposes it, resolves ProtocolScript, copies the parameters into the endpoint
        /// properties, updates the bound device, then calls Connect and binds the device. The
        /// parameters must be read before Connect, because Connect builds its endpoints from these
        /// properties.
        /// </summary>
        public void Init()
        {
            if (Protocol != null)
            {
                Protocol.Maps.Foreach(map =>
                {
                    if (map == null) return;
                    map.UnRegisterSelf();
                });
                Protocol.Dispose();
                Protocol = null;
            }
            // A registered init entity for the script is cloned for this instance and loaded;
            // otherwise the script is resolved to a local protocol type, and Protocol stays null
            // when none matches.
            var pos = ProtocolInitCollection.Instance[ProtocolScript];
            if (pos != null)
                ProtocolInitEntity = pos.Clone(this);
            else
                ProtocolInitEntity = null;
            if (ProtocolInitEntity != null)
            {
                ProtocolInitEntity.Load(this);
                Protocol = ProtocolInitEntity.ProtocolInitObject;
            }
            else
            {
                var type = ProtocolHelper.GetProtocolType(ProtocolScript);
                Protocol = type == null ? null : ProtocolHelper.CreateLocalProtocol(type, this);
            }
            RemoteIP = Paras.Take<string>("远端服务器IP");
            RemotePort = Paras.Take<int>("远端服务器端口");
            LocalIP = Paras.Take<string>("本地服务器IP");
            LocalPort = Paras.Take<int>("本地服务器端口");


            // Dev is replaced by the parameter's value and may be null; a non-null device gets the
            // local IP and port, not the remote ones.
            Dev = Paras.Take<DevWithIpInfo>("绑定设备");
            if (Dev != null)
            {
                Dev.IP = LocalIP;
                Dev.Port = LocalPort;
                Dev.Commu = this;
            }
            Dev?.TryDeserialize();
            // Connect is async void and returns at its first pending await, so device binding
            // follows straight after it.
            Connect();
            // The list holds Dev even when Dev is null.
            CommuHelper.BindingDevs(this, new System.Collections.Generic.List<DevWithIpInfo>() { Dev });
        }
        /// <summary>
        /// Cancels the receive token before Close so the loop's while test also ends it. It then
        /// disposes the source, closes the socket, disposes Data and unbinds Dev. A later Send
        /// returns false because Client is null.
        /// </summary>
        public void ShutDown()
        {
            try
            {
                cancellationTokenSource.Cancel();
            }
            catch { }
            cancellationTokenSource.Dispose();
            Close();
            Data.Dispose();
            CommuHelper.UnbindingDevs(this, new System.Collections.Generic.List<DevWithIpInfo>() { Dev });
        }
        /// <summary>
        /// Detaches this instance's init entity from the entity it was cloned from, unregisters the
        /// protocol maps and shuts down. The protocol is disposed last, after the socket and loop
        /// have been stopped.
        /// </summary>
        public void Dispose()
        {
            if (ProtocolInitEntity?.CloneFrom != null)
            {
                // Children holds tuples; each tuple whose first item is this entity is removed.
                var cl = ProtocolInitEntity.CloneFrom.Children
                    .Where(x => x.Item1 == ProtocolInitEntity).ToList();
                ProtocolInitEntity.CloneFrom.Children.RemoveRange(cl);
            }
            Protocol?.Maps.Foreach(map =>
                {
                    if (map == null) return;
                    map.UnRegisterSelf();
                });
            ShutDown();
            Protocol?.Dispose();
        }
        /// <summary>
        /// The returned task is not awaited, so the send result is discarded.
        /// </summary>
        public void TestSendData(string str)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            Send(bytes, bytes.Length);
        }
        /// <summary>
        /// Blocks on the async Send through Result. length only rules out zero, and the whole byte
        /// array is sent; data of any other type returns false. The monitor records the packet only
        /// after a successful send, tagged with this instance's Dev rather than the dev argument.
        /// </summary>
        public bool SendData<T>(IDevInfo dev, T data, int length)
        {
            if (length == 0)
            {
                return false;
            }
            else if (data is byte[] bytes)
            {
                var ret = Send(bytes, bytes.Length);
                if (ret.Result)
                {
                    if (Protocol?.MonitorManager != null) Protocol.MonitorManager.AddRecord(bytes, PacketTypeEnum.TransmitOrCallAPI, Dev);
                }
                return ret.Result;
            }
            return false;
        }
        /// <summary>
        /// Resolves the owner to its device through CommuHelper and forwards the call; a zero
        /// length returns false before the lookup.
        /// </summary>
        public bool SendData<T>(ICommuOwner owner, T data, int length)
        {
            if (length == 0)
            {
                return false;
            }
            else
            {
                var dev = CommuHelper.GetDevInfo(this, owner);
                return SendData(dev, data, length);
            }
        }
        /// <summary>
        /// Set by Connect; Close does not clear these three endpoints.
        /// </summary>
        private EndPoint localEP = null;
        private EndPoint remoteEP= null;
        private EndPoint recvRemoteEP = null;

        /// <summary>
        /// Separate from Data.RecvBuf, which is the buffer the receive loop fills.
        /// </summary>
        protected byte[] RecvBuf { get; set; } = new byte[1048576];
        #endregion

        bool IClient.Send(byte[] data, int len)
        {
            // Run off the caller's context, so a caller on the UI thread cannot deadlock on the
            // awaited send.
            return Task.Run(() => Send(data, len)).GetAwaiter().GetResult();
        }
    }
}
