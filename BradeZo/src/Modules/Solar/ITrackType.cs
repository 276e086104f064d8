using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System;

namespace BradeZo.Modules.Solar
{
    /// <summary>
    /// 轨道类型定义
    /// </summary>
    public interface ITrackType: ISerialize, IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        Guid ID { get; set; }
        string Name { get; set; }
        /// <summary>
        /// TrackTypeEnum has no explicit values: Straight is 0 and Curve is 1. Append new kinds at
        /// the end.
        /// </summary>
        TrackTypeEnum Type { get; set; }// 类型
        /// <summary>
        /// Read-only; only Type is settable.
        /// </summary>
        string TypeString { get; }
    }

    /// <summary>
    /// 轨类型枚举
    /// </summary>
    public enum TrackTypeEnum
    {
        /// <summary>
        /// 直线
        /// </summary>
        Straight,

        /// <summary>
        /// 曲线
        /// </summary>
        Curve,
    }
}
