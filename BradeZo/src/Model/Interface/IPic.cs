using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using System.Windows;

namespace BradeZo.Model.Interface
{
    /// <summary>
    /// 作为按钮时鼠标按下事件
    /// </summary>
    public delegate void AsButton_MouseDownEventHandler(object sender, AsButton_MouseDownEventArgs e);
    /// <summary>
    /// 作为按钮时鼠标悬停事件
    /// </summary>
    public delegate void AsButton_MouseOverEventHandler(object sender, AsButton_MouseOverEventArgs e);
    /// <summary>
    /// 作为按钮时鼠标释放事件
    /// </summary>
    public delegate void AsButton_MouseUpEventHandler(object sender, AsButton_MouseUpEventArgs e);

    /// <summary>
    /// Drawable picture item that can also act as a button through the AsButton events.
    /// </summary>
    public interface IPic : IItem, ISimpleSerialize, ISystemObj, ICommuOwner, System.ComponentModel.INotifyPropertyChanged, IGlobalPropertyOwner, ReparseObject, IRecordChild, IGPropertyShowInMapOwner
    {
        /// <summary>
        /// 质量
        /// </summary>
        enum PictureQualityEnum
        {
            /// <summary>
            /// None is the first member, so an unset quality field defaults to None.
            /// </summary>
            None, Low, Medium, High
        }
        /// <summary>
        /// 当传感器检测到动作正确之后会触发鼠标释放
        /// </summary>
        event AsButton_MouseUpEventHandler AsButton_MouseUpEvent;
        /// <summary>
        /// Only the mouse-up event is documented as also fired after a sensor confirms the action.
        /// </summary>
        event AsButton_MouseDownEventHandler AsButton_MouseDownEvent;
        event AsButton_MouseOverEventHandler AsButton_MouseOverEvent;

        /// <summary>
        /// 关联名称
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 插图的帧数量
        /// </summary>
        int FramesCount { get; }

        /// <summary>
        /// 文字
        /// </summary>
        string Text { get; set; }

        /// <summary>
        /// 设置资源质量
        /// </summary>
        /// <param name="quality"></param>
        void SetQuality(PictureQualityEnum quality);
        /// <summary>
        /// 设置当前的动画的帧序号
        /// </summary>
        /// <param name="idx"></param>
        void SetCurrentFrameIndex(int idx);
        /// <summary>
        /// 使能动画
        /// </summary>
        /// <param name="enable"></param>
        void EnableAnimation(bool enable);
    }
}
