/*
 * Runs one outgoing TCP connection: it connects asynchronously to RemoteIP:RemotePort, optionally
 * binding a local address or port first, and keeps the link alive with a background loop that
 * retries every 500 ms. Init copies the editable Paras values into properties, builds the
 * protocol, calls Connect and starts that loop. ShutDown and Dispose stop it. Connect parks a
 * pending socket in clientTest. ConnectedCallback promotes it to Client and starts a receive
 * chain, in which ReceiveDataCallback hands each chunk to Data, the protocol and listeners and
 * then re-arms itself. Every socket failure ends in Close, which resets Client, Connectted,
 * Working and clientTest under lockClient.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Commu.Protocol;
using BradeZo.Modules.Commu;
using BradeZo.View.Commu;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BradeZo.Model.Commu.Stream
{
    public class TcpClient : BradeZo.Model.Commu.Stream.IClient, ICommuMedia, ICommuConfig, ISerialize, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name when the argument is
        /// omitted.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public ICommuInfo CommuInfo { get; set; } = new CommuInfo();

        /// <summary>
        /// Holds the five settings defined in InitParas, keyed by their names. Init overwrites
        /// RemoteIP, RemotePort, BindingIP, BindingPort and Dev from here, so a property set
        /// directly without updating Paras is lost on the next Init.
        /// </summary>
        public ParaCollection Paras { get; set; } = new ParaCollection();
        private bool working = false;

        public bool Enable { get; set; } = true;

        public string RemoteIP { get; set; } = "192.168.1.1";
        public int RemotePort { get; set; } = 10000;

        public string BindingIP { get; set; } = "192.168.1.2";
        /// <summary>
        /// -1 means no fixed local port is bound.
        /// </summary>
        public int BindingPort { get; set; } = -1;

        public bool IsSimulator { get; set; } = false;

        /// <summary>
        /// Accumulates received bytes across reads in a 1 MiB array buffer; the protocol parses
        /// from this buffer rather than from single chunks.
        /// </summary>
        public IDataContext<byte> Data { get; set; } = new DataContext<byte>(DataContext<byte>.BufferTypeEnum.ArrayBuffer, 1048576);
        /// <summary>
        /// Serializes Connect and Close so the Client socket is never swapped and torn down at the
        /// same time.
        /// </summary>
        readonly object lockClient = new object();

        /// <summary>
        /// Scratch buffer that every BeginReceive fills; each chunk is copied out before the next
        /// receive is armed, because the next read overwrites it.
        /// </summary>
        protected byte[] RecvBuf { get; set; } = new byte[1048576];

        ManualResetEvent sendDone = new ManualResetEvent(false);

        /// <summary>
        /// Non-null while a connect attempt is in flight, which stops Connect from starting a
        /// second one; it is cleared on success, on failure and in Close.
        /// </summary>
        Socket clientTest = null;

        Task keepTask = null;
        CancellationTokenSource cancellationTokenSource = null;
        /// <summary>
        /// Set only by ShutDown and checked by the reconnect loop in Init to end it.
        /// </summary>
        bool breakFlag = false;
        /// <summary>
        /// Registers the parameter definitions, then seeds them with the property defaults so a
        /// fresh instance serializes a complete endpoint.
        /// </summary>
        public TcpClient()
        {
            InitParas(this);

            Paras.Get<string>("远端服务器IP").SetValue(RemoteIP);
            Paras.Get<int>("远端服务器端口").SetValue(RemotePort);
            Paras.Get<string>("绑定本地IP").SetValue(BindingIP);
            Paras.Get<int>("绑定本地端口").SetValue(BindingPort);

            Dev = new DevWithIpInfo();
            Paras.Get<DevWithIpInfo>("绑定设备").SetValue(Dev.Dev);
        }

        /// <summary>
        /// Appends the five parameter definitions to the client's collection; their names are the
        /// keys used by Get in the constructor and Take in Init, so a rename here must be matched
        /// there.
        /// </summary>
        public static void InitParas(TcpClient server)
        {
            ParaCollection paras = server.Paras;
            Para[] ps = new Para[]{
                                    new ParaValue<string>()  { Name = "远端服务器IP", ControlType = typeof(TextBoxInputViewer) },
                                    new ParaValue<int>()     { Name = "远端服务器端口", ControlType = typeof(TextBoxInputViewer) },
                                    new ParaValue<string>()  { Name = "绑定本地IP", ControlType = typeof(TextBoxInputViewer) },
                                    new ParaValue<int>()     { Name = "绑定本地端口", ControlType = typeof(TextBoxInputViewer) },
                                    new ParaValue<DevWithIpInfo>() { Name = "绑定设备", ControlType = typeof(SelecttedItemContainer) }
                                   };
            paras.AddRange(ps);
        }

        /// <summary>
        /// The endpoint and device settings are written only inside Paras, not as top-level JSON
        /// properties.
        /// </summary>
        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("Name", Name));
            jobj.Add(new JProperty("Type", GetType().FullName));
            jobj.Add(new JProperty("Description", Description));
            jobj.Add(new JProperty("ProtocolScript", ProtocolScript));
            jobj.Add(new JProperty("CommuTypeName", CommuTypeName));
            jobj.Add(new JProperty("UID", UID));

            jobj.Add(new JProperty("Paras", Paras.Serialize()));
            return jobj;
        }

        /// <summary>
        /// Paras is restored before the identity fields. Every key must be present: a missing key
        /// makes the indexer return null, and ToString or ToObject then throws. The instance is
        /// then added to the global entity list.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {

            JToken token = jobj["Paras"];

            Paras.Deserialize(null, (JObject)token);

            Name = jobj["Name"].ToString();
            Description = jobj["Description"].ToString();
            ProtocolScript = jobj["ProtocolScript"].ToString();
            CommuTypeName = jobj["CommuTypeName"].ToString();
            UID = jobj["UID"].ToObject<int>();

            Global.Instance.CommuEntitys.Add(this);
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool Working { get => working; set { working = value; OnPropertyChanged(nameof(Working)); } }
        public int UID { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }

        public string ProtocolScript { get; set; }
        public IProtocol Protocol { get; set; }
        public ProtocolInitEntity ProtocolInitEntity { get; set; }
        public string CommuTypeName { get; set; }

        public Socket Client { get; set; }
        /// <summary>
        /// Set true only in ConnectedCallback and false only in Close.
        /// </summary>
        public bool Connectted { get; set; }
        public int DefaultBufferSize { get; set; }
        public DevWithIpInfo Dev { get; set; }



        public event NetEvent ConnecttedEvent;
        public event NetEvent DisconnecttedEvent;


        public event NetEvent SendDataEvent;
        public event NetEvent RecvDataEvent;
        public event NetEvent ClosedEvent;


        /// <summary>
        /// Returns false for null or empty data and when no live socket exists. A true result means
        /// only that the send was queued; completion is handled in SendDateEndCallback. len must
        /// not exceed data.Length.
        /// </summary>
        public bool Send(byte[] data, int len)
        {
            if (data == null || data.Length == 0)
                return false;

            if (Connectted == false)
                return false;

            if (Client == null || Client.Connected == false)
                return false;

            // Counted before sending, so bytes from a send that later fails are still included.
            CommuInfo.CommuSendDataCount += len;
            try
            {
                Client.BeginSend(data, 0, len, SocketFlags.None, new AsyncCallback(SendDateEndCallback), Client);
                return true;
            }
            catch (SocketException e)
            {
                // A synchronous socket error is treated as a lost connection.
                DisconnecttedEvent?.Invoke(this, new NetEventArgs() { Message = e.Message });
                Close();
                return false;
            }
        }
        /// <summary>
        /// On an EndSend failure the link is closed and SendDataEvent is not raised.
        /// </summary>
        protected virtual void SendDateEndCallback(IAsyncResult iar)
        {
            Socket client = (Socket)iar.AsyncState;
            try
            {
                client.EndSend(iar);
            }
            catch (Exception e)
            {
                DisconnecttedEvent?.Invoke(this, new NetEventArgs() { ExitType = ExitTypeEnum.Exception, Message = e.Message });
                Close();
                return;
            }
            SendDataEvent?.Invoke(this, new NetEventArgs() { });
        }
        /// <summary>
        /// Poll(0, SelectRead) returns true both when data is waiting and when the peer has closed.
        /// A one-byte Peek tells them apart: 0 bytes means an orderly close. Peek leaves pending
        /// data in the socket for the receive chain. Any exception counts as disconnected.
        /// </summary>
        public bool ConnecttedDetect
        {
            get
            {
                if (Client == null || !Client.Connected)
                    return false;

                try
                {
                    if (Client != null && Client.Connected)
                    {
                        if (Client.Poll(0, SelectMode.SelectRead))
                        {
                            byte[] buff = new byte[1];
                            if (Client.Receive(buff, SocketFlags.Peek) == 0)
                            {
                                // Client disconnected
                                return false;
                            }
                            return true;
                        }
                        return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }
        public void Connect()
        {
            // Connectted being true also triggers Close, so calling Connect on a live link tears
            // it down and reconnects.
            if (Connectted == true || (Client != null && !Client.Connected) || ConnecttedDetect == false)
                Close();

            lock (lockClient)
            {
                if (Client != null)
                {
                    try
                    {
                        Client.Shutdown(SocketShutdown.Both);
                        Client.Close();
                        Client.Dispose();
                    }
                    catch (Exception e)
                    {

                    }

                    Client = null;
                }

                try
                {
                    // While an attempt is pending, a call does nothing further; the reconnect loop
                    // relies on this to avoid piling up sockets.
                    if (clientTest == null)
                    {
                        clientTest = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                        clientTest.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                        // A zero linger timeout makes Close reset the connection at once,
                        // discarding unsent data.
                        clientTest.LingerState = new LingerOption(true, 0);
                        IPEndPoint ipe = new IPEndPoint(IPAddress.Parse(RemoteIP), RemotePort);

                        try
                        {
                            // A fixed port is bound only when StreamHelper.DetectPort accepts it.
                            if (BindingPort != -1 && StreamHelper.DetectPort(BindingPort))
                            {
                                IPEndPoint localEndPoint = new IPEndPoint(!string.IsNullOrEmpty(BindingIP) ? IPAddress.Parse(BindingIP) : IPAddress.Any, BindingPort);
                                clientTest.Bind(localEndPoint);
                            }
                            else
                            {
                                // For example, with BindingPort 5000 rejected by DetectPort, this
                                // round is abandoned without connecting, and the loop tries again
                                // 500 ms later.
                                if (BindingPort != -1 && !StreamHelper.DetectPort(BindingPort))
                                {
                                    clientTest = null;
                                    return;
                                }
                                else
                                if (!string.IsNullOrEmpty(BindingIP))
                                {
                                    // Port 0 pins the source address but lets the OS choose the
                                    // port.
                                    IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(BindingIP), 0);
                                    clientTest.Bind(localEndPoint);
                                }
                            }
                        }
                        catch (Exception e)
                        {

                        }

                        clientTest.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
                        clientTest.NoDelay = true;

                        // The lock is released before the connect completes in ConnectedCallback.
                        clientTest.BeginConnect(ipe, new AsyncCallback(ConnectedCallback), clientTest);
                    }
                }
                catch
                {
                    clientTest?.Close();
                    clientTest = null;
                }
            }

        }

        /// <summary>
        /// ConnectCount is incremented before EndConnect, so failed attempts are counted too.
        /// Client and Connectted are set before the events fire, so handlers can already Send;
        /// receiving starts only after ConnecttedEvent handlers return. A failure raises no event
        /// and only frees the socket and clientTest for a retry.
        /// </summary>
        protected virtual void ConnectedCallback(IAsyncResult iar)
        {

            Socket t_client = (Socket)iar.AsyncState;


            try
            {
                CommuInfo.ConnectCount++;

                t_client.EndConnect(iar);
                Client = t_client;
                Connectted = true;
                Dev?.Dev?.ConnecttedCallback(Dev?.Dev, this);

                ConnecttedEvent?.Invoke(this, new NetEventArgs() { });

                t_client.BeginReceive(RecvBuf, 0, RecvBuf.Length, SocketFlags.None,
                        new AsyncCallback(ReceiveDataCallback), t_client);

                Working = true;

                clientTest = null;
            }
            catch (Exception e)
            {
                clientTest = null;
                if (t_client != null)
                {
                    try
                    {
                        t_client.Close();
                        t_client.Dispose();
                    }
                    catch
                    {

                    }
                }

            }
        }

        /// <summary>
        /// Each completion handles one chunk and arms the next read, so at most one receive is
        /// outstanding per socket.
        /// </summary>
        protected virtual void ReceiveDataCallback(IAsyncResult iar)
        {
            Socket t_client = (Socket)iar.AsyncState;
            if (t_client == null)
                return;

            if (t_client != null)
            {
                try
                {
                    int len = t_client.EndReceive(iar);

                    CommuInfo.CommuRecvDataCount += len;
                    // A zero-length read is the peer's orderly shutdown.
                    if (len == 0)
                    {
                        DisconnecttedEvent?.Invoke(this, new NetEventArgs() { ExitType = ExitTypeEnum.Normal });
                        Close();
                        return;
                    }


                    // Copies only the first len bytes; a 5-byte read yields a 5-element array,
                    // whatever remains in RecvBuf from earlier reads.
                    byte[] t = (from a in RecvBuf select a).Take(len).ToArray();

                    Data.RecvBuf.Append(t, len);

                    Protocol?.MonitorManager?.AddRecord(t, PacketTypeEnum.ReceiveOrVisit, Dev);

                    try
                    {
                        // Protocol exceptions are swallowed so a bad packet does not stop the
                        // receive chain.
                        Protocol?.RecvData(this, Dev, Data.RecvBuf);
                    }
                    catch (Exception e)
                    {
                        e.ToExceptionString();
                    }

                    // 触发 接受数据事件
                    RecvDataEvent?.Invoke(this, new NetEventArgs() { Data = t });

                    try
                    {
                        lock (this)
                        {
                            // Re-armed only after the protocol and RecvDataEvent handlers return,
                            // so slow handlers delay the next read.
                            t_client.BeginReceive(RecvBuf, 0, RecvBuf.Length, SocketFlags.None,
                        new AsyncCallback(ReceiveDataCallback), t_client);
                        }

                    }
                    catch (Exception e)
                    {
                        DisconnecttedEvent?.Invoke(this, new NetEventArgs() { ExitType = ExitTypeEnum.Exception, Message = e.Message });
                        Close();
                        return;
                    }


                }
                catch (SocketException e)
                {
                    // A reset or any other socket error ends the connection.
                    DisconnecttedEvent?.Invoke(this, new NetEventArgs() { ExitType = ExitTypeEnum.Exception, Message = e.Message });
                    Close();
                }
                catch (ObjectDisposedException e)
                {
                    DisconnecttedEvent?.Invoke(this, new NetEventArgs() { ExitType = ExitTypeEnum.Exception, Message = e.Message });
                    Close();
                }

            }

        }


        /// <summary>
        /// The device callback runs before the Client check, so it fires on every call, including
        /// repeated ones with no socket.
        /// </summary>
        public void Close()
        {
            Dev?.Dev?.DisconnecttedCallback(Dev?.Dev, this);

            lock (lockClient)
            {
                if (Client == null)
                    return;

                // Counted only when a socket existed to close.
                CommuInfo.DisconnectCount++;

                try
                {
                    Client.Shutdown(SocketShutdown.Both);
                    Client.Disconnect(true);
                    Client.Close();
                    Client.Dispose();
                }
                catch (Exception e)
                {

                }
                // State is reset even if shutdown threw; clearing clientTest also lets a fresh
                // attempt start.
                Connectted = false;
                Working = false;
                Client = null;
                clientTest = null;
                // Raised while lockClient is held.
                ClosedEvent?.Invoke(this, new NetEventArgs() { });
            }

        }
        /// <summary>
        /// Order matters: the old protocol's maps are unregistered and the protocol is disposed, a
        /// new protocol is built, the settings are reloaded from Paras, Connect runs and a new
        /// reconnect loop starts. A registered init entity for ProtocolScript is cloned for this
        /// client first; otherwise a local protocol type is looked up by name, and Protocol stays
        /// null if neither exists.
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

            ProtocolInitEntity entity = ProtocolInitCollection.Instance[ProtocolScript];
            if (entity != null)
                ProtocolInitEntity = entity.Clone(this);
            else
                ProtocolInitEntity = null;

            if (ProtocolInitEntity != null)
            {
                ProtocolInitEntity.Load(this);
                Protocol = ProtocolInitEntity.ProtocolInitObject;
            }
            else
            {
                Type tp = ProtocolHelper.GetProtocolType(ProtocolScript);
                Protocol = tp == null ? null : ProtocolHelper.CreateLocalProtocol(tp, this);
            }

            if (keepTask != null)
                cancellationTokenSource.Cancel();



            RemoteIP = Paras.Take<string>("远端服务器IP");
            RemotePort = Paras.Take<int>("远端服务器端口");
            BindingIP = Paras.Take<string>("绑定本地IP");
            BindingPort = Paras.Take<int>("绑定本地端口");

            // The bound device receives this endpoint and a back-reference to this client.
            Dev = Paras.Take<DevWithIpInfo>("绑定设备");
            if (Dev != null)
            {
                Dev.IP = RemoteIP;
                Dev.Port = RemotePort;
                Dev.Commu = this;
            }
            // Cleared before the new loop starts so a previous ShutDown does not stop it at once.
            breakFlag = false;
            Dev?.TryDeserialize();
            Connect();

            cancellationTokenSource = new CancellationTokenSource();
            // Every 500 ms it calls Connect whenever the link looks down. While an attempt is
            // pending, Connect returns because clientTest is set. The loop exits only when
            // breakFlag is seen.
            keepTask = Task.Run(async () =>
            {
                while (true)
                {
                    if (Connectted == false || (Client != null && !Client.Connected) || ConnecttedDetect == false)
                        Connect();
                    if (breakFlag)
                        break;

                    await Task.Delay(500);
                }

            }, cancellationTokenSource.Token);

            // The device is bound after the connect has been started, not after it completes.
            CommuHelper.BindingDevs(this, new System.Collections.Generic.List<DevWithIpInfo>() { Dev });

        }
        /// <summary>
        /// The loop exits at its next breakFlag check. Close drops the socket, Data is disposed,
        /// and the device is unbound.
        /// </summary>
        public void ShutDown()
        {
            breakFlag = true;
            cancellationTokenSource?.Cancel();
            Close();
            Data.Dispose();
            CommuHelper.UnbindingDevs(this, new System.Collections.Generic.List<DevWithIpInfo>() { Dev });


        }

        /// <summary>
        /// Detaches this client's cloned init entity from its source's Children, unregisters the
        /// maps, shuts the link down, and disposes the protocol last so shutdown can still reach
        /// it.
        /// </summary>
        public void Dispose()
        {
            if (ProtocolInitEntity?.CloneFrom != null)
            {
                var inits = ProtocolInitEntity.CloneFrom.Children.Where(x => x.Item1 == ProtocolInitEntity).ToList();
                ProtocolInitEntity.CloneFrom.Children.RemoveRange(inits);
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

        public void TestSendData(string str)
        {
            // Encodes the text as UTF-8 and sends every byte.
            byte[] t = Encoding.UTF8.GetBytes(str);
            Send(t, t.Length);
        }
        /// <summary>
        /// Only byte[] payloads are sent; any other T returns false. length is checked only for
        /// zero, and the whole array is sent. A payload is recorded in the monitor only when the
        /// send was queued.
        /// </summary>
        public bool SendData<T>(IDevInfo dev, T data, int length)
        {
            if (length == 0)
                return false;
            if (data is byte[] arr)
            {
                bool flag = Send(arr, arr.Length);
                if (flag)
                {
                    Protocol?.MonitorManager?.AddRecord(arr, PacketTypeEnum.TransmitOrCallAPI, Dev);
                }
                return flag;
            }
            return false;
        }

        public bool SendData<T>(ICommuOwner owner, T data, int length)
        {
            if (length == 0)
                return false;

            // Resolves the owner to its device through CommuHelper, then sends through the device
            // overload.
            DevWithIpInfo dev = CommuHelper.GetDevInfo(this, owner);
            return SendData<T>(dev, data, length);
        }

    }


}
