/*
 * Borderless message box window with a title, a message, Yes and Cancel buttons, and a
 * self-managed maximize. Every way of closing goes through the same steps: set Result, call the
 * Exit callback, cancel any pending auto-close timer, remove the window from
 * MsgBoxCollection.Instance.MsgBoxViewers, and close. Callers set Title, Content, AutoClose and
 * Exit before the window loads, because they are read only on load. With AutoClose on, a 5000 ms
 * timeout closes the box as if No had been chosen.
 */
using BradeZo.Dispatch;
using static BradeZo.Model.API;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Modules.MsgBox
{
    /// <summary>
    /// MsgBoxViewer.xaml 的交互逻辑
    /// </summary>
    public partial class MsgBoxViewer : Window
    {
        
        /// <summary>
        /// Holds the pending auto-close timeout so a manual close can cancel it; stays null when
        /// AutoClose is off.
        /// </summary>
        BradeZo.Model.API.TaskControl tc = null;
        public MsgBoxViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This property hides the window's own Title, so the text is shown in TBK_Title and not in
        /// the window caption.
        /// </summary>
        public string Title { get; set; }
        public string Content { get; set; }
        public bool AutoClose { get; set; }

        public MsgBoxReturnEnum Result { get; set; }

        /// <summary>
        /// Called with the result before the window closes; this is how callers receive the answer,
        /// because the window is not shown as a dialog that returns a value.
        /// </summary>
        public Action<MsgBoxReturnEnum> Exit { get; set; }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            Result = MsgBoxReturnEnum.Yes;
            this.Exit?.Invoke(Result);
            // Without this cancel, the timer would still fire later and run CloseAuto on a window
            // that is already closed.
            this.tc?.Cancel();
            // The window removes itself from the shared collection so that CloseAll no longer
            // reaches it.
            MsgBoxCollection.Instance.MsgBoxViewers.Remove(this);
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MsgBoxReturnEnum.No;
            this.Exit?.Invoke(Result);
            this.tc?.Cancel();
            MsgBoxCollection.Instance.MsgBoxViewers.Remove(this);
            this.Close();
        }

        /// <summary>
        /// Timeout, the close button and CloseAll all end here, so they report No, the same result
        /// as Cancel.
        /// </summary>
        public void CloseAuto()
        {
            Result = MsgBoxReturnEnum.No;
            this.Exit?.Invoke(Result);
            this.tc?.Cancel();
            MsgBoxCollection.Instance.MsgBoxViewers.Remove(this);
            this.Close();
        }

        private void CloseAll_Click(object sender, RoutedEventArgs e)
        {
            MsgBoxCollection.Instance.CloseAll();
        }

        //窗口加载完装载数据
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Title.Text = Title;
            TB_Msg.Text = Content;

            if (AutoClose)
            {
                // The timeout callback may run off the UI thread, so the close is passed to
                // ThreadInvoker to run on the UI thread.
                this.tc = SetTimeout((ctrl) =>
                {
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        this.CloseAuto();
                    });

                }, 5000);
            }
        }

        //最大化时的窗口属性
        public bool MaxFlag { get; set; }
        /// <summary>
        /// Bounds saved before the custom maximize; Max restores them on the next toggle.
        /// </summary>
        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;

        /// <summary>
        /// 最小化按钮的事件
        /// </summary>
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 最大化按钮的点击事件
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            // The window is set back to Normal first, so the bounds set below take effect and are
            // not overridden by a minimized or maximized state.
            this.WindowState = WindowState.Normal;
            // Maximizing fills SystemParameters.WorkArea instead of using WindowState.Maximized,
            // so the window stays clear of the taskbar.
            if (!MaxFlag)
            {
                leftPrev = Left;
                topPrev = Top;
                widthPrev = ActualWidth;
                heightPrev = ActualHeight;
                Left = SystemParameters.WorkArea.Left;
                Top = SystemParameters.WorkArea.Top;
                Height = SystemParameters.WorkArea.Height;
                Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // If the saved bounds fill the work area, it goes to a centred 800x600 instead of
                // them. A 1920x1040 area gives Left 560, Top 220.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top
                    && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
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

        /// <summary>
        /// 关闭按钮的点击事件
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.CloseAuto();
        }

        /// <summary>
        /// 窗口拖动事件
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // After DragMove returns, a synthetic MouseLeftButtonUp is raised on the window, so
            // handlers waiting for the button release still get one.
            e.Handled = true;
            DragMove();
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });

        }
    }
}
