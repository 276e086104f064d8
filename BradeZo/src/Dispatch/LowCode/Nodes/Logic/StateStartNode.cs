/*
 * Starts or stops a state machine collection, found by name through Global.Instance, on a rising
 * edge of the Start or Stop input. startPrev and stopPrev hold the last value seen on each input,
 * so a collection is run only when Start goes from false to true and is stopped only when Stop
 * does. Each edge repeats the lookup by name, so StateName can change between a start and a stop.
 * Updates arriving while StateName is null are ignored completely.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using BradeZo.Dispatch.LowCode.Editor;
using Timer = System.Timers.Timer;
using Microsoft.Web.WebView2.Wpf;



namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 状态机启动
    /// </summary>
    public class StateStartNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new FlowControlNodeType();
        public static string NameDefine { get; set; } = "启动状态机";
        public static string FIcon { get; set; } = "\uE748";
        public static int SortIndex { get; set; } = 10;
        /// <summary>
        /// Inside this static initializer GetCurrentMethod has StateStartNode as its DeclaringType,
        /// so the endpoints are gathered for this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType!);
        public override string Name => NameDefine;
        ValueNodeInput<string?> StateName { get; set; }
        ValueNodeInput<bool?> Start { get; set; }
        ValueNodeInput<bool?> Stop { get; set; }

        ValueNodeOutput<bool?> Running { get; set; }
        ValueNodeOutput<bool?> IsStop { get; set; }

        Action<object, object?>? actionSelf = null;
        public StateStartNode()
        {
            Helper = new Assist.HelperInfo()
                .Append("用于启动状态机")
                .ToString();
            StateName = new ValueNodeInput<string?>()
            {
                Name = "状态机名称",
                Editor = new EditorTextBoxVM(),
                Helper = new Assist.HelperInfo()
                .Append("状态机名称由状态机入口功能块配置，这里填写该名称即可启动该状态机")
                .ToString()
            };
            Start = new ValueNodeInput<bool?>()
            {
                Name = "启动状态机",
                Editor = new EditorCheckBoxVM(),
                Helper = new Assist.HelperInfo()
                .Append("启动信号，false - true启动状态机，如果状态机执行中则无效")
                .ToString()
            };
            Stop = new ValueNodeInput<bool?>()
            {
                Name = "停止状态机",
                Editor = new EditorCheckBoxVM(),
                ExpertEndpoint = true,
                Helper = new Assist.HelperInfo()
                .Append("立即停止状态机，无论状态机是否执行完成")
                .ToString()
            };
            Running = new ValueNodeOutput<bool?>()
            {
                Name = "运行中",
                Helper = new Assist.HelperInfo()
                .Append("输出信号，表示状态机正在运行中")
                .ToString()
            };
            IsStop = new ValueNodeOutput<bool?>()
            {
                Name = "停止",
                ExpertEndpoint = true,
                Helper = new Assist.HelperInfo()
                .Append("输出信号，表示状态机已经停止")
                .ToString()
            };
            InputsAdd(StateName);
            InputsAdd(Start);
            InputsAdd(Stop);
            OutputsAdd(Running);
            OutputsAdd(IsStop);
        }
        /// <summary>
        /// The last non-null Start value seen while StateName was set; an update with a null value
        /// or a null StateName leaves it unchanged.
        /// </summary>
        bool startPrev = false;
        /// <summary>
        /// The last non-null Stop value seen while StateName was set, and it is updated under the
        /// same conditions as startPrev.
        /// </summary>
        bool stopPrev = false;
        public override void Load()
        {
            actionSelf = (obj, val) =>
            {
                if (obj == Start)
                {
                    // Example: Start values false, true, true, false and true run the collection
                    // twice, on the second value and on the fifth.
                    if (val != null && StateName.Value != null)
                    {
                        bool start = (bool)val;
                        if (start && !startPrev)
                        {
                            // If no collection has this name, nothing runs, but startPrev is still
                            // updated below, so this edge is used up and a later run needs a new
                            // false-to-true change.
                            StateMachineCollection? collection = Global.Instance.GetStateMachineCollectionsFromName(StateName.Value);
                            if (collection != null)
                            {
                                collection.Run();
                            }
                        }
                        // Storing every value, not only true ones, lets a false value re-arm the
                        // edge detection.
                        startPrev = start;
                    }
                }
                if (obj == Stop)
                {
                    if (val != null && StateName.Value != null)
                    {
                        bool stop = (bool)val;
                        // Only a false-to-true change stops the collection; holding Stop at true
                        // does not call Stop again.
                        if (stop && !stopPrev)
                        {
                            StateMachineCollection? collection = Global.Instance.GetStateMachineCollectionsFromName(StateName.Value);
                            if (collection != null)
                            {
                                collection.Stop();
                            }
                        }
                        // This is updated even when the lookup fails, the same as startPrev.
                        stopPrev = stop;
                    }
                }
            };
            Assist.Subscribe(Start.WhenAnyValue(x => x.Value), actionSelf, true);
            Assist.Subscribe(Stop.WhenAnyValue(x => x.Value), actionSelf, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
