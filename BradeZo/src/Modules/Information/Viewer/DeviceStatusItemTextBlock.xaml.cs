/*
 * Shows a monitor item as a name and a text value. On load it clears the value and shows the
 * item's name. SetItemValue writes the ToString of any non-null value, using the item's foreground
 * and background brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.Modules.Information.Viewer
{
    /// <summary>
    /// DeviceStatusItemTextBlock.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceStatusItemTextBlock : DeviceStatusItemControl
    {
        public DeviceStatusItemTextBlock()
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
            // Loaded also fires when the control is re-added to the tree, so a value set before
            // loading is wiped until the next SetItemValue.
            TB_Value.Text = "";
            TB_Name.Text = Item.Name;
        }
        public override void SetItemValue<T>(T value)
        {
            if (value == null) return;
            TB_Value.Foreground = Item.Color;
            TB_Value.Background = Item.Background;
            TB_Value.Text = value.ToString();
        }
    }
}
