/*
 * Runs a single outgoing TCP connection with callback-style socket I/O. Connect drops any previous
 * socket, prepares a pending socket in clientTest, optionally binds it locally and begins
 * connecting. ConnectedCallback promotes the pending socket to Client, raises
 * ClientConnecttedEvent and starts a receive loop. ReceiveDataCallback copies each chunk out of
 * the shared RecvBuf, raises RecvDataEvent and re-arms the receive. A zero-length read or a socket
 * error raises ClientDisconnecttedEvent and calls Close. Connect and Close serialize on lockClient
 * and share Client, clientTest and Connectted.
 */
using BradeZo.Model.Commu.Stream;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BradeZo.Model.Commu.Low
{
 /// <summary>
    /// Tcp客户端底层
    /// </summary>
    public class TcpClientLow
    {
        public TcpClientLow()
        {
        }



        /// <summary>
        /// 远端ip
        /// </summary>
        public string RemoteIP { get; set; } = "192.168.1.1";
        /// <summary>
        /// 远端端口
        /// </summary>
        public int RemotePort { get; set; } = 10000;

        /// <summary>
        /// 绑定IP
        /// </summary>
        public string BindingIP { get; set; } = "192.168.1.2";

        /// <summary>
        /// 绑定端口
        /// </summary>
        public int BindingPort { get; set; } = -1;
        /// <summary>
        /// Held by Connect and Close so that tearing down Client and starting a new attempt cannot
        /// interleave.
        /// </summary>
        private readonly object lockClient = new object();
        /// <summary>
        /// Holds the socket whose connect is still pending. While it is non-null, Connect starts no
        /// second attempt. It is reset to null on success, on failure and in Close.
        /// </summary>
        private Socket clientTest = null;
        public Socket Client { get; set; }
        public bool Connectted { get; set; }
        /// <summary>
        /// One 1 MiB buffer serves every receive. Each callback copies the first len bytes out
        /// before re-arming, so event handlers get their own array.
        /// </summary>
        protected byte[] RecvBuf { get; set; } = new byte[1024 * 1024];

        private ManualResetEvent sendDone = new ManualResetEvent(false);
        public int DefaultBufferSize { get; set; }

        public event ClientConnecttedEventHandler ClientConnecttedEvent;
        public event ClientDisconnecttedEventHandler ClientDisconnecttedEvent;
        public event RecvDataEventHandler RecvDataEvent;
        public event NetEvent SendDataEvent;
        public event NetEvent ClosedEvent;

        /// <summary>
        /// Returns false for null or empty data, or when either the flag or the socket reports no
        /// connection. It returns true when SendAsync reports a nonzero byte count. len must not
        /// exceed data.Length, because the ArraySegment constructor throws otherwise.
        /// </summary>
        public async Task<bool> Send(byte[] data, int len)
        {
            if (data == null || data.Length == 0) return false;
            if (!Connectted) return false;
            if (Client == null || !Client.Connected) return false;
            var num = await Client.SendAsync(new ArraySegment<byte>(data, 0, len), SocketFlags.None);
            if (num != 0) return true;
            return false;
        }


        /// <summary>
        /// 发送完成的回调函数
        /// </summary>
        /// <param name="iar"></param>
        protected virtual void SendDateEndCallback(IAsyncResult iar)
        {
            Socket client = (Socket)iar.AsyncState;
            SendDataEvent?.Invoke(this, new NetEventArgs());
        }

        /// <summary>
        /// 网络连接是否正常
        /// </summary>
        public bool ConnecttedDetect
        {
            // Poll with a zero timeout returns true for SelectRead when data is waiting or when
            // the peer has closed. A one-byte Peek then separates the two cases: a result of 0
            // means an orderly close, and any other result leaves the byte unread. Any exception
            // counts as disconnected.
            get
            {
                try
                {
                    if (Client != null && Client.Connected)
                    {
                        if (Client.Poll(0,SelectMode.SelectRead))
                        {
                            byte[] tmp = new byte[1];
                            if (Client.Receive(tmp, SocketFlags.Peek) == 0)
                                return false;
                            else
                                return true;
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        public void Connect()
        {
            // Connectted being true is enough to trigger Close, so calling Connect on a live link
            // drops it and starts over. When Client is null, ConnecttedDetect is false and Close
            // returns at once.
            if (Connectted || (Client!=null && !Client.Connected) || !ConnecttedDetect)
                Close();
            lock (lockClient)
            {
                //如果前连接还在，关闭之前的连接
                if (Client != null)
                {
                    try
                    {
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
                    // The attempt starts only when none is pending. Repeated Connect calls while
                    // BeginConnect is outstanding do nothing.
                    if (clientTest == null)
                    {
                        clientTest = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        clientTest.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                        // Linger enabled with a zero timeout makes closing the socket abort the
                        // connection at once instead of waiting for unsent data.
                        clientTest.LingerState = new LingerOption(true, 0);
                        IPEndPoint point = new IPEndPoint(IPAddress.Parse(RemoteIP), RemotePort);
                        try
                        {
                            // There are three cases. With a port set and DetectPort true, the
                            // socket binds to BindingIP (or any address) at that port. With a port
                            // set and DetectPort false, the attempt is dropped without connecting.
                            // With no port but a BindingIP, the socket binds to that IP on port 0
                            // so the system picks the port. BindingIP defaults to a non-empty
                            // value, so the third case applies unless it is cleared. Bind
                            // exceptions are swallowed and the connect proceeds unbound.
                            if (BindingPort != -1 && StreamHelper.DetectPort(BindingPort))
                            {
                                IPEndPoint localPoint = new IPEndPoint(!string.IsNullOrEmpty(BindingIP) ? IPAddress.Parse(BindingIP) : IPAddress.Any,
                                    BindingPort);
                                clientTest.Bind(localPoint);
                            }
                            else if (BindingPort != -1 && !StreamHelper.DetectPort(BindingPort))
                            {
                                clientTest = null;
                                return;
                            }
                            else if (!string.IsNullOrEmpty(BindingIP))
                            {
                                IPEndPoint localPoint = new IPEndPoint(IPAddress.Parse(BindingIP), 0);
                                clientTest.Bind(localPoint);
                            }

                        }
                        catch { }
                        clientTest.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
                        clientTest.NoDelay = true;
                        // The socket is passed as the state so the callback works on this socket
                        // even if clientTest changes meanwhile.
                        clientTest.BeginConnect(point, new AsyncCallback(ConnectedCallback), clientTest);
                    }
                }
                catch
                {
                    // Reached, for example, when RemoteIP does not parse. The pending socket is
                    // discarded so a later Connect can retry.
                    clientTest?.Close();
                    clientTest = null;
                }
            }
        }


        /// <summary>
        /// EndConnect throws when the connection failed. The catch closes that socket and clears
        /// clientTest, so the next Connect call makes a fresh attempt.
        /// </summary>
        protected virtual void ConnectedCallback(IAsyncResult iar)
        {
            Socket client = (Socket)iar.AsyncState;
            try
            {
                client.EndConnect(iar);
                // Client is assigned, Connectted set and ClientConnecttedEvent raised before
                // receiving starts.
                Client = client;
                Connectted = true;
                ClientConnecttedEvent?.Invoke(client, new ClientConnecttedEventArgs(((client.RemoteEndPoint as IPEndPoint)).Address.ToString(),
                      (client.RemoteEndPoint as IPEndPoint).Port));

                // The receive loop starts only after the connect event has run, using the shared
                // RecvBuf.
                client.BeginReceive(RecvBuf, 0, RecvBuf.Length, SocketFlags.None, new AsyncCallback(this.ReceiveDataCallback), client);
                // Clearing clientTest here lets a later Connect start a new attempt once this one
                // has succeeded.
                clientTest = null;
                SLogHelper.SLogCreate($"Tcp通讯已建立 RemoteIP:{RemoteIP}, RemotePort:{RemotePort},", SLogTypeEnum.Info, SLogSourceEnum.Commu);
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
        /// 数据接收的处理函数
        /// </summary>
        /// <param name="iar"></param>
        protected virtual void ReceiveDataCallback(IAsyncResult iar)
        {
            Socket client = (Socket)iar.AsyncState;
            if (client == null) return;
            if (client != null)
            {
                try
                {
                    // EndReceive returns 0 when the peer closes the connection in an orderly way,
                    // which is handled as a disconnect.
                    int len = client.EndReceive(iar);
                    //Client was Disconnected.
                    if (len == 0)
                    {
                        ClientDisconnecttedEvent?.Invoke(client, new ClientDisconnecttedEventArgs(((client.RemoteEndPoint as IPEndPoint))
                            .Address.ToString(), (client.RemoteEndPoint as IPEndPoint).Port));
                        Close();
                        return;
                    }

                    //对接收到的数据进行解析
                    byte[] data = RecvBuf.Take(len).ToArray();
                    // Handlers run synchronously on the callback thread before the next
                    // BeginReceive, so a slow handler delays reading.
                    RecvDataEvent?.Invoke(this, new RecvDataEventArgs(((client.RemoteEndPoint as IPEndPoint))
                         .Address.ToString(), (client.RemoteEndPoint as IPEndPoint).Port, data.ToArray()));
                    try
                    {
                        lock (this)
                        {
                            // Re-arming passes the same socket as state, so each completion
                            // handles the socket it was started on.
                            client.BeginReceive(RecvBuf, 0, RecvBuf.Length, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), client);
                        }
                    }
                    catch (Exception ex)
                    {
                        ClientDisconnecttedEvent?.Invoke(client, new ClientDisconnecttedEventArgs(((client.RemoteEndPoint as IPEndPoint))
                            .Address.ToString(), (client.RemoteEndPoint as IPEndPoint).Port));
                        Close();
                        return;
                    }
                }
                catch (SocketException se)
                {
                    // 10054 is a connection reset by the peer. Other socket error codes also end
                    // the connection, reporting the configured remote address.
                    if (10054 == se.ErrorCode)
                    {
                        ClientDisconnecttedEvent?.Invoke(client, new ClientDisconnecttedEventArgs(((client.RemoteEndPoint as IPEndPoint))
                          .Address.ToString(), (client.RemoteEndPoint as IPEndPoint).Port));
                        Close();
                        return;
                    }
                    ClientDisconnecttedEvent?.Invoke(client, new ClientDisconnecttedEventArgs(RemoteIP, RemotePort));
                    Close();
                    return;
                }
                catch (ObjectDisposedException ose)
                {
                    // Reached when the socket was disposed while a receive was pending. If Client
                    // is already null, this Close call returns at once without raising ClosedEvent
                    // again.
                    ClientDisconnecttedEvent?.Invoke(client, new ClientDisconnecttedEventArgs(RemoteIP, RemotePort));
                    Close();
                }
            }
        }
        /// <summary>
        /// 关闭Client
        /// </summary>

        public void Close()
        {
            // Only a non-null Client is closed, so ClosedEvent is raised once per live connection.
            // Shutdown and close errors are swallowed so that the flags are always reset.
            lock (lockClient)
            {
                if (Client == null) return;
                try
                {
                    Client.Shutdown(SocketShutdown.Both);
                    Client.Disconnect(true);
                    Client.Close();
                    Client.Dispose();

                }
                catch (Exception ex)
                {
                }
                Connectted = false;
                Client = null;
                // Clearing clientTest also lets a new Connect start while an earlier connect
                // attempt is still outstanding.
                clientTest = null;
                // ClosedEvent and the log run while lockClient is held. Monitor is reentrant, so a
                // handler on this thread may call Connect.
                ClosedEvent?.Invoke(this, new NetEventArgs());
                SLogHelper.SLogCreate($"Tcp通讯已断开 RemoteIP:{RemoteIP}, RemotePort:{RemotePort},", SLogTypeEnum.Info, SLogSourceEnum.Commu);
            }
        }

        public void Init()
        {
            Connect();
        }
        /// <summary>
        /// Closes the connection through Close. Dispose delegates here.
        /// </summary>
        public void ShutDown()
        {
            breakFlag = true;
            cancellationTokenSource?.Cancel();
            Close();
        }
        private bool breakFlag = false;
        private Task keepTask = null;
        private CancellationTokenSource cancellationTokenSource = null;
        public void Dispose()
        {
            ShutDown();
        }
    }

    /// <summary>
    /// Client连接上时的事件参数
    /// </summary>
    public class ClientConnecttedEventArgs : EventArgs
    {
        /// <summary>
        /// 远端IP
        /// </summary>
        public string RemoteIP { get; set; }
        /// <summary>
        /// 远端端口号
        /// </summary>
        public int RemotePort { get; set; }

        public ClientConnecttedEventArgs(string ip, int port)
        {
            RemoteIP = ip;
            RemotePort = port;
        }
    }

    /// <summary>
    /// Client断开连接事件参数
    /// </summary>
    public class ClientDisconnecttedEventArgs : EventArgs
    {
        /// <summary>
        /// 远端IP
        /// </summary>
        public string RemoteIP { get; set; }
        /// <summary>
        /// 远端端口号
        /// </summary>
        public int RemotePort { get; set; }

        public ClientDisconnecttedEventArgs(string ip, int port)
        {
            RemoteIP = ip;
            RemotePort = port;
        }
    }

    /// <summary>
    /// 接收到数据的事件参数
    /// </summary>
    public class RecvDataEventArgs : EventArgs
    {
        /// <summary>
        /// 远端IP
        /// </summary>
        public string RemoteIP { get; set; }
        /// <summary>
        /// 远端端口
        /// </summary>
        public int RemotePort { get; set; }
        /// <summary>
        /// 数据缓冲区
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Data receives the copy made in the receive callback, not RecvBuf itself.
        /// </summary>
        public RecvDataEventArgs(string ip, int port, byte[] data)
        {
            RemoteIP = ip;
            RemotePort = port;
            Data = data;
        }
    }



}
