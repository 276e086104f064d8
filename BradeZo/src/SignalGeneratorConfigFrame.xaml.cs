/*
 * Edits one SignalFrame in WPF. On load it shows the frame's delay and trigger flag. It writes a
 * typed delay back when the text box loses focus, writes the checkbox state when it is checked,
 * and asks its owning container to remove the frame. Each edit path first checks PropertyOperate
 * authority (Modify or Delete) and returns silently if that is refused. The interval box sits at
 * 0.3 opacity while idle, goes to 1 on mouse move, and is set back to 0.3 through a DelayTask
 * after the mouse leaves.
 */
using LiveChartsCore.Defaults;
using BradeZo.Viewer.View;
using static BradeZo.Items.SignalGenerator;
using BradeZo.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo
{
    /// <summary>
    /// SignalGeneratorConfigFrame.xaml 的交互逻辑
    /// </summary>
    public partial class SignalGeneratorConfigFrame : UserControl
    {
        /// <summary>
        /// Set by SignalGeneratorFrameEditorContainer.Refresh when it creates this control; while
        /// it is null, Remove_Click does nothing.
        /// </summary>
        public SignalGeneratorFrameEditorContainer Container { get; set; } = null;
        public SignalGeneratorConfigFrame()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Frame values are copied into the controls only here, and FrameChanged is empty, so later
        /// changes to Frame are not pushed to the controls by this code.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TB_Interval.Opacity = 0.3;
            TB_Interval.Text = Frame.DelayWithPrev.ToString();
            CBX_IsCheck.IsChecked = Frame.Trigger;
        }

        /// <summary>
        /// One instance per control, used by MouseLeave to run the opacity reset through its Action
        /// method.
        /// </summary>
        private DelayTask delayTask = new DelayTask(200, true);

        private void TB_Interval_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(Modules.Authority.MainOperateEnum.PropertyOperate, Modules.Authority.AuthorityOperateEnum.Modify)) return;
            delayTask.Action(() =>
            {
                TB_Interval.Opacity = 0.3;
            });
        }

        private void TB_Interval_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Only users with Modify authority see the box brightened; for everyone else it stays at
        /// 0.3.
        /// </summary>
        private void TB_Interval_MouseMove(object sender, MouseEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(Modules.Authority.MainOperateEnum.PropertyOperate, Modules.Authority.AuthorityOperateEnum.Modify)) return;
            TB_Interval.Opacity = 1;
        }

        private void TB_Interval_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Non-numeric text is cleared and ignored, so DelayWithPrev keeps its old value. For
        /// example, "abc" becomes "" and the method returns, while "150" sets DelayWithPrev to
        /// 150.0.
        /// </summary>
        private void TB_Interval_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(Modules.Authority.MainOperateEnum.PropertyOperate, Modules.Authority.AuthorityOperateEnum.Modify)) return;

            if (!CoreHelper.isNumber(TB_Interval.Text)) TB_Interval.Text = "";
            if (TB_Interval.Text == "") return;
            double num = Convert.ToDouble(TB_Interval.Text);

            Frame.DelayWithPrev = num;
        }

        /// <summary>
        /// 参数
        /// </summary>
        public static readonly DependencyProperty FrameProperty =
            DependencyProperty.Register("Frame", typeof(SignalFrame),
                typeof(SignalGeneratorConfigFrame), new PropertyMetadata(new SignalFrame(), FrameChanged));
        /// <summary>
        /// 参数
        /// </summary>
        public SignalFrame Frame
        {
            get { return (SignalFrame)GetValue(FrameProperty); }
            set { SetValue(FrameProperty, value); }
        }
        private static void FrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Delete authority is checked here and again in Container.RemoveFrame, which rebuilds
            // every child control, this one included.
            if (!Global.Instance.AuthorityAccess(Modules.Authority.MainOperateEnum.PropertyOperate, Modules.Authority.AuthorityOperateEnum.Delete)) return;
            if(Container!=null)
            {
                Container.RemoveFrame(Frame);
            }
        }


        private void Img_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Img_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// IsChecked == true turns a null (indeterminate) checkbox state into false.
        /// </summary>
        private void CBX_IsCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(Modules.Authority.MainOperateEnum.PropertyOperate, Modules.Authority.AuthorityOperateEnum.Modify)) return;
            Frame.Trigger = CBX_IsCheck.IsChecked==true;
        }
    }
}
