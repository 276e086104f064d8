/*
 * A monitor bound to one object; its cloned items read from Object, and the polling loop refreshes
 * it only while Viewer is set.
 */
using BradeZo.Modules.Information.Viewer;
using System;

namespace BradeZo.Modules.Information
{
    public class DeviceMonitorEntity : DeviceMonitor
    {
        /// <summary>
        /// 对象
        /// </summary>
        public object Object { get; set; }

        /// <summary>
        /// 显示器
        /// </summary>
        public DeviceStatusItemViewer Viewer { get; set; }
    }
}
