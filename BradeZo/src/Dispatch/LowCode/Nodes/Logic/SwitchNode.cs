/*
 * Gates a value from its input to its output according to one of four modes. In mode 0, a separate
 * enable input lets the current input through each time it turns true; this input is added only in
 * that mode and is tracked in IOEx. Modes 1 to 3 pass a numeric input straight through when it is
 * above, equal to or below zero, in that order, and write null otherwise. A mode change removes
 * the enable input on the UI thread, adds it back only for mode 0, and re-evaluates the current
 * input.
 */
using BradeZo.Dispatch.LowCode.Editor;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class SwitchNode : LowCodeNode
    {
        public override string Name { get { return NameDefine; } }

        private ValueNodeInput<object> Input1 { get; set; } = new ValueNodeInput<object>()
        {
            Name = "输入",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("输入bool值").ToString(),
        };

        /// <summary>
        /// Index into the four editor items added in the constructor: 0 gates on the enable input,
        /// 1 tests above zero, 2 tests equal to zero and 3 tests below zero.
        /// </summary>
        private ValueNodeInput<int?> Mode { get; set; } = new ValueNodeInput<int?>()
        {
            Name = "比较模式",
            Editor = new EditorComboBoxVM()
            {
            },
        };

        /// <summary>
        /// Not added in the constructor. Load adds it when mode 0 is selected and removes it for
        /// the other modes.
        /// </summary>
        private ValueNodeInput<bool?> Enable { get; set; } = new ValueNodeInput<bool?>()
        {
            Name = "控制开关",
            Editor = new EditorCheckBoxVM(),
            Helper = new Assist.HelperInfo().Append("当该引脚为True时，输入引脚与输出引脚导通，可以将输入引脚的值传递输出").ToString(),
        };

        private ValueNodeOutput<object> Output { get; set; } = new ValueNodeOutput<object>()
        {
            Name = "输出",
            Editor = null,
            Helper = new Assist.HelperInfo().Append("当输入和通路都为true时，输出一次").ToString(),
        };

        /// <summary>
        /// Endpoints added for the current mode; Enable is the only one ever placed here.
        /// </summary>
        public SafeList<Endpoint> IOEx { get; set; } = new SafeList<Endpoint>();

        /// <summary>
        /// Stored so that ClearIOEx can detach it from Enable.
        /// </summary>
        Action<object, object> action = null;

        public SwitchNode() : base()
        {
            Mode.Editor.Items.Add("逻辑真");
            Mode.Editor.Items.Add("大于0");
            Mode.Editor.Items.Add("等于0");
            Mode.Editor.Items.Add("小于0");
            // Defaults to mode 0, the enable-gated mode.
            Mode.Value = 0;

            InputsAdd(Input1);
            InputsAdd(Mode);

            OutputsAdd(Output);
        }

        /// <summary>
        /// Removes every mode-specific endpoint from the node and unsubscribes the handler from
        /// Enable, so Enable drives nothing until it is added back.
        /// </summary>
        public void ClearIOEx()
        {
            foreach (var item in IOEx)
            {
                if (item is InputEndpoint p) InputsRemove(p);
                else if (item is OutputEndpoint p1) OutputsRemove(p1);
            }
            Enable?.WhenAnyValue(x => x.Value)?.UnSubscribe(action);
            IOEx.Clear();
        }

        /// <summary>
        /// Only modes 1 to 3 act here. In mode 0, or with no mode, a non-null input changes
        /// nothing, because mode 0 output comes from the Enable handler. A null input clears the
        /// output in every mode.
        /// </summary>
        public void Set(object val)
        {
            if (val == null) { Output.Value = null; return; }
            if (Mode.Value.HasValue && Mode.Value.Value == 1)
            {
                // A string is converted first: to int if isInteger accepts it, then to double if
                // isNumber accepts the original string. When both accept, the later check wins.
                if (val is string p )
                {
                    if (CoreHelper.isInteger(p)) val = Assist.To<int>(p);
                    if (CoreHelper.isNumber(p)) val = Assist.To<double>(p);
                }
                // A value that is still not a number after the conversion leaves the output
                // unchanged. Example: in mode 1, 5 outputs 5 and 0 outputs null.
                if (val != null && CoreHelper.IsNumber(val))
                {
                    if (CoreHelper.IsInteger(val))
                    {
                        // Whole numbers are compared as int and the rest as double. The value
                        // passed on is val itself, not the compared copy p1.
                        var p1 = Assist.To<int>(val);
                        if (p1 > 0) Output.Value = val; else Output.Value = null;
                    }
                    else if (CoreHelper.IsNumber(val))
                    {
                        var p1 = Assist.To<double>(val);
                        if (p1 > 0) Output.Value = val; else Output.Value = null;
                    }
                }
            }
            else if (Mode.Value.HasValue && Mode.Value.Value == 2)
            {
                if (val is string p)
                {
                    if (CoreHelper.isInteger(p)) val = Assist.To<int>(p);
                    if (CoreHelper.isNumber(p)) val = Assist.To<double>(p);
                }
                if (val != null && CoreHelper.IsNumber(val))
                {
                    if (CoreHelper.IsInteger(val))
                    {
                        var p1 = Assist.To<int>(val);
                        // Example: mode 2 passes 0 or 0.0 through and turns 0.5 into null.
                        if (p1 == 0) Output.Value = val; else Output.Value = null;
                    }
                    else if (CoreHelper.IsNumber(val))
                    {
                        var p1 = Assist.To<double>(val);
                        if (p1 == 0) Output.Value = val; else Output.Value = null;
                    }
                }
            }
            else if (Mode.Value.HasValue && Mode.Value.Value == 3)
            {
                if (val is string p)
                {
                    if (CoreHelper.isInteger(p)) val = Assist.To<int>(p);
                    if (CoreHelper.isNumber(p)) val = Assist.To<double>(p);
                }
                if (val != null && CoreHelper.IsNumber(val))
                {
                    if (CoreHelper.IsInteger(val))
                    {
                        var p1 = Assist.To<int>(val);
                        // Example: mode 3 passes -3 through and turns 3 into null.
                        if (p1 < 0) Output.Value = val; else Output.Value = null;
                    }
                    else if (CoreHelper.IsNumber(val))
                    {
                        var p1 = Assist.To<double>(val);
                        if (p1 < 0) Output.Value = val; else Output.Value = null;
                    }
                }
            }
        }

        public override void Load()
        {
            // One handler serves Mode, Input1 and Enable, which are told apart by obj.
            action = (obj, val) =>
            {
                if (obj == Mode)
                {
                    if (val != null)
                    {
                        // The clear is posted to the UI thread first. For mode 0, a second posted
                        // step then adds Enable back and subscribes to it.
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            ClearIOEx();
                        });
                        // (int)val unboxes the new mode index.
                        if ((int)val == 0)
                        {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                IOEx.Add(Enable);
                                Enable.WhenAnyValue(x => x.Value).Subscribe(action, true);
                                InputsAdd(Enable);
                            });
                        }
                        // Runs immediately with the stored input under the new mode, possibly
                        // before the posted endpoint changes have run.
                        Set(Input1.Value);
                    }
                }
                else if (obj == Input1)
                {
                    // In mode 0 this reaches Set, which leaves a non-null output alone, so the
                    // input reaches the output only through Enable.
                    Set(val);
                }
                else if (obj == Enable)
                {
                    // In modes 1 to 3, changes on Enable are ignored. In mode 0 only a true Enable
                    // passes the input; val is used because Enable.Value is stored after this runs.
                    if (Mode.Value.HasValue && Mode.Value.Value == 0 && (bool?)val == true) Output.Value = Input1.Value;
                }
            };
            Input1.WhenAnyValue(x => x.Value).Subscribe(action, true);
            Mode.WhenAnyValue(x => x.Value).Subscribe(action, true);
        }
        public override void Dispose()
        {
            base.Dispose();
        }

        public static NodeSort MainType { get; set; } = new LogicNodeType();
        public static string NameDefine { get; set; } = "通路开关";
        public static string FIcon { get; set; } = "\ue79d";
        public static int SortIndex { get; set; } = 6;
        /// <summary>
        /// Endpoint properties of this class, read once by reflection when the type is initialized.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
