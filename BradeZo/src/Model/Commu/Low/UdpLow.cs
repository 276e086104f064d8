/*
 * Wraps a single UDP socket that binds to LocalIP/LocalPort, sends datagrams to a fixed remote
 * endpoint and raises RecvDataEvent for each datagram it accepts. Connect closes any previous
 * socket, creates and binds a new one, then stays inside DoReceiveAsync until that loop ends. Send
 * uses the socket and remote endpoint that Connect left behind. ShutDown cancels the loop's token
 * and then calls Close, which disposes the socket so the pending receive fails and the loop exits.
 * Client, Connectted and the token source are shared between the caller's thread and the receive
 * loop.
 */
using BradeZo.Model.Commu.Stream;
using BradeZo.Modules;
using BradeZo.Modules.Warning;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BradeZo.Model.Commu.Low
{
    /// <summary>
    /// UDP包的封装和解析模块
    /// </summary>
    public class UdpLow
    {   
        /// <summary>
        /// 服务器IP
        /// </summary>
        public string RemoteIP { set; get; } = null;
        /// <summary>
        /// 服务器端口
        /// </summary>
        public int RemotePort { set; get; } = -1;

        public string LocalIP { set; get; } = null;

        public int LocalPort { set; get; } = -1;

        /// <summary>
        /// Connect replaces this before each receive loop and ShutDown disposes it. Send passes the
        /// same token, so cancelling it also aborts pending sends.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private readonly object lockClient = new object();

        protected byte[] RecvBuf { set; get; } = new byte[1024 * 1024];

        EndPoint localEP = null;

        EndPoint remoteEP = null;


        /// <summary>
        /// Sender filter for incoming datagrams. Connect sets it to Any:0, and an Any address lets
        /// every sender through in DoReceiveAsync.
        /// </summary>
        EndPoint recvRemoteEP = null;

        ManualResetEvent sendDone = new ManualResetEvent(false);


        public UdpLow()
        {
        }

        /// <summary>
        /// 获取或设置<see cref="Socket"/>终结点
        /// </summary>
        /// <value>
        /// Socket终结点
        /// </value>
        public Socket Client { get; set; }

        /// <summary>
        /// 设备是否已激活
        /// </summary>
        public bool Connectted { set; get; }

        /// <summary>
        /// 接收数据事件
        /// </summary>
        public event RecvDataEventHandler RecvDataEvent;

        /// <summary>
        /// 发送数据事件
        /// </summary>
        public event NetEvent SendDataEvent;

        /// <summary>
        /// 客户端与服务器断开连接事件
        /// </summary>
        public event NetEvent ClosedEvent;

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data">待发送的数据</param>
        /// <param name="len">待发送的数据字节数</param>
        public async Task<bool> Send(byte[] data, int len)
        {
            // Send returns false until Connect has created both the socket and remoteEP. Only the
            // first len bytes of data are sent; a len beyond data.Length makes AsMemory throw, and
            // the catch turns that into false.
            if (Client == null)
                return false;
            if (remoteEP == null)
                return false;
            if (data.Length != 0)
            {
                try
                {

                    await Client.SendToAsync(data.AsMemory(0, len), SocketFlags.None, remoteEP, cancellationTokenSource.Token);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 作为客户端连接
        /// </summary>
        public async void Connect()
        {
            // Any earlier socket is closed first, which raises ClosedEvent and leaves Client null,
            // so the block below builds a fresh socket.
            Close();

            try
            {
                if (Client == null)
                {
                    Client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    const uint IOC_IN = 0x80000000;
                    const uint IOC_VENDOR = 0x18000000;
                    const uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
                    // Turns off the Windows SIO_UDP_CONNRESET behaviour (flag value 0). An ICMP
                    // port-unreachable reply to an earlier send then no longer surfaces as a
                    // ConnectionReset SocketException, which would end the receive loop.
                    this.Client.IOControl(unchecked((int)SIO_UDP_CONNRESET), new[] { Convert.ToByte(false) }, null);

                    localEP = new IPEndPoint(string.IsNullOrEmpty(LocalIP) ? IPAddress.Any : IPAddress.Parse(LocalIP), LocalPort != -1 ? LocalPort : 0);
                    this.Client.Bind(localEP);

                    remoteEP = new IPEndPoint(string.IsNullOrEmpty(RemoteIP) ? IPAddress.Any : IPAddress.Parse(RemoteIP), RemotePort != -1 ? RemotePort : 0);
                    recvRemoteEP = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        cancellationTokenSource = new CancellationTokenSource();

                        // This await lasts as long as the loop runs, so this async void method
                        // only completes after the socket is closed or the token is cancelled.
                        // Callers regain control at the first receive that has to wait.
                        await DoReceiveAsync(this, Client, cancellationTokenSource.Token);
                    }
                    catch (Exception e)
                    {
                        var ex = e;
                    }
                }



            }
            catch(Exception e)
            {
                var ex = e;

                // Failures in socket creation, the ioctl, bind or address parsing (for example an
                // unparsable LocalIP) are reported as a warning and not rethrown. An exception
                // escaping an async void method would not reach the caller.
                DWarningHelper.WarningFactory(WarningTypeEnum.Warning, "UDP服务错误", "系统",
                    ex.Message, null);
            }

        }

        /// <summary>
        /// Static loop that reads datagrams until the token is cancelled or the socket fails,
        /// passing each accepted one to the parent's RecvDataEvent.
        /// </summary>
        private async static Task DoReceiveAsync(UdpLow parent, Socket udpSocket,  CancellationToken cancelToken)
        {
            // One pinned buffer is allocated per loop and reused for every receive. Each
            // datagram's bytes are copied out before the event is raised, so the next receive
            // cannot overwrite what handlers hold.
            var buffer = GC.AllocateArray<byte>(65527, true);
            var bufferMem = buffer.AsMemory();
            while (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    var result = await udpSocket.ReceiveFromAsync(bufferMem, SocketFlags.None, _blankEndpoint);
                    var data = bufferMem.Slice(0, result.ReceivedBytes).ToArray();
                    int recv = result.ReceivedBytes;
                    var remoteEP = result.RemoteEndPoint;
                    // Connectted becomes true on the first datagram, not at bind time.
                    parent.Connectted = true;
                    // Forwards a datagram when its sender matches recvRemoteEP, or any datagram
                    // when recvRemoteEP has the Any address, as Connect sets it.
                    if (CommuHelper.IsEquals(remoteEP, parent.recvRemoteEP, false) || ((parent.recvRemoteEP as IPEndPoint).Address == IPAddress.Any))
                    {
                        parent.RecvDataEvent?.Invoke(parent, new RecvDataEventArgs((remoteEP as IPEndPoint).Address.ToString(), 
                            (remoteEP as IPEndPoint).Port, data.ToArray()));
                    }
                }
                catch(SocketException)
                {
                    // Any SocketException ends the loop for good. Other exceptions are logged
                    // below and the loop keeps receiving.
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    SLogHelper.SLogCreate($"Udp接收异常: {ex.Message}", SLogTypeEnum.Warning, SLogSourceEnum.Commu);
                }

            }
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public void Close()
        {
            // Close calls are serialised through lockClient. A second call finds Client null and
            // returns without raising ClosedEvent again.
            lock (lockClient)
            {
                if (Client == null)
                    return;
                try
                {
                    Client.Shutdown(SocketShutdown.Both);
                    Client.Close();
                    Client.Dispose();

                    Client.Disconnect(true);
                }
                catch (Exception)
                {
                }
                sendDone.Set();

                Connectted = false;
                Client = null;
                // ClosedEvent handlers run while lockClient is still held.
                ClosedEvent?.Invoke(this, new NetEventArgs());
            }
        }

        //读取基类并调用接收函数接受消息
        public void Init()
        {

            // Connect is async void, so Init returns as soon as the receive loop first waits for
            // data.
            Connect();

        }


        //关闭接收线程，释放网络资源
        public void ShutDown()
        {
            try
            {
                // Cancelling first makes the loop's while test fail, and the socket that Close
                // disposes ends the pending receive. If the source was already disposed by an
                // earlier ShutDown, the exception from Cancel is swallowed.
                cancellationTokenSource.Cancel();
            }
            catch
            {
            }
            cancellationTokenSource.Dispose();
            Close();
        }

        public void Dispose()
        {
            ShutDown();
        }

        /// <summary>
        /// ReceiveFromAsync requires an endpoint argument; this is only a placeholder, and the
        /// actual sender is read from result.RemoteEndPoint.
        /// </summary>
        static readonly IPEndPoint _blankEndpoint = new(IPAddress.Any, 0);
    }
}
