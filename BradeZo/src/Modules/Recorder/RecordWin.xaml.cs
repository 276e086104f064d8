using Newtonsoft.Json.Linq;
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Recorder
{
    /// <summary>
    /// RecordWin.xaml 的交互逻辑
    /// </summary>
    public partial class RecordWin : Window
    {
        RecordInfo record = null;
        public System.Windows.Threading.DispatcherTimer timer { get; set; }
        public RecordWin()
        {
            InitializeComponent();
        }
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // The button caption doubles as the session state. While it reads the mapped "start"
            // text, a click begins recording; any other caption stops it.
            if (Btn_Start.Content as string == CoreHelper.Map("开始"))
            {
                Btn_Start.Content = CoreHelper.Map("停止");
                Btn_Start.FIcon3 = "";
                CB_StartTime.FindChild<TextBox>().Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // record stays null until the first start, so the timer tick and every stop path
                // skip it until then.
                record = RecordHelper.RecordFactory();
                record.Start();
                Global.Instance.Record = true;

                Border_RecordFlag.Background = "#FF4000".ToBrush();
            }
            else
            {
                // Stopping also closes the window. The global Record flag is cleared on every exit
                // path: stop, the close button and unload.
                record?.Stop();
                Global.Instance.Record = false;
                Close();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            record?.Stop();
            Global.Instance.Record = false;
            Close();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            timer = new System.Windows.Threading.DispatcherTimer();
            // Ticks once a second and shows the elapsed time as hh:mm:ss. For example, a start at
            // 10:00:00 reads "00:01:05" at 10:01:05. Duration() keeps the value positive if the
            // clock moves back.
            timer.Interval = new TimeSpan(0, 0, 0, 1, 0);//这里是一秒执行一次
            timer.Tick += ((object _sender, EventArgs _e) =>
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    if (record != null)
                        CB_UseTime.FindChild<TextBox>().Text = string.Format("{0:hh\\:mm\\:ss}",
                            DateTime.Now.Subtract(record.StartTime).Duration());
                });
            });
            timer.Start();
        }

        /// <summary>
        /// Stops the session even when the window goes away without using either button.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            record?.Stop();
            Global.Instance.Record = false;
        }
    }
}
