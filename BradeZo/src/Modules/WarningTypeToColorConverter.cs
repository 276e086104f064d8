/*
 * Turns a warning severity into one of three shared brushes for a one-way WPF binding, so Error,
 * Warning and Info each show in their own colour.
 */
using BradeZo.Viewer.View;
using System;
using System.Windows.Data;
using System.Windows.Media;
using BradeZo.Modules.Warning;

namespace BradeZo.Modules
{
    public class WarningTypeToColorConverter : IValueConverter
    {
        /// <summary>
        /// These brushes are created once and shared by every binding that uses this converter.
        /// </summary>
        public static Brush WarningTypeColorInfo = CoreHelper.ToBrush("#686868");
        public static Brush WarningTypeColorWarning = CoreHelper.ToBrush("#9D6700");
        public static Brush WarningTypeColorError = CoreHelper.ToBrush("#B22222");

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing throws if the value is null or not a WarningTypeEnum.
            WarningTypeEnum warningType = (WarningTypeEnum)value;
            if (warningType == WarningTypeEnum.Error)
                return WarningTypeColorError;
            else if (warningType == WarningTypeEnum.Warning)
                return WarningTypeColorWarning;
            else if (warningType == WarningTypeEnum.Info)
                return WarningTypeColorInfo;
            else
                return WarningTypeColorInfo;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way only, so a two-way binding that writes back through it
            // throws.
            throw new NotImplementedException();
        }
    }
}
