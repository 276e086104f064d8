using System.Windows.Input;

namespace BradeZo.View.Task;

/// <summary>
/// CanvasView内容的拖放事件参数
/// </summary>
public class DragMoveEventArgs : System.EventArgs
{
    /// <summary>
    /// 使用鼠标拖动事件参数
    /// </summary>
    public MouseEventArgs MouseEvent { get; }
    /// <summary>
    /// 拖动的X轴距
    /// </summary>
    /// 由上游传入
    public double DeltaX { get; }
    /// <summary>
    /// 拖动的Y轴距
    /// </summary>
    /// 由上游传入
    public double DeltaY { get; }
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="mouseEvent">鼠标事件</param>
    /// <param name="deltaX">X轴拖拽距离</param>
    /// <param name="deltaY">Y轴拖拽距离</param>
    public DragMoveEventArgs(MouseEventArgs mouseEvent, double deltaX, double deltaY)
    {
        // Values are stored as given, with no checks. Their unit and sign follow whoever raises
        // the event.
        MouseEvent = mouseEvent;
        DeltaX = deltaX;
        DeltaY = deltaY;
    }
}
