/*
 * Builds Markdown-style help text for a .NET type by pairing its reflection data with the entries
 * of an XML documentation file held in an XDocument. GetTypeXmlInfo walks the type, its public
 * constructors and its public members, finds matching XML elements through CodeAnalysis_Parser,
 * and returns CodeAnalysis_Parser.MemberXmlInfo entries sorted by kind. GetTypeMarkDown,
 * GetPropertiesMarkDown, GetMethodMarkDown and GetEventMarkDown turn such lists into text whose
 * headings and table rows start with "# ", with signatures and example code on lines of their own.
 * The remaining helpers render type names as C# aliases, short names, Chinese labels or XML doc ID
 * strings. Every method is static and no fields exist, so calls share no state and can come in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Modules.ScriptEditor;

namespace BradeZo.Modules.APIDocuments
{
    /// <summary>
    /// Stateless helper class: each method works only from its arguments, and the Markdown methods
    /// read the reflection objects (PropertyInfo, MI, MethodInfo, EventInfo and so on) that
    /// GetTypeXmlInfo stores on each entry.
    /// </summary>
    public class RealTimeAPI
    {
        /// <summary>
        /// 参数类型
        /// </summary>
        public enum MethodStringTypeEnum
        {
            /// <summary>
            /// 返回值
            /// </summary>
            ReturnType,

            /// <summary>
            /// 函数名
            /// </summary>
            Func,

            /// <summary>
            /// 参数类型
            /// </summary>
            ParaType,

            /// <summary>
            /// 参数名称
            /// </summary>
            Para
        }

        /// <summary>
        /// Wraps the Chinese label from GetTypeNameTmp in parentheses for table cells, so int gives
        /// "(整字)"; a type without a label gives a single space instead, so an unknown type Foo ends
        /// up as "Foo " in the cells built by GetMethodMarkDown and GetEventMarkDown.
        /// </summary>
        public static string GetTypeName(Type type)
        {
            string str = GetTypeNameTmp(type);
            return str == " " ? " " : "(" + str + ")";
        }

        /// <summary>
        /// Passes the text through unchanged, turning only null into an empty string.
        /// </summary>
        public static string SimpleCode(string str)
        {
            return str ?? "";
        }

        /// <summary>
        /// Normalises a code snippet for the output: blank lines are dropped and the indentation of
        /// the first non-blank line is removed from each kept line. Example: lines "    a = 1;", "
        /// b();" and "  c;" give index 4, so the result is a leading "\r\n", then "a = 1;" and "
        /// b();", each followed by Environment.NewLine; "  c;" is dropped because it is not longer
        /// than 4 characters.
        /// </summary>
        public static string CSharpCode(string str)
        {
            // An empty snippet returns empty text with no leading line break, so nothing at all is
            // added for it.
            if (str == "")
                return "";

            //拆分行并去掉空行
            string[] strList = str.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // Reached when the input holds only '\r' and '\n' characters; the input is then
            // returned as is between two line breaks.
            if (strList.Length == 0)
                return "\r\n" + str + "\r\n";

            /// 获取第0行的开头空格
            string blankStr = new string(strList[0].SkipWhile(x => x == ' ').ToArray());
            // blankStr is the first line without its leading spaces, and since it starts with a
            // non-space it can first occur only where those spaces end, so index is the count of
            // leading spaces; a line of only spaces gives an empty blankStr and index 0.
            int index = strList[0].IndexOf(blankStr);

            List<string> strListNew = new List<string>();

            /// 过滤空行
            foreach (string strTmp in strList)
            {
                // A line is kept only if it is longer than index and its first index characters
                // are all spaces; lines that are shorter, indented less, or indented with tabs
                // inside that prefix are dropped rather than shifted.
                if (strTmp.Length > index)
                {
                    string subStr = strTmp.Substring(0, index);

                    char[] subArr = subStr.Where(x => x != ' ').ToArray();
                    if (subArr.Length == 0)
                    {
                        strListNew.Add(strTmp.Substring(index));
                    }
                }
            }

            /// 转成string
            str = string.Join(Environment.NewLine, strListNew) + Environment.NewLine;

            // The leading "\r\n" closes whatever heading text the caller wrote just before the
            // snippet, as in GetEventMarkDown where the "# n. summary" heading has no line break
            // of its own.
            return "\r\n" + str;
        }

        /// <summary>
        /// Maps a type to a Chinese display label by exact type comparison, checked top to bottom;
        /// void is tested first, and any enum type gets its own name plus a suffix before the other
        /// checks run.
        /// </summary>
        public static string GetTypeNameTmp(Type type)
        {
            if (type == typeof(void))
                return "空";

            if (type.IsEnum)
                return type.Name + "枚举";

            if (type == typeof(string))
                return "字符串";

            if (type == typeof(Point))
                return "坐标";

            if (type == typeof(Rect))
                return "矩形";

            if (type == typeof(bool))
                return "布尔值";

            if (type == typeof(int))
                return "整字";

            if (type == typeof(short))
                return "半字";

            if (type == typeof(byte))
                return "字节";

            if (type == typeof(byte[]))
                return "字节数组";

            if (type == typeof(long))
                return "长字";

            if (type == typeof(float))// 判断是否为浮点型
                return "单精度浮点";

            if (type == typeof(double))
                return "双精度浮点";

            // The class and its interface map to the same label, so members typed either way read
            // alike in the output.
            if (type == typeof(Agv) || type == typeof(IAgv))
                return "AGV对象";

            if (type == typeof(Station) || type == typeof(IStation))
                return "工作站对象";

            if (type == typeof(Text) || type == typeof(IText))
                return "文本框对象";

            if (type == typeof(Picture) || type == typeof(IPic))
                return "图元对象";

            if (type == typeof(BradeZo.Viewer.View.IPath))
                return "路径对象";

            if (type == typeof(Line))
                return "直线路径";

            if (type == typeof(Arc))
                return "弧线路径";

            // Only List<T> with exactly these element types is matched; arrays other than byte[],
            // other collection types and lists of other elements fall through to the blank result.
            if (type == typeof(List<Agv>) || type == typeof(List<IAgv>))
                return "AGV对象集合";

            if (type == typeof(List<Station>) || type == typeof(List<IStation>))
                return "工作站对象集合";

            if (type == typeof(List<Text>) || type == typeof(List<IText>))
                return "文本框对象集合";

            if (type == typeof(List<Picture>) || type == typeof(List<IPic>))
                return "图元对象集合";

            if (type == typeof(List<BradeZo.Viewer.View.IPath>))
                return "路径对象集合";

            if (type == typeof(List<Line>))
                return "直线路径集合";

            if (type == typeof(List<Arc>))
                return "弧线路径集合";

            if (type == typeof(object))
                return "一般对象";

            // A single space, not an empty string, marks an unknown type; GetTypeName tests for
            // exactly this value.
            return " ";
        }

        /// <summary>
        /// 获取类型的Markdown格式Class定义
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string GetTypeMarkDown(List<CodeAnalysis_Parser.MemberXmlInfo> list)
        {
            // An empty list gives empty text.
            if (list.Count == 0)
                return "";

            string str = "";
            // Each entry adds two lines, "# ChildName" and "# > Summary"; when several type-level
            // elements were found, every one is listed in list order.
            foreach (CodeAnalysis_Parser.MemberXmlInfo mxiTmp in list)
            {
                str += "# " + mxiTmp.ChildName + Environment.NewLine;
                str += "# > " + mxiTmp.Summary + Environment.NewLine;
            }

            return str;
        }

        /// <summary>
        /// 获取枚举类型的值
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="enumStr"></param>
        /// <returns></returns>
        public static int GetEnumIntValueFromType(Type enumType, string enumStr)
        {
            // Finds the member whose name equals enumStr by comparing each value's ToString text,
            // case sensitively, and stops at the first match.
            foreach (object v in Enum.GetValues(enumType))
            {
                if (v.ToString() == enumStr)
                {
                    // The value is parsed again from its own name and then converted, so the
                    // result is the member's numeric value; Convert.ToInt32 throws
                    // OverflowException for values outside the int range, such as a large value of
                    // a uint- or long-based enum.
                    Enum enumValue = Enum.Parse(enumType, v.ToString()) as Enum;
                    var result = Convert.ToInt32(enumValue);

                    return result;
                }
            }

            // No match, including a null or misspelt name, gives -1; GetEnumStringFromType prints
            // that number as the value in this case.
            return -1;
        }

        /// <summary>
        /// Class的Property定义
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="list"></param>
        /// <param name="enumStrList">枚举类型(含自身)定义的直接字符串</param>
        /// <returns></returns>
        public static string GetPropertiesMarkDown(XDocument xdoc, List<CodeAnalysis_Parser.MemberXmlInfo> list, out List<string> enumStrList)
        {
            // The out list is created before the loop so callers get an empty, non-null list even
            // when no property is rendered.
            enumStrList = new List<string>();

            string str = "";
            if (str == null)
            {
                str = "";
            }

            foreach (CodeAnalysis_Parser.MemberXmlInfo mxiTmp in list)
            {
                // Entries without PropertyType, which GetTypeXmlInfo fills for property entries,
                // are skipped, so a mixed member list can be passed in.
                if (mxiTmp.PropertyType == null)
                {
                    continue;
                }

                // Enum tables for property types are appended as found; two properties of the same
                // enum add the same table twice, since no duplicate check is done here.
                if (mxiTmp.PropertyType.IsEnum)
                {
                    /// 获取枚举类型定义的字符串
                    enumStrList.AddRange(GetEnumStringFromType(xdoc, mxiTmp.PropertyType));
                }

                string modifiers = "";
                // The public keyword depends on whether the property's type is public, not on the
                // property itself; a property whose type is a nested type gets no keyword because
                // Type.IsPublic is false for nested types.
                if (mxiTmp.PropertyInfo.PropertyType.IsPublic)
                    modifiers = "public ";

                try
                {
                    // The static flag comes from the first accessor, non-public ones included; a
                    // property with no accessors throws on [0] and the empty catch leaves the
                    // modifiers as they were.
                    bool isStatic = mxiTmp.PropertyInfo.GetAccessors(true)[0].IsStatic;
                    if (isStatic) modifiers += "static ";
                }
                catch
                {
                }

                string setter = "";
                if (mxiTmp.PropertyInfo.CanWrite) setter = " set;";

                string getter = "";
                if (mxiTmp.PropertyInfo.CanRead) getter = "get; ";

                // Each property opens with a line break so it starts below the previous closing
                // brace; an empty or null summary is replaced by a fixed placeholder line.
                str += Environment.NewLine + "# " + (string.IsNullOrEmpty(mxiTmp.Summary) ? "[ 没有查询到注释 ]" : mxiTmp.Summary) +
                       Environment.NewLine;
                // The type name comes from GetTypeNameAlias, so int shows as "int" and a type Foo
                // inside a namespace as "Foo".
                string friendlyName = GetTypeNameAlias(mxiTmp.PropertyType);
                str += $"{modifiers}{friendlyName} {mxiTmp.PropertyName}";
                str += " {";
                // Written set before get, after any prefix from modifiers: a read-write int property
                // Foo renders as "int Foo { set; get; }", a read-only one as "int Foo { get; }".
                str += $"{setter} {getter}";
                str += "}";
            }

            // Two closing line breaks end the last property line and leave a blank line before
            // whatever the caller appends next.
            str += Environment.NewLine;
            str += Environment.NewLine;
            return str;
        }

        /// <summary>
        /// 获取枚举类型的字符串
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static List<string> GetEnumStringFromType(XDocument xdoc, Type type)
        {
            // Non-enum types give an empty list, which lets callers pass any return or parameter
            // type without checking first.
            if (!type.IsEnum)
                return new List<string>();

            List<string> result = new List<string>();

            var enumStr = "";
            string comment = "";

            /// Type 总注释
            CodeAnalysis_Parser.SearchWholeElements(xdoc.Root, out List<XElement> selemsType, "T:" + type.FullName);
            // The enum's own summary is used only when exactly one element is found for "T:" plus
            // the full name; zero or several matches leave the comment empty and the title without
            // the " --- comment" part.
            if (selemsType.Count == 1)
            {
                CodeAnalysis_Parser.MemberXmlInfo mxiTmpType = CodeAnalysis_Parser.GetWholeInfoFromXmlMember(selemsType[0].ToString());
                comment = mxiTmpType.Summary;
            }

            /// Field 每个值注释
            List<XElement> selems = new List<XElement>();
            // Each public field is looked up under "F:" plus its declaring type and name, and the
            // hits are collected in selems; fields without an XML element add nothing.
            foreach (FieldInfo i in type.GetFields())
            {
                /// 成员定义
                if (i.DeclaringType.FullName.Contains("+"))
                {
                    // For a nested enum the reflection name has '+' between outer and inner type,
                    // which is replaced with '.' to form the doc ID, e.g. "F:N.Outer.Mode.Fast"
                    // for the field Fast of Outer+Mode.
                    var fullName = i.DeclaringType.FullName.Replace("+", ".");
                    CodeAnalysis_Parser.SearchWholeElements(xdoc.Root, out List<XElement> selemsEnum, "F:" + $"{fullName}.{i.Name}");
                    selems.AddRange(selemsEnum);
                }
                else
                {
                    CodeAnalysis_Parser.SearchWholeElements(xdoc.Root, out List<XElement> selemsEnum, "F:" + $"{i.DeclaringType.FullName}.{i.Name}");
                    selems.AddRange(selemsEnum);
                }
            }

            /// 注释格式 #| 枚举名称 | int值 | 用途 |
            if (selems.Count > 0)
            {
                // The table title uses GetTypeNameAlias, so an enum named Mode yields "#
                // Mode枚举定义", with the type's summary appended only when one was found.
                enumStr += Environment.NewLine + "# " + GetTypeNameAlias(type) + "枚举定义" + (comment == "" ? "" : " --- " + comment) + Environment.NewLine;
                /// 添加固定格式
                enumStr += "# | 枚举名称 | int值 | 用途 |" + Environment.NewLine;
                /// 循环添加成员定义
                var selemsList = selems.Distinct().ToList();
                // Distinct on XElement removes only the same element object found twice, since
                // XElement compares by reference; each remaining element becomes one table row of
                // name, numeric value and summary.
                foreach (XElement selemsTmp in selemsList)
                {
                    CodeAnalysis_Parser.MemberXmlInfo mxiTmp = CodeAnalysis_Parser.GetWholeInfoFromXmlMember(selemsTmp.ToString());
                    // SingleName from the parsed element is matched against the enum's member
                    // names; when it matches none, the row shows -1.
                    int intValue = GetEnumIntValueFromType(type, mxiTmp.SingleName);

                    enumStr += $@"# |  {mxiTmp.ChildName}  |  {"枚举值: " + intValue}  |  {mxiTmp.Summary}  |" + Environment.NewLine;
                }

                // All rows go into one string, so the list holds either nothing or exactly one
                // table.
                result.Add(enumStr);
            }

            // An enum whose fields have no XML elements returns an empty list; GetTypeXmlInfo then
            // writes a plain C# enum declaration instead.
            return result;
        }

        /// <summary>
        /// 获取方法Markdown代码
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string GetMethodMarkDown(XDocument xdoc, List<CodeAnalysis_Parser.MemberXmlInfo> list)
        {
            // Renders each method or constructor entry as a numbered heading, its signature from
            // GetMethodString, optional return and parameter tables, the enum tables those types
            // need, and any example code, appended in that order.
            string str = "";
            // index grows only for rendered entries, so skipped entries leave no gaps in the
            // numbering.
            int index = 1;
            foreach (CodeAnalysis_Parser.MemberXmlInfo mxiTmp in list)
            {
                // Entries with neither MethodInfo nor MI, such as those GetTypeXmlInfo builds for
                // properties and events, are skipped, so a full member list can be passed in.
                if (mxiTmp.MethodInfo == null && mxiTmp.MI == null)
                {
                    continue;
                }

                // The signature text starts with a line break, which ends the "# n. summary"
                // heading written just before it; MI is used so constructors, which have no
                // MethodInfo, get a signature too.
                string methodHead = GetMethodString(mxiTmp.MI);
                str += "# " + index + ". " + mxiTmp.Summary;
                str += methodHead + Environment.NewLine;

                /// 返回Enum类型字符串
                List<string> enumStrList = new List<string>();

                /// 获取函数返回类型参数
                if (mxiTmp.MethodInfo != null && mxiTmp.ReturnType != typeof(void))
                {
                    // The return table needs MethodInfo, so constructors, whose entries carry only
                    // ConstructorInfo and MI, and void methods get no return section.
                    str += "# " + "返回类型:" + Environment.NewLine;
                    str += "# | 类型 | 描述 |" + Environment.NewLine;
                    // The type cell joins the C# alias and the parenthesised label, e.g. "int(整字)"
                    // for int, or "Foo " for a type without a label; an empty ReturnsComment
                    // becomes a single space so the cell is not empty.
                    str += $@"# |  {GetTypeNameAlias(mxiTmp.MethodInfo.ReturnType) ?? ""}{GetTypeName(mxiTmp.ReturnType)}  |  {(mxiTmp.ReturnsComment.Length == 0 ? " " : mxiTmp.ReturnsComment)}  |" + Environment.NewLine;

                    // Enum tables for the return type are gathered together with those of the
                    // parameters and written once after both tables.
                    enumStrList.AddRange(GetEnumStringFromType(xdoc, mxiTmp.ReturnType));
                }

                /// 获取函数参数
                ParameterInfo[] paramInfos = mxiTmp.MI.GetParameters();
                // The parameter table is written only when there is at least one parameter.
                if (paramInfos != null && paramInfos.Length != 0)
                {
                    str += Environment.NewLine + "# 函数参数:" + Environment.NewLine;
                    str += "# | 参数 | 类型 | 描述 |" + Environment.NewLine;

                    foreach (ParameterInfo para in paramInfos)
                    {
                        // Parameter descriptions come from the entry's Param list matched by name;
                        // a missing entry or an empty or null comment gives a blank cell.
                        var paraXmlInfo = mxiTmp.Param.Where(x => x.Name == para.Name).FirstOrDefault();
                        str += $@"# |  {@para.Name}  |  {(GetTypeNameAlias(para.ParameterType) ?? "")}{GetTypeName(para.ParameterType)}  |  {(paraXmlInfo is null || paraXmlInfo.Comment is null || paraXmlInfo.Comment == "" ? " " : paraXmlInfo.Comment)}  |" + Environment.NewLine;

                        enumStrList.AddRange(GetEnumStringFromType(xdoc, para.ParameterType));
                    }
                }

                /// 添加枚举定义
                if (enumStrList.Count > 0)
                {
                    // Tables are deduplicated by their text, so an enum used by both the return
                    // type and a parameter, or by two parameters, is shown once.
                    enumStrList = enumStrList.Distinct().ToList();
                    foreach (var item in enumStrList)
                    {
                        str += item;
                    }

                    str += Environment.NewLine;
                }

                if (mxiTmp.Example != null && mxiTmp.Example != "")
                {
                    str += "# 示例:" + Environment.NewLine;
                    // CSharpCode strips the snippet's shared indentation and blank lines and puts
                    // it on lines of its own under the heading.
                    str += "" + CSharpCode(mxiTmp.Example);
                }

                if (mxiTmp.Code != null && mxiTmp.Code != "")
                {
                    str += "# 代码示例:" + Environment.NewLine;
                    str += "" + CSharpCode(mxiTmp.Code);
                }

                str += Environment.NewLine;
                index++;
            }

            // One extra line break separates this block from what follows; an empty list gives
            // just this line break.
            str += Environment.NewLine;
            return str;
        }

        /// <summary>
        /// Renders event entries; each entry must carry EventParaInfoList, EventHandlerType and
        /// EventInfo, which GetTypeXmlInfo fills for "E" entries whose handler type is known, so
        /// only such entries should be passed in.
        /// </summary>
        public static string GetEventMarkDown(XDocument xdoc, List<CodeAnalysis_Parser.MemberXmlInfo> list)
        {
            // An empty list gives empty text rather than the trailing line breaks added at the
            // end.
            if (list.Count == 0)
                return "";

            string str = "";
            int index = 1;

            foreach (CodeAnalysis_Parser.MemberXmlInfo mxiTmp in list)
            {
                List<string> lst = new List<string>();

                foreach (var item in mxiTmp.EventParaInfoList)
                {
                    // Each Invoke parameter becomes "alias name", e.g. "object sender".
                    lst.Add(GetTypeNameAlias(item.ParaType) + " " + item.ParaName);
                }

                string parameterList = string.Join(",", lst);
                // The numbered heading is written only when a summary exists, yet index still
                // advances, so an undocumented event leaves a gap in the numbering.
                if (!string.IsNullOrEmpty(mxiTmp.Summary)) str += "# " + index + ". " + mxiTmp.Summary;
                // The event is shown as a one-line pseudo-signature, e.g. "public event
                // EventHandler Changed(object sender,EventArgs e);", and CSharpCode puts it on its
                // own line, its leading line break ending the heading.
                str += CSharpCode($"public event {mxiTmp.EventHandlerType.Name} {mxiTmp.EventInfo.Name}({parameterList});");
                index++;

                str += "# 事件函数参数:" + Environment.NewLine;
                str += "# | 参数 | 类型 | 描述 |" + Environment.NewLine;
                foreach (var item in mxiTmp.EventParaInfoList)
                {
                    // The description cell is the summary parsed from the XML element of the
                    // parameter's type, since ParaComment holds the "T:" element, not a
                    // per-parameter comment; with no such element the cell is blank.
                    str += $@"# |  {item.ParaName}  |  {(GetTypeNameAlias(item.ParaType))}{GetTypeName(item.ParaType)}  |  {(item.ParaComment == null ? " " : CodeAnalysis_Parser.GetWholeInfoFromXmlMember(item.ParaComment.ToString()).Summary)}  |" + Environment.NewLine;
                }

                if (mxiTmp.Example != null && mxiTmp.Example != "")
                {
                    str += "# 例子:" + Environment.NewLine;
                    str += "" + CSharpCode(mxiTmp.Example) + Environment.NewLine;
                }

                if (mxiTmp.Code != null && mxiTmp.Code != "")
                {
                    str += "# 代码示例:" + Environment.NewLine;
                    str += "" + CSharpCode(mxiTmp.Code);
                }

                str += Environment.NewLine;
            }

            // Three line breaks separate the event block from what follows.
            str += Environment.NewLine + Environment.NewLine + Environment.NewLine;
            return str;
        }

        /// <summary>
        /// Builds a short generic name from Type.Name by dropping the backtick arity and recursing
        /// into the type arguments: Dictionary&lt;string,List&lt;int&gt;&gt; gives
        /// "Dictionary&lt;String,List&lt;Int32&gt;&gt;".
        /// </summary>
        public static string GetGenericType(Type t)
        {
            var typeName = t.Name;
            if (typeName.Contains("`"))
            {
                typeName = typeName.Substring(0, typeName.IndexOf("`"));
                List<string> gTypes = new List<string>();
                for (int i = 0; i < t.GenericTypeArguments.Length; i++)
                {
                    gTypes.Add(GetGenericType(t.GenericTypeArguments[i]));
                }

                var reslut = string.Join(",", gTypes);
                // Open generic definitions have no GenericTypeArguments, so any arity collapses to
                // a single placeholder: typeof(Dictionary<,>) gives "Dictionary<T>".
                if (string.IsNullOrEmpty(reslut))
                    reslut = "T";

                typeName = typeName + "<" + reslut + ">";
                return typeName;
            }
            else
            {
                return typeName;
            }
        }

        /// <summary>
        /// Prefers the C# spelling from CSharpCodeProvider, which gives keywords such as "int" and
        /// "string" for built-in types; a full or nested name, or any generic type, is shortened
        /// through GetFriendlyName, and GetGenericType is the last resort when that returns empty.
        /// </summary>
        public static string GetTypeNameAlias(Type t)
        {
            string alias;
            using (var p = new Microsoft.CSharp.CSharpCodeProvider())
            {
                var r = new System.CodeDom.CodeTypeReference(t);
                // For types other than built-in ones the provider returns the full name, e.g.
                // "System.DateTime", which the checks below shorten to "DateTime".
                alias = p.GetTypeOutput(r);
            }

            // A name with no dot or plus and no generic arguments is already short, e.g. "int" or
            // a type in the global namespace.
            if (!alias.Contains(".") && !alias.Contains("+") && !t.IsGenericType)
            {
                return alias;
            }

            // For an array N.Foo[] the provider gives "N.Foo[]", and GetFriendlyName cuts the
            // FullName down to "Foo[]".
            var friendlyName = RealTimeAPI.GetFriendlyName(t);
            if (!string.IsNullOrEmpty(friendlyName))
            {
                return friendlyName;
            }

            // Reached when GetFriendlyName returns empty because FullName is null, as for a
            // generic type parameter; GetGenericType then works from Type.Name.
            alias = RealTimeAPI.GetGenericType(t);
            return alias;
        }

        /// <summary>
        /// Roslyn counterpart for symbols: ToDisplayString is used as is unless it contains a dot
        /// or plus, in which case only the short name from GetFriendlyName is kept.
        /// </summary>
        public static string GetTypeNameAlias(ITypeSymbol t)
        {
            string displayName = t.ToDisplayString();
            if (displayName.Contains(".") || displayName.Contains("+"))
            {
                return RealTimeAPI.GetFriendlyName(t);
            }

            return displayName;
        }

        /// <summary>
        /// 获取一个成员类型的传统名
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetFriendlyName(Type type)
        {
            // Starts from FullName, or from GetTypeString for generic types so the arguments are
            // included, then keeps the part after the last dot and the last plus.
            var reslut = type.FullName;
            if (type.IsGenericType)
            {
                reslut = GetTypeString(type);
            }

            // FullName can be null, for example for a generic type parameter; the empty result
            // makes GetTypeNameAlias fall back to GetGenericType.
            if (reslut == null)
                return "";

            // The namespace is stripped first, then the outer type of a nested one:
            // "BradeZo.Items.Agv" becomes "Agv", and "A.B+C" becomes "C".
            if (reslut.Contains("."))
                reslut = reslut.Substring(reslut.LastIndexOf(".") + 1);

            if (reslut.Contains("+"))
                reslut = reslut.Substring(reslut.LastIndexOf("+") + 1);

            return reslut;
        }

        /// <summary>
        /// Symbol version: Name carries no namespace, and generic named types are expanded with
        /// their arguments by GetTypeString, so List&lt;Foo&gt; becomes "List&lt;Foo&gt;".
        /// </summary>
        public static string GetFriendlyName(ITypeSymbol type)
        {
            string reslut = type.Name;
            if (type is INamedTypeSymbol nt && nt.IsGenericType)
            {
                reslut = GetTypeString(nt);
            }

            if (reslut.Contains("."))
                reslut = reslut.Substring(reslut.LastIndexOf(".") + 1);

            if (reslut.Contains("+"))
                reslut = reslut.Substring(reslut.LastIndexOf("+") + 1);

            return reslut;
        }

        /// <summary>
        /// Builds "Name&lt;Arg1,Arg2&gt;" from the assembly-qualified name and the generic
        /// arguments, each shortened to the text after its last dot or plus: List&lt;int&gt; gives
        /// "List&lt;Int32&gt;", and Dictionary&lt;string,List&lt;int&gt;&gt; gives
        /// "Dictionary&lt;String,List&lt;Int32&gt;&gt;" through recursion.
        /// </summary>
        private static string GetTypeString(Type type)
        {
            var name = type.AssemblyQualifiedName;

            if (name == null)
                return "";

            StringBuilder builder = new StringBuilder();
            List<string> gTypes = new List<string>();
            // The assembly-qualified name starts with the full name up to the first backtick, as
            // in "System.Collections.Generic.List`1[[System.Int32, ...]], ...". A name without a
            // backtick would make afterBacktick 0 and Substring throw, so this is reached only for generic
            // types.
            var afterBacktick = name.IndexOf('`') + 1;
            var firstType = name.Substring(0, afterBacktick - 1).Replace("[", string.Empty);

            // Namespace and declaring type are cut from the head name, so "N.Outer+Inner" taken
            // before the backtick becomes "Inner".
            if (firstType.Contains("."))
                firstType = firstType.Substring(firstType.LastIndexOf(".") + 1);

            if (firstType.Contains("+"))
                firstType = firstType.Substring(firstType.LastIndexOf("+") + 1);

            builder.Append(firstType);
            var genericTypeArguments = type.GetGenericArguments();
            foreach (var sub in genericTypeArguments)
            {
                // Non-generic arguments use ToString, which gives the full name such as
                // "System.Int32" or a parameter name such as "T"; generic ones recurse.
                var subType = sub.IsGenericType ? GetTypeString(sub) : sub.ToString();
                if (subType.Contains("."))
                    subType = subType.Substring(subType.LastIndexOf(".") + 1);

                if (subType.Contains("+"))
                    subType = subType.Substring(subType.LastIndexOf("+") + 1);

                gTypes.Add(subType);
            }

            builder.Append($"<{string.Join(",", gTypes)}>");

            return builder.ToString();
        }

        /// <summary>
        /// Same shape as the Type version but built from Roslyn's TypeArguments, so
        /// List&lt;Dictionary&lt;Key,Value&gt;&gt; gives "List&lt;Dictionary&lt;Key,Value&gt;&gt;";
        /// type parameters and array arguments, which are not named types, use their ToString text
        /// cut after the last dot or plus.
        /// </summary>
        private static string GetTypeString(INamedTypeSymbol type)
        {
            string name = type.Name;
            StringBuilder builder = new StringBuilder();
            List<string> gTypes = new List<string>();
            // Roslyn's Name carries no backtick, so afterBacktick is normally 0 and the name is used whole.
            var afterBacktick = name.IndexOf('`') + 1;
            string firstType = "";
            if (afterBacktick != 0)
                firstType = name.Substring(0, afterBacktick - 1).Replace("[", string.Empty);
            else
                firstType = name;

            if (firstType.Contains("."))
                firstType = firstType.Substring(firstType.LastIndexOf(".") + 1);

            if (firstType.Contains("+"))
                firstType = firstType.Substring(firstType.LastIndexOf("+") + 1);

            builder.Append(firstType);
            var genericTypeArguments = type.TypeArguments;
            foreach (var sub in genericTypeArguments)
            {
                if (sub is INamedTypeSymbol namedTypeSymbol)
                {
                    var subType = namedTypeSymbol.IsGenericType ? GetTypeString(namedTypeSymbol) : namedTypeSymbol.ToString();
                    if (subType.Contains("."))
                        subType = subType.Substring(subType.LastIndexOf(".") + 1);

                    if (subType.Contains("+"))
                        subType = subType.Substring(subType.LastIndexOf("+") + 1);

                    gTypes.Add(subType);
                }
                else
                {
                    var subType = sub.ToString();
                    if (subType.Contains("."))
                        subType = subType.Substring(subType.LastIndexOf(".") + 1);

                    if (subType.Contains("+"))
                        subType = subType.Substring(subType.LastIndexOf("+") + 1);

                    gTypes.Add(subType);
                }
            }

            builder.Append($"<{string.Join(",", gTypes)}>");

            return builder.ToString();
        }

        /// <summary>
        /// 获取一个函数的基料，而不包含函数体
        /// </summary>
        /// <returns>基函数string</returns>
        public static string GetMethodString(MethodBase info)
        {
            // Builds a one-line C# signature without body from reflection, e.g. a public static
            // int Add(int a, int b) gives Environment.NewLine + "public static int Add(int a,int
            // b);\r\n ", trailing space included.
            string str = "";
            if (info.IsGenericMethod)
            {
                List<string> gTypes = new List<string>();
                // Generic arguments are listed by Name, which for method definitions taken from
                // GetMembers are the parameter names, e.g. "<T>".
                foreach (var gt in info.GetGenericArguments())
                {
                    gTypes.Add(gt.Name);
                }

                str = "<" + string.Join(",", gTypes) + ">";
            }

            string parameterList = "";

            List<string> paraStrs = new List<string>();
            // Parameters are written as "alias name" joined by commas without spaces, using
            // GetTypeNameAlias for the type.
            foreach (ParameterInfo p in info.GetParameters())
            {
                var reslut = GetTypeNameAlias(p.ParameterType);
                if (reslut.Contains("."))
                {
                    reslut = GetTypeNameAlias(p.ParameterType);
                }

                paraStrs.Add(reslut + " " + p.Name);
            }

            parameterList = string.Join(",", paraStrs);

            string returnType = "";
            // Only MethodInfo has a return type; constructors arrive as ConstructorInfo and get
            // none, and a void method shows "void" through the provider alias.
            if (info is MethodInfo methodInfo)
            {
                returnType = GetTypeNameAlias(methodInfo.ReturnType) + " ";
                if (string.IsNullOrEmpty(returnType))
                    returnType = "void ";
            }

            string methodName = "";
            // Constructors are named after their declaring type's short name instead of ".ctor".
            if (info.MemberType == MemberTypes.Constructor)
                methodName = GetFriendlyName(info.DeclaringType);
            else
                methodName = info.Name;

            str = string.Format("{0}{1}{2}({3});\r\n ", returnType, methodName, info.IsGenericMethod ? str : "", parameterList);
            // Modifiers are prepended one by one, so the later checks end up first: "public static
            // virtual ...". Overrides and interface methods also report IsVirtual, and protected
            // or internal members get no access word.
            if (info.IsVirtual)
                str = "virtual " + str;

            if (info.IsStatic)
                str = "static " + str;

            if (info.IsPublic)
                str = "public " + str;

            if (info.IsPrivate)
                str = "private " + str;

            // The leading line break ends the heading line that GetMethodMarkDown writes just
            // before the signature.
            str = Environment.NewLine + str;
            return str;
        }

        /// <summary>
        /// 获取dll所在文件夹
        /// </summary>
        /// <param name="assembly">要获取的dll</param>
        /// <returns></returns>
        public static string GetDirectoryPath(Assembly assembly)
        {
            // Turns the assembly's CodeBase URI into a local path; Uri.UnescapeDataString restores
            // escaped characters such as %20 before the directory part is taken.
            string codeBase = assembly.CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            return System.IO.Path.GetDirectoryName(path);
        }

        /// <summary>
        /// 获取class的Comment注释
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="classType"></param>
        /// <returns></returns>      
        public static List<CodeAnalysis_Parser.MemberXmlInfo> GetTypeXmlInfo(XDocument xdoc, Type classType)
        {
            // Collects one MemberXmlInfo per item of classType: type-level elements, an "NT" entry
            // for an enum, public constructors, and public members including nested enums. Items
            // found in the XML get the parsed data plus their reflection objects; items with no
            // element still get a bare entry holding the reflection data, so undocumented API also
            // appears. The result is ordered by kind at the end.
            List<CodeAnalysis_Parser.MemberXmlInfo> list = new List<CodeAnalysis_Parser.MemberXmlInfo>();

            /// <Type
            List<XElement> selems = new List<XElement>();
            string xmlTypeName = "";

            /// mark : 重要修改点，当出现枚举时就不正常了，后面会报错，之后底层类型无法添加.
            if (classType.FullName != "" && classType.FullName.Contains("+"))
                xmlTypeName = classType.FullName.Replace("+", ".");
            else
                xmlTypeName = classType.FullName;

            // The XML doc ID of a nested type uses '.' where reflection uses '+', so Outer+Inner
            // in namespace N is searched as "T:N.Outer.Inner".
            CodeAnalysis_Parser.SearchWholeElements(xdoc.Root, selems, "T:" + xmlTypeName);
            if (selems.Count > 0)
            {
                // The try wraps the whole loop, so a parsing exception silently ends it and keeps
                // only the entries added before it.
                try
                {
                    foreach (XElement selemsTmp in selems)
                    {
                        CodeAnalysis_Parser.MemberXmlInfo mxiTmp = CodeAnalysis_Parser.GetWholeInfoFromXmlMember(selemsTmp.ToString());

                        if (mxiTmp != null)
                            list.Add(mxiTmp);
                    }
                }
                catch
                {
                }
            }

            // An enum class gets an "NT" entry holding either its documented value table or, when
            // its fields have no XML elements, a plain C# declaration written line by line from
            // the field constants, such as "   Fast = 1," between braces.
            if (classType.IsEnum)
            {
                System.Reflection.TypeInfo t = classType as System.Reflection.TypeInfo;
                if (t.IsEnum)
                {
                    var enumStrList = GetEnumStringFromType(xdoc, t);

                    /// 单独处理枚举
                    CodeAnalysis_Parser.MemberXmlInfo enumInfo = new CodeAnalysis_Parser.MemberXmlInfo();
                    if (enumStrList.Count == 0)
                    {
                        enumStrList.Add("public enum " + t.Name + "\r\n{\r\n");
                        foreach (FieldInfo fi in t.DeclaredFields)
                        {
                            // An enum's declared fields include the instance field holding its
                            // value, whose type is the underlying type. The static test drops it
                            // and keeps the static members, whose type is the enum itself.
                            if (!fi.FieldType.Name.Contains("Int32") && fi.IsStatic)
                            {
                                // The raw constant is boxed as the enum's underlying type.
                                var rawValue = fi.GetRawConstantValue();
                                enumStrList.Add("   " + fi.Name + " = " + rawValue + ",\r\n");
                            }
                        }

                        enumStrList.Add("}\r\n" + Environment.NewLine);
                    }

                    // "NT" marks enum text entries; the final ordering places them after "T"
                    // entries and before fields.
                    enumInfo.Type = "NT";
                    enumInfo.EnumStrList = enumStrList;
                    list.Add(enumInfo);
                }
            }

            /// 构造类型
            foreach (ConstructorInfo ci in classType.GetConstructors())
            {
                // Constructor entries use the method kind "M", as XML doc IDs do, and ".ctor"
                // becomes "#ctor" in the search below.
                string str = "";
                if (ci.MemberType == MemberTypes.Constructor)
                    str = "M";

                // selems is shared by all searches, so it is cleared first to keep earlier hits
                // out of this lookup.
                selems.Clear();
                string tmpStr = "";
                // FullName is null for types built from open generic parameters, so the bare Name
                // is used then.
                if (ci.DeclaringType.FullName != null)
                    tmpStr = ci.DeclaringType.FullName.Replace("+", ".");
                else
                    tmpStr = ci.DeclaringType.Name;

                // Example: a constructor of N.Agv is looked up as "M:N.Agv.#ctor", and overloads
                // are told apart by their parameter lists below.
                CodeAnalysis_Parser.SearchWholeElements(xdoc.Root, selems, $"{str}:{tmpStr + "." + ci.Name.Replace(".", "#")}");
                if (selems.Count > 0)
                {
                    foreach (XElement selemsTmp in selems)
                    {
                        try
                        {
                            CodeAnalysis_Parser.MemberXmlInfo mxiTmp = CodeAnalysis_Parser.GetWholeInfoFromXmlMember(selemsTmp.ToString());
                            if (mxiTmp != null)
                            {
                                if (str == "M")
                                {
                                    // The text after '(' with the closing ')' trimmed must equal
                                    // the doc ID names of this constructor's parameters: (int,
                                    // string) needs "System.Int32,System.String", and a
                                    // parameterless one needs an ID with no parentheses; other
                                    // overloads are skipped.
                                    string[] strArrayTmp = selemsTmp.FirstAttribute.Value.Split('(');
                                    if ((strArrayTmp.Length > 1 ? strArrayTmp[1].TrimEnd(')') : "") != string.Join(",", ci.GetParameters().Select(p => GetDocIdTypeName(p.ParameterType)))) continue;
                                    ConstructorInfo fieldInfo = ci;
                                    mxiTmp.ConstructorInfo = fieldInfo;
                                    mxiTmp.MI = fieldInfo;
                                }

                                // An entry counts as a duplicate when an "M" entry with the same
                                // ChildName, MethodInfo and MI is already listed; only then is the
                                // new one dropped.
                                var have = list.Where(x => x.ChildName == mxiTmp.ChildName && x.Type == "M" &&
                                                           x.MethodInfo == mxiTmp.MethodInfo && x.MI == mxiTmp.MI)
                                    .FirstOrDefault();

                                if (have == null)
                                    list.Add(mxiTmp);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    // With no XML element at all the constructor is still listed as a bare entry;
                    // when elements exist but none matches its parameters, it gets no entry.
                    CodeAnalysis_Parser.MemberXmlInfo mxiTmp = new CodeAnalysis_Parser.MemberXmlInfo();
                    mxiTmp.Type = str;
                    mxiTmp.Name = ci.Name;
                    if (str == "M")
                    {
                        var fieldInfo = ci;
                        mxiTmp.ConstructorInfo = fieldInfo;
                        mxiTmp.MI = fieldInfo;
                    }

                    var have = list.Where(x => x.ChildName == mxiTmp.ChildName && x.Type == "M" &&
                                               x.MethodInfo == mxiTmp.MethodInfo && x.MI == mxiTmp.MI)
                        .FirstOrDefault();

                    if (have == null)
                        list.Add(mxiTmp);
                }
            }

            /// Member
            /// https://learn.microsoft.com/zh-cn/dotnet/api/system.reflection.membertypes?view=net-6.0#fields
            foreach (MemberInfo mi in classType.GetMembers())
            {
                // Kind letters follow XML doc ID prefixes; members of other kinds returned by
                // GetMembers, such as constructors and non-enum nested types, keep an empty
                // letter.
                string str = "";
                if (mi.MemberType == MemberTypes.Property)
                    str = "P";
                else if (mi.MemberType == MemberTypes.Method)
                    str = "M";

                if (mi.MemberType == MemberTypes.TypeInfo)
                    str = "T";

                if (mi.MemberType == MemberTypes.Field)
                    str = "F";

                if (mi.MemberType == MemberTypes.Event)
                    str = "E";

                /// 过滤特殊函数
                if (mi.MemberType == MemberTypes.Method)
                {
                    // Special-name methods, such as property get_/set_ accessors, event
                    // add_/remove_ methods and operators, are skipped, since their property or
                    // event is listed on its own.
                    MethodInfo t = mi as MethodInfo;
                    if (t.IsSpecialName)
                    {
                        continue;
                    }
                }

                /// 枚举类型考虑内部枚举类型的情况
                if (mi.MemberType == MemberTypes.NestedType)
                {
                    // A nested enum becomes an "NT" entry the same way as an enum class above, and
                    // continue skips the normal lookup for it.
                    System.Reflection.TypeInfo t = mi as System.Reflection.TypeInfo;
                    if (t.IsEnum)
                    {
                        var enumStrList = GetEnumStringFromType(xdoc, t);

                        /// 单独处理枚举
                        CodeAnalysis_Parser.MemberXmlInfo enumInfo = new CodeAnalysis_Parser.MemberXmlInfo();
                        if (enumStrList.Count == 0)
                        {
                            enumStrList.Add("public enum " + t.Name + "\r\n{\r\n");

                            foreach (FieldInfo fi in t.DeclaredFields)
                            {
                                if (!fi.FieldType.Name.Contains("Int32") && fi.IsStatic)
                                {
                                    var rawValue = fi.GetRawConstantValue();
                                    enumStrList.Add("   " + fi.Name + " = " + rawValue + ",\r\n");
                                }
                            }

                            enumStrList.Add("}\r\n" + Environment.NewLine);
                        }

                        enumInfo.Type = "NT";
                        enumInfo.EnumStrList = enumStrList;
                        list.Add(enumInfo);
                        continue;
                    }
                }

                // selems is cleared and the declaring type's name, with '+' turned into '.', forms
                // the ID, e.g. "P:N.Agv.Name"; DeclaringType is used, so an inherited member is
                // searched under its base class's ID.
                selems.Clear();
                string tmpStr = "";
                if (mi.DeclaringType.FullName != null)
                    tmpStr = mi.DeclaringType.FullName.Replace("+", ".");
                else
                    tmpStr = mi.DeclaringType.Name;

                /// https://learn.microsoft.com/zh-cn/dotnet/api/system.reflection.membertypes?view=net-6.0#fields
                /// type.GetMembers() 包含属性 ，这里并不是属性，当作成员处理
                CodeAnalysis_Parser.SearchWholeElements(xdoc.Root, selems, $"{str}:{tmpStr + "." + mi.Name}");
                if (selems.Count > 0)
                {
                    foreach (XElement selemsTmp in selems)
                    {
                        try
                        {
                            CodeAnalysis_Parser.MemberXmlInfo mxiTmp = CodeAnalysis_Parser.GetWholeInfoFromXmlMember(selemsTmp.ToString());
                            if (mxiTmp != null)
                            {
                                /// Attribute
                                if (str == "P")
                                {
                                    // Property具体类型
                                    if (mi.Name != mxiTmp.SingleName)
                                    {
                                        // The found element must be this exact property: its
                                        // SingleName has to equal the member name, otherwise the
                                        // element is skipped.
                                        continue;
                                    }

                                    var fieldInfo = mi as PropertyInfo;
                                    mxiTmp.PropertyType = fieldInfo.PropertyType;

                                    mxiTmp.PropertyInfo = fieldInfo;
                                    mxiTmp.PropertyName = mi.Name;
                                    // CanRead and CanWrite map to ReadWrite, Read, Write or None,
                                    // checked in that order.
                                    mxiTmp.Accessibility =
                                        fieldInfo.CanRead && fieldInfo.CanWrite
                                            ? CodeAnalysis_Parser.MemberXmlInfo.PropertyAccessibilityEnum.ReadWrite
                                            : fieldInfo.CanRead
                                                ? CodeAnalysis_Parser.MemberXmlInfo.PropertyAccessibilityEnum.Read
                                                : fieldInfo.CanWrite
                                                    ? CodeAnalysis_Parser.MemberXmlInfo.PropertyAccessibilityEnum.Write
                                                    : CodeAnalysis_Parser.MemberXmlInfo.PropertyAccessibilityEnum.None;
                                }
                                else if (str == "M")
                                {
                                    // Method elements must match both name and parameters. For
                                    // Foo<T>(T x) declared in N.C, the ID "M:N.C.Foo``1(``0)"
                                    // gives the name "Foo" after cutting at the last dot and the
                                    // backtick, and "``0" equals GetDocIdTypeName(T); overloads
                                    // with other parameter lists are skipped.
                                    string[] strArrayTmp = selemsTmp.FirstAttribute.Value.Split('(');
                                    MethodInfo fieldInfo = mi as MethodInfo;
                                    if (strArrayTmp[0].Substring(strArrayTmp[0].LastIndexOf(".") + 1).Split('`')[0] != mi.Name || (strArrayTmp.Length > 1 ? strArrayTmp[1].TrimEnd(')') : "") != string.Join(",", fieldInfo.GetParameters().Select(p => GetDocIdTypeName(p.ParameterType)))) continue;
                                    mxiTmp.MethodInfo = fieldInfo;
                                    mxiTmp.MI = fieldInfo;
                                    mxiTmp.ReturnType = fieldInfo.ReturnType;
                                }
                                else if (str == "E")
                                {
                                    // For events, the handler delegate's Invoke method supplies
                                    // the parameter list recorded in EventParaInfoList.
                                    EventInfo fieldInfo = mi as EventInfo;
                                    mxiTmp.EventHandlerType = fieldInfo.EventHandlerType;

                                    /// 添加事件的参数类型及参数
                                    if (mxiTmp.EventHandlerType != null)
                                    {
                                        mxiTmp.EventParaInfoList = new List<CodeAnalysis_Parser.MemberXmlInfo.EventParaInfo>();
                                        foreach (MethodInfo item in mxiTmp.EventHandlerType.GetMethods())
                                        {
                                            if (item.Name != "Invoke")
                                                continue;

                                            foreach (ParameterInfo pi in item.GetParameters())
                                            {
                                                // Each parameter gets the first "T:" element of its
                                                // type as ParaComment, which GetEventMarkDown reads
                                                // as the description.
                                                List<XElement> selemsPara = new List<XElement>();
                                                // ParaMemberInfo is filled by calling GetTypeXmlInfo
                                                // for the parameter's type; when that type is
                                                // classType itself, the list being built is reused,
                                                // which keeps the recursion from re-entering the
                                                // same type.
                                                List<CodeAnalysis_Parser.MemberXmlInfo> paraXmlInfo = null;

                                                /// Param
                                                /// 查找参数类型的注释
                                                CodeAnalysis_Parser.SearchWholeElements(xdoc.Root, selemsPara,
                                                    "T:" + pi.ParameterType.FullName);

                                                /// mark 注意， EventPara里面可能包含直接的Type值，需要分情况处理下。
                                                paraXmlInfo = pi.ParameterType == classType ? list : GetTypeXmlInfo(xdoc, pi.ParameterType);
                                                /// 获取事件的所有参数
                                                mxiTmp.EventParaInfoList.Add(new CodeAnalysis_Parser.MemberXmlInfo.EventParaInfo()
                                                {
                                                    ParaType = pi.ParameterType,
                                                    ParaName = pi.Name,
                                                    ParaComment = selemsPara.Count > 0 ? selemsPara[0] : null,
                                                    ParaMemberInfo = paraXmlInfo
                                                });
                                            }
                                        }
                                    }

                                    ///为了构造事件的注释，这里需要添加事件相关信息
                                    mxiTmp.EventInfo = fieldInfo;
                                }

                                // Same duplicate check as for constructors; only entries already
                                // listed with kind "M" are compared.
                                var have = list.Where(x => x.ChildName == mxiTmp.ChildName && x.Type == "M" &&
                                                           x.MethodInfo == mxiTmp.MethodInfo && x.MI == mxiTmp.MI)
                                    .FirstOrDefault();

                                if (have == null)
                                    list.Add(mxiTmp);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    // No XML element: a bare entry with kind letter, name and reflection data is
                    // added so the member still appears; the property, method and event branches
                    // mirror the documented path above but without any name or parameter checks.
                    CodeAnalysis_Parser.MemberXmlInfo mxiTmp = new CodeAnalysis_Parser.MemberXmlInfo();
                    mxiTmp.Type = str;
                    mxiTmp.Name = mi.Name;
                    if (str == "P")
                    {
                        var fieldInfo = mi as PropertyInfo;
                        mxiTmp.PropertyType = fieldInfo.PropertyType;

                        mxiTmp.PropertyInfo = fieldInfo;
                        mxiTmp.PropertyName = mi.Name;
                        mxiTmp.Accessibility =
                            fieldInfo.CanRead && fieldInfo.CanWrite
                                ? CodeAnalysis_Parser.MemberXmlInfo.PropertyAccessibilityEnum.ReadWrite
                                : fieldInfo.CanRead
                                    ? CodeAnalysis_Parser.MemberXmlInfo.PropertyAccessibilityEnum.Read
                                    : fieldInfo.CanWrite
                                        ? CodeAnalysis_Parser.MemberXmlInfo.PropertyAccessibilityEnum.Write
                                        : CodeAnalysis_Parser.MemberXmlInfo.PropertyAccessibilityEnum.None;
                    }
                    else if (str == "M")
                    {
                        MethodInfo fieldInfo = mi as MethodInfo;
                        mxiTmp.MethodInfo = fieldInfo;
                        mxiTmp.MI = fieldInfo;
                        mxiTmp.ReturnType = fieldInfo.ReturnType;
                    }
                    else if (str == "E")
                    {
                        EventInfo fieldInfo = mi as EventInfo;
                        mxiTmp.EventHandlerType = fieldInfo.EventHandlerType;

                        /// 添加事件的参数类型及参数
                        if (mxiTmp.EventHandlerType != null)
                        {
                            mxiTmp.EventParaInfoList = new List<CodeAnalysis_Parser.MemberXmlInfo.EventParaInfo>();
                            /// 只处理Invoke方法
                            foreach (MethodInfo item in mxiTmp.EventHandlerType.GetMethods())
                            {
                                /// 过滤其它方法
                                if (item.Name != "Invoke")
                                    continue;

                                foreach (ParameterInfo pi in item.GetParameters())
                                {
                                    List<XElement> selemsPara = new List<XElement>();
                                    List<CodeAnalysis_Parser.MemberXmlInfo> paraXmlInfo = null;
                                    /// Param
                                    /// 查找参数类型的注释
                                    CodeAnalysis_Parser.SearchWholeElements(xdoc.Root, selemsPara,
                                        "T:" + pi.ParameterType.FullName);

                                    /// mark 注意， EventPara里面可能包含直接的Type值，需要分情况处理下。
                                    paraXmlInfo = pi.ParameterType == classType ? list : GetTypeXmlInfo(xdoc, pi.ParameterType);
                                    /// 获取事件的所有参数
                                    mxiTmp.EventParaInfoList.Add(new CodeAnalysis_Parser.MemberXmlInfo.EventParaInfo()
                                    {
                                        ParaType = pi.ParameterType,
                                        ParaName = pi.Name,
                                        ParaComment = selemsPara.Count > 0 ? selemsPara[0] : null,
                                        ParaMemberInfo = paraXmlInfo
                                    });
                                }
                            }
                        }

                        ///为了构造事件的注释，这里需要添加事件相关信息
                        mxiTmp.EventInfo = fieldInfo;
                    }

                    var have = list.Where(x => x.ChildName == mxiTmp.ChildName && x.Type == "M" &&
                                               x.MethodInfo == mxiTmp.MethodInfo && x.MI == mxiTmp.MI)
                        .FirstOrDefault();

                    if (have == null)
                        list.Add(mxiTmp);
                }
            }

            /// Order 提示， 重新排列顺序，以确定显示顺序
            var lst = list.OrderBy(x => x.Type == "E").ThenBy(x => x.Type == "M").ThenBy(x => x.Type == "P")
                .ThenBy(x => x.Type == "F").ThenBy(x => x.Type == "NT")
                .ThenBy(x => x.Type == "T").ToList();

            // OrderBy on booleans puts false first, and the stable chain compares E, M, P, F, NT
            // and T in turn, so the final order is entries of any other kind, then T, NT, F, P, M
            // and finally E, each group keeping its collection order.
            return lst;
        }

        /// <summary>
        /// Writes a parameter type the way XML doc IDs do.
        /// </summary>
        internal static string GetDocIdTypeName(Type t)
        {
            // Writes a type as XML doc IDs do: ref int gives "System.Int32@", int[] gives
            // "System.Int32[]", and Dictionary<string,int> gives
            // "System.Collections.Generic.Dictionary{System.String,System.Int32}".
            if (t.IsByRef) return GetDocIdTypeName(t.GetElementType()) + "@";
            if (t.IsPointer) return GetDocIdTypeName(t.GetElementType()) + "*";
            if (t.IsArray) return GetDocIdTypeName(t.GetElementType()) + "[]";
            // Generic parameters become positions: a method's first type parameter is "``0", a
            // class's is "`0".
            if (t.IsGenericParameter) return (t.DeclaringMethod != null ? "``" : "`") + t.GenericParameterPosition;
            string name = t.Name.Contains("`") ? t.Name.Substring(0, t.Name.IndexOf("`")) : t.Name;
            // Nested types are joined to their declaring type with '.', so Outer+Inner in
            // namespace N becomes "N.Outer.Inner".
            if (t.IsNested) name = GetDocIdTypeName(t.DeclaringType) + "." + name;
            else if (!string.IsNullOrEmpty(t.Namespace)) name = t.Namespace + "." + name;
            if (t.IsGenericType) name += "{" + string.Join(",", t.GetGenericArguments().Select(a => GetDocIdTypeName(a))) + "}";
            return name;
        }

        public static List<CodeAnalysis_Parser.MemberXmlInfo> GetTypeXmlInfo<T>(XDocument xdoc)
        {
            // Generic shortcut that passes typeof(T) to the main overload.
            return GetTypeXmlInfo(xdoc, typeof(T));
        }
    }
}
