using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.View.Task;

/// <summary>
/// 缩放事件参数
/// </summary>
public class ZoomEventArgs : System.EventArgs
{
    /// <summary>
    /// 鼠标事件
    /// </summary>
    public MouseEventArgs MouseEvent { get; }
    /// <summary>
    /// 旧的缩放
    /// </summary>
    public ScaleTransform OldScaleScale { get; }
    /// <summary>
    /// 新的缩放
    /// </summary>
    public ScaleTransform NewScale { get; }
    /// <summary>
    /// 内容偏移
    /// </summary>
    public System.Windows.Point ContentOffset { get; }
    /// <summary>
    /// 缩放事件构造函数
    /// </summary>
    /// <param name="e">鼠标事件</param>
    /// <param name="oldScale">旧缩放</param>
    /// <param name="newScale">新缩放</param>
    /// <param name="contentOffset">内容偏移</param>
    public ZoomEventArgs(MouseEventArgs e, ScaleTransform oldScale, ScaleTransform newScale, System.Windows.Point contentOffset)
    {
        // The transforms are kept by reference, so later changes a caller makes to them show
        // through these properties.
        MouseEvent = e;
        OldScaleScale = oldScale;
        NewScale = newScale;
        ContentOffset = contentOffset;
    }
}
