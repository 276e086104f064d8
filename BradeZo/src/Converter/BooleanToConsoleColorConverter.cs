using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.Converter
{
    /// <summary>
    /// Marks a list row: true gives the theme's special list colour (color2, set from the
    /// "专用列表颜色" resource by MainWindow when the theme loads), false no colour.
    /// </summary>
    public class BooleanToConsoleColorConverter : IValueConverter
    {
        public static Brush color2 = new SolidColorBrush(Color.FromRgb(0x67, 0x55, 0xC9));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? color2 : Brushes.Transparent;
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
