/*
 * Groups named states into state machines; each state holds name/value parameters and a callback.
 * Every machine adds itself to a process-wide registry when constructed and removes itself when
 * disposed. Activating a state by name cancels the current state's token source, makes the found
 * state current and runs its callback, either inline or through Task.Run when the machine is
 * async. A callback may itself call Active on the machine, which chains one state into the next.
 */
using BradeZo.Modules.Database;
using BradeZo.PublicAPI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BradeZo.Model
{
    public class State : IDisposable
    {
        public StateMachine Parent { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// True only when the parent's current state is this same instance; a state with no parent
        /// is never active.
        /// </summary>
        public bool Active => (Parent?.CurrentActive == this);
        public Action<StateMachine, State> Func { get; set; }

        public List<CommonPara> Paras { get; set; } = new List<CommonPara>();

        private CancellationTokenSource cts = null;


        /// <summary>
        /// 状态
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name">状态名称</param>
        /// <param name="addParas">参数添加</param>
        /// <param name="func">状态运行方法</param>
        public State(StateMachine parent, string name, Action<State> addParas, Action<StateMachine, State> func)
        {
            Parent = parent;
            Name = name;
            Func = func;
            //添加参数
            if (addParas != null)
            {
                // Runs after Parent, Name and Func are set, so the callback can already use the
                // indexer to seed parameters.
                addParas.Invoke(this);
            }
        }
        public object this[string paraName]
        {
            // Linear search by name; if names repeat, the first match wins, and an unknown name
            // yields null.
            get => Paras?.Where(x => x.Name == paraName).FirstOrDefault()?.Value;
            // Updates the first parameter with this name, or appends a new one when none exists,
            // so names stay unique when only this setter is used.
            set
            {
                try
                {
                    var para = Paras.Where(x => x.Name == paraName).FirstOrDefault();
                    if (para != null)
                        para.Value = value;
                    else
                        Paras.Add(new CommonPara(paraName, value));
                }
                catch (Exception ex)
                {
                    Tools.trace(ex.Message+"\r\n"+ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Each call replaces the token source, cancelling the one from any earlier run. The token
        /// is passed only to Task.Run, so it can stop the work before it starts but cannot
        /// interrupt a callback that is already running.
        /// </summary>
        public async Task AsyncRun()
        {
            if (cts == null)
                cts = new CancellationTokenSource();
            else
            {
                cts.Cancel();
                cts = new CancellationTokenSource();
            }
            await Task.Run(async () =>
            {
                try
                {
                    if (Func != null)
                        Func.Invoke(Parent, this);
                }
                catch (Exception ex)
                {
                    // Exceptions from the callback are traced here and never reach the caller of
                    // AsyncRun.
                    Tools.trace(ex.Message+"\r\n"+ex.StackTrace);
                }

            }, cts.Token).ConfigureAwait(false);
            cts = null;
        }
        /// <summary>
        /// Does nothing when no run is pending; otherwise it cancels the token and forgets the
        /// source.
        /// </summary>
        public void Abort()
        {
            if (cts != null)
            {

                cts.Cancel();
                cts = null;
            }
        }

        /// <summary>
        /// Cancels any pending run and empties the parameter list; the state stays in its machine's
        /// list.
        /// </summary>
        public void Dispose()
        {
            if (cts != null)
            {
                cts.Cancel();
                cts = null;
            }
            Paras.Clear();
        }
    }
    public class StateMachine : IDisposable
    {
        public string Name { get; set; }
        /// <summary>
        /// 当前状态
        /// </summary>
        public State CurrentActive { get; set; }
        public string CurrentActiveName => CurrentActive?.Name;
        /// <summary>
        /// 是否异步
        /// </summary>
        public bool Async { get; set; } = false;
        /// <summary>
        /// 状态列表
        /// </summary>
        public Global.SafeList<State> States { get; set; } = new Global.SafeList<State>();


        public StateMachine(string name, bool async = false)
        {
            this.Name = name;
            this.Async = async;
            // The machine can be looked up by name through StateMachineGlobal.Instance until
            // Dispose removes it.
            StateMachineGlobal.Instance.Add(this);
        }

        /// <summary>
        /// 添加状态
        /// </summary>
        /// <param name="name">状态名称</param>
        /// <param name="addParas">添加参数，对应状态添加参数</param>
        /// <param name="func">状态运行方法</param>
        public StateMachine Add(string name, Action<State> addParas, Action<StateMachine, State> func)
        {
            // Names are not checked for duplicates; lookup by name returns the first state that
            // was added.
            var state = new State(this, name, addParas, func);
            States.Add(state);
            return this;
        }
        /// <summary>
        /// 状态引用
        /// </summary>
        /// <param name="name">状态名称</param>
        /// <returns></returns>
        public State this[string name] => States.WhereFirstOrDefault(x => x.Name == name);
        /// <summary>
        /// 激活某状态
        /// </summary>
        /// <param name="name">状态名称</param>
        public bool Active(string name)
        {
            // The current state is aborted before the lookup, even when the name turns out to be
            // unknown, in which case CurrentActive is left unchanged and false is returned.
            if (CurrentActive != null)
                CurrentActive.Abort();
            var stateWanted = this[name];
            if (stateWanted != null)
            {
                CurrentActive = stateWanted;
                // In sync mode the callback finishes before Active returns, so a callback that
                // activates another state nests that run inside this call.
                if (!Async)//同步
                {
                    if (CurrentActive.Func != null)
                    {
                        SafeRun(() =>
                        {
                            CurrentActive.Func.Invoke(this, CurrentActive);
                        }, true);
                    }

                }
                else//异步
                {
                    if (CurrentActive.Func != null)
                    {
                        SafeRun(() =>
                        {
                            // The returned task is not awaited, so Active returns as soon as the
                            // work is queued.
                            CurrentActive.AsyncRun();
                        }, true);

                    }
                }
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            States.Foreach(state =>
            {
                state.Dispose();
            });
            States.Clear();
            StateMachineGlobal.Instance.Remove(this);
        }

        /// <summary>
        /// Swallows every exception from func; it is traced only when printException is true.
        /// </summary>
        internal void SafeRun(Action func, bool printException = false)
        {
            try
            {
                func.Invoke();
            }
            catch (Exception ex)
            {
                if (printException)
                    Tools.trace(ex.Message + "\r\n" + ex.StackTrace);
            }

        }

    }

    public static class StateMachineHelper
    {
        /// <summary>
        /// The same update-or-append rule as the State indexer; a null list is returned unchanged.
        /// </summary>
        public static List<CommonPara> Add(this List<CommonPara> paras, string name, object value)
        {
            if (paras == null)
                return paras;
            var para = paras.Where(x => x.Name == name).FirstOrDefault();
            if (para != null)
                para.Value = value;
            else
                paras.Add(new CommonPara(name, value));
            return paras;
        }
    }

    public class StateMachineGlobal
    {
        /// <summary>
        /// Created eagerly with the class, so every machine in the process shares one registry.
        /// </summary>
        private static StateMachineGlobal instance = new StateMachineGlobal();
        /// <summary>
        /// 状态机实例
        /// </summary>
        public static StateMachineGlobal Instance => instance;
        /// <summary>
        /// 状态机列表
        /// </summary>
        public Global.SafeList<StateMachine> StateMachines { get; set; } = new Global.SafeList<StateMachine>();

        public StateMachine this[string name] => StateMachines.WhereFirstOrDefault(x => x.Name == name);
        public StateMachineGlobal()
        {

        }

        public void Add(StateMachine stateMachine)
        {
            StateMachines.Add(stateMachine);
        }
        public void Remove(StateMachine stateMachine)
        {
            StateMachines.Remove(stateMachine);
        }

        public static void Test()
        {

            // The true argument makes activations run through AsyncRun on the thread pool.
            var testMachine = new StateMachine("测试状态机", true);
            testMachine.Add("状态1", paras =>
            {
                paras["参数1"] = 5;
                paras["参数2"] = 6;
            }, (machine, state) =>
            {
                var p1 = state["参数1"].ToObject<int>();
                machine.Active("状态2");
            })
                .Add("状态2", paras =>
            {
                paras["参数1"] = "bradezo";
            }, (machine, state) =>
            {
                var p2 = state["参数1"].ToObject<string>();
            });
            // Starts the chain: 状态1 reads 参数1, which was seeded as 5, and then activates 状态2,
            // which reads 参数1 as "bradezo".
            testMachine.Active("状态1");

            // TaskId is not among 状态1's seeded parameters, so the indexer setter appends it as a
            // third entry.
            testMachine["状态1"]["TaskId"] = 5;
        }
    }
}
