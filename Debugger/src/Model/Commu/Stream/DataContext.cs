namespace Debugger.Model.Commu.Stream
{
    /// <summary>
    /// 数据上下文
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DataContext<T> : IDataContext<T>, System.IDisposable
    {
        /// <summary>
        /// 缓冲类型
        /// </summary>
        public enum BufferTypeEnum : int
        {
            /// <summary>
            /// 环形缓冲
            /// </summary>
            ArrayBuffer = 0,

            /// <summary>
            /// 普通字符串型
            /// </summary>
            StringBuffer = 1,
        }

        /// <summary>
        /// 缓冲大小,一个包的大小
        /// </summary>
        public int DefaultBufferSize { get; set; } = 1048576;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="type"></param>
        /// <param name="size"></param>
        public DataContext(BufferTypeEnum type, int size = 1048576)
        {
            // Each of the two ArrayBuffers gets this capacity, by default 1048576 = 1024 × 1024
            // elements.
            DefaultBufferSize = size;

            // Any other enum value leaves RecvBuf and SendBuf null, and Clear and Dispose then
            // throw NullReferenceException.
            if (type == BufferTypeEnum.ArrayBuffer)
            {
                RecvBuf = new ArrayBuffer<T>(DefaultBufferSize);
                SendBuf = new ArrayBuffer<T>(DefaultBufferSize);
            }
            else if (type == BufferTypeEnum.StringBuffer)
            {
                RecvBuf = new StringBuffer<T>();
                SendBuf = new StringBuffer<T>();
            }
        }

        /// <summary>
        /// 接收缓冲
        /// </summary>
        public SBuffer<T> RecvBuf { get; set; }

        /// <summary>
        /// 发送缓冲
        /// </summary>
        public SBuffer<T> SendBuf { get; set; }

        /// <summary>
        /// 清除方法
        /// </summary>
        public void Clear()
        {
            RecvBuf.Clear();
            SendBuf.Clear();
        }

        public void Dispose()
        {
            // Disposing only clears both buffers.
            Clear();
        }
    }
}
