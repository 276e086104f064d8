/*
 * Window that shows a Gantt chart. It listens to a GanttType for added timelines and for
 * current-time changes. For each added timeline it adds a row view and a title view, and each time
 * change moves the TimePos marker. Assigning Gantt moves the event subscriptions from the old
 * chart to the new one and calls ClearAllUI. The rest is custom window chrome (drag, topmost,
 * minimize, maximize, close), plus scroll and size handlers that keep the title column, time strip
 * and marker lined up with the row panel.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Modules.SimpleGanttDir
{
    /// <summary>
    /// SimpleGanttViewer.xaml 的交互逻辑
    /// </summary>
    public partial class SimpleGanttViewer : Window
    {
        public double XScale { get; set; } = 1.00;
        private GanttType gantt = null;
        public SimpleGanttViewer()
        {
            this.InitializeComponent();
        }
        public GanttType Gantt
        {
            get
            {
                return this.gantt;
            }
            set
            {
                // Detach from the previous chart only when a different one is assigned. Removing
                // with a new delegate works because delegates compare equal by target and method.
                if (this.gantt != null && this.gantt != value)
                {
                    this.gantt.GanttTimelineAddedEvent -= new GanttType.GanttTimelineAddedEventHandler(this.Gantt_GanttTimelineAddedEvent);
                    gantt.GanttTimelineCurrentTimeChangedEvent -= new GanttType.GanttTimelineCurrentTimeChangedEventHandler(this.Gantt_GanttTimelineCurrentTimeChangedEvent);
                    this.ClearAllUI();
                }
                this.gantt = value;
                this.gantt.GanttTimelineAddedEvent += new GanttType.GanttTimelineAddedEventHandler(this.Gantt_GanttTimelineAddedEvent);
                gantt.GanttTimelineCurrentTimeChangedEvent += new GanttType.GanttTimelineCurrentTimeChangedEventHandler(this.Gantt_GanttTimelineCurrentTimeChangedEvent);
            }
        }

        private void Gantt_GanttTimelineCurrentTimeChangedEvent(object sender, GanttTimelineCurrentTimeChangedEventArgs e)
        {
            // The current time is used directly as the canvas x offset of the marker; XScale is
            // not applied here.
            Canvas.SetLeft(TimePos, e.CurrentTime);
        }

        public void RefreshAllWidth()
        {
            // SP must hold at least one child, all GanttTimelineView, since Cast throws on other
            // types and Max throws on an empty sequence. Every row is then widened to the widest
            // one.
            var maxValue = SP.Children.Cast<GanttTimelineView>().Max(x => x.Width);
            foreach (GanttTimelineView g in SP.Children)
            {
                g.SetWidth(maxValue);
            }
        }

        //Pan 拖动与关闭
        #region WindowOperator
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        public void ClearAllUI()
        {
        }
        /// <summary>
        /// 数据增加事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Gantt_GanttTimelineAddedEvent(object sender, GanttTimelineAddedEventArgs e)
        {
            // A null timeline is ignored. Otherwise the row goes into SP and the title into
            // SP_Title in the same order, so row i and title i belong together.
            if (e.AddTimeline != null)
            {
                var gantt = new GanttTimelineView(this);
                gantt.Timeline = e.AddTimeline;
                this.SP.Children.Add(gantt);

                var title = new GanttTitleView(this);
                title.Timeline = e.AddTimeline;
                this.SP_Title.Children.Add(title);
            }
        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // DragMove runs until the button is released and consumes the button-up. The synthetic
            // MouseLeftButtonUp afterwards lets handlers that wait for it still run.
            this.DragMove();
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            {
                RoutedEvent = MouseLeftButtonUpEvent
            });
        }
        /// <summary>
        /// True while Max has stretched the window over the work area.
        /// </summary>
        public bool MaxFlag { get; set; }
        private void TopMostChanged(object sender, RoutedEventArgs e)
        {
            this.Topmost = !this.Topmost;
            if (this.Topmost)
            {
                // When topmost, the window is also made partly transparent and the button icon is
                // swapped.
                this.Opacity = 0.85;
                this.Btn_TopMostChanged.FIcon3 = "\uE966";
            }
            else
            {
                this.Opacity = 1;
                this.Btn_TopMostChanged.FIcon3 = "\uE70B";
            }
        }
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Window bounds saved by Max before filling the work area, restored by the next Max call.
        /// </summary>
        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;
        private void Max(object sender, RoutedEventArgs e)
        {
            // The window is kept in Normal state; "maximized" here means sized to the work area,
            // which excludes the taskbar.
            this.WindowState = WindowState.Normal;
            if (!this.MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                this.MaxFlag = true;
            }
            else
            {
                // If the saved bounds already equal the work area, restoring them would change
                // nothing. In that case the window falls back to 800x600, centered: with a
                // 1920x1040 work area that gives Left 560 and Top 220.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - this.Height / 2;
                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }
                this.MaxFlag = false;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scrolling the rows also scrolls the title column vertically and SV2 horizontally, so
            // they stay aligned.
            this.SV_Title.ScrollToVerticalOffset(e.VerticalOffset);
            this.SV2.ScrollToHorizontalOffset(e.HorizontalOffset);
        }
        private void SP_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Canvas2 takes the row panel's width and the marker takes its height, so the marker
            // spans every row.
            this.Canvas2.Width = e.NewSize.Width;
            this.TimePos.Height = e.NewSize.Height;
        }
        #endregion
    }
}
