/*
 * Defines a data node that takes a byte collection and a signal and exposes an integer output and
 * a signal output. When the signal becomes true and no bytes are present, the integer output is
 * cleared to null, and the signal value is then passed on. Changes to the byte input reach the
 * shared watcher but are ignored, since only the signal input is matched.
 */
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Windows;
using static System.Net.Mime.MediaTypeNames;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 字节数组转换整数
    /// </summary>
    public class ToIntegerNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new DataNodeType();

        public static string NameDefine { get; set; } = "字节数组转换整数";

        public static new string FIcon { get; set; } = "\uE928";

        public static int SortIndex { get; set; } = 2;

        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType);

        public override string Name => NameDefine;

        /// <summary>
        /// The input is declared as object so that any value can be wired in. It is treated as
        /// bytes only when it implements IList&lt;byte&gt;, which byte arrays and List&lt;byte&gt;
        /// do.
        /// </summary>
        private ValueNodeInput<object?> Bytes = new()
        {
            Name = "字节数组",
            Editor = new EditorTextBoxVM()
        };

        private ValueNodeInput<bool?> TI = new()
        {
            Name = "信号输入",
            Editor = new EditorCheckBoxVM()
        };

        private ValueNodeOutput<object?> IntegerOut = new()
        {
            Name = "整数输出",
            Editor = null
        };

        private ValueNodeOutput<bool?> TO = new()
        {
            Name = "信号输出"
        };

        public ToIntegerNode() : base()
        {
            InputsAdd(Bytes);
            InputsAdd(TI);
            OutputsAdd(IntegerOut);
            OutputsAdd(TO);
        }

        private string? namePrev = null;
        private int varType = -1;

        public override void Load()
        {
            Action<object?, object?> Watcher = (obj, val) =>
            {
                if (obj == TI)
                {
                    if ((bool?)val == true)
                    {
                        if (Bytes.Value != null)
                        {
                            // The as cast yields null for values that are not byte lists, such as
                            // a string typed into the editor, instead of throwing.
                            IList<byte>? bs = Bytes.Value as IList<byte>;

                            if(bs != null)
                            {

                            }
                        }
                        else
                        {
                            // Clearing to null keeps an integer from a previous trigger from being
                            // passed on when the byte input is empty.
                            IntegerOut.Value = null;
                        }
                    }

                    // The signal is passed on after IntegerOut has been handled, for true, false
                    // and null alike.
                    TO.Value = (bool?)val;
                }
            };

            Assist.Subscribe(Assist.WhenAnyValue(Bytes, x => x.Value), Watcher, true);
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), Watcher, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
