/*
 * Builds Markdown API documentation for the script interface by pairing reflection over the
 * executing assembly with the XML documentation file. InterfaceParse loads that XML into the
 * shared static XmlDoc and gathers a fixed set of types plus the public classes and interfaces of
 * three namespaces. For each type it asks GetTypeXmlInfo for MemberXmlInfo entries tagged by kind,
 * renders them through the enum, property, method and event helpers, and writes the result to a
 * numbered folder as info.md. The helpers print short C# type names through GetTypeNameAlias,
 * GetFriendlyName and GetTypeString, with a Chinese label from GetTypeName. XmlDoc must be loaded
 * before GetEnumStringFromType runs, which InterfaceParse or the first GetTypeXmlInfo call
 * ensures.
 */
using BradeZo.Model.Interface;
using BradeZo.PublicAPI;
using System;
using MethodInfo = System.Reflection.MethodInfo;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Xml.Linq;
using System.Text;
using BradeZo.Items;
using BradeZo.Viewer.View;
using System.IO;
using BradeZo.Modules.ScriptEditor;
using static BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser;
using static BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser.MemberXmlInfo;

namespace BradeZo.Modules.APIDocuments
{
    /// <summary>
    /// Holds no state of its own beyond the static XmlDoc; every helper except InterfaceParse and
    /// AddNamespaceTypes is static and can be called without an instance.
    /// </summary>
    public class APIDocGenerator
    {
        public enum MethodStringTypeEnum
        {
            ReturnType,
            Func,
            ParaType,
            Para,
        }
        /// <summary>
        /// Appends to the caller's list every public top-level class or interface of the executing
        /// assembly whose namespace equals the argument exactly. Sub-namespaces, nested types,
        /// enums and structs are not picked up. Existing entries are kept, so a type can appear
        /// twice; InterfaceParse removes such duplicates afterwards.
        /// </summary>
        public void AddNamespaceTypes(List<Type> types,string _namespace)
        {
            List<Type> mResult = Assembly.GetExecutingAssembly().GetTypes().Where(t => (t.IsClass|| t.IsInterface) && t.IsPublic && t.Namespace == _namespace).ToList();
            types.AddRange(mResult);
        }
        /// <summary>
        /// Parsed documentation shared by all methods. InterfaceParse reloads it on every run, and
        /// GetTypeXmlInfo loads it only while it is still null. GetEnumStringFromType reads
        /// XmlDoc.Root directly, so it must not run before one of those two has loaded the file.
        /// </summary>
        static System.Xml.Linq.XDocument XmlDoc = null;
        /// <summary>
        /// Types documented even though they lie outside the three scanned namespaces;
        /// InterfaceParse adds them to the list before the scans.
        /// </summary>
        static Type[] XmlTypes = new Type[]
        {
            typeof(PathHelper),
            typeof(BradeZo.Model.Global),
            typeof(Tools),
        };

        /// <summary>
        /// 生成Markdown格式文档
        /// </summary>
        /// <returns></returns>
        public string InterfaceParse()
        {
            // The documentation file is looked for under lib first, then next to the application.
            // When neither exists, nothing is generated and an empty string is returned.
            string xmlpath = "";
            if (File.Exists(Associate.GetApplicationDirectory() + "\\lib\\BradeZo.xml")) xmlpath = Associate.GetApplicationDirectory() + "\\lib\\BradeZo.xml";
            else if (File.Exists(Associate.GetApplicationDirectory() + "\\BradeZo.xml")) xmlpath = Associate.GetApplicationDirectory() + "\\BradeZo.xml";
            if (xmlpath == "") return "";
            // The output folder is deleted with its contents and then recreated, so type folders
            // left by an earlier run do not remain next to the new ones.
            if (Directory.Exists(Associate.GetApplicationDirectory() + "\\API_Documents\\"))  Directory.Delete(Associate.GetApplicationDirectory() + "\\API_Documents\\", true);
            if (!Directory.Exists(Associate.GetApplicationDirectory() + "\\API_Documents\\")) Directory.CreateDirectory(Associate.GetApplicationDirectory() + "\\API_Documents\\");
            // Loaded here so every lookup in this run, including the ones in
            // GetEnumStringFromType, reads the current file.
            XmlDoc = System.Xml.Linq.XDocument.Load(xmlpath);
            string result = "";
            //标题
            result += string.Format("# BradeZo{0} 脚本接口文档", Model.Global.Version) + Environment.NewLine + Environment.NewLine;
            result += "******" + Environment.NewLine;



            // Fixed types come first, then the three namespace scans; the Distinct call below
            // drops any fixed type that a scan also found.
            List<Type> types = new List<Type>();
            types.AddRange(XmlTypes);
            AddNamespaceTypes(types, "BradeZo.Model.Interface");
            AddNamespaceTypes(types, "BradeZo.Model.Navigation");
            AddNamespaceTypes(types, "BradeZo.Model.Commu");

            //删除重复的类型
            types = types.Distinct().ToList();

            // Sorting by namespace and then by name fixes the order of the loop, and with it the
            // number that prefixes each output folder.
            types = types.OrderBy(x => x.Namespace).ThenBy(x => x.Name).ThenBy(x=>x.Name.Length).ToList();
            int count = 0;
            foreach (Type type in types)
            {
                // result is restarted for each type, so each info.md holds one type only, and the
                // value returned at the end is the text built for the last type.
                result = "";
                // Entries are tagged by Type: "T" for type-level docs, "NT" for nested enums, and
                // "P", "M" and "E" for properties, methods and events.
                List<MemberXmlInfo> MemberInfoList = GetTypeXmlInfo(type);


                // Prefers the type-level entry whose SingleName is this type's name and falls back
                // to the first "T" entry. With neither, the heading shows only the name from
                // RealTimeAPI.GetGenericType, without a summary in brackets.
                var typeMemberInfo = MemberInfoList.Where(x => x.Type == "T" && x.SingleName == type.Name).FirstOrDefault();

                if(typeMemberInfo == null)
                    typeMemberInfo = MemberInfoList.Where(x => x.Type == "T").FirstOrDefault();



                //类型信息
                result += Environment.NewLine + Environment.NewLine + "# " + (typeMemberInfo != null ? string.Format("{0} - ({1})",RealTimeAPI.GetGenericType(type),typeMemberInfo.Summary) : RealTimeAPI.GetGenericType(type)) + Environment.NewLine + Environment.NewLine;



                //*****枚举信息*********
                var tmpList = MemberInfoList.Where(x => x.Type == "NT").OrderBy(x => x.KeyName).ThenBy(r=>r.KeyName.Length).ToList();
                // Nested enums collected by GetTypeXmlInfo already carry complete Markdown tables
                // in EnumStrList, and those tables are copied as they are.
                if (tmpList != null && tmpList.Count > 0)
                {
                    result += "### 枚举类型" + Environment.NewLine;
                    foreach (var item in tmpList)
                    {
                        foreach (var s in item.EnumStrList)
                        {
                            result += s;
                        }

                    }
                }

                //*****属性*********
                tmpList = MemberInfoList.Where(x => x.Type == "P").OrderBy(x => x.KeyName).ThenBy(r => r.KeyName.Length).ToList();

                if (tmpList != null && tmpList.Count > 0)
                {
                    List<string> tmpEnumStrList = new List<string>();

                    result += Environment.NewLine + "### 属性" + Environment.NewLine;

                    List<string> enumStrList;
                    // Enum tables for enum-typed properties come back through the out list and are
                    // appended only after the whole property table, so the table rows stay
                    // contiguous.
                    result += GetPropertiesMarkDown(tmpList,out enumStrList);
                    tmpEnumStrList.AddRange(enumStrList);


                    if (tmpEnumStrList.Count > 0)
                    {
                        foreach (var item in tmpEnumStrList)
                        {
                            result += item;
                        }
                    }
                    

                }

                //*********函数***********
                tmpList = MemberInfoList.Where(x => x.Type == "M").OrderBy(x => x.KeyName).ThenBy(r => r.KeyName.Length).ToList();
                // Each method renders the enum tables for its own signature, so nothing is
                // gathered here the way it is for properties.
                if (tmpList != null && tmpList.Count > 0)
                {
                    result += Environment.NewLine + "### 方法" + Environment.NewLine;
                    result += GetMethodMarkDown(tmpList);
                }



                //**********事件*******************
                tmpList = MemberInfoList.Where(x => x.Type == "E").OrderBy(x => x.KeyName).ThenBy(r => r.KeyName.Length).ToList();
                if (tmpList != null && tmpList.Count > 0)
                {
                    result += Environment.NewLine + "### 事件" + Environment.NewLine;
                    result += GetEventMarkDown(tmpList);
                }

                //控制换行问题，否则会影响到子标题
                result += " " + Environment.NewLine + " " + Environment.NewLine;


                //****************************写文件开始  *********************************************************

                if (!File.Exists(type.Name))
                {
                    // The folder name is the running count, a dot and a space, and then the type's
                    // short name; count starts at 0, so the fourth type in sorted order, if named
                    // Tools, goes to "3. Tools".
                    string PathName = Associate.GetApplicationDirectory() + "\\API_Documents\\" + count.ToString() + ". " + type.Name;
                    Directory.CreateDirectory(PathName);
                    string FileName = PathName + "\\info.md";
                    File.WriteAllText(FileName, result);
                }

                // count rises for every type, including one whose file is skipped, so folder
                // numbers stay in step with the sorted order.
                count++;
            }




            return result;

        }
        
        /// <summary>
        /// 获取常见的类型的名称
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetTypeName(Type type)
        {
            // Wraps the Chinese label from GetTypeNameTmp in parentheses for table cells, so int
            // gives "(整字)". A type with no label returns the single-space sentinel " " unwrapped,
            // and the cell then shows only the code name.
            string result=GetTypeNameTmp(type);

            if (result == " ") return " ";
            else return "(" + result + ")";
        }
        /// <summary>
        /// 显示简单的代码
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string SimpleCode(string str)
        {
            // Wraps str in single backticks for an inline Markdown code span; the table helpers
            // use it for type names.
            return "`" + str + "`";
        }
        /// <summary>
        /// 显示多行复杂的代码
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string CSharpCode(string str)
        {
            // Empty input yields no block at all.
            if (str == "") return "";
            // Blank lines vanish because RemoveEmptyEntries drops them, and a CRLF pair therefore
            // leaves no empty piece between its two characters.
            string[] array = str.Split(new char[] { '\r','\n'}, StringSplitOptions.RemoveEmptyEntries);
            // Only reached when str holds nothing but line breaks; the text is then fenced
            // unchanged.
            if (array.Length == 0) return "\r\n``` csharp" + str + "```\r\n";

            // len is the number of leading spaces on the first non-empty line, so "    var a = 1;"
            // gives 4. Tabs are not counted. A first line made only of spaces leaves first empty,
            // IndexOf then returns 0, and nothing is stripped.
            string first = new string(array[0].SkipWhile(x => x == ' ').ToArray());

            int len = array[0].IndexOf(first);

            List<string> li = new List<string>();
            // A line is kept, minus its first len characters, only if it is longer than len and
            // those characters are all spaces. With len 4, "        b();" becomes "    b();",
            // while "  c();" or a line of exactly four spaces is left out of the block.
            foreach (var item in array)
            {
                if (item.Length > len)
                {
                    string strtmp = item.Substring(0, len);
                    char[] cs = strtmp.Where(x => x != ' ').ToArray();
                    if (cs.Length == 0)
                    {
                        li.Add(item.Substring(len));
                    }
                }
            }

            // Lines are joined with Environment.NewLine and given one line break on each side so
            // the fence markers sit on their own lines.
            str = Environment.NewLine + string.Join(Environment.NewLine, li) + Environment.NewLine;
            return "\r\n``` csharp" + str + "```\r\n";
        }
        /// <summary>
        /// Maps a type to a Chinese display label through exact equality checks tried in order. The
        /// enum test comes early, so any enum gets its own name plus the enum suffix. Generic lists
        /// match only the listed element types, and anything unmatched, subclasses of the listed
        /// types included, returns the sentinel " " that GetTypeName checks for.
        /// </summary>
        public static string GetTypeNameTmp(Type type)
        {
            if (type == typeof(void)) return "空"; //返回值为空

            else if (type.IsEnum) return type.Name + "枚举";

            else if (type == typeof(string)) return "字符串";

            else if (type == typeof(Point)) return "坐标";
            else if (type == typeof(System.Windows.Rect)) return "矩形";

            else if (type == typeof(bool)) return "布尔值";
            else if (type == typeof(int)) return "整字";
            else if (type == typeof(short)) return "半字";
            else if (type == typeof(byte)) return "字节";
            else if (type == typeof(byte[])) return "字节数组";
            else if (type == typeof(long)) return "长字";
            else if (type == typeof(float)) return "单精度浮点";
            else if (type == typeof(double)) return "双精度浮点";

            else if (type == typeof(Agv) || type == typeof(IAgv)) return "AGV对象";
            else if (type == typeof(BradeZo.Items.Station) || type == typeof(IStation)) return "工作站对象";
            else if (type == typeof(BradeZo.Items.Text) || type == typeof(IText)) return "文本框对象";
            else if (type == typeof(BradeZo.Items.Picture) || type == typeof(IPic)) return "图元对象";
            else if (type == typeof(BradeZo.Viewer.View.IPath)) return "路径对象";
            else if (type == typeof(BradeZo.Items.Line) ) return "直线路径";
            else if (type == typeof(BradeZo.Items.Arc)) return "弧线路径";

            else if (type == typeof(List<Agv>) || type == typeof(List<IAgv>)) return "AGV对象集合";
            else if (type == typeof(List<BradeZo.Items.Station>) || type == typeof(List<IStation>)) return "工作站对象集合";
            else if (type == typeof(List<BradeZo.Items.Text>) || type == typeof(List<IText>)) return "文本框对象集合";
            else if (type == typeof(List<BradeZo.Items.Picture>) || type == typeof(List<IPic>)) return "图元对象集合";
            else if (type == typeof(List<BradeZo.Viewer.View.IPath>)) return "路径对象集合";
            else if (type == typeof(List<BradeZo.Items.Line>)) return "直线路径集合";
            else if (type == typeof(List<BradeZo.Items.Arc>)) return "弧线路径集合";

            else if (type == typeof(System.Object)) return "一般对象";


            return " ";



        }
        /// <summary>
        /// 获取类型的Markdown格式文档
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string GetTypeMarkDown(List<MemberXmlInfo> list)
        {
            // Renders each entry as a bold ChildName followed by its summary as a block quote; an
            // empty list gives an empty string.
            if (list.Count == 0) return "";

            string result = "";

            foreach (var item in list)
            {
                result += "**" + item.ChildName + "**" + Environment.NewLine + Environment.NewLine;

                result+= "> " + item.Summary + Environment.NewLine + Environment.NewLine;

            }




            return result;
        }

        /// <summary>
        /// 获取枚举成员对应的int值
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="enumStr"></param>
        /// <returns></returns>
        public static int GetEnumIntValueFromType(Type enumType , string enumStr)
        {

            // Matches by enum name, not by value. The name from the XML entry is compared with
            // each value's ToString, and the match is converted to int, so for an enum with A = 5
            // the name "A" gives 5. An unknown name gives -1. Convert.ToInt32 throws
            // OverflowException for a value outside the int range in a long-based enum.
            foreach (var v in Enum.GetValues(enumType))
            {
                if(v.ToString() == enumStr)
                {
                    var en = (Enum)Enum.Parse(enumType, v.ToString());
                    return Convert.ToInt32(en);

                }
            }


            return -1;
        }

        /// <summary>
        /// 获取属性的Markdown格式文档
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string GetPropertiesMarkDown(List<MemberXmlInfo> list, out List<string> enumStrList)
        {
            // The out list is always assigned, though it may stay empty. It collects one enum
            // table per enum-typed property, and the caller appends those tables after this one.
            enumStrList = new List<string>();

            string result = "";

            // Header and left-aligned separator for four columns: property name, type, purpose and
            // read/write access.
            string line = "| 属性名称 | 类型 | 用途 | 读写 |" + Environment.NewLine +
                "|:--- |:---------------|:-----------|:-----|" + Environment.NewLine;

            result += line;

            foreach (var item in list)
            {

                // Rows need the reflected type for both type cells, so entries without one are
                // skipped.
                if (item.PropertyType == null) continue;

                if (item.PropertyType.IsEnum)
                {
                    enumStrList.AddRange(GetEnumStringFromType(item.PropertyType));
                }

                // The type cell joins the backticked C# alias and the label in parentheses, giving
                // `int`(整字). An empty summary becomes a single space so the cell is not empty. The
                // last cell is the description that Enum_Untity returns for the Accessibility
                // value.
                result += string.Format("|{0}|{1}{2}|{3}|{4}|",
                    item.PropertyName,
                    SimpleCode(GetTypeNameAlias(item.PropertyType)),
                    GetTypeName(item.PropertyType),
                    string.IsNullOrEmpty(item.Summary) ? " " : item.Summary,
                    BradeZo.Core.Enum_Untity.GetDescriptionByName<MemberXmlInfo.PropertyAccessibilityEnum>(item.Accessibility)) + Environment.NewLine;
            }


            return result;
        }

        /// <summary>
        /// 获取类型信息
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static List<string> GetEnumStringFromType(Type type)
        {
            // Returns at most one string: a whole Markdown table for the enum. The list is empty
            // when the type is not an enum or when none of its fields has an XML entry.
            if (!type.IsEnum) return new List<string>();

            List<string> result = new List<string>();

            string tmpString = "";


            string tTypeSummary = "";

            List<XElement> xElements;
            // The type summary is used only when exactly one element matches; zero or several
            // matches leave the heading without it.
            BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser.SearchWholeElements(XmlDoc.Root, out xElements,
                string.Format("{0}:{1}", "T", type.FullName));

            if(xElements.Count == 1)
            {
                MemberXmlInfo mtmp = CodeAnalysis_Parser.GetWholeInfoFromXmlMember(xElements[0].ToString());

                tTypeSummary = mtmp.Summary;

            }



            List<XElement> declaringTypeElements = new List<XElement>();

            // GetFields returns the public fields, and for an enum these include its members. Each
            // one is looked up by its documentation ID of the form "F:Namespace.Enum.Member".
            foreach (FieldInfo item in type.GetFields())
            {
                //如果是复合类
                if (item.DeclaringType.FullName.Contains("+"))
                {
                    // Reflection writes a nested type as Outer+Inner, while documentation IDs use
                    // Outer.Inner, so "+" becomes "." before the lookup, giving
                    // F:Ns.Outer.Mode.Auto.
                    string tmpN = item.DeclaringType.FullName.Replace("+", ".");

                    List<XElement> xElementsTmp;
                    CodeAnalysis_Parser.SearchWholeElements(XmlDoc.Root, out xElementsTmp,
                        string.Format("{0}:{1}.{2}", "F", tmpN, item.Name));

                    declaringTypeElements.AddRange(xElementsTmp);
                }
                else
                {
                    List<XElement> xElementsTmp;
                    CodeAnalysis_Parser.SearchWholeElements(XmlDoc.Root, out xElementsTmp,
                        string.Format("{0}:{1}.{2}", "F", item.DeclaringType.FullName, item.Name));

                    declaringTypeElements.AddRange(xElementsTmp);
                }
            }

            // No table is produced when no member has an XML entry, so undocumented enums add
            // nothing to the page.
            if(declaringTypeElements.Count > 0)
            {
                // The heading is the alias plus the enum-definition suffix; the type summary is
                // appended after " --- " only when one was found.
                tmpString += GetTypeNameAlias(type) + "枚举定义" + (tTypeSummary == "" ? "" : " --- " + tTypeSummary) + Environment.NewLine + Environment.NewLine;

                tmpString += Environment.NewLine + Environment.NewLine + "| 枚举名称 | int值 | 用途 |" + Environment.NewLine +
                    "| :--- |:-----|:-----|" + Environment.NewLine;

                // Distinct compares XElement references here, so it only drops an element returned
                // by more than one lookup.
                List<XElement> myimpList = declaringTypeElements.Distinct().ToList();

                foreach (var item in myimpList)
                {

                   MemberXmlInfo mxitmp= CodeAnalysis_Parser.GetWholeInfoFromXmlMember(item.ToString());

                    // SingleName is taken as the member name. A name with no match shows -1 in the
                    // value column.
                    int? inttmp = GetEnumIntValueFromType(type, mxitmp.SingleName);

                    tmpString += string.Format("|{0}| {1} |{2}|",mxitmp.ChildName, "枚举值: " + inttmp, mxitmp.Summary) + Environment.NewLine;
                }

                result.Add(tmpString);
            }

            return result;


        }


        /// <summary>
        /// 获取函数的Markdown格式文档
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string GetMethodMarkDown(List<MemberXmlInfo> list)
        {
            string result = "";



            // Numbering starts at 1 and rises only for rendered methods, because entries without
            // MethodInfo are skipped before count++.
            int count = 1;
            foreach (var item in list)
            {
                if (item.MethodInfo==null) continue;

                // Prototype text from GetMethodString already includes its own fenced code block.
                var methodString = GetMethodString(item.MethodInfo);


                result += "----" + Environment.NewLine + "#### " + count.ToString() + ". " + item.MethodInfo.Name + "函数" + Environment.NewLine;



                result += "函数原型:" + methodString + Environment.NewLine;

                result += "> " + item.Summary + Environment.NewLine + Environment.NewLine;

                // Enum tables for the return type and every parameter type are pooled per method
                // and de-duplicated as strings before output, so an enum used twice in one
                // signature appears once.
                List<string> enumStrList = new List<string>();

                // Void methods get no return table. GetEnumStringFromType returns an empty list
                // for a non-enum type, so the AddRange calls add nothing for such types.
                if (item.ReturnType != typeof(void))
                {
                    result += "返回类型:" + Environment.NewLine + Environment.NewLine;

                    result += "| 类型 | 描述 |" + Environment.NewLine + "| :--- | :--- |" + Environment.NewLine;

                    // The row is `alias`(label) followed by the returns text, or a single space
                    // when the returns comment is empty.
                    result += string.Format("|{0}{1}|{2}|", "`" + GetTypeNameAlias(item.MethodInfo.ReturnType) + "`", GetTypeName(item.ReturnType), item.ReturnsComment.Length == 0 ? " " : item.ReturnsComment) + Environment.NewLine + Environment.NewLine;

                    enumStrList.AddRange(GetEnumStringFromType(item.ReturnType));
                }


                ParameterInfo[] paraInfos = item.MethodInfo.GetParameters();
                if (paraInfos != null && paraInfos.Length != 0)
                {
                    result += "函数参数:" + Environment.NewLine + Environment.NewLine;

                    result += "| 参数 | 类型 | 描述 |"
                        + Environment.NewLine + "| :--- | :--- | :--- |" + Environment.NewLine;

                    foreach (ParameterInfo para in paraInfos)
                    {

                        // XML param entries are matched to the reflected parameters by name. A
                        // parameter whose name differs from the documentation, or that has no
                        // entry, gets a blank description.
                        var tmp = item.Param.FirstOrDefault(x => x.Name == para.Name);


                        result += string.Format("|{0}|{1}{2}|{3}|", para.Name, "`" + GetTypeNameAlias(para.ParameterType) + "`", GetTypeName(para.ParameterType), tmp == null || tmp.Comment == null || tmp.Comment == "" ? " " : tmp.Comment) + Environment.NewLine;


                        enumStrList.AddRange(GetEnumStringFromType(para.ParameterType));
                    }
                }

                if (enumStrList.Count > 0)
                {
                    enumStrList = enumStrList.Distinct().ToList();
                    foreach (var s in enumStrList)
                    {
                        result += s;
                    }

                    result += Environment.NewLine + Environment.NewLine;

                }



                // Example and Code text from the XML each get their own fenced block through
                // CSharpCode, which also removes the shared indentation.
                if (item.Example != null && item.Example != "")
                {
                    result += "示例:" + Environment.NewLine + Environment.NewLine;
                    result += CSharpCode(item.Example);
                }
                if (item.Code != null && item.Code != "")
                {
                    result += "代码示例:" + Environment.NewLine + Environment.NewLine;

                    result += CSharpCode(item.Code);
                }

                result += Environment.NewLine + Environment.NewLine;
                count++;


            }
            result += Environment.NewLine + Environment.NewLine;


            return result;
        }

        /// <summary>
        /// 获取监听事件的Markdown格式文档
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string GetEventMarkDown(List<MemberXmlInfo> list)
        {
            if (list.Count == 0) return "";

            string result = "";
            foreach (var item in list)
            {
                //*****声明函数
                List<string> paraList = new List<string>();

                // Builds "Type name" pairs from the handler's Invoke parameters collected in
                // GetTypeXmlInfo, so an EventHandler gives "object sender,EventArgs e".
                foreach (var paraInfo in item.EventParaInfoList)
                {
                    paraList.Add(GetTypeNameAlias(paraInfo.ParaType) + " " + paraInfo.ParaName);
                }

                string paraString = string.Join(",", paraList);


                // The heading is the event's summary, not its name.
                result += "#### " + item.Summary + Environment.NewLine + Environment.NewLine;
                // The signature has the form public event HandlerName EventName(params).
                // EventHandlerType.Name is not passed through GetGenericType, so a generic handler
                // keeps its arity marker, as in EventHandler`1.
                result += CSharpCode(string.Format("public event {0} {1}({2})", item.EventHandlerType.Name, item.EventInfo.Name, paraString)) + Environment.NewLine + Environment.NewLine;

                result += "事件函数参数:" + Environment.NewLine + Environment.NewLine;

                result += "| 参数 | 类型 | 描述 |" + Environment.NewLine + "| :--- | :--- | :--- |" + Environment.NewLine;

                foreach (var paraInfo in item.EventParaInfoList)
                {
                    // The description column is the summary of the XML element found for the
                    // parameter's type in GetTypeXmlInfo, parsed again for each row; types without
                    // such an element get a space. Unlike the other tables, this type column has
                    // no backticks.
                    result += string.Format("|{0}|{1}{2}|{3}|",
                        paraInfo.ParaName,
                        GetTypeNameAlias(paraInfo.ParaType),
                        GetTypeName(paraInfo.ParaType),
                        (paraInfo.ParaComment == null) ? " " : CodeAnalysis_Parser.GetWholeInfoFromXmlMember(paraInfo.ParaComment.ToString()).Summary) + Environment.NewLine;
                }

                if (item.Example != null && item.Example != "")
                {
                    result += "例子:" + Environment.NewLine + Environment.NewLine;

                    result += CSharpCode(item.Example) + Environment.NewLine;
                }
                if (item.Code != null && item.Code != "")
                {
                    result += "代码示例:" + Environment.NewLine + Environment.NewLine;

                    result += CSharpCode(item.Code);
                }

            }

            return result;
        }
        /// <summary>
        /// 获取类型名称
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string GetGenericType(Type t)
        {
            // Cuts the arity suffix from a generic name and rebuilds the arguments recursively
            // from reflection names, so Dictionary<string,List<int>> gives
            // Dictionary<String,List<Int32>>. An open generic type has no GenericTypeArguments, so
            // its empty list becomes a single T, and Dictionary<,> gives Dictionary<T>.
            string name = t.Name;
            if (name.Contains("`"))
            {
                name = name.Substring(0, name.IndexOf("`"));

                List<string> _list = new List<string>();

            
                foreach (var type in t.GenericTypeArguments)
                {
                    _list.Add(GetGenericType(type));
                }


                string gt = string.Join(",", _list);





                if (string.IsNullOrEmpty(gt))
                    gt = "T";

                name = name + "<" + gt + ">";


                return name;
            }
            else
                return name;
        }

        /// <summary>
        /// 获取类型名称
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string GetTypeNameAlias(Type t)
        {
            string result;
            // The C# code provider spells reflected types the way C# does: keywords for built-ins
            // such as int or string, and namespace-qualified names with angle brackets otherwise,
            // such as System.Collections.Generic.List<int>.
            using (var csharpProvider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                var typeRef = new System.CodeDom.CodeTypeReference(t);
                result = csharpProvider.GetTypeOutput(typeRef);
            }

            // Any qualified, nested or generic result is shortened through GetFriendlyName, so
            // List<int> ends as List<Int32>, because GetTypeString prints argument names from
            // reflection. GetGenericType is used when that returns an empty string.
            if (result.Contains(".") || result.Contains("+") || t.IsGenericType)
            {
                string tmp = GetFriendlyName(t);

                if (!string.IsNullOrEmpty(tmp))
                    return tmp;

                result = GetGenericType(t);
            }

            return result;
        }
        /// <summary>
        /// 获取类型名称 ，主要应用在用Roslyn提取信息的位置
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string GetTypeNameAlias(Microsoft.CodeAnalysis.ITypeSymbol t)
        {
            // Roslyn's display string already uses C# keywords. Only a qualified result is
            // shortened, so System.Collections.Generic.List<int> becomes List<int> through
            // GetFriendlyName.
            string result = t.ToDisplayString();


            if (result.Contains(".") || result.Contains("+"))
            {
                return GetFriendlyName(t);
            }

            return result;
        }
        /// <summary>
        /// 获取类型的简化名称
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetFriendlyName(System.Type type)
        {
            // Cuts the name after the last "." and then after the last "+", so
            // BradeZo.Items.Station gives Station and Ns.Outer+Inner gives Inner. Generic types
            // are first rendered by GetTypeString, which removes namespaces, so a result such as
            // List<Int32> survives the cut whole.
            var friendlyName = type.FullName;
            if (type.IsGenericType)
            {
                friendlyName = GetTypeString(type);
            }


            if (friendlyName.Contains("."))
                friendlyName = friendlyName.Substring(friendlyName.LastIndexOf(".") + 1);

            if (friendlyName.Contains("+"))
                friendlyName = friendlyName.Substring(friendlyName.LastIndexOf("+") + 1);

            return friendlyName;
        }
        /// <summary>
        /// 获取类型的简化名称  ，主要应用在用Roslyn提取信息的位置
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetFriendlyName(Microsoft.CodeAnalysis.ITypeSymbol type)
        {
            // A symbol's Name carries no namespace already; generic named types are rendered with
            // their arguments by the symbol overload of GetTypeString.
            var friendlyName = type.Name;
            if (type is Microsoft.CodeAnalysis.INamedTypeSymbol symbol && symbol.IsGenericType)
            {
                friendlyName = GetTypeString(symbol);
            }


            if (friendlyName.Contains("."))
                friendlyName = friendlyName.Substring(friendlyName.LastIndexOf(".") + 1);

            if (friendlyName.Contains("+"))
                friendlyName = friendlyName.Substring(friendlyName.LastIndexOf("+") + 1);

            return friendlyName;
        }
        /// <summary>
        /// 获取类型名称的字符串
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static string GetTypeString(System.Type type)
        {
            // Works on the assembly-qualified name, for example
            // System.Collections.Generic.List`1[[System.Int32, ...]], ...: the text before the
            // backtick, with namespace and outer type removed, becomes the main body, here List. A
            // null name returns an empty string, which GetTypeNameAlias treats as the cue to fall
            // back.
            var name = type.AssemblyQualifiedName;

            if (name == null) return "";

            StringBuilder sb = new StringBuilder();
            List<string> builder = new List<string>();

            // Callers pass only generic types, whose assembly-qualified names contain a backtick,
            // so splitIndex is at least 1 here.
            var splitIndex = name.IndexOf('`') + 1;

            var mainBody = name.Substring(0, splitIndex - 1).Replace("[", string.Empty);

            if (mainBody.Contains("."))
                mainBody = mainBody.Substring(mainBody.LastIndexOf(".") + 1);

            if (mainBody.Contains("+"))
                mainBody = mainBody.Substring(mainBody.LastIndexOf("+") + 1);


            sb.Append(mainBody);

            // Each argument is printed by recursion if generic, otherwise by ToString, and cut to
            // its short name, so System.Int32 gives Int32. The parts are joined by commas without
            // spaces.
            var types = type.GetGenericArguments();
            foreach (var item in types)
            {
                string tmpType = item.IsGenericType ? GetTypeString(item) : item.ToString();

                if (tmpType.Contains("."))
                    tmpType = tmpType.Substring(tmpType.LastIndexOf(".") + 1);

                if (tmpType.Contains("+"))
                    tmpType = tmpType.Substring(tmpType.LastIndexOf("+") + 1);

                builder.Add(tmpType);
            }


            sb.Append($"<{string.Join(",", builder)}>");

            return sb.ToString();
        }

        /// <summary>
        /// 获取类型名称的字符串 ，主要应用在用Roslyn提取信息的位置
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static string GetTypeString(Microsoft.CodeAnalysis.INamedTypeSymbol type)
        {
            // Roslyn symbol names carry no backtick, so splitIndex is normally 0 and the name is
            // used as it is; the backtick branch only covers a name that does contain one.
            var name = type.Name;

            StringBuilder sb = new StringBuilder();
            List<string> builder = new List<string>();

            var splitIndex = name.IndexOf('`') + 1;

            string mainBody = "";

            if(splitIndex != 0)
                mainBody = name.Substring(0, splitIndex - 1).Replace("[", string.Empty);
            else
                mainBody = name;

            if (mainBody.Contains("."))
                mainBody = mainBody.Substring(mainBody.LastIndexOf(".") + 1);

            if (mainBody.Contains("+"))
                mainBody = mainBody.Substring(mainBody.LastIndexOf("+") + 1);


            sb.Append(mainBody);

            var types = type.TypeArguments;
            // Named type arguments recurse when generic; others, such as arrays or type
            // parameters, are printed by ToString. Both are cut after the last "." and then the
            // last "+", so BradeZo.Items.Agv[] gives Agv[].
            foreach (var item in types)
            {
                if(item is Microsoft.CodeAnalysis.INamedTypeSymbol)
                {
                    var namedType = item as Microsoft.CodeAnalysis.INamedTypeSymbol; 

                    string tmpType = namedType.IsGenericType ? GetTypeString(namedType) : namedType.ToString();

                    if (tmpType.Contains("."))
                        tmpType = tmpType.Substring(tmpType.LastIndexOf(".") + 1);

                    if (tmpType.Contains("+"))
                        tmpType = tmpType.Substring(tmpType.LastIndexOf("+") + 1);

                    builder.Add(tmpType);
                }
                else
                {
                    string tmpType = item.ToString();

                    if (tmpType.Contains("."))
                        tmpType = tmpType.Substring(tmpType.LastIndexOf(".") + 1);

                    if (tmpType.Contains("+"))
                        tmpType = tmpType.Substring(tmpType.LastIndexOf("+") + 1);

                    builder.Add(tmpType);
                }
                
            }


            sb.Append($"<{string.Join(",", builder)}>");

            return sb.ToString();
        }

        /// <summary>
        /// 根据函数信息生成函数的原型 
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string GetMethodString(MethodInfo info)
        {
            // Builds a one-line C# prototype inside a fenced csharp block. A public static int
            // Add(int a, int b) yields public static int Add(int a,int b); with the parameters
            // joined by a bare comma.
            string functionConstraints = "";
            // Generic arguments are listed by their declared names, so Find<T> keeps <T> after the
            // method name.
            if (info.IsGenericMethod)
            {
                List<string> genericArgumentNames = new List<string>();

                foreach (Type item in info.GetGenericArguments())
                {
                    genericArgumentNames.Add(item.Name);
                }

                functionConstraints = "<" + string.Join(",", genericArgumentNames) + ">";
            }

            string parameters = "";
            List<string> list = new List<string>();
            foreach (ParameterInfo parameterInfo in info.GetParameters())
            {
                var parName = GetTypeNameAlias(parameterInfo.ParameterType);

                if (parName.Contains("."))
                {
                    parName = GetTypeNameAlias(parameterInfo.ParameterType);
                }

                list.Add(parName + " " + parameterInfo.Name);
            }

            parameters = string.Join(",", list);


            string returnType = "";

            if (info is MethodInfo methodInfo)
            {
                // The return type alias always gets a trailing space, as in "bool ", so it can be
                // placed directly before the name.
                returnType = GetTypeNameAlias(methodInfo.ReturnType) + " ";

                if (string.IsNullOrEmpty(returnType)) returnType = "void ";
            }

            string methodName = "";
            if (info.MemberType == MemberTypes.Constructor)
                methodName = GetFriendlyName(info.DeclaringType);
            else
                methodName = info.Name;

            // Each modifier is prepended, so the last test lands first: a public static virtual
            // method gives "public static virtual ".
            string sc = "";
            if (info.IsVirtual) sc = "virtual " + sc;
            if (info.IsStatic) sc = "static " + sc;
            if (info.IsPublic) sc = "public " + sc;
            if (info.IsPrivate) sc = "private " + sc;


            // The text starts with a space and a line break so the fence opens on its own line
            // after the label that GetMethodMarkDown puts before it.
            string s = $" \r\n``` csharp\r\n{sc}{returnType}{methodName}{(info.IsGenericMethod ? functionConstraints : "")}({parameters});\r\n``` ";






            return s;

        }




        /// <summary>
        /// 提取类的xml标记信息
        /// </summary>
        /// <param name="classType"></param>
        /// <returns></returns>
        public static List<MemberXmlInfo> GetTypeXmlInfo(Type classType)
        {

            //读取Xml文件
            if (XmlDoc == null)
            {
                // Loads the documentation file only if InterfaceParse or an earlier call has not
                // done so; when no file is found the method returns null instead of a list.
                string xmlpath = "";
                if (File.Exists(Associate.GetApplicationDirectory() + "\\lib\\BradeZo.xml")) xmlpath = Associate.GetApplicationDirectory() + "\\lib\\BradeZo.xml";
                else if (File.Exists(Associate.GetApplicationDirectory() + "\\BradeZo.xml")) xmlpath = Associate.GetApplicationDirectory() + "\\BradeZo.xml";

                if (string.IsNullOrEmpty(xmlpath)) return null;
                XmlDoc = System.Xml.Linq.XDocument.Load(xmlpath);
            }

            List<MemberXmlInfo> mxiList = new List<MemberXmlInfo>();
            List<XElement> xElements = new List<XElement>();


            // Documentation IDs write nested types with "." where FullName uses "+", so the lookup
            // key for a nested class becomes T:Ns.Outer.Inner.
            string dryClassName = "";
            if (classType.FullName != "" && classType.FullName.Contains("+"))
                dryClassName = classType.FullName.Replace("+", ".");
            else
                dryClassName = classType.FullName;

            //提取类的xml标记信息
            CodeAnalysis_Parser.SearchWholeElements(XmlDoc.Root, xElements,
                string.Format("{0}:{1}", "T", dryClassName));

            if (xElements.Count > 0)
            {
                // Type-level elements are parsed into entries. A parse failure ends this loop
                // silently and keeps the entries already added.
                try
                {
                    foreach (XElement item in xElements)
                    {
                        MemberXmlInfo mxi = CodeAnalysis_Parser.GetWholeInfoFromXmlMember(item.ToString());
                        if (mxi != null)
                            mxiList.Add(mxi);
                    }
                }
                catch
                {

                }
            }

            // GetMembers returns public members, inherited ones included. Each is looked up under
            // the type that declares it, so a base-class member finds the base class's
            // documentation.
            foreach (var item in classType.GetMembers())
            {
                string infoType = "";

                // Only properties, methods, fields and events get a kind letter. Constructors and
                // nested types keep an empty kind, because a nested type reports NestedType and
                // not TypeInfo.
                if (item.MemberType == System.Reflection.MemberTypes.Property) infoType = "P";
                else if (item.MemberType == System.Reflection.MemberTypes.Method) infoType = "M";
                if (item.MemberType == System.Reflection.MemberTypes.TypeInfo) infoType = "T";
                if (item.MemberType == System.Reflection.MemberTypes.Field) infoType = "F";
                if (item.MemberType == System.Reflection.MemberTypes.Event) infoType = "E";


                if(item.MemberType == System.Reflection.MemberTypes.Method)
                {
                    MethodInfo methodInfo = item as MethodInfo;

                    if(methodInfo.IsSpecialName)     //属性的Setter Getter ，或者事件的add remove 等自带的方法不需要显示
                    {
                        continue;
                    }
                }

                //如果是复合类型
                if(item.MemberType == System.Reflection.MemberTypes.NestedType)
                {
                    //如果是枚举类型
                    TypeInfo tInfo = item as TypeInfo;
                    // Nested enums skip the XML member lookup and become an "NT" entry carrying
                    // the table from GetEnumStringFromType; other nested types go on like any
                    // other member.
                    if (tInfo.IsEnum)
                    {
                        List<string> strList = GetEnumStringFromType(tInfo);

                        MemberXmlInfo mxi = new MemberXmlInfo();
                        mxi.Type = "NT";
                        mxi.EnumStrList = strList;
                        mxiList.Add(mxi);

                        continue;

                    }
                }





                // xElements is reused for every member, so it is cleared before the next search.
                xElements.Clear();
#region 提取类的成员的xml标记信息

                // The key has the form kind:Declaring.Type.Member, such as P:Ns.Outer.Inner.Speed,
                // with "+" turned into "." as for the type key.
                string declaringClassName = item.DeclaringType.FullName.Replace("+", ".");

               BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser.SearchWholeElements(XmlDoc.Root, xElements,
                    string.Format("{0}:{1}.{2}", infoType, declaringClassName, item.Name));


                if (xElements.Count > 0)
                {
                    foreach (XElement typexml in xElements)
                    {
                        // A failure on one element skips only that element; the loop goes on with
                        // the next one.
                        try
                        {
                            MemberXmlInfo mxiTmp = CodeAnalysis_Parser.GetWholeInfoFromXmlMember(typexml.ToString());
                            if (mxiTmp != null)
                            {
                                if (infoType == "P")
                                {
                                    PropertyInfo tmpP = item as PropertyInfo;
                                    mxiTmp.PropertyType = tmpP.PropertyType;
                                    mxiTmp.PropertyName = item.Name;

                                    // get and set gives ReadWrite, get only gives Read, and set
                                    // only gives Write. None is left for a property with neither.
                                    mxiTmp.Accessibility = tmpP.CanRead && tmpP.CanWrite ? PropertyAccessibilityEnum.ReadWrite :
                                    (tmpP.CanRead ? PropertyAccessibilityEnum.Read : (tmpP.CanWrite ? PropertyAccessibilityEnum.Write : PropertyAccessibilityEnum.None));
                                }
                                else if (infoType == "M")
                                {
                                    string methodNameTmp = ""; ;
                                    // The element's first attribute holds the documentation ID.
                                    // Splitting it at "(" separates name and parameter list, so
                                    // M:Ns.C.Move(System.Int32,System.Int32) gives "M:Ns.C.Move"
                                    // and "System.Int32,System.Int32)".
                                    string[] strArrayTmp = typexml.FirstAttribute.Value.Split('(');
                                    if (strArrayTmp.Length > 0 && strArrayTmp[0].StartsWith("M:") && strArrayTmp[0].Contains("."))
                                    {
                                        // The method name is the part after the last dot, so Move
                                        // comes from M:Ns.C.Move.
                                        methodNameTmp = strArrayTmp[0].Substring(strArrayTmp[0].LastIndexOf(".") + 1);
                                    }
                                    else if (strArrayTmp.Length > 0 && strArrayTmp[0].StartsWith("M:"))
                                    {
                                        // An ID with no dot keeps everything after the "M:" prefix
                                        // as the name.
                                        methodNameTmp = strArrayTmp[0].Substring(2);
                                    }

                                    // Elements for other method names are skipped so they do not
                                    // attach to this MethodInfo.
                                    if (methodNameTmp != "" && methodNameTmp != item.Name) continue;//得到你想要的方法
                                    var tmpM = item as MethodInfo;
                                    // Overloads are told apart by comparing the ID's parameter
                                    // list, with its trailing ")" removed, against the parameters
                                    // turned into ID type names by RealTimeAPI.GetDocIdTypeName. A
                                    // parameterless method has no "(" in its ID, so both sides are
                                    // empty strings and match.
                                    if ((strArrayTmp.Length > 1 ? strArrayTmp[1].TrimEnd(')') : "") != string.Join(",", tmpM.GetParameters().Select(p => RealTimeAPI.GetDocIdTypeName(p.ParameterType)))) continue;
                                    mxiTmp.MethodInfo = tmpM;
                                    // MethodInfo and MI hold the same method; the duplicate check
                                    // below compares both.
                                    mxiTmp.MI = tmpM;
                                    mxiTmp.ReturnType = tmpM.ReturnType;

                                }
                                else if (infoType == "E")
                                {
                                    EventInfo eventInfoTmp = item as EventInfo;
                                    mxiTmp.EventHandlerType = eventInfoTmp.EventHandlerType;

                                    if (mxiTmp.EventHandlerType != null)
                                    {
                                        mxiTmp.EventParaInfoList = new List<EventParaInfo>();
                                        // Only the handler delegate's Invoke method is read, and
                                        // its parameters become the event's parameter list.
                                        foreach (MethodInfo method in mxiTmp.EventHandlerType.GetMethods())
                                        {
                                            if (method.Name != "Invoke") continue;


                                            List<XElement> xElementsTmp = new List<XElement>();
                                            List<MemberXmlInfo>  MemberInfoListTmp =null;

                                            foreach (ParameterInfo paraInfo in method.GetParameters())
                                            {
                                                xElementsTmp.Clear();
                                                // ParaComment is the first T: element found for the
                                                // parameter's type; GetEventMarkDown later shows its
                                                // summary as the parameter's description.
                                                BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser.SearchWholeElements(XmlDoc.Root, xElementsTmp,
                                                    string.Format("{0}:{1}", "T", paraInfo.ParameterType.FullName));

                                                // A parameter of the class being documented reuses
                                                // the list under construction instead of recursing,
                                                // so an event passing its own type does not call
                                                // GetTypeXmlInfo for it again. Other parameter types
                                                // are documented recursively.
                                                MemberInfoListTmp = paraInfo.ParameterType == classType ? mxiList : GetTypeXmlInfo(paraInfo.ParameterType);

                                                mxiTmp.EventParaInfoList.Add(new EventParaInfo()
                                                {
                                                    ParaType = paraInfo.ParameterType,
                                                    ParaName = paraInfo.Name,
                                                    ParaComment = xElementsTmp.Count > 0 ? xElementsTmp[0] : null,
                                                    ParaMemberInfo = MemberInfoListTmp
                                                });
                                            }

                                        }
                                    }

                                    mxiTmp.EventInfo = eventInfoTmp;
                                }

                                // Only an existing entry typed "M" with the same ChildName,
                                // MethodInfo and MI counts as a duplicate, so repeated method
                                // elements are dropped.
                                var tmp = mxiList.Where(x => x.ChildName == mxiTmp.ChildName
                                && x.Type == "M" && x.MethodInfo == mxiTmp.MethodInfo && x.MI == mxiTmp.MI).FirstOrDefault();

                                if (tmp == null)
                                    mxiList.Add(mxiTmp);


                            }
                        }
                        catch
                        {

                        }

                    }
                }
                else
                {
                    // Members without XML still get an entry carrying kind and name, so
                    // undocumented properties, methods and events are listed without a summary.
                    MemberXmlInfo mxiTmp = new MemberXmlInfo();
                    mxiTmp.Type = infoType;
                    mxiTmp.Name = item.Name;

                    // A failure while filling this entry drops only this member; the loop goes on
                    // with the next one.
                    try
                    {
                        if (infoType == "P")
                        {
                            PropertyInfo tmpP = item as PropertyInfo;
                            mxiTmp.PropertyType = tmpP.PropertyType;
                            mxiTmp.PropertyInfo = tmpP;

                            mxiTmp.PropertyName = item.Name;

                            mxiTmp.Accessibility = tmpP.CanRead && tmpP.CanWrite ? PropertyAccessibilityEnum.ReadWrite :
                            (tmpP.CanRead ? PropertyAccessibilityEnum.Read : (tmpP.CanWrite ? PropertyAccessibilityEnum.Write : PropertyAccessibilityEnum.None));

                        }
                        else if (infoType == "M")
                        {
                            var tmpM = item as MethodInfo;
                            mxiTmp.MethodInfo = tmpM;
                            mxiTmp.MI = tmpM;
                            mxiTmp.ReturnType = tmpM.ReturnType;
                        }
                        else if (infoType == "E")
                        {
                            EventInfo eventInfoTmp = item as EventInfo;
                            mxiTmp.EventHandlerType = eventInfoTmp.EventHandlerType;

                            if (mxiTmp.EventHandlerType != null)
                            {
                                mxiTmp.EventParaInfoList = new List<EventParaInfo>();
                                foreach (MethodInfo method in mxiTmp.EventHandlerType.GetMethods())
                                {
                                    if (method.Name != "Invoke") continue;


                                    List<XElement> xElementsTmp = new List<XElement>();
                                    List<MemberXmlInfo> MemberInfoListTmp = null;

                                    foreach (ParameterInfo paraInfo in method.GetParameters())
                                    {
                                        xElementsTmp.Clear();
                                        BradeZo.Modules.ScriptEditor.CodeAnalysis_Parser.SearchWholeElements(XmlDoc.Root, xElementsTmp,
                                            string.Format("{0}:{1}", "T", paraInfo.ParameterType.FullName));


                                        MemberInfoListTmp = paraInfo.ParameterType == classType ? mxiList : GetTypeXmlInfo(paraInfo.ParameterType);


                                        mxiTmp.EventParaInfoList.Add(new EventParaInfo()
                                        {
                                            ParaType = paraInfo.ParameterType,
                                            ParaName = paraInfo.Name,
                                            ParaComment = xElementsTmp.Count > 0 ? xElementsTmp[0] : null,
                                            ParaMemberInfo = MemberInfoListTmp
                                        });
                                    }

                                }
                            }

                            mxiTmp.EventInfo = eventInfoTmp;
                        }

                        var tmp = mxiList.Where(x => x.ChildName == mxiTmp.ChildName
     && x.Type == "M" &&x.MethodInfo==mxiTmp.MethodInfo && x.MI==mxiTmp.MI).FirstOrDefault();

                        if (tmp == null)
                            mxiList.Add(mxiTmp);
                    }
                    catch
                    {

                    }


                }



                #endregion

            }

            // OrderBy on booleans puts false first, so the chain yields other kinds, then "T",
            // "NT", "F", "P", "M" and finally "E". The sort is stable, so entries of one kind keep
            // their insertion order.
            return mxiList.OrderBy(x => x.Type == "E")
                .ThenBy(x => x.Type == "M")
                .ThenBy(x => x.Type == "P")
                .ThenBy(x => x.Type == "F")
                .ThenBy(x => x.Type == "NT")
                .ThenBy(x => x.Type == "T").ToList();


        }


        /// <summary>
        /// 提取T类型的xml标记信息
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static List<MemberXmlInfo> GetTypeXmlInfo<T>()
        {
            // Behaves like the Type overload, including the null result when no documentation file
            // is found.
            return GetTypeXmlInfo(typeof(T));
        }

    }
}
