/*
 * Defines two event-argument types: one carries a WPF point for position-change notifications, the
 * other carries the IRuleTriggerIO endpoint a pending connection starts from.
 */
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System;

namespace BradeZo.Model.Rule
{
    /// <summary>
    /// OUT 节点的位置变动监听
    /// </summary>
    public class  PositionChangedEventArgs : EventArgs
    {

        /// <summary>
        /// TaskItem's Position setter builds this with the new position after storing it and then
        /// raises PositionChanged.
        /// </summary>
        public System.Windows.Point Position { get; set; }
        /// <param name="position">start node point</param>
        public PositionChangedEventArgs(System.Windows.Point position)
        {
            Position = position;
        }
    }

    /// <summary>
    /// 创建节点（是否可连接）触发的事件参数
    /// </summary>
    public class PendingConnectionEventArgs : EventArgs
    {

        public IRuleTriggerIO StartEndpoint { get; set; }
        /// <param name="startEndpoint">start node</param>
        public PendingConnectionEventArgs(IRuleTriggerIO startEndpoint)
        {
            StartEndpoint = startEndpoint;
        }
    }
   
}
