/*
 * Starts a navigation task when the TI signal input turns true, provided an AGV and a destination
 * name are set and the destination resolves to a station through Global.Instance.GetStation. The
 * task is started through TaskHelper.RunTask, and the result is published on Success, Error and
 * Task. The last started task is kept in prevTask so that its finished-event subscription can move
 * to the next task and be dropped on Dispose. When that task finishes, TaskFinished turns true and
 * Task is cleared. TO copies every TI value whatever the outcome, and all of this depends on the
 * subscription made in Load.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.TaskInfo;
using System.ComponentModel;
using static BradeZo.Model.TaskInfo.TaskEntity;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class NavigateNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }

        private ValueNodeInput<IAgv> Agv { get; set; } = new ValueNodeInput<IAgv>() { Name = "Agv", Editor = new EditorTextBoxVM() };
        private ValueNodeInput<string> Dest { get; set; } = new ValueNodeInput<string>() { Name = "目标地标", Editor = new EditorTextBoxVM() };
        private ValueNodeInput<bool?> TI { get; set; } = new ValueNodeInput<bool?>() { Name = "信号输入", Editor = new EditorCheckBoxVM() };
        private ValueNodeOutput<bool?> Success { get; set; } = new ValueNodeOutput<bool?>() { Name = "成功信号" };
        private ValueNodeOutput<string> Error { get; set; } = new ValueNodeOutput<string>() { Name = "失败原因" };
        private ValueNodeOutput<object> Task { get; set; } = new ValueNodeOutput<object>() { Name = "任务对象" };
        private ValueNodeOutput<bool?> TaskFinished { get; set; } = new ValueNodeOutput<bool?>() { Name = "任务完成" };
        private ValueNodeOutput<bool?> TO { get; set; } = new ValueNodeOutput<bool?>() { Name = "信号输出" };

        /// <summary>
        /// Last task this node started; it stays set after the task finishes and is used only to
        /// detach Entity_TaskFinishedEvent before a new task subscribes and on Dispose.
        /// </summary>
        TaskEntity prevTask = null;

        //节点分类
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        //节点名称
        public static string NameDefine { get; set; } = "导航";
        //4.1矢量库中unicode字符
        public static string FIcon { get; set; } = "\ue6b5";
        //排序指标
        public static int SortIndex { get; set; } = 4;

        //缓存类型对应端口
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } =
            GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public NavigateNode()
        {
            InputsAdd(Agv);
            InputsAdd(Dest);
            InputsAdd(TI);
            OutputsAdd(Success);
            OutputsAdd(Error);
            OutputsAdd(Task);
            OutputsAdd(TaskFinished);
            OutputsAdd(TO);
        }

        public override void Load()
        {
            // The callback reacts only when obj is the TI endpoint, and it starts a task only
            // while TI holds true.
            Action<object, object> assistAct = (obj, val) =>
            {
                if (obj == TI)
                {
                    // A false or null TI skips the task logic and only reaches the TO update
                    // below.
                    if (TI.Value == true)
                    {
                        if (Agv.Value != null && Dest.Value != null)
                        {
                            IAgv agv = Agv.Value;
                            string dest = Dest.Value;
                            // If GetStation gives no station for this name, no task is started and
                            // only TO changes.
                            IStation station = BradeZo.Model.Global.Instance.GetStation(dest);
                            if (agv != null && station != null)
                            {
                                // Detaching here means a late finish of the old task cannot set
                                // TaskFinished or clear Task after the new task's entity has been
                                // published.
                                if (prevTask != null) prevTask.TaskFinishedEvent -= Entity_TaskFinishedEvent;
                                // The task is requested by that template name; the lambda fills
                                // the parameter dictionary with the AGV's name and the destination
                                // name.
                                TaskResult res = TaskHelper.RunTask("导航到目标点", (paras) =>
                                {
                                    paras["AGV"] = agv.Name;
                                    paras["目标点"] = dest;
                                });
                                if (res.Success)
                                {
                                    // TaskFinished is not reset here, so once any earlier task has
                                    // finished it reads true from then on.
                                    Success.Value = true;
                                    Error.Value = "";
                                    Task.Value = res.Entity;
                                    res.Entity.TaskFinishedEvent += Entity_TaskFinishedEvent;
                                    prevTask = res.Entity;
                                }
                                else
                                {
                                    // The previous task was already detached above, so its finish
                                    // no longer reaches this node, although prevTask still refers
                                    // to it.
                                    Success.Value = false;
                                    Error.Value = res.Message;
                                    Task.Value = null;
                                }
                            }
                        }
                    }
                    // Set last, after the task outputs, and cast with as, so false or null on TI
                    // pass through as well as true.
                    TO.Value = val as bool?;
                }
            };
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), assistAct);
        }

        private void Entity_TaskFinishedEvent(object sender, TaskEntity.TaskFinishedEventArgs e)
        {
            TaskFinished.Value = true;
            Task.Value = null;
        }

        public override void Dispose()
        {
            // Without this, the last task's finish event would still call into this node after
            // disposal.
            if (prevTask != null) prevTask.TaskFinishedEvent -= Entity_TaskFinishedEvent;
            base.Dispose();
        }
    }
}
