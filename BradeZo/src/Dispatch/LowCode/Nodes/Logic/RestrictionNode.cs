/*
 * Connects the node to named restrictions on a chosen set of stations or paths and acts as their
 * TestRoutingEvent handler. Type, Objects and RestrictionName are copied into fields, and each
 * change runs Refresh. Refresh detaches the old handlers, releases any waiting test, hooks the
 * matching restrictions and resets Sem. When a hooked restriction raises its test, the handler
 * publishes the routing details and pulses TO. It then waits until Accomplish turns true or the
 * hooks are rebuilt or disposed, and returns Enable as the answer.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items.RestrictionType;
using BradeZo.Model.Interface;
using System.ComponentModel;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class RestrictionNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }

        /// <summary>
        /// Refresh treats 0 as station names and 1 as path names, matching the order of the two
        /// combo items added in the constructor.
        /// </summary>
        private ValueNodeInput<int?> Type = new ValueNodeInput<int?>() { Name = "对象类型", Editor = new EditorComboBoxVM() };
        private ValueNodeInput<object> Objects = new ValueNodeInput<object>() { Name = "对象集合", Editor = new EditorEditableListBoxVM(), HideConnectionEndpoint = true };
        private ValueNodeInput<string> RestrictionName = new ValueNodeInput<string>() { Name = "附加配置名称", Editor = new EditorTextBoxVM() };
        /// <summary>
        /// Typed as object, so only a boxed true makes a test pass; anything else, including the
        /// string "true", gives false.
        /// </summary>
        private ValueNodeInput<object> Enable = new ValueNodeInput<object>() { Name = "是否启用" };
        private ValueNodeInput<bool?> Accomplish = new ValueNodeInput<bool?>() { Name = "完成判断信号" };
        private ValueNodeOutput<object> Restriction = new ValueNodeOutput<object>() { Name = "附加配置输出" };
        private ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>() { Name = "信号输出" };

        private ValueNodeOutput<string> SourceMark = new ValueNodeOutput<string>() { Name = "起始地标" };
        private ValueNodeOutput<string> DestMark = new ValueNodeOutput<string>() { Name = "目标地标" };
        private ValueNodeOutput<string> PrevMark = new ValueNodeOutput<string>() { Name = "前一地标" };
        private ValueNodeOutput<string> CurMark = new ValueNodeOutput<string>() { Name = "当前地标" };
        private ValueNodeOutput<string> PrevPath = new ValueNodeOutput<string>() { Name = "前一路径" };
        private ValueNodeOutput<string> CurPath = new ValueNodeOutput<string>() { Name = "当前路径" };
        private ValueNodeOutput<IAgv> Agv = new ValueNodeOutput<IAgv>() { Name = "AGV" };
        private ValueNodeOutput<double> AgvAngle = new ValueNodeOutput<double>() { Name = "AGV当前角度" };

        /// <summary>
        /// Auto-reset event: each Set wakes one waiting test and resets itself, and a Set with no
        /// waiter stays signalled until the next test consumes it or Refresh resets it.
        /// </summary>
        public System.Threading.AutoResetEvent Sem { get; set; } = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// Restrictions currently hooked, recorded so RemoveAllHandlers can detach exactly these.
        /// </summary>
        List<IRestriction> prevRestrictions = new List<IRestriction>();

        /// <summary>
        /// Waiting tests also wait on this source's token; cancelling it wakes all of them at once.
        /// </summary>
        private System.Threading.CancellationTokenSource waitRelease = new System.Threading.CancellationTokenSource();

        /// <summary>
        /// The new source is installed before the old one is cancelled, so tests that capture a
        /// token after the swap get an uncancelled one, while every wait on the old token wakes.
        /// </summary>
        private void ReleaseWaiting()
        {
            var old = waitRelease;
            waitRelease = new System.Threading.CancellationTokenSource();
            old.Cancel();
        }

        //节点分类
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        //节点名称
        public static string NameDefine { get; set; } = "附加配置";
        //4.1矢量库中unicode字符
        public static string FIcon { get; set; } = "\ue6b5";
        //排序指标
        public static int SortIndex { get; set; } = 2;

        //缓存类型对应端口
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } =
            GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public RestrictionNode()
        {
            Type.Editor.Items.Add("站点");
            Type.Editor.Items.Add("路径");
            this.InputsAdd(Type);
            this.InputsAdd(Objects);
            this.InputsAdd(RestrictionName);
            this.InputsAdd(Enable);
            this.InputsAdd(Accomplish);
            this.OutputsAdd(SourceMark);
            this.OutputsAdd(DestMark);
            this.OutputsAdd(PrevMark);
            this.OutputsAdd(CurMark);
            this.OutputsAdd(PrevPath);
            this.OutputsAdd(CurPath);
            this.OutputsAdd(Agv);
            this.OutputsAdd(AgvAngle);
            this.OutputsAdd(TO);
        }

        /// <summary>
        /// Duplicate names in Objects hook the same restriction twice; the list then records it
        /// twice, so RemoveAllHandlers undoes both subscriptions.
        /// </summary>
        public void AddHandler(IRestriction restriction)
        {
            restriction.TestRoutingEvent += Restriction_TestRoutingEvent;
            prevRestrictions.Add(restriction);
        }

        /// <summary>
        /// Must run before rehooking, or each Refresh would add another subscription to the same
        /// restriction.
        /// </summary>
        public void RemoveAllHandlers()
        {
            if (prevRestrictions != null && prevRestrictions.Count > 0)
            {
                foreach (var restriction in prevRestrictions)
                {
                    restriction.TestRoutingEvent -= Restriction_TestRoutingEvent;
                }
            }
            prevRestrictions.Clear();
        }

        /// <summary>
        /// Runs on the thread that raises TestRoutingEvent and blocks it with no timeout until
        /// Accomplish becomes true or the hooks are rebuilt or disposed.
        /// </summary>
        private bool Restriction_TestRoutingEvent(object sender, TestRoutingEventArgs e)
        {
            // The token is captured first, so this call still wakes when a Refresh or Dispose
            // cancels it after waitRelease has been swapped.
            var release = waitRelease.Token;
            SourceMark.Value = e.SourceMark;
            DestMark.Value = e.DestMark;
            PrevMark.Value = e.PrevMark;
            CurMark.Value = e.CurMark;
            PrevPath.Value = e.PrevPath;
            CurPath.Value = e.CurPath;
            Agv.Value = e.Agv;
            AgvAngle.Value = e.AgvAngle;
            // True followed at once by false gives downstream nodes that act on a true input one
            // trigger per test.
            TO.Value = true;
            TO.Value = false;

            // Both ways of waking fall through to the same Enable check, so a wait released by
            // Refresh or Dispose still answers with the current Enable value.
            System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] { Sem, release.WaitHandle });
            // A boxed bool? is either a bool or null, so the second branch only ever sees a plain
            // bool.
            if (Enable.Value == null) return false;
            else if (Enable.Value is bool || Enable.Value is bool?)
            {
                bool isEnable = Enable.Value is bool && (bool)Enable.Value;
                return isEnable;
            }
            else return false;
        }

        /// <summary>
        /// Refresh reads these cached copies rather than the port values; an empty restrictionName,
        /// a null type or an empty name list leaves nothing hooked.
        /// </summary>
        int? type = null;
        string restrictionName = "";
        List<string> objectsName = new List<string>();

        /// <summary>
        /// Example: type 1, names ["P1", "P2"] and restriction name "X" hook the restriction named
        /// X on each path that GetPath finds, and names that are not found are skipped.
        /// </summary>
        public void Refresh()
        {
            RemoveAllHandlers();
            ReleaseWaiting();
            if (restrictionName != "" && type != null && objectsName != null && objectsName.Count > 0)
            {
                foreach (var name in objectsName)
                {
                    if (type == 0)
                    {
                        IStation station = BradeZo.Model.Global.Instance.GetStation(name);
                        if (station != null)
                        {
                            // Only the first restriction with that name on each station or path is
                            // hooked.
                            var restriction = station.Restrictions.Where(x => x.Name == restrictionName).FirstOrDefault();
                            if (restriction != null) AddHandler(restriction);
                        }
                    }
                    else if (type == 1)
                    {
                        var path = BradeZo.Model.Global.Instance.GetPath(name);
                        if (path != null)
                        {
                            var restriction = path.Restrictions.Where(x => x.Name == restrictionName).FirstOrDefault();
                            if (restriction != null) AddHandler(restriction);
                        }
                    }
                }
            }
            // Clears an Accomplish signal that arrived with no waiter, so it cannot pass the first
            // test under the new configuration.
            Sem.Reset();
        }

        public override void Load()
        {
            Action<object, object> assistAct = (obj, val) =>
            {
                if (obj == Type)
                {
                    if (val != null)
                    {
                        // A null Type is ignored, so clearing the combo keeps the previous type.
                        type = (int)val;
                        Refresh();
                    }
                }
                else if (obj == Objects)
                {
                    if (val != null && val is EditorEditableListBox.LBItems objs)
                    {
                        // The whole name list is replaced, using each item's ToString as a station
                        // or path name.
                        objectsName.Clear();
                        foreach (var item in objs)
                        {
                            objectsName.Add(item.ToString());
                        }
                        Refresh();
                    }
                }
                else if (obj == RestrictionName)
                {
                    if (val != null)
                    {
                        // A null value is ignored, but an empty string is stored and Refresh then
                        // hooks nothing.
                        restrictionName = val as string;
                        Refresh();
                    }
                }
                else if (obj == Accomplish)
                {
                    // A false value has no effect; each change to true releases at most one
                    // waiting test.
                    if (Accomplish.Value == true)
                    {
                        Sem.Set();
                    }
                }
            };
            Assist.Subscribe(Assist.WhenAnyValue(Type, x => x.Value), assistAct);
            Assist.Subscribe(Assist.WhenAnyValue(Objects, x => x.Value), assistAct);
            Assist.Subscribe(Assist.WhenAnyValue(RestrictionName, x => x.Value), assistAct);
            Assist.Subscribe(Assist.WhenAnyValue(Accomplish, x => x.Value), assistAct);
        }

        public override void Dispose()
        {
            // Dispose detaches the handlers and releases any test already waiting.
            RemoveAllHandlers();
            ReleaseWaiting();
            base.Dispose();
        }
    }
}
