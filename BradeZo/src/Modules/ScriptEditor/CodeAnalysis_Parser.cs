/*
 * Backs the script editor's code analysis with Roslyn and XML documentation files. Documentation
 * lookups go from an assembly name to a cached XDocument (GetXDocFromAssemblyName), then to a
 * member element found by exact or prefix search, and that element's text is parsed by
 * GetInfoFromXmlMember or GetWholeInfoFromXmlMember into a MemberXmlInfo. CreateWorkspace builds
 * metadata references and loads the editor's files into a project inside a static AdhocWorkspace
 * that every instance shares; RefreshProject and WorkspaceAddDocument reuse the ProjectInfo it
 * stored. DoParse separately parses one text as a script, compiles it alone for the semantic model
 * that GetSymbols queries, and pushes public type names to the editor's keyword sets. QuoteInfo
 * records a resolved type or member together with whether it came from reflection or from project
 * symbols.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Host.Mef;
using Microsoft.CodeAnalysis.Text;
using static BradeZo.Core.Enum_Untity;
using BradeZo.Dispatch;
using BradeZo.Modules.ScriptEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// Each instance keeps per-editor state: the XML doc cache, reference lists, project info and
    /// the last parse results. The Roslyn host, the workspace and the assembly and metadata caches
    /// are static and shared by all instances.
    /// </summary>
    public class CodeAnalysis_Parser
    {

        /// <summary>
        /// Created once, by WorkSpaceInit or CreateWorkspace, from the default MEF assemblies plus
        /// the two Features assemblies; the workspace is built on this host.
        /// </summary>
        public static Microsoft.CodeAnalysis.Host.Mef.MefHostServices host = null;
        /// <summary>
        /// One workspace serves every parser instance; each instance adds and removes only its own
        /// project, identified by ProjectId.
        /// </summary>
        public static Microsoft.CodeAnalysis.AdhocWorkspace workspace = null;

        /// <summary>
        /// Process-wide cache from the lookup string (a path or an assembly display name) to the
        /// loaded Assembly, so each key is resolved only once.
        /// </summary>
        public static Dictionary<string, Assembly> LocalRefAssemblies_Static = new Dictionary<string, Assembly>();
        /// <summary>
        /// Process-wide cache from file path to MetadataReference; a file is read only on the first
        /// request for its path, so later changes to that file are not picked up.
        /// </summary>
        public static Dictionary<string, MetadataReference> MetadataReferenceAssemblies_Static = new Dictionary<string, MetadataReference>();
        /// <summary>
        /// Compilation and semantic model of the last successful DoParse; GetSymbols reads the
        /// model.
        /// </summary>
        CSharpCompilation _compilation;

        SemanticModel _semanticModel;

        /// <summary>
        /// 帮助函数，指定的字符串中将多个连续的空格替换成一个空格
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ReplaceMultiSpaceToOne(string str)
        {
            // Matches runs of two or more plain spaces only, so "a   b" becomes "a b"; tabs and
            // line breaks are left alone.
            RegexOptions options = RegexOptions.None;
            Regex regex = new Regex("[ ]{2,}", options);            
            str = regex.Replace(str, " ");
            
            return str;
            
        }
        /// <summary>
        /// 帮助函数，指定的字符串中将多个连续的换行替换成一个换行
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ReplaceMultiNewLineToOne(string str)
        {
            // A line break is \r\n, a lone \r or a lone \n. A run of two or more in any mix
            // becomes one Environment.NewLine, while a single break keeps its original form; for
            // example "a\n\n\r\nb" becomes "a" + NewLine + "b".
            str = System.Text.RegularExpressions.Regex.Replace(str, @"(?:\r\n|\r(?!\n)|(?<!\r)\n){2,}", Environment.NewLine);
            // A single trailing break is not matched by the {2,} run but is removed here, as are
            // any breaks left at the end.
            return str.TrimEnd(new char[] { '\r', '\n' });
        }
        /// <summary>
        /// 从Xml中获取信息
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        public static MemberXmlInfo GetWholeInfoFromXmlMember(string member)
        {
            // XElement.Parse throws on text that is not one well-formed element. The element's
            // first attribute is taken as the member name, so an element without attributes fails
            // on the next line.
            var ele = XElement.Parse(member);

            var NameStr = ele.FirstAttribute.Value;
            var str = "";

            // The documentation ID prefix before the colon becomes Type:
            // "M:System.Math.Abs(System.Int32)" gives "M". A name without a colon leaves Type
            // empty, and because empty entries are dropped, ":X" would give "X".
            if (NameStr != "" && NameStr.Contains(":"))
            {
                str = NameStr.Split(':', StringSplitOptions.RemoveEmptyEntries)[0];
            }
            var miStu = new MemberXmlInfo();
            miStu.Type = str;
            miStu.Name = ele.FirstAttribute.Value; //从Name赋值，因为Name中会对{.}做额外的操作

            // Only direct children of the member element are read. When a tag repeats, the last
            // one wins for the single-valued fields, while every param tag is appended.
            foreach (var ele2 in ele.Elements())
            {

                if (ele2.Name == "summary")
                {
                    var summ = ele2.Value;//for example from {\r\nReturn vr.Text;\r\n} to {Return vr.Text;}
                    // Strips leading \n, \r and space characters one at a time; any other
                    // character, a tab included, ends the loop.
                    while (true)
                    {
                        // The length guard keeps at least one character, so a summary made only of
                        // spaces ends as one space rather than empty; an empty summary stays
                        // empty.
                        if (summ.Length <= 1) break;

                        if (summ.StartsWith("\n"))
                        {
                            summ = summ.Substring(1);
                        }
                        else if (summ.StartsWith("\r"))
                        {
                            summ = summ.Substring(1);
                        }
                        else if (summ.StartsWith(" "))
                        {
                            summ = summ.Substring(1);
                        }
                        else
                            break;
                    }
                    // Same trimming from the end; the Length check again stops at one remaining
                    // character.
                    while (true)
                    {
                        if (summ.Length <= 1) break;


                        if (summ.EndsWith("\n"))
                        {
                            summ = summ.Substring(0, summ.Length - 1);
                        }
                        else if (summ.EndsWith("\r"))
                        {
                            summ = summ.Substring(0, summ.Length - 1);
                        }
                        else if (summ.EndsWith(" "))
                        {
                            summ = summ.Substring(0, summ.Length - 1);
                        }
                        else
                            break;
                    }
                    miStu.Summary = summ;
                }
                // A param tag without a usable name attribute is still recorded, with an empty
                // name, so Param keeps the order and count of the param tags.
                if (ele2.Name == "param")
                {
                    if (ele2.FirstAttribute != null && ele2.FirstAttribute.Value != "")
                        miStu.Param.Add(new MemberXmlInfo.ParamDefine(ele2.FirstAttribute.Value, ele2.Value));
                    else
                        miStu.Param.Add(new MemberXmlInfo.ParamDefine("", ele2.Value));
                }
                // The returns, remarks, example and code text is stored as Value gives it, with
                // the text of nested tags joined and no trimming. A code tag nested inside example
                // is therefore part of Example and does not set Code.
                if (ele2.Name == "returns")
                {
                    miStu.ReturnsComment = ele2.Value;
                }

                if (ele2.Name == "remarks")
                {
                    miStu.Remarks = ele2.Value;
                }

                if (ele2.Name == "example")
                {
                    miStu.Example = ele2.Value;
                }

                if (ele2.Name == "code")
                {
                    miStu.Code = ele2.Value;
                }
            }
            return miStu;
        }
        /// <summary>
        /// 从Xml中获取信息
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        public static MemberXmlInfo GetInfoFromXmlMember(string member)
        {

            // Same parse as GetWholeInfoFromXmlMember, but summary, param and returns text is also
            // collapsed and trimmed for display, and example and code tags are ignored.
            var ele = XElement.Parse(member);

            var NameStr = ele.FirstAttribute.Value;
            var str = "";

            if (NameStr != "" && NameStr.Contains(":"))
            {
                str = NameStr.Split(':', StringSplitOptions.RemoveEmptyEntries)[0];
            }
            var miStu = new MemberXmlInfo();
            miStu.Type = str;
            miStu.Name = ele.FirstAttribute.Value; //从Name赋值，因为Name中会对{.}做额外的操作

            foreach (var ele2 in ele.Elements())
            {

                if (ele2.Name == "summary")
                {
                    var summ = ele2.Value;//for example from {\r\nReturn vr.Text;\r\n} to {Return vr.Text;}
                    while (true)
                    {
                        if (summ.Length <= 1) break;

                        if (summ.StartsWith("\n"))
                        {
                            summ = summ.Substring(1);
                        }
                        else if (summ.StartsWith("\r"))
                        {
                            summ = summ.Substring(1);
                        }
                        else if (summ.StartsWith(" "))
                        {
                            summ = summ.Substring(1);
                        }
                        else
                            break;
                    }
                    while (true)
                    {
                        if (summ.Length <= 1) break;

                        if (summ.EndsWith("\n"))
                        {
                            summ = summ.Substring(0, summ.Length - 1);
                        }
                        else if (summ.EndsWith("\r"))
                        {
                            summ = summ.Substring(0, summ.Length - 1);
                        }
                        else if (summ.EndsWith(" "))
                        {
                            summ = summ.Substring(0, summ.Length - 1);
                        }
                        else
                            break;
                    }
                    // After the edge trimming, runs of spaces become one space and runs of line
                    // breaks one NewLine, then breaks left at either end are removed. For example
                    // "Adds  two\n\n numbers" becomes "Adds two" + NewLine + " numbers".
                    var newStr = "";
                    if (summ != null)
                    {
                        newStr = ReplaceMultiSpaceToOne(summ);
                        newStr = ReplaceMultiNewLineToOne(newStr);
                        newStr = newStr.TrimEnd(new char[] { '\r', '\n' });
                        newStr = newStr.TrimStart(new char[] { '\r', '\n' });
                    }
                    miStu.Summary = newStr;
                }
                // Param text gets the same collapsing, but it is never trimmed of spaces; only \r
                // and \n are trimmed, so a single leading or trailing space can remain.
                if (ele2.Name == "param")
                {
                    if (ele2.Value != null)
                    {
                        var newStr = "";
                        if (ele2.Value != null)
                        {
                            newStr = ReplaceMultiSpaceToOne(ele2.Value);
                            newStr = ReplaceMultiNewLineToOne(newStr);
                            newStr = newStr.TrimEnd(new char[] { '\r', '\n' });
                            newStr = newStr.TrimStart(new char[] { '\r', '\n' });
                        }
                        if (ele2.FirstAttribute != null && ele2.FirstAttribute.Value != "")
                            miStu.Param.Add(new MemberXmlInfo.ParamDefine(ele2.FirstAttribute.Value, newStr));
                        else
                            miStu.Param.Add(new MemberXmlInfo.ParamDefine("", newStr));
                    }
                }
                if (ele2.Name == "returns")
                {
                    var newStr = "";
                    if (ele2.Value != null)
                    {
                        newStr = ReplaceMultiSpaceToOne(ele2.Value);
                        newStr = ReplaceMultiNewLineToOne(newStr);
                        newStr = newStr.TrimEnd(new char[] { '\r', '\n' });
                        newStr = newStr.TrimStart(new char[] { '\r', '\n' });
                    }
                    miStu.ReturnsComment = newStr;
                }

                // Remarks are kept raw here, unlike summary, param and returns.
                if (ele2.Name == "remarks")
                {
                    miStu.Remarks = ele2.Value;
                }
            }
            return miStu;
        }
        /// <summary>
        /// Holds one documented member: the parsed XML text plus reflection and Roslyn details
        /// assigned by callers. Setting Name derives KeyName, ChildName and SingleName, and setting
        /// MI derives MppList.
        /// </summary>
        public class MemberXmlInfo
        {
            /// <summary>
            /// One reflected parameter: its short type name and its name, as built by the MI
            /// setter.
            /// </summary>
            public class MethodParamPair
            {
                private string paramTypeName;
                private string paramName;
                public MethodParamPair(string paramTypeName, string paramName)
                {
                    this.paramTypeName = paramTypeName;
                    this.paramName = paramName;
                }
                public string ParamTypeName
                {
                    get => paramTypeName; set => paramTypeName = value;
                }
                public string ParamName
                {
                    get => paramName; set => paramName = value;
                }

            }
            /// <summary>
            /// One param tag: its name attribute, or empty, and its text.
            /// </summary>
            public class ParamDefine
            {
                private string name;
                private string comment;
                public ParamDefine(string name, string comment)
                {
                    this.name = name;
                    this.comment = comment;
                }
                public string Name
                {
                    get => name; set => name = value;
                }
                public string Comment
                {
                    get => comment; set => comment = value;
                }
            }
            /// <summary>
            /// 事件参数说明
            /// </summary>
            public class EventParaInfo
            {
                /// <summary>
                /// Describes one event parameter: its name, its comment element, the member infos
                /// of its type and the reflected type.
                /// </summary>
                private string paraName;

                public string ParaName
                {
                    get => paraName; set => paraName = value;
                }

                private XElement paraComment;

                public XElement ParaComment
                {
                    get => paraComment; set => paraComment = value;
                }

                private List<MemberXmlInfo> paraMemberInfo;

                public List<MemberXmlInfo> ParaMemberInfo
                {
                    get => paraMemberInfo; set => paraMemberInfo = value;
                }

                private Type paraType;

                public Type ParaType
                {
                    get => paraType; set => paraType = value;
                }

            }

            /// <summary>
            /// 属性访问
            /// </summary>
            public enum PropertyAccessibilityEnum
            {
                [DescriptionUserDefine("只读(R)")]
                Read,
                [DescriptionUserDefine("只写(W)")]
                Write,
                [DescriptionUserDefine("读写(RW)")]
                ReadWrite,
                [DescriptionUserDefine("不可读写")]
                None,
            }
            /// <summary>
            /// String fields start as empty strings, not null; mppList stays null until MI is
            /// assigned a method.
            /// </summary>
            private string type = "";
            private string summary = "";
            private string returnsComment = "";
            private string remarks = "";
            private string name = "";
            private string keyName = "";
            private string childName = "";
            private string returnStr = "";
            /// <summary>
            /// Set only by the Name setter, to the part after the last dot; null until a dotted
            /// name is assigned.
            /// </summary>
            public string SingleName { get; set; }
            private List<MethodParamPair> mppList = null;


            private MethodBase mi = null;
            /// <summary>
            /// Filled by the parse helpers, one entry per param tag in document order.
            /// </summary>
            private List<ParamDefine> param = new List<ParamDefine>();
            public string Type
            {
                get => type; set => type = value;
            }

            public string Summary
            {
                get => summary; set => summary = value;
            }

            /// <summary>
            /// 参数注释
            /// </summary>
            public List<ParamDefine> Param
            {
                get => param; set => param = value;
            }

            /// <summary>
            /// 返回值注释
            /// </summary>
            public string ReturnsComment
            {
                get => returnsComment; set => returnsComment = value;
            }

            /// <summary>
            /// 备注
            /// </summary>
            public string Remarks
            {
                get => remarks; set => remarks = value;
            }

            /// <summary>
            /// 完整注释名，包括前缀Type
            /// </summary>
            public string Name
            {
                get => name;
                set
                {
                    name = value;
                    // Worked example for "M:URIBuilder.MD5.New(System.String)": KeyName becomes
                    // "URIBuilder.MD5.New(System.String)", the text before "(" is
                    // "URIBuilder.MD5.New", ChildName becomes "MD5.New" and SingleName becomes
                    // "New".
                    if (name.Contains(":"))
                    {
                        string[] names = name.Split(new char[1] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        // With fewer than two non-empty parts, as for "M:", keyName keeps its
                        // earlier value and the steps below work from that.
                        if (names.Length >= 2)
                            keyName = names[1];

                        var temp = "";
                        // The parameter list is cut off before the dot search, so dots in
                        // parameter types such as System.String do not count.
                        if (keyName.Contains("("))
                        {
                            temp = keyName.Substring(0, keyName.IndexOf("("));
                        }
                        else
                        {
                            temp = keyName;
                        }
                        // A name without a dot, such as "T:Foo", leaves ChildName and SingleName
                        // at whatever values they held before.
                        if (temp.Contains("."))
                        {
                            var str = temp.Substring(0, temp.LastIndexOf(".")); //URIBuilder.MD5
                            // Only the last segment before the member name is kept, so "A.B.C.M"
                            // gives ChildName "C.M" and "B.M" gives "B.M".
                            if (str.Contains("."))//nativemethodurlmc.原生方法网址MC.MD5 or URIBuilder.MD5
                                str = str.Substring(str.LastIndexOf(".") + 1);
                            ChildName = str + temp.Substring(temp.LastIndexOf("."));//MD5.New URIBuilder.New

                            try
                            {
                                SingleName = temp.Substring(temp.LastIndexOf(".") + 1);//.MD5 or .New
                            }
                            catch { }
                        }
                    }
                }
            }

            /// <summary>
            /// 不包含前缀Type的注释名
            /// </summary>
            public string KeyName
            {
                get => keyName;
                set => keyName = value;
            }

            /// <summary>
            /// 包括名字空间在内的方法名，用于判断是否属于某一个类
            /// </summary>
            public string ChildName
            {
                get => childName;
                set => childName = value;
            }


            /// <summary>
            /// 方法的返回类型
            /// </summary>
            public string ReturnStr
            {
                get => returnStr;
                set => returnStr = value;
            }

            /// <summary>
            /// Null until MI is set to a non-null method; after that, one entry per reflected
            /// parameter.
            /// </summary>
            public List<MethodParamPair> MppList
            {
                get => mppList;
                set => mppList = value;
            }

            /// <summary>
            /// 使用此块指定位置查询到的本地变量符号
            /// </summary>
            public ILocalSymbol LocalSymbol { get; set; }

            /// <summary>
            /// Roslyn symbol, method symbol and declaration references for the member; nothing in
            /// this class derives anything from them.
            /// </summary>
            public ISymbol Symbol { get; set; }
            public IMethodSymbol IMI { get; set; }
            public ImmutableArray<SyntaxReference> Reference { get; set; }

            /// <summary>
            /// 反射信息
            /// </summary>
            public MethodBase MI
            {
                get { return mi; }
                set
                {
                    // Each non-null assignment rebuilds MppList using ParameterType.Name, the
                    // short name without namespace, such as "Int32" or "String[]". Assigning null
                    // keeps the old list.
                    mi = value;
                    if (mi != null)
                    {
                        MppList = new List<MethodParamPair>();
                        var paraminfos = mi.GetParameters();
                        foreach (var paraminfo in paraminfos)
                        {
                            MppList.Add(new MethodParamPair(paraminfo.ParameterType.Name, paraminfo.Name));
                        }
                    }

                }
            }

            /// <summary>
            /// 枚举相关的字符串列表
            /// </summary>
            public List<string> EnumStrList { get; set; }

            /// <summary>
            /// 完整类型，包含命名空间
            /// </summary>
            public System.Type NestedType { get; set; }

            /// <summary>
            /// 属性反射信息
            /// </summary>
            public PropertyInfo PropertyInfo { get; set; }

            /// <summary>
            /// 属性类型
            /// </summary>
            public System.Type PropertyType { get; set; }

            /// <summary>
            /// 属性访问权限
            /// </summary>
            public PropertyAccessibilityEnum Accessibility { get; set; }

            /// <summary>
            /// 属性名称
            /// </summary>
            public string PropertyName { get; set; }

            /// <summary>
            /// 返回值类型，反射出来的。
            /// </summary>
            public Type ReturnType { get; set; }

            /// <summary>
            /// 《param name=""方法名""》500</param>
            /// </summary>
            public string Example { get; set; }

            /// <summary>
            /// Text of a code tag that is a direct child of member; only GetWholeInfoFromXmlMember
            /// sets it.
            /// </summary>
            public string Code { get; set; }

            /// <summary>
            /// 构造函数反射
            /// </summary>
            public ConstructorInfo ConstructorInfo { get; set; }

            /// <summary>
            /// 方法反射
            /// </summary>
            public MethodInfo MethodInfo { get; set; }

            /// <summary>
            /// 事件反射
            /// </summary>
            public EventInfo EventInfo { get; set; }

            /// <summary>
            /// 所有的事件参数
            /// </summary>
            public List<EventParaInfo> EventParaInfoList { get; set; }
            /// <summary>
            /// EventHandler类型，分析事件使用。
            /// </summary>
            public Type EventHandlerType { get; set; }
        }

        /// <summary>
        /// 清除XmlCommentsDic缓存
        /// </summary>
        public void XmlCommentsDicClear()
        {
            XmlCommentsDic.Clear();
        }

        /// <summary>
        /// Per-instance cache from assembly name to its documentation. Entries are never replaced,
        /// so an edited XML file is read again only after XmlCommentsDicClear.
        /// </summary>
        Dictionary<string, XDocument> XmlCommentsDic = new Dictionary<string, XDocument>();

        /// <summary>
        /// 获取所有重载方法的文档
        /// </summary>
        /// <param name="assemblyName">假名</param>
        /// <param name="commentID">示例："M:System.Math.Add(System"</param>
        /// <returns></returns>
        public List<string> GetCommentWithOverloadFromMember(string assemblyName, string commentID)
        {
            List<string> listString = new List<string>();
            // Resolves the assembly's XML doc first. Null is returned when there is none or when
            // commentID has no prefix colon.
            XDocument doc = GetXDocFromAssemblyName(assemblyName);
            if (doc == null)
                return null;
            if (!commentID.Contains(":"))
                return null;//bad:  <doc><member name="M" /></doc>
            var list = new List<XElement>();
            var methName = "";
            // Everything from the first "(" on is dropped so that all overloads match:
            // "M:System.Math.Abs(System.Int32)" searches for "M:System.Math.Abs". The prefix test
            // also matches longer names that start the same way, and a commentID without "(" is
            // used whole.
            if (commentID.Contains("("))
            {
                methName = commentID.Substring(0, commentID.IndexOf("("));
            }
            else
            {
                methName = commentID;
            }
            SearchElementsContainName(doc.Root, list, methName);
            // If the assembly's doc has no match, the runtime doc from AssemblyCacheAsset is
            // searched. A null result, not an empty list, means neither document had a match.
            if (list.Count == 0)
            {
                if (AssemblyCacheAsset.Cache.RunTime != null && AssemblyCacheAsset.Cache.RunTime.XmlDoc != null)
                {
                    SearchElementsContainName(AssemblyCacheAsset.Cache.RunTime?.XmlDoc.Root, list, methName);
                    if (list.Count == 0)
                        return null;
                }
                else
                    return null;
            }
            // Each match is returned as its full XML text, ready for GetInfoFromXmlMember.
            foreach (var item in list)
            {
                listString.Add(item.ToString());
            }
            return listString;

        }


        /// <summary>
        /// 通过假名读取特定XDocument
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        public XDocument GetXDocFromAssemblyName(string assemblyName)
        {
            // Lookup order is the per-instance cache, then the XML beside the dll (or beside the
            // application for "BradeZo"), then the same file name in each reference folder,
            // then AssemblyCacheAsset, then System.Runtime.xml. Requires Editor to be set; returns
            // null when it has no project config.
            XDocument tempDoc = null;
            // Every call refreshes curProjConfig and refPaths from the editor before the cache is
            // checked, so even a cache hit needs a project config.
            curProjConfig = this.Editor.CurProjConfig;
            if (curProjConfig == null)
                return null;
            refPaths = curProjConfig.GenerateReferenceAssembliesFolderPath();
            if (XmlCommentsDic.ContainsKey(assemblyName))
                tempDoc = XmlCommentsDic[assemblyName];
            else
            {
                var xmlPath = "";
                // "BradeZo" maps to the XML file beside the application. Other names are looked up
                // in the project's reference list, and a name found in neither place leaves
                // xmlPath empty.
                if (assemblyName == "BradeZo")
                    xmlPath = Associate.GetApplicationDirectory() + "\\BradeZo.xml";
                else
                {
                    if (curProjConfig.Collections.ReferenceAssCollection != null)
                    {
                        var assRef = curProjConfig.Collections.ReferenceAssCollection.Where(x => x.Name == assemblyName).FirstOrDefault();
                        // The documentation file is looked for next to the referenced dll, with
                        // the same name and an .xml extension.
                        if (assRef != null)
                            xmlPath = assRef.FilePath.Replace(".dll", ".xml");
                    }
                }

                var stop = false;
                var testPath = xmlPath;
                // File.Exists is false for an empty path, so an unresolved name falls through to
                // the later steps.
                if (File.Exists(testPath))
                {
                    tempDoc = XDocument.Load(testPath);
                    if (tempDoc != null)
                    {
                        XmlCommentsDic.Add(assemblyName, tempDoc);
                        stop = true;
                    }
                }

                if (!stop)
                {
                    if (!string.IsNullOrEmpty(xmlPath))
                    {
                        // Only the file name is kept and tried in each reference folder in turn;
                        // the first folder that holds it wins.
                        foreach (var refPath in refPaths)
                        {
                            testPath = refPath + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(xmlPath);
                            if (File.Exists(testPath))
                            {
                                tempDoc = XDocument.Load(testPath);
                                if (tempDoc != null)
                                {
                                    XmlCommentsDic.Add(assemblyName, tempDoc);
                                    stop = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                if (!stop)
                {
                    // A document from AssemblyCacheAsset is returned directly and not added to
                    // XmlCommentsDic, so this lookup runs again on each call.
                    var eleTemp = AssemblyCacheAsset.Cache.GetByName(assemblyName);
                    if (eleTemp != null)
                        return eleTemp.XmlDoc;
                }

                if (!stop)
                    if (File.Exists(xmlPath))
                    {
                        tempDoc = XDocument.Load(xmlPath);
                        if (tempDoc == null)
                            return null;
                        XmlCommentsDic.Add(assemblyName, tempDoc);
                    }
            }

            // Last resort: System.Runtime.xml from the first reference folder that holds it is
            // cached under the requested name. Later calls for that name then get the runtime docs
            // without searching again.
            if (tempDoc == null)
            {
                foreach (var refPath in refPaths)
                {
                    var testPath = refPath + System.IO.Path.DirectorySeparatorChar + "System.Runtime.xml";
                    if (File.Exists(testPath))
                    {
                        tempDoc = XDocument.Load(testPath);
                        if (tempDoc != null)
                        {
                            XmlCommentsDic.Add(assemblyName, tempDoc);
                            break;
                        }
                    }
                }
            }

            return tempDoc;
        }

        /// <summary>
        /// 从注释Member获取Summary
        /// </summary>
        /// <param name="assemblyName">完整假名，比如：System.Linq</param>
        /// <param name="commentID">示例："M:System.Math.Add(System"</param>
        /// <returns></returns>
        public string GetCommentFromMember(string assemblyName, string commentID)
        {
            // Exact-ID lookup: unlike the overload search, the whole commentID, parameters
            // included, must equal a member's name attribute.
            var tempDoc = GetXDocFromAssemblyName(assemblyName);

            if (tempDoc == null)
                return "";
            if (commentID == null)
                return "";
            if (!commentID.Contains(":"))
                return "";//bad:  <doc><member name="M" /></doc>
            // Falls back to the runtime doc in the same way as GetCommentWithOverloadFromMember.
            // Every failure returns an empty string rather than null.
            var ele = SearchElements(tempDoc.Root, commentID);
            if (ele == null)
            {
                if (AssemblyCacheAsset.Cache.RunTime != null && AssemblyCacheAsset.Cache.RunTime.XmlDoc != null)
                {
                    ele = SearchElements(AssemblyCacheAsset.Cache.RunTime?.XmlDoc.Root, commentID);
                    if (ele == null)
                        return "";
                }
                else
                    return "";
            }
            // The member element's XML text is returned so that GetInfoFromXmlMember can parse it.
            return ele.ToString();
        }

        /// <summary>
        /// 模糊查找注释成员//更具名称
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="name">对方法有效，参数声明应该去掉</param>
        public void SearchElementsContainName(XElement ele, List<XElement> list, string name)
        {

            // Walks the tree depth-first. An element that has attributes but is not a member is
            // skipped together with its subtree, because continue also skips the recursive call.
            // Attribute-less containers such as doc and members are descended into.
            var indexTemp = -1;
            if (ele.Elements() != null)
                foreach (var item in ele.Elements())
                {
                    if (item.FirstAttribute != null)
                    {
                        if (item.Name.LocalName != "member") //node must be member.
                            continue;
                        var valueTemp = item.FirstAttribute.Value;
                        // Contains followed by IndexOf == 0 keeps only names that start with the
                        // given text. Matches are appended in document order, and the list is not
                        // cleared first.
                        if (valueTemp.Contains(name))
                        {
                            indexTemp = valueTemp.IndexOf(name);
                            if (indexTemp == 0)
                            {
                                list.Add(item);
                            }
                        }

                    }
                    SearchElementsContainName(item, list, name);
                }
        }

        /// <summary>
        /// 查询元素，需要引用程序集
        /// </summary>
        /// <param name="root"></param>
        /// <param name="list"></param>
        /// <param name="name"></param>
        public static void SearchWholeElements(XElement root, out List<XElement> list, string name)
        {
            // The out list is created here. The recursive call passes it without out, so it binds
            // to the other overload, which appends into this same list.
            list = new List<XElement>();
            if (root.Elements() != null)
                foreach (var item in root.Elements())
                {
                    if (item.FirstAttribute != null)
                    {
                        // Any element whose first attribute contains name anywhere is kept,
                        // whether or not it is a member; a param tag with a matching name
                        // attribute counts.
                        if (item.FirstAttribute.Value.Contains(name))
                            list.Add(item);
                    }
                    SearchWholeElements(item, list, name);
                }
        }

        /// <summary>
        /// 查询元素
        /// </summary>
        /// <param name="root"></param>
        /// <param name="list"></param>
        /// <param name="name"></param>
        public static void SearchWholeElements(XElement root, List<XElement> list, string name)
        {
            if (list == null)
            {
                list = new List<XElement>();
            }
            if (root.Elements() != null)
                foreach (var item in root.Elements())
                {
                    if (item.FirstAttribute != null)
                    {
                        if (item.FirstAttribute.Value.Contains(name))
                            list.Add(item);
                    }
                    SearchWholeElements(item, list, name);
                }
        }

        /// <summary>
        /// 查找注释成员
        /// </summary>
        /// <returns></returns>
        public static XElement SearchElements(XElement ele, string name)
        {
            // Returns the first member, depth-first, whose name attribute equals name exactly and
            // case-sensitively, or null. As in SearchElementsContainName, non-member elements with
            // attributes are not descended into.
            if (ele.Elements() != null)
                foreach (var item in ele.Elements())
                {
                    if (item.FirstAttribute != null)
                    {
                        if (item.Name.LocalName != "member") //node must be member.
                            continue;
                        if (item.FirstAttribute.Value == name)
                        {
                            return item;
                        }
                    }
                    var tempString = SearchElements(item, name);
                    if (tempString != null)
                        return tempString;
                }
            return null;
        }
        /// <summary>
        /// Project last added to the shared workspace by CreateWorkspace or RefreshProject. Roslyn
        /// projects are immutable snapshots, so this one does not show documents added afterwards.
        /// </summary>
        public Microsoft.CodeAnalysis.Project ProjectItem
        {
            get { return projectItem; }
            set { projectItem = value; }
        }

        /// <summary>
        /// Name passed to the last CreateWorkspace call; it is only stored here.
        /// </summary>
        private string selectProject = "";

        private Microsoft.CodeAnalysis.Project projectItem = null;

        /// <summary>
        /// The workspace document of the file (the path compared without case), or null.
        /// </summary>
        public Microsoft.CodeAnalysis.Document GetDocFromName(string filePath)
        {
            if (workspace == null || string.IsNullOrEmpty(filePath))
                return null;
            return workspace.CurrentSolution.Projects.SelectMany(p => p.Documents)
                .FirstOrDefault(d => string.Equals(d.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        }


        /// <summary>
        /// Reference folders from the project config; each GetXDocFromAssemblyName call refreshes
        /// them.
        /// </summary>
        private List<string> refPaths = new List<string>();
        /// <summary>
        /// ProjectInfo of this instance's project, set by CreateWorkspace; RefreshProject and
        /// WorkspaceAddDocument depend on it.
        /// </summary>
        private Microsoft.CodeAnalysis.ProjectInfo projectInfo = null;

        /// <summary>
        /// Creates the static host and workspace only if they do not exist yet. Assembly.Load
        /// throws when a Features assembly cannot be found, and the host then stays null. The
        /// workspace starts with an empty solution.
        /// </summary>
        public static void WorkSpaceInit()
        {
            if (host == null)
                host = MefHostServices.Create(MefHostServices.DefaultAssemblies.Concat(new[]
                {
                     Assembly.Load("Microsoft.CodeAnalysis.Features"),
                      Assembly.Load("Microsoft.CodeAnalysis.CSharp.Features")
                  }));
            if (workspace == null)
            {
                workspace = new AdhocWorkspace(host, "Custom");
                workspace.AddSolution(SolutionInfo.Create(SolutionId.CreateNewId("formatter"), VersionStamp.Default, null, null, null));
            }
        }

        /// <summary>
        /// One ProjectInfo per project name, so repeated CreateWorkspace calls for a name reuse the
        /// same ProjectId and the metadata references chosen on the first call.
        /// </summary>
        public Dictionary<string, Microsoft.CodeAnalysis.ProjectInfo> projectInfoDic = new Dictionary<string, Microsoft.CodeAnalysis.ProjectInfo>();

        /// <summary>
        /// 字符串获取Assembly
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static Assembly InsertOrGetFromLocalRefAssemblies_Static(string location)
        {
            // The key is the string as passed; the callers here pass an assembly display name such
            // as typeof(string).Assembly.FullName, not a path.
            if (LocalRefAssemblies_Static.ContainsKey(location))
            {
                return LocalRefAssemblies_Static[location];
            }
            else
            {
                // When the loader's search returns null, Assembly.Load resolves the name. If that
                // throws, nothing is cached and the exception reaches the caller.
                var asb = BradeZo.Model.Global.Instance.PCLoaderGlobal.SearchAssembly(location);
                if (asb == null)
                    asb = Assembly.Load(location);
                LocalRefAssemblies_Static.Add(location, asb);
                return asb;
            }
        }

        /// <summary>
        /// MetadataReference对象
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static MetadataReference InsertOrGetMetadataReferenceAssemblies_Static(string location)
        {
            if (MetadataReferenceAssemblies_Static.ContainsKey(location))
            {
                return MetadataReferenceAssemblies_Static[location];
            }
            else
            {
                // CreateFromFile throws when the file is missing or unreadable; in that case
                // nothing is cached.
                PortableExecutableReference mrf = MetadataReference.CreateFromFile(location);

                MetadataReferenceAssemblies_Static.Add(location, mrf);
                return mrf;
            }
        }
        /// <summary>
        /// Project settings taken from the editor; GetXDocFromAssemblyName and DoParse overwrite
        /// this field.
        /// </summary>
        private ProjectConfigClass curProjConfig = null;

        public void CreateWorkspace(List<Assembly> refAssemblies, string[] fileNames, string project, string path)
        {
            // The project name is stored even when refAssemblies is null and the method returns
            // early without touching the workspace.
            selectProject = project;

            if (refAssemblies == null)
                return;
            // Reference assemblies are captured only on the first call for this instance. Later
            // calls with other assemblies reuse this list, which DoParse shares.
            if (LocalRefAssemblies == null)
            {
                LocalRefAssemblies = new List<Assembly>();
                foreach (var refAssembly in refAssemblies)
                {
                    LocalRefAssemblies.Add(refAssembly);
                }
                try
                {
                    // The core library that defines string is added explicitly; if it cannot be
                    // resolved, the failure is ignored and the list goes on without it.
                    var typelib = typeof(string);
                    var stringTypeStr = typelib.Assembly.FullName;
                    var sspec = InsertOrGetFromLocalRefAssemblies_Static(stringTypeStr);
                    LocalRefAssemblies.Add(sspec);
                }
                catch { }
            }

            // The reference list is built once. An assembly with an empty Location, one loaded
            // from memory, gets its path from the loader; one that still has no path gets no
            // reference.
            if (MetadataReferenceAssemblies == null)
            {
                if (LocalRefAssemblies != null && LocalRefAssemblies.Count > 0)
                {
                    MetadataReferenceAssemblies = new List<MetadataReference>();

                    for (int i = 0; i < LocalRefAssemblies.Count; i++)
                    {
                        var location = LocalRefAssemblies[i].Location;
                        if (location == "") //in memory assembly
                            location = BradeZo.Model.Global.Instance.PCLoaderGlobal.GetAssemblyPath(LocalRefAssemblies[i]);
                        if (location != "")//Found ok
                        {
                            var mrf = InsertOrGetMetadataReferenceAssemblies_Static(location);
                            MetadataReferenceAssemblies.Add(mrf);
                        }
                        else//Not found
                        {

                        }
                    }
                    

                }
            }


            if (host == null)
            {
                host = MefHostServices.Create(MefHostServices.DefaultAssemblies.Concat(new[]
                {
                     Assembly.Load("Microsoft.CodeAnalysis.Features"),
                      Assembly.Load("Microsoft.CodeAnalysis.CSharp.Features")
                  }));
            }
            if (workspace == null)
                workspace = new AdhocWorkspace(host, "Custom");

            // The static cache hands back one object per path, so repeated paths yield the same
            // object and Distinct drops the repeats.
            MetadataReferenceAssemblies = MetadataReferenceAssemblies.Distinct().ToList();

            // The first call for a project name creates its ProjectInfo with the references above;
            // later calls reuse it as stored.
            if (!projectInfoDic.ContainsKey(project))
            {
                projectInfo = ProjectInfo.Create(ProjectId.CreateNewId(), VersionStamp.Create(), project, project, LanguageNames.CSharp, null, null, null, null, null, null, null).WithMetadataReferences(MetadataReferenceAssemblies);
                projectInfoDic.Add(project, projectInfo);
            }
            else
            {
                projectInfo = projectInfoDic[project];
            }
            // Removing the old project first drops its documents, so re-adding under the same id
            // leaves only the files passed now.
            if (workspace.CurrentSolution.ContainsProject(projectInfo.Id))
                workspace.TryApplyChanges(workspace.CurrentSolution.RemoveProject(projectInfo.Id));
            // projectItem is the snapshot returned when the project is added, before any of its
            // documents exist.
            projectItem = workspace.AddProject(projectInfo);
            // Each file becomes a document whose text comes from the editor through GetFileText,
            // or is empty when there is no editor. The path is kept as FilePath so GetDocFromName
            // can find it.
            foreach (var item in fileNames)
            {
                var fileName = System.IO.Path.GetFileName(item);
                var dir = System.IO.Path.GetDirectoryName(item);
                var txt = "";
                if (editor != null)
                    txt = editor.GetFileText(item);
                var documentInfo = DocumentInfo.Create(
                                        DocumentId.CreateNewId(projectInfo.Id),
                                        fileName,
                                        loader: TextLoader.From(TextAndVersion.Create(SourceText.From(txt), VersionStamp.Create(), item)),
                                        filePath: item,
                                        isGenerated: true);
                workspace.AddDocument(documentInfo);
            }
        }

        /// <summary>
        /// Needs projectInfo from an earlier CreateWorkspace and a non-null editor. Adding a path
        /// that is already present creates a second document, and GetDocFromName then returns only
        /// one of them.
        /// </summary>
        public void WorkspaceAddDocument(string filePath)
        {
            var fileName = System.IO.Path.GetFileName(filePath);
            var txt = editor.GetFileText(filePath);
            var documentInfo = DocumentInfo.Create(
                                    DocumentId.CreateNewId(projectInfo.Id),
                                    fileName,
                                    loader: TextLoader.From(TextAndVersion.Create(SourceText.From(txt), VersionStamp.Create(), filePath)),
                                    filePath: filePath,
                                    isGenerated: true);
            workspace.AddDocument(documentInfo);
        }

        /// <summary>
        /// 重新创建项目
        /// </summary>
        /// <param name="fileNames"></param>
        public void RefreshProject(string[] fileNames)
        {
            // Only this instance's project is removed from the static workspace that all parser
            // instances share. If projectInfo is null the method returns without changes.
            if (projectInfo == null)
                return;
            // The stored ProjectInfo is reused, so the project keeps the references from the first
            // CreateWorkspace while each document gets a new id and the editor's current text.
            if (workspace.CurrentSolution.ContainsProject(projectInfo.Id))
                workspace.TryApplyChanges(workspace.CurrentSolution.RemoveProject(projectInfo.Id));
            projectItem = workspace.AddProject(projectInfo);
            foreach (var item in fileNames)
            {
                var fileName = System.IO.Path.GetFileName(item);
                var dir = System.IO.Path.GetDirectoryName(item);
                var txt = "";
                if (this.editor != null)
                    txt = editor.GetFileText(item);
                var documentInfo = DocumentInfo.Create(
                                        DocumentId.CreateNewId(projectInfo.Id),
                                        fileName,
                                        loader: TextLoader.From(TextAndVersion.Create(SourceText.From(txt), VersionStamp.Create(), item)),
                                        filePath: item,
                                        isGenerated: true
                                        );
                workspace.AddDocument(documentInfo);
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="editor">所属编辑器事例</param>
        public CodeAnalysis_Parser(EditorEntity editor)
        {
            // The editor supplies the project config and file text; GetXDocFromAssemblyName and
            // WorkspaceAddDocument dereference it.
            this.Editor = editor;
        }

        private EditorEntity editor = null;

        /// <summary>
        /// 解析代码
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="refAssemblies"></param>
        /// <param name="input"></param>
        /// <param name="activeDocText"></param>
        /// <returns></returns>
        public (SyntaxTree, List<MemberDeclarationSyntax>) DoParse(EditorEntity editor, List<Assembly> refAssemblies, string input, string activeDocText)
        {
            // While the editor's search flag is set, nothing is parsed and the previous SyntaxTree
            // and semantic model stay in place.
            if (this.Editor?.Editor?.SearchFlag ?? false)
                return (null, new List<MemberDeclarationSyntax>());
           
            if (editor != null)
            {
               // A null project config on the given editor keeps the previous one.
               if (editor.CurProjConfig != null)
                    curProjConfig = editor.CurProjConfig;
            }
            if (refAssemblies == null)
                return (null, new List<MemberDeclarationSyntax>());
            try
            {
                DateTime t = DateTime.Now;
                // Parsed as Script, so top-level statements are accepted; DocumentationMode.None
                // keeps doc comments as plain trivia.
                CSharpParseOptions op = new CSharpParseOptions(LanguageVersion.Default, DocumentationMode.None, SourceCodeKind.Script);

                // The path is empty: this tree stands alone and is not the workspace document.
                SyntaxTree = CSharpSyntaxTree.ParseText(input, op, "", null, default(CancellationToken));
                ParseTime = DateTime.Now.Subtract(t);

                    // Same lazy setup as in CreateWorkspace; whichever runs first fixes the
                    // reference set for this instance.
                    if (LocalRefAssemblies == null)
                    {
                        LocalRefAssemblies = new List<Assembly>();
                        foreach (var refAssembly in refAssemblies)
                        {
                            LocalRefAssemblies.Add(refAssembly);
                        }
                        try
                        {

                            var typelib = typeof(string);
                            var stringTypeStr = typelib.Assembly.FullName;
                            var sspec = InsertOrGetFromLocalRefAssemblies_Static(stringTypeStr);
                            LocalRefAssemblies.Add(sspec);
                        }
                        catch { }
                    }


                    if (MetadataReferenceAssemblies == null)
                    {
                        if (LocalRefAssemblies != null && LocalRefAssemblies.Count > 0)
                        {
                            MetadataReferenceAssemblies = new List<MetadataReference>();

                            for (int i = 0; i < LocalRefAssemblies.Count; i++)
                            {
                                // In-memory assemblies use the same loader fallback as
                                // CreateWorkspace; one that stays unresolved gets no reference.
                                var location = LocalRefAssemblies[i].Location;
                                if (location == "")
                                    location = BradeZo.Model.Global.Instance.PCLoaderGlobal.GetAssemblyPath(LocalRefAssemblies[i]);
                                if (location != "")
                                {
                                    var mrf = InsertOrGetMetadataReferenceAssemblies_Static(location);
                                    MetadataReferenceAssemblies.Add(mrf);
                                }
                            }
                        }
                    }
                



                ParseTime = DateTime.Now.Subtract(t);
                // Only this one tree is compiled, so the semantic model knows the given text and
                // the references but not the other files of the workspace project. The true
                // argument asks for a model that ignores accessibility, so lookups also see
                // private and internal members.
                _compilation = CSharpCompilation.Create("Rest", new[] { SyntaxTree }, MetadataReferenceAssemblies);
                _semanticModel = _compilation.GetSemanticModel(SyntaxTree, true);

                // The keyword strings and the autocomplete list are rebuilt from scratch on each
                // parse.
                KeywordsSet2_Project = "";
                KeywordsSet3_Project = "";
                ProjectAutoCList.Clear();
                ParseTime = DateTime.Now.Subtract(t);
                var root = SyntaxTree.GetCompilationUnitRoot();
                // Only declarations whose own modifiers include public are collected, at any
                // nesting depth. Classes and interfaces feed KeywordsSet2, enums feed
                // KeywordsSet3, and events go only into the autocomplete list.
                IEnumerable<ClassDeclarationSyntax> classes = root.DescendantNodes().OfType<ClassDeclarationSyntax>().Where(method => method.Modifiers.Any(modifier => modifier.IsKind(SyntaxKind.PublicKeyword)));
                List<string> listKeyWord = new List<string>();
                foreach (var item in classes)
                {
                    ProjectAutoCList.Add(new PCAutoCompleteInfo(item.Identifier.ValueText, PCAutoCompleteInfo.ItemTypeEnum.Type));
                    listKeyWord.Add(item.Identifier.ValueText);
                }
                KeywordsSet2_Project += string.Join(" ", listKeyWord);

                IEnumerable<EnumDeclarationSyntax> enums = root.DescendantNodes().OfType<EnumDeclarationSyntax>().Where(method => method.Modifiers.Any(modifier => modifier.IsKind(SyntaxKind.PublicKeyword)));
                listKeyWord = new List<string>();
                foreach (var item in enums)
                {
                    ProjectAutoCList.Add(new PCAutoCompleteInfo(item.Identifier.ValueText, PCAutoCompleteInfo.ItemTypeEnum.Type));
                    listKeyWord.Add(item.Identifier.ValueText);
                }
                KeywordsSet3_Project = string.Join(" ", listKeyWord);

                IEnumerable<InterfaceDeclarationSyntax> interfaces = root.DescendantNodes().OfType<InterfaceDeclarationSyntax>().Where(method => method.Modifiers.Any(modifier => modifier.IsKind(SyntaxKind.PublicKeyword)));
                listKeyWord = new List<string>();
                foreach (var item in interfaces)
                {
                    ProjectAutoCList.Add(new PCAutoCompleteInfo(item.Identifier.ValueText, PCAutoCompleteInfo.ItemTypeEnum.Type));
                    listKeyWord.Add(item.Identifier.ValueText);
                }
                KeywordsSet2_Project += string.Join(" ", listKeyWord);

                IEnumerable<EventDeclarationSyntax> events = root.DescendantNodes().OfType<EventDeclarationSyntax>().Where(method => method.Modifiers.Any(modifier => modifier.IsKind(SyntaxKind.PublicKeyword)));
                foreach (var item in events)
                {
                    ProjectAutoCList.Add(new PCAutoCompleteInfo(item.Identifier.ValueText, PCAutoCompleteInfo.ItemTypeEnum.Event));
                }

                // The editor's keyword sets are assigned on the calling thread, and the editor
                // refresh is posted to the UI thread.
                editor.KeywordsSet2_Project = KeywordsSet2_Project;
                editor.KeywordsSet3_Project = KeywordsSet3_Project;
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    editor.UpdateEditorKeywords();
                });
                ParseTime = DateTime.Now.Subtract(t);
                // Returns the members of top-level block namespaces only. Types outside any
                // namespace and file-scoped namespaces are left out, while a nested namespace
                // appears as a single member.
                return (SyntaxTree, root.Members.Where(x => x is NamespaceDeclarationSyntax).SelectMany(x => (x as NamespaceDeclarationSyntax).Members).ToList());
            }
            catch (Exception ex)
            {
                // Any exception during parsing, compilation or keyword extraction gives a null
                // tree and an empty list.
                return (null, new List<MemberDeclarationSyntax>());
            }

        }
        /// <summary>
        /// 获取自动补全关键词
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public SyntaxToken GetToken(int position)
        {
            // position may equal Length, where FindToken returns the end-of-file token. Trivia is
            // not searched, so a position inside a comment gives the token that owns that trivia.
            // Without a tree, or past its end, the default token is returned.
            if (SyntaxTree != null && SyntaxTree.Length >= position)
            {
                var cu = SyntaxTree.GetCompilationUnitRoot();

                return cu.FindToken(position, false);
            }
            return default(SyntaxToken);
        }
        /// <summary>
        /// 获取自动补全符号集
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public ImmutableArray<ISymbol> GetSymbols(int position)
        {
            // The default ImmutableArray returned otherwise has IsDefault set and throws when
            // enumerated, so callers must test IsDefault first.
            if (_semanticModel != null && SyntaxTree.Length >= position)
            {
                return _semanticModel.LookupSymbols(position);
            }
            return default(ImmutableArray<ISymbol>); ;
        }

        /// <summary>
        /// Tree from the last DoParse; GetToken and GetSymbols check positions against it.
        /// </summary>
        public SyntaxTree SyntaxTree { get; private set; }

        /// <summary>
        /// Time elapsed since the start of DoParse, updated after each stage; the last value covers
        /// the whole parse and keyword extraction.
        /// </summary>
        public TimeSpan ParseTime { get; private set; }

        /// <summary>
        /// 关键词列表
        /// </summary>
        public List<PCAutoCompleteInfo> ProjectAutoCList
        {
            get { return projectAutoCList; }
            set { projectAutoCList = value; }
        }
        /// <summary>
        /// Space-separated names from the last parse, which are copied to the editor: public
        /// classes and interfaces in set 2, public enums in set 3.
        /// </summary>
        public string KeywordsSet2_Project = "";
        public string KeywordsSet3_Project = "";
        /// <summary>
        /// Built lazily by CreateWorkspace or DoParse, then kept for this instance.
        /// </summary>
        private List<Assembly> LocalRefAssemblies = null;
        private List<MetadataReference> MetadataReferenceAssemblies = null;

        private List<PCAutoCompleteInfo> projectAutoCList = new List<PCAutoCompleteInfo>();

        public EditorEntity Editor { get => editor; set => editor = value; }

        /// <summary>
        /// 对象分析时识别出的符号类型的引用缓存
        /// </summary>
        public class QuoteInfo
        {
            /// <summary>
            /// An entry starts as an object; IsType is derived as the negation of IsObject, so
            /// setting IsObject to false makes it a type.
            /// </summary>
            bool isObject = true;
            TypeEnum quoteType = TypeEnum.Type;
            private enum TypeEnum
            {
                Type,
                Method,
                Property,
                Field,
            }


            /// <summary>
            /// Each reflection setter sets FoundInReference and each Roslyn symbol setter sets
            /// FoundInProject. Neither flag is cleared again, and both can be true.
            /// </summary>
            bool foundInPrject = false;
            bool foundInReference = false;
            Type type = null;
            MethodInfo method = null;
            FieldInfo field = null;
            PropertyInfo property = null;

            ITypeSymbol typeSymbol = null;
            IFieldSymbol fieldSymbol = null;
            IMethodSymbol methodSymbol = null;
            List<IMethodSymbol> methodSymbolList = null;
            IPropertySymbol propertySymbol = null;
            ILocalSymbol localSymbol = null;
            
            /// <summary>
            /// 获取该实例是否为三大逻辑类型，object，type还是property。
            /// </summary>
            /// <returns></returns>
            public bool IsMappingType()
            {
                // True when either the reflected Type or the type symbol is set; IsField, IsMethod
                // and IsProperty follow the same either-source rule.
                if (type != null || typeSymbol != null)
                {
                    return true;
                }
                return false;
            }


            /// <summary>
            /// 获取当前实例是否为字段
            /// </summary>
            /// <returns></returns>
            public bool IsField()
            {
                if (field != null || fieldSymbol != null)
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// 获取该逻辑类型实例是否为函数。
            /// </summary>
            /// <returns></returns>
            public bool IsMethod()
            {
                if (method != null || methodSymbol != null)
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// 获取该逻辑类型实例是否为属性。
            /// </summary>
            /// <returns></returns>
            public bool IsProperty()
            {
                if (property != null || propertySymbol != null)
                {
                    return true;
                }
                return false;
            }

            TypeEnum QuoteType
            {
                get { return quoteType; }
                set { quoteType = value; }
            }
            /// <summary>
            /// Assigning a reflected type marks the entry as found in references even when the
            /// value assigned is null.
            /// </summary>
            public Type Type
            {
                get { return type; }
                set { type = value; FoundInReference = true; }
            }



            public MethodInfo Method
            {
                get { return method; }
                set { method = value; FoundInReference = true; }
            }


            public FieldInfo Field
            {
                get { return field; }
                set { field = value; FoundInReference = true; }
            }


            public PropertyInfo Property
            {
                get { return property; }
                set
                {
                    property = value; FoundInReference = true;
                }
            }
            /// <summary>
            /// Assigning a symbol marks the entry as found in the project, even for null; a local
            /// symbol found in the script counts the same way.
            /// </summary>
            public ITypeSymbol TypeSymbol
            {
                get { return typeSymbol; }
                set { typeSymbol = value; foundInPrject = true; }
            }

            public IFieldSymbol FieldSymbol
            {
                get { return fieldSymbol; }
                set { fieldSymbol = value; foundInPrject = true; }
            }

            public IMethodSymbol MethodSymbol
            {
                get { return methodSymbol; }
                set { methodSymbol = value; foundInPrject = true; }
            }

            public IPropertySymbol PropertySymbol
            {
                get { return propertySymbol; }
                set { propertySymbol = value; foundInPrject = true; }
            }

            public ILocalSymbol LocalSymbol
            {
                get { return localSymbol; }
                set { localSymbol = value; foundInPrject = true; }
            }


            /// <summary>
            /// 是否在本项目中定义(检查注释优先查询本程序集)
            /// </summary>
            public bool FoundInProject
            {
                get { return foundInPrject; }
                set { foundInPrject = value; }
            }
            /// <summary>
            /// 是否在引用中定义
            /// </summary>
            public bool FoundInReference
            {
                get { return foundInReference; }
                set { foundInReference = value; }
            }

            /// <summary>
            /// 是否为对象
            /// </summary>
            public bool IsObject
            {
                get { return isObject; }
                set { isObject = value; }
            }

            /// <summary>
            /// 是否为类型
            /// </summary>
            public bool IsType
            {
                get { return !isObject; }
            }

            /// <summary>
            /// 组织方法列表（包括重载方法）
            /// 
            /// </summary>
            public List<MethodInfo> MethodList
            {
                // Reflected overloads; MethodSymbolList holds the project's own overloads. Neither
                // list setter changes the source flags.
                get { return methodList; }
                set { methodList = value; }
            }
            /// <summary>
            /// 本项目方法列表
            /// </summary>
            public List<IMethodSymbol> MethodSymbolList
            {
                get { return methodSymbolList; }
                set { methodSymbolList = value; }
            }

            private List<MethodInfo> methodList;

        }
    }
}
