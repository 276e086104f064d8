/*
 * Builds documentation text for a .NET type by pairing reflection data with entries from an XML
 * documentation XDocument. GetTypeXmlInfo walks the type, its public constructors, its members and
 * its enums. It finds each one's doc-ID entry through SearchWholeElements and
 * GetWholeInfoFromXmlMember from the statically imported parser class, and returns a sorted list
 * of MemberXmlInfo records. The markdown builders turn that list into "# " prefixed headings and
 * table rows, C#-like declarations, and example blocks re-indented by CSharpCode. Type names in
 * that text come from the alias, friendly-name and generic-name helpers, and GetTypeName adds a
 * Chinese label for common types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Reflection;
using System.IO;
using static Debugger.Modules.ScriptEditor.CodeAnalysis_Parser;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Runtime.CompilerServices;
using System.Windows;
using Debugger.MainWindow_Module;

namespace Debugger.Modules.APIDocuments
{
    /// <summary>
    /// Holds only static methods and one nested enum, with no fields. Nothing is cached, so the
    /// same XDocument can be passed to any of these calls in any order.
    /// </summary>
    public class RealTimeAPI
    {
        /// <summary>
        /// 获取类型的英文名称
        /// </summary>
        /// <param name="type">系统类型</param>
        /// <returns>类型名称</returns>
        public static string GetTypeName(Type type)
        {
            // GetTypeNameTmp returns a single space for any type it has no label for. Checking for
            // it here keeps such types from showing an empty "( )". For example, int gives "(整字)"
            // and a custom class gives " ".
            var tname = GetTypeNameTmp(type);
            if (tname == " " ) return " ";
            return "(" + tname + ")";
        }
        /// <summary>
        /// 简单的简码转换
        /// </summary>
        /// <param name="str">代码字符串</param>
        /// <returns></returns>
        public static string SimpleCode(string str)
        {
            // Only null is changed, to an empty string; any other input comes back as it is.
            if (str == null) return "";
            return str;
        }

        /// <summary>
        /// C#简码转换
        /// </summary>
        /// <param name="str">代码字符串</param>
        /// <returns></returns>
        public static string CSharpCode(string str)
        {
            if (str == "") return "";
            // Splitting on '\r' and '\n' separately with RemoveEmptyEntries stops a "\r\n" pair
            // from producing an empty entry. It also drops blank lines inside the example.
            var lines = str.Split(new[] { '\r','\n' }, StringSplitOptions.RemoveEmptyEntries);

            // This is reached only when the text consists solely of '\r' and '\n' characters,
            // which are returned wrapped in line breaks.
            if (lines.Length == 0) return "\r\n" + str + "\r\n" ;
            // Only spaces are stripped here, so a tab-indented first line counts as having no
            // indentation.
            string firstWord = new string(lines[0].SkipWhile(x => x == ' ').ToArray()); //获取第一行去掉前导空格后的文本

            // The indentation of the first line becomes the width to remove from every line. For "
            // int a;", firstWord is "int a;" and flength is 4. A first line made only of spaces
            // gives an empty firstWord, and IndexOf("") returns 0.
            int flength = lines[0].IndexOf(firstWord); //获取前面空格数量

            List<string> listsp = new List<string>(); //添加前后的空格数量不一样的行
            // A line is kept only if it is longer than flength and its first flength characters
            // are all spaces; that prefix is then cut off. With flength 4, "        x++;" becomes
            // "    x++;". A line such as "  }", which is shorter than or less indented than the
            // first line, is left out.
            foreach (string line in lines)
            {
                if (line.Length > flength)
                {
                    string strtmp = line.Substring(0, flength);
                    char[] ctmp = strtmp.Where(x => x != ' ').ToArray();
                    if (ctmp.Length == 0)
                    {
                        listsp.Add(line.Substring(flength));
                    } 
                }
            }

            // The kept lines are rejoined with the platform newline plus a trailing newline. The
            // return adds a leading "\r\n" so the block starts on its own line.
            str = string.Join(Environment.NewLine, listsp)  + Environment.NewLine; //合并

            return "\r\n" + str;
        }


        /// <summary>
        /// Matching is by exact Type equality, so types not listed here, such as uint, char or
        /// decimal, fall through to the single-space result that GetTypeName checks for. Any enum
        /// type gets its own Name followed by "枚举".
        /// </summary>
        public static string GetTypeNameTmp(Type type)
        {
            if (type == typeof(void))
                return ("空" );
            else if (type.IsEnum)
                return (type.Name + "枚举" );
            else if (type == typeof(string))
                return ("字符串" );
            else if (type == typeof(Point))
                return ("坐标" );
            else if (type == typeof(Rect))
                return ("矩形" );
            else if (type == typeof(bool))
                return ("布尔值" );
            else if (type == typeof(int))
                return ("整字" );
            else if (type == typeof(Int16))
                return ("半字" );
            else if (type == typeof(byte))
                return ("字节" );
            else if (type == typeof(byte[]))
                return ("字节数组" );
            else if (type == typeof(long))
                return ("长字" );
            else if (type == typeof(float))
                return ("单精度浮点" );
            else if (type == typeof(double))
                return ("双精度浮点" );
            else if (type == typeof(object))
                return ("一般对象" );
            else return (" " );
        }


        /// <summary>
        /// 获取类型的markdown描述
        /// </summary>
        /// <param name="list">成员信息</param>
        /// <returns>描述</returns>
        public static string GetTypeMarkDown(List<MemberXmlInfo> list)
        {
            // Each entry produces two lines: "# " plus ChildName, then "# > " plus Summary.
            if (list.Count == 0) return "";
            string strTmp = "";
            foreach (var mi in list)
            {
                strTmp += "# " + mi.ChildName + Environment.NewLine;
                strTmp += "# > " + mi.Summary + Environment.NewLine;
            }
            return strTmp;
        }


        /// <summary>
        /// 通过编码获取枚举变量的Int值
        /// </summary>
        /// <param name="enumType">枚举类型</param>
        /// <param name="enumStr">枚举变量</param>
        /// <returns></returns>
        public static int GetEnumIntValueFromType(Type enumType, string enumStr)
        {
            // Each enum value is turned back into its name with ToString and compared with the
            // given name. The match is parsed back and converted with Convert.ToInt32, which
            // throws OverflowException for values outside the int range, such as large uint or
            // long members. A name that matches no value returns -1.
            foreach (var name in Enum.GetValues(enumType))
            {
                if (name.ToString() == enumStr)
                {
                    var enumValue = Enum.Parse(enumType, name.ToString()) as Enum;
                    int f = Convert.ToInt32(enumValue);
                    return f;
                }
            }
            return -1; //不存在此枚举
        }



        /// <summary>
        /// 获取属性类型的markdown文本
        /// </summary>
        /// <param name="xdoc">xml文档</param>
        /// <param name="list">属性成员列表</param>
        /// <param name="enumStrList">输出参数 该属性涉及到的所有类型字符串</param>
        /// <returns>markdown文本</returns>
        public static string GetPropertiesMarkDown(XDocument xdoc, List<MemberXmlInfo> list,out List<string> enumStrList)
        {
            // The out list is always created before the loop, so callers get an empty list rather
            // than null when no property uses an enum.
            enumStrList = new List<string>();

            string strTmp = "";
            strTmp = strTmp??"";
            bool hasEnum = false;


            foreach (var mi in list)
            {
                // Entries without a PropertyType are skipped, which lets callers pass the full
                // mixed list from GetTypeXmlInfo.
                if (mi.PropertyType == null ) continue;

                hasEnum = false;
                string summary = "";

                if (mi.PropertyType.IsEnum)
                {
                    // enumStrList is not reset per property. Tables accumulate over the whole
                    // list, and an enum used by two properties is appended twice.
                    enumStrList.AddRange(GetEnumStringFromType(xdoc,mi.PropertyType));
                    if (enumStrList.Count >0) hasEnum = true;
                }
               

                string strPublic = "";
                // The "public " prefix depends on Type.IsPublic of the property's type, which is
                // true only for public top-level types, not for nested ones.
                if (mi.PropertyInfo.PropertyType.IsPublic ) strPublic = "public ";
                try
                {
                    // GetAccessors(true) includes non-public accessors. If the array were empty,
                    // the index would throw, and the catch below would simply leave out "static ".
                    bool rstatic = mi.PropertyInfo.GetAccessors(true)[0].IsStatic;
                    if (rstatic) strPublic += "static " ;
                }
                catch
                {
                }
                
                // The set text comes before the get text. A read-write property renders as "{ set;
                // get; }" and a read-only one as "{ get; }".
                string strPropSet = "";
                if (mi.PropertyInfo.CanWrite) strPropSet = " set;";
                string strPropGet = "";
                if (mi.PropertyInfo.CanRead) strPropGet = "get; ";

                // Each property begins on a new line with its summary heading. A placeholder is
                // used when the doc entry has no summary.
                strTmp += Environment.NewLine + "# " + (string.IsNullOrEmpty(mi.Summary) ? "[ 没有查询到注释 ]" : mi.Summary) + Environment.NewLine;

                string strtypename = GetTypeNameAlias(mi.PropertyType);
                

                // Example: a public static int named Count that can be read and written gives
                // "public static int Count { set; get; }".
                strTmp += string.Format("{0}{1} {2}", strPublic, strtypename, mi.PropertyName);
                strTmp += " {";
                strTmp += string.Format("{0} {1}", strPropSet, strPropGet);
                strTmp += "}";
                  
             
            }

            // The declarations themselves are not newline-terminated, because each next heading
            // starts with a newline. These two newlines close the last one and separate the
            // section.
            strTmp += Environment.NewLine;
            strTmp += Environment.NewLine;
            return strTmp; 
        }


        public enum MethodStringTypeEnum
        {
            ReturnType,
            Func,
            ParaType,
            Para
        }



        /// <summary>
        /// 从枚举类型里获取枚举字符串数组
        /// </summary>
        /// <param name="xdoc">xml文档</param>
        /// <param name="type">类型</param>
        /// <returns>枚举字符串数组</returns>
        public static List<string> GetEnumStringFromType(XDocument xdoc, Type type)
        {
            // Non-enum types yield an empty list, so callers can pass any return or parameter type
            // without checking it first.
            if (!type.IsEnum) return new List<string>();

            List<string> enumStrList = new List<string>();

            string strtmp = "";
            string strref = "";
            //查找类型的摘要定义
            List<XElement> xele;

            // The enum's own summary is looked up by its "T:" doc ID. It is used only when exactly
            // one element matches.
            SearchWholeElements(xdoc.Root, out xele, string.Format("{0}:{1}", "T", type.FullName));
            

            if (xele.Count == 1)
            {
                var minfotmp = GetWholeInfoFromXmlMember(xele[0].ToString());
                strref = minfotmp.Summary;
            }


            //获取属性的所有注释信息
            List<XElement> propxe = new List<XElement>();
            // Every public field of the enum is looked up as an "F:" doc ID. Fields with no doc
            // entry add nothing to propxe.
            foreach (var pt in type.GetFields())
            {
                


                // Reflection writes nested types as Outer+Inner, while doc IDs use a dot. For
                // example, a nested type "A.B+Color" with member Red is searched as
                // "F:A.B.Color.Red".
                if (pt.DeclaringType.FullName.Contains("+"))
                {
                    string strTypeName = pt.DeclaringType.FullName.Replace("+", ".");

                    List<XElement> xeletmp2;

                    SearchWholeElements(xdoc.Root, out xeletmp2, string.Format("{0}:{1}.{2}", "F", strTypeName, pt.Name));
                    propxe.AddRange(xeletmp2);
                }
                else
                {

                    List<XElement> xeletmp2;

                    SearchWholeElements(xdoc.Root, out xeletmp2, string.Format("{0}:{1}.{2}", "F", pt.DeclaringType.FullName, pt.Name));
                    propxe.AddRange(xeletmp2);
                }

            }

            if (propxe.Count > 0)
            {
                // The table header appears only when at least one member has a doc entry.
                // Otherwise the returned list stays empty, and GetTypeXmlInfo falls back to a raw
                // listing.
                strtmp += Environment.NewLine + "# " + GetTypeNameAlias(type) + "枚举定义" + (strref == "" ? "" : " --- " + strref) + Environment.NewLine;
                strtmp += "# | 枚举名称 | int值 | 用途 |" + Environment.NewLine;

                // XElement does not override Equals, so Distinct removes only the same element
                // object found twice.
                List<XElement> elesTmp = propxe.Distinct().ToList();

                foreach (var e in elesTmp)
                {
                    var minfo = GetWholeInfoFromXmlMember(e.ToString());
                    // The int value is found by the entry's SingleName. A name that matches no
                    // enum value shows as "枚举值: -1".
                    int pvalue = GetEnumIntValueFromType(type, minfo.SingleName);
                    strtmp += string.Format("# |  {0}  |  {1}  |  {2}  |", minfo.ChildName, "枚举值: " + pvalue.ToString(), minfo.Summary) + Environment.NewLine;
                }

                // The whole table goes into a single string, so the returned list holds zero or
                // one item.
                enumStrList.Add(strtmp);
            }
            return enumStrList;
        }

        /// <summary>
        /// 获取方法类型的markdown文本
        /// </summary>
        /// <param name="xdoc">xml文档</param>
        /// <param name="list">方法成员列表</param>
        /// <returns>markdown文本</returns>
        public static string GetMethodMarkDown(XDocument xdoc, List<MemberXmlInfo> list)
        {
            string strTmp = "";

            // The counter numbers only entries that pass the method check below, so skipped
            // non-method entries leave no gaps.
            int mtop = 1;

            foreach (var m in list)
            {
                // Constructor entries carry MI but no MethodInfo. Regular methods carry both, and
                // properties, events and enum entries carry neither.
                if (m.MethodInfo == null && m.MI == null) continue; //不是方法跳过

                var pMethod = GetMethodString(m.MI);



                //拼接get属性字符串
                strTmp += "# " + mtop.ToString() + ". " + m.Summary;

                strTmp += pMethod + Environment.NewLine;

                List<string> enumStrList = new List<string>(); //所有涉及到的枚举类型

                //添加返回类型
                if (m.MethodInfo != null && m.ReturnType != typeof(void))
                {
                    strTmp += "# 返回类型:" + Environment.NewLine;
                    strTmp += "# | 类型 | 描述 |" + Environment.NewLine;
                    // The type column joins the C# alias with the Chinese label, for example
                    // "int(整字)" or "List<Int32>" followed by a single space for types with no
                    // label.
                    strTmp += string.Format("# |  {0}{1}  |  {2}  |", GetTypeNameAlias(m.MethodInfo.ReturnType) ?? "", GetTypeName(m.ReturnType), m.ReturnsComment.Length == 0 ? " " : m.ReturnsComment) + Environment.NewLine;

                    enumStrList.AddRange(GetEnumStringFromType(xdoc, m.ReturnType));
                }
                var paraArr = m.MI.GetParameters();

                if (paraArr != null && paraArr.Length != 0)
                {
                    //添加函数参数
                    var strPara = "";
                    var strParaType = "";
                    strTmp += Environment.NewLine + "# 函数参数:" + Environment.NewLine;
                    strTmp += "# | 参数 | 类型 | 描述 |" + Environment.NewLine;
                    foreach (var para in paraArr)
                    {
                        // Doc parameters are matched to reflected parameters by name. A parameter
                        // with no documented comment gets a single space in the description
                        // column.
                        var pMethodtmp = m.Param.Where(x => x.Name == para.Name).FirstOrDefault(); //找到对应的方法参数描述
                        

                        //添加入参类型
                        strTmp += string.Format("# |  {0}  |  {1}{2}  |  {3}  |", para.Name, GetTypeNameAlias(para.ParameterType) ?? "", GetTypeName(para.ParameterType), pMethodtmp == null || pMethodtmp.Comment == null || pMethodtmp.Comment == "" ? " " : pMethodtmp.Comment) + Environment.NewLine;

                        // Enum tables for every parameter type are collected, alongside any from
                        // the return type, and are printed after the parameter table.
                        enumStrList.AddRange(GetEnumStringFromType(xdoc, para.ParameterType));
                    }

                }
                
                
                //添加枚举类型
                if (enumStrList.Count > 0)
                {
                    // Identical table strings are merged, so a method whose return type and
                    // parameter share one enum shows its table once.
                    enumStrList = enumStrList.Distinct().ToList();
                    foreach (var enumStr in enumStrList)
                    {
                        strTmp += enumStr;
                    }
                    strTmp += Environment.NewLine;
                }


                // Example and Code text are re-indented by CSharpCode, which starts each block on
                // a new line and drops blank and under-indented lines.
                if (m.Example != null && m.Example != "")
                {
                    strTmp += "# 示例:" + Environment.NewLine;
                    strTmp += CSharpCode(m.Example);
                }

                if (m.Code != null && m.Code != "")
                {
                    strTmp += "# 代码示例:" + Environment.NewLine;
                    strTmp += CSharpCode(m.Code);
                }
                strTmp += Environment.NewLine;

                mtop++;
            }
            strTmp += Environment.NewLine;
            return strTmp;
        }

        /// <summary>
        /// 获取事件类型的markdown文本
        /// </summary>
        /// <param name="xdoc">xml文档</param>
        /// <param name="list">事件成员列表</param>
        /// <returns>markdown文本</returns>
        public static string GetEventMarkDown(XDocument xdoc, List<MemberXmlInfo> list)
        {
            // An empty list gives an empty string, without the three trailing newlines used below.
            if (list.Count == 0) return "";
            string strTmp = "";
            var Top = 1;
            foreach (var mInfo in list)
            {
                List<string> paralist = new List<string>();
                // The parameters come from the handler delegate's Invoke method, collected by
                // GetTypeXmlInfo. They are rendered as "alias name" pairs joined by commas.
                foreach (var eInfo in mInfo.EventParaInfoList)
                {
                    paralist.Add(GetTypeNameAlias(eInfo.ParaType) + " " + eInfo.ParaName);
                }
                string eventPara = string.Join(",", paralist);

                // The numbered heading is written only when a summary exists, but Top still
                // advances for every event.
                if (!string.IsNullOrEmpty(mInfo.Summary)) strTmp += "# " + Top.ToString() + ". " + mInfo.Summary ;
                // The event is written like a method declaration, for example "public event
                // EventHandler Changed(object sender,EventArgs e);". CSharpCode wraps it in line
                // breaks.
                strTmp += CSharpCode(string.Format("public event {0} {1}({2});", mInfo.EventHandlerType.Name, mInfo.EventInfo.Name, eventPara));
                Top++;

                int top = 0;
                strTmp += "# 事件函数参数:" + Environment.NewLine;
                strTmp += "# | 参数 | 类型 | 描述 |" + Environment.NewLine;
                foreach (var eInfo in mInfo.EventParaInfoList)
                {
                    // ParaComment is the "T:" doc element of the parameter's type, not a param
                    // comment. Its summary is parsed here for the description column.
                    strTmp += string.Format("# |  {0}  |  {1}{2}  |  {3}  |", eInfo.ParaName, GetTypeNameAlias(eInfo.ParaType), GetTypeName(eInfo.ParaType), eInfo.ParaComment == null ? " " : GetWholeInfoFromXmlMember(eInfo.ParaComment.ToString()).Summary) + Environment.NewLine;
                }
                if (mInfo.Example != null && mInfo.Example != "")
                {
                    strTmp += "# 例子:" + Environment.NewLine;
                    strTmp += CSharpCode(mInfo.Example) + Environment.NewLine;
                }
                if (mInfo.Code != null && mInfo.Code != "")
                {
                    strTmp += "# 代码示例:" + Environment.NewLine;
                    strTmp += CSharpCode(mInfo.Code);
                }
                strTmp += Environment.NewLine;

            }
            // Three newlines close the event section so the next section starts well apart from
            // it.
            strTmp += Environment.NewLine + Environment.NewLine + Environment.NewLine;
            return strTmp;
        }

        /// <summary>
        /// Removes the backtick arity from the name and recurses into the type arguments, using
        /// their plain Names. Dictionary&lt;string,List&lt;int&gt;&gt; becomes
        /// "Dictionary&lt;String,List&lt;Int32&gt;&gt;". An open definition has no
        /// GenericTypeArguments, so List&lt;&gt; becomes "List&lt;T&gt;" and Dictionary&lt;,&gt;
        /// also becomes "Dictionary&lt;T&gt;".
        /// </summary>
        public static string GetGenericType(Type t)
        {
            var name = t.Name;
            if (name.Contains("`"))
            {
                name = name.Substring(0, name.IndexOf("`"));
                List<string> names = new List<string>();
                foreach (var arg in t.GenericTypeArguments)
                {
                    names.Add(GetGenericType(arg));
                }
                var fargs = string.Join(",", names);
                if (string.IsNullOrEmpty(fargs)) fargs = "T";
                name += "<" + fargs + ">";
                return (name);
            }
            else 
                return (name);
        }



        /// <summary>
        /// 获取类型的简名
        /// </summary>
        /// <param name="t">类对象</param>
        /// <returns>Name</returns>
        public static string GetTypeNameAlias(Type t)
        {
            // CSharpCodeProvider.GetTypeOutput gives C# keywords for built-in types, such as "int"
            // and "string", and namespace-qualified names otherwise. The provider is disposed
            // right after use.
            var alias="";
            using (var compiler = new Microsoft.CSharp.CSharpCodeProvider())
            {
                var typeRef = new CodeTypeReference(t);
                alias = compiler.GetTypeOutput(typeRef);
            }
            // Qualified, nested or generic names are shortened. For example, System.Windows.Point
            // becomes "Point". GetGenericType is used only when GetFriendlyName returns empty,
            // which happens when FullName is null, as with generic parameters.
            if (alias.Contains(".") || alias.Contains("+") || t.IsGenericType)
            {
                var fn = GetFriendlyName(t);
                if (!string.IsNullOrEmpty(fn)) return fn;
                alias = GetGenericType(t); ;
            }
            return alias;
        }

        public static string GetTypeNameAlias(Microsoft.CodeAnalysis.ITypeSymbol t)
        {
            // This overload works on a Roslyn symbol instead of a reflection Type. Only a '.' or
            // '+' in the display string sends it to GetFriendlyName; being generic alone does not.
            var alias = t.ToDisplayString();
            if (alias.Contains(".") || alias.Contains("+"))
            {
                return GetFriendlyName(t); ;
            }
            return alias;
        }


        /// <summary>
        /// 获取类型的简名
        /// </summary>
        /// <param name="type">类型对象</param>
        /// <returns>Name</returns>
        public static string GetFriendlyName(Type type)
        {
            // Constructed generic types take the GetTypeString path, because their FullName embeds
            // assembly-qualified type arguments full of dots and brackets.
            var friendlyName = type.FullName;
            if (type.IsGenericType)
            {
                friendlyName = GetTypeString(type);
            }
            if (friendlyName == null) return ("");
            // Everything up to the last '.' and then the last '+' is removed. For example,
            // "A.B+Inner" becomes "B+Inner" and then "Inner". A null FullName returns an empty
            // string, which tells GetTypeNameAlias to fall back.
            if (friendlyName.Contains(".")) friendlyName = friendlyName.Substring(friendlyName.LastIndexOf(".") + 1);
            if (friendlyName.Contains("+")) friendlyName = friendlyName.Substring(friendlyName.LastIndexOf("+") +1);
            return friendlyName;
        }

        public static string GetFriendlyName(Microsoft.CodeAnalysis.ITypeSymbol type)
        {
            // Name is already the unqualified simple name. Generic named types are given their
            // argument list by GetTypeString.
            var friendlyName = type.Name;
            if (type is Microsoft.CodeAnalysis.INamedTypeSymbol nts)
            {
                if (nts.IsGenericType)
                {
                    friendlyName = GetTypeString(nts);
                }
            }
            if (friendlyName.Contains(".")) friendlyName = friendlyName.Substring(friendlyName.LastIndexOf(".") + 1);
            if (friendlyName.Contains("+")) friendlyName = friendlyName.Substring(friendlyName.LastIndexOf("+") + 1);
            return friendlyName;
        }

        private static string GetTypeString(Type type)
        {
            {
              
                // This is called only for generic types, whose assembly-qualified name contains a
                // backtick. For a name without one, index would be 0 and Substring would get a
                // negative length. A null AssemblyQualifiedName returns an empty string instead.
                var name = type.AssemblyQualifiedName;
                if (name == null) return ("");
                var builder = new StringBuilder();
                List<string> list = new List<string>();
                var index = name.IndexOf('`') + 1;
                // For List<int>, the name starts "System.Collections.Generic.List`1[[System.Int32,
                // ...". Taking the text before the backtick and trimming it after the last dot
                // leaves "List".
                var tmp = name.Substring(0, index - 1).Replace("[", string.Empty); //获取类型名称
                if (tmp.Contains(".")) tmp = tmp.Substring(tmp.LastIndexOf(".") + 1);
                if (tmp.Contains("+")) tmp = tmp.Substring(tmp.LastIndexOf("+") + 1);
                builder.Append(tmp);
                var tempArgs = type.GetGenericArguments();
                foreach (var arg in tempArgs)
                {
                    // Generic arguments recurse, and the others use Type.ToString trimmed after
                    // the last '.' or '+'. For example, "System.Int32" becomes "Int32", so
                    // List<int> renders as "List<Int32>".
                    var typeName = arg.IsGenericType ? GetTypeString(arg) : arg.ToString();
                    if (typeName.Contains(".")) typeName = typeName.Substring(typeName.LastIndexOf(".") + 1);
                    if (typeName.Contains("+")) typeName = typeName.Substring(typeName.LastIndexOf("+") + 1);
                    list.Add(typeName);
                }
                // Arguments are joined with commas and no spaces, as in
                // "Dictionary<String,Int32>".
                builder.Append($"<{string.Join(",", list)}>");
                return builder.ToString();
            }
        }

        private static string GetTypeString(Microsoft.CodeAnalysis.INamedTypeSymbol type)
        {
            {

                var name = type.Name;
                
                var builder = new StringBuilder();
                List<string> list = new List<string>();
                // Roslyn's Name has no backtick, so index is normally 0 and the whole name is
                // used. The backtick branch handles names that do contain one.
                var index = name.IndexOf('`') + 1;
                string tmp = "";
                if (index != 0)
                    tmp = name.Substring(0, index - 1).Replace("[", string.Empty); //获取类型名称
                else
                    tmp = name;
                   
               
                if (tmp.Contains(".")) tmp = tmp.Substring(tmp.LastIndexOf(".") + 1);
                if (tmp.Contains("+")) tmp = tmp.Substring(tmp.LastIndexOf("+") + 1);
                
                builder.Append(tmp);
                var tempArgs = type.TypeArguments;
                foreach (var arg in tempArgs)
                {
                    // Named type arguments recurse when they are generic. Other arguments, such as
                    // type parameters or arrays, fall back to ToString, and both paths are trimmed
                    // after the last '.' or '+'.
                    if (arg is Microsoft.CodeAnalysis.INamedTypeSymbol ntstmp)
                    {
                        var typeName = ntstmp.IsGenericType ? GetTypeString(ntstmp) : ntstmp.ToString();
                        if (typeName.Contains(".")) typeName = typeName.Substring(typeName.LastIndexOf(".") + 1);
                        if (typeName.Contains("+")) typeName = typeName.Substring(typeName.LastIndexOf("+") + 1);
                        list.Add(typeName);
                    }
                    else
                    {
                        var typeName = arg.ToString();
                        if (typeName.Contains(".")) typeName = typeName.Substring(typeName.LastIndexOf(".") + 1);
                        if (typeName.Contains("+")) typeName = typeName.Substring(typeName.LastIndexOf("+") + 1);
                        list.Add(typeName);
                    }
                }
                builder.Append($"<{string.Join(",", list)}>");
                return builder.ToString();
            }
        }

        /// <summary>
        /// 获取方法字符串
        /// </summary>
        /// <param name="info">MethodInfo/ConstructorInfo</param>
        /// <returns></returns>
        public static string GetMethodString(MethodBase info)
        {
            

            // Generic method arguments use their plain Name, so an open method shows "<T>" and a
            // closed one shows names such as "<Int32>".
            string genericArgs = "";
            if (info.IsGenericMethod)
            {
                List<string> names = new List<string>();
                foreach (var argType in info.GetGenericArguments())
                {
                    names.Add(argType.Name);
                }
                genericArgs = "<" + string.Join(",", names) + ">";
            }

            string pStr = "";
            List<string> slist = new List<string>();
            // Each parameter becomes "alias name", for example "int a". They are joined by commas
            // with no spaces.
            foreach (var para in info.GetParameters())
            {
                string strTypeTmp = GetTypeNameAlias(para.ParameterType);
                if (strTypeTmp.Contains("."))
                {
                    strTypeTmp = GetTypeNameAlias(para.ParameterType);
                }
                slist.Add(strTypeTmp + " " + para.Name);
            }
            pStr = string.Join(",", slist);


            string strRef = "";

            // Only MethodInfo gets a return-type prefix. Constructors arrive as ConstructorInfo,
            // so their signature starts with the name.
            if (info is MethodInfo mif)
            {
                strRef = GetTypeNameAlias(mif.ReturnType) + " ";
                if (string.IsNullOrEmpty(strRef)) strRef = "void ";
            }           

            string strMethodName = "";
            // Constructors report ".ctor" as their Name, so the declaring type's friendly name is
            // shown instead.
            if (info.MemberType == MemberTypes.Constructor) strMethodName = GetFriendlyName(info.DeclaringType);
            else strMethodName = info.Name;

            // For Add(int a,int b) returning int, this gives "int Add(int a,int b);\r\n ". Each
            // modifier below is put in front of the text so far, which ends in the order
            // public/private, static, virtual.
            string strMethodVars = string.Format("{0}{1}{2}({3});\r\n ", strRef, strMethodName, info.IsGenericMethod? genericArgs : "", pStr);

            // Overrides and interface implementations also report IsVirtual, so they are shown
            // with "virtual" too.
            if (info.IsVirtual) strMethodVars = "virtual " + strMethodVars;
            if (info.IsStatic) strMethodVars = "static " + strMethodVars;
            if (info.IsPublic) strMethodVars = "public " + strMethodVars;
            if (info.IsPrivate) strMethodVars = "private " + strMethodVars;



            // The leading newline puts the signature under the "# n. summary" heading that
            // GetMethodMarkDown writes just before it.
            strMethodVars = Environment.NewLine + strMethodVars;


            return strMethodVars;
        }

        public static string GetDirectoryPath(Assembly assembly)
        {
            // The CodeBase URI is turned into a local path. UnescapeDataString restores escaped
            // characters such as %20, and the file name is then removed to leave the directory.
            string codeBase = assembly.CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }


        /// <summary>
        /// Collection happens in stages: the type's own doc entries, its enum listing when it is an
        /// enum, constructors, then public members. The combined list is sorted at the end.
        /// </summary>
        public static List<MemberXmlInfo> GetTypeXmlInfo(XDocument xdoc, Type classType)
        {
            Assembly ass = classType.Assembly;


            List<MemberXmlInfo> listTmp = new List<MemberXmlInfo>();


            List<XElement> typexe = new List<XElement>();
            string typestring = "";
            // Nested types are written with '+' in FullName but with '.' in doc IDs, so the "T:"
            // key is rewritten before the search.
            if (classType.FullName != "" && classType.FullName.Contains("+")) typestring = classType.FullName.Replace("+", ".");
            else typestring = classType.FullName;
            // This overload appends matches to the list passed in, so the list must be cleared
            // before each reuse.
            SearchWholeElements(xdoc.Root, typexe, string.Format("{0}:{1}", "T", typestring));

            if (typexe.Count > 0)
            {
                // A parsing exception ends this loop quietly. Entries already added are kept.
                try
                {
                    foreach (var xe in typexe)
                    {
                        MemberXmlInfo mxi = GetWholeInfoFromXmlMember(xe.ToString());
                        if (mxi != null ) listTmp.Add(mxi);
                    }
                }
                catch
                {

                }
            }


            //枚举枚举值
            if (classType.IsEnum)
            {
                var prop = classType as TypeInfo;
                if (prop.IsEnum)
                {
                    // The documented table is tried first. When no member has a doc entry, a plain
                    // "public enum" block is built from the raw constants instead.
                    List<string> strEum = GetEnumStringFromType(xdoc, prop);

                    MemberXmlInfo eminfo = new MemberXmlInfo();
                    if (strEum.Count == 0)
                    {
                        strEum.Add("public enum " + prop.Name + "\r\n{\r\n");
                        foreach (var fi in prop.DeclaredFields)
                        {
                            // Only static fields are listed, which excludes the enum's instance
                            // value field. Each member is written like "   Red = 0,\r\n".
                            if (fi.FieldType.Name.Contains("Int32") || !fi.IsStatic)
                            {

                            }
                            else
                            {
                                // The raw constant is boxed as the enum's underlying type.
                                var fint = fi.GetRawConstantValue();
                                strEum.Add("   " + fi.Name + " = " + fint.ToString() + ",\r\n");
                            }

                        }

                        strEum.Add("}\r\n" + Environment.NewLine);

                    }
                    // "NT" marks an enum-listing entry. It carries its text in EnumStrList and is
                    // placed after fields by the final sort.
                    eminfo.Type = "NT";
                    eminfo.EnumStrList = strEum;

                    listTmp.Add(eminfo);

                }

            }

            // Type.GetConstructors() returns public instance constructors. Doc IDs write ".ctor"
            // as "#ctor", which is why the dots in the name are replaced.
            foreach (var ci in classType.GetConstructors())
            {
                string ttype = "";
                if (ci.MemberType == MemberTypes.Constructor) ttype = "M";

                // typexe is shared with the type lookup above and is cleared here because
                // SearchWholeElements appends to it.
                typexe.Clear();
                string classname = "";
                if (ci.DeclaringType.FullName != null) classname = ci.DeclaringType.FullName.Replace("+",".");
                else classname = ci.DeclaringType.Name;
                SearchWholeElements(xdoc.Root, typexe, string.Format("{0}:{1}.{2}", ttype, classname, ci.Name.Replace(".", "#")));


                if (typexe.Count >0)
                {
                    foreach (var xe in typexe)
                    {
                        try
                        {

                            var mxiTmp = GetWholeInfoFromXmlMember(xe.ToString());
                            if (mxiTmp != null)
                            {

                                if (ttype == "M")
                                {
                                    string strName = "";
                                    // The doc-ID attribute is split at '(' into the name part and
                                    // the parameter part, which is checked against this
                                    // constructor below.
                                    string[] strlisttmp = xe.FirstAttribute.Value.Split('(');
                                    if (strlisttmp.Length > 0 && strlisttmp[0].StartsWith("M:") && strlisttmp[0].Contains("."))
                                    {
                                        strName = strlisttmp[0].Substring(strlisttmp[0].LastIndexOf(".") + 1);
                                    }
                                    else if (strlisttmp.Length > 0 && strlisttmp[0].StartsWith("M:"))
                                    {
                                        strName = strlisttmp[0].Substring(2);
                                    }
                                    var minfo = ci;
                                    // This check ties each doc element to the exact overload. A
                                    // constructor (int, string) builds
                                    // "System.Int32,System.String", which must equal the attribute
                                    // text after '(' minus the closing ')'. A parameterless
                                    // constructor's ID has no '(' and matches the empty join.
                                    if ((strlisttmp.Length > 1 ? strlisttmp[1].TrimEnd(')') : "") != string.Join(",", minfo.GetParameters().Select(p => GetDocIdTypeName(p.ParameterType)))) continue;
                                    mxiTmp.ConstructorInfo = minfo;
                                    mxiTmp.MI = minfo;
                                    
                                }
                                // The duplicate check only matches entries of Type "M" with the
                                // same ChildName, MethodInfo and MI. For constructors, MethodInfo
                                // is null on both sides.
                                var sec = listTmp.Where(x => x.ChildName == mxiTmp.ChildName && x.Type == "M" && x.MethodInfo == mxiTmp.MethodInfo && x.MI == mxiTmp.MI).FirstOrDefault();
                                if (sec == null) listTmp.Add(mxiTmp);
                            }
                        }
                        catch
                        {
                        }

                    }
                }
                else
                {
                    // Constructors without documentation still get an entry holding their
                    // ConstructorInfo, so their signatures are still listed.
                    var mxiTmp = new MemberXmlInfo();
                    mxiTmp.Type = ttype;
                    mxiTmp.Name = ci.Name;
                    if (ttype == "M")
                    {
                        string strName = "";
                        var minfo = ci;
                        mxiTmp.ConstructorInfo = minfo;
                        mxiTmp.MI = minfo;
                       
                    }
                    var sec = listTmp.Where(x => x.ChildName == mxiTmp.ChildName && x.Type == "M" && x.MethodInfo == mxiTmp.MethodInfo && x.MI == mxiTmp.MI).FirstOrDefault();
                    if (sec == null) listTmp.Add(mxiTmp);
                }
            }


            // GetMembers() returns public members, including inherited ones. Each member's kind is
            // mapped to its doc-ID prefix: P, M, F or E.
            foreach (var mi in classType.GetMembers())
            {
                string type = "";
                if (mi.MemberType == MemberTypes.Property) type = "P";
                else if (mi.MemberType == MemberTypes.Method) type = "M";
                if (mi.MemberType == MemberTypes.TypeInfo) type = "T";
                if (mi.MemberType == MemberTypes.Field) type = "F";
                if (mi.MemberType == MemberTypes.Event) type = "E";

                //跳过属性和事件的访问器方法
                if (mi.MemberType == MemberTypes.Method)
                {
                    var method = mi as MethodInfo;
                    // IsSpecialName marks property and event accessors, and also operator methods,
                    // so all of them are left out of the method list.
                    if (method.IsSpecialName) continue;
                }


                //枚举类型
                if (mi.MemberType == MemberTypes.NestedType)
                {
                    var prop = mi as TypeInfo;
                    if (prop.IsEnum)
                    {
                        List<string> strEum = GetEnumStringFromType(xdoc, prop);

                        MemberXmlInfo eminfo = new MemberXmlInfo();
                        if (strEum.Count == 0)
                        {
                            strEum.Add("public enum " + prop.Name + "\r\n{\r\n");
                            foreach (var fi in prop.DeclaredFields)
                            {
                                if (fi.FieldType.Name.Contains("Int32") || !fi.IsStatic)
                                {

                                }
                                else
                                {
                                    var fint = fi.GetRawConstantValue();
                                    strEum.Add("   " + fi.Name + " = " + fint.ToString() + ",\r\n");
                                }

                            }

                            strEum.Add("}\r\n" + Environment.NewLine);

                        }
                        eminfo.Type = "NT";
                        eminfo.EnumStrList = strEum;

                        listTmp.Add(eminfo);
                        continue;

                    }

                }


                    typexe.Clear();
                string classname = "";
                // DeclaringType is used, so inherited members are searched under their base type's
                // name in the same XDocument. For example, a property Count gives "P:A.B.Count".
                if (mi.DeclaringType.FullName != null) classname = mi.DeclaringType.FullName.Replace("+",".");
                else classname = mi.DeclaringType.Name;
                SearchWholeElements(xdoc.Root, typexe, string.Format("{0}:{1}.{2}", type, classname, mi.Name));
                
                
                if (typexe.Count >0)
                {
                    foreach (var xe in typexe)
                    {
                        try
                        {

                            var mxiTmp = GetWholeInfoFromXmlMember(xe.ToString());
                            if (mxiTmp != null)
                            {
                                if (type == "P")
                                {
                                    // A doc entry is linked to the property only when its parsed
                                    // SingleName equals the member name. Other matches are
                                    // dropped.
                                    if (mi.Name != mxiTmp.SingleName)
                                    {
                                        continue;
                                    }
                                    var prop = mi as PropertyInfo;
                                    mxiTmp.PropertyType = prop.PropertyType;
                                    mxiTmp.PropertyInfo = prop;
                                    mxiTmp.PropertyName = mi.Name;
                                    // Both readable and writable gives ReadWrite; otherwise
                                    // readable gives Read, writable gives Write, and Unknown
                                    // covers neither.
                                    mxiTmp.Accessibility = (prop.CanRead && prop.CanWrite) ? MemberXmlInfo.PropertyAccessibilityEnum.ReadWrite : prop.CanRead ? MemberXmlInfo.PropertyAccessibilityEnum.Read : prop.CanWrite ? MemberXmlInfo.PropertyAccessibilityEnum.Write : MemberXmlInfo.PropertyAccessibilityEnum.Unknown;

                                }
                                else if (type == "M")
                                {
                                    string strName = "";
                                    string[] strlisttmp = xe.FirstAttribute.Value.Split('(');
                                    if (strlisttmp.Length > 0 && strlisttmp[0].StartsWith("M:") && strlisttmp[0].Contains("."))
                                    {
                                        strName = strlisttmp[0].Substring(strlisttmp[0].LastIndexOf(".") + 1);
                                    }
                                    else if (strlisttmp.Length > 0 && strlisttmp[0].StartsWith("M:"))
                                    {
                                        strName = strlisttmp[0].Substring(2);
                                    }
                                    var minfo = mi as MethodInfo;
                                    // Generic method IDs add ``n after the name, so only the part
                                    // before the backtick is compared with mi.Name. The parameter
                                    // text must also match GetDocIdTypeName. For example, Map<T>(T
                                    // x) has the ID "M:A.B.Map``1(``0)", giving "Map" and "``0",
                                    // and each overload binds to its own entry.
                                    if (strName.Split('`')[0] != mi.Name || (strlisttmp.Length > 1 ? strlisttmp[1].TrimEnd(')') : "") != string.Join(",", minfo.GetParameters().Select(p => GetDocIdTypeName(p.ParameterType)))) continue;
                                    mxiTmp.MethodInfo = minfo;
                                    mxiTmp.MI = minfo;
                                    mxiTmp.ReturnType = minfo.ReturnType;
                                }
                                else if (type == "E")
                                {
                                    var ei = mi as EventInfo;
                                    mxiTmp.EventHandlerType = ei.EventHandlerType;
                                    if (mxiTmp.EventHandlerType != null)
                                    {
                                        mxiTmp.EventParaInfoList = new List<MemberXmlInfo.EventParaInfo>();
                                        // Only the delegate's Invoke method describes the
                                        // handler's parameters. BeginInvoke, EndInvoke and the
                                        // other methods are skipped.
                                        foreach (var meth in mxiTmp.EventHandlerType.GetMethods())
                                        {
                                            if (meth.Name != "Invoke") continue;

                                            List<XElement> xeletmp = new List<XElement>();

                                            List<MemberXmlInfo> mxiTmpArr = null;
                                            foreach (var mpara in meth.GetParameters())
                                            {
                                                xeletmp.Clear();
                                                // The parameter type's own "T:" element is looked
                                                // up. The first match is stored as ParaComment for
                                                // GetEventMarkDown to summarize.
                                                SearchWholeElements(xdoc.Root, xeletmp, string.Format("{0}:{1}", "T", mpara.ParameterType.FullName));
                                                // Each parameter type is documented by a recursive
                                                // call. When the parameter type is the class being
                                                // processed, the list under construction is reused
                                                // instead, which keeps a self-referencing event from
                                                // recursing forever.
                                                mxiTmpArr = mpara.ParameterType == classType ? listTmp : GetTypeXmlInfo(xdoc, mpara.ParameterType);
                                                mxiTmp.EventParaInfoList.Add(new MemberXmlInfo.EventParaInfo() { ParaType = mpara.ParameterType, ParaName = mpara.Name, ParaComment = xeletmp.Count > 0 ? xeletmp[0] : null , ParaMemberInfo = mxiTmpArr });
                                            }
                                        }

                                    }
                                    mxiTmp.EventInfo = ei;


                                }
                                // Only method entries can be rejected as duplicates. Property,
                                // event and field entries are always added.
                                var sec = listTmp.Where(x => x.ChildName == mxiTmp.ChildName && x.Type == "M" && x.MethodInfo == mxiTmp.MethodInfo && x.MI == mxiTmp.MI).FirstOrDefault();
                                if (sec == null) listTmp.Add(mxiTmp);
                            }
                        }
                        catch
                        {
                        }

                    }
                }
                else
                {
                    // Members without documentation are still recorded with their reflection data,
                    // so they appear in the output with empty summaries.
                    var mxiTmp = new MemberXmlInfo();
                    mxiTmp.Type = type;
                    mxiTmp.Name = mi.Name;
                    if (type == "P")
                    {
                        var prop = mi as PropertyInfo;
                        mxiTmp.PropertyType = prop.PropertyType;
                        mxiTmp.PropertyInfo = prop;
                        mxiTmp.PropertyName = mi.Name;
                        mxiTmp.Accessibility = (prop.CanRead && prop.CanWrite) ? MemberXmlInfo.PropertyAccessibilityEnum.ReadWrite : prop.CanRead ? MemberXmlInfo.PropertyAccessibilityEnum.Read : prop.CanWrite ? MemberXmlInfo.PropertyAccessibilityEnum.Write : MemberXmlInfo.PropertyAccessibilityEnum.Unknown;

                    }
                    else if (type == "M")
                    {
                        string strName = "";
                        var minfo = mi as MethodInfo;
                        mxiTmp.MethodInfo = minfo;
                        mxiTmp.MI = minfo;
                        mxiTmp.ReturnType = minfo.ReturnType;
                    }
                    else if (type == "E")
                    {
                        var ei = mi as EventInfo;
                        mxiTmp.EventHandlerType = ei.EventHandlerType;
                        if (mxiTmp.EventHandlerType != null)
                        {
                            mxiTmp.EventParaInfoList = new List<MemberXmlInfo.EventParaInfo>();
                            foreach (var meth in mxiTmp.EventHandlerType.GetMethods())
                            {
                                if (meth.Name != "Invoke") continue;

                                List<XElement> xeletmp = new List<XElement>();
                                
                                List<MemberXmlInfo> mxiTmpArr = null;
                                foreach (var mpara in meth.GetParameters())
                                {
                                    xeletmp.Clear();
                                    SearchWholeElements(xdoc.Root, xeletmp, string.Format("{0}:{1}", "T", mpara.ParameterType.FullName));
                                    mxiTmpArr = mpara.ParameterType == classType ? listTmp : GetTypeXmlInfo(xdoc, mpara.ParameterType);
                                    mxiTmp.EventParaInfoList.Add(new MemberXmlInfo.EventParaInfo() { ParaType = mpara.ParameterType, ParaName = mpara.Name, ParaComment = xeletmp.Count > 0 ? xeletmp[0] : null ,ParaMemberInfo = mxiTmpArr});
                                }
                            }

                        }
                        mxiTmp.EventInfo = ei;
                    }

                    var sec = listTmp.Where(x => x.ChildName == mxiTmp.ChildName && x.Type == "M" && x.MethodInfo == mxiTmp.MethodInfo && x.MI == mxiTmp.MI).FirstOrDefault();
                    if (sec == null) listTmp.Add(mxiTmp);
                }

            }

            // OrderBy on a bool puts false first, so each key moves one kind to the end. The
            // result is other kinds first, then T, NT, F, P, M and finally E. The sort is stable,
            // so constructors, which are added first, stay ahead of the other methods.
            List<MemberXmlInfo> retList = listTmp.OrderBy(x => x.Type == "E").ThenBy(x => x.Type == "M").ThenBy(x => x.Type == "P").ThenBy(x => x.Type == "F").ThenBy(x => x.Type == "NT").ThenBy(x => x.Type == "T").ToList();
            return retList;
        }




        /// <summary>
        /// Writes a parameter type the way XML doc IDs do.
        /// </summary>
        private static string GetDocIdTypeName(Type t)
        {
            // Doc IDs mark by-ref parameters with '@', pointers with '*' and arrays with "[]",
            // each applied after the element type name. For example, ref int gives
            // "System.Int32@".
            if (t.IsByRef) return GetDocIdTypeName(t.GetElementType()) + "@";
            if (t.IsPointer) return GetDocIdTypeName(t.GetElementType()) + "*";
            if (t.IsArray) return GetDocIdTypeName(t.GetElementType()) + "[]";
            // Method type parameters are written "``n" and type-level ones "`n". In Map<T>(T x), T
            // becomes "``0".
            if (t.IsGenericParameter) return (t.DeclaringMethod != null ? "``" : "`") + t.GenericParameterPosition;
            string name = t.Name.Contains("`") ? t.Name.Substring(0, t.Name.IndexOf("`")) : t.Name;
            // Nested types take the declaring type's ID as their prefix, so the namespace comes
            // from the outermost type, as in "A.Outer.Inner".
            if (t.IsNested) name = GetDocIdTypeName(t.DeclaringType) + "." + name;
            else if (!string.IsNullOrEmpty(t.Namespace)) name = t.Namespace + "." + name;
            // Generic arguments go inside braces with no spaces. Dictionary<string,List<int>>
            // gives
            // "System.Collections.Generic.Dictionary{System.String,System.Collections.Generic.List{System.Int32}}".
            if (t.IsGenericType) name += "{" + string.Join(",", t.GetGenericArguments().Select(a => GetDocIdTypeName(a))) + "}";
            return name;
        }

        public static List<MemberXmlInfo> GetTypeXmlInfo<T>(XDocument xdoc)
        {
            // This is a convenience overload that passes typeof(T) to the main collector.
            return GetTypeXmlInfo(xdoc, typeof(T));
        }
    }
}
