/*
 * Edits the frames of one frame animation by showing a ToyFrame row for each frame. Every change
 * (add, remove, insert) edits FrameAnimation.Frames first and then calls Refresh, which throws
 * away all rows and builds new ones in list order. Loading adds an empty frame when the list has
 * none, so the editor always shows at least one row. Remove_Click removes this animation's pair
 * from its parent instead of a single frame.
 */
using BradeZo.Items;
using BradeZo.Model;
using static BradeZo.Viewer.View.Toys.BindingInfo;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// ToyFrameEditContainer.xaml 的交互逻辑
    /// </summary>
    public partial class ToyFrameEditContainer : UserControl
    {
        public static readonly DependencyProperty FrameAnimationProperty = DependencyProperty.Register("FrameAnimation", typeof(BindingFrameAnimation), typeof(ToyFrameEditContainer), new PropertyMetadata(new BindingFrameAnimation(), FrameAnimationChanged));
        public BindingFrameAnimation FrameAnimation
        {
            get => (BindingFrameAnimation)GetValue(FrameAnimationProperty);
            set => SetValue(FrameAnimationProperty, value);
        }
        private static void FrameAnimationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public ToyFrameEditContainer()
        {
            InitializeComponent();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            FrameAnimation.Frames.Add(new BindingFrame());
            Refresh();
        }

        /// <summary>
        /// Called by a ToyFrame's remove button; the whole row list is rebuilt afterwards.
        /// </summary>
        public void RemoveFrame(BindingFrame frame)
        {
            FrameAnimation.Frames.Remove(frame);
            Refresh();
        }
        /// <summary>
        /// Each image becomes a new frame, inserted as a block starting at idx in the order given;
        /// ToyFrame passes its own index plus one.
        /// </summary>
        public void InsertFrame(int idx, List<string> imgs)
        {
            List<BindingFrame> frames = new List<BindingFrame>();
            foreach (string img in imgs)
            {
                frames.Add(new BindingFrame() { Img = img });
            }
            FrameAnimation.Frames.InsertRange(idx, frames);
            Refresh();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (FrameAnimation == null || FrameAnimation.Frames == null || FrameAnimation.Frames.Count == 0)
                FrameAnimation.Frames.Add(new BindingFrame());
            Refresh();
        }
        public void Refresh()
        {
            // Rows are recreated rather than updated, so each new ToyFrame reads its frame values
            // again when it loads.
            SP_FrameContainer.Children.Clear();
            bool first = true;
            // The first flag is true only for the first frame, so only that row gets IsFirst and
            // hides its delay box.
            FrameAnimation.Frames.Foreach((frame) =>
            {
                SP_FrameContainer.Children.Add(new ToyFrame()
                {
                    IsFirst = first,
                    Frame = frame,
                    Container = this
                });
                first = false;
            });
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Removes the pair that holds this animation from the parent's Pairs, leaving the
            // Frames list itself unchanged.
            FrameAnimation.Parent.Pairs.Remove(FrameAnimation.ParentPair);
        }
    }
}
