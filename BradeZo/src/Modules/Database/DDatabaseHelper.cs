/*
 * Converts .NET values to and from the text used in SQL statements and stored columns, and builds
 * WHERE clauses and paged SELECT queries. ObjToString and AutoAddQuotation turn values into SQL
 * literal text, while TryParse and ToObject go the other way, choosing a conversion from the
 * target type. WhereItem and WherePiece form a tree of conditions that renders to AND/OR text.
 * WhereToParameters and AddWhereParameters turn whole-value placeholders such as '{0}' into @ws0
 * parameters and attach the matching values to a command. QueryPage converts a page index to a row
 * offset for QueryRange, which assembles a SQL Server OFFSET/FETCH or LIMIT/OFFSET query and
 * passes it with its arguments to QueryLow.
 */
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;

using Newtonsoft.Json.Linq;

using static BradeZo.Model.Global;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Database
{
    /// <summary>
    /// Static extension helpers shared by the database layer; they hold no state.
    /// </summary>
    public static class DDatabaseHelper
    {
        /// <summary>
        /// sqlserver 使用
        /// 是数字或者bool类型 直接转换，而其他类型会加引号处理
        /// </summary>
        /// <param name="str"></param>
        /// <param name="_value"></param>
        /// <returns></returns>
        public static string AutoAddQuotation(this string str, object _value)
        {
            // Numbers and bools are emitted as they stand; other values are quoted with each
            // single quote doubled, so value "O'Brien" gives 'O''Brien'.
            if (_value.IsNumber() || _value is bool)
                return $"{str}";
            else
            {
                // A null or empty str becomes the empty literal '' rather than NULL.
                if (string.IsNullOrEmpty(str))
                    return "''";
                else
                    return $"'{str.Replace("'", "''")}'";
            }
        }

        /// <summary>
        /// Looks up the field named by dvalue.Name; when that field is NVarChar, quoted text gets
        /// the N prefix for a Unicode literal, otherwise the result matches the single-value
        /// overload. Null fields, a null dvalue or no matching field all take the plain branch.
        /// </summary>
        public static string AutoAddQuotation(this string str,IList<IDField>? fields, DValue? dvalue)
        {
            var _value = dvalue?.Value;
            var field = fields?.Where(x => x.FieldName == dvalue?.Name).FirstOrDefault();
            if (field != null && field.DbType == SqlDbType.NVarChar)
            {
                if (_value.IsNumber() || _value is bool)
                    return $"{str}";
                else
                {
                    // Empty text stays '' without the N prefix.
                    if (string.IsNullOrEmpty(str))
                        return "''";
                    else
                        return $"N'{str.Replace("'", "''")}'";
                }
            }
            else
            {
                if (_value.IsNumber() || _value is bool)
                    return $"{str}";
                else
                {
                    if (string.IsNullOrEmpty(str))
                        return "''";
                    else
                        return $"'{str.Replace("'", "''")}'";
                }
            }
        }

        /// <summary>
        /// dvalue对应的简单字符，数字类型直接返回，其他类型使用ObjToString处理
        /// </summary>
        /// <param name="dvalue"></param>
        /// <returns></returns>
        public static string ObjToString(this DValue dvalue, IList<IDField>? fields)
        {
            // A null DValue yields an empty string, whereas the object overload renders null as
            // NULL.
            if (dvalue == null)
                return "";
            if (fields == null || fields.Count == 0)
                return dvalue.Value.ObjToString();
            else
            {
                var f = fields.Where(x => x.FieldName == dvalue.Name).FirstOrDefault();
                // A field's StringFormat delegate replaces the default formatting, but only when
                // the field is found and the delegate is set.
                if (f == null || f.StringFormat == null)
                    return dvalue.Value.ObjToString();
                else
                    return f.StringFormat(dvalue.Value);
            }
        }

        /// <summary>
        /// 这个object对应的字符串
        /// </summary>
        /// <param name="_value"></param>
        /// <returns></returns>
        public static string ObjToString(this object _value)
        {
            string str = "";
            // Null becomes the literal text NULL.
            if (_value == null)
                return "NULL";
            // Branches test the exact runtime type, so a derived type does not match them; bool is
            // handled before the IsNumber branch so true gives 1 rather than True.
            if (_value.GetType() == typeof(Point))
            {
                var s = (Point)_value;
                str = s.toString();
            }
            else if (_value.GetType() == typeof(bool))
            {
                // Bools become 1 or 0.
                var b = (bool)_value;
                if (b)
                    return "1";
                return "0";
            }
            else if (_value.GetType() == typeof(Rect))
            {
                var s = (Rect)_value;
                str = s.toString();
            }
            else if (_value.GetType() == typeof(System.DateTime))
            {
                // The time part uses a colon before milliseconds, so 14:05:09.007 renders as
                // 14:05:09:007.
                str = ((DateTime)_value).ToString("yyyy-MM-dd HH:mm:ss:fff");
            }
            else if (_value.GetType() == typeof(System.Windows.Media.Color))
            {
                str = _value.ToString();
            }
            else if (_value.GetType() == typeof(List<int>))
            {
                var v = _value as List<int>;
                // Lists are joined with commas and no brackets, so [1,2,3] gives 1,2,3.
                str = string.Join(",", v);
            }
            else if (_value.GetType() == typeof(List<string>))
            {
                var v = _value as List<string>;
                str = string.Join(",", v);
            }
            else if (_value.GetType() == typeof(double))
            {
                // Fixed six decimals in the invariant culture: 1.5 gives 1.500000 and 2.0/3 gives
                // 0.666667.
                str = ((double)_value).ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (_value.GetType() == typeof(float))
            {
                str = ((float)_value).ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (_value.GetType() == typeof(string) || _value.GetType() == typeof(bool))
            {
                str = _value.ToString();
            }
            else if (_value.IsNumber())
            {
                // Other numeric types use the invariant culture, so the decimal separator is
                // always a dot.
                str = Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (_value.GetType().IsEnum)
            {

                // Enums are written by name.
                str = _value.ToString();
            }
            else
            {
                // ISerialize values provide their own JSON; anything else falls back to indented
                // Newtonsoft JSON.
                if (_value is ISerialize iSerialize)
                {
                    var jobj = iSerialize.Serialize();
                    str = jobj.ToString();
                }
                else
                {
                    str = Newtonsoft.Json.JsonConvert.SerializeObject(_value, Newtonsoft.Json.Formatting.Indented);
                }
            }

            return str;
        }

        /// <summary>
        /// 尝试进行转换witTry机制
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static (T, bool) TryParse<T>(this object obj)
        {
            // Null fails without raising.
            if (obj == null)
                return (default(T), false);
            try
            {
                // Convert.ChangeType needs an IConvertible source; any exception (bad format,
                // invalid cast, overflow) is swallowed. For example "12" to int gives (12, true),
                // "abc" gives (0, false) and 300 to byte gives (0, false).
                var t = Convert.ChangeType(obj, typeof(T));
                return ((T)t, true);
            }
            catch
            {

            }
            return (default(T), false);
        }

        /// <summary>
        /// Same as the generic version, but the failure value is null.
        /// </summary>
        public static (object, bool) TryParse(this object obj, Type type)
        {
            if (obj == null)
                return (null, false);
            try
            {
                var t = Convert.ChangeType(obj, type);
                return (t, true);
            }
            catch
            {

            }
            return (null, false);
        }

        /// <summary>
        /// Tries in order: null gives default, the same type is cast directly, then a converter
        /// from GetConverter when it reports found, then the branch for the target type. Any branch
        /// that fails drops to default(T) at the end.
        /// </summary>
        public static T ToObject<T>(this object obj)
        {

            var type = typeof(T);
            if (obj == null)
                return default(T);
            else if (obj.GetType() == type)
                return (T)obj;
            else if (obj.GetConverter<T>() is var (converted, found) && found)
                return converted;
            else if (type == typeof(Point))
            {
                // Point, Size, Rect and the two list types are rebuilt by passing the value's text
                // to fromString.
                return (T)((object)obj.ToString().fromString<Point>()!);
            }
            else if (type == typeof(Size))
            {
                return (T)((object)obj.ToString().fromString<Size>()!);
            }
            else if (type == typeof(Rect))
            {
                return (T)((object)obj.ToString().fromString<Rect>()!);
            }
            else if (type == typeof(List<int>))
            {
                return (T)((object)obj.ToString().fromString<List<int>>()!);
            }
            else if (type == typeof(List<string>))
            {
                return (T)((object)obj.ToString().fromString<List<string>>()!);
            }
            else if (type.IsEnum)
            {
                // Enum names are parsed case-sensitively; an unknown name throws, is caught and
                // ends in default. Non-string values go through TryParse.
                if (obj is string enumstring)
                {
                    try
                    {
                        var v = Enum.Parse(type, enumstring);
                        return (T)v;
                    }
                    catch
                    {

                    }
                }
                else
                {
                    var tp = TryParse<T>(obj);
                    if (tp.Item2)
                        return tp.Item1;
                }
            }
            else if (type == typeof(string))
            {
                // DBNull maps to default (null for string, false for bool, zero for numbers)
                // before any conversion is tried.
                if (obj is DBNull)
                    return default;
                var tp = TryParse<T>(obj);
                if (tp.Item2)
                    return tp.Item1;
            }
            else if (type == typeof(bool))
            {
                if (obj is DBNull)
                    return default;
                var tp = TryParse<T>(obj);
                if (tp.Item2)
                    return tp.Item1;
            }
            else if (type.IsNumber())
            {
                if (obj is DBNull)
                    return default;
                var tp = TryParse<T>(obj);
                if (tp.Item2)
                    return tp.Item1;
            }
            else if (type == typeof(System.Windows.Media.Color))
            {
                // Color strings go through CoreHelper.ToColor; other values are tried with
                // TryParse.
                if (obj is string s)
                {
                    return (T)(object)CoreHelper.ToColor(s);
                }
                var tp = TryParse<T>(obj);
                if (tp.Item2)
                    return tp.Item1;
            }
            else if (type.GetInterfaces().Contains(typeof(ISerialize)))
            {
                if (obj.ToString() != "")
                {
                    var jObject = JObject.Parse(obj.ToString());
                    var baseModel = Activator.CreateInstance(type) as ISerialize;
                    baseModel.Deserialize(obj, jObject);
                    return (T)(object)baseModel;
                }
            }
            else
            {
                // Any other type is deserialized from the value's text by Newtonsoft; failure
                // gives default.
                try
                {
                    var re = Newtonsoft.Json.JsonConvert.DeserializeObject(obj.ToString(), type);
                    return (T)re;
                }
                catch
                {

                }
            }
            return default(T);
        }

        /// <summary>
        /// Mirrors ToObject&lt;T&gt; for a runtime Type, but it has no GetConverter step and no
        /// DBNull checks, and it returns null where the generic version returns default.
        /// </summary>
        public static object ToObject(this object obj, Type type)
        {
            if (obj == null)
                return null;
            else if (obj.GetType() == type)
                return (object)obj;
            else if (type == typeof(Point))
            {
                return (object)(obj.ToString().fromString<Point>()!);
            }
            else if (type == typeof(Size))
            {
                return (object)(obj.ToString().fromString<Size>()!);
            }
            else if (type == typeof(Rect))
            {
                return (object)(obj.ToString().fromString<Rect>()!);
            }
            else if (type == typeof(List<int>))
            {
                return (object)(obj.ToString().fromString<List<int>>()!);
            }
            else if (type == typeof(List<string>))
            {
                return (object)(obj.ToString().fromString<List<string>>()!);
            }
            else if (type.IsEnum)
            {
                if (obj is string enumstring)
                {
                    try
                    {
                        return Enum.Parse(type, enumstring);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    var tp = TryParse(obj, type);
                    if (tp.Item2)
                        return tp.Item1;
                }
            }
            else if (type == typeof(string))
            {
                var tp = TryParse(obj, type);
                if (tp.Item2)
                    return tp.Item1;
            }
            else if (type == typeof(bool))
            {
                var tp = TryParse(obj, type);
                if (tp.Item2)
                    return tp.Item1;
            }
            else if (type.IsNumber())
            {
                var tp = TryParse(obj, type);
                if (tp.Item2)
                    return tp.Item1;
            }
            else if (type == typeof(System.Windows.Media.Color))
            {
                if (obj is string s)
                {
                    return CoreHelper.ToColor(s);
                }
                var tp = TryParse(obj, type);
                if (tp.Item2)
                    return tp.Item1;
            }
            else if (type.GetInterfaces().Contains(typeof(ISerialize)))
            {
                if (obj.ToString() != "")
                {
                    var jObject = JObject.Parse(obj.ToString());
                    var baseModel = Activator.CreateInstance(type) as ISerialize;
                    baseModel.Deserialize(obj, jObject);
                    return (object)baseModel;
                }
            }
            else
            {
                try
                {
                    var re = Newtonsoft.Json.JsonConvert.DeserializeObject(obj.ToString(), type);
                    return (object)re;
                }
                catch
                {

                }
            }
            return null;
        }

        /// <summary>
        /// Decides how WhereItem reads StringFormat: None treats it as a format string with {0},
        /// while Equal, Like and Between treat it as a column expression.
        /// </summary>
        public enum CompareModeEnum
        {
            None,
            Equal,
            Like,
            Between
        }

        public enum WhereTypeEnum
        {
            And,
            Or
        }

        /// <summary>
        /// One condition inside a WherePiece; it renders to an empty string when it should be
        /// dropped.
        /// </summary>
        public class WhereItem
        {
            public object Obj { get; set; }

            public string StringFormat { get; set; } = "";

            public CompareModeEnum Compare { get; set; } = CompareModeEnum.None;

            public WhereItem(string stringFormat, object obj)
            {
                this.StringFormat = stringFormat;
                this.Obj = obj;
            }

            public WhereItem(string str, object obj, CompareModeEnum compare)
            {
                this.StringFormat = str;
                this.Obj = obj;
                this.Compare = compare;
            }

            public override string ToString()
            {
                var str = "";
                // A null or empty-string value yields "", so the parent skips the condition; this
                // keeps optional filters out of the query.
                if (Obj is null || Obj is string rtStr && rtStr == string.Empty)
                    return "";
                try
                {

                    if (this.Compare == CompareModeEnum.None)
                    {
                        // Obj's text goes into StringFormat's {0} without quote escaping.
                        str = string.Format(this.StringFormat, Obj.convertToString());
                        return str;
                    }
                    else if (this.Compare == CompareModeEnum.Equal)
                    {
                        // ("age", 30) gives age = 30, while ("name", "O'Neil") gives name =
                        // 'O''Neil'.
                        if (Obj.IsNumber() || Obj is bool)
                            str = string.Format("{0} = {1}", this.StringFormat, Obj.convertToString());
                        else
                            str = string.Format("{0} = '{1}'", this.StringFormat, Obj.convertToString()?.Replace("'", "''"));
                    }
                    else if (this.Compare == CompareModeEnum.Like)
                    {
                        // ("name", "ab") gives name like '%ab%'.
                        str = string.Format("{0} like '%{1}%'", this.StringFormat, Obj.convertToString()?.Replace("'", "''"));
                    }
                    else if (this.Compare == CompareModeEnum.Between)
                    {
                        // The text splits on ';' or '/' into a lower bound (exclusive, >) and an
                        // upper bound (inclusive, <=). On column score, "10;20" gives score > '10'
                        // and score <= '20', "10;" gives score > '10', ";20" gives score <= '20',
                        // and ";" gives "". Text with no separator fails at bounds[1] and the item
                        // renders "".
                        var value = Obj.convertToString()?.Replace("'", "''");
                        var bounds = value.Split(';', '/');
                        var lowerBound = bounds[0];
                        var upperBound = bounds[1];
                        if (lowerBound != "")
                        {
                            if (upperBound == "")
                                str = string.Format("{0} {1} '{2}'", this.StringFormat, ">", lowerBound);
                            else
                                str = string.Format("{0} {1} '{2}' and {3} {4} '{5}'", this.StringFormat, ">", lowerBound, this.StringFormat, "<=", upperBound);
                        }
                        else
                        {
                            if (upperBound != "")
                                str = string.Format("{0} {1} '{2}'", this.StringFormat, "<=", upperBound);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors go only to debug output, and the item returns whatever str held,
                    // normally "".
                    Debug.WriteLine(e.Message);
                }
                return str;
            }
        }

        /// <summary>
        /// A node in a tree of conditions; items and non-empty children are joined with this node's
        /// AND or OR.
        /// </summary>
        public class WherePiece
        {
            /// <summary>
            /// Only the root keeps Top true and gets the where prefix; AddPiece clears it on
            /// children.
            /// </summary>
            public bool Top { get; set; } = true;
            public WhereTypeEnum WhereType { get; set; } = WhereTypeEnum.And;

            public SafeList<WhereItem> Items { get; set; } = new SafeList<WhereItem>();
            public SafeList<WherePiece> Children { get; set; } = new SafeList<WherePiece>();
            public WherePiece(WhereTypeEnum type)
            {
                WhereType = type;
            }

            public void Add(string stringFormat, object obj)
            {
                var t = new WhereItem(stringFormat, obj);
                Items.Add(t);
            }

            public void Add(string name, object obj, CompareModeEnum compare)
            {
                var t = new WhereItem(name, obj, compare);
                Items.Add(t);
            }

            /// <summary>
            /// Returns the new child so the caller can fill it. A root And with item a and an Or
            /// child holding b and c renders where a AND  ( b OR c ) .
            /// </summary>
            public WherePiece AddPiece(WhereTypeEnum type)
            {
                var piece = new WherePiece(type);
                piece.Top = false;
                Children.Add(piece);
                return piece;
            }

            public override string ToString()
            {
                var str = "";
                var strings = new List<string>();
                if (Items.Count > 0)
                {
                    Items.Foreach(item =>
                    {
                        var st = item.ToString();
                        if (st != "")
                            strings.Add(st);
                    });
                }
                // Each non-empty child is wrapped in parentheses so its own operator stays
                // grouped; empty children are skipped.
                Children.Foreach(child =>
                {
                    var st = child.ToString();
                    if (st != "")
                    {
                        st = $" ( {st} ) ";
                        strings.Add(st);
                    }
                });
                if (WhereType == WhereTypeEnum.And)
                    str = string.Join(" AND ", strings);
                else if (WhereType == WhereTypeEnum.Or)
                    str = string.Join(" OR ", strings);
                var strResult = "";
                // An empty root gives "", so callers can append the result unconditionally.
                if (Top)
                {
                    if (string.IsNullOrEmpty(str))
                        strResult = "";
                    else
                        strResult = $"where {str}";
                }
                else
                    strResult = str;
                return strResult;
            }
        }

        /// <summary>
        /// Returns the Fields of the named table from BindingDataCenter, in the shape the fields
        /// parameters above take. It returns null when there is no data center or no such table.
        /// </summary>
        public static IList<IDField>? GetFields(this IDDatabase db, string tbl)
        {
            IList<IDField>? fields = null;
            if (db.BindingDataCenter != null)
            {
                var table = db.BindingDataCenter[tbl];
                if (table != null)
                {
                    fields = table.Fields;
                }
            }
            return fields;
        }

        /// <summary>
        /// Builds one DValueCollection through the action and appends it; a null action leaves the
        /// list unchanged. It returns the list for chaining.
        /// </summary>
        public static DValueList Add(this DValueList list, Action<DValueCollection> action)
        {
            if (action == null)
                return list;
            var items = new DValueCollection();
            action(items);
            list.Add(items);
            return list;
        }

        /// <summary>
        /// The alternatives are the escapes {{ and }}, a whole quoted placeholder '{n}' with an
        /// optional N prefix (group 1), and a bare {n} (group 2).
        /// </summary>
        static readonly Regex wherePlaceholder = new Regex(@"\{\{|\}\}|N?'\{(\d+)\}'|\{(\d+)\}");

        /// <summary>
        /// where中作为整个文本值的占位符'{0}'（或N'{0}'）换成参数名@ws0，值由AddWhereParameters作为参数传入；
        /// 其余的{0}照旧填入文本；有别的写法（如'%{0}%'、{0:格式}）或没有para时照旧string.Format
        /// </summary>
        public static string WhereToParameters(string where, object?[] para)
        {
            // Falls back to string.Format when there are no arguments, or when removing every
            // recognized token still leaves a '{', as with '%{0}%' or {0:format}.
            if (para == null || para.Length == 0 || wherePlaceholder.Replace(where, "").Contains('{'))
                return string.Format(where, para);
            // Quoted placeholders become @wsN, bare ones get the argument's text inline, and
            // escapes collapse to one brace. For example, "name = '{0}' and age > {1}" with
            // ("Bob", 3) gives name = @ws0 and age > 3. A bare index past the array end throws.
            return wherePlaceholder.Replace(where, m => m.Groups[1].Success ? "@ws" + m.Groups[1].Value : m.Groups[2].Success ? string.Format("{0}", para[int.Parse(m.Groups[2].Value)]) : m.Value.Substring(1));
        }

        /// <summary>
        /// 把para作为WhereToParameters的参数加到cmd（只加CommandText用到的）：@ws0为string.Format得到的文本
        /// </summary>
        public static void AddWhereParameters(this IDbCommand cmd, object?[] para)
        {
            // Adds a parameter only when its name appears in CommandText as a whole word; \b keeps
            // @ws1 from matching @ws10.
            for (int i = 0; para != null && i < para.Length; i++)
            {
                if (!Regex.IsMatch(cmd.CommandText, "@ws" + i + @"\b"))
                    continue;
                var p = cmd.CreateParameter();
                p.ParameterName = "@ws" + i;
                // The value is the argument formatted as text, so null becomes an empty string.
                p.Value = string.Format("{0}", para[i]);
                cmd.Parameters.Add(p);
            }
        }

        /// <summary>
        /// pageIdx counts from zero: page 2 of size 20 gives startIdx 40.
        /// </summary>
        public static QueryResult QueryPage(this IDDatabase db,string tbl, int pageIdx,int pageSize,  string select, string order, string where, params object?[] para)
        {
            var startIdx = pageIdx * pageSize;
            return QueryRange(db, tbl,startIdx, pageSize,select,order, where, para);
        }

        public static QueryResult QueryRange(this IDDatabase db,string tbl, int startIdx,int count,  string select,string order, string where, params object?[] para)
        {
            var w = "";
            if (!string.IsNullOrEmpty(where))
            {
                try
                {
                    // With arguments, the where text keeps its placeholders and travels with para
                    // to QueryLow. Without them it is formatted here, and any formatting exception
                    // makes the method return null.
                    w = para != null && para.Length > 0 ? where : string.Format(where, para);
                }
                catch
                {
                    return null;
                }
            }
            // An empty select means every column. The default order is order by id, so order must
            // carry its own order by keywords.
            if (select == "")
                select = "*";
            if (string.IsNullOrEmpty(order))
                order = "order by id";
            string query = "";
            if (db.DBType == DataBaseTypeEnum.SqlServer)
            {
                // When the where text already contains the case-sensitive word where, as
                // WherePiece root output does, it is used as is; otherwise where is prepended. SQL
                // Server accepts OFFSET/FETCH only after ORDER BY, which the default order
                // guarantees.
                if (w != "" && w.IndexOf("where") == -1)
                    query = string.Format(@"select {0} from {1} where {2} {5} OFFSET {4} ROWS FETCH NEXT {3} ROWS ONLY ",
                         select, tbl, w, count, startIdx, order);
                else if (w != "" && w.IndexOf("where") != -1)
                    query = string.Format(@"select {0} from {1} {2} {5} OFFSET {4} ROWS FETCH NEXT {3} ROWS ONLY ",
                         select, tbl, w, count, startIdx, order);
                else
                    query = string.Format(@"select {0} from {1} {4} OFFSET {3} ROWS FETCH NEXT {2} ROWS ONLY ",
                         select, tbl, count, startIdx, order);

            }
            else
            {
                // Other database types quote the table in backticks and use LIMIT count OFFSET
                // start, so startIdx 40 and count 20 give limit 20 offset 40.
                if (w != "" && w.IndexOf("where") == -1)
                    query = string.Format(@"select {0} from `{1}` where {2} {5} limit {3} offset {4} ",
                       select, tbl, w, count, startIdx, order);
                else if (w != "" && w.IndexOf("where") != -1)
                    query = string.Format(@"select {0} from `{1}` {2} {5} limit {3} offset {4} ",
                       select, tbl, w, count, startIdx, order);
                else
                    query = string.Format(@"select {0} from `{1}` {4} limit {2} offset {3} ",
                                        select, tbl, count, startIdx, order);
            }


            // The arguments are passed along with the query text.
            return db.QueryLow(query, para);
        }
    }
}
