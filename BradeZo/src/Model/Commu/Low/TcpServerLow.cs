/*
 * Runs a TCP listener whose accept loop wraps each incoming socket in a Session kept in Sessions,
 * counted in clientCnt against MaxClient. Receive completions look up the session by socket,
 * append the bytes to the session's own buffer and raise RecvDataEvent, then re-arm. Disconnects
 * go through CloseClient and CloseSession, which remove the session and decrement the count.
 * Sending works either by remote endpoint with an awaited SendAsync, or by session with BeginSend,
 * whose completion raises SendDataEvent. ShutDown closes the listener and every session and resets
 * the count.
 */
using BradeZo.Model.Commu.Stream;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BradeZo.Model.Commu.Low
{
    /// <summary>
    /// Tcp服务器底层
    /// </summary>
    public class TcpServerLow
    {
        /// <summary>
        /// 最大可用客户端数目
        /// </summary>
        public int MaxClient { get; set; } = 1024;
        /// <summary>
        /// 已经连接的客户端的数目
        /// </summary>
        private int clientCnt = 0;
        /// <summary>
        /// Sessions are found by comparing the socket reference, which is the state object passed
        /// to every receive and send.
        /// </summary>
        public Global.SafeList<ISession> Sessions { get; set; } = new Global.SafeList<ISession>();

        /// <summary>
        /// 本地IP地址
        /// </summary>
        public string LocalIP { get; set; } = "192.168.1.1";
        public int LocalPort { get; set; } = 10000;
        private ManualResetEvent receiveDone = new ManualResetEvent(false);
        private ManualResetEvent sendDone = new ManualResetEvent(false);
        internal Socket Server { get; set; }
        public int UID { get; set; }
        public bool Listening { get; set; }

        public event ClientConnecttedEventHandler ClientConnecttedEvent;
        public event ClientDisconnecttedEventHandler ClientDisconnecttedEvent;
        public event RecvDataEventHandler RecvDataEvent;
        public event ServerNetEvent ClosedEvent;
        public event ServerNetEvent ServerFull;
        public event ServerNetEvent SendDataEvent;

        public TcpServerLow()
        {
        }

        /// <summary>
        /// 监听并开启同步对象Sessions
        /// </summary>
        public bool Start()
        {
            // A second Start while listening returns false and leaves the current listener
            // untouched.
            if (Listening) return false;
            if (Server != null)
            {
                try
                {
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

            IPEndPoint localPort = null;
            // An empty LocalIP listens on all interfaces. Otherwise IPAddress.Parse throws
            // FormatException on a bad string, which the SocketException handler below does not
            // catch.
            if (LocalIP == "") localPort = new IPEndPoint(IPAddress.Any, LocalPort);
            else localPort = new IPEndPoint(IPAddress.Parse(LocalIP), LocalPort);
            try
            {
                Server.Bind(localPort);
                Server.Listen(256);
                Listening = true;
                // The listener socket is passed as the state so the callback can end the accept on
                // it.
                Server.BeginAccept(new AsyncCallback((asyc) => { AcceptConnectCallback(asyc); }), Server);
            }
            catch (SocketException se)
            {
                Listening = false;
                Server.Close();
                Server = null;
                // For socket error code 10048, Start returns true even though Listening is false
                // and Server is null. Every other socket error returns false.
                if (10048 == se.ErrorCode)
                {
                    return true;
                }
                else return false;
            }
            return true;
        }

        /// <summary>
        /// 接收到客户端的连接申请
        /// </summary>
        /// <param name="iar"></param>
        protected virtual void AcceptConnectCallback(IAsyncResult iar)
        {
            // Once Listening is false, the callback returns before re-arming, which ends the
            // accept loop.
            if (!Listening) return;
            try
            {
                Socket server = (Socket)iar.AsyncState;

                Socket client = server.EndAccept(iar);
                // Any session already holding this exact socket is removed before a new one is
                // created.
                ISession session = Sessions.WhereFirstOrDefault(x => x.Client == client);
                Sessions.Remove(session);
                //创建会话对象
                if (clientCnt >= MaxClient)
                {
                    // ServerFull carries no session, and the accepted socket is closed, not added
                    // to Sessions.
                    client.Close();
                    this.ServerFull?.Invoke(this, new ServerNetEventArgs(null));
                }
                else
                {
                    Session newSession = new Session(client);
                    Sessions.Add(newSession);
                    clientCnt++;
                    try
                    {
                        // The socket is the state object, and ReceiveDataCallback maps it back to
                        // newSession. A failure here is swallowed and the session stays
                        // registered.
                        client.BeginReceive(newSession.RecvBuf, 0, newSession.RecvBuf.Length, SocketFlags.None, new AsyncCallback(this.ReceiveDataCallback), client);
                    }
                    catch (Exception ex)
                    {
                    }
                    ClientConnecttedEvent?.Invoke(this, new ClientConnecttedEventArgs(newSession.RemoteIP, newSession.RemotePort));
                    SLogHelper.SLogCreate($"Tcp服务器接收到新连接 IP:{newSession.RemoteEndPoint.ToString()}", SLogTypeEnum.Info, SLogSourceEnum.Commu);
                }
            }
            catch
            { }
            try
            {
                // The accept is re-armed after every callback, including a failed EndAccept, so
                // one bad accept does not stop the loop. If Server was disposed, this throws and
                // the loop ends.
                Server.BeginAccept(new AsyncCallback((asyc) => { AcceptConnectCallback(asyc); }), Server);
            }
            catch
            { }
        }

        /// <summary>
        /// Linear search by socket reference. It returns null when no session matches or when the
        /// match is not a Session.
        /// </summary>
        private Session FindSession(Socket client)
        {
            return Sessions.WhereFirstOrDefault(x => x.Client == client) as Session;
        }

        protected virtual void ReceiveDataCallback(IAsyncResult iar)
        {
            // A null session means the socket was already removed, so the completion is dropped
            // and nothing is re-armed.
            Session session = FindSession((Socket)iar.AsyncState);
            if (session == null || session.Client == null)
            {
                return;
            }
            try
            {
                int len = session.Client.EndReceive(iar);
                //Client was Disconnected.
                if (len == 0)
                {
                    // The session is closed before the event is raised. The handler still gets the
                    // session's socket and endpoint because the local session object survives the
                    // removal.
                    this.CloseClient(session.Client, ExitTypeEnum.Normal);
                    ClientDisconnecttedEvent?.Invoke(session.Client, new ClientDisconnecttedEventArgs(session.RemoteIP, session.RemotePort));
                    return;
                }

                byte[] data = session.RecvBuf.Take(len).ToArray();
                // The chunk accumulates in the session's own buffer, while the event gets a
                // separate copy.
                session.Data.RecvBuf.Append(data.ToArray(), len);

                RecvDataEvent?.Invoke(session.Client, new RecvDataEventArgs(session.RemoteIP,
                    session.RemotePort, data.ToArray()));

                receiveDone.Set();
                try
                {
                    lock (this)
                    {
                        session.Client.BeginReceive(session.RecvBuf, 0, session.RecvBuf.Length, SocketFlags.None, new AsyncCallback(this.ReceiveDataCallback), session.Client);
                        // receiveDone is set just above and never reset in this class, so this
                        // wait does not block.
                        receiveDone.WaitOne();
                    }
                }
                catch (Exception ex)
                {
                }

            }
            catch (SocketException se)
            {
                // 10054 is a connection reset and 10060 a timeout; these and any other code close
                // the session.
                if (10054 == se.ErrorCode)
                {
                    try
                    {
                        this.CloseClient(session.Client, ExitTypeEnum.Normal);
                        ClientDisconnecttedEvent?.Invoke(session.Client, new ClientDisconnecttedEventArgs(session.RemoteIP, session.RemotePort));
                    }
                    catch(Exception ex)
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
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (ObjectDisposedException ose)
            {
                // A disposed socket means the session was closed elsewhere. The completion is
                // ignored, and no event is raised or receive re-armed.
                if (ose != null)
                    ose = null;
            }
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="remoteIP"></param>
        /// <param name="remotePort"></param>
        /// <param name="data"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public async Task<bool> Send(string remoteIP,int remotePort, byte[] data, int len)
        {
            // The first session matching both IP and port is used. With no match the result is
            // false. Exceptions from SendAsync reach the caller.
            var session = Sessions.Where(x => x.RemoteIP == remoteIP && x.RemotePort == remotePort).FirstOrDefault();
            if (session == null)
                return false;
            var num = await session?.Client.SendAsync(new ArraySegment<byte>(data, 0, len), SocketFlags.None);
            if (num != 0) return true;
            return false;
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="session"></param>
        /// <param name="data"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public bool Send(Session session, byte[] data, int len)
        {
            // true only means BeginSend was queued, not that the bytes were delivered. The outcome
            // is reported in SendDataEndCallback.
            if (data.Length == 0) return false;
            if (!Listening) return false;
            if (session?.Client != null)
            {
                try
                {
                    session?.Client?.BeginSend(data, 0, len, SocketFlags.None, new AsyncCallback(this.SendDataEndCallback), session?.Client);
                    return true;
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// A failed send is logged and raises no SendDataEvent. After a successful send, the
        /// session is looked up again and is null if it was closed meanwhile.
        /// </summary>
        protected virtual void SendDataEndCallback(IAsyncResult iar)
        {
            Socket client = (Socket)iar.AsyncState;
            try
            {
                client.EndSend(iar);
            }
            catch (Exception ex)
            {
                SLogHelper.SLogCreate($"Tcp服务器 发送失败:{ex.Message}", SLogTypeEnum.Warning, SLogSourceEnum.Commu);
                return;
            }
            Session session = FindSession(client);
            SendDataEvent?.Invoke(client, new ServerNetEventArgs(session));
        }

        /// <summary>
        /// An unknown socket is ignored. A second close of the same socket therefore finds no
        /// session and does not decrement clientCnt again.
        /// </summary>
        protected virtual void CloseClient(Socket client, ExitTypeEnum exitType)
        {
            var session = FindSession(client);
            if (session != null)
            {
                session.ExitType = exitType;
                CloseSession(session);
                SLogHelper.SLogCreate($"Tcp服务器 客户端断开 IP:{session.RemoteEndPoint.ToString()}", SLogTypeEnum.Warning, SLogSourceEnum.Commu);
            }
        }
        /// <summary>
        /// Removes the session, decrements the count, then closes it. The count stays consistent
        /// only if each session passes through here once.
        /// </summary>
        public virtual void CloseSession(Session session)
        {
            if (session != null)
            {
                Sessions.Remove(session);
                clientCnt--;
                session.Close();
            }
        }
        public void Init()
        {
            // An invalid LocalIP skips Start instead of letting IPAddress.Parse throw.
            if (LocalIP == "" || CoreHelper.isIpAddr(LocalIP))
                Start();
        }
        public void ShutDown()
        {
            if (this.Listening || Server != null && Server.Connected)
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
            Listening = false;
            // ClosedEvent is raised even when the server was not listening.
            ClosedEvent?.Invoke(this, new ServerNetEventArgs(null) { ExitType = ExitTypeEnum.Normal });
            if (Server != null)
                Server.Close();
            // Sessions are closed directly, not through CloseSession, so no per-session disconnect
            // events are raised. The count is then reset to 0 in one step.
            Sessions.Foreach(session =>
            {
                session.Close();
                session.Data.Dispose();
            });
            Sessions.Clear();
            clientCnt = 0;
        }

        public void Dispose()
        {
            ShutDown();
        }

        /// <summary>
        /// Only byte[] payloads are sent; any other T returns false. length is checked only for
        /// zero, and the whole array is sent. For example, SendData(s, new byte[10], 3) sends 10
        /// bytes.
        /// </summary>
        public bool SendData<T>(Session session, T data, int length)
        {
            if (length == 0 || session == null) return false;
            byte[] sendData = data as byte[];
            if (sendData != null)
            {
                var result = Send(session, sendData, sendData.Length);
                return result;
            }
            return false;
        }

    }
}
