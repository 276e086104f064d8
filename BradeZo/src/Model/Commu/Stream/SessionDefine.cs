using BradeZo.Model.Commu.Low;
using System;
using System.Net.Sockets;

namespace BradeZo.Model.Commu.Stream
{
    #region Event
    /// <summary>
    /// Server net event args
    /// </summary>
    public class NetEventArgs : EventArgs
    {
        /// <summary>
        /// exit message
        /// </summary>
        public string Message { set; get; }
        /// <summary>
        /// exit type: client, server or timeout. See <see cref="ExitTypeEnum"/>
        /// </summary>
        public ExitTypeEnum ExitType { set; get; }
        /// <summary>
        /// received data
        /// </summary>
        public Byte[] Data { set; get; }
    }

    /// <summary>
    /// Server's net event type enum2
    /// </summary>
    public class ServerNetEventArgs : NetEventArgs
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="client">触发事件的Socket会话客户端</param>
        public ServerNetEventArgs(Session client)
        {
            Client = client;
        }
        #endregion
        #region Property
        /// <summary>
        /// 触发事件的Socket会话客户端
        /// </summary>
        public Session Client { set; get; }
        #endregion

    }
    #endregion

    /// <summary>
    /// 会话客户端
    /// </summary>
    /// <remarks>
    /// 通过<see cref="Session"/>，服务器可以知道每个客户端是谁，以及相关的会话状态与交互信息
    /// </remarks>
    public class Session : ISession
    {
        public ExitTypeEnum ExitType { set; get; }
        /// <summary>
        /// Socket客户端
        /// </summary>
        public Socket Client { set; get; }
        /// <summary>
        /// 远程连接端IP和Port
        /// </summary>
        public System.Net.IPEndPoint RemoteEndPoint { get; set; }

        /// <summary>
        /// 远程连接端IP
        /// </summary>
        /// <remarks>若会话未初始化，则为空</remarks>
        public string RemoteIP => RemoteEndPoint == null ? "" : RemoteEndPoint.Address.ToString();
        /// <summary>
        /// 远程连接端口
        /// </summary>
        /// <reamrks>若会话未初始化，则为-1</reamrks>
        public int RemotePort => RemoteEndPoint == null ? -1 : RemoteEndPoint.Port;

        /// <summary>
        /// Stable for the life of the session, whether or not it has a socket.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Each session allocates 1 MiB here plus two 1 MiB ring buffers in Data.
        /// </summary>
        public byte[] RecvBuf { get; set; } = new byte[1024 * 1024];

        public IDataContext<byte> Data { set; get; } = new DataContext<byte>(DataContext<byte>.BufferTypeEnum.ArrayBuffer, 1024 * 1024);

        private bool connectted = false;
        public bool Connectted
        {
            set => connectted = value;
            get => connectted;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="socket"></param>
        public Session(Socket socket)
        {
            Client = socket;
            // The endpoint is captured once and stays readable after Close.
            RemoteEndPoint = Client.RemoteEndPoint as System.Net.IPEndPoint;
        }

        /// <summary>
        /// This session has no socket, so Close does nothing for it.
        /// </summary>
        public Session(System.Net.EndPoint remoteEP)
        {
            RemoteEndPoint = remoteEP as System.Net.IPEndPoint;
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public void Close()
        {
            if (Client == null)
                return;
            try
            {
                // Each step has its own guard, so a failing Shutdown, for example on an
                // unconnected socket, still lets Close and Dispose run.
                try
                {
                    Client.Shutdown(SocketShutdown.Both);
                }
                catch { }

                try
                {
                    Client.Close();
                }
                catch { }
                
                try
                {
                    Client.Dispose();
                }
                catch { }

                Connectted = false;
                Client = null;

            }
            catch (Exception)
            {
            }

        }
    }
}
