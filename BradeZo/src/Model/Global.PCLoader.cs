using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using BradeZo.Modules.ScriptEditor;
using Task = System.Threading.Tasks.Task;

namespace BradeZo.Model
{
    /// <summary>
    /// The script assembly loaders, the map analysis text and the edit-mode event arguments
    /// (moved here from Debugger's Global.cs).
    /// </summary>
    public partial class Global
    {
        public class PCLoader : IDisposable
        {
            public List<(string, Assembly)> Assemblies { get; set; } = new List<(string, Assembly)>();
            public SystemAssemblyLoader Loader { get; set; }
            public WeakReference StatusWeakRef { get; set; }
            public Assembly this[string path]
            {
                get
                {
                    // A path that has not been loaded gives null.
                    Assembly ret = Assemblies.Where(x => x.Item1 == path).FirstOrDefault().Item2;
                    return ret;
                }
            }
            /// <summary>
            /// Without inlining, no caller's frame keeps hidden references to the context, which
            /// would stop it from being collected.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Unload()
            {
                // Nothing is done unless a load has created the weak reference.
                if (StatusWeakRef != null)
                {
                    try
                    {
                        // The assembly list is cleared first so this object no longer roots the
                        // loaded assemblies. Exceptions from the unload are swallowed.
                        Assemblies.Clear();
                        Loader.Unload();
                        Loader = null;
                    }
                    catch { }
                    if (StatusWeakRef != null)
                    {
                        // This runs up to 10 rounds of collection with a 10 ms pause each, and
                        // stops as soon as the context has been collected. trackResurrection keeps
                        // tracking it through finalization.
                        for (int i = 0; StatusWeakRef.IsAlive && (i < 10); i++)
                        {
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            Thread.Sleep(10);
                        }
                        StatusWeakRef = null;
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Dispose()
            {
                // The loader is removed from the global collection first.
                // SystemAssemblyLoader.Load then no longer resolves names to its assemblies while
                // they unload.
                Global.Instance.PCLoaderGlobal.Remove(this);
                Unload();
            }


            /// <summary>
            /// Results are cached by the exact path string, and a repeat call returns the cached
            /// assembly. The default tuple (null, null) means the path is not loaded.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public Assembly LoadAssembly(string path, bool pdbAbsPath = false)
            {
                (string, Assembly) tar = Assemblies.Where(x => x.Item1 == path).FirstOrDefault();
                if (tar.Item1 == null && tar.Item2 == null)
                {
                    try
                    {
                        if (Loader == null)
                            Loader = new SystemAssemblyLoader();
                        StatusWeakRef = new WeakReference(Loader, trackResurrection: true);
                        // The file is read into memory and loaded from a stream, so the loader
                        // does not lock it on disk and it can be rewritten.
                        using (var assemblyMemoryStream = new MemoryStream(System.IO.File.ReadAllBytes(path)))
                        {
                            string name = System.IO.Path.GetFileNameWithoutExtension(path);
                            // With pdbAbsPath, the .pdb is taken from beside the dll. Otherwise it
                            // is BaseDirectory\Temp\<name>.pdb.
                            string symbolFile = "";
                            //use for instance
                            if (pdbAbsPath)
                                symbolFile = System.IO.Path.GetDirectoryName(path) + "\\" + name + ".pdb";
                            else//use for scipts
                                symbolFile = AppDomain.CurrentDomain.BaseDirectory + "Temp\\" + name + ".pdb";
                            // The .pdb is required. If it is missing, the exception is caught and
                            // null is returned, the same as for any other failure.
                            using (var pdbMemoryStream = new MemoryStream(System.IO.File.ReadAllBytes(symbolFile)))
                            {
                                Assembly ret = Loader.LoadFromStream(assemblyMemoryStream, pdbMemoryStream);
                                Assemblies.Add((path, ret));
                                return ret;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        ExceptionHelper.ToExceptionString(err);
                    }
                }
                return tar.Item2;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Assembly LoadAssemblyAbs(string path)
            {
                (string, Assembly) tar = Assemblies.Where(x => x.Item1 == path).FirstOrDefault();
                if (tar.Item1 == null && tar.Item2 == null)
                {
                    try
                    {
                        if (Loader == null)
                            Loader = new SystemAssemblyLoader();
                        StatusWeakRef = new WeakReference(Loader, trackResurrection: true);
                        using (var assemblyMemoryStream = new MemoryStream(System.IO.File.ReadAllBytes(path)))
                        {
                            string name = System.IO.Path.GetFileNameWithoutExtension(path);
                            string symbolFile = "";
                            // The .pdb must sit beside the dll under the same name, as with
                            // LoadAssembly(path, true).
                            symbolFile = System.IO.Path.GetDirectoryName(path) + "\\" + System.IO.Path.GetFileNameWithoutExtension(path) + ".pdb";
                            using (var pdbMemoryStream = new MemoryStream(System.IO.File.ReadAllBytes(symbolFile)))
                            {
                                Assembly ret = Loader.LoadFromStream(assemblyMemoryStream, pdbMemoryStream);
                                Assemblies.Add((path, ret));
                                return ret;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        ExceptionHelper.ToExceptionString(err);
                    }
                }
                return tar.Item2;
            }
        }
        public static partial class PCLoaderCollectionHelper
        {
            public static Assembly FindScriptRef(string path)
            {
                Assembly ret = null;
                var pluginDirs = new string[] { Associate.GetApplicationDirectory() + "\\CommuScript", Associate.GetApplicationDirectory() + "\\InitScript", Associate.GetApplicationDirectory() + "\\script" };
                bool allFound = false;
                CompilerInfo info = null;
                foreach (var pluginDir in pluginDirs)
                {
                    // GetDirectories is outside the try, so each of the three folders must exist
                    // or the exception leaves this method.
                    string[] pluginSubDirs = Directory.GetDirectories(pluginDir, "*", SearchOption.TopDirectoryOnly);
                    foreach (var pluginSubDir in pluginSubDirs)
                    {
                        string fileName = Path.GetFileNameWithoutExtension(pluginSubDir);
                        try
                        {
                            CompilerInfo cpl = CodeCompiler.LookUpCompilerInfo(fileName, pluginSubDir);
                            // A script's output is identified by BaseDirectory\Temp\<sub-folder
                            // name>.dll, compared as an exact string.
                            string tmpPath = AppDomain.CurrentDomain.BaseDirectory + "Temp" + Path.DirectorySeparatorChar + fileName + ".dll";
                            if (path == tmpPath)
                            {
                                info = cpl;
                                allFound = true;
                                break;
                            }
                        }
                        catch (Exception err)
                        {
                            ExceptionHelper.ToExceptionString(err);
                        }
                    }
                    if (allFound)
                    {
                        break;
                    }
                }
                return ret;
            }
        }

        public class PCLoaderCollection : IDisposable
        {
            public SafeList<PCLoader> PCLoaders { get; set; } = new SafeList<PCLoader>();
            public void Add(PCLoader loader)
            {
                PCLoaders.Add(loader);
            }
            public void Remove(PCLoader loader)
            {
                PCLoaders.Remove(loader);
            }
            public Assembly SearchAssembly(string path)
            {
                PCLoader tmp = PCLoaders.Where(x => x.Assemblies.Where(y => y.Item1 == path).Any()).FirstOrDefault();
                if (tmp != null)
                    return tmp[path];
                else
                    return null;
            }
            public Assembly SearchAssemblyFromCodeName(string name)
            {
                // For name "Foo" this builds BaseDirectory\Temp\Foo.dll. That is compared as an
                // exact string with the stored paths, so a load under any other spelling of the
                // path is not found.
                string tmpPath = AppDomain.CurrentDomain.BaseDirectory + "Temp" + Path.DirectorySeparatorChar + name + ".dll";
                return SearchAssembly(tmpPath);
            }
            public string GetAssemblyPath(Assembly assTmp)
            {
                // An empty string is returned when no loader holds the assembly.
                PCLoader tmp = PCLoaders.Where(x => x.Assemblies.Where(y => y.Item2 == assTmp).Any()).FirstOrDefault();
                if (tmp != null)
                    return tmp.Assemblies.Where(x => x.Item2 == assTmp).FirstOrDefault().Item1;
                else
                    return "";
            }

            public void Dispose()
            {
                PCLoaders.Foreach(loader =>
                {
                    loader.Dispose();
                });
                PCLoaders.Clear();
            }
        }

        public class AnalysisTextType : INotifyPropertyChanged
        {
            private string text = "";
            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public void SetText(string text)
            {
                Text = text;
                RefreshTime = DateTime.Now;
            }

            public string Text
            {
                get => text;
                set
                {
                    text = value;
                    OnPropertyChanged("Text");
                }
            }
            public DateTime RefreshTime { get; set; } = DateTime.Now;
            public bool KeepText { get; set; } = false;


            private Task keepTask = null;
            private CancellationTokenSource cancellationTokenSource = null;
            private bool breakFlag = false;

            public AnalysisTextType()
            {
                cancellationTokenSource = new CancellationTokenSource();
                // A thread-pool loop checks every 500 ms. Text that has not been refreshed for
                // more than 0.5 s is cleared unless KeepText is set. SetText refreshes the time,
                // while assigning Text directly does not, so text set that way can disappear at
                // the next check.
                keepTask = Task.Run(async () =>
                {
                    while (true)
                    {
                        var record = RefreshTime;
                        double diffTime = record.Subtract(DateTime.Now).Duration().TotalSeconds;
                        if (diffTime > 0.5 && !KeepText)
                        {
                            RefreshTime = DateTime.Now;
                            Text = "";
                        }
                        if (breakFlag)
                        {
                            break;
                        }
                        await Task.Delay(500);
                    }
                }, cancellationTokenSource.Token);
            }
        }
        public class EditModeChangedEventArgs : EventArgs
        {
            public bool Editing { get; set; }
            public EditModeChangedEventArgs(bool editing)
            {
                Editing = editing;
            }
        }
    }
}
