/*
 * Pairs a receive buffer and a send buffer of one kind, chosen at construction, and clears both
 * together.
 */
using BradeZo.Model.Commu.Low;
using System;

namespace BradeZo.Model.Commu.Stream
{
    public class DataContext<T>:IDataContext<T>, IDisposable
    {
        public enum BufferTypeEnum
        {
            ArrayBuffer, StringBuffer
        }

        public SBuffer<T> RecvBuf { set; get; }

        public SBuffer<T> SendBuf { set; get; }

        public int DefaultBufferSize { set; get; } = 1024 * 1024;

        /// <summary>
        /// ArrayBuffer creates two ring buffers of size elements each, while StringBuffer ignores
        /// size. Any other enum value leaves both buffers null.
        /// </summary>
        public DataContext(BufferTypeEnum type, int size = 1024 * 1024)
        {
            DefaultBufferSize = size;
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

        public void Clear()
        {
            RecvBuf.Clear();
            SendBuf.Clear();
        }

        /// <summary>
        /// Disposing only empties the buffers; they stay usable afterwards.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
    }
}
