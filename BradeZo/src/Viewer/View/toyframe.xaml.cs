/*
 * Edits one frame of a frame animation: the frame's image and its delay after the previous frame.
 * The frame and its owning ToyFrameEditContainer are set by the container when it builds its rows;
 * removing the frame and inserting extra frames are handed to that container, which rebuilds all
 * rows. Clicking the image opens a picture picker; the first picked image replaces this frame's
 * image and any others become new frames right after it. The delay box is faint until hovered and
 * fades back after a DelayTask set up with 200.
 */
using BradeZo.Items;
using BradeZo.Model;
using static BradeZo.Viewer.View.Toys.BindingInfo;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// ToyFrame.xaml 的交互逻辑
    /// </summary>
    public partial class ToyFrame : UserControl
    {
        public static readonly DependencyProperty FrameProperty = DependencyProperty.Register("Frame", typeof(BindingFrame), typeof(StackPanel), new PropertyMetadata(new BindingFrame(), FrameChanged));

        /// <summary>
        /// Set by ToyFrameEditContainer.Refresh for each frame in the animation.
        /// </summary>
        public BindingFrame Frame
        {
            get => (BindingFrame)GetValue(FrameProperty);
            set => SetValue(FrameProperty, value);
        }
        private static void FrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        private DelayTask delayTask = new DelayTask(200);
        /// <summary>
        /// Needed by Remove_Click and by the image picker callback, which ask it to remove or
        /// insert frames.
        /// </summary>
        public ToyFrameEditContainer Container { get; set; } = null;
        /// <summary>
        /// True only for the first row; that row hides its delay box.
        /// </summary>
        public bool IsFirst { get; set; } = false;
        public ToyFrame()
        {
            InitializeComponent();
        }
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (Container != null)
            {
                Container.RemoveFrame(Frame);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The delay value is DelayWithPrev, which the first frame has no previous frame for.
            if (IsFirst) TB_Interval.Visibility = Visibility.Hidden;
            TB_Interval.Opacity = 0.3;
            TB_Interval.Text = Frame.DelayWithPrev.ToString();
            if (!string.IsNullOrEmpty(Frame.Img))
            {
                Img.Source = Common.ConvertSvg2Img(Frame.Img);
            }
        }

        private void Img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1)
            {
                ToyPictureSelecttor pictureSelecttor = new ToyPictureSelecttor();
                // The picker is given the animation's Parent binding info to choose images from.
                pictureSelecttor.BindingInfo = Container.FrameAnimation.Parent;
                pictureSelecttor.Exit = (imgs) =>
                {
                    if (imgs.Count > 0)
                    {
                        this.Frame.Img = imgs[0];
                        Img.Source = Common.ConvertSvg2Img(Frame.Img);
                        // Example: picking a, b and c for the frame at index 2 sets a on this
                        // frame and inserts b and c at indexes 3 and 4.
                        if (imgs.Count > 1)
                        {
                            int idx = Container.FrameAnimation.Frames.IndexOf(this.Frame);
                            Container.InsertFrame(idx + 1, imgs.Skip(1).ToList());
                        }
                    }
                };
                // ShowDialog blocks until the picker closes; Exit runs with the picked image list.
                pictureSelecttor.ShowDialog();
            }
        }

        private void Img_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void TB_Interval_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void TB_Interval_MouseMove(object sender, MouseEventArgs e)
        {
            // Hovering makes the delay box fully visible; MouseLeave fades it back to 0.3 through
            // the delay task.
            TB_Interval.Opacity = 1;
        }

        private void TB_Interval_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void TB_Interval_MouseLeave(object sender, MouseEventArgs e)
        {
            delayTask.Action(() =>
            {
                TB_Interval.Opacity = 0.3;
            });
        }

        private void TB_Interval_LostFocus(object sender, RoutedEventArgs e)
        {
            // Non-numeric text is cleared and empty text leaves DelayWithPrev unchanged, so "abc"
            // keeps the old delay while "150" sets it to 150.
            if (!CoreHelper.isNumber(TB_Interval.Text)) TB_Interval.Text = "";
            if (TB_Interval.Text == "") return;
            var val = Convert.ToDouble(TB_Interval.Text);
            Frame.DelayWithPrev = (val);
        }
    }
}
