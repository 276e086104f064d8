/*
 * Chooses an item's border brush from a DockingShowItem.ModeEnum and an int, with the same rules
 * as BackgroundColorConverter. Unset values or a zero int give the not-active border,
 * ActiveWithEvent and ActiveWithAction get their own borders, and anything else is not active.
 * ConvertBack throws, so only one-way bindings work.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.Modules.DockingViewer
{
    public class BorderColorConverter : IMultiValueConverter
    {
        private static Brush NotActiveBorderColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#383838");
        private static Brush EventBorderColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#476721");
        private static Brush RecvFuncBorderColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#9B9638");

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // If either input is still DependencyProperty.UnsetValue, the casts below would fail,
            // so the neutral border is returned.
            if (value[0] == DependencyProperty.UnsetValue || value[1] == DependencyProperty.UnsetValue)
                return NotActiveBorderColor;

            DockingShowItem.ModeEnum mode = (DockingShowItem.ModeEnum)value[0];
            int haveTimer = (int)value[1];

            // The int gates every other case: with 0, even an active mode shows the not-active
            // border.
            if (haveTimer == 0)
                return NotActiveBorderColor;
            else
            {
                if (mode == DockingShowItem.ModeEnum.ActiveWithEvent)
                    return EventBorderColor;
                else if (mode == DockingShowItem.ModeEnum.ActiveWithAction)
                    return RecvFuncBorderColor;
                else
                {
                    return NotActiveBorderColor;
                }
            }
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
