/*
 * Works as a named variable: it holds a value, publishes it on its output and registers itself
 * under its name in Assist's variable dictionary. Load wires three handlers. The initial value
 * reaches the output only while the write input has no connections. Renaming moves the
 * registration from the old name to the new one. Each batch of written values is pushed to the
 * output one by one, reported through VariateDicAction and then cleared. Delete removes the
 * registration under the last name.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Intrinsics;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class VariateNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "变量";
        public override string Name { get => NameDefine; }
        public static string FIcon { get; set; } = "\xE62A";
        public static int SortIndex { get; set; } = 13;
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        private ValueNodeInput<string> VariateName { get; set; }
        private ValueNodeInput<object> InitValue { get; set; }
        private ValueNodeInputList<object> Input { get; set; }

        private ValueNodeOutput<object> Output { get; set; }
        /// <summary>
        /// The name this node is currently registered under; empty means not registered. It is kept
        /// so that a rename or delete can remove the old entry.
        /// </summary>
        private string variateNamePrev = "";
        /// <summary>
        /// The last value the Load handlers pushed to the output. TriggerOutputValue on its own
        /// doesn't update it.
        /// </summary>
        public object currentValue = null;
        public VariateNode()
        {
            Helper = Assist.Append(new Assist.HelperInfo(), "可作为变量存储器，可存储输出变量存储值").ToString();

            VariateName = new ValueNodeInput<string>()
            {
                Name = "变量名",
                Editor = new EditorTextBoxVM(),
                HiddenWhenConnect = false,
                Helper = Assist.Append(new Assist.HelperInfo(), "为该变量设置一个变量名").ToString()
            };

            InitValue = new ValueNodeInput<object>()
            {
                Name = "初始值",
                Editor = new EditorTextBoxVM(),
                ExpertEndpoint = true,
                Helper = Assist.Append(new Assist.HelperInfo(), "设置变量的初始值").ToString()
            };

            Input = new ValueNodeInputList<object>()
            {
                Name = "写入值",
                Helper = Assist.Append(new Assist.HelperInfo(), "将目标数据写入存储至变量存储器").ToString()
            };
            Output = new ValueNodeOutput<object>()
            {
                Name = "输出值",
                Editor = null,
                Helper = Assist.Append(new Assist.HelperInfo(), "输出变量存储器里所存储的数据值").ToString()
            };

            InputsAdd(VariateName);
            InputsAdd(InitValue);
            InputsAdd(Input);
            OutputsAdd(Output);
        }

        public void TriggerOutputValue(object value)
        {
            this.Output.Value = value;
        }

        public override void Load()
        {
            InitValue.WhenAnyValue(x => x.Value).Subscribe((obj, val) =>
            {
                // The initial value applies only when nothing is connected to the write input and
                // the variable has a name. A null initial value is ignored.
                if (Input.HaveConnectPointSum() == 0)
                {
                    if (VariateName.Value != null && VariateName.Value != "" && val != null)
                    {
                        this.Output.Value = val;
                        currentValue = val;
                    }
                }
            }, true);
            VariateName.WhenAnyValue(x => x.Value).Subscribe((obj, val) =>
            {
                if (val != null)
                {
                    var variateName = val.ToString();
                    // Giving the variable a name also applies the initial value, under the same
                    // no-connection rule.
                    if (InitValue.Value != null && Input.HaveConnectPointSum() == 0)
                    {
                        if (variateName != "")
                        {
                            this.Output.Value = InitValue.Value;
                            currentValue = InitValue.Value;
                        }
                    }
                    // Called on every non-null name change, including a change to an empty name,
                    // and always before the registration is moved.
                    Assist.VariateDicAction(variateName, this, null, true);
                    // For example, "" to "a" adds a, and "a" to "b" removes a then adds b. Going
                    // from "b" to "" removes b and leaves the node unregistered. A null name
                    // changes nothing.
                    if (variateNamePrev == "")
                    {
                        if (variateName != "")
                            Assist.VariateDicAdd(variateName, this);
                    }
                    else
                    {
                        Assist.VariateDicRemove(variateNamePrev, this);
                        if (variateName != "")
                            Assist.VariateDicAdd(variateName, this);
                    }
                    variateNamePrev = variateName;
                }
            }, true);

            Input.WhenAnyValue(x => x.Value).Subscribe((obj, val) =>
            {
                if (val != null)
                {
                    // An exception from any write is caught, which skips the rest of the batch and
                    // the clear.
                    try
                    {
                        // Writes are ignored while the variable has no name, and the values then
                        // stay in the input.
                        if (VariateName.Value != null && VariateName.Value != "")
                        {
                            // Each queued value in turn becomes the output and the current value,
                            // so after a batch the last one wins. Each value is also reported
                            // under the variable's name.
                            Input.SafetyForeach((listItem) =>
                            {
                                object value = listItem.Item2;
                                this.TriggerOutputValue(value);
                                currentValue = value;
                                Assist.VariateDicAction(VariateName.Value, this, value, false);
                            });
                            // Clearing after the loop empties the queue, so the same values aren't
                            // replayed on the next change.
                            Input.ValueClear();
                        }
                    }
                    catch (Exception err)
                    {

                    }
                }
            }, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        public override void Delete()
        {
            // Removes the registration under the last recorded name before the base deletion runs.
            Assist.VariateDicRemove(variateNamePrev, this);
            base.Delete();
        }
    }
}
