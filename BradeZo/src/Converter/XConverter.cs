using BradeZo.Core;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BradeZo.Converter
{
    /// <summary>
    /// The binding converters the shell sets from code. The Func converters run the
    /// Func&lt;object, object&gt; given as ConverterParameter on the value (on the values array for
    /// the multi converter), so the bindings only tell when to re-evaluate.
    /// </summary>
    public static class XConverter
    {
        public static IValueConverter BooleanInvertConverter { get; } = new ValueConverter(
            (v, p) => !(v is bool b && b), (v, p) => !(v is bool b && b));

        public static IValueConverter BooleanToVisibilityConverter { get; } = new ValueConverter(
            (v, p) => v is bool b && b ? Visibility.Visible : Visibility.Collapsed, (v, p) => v is Visibility x && x == Visibility.Visible);

        public static IValueConverter BooleanToVisibilityInvertConverter { get; } = new ValueConverter(
            (v, p) => v is bool b && b ? Visibility.Collapsed : Visibility.Visible, (v, p) => !(v is Visibility x && x == Visibility.Visible));

        /// <summary>Opacity 1 while true, the parameter's opacity while false.</summary>
        public static IValueConverter BooleanToAlphaConverter2 { get; } = new ValueConverter(
            (v, p) => v is bool b && b ? 1.0 : ToAlpha(p), null);

        /// <summary>The parameter's opacity while true, 1 while false.</summary>
        public static IValueConverter BooleanToAlphaConverter3 { get; } = new ValueConverter(
            (v, p) => v is bool b && b ? ToAlpha(p) : 1.0, null);

        /// <summary>A selected (true) element above the others.</summary>
        public static IValueConverter BoolToZIndexConverter { get; } = new ValueConverter(
            (v, p) => v is bool b && b ? 1 : 0, null);

        /// <summary>A border of 1 while true (an option that is on), none while false.</summary>
        public static IValueConverter BooleanToThicknessConverter { get; } = new ValueConverter(
            (v, p) => v is bool b && b ? new Thickness(1) : new Thickness(0), null);

        public static IValueConverter DateTimeToStringConverter { get; } = new ValueConverter(
            (v, p) => v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss") : v?.ToString(), null);

        /// <summary>An enum value as its description, the text the combo boxes list.</summary>
        public static IValueConverter EnumToStringConverter { get; } = new ValueConverter(
            (v, p) => v is Enum e ? e.GetDescriptionByName() : v?.ToString(), null);

        public static IValueConverter FuncToObjectActionConverter { get; } = new ValueConverter(
            (v, p) => ((Func<object, object>)p)(v), null);

        public static IMultiValueConverter FuncToObjectActionMultiConverter { get; } = new MultiValueConverter();

        private static double ToAlpha(object parameter) => System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);

        private class ValueConverter : IValueConverter
        {
            private readonly Func<object, object, object> convert;
            private readonly Func<object, object, object> convertBack;

            public ValueConverter(Func<object, object, object> convert, Func<object, object, object> convertBack)
            {
                this.convert = convert;
                this.convertBack = convertBack;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => convert(value, parameter);

            /// <summary>Only the bool and visibility converters convert back; the others bind one way.</summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
                convertBack == null ? Binding.DoNothing : convertBack(value, parameter);
        }

        private class MultiValueConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => ((Func<object, object>)parameter)(values);

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => null;
        }
    }
}
