/*
 * Turns a boolean binding value into one of two brushes so that an item can be highlighted. Only
 * one direction is supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.Modules.UndoRedo.History
{
    public class IsCurrentConverter : IValueConverter
    {
        /// <summary>
        /// 值转换
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="targetType">目标类型</param>
        /// <param name="parameter">参数</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed directly, so a null or non-bool input throws instead of falling
            // back to the normal brush.
            if ((bool)value) return selecttedColor;
            else return normalColor;
        }

        /// <summary>
        /// 值回转
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="targetType">目标类型</param>
        /// <param name="parameter">参数</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back from a brush is not supported, so a two-way binding through this
            // converter throws here.
            throw new NotImplementedException();
        }
        /// <summary>
        /// Both brushes are static, so they are built once on first use and shared by every
        /// converter instance.
        /// </summary>
        static Brush normalColor = BradeZo.Viewer.View.CoreHelper.ToBrush("#282828");
        static Brush selecttedColor =BradeZo.Viewer.View.CoreHelper.ToBrush("#60AAD45A");

    }
}
