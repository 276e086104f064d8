using BradeZo.Model;
using BradeZo.Viewer.View.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 图片帧编辑：显示图元 Pic 的各帧，可添加图片帧、删除和左右移动选中的帧。
    /// 关闭时调用 Exit，并关闭配置区
    /// </summary>
    public partial class PictureSelecttor : UserControl
    {
        /// <summary>
        /// The picture whose frames are edited. It must be set before the panel is shown.
        /// </summary>
        public PictureView Pic { get; set; }

        public Action Exit { get; set; } = null;

        /// <summary>
        /// The frame last clicked in the editor; null until one is clicked or after it is removed.
        /// </summary>
        private Frame selectted = null;

        public PictureSelecttor()
        {
            InitializeComponent();
            FramesEditor.Form = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Pic != null)
                FramesEditor.RefreshFrames(Pic);
        }

        /// <summary>
        /// Called by the frames editor when a frame is clicked.
        /// </summary>
        public void SelecttedChanged(Frame frame)
        {
            selectted = frame;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (Pic == null) return;
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Multiselect = true,
                Filter = CoreHelper.Map("图片") + "|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.svg"
            };
            if (dialog.ShowDialog() != true) return;
            // Each file becomes one frame at the end, in the order the dialog returns them.
            foreach (var file in dialog.FileNames)
            {
                var frame = new Frame(Pic) { ImgSrc = file };
                Pic.Frames.FramesAdd(frame);
                FramesEditor.AddFrame(frame);
            }
            Pic.SafeInvalidate();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (Pic == null || selectted == null) return;
            Pic.Frames.FramesRemove(selectted);
            FramesEditor.RemoveFrame(selectted);
            selectted = null;
            Pic.SafeInvalidate();
        }

        private void MoveLeft_Click(object sender, RoutedEventArgs e)
        {
            if (Pic == null || selectted == null) return;
            Pic.Frames.FrameMoveLeft(selectted);
            FramesEditor.FrameMoveLeft(selectted);
            Pic.SafeInvalidate();
        }

        private void MoveRight_Click(object sender, RoutedEventArgs e)
        {
            if (Pic == null || selectted == null) return;
            Pic.Frames.FrameMoveRight(selectted);
            FramesEditor.FrameMoveRight(selectted);
            Pic.SafeInvalidate();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closed first, so a panel that Exit opens (the property monitor) stays shown.
            Global.Canvas.ConfigAreaClose();
            Exit?.Invoke();
        }
    }
}
