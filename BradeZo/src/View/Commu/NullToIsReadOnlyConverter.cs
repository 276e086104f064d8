/*
 * Three value converters that react only to whether the bound value is null. The first returns
 * true for null. The second picks one of two fixed brushes. The third returns a 0.5 border
 * thickness for null and 0 otherwise. Every ConvertBack throws NotSupportedException, so bindings
 * that use these converters must be one-way.
 */
using BradeZo.Model;
using BradeZo.Viewer.View;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.View.Commu
{
    public class NullToIsReadOnlyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? true : false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class NullToBackgroundConverter : IValueConverter
    {
        private Brush notReadOnlyBackground = CoreHelper.ToBrush("#383838");
        /// <summary>
        /// Both brushes are built once per converter instance, so every element bound through the
        /// same instance shares these Brush objects.
        /// </summary>
        private Brush readOnlyBackground = CoreHelper.ToBrush("#00000000");

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? notReadOnlyBackground : readOnlyBackground;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class NullToBorderThickness : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? new Thickness(0.5d) : new Thickness(0d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
