/*
 * Maps log type and log source names to fixed background brushes for log display bindings. Each
 * converter compares the bound value, read as a string, against the enum member names and returns
 * one of its own static brushes. The brushes are built once per class and shared by every
 * converter instance. Both converters are one-way and refuse to convert back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using BradeZo.Viewer.View;
using BradeZo.Model;

namespace BradeZo.Modules.LogViewer
{
    public class BackgroundColorSLogTypeEnumConverter : IValueConverter
    {
        /// <summary>
        /// Only a string value can match: a boxed enum or any other type becomes null through the
        /// `as` cast, so it falls through every check to the default.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string enumValue = value as string;

            // Matching is exact and case-sensitive against the member names, so "info" instead of
            // "Info" would not match and would get the default.
            if (enumValue == SLogTypeEnum.Info.ToString()) return InfoColor;
            if (enumValue == SLogTypeEnum.Console.ToString()) return ConsoleColor;
            if (enumValue == SLogTypeEnum.Debug.ToString()) return DebugColor;
            if (enumValue == SLogTypeEnum.Error.ToString()) return ErrorColor;
            if (enumValue == SLogTypeEnum.Fatal.ToString()) return FatalColor;
            if (enumValue == SLogTypeEnum.Warning.ToString()) return WarningColor;
            // An unknown or null value gets the Info colour, so every log type still gets a
            // background.
            return InfoColor;
        }

        object IValueConverter.ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            // Both bindings must be one-way, because any write back from the target throws here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// These brushes are static, so all rows with the same type share one Brush object.
        /// </summary>
        private static Brush InfoColor = CoreHelper.ToBrush("#A2A2A2");
        private static Brush ConsoleColor = CoreHelper.ToBrush("#718ED1");
        private static Brush DebugColor = CoreHelper.ToBrush("#9FD6DE");
        private static Brush ErrorColor = CoreHelper.ToBrush("#E46868");
        private static Brush FatalColor = CoreHelper.ToBrush("#A32323");
        private static Brush WarningColor = CoreHelper.ToBrush("#C1AA60");
    }




    /// <summary>
    /// Works the same way for log sources, with its own brush set, and falls back to the System
    /// colour.
    /// </summary>
    public class BackgroundColorSLogSourceEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            string enumValue = value as string;



            if (enumValue == SLogSourceEnum.Backend.ToString()) return BackendColor;
            if (enumValue == SLogSourceEnum.Commu.ToString()) return CommuColor;
            if (enumValue == SLogSourceEnum.Script.ToString()) return ScriptColor;
            if (enumValue == SLogSourceEnum.System.ToString()) return SystemColor;
            if (enumValue == SLogSourceEnum.Task.ToString()) return TaskColor;
            if (enumValue == SLogSourceEnum.UI.ToString()) return UIColor;
            if (enumValue == SLogSourceEnum.Warning.ToString()) return WarningColor;
            if (enumValue == SLogSourceEnum.Console.ToString()) return ConsoleColor;
            // An unknown or null source gets the System colour.
            return SystemColor;
        }

        object IValueConverter.ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// These brushes belong to this class, so WarningColor and ConsoleColor here differ from
        /// the same-named fields in the type converter.
        /// </summary>
        private static Brush BackendColor = CoreHelper.ToBrush("#A2A2A2");
        private static Brush CommuColor = CoreHelper.ToBrush("#D9AC6F");
        private static Brush ScriptColor = CoreHelper.ToBrush("#7BC160");
        private static Brush SystemColor = CoreHelper.ToBrush("#E168E4");
        private static Brush TaskColor = CoreHelper.ToBrush("#9876D9");
        private static Brush UIColor = CoreHelper.ToBrush("#66ABBB");
        private static Brush WarningColor = CoreHelper.ToBrush("#BE7C5D");
        private static Brush ConsoleColor = CoreHelper.ToBrush("#7882D9");
    }
}
