/*
 * Draws a progress bar for a monitor item. On load it shows the item's name. SetItemValue clamps a
 * double fraction to 0..1, sizes the Bar from the border's current width and prints the rounded
 * percentage.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Information.Viewer
{
    /// <summary>
    /// DeviceStatusItemProgress.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceStatusItemProgress : DeviceStatusItemControl
    {
        public DeviceStatusItemProgress()
        {
            InitializeComponent();
            Loaded += DeviceStatusItemTextBlock_Loaded;
            Unloaded += DeviceStatusItemTextBlock_Unloaded;
        }

        private void DeviceStatusItemTextBlock_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void DeviceStatusItemTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TB_Name.Text = Item.Name;
        }
        public override void SetItemValue<T>(T value)
        {
            if (value == null) return;
            if (!(value is double)) return;
            double v = (double)(object)value;
            // Clamping keeps the bar inside the border, e.g. 1.3 becomes 1 and -0.2 becomes 0.
            if (v < 0) v = 0;
            if (v > 1) v = 1;
            // Four units are taken off the border width, so with ActualWidth 204 and v 0.5 the bar
            // is 100 wide. Before layout, ActualWidth is still 0.
            Bar.Width = (MainBorder.ActualWidth-4)*v;
            // The fraction is rounded to two decimals before scaling, so 0.254 becomes 0.25 and
            // shows as 25%.
            TB_Progress.Text = string.Format("{0}%", Math.Round(v,2) * 100);
        }
    }
}
