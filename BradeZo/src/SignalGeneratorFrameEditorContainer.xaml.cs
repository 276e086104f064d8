/*
 * Shows a SignalFrameAnimation's Frames as SignalGeneratorConfigFrame children in
 * SP_FrameContainer, one per frame. Add, removal (called back from a child's Remove button) and
 * Loaded each change Frames and then call Refresh. Refresh clears and rebuilds every child,
 * handing each one its frame and this container. Refresh itself needs Modify authority, so without
 * it a changed Frames list is not redrawn.
 */
using static BradeZo.Items.SignalGenerator;
using BradeZo.Model;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo
{
    /// <summary>
    /// SignalGeneratorFrameEditorContainer.xaml 的交互逻辑
    /// </summary>
    public partial class SignalGeneratorFrameEditorContainer : UserControl
    {
        public SignalGeneratorFrameEditorContainer()
        {
            InitializeComponent();
            // SetCurrentValue supplies a default animation without replacing a binding on
            // FrameAnimation, so a bound value can still take over.
            if (FrameAnimation == null) SetCurrentValue(FrameAnimationProperty, new SignalFrameAnimation());
        }


        public static readonly DependencyProperty FrameAnimationProperty =
            DependencyProperty.Register("FrameAnimation", typeof(SignalFrameAnimation),
                typeof(SignalGeneratorFrameEditorContainer), new PropertyMetadata(null, FrameAnimationChanged));
        public SignalFrameAnimation FrameAnimation
        {
            get { return (SignalFrameAnimation)GetValue(FrameAnimationProperty); }
            set { SetValue(FrameAnimationProperty, value); }
        }
        private static void FrameAnimationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (FrameAnimation == null || FrameAnimation.Frames == null) return;
            // An empty list gets one blank frame before drawing; for example, 0 frames become 1
            // and one editor row is shown.
            if (FrameAnimation.Frames.Count == 0) FrameAnimation.Frames.Add(new SignalFrame());
            Refresh();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(Modules.Authority.MainOperateEnum.PropertyOperate, Modules.Authority.AuthorityOperateEnum.Create)) return;
            FrameAnimation.Frames.Add(new SignalFrame());
            Refresh();
        }
        /// <summary>
        /// Called from a child's Remove_Click with its own Frame; Refresh then recreates the
        /// remaining children.
        /// </summary>
        public void RemoveFrame(SignalFrame frame)
        {
            if (!Global.Instance.AuthorityAccess(Modules.Authority.MainOperateEnum.PropertyOperate, Modules.Authority.AuthorityOperateEnum.Delete)) return;
            FrameAnimation.Frames.Remove(frame);
            Refresh();
        }

        public void Refresh()
        {
            if (!Global.Instance.AuthorityAccess(Modules.Authority.MainOperateEnum.PropertyOperate, Modules.Authority.AuthorityOperateEnum.Modify)) return;

            // This is a full rebuild, so text typed into a child box is lost unless it already
            // reached its frame through LostFocus.
            SP_FrameContainer.Children.Clear();
            FrameAnimation.Frames.Foreach((frame) =>
            {
                SP_FrameContainer.Children.Add(new SignalGeneratorConfigFrame
                {
                    Frame = frame,
                    Container = this,
                });
            });
        }

    }
}
