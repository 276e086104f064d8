/*
 * Shows a battery level by passing a double value to the Battery element.
 */
using BradeZo.UControl;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Information.Viewer
{
    /// <summary>
    /// DeviceStatusItemBattery.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceStatusItemBattery : DeviceStatusItemControl
    {
        public DeviceStatusItemBattery()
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
        }
       
        public override void SetItemValue<T>(T value)
        {
            // Ignores null and any value that is not a boxed double.
            if (value==null) return;
            if (!(value is double)) return;

            // The cast truncates, e.g. 87.9 becomes 87.
            Battery.BatteryValue=(int)(double)(object)value;
        }
    }
}
