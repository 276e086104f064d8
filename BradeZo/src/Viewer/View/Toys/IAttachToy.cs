using System;
using System.Windows;

namespace BradeZo.Viewer.View.Toys
{
    /// <summary>
    /// 附加图元：挂在一个图元（Parent）旁边、按绑定的属性值显示的小图标（AttachToy 及其子类）
    /// </summary>
    public interface IAttachToy
    {
        /// <summary>
        /// 所挂的图元
        /// </summary>
        ISDrawing Parent { get; set; }

        /// <summary>
        /// 绑定的属性及取值对应的图片
        /// </summary>
        BindingInfo BindingInfo { get; set; }

        /// <summary>
        /// 上次检查时的属性值
        /// </summary>
        object OldValue { get; set; }

        Size Size { get; set; }

        double Radian { get; set; }

        /// <summary>
        /// 相对父图元中心的方向（弧度）与距离
        /// </summary>
        double ParentRadian { get; set; }

        /// <summary>
        /// The distance half of the offset described on ParentRadian; both are measured from the
        /// parent's centre.
        /// </summary>
        double ParentDistance { get; set; }

        Rect Bound { get; set; }

        IAttachToy Clone();

        void ToyCheck();

        void Animation();

        void Draw(SkiaSharp.SKCanvas canvas, DrawingFromEnum from);

        void CalcBound();

        Tuple<bool, Point> HitTest(Point p, SCanvas.HitTestMouseMode mode, SCanvas.HitTestMouseClickCount cnt);

        void OnMouseUp(Point p);

        void OnMouseDown(Point p, SCanvas.HitTestMouseClickCount cnt);

        void OnMouseRightDown(Point p, SCanvas.HitTestMouseClickCount cnt);

        void OnMouseOver(Point p);

        void OnKeyDown(System.Windows.Input.KeyEventArgs e);
    }
}
