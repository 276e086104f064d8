/*
 * Builds a catalogue of the Leaf JavaScript library by scanning the text of Leaf.js line by line.
 * A function counts as a class when some line assigns 'CreateCount = 0;' under its name, and each
 * class becomes a ControlInfo with its member functions, its Property(self, ...) statements and
 * its parent chain. Other top-level functions become GlobalFunctionInfo entries, and top-level
 * 'var X = {...}' blocks become EnumInfo entries. SyntaxAnalysis fills the lists of the static
 * Instance, copies each ancestor's functions and property statements down to its descendants,
 * parses every entry with its Init method, then sorts controls, properties and functions. Save
 * writes the descriptive texts of every list to LeafDefine.json, and Load merges that file back
 * onto entries matched by Name, so Load only has an effect after SyntaxAnalysis has created those
 * entries.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BradeZo.Modules
{
    /// <summary>
    /// Holds the parsed catalogue in five lists, together with the parsing, inheritance, save and
    /// load logic; the nested types are the entries of those lists.
    /// </summary>
    public class LeafDataStruct : IDisposable
    {
        /// <summary>
        /// Created once, when the type is first used. SyntaxAnalysis always fills the lists of this
        /// object, whatever object it is called on, while Save, Load and Dispose act on the object
        /// they are called on, so those calls belong on Instance too.
        /// </summary>
        private static LeafDataStruct instance = new LeafDataStruct();

        public static LeafDataStruct Instance => instance;

        public enum LeafObjectType
        {
            LeafJsonData = 0,
            LeafControlObject = 1,
            String = 2,
            Number = 3,
            Boolean = 4,
            Array = 5

        }

        /// <summary>
        /// Common base of all entries. Explain and Sample are the descriptive texts kept in
        /// LeafDefine.json, and Inner marks entries flagged with 【内部】. The default Serialize
        /// returns null and Deserialize does nothing, so each entry type overrides both.
        /// </summary>
        public class LeafBaseType:ISerialize
        {
            public string Explain { get; set; }

            public string Sample { get; set; }

            public bool Inner { get; set; }

            public virtual void Deserialize(object obj, JObject jobj)
            {

            }

            public virtual JObject Serialize()
            {
                return null;
            }
        }

        /// <summary>
        /// One top-level 'var Name = { key: value, ... }' block of Leaf.js. Define holds the whole
        /// block. Init fills Name and KVs and adds one ParaInfo per key to KVExplainN, which
        /// carries the per-key notes saved to and loaded from JSON.
        /// </summary>
        public class EnumInfo : LeafBaseType
        {
            public string Name { get; set; }
            public string Define { get; set; }

            public Dictionary<string, string> KVs { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, string> KVExplain { get; set; } = new Dictionary<string, string>();
            public List<ParaInfo> KVExplainN { get; set; } = new List<ParaInfo>();
            public override void Deserialize(object obj, JObject jobj)
            {
                Name = jobj["Name"]?.ToString();
                Explain = jobj["Explain"]?.ToString();
                Sample = jobj["Sample"]?.ToString();
                if (jobj["KVExplain"] != null)
                {
                    var jarr = jobj["KVExplain"] as JArray;
                    foreach (var item in jarr)
                    {
                        var jitem = item as JProperty;
                        KVExplain.Add(jitem.Name, jitem.Value.ToString());
                    }
                }
                if (jobj["KVExplainN"] != null)
                {
                    var jarr = jobj["KVExplainN"] as JArray;
                    foreach (var item in jarr)
                    {
                        if (item["Name"] != null)
                        {
                            var name = item["Name"].ToString();
                            // Only keys already created by Init are updated; JSON entries for keys
                            // that are not in the block are ignored.
                            var funcInfo = KVExplainN.Where(x => x.Name == name).FirstOrDefault();
                            if (funcInfo != null)
                            {
                                var jobjTmp = item as JObject;
                                funcInfo.Deserialize(null, jobjTmp);
                            }
                        }
                    }
                }
            }
            public override JObject Serialize()
            {
                JObject jobj = new JObject();
                jobj.Add(new JProperty("Name", Name));
                jobj.Add(new JProperty("Explain", Explain));
                jobj.Add(new JProperty("Sample", Sample));
                jobj.Add(new JProperty("KVExplain", new JArray(KVExplain.Select(x=>new JProperty(x.Key,x.Value)).ToArray())));
                // The inner array is built and then copied into the outer one, so the saved value
                // is a flat array of the serialized ParaInfo objects.
                jobj.Add(new JProperty("KVExplainN", new JArray(new JArray( KVExplainN.Select(x => x.Serialize()).ToArray()).ToArray())));
                return jobj;
            }

            /// <summary>
            /// For a Define of 'var Align = {', '  Left: 0,', '  Right: 1', '}' joined by line
            /// breaks, this sets Name to Align, KVs to Left→0 and Right→1, and adds ParaInfo
            /// entries named Left and Right. It runs once per instance, because a second call would
            /// add the same keys to KVs again, and Dictionary.Add throws on a duplicate key.
            /// </summary>
            public void Init()
            {
                using (var reader = new StringReader(Define))
                {
                    while (true)
                    {
                        var line = reader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        // Name is taken from the first line starting with 'var ', as the text
                        // between 'var ' and the first '=', trimmed.
                        if (line.TrimStart().StartsWith("var "))
                        {
                            var tmp = line.Substring("var ".Length);
                            tmp = tmp.Substring(0, tmp.IndexOf("="));
                            tmp = tmp.Trim();
                            Name = tmp;
                            break;
                        }
                    }
                    // Only the text between the first '{' and the first '}' is read, so the key
                    // list ends at the first closing brace.
                    var kvs = Define.Substring(Define.IndexOf("{"), Define.IndexOf("}") - Define.IndexOf("{")+1);
                    kvs = kvs.TrimStart('{', ' ', '\r', '\n');
                    kvs = kvs.TrimEnd('}', ' ', '\r', '\n');
                    // Entries are split on commas and line breaks. An entry is kept only if
                    // splitting it on ':' gives exactly two non-empty parts, so a value holding
                    // another ':' is skipped.
                    var tmps = kvs.Split(new char[] { ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var tmp in tmps)
                    {
                        if (tmp.IndexOf(":") != -1)
                        {
                            var splitsTmp = tmp.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (splitsTmp.Length == 2)
                            {
                                KVs.Add(splitsTmp[0].Trim(),splitsTmp[1].Trim());
                                var find= KVExplainN.Where(x => x.Name == splitsTmp[0].Trim()).FirstOrDefault();
                                if (find == null)
                                {
                                    KVExplainN.Add(new ParaInfo() { Name= splitsTmp[0].Trim() });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One parameter of a function or one key of an enum. Parsing sets only Name; Comment,
        /// Explain and Sample come from LeafDefine.json, and Type is neither saved nor loaded here.
        /// </summary>
        public class ParaInfo:LeafBaseType
        {
            public string Name { get; set; }
            public string Comment { get; set;}

            public string Type { get; set; }

            public override void Deserialize(object obj, JObject jobj)
            {
                Name = jobj["Name"]?.ToString();
                Comment = jobj["Comment"]?.ToString();
                Explain = jobj["Explain"]?.ToString();
                Sample = jobj["Sample"]?.ToString();
            }

            public override JObject Serialize()
            {
                JObject jobj = new JObject();
                jobj.Add(new JProperty("Name", Name));
                jobj.Add(new JProperty("Comment", Comment));
                jobj.Add(new JProperty("Explain", Explain));
                jobj.Add(new JProperty("Sample", Sample));
                return jobj;
            }
        }
        /// <summary>
        /// One Leaf class. Parent is the class named in its first 'X.call(this);' line. Functions
        /// and Properties hold shared FunctionInfo and PropertyInfo objects, inherited ones
        /// included. The two mapping lists pair an inherited member with the ancestor that
        /// GetInherit or GetInheritFunc traces it to.
        /// </summary>
        public class ControlInfo:LeafBaseType
        {
            public string Name { get; set; }
            public ControlInfo Parent { get; set; }

            public List<FunctionInfo> Functions { get; set; } = new List<FunctionInfo>();
            public List<PropertyInfo> Properties { get; set; } = new List<PropertyInfo>();
            public List<(PropertyInfo, ControlInfo)> PropertiesParentMapping { get; set; } = new List<(PropertyInfo, ControlInfo)>();
            public List<(FunctionInfo,ControlInfo)> FunctionsParentMapping { get; set; } = new List<(FunctionInfo,ControlInfo)>();

            public bool IsContainer { get; set; }

            /// <summary>
            /// Only the descriptive texts are restored; the member lists always come from
            /// SyntaxAnalysis.
            /// </summary>
            public override void Deserialize(object obj, JObject jobj)
            {   
                Name = jobj["Name"]?.ToString();
                Explain = jobj["Explain"]?.ToString();
                Sample = jobj["Sample"]?.ToString();
            }

            /// <summary>
            /// Members are saved by name only, as flat arrays, and Deserialize does not read these
            /// arrays back.
            /// </summary>
            public override JObject Serialize()
            {
                JObject jobj = new JObject();
                jobj.Add(new JProperty("Name", Name));
                jobj.Add(new JProperty("Explain", Explain));
                jobj.Add(new JProperty("Sample", Sample));
                jobj.Add(new JProperty("Functions", new JArray(
                    new JArray(this.Functions.Select(x=>x.Name).ToArray()).ToArray())));
                jobj.Add(new JProperty("Properties", new JArray(
                    new JArray(this.Properties.Select(x => x.Name).ToArray()).ToArray())));
                return jobj;
            }


        }

        /// <summary>
        /// A top-level Leaf.js function that is not a class. Unlike FunctionInfo, its Define is the
        /// whole function text, so Inner is set when 【内部】 appears anywhere in the body.
        /// SyntaxAnalysis calls Init once per entry, and each call appends to Paras.
        /// </summary>
        public class GlobalFunctionInfo : FunctionInfo
        {
            public override void Init()
            {
                // For 'function Alert(msg, title) {...}', Name becomes Alert, Paras become msg and
                // title, and Declaration becomes 'function Alert (msg ,title)'.
                var tmpString = Define.Substring("function ".Length);
                tmpString = tmpString.Trim();
                Name = tmpString.Substring(0, tmpString.IndexOf("("));

                Inner = Define.Contains("【内部】");

                // The parameters are the text between the first '(' and the first ')', split on
                // commas and trimmed.
                var parasString = tmpString.Substring(tmpString.IndexOf("("), tmpString.IndexOf(")") - tmpString.IndexOf("(") + 1);
                parasString = parasString.Trim('(', ')');
                var parasStringSplits = parasString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in parasStringSplits)
                {
                    ParaInfo parainfo = new ParaInfo() { Name = item.Trim() };
                    Paras.Add(parainfo);
                }
                Declaration = string.Format("function {0} ({1})", Name, string.Join(" ,", Paras.Select(x => x.Name)));
            }
        }

        /// <summary>
        /// A member function of a class, built from one 'this.Name = function (...)' line. One
        /// object can be shared by several controls, so it is parsed only once, guarded by
        /// initFlag, and each control's list is deduplicated by reference and by signature.
        /// </summary>
        public class FunctionInfo:LeafBaseType
        {
            public ControlInfo Parent { get;set; }
            public string Name { get; set; }
            public string Define { get; set; }

            public string Declaration { get; set; }
            public List<ParaInfo> Paras { get; set; } = new List<ParaInfo>();

            private bool initFlag = false;
            /// <summary>
            /// A Sample from JSON only fills an empty Sample, so a value already set is kept.
            /// Parameters are matched by Name against Paras, which Init must have filled first.
            /// </summary>
            public override void Deserialize(object obj,JObject jobj)
            {
                Name = jobj["Name"]?.ToString();
                Explain = jobj["Explain"]?.ToString();
                if (Sample == null)
                    Sample = jobj["Sample"]?.ToString();
                if (jobj["Paras"] != null)
                {
                    var jarr = jobj["Paras"] as JArray;
                    foreach (var item in jarr)
                    {
                        if (item["Name"] != null)
                        {
                            var name = item["Name"].ToString();
                            var paraInfo= Paras.Where(x => x.Name == name).FirstOrDefault();
                            if (paraInfo != null)
                            {
                                var jobjTmp = item as JObject;
                                paraInfo.Deserialize(null,jobjTmp);
                            }
                        }
                    }
                }
            }

            public override JObject Serialize()
            {
                JObject jobj = new JObject();
                jobj.Add(new JProperty("Name", Name));
                jobj.Add(new JProperty("Explain", Explain));
                jobj.Add(new JProperty("Sample", Sample));
                // As in EnumInfo, the nested arrays collapse into one flat array of the serialized
                // parameters.
                jobj.Add(new JProperty("Paras", new JArray(new JArray(this.Paras.Select(x => x.Serialize()).ToArray()).ToArray())));
                return jobj;
            }

            /// <summary>
            /// For a Define of 'this.SetText = function (text, color) {', the name is the text
            /// after 'this.' up to one character before the first '=', with trailing spaces
            /// trimmed, which gives SetText. The parameters are text and color, and Declaration
            /// becomes 'function SetText (text ,color)'. The flag makes repeated calls do nothing;
            /// such calls occur because shared and inherited objects sit in several controls.
            /// </summary>
            public virtual void Init()
            {
                if (initFlag == false)
                {
                    var tmpString = Define.Substring("this.".Length);
                    tmpString = tmpString.Substring(0, tmpString.IndexOf("=") - 1);
                    tmpString = tmpString.TrimEnd();
                    Name = tmpString;

                    Inner = Define.Contains("【内部】");

                    var parasString = Define.Substring(Define.IndexOf("("), Define.IndexOf(")") - Define.IndexOf("(") + 1);
                    parasString = parasString.Trim('(', ')');
                    var parasStringSplits = parasString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in parasStringSplits)
                    {
                        ParaInfo parainfo = new ParaInfo() { Name = item.Trim() };
                        Paras.Add(parainfo);
                    }
                    Declaration = string.Format("function {0} ({1})", Name, string.Join(" ,", Paras.Select(x => x.Name)));
                    initFlag = true;
                }
            }
        }

        /// <summary>
        /// One property defined by a 'Property(self, 'Name', ...)' statement. Define is the first
        /// such statement found for the name across all classes, and Init parses Comment from it.
        /// </summary>
        public class PropertyInfo:LeafBaseType
        {
            public string Name    { get;set; }
            public string Define { get;set; }
            public string Comment { get;set; }

            public string Type { get;set; }
            public override void Deserialize(object obj, JObject jobj)
            {   
                Name = jobj["Name"]?.ToString();
                Explain = jobj["Explain"]?.ToString();
                Sample = jobj["Sample"]?.ToString();
                Type = jobj["Type"]?.ToString();
            }

            public override JObject Serialize()
            {
                JObject jobj = new JObject();
                jobj.Add(new JProperty("Name", Name));
                jobj.Add(new JProperty("Explain", Explain));
                jobj.Add(new JProperty("Sample", Sample));
                jobj.Add(new JProperty("Type", Type));
                return jobj;
            }

            /// <summary>
            /// For a Define of "Property(self, 'Width', function () {...}, function (v) {...},
            /// 'control width')", the text after the last '}' is ", 'control width')". Cutting it
            /// at ')' and removing quotes and spaces gives ",controlwidth", so Comment becomes
            /// controlwidth. If no piece remains, Comment stays null and Inner is left unchanged.
            /// </summary>
            public void Init()
            {
                var inde = Define.Substring(Define.LastIndexOf("}") + 1);
                inde = inde.Substring(0, inde.IndexOf(")"));
                inde =  inde.Replace("'", "");
                inde = inde.Replace(" ", "");
                var tmps = inde.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (tmps?.Length>0)
                Comment = tmps[0];
                if(Comment!=null)
                    Inner=Comment.Contains("【内部】");

            }
        }

        /// <summary>
        /// Built once, at construction, from the application directory. Save overwrites this file
        /// and Load reads it.
        /// </summary>
        private  string savePath = Associate.GetApplicationDirectory() + "\\views\\LeafDefine.json";
        /// <summary>
        /// These lists are filled by SyntaxAnalysis. FunctionInfos holds one FunctionInfo per
        /// distinct declaration line, and the controls refer to those same objects;
        /// GlobalFunctionInfos is kept separately.
        /// </summary>
        public SafeList<ControlInfo> ControlInfos = new SafeList<ControlInfo>();

        public SafeList<PropertyInfo> PropertyInfos = new SafeList<PropertyInfo>();
        public SafeList<FunctionInfo> FunctionInfos = new SafeList<FunctionInfo>();

        public SafeList<EnumInfo> EnumInfos = new SafeList<EnumInfo>();

        public SafeList<GlobalFunctionInfo> GlobalFunctionInfos = new SafeList<GlobalFunctionInfo>();

        /// <summary>
        /// Scans Leaf.js in two passes. The first pass collects class names, which the second pass
        /// needs to tell class functions from global ones. If the file is missing, only the sorting
        /// after the if block runs, on whatever the lists already hold. The lists are not cleared
        /// before filling.
        /// </summary>
        public void SyntaxAnalysis()
        {
            var leafJSPath = Associate.GetApplicationDirectory() + "\\views\\JavaScript\\Leaf.js";
            if (File.Exists(leafJSPath))
            {
                var Input = File.ReadAllText(leafJSPath);

                List<List<string>> totalJSFucs = new List<List<string>>();
                List<string> jsFunc = null;
                bool JSFuncFlag = false;

                List<string> newInitClassNameList = new List<string>();
                using (var reader = new StringReader(Input))
                {
                    while (true)
                    {
                        var line = reader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        if (line.IndexOf("CreateCount = 0;") != -1)
                        {
                            // For 'Button.CreateCount = 0;' the class name is Button, the text
                            // before the first '.'.
                            newInitClassNameList.Add(line.Substring(0, line.IndexOf(".")));
                            continue;
                        }
                    }
                }

                using (var reader = new StringReader(Input))
                {
                    // These brace counters are shared by the enum scanner and the global-function
                    // scanner and are never reset. A block therefore ends when all braces counted
                    // since the first block balance: 'var A = {' gives 1 and 0, and a later '};'
                    // gives 1 and 1 and closes the block.
                    int total = 0;
                    int inner = 0;
                    bool varFlag = false;
                    List<string> varStatement = null;

                    bool funcFlag = false;
                    List<string> funcStatement = null;
                    while (true)
                    {
                        var line = reader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        // Only an unindented 'var ' line that contains '{' starts an enum block.
                        // The block's lines are joined with CRLF to form its Define.
                        if (line.StartsWith("var ") && line.IndexOf("{") != -1)
                        {
                            varFlag = true;
                            varStatement = new List<string>();
                        }
                        if (varFlag)
                        {
                            total += line.Where(x => x == '{').Count();
                            inner += line.Where(x => x == '}').Count();
                            varStatement.Add(line);
                            if (total != 0 && total == inner)
                            {
                                varFlag = false;
                                Instance.EnumInfos.Add(new EnumInfo() { Define = string.Join("\r\n", varStatement).TrimStart() });
                            }
                        }
                        // A 'function ' line whose name is not a class name starts a global
                        // function block. Class functions fall through to the chunk collection
                        // further down.
                        if (line.StartsWith("function "))
                        {
                            var searchname = line.Substring("function ".Length, line.IndexOf("(") - "function ".Length);
                            if (newInitClassNameList.IndexOf(searchname) == -1)
                            {
                                funcFlag = true;
                                funcStatement = new List<string>();
                            }
                        }
                        if (funcFlag)
                        {
                            total += line.Where(x => x == '{').Count();
                            inner += line.Where(x => x == '}').Count();
                            funcStatement.Add(line);
                            if (total != 0 && total == inner)
                            {
                                funcFlag = false;
                                Instance.GlobalFunctionInfos.Add(new GlobalFunctionInfo() { Define = string.Join("\r\n", funcStatement).TrimStart() });
                            }
                            // Lines inside a global function block skip the class chunk logic
                            // below.
                            continue;
                        }

                        
                        if (line.IndexOf("CreateCount = 0;") != -1)
                        {
                            newInitClassNameList.Add(line.Substring(0, line.IndexOf(".")));
                        }

                        // Each class chunk runs from its 'function ' line to the next line that
                        // starts with '}'. Starting a new chunk stores the previous one, and the
                        // last chunk is stored after the loop.
                        if (line.StartsWith("function "))
                        {
                            if (jsFunc?.Count > 0)
                            {
                                totalJSFucs.Add(jsFunc);
                            }
                            JSFuncFlag = true;
                            jsFunc = new List<string>();
                        }
                        if (JSFuncFlag)
                        {
                            jsFunc.Add(line);
                            if (line.StartsWith("}"))
                                JSFuncFlag = false;
                            continue;
                        }
                        
                    }
                }
                if (jsFunc?.Count > 0)
                    totalJSFucs.Add(jsFunc);
                List<(string, List<string>)> totalJSFuncProperys = new List<(string, List<string>)>();
                Dictionary<string,string> container = new Dictionary<string,string>();
                foreach (var item in totalJSFucs)
                {
                    // The class name is the text between 'function ' and the first '('. Chunks
                    // whose name is not a class name are dropped here.
                    var controlName = item[0].Substring("function ".Length, item[0].IndexOf("(") - "function ".Length);
                    if (newInitClassNameList.IndexOf(controlName) == -1)
                    {

                        continue;
                    }
                    // Inner is taken from the declaration line only.
                    var controlInfo = new ControlInfo() { Name = controlName, Inner = item[0].Contains("【内部】") };
                    Instance.ControlInfos.Add(controlInfo);
                    var str = string.Join("\r\n", item);
                    // The tuple is copied into totalJSFuncProperys, but its list is the same
                    // object, so lines added later through valueTupleTmp.Item2 reach the stored
                    // entry.
                    var valueTupleTmp = (controlName, new List<string>());

                    totalJSFuncProperys.Add(valueTupleTmp);

                    using (var reader = new StringReader(str))
                    {
                        bool varFlag = false;
                        List<string> varStatement = null;
                        int total = 0;
                        int inner = 0;
                        while (true)
                        {
                            var line = reader.ReadLine();
                            if (line == null)
                            {
                                break;
                            }
                            // Lines are trimmed at the start so that indented members match the
                            // StartsWith checks.
                            line = line.TrimStart();

                            // For 'Container.call(this);' the parent name is Container, which also
                            // marks this control as a container. Only the first parent call of
                            // each class is recorded.
                            if (line.IndexOf(".call(this);") != -1)
                            {
                                var tmp = line.TrimStart();
                                tmp = tmp.Substring(0, tmp.IndexOf("."));
                                if (tmp == "Container")
                                    controlInfo.IsContainer = true;
                                if (!container.ContainsKey(controlName))
                                    container.Add(controlName, tmp);
                            }

                            // A declaration line already held by any control's FunctionInfo is not
                            // registered again; that FunctionInfo is shared with this control. The
                            // match is against the first line of its Define.
                            // Inherited functions reach the control later through its parent.
                            if (line.StartsWith("this.") && line.IndexOf("= function") != -1)
                            {
                                var find = Instance.FunctionInfos.Where(x =>
                                {
                                    StringReader defineReader = new StringReader(x.Define);
                                    return defineReader.ReadLine() == line;
                                }).FirstOrDefault();
                                // A new FunctionInfo stores only this one line as its Define, so
                                // FunctionInfo.Init parses the name and parameters from that line.
                                if (find == null)
                                {
                                    FunctionInfo funcInfo = new FunctionInfo() { Define = line };
                                    controlInfo.Functions.Add(funcInfo);
                                    Instance.FunctionInfos.Add(funcInfo);
                                }
                                else
                                {
                                    controlInfo.Functions.Add(find);
                                }
                            }

                            // A Property(self statement may span several lines. Its '(' and ')'
                            // counters are reset here, and it ends on the line where the counts
                            // balance, at which point the joined text is stored for the class.
                            if (line.IndexOf("Property(self") != -1)
                            {
                                varFlag = true;
                                varStatement = new List<string>();
                                total = 0;
                                inner = 0;
                            }
                            if (varFlag)
                            {
                                total += line.Where(x => x == '(').Count();
                                inner += line.Where(x => x == ')').Count();
                                varStatement.Add(line);
                                if (total == inner)
                                {
                                    varFlag = false;
                                    valueTupleTmp.Item2.Add(string.Join("\r\n", varStatement).TrimStart());
                                }

                            }

                        }
                    }
                }
                // Links each class to its parent and copies every ancestor's functions and
                // Property statements into it. The walk up the chain stops at the first name that
                // has no recorded parent.
                foreach (var item in totalJSFuncProperys)
                {
                    string controlName = item.Item1;
                    var find = Instance.ControlInfos.Where(x => x.Name == controlName).FirstOrDefault();
                    // Parent stays null when the named parent is not a known class.
                    if (container.ContainsKey(controlName))
                    {

                        var parentName = container[controlName];
                        var parentControlInfo = Instance.ControlInfos.Where(x => x.Name == parentName).FirstOrDefault();
                        find.Parent = parentControlInfo;

                    }
                    var ancestorName = controlName;
                    while (container.ContainsKey(ancestorName))
                    {
                        var parentName = container[ancestorName];

                        var parentControlItem = totalJSFuncProperys.Where(x => x.Item1 == parentName).FirstOrDefault();


                        (string temp, List<string> temps) parentEntry = parentControlItem;
                        var templist = parentEntry.temps;
                        var parentControlName = parentEntry.temp;

                        // When the parent is not one of the classes, FirstOrDefault returns a
                        // default tuple with both parts null, and nothing is copied.
                        if (parentControlName != null||templist != null)
                        {
                            var parentControlInfos = Instance.ControlInfos.Where(x => x.Name == parentName).FirstOrDefault();
                            find.Functions.AddRange(parentControlInfos.Functions);
                            // An ancestor handled earlier in this loop already carries its own
                            // ancestors' statements, so duplicates appear here; they are removed
                            // below.
                            item.Item2.AddRange(parentControlItem.Item2);
                        }
                        ancestorName = parentName;
                    }

                    // The class's own statements come before inherited ones, so DistinctBy keeps
                    // the class's own definition when a name repeats. The key is the text from
                    // 'Property(self,' to the comma after the name, for example "Property(self,
                    // 'Width'", and it assumes each statement starts with 'Property(self,'. The
                    // list is then ordered by this key.
                    var newList = item.Item2.Distinct().ToList();
                    item.Item2.Clear();

                    newList = newList.DistinctBy(x => x.Substring(x.IndexOf("Property(self,"), x.IndexOf(",", "Property(self,".Length + 1) - x.IndexOf("Property(self,"))).OrderBy(x => x.Substring(x.IndexOf("Property(self,"), x.IndexOf(",", "Property(self,".Length + 1) - x.IndexOf("Property(self,"))).ToList();
                    item.Item2.AddRange(newList);

                    

                }
                // Across all classes, the first statement found for each property name defines the
                // single shared PropertyInfo for that name.
                var tmpPropertyInfos = totalJSFuncProperys.SelectMany(x => x.Item2).DistinctBy(x => x.Substring(x.IndexOf("Property(self,"), x.IndexOf(",", "Property(self,".Length + 1) - x.IndexOf("Property(self,"))).ToList();
                foreach (var item in tmpPropertyInfos)
                {
                    // For "Property(self, 'Width', ...", the name is the text after
                    // 'Property(self,' up to the next comma, trimmed and stripped of quotes, which
                    // gives Width.
                    var propertyName = item.Substring("Property(self,".Length, item.IndexOf(",", "Property(self,".Length + 1) - "Property(self,".Length);
                    propertyName = propertyName.TrimStart();
                    propertyName = propertyName.Replace("'", "");
                    // Names already present in PropertyInfos keep their existing entry.
                    var find = Instance.PropertyInfos.Where(x => x.Name == propertyName).FirstOrDefault();
                    if (find == null)
                    {
                        var info=new PropertyInfo() { Name = propertyName, Define = item };
                        info.Init();
                        Instance.PropertyInfos.Add(info);
                    }
                    
                }
                // Enums and global functions are parsed only now, after the scan has produced
                // their Define texts.
                foreach (var item in Instance.EnumInfos)
                {
                    item.Init();
                }
                foreach (var item in Instance.GlobalFunctionInfos)
                {
                    item.Init();
                }
                // Fills each control's Properties from its statements and records, for each
                // property, the nearest ancestor that also lists it. An ancestor's Properties are
                // filled only if its class came earlier in this loop, so the mapping depends on
                // the order of the classes in the file.
                foreach (var item in totalJSFuncProperys)
                {
                    string controlName = item.Item1;
                    var ctrlInfo = Instance.ControlInfos.Where(x => x.Name == controlName).FirstOrDefault();

                    foreach (var propertyCall in item.Item2)
                    {
                        var propertyName = propertyCall.Substring("Property(self,".Length, propertyCall.IndexOf(",", "Property(self,".Length + 1) - "Property(self,".Length);
                        propertyName = propertyName.TrimStart();
                        propertyName= propertyName.Replace("'","");
                        var find = Instance.PropertyInfos.Where(x => x.Name == propertyName).FirstOrDefault();
                        if (find != null)
                        {
                           ctrlInfo.Properties.Add(find);
                            var pare = GetInherit(ctrlInfo, find);
                            if(pare!=null)
                                ctrlInfo.PropertiesParentMapping.Add((find,pare));
                        }
                    }
                    // Init runs before the signature deduplication, because Paras are only known
                    // after parsing.
                    foreach (var func in ctrlInfo.Functions)
                    {
                        func.Init();
                    }
                    // Distinct removes repeated references. DistinctBy then keeps the first
                    // function for each name and parameter list; for SetText with text and color
                    // the key is 'SetTexttext,color'.
                    ctrlInfo.Functions = ctrlInfo.Functions.Distinct().DistinctBy(x => x.Name + string.Join(",", x.Paras.Select(a => a.Name))).ToList();
                }


            }

            // Runs whether or not Leaf.js exists. Because false sorts before true, controls
            // without 【内部】 come first, then containers, then the rest, each group ordered by name.
            Instance.ControlInfos = Instance.ControlInfos.OrderBy(x => x.Inner).ThenBy(x=>!x.IsContainer).ThenBy(x=>x.Name).ToSafeList();

            foreach (var ctrlInfo in Instance.ControlInfos)
            { 
                foreach (var func in ctrlInfo.Functions)
                {
                    // This comes after the per-class loop above, so every control's Functions list
                    // is final when ancestors are searched.
                    var pare = GetInheritFunc(ctrlInfo, func);
                    if (pare != null)
                        ctrlInfo.FunctionsParentMapping.Add((func, pare));
                }
                // Properties are ordered with non-inner first, then those mapped to an ancestor,
                // then those that have a comment, then by name.
                ctrlInfo.Properties = ctrlInfo.Properties
                .OrderBy(x => x.Inner)
                .ThenByDescending(x => ctrlInfo.PropertiesParentMapping.Where(y => y.Item1?.Name == x.Name).Any())
                .ThenBy(x=>string.IsNullOrEmpty(x.Comment))
                .ThenBy(x => x.Name).ThenBy(x=>x.Name.Length)
                .ToList();
                // Functions follow the same order as properties, without the comment key.
                ctrlInfo.Functions = ctrlInfo.Functions
                .OrderBy(x => x.Inner)
                .ThenByDescending(x => ctrlInfo.FunctionsParentMapping.Where(y => y.Item1?.Name == x.Name).Any())
                .ThenBy(x => x.Name).ThenBy(x => x.Name.Length)
                .ToList();
            }
        }

        /// <summary>
        /// Returns the nearest ancestor whose Properties list holds a property of the same name, or
        /// null if no ancestor does. For a chain Button → Control → Base where only Base lists
        /// Width, it checks Control, recurses from Control and returns Base.
        /// </summary>
        public ControlInfo GetInherit(ControlInfo controlInfo,PropertyInfo propertyInfo)
        {
             var tmp=   controlInfo.Parent;
            if(tmp!=null)
            {
                if (tmp.Properties.Where(x=>x.Name==propertyInfo.Name).Any())
                    return tmp;
                else if (tmp.Parent != null)
                    return GetInherit(tmp, propertyInfo);
            }
            return null;
        }

        /// <summary>
        /// Returns the farthest ancestor reached through an unbroken run of ancestors that all list
        /// a function of that name. For Button → Control → Base, if both Control and Base list Show
        /// the result is Base. If only Base lists Show, Control breaks the run and the result is
        /// null.
        /// </summary>
        public ControlInfo GetInheritFunc(ControlInfo controlInfo, FunctionInfo funcInfo)
        {
            var tmp = controlInfo.Parent;
            if (tmp != null)
            {
                if (tmp.Functions.Where(x => x.Name == funcInfo.Name).Any())
                {
                    if (tmp?.Parent != null)
                    {

                        var child = GetInheritFunc(tmp, funcInfo);
                        if (child == null)
                            return tmp;
                        return child;
                    }
                    else
                    {
                        return tmp;
                    }
                }
                else
                {
                    return null;
                }
               
            }
            return null;
        }
        /// <summary>
        /// Empties all five lists. They stay usable for a later SyntaxAnalysis.
        /// </summary>
        public void Dispose()
        {
            this.ControlInfos.Clear();
            this.PropertyInfos.Clear();
            this.FunctionInfos.Clear();
            this.EnumInfos.Clear();
            this.GlobalFunctionInfos.Clear();
        }

        /// <summary>
        /// Writes the five lists as arrays under fixed keys, in their current order, and overwrites
        /// the file. After SyntaxAnalysis the controls therefore appear in their sorted order.
        /// </summary>
        public void Save()
        {
            JObject jobj = new JObject();
            JArray jarr = new JArray();
            this.ControlInfos.Foreach(tmp =>
            {
                jarr.Add(tmp.Serialize());
            });
            jobj.Add(new JProperty("ControlInfos", jarr));

            jarr = new JArray();
            this.PropertyInfos.Foreach(tmp =>
            {
                jarr.Add(tmp.Serialize());
            });
            jobj.Add(new JProperty("PropertyInfos", jarr));

            jarr = new JArray();
            this.EnumInfos.Foreach(tmp =>
            {
                jarr.Add(tmp.Serialize());
            });
            jobj.Add(new JProperty("EnumInfos", jarr));

            jarr = new JArray();
            this.GlobalFunctionInfos.Foreach(tmp =>
            {
                jarr.Add(tmp.Serialize());
            });
            jobj.Add(new JProperty("GlobalFunctionInfos", jarr));

            jarr = new JArray();
            this.FunctionInfos.Foreach(tmp =>
            {
                jarr.Add(tmp.Serialize());
            });
            jobj.Add(new JProperty("FunctionInfos", jarr));

            var str = jobj.ToString();

            File.WriteAllText(savePath, str);
        }
        /// <summary>
        /// A missing file leaves everything unchanged, and malformed JSON makes JObject.Parse
        /// throw. Each saved entry updates the first live entry with the same Name, and saved
        /// entries with no match are skipped.
        /// </summary>
        public void Load()
        {
            if (!File.Exists(savePath))
                return;
            var str = File.ReadAllText(savePath);
            var jobj = JObject.Parse(str);

            if (jobj["PropertyInfos"] != null)
            {
                var jarr = jobj["PropertyInfos"] as JArray;
                foreach (var item in jarr)
                {
                    if (item["Name"] != null)
                    {
                        var name = item["Name"].ToString();
                        var propertyInfo = PropertyInfos.Where(x => x.Name == name).FirstOrDefault();
                        if (propertyInfo != null)
                        {
                            var jobjTmp = item as JObject;
                            propertyInfo.Deserialize(null,jobjTmp);
                        }
                    }
                }
            }

            if (jobj["FunctionInfos"] != null)
            {
                var jarr = jobj["FunctionInfos"] as JArray;
                foreach (var item in jarr)
                {
                    if (item["Name"] != null)
                    {
                        var name = item["Name"].ToString();
                        // Several controls can own different FunctionInfos that share one name;
                        // only the first of them in FunctionInfos receives the saved texts.
                        var funcInfo = FunctionInfos.Where(x => x.Name == name).FirstOrDefault();
                        if (funcInfo != null)
                        {
                            var jobjTmp = item as JObject;
                            funcInfo.Deserialize(null, jobjTmp);
                        }
                    }
                }
            }
            if (jobj["EnumInfos"] != null)
            {
                var jarr = jobj["EnumInfos"] as JArray;
                foreach (var item in jarr)
                {
                    if (item["Name"] != null)
                    {
                        var name = item["Name"].ToString();
                        // Enum names exist only after EnumInfo.Init has run, so a Load before that
                        // matches no enum.
                        var enumInfo = EnumInfos.Where(x => x.Name == name).FirstOrDefault();
                        if (enumInfo != null)
                        {
                            var jobjTmp = item as JObject;
                            enumInfo.Deserialize(null, jobjTmp);
                        }
                    }
                }
            }
            if (jobj["GlobalFunctionInfos"] != null)
            {
                var jarr = jobj["GlobalFunctionInfos"] as JArray;
                foreach (var item in jarr)
                {
                    if (item["Name"] != null)
                    {
                        var name = item["Name"].ToString();
                        var globalfuncInfo = GlobalFunctionInfos.Where(x => x.Name == name).FirstOrDefault();
                        if (globalfuncInfo != null)
                        {
                            var jobjTmp = item as JObject;
                            globalfuncInfo.Deserialize(null, jobjTmp);
                        }
                    }
                }
            }
            if (jobj["ControlInfos"] != null)
            {
                var jarr = jobj["ControlInfos"] as JArray;
                foreach (var item in jarr)
                {
                    if (item["Name"] != null)
                    {
                        var name = item["Name"].ToString();
                        var ctrlInfo = ControlInfos.Where(x => x.Name == name).FirstOrDefault();
                        if (ctrlInfo != null)
                        {
                            var jobjTmp = item as JObject;
                            ctrlInfo.Deserialize(null, jobjTmp);
                        }
                    }
                }
            }
        }
    }
}
