/*
 * Turns a boolean selection flag into a brush for binding: true gives the highlight brush and
 * false gives the normal one.
 */
using BradeZo.Viewer.View;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.Modules.UndoRedo.History
{
    public class IsSelectConverter : IValueConverter
    {
        static Brush normalColor = CoreHelper.ToBrush("#20f0f0f0");
        static Brush selecttedColor = CoreHelper.ToBrush("#A4F703");
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
                return selecttedColor;
            else
                return normalColor;
        }

        /// <summary>
        /// Binding back is not supported, so this always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
