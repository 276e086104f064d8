/*
 * Defines a data node with an integer input, a signal input, an untyped output labelled as the
 * byte array, and a signal output. Load subscribes one watcher to both the integer and the signal.
 * Only signal changes are acted on, and the signal value is passed on as it is, so editing the
 * integer alone changes neither output.
 */
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Windows;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 整数转换为字节数组
    /// </summary>
    public class ToBytesNode : LowCodeNode
    {
        /// <summary>
        /// The node is grouped as a data node, unlike the signal-only nodes in this folder, which
        /// use ConstantNodeType.
        /// </summary>
        public static NodeSort MainType { get; set; } = new DataNodeType();

        public static string NameDefine { get; set; } = "整数转换为字节数组";

        public static new string FIcon { get; set; } = "\uE928";

        public static int SortIndex { get; set; } = 2;

        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType);

        public override string Name => NameDefine;

        private ValueNodeInput<object?> Integer = new()
        {
            Name = "整数",
            Editor = new EditorTextBoxVM()
        };

        private ValueNodeInput<bool?> TI = new()
        {
            Name = "信号输入",
            Editor = new EditorCheckBoxVM()
        };

        private ValueNodeOutput<object> BytesOut = new()
        {
            Name = "字节数组输出",
            Editor = null
        };

        private ValueNodeOutput<bool?> TO = new()
        {
            Name = "信号输出"
        };

        /// <summary>
        /// The inputs are registered before the outputs, each group in the order shown.
        /// </summary>
        public ToBytesNode(): base()
        {
            InputsAdd(Integer);
            InputsAdd(TI);
            OutputsAdd(BytesOut);
            OutputsAdd(TO);
        }

        private string? namePrev = null;
        private int varType = -1;

        public override void Load()
        {
            Action<object?, object?> Watcher = (obj, val) =>
            {
                // Changes to Integer also reach this watcher but fall through, since only TI is
                // matched.
                if (obj == TI)
                {
                    if ((bool?)val == true)
                    {
                    }

                    // The signal is passed on for true, false and null alike.
                    TO.Value = (bool?)val;
                }
            };

            Assist.Subscribe(Assist.WhenAnyValue(Integer, x => x.Value), Watcher, true);
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), Watcher, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
