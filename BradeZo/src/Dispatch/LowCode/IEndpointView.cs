using System.Windows;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Ties an endpoint's on-screen Position to its model; GetPosition returns nothing, and
    /// PositionChanged reports moves.
    /// </summary>
    public interface IEndpointView
    {
        /// <summary>
        /// 端点的模型
        /// </summary>
        Endpoint Model { get; set; }
        /// <summary>
        /// 端点的位置坐标
        /// </summary>
        Point Position { get; set; }
        /// <summary>
        /// 获取端点的位置
        /// </summary>
        void GetPosition();
        /// <summary>
        /// 端点位置发生变化时候执行的事件
        /// </summary>
        public event LowCodeNode.PositionChangedEventHandler PositionChanged;
    }
}
