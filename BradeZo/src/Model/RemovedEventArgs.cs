/*
 * Event arguments that carry one AppTaskItem for a removal, assigned once through the constructor.
 */
using System;
using System.ComponentModel.Design.Serialization;

namespace BradeZo.Model
{
    /// <summary>
    /// 移除中的事件参数
    /// </summary>
    public class RemovedEventArgs: EventArgs
    {
        public AppTaskItem Item { get; set; }

        public RemovedEventArgs(AppTaskItem item) 
        {
            Item = item;
        }
    }
}
