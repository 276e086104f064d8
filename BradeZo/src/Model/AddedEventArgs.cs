/*
 * Event arguments that carry a single AppTaskItem, assigned once through the constructor.
 */
using System;
using System.ComponentModel.Design.Serialization;

namespace BradeZo.Model
{
    /// <summary>
    /// 添加中的事件参数
    /// </summary>
    public class AddedEventArgs: EventArgs
    {
        public AppTaskItem Item { get; set; }

        public AddedEventArgs(AppTaskItem item) 
        {
            Item = item;
        }
    }
}
