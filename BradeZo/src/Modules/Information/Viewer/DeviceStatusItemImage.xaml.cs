/*
 * Shows an image for a monitor item: SetItemValue takes a string key, looks it up in the shared
 * SKImageLib and sets the Image control's source. Null and non-string values are ignored.
 */
using BradeZo.Dispatch;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.Modules.Information.Viewer
{
    /// <summary>
    /// DeviceStatusItemImage.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceStatusItemImage : DeviceStatusItemControl
    {
        public DeviceStatusItemImage()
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
            if(value == null)return;
            if (!(value is string)) return;
            // The source is set through ThreadInvoker's UI-thread call, so this method can be
            // called from other threads.
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                Image.Source = BradeZo.Viewer.View.DrawingAsset.SKImageLib[value as string].ImageSource;
            });
        }
    }
}
