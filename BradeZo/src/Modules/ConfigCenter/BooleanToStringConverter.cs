/*
 * Converts between a string and a check-box state. Convert gives true only for the exact lowercase
 * string "true" and false for anything else, null included. ConvertBack turns a bool into "true"
 * or "false".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BradeZo.Modules.ConfigCenter
{
    public class BooleanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;
            else if (value.ToString() == "true")
                return true;
            else
                return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a bool; any other type throws on this cast.
            if ((bool)value)
                return "true";
            else
                return "false";
        }
    }
}
