namespace BradeZo.Modules.DockingViewer
{
    /// <summary>
    /// 对接查看器中的一项（Agv.DockingCount）的显示方式
    /// </summary>
    public class DockingShowItem
    {
        public enum ModeEnum
        {
            NotActive,
            /// <summary>
            /// 调度发往车辆的事件
            /// </summary>
            ActiveWithEvent,
            /// <summary>
            /// 车辆上报的数据
            /// </summary>
            ActiveWithAction,
        }
    }
}
