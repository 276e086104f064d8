/*
 * Wraps one compiled script project: its folder, name and dll path, the loader that loads the dll,
 * the script instance built from it, and the worker thread that runs its Main. After Deserialize
 * loads the assembly, Load builds the instance and registers it in the global PCScripts list.
 * RunMain stops any earlier run and starts a background thread that calls Main and then does the
 * exit work. Kill stops that thread from outside. Dispose kills it, unregisters the instance,
 * releases the loader and takes the entity out of its parent. AbortFlag and the RunThread identity
 * decide whether the thread's own exit work runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace BradeZo.Modules.ScriptEditor
{
    public class AppRunningEventArgs : EventArgs
    {
        public AppRunningEventArgs()
        {
        }
    }

    public class AppExitEventArgs : EventArgs
    {
        public AppExitEventArgs()
        {

        }
    }


    /// <summary>
    /// 计划任务实例类
    /// 计划任务包括自己的属性，对应的任务实现代码动态加载后生成的实例对象
    /// </summary>
    public class AppScriptEntity : IDisposable, ISerialize
    {

        //委托：应用程序启动后事件
        public delegate void AppRunningEventHandler(object sender, AppRunningEventArgs e);

        //事件：应用程序启动后的事件
        private event AppRunningEventHandler AppRunningEvent;

        //委托：应用程序退出后事件
        public delegate void AppExitEventHandler(object sender, AppExitEventArgs e);

        //事件：应用程序退出后的事件
        private event AppExitEventHandler AppExitEvent;


        public string Path { get; set; }

        public string ProjName { get; set; }

        public string DllPath { get; set; }


        //保存对父类的控制任务集合对象
        public AppScriptCollection Parent { get; set; }

        //保存应用程序实例对象
        public IAppScript AppScriptObject { get; set; }

        //保存应用程序加载类对象
        public Model.Global.PCLoader Loader { get; set; }

        /// <summary>
        /// Kill sets this flag before it stops the thread, and each RunMain resets it. The worker
        /// uses it to report a requested stop rather than a failure, and to skip its own cleanup.
        /// </summary>
        public bool AbortFlag { get; set; } = false;

        /// <summary>
        /// Each entity gets its own loader from the factory. Dispose releases it.
        /// </summary>
        public AppScriptEntity()
        {
            Loader = Model.Global.PCLoaderCollectionHelper.PCLoaderFactory();
        }

        public Newtonsoft.Json.Linq.JObject Serialize()
        {
            Newtonsoft.Json.Linq.JObject jobj = new Newtonsoft.Json.Linq.JObject();

            //复杂属性序列化
            Model.Commu.CommuHelper.
                JsonAdd(jobj, nameof(Path), Path);

            Model.Commu.CommuHelper.
                JsonAdd(jobj, nameof(ProjName), ProjName);

            Model.Commu.CommuHelper.
                JsonAdd(jobj, nameof(DllPath), DllPath);

            return jobj;
        }

        public void Deserialize(object obj, Newtonsoft.Json.Linq.JObject jobj)
        {
            // Parent is set only when the caller passes an AppScriptCollection. Otherwise it stays
            // null and Dispose has no list to remove the entity from.
            this.Parent = obj as AppScriptCollection;

            //复杂属性反序列化
            Path = jobj[nameof(Path)]?.ToString();

            ProjName = jobj[nameof(ProjName)]?.ToString();

            DllPath = jobj[nameof(DllPath)]?.ToString();
            // The assembly is loaded here at deserialization time. Load later calls LoadAssembly
            // again on the same loader and path.
            Loader.LoadAssembly(DllPath);
        }

        public bool Load()
        {
            // Returns false when the dll is missing, when type BradeZo.{ProjName} is absent
            // (e.g. BradeZo.Foo), when it has no parameterless constructor, when construction
            // throws, or when the instance is not an IAppScript.
            if (!System.IO.File.Exists(DllPath))
                return false;

            try
            {
                var ass = Loader.LoadAssembly(DllPath);
                var instance = ass.GetType(string.Format("BradeZo.{0}", ProjName));

                var constructor = instance?.GetConstructor(Type.EmptyTypes);

                if (constructor == null)
                    return false;

                try
                {
                    // `as` gives null when the object does not implement IAppScript, and a
                    // throwing constructor also leaves null, so the single check below covers both
                    // cases.
                    AppScriptObject = constructor.Invoke(null) as IAppScript;
                }
                catch (Exception)
                {
                    AppScriptObject = null;
                }

                if (AppScriptObject == null)
                    return false;

                // The entry is a tuple of the instance and this entity. Dispose looks it up by
                // both values to remove it.
                Model.Global.Instance.PCScripts.Add((AppScriptObject, this));
                

                return true;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Init and RunMain both return an empty string on success and error text otherwise.
        /// </summary>
        public string Init()
        {
            if (AppScriptObject == null)
                return "没有实例对象";

            return "";
        }

        //脚本是否启动起来，注意如果启动来工程中的设置都无效了
        public bool Running { get; set; } = false;

        //主线程
        public System.Threading.Thread RunThread { get; set; } = null;

        //中止异步线程的token
        public System.Threading.CancellationTokenSource cancellationTokenSource { get; set; }

        public string RunMain()
        {
            if (AppScriptObject == null)
                return "没有实例对象";

            try
            {
                // Stopping and detaching any earlier thread first means a new run does not overlap
                // the old one, unless the old thread outlives Kill's two-second wait.
                Kill();

                AbortFlag = false;

                // The compiler record is fetched before the thread starts. After start it receives
                // the thread, so compiler-side status can see that the project is running.
                var item = CodeCompiler.GetCompilerInfo(this.ProjName, this.Path, true);

                RunThread = new System.Threading.Thread(
                    new System.Threading.ThreadStart(
                    () =>
                    {
                        try
                        {

                            // The tree view and editor are UI controls, so their refresh is handed
                            // to the UI thread rather than run on this worker thread.
                            Dispatch.ThreadInvoker.Instance.RunByUiThread(() => {
                                Model.Global.Instance.ScriptTreeView?.RefreshLabelRunStatus();
                                Model.Global.Instance.ScriptEditor?.ScriptEditorCtrl?.RunMode(true);
                            });


                            AppRunningEvent?.Invoke(this, new AppRunningEventArgs());

                            Running = true;


                            AppScriptObject?.Main();

                        }

                        catch (Exception obj)
                        {
                            // A message containing the thread-abort text, or a set AbortFlag,
                            // means the stop was requested. That case is traced as a normal exit
                            // instead of being reported as an exception.
                            if (!(obj.Message.Contains("正在中止线程")) && (!AbortFlag))
                            {
                                BradeZo.PublicAPI.Tools.trace("\r\n\r\n==== 程序运行异常！即将退出。====\r\n", 0);
                                Model.ExceptionHelper.ToExceptionString(obj);
                            }
                            else
                                BradeZo.PublicAPI.Tools.trace("\r\n\r\n==== 脚本已退出。====\r\n", 0);
                        }


                        // Runs whether Main returned or threw, so Running is cleared and the UI is
                        // told the script stopped, unless Kill already did so or a newer run owns the entity.
                        try
                        {
                            // Kill sets RunThread to null, so a thread stopped by Kill also fails
                            // this identity check.
                            if (AbortFlag || RunThread != System.Threading.Thread.CurrentThread)
                                return;

                            Running = false;


                            AppScriptObject?.Kill();

                            AppExitEvent?.Invoke(this, new AppExitEventArgs());

                            Dispatch.ThreadInvoker.Instance.RunByUiThread(() => {
                                Model.Global.Instance.ScriptTreeView?.RefreshLabelRunStatus();
                                Model.Global.Instance.ScriptEditor?.ScriptEditorCtrl?.RunMode(false);
                            });
                        }
                        catch (Exception obj)
                        {
                            if (!(obj.Message.Contains("正在中止线程")) && (!AbortFlag))
                            {
                                BradeZo.PublicAPI.Tools.trace("\r\n\r\n==== 程序运行异常！即将退出。====\r\n", 0);
                                Model.ExceptionHelper.ToExceptionString(obj);
                            }
                            else
                                BradeZo.PublicAPI.Tools.trace("\r\n\r\n==== 脚本已退出。====\r\n", 0);
                        }


                    }));

                // Because the thread is a background thread, a script still running does not keep
                // the process alive on exit.
                RunThread.IsBackground = true;

                RunThread.Start();

                if (item != null)
                {
                    item.RunThread = RunThread;
                }

            }
            catch (Exception e)
            {
                // Any exception thrown while setting up or starting the thread is returned as
                // text.
                return e.Message;
            }

            return "";
        }

        /// <summary>
        /// First clears the events the script registered, keyed by its ToString(). If the thread is
        /// alive, Kill then sets AbortFlag, calls the script's own Kill, raises the exit event,
        /// clears Running, refreshes the UI and interrupts the thread, waiting up to about two
        /// seconds for it. Interrupt only wakes a thread that is blocked in a wait, sleep or join;
        /// a busy loop keeps running. All exceptions are swallowed.
        /// </summary>
        public  void Kill()
        {
            try
            {
                var item = CodeCompiler.GetCompilerInfo(ProjName, this.Path, true);
                //由于脚本里可能用到整个软件的某些集合功能同步修改了，所以检查一遍
                if (AppScriptObject != null)
                {
                    Model.API.EventClearScript(AppScriptObject?.ToString());
                }


                if (RunThread != null)
                {
                    if (RunThread.IsAlive)
                    {
                        AbortFlag = true;

                        AppScriptObject?.Kill();

                        AppExitEvent?.Invoke(this, new AppExitEventArgs());

                        Running = false;


                        Dispatch.ThreadInvoker.Instance.RunByUiThread(() => {
                            Model.Global.Instance.ScriptTreeView?.RefreshLabelRunStatus();
                            Model.Global.Instance.ScriptEditor?.ScriptEditorCtrl?.RunMode(false);
                        });

                        RunThread.Interrupt();

                        // The two-second budget counts from this moment. If the task starts 0.5 s
                        // later, Join waits the remaining 1.5 s; if it starts more than 2 s later,
                        // it does not wait at all.
                        DateTime timeRecord = DateTime.Now;
                        Task task = Task.Run(() =>
                        {

                            double routeTotalTimeofSpan = 0;
                            routeTotalTimeofSpan = timeRecord.Subtract(DateTime.Now).Duration().TotalSeconds;

                            //如果超时那边所有线程将强制退出
                            if (routeTotalTimeofSpan > 2)
                                return;

                            if (RunThread == null)
                                return;

                            //等待线程退出
                            RunThread.Join(TimeSpan.FromSeconds(2 - routeTotalTimeofSpan));
                        });

                        // The calling thread blocks here, possibly the UI thread, for up to about
                        // two seconds.
                        task.Wait();
                    }

                    // RunThread is cleared even when the thread is still alive after the wait.
                    // That thread then fails the identity check in its exit code.
                    RunThread = null;
                    if (item != null)
                        item.RunThread = null;
                }
            }
            catch
            {
              
            }



        }

        /// <summary>
        /// Steps in order: Kill, remove the (instance, entity) entry from PCScripts, drop the
        /// instance, force a garbage collection and wait for finalizers, dispose the loader, then
        /// remove the entity from Parent. Failures in the middle steps are swallowed, so the loader
        /// is still disposed and the entity is still removed.
        /// </summary>
        public void Dispose()
        {
            //脚本无论如何退不出线程，也需要从集合中移除
            Kill();


            try
            {
                var item = Model.Global.Instance.PCScripts.Where(x => x.Item1 == AppScriptObject && x.Item2 == this).FirstOrDefault();

                Model.Global.Instance.PCScripts.Remove(item);

                AppScriptObject = null;

                System.GC.Collect();

                System.GC.WaitForPendingFinalizers();
            }
            catch
            {

            }

            Loader.Dispose();

            // Removing from the parent's list here is why AppScriptCollection.Dispose iterates
            // over a copy.
            Parent?.RemoveEntity(this);
        }


    }
}
