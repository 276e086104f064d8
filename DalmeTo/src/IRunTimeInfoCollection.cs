/*
 * Holds runtime infos in a disposable collection indexed by position, with generic lookups. Get
 * returns a value wrapper, Take returns the value itself (with or without a name), and ExistTake
 * checks for a named entry.
 */
using System;
using System.Collections.Concurrent;

namespace DalmeTo
{
    public interface IRunTimeInfoCollection : IDisposable
    {
        public SmartArray<IRunTimeInfo> RunTimeInfos { get; set; }

        public IRunTimeInfo this[int idx] { get; }
        public IRunTimeValue<T> Get<T>();

        /// <summary>
        /// 仅仅获取值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Take<T>();
        /// <summary>
        /// 获取对象之前需要知道名字
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public T Take<T>(string name);

        public void Dispose();

        public bool ExistTake<T>(string name);
    }


    /// <summary>
    /// Wraps a single settable Value of type T.
    /// </summary>
    public interface IRunTimeValue<T>
    {
        public T Value { get; set; }
    }
}
