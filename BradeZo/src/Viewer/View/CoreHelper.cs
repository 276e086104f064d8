using DalmeTo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// The shell's common helpers: localisation (Map), colours, number checks, and the text form
    /// in which property values are saved (convertToString) and read back (fromString).
    /// </summary>
    public static class CoreHelper
    {
        #region 本地化
        /// <summary>
        /// The text in the current language: the entry keyed by text in the localisation
        /// dictionary that MainWindow.ChangeLocalization swaps, or the text itself when absent.
        /// </summary>
        public static string Map(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            try
            {
                var app = Application.Current;
                if (app == null) return text;
                var dict = app.Resources.MergedDictionaries.LastOrDefault(x => x.Source == null
                    || x.Source.OriginalString.ToLower().Contains("localization"));
                if (dict != null && dict.Contains(text) && dict[text] is string s) return s;
            }
            catch { }
            return text;
        }
        #endregion

        #region 颜色
        /// <summary>A colour from "#RRGGBB", "#AARRGGBB" or a colour name.</summary>
        public static Color ToColor(string str) => (Color)ColorConverter.ConvertFromString(str);

        /// <summary>A frozen solid brush of the colour string, usable from any thread.</summary>
        public static SolidColorBrush ToBrush(this string str) => ToBrush(ToColor(str));

        public static SolidColorBrush ToBrush(this Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        public static bool isColorString(this string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return false;
            try { return ColorConverter.ConvertFromString(str) is Color; }
            catch { return false; }
        }

        /// <summary>The solid brush with its alpha replaced; any other brush is returned as it is.</summary>
        public static Brush AddAlphaBrush(this Brush brush, byte alpha)
        {
            if (brush is not SolidColorBrush solid) return brush;
            var c = solid.Color;
            return ToBrush(Color.FromArgb(alpha, c.R, c.G, c.B));
        }

        /// <summary>The glyph of an icon code: "&amp;#xe7d0;" gives "\ue7d0"; a glyph stays as it is.</summary>
        public static string ToIconFormat(this string iconText) => WebUtility.HtmlDecode(iconText ?? "");

        /// <summary>The icon font glyph ("&amp;#xe706;" or the character itself) as an image.</summary>
        public static DrawingImage ToIconImage(this string iconText)
        {
            var text = ToIconFormat(iconText);
            var formatted = new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe MDL2 Assets"), 16, Brushes.White, 1.0);
            var image = new DrawingImage(new GeometryDrawing(Brushes.White, null, formatted.BuildGeometry(new Point(0, 0))));
            image.Freeze();
            return image;
        }

        public static DrawingImage ConvertSvg2Img(this string filename) => Controls.PictureView.ConvertSvg2Img(filename);
        #endregion

        #region 数字和文本检查
        public static bool isNumber(this string str) =>
            double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        public static bool isInteger(this string str) =>
            int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);

        public static bool isIpAddr(this string str)
        {
            if (string.IsNullOrEmpty(str)) return false;
            var parts = str.Split('.');
            return parts.Length == 4 && parts.All(x => x.Length > 0 && x.Length <= 3 && x.All(char.IsDigit) && int.Parse(x) <= 255);
        }

        public static bool isPort(this string str) => int.TryParse(str, out int port) && port >= 0 && port <= 65535;

        private static readonly HashSet<Type> integerTypes = new() { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong) };

        /// <summary>True for the integer types and float, double, decimal.</summary>
        public static bool IsNumber(this Type type) =>
            type != null && (integerTypes.Contains(type) || type == typeof(float) || type == typeof(double) || type == typeof(decimal));

        /// <summary>True when the value is of a number type (a numeric string is not).</summary>
        public static bool IsNumber(this object obj) => obj != null && IsNumber(obj.GetType());

        public static bool IsInteger(this object obj) => obj != null && integerTypes.Contains(obj.GetType());

        public static bool IsBoolean(this object obj) => obj is bool;

        public static bool IsNotNullOrEmpty(this string str) => !string.IsNullOrEmpty(str);

        public static double? ToDouble(this string str) =>
            double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : null;

        public static int? ToInteger(this string str) =>
            int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : null;

        public static bool? ToBoolean(this string str) => bool.TryParse(str, out bool b) ? b : null;

        public static string ToSafeString(this object obj) => obj?.ToString() ?? "";

        /// <summary>str without the leading start, when it begins with it.</summary>
        public static string TrimStart(string str, string start) =>
            str != null && !string.IsNullOrEmpty(start) && str.StartsWith(start) ? str.Substring(start.Length) : str;

        /// <summary>The modulo in [0, m) for a positive m, also for a negative value.</summary>
        public static double Mod(double value, double m) => ((value % m) + m) % m;

        /// <summary>The [Description] text of an enum value, else the value's own text.</summary>
        public static string ToDescriptionString(object value)
        {
            if (value is Enum e)
            {
                var field = e.GetType().GetField(e.ToString());
                var attr = field?.GetCustomAttribute<DescriptionAttribute>();
                if (attr != null) return attr.Description;
            }
            return value?.ToString() ?? "";
        }

        public static Guid StringToGuid(string str) => Guid.TryParse(str, out Guid g) ? g : Guid.Empty;

        public static Guid JTokenToGuid(this JToken token) => token == null ? Guid.Empty : StringToGuid(token.ToString());
        #endregion

        #region 几何
        public static Point PointNaN => new Point(double.NaN, double.NaN);

        public static System.Numerics.Vector2 ToVector(this Point p) => new System.Numerics.Vector2((float)p.X, (float)p.Y);

        public static Point ToPoint(this System.Numerics.Vector2 v) => new Point(v.X, v.Y);

        public static Point ToPoint(this Vector v) => new Point(v.X, v.Y);
        #endregion

        #region 集合
        public static void AddRange<TSource>(this ICollection<TSource> list, IEnumerable<TSource> source)
        {
            foreach (var item in source.ToList()) list.Add(item);
        }

        public static bool IsValueTuple(this Type type) =>
            type != null && type.IsGenericType && type.FullName.StartsWith("System.ValueTuple`");

        private static object[] TupleItems(object tuple)
        {
            var t = (ITuple)tuple;
            var items = new object[t.Length];
            for (int i = 0; i < t.Length; i++) items[i] = t[i];
            return items;
        }

        /// <summary>Splits a tuple into its items, keyed by the tuple's generic definition.</summary>
        public static Dictionary<Type, Func<object, object[]>> GetItems { get; } = new Type[]
        {
            typeof(ValueTuple<>), typeof(ValueTuple<,>), typeof(ValueTuple<,,>), typeof(ValueTuple<,,,>),
            typeof(ValueTuple<,,,,>), typeof(ValueTuple<,,,,,>), typeof(ValueTuple<,,,,,,>),
            typeof(Tuple<>), typeof(Tuple<,>), typeof(Tuple<,,>), typeof(Tuple<,,,>),
            typeof(Tuple<,,,,>), typeof(Tuple<,,,,,>), typeof(Tuple<,,,,,,>),
        }.ToDictionary(x => x, x => (Func<object, object[]>)TupleItems);
        #endregion

        #region 值的文本形式
        /// <summary>
        /// The saved text of a value, which fromString reads back: "" for null, invariant numbers,
        /// "x,y" points (Rect, Size, Vector likewise), "#AARRGGBB" colours, an ISerialize as its JSON,
        /// a list as a JSON array of its items' texts, anything else as JSON.
        /// </summary>
        public static string convertToString(this object value)
        {
            switch (value)
            {
                case null: return "";
                case string s: return s;
                case Enum e: return e.ToString();
                case bool b: return b.ToString();
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case DateTime dt: return dt.ToString("o", CultureInfo.InvariantCulture);
                case SolidColorBrush brush: return brush.Color.ToString();
                case ISerialize ser: return ser.Serialize()?.ToString(Formatting.None) ?? "";
                case JToken token: return token.ToString(Formatting.None);
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                case IDictionary dict:
                    {
                        var jobj = new JObject();
                        foreach (DictionaryEntry kv in dict) jobj[convertToString(kv.Key)] = convertToString(kv.Value);
                        return jobj.ToString(Formatting.None);
                    }
                case IEnumerable list:
                    return new JArray(list.Cast<object>().Select(x => convertToString(x))).ToString(Formatting.None);
            }
            if (IsValueTuple(value.GetType()))
                return new JArray(TupleItems(value).Select(x => convertToString(x))).ToString(Formatting.None);
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>The display text of a value: numbers without exponent, otherwise as convertToString.</summary>
        public static string ToNormalString(object value)
        {
            if (value is double d && !double.IsNaN(d) && !double.IsInfinity(d))
                return d.ToString("0.###############", CultureInfo.InvariantCulture);
            if (value is float f && !float.IsNaN(f) && !float.IsInfinity(f))
                return f.ToString("0.#######", CultureInfo.InvariantCulture);
            return convertToString(value);
        }

        public static string toString(this Point p) => p.ToString(CultureInfo.InvariantCulture);

        public static string toString(this Rect r) => r.ToString(CultureInfo.InvariantCulture);

        /// <summary>The items joined by ",", the form fromString reads back into a list.</summary>
        public static string toString<T>(this List<T> list) => list == null ? "" : string.Join(",", list.Select(x => convertToString(x)));

        public static T fromString<T>(this string str, object owner = null) => (T)fromString(str, typeof(T), owner);

        public static T fromString<T>(JToken token, object owner = null) =>
            token == null ? default : fromString<T>(token.Type == JTokenType.String ? token.ToObject<string>() : token.ToString(Formatting.None), owner);

        public static object fromString(string str, PropertyInfo info, object owner = null) => fromString(str, info.PropertyType, owner);

        /// <summary>
        /// Reads a value of type from the text convertToString gives (a list also from "a,b,c").
        /// An ISerialize is created and filled through Deserialize(owner, json). Empty text gives
        /// null, or the default of a value type.
        /// </summary>
        public static object fromString(string str, Type type, object owner = null)
        {
            if (type == typeof(string) || type == typeof(object)) return str;
            var under = Nullable.GetUnderlyingType(type);
            if (string.IsNullOrEmpty(str))
                return type.IsValueType && under == null ? Activator.CreateInstance(type) : null;
            if (under != null) return fromString(str, under, owner);
            var inv = CultureInfo.InvariantCulture;
            if (type.IsEnum) return Enum.Parse(type, str);
            if (type == typeof(bool)) return bool.Parse(str);
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(str, type, inv);
            if (type == typeof(DateTime)) return DateTime.Parse(str, inv, DateTimeStyles.RoundtripKind);
            if (type == typeof(Guid)) return Guid.Parse(str);
            if (type == typeof(Point)) return Point.Parse(str);
            if (type == typeof(Vector)) return Vector.Parse(str);
            if (type == typeof(Size)) return Size.Parse(str);
            if (type == typeof(Rect)) return Rect.Parse(str);
            if (type == typeof(Color)) return ToColor(str);
            if (typeof(Brush).IsAssignableFrom(type)) return ToBrush(str);
            if (typeof(JToken).IsAssignableFrom(type)) return JToken.Parse(str);
            if (typeof(ISerialize).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var obj = (ISerialize)Activator.CreateInstance(type);
                obj.Deserialize(owner, JObject.Parse(str));
                return obj;
            }
            if (IsValueTuple(type))
            {
                var args = type.GetGenericArguments();
                var items = JArray.Parse(str).Select((x, i) => fromString(x.ToObject<string>(), args[i], owner)).ToArray();
                return Activator.CreateInstance(type, items);
            }
            if (type.IsGenericType && typeof(IDictionary).IsAssignableFrom(type))
            {
                var args = type.GetGenericArguments();
                var dict = (IDictionary)Activator.CreateInstance(type);
                foreach (var kv in JObject.Parse(str).Properties())
                    dict[fromString(kv.Name, args[0], owner)] = fromString(kv.Value.ToObject<string>(), args[1], owner);
                return dict;
            }
            var elemType = type.IsArray ? type.GetElementType()
                : type.IsGenericType && typeof(IList).IsAssignableFrom(type) ? type.GetGenericArguments()[0] : null;
            if (elemType != null)
            {
                var texts = str.TrimStart().StartsWith("[")
                    ? JArray.Parse(str).Select(x => x.Type == JTokenType.String ? x.ToObject<string>() : x.ToString(Formatting.None))
                    : str.Split(',');
                var values = texts.Select(x => fromString(x, elemType, owner)).ToList();
                IList list = type.IsArray ? Array.CreateInstance(elemType, values.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < values.Count; i++)
                {
                    if (type.IsArray) list[i] = values[i]; else list.Add(values[i]);
                }
                return list;
            }
            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(typeof(string))) return converter.ConvertFromInvariantString(str);
            return JsonConvert.DeserializeObject(str, type);
        }
        #endregion
    }

    /// <summary>
    /// "text".Map() and "#RRGGBB".ToColor(): CoreHelper.Map and ToColor are also called by their
    /// plain names through "using static", which sees no extension method.
    /// </summary>
    public static class CoreHelperExtensions
    {
        public static string Map(this string text) => CoreHelper.Map(text);

        public static Color ToColor(this string str) => CoreHelper.ToColor(str);
    }
}
