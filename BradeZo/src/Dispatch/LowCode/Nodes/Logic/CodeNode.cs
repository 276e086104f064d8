/*
 * Lets a user build a node from C# script text. The Define and Code scripts become the static
 * methods Evaluate and Action of a generated class CodeNodeNS.CodeNode_<ID>, which Roslyn
 * compiles; the result is saved under Temp and loaded from bytes. Evaluate runs after each
 * successful compile or cached load and may call AddInput and AddOutput to create pins. Each input
 * added that way subscribes actionSelf, so any change of its value reruns Action. Load must run
 * before pins are added because it creates actionSelf and action; it reuses a cached Temp dll that
 * holds the class, and otherwise compiles.
 */
using Microsoft.CSharp;
using Newtonsoft.Json;
using BradeZo.Dispatch.LowCode.Editor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using System.CodeDom.Compiler;
using BradeZo.Viewer.View;
using System.Data;
using System.Windows.Controls;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// Node whose only pins beyond the four fixed inputs and the Trace output are the ones its own
    /// Define script creates at run time.
    /// </summary>
    public class CodeNode : LowCodeNode
    {
        public override bool NotDetectID { get; set; } = true;  // 动态引脚节点，自动识别ID将出现问题
        private ValueNodeInput<string> UserName { get; set; }
        private ValueNodeInput<string> Define {  get; set; }
        private ValueNodeInput<string> Code { get; set; }
        private ValueNodeInput<object> Imports { get; set; }
        private ValueNodeOutput<string> Trace { get; set; }
        /// <summary>
        /// Assembly from the last successful compile or cached load; Compile sets it to null before
        /// deleting the old dll, so no stale methods stay reachable after a failed compile.
        /// </summary>
        public Assembly Runner { get; set; }   // 兼容接口
        public MethodInfo Evaluate { get; set; }
        public MethodInfo CodeAction { get; set; }
        public override string Name => NameDefine;
        /// <summary>
        /// actionSelf runs the compiled Action script and action recompiles from the current Define
        /// and Code; Load assigns both.
        /// </summary>
        private Action<Object, Object> actionSelf = null;
        private Action<Object, Object> action = null;
        /// <summary>
        /// Trimmed Define text last compiled or restored; while it is "" no definition has been
        /// recorded, and action then does not clear pins.
        /// </summary>
        private String definePrev = "";
        private CSharpCodeProvider codeProvider = null;

        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "自定义脚本";
        public static string FIcon { get; set; } = "\xE6FF";
        /// <summary>
        /// In this static initializer MethodBase.GetCurrentMethod().DeclaringType is CodeNode, so
        /// the endpoint properties come from this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        public class Globals
        {
            public LowCodeNode Node;
            public List<object> Param;
        }

        private static Assembly currentAssembly = Assembly.GetExecutingAssembly();
        /// <summary>
        /// Joined by GenerateReferenceAssembliesFolderPath into paths such as Program Files
        /// (x86)\Reference Assemblies\Microsoft\Framework\.NETFramework\V4.7.2\.
        /// </summary>
        private static string libVersion = "V4.7.2";
        private static string frameworkDir1 = "\\Reference Assemblies\\Microsoft\\Framework\\.NETFramework\\";
        private static string frameworkDir2 = "\\Reference Assemblies\\Microsoft\\Framework\\";

        // 脚本调用方式：
        // 第一种
        // node.Input0.Value
        // node.Output0.Value = 0
        // 订阅时属性改变
        // 第二种
        // this["Input0"]
        // this["Output0"] = 0
        // 主动读取
        public object this[string name]
        {
            get
            {
                // dynamic reads Value from whichever generic pin type matches without naming T.
                // Inputs are searched before outputs, and an unknown name yields null.
                dynamic Input = Inputs.Where(x => x.Name == name).FirstOrDefault();
                if (Input != null)
                {
                    return Input.Value;
                }
                dynamic Output = Outputs.Where(x => x.Name == name).FirstOrDefault();
                if (Output != null)
                {
                    return Output.Value;
                }
                return null;
            }
            set
            {
                // Writes every pin with that name and ignores unknown names; AddInput and
                // AddOutput refuse a name used on either side, so a script pin matches at most
                // one.
                dynamic Input = Inputs.Where(x => x.Name == name).FirstOrDefault();
                if (Input != null)
                {
                    Input.Value = value;
                }
                dynamic Output = Outputs.Where(x => x.Name == name).FirstOrDefault();
                if (Output != null)
                {
                    Output.Value = value;
                }
            }
        }

        /// <summary>
        /// Example: a call at 12:03:04.567 with "hi" sets Trace to "03:04:567&gt; hi"; each call
        /// replaces the previous text.
        /// </summary>
        public void trace(string str)
        {
            // 向调试输出引脚打印日志
            Trace.Value = String.Format("{0}> {1}", DateTime.Now.ToString("mm:ss:fff"), str);
        }
        /// <summary>
        /// Returns false without adding when the name is already used by any input or output, fixed
        /// pins such as "代码" included. The new pin has no value editor.
        /// </summary>
        public bool AddInput<T>(string name)
        {
            InputEndpoint Output = Inputs.Where(x => x.Name == name).FirstOrDefault();
            if (Output != null)
            {
                return false;
            }
            OutputEndpoint Output2 = Outputs.Where(x => x.Name == name).FirstOrDefault();
            if (Output2 != null)
            {
                return false;
            }
            ValueNodeInput<T> input = new ValueNodeInput<T>
            {
                Name = name,
                Editor = null
            };
            // Pins are added on the UI thread, where the node view builds their views; the wait
            // keeps the name checks above in step with the list.
            ThreadInvoker.Instance.RunByUiThread(() => InputsAdd(input)).Wait();
            // From here any change of this input's value runs Action. actionSelf exists only after
            // Load, so this is meant to be called from the Define script that Evaluate runs.
            input.WhenAnyValue(x => x.Value).Subscribe(actionSelf, true);
            return true;
        }

        /// <summary>
        /// Same name rule as AddInput, but outputs are not subscribed; scripts write them through
        /// their Value or through the indexer.
        /// </summary>
        public bool AddOutput<T>(string name)
        {
            InputEndpoint Output = Inputs.Where(x => x.Name == name).FirstOrDefault();
            if (Output != null)
            {
                return false;
            }
            OutputEndpoint Output2 = Outputs.Where(x => x.Name == name).FirstOrDefault();
            if (Output2 != null)
            {
                return false;
            }
            ValueNodeOutput<T> input = new ValueNodeOutput<T>
            {
                Name = name,
                Editor = null
            };
            ThreadInvoker.Instance.RunByUiThread(() => OutputsAdd(input)).Wait();
            return true;
        }
        /// <summary>
        /// Removes every script-made pin and keeps the four fixed inputs and Trace, so a changed
        /// definition starts from the fixed layout.
        /// </summary>
        public void ClearAllIO()
        {
            // Iterates over a snapshot because removing pins changes the collection being walked.
            var inputs = Inputs.ToList();
            foreach (var input in inputs)
            {
                if (input == Code || input == Imports || input == Define || input == UserName)
                    continue;
                // Unsubscribing before removal keeps a removed pin from running Action again.
                input.WhenAnyValue("Value").UnSubscribe(actionSelf);
                ThreadInvoker.Instance.RunByUiThread(() => InputsRemove(input)).Wait();
            }
            var outputs = Outputs.ToList();
            foreach (var output in outputs)
            {
                if (output == Trace)
                    continue;
                ThreadInvoker.Instance.RunByUiThread(() => OutputsRemove(output)).Wait();
            }
        }
        public CodeNode()
        {
            // Sets the help text and builds the fixed pins. Editors hold the stored values that
            // Load later copies into the pin values.
            Helper = Assist.Append(new Assist.HelperInfo(), "该功能块可用于自定义设计功能块，支持自定义设计功能块输入、输出引脚，以及通过脚本代码编写功能块的需求功能实现，可灵活扩充实现业务功能需求").ToString();
            UserName = new ValueNodeInput<string> { Name = "名称", Editor = new EditorTextBoxVM() };
            Define = new ValueNodeInput<string> { Name = "引脚定义", Editor = new EditorCodeVM(), ShowValuePreview = false, HiddenWhenFreeze = true };
            Trace = new ValueNodeOutput<string> { Name = "调试输出", FIcon = "\xE7B1", FIconColor = CoreHelper.ToBrush("#f0f000") };
            Code = new ValueNodeInput<string> { Name = "代码", Editor = new EditorCodeVM(), ShowValuePreview = false, HiddenWhenFreeze = true };
            Imports = new ValueNodeInput<object> { Name = "命名空间", Editor = new EditorListBoxVM(), ShowValuePreview = false, HiddenWhenFreeze = true };
            // Compile turns every item of this list into a using directive, regardless of which
            // one is selected.
            Imports.Editor.Items = new ObservableCollection<string> { "System", "System.IO", "System.Linq", "System.Collections.Generic", "System.Text", "System.Net", "System.Threading"
                        , "System.Collections.ObjectModel", "System.ComponentModel", "Microsoft.CSharp", "BradeZo", "BradeZo.Model", "BradeZo.PublicAPI",
                        "BradeZo.Dispatch", "BradeZo.Model.Navigation", "BradeZo.Dispatch.LowCode", "BradeZo.Dispatch.LowCode.Nodes",
                        "BradeZo.Dispatch.LowCode.Nodes.Logic" };
            InputsAdd(UserName);
            InputsAdd(Define);
            InputsAdd(Code);
            InputsAdd(Imports);
            OutputsAdd(Trace);
        }
        public override void Load()
        {
            // Exceptions from the script are swallowed, so a failing Action leaves outputs as they
            // were and shows nothing.
            actionSelf = (object obj, object val) => {
                try
                {
                    var result = CodeAction.Invoke(null, new object[] { this });
                }
                catch (System.Exception e)
                {
                }
            };
            // 读取引脚配置，生成设置和输出引脚
            action = (object obj, object val) => {

                // No recompiling while Global.Instance.Loading is set.
                if (Global.Instance.Loading)
                    return;
                // Both texts must be non-null; otherwise nothing is compiled.
                if (Code.Value != null && Define.Value != null)
                {
                    string resultMessage;
                    string define = Define.Value;
                    string code = Code.Value;
                    // 清除旧引脚
                    define = define.TrimEnd(' ');
                    // Pins are cleared only when the definition changed and an earlier one was
                    // recorded. Load records the restored definition, so a code edit keeps the
                    // restored pins and a definition edit rebuilds them.
                    if (define != definePrev && definePrev != "")
                        ClearAllIO();
                    definePrev = define.TrimEnd(' ');
                    // The class name comes from ID, so each node compiles into its own Temp dll.
                    if (!Compile("CodeNode_" + ID.ToString(), define, code, out resultMessage))
                    {
                        // The error text goes to the UI thread and is shown in red.
                        ThreadInvoker.Instance.RunByUiThread(() => {
                            Global.ShowMessage(resultMessage, "#f00000");
                        });
                    }
                    else
                        actionSelf.Invoke(null, null);
                }
            };
            // Subscribed before the stored values are copied in below.
            Code.WhenAnyValue(x => x.Value).Subscribe(action, true);
            // 编译脚本，实例化定义的引脚
            string classname = "CodeNode_" + ID.ToString();
            Code.Value = (Code.Editor.Value).To<string>();
            Define.Value = (Define.Editor.Value).To<string>();
            definePrev = (Define.Value ?? "").TrimEnd(' ');
            Imports.Value = Imports.Editor.Value;
            // True only when a cached Temp dll exists and contains the expected class.
            if (LoadCodeDll(classname))
            {
                // An empty definition discards the cached dll and clears the methods, so no pins
                // are rebuilt.
                if (string.IsNullOrWhiteSpace(Define.Value))
                {
                    Runner = null;
                    Evaluate = null;
                    CodeAction = null;
                    File.Delete(Associate.GetApplicationDirectory() + "\\Temp\\" + classname + ".dll");
                }
                else
                {
                    if (Runner != null)
                    {
                        // Running Evaluate on the cached assembly recreates the script pins
                        // without recompiling; Action is not run at this point.
                        Evaluate = Runner.GetType("CodeNodeNS." + classname).GetMethod("Evaluate");
                        CodeAction = Runner.GetType("CodeNodeNS." + classname).GetMethod("Action");
                        try
                        {
                            var result = Evaluate.Invoke(null, new object[] { this });
                        }
                        catch (System.Exception e)
                        {
                        }
                    }
                }
            }
            else
            {
                // With no usable cache the node compiles, and Compile runs Evaluate itself; Action
                // is not run here either.
                if (Code.Value != null && Define.Value != null)
                {
                    string resultMessage;
                    string define = Define.Value;
                    string code = Code.Value;
                    if (!Compile("CodeNode_" + ID.ToString(), define, code, out resultMessage))
                    {
                        ThreadInvoker.Instance.RunByUiThread(() => {
                            Global.ShowMessage(resultMessage, "#f00000");
                        });
                    }
                }
            }
            // Define is subscribed last, after definePrev holds the restored text, with false
            // where Code used true.
            Define.WhenAnyValue(x => x.Value).Subscribe(action, false);
        }

        /// <summary>
        /// Removes the Action subscription from each input except Code, Imports and Define.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            var inputs = Inputs.ToList();
            foreach (var input in inputs)
            {
                if (input == Code || input == Imports || input == Define)
                    continue;
                input.WhenAnyValue("Value").UnSubscribe(actionSelf);
            }
        }
        /// <summary>
        /// Returns true and sets Runner, Evaluate and CodeAction on success; returns false with
        /// resultMessage listing the compiler errors.
        /// </summary>
        public bool Compile(string name, string define, string code, out string resultMessage)
        {
            // The previous dll and its methods are dropped first, so a failed compile leaves no
            // earlier script callable.
            if (File.Exists(Associate.GetApplicationDirectory() + "\\Temp\\" + name + ".dll"))
            {
                // 先释放已占用的dll文件
                Runner = null;
                Evaluate = null;
                CodeAction = null;
                File.Delete(Associate.GetApplicationDirectory() + "\\Temp\\" + name + ".dll");
            }
            resultMessage = "";
            //实例化c#代码编译器
            codeProvider = new CSharpCodeProvider();
            CompilerParameters results = new CompilerParameters();
            results.GenerateExecutable = false;   //仅编译成dll不编译exe
            results.TempFiles.KeepFiles = false;  //产生的临时文件是否保存
            results.GenerateInMemory = true;      //编译生成的文件是在内存中还是硬盘，是否产生可执行文件
            results.IncludeDebugInformation = false;   //是否包含调试信息
            results.OutputAssembly = Associate.GetApplicationDirectory() + "\\Temp\\" + name + ".dll";  // 输出结果
            results.CompilerOptions = " /out:" + results.OutputAssembly + " /optimize"; //设置可执行的程序路径和文件名
            List<string> usingList = new List<string>();
            // 载入源码头文件
            foreach (string str in Imports.Editor.Items)
            {
                usingList.Add(string.Format("using {0};", str));
            }
            string usings = string.Join("\r\n", usingList);
            // 包装源码
            string strOutput = "namespace CodeNodeNS{" + Environment.NewLine +
                       "  public class " + name + "{" + Environment.NewLine +
                       "    public static object Evaluate(CodeNode node){" + Environment.NewLine +
                       define + Environment.NewLine + "      return null;" + Environment.NewLine +
                       "    }" + Environment.NewLine +
                       "    public static object Action(CodeNode node){" + Environment.NewLine +
                       code + Environment.NewLine + "      return null;" + Environment.NewLine +
                       "    }" + Environment.NewLine +
                       "  }" + Environment.NewLine +
                       "}";
            StringBuilder sCSCode = new StringBuilder();
            // The usings are placed before the namespace, so they apply to the whole file.
            sCSCode.Append(usings);
            sCSCode.Append(strOutput);
            strOutput = sCSCode.ToString();
            //设置编译参数
            results.ReferencedAssemblies.Add(currentAssembly.Location); // 添加对当前语言执行所在程序集的引用
            string netFrameworkDir = GenerateReferenceAssembliesFolderPath();
            string netCustomDir = Associate.GetApplicationDirectory() + "\\lib\\";
            // net 主库
            string[] sdlls = { "System.dll" ,"System.Core.dll", "System.Windows.Forms.dll", "System.ServiceModel.dll", "System.ServiceModel.Web.dll"
                          , "System.Runtime.Serialization.dll" , "WindowsBase.dll", "PresentationFramework.dll"
                          , "System.Xaml.dll", "PresentationCore.dll", "System.Drawing.dll", "Microsoft.CSharp.dll" };
            foreach(string sdll in sdlls)
            {
                if (File.Exists(netFrameworkDir + sdll))
                {
                    results.ReferencedAssemblies.Add(netFrameworkDir + sdll);
                }
            }
            // 三方库
            string[] cdlls = { "Newtonsoft.Json.dll" };
            foreach (string cdll in cdlls)
            {
                if (File.Exists(netCustomDir + cdll))
                {
                    results.ReferencedAssemblies.Add(netCustomDir + cdll);
                }
            }
            // 开始编译
            // CodeDom's CSharpCodeProvider cannot compile on .NET, so Roslyn compiles the same
            // source to OutputAssembly, against the assemblies the program has loaded.
            var (crErrors, crAssembly) = CompileWithRoslyn(name, strOutput, results.OutputAssembly);
            // The message is a header line followed by one line per error, each ending in \r\n.
            if (crErrors.Count > 0)
            {
                resultMessage = "表达式编译不通过！\r\n";
                for (int i = 0; i < crErrors.Count; i++)
                {
                    resultMessage += crErrors[i] + "\r\n";
                } 
                // Clears Runner and removes any dll at this path after a failed compile.
                if (File.Exists(Associate.GetApplicationDirectory() + "\\Temp\\" + name + ".dll"))
                {
                    // 先释放已占用的dll文件
                    Runner = null;
                    File.Delete(Associate.GetApplicationDirectory() + "\\Temp\\" + name + ".dll");
                }
                return false;
            }
            else
            {
                Runner = crAssembly;
                // 在需要反射调用的地方，首先取出需要反射调用的对象
                Type t = Runner.GetType("CodeNodeNS." + name);
                Evaluate = t.GetMethod("Evaluate");
                CodeAction = t.GetMethod("Action");
                try
                {
                    // Runs the Define script now so its pins exist before Action runs; its
                    // exceptions are swallowed like Action's.
                    var result = Evaluate.Invoke(null, new object[] { this });
                }
                catch (System.Exception e)
                {
                }
                return true;
            }
        }

        /// <summary>
        /// Returns true when Temp holds a dll for this name that contains the class
        /// CodeNodeNS.&lt;name&gt;, leaving Runner set to it.
        /// </summary>
        public bool LoadCodeDll(string name)
        {
            string dllPachAbstract = Associate.GetApplicationDirectory() + "\\Temp\\" + name + ".dll";
            if (File.Exists(dllPachAbstract))
            {
                try
                {
                    //先载入到内存字节流 
                    Runner = Assembly.Load(File.ReadAllBytes(dllPachAbstract));
                    Type t = Runner.GetType("CodeNodeNS." + name);
                    // A dll without the expected class is stale; it is deleted and false is
                    // returned, so the caller compiles afresh.
                    if (t == null)
                    {
                        Runner = null;
                        File.Delete(dllPachAbstract);
                        return false;
                    }
                    return true;
                }
                catch
                {
                    // A read or load failure returns false but keeps the file.
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Compiles source into a library written to outputPath and returns the compiler errors,
        /// or none and the loaded assembly.
        /// </summary>
        private static (List<string>, Assembly) CompileWithRoslyn(string name, string source, string outputPath)
        {
            // References every loaded assembly that has a file on disk, since dynamic or in-memory
            // assemblies have none; scripts can therefore use any type the program has loaded.
            var references = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                .Select(a => Microsoft.CodeAnalysis.MetadataReference.CreateFromFile(a.Location));
            var compilation = Microsoft.CodeAnalysis.CSharp.CSharpCompilation.Create(name,
                new[] { Microsoft.CodeAnalysis.CSharp.CSharpSyntaxTree.ParseText(source) }, references,
                new Microsoft.CodeAnalysis.CSharp.CSharpCompilationOptions(Microsoft.CodeAnalysis.OutputKind.DynamicallyLinkedLibrary, optimizationLevel: Microsoft.CodeAnalysis.OptimizationLevel.Release));
            using var dllStream = new MemoryStream();
            var emit = compilation.Emit(dllStream);
            // Only diagnostics of severity Error count, so warnings do not stop the build.
            var errors = emit.Diagnostics.Where(d => d.Severity == Microsoft.CodeAnalysis.DiagnosticSeverity.Error).Select(d => d.ToString()).ToList();
            if (errors.Count > 0) return (errors, null);
            // Creates the Temp folder if it is missing before the dll is written.
            Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
            File.WriteAllBytes(outputPath, dllStream.ToArray());
            // Loads from the same bytes, as LoadCodeDll does, so the written file stays unlocked.
            return (errors, Assembly.Load(dllStream.ToArray()));
        }
        /// <summary>
        /// 获取.net引用的Assemblies文件夹
        /// </summary>
        /// <returns></returns>
        public static string GenerateReferenceAssembliesFolderPath()
        {
            // Looks first under the .NETFramework subfolder, then directly under Framework, each
            // with the V4.7.2 folder appended.
            string packageFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

            string framewrokV = packageFolderPath + frameworkDir1;
            string lowest = framewrokV + libVersion + "\\";

            string framewrokV2 = packageFolderPath + frameworkDir2;
            string lowest2 = framewrokV2 + libVersion + "\\";

            if (Directory.Exists(lowest)) return lowest;
            else if (Directory.Exists(lowest2)) return lowest2;
            // Returns an empty string when neither folder exists.
            return "";
        }
    }
}
