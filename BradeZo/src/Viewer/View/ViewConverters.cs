using BradeZo.Model.Commu;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// One-way converters of the layer list (LayerConfig), the property monitor and the
    /// communication monitor. A value of another type counts as false (or empty).
    /// </summary>
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;

        protected static readonly Brush NormalForeground = Brushes.White;
        protected static readonly Brush DimForeground = Brushes.Gray;
    }

    /// <summary>
    /// Layer.Visible: the "visible" mark shows only for a visible layer.
    /// </summary>
    public class VisibleConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Visibility.Visible : Visibility.Hidden;
    }

    /// <summary>
    /// Layer.Visible: a hidden layer's row is greyed.
    /// </summary>
    public class VisibleForegroundConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? NormalForeground : DimForeground;
    }

    /// <summary>
    /// Layer.IsLock: the lock mark shows only for a locked layer.
    /// </summary>
    public class IsLockConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Visibility.Visible : Visibility.Hidden;
    }

    /// <summary>
    /// Layer.IsLock: a locked layer's row is greyed.
    /// </summary>
    public class IsLockForegroundConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? DimForeground : NormalForeground;
    }

    /// <summary>
    /// A selected (true) property row gets the highlight border.
    /// </summary>
    public class BooleanToBorderBrushConverter : OneWayConverter
    {
        static readonly Brush selectted = CoreHelper.ToBrush("#A4F703");
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? selectted : Brushes.Transparent;
    }

    /// <summary>
    /// A selected (true) property row gets the highlight background.
    /// </summary>
    public class BooleanToBackgroundBrushConverter : OneWayConverter
    {
        static readonly Brush selectted = CoreHelper.ToBrush("#40A4F703");
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? selectted : Brushes.Transparent;
    }

    /// <summary>
    /// IPacketMonitor.PacketType: sent packets and API calls, received packets and visits, and the
    /// two kinds of response each get their own row colour.
    /// </summary>
    public class PacketTypeToBackgroundConverter : OneWayConverter
    {
        static readonly Brush transmit = CoreHelper.ToBrush("#402E86DE");
        static readonly Brush receive = CoreHelper.ToBrush("#4027AE60");
        static readonly Brush callResponse = CoreHelper.ToBrush("#40F39C12");
        static readonly Brush visitResponse = CoreHelper.ToBrush("#408E44AD");

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not PacketTypeEnum type) return Brushes.Transparent;
            switch (type)
            {
                case PacketTypeEnum.TransmitOrCallAPI: return transmit;
                case PacketTypeEnum.ReceiveOrVisit: return receive;
                case PacketTypeEnum.CallAPIResponse: return callResponse;
                case PacketTypeEnum.VisitAPIResponse: return visitResponse;
                default: return Brushes.Transparent;
            }
        }
    }

    /// <summary>
    /// An empty or null text collapses the element that shows it.
    /// </summary>
    public class StringToVisibilityConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
    }
}
