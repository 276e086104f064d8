/*
 * A borderless dialog that asks for one name. Apply copies the text box into Name and closes the
 * window, so the caller reads Name after the window has closed. Dragging the client area moves the
 * window, and Max switches between filling the work area and restoring the bounds it saved.
 */
using BradeZo.Items;
using BradeZo.Viewer.View.CargoDir;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Viewer.View.SubCategoryDir
{
    /// <summary>
    /// SubCategoryCreateWin.xaml 的交互逻辑
    /// </summary>
    public partial class SubCategoryCreateWin : Window
    {
        public SubCategoryCreateWin() => this.InitializeComponent();
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Name stays null unless Apply was clicked. It hides the inherited FrameworkElement.Name,
        /// so code that holds this window typed as Window sees the other property.
        /// </summary>
        public string Name { get; set; }
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // The text comes from the TextBox that Common.FindChild finds under TB_Name.
            Name = (Common.FindChild<TextBox>(TB_Name)).Text;
            this.Close();
        }
        #region 窗体客户区的事件函数
        /// <summary>
        /// DragMove returns only once the button is released, so the synthetic MouseLeftButtonUp
        /// raised afterwards stands in for the real release the drag consumed.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //设置事件处理完毕
            e.Handled = true;
            //若客户区按下鼠标拖动窗体
            base.DragMove();
            //当客户区的鼠标抬起需要手动触发并告诉其他控件该事件被处理
            base.RaiseEvent(
            new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            {
                RoutedEvent = Window.MouseLeftButtonUpEvent
            }
            );
        }
        #endregion
        #region 最大最小和关闭按钮点击方法
        /// <summary>
        /// Tracks whether Max has filled the work area. WindowState itself is never set to
        /// Maximized here.
        /// </summary>
        public bool MaxFlag { get; set; } = false;
        /// <summary>
        /// These fields hold the bounds saved when Max fills the work area, and restoring reads
        /// them back.
        /// </summary>
        private double leftPrev = 0;
        private double topPrev = 0;
        private double widthPrev = 0;
        private double heightPrev = 0;
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Each call toggles between the two states. The window state is set to Normal first, so
        /// that the explicit Left/Top/Width/Height take effect on a normal window.
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                // ActualWidth/ActualHeight give the rendered size even when Width/Height were
                // never set.
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;
                //1.设置位置
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                //2.设置宽高(任务栏以上区域)
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // If the saved bounds fill the work area, it falls back to 800x600 centred; e.g.
                // a 1920x1040 work area gives Left 560, Top 220.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - this.Height / 2;
                }
                else
                {
                    // Otherwise the window goes back exactly to the bounds saved on the last fill.
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }

                MaxFlag = false;
            }

        }

        /// <summary>
        /// Closing this way leaves Name unchanged from its previous value.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        #endregion
    }
}
