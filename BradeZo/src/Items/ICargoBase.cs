using System;

namespace BradeZo.Items
{
    /// <summary>
    /// 货物基类
    /// </summary>
    public interface ICargoBase
    {
        /// <summary>
        /// Cargo and cargo areas both expose this GUID through ICargoBase.
        /// </summary>
        Guid GUID { get; }
    }
}
