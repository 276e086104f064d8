/*
 * Sends and receives UDP datagrams on one bound socket aimed at a fixed remote endpoint. Connect
 * closes any earlier socket, binds a new one to LocalIP and LocalPort, builds remoteEP from
 * RemoteIP and RemotePort, and then awaits DoReceiveAsync, a loop that raises RecvDataEvent for
 * each datagram until the socket fails, is disposed or the token is cancelled. Send writes to
 * remoteEP, so it only works after Connect has run. ShutDown cancels the token, and Close disposes
 * the socket, which is what ends a waiting receive.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using Debugger.Model.Commu.Stream;

namespace Debugger.Model.Commu.Low
{
    /// <summary>
    /// 底层通信类,Udp客户端
    /// </summary>
    public class UdpLow
    {
        /// <summary>
        /// Token source for sends and the receive loop; Connect replaces it and ShutDown cancels
        /// and disposes it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// 实体
        /// </summary>
        private readonly object lockClient = new object();

        /// <summary>
        /// Client
        /// </summary>
        public System.Net.Sockets.Socket Client { get; set; }

        /// <summary>
        /// 以太网地址
        /// </summary>
        public string RemoteIP { get; set; } = null;

        /// <summary>
        /// 端口
        /// </summary>
        public int RemotePort { get; set; } = -1;

        /// <summary>
        /// 本地以太网地址
        /// </summary>
        public string LocalIP { get; set; } = null;

        /// <summary>
        /// 本地端口
        /// </summary>
        public int LocalPort { get; set; } = -1;

        /// <summary>
        /// 连接标志
        /// </summary>
        public bool Connectted { get; set; }

        private EndPoint localEP = null;
        private EndPoint remoteEP = null;
        /// <summary>
        /// Sender filter for incoming datagrams; Connect sets it to Any:0.
        /// </summary>
        private EndPoint recvRemoteEP = null;
        /// <summary>
        /// Passed to ReceiveFromAsync to give the address family; the actual sender comes back in
        /// the result.
        /// </summary>
        private static readonly IPEndPoint _blankEndpoint = new IPEndPoint(IPAddress.Any, 0);

        /// <summary>
        /// 接收缓冲区
        /// </summary>
        protected byte[] RecvBuf { get; set; } = new byte[1048576];

        /// <summary>
        /// 接收数据事件
        /// </summary>
        public event RecvDataEventHandler RecvDataEvent;

        /// <summary>
        /// 发送数据事件
        /// </summary>
        public event NetEvent SendDataEvent;

        /// <summary>
        /// 关闭事件,服务器被强制关闭
        /// </summary>
        public event NetEvent ClosedEvent;

        private ManualResetEvent sendDone = new ManualResetEvent(false);

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<bool> Send(byte[] data, int len)
        {
            // Client and remoteEP exist only after Connect; before that, or after Close, Send
            // returns false.
            if (Client == null)
                return false;
            if (remoteEP == null)
                return false;

            // An empty array is not sent and still reports true. Only the first len bytes go out.
            if (data.Length != 0)
            {
                try
                {
                    // Any failure, including cancellation or a len beyond the array, returns
                    // false.
                    await Client.SendToAsync(data.AsMemory(0, len), SocketFlags.None, remoteEP, cancellationTokenSource.Token);
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 连接方法
        /// </summary>
        public async void Connect()
        {
            // Close runs first, so Client is null and a fresh socket is built below.
            Close();
            try
            {
                if (Client == null)
                {
                    Client = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                    uint IOC_IN = 0x80000000;
                    uint IOC_VENDOR = 0x18000000;
                    uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
                    // Passing false for SIO_UDP_CONNRESET keeps an ICMP port-unreachable from an
                    // earlier send from surfacing as a reset error on a later receive, which would
                    // break the receive loop.
                    Client.IOControl((int)SIO_UDP_CONNRESET, new[] { Convert.ToByte(false) }, null);

                    // LocalPort -1 binds port 0 so the system chooses; a null or empty LocalIP
                    // binds all local addresses.
                    localEP = new IPEndPoint(string.IsNullOrEmpty(LocalIP) ? System.Net.IPAddress.Any : System.Net.IPAddress.Parse(LocalIP),LocalPort!=-1?LocalPort:0);
                    Client.Bind(localEP);

                    // The send target uses the same defaults: RemotePort -1 becomes 0 and no
                    // RemoteIP becomes Any.
                    remoteEP = new IPEndPoint(string.IsNullOrEmpty(RemoteIP) ? System.Net.IPAddress.Any : System.Net.IPAddress.Parse(RemoteIP), RemotePort !=-1?RemotePort:0);
                    recvRemoteEP = new IPEndPoint(System.Net.IPAddress.Any, 0);

                    try
                    {
                        cancellationTokenSource = new CancellationTokenSource();
                        // Connect is async void and awaits the receive loop, so it stays running
                        // as long as receiving does; callers cannot await it and get errors only
                        // as debug output.
                        await DoReceiveAsync(this, Client, cancellationTokenSource.Token);
                    }
                    catch (Exception ex0)
                    {
                        Debug.WriteLine(ex0.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        private static async Task DoReceiveAsync(UdpLow parent, Socket udpSocket, CancellationToken cancelToken)
        {
            // A 65527-byte pinned buffer reused for every datagram; each datagram is copied out
            // before the next receive.
            var buffer = GC.AllocateArray<byte>(0xFFFF - 8, true);
            var bufferMem = buffer.AsMemory();
            // Cancellation is checked only between datagrams; a pending receive ends when Close
            // disposes the socket. A SocketException breaks the loop, and other exceptions are
            // logged and the loop keeps receiving.
            while (!cancelToken.IsCancellationRequested)
            {
                try
                {
                    int recv = 0;
                    var result = await udpSocket.ReceiveFromAsync(bufferMem,SocketFlags.None, _blankEndpoint);
                    var data = bufferMem.Slice(0, result.ReceivedBytes).ToArray();
                    recv = result.ReceivedBytes;
                    var remoteEP = result.RemoteEndPoint;

                    // Connectted becomes true on the first received datagram, not when Connect
                    // binds.
                    parent.Connectted = true;
                    // With recvRemoteEP at Any:0 as Connect sets it, the Any test passes and
                    // datagrams from every sender are raised; IsEquals would decide for any other
                    // value.
                    if (CommuHelper.IsEquals(remoteEP, parent.recvRemoteEP, false) || ((IPEndPoint)parent.recvRemoteEP).Address == IPAddress.Any)
                        parent.RecvDataEvent?.Invoke(parent, new RecvDataEventArgs(((IPEndPoint)remoteEP).Address.ToString(), ((IPEndPoint)remoteEP).Port, data.ToArray()));
                }
                catch (SocketException ex)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// 关闭方法
        /// </summary>
        public void Close()
        {
            lock (lockClient)
            {
                if (Client == null)
                    return;
                try
                {
                    // An exception at any step skips the steps after it and is logged, and the
                    // state below is still reset.
                    Client.Shutdown(SocketShutdown.Both);
                    Client.Close();
                    Client.Dispose();
                    Client.Disconnect(true);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
                sendDone.Set();
                Connectted = false;
                Client = null;
                // ClosedEvent is raised inside lockClient, and only when a socket was present.
                ClosedEvent?.Invoke(this, new NetEventArgs());
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            Connect();
        }

        /// <summary>
        /// 退出方法
        /// </summary>
        public void ShutDown()
        {
            try
            {
                // Cancel alone does not interrupt a waiting ReceiveFromAsync, which is given no
                // token; disposing the socket in Close is what ends it.
                cancellationTokenSource.Cancel();  // 终止任务
            }
            catch
            { }


            // Dispose is outside the try; the next Connect creates a new source before using it.
            cancellationTokenSource.Dispose();
            Close();
        }

        /// <summary>
        /// 释放方法
        /// </summary>
        public void Dispose()
        {
            ShutDown();
        }
    }
}
