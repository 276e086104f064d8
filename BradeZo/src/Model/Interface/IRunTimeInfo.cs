/*
 * Declares runtime information entries, each pairing a name with a System.Type, and a disposable
 * collection that keeps them in a SmartArray and offers lookups by index, by type argument and by
 * type plus name.
 */
using static BradeZo.Model.Navigation.RouteHelper;
using System;

namespace BradeZo.Model.Interface
{
    /// <summary>
    /// 运行时信息
    /// </summary>
    public interface IRunTimeInfo
    {
        string Name { get; set; }
        Type Type { get; set; }
    }
    /// <summary>
    /// 定义集合
    /// </summary>
    public interface IRunTimeInfoCollection : IDisposable
    {
        SmartArray<IRunTimeInfo> RunTimeInfos { get; set; }
        /// <summary>
        /// The indexer is read-only; entries are changed through RunTimeInfos, which has a setter.
        /// </summary>
        IRunTimeInfo this[int idx] { get; }
        /// <summary>
        /// 获取运行时数据
        /// </summary>
        IRunTimeValue<T> Get<T>();
        T Take<T>();
        T Take<T>(string name);
        void Dispose();
        bool ExistTake<T>(string name);
    }

    /// <summary>
    /// 取数参数为接口类型，例如 IMarkPoint
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IRunTimeValue<T>
    {
        T Value { get; set; }
    }
}
