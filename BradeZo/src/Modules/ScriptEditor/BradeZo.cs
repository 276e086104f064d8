/*
 * Compiles and runs script projects. Each project is a folder that holds a project.config JSON
 * file. LoadConfig reads that file, creating it when absent, and remaps reference files that have
 * gone missing by looking up their name. CreateCompiler collects the folder's files, compiles them
 * through CompilerAsset.Compile into a DLL under Temp, and records diagnostics in a CompilerInfo
 * kept in the static CompilerInfoList. RunMethod looks up that entry, creates an instance of
 * BradeZo.<project> from the loaded assembly and runs a method on a background thread. AbortMethod
 * calls Kill and stops the thread. Both therefore need CreateCompiler or LookUpCompilerInfo to
 * have registered the entry first.
 */
using Microsoft.CodeAnalysis;
using Newtonsoft.Json;
using BradeZo.PublicAPI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BradeZo.Model;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// Pairs a file path with the full text read from it; CreateCompiler builds one for each
    /// readable file and passes the list to the compiler.
    /// </summary>
    public class CodeFileType
    {
        public string FilePath { get; set; }
        public string Data { get; set; }
    }

    
    public class CodeCompiler
    {



        /// <summary>
        /// An empty string is the sentinel for a missing file, and LoadConfig tests for exactly
        /// that value.
        /// </summary>
        public static string CheckAssembly(AssemblyReference assemblyRef)
        {
            if (!File.Exists(assemblyRef.FilePath))
                return "";
            else
                return assemblyRef.FilePath;
        }

        /// <summary>
        /// selectPath may be either the project folder or the config file itself; action runs only
        /// when the config file was absent at entry, and it runs whether or not the template was
        /// written.
        /// </summary>
        public static ProjectConfigClass LoadConfig(string selectPath, bool createAutoWhenEmpty = false, Action action = null)
        {
            if (selectPath == "") return null;
            ProjectConfigClass config = null;
            // Example: D:\Scripts\Demo becomes D:\Scripts\Demo\project.config, while a path
            // already ending in \project.config is used unchanged.
            string configPath = selectPath.EndsWith("\\project.config") ? selectPath : selectPath + "\\project.config";
            if (!File.Exists(configPath))
            {
                if(createAutoWhenEmpty)
                  System.Windows.MessageBox.Show("未找到配置文件，将按照模板自动生成!");
                var newconfig = new ProjectConfigClass();
                string text = JsonConvert.SerializeObject(newconfig, Formatting.Indented);
                // A failed write is ignored here; the second existence check below then returns
                // null.
                try
                {
                    System.IO.File.WriteAllText(configPath, text);
                }
                catch { }
                action?.Invoke();
            }
            if (!File.Exists(configPath))
                return null;
            string config_json = System.IO.File.ReadAllText(configPath);
            config = JsonConvert.DeserializeObject<ProjectConfigClass>(config_json);
            // When the user answers No, config stays as deserialized (null or with no references)
            // and processing continues with it.
            if (config == null || config.Collections.Count == 0)
            {
                if (System.Windows.MessageBox.Show(@"未找到项目配置，或者配置不包含任何引用，是否新建一个配置", "询问", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    config = new ProjectConfigClass();
                    // Example: a selectPath of D:\Scripts\Demo gives the name Demo, but passing
                    // the config file path itself gives project.
                    config.Name = System.IO.Path.GetFileNameWithoutExtension(selectPath);
                    config.IsEnable = true;
                    config.LibVersion = "net6.0";
                    config.Collections = CompilerAsset.GetDefaultAssembliesInfo();
                    string configJson = Newtonsoft.Json.JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                    System.IO.File.WriteAllText(configPath, configJson);
                }
            }
            if (config != null)
            {
                bool hasMissingRef = false;
                List<string> missRefList = new List<string>();
                // Replacements are recorded with their index and applied after the loop instead of
                // being written into the collection while it is being enumerated.
                List<(int, AssemblyReference)> changeList = new List<(int, AssemblyReference)>();
                int index = 0;
                foreach (var fref in config.Collections.ReferenceAssCollection)
                {
                    if (CheckAssembly(fref) == "")
                    {
                        AssemblyReference remap = RemapAssemblies(fref.Name);
                        if (remap == null)
                        {
                            // Only references that neither exist on disk nor match any known
                            // collection by name are flagged; remapped ones are replaced outright.
                            fref.Miss = true;
                            missRefList.Add(fref.FilePath);
                            hasMissingRef = true;
                        }
                        else
                        {
                            changeList.Add((index, remap));
                        }
                    }
                    index++;
                }
                // The config is written back only when at least one reference was remapped;
                // missing references alone never trigger a save.
                if(changeList.Count > 0)
                {
                    foreach (var v in changeList)
                    {
                        config.Collections.ReferenceAssCollection[v.Item1] = v.Item2;
                    }
                    config.ProjectPath = selectPath;
                    config.Save();
                }

                if (hasMissingRef)
                {
                    var filesStr = string.Join("\r\n", missRefList);
                    System.Windows.MessageBox.Show($"未能找到以下引用文件:\r\n\r\n{filesStr}" + "\r\n\r\n可能修改了引用文件夹（通常是复制项目发送给别人导致）或与系统环境有关，请尝试重新添加引用文件！");
                }
            }
            // ProjectPath is set on every returned config, including ones that were not saved.
            if (config != null)
                config.ProjectPath = selectPath;
            return config;
        }

        /// <summary>
        /// Searches the DotNet, Lib and Local collections in that order by exact name, and the
        /// first hit wins.
        /// </summary>
        public static AssemblyReference RemapAssemblies(string refName)
        {
            AssemblyReference ret = null;
            ret = CompilerAsset.AssemblyReferenceCollection_DotNet.ReferenceAssCollection.Where(x => x.Name == refName).FirstOrDefault();
            if(ret != null) return ret;
            ret = CompilerAsset.AssemblyReferenceCollection_Lib.ReferenceAssCollection.Where(x => x.Name == refName).FirstOrDefault();
            if (ret != null) return ret;
            ret = CompilerAsset.AssemblyReferenceCollection_Local.ReferenceAssCollection.Where(x => x.Name == refName).FirstOrDefault();
            if (ret != null) return ret;
            return null;
        }
        /// <summary>
        /// Recursive search of selectPath. The config's own filter runs first, then fixed
        /// exclusions. The Contains checks match anywhere in the full path, so a folder named .git
        /// excludes everything beneath it. A path such as C:\x.locked\a.cs is also dropped by the
        /// .lock test. The EndsWith checks only look at the extension. Other text files, such as
        /// .json, are kept and later read as source.
        /// </summary>
        public static string[] GetFilesOnConfigRule(ProjectConfigClass config, string selectPath)
        {
            List<string> flist = new List<string>();
            foreach (var f in System.IO.Directory.GetFiles(selectPath, "*.*", System.IO.SearchOption.AllDirectories))
            {
                if (config.IsFilterFile(f))
                    continue;
                if (f.Contains(".git"))
                    continue;
                if (f.Contains(".pdb"))
                    continue;
                if (f.Contains(".vsix"))
                    continue;
                if (f.Contains(".lock"))
                    continue;
                if (f.Contains(".vsidx"))
                    continue;
                if (f.EndsWith(".csproj"))
                    continue;
                if (f.EndsWith(".suo"))
                    continue;
                if (f.EndsWith(".sln"))
                    continue;
                if (f.EndsWith(".dll"))
                    continue;
                if (f.EndsWith(".cstmp"))
                    continue;
                if (f.EndsWith(".tss"))
                    continue;
                flist.Add(f);
            }
            return flist.ToArray();
        }

        /// <summary>
        /// The overloads narrow by name and path and run mode, by name and path in any mode, or by
        /// name only; each returns the first match in list order, or null.
        /// </summary>
        public static CompilerInfo GetCompilerInfo(string dir, string path, bool isRunMode = true)
        {
            foreach (var v in CompilerInfoList)
            {
                if (v.Name == dir && v.FullPath == path && v.IsRunMode == isRunMode)
                    return v;
            }
            return null;
        }
        public static CompilerInfo GetCompilerInfo(string dir, string path)
        {
            foreach (var v in CompilerInfoList)
            {
                if (v.Name == dir && v.FullPath == path)
                    return v;
            }
            return null;
        }
        public static CompilerInfo GetCompilerInfo(string name)
        {
            foreach (var v in CompilerInfoList)
            {
                if (v.Name == name)
                    return v;
            }
            return null;
        }

        /// <summary>
        /// Shared by all compile, run and abort calls; CreateCompiler and LookUpCompilerInfo are
        /// the only methods shown that add to it.
        /// </summary>
        public static ObservableCollection<CompilerInfo> CompilerInfoList = new ObservableCollection<CompilerInfo>();
        /// <summary>
        /// Compiles with forceCompile set, then runs the main method only when the compile result
        /// is empty or equals the given message; any other message is returned without running.
        /// </summary>
        public static async Task<string> RunScript(string project, string path)
        {
            string ret = CodeCompiler.CreateCompiler(project, path, true, true);
            if (ret == "脚本项目已经运行。" || ret == "")
            {
                ret = await CodeCompiler.RunMainMethod(project, path, true);
                return ret;
            }
            else
                return ret;
        }
        /// <summary>
        /// Declared async void, so callers cannot await completion or observe exceptions; each live
        /// script is stopped in turn, awaiting one abort before the next.
        /// </summary>
        public static async void KillAllScript()
        {
            foreach (var info in CompilerInfoList)
            {
                if (info != null)
                {
                    if (info.IsThreadRunning)
                    {
                        await CodeCompiler.AbortMainMethod(info.Name, info.FullPath, true);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the registered run-mode entry, or builds one whose config loads and registers it
        /// without compiling; a config that fails to load yields null and nothing is registered.
        /// </summary>
        public static CompilerInfo LookUpCompilerInfo(string project, string path)
        {
            var info = GetCompilerInfo(project, path, true);
            if (info != null)
            {
                return info;
            }
            else
            {
                info = new CompilerInfo(project, path, true);
                // 载入配置文件
                info.Config = CodeCompiler.LoadConfig(info.ConfigPath);
                if (info.Config == null)
                {
                    return null;
                }
                else
                {
                    CompilerInfoList.Add(info);
                    return info;
                }
            }
        }

        /// <summary>
        /// Returns an empty string on success or a message otherwise. forceCompile is compared with
        /// false, so both true and null bypass the IsEnable check. dllPathSet and pdbPathSet
        /// override the default Temp output paths.
        /// </summary>
        public static string CreateCompiler(string project, string path, bool isRunMode = true , bool? forceCompile = false, string dllPathSet = null, string pdbPathSet = null)
        {
            var info = GetCompilerInfo(project, path, isRunMode);
            if (info != null)
            {
                if (info.IsThreadRunning) 
                    return "脚本项目已经运行";
            }
            bool tag_create = false;

            if (info == null)
            {
                // A new entry is only added to CompilerInfoList at the end, after compilation is
                // attempted, and it is added even when compilation fails.
                tag_create = true;
                info = new CompilerInfo(project, path, isRunMode);
                // Folder and config existence are checked only for new entries; an existing entry
                // goes straight to reloading its config.
                if (!System.IO.Directory.Exists(info.FullPath))
                    return "文件夹不存在！";
                if (!System.IO.File.Exists(info.ConfigPath))
                    return "配置文件不存在！";
            }

            // 载入配置文件
            info.Config = CodeCompiler.LoadConfig(info.ConfigPath);

            // The config is reloaded on every call, so edits to project.config take effect at the
            // next compile.
            if (info.Config == null)
            {
                return "配置文件错误！";
            }
            else
            {
                if (forceCompile == false && !info.Config.IsEnable)
                    return "不启用该脚本";
                info.Allfiles = CodeCompiler.GetFilesOnConfigRule(info.Config, info.FullPath);
                List<CodeFileType> cflist = new List<CodeFileType>();
                foreach (var file in info.Allfiles)
                {
                    // Files that vanish between listing and reading, or fail to read, are skipped
                    // silently rather than failing the compile.
                    if (!File.Exists(file))
                    {
                        continue;
                    }
                    try
                    {
                        cflist.Add(new CodeFileType() { FilePath = file, Data = System.IO.File.ReadAllText(file) });
                    }catch { }
                }

                // Example: with base directory C:\App\ and project Demo, the output is
                // C:\App\Temp\Demo.dll. That Temp folder is the one AssemblyCacheAsset.Add looks
                // for.
                var dllPath = dllPathSet == null ? AppDomain.CurrentDomain.BaseDirectory + "Temp" + Path.DirectorySeparatorChar + project + ".dll" : dllPathSet;
                var pdbPath = pdbPathSet == null ? AppDomain.CurrentDomain.BaseDirectory + "Temp" + Path.DirectorySeparatorChar + project + ".pdb" : pdbPathSet;
                // Cleared before compiling so the list only holds diagnostics from this compile.
                info.ResultInfo.Clear();
                // 编译脚本
                var data = BradeZo.Modules.ScriptEditor.CompilerAsset.Compile(project, cflist, out List<string> resList, dllPath, pdbPath, info.Config.Collections.ToInfoList,null, (IEnumerable<Microsoft.CodeAnalysis.Diagnostic> d) =>
                {
                    // Any diagnostic passed to the callback marks the compile as failed in Res.
                    // Lines are stored 1-based because Roslyn line positions start at 0. The
                    // severity cast relies on ResultType following Roslyn's DiagnosticSeverity
                    // order.
                    if (d.Count() > 0)
                    {
                        info.Res = "编译不通过！\r\n";
                        BradeZo.Model.SLogHelper.SLogCreate($"{project} 脚本编译失败", SLogTypeEnum.Error, SLogSourceEnum.Script);
                        foreach (var v in d.OrderBy(o => o.Location.GetLineSpan().StartLinePosition.Line))
                        {
                            var loc = v.Location;
                            var position = loc.GetLineSpan().StartLinePosition;
                            info.ResultInfo.Add(new CompileResult(v.GetMessage(), info.Name,loc?.SourceTree?.FilePath,position.Line + 1, (CompileResult.ResultType)v.Severity));
                        }
                    }
                    else
                        info.Res = "";
                });
                // On success Res is cleared even if the callback set it, and the resulting
                // assembly infos replace any earlier list.
                if (data.Item1)
                {
                    BradeZo.Model.SLogHelper.SLogCreate($"{project} 脚本编译成功", SLogTypeEnum.Info, SLogSourceEnum.Script);
                    info.Res = "";
                    info.AssemblyInfoList = data.Item4;
                }
                if (tag_create) CompilerInfoList.Add(info);
                return info.Res;
            }
        }

        /// <summary>
        /// By convention the entry point is BradeZo.&lt;project&gt;.Main, for example
        /// BradeZo.Demo.Main.
        /// </summary>
        public static async Task<string> RunMainMethod(string project, string path, bool runMode)
        {
            // An empty string from RunMethod means the thread was started; anything else is the
            // failure reason that gets logged.
            var ret = await RunMethod(project, path, "BradeZo." + project, "Main", runMode);
            if (ret != "")
                BradeZo.Model.SLogHelper.SLogCreate($"{project} 脚本运行失败,原因:{ret}", SLogTypeEnum.Error, SLogSourceEnum.Script);
            else
                BradeZo.Model.SLogHelper.SLogCreate($"{project} 脚本运行成功", SLogTypeEnum.Info, SLogSourceEnum.Script);
            return ret;
        }
        public static async Task<bool> AbortMainMethod(string project, string path, bool runMode)
        {
            // Stops the script by calling its Kill method on the stored instance of
            // BradeZo.<project>.
            var ret = await AbortMethod(project, path, "BradeZo." + project, "Kill", runMode);
            if (!ret)
                BradeZo.Model.SLogHelper.SLogCreate($"{project} 脚本终止失败", SLogTypeEnum.Error, SLogSourceEnum.Script);
            else
                BradeZo.Model.SLogHelper.SLogCreate($"{project} 脚本终止成功", SLogTypeEnum.Info, SLogSourceEnum.Script);
            return ret;
        }

        /// <summary>
        /// Returns true without calling anything when no live thread exists. Otherwise it calls
        /// methodName on the stored instance, clears RunInstance and stops the thread. If an
        /// exception occurs, it shows the message, still tries to stop the thread, and returns
        /// false.
        /// </summary>
        public static async Task<bool> AbortMethod(string project, string path, string fullName, string methodName, bool runMode)
        {
            var info = GetCompilerInfo(project, path, runMode);
            // The assembly is looked up by project name through the loader, not taken from the
            // entry's AssemblyInfoList.
            var ass = Global.Instance.PCLoaderGlobal.SearchAssemblyFromCodeName(project);
            if (info == null || ass == null)
                return false;
            Type type = ass.GetType(fullName);
            if (type == null)
                return false;
            var Methinfo = type.GetMethod(methodName);
            if (info.RunThread != null && info.RunThread.IsAlive)
                PublicAPI.Tools.trace("Kill the script [{0}]", project);
            else
                return true;
            try
            {
                if (Methinfo != null)
                {
                    // The method is only called when an instance from a previous RunMethod is
                    // still stored, so a second abort does not call Kill again.
                    if (info.RunInstance != null)
                    {
                        Methinfo.Invoke(info.RunInstance, null);
                        info.RunInstance = null;
                    }
                }
                return await AbortThread(info);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                try
                {
                    await AbortThread(info);
                }
                catch { }

                return false;
            }
        }
        /// <summary>
        /// Requires a public parameterless constructor. A new instance is created on every call and
        /// stored in RunInstance before the method lookup, so the stored instance is replaced even
        /// when the method is then not found. The return value is empty as soon as the thread
        /// starts, not when the method finishes.
        /// </summary>
        public static async Task<string> RunMethod(string project, string path, string fullName, string methodName, bool runMode)
        {
            var info = GetCompilerInfo(project, path, runMode);
            var ass = Global.Instance.PCLoaderGlobal.SearchAssemblyFromCodeName(project);
            if (info == null || ass == null)
                return "编译未通过，无法运行";
            Type type = ass.GetType(fullName);
            if (type == null)
                return "找不到对应的类";

            ConstructorInfo constructorInfo = type.GetConstructor(new Type[0]);
            if (constructorInfo == null)
                return "找不到对应的构造函数";
            object instance = null;
            try
            {
                instance = constructorInfo.Invoke(new object[] { });
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message + Environment.NewLine + e.InnerException.Message);
                instance = null;
            }
            if (instance == null)
                return "无法实例化构造函数";
            info.RunInstance = instance;
            var Methinfo = type.GetMethod(methodName);
            // Kill is looked up separately and, when present, is called on the same thread after
            // the main method returns or throws.
            var MethinfoKill = type.GetMethod("Kill");
            if (Methinfo == null)
                return "找不到对应的方法";


            try
            {
                // Any previous thread of this entry is interrupted and dropped before the new one
                // starts; AbortThread always returns true, so this branch is always taken.
                if (await AbortThread(info))
                {
                    info.RunThread = new System.Threading.Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            Methinfo.Invoke(instance, null);
                        }
                        catch (Exception e)
                        {
                            // Exceptions whose message contains this text are not reported. Every
                            // other failure clears ResultInfo, writes to the trace and log, and
                            // adds an error row.
                            if (!e.Message.Contains("正在中止线程"))
                            {
                                info.ResultInfo.Clear();
                                PublicAPI.Tools.trace("\r\n\r\n==== 程序运行异常！即将退出。====\r\n", 0);
                                PublicAPI.Tools.trace(e.Message, 0);
                                Tools.Log(e.Message, Tools.LogType.Info);
                                BradeZo.Model.SLogHelper.SLogCreate($"{project} 脚本退出", SLogTypeEnum.Warning, SLogSourceEnum.Script);

                                // MethodInfo.Invoke wraps exceptions thrown by the target in a
                                // TargetInvocationException, so the script's own error and stack
                                // are usually in InnerException. GetFileLineNumber gives 0 when no
                                // symbol information is available.
                                if (e.InnerException == null)
                                {
                                    PublicAPI.Tools.trace(e.StackTrace, 0);
                                    Tools.Log(e.StackTrace, Tools.LogType.Info);
                                    PublicAPI.Tools.trace(e.Message, 0);
                                    var stackTrace = new System.Diagnostics.StackTrace(e, true);
                                    if (stackTrace.FrameCount > 0)
                                    {
                                        var frame = stackTrace.GetFrame(0);
                                        int lineNumber = frame.GetFileLineNumber();
                                        string fileName = frame.GetFileName();
                                        info.ResultInfo.Add(new CompileResult(e.Message, info.Name, fileName,lineNumber, CompileResult.ResultType.Error));
                                    }
                                }
                                else
                                {
                                    PublicAPI.Tools.trace(e.InnerException.StackTrace, 0);
                                    Tools.Log(e.InnerException.StackTrace, Tools.LogType.Info);
                                    PublicAPI.Tools.trace(e.InnerException.Message, 0);

                                    var stackTrace = new System.Diagnostics.StackTrace(e.InnerException, true);
                                    if (stackTrace.FrameCount > 0)
                                    {
                                        var frame = stackTrace.GetFrame(0);
                                        int lineNumber = frame.GetFileLineNumber();
                                        string fileName = frame.GetFileName();
                                        info.ResultInfo.Add(new CompileResult(e.InnerException.Message, info.Name, fileName, lineNumber, CompileResult.ResultType.Error));
                                    }
                                }


                            }

                            // Set after every exception, including ignored ones, so consumers see
                            // a change even when no row was added.
                            info.ResultInfoChangedFlag = true;
                        }

                        if (MethinfoKill != null)
                        {
                            try
                            {
                                MethinfoKill.Invoke(instance, null);
                                PublicAPI.Tools.trace("Kill the script [{0}]", project);
                            }
                            catch (Exception ke)
                            {
                                PublicAPI.Tools.trace(ke.InnerException?.Message ?? ke.Message, 0);
                            }
                        }

                    }));
                    // A background thread does not keep the process alive, and the Background flag
                    // is what IsThreadRunning checks for.
                    info.RunThread.IsBackground = true;
                    info.RunThread.Start();
                    PublicAPI.Tools.trace("Start the script [{0}]", project);
                }
                return "";
            }
            catch(Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
                return "错误";
            }
        }

        /// <summary>
        /// Thread.Interrupt only takes effect when the thread is blocked in a wait, sleep or join,
        /// so a script that is busy computing keeps running. RunThread is set to null regardless,
        /// so IsThreadRunning then reports false.
        /// </summary>
        static async Task<bool> AbortThread(CompilerInfo info)
        {
            if (info.RunThread != null)
            {
                if (info.RunThread.IsAlive)
                {
                    info.RunThread.Interrupt();
                    await Task.Run(() => {
                        if (info.RunThread.ThreadState == ThreadState.Aborted)
                        {

                        }
                    });
                }
                info.RunThread = null;

            }
            return true;
        }
    }
    /// <summary>
    /// Holds all state for one project folder in one mode: config, file list, diagnostics, the
    /// running thread and its instance. Entries are looked up by Name, FullPath and IsRunMode.
    /// </summary>
    public class CompilerInfo
    {
        public string CsprojPath { get; set; }
        public ObservableCollection<CompileResult> ResultInfo { get; set; } = new ObservableCollection<CompileResult>();
        public int VsId { get; set; } = -1;
        public CompilerInfo(string projectName, string fullpath, bool isRunMode)
        {
            Name = projectName;
            FullPath = fullpath;
            // The suffix matches what LoadConfig checks for, so this path is passed through it
            // unchanged.
            ConfigPath = FullPath + "\\project.config";
            IsRunMode = isRunMode;
        }

        public string Res { get; set; }
        public string Name { get; set; }
        public string FullPath { get; set; }
        public string ConfigPath { get; set; }
        public string DllPath { get; set; }
        public bool IsRunMode { get; set; }
        public ProjectConfigClass Config { get; set; }
        public bool ResultInfoChangedFlag { get; set; }
        public List<CompilerAsset.AssemblyInfo> AssemblyInfoList { get; set; }

        public string[] Allfiles { get; set; }

        /// <summary>
        /// Running, or any live state that carries the Background flag, counts as running. Threads
        /// started by RunMethod always carry that flag.
        /// </summary>
        public bool IsThreadRunning
        {
            get
            {
                if (RunThread == null)
                    return false;
                var state = this.RunThread.ThreadState;
                if (state == ThreadState.Running)
                {
                    return true;
                }
                else if ((state & ThreadState.Background) != 0 && (state & (ThreadState.Stopped | ThreadState.Unstarted)) == 0)
                {
                    return true;
                }
                else
                    return false;
            }
        }
        public System.Threading.Thread RunThread { get; set; }
        public object RunInstance { get; set; }

        public EnvDTE.DTE Dte { get; set; }
    }

    /// <summary>
    /// One diagnostic or runtime error row shown to the user. It comes from a compile diagnostic in
    /// CreateCompiler or from an exception in the script thread.
    /// </summary>
    public class CompileResult: INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Declared in the same order as Roslyn's DiagnosticSeverity (Hidden, Info, Warning,
        /// Error), which the cast in CreateCompiler depends on.
        /// </summary>
        public enum ResultType
        {
            Hidden,
            Info,
            Warning,
            Error
        }
        private string info = "";
        private string projectInfo = "";
        private string file = "";
        private string fileBrief = "";
        private int column = 0;
        private int line = 0;
        private ResultType type = ResultType.Warning;

        public CompileResult(string info, string projectInfo,string file,int line, ResultType type)
        {
            this.info = info;
            this.projectInfo = projectInfo;
            // File and FileBrief are set through their properties, while the other values go
            // straight to fields. FileBrief keeps just the file name, for example Main.cs from
            // C:\P\Main.cs, and stays empty when no file is known.
            this.File = file;
            if (!String.IsNullOrEmpty(this.File))
                this.FileBrief = Path.GetFileName(this.File);
            this.line = line;
            this.type = type;
        }
        public string Info { get { return this.info; } set { this.info = value; OnPropertyChanged(nameof(Info)); } }
        public string ProjectInfo { get { return this.projectInfo; } set { this.projectInfo = value; OnPropertyChanged(nameof(ProjectInfo)); } }
        public string File { get { return this.file; } set { this.file = value; OnPropertyChanged(nameof(File)); } }
        public string FileBrief { get { return this.fileBrief; } set { this.fileBrief = value; OnPropertyChanged(nameof(FileBrief)); } }
        public int Line { get { return this.line; } set { this.line = value; OnPropertyChanged(nameof(Line)); } }
        public ResultType Type { get { return this.type; } set { this.type = value; OnPropertyChanged(nameof(Type)); } }
    }
}
