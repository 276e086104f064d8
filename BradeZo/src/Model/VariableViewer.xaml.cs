using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BradeZo.Model
{
    /// <summary>
    /// 变量监视窗口：列出脚本用 API.SeeVar 登记的变量（API.SeeVarInfos），每 500 ms 读一次值；
    /// 双击列表或字典变量打开它的明细列表。
    /// </summary>
    public partial class VariableViewer : Window
    {
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };

        public VariableViewer()
        {
            InitializeComponent();
            timer.Tick += (s, e) => RefreshValues();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshValues();
            timer.Start();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            timer.Stop();
        }

        /// <summary>
        /// Rebuilds the rows when variables were added or removed, then reads every value again.
        /// </summary>
        private void RefreshValues()
        {
            var vars = API.SeeVarInfos.ToList();
            if (DG_Vars.Items.Count != vars.Count)
                DG_Vars.ItemsSource = vars;
            foreach (var info in vars)
                info.GetValue();
        }

        private void DG_Vars_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DG_Vars.SelectedItem is API.SeeVarInfo info)
            {
                // The variable may belong to a script that has since been unloaded.
                try { info.ShowList(); }
                catch (Exception ex) { ex.ToExceptionString(); }
            }
        }
    }
}
