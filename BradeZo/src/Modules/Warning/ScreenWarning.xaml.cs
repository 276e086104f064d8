/*
 * Shows the current screen warning from the ScreenWarningCollection singleton together with a
 * count of unread warnings. Window_Loaded subscribes to NewCreateScreenWarningEvent and
 * Window_Unloaded unsubscribes. Each event re-reads Current on the UI thread and closes the window
 * once none is left. ConfigCurrent fills the fields from Current and, for auto-closing warnings,
 * binds the remaining-time text to the item. When the window is closed, the Exit callback runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace BradeZo.Modules.Warning
{
    /// <summary>
    /// ScreenWarning.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenWarning : Window
    {
        public ScreenWarning()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 退出回调
        /// </summary>
        public Action Exit { get; set; }
        private void Operate_Click(object sender, RoutedEventArgs e)
        {
            if (Current == null) return;
            // Passes the warning to the item's configured callback; the button is hidden when no
            // callback exists.
            if (Current.Config.Operate != null) Current.Config.Operate(Current.DWarning);
        }

        private void Read_Click(object sender, RoutedEventArgs e)
        {
            if (Current != null) Current.Read = true;
            // RefreshCurrent is called even when Current is null.
            ScreenWarningCollection.Instance.RefreshCurrent();
        }

        public ScreenWarningItem Current { get; set; }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TBK_Sum.Text = string.Format(BradeZo.Viewer.View.CoreHelper.Map("共计")+":{0}", ScreenWarningCollection.Instance.ScreenWarnings.
                Where(x => x.Read == false).Count());
            Current = ScreenWarningCollection.Instance.Current;
            ScreenWarningCollection.Instance.NewCreateScreenWarningEvent += Instance_NewCreateScreenWarningEvent;
            if (Current != null) this.ConfigCurrent();
        }
        /// <summary>
        /// 设置当前
        /// </summary>
        public void ConfigCurrent()
        {
            // Removes any binding left from a previous item before the fields are filled for this
            // one.
            System.Windows.Data.BindingOperations.ClearAllBindings(TBK_RestTime);
            this.TBK_WarningName.Text = Current.DWarning.Name;
            // Milliseconds follow a colon; a null OccurTime leaves the text empty.
            this.TBK_OccurTime.Text = Current.OccurTime?.ToString("yyyy-MM-dd HH:mm:ss:fff");
            this.TBK_Type.Text = string.Format(BradeZo.Viewer.View.CoreHelper.Map("类型")+":{0}" ,Current.DWarning.TypeString);
            this.TBK_Level.Text = string.Format(BradeZo.Viewer.View.CoreHelper.Map("等级")+":{0}", Current.DWarning.Level);
            this.TBK_Source.Text = string.Format(BradeZo.Viewer.View.CoreHelper.Map("来源") + ":{0}", Current.DWarning.Source);
            this.TBK_Content.Text = Current.DWarning.Detail;
            if (Current.Config.Operate != null) this.Btn_Operate.Visibility = Visibility.Visible;
            else this.Btn_Operate.Visibility = Visibility.Hidden;
            if (Current.Config.AutoClose)
            {
                this.TBK_RestTime.SetBinding(TextBlock.TextProperty, new Binding("AutoCloseTimeRest")
                { Source = Current, Mode = BindingMode.OneWay });
            }
            else this.TBK_RestTime.Text = "";
        }

        private void Instance_NewCreateScreenWarningEvent(object sender, NewCreateScreenWarningEventArgs e)
        {
            // The event may be raised off the UI thread, so the controls are updated through the
            // UI dispatcher.
            BradeZo.Dispatch.ThreadInvoker.Instance.RunByUiThread(() =>
            {
                TBK_Sum.Text = string.Format(BradeZo.Viewer.View.CoreHelper.Map("共计") + ":{0}", ScreenWarningCollection.Instance.ScreenWarnings.
                Where(x => x.Read == false).Count());
                Current = ScreenWarningCollection.Instance.Current;
                if(Current==null)
                   this.Close();
                if (Current != null) ConfigCurrent();
            });
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            ScreenWarningCollection.Instance.NewCreateScreenWarningEvent -= Instance_NewCreateScreenWarningEvent;
        }

        private void AllRead_Click(object sender, RoutedEventArgs e)
        {
            ScreenWarningCollection.Instance.AllRead();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (this.Exit != null)
                this.Exit();
        }
    }
}
