/*
 * Event data carrying one Point, set by the constructor and still writable afterwards.
 */
using System;
using System.Windows;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// 位置变化事件参数
    /// </summary>
    public class PositionChangedEventArgs : EventArgs
    {
        public Point Position { get; set; }

        public PositionChangedEventArgs(Point position)
        {
            Position = position;
        }
    }
}
