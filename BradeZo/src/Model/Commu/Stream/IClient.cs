using Modbus.Device;
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;

namespace BradeZo.Model.Commu.Stream
{
    /// <summary>
    /// Client endpoint contract. It is also a communication medium, a configurable and serializable
    /// object, and a property-change source, so bindings can watch its settable members.
    /// </summary>
    public interface IClient : ICommuMedia, ICommuConfig, ISerialize, INotifyPropertyChanged
    {
        /// <summary>
        /// The socket is settable, and the Connectted flag is a separate settable value. Neither is
        /// derived from the other, so whoever replaces the socket must update the flag too.
        /// </summary>
        System.Net.Sockets.Socket Client { get; set; }
        bool Connectted { get; set; }
        int DefaultBufferSize { get; set; }
        string RemoteIP { get; set; }
        int RemotePort { get; set; }
        string BindingIP { get; set; }
        int BindingPort { get; set; }
        DevWithIpInfo Dev { get; set; }
        /// <summary>
        /// Received and sent bytes live here one whole segment per buffer. Segments are taken in
        /// the order they were queued, as IDataContext describes.
        /// </summary>
        IDataContext<byte> Data { get; set; }
        /// <summary>
        /// 注意： 若IPRotocol为TCP，则不一定会全部发送，返回的len为真正发送的长度
        /// </summary>
        /// <param name="data"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        bool Send(byte[] data, int len);
        /// <summary>
        /// All client events share the NetEvent signature, so one handler method can be attached to
        /// several of them.
        /// </summary>
        event NetEvent ConnecttedEvent;
        event NetEvent DisconnecttedEvent;
        event NetEvent SendDataEvent;
        event NetEvent RecvDataEvent;
        event NetEvent ClosedEvent;
        /// <summary>
        /// Connect returns nothing. The outcome has to be read from Connectted or from
        /// ConnecttedEvent and DisconnecttedEvent.
        /// </summary>
        void Connect();
        /// <summary>
        /// 配置固有特性：
        ///     1.m_tReciva   添加和移除
        ///     2.m_client.Bind  重新绑定绑定过的ip
        /// </summary>
        void Init();
        void Close();
        void Dispose();

    }
    /// <summary>
    /// 用于不确定的整段数据
    ///<para>
    /// 主要应用在TCP通讯，异步Socket类型的数据获取
    /// 由于TCP类型会出现粘包现象，故为了避免分片让用户界面不知道如何处理
    /// 一个MyBuffer只存储一段数据，当产生一段数据的时候添加到缓冲区，
    /// 把该数据的整个Buffer放置到Context的队列中
    ///</para>
    ///<para>此时并暗示了顺序关系：放入MyBuffer的顺序  等于 放入Context队列的顺序，
    /// 使用的时候Single<T>的单一存在，如果前面一个都没取完第一段数据的Buffer(取完即会销毁Buffer)则不会
    /// 取到第二个buffer</para>
    ///</summary>
    public interface IDataContext<T> : IDisposable
    {
        /// <summary>
        /// 默认缓冲区大小
        /// </summary>
        public int DefaultBufferSize { get; set; } 
        /// <summary>
        /// 用于保存接收的数据
        /// </summary>
        SBuffer<T> RecvBuf { get; set; }
        /// <summary>
        /// 用于保存发送的数据
        /// </summary>
        SBuffer<T> SendBuf { get; set; }
        /// <summary>
        /// 清空数据
        /// </summary>
        void Clear();
        /// <summary>
        /// 销毁对象
        /// </summary>
        void Dispose();
    }
    /// <summary>
    /// 服务器接口定义
    /// </summary>
    public interface IServer : ICommuMedia, ICommuConfig, ISerialize, INotifyPropertyChanged
    {
        string LocalIP { get; set; } //会话端IP
        int LocalPort { get; set; } //会话端端口
        #region ui相关
        Global.SafeListObserverable<DevWithIpInfo> ClientDevs { get; set; }   //Client和Dev的关系
        #endregion
    }
    /// <summary>
    /// 会话（一般Connect返回的类型 ）
    /// </summary>
    public interface ISession
    {
        System.Net.Sockets.Socket Client { get; set; }  //保存Client，为了保证其他客户端无法接入到该客户端
        ExitTypeEnum ExitType { get; set; }  //退出类型  
        string RemoteIP { get; }  //服务器的IP：PORT
        int RemotePort { get; }
        bool Connectted { get; set; } //是否连接上了
        System.Net.IPEndPoint RemoteEndPoint { get; set; }
        /// <summary>
        /// 关闭该Client同时当连接模式为Server时，关闭会话会释放可用连接数
        /// </summary>
        void Close();
        /// <summary>
        /// Each session holds its own data context, so segments from different remote peers are
        /// queued apart.
        /// </summary>
        IDataContext<byte> Data { get; set; }
    }


}
