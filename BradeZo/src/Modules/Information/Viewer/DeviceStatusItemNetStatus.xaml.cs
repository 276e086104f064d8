/*
 * Shows a signal-strength icon for a monitor item. SetItemValue takes a double and picks one of
 * five wifi SVGs from the application's Resources\SysImgs\wifi folder by threshold. It then takes
 * that icon's ImageSource from SKImageLib and puts it in the Image control. Null and non-double
 * values are ignored. Unlike the image item, it sets the source directly, so it must be called on
 * the UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.Modules.Information.Viewer
{
    /// <summary>
    /// DeviceStatusItemNetStatus.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceStatusItemNetStatus : DeviceStatusItemControl
    {
        public DeviceStatusItemNetStatus()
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
            if (value == null) return;
            if (!(value is double)) return;
            // The value is boxed to object first because a generic T cannot be cast straight to
            // double.
            double v = (double)(object)value;
            // Exactly 0 gives wifi0, up to 0.25 gives wifi25, up to 0.5 gives wifi50 and up to
            // 0.75 gives wifi75. Anything higher, e.g. 0.8 or 1.5, gives the full icon. A negative
            // value such as -0.1 is not 0, so it falls into the wifi25 band.
            if (v == 0)
                Image.Source = BradeZo.Viewer.View.DrawingAsset.SKImageLib[Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\wifi\\wifi0.svg"].ImageSource;
            else if (v <= 0.25)
                Image.Source = BradeZo.Viewer.View.DrawingAsset.SKImageLib[Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\wifi\\wifi25.svg"].ImageSource;
            else if (v <= 0.5)
                Image.Source = BradeZo.Viewer.View.DrawingAsset.SKImageLib[Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\wifi\\wifi50.svg"].ImageSource;
            else if (v <= 0.75)
                Image.Source = BradeZo.Viewer.View.DrawingAsset.SKImageLib[Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\wifi\\wifi75.svg"].ImageSource;
            else
                Image.Source = BradeZo.Viewer.View.DrawingAsset.SKImageLib[Associate.GetApplicationDirectory() + "\\Resources\\SysImgs\\wifi\\wifi.svg"].ImageSource;
        }
    }
}
