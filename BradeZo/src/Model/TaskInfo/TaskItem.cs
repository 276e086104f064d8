/*
 * TaskItem is one node of a task flow. It pairs a function template (Func) with its own cloned
 * input and output slots, a designer position and run-state flags that notify bindings. Init
 * builds the slots from Func. Clone copies an item and records CloneFrom on each new slot.
 * Serialize and Deserialize persist the position, function name, ID, AllowRetry and slot values,
 * and Func is looked up again by name. Do runs the function through ParentTask. For signal-waiting
 * functions, Do then reads the "完成" and "错误" outputs and either marks the item finished, reports
 * an error, or schedules itself again through delayTask.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;

namespace BradeZo.Model.TaskInfo
{
    /// <summary>
    /// 队列任务项
    /// </summary>
    public class TaskItem : ITaskItem, ITaskIOsOwner ,System.ComponentModel.INotifyPropertyChanged , DalmeTo.ISerialize
    {
        #region EVENT
        /// <summary>
        /// FUNC属性改变，就绑定触发事件（避免值为空时出问题）
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the Position setter after it stores the value and notifies "Position".
        /// </summary>
        public event Global.PositionChangedEventHandler PositionChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        #endregion

        #region PROP
        public ITaskItemFunc Func { get; set; }

        private TaskStatusEnum status =  TaskStatusEnum.Suspend;
        /// <summary>
        /// Also notifies ParentTask of "CurrentTaskItemStatus", so bindings to the task's
        /// current-item status refresh as well.
        /// </summary>
        public TaskStatusEnum Status { get => status; set { status = value; OnPropertyChanged("Status"); ParentTask?.OnPropertyChanged("CurrentTaskItemStatus"); } }


        /// <summary>
        /// 当前对象不会比引用对象时刻保持一致，当从xml文件反序列化生成task时，task的引用可能为空，所以加了这个引用，以便获取更多的参数。
        /// </summary>
        public object View { get; set; }
        /// <summary>
        /// 新的引用，一般用来赋值（深拷贝）Task时，将旧式的引用保存下来
        /// </summary>
        public TaskItem CloneFrom { get; set; }


        public TaskEntity ParentTask { get; set; }

        /// <summary>
        /// 流程最大允许时间
        /// </summary>
        public int MaxTimeout { get; set; } = -1;

        public DateTime StartTime { get; set; }
        /// <summary>
        /// Seconds since StartTime. Duration() keeps the result positive even if StartTime lies in
        /// the future; for example, a StartTime 90 seconds ago gives 90.0.
        /// </summary>
        public double RunningTime
        {
            get
            {
                var now = DateTime.Now;
                var timeSpan = now.Subtract(StartTime);
                timeSpan = timeSpan.Duration();
                return timeSpan.TotalSeconds;
            }
        }
        /// <summary>
        /// 是否处在等待信号状态中
        /// </summary>
        public bool WaitSignal => Func.WaitSignal;

        private bool finished = false;
        /// <summary>
        /// 执行完毕
        /// </summary>
        public bool Finished { get => finished; set { finished = value; OnPropertyChanged("Finished"); } }

        private bool error = false;
        /// <summary>
        /// 是否报错
        /// </summary>
        public bool Error { get => error; set { error = value; OnPropertyChanged("Error"); } }

        private bool running = false;
        /// <summary>
        /// 正在执行中
        /// </summary>
        public bool Running { get => running; set { running = value; OnPropertyChanged("Running"); } }


        /// <summary>
        /// WaitSignal指令的重试次数
        /// </summary>
        public int RetryTimes { get; set; } = 0;

        private Point position = new Point();
        /// <summary>
        /// 功能子项在设计器中的坐标
        /// </summary>
        public Point Position
        {
            get => position;
            set
            {
                position = value;
                OnPropertyChanged("Position");
                PositionChanged?.Invoke(this, new PositionChangedEventArgs(position));
            }
        }

        private bool allowRetry = true;
        public bool AllowRetry { get => allowRetry; set { allowRetry = value; OnPropertyChanged("AllowRetry"); } } 


        public int ID { get; set; } = -1;

        private bool isSelectted = false;
        public bool IsSelectted
        {
            get
            {
                return isSelectted;
            }
            set
            {
                isSelectted = value;
                OnPropertyChanged("IsSelectted");
            }
        }

        public bool BreakFlag { get; set; } = false;


        /// <summary>
        /// 用该对象来管理执行重试的请求
        /// </summary>
        DelayTask delayTask = new DelayTask(1000,false);
        #endregion

        /// <summary>
        /// 初始化
        /// 当从任务编辑器选中一个功能子项放下之后，在画布上得到的是深拷贝对象，将clone对象的func与内部的属性，初始化入参和回参
        /// </summary>
        public void Init()
        {
            // When Func is null, nothing is built, and a new item's Inputs and Outputs stay null.
            if (Func != null)
            {
                // New lists replace any existing ones, so slots and connections from an earlier
                // Init are not carried over.
                Inputs = new ParaInputs();
                Outputs = new ParaOutputs();

                Inputs.Parent = this;
                Outputs.Parent = this;

                //定义的任务描述子模版，需要克隆到对应的TaskItem上
                Func.Inputs.IOs.Foreach(io =>
                {
                    // Each template slot is cloned so items never share slot objects. Add then
                    // points Parent and Idx at this item's lists.
                    Inputs.Add(io.Clone());
                });
                Func.Outputs.IOs.Foreach(io =>
                {
                    Outputs.Add(io.Clone());
                });
            }
        }




        #region INPUT OUTPUT
        public ParaInputs Inputs { get; set; }
        public ParaOutputs Outputs { get; set; }
        #endregion


        /// <summary>
        /// The Func reference is shared, and ID, AllowRetry and Position are copied. Status, run
        /// flags, ParentTask and View are not. Each new slot's CloneFrom points at its source slot,
        /// so a caller can map old connections onto the new slots.
        /// </summary>
        public TaskItem Clone()
        {

            TaskItem clone = new TaskItem();
            clone.Inputs = new ParaInputs();
            clone.Outputs = new ParaOutputs();


            clone.Func = this.Func;
            clone.ID = this.ID;
            clone.AllowRetry = this.AllowRetry;
            clone.Position = Position;

            clone.Inputs.Parent = clone;
            clone.Outputs.Parent = clone;

            Inputs.IOs.Foreach(io =>
            {
                var x = io.Clone();
                x.CloneFrom = io as TaskIO;
                clone.Inputs.Add(x);
            });

            Outputs.IOs.Foreach(io =>
            {
                var x = io.Clone();
                x.CloneFrom = io as TaskIO;
                clone.Outputs.Add(x);
            });


            return clone;
        }

        #region 序列化与反序列化
        public JObject Serialize()
        {
            JObject self = new JObject();
            // The invariant culture keeps the point text the same on every locale, for example
            // "10.5,20".
            self.Add(new JProperty("Position", Position.ToString(CultureInfo.InvariantCulture)));
            self.Add(new JProperty("Func", Func.Name));
            self.Add(new JProperty("ID", ID));
            self.Add(new JProperty("AllowRetry", AllowRetry));
            JArray jarr = new JArray();
            Inputs.IOs.Foreach(io =>
            {
                jarr.Add(io.Serialize());
            });
            self.Add(new JProperty("Inputs", jarr));
            jarr = new JArray();
            Outputs.IOs.Foreach(io =>
            {
                jarr.Add(io.Serialize());
            });
            self.Add(new JProperty("Outputs", jarr));

            return self;
        }
        public  void Deserialize(object obj, JObject jobj)
        {
            if (jobj == null) return;

            this.Position = jobj["Position"].ToObject<Point>();
            string funcName = jobj["Func"]+"";
            this.ID = jobj["ID"].ToObject<int>();
            // AllowRetry is optional; when it is absent, the current value (true by default) is
            // kept.
            if(jobj["AllowRetry"] != null)
                this.AllowRetry = jobj["AllowRetry"].ToObject<bool>();
            // Takes the first template with a matching name, or null if none matches.
            TaskItemFunc func = TaskFuncTempleteHelper.Instance.TaskItemFuncCollection.Where(x => x.Name == funcName).FirstOrDefault();
            this.Func =  func;
            // Init must run after Func is assigned and before the slot loops below, because it
            // creates the slots they fill.
            Init();
            if (jobj["Inputs"] != null)
            {
                JArray jarr = jobj["Inputs"] as JArray;
                foreach (var token in jarr)
                {
                    string name = token["Name"].ToObject<string>();
                    string type = token["Type"].ToObject<string>();

                    // A saved name with no matching slot gives null. The Deserialize call then
                    // throws, and the catch skips that entry.
                    var input = Inputs.IOs.Where(x => x.Name == name).FirstOrDefault();;
                    try
                    {
                        input.Deserialize(this,token as JObject);
                    }
                    catch 
                    {
                    }
                }
            }
            if (jobj["Outputs"] != null)
            {
                JArray jarr = jobj["Outputs"] as JArray;
                foreach (var token in jarr)
                {
                    string name = token["Name"].ToObject<string>();
                    string type = token["Type"].ToObject<string>();
                    // Same name matching as for the inputs: unmatched output entries are skipped
                    // through the catch.
                    var input = Outputs.IOs.Where(x => x.Name == name).FirstOrDefault(); 
                    try
                    {
                        input.Deserialize(this,token as JObject); 
                    }
                    catch 
                    {
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// 执行任务
        /// </summary>
        public void Do()
        {
            // BreakFlag and the task's KillFlag stop the run without changing any state.
            if (BreakFlag) return;
            if (ParentTask.KillFlag) return;
            // While the task is paused, Do reschedules itself instead of running, so it keeps
            // checking until the pause clears.
            if (ParentTask.PauseFlag)
            {
                delayTask.Action( ()=>
                {
                    Do();
                });
            }
            else {

                RetryTimes++;
                ParentTask.RunFunc(this);


                // Only signal-waiting functions check their outputs here. For any other function,
                // Do ends after RunFunc.
                if (Func.WaitSignal)
                {
                    // A true "完成" output marks the item finished and has the parent move on
                    // through RefreshTaskItem.
                    if (TaskValueIOHelper.ToObject<bool?>(Outputs["完成"]).Value == true)
                    {
                        Status = TaskStatusEnum.Finished;
                        Running = false;
                        Finished = true;
                        ParentTask.RefreshTaskItem();
                    }
                    else if (TaskValueIOHelper.ToObject<bool?>(Outputs["错误"]).Value == true)
                    {
                        // The error flags and event fire first. Then, if the item is still the
                        // task's current item, it retries or ends the task with the Error reason.
                        Error = true;
                        ParentTask?.CallTaskErrorEvent(this);
                        Status = TaskStatusEnum.Error;
                        // If the parent's current item is already another item, this one only
                        // triggers a refresh instead of retrying.
                        if (ParentTask?.CurrentTaskItem != this)
                        {
                            ParentTask.RefreshTaskItem();
                        }
                        else
                        {
                            if (AllowRetry)
                            {
                                delayTask.Action(() =>
                                {
                                    Do();
                                });
                            }
                            else
                                ParentTask?.FinishedProcess(Model.TaskInfo.TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum.Error);
                        }
                    }
                    else
                    {
                        // Neither flag is set, so the signal has not arrived yet. Retrying polls
                        // again, and with AllowRetry off the task ends with the Error reason.
                        if (ParentTask?.CurrentTaskItem != this)
                        {
                            ParentTask.RefreshTaskItem();
                        }
                        else
                        {
                            if (AllowRetry)
                            {
                                //这里不等待直接调用是有问题的
                                //vib pick  --直接运行的vib 会设置 震动盘服务器端的出料口和震动幅度。
                                //            如果震动盘服务端本身是正在工作的，就会出现意外。
                                //            延迟执行则会好很多。
                                delayTask.Action(() =>
                                {
                                    Do();
                                });
                            }
                            else
                                ParentTask?.FinishedProcess(Model.TaskInfo.TaskEntity.TaskFinishedEventArgs.FinishedReasonEnum.Error);
                        }
                    }
                }
            }
        }



    }
}
