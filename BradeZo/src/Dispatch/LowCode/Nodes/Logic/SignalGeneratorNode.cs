/*
 * Looks up a signal generator by the name typed into the input, outputs the generator object, and
 * mirrors each of its signals as a dynamically added nullable bool output. When the name changes,
 * Load's handler moves the NewSignalEvent subscription from the previous generator to the new one
 * and, on the UI thread, replaces the endpoints recorded in IOEx with one per signal.
 * Sg_NewSignalEvent then routes each incoming value to the endpoint whose name matches the signal,
 * and Dispose detaches the last subscribed generator.
 */
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using BradeZo.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 节点 - 信号发生器
    /// </summary>
    public class SignalGeneratorNode : LowCodeNode
    {
        #region 节点基本属性
        public override string Name { get => NameDefine;  }

        public static NodeSort MainType { get; set; } = new ConstantNodeType();
        public static string NameDefine { get; set; } = Map("信号发生器");
        public static string FIcon { get; set; } = "\uE69B";
        public static int SortIndex { get; set; } = 8;
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion 节点基本属性

        #region 输入输出
        #region 输入端点
        /// <summary>
        /// SG名称输入端点
        /// </summary>
        ValueNodeInput<string> SGName = new ValueNodeInput<string>()
        {
            Name = Map("信号发生器名称"),
            Editor = new EditorTextBoxVM()
        };
        #endregion

        #region 输出端点
        /// <summary>
        /// SG输出端点
        /// </summary>
        ValueNodeOutput<ISignalGenerator> SG = new ValueNodeOutput<ISignalGenerator>()
        {
            Name = Map("对象"),
            Editor = null,
        };

        /// <summary>
        /// 值输出端点
        /// </summary>
        ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>()
        {
            Name = Map("信号输出"),
            Editor = null,
        };


        /// <summary>
        /// 当前SG
        /// </summary>
        ISignalGenerator sg = null;
        /// <summary>
        /// 上个SG
        /// </summary>
        ISignalGenerator sgPrev = null;
        /// <summary>
        /// 按SG信号动态添加的端点集合
        /// </summary>
        public BradeZo.Model.Global.SafeList<Endpoint> IOEx { get; set; } = new BradeZo.Model.Global.SafeList<Endpoint>();
        #endregion
        #endregion

        public SignalGeneratorNode()
        {
            InputsAdd(SGName);
            OutputsAdd(SG);
            OutputsAdd(TO);
        }

        public override void Load()
        {
            void OnValueChanged(object obj, object val)
            {
                // Only changes that come from the name input are handled, and a null name leaves
                // everything as it is.
                if (obj == SGName)
                {
                    if (val != null)
                    {
                        //获取SG
                        sg = BradeZo.Model.Global.Instance.GetSignal(val as string);
                        //取消上个SG的事件订阅
                        if (sgPrev != null)
                            sgPrev.NewSignalEvent -= Sg_NewSignalEvent;
                        // Because sgPrev is unsubscribed first, looking up the same generator
                        // again ends with one handler attached, not two.
                        if (sg != null)
                        {
                            //将SG输出
                            SG.Value = sg;
                            //事件订阅
                            sg.NewSignalEvent += Sg_NewSignalEvent;
                            // The same generator again (Load re-subscribing after 组合 / 解组)
                            // keeps its signal outputs and their links.
                            if (sg == sgPrev)
                                return;
                            //清空上个SG的端点
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                // Only endpoints this node added for signals are removed, so the
                                // fixed SGName, SG and TO endpoints stay. This job is posted
                                // before the one that adds the new outputs.
                                foreach (var i in IOEx)
                                {
                                    if (i is InputEndpoint)
                                        InputsRemove(i as InputEndpoint);
                                    else if (i is OutputEndpoint)
                                        OutputsRemove(i as OutputEndpoint);
                                }
                                IOEx.Clear();
                            });

                            //添加SG输出端点
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                int i = 0;
                                foreach (var x in sg.Signals)
                                {
                                    // An output is named Name_Number, for example DI_3 for a
                                    // signal named DI with Number 3. Sg_NewSignalEvent rebuilds
                                    // the same string to find this endpoint.
                                    ValueNodeOutput<bool?> v = new ValueNodeOutput<bool?>()
                                    {
                                        Name = x.Name + "_" + x.Number,
                                        Editor = null
                                    };
                                    // The output is recorded in IOEx as well as in the node's
                                    // outputs, so the next change of generator can remove exactly
                                    // these.
                                    IOEx.Add(v);
                                    OutputsAdd(v);
                                    ++i;
                                }
                            });
                        }
                        // This line is also reached after a failed lookup. In that case sgPrev
                        // becomes null, and SG and the dynamic outputs keep their old contents.
                        sgPrev = sg;
                    }
                }
            };
            SGName.WhenAnyValue(x => x.Value).Subscribe(OnValueChanged, true);
        }

        /// <summary>
        /// The signal is found through the current sg, not the sender, so a value is applied only
        /// when its Idx matches a signal of the generator selected now.
        /// </summary>
        private void Sg_NewSignalEvent(object sender, NewSignalEventArgs e)
        {
            if (sg == null)
                return;
            // Idx is matched against Number, not used as a position, so it is not bounded by
            // the signal count.
            if (e.Idx >= 0)
            {
                // If several signals share a Number, FirstOrDefault takes the first. When no
                // signal matches, the value is dropped.
                SignalGenerator.SignalType signal = sg.Signals.Where(x => x.Number == e.Idx).FirstOrDefault();
                if (signal != null)
                {
                    // A missing name or an endpoint of another type yields null here, and the
                    // value is then dropped.
                    ValueNodeOutput<bool?> v = IOEx.Where(x => x.Name == signal.Name + "_" + signal.Number).FirstOrDefault() as ValueNodeOutput<bool?>;
                    if (v != null)
                    {
                        v.Value = e.Value;
                    }
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Detaches the handler from the last generator that was subscribed. After a successful
            // load, sgPrev is the same object as sg.
            if (sgPrev != null)
                sgPrev.NewSignalEvent -= Sg_NewSignalEvent;
        }
    }
}
