/*
 * Shows one image in a window with its own minimize, maximize, close and drag handlers. Maximize
 * is done by hand: the window is sized to the work area, and its previous bounds are kept for the
 * toggle back.
 */
using System.Windows;
using System.Windows.Input;

namespace BradeZo.Modules.QACenter
{
    /// <summary>
    /// QA_ImagePreview.xaml 的交互逻辑
    /// </summary>
    public partial class QA_ImagePreview : Window
    {
        /// <summary>
        /// These four fields hold the bounds saved just before the last maximize.
        /// </summary>
        private double leftPrev = 0;
        private double topPrev = 0;
        private double widthPrev = 0;
        private double heightPrev = 0;
        public QA_ImagePreview()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 设置图片
        /// </summary>
        /// <param name="imgSrc"></param>
        public void SetImage(System.Windows.Media.ImageSource imgSrc)
        {
            this.Img.Source = imgSrc;
        }

        /// <summary>
        /// True while the window has been sized to fill the work area.
        /// </summary>
        public bool MaxFlag { get; set; }

        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// 窗口最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Max(object sender, RoutedEventArgs e)
        {
            // The window is first set back to Normal state so that the bounds set below take
            // effect.
            this.WindowState = WindowState.Normal;
            if (!this.MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;

                Left = SystemParameters.WorkArea.Left;
                Top = SystemParameters.WorkArea.Top;
                Height = SystemParameters.WorkArea.Height;
                Width = SystemParameters.WorkArea.Width;

                MaxFlag = true;
            }
            else
            {
                // If the saved bounds already equal the work area, restoring them would change
                // nothing. The window is instead set to 800x600 and centred. For example, a
                // 1920x1040 work area gives Left 560 and Top 220.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    Width = 800;
                    Height = 600;
                    Left = SystemParameters.WorkArea.Width / 2 - Width / 2;
                    Top = SystemParameters.WorkArea.Height / 2 - Height / 2;
                }
                else
                {
                    Left = leftPrev;
                    Top = topPrev;
                    Height = heightPrev;
                    Width = widthPrev;
                }

                MaxFlag = false;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // DragMove returns only after the button is released. The synthetic MouseLeftButtonUp
            // then lets release handlers still run.
            this.DragMove();
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }
    }
}
