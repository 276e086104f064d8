/*
 * Shows a battery level as up to six segment shapes. An integer charge set through the
 * BatteryValue dependency property is sorted into bands by its change callback. That callback
 * shows the matching number of Path_0 to Path_5, lowest-numbered first, and paints the visible
 * ones with one shared brush running from green in the top band to red in the lowest. Nothing else
 * drives the display, so the look changes only when BatteryValue gets a new value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.UControl;

/// <summary>
/// Battery.xaml 的交互逻辑
/// </summary>
public partial class Battery : UserControl
{
    public Battery()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The default is int.MinValue rather than 0, so a first assignment of 0 still counts as a
    /// change and the callback runs. The default itself matches no branch, which leaves the
    /// segments as the XAML declares them.
    /// </summary>
    public static readonly DependencyProperty BatteryValueProperty =
    DependencyProperty.Register("BatteryValue", typeof(int), typeof(Battery)
        , new FrameworkPropertyMetadata(int.MinValue, new PropertyChangedCallback(BatteryValueChanged)));
    public int BatteryValue
    {
        get { return (int)GetValue(BatteryValueProperty); }
        set { SetValue(BatteryValueProperty, value); }
    }

    /// <summary>
    /// WPF calls this only when the stored value actually changes. Bands are checked from the
    /// highest down, so the first threshold met wins: 70 fails 95 and 83 but passes 66, giving
    /// Path_0 to Path_3 visible in the b66 colour and Path_4 and Path_5 hidden. Values above 100
    /// still take the top band.
    /// </summary>
    private static void BatteryValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        int value = (int)e.NewValue;
        Battery battery = d as Battery;

        // Only visible segments are repainted in each band; hidden ones keep their last brush
        // until a higher band shows and repaints them.
        if (value >= 95)
        {
            battery.Path_0.Visibility = Visibility.Visible;
            battery.Path_1.Visibility = Visibility.Visible;
            battery.Path_2.Visibility = Visibility.Visible;
            battery.Path_3.Visibility = Visibility.Visible;
            battery.Path_4.Visibility = Visibility.Visible;
            battery.Path_5.Visibility = Visibility.Visible;
            battery.Path_0.Fill = b95;
            battery.Path_1.Fill = b95;
            battery.Path_2.Fill = b95;
            battery.Path_3.Fill = b95;
            battery.Path_4.Fill = b95;
            battery.Path_5.Fill = b95;
        }
        else if (value >= 83)
        {
            battery.Path_0.Visibility = Visibility.Visible;
            battery.Path_1.Visibility = Visibility.Visible;
            battery.Path_2.Visibility = Visibility.Visible;
            battery.Path_3.Visibility = Visibility.Visible;
            battery.Path_4.Visibility = Visibility.Visible;
            battery.Path_5.Visibility = Visibility.Hidden;
            battery.Path_0.Fill = b83;
            battery.Path_1.Fill = b83;
            battery.Path_2.Fill = b83;
            battery.Path_3.Fill = b83;
            battery.Path_4.Fill = b83;

        }
        else if (value >= 66)
        {
            battery.Path_0.Visibility = Visibility.Visible;
            battery.Path_1.Visibility = Visibility.Visible;
            battery.Path_2.Visibility = Visibility.Visible;
            battery.Path_3.Visibility = Visibility.Visible;
            battery.Path_4.Visibility = Visibility.Hidden;
            battery.Path_5.Visibility = Visibility.Hidden;
            battery.Path_0.Fill = b66;
            battery.Path_1.Fill = b66;
            battery.Path_2.Fill = b66;
            battery.Path_3.Fill = b66;
        }
        else if (value >= 49)
        {
            battery.Path_0.Visibility = Visibility.Visible;
            battery.Path_1.Visibility = Visibility.Visible;
            battery.Path_2.Visibility = Visibility.Visible;
            battery.Path_3.Visibility = Visibility.Hidden;
            battery.Path_4.Visibility = Visibility.Hidden;
            battery.Path_5.Visibility = Visibility.Hidden;
            battery.Path_0.Fill = b49;
            battery.Path_1.Fill = b49;
            battery.Path_2.Fill = b49;
        }
        else if (value >= 32)
        {
            battery.Path_0.Visibility = Visibility.Visible;
            battery.Path_1.Visibility = Visibility.Visible;
            battery.Path_2.Visibility = Visibility.Hidden;
            battery.Path_3.Visibility = Visibility.Hidden;
            battery.Path_4.Visibility = Visibility.Hidden;
            battery.Path_5.Visibility = Visibility.Hidden;
            battery.Path_0.Fill = b32;
            battery.Path_1.Fill = b32;
        }
        else if (value >= 16)
        {
            battery.Path_0.Visibility = Visibility.Visible;
            battery.Path_1.Visibility = Visibility.Hidden;
            battery.Path_2.Visibility = Visibility.Hidden;
            battery.Path_3.Visibility = Visibility.Hidden;
            battery.Path_4.Visibility = Visibility.Hidden;
            battery.Path_5.Visibility = Visibility.Hidden;
            battery.Path_0.Fill = b16;
        }
        else if (value >= 0)
        {
            battery.Path_0.Visibility = Visibility.Hidden;
            battery.Path_1.Visibility = Visibility.Hidden;
            battery.Path_2.Visibility = Visibility.Hidden;
            battery.Path_3.Visibility = Visibility.Hidden;
            battery.Path_4.Visibility = Visibility.Hidden;
            battery.Path_5.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// These brushes are static and shared by every Battery instance. From b95 down to b16 they
    /// shift from pure green through yellow to red, each named after the lowest value of its band.
    /// </summary>
    private static SolidColorBrush b95 = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0));
    private static SolidColorBrush b83 = new SolidColorBrush(Color.FromArgb(255, 90, 255, 0));
    private static SolidColorBrush b66 = new SolidColorBrush(Color.FromArgb(255, 172, 255, 0));
    private static SolidColorBrush b49 = new SolidColorBrush(Color.FromArgb(255, 255, 255, 0));
    private static SolidColorBrush b32 = new SolidColorBrush(Color.FromArgb(255, 255, 127, 0));
    private static SolidColorBrush b16 = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
}
