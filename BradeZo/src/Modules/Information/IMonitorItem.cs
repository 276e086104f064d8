using BradeZo.Modules.Information.Viewer;
using System;
using System.Windows.Media;

namespace BradeZo.Modules.Information
{
    public interface IMonitorItem : IDisposable
    {
        string Name { get; set; }
        Type ControlType { get; set; }
        PlacementEnum Placement { get; set; }
        /// <summary>
        /// Placement picks which area of the monitor display this item goes into.
        /// </summary>
        DeviceStatusItemControl Viewer { get; set; }
        object ValueCahce { get; set; } //上一次的值
        Brush Color { get; set; }
        Brush Background { get; set; }
        /// <summary>
        /// Takes the target entity, so each copy is tied to its own parent rather than sharing this
        /// item.
        /// </summary>
        IMonitorItem Clone(DeviceMonitorEntity parent);
        object GetValue();
    }

    /// <summary>
    /// 监控项摆放位置
    /// </summary>
    public enum PlacementEnum
    {
        /// <summary>
        /// 图像
        /// </summary>
        Image,

        /// <summary>
        /// 状态栏
        /// </summary>
        Header,

        /// <summary>
        /// 辅助状态信息
        /// </summary>
        Brief,

        /// <summary>
        /// 主状态信息
        /// </summary>
        MainArea,

        /// <summary>
        /// 失效图形
        /// </summary>
        Tail,
    }
}
