/*
 * Wraps one outgoing TCP connection built on Socket's Begin/End callbacks. Connect tears down any
 * earlier socket, then builds and optionally binds a new one, held in clientTest while the connect
 * is pending. ConnectedCallback promotes that socket to Client, raises ClientConnecttedEvent and
 * starts a receive chain in which ReceiveDataCallback re-arms itself after each chunk. All
 * receives share the single RecvBuf, and each chunk is copied out before RecvDataEvent fires. A
 * zero-byte read or a socket error raises ClientDisconnecttedEvent and calls Close, which resets
 * Connectted, Client and clientTest under lockClient and raises ClosedEvent.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Xml.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Debugger.Model.Commu.Stream;

namespace Debugger.Model.Commu.Low
{
    /// <summary>
    /// 底层通信类,tcp客户端
    /// </summary>
    public class TcpClientLow
    {
        /// <summary>
        /// 以太网地址
        /// </summary>
        public string RemoteIP { get; set; } = "192.168.1.1";

        /// <summary>
        /// 端口
        /// </summary>
        public int RemotePort { get; set; } = 10000;

        /// <summary>
        /// 本地绑定IP
        /// </summary>
        public string BindingIP { get; set; } = "192.168.1.2";

        /// <summary>
        /// 本地端口
        /// </summary>
        public int BindingPort { get; set; } = -1;

        /// <summary>
        /// 客户端
        /// </summary>
        private readonly object lockClient = new object();
        /// <summary>
        /// Socket of the established connection; assigned only by ConnectedCallback after a
        /// successful connect, and cleared by Close or Connect.
        /// </summary>
        public Socket Client { get; set; }
        /// <summary>
        /// Socket of a connect that is still pending. While it is non-null, Connect builds no new
        /// socket, so repeated calls during a pending connect start nothing; ConnectedCallback and
        /// Close set it back to null.
        /// </summary>
        private Socket clientTest = null;

        /// <summary>
        /// 连接标志
        /// </summary>
        public bool Connectted { get; set; }

        /// <summary>
        /// 接收缓冲区
        /// </summary>
        protected byte[] RecvBuf { get; set; } = new byte[1048576];
        public int DefaultBufferSize { get; set; }

        /// <summary>
        /// 连接成功事件
        /// </summary>
        public event ClientConnecttedEventHandler ClientConnecttedEvent;

        /// <summary>
        /// 断开连接事件
        /// </summary>
        public event ClientDisconnecttedEventHandler ClientDisconnecttedEvent;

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
        private Task keepTask = null;
        private CancellationTokenSource cancellationTokenSource = null;

        private bool breakFlag = false;  // 控制中断标志

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<bool> Send(byte[] data, int len)
        {
            // Null or empty arrays are rejected, but len is not checked against data.Length here;
            // a larger len makes the ArraySegment constructor throw.
            if (data == null || data.Length == 0)
                return false;

            // Both the Connectted flag and the socket's own Connected state must hold before
            // anything is sent.
            if (!Connectted)
                return false;

            if(Client==null || Client.Connected==false)
                return false;

            // SendAsync completes with the number of bytes the socket accepted, and any non-zero
            // count gives true. Socket errors surface as exceptions from the await, not as false.
            var bytes = await Client.SendAsync(new ArraySegment<byte>(data, 0, len), SocketFlags.None);
            if(bytes != 0)
                return true;
            return false;
        }

        /// <summary>
        /// 回调方法
        /// </summary>
        /// <param name="iar"></param>
        protected virtual void SendDateEndCallback(IAsyncResult iar)
        {
            // The async state is the socket passed to BeginSend; the callback only raises
            // SendDataEvent with empty arguments.
            Socket client = (Socket)iar.AsyncState;
            SendDataEvent?.Invoke(this, new NetEventArgs());
        }

        /// <summary>
        /// 连接状态预测
        /// </summary>
        public bool ConnecttedDetect
        {
            // Socket.Connected reflects only the last I/O, so the getter probes the socket: Poll
            // with a zero timeout reports readable both when data is waiting and when the peer has
            // closed.
            get
            {
                try
                {
                    if (Client != null && Client.Connected)
                    {
                        if (Client.Poll(0, SelectMode.SelectRead))
                        {
                            byte[] buffer = new byte[1];
                            // Peeking one byte separates the two cases without consuming data: 0
                            // means the peer closed, anything else means data is waiting for the
                            // receive chain.
                            if (Client.Receive(buffer, SocketFlags.Peek) == 0)
                                return false; //Disconnect!
                            else
                                return true;
                        }
                        else
                        {
                            // Not readable means nothing pending and no close seen, which is
                            // treated as still connected.
                            return true;
                        }
                    }
                    else
                    { return false; }
                }
                catch
                {
                    // Any exception, such as one from a disposed socket, reads as disconnected.
                    return false;
                }
            }
        }

        /// <summary>
        /// 连接方法
        /// </summary>
        public void Connect()
        {
            // Close runs when the flag is set, when the socket reports not connected, or when the
            // probe fails; the probe also fails when Client is null, and Close then returns at
            // once. Example: a live socket with Connectted false and a passing probe skips Close,
            // yet it is still torn down inside the lock below.
            if (Connectted || Client != null && Client?.Connected == false || !ConnecttedDetect)
                Close();

            lock (lockClient)
            {
                if (Client != null)
                {
                    try
                    {
                        // The old socket is shut down and disposed even when Close was skipped;
                        // errors are ignored so the reconnect goes on.
                        Client.Shutdown(SocketShutdown.Both);
                        Client.Close();
                        Client.Dispose();
                    }
                    catch (Exception ex)
                    {
                    }
                    Client = null;
                }

                try
                {
                    if (clientTest == null)
                    {

                        clientTest = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        clientTest.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                        // Linger enabled with a zero timeout makes closing reset the connection at
                        // once instead of waiting for unsent data.
                        clientTest.LingerState = new LingerOption(true, 0);

                        // IPAddress.Parse throws on a malformed RemoteIP; the outer catch then
                        // disposes the socket and no connect starts.
                        IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(this.RemoteIP), this.RemotePort);

                        try
                        {
                            // BindingPort -1 means no fixed local port. A fixed port is bound only
                            // when DetectPort reports it unused; if it is in use the attempt
                            // returns without any event. With no fixed port but a BindingIP, that
                            // address is bound with port 0 so the system picks the port.
                            if (BindingPort != -1 && StreamHelper.DetectPort(BindingPort))
                            {
                                // An empty BindingIP with a fixed port binds that port on all
                                // local addresses.
                                IPEndPoint bingdEP = new IPEndPoint(!string.IsNullOrEmpty(BindingIP) ? System.Net.IPAddress.Parse(BindingIP) : System.Net.IPAddress.Any, BindingPort);
                                clientTest.Bind(bingdEP);
                            }
                            else if (BindingPort != -1 && !StreamHelper.DetectPort(BindingPort))
                            {
                                clientTest = null;
                                return;
                            }
                            else if (!string.IsNullOrEmpty(BindingIP))
                            {
                                IPEndPoint bingdIpEP = new IPEndPoint(IPAddress.Parse(BindingIP), 0);
                                clientTest.Bind(bingdIpEP);
                            }
                        }
                        catch
                        {
                        }

                        // Reached even when binding failed, because the inner catch swallows bind
                        // errors; the connect then uses a system-chosen local endpoint.
                        clientTest.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
                        // NoDelay turns off Nagle coalescing so small frames go out immediately.
                        clientTest.NoDelay = true;
                        // The socket itself is the async state, so ConnectedCallback works on this
                        // socket even if clientTest changes meanwhile.
                        clientTest.BeginConnect(remoteEP, new AsyncCallback(ConnectedCallback), clientTest);
                    }
                }
                catch
                {
                    // A failure before BeginConnect disposes the half-built socket and clears
                    // clientTest so a later Connect can retry.
                    clientTest?.Dispose();
                    clientTest = null;
                }
            }
        }

        /// <summary>
        /// 回调方法
        /// </summary>
        /// <param name="iar"></param>
        protected virtual void ConnectedCallback(IAsyncResult iar)
        {
            Socket client = (Socket)iar.AsyncState;
            try
            {
                // EndConnect throws if the connect failed or was refused; the catch then disposes
                // the socket and raises no event, leaving Connectted false.
                client.EndConnect(iar);
                this.Connectted = true;

                // Client is assigned only after EndConnect has succeeded.
                this.Client = client;
                // Handlers receive the socket as sender, not this object.
                ClientConnecttedEvent?.Invoke(client, new ClientConnecttedEventArgs(((IPEndPoint)client.RemoteEndPoint).Address.ToString(), ((IPEndPoint)client.RemoteEndPoint).Port));

                // Starts the receive chain; each later receive is started from ReceiveDataCallback
                // into the same 1 MiB RecvBuf.
                client.BeginReceive(RecvBuf, 0, RecvBuf.Length, System.Net.Sockets.SocketFlags.None, new AsyncCallback(ReceiveDataCallback), client);

                // Clearing clientTest lets the next Connect build a new socket.
                clientTest = null;
            }
            catch (Exception ex)
            {
                clientTest = null;
                if (client != null)
                {
                    try
                    {
                        client.Close();
                        client.Dispose();
                    }
                    catch
                    {

                    }
                }


            }
        }

        /// <summary>
        /// 回调方法
        /// </summary>
        /// <param name="iar"></param>
        protected virtual void ReceiveDataCallback(IAsyncResult iar)
        {
            Socket client = (Socket)iar.AsyncState;
            if (client == null)  // 只适合服务器断开重连的情况
                return;

            if (client != null)
            {
                try
                {
                    // EndReceive returns how many bytes were written into RecvBuf from offset 0; 0
                    // means the peer closed its side.
                    int bytes = client.EndReceive(iar);
                    if (bytes == 0)
                    {
                        // 关闭客户端，并回调
                        ClientDisconnecttedEvent?.Invoke(client, new ClientDisconnecttedEventArgs(((IPEndPoint)client.RemoteEndPoint).Address.ToString(), ((IPEndPoint)client.RemoteEndPoint).Port));
                        // Close disposes Client, so no receive is re-armed after this point.
                        this.Close();
                        return;
                    }

                    // Copies only the received prefix: if 5 bytes arrive, data holds
                    // RecvBuf[0..4], and the event gets a further copy, so handlers can keep it
                    // while RecvBuf is reused by the next receive.
                    byte[] data = RecvBuf.Take(bytes).ToArray();
                    RecvDataEvent?.Invoke(this, new RecvDataEventArgs(((IPEndPoint)client.RemoteEndPoint).Address.ToString(), ((IPEndPoint)client.RemoteEndPoint).Port, data.ToArray()));
                    try
                    {
                        lock (this)
                        {
                            // The next receive starts only after the handlers have returned, so a
                            // slow RecvDataEvent handler delays reading; because each receive
                            // begins after the previous chunk was copied out, they can share
                            // RecvBuf.
                            client.BeginReceive(RecvBuf, 0, RecvBuf.Length, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), client);
                        }
                    }
                    catch (Exception ex)
                    {
                        // If re-arming fails, the connection is reported lost and closed.
                        ClientDisconnecttedEvent?.Invoke(client, new ClientDisconnecttedEventArgs(((IPEndPoint)client.RemoteEndPoint).Address.ToString(), ((IPEndPoint)client.RemoteEndPoint).Port));
                        this.Close();
                        return;
                    }
                }
                catch (SocketException ex)
                {
                    // 10054 is the Winsock connection-reset code. Other socket errors also report
                    // and close, with the configured remote address.
                    if (10054 == ex.ErrorCode)
                    {
                        // 关闭客户端，并回调
                        ClientDisconnecttedEvent?.Invoke(client, new ClientDisconnecttedEventArgs(((IPEndPoint)client.RemoteEndPoint).Address.ToString(), ((IPEndPoint)client.RemoteEndPoint).Port));
                        this.Close();
                        return;
                    }
                    ClientDisconnecttedEvent?.Invoke(client, new ClientDisconnecttedEventArgs(RemoteIP, RemotePort));
                    this.Close();
                    return;
                }
                catch (ObjectDisposedException ex)
                {
                    // Thrown when Close disposed the socket while a receive was pending. The
                    // disposed socket's endpoint can no longer be read, so the configured remote
                    // address is reported.
                    ClientDisconnecttedEvent?.Invoke(client, new ClientDisconnecttedEventArgs(RemoteIP, RemotePort));
                    // Close returns early when Client is already null, so when Close caused this
                    // exception ClosedEvent is not raised a second time.
                    this.Close();
                }
            }
        }

        /// <summary>
        /// 关闭方法
        /// </summary>
        public void Close()
        {
            // lockClient serialises Close with the socket replacement done in Connect.
            lock (lockClient)
            {
                // With no socket there is nothing to close and ClosedEvent is not raised.
                if (Client == null)
                    return;
                try
                {
                    // A step that throws skips the steps after it; the error goes to debug output
                    // and the state below is reset anyway.
                    Client.Shutdown(SocketShutdown.Both);
                    Client.Disconnect(true);
                    Client.Close();
                    Client.Dispose();
                }
                catch (Exception ex)
                {
                    Debug.Write(ex.ToString());
                }
                this.Connectted = false;
                Client = null;
                // Clearing clientTest also drops the handle on any connect still pending, so the
                // next Connect starts a fresh one.
                clientTest = null;
                // ClosedEvent is raised while lockClient is still held.
                ClosedEvent?.Invoke(this, new NetEventArgs());
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Only starts a connection attempt; the outcome arrives later through
            // ClientConnecttedEvent or not at all.
            Connect();
        }

        /// <summary>
        /// 退出方法
        /// </summary>
        public void ShutDown()
        {
            breakFlag = true;  // 中断循环

            cancellationTokenSource?.Cancel();  // 终止任务

            Close();
        }

        /// <summary>
        /// 释放方法
        /// </summary>
        public void Dispose()
        {
            // Only delegates to ShutDown; the class does not implement IDisposable, so a using
            // statement cannot call it.
            ShutDown();
        }
    }

    /// <summary>
    /// 连接事件参数类
    /// </summary>
    public class ClientConnecttedEventArgs : EventArgs
    {
        /// <summary>
        /// 以太网地址
        /// </summary>
        public string RemoteIP { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int RemotePort { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public ClientConnecttedEventArgs(string ip,int port)
        {
            RemoteIP = ip;
            RemotePort = port;
        }
    }

    /// <summary>
    /// 中断连接事件参数类
    /// </summary>
    public class ClientDisconnecttedEventArgs : EventArgs
    {
        /// <summary>
        /// 以太网地址
        /// </summary>
        public string RemoteIP { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int RemotePort { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public ClientDisconnecttedEventArgs(string ip, int port)
        {
            RemoteIP = ip;
            RemotePort = port;
        }
    }

    /// <summary>
    /// 接收数据事件参数类
    /// </summary>
    public class RecvDataEventArgs : EventArgs
    {
        /// <summary>
        /// 以太网地址
        /// </summary>
        public string RemoteIP { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int RemotePort { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="data"></param>
        public RecvDataEventArgs(string ip, int port,byte[] data)
        {
            // Data is stored by reference; the callers in this file pass a fresh copy.
            RemoteIP = ip;
            RemotePort = port;
            Data = data;
        }
    }
}
