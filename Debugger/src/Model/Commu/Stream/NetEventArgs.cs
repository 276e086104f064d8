using System;

namespace Debugger.Model.Commu.Stream
{
    /// <summary>
    /// 网络事件参数类
    /// </summary>
    public class NetEventArgs : EventArgs
    {
        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 退出类型
        /// </summary>
        public ExitTypeEnum ExitType { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public NetEventArgs()
        {

        }
    }
}
