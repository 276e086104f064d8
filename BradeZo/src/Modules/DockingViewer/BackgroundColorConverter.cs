/*
 * Picks an item's background brush from two bound values: a DockingShowItem.ModeEnum and an int.
 * If either value is still unset, or the int is 0, the result is the not-active brush. Otherwise
 * ActiveWithEvent and ActiveWithAction each get their own brush, and any other mode falls back to
 * not active. ConvertBack throws, so only one-way bindings work.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.Modules.DockingViewer
{
    public class BackgroundColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// The three brushes are static, so they are built once and shared by every instance of
        /// this converter.
        /// </summary>
        private static Brush NotActiveBackgroundColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#606060");
        private static Brush EventBackgroundColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#8DD43B");
        private static Brush RecvFuncBackgroundColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#D4CD3B");

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Inputs that have not resolved yet arrive as DependencyProperty.UnsetValue. Returning
            // here avoids an invalid cast in the lines below.
            if (value[0] == DependencyProperty.UnsetValue || value[1] == DependencyProperty.UnsetValue)
                return NotActiveBackgroundColor;
            DockingShowItem.ModeEnum mode = (DockingShowItem.ModeEnum)value[0];
            int haveTimer = (int)value[1];

            if (haveTimer == 0)
                return NotActiveBackgroundColor;
            else
            {
                if (mode == DockingShowItem.ModeEnum.ActiveWithEvent)
                    return EventBackgroundColor;
                else if (mode == DockingShowItem.ModeEnum.ActiveWithAction)
                    return RecvFuncBackgroundColor;
                else
                {
                    return NotActiveBackgroundColor;
                }
            }
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
