/*
 * Binds a named, typed variable held through ROMHelper on ROM.Current to the flow graph. Choosing
 * a name or a type configures the entry with a default value of the chosen type. A true write
 * signal stores the converted input value, and a true read signal loads the stored value into the
 * output. namePrev and varType remember the last applied name and type, so that a type change can
 * remove the entry made under the old type. Errors from the store or from conversion are
 * swallowed, and the shared signal output copies whichever of the two signals changed last.
 */
using BradeZo.Dispatch;
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class ROMVarNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new DataNodeType();

        public static string NameDefine { get; set; } = "可存储变量";

        public static new string FIcon { get; set; } = "\uE928";

        public static int SortIndex { get; set; } = 2;

        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType);

        public override string Name => NameDefine;

        private ValueNodeInput<string> VarName = new()
        {
            Name = "变量名称",
            Editor = new EditorTextBoxVM(),
            Helper = Assist
            .Append(new Assist.HelperInfo(), "输入变量名称")
            .ToString(),
        };

        private ValueNodeInput<int?> VarType = new()
        {
            Name = "变量类型",
            Editor = new EditorComboBoxVM()
        };

        private ValueNodeInput<object?> ValueIn = new()
        {
            Name = "输入值",
            Editor = new EditorTextBoxVM()
        };

        private ValueNodeInput<bool?> WTI = new()
        {
            Name = "写入信号",
            Editor = new EditorCheckBoxVM()
        };

        private ValueNodeInput<bool?> RTI = new()
        {
            Name = "读取信号",
            Editor = new EditorCheckBoxVM()
        };

        private ValueNodeOutput<object?> ValueOut = new()
        {
            Name = "输出值",
            Editor = null
        };

        private ValueNodeOutput<bool?> TO = new()
        {
            Name = "信号输出",
            Helper = Assist
            .Append(new Assist.HelperInfo(), "信号输出")
            .ToString()
        };


        public ROMVarNode(): base()
        {
            // The combo box positions double as the type codes tested below: 0 is bool, 1 is int,
            // 2 is double and 3 is string. The default is bool.
            VarType.Editor.Items.Add("布尔");
            VarType.Editor.Items.Add("整数");
            VarType.Editor.Items.Add("浮点数");
            VarType.Editor.Items.Add("字符串");
            VarType.Value = 0;
            InputsAdd(VarName);
            InputsAdd(VarType);
            InputsAdd(ValueIn);
            InputsAdd(WTI);
            InputsAdd(RTI);
            OutputsAdd(ValueOut);
            OutputsAdd(TO);
        }

        /// <summary>
        /// These hold the name and type last applied by the watcher. A varType of -1 means no type
        /// has been applied yet, so the first configuration removes nothing.
        /// </summary>
        private string? namePrev = null;
        private int varType = -1;

        /// <summary>
        /// Configures the entry named by VarName with a default value for the selected type.
        /// Nothing happens while the name is empty or no type is selected, and any exception from
        /// Config is swallowed.
        /// </summary>
        public void createROM()
        {
            if (string.IsNullOrEmpty(VarName.Value) || VarType.Value == null) return;

            // This runs before the watcher records the new type, so varType still holds the old
            // one. Example: with type 1 applied under name a, choosing type 3 removes a,
            // configures a as an empty string, and the watcher then stores 3. A name change with
            // the type unchanged removes nothing.
            if (varType != -1 && varType != VarType.Value)
                ROMHelper.Remove(ROM.Current, namePrev);

            try
            {
                if (VarType.Value == 0)
                {
                    ROMHelper.Config(ROM.Current, VarName.Value, false);
                }
                else if (VarType.Value == 1)
                {
                    ROMHelper.Config(ROM.Current, VarName.Value, 0);
                }
                else if (VarType.Value == 2)
                {
                    ROMHelper.Config(ROM.Current, VarName.Value, 0.0);
                }
                else if (VarType.Value == 3)
                {
                    ROMHelper.Config(ROM.Current, VarName.Value, "");
                }
            }
            catch { }
        }

        public override void Load()
        {
            Action<object?, object?> Watcher = (obj, val) =>
            {
                // Each branch calls createROM before updating namePrev or varType, because
                // createROM compares against the values applied before this change.
                if (obj == VarName && !string.IsNullOrEmpty(VarName.Value))
                {
                    createROM();
                    namePrev = VarName.Value;
                }
                else if (obj == VarType && VarType.Value != null)
                {
                    createROM();
                    varType = (int)VarType.Value;
                }
                else if (obj == WTI)
                {
                    if ((bool?)val == true)
                    {
                        try
                        {
                            // Each branch needs a non-empty name and a type code that matches its
                            // conversion, and bool, int and double also need a non-null input.
                            // Convert throws on text it cannot parse, for example "abc" with type
                            // 1, and the catch then drops the write. With type 3, a null input
                            // throws at ToString and is dropped the same way.
                            if (!string.IsNullOrEmpty(VarName.Value) && VarType.Value != null && VarType.Value == 0 && ValueIn.Value != null)
                                ROMHelper.Set(ROM.Current, VarName.Value, Convert.ToBoolean(ValueIn.Value), ROMHelper.SaveModeEnum.System);
                            else if (!string.IsNullOrEmpty(VarName.Value) && VarType.Value != null && VarType.Value == 1 && ValueIn.Value != null)
                                ROMHelper.Set(ROM.Current, VarName.Value, Convert.ToInt32(ValueIn.Value), ROMHelper.SaveModeEnum.System);
                            else if (!string.IsNullOrEmpty(VarName.Value) && VarType.Value != null && VarType.Value == 2 && ValueIn.Value != null)
                                ROMHelper.Set(ROM.Current, VarName.Value, Convert.ToDouble(ValueIn.Value), ROMHelper.SaveModeEnum.System);
                            else if (!string.IsNullOrEmpty(VarName.Value) && VarType.Value != null && VarType.Value == 3)
                                ROMHelper.Set(ROM.Current, VarName.Value, ValueIn.Value!.ToString(), ROMHelper.SaveModeEnum.System);
                        }
                        catch { }
                    }

                    // The signal is passed on whether or not the write succeeded.
                    TO.Value = (bool?)val;
                }
                else if (obj == RTI)
                {
                    if ((bool?)val == true)
                    {
                        try
                        {
                            // Reads with the generic type that matches the selected type code. If
                            // the read throws, the catch leaves ValueOut at its previous value.
                            if (!string.IsNullOrEmpty(VarName.Value) && VarType.Value != null && VarType.Value == 0)
                                ValueOut.Value = ROMHelper.Get<bool>(ROM.Current, VarName.Value);
                            else if (!string.IsNullOrEmpty(VarName.Value) && VarType.Value != null && VarType.Value == 1)
                                ValueOut.Value = ROMHelper.Get<int>(ROM.Current, VarName.Value);
                            else if (!string.IsNullOrEmpty(VarName.Value) && VarType.Value != null && VarType.Value == 2)
                                ValueOut.Value = ROMHelper.Get<double>(ROM.Current, VarName.Value);
                            else if (!string.IsNullOrEmpty(VarName.Value) && VarType.Value != null && VarType.Value == 3)
                                ValueOut.Value = ROMHelper.Get<string>(ROM.Current, VarName.Value);
                        }
                        catch { }
                    }

                    // TO is shared with the write branch, so the output follows whichever signal
                    // changed last.
                    TO.Value = (bool?)val;
                }
            };

            // VarName and VarType are watched so that the store entry is configured as soon as
            // they are edited, not only when a signal arrives.
            Assist.Subscribe(Assist.WhenAnyValue(VarName, x => x.Value), Watcher, true);
            Assist.Subscribe(Assist.WhenAnyValue(VarType, x => x.Value), Watcher, true);
            Assist.Subscribe(Assist.WhenAnyValue(WTI, x => x.Value), Watcher, true);
            Assist.Subscribe(Assist.WhenAnyValue(RTI, x => x.Value), Watcher, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
