// Stand-in for System.Windows.Point of WPF's WindowsBase, for the kernel's net8.0 build (no WPF on Linux).
// Text form "x,y" (";" where the culture's decimal separator is ","), read back by PointConverter.
using System.ComponentModel;
using System.Globalization;

namespace System.Windows
{
    [Serializable]
    [TypeConverter(typeof(PointConverter))]
    public struct Point : IFormattable
    {
        double _x, _y;
        public Point(double x, double y) { _x = x; _y = y; }
        public double X { get => _x; set => _x = value; }
        public double Y { get => _y; set => _y = value; }

        public static Point operator +(Point point, Vector vector) => new Point(point._x + vector.X, point._y + vector.Y);

        public static Point Parse(string source)
        {
            var parts = source.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) throw new FormatException($"'{source}' is not a point \"x,y\".");
            return new Point(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
        public override string ToString() => ToString(null, null);
        public string ToString(IFormatProvider provider) => ToString(null, provider);
        public string ToString(string format, IFormatProvider provider)
        {
            var nfi = NumberFormatInfo.GetInstance(provider);
            char sep = nfi.NumberDecimalSeparator == "," ? ';' : ',';
            return _x.ToString(format, provider) + sep + _y.ToString(format, provider);
        }
    }

    /// <summary>Converts a Point to and from its "x,y" text (invariant culture, as JSON uses it).</summary>
    public sealed class PointConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            => value is string s ? Point.Parse(s) : base.ConvertFrom(context, culture, value);
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            => destinationType == typeof(string) && value is Point p ? p.ToString(null, culture ?? CultureInfo.InvariantCulture) : base.ConvertTo(context, culture, value, destinationType);
    }
}
