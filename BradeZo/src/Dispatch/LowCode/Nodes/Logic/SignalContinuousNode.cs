/*
 * Passes the signal input to the signal output unchanged, with true, false and null treated alike.
 */
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Windows;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 信号中继
    /// </summary>
    public class SignalContinuousNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new ConstantNodeType();

        public static string NameDefine { get; set; } = "信号中继";

        public static new string FIcon { get; set; } = "\uE7BA";

        public static int SortIndex { get; set; } = 2;

        /// <summary>
        /// Reflection over this class collects the endpoint properties that the node type exposes.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType);

        public override string Name => NameDefine;

        private ValueNodeInput<bool?> TI = new()
        {
            Name = "信号输入",
            Editor = new EditorCheckBoxVM(),
            Helper = Assist
            .Append(new Assist.HelperInfo(), "信号输入")
            .ToString()
        };

        private ValueNodeOutput<bool?> TO = new()
        {
            Name = "信号输出",
            Helper = Assist
            .Append(new Assist.HelperInfo(), "信号输出")
            .ToString()
        };

        /// <summary>
        /// Registers one input and one output with the base node. The signal is only passed on
        /// after Load has installed the watcher.
        /// </summary>
        public SignalContinuousNode() : base()
        {
            InputsAdd(TI);
            OutputsAdd(TO);
        }

        public override void Load()
        {
            Action<object?, object?> Watcher = (obj, val) =>
            {
                if (obj == TI)
                {
                    // The cast expects a bool or null, and any other value throws.
                    TO.Value = (bool?)val;
                }
            };

            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), Watcher, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
