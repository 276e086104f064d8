/*
 * Runs a TCP listener that accepts clients, tracks each one as a Session in Sessions, and reads
 * from all of them with Begin/End callbacks. Start binds and listens, and AcceptConnectCallback
 * both handles one connection and re-arms the next accept, so the accept loop lasts while
 * Listening stays true. Each accepted socket gets its own Session with its own RecvBuf;
 * ReceiveDataCallback finds the session by socket reference, appends each chunk to the session's
 * data buffer, raises RecvDataEvent and re-arms the receive. clientCnt counts open sessions
 * against MaxClient and is kept in step by CloseSession and ShutDown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Global;
using Debugger.Model.Commu.Stream;

namespace Debugger.Model.Commu.Low
{
    /// <summary>
    /// tcp服务器
    /// </summary>
    public class TcpServerLow
    {
        /// <summary>
        /// 服务器
        /// </summary>
        internal Socket Server { get; set; }

        /// <summary>
        /// ID索引
        /// </summary>
        public int UID { get; set; }

        /// <summary>
        /// 侦听标志
        /// </summary>
        public bool Listening { get; set; }

        /// <summary>
        /// 会话集合
        /// </summary>
        public SafeList<ISession> Sessions { get; set; } = new SafeList<ISession>();

        /// <summary>
        /// 服务器最大客户端
        /// </summary>
        public int MaxClient { get; set; } = 1024;

        /// <summary>
        /// Number of accepted sessions not yet closed; compared with MaxClient on each accept and
        /// reset to 0 by ShutDown.
        /// </summary>
        private int clientCnt = 0;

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
        /// 关闭事件,服务器被强制关闭
        /// </summary>
        public event ServerNetEvent ClosedEvent;

        /// <summary>
        /// 当服务器客户端已达缓冲上限时触发
        /// </summary>
        public event ServerNetEvent ServerFull; 

        /// <summary>
        /// 发送数据事件
        /// </summary>
        public event ServerNetEvent SendDataEvent;

        /// <summary>
        /// Set and waited on in ReceiveDataCallback and not reset anywhere in this class.
        /// </summary>
        private ManualResetEvent receiveDone = new ManualResetEvent(false);
        private ManualResetEvent sendDone = new ManualResetEvent(false);


        /// <summary>
        /// 本机以太网地址
        /// </summary>
        public string LocalIP { get; set; } = "192.168.1.1";

        /// <summary>
        /// 本机端口
        /// </summary>
        public int LocalPort { get; set; } = 10000;

        /// <summary>
        /// 启动服务器方法
        /// </summary>
        public bool Start()
        {
            // Returns false and changes nothing while already listening.
            if (Listening)
                return false;

            if (Server != null)
            {
                try
                {
                    // A socket left from an earlier start is torn down first; errors are ignored.
                    Server.Shutdown(SocketShutdown.Both);
                    Server.Close();
                    Server.Dispose();
                }
                catch (Exception ex)
                {
                }
                Server = null;
            }

            Server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint localEP = null;
            // An empty LocalIP listens on all local addresses; any other text is parsed, and a
            // malformed value throws FormatException to the caller because this is outside the
            // try.
            if (LocalIP == "")
                localEP = new IPEndPoint(IPAddress.Any, LocalPort);
            else
                localEP = new IPEndPoint(IPAddress.Parse(LocalIP), LocalPort);
            try
            {
                Server.Bind(localEP);
                // Backlog of 256 pending connections held by the system until accepts pick them
                // up.
                Server.Listen(256);
                // Listening is set before BeginAccept because AcceptConnectCallback drops out when
                // it is false.
                Listening = true;
                Server.BeginAccept(new AsyncCallback(AcceptConnectCallback), Server);
            }
            catch (SocketException ex)
            {
                Listening = false;
                Server.Close();
                Server = null;
                // Error code 10048 returns true even though the socket has been closed and
                // Listening is false; any other socket error returns false.
                if (ex.ErrorCode == 10048)
                    return true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 回调方法
        /// </summary>
        /// <param name="iar"></param>
        protected virtual void AcceptConnectCallback(IAsyncResult iar)
        {
            // Once ShutDown clears Listening, a completing accept returns here without re-arming,
            // which ends the accept loop.
            if (!this.Listening)
                return;

            try
            {
                var server = (Socket)iar.AsyncState;

                Socket client = server.EndAccept(iar);  // 接受客户端

                // Drops any session already holding this same socket object before a new one is
                // added.
                var oldSession = Sessions.WhereFirstOrDefault(x => object.ReferenceEquals(x.Client,client));
                Sessions.Remove(oldSession);

                // When full, the accepted socket gets no session and no receive and is closed, and
                // ServerFull carries a null session.
                if (clientCnt >= MaxClient)  // 超过服务器接收上限，丢弃客户端
                {
                    client.Close();
                    ServerFull?.Invoke(this, new ServerNetEventArgs(null));
                }
                else
                {
                    // Session wraps the socket; its RemoteIP and RemotePort identify the client in
                    // events and in the address-based Send.
                    Session session = new Stream.Session(client);
                    Sessions.Add(session);
                    clientCnt++;

                    try
                    {
                        // The socket, not the session, is the async state, so ReceiveDataCallback
                        // looks the session up again. A failed BeginReceive is ignored, leaving
                        // the session listed but not reading.
                        client.BeginReceive(session.RecvBuf, 0, session.RecvBuf.Length, System.Net.Sockets.SocketFlags.None, new AsyncCallback(ReceiveDataCallback), client);
                    }
                    catch
                    {
                    }

                    // The sender here is the server object, while the disconnect and data events
                    // pass the client socket as sender.
                    ClientConnecttedEvent?.Invoke(this, new ClientConnecttedEventArgs(session.RemoteIP, session.RemotePort));
                }
            }
            catch
            {
            }

            try
            {
                // Re-armed whether or not this accept succeeded, so one failed client does not
                // stop accepting; once the server socket is disposed this throws, the catch
                // swallows it and the loop ends.
                Server.BeginAccept(new AsyncCallback(AcceptConnectCallback), Server);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 查找会话
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        private Session FindSession(Socket client)
        {
            // Matches by socket reference; the cast yields null for an ISession that is not a
            // Session, which callers treat as no session.
            return Sessions.WhereFirstOrDefault(x => object.ReferenceEquals(x.Client, client)) as Session;
        }

        /// <summary>
        /// 回调方法
        /// </summary>
        /// <param name="iar"></param>
        protected virtual void ReceiveDataCallback(IAsyncResult iar)
        {

            Socket client = (Socket)iar.AsyncState;
            // A socket whose session was already removed is ignored here, which also ends its
            // receive chain.
            Session session = FindSession(client);
            if (session == null)
                return;

            if (session.Client != null)
            {
                try
                {
                    int bytes = session.Client.EndReceive(iar);
                    if (bytes == 0)
                    {
                        // 关闭客户端，并回调
                        this.CloseClient(session.Client, ExitTypeEnum.Normal);
                        // Raised after CloseSession, so handlers see the session already gone from
                        // Sessions.
                        ClientDisconnecttedEvent?.Invoke(session.Client, new ClientDisconnecttedEventArgs(session.RemoteIP, session.RemotePort));
                        return;
                    }

                    // Copies just the received prefix of the session buffer; for example 7 bytes
                    // gives RecvBuf[0..6].
                    byte[] data = session.RecvBuf.Take(bytes).ToArray();
                    // The chunk is also appended to the receive buffer of the session's data
                    // context; what Append keeps depends on that buffer's type.
                    session.Data.RecvBuf.Append(data, bytes);
                    RecvDataEvent?.Invoke(session.Client, new RecvDataEventArgs(session.RemoteIP, session.RemotePort, data.ToArray()));

                    receiveDone.Set();

    

                    try
                    {
                        lock (this)
                        {
                            // Re-arming happens inside lock(this), so callbacks for different
                            // clients take turns here.
                            session.Client.BeginReceive(session.RecvBuf, 0, session.RecvBuf.Length, System.Net.Sockets.SocketFlags.None, new AsyncCallback(ReceiveDataCallback), session.Client);
                            // receiveDone was set just above and is not reset in this class, so
                            // WaitOne returns at once.
                            receiveDone.WaitOne();
                        }
                    }
                    catch (Exception ex)
                    {
                    }


                }
                catch (SocketException ex)
                {
                    // 10054 is connection reset and 10060 is timed out; these and any other socket
                    // error close the session and raise the disconnect event.
                    if (10054 == ex.ErrorCode)
                    {
                        try
                        {
                            this.CloseClient(session.Client, ExitTypeEnum.Normal);
                            ClientDisconnecttedEvent?.Invoke(session.Client, new ClientDisconnecttedEventArgs(session.RemoteIP, session.RemotePort));
                        }
                        catch (Exception ex2)
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            this.CloseClient(session.Client, ExitTypeEnum.Normal);
                            ClientDisconnecttedEvent?.Invoke(session.Client, new ClientDisconnecttedEventArgs(session.RemoteIP, session.RemotePort));
                        }
                        catch (Exception ex2)
                        {
                        }
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    // A disposed socket means the session was closed elsewhere, for example by
                    // CloseSession or ShutDown; it is ignored and no disconnect event is raised.
                    if (ex != null)
                        ex = null;
                }
            }
        }

        /// <summary>
        /// 发送方法
        /// </summary>
        /// <param name="remoteIP"></param>
        /// <param name="remotePort"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<bool> Send(string remoteIP,int remotePort, byte[] data, int len)
        {
            // The first session whose RemoteIP string matches exactly and whose RemotePort is
            // equal gets the data; Listening is not checked on this path.
            ISession session = Sessions.Where(x => x.RemoteIP == remoteIP && x.RemotePort == remotePort).FirstOrDefault();
            if (session == null)
                return false;

            // True when the socket accepted a non-zero count; socket errors propagate as
            // exceptions from the await.
            var bytes = await session?.Client.SendAsync(new ArraySegment<byte>(data, 0, len), SocketFlags.None);
            if (bytes != 0)
                return true;
            return false;
        }


        /// <summary>
        /// 发送方法
        /// </summary>
        /// <param name="session">会话</param>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public bool Send(Session session, byte[] data, int len)
        {
            // data must be non-null, since Length is read before any other check.
            if (data.Length == 0)
                return false;

            if (!Listening)
                return false;

            if(session?.Client!=null)
            {
                try
                {
                    // BeginSend only starts the send, so true means it was started; completion is
                    // reported through SendDataEndCallback.
                    session?.Client?.BeginSend(data, 0, len, SocketFlags.None, new AsyncCallback(SendDataEndCallback), session?.Client);
                    return true;
                }
                catch (Exception ex)
                {
                    // Synchronous BeginSend failures, such as a closed socket or a len beyond the
                    // array, give false.
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// 回调方法
        /// </summary>
        /// <param name="iar"></param>
        protected virtual void SendDataEndCallback(IAsyncResult iar)
        {
            Socket client = (Socket)iar.AsyncState;
            try
            {
                // A failed send ends silently, with no event.
                client.EndSend(iar);
            }
            catch
            {
                return;
            }
            var session = FindSession(client);
            // session can be null if the client was closed before the send finished.
            SendDataEvent?.Invoke(client, new ServerNetEventArgs(session));
        }

        /// <summary>
        /// 关闭方法
        /// </summary>
        protected virtual void CloseClient(Socket client, ExitTypeEnum exitType)
        {
            Session session = FindSession(client);
            if(session!=null)
            {
                // Records exitType on the session, then closes it through CloseSession.
                session.ExitType = exitType;
                CloseSession(session);
            }
        }

        /// <summary>
        /// 关闭方法
        /// </summary>
        /// <param name="session">会话</param>
        public virtual void CloseSession(Session session)
        {
            if(session != null)
            {
                Sessions.Remove(session);
                // Each call decrements clientCnt, freeing one slot for the MaxClient check on
                // accept.
                clientCnt--;
                session.Close();
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Start runs only for an empty LocalIP or one that CoreHelper.isIpAddr accepts;
            // otherwise nothing happens and Listening stays false.
            if (LocalIP == ""||Debugger.Viewer.View.CoreHelper.isIpAddr(LocalIP))
                Start();
        }

        /// <summary>
        /// 退出方法
        /// </summary>
        public void ShutDown()
        {
            // Each teardown step has its own try, so a failure in one still lets the others run.
            if (Listening || (Server != null && Server.Connected))
            {
                try
                {
                    Server.Shutdown(SocketShutdown.Both);
                }
                catch
                {

                }
                try
                {
                    Server.Close();
                }
                catch
                {

                }
                try
                {
                    Server.Dispose();
                }
                catch
                {

                }
            }
            // Listening is cleared before the sessions are closed, so a late accept callback stops
            // instead of adding a session.
            Listening = false;

            // ClosedEvent carries no session and a Normal exit type.
            ClosedEvent?.Invoke(this, new Stream.ServerNetEventArgs(null) { ExitType = ExitTypeEnum.Normal });

            if (Server != null)
                Server.Close();

            // Each session is closed and its data context disposed, which clears its buffers; the
            // list and counter are then reset without raising ClientDisconnecttedEvent.
            Sessions.Foreach(session => { 
                session.Close();
                session.Data.Dispose();
            });
            Sessions.Clear();
            clientCnt = 0;
        }

        /// <summary>
        /// 释放方法
        /// </summary>
        public void Dispose()
        {
            ShutDown();
        }


        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="session"></param>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public bool SendData<T>(Session session,T data, int length)
        {
            // Only a zero length or a null session is rejected; length is not used for the send
            // itself.
            if (length == 0 || session == null)
                return false;

            // Only byte arrays are sent, and always in full: with length 4 and a 10-byte array all
            // 10 bytes go out. Any other T returns false.
            if (data is byte[] vdata)
            {
                var sendFlag = Send(session, vdata, vdata.Length);

                return sendFlag;
            }
            return false;
        }
    }
}
