/*
 * Turns a CLR value into the text of a SQL literal, picking the format from a declared Type.
 * Integer types print bare, floating types print with invariant culture, and bool becomes 1 or 0.
 * Strings, points, rects, string and int lists, DateTime values and enums are wrapped in single
 * quotes, and any other type is serialized to indented JSON with its quotes doubled. A string that
 * is already a complete quoted literal, as judged by IsQuotedLiteral, passes through as it is, and
 * other strings get their single quotes doubled.
 */
using Newtonsoft.Json;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace BradeZo.Modules.Database
{
    public class SqlHelper
    {
        /// <summary>
        /// 转成字符串
        /// </summary>
        /// <returns></returns>
        public static string ConvertPropertyValueToDBValue(Type type, object val)
        {           
            // Null yields two single quotes, an empty quoted literal, whatever type is given.
            if (val == null)  //'null'
            {
                return "''";
            }
            else if (type == typeof(string))
            {
                if (val is string)
                {
                    string formatStr = ((string)val);
                    // For example, 'it''s' is already a valid literal and is returned as it is,
                    // while it's becomes 'it''s'.
                    if (IsQuotedLiteral(formatStr))
                        return string.Format("{0}", formatStr);
                    return string.Format("'{0}'", ((string)val).Replace("'", "''"));
                }
                else
                {
                    // A non-string value declared as string goes through ToString and then follows
                    // the same literal rules.
                    string formatStr = val.ToString();
                    if (IsQuotedLiteral(formatStr))
                        return string.Format("{0}", formatStr);
                    return string.Format("'{0}'", formatStr.Replace("'", "''"));
                }
            }
            else if (
                    type == typeof(long)
                 || type == typeof(ulong)
                 || type == typeof(int)
                 || type == typeof(short)
                 || type == typeof(byte)
                 || type == typeof(uint)
                 || type == typeof(ushort)
                )
            {
                return val.ToString();
            }
            else if (
                    type == typeof(double)
                 || type == typeof(float)
                 || type == typeof(decimal)
               )
            {
                // Invariant culture keeps a dot as the decimal separator, so 10.5 stays 10.5 even
                // where the current culture would write 10,5.
                return Convert.ToString(val, CultureInfo.InvariantCulture);
            }
            else if (type == typeof(bool))
            {
                try
                {
                    // The cast succeeds only for a boxed bool, and anything else throws into the
                    // fallback below.
                    bool v = (bool)val;
                    if (v)
                        return "1";
                    else
                        return "0";
                }
                catch
                {
                    // The text "true" or "false" maps to 1 or 0. Other values go through Int16, so 2
                    // or "2" give "1". Anything that cannot convert, such as "yes", gives "0".
                    try
                    {
                        bool v = val is string s && bool.TryParse(s, out bool b) ? b : Convert.ToBoolean(Convert.ToInt16(val));
                        if (v)
                            return "1";
                        else
                            return "0";
                    }
                    catch
                    {
                        return "0";
                    }
                }
            }
            else if (type == typeof(Point))
            {
                Point pt = (Point)val;
                return string.Format("'{0}'", pt.toString());
            }
            else if (type == typeof(List<string>))
            {
                List<string> lst = val as List<string>;
                return string.Format("'{0}'", lst.toString());
            }
            else if (type == typeof(List<int>))
            {
                List<int> lst = val as List<int>;
                return string.Format("'{0}'", lst.toString());
            }
            else if (type == typeof(Rect))
            {
                Rect pt = (Rect)val;
                return string.Format("'{0}'", pt.toString());
            }
            else if (type == typeof(DateTime))
            {
                try
                {
                    DateTime t = (DateTime)val;
                    // The format puts a colon before the milliseconds, not a dot, and a val that
                    // is not a DateTime falls to the catch and is returned unquoted.
                    return string.Format("'{0}'", t.ToString("yyyy-MM-dd HH:mm:ss:fff"));
                }
                catch
                {
                    return val.ToString();
                }
            }
            else if (val.GetType().IsEnum)
            {
                // Enums are written as their ToString name inside quotes.
                return string.Format("'{0}'", val.ToString());
            }           
            else  //json
            {
                return string.Format("'{0}'", JsonConvert.SerializeObject(val, Formatting.Indented).Replace("'", "''"));
            }

        }

        /// <summary>
        /// 判断是否为完整的单引号字符串字面量（内部单引号必须成对转义）
        /// </summary>
        private static bool IsQuotedLiteral(string s)
        {
            // A literal needs at least two characters with a quote at each end, and every quote in
            // between must be part of a doubled pair.
            if (s == null || s.Length < 2 || s[0] != '\'' || s[s.Length - 1] != '\'')
                return false;
            for (int i = 1; i < s.Length - 1; i++)
            {
                if (s[i] == '\'')
                {
                    // The bound excludes the closing quote from being a partner, so 'a'' fails:
                    // the quote at index 2 has only the final quote after it, while 'a''b' passes.
                    if (i + 1 < s.Length - 1 && s[i + 1] == '\'')
                        i++;
                    else
                        return false;
                }
            }
            return true;
        }
    }
}
