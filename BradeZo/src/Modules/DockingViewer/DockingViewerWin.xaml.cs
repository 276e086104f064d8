using System.Windows;
using BradeZo.Items;

namespace BradeZo.Modules.DockingViewer
{
    /// <summary>
    /// 一台车的对接调用计数：事件和上报数据各一格，有计数的格子着色
    /// </summary>
    public partial class DockingViewerWin : Window
    {
        public Agv Agv { get; set; }

        public DockingViewerWin(Agv agv)
        {
            Agv = agv;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = Agv?.Name;
            // A null Agv or missing docking info leaves the title and count list empty instead of
            // throwing.
            IC_Counts.ItemsSource = Agv?.DockingInfoEntity?.DockingCounts;
        }
    }
}
