namespace Debugger.Model.Commu.Stream
{
    /// <summary>
    /// 基础缓冲区
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SBuffer<T>
    {
        /// <summary>
        /// 添加数据方法
        /// </summary>
        public virtual int Append(T[] data, int length)
        {
            // The base buffer stores nothing: Append and Move report 0 and Clear does nothing.
            // StringBuffer inherits this unchanged.
            return 0;
        }

        /// <summary>
        /// 定会数据方法
        /// </summary>
        public virtual int Move(int cnt)
        {
            return 0;
        }

        /// <summary>
        /// 清除方法
        /// </summary>
        public virtual void Clear()
        {
        }
    }

    /// <summary>
    /// 普通字符串型缓冲区
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class StringBuffer<T> : SBuffer<T>
    {

    }
}
