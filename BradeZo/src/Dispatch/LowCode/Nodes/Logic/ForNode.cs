/*
 * Steps through a list, one item for each trigger pulse, behind an enable gate. A true Start
 * stores the list's count, rewinds the index and emits the first item, and each true Trigger emits
 * the next one. Next is the only place that advances curIdx and writes Item, CurIndex and a
 * true-then-false pulse on TriggerOut, and it raises Finished once the stored length is used up.
 * Setting Enable to false rewinds the index and clears the outputs, and Start and Trigger are
 * ignored while Enable is false.
 */
using BradeZo.Dispatch.LowCode.Editor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Media.TextFormatting;
using Swashbuckle.AspNetCore.Annotations;


namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// For循环
    /// </summary>
    public class ForNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new FlowControlNodeType();
        public static string NameDefine { get; set; } = "For循环"; 
        public static string FIcon { get; set; } = "\uE79F";
        public static int SortIndex { get; set; } = 2;
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType!);
        public override string Name => NameDefine;
        ValueNodeInput<object?> LoopBody { get; set; } = new ValueNodeInput<object?>()
        {
            Name = "遍历列表",
            Helper = new Assist.HelperInfo()
                .Append("循环遍历一个列表的值")
                .ToString()
        };
        /// <summary>
        /// 启动
        /// </summary>
        ValueNodeInput<bool?> Start { get; set; } = new ValueNodeInput<bool?>()
        {
            Name = "启动信号",
            Editor = new EditorCheckBoxVM(),
            Helper = new Assist.HelperInfo()
                .Append("启动信号，false - true开始一次循环，索引自动恢复到最小索引")
                .ToString()
        };
        /// <summary>
        /// 功能触发
        /// </summary>
        ValueNodeInput<bool?> Trigger { get; set; } = new ValueNodeInput<bool?>()
        {
            Name = "触发信号",
            Editor = new EditorCheckBoxVM(),
            Helper = new Assist.HelperInfo()
                .Append("脉冲信号，false - true为一次触发")
                .ToString()
        };
        /// <summary>
        /// 使能
        /// </summary>
        ValueNodeInput<bool?> Enable { get; set; } = new ValueNodeInput<bool?>()
        {
            Name = "使能",
            Editor = new EditorCheckBoxVM(),
            ExpertEndpoint = true,
            Helper = new Assist.HelperInfo()
                .Append("True:启动当前功能块 False:暂停当前功能块")
                .ToString()
        };
        ValueNodeOutput<bool?> TriggerOut { get; set; } = new ValueNodeOutput<bool?>()
        {
            Name = "信号输出",
            Helper = new Assist.HelperInfo()
                .Append("输出信号，整个功能块操作完成后输出一次")
                .ToString()
        };
        /// <summary>
        /// 遍历Item
        /// </summary>
        ValueNodeOutput<object?> Item { get; set; } = new ValueNodeOutput<object?>()
        {
            Name = "项目",
            Helper = new Assist.HelperInfo()
                .Append("遍历时的每个值输出")
                .ToString()
        };
        /// <summary>
        /// 当前循环索引
        /// </summary>
        ValueNodeOutput<int?> CurIndex { get; set; } = new ValueNodeOutput<int?>()
        {
            Name = "当前索引"
        };
        /// <summary>
        /// 遍历完成
        /// </summary>
        ValueNodeOutput<bool?> Finished { get; set; } = new ValueNodeOutput<bool?>()
        {
            Name = "遍历结束",
            Helper = new Assist.HelperInfo()
                .Append("当循环遍历完一次时，输出一次true")
                .ToString()
        };
        Action<object, object?>? actionSelf = null;
        /// <summary>
        /// The item count captured at the last Start; Next compares against this, not the list's
        /// current count. A Start whose LoopBody is not an IList keeps the previous count.
        /// </summary>
        int length = 0;
        /// <summary>
        /// The index of the item last emitted. It is -1 after Start, after Enable goes false and
        /// after a loop completes, so the next call to Next emits index 0.
        /// </summary>
        int curIdx = int.MinValue;
        public ForNode()
        {
            Helper = new Assist.HelperInfo()
                .Append("提供For循环数据遍历工具，可对数据列表进行遍历操作")
                .ToString();
            // Both the editor value and the endpoint value start true, so the node works without
            // anything connected to Enable.
            Enable.Editor.Value = true;
            Enable.Value = true;
            InputsAdd(LoopBody);
            InputsAdd(Start);
            InputsAdd(Trigger);
            InputsAdd(Enable);
            OutputsAdd(TriggerOut);
            OutputsAdd(Item);
            OutputsAdd(Finished);
            OutputsAdd(CurIndex);
        }
        public void Next()
        {
            // Example with 3 items: Start emits index 0, and two triggers emit 1 and 2. The third
            // trigger finds 2 >= 2, rewinds to -1, sets Finished and emits nothing, and a further
            // trigger starts again at 0. An empty list at Start gives length 0, so -1 >= -1
            // finishes at once.
            if (curIdx >= (length - 1))
            {
                curIdx = -1;//最大值迭代完后，循环结束，自动重置到初始索引值
                TriggerOut.Value = false;
                Finished.Value = true;
                return;
            }
            try
            {
                Finished.Value = false;
                // If LoopBody is no longer a list, nothing is emitted and curIdx stays. If the
                // list has become shorter than length, ls[curIdx] throws after curIdx and CurIndex
                // have already advanced, and the catch swallows the exception.
                if (LoopBody.Value is IList ls)
                {
                    curIdx++;
                    CurIndex.Value = curIdx;
                    Item.Value = ls[curIdx];//逐个输出
                    // Writing true and then false gives downstream nodes one pulse per item, after
                    // Item and CurIndex already hold the new values.
                    TriggerOut.Value = true;
                    TriggerOut.Value = false;
                }
            }
            catch { }
        }
        public override void Load()
        {
            actionSelf = (obj, val) =>
            {
                var enable = Enable.Value ?? false;
                var trigger = Trigger.Value;
                // Start acts only on a true value while enabled; a false Start, or any Start while
                // disabled, changes nothing.
                if (obj == Start && enable)
                {
                    if (val as bool? == true)
                    {
                        curIdx = -1;
                        if (LoopBody.Value is IList ls)
                            length = ls.Count;//计算长度
                        Next();
                        return;
                    }
                }
                else if (obj == Trigger && enable)
                {
                    trigger = val as bool?;
                    // Only a true Trigger advances the loop; a false value is the reset half of
                    // the pulse and does nothing.
                    if (trigger == true)
                    {
                        //可执行的情况下，执行
                        Next();
                        return;
                    }
                }
                else if (obj == Enable)
                {
                    // Enable turning true does nothing here; the next Start or Trigger carries on
                    // from curIdx.
                    if (val as bool? == false)
                    {
                        curIdx = -1;//恢复索引到初始
                        Item.Value = null;
                        TriggerOut.Value = false;
                        Finished.Value = false;
                    }
                }
            };
            Assist.Subscribe(Start.WhenAnyValue(x => x.Value), actionSelf, true);
            Assist.Subscribe(Trigger.WhenAnyValue(x => x.Value), actionSelf, true);
            Assist.Subscribe(Enable.WhenAnyValue(x => x.Value), actionSelf, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
