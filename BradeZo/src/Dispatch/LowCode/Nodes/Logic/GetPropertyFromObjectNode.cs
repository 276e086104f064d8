/*
 * Reads, and optionally writes, one public property of an object chosen in the editor. Picking a
 * system object type fills propertyInfoList by reflection and refills the property-name combo box
 * on the UI thread in the same sorted order, so the selected PropertyName index maps straight into
 * that array. A false-to-true edge on Trigger first writes InputPropertyValue into the property
 * when a value is given, then reads the property back to PropertyValue and pulses TriggerOut. That
 * edge counts only while Enable is true and the object, the index and the list are all set. One
 * handler serves all three subscribed inputs and tells them apart by the sender.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 读取并设置对象属性
    /// </summary>
    public class GetPropertyFromObjectNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }
        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "获取对象的属性";
        public static string FIcon { get; set; } = "\xE776";

        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ValueNodeInput<bool?> Enable { get; set; }
        /// <summary> 输入对象 </summary>
        private ValueNodeInput<object> Object { get; set; }
        private ValueNodeInput<int?> ObjectType { get; set; }
        private ValueNodeInput<object> InputPropertyValue { get; set; }
        private ValueNodeInput<int?> PropertyName { get; set; }
        private ValueNodeOutput<object> PropertyValue { get; set; }
        private ValueNodeInput<bool?> Trigger { get; set; }
        private ValueNodeOutput<bool?> TriggerOut { get; set; }

        /// <summary>
        /// Sorted by name and indexed by PropertyName.Value; it stays null until a type with index
        /// 1 to 4 has been chosen, and while it is null the trigger path does not run.
        /// </summary>
        private PropertyInfo[] propertyInfoList;


        private Action<object, object> actionSelf = null;
        private Action<object, object> action = null;

        private System.Type typePrev = null;
        /// <summary>
        /// Starts at -1 so that the first ObjectType value, including 0, counts as a change.
        /// </summary>
        private int selectPrev = -1;
        /// <summary>
        /// Edge detector for Trigger; holds the last trigger level seen while the node was ready.
        /// </summary>
        private bool triggerPrev = false;


        public GetPropertyFromObjectNode()
        {
            this.Helper = Assist.Append(new Assist.HelperInfo(),
                "支持获取系统资源对象的所有开放属性值，可访问对象主要包括AGV对象，站点对象以及路径对象，具体属性值可参照脚本编程资源，注意属性值的读写权限")
                .ToString();
            Enable = new ValueNodeInput<bool?>()
            {
                Name = "使能",
                Editor = new EditorCheckBoxVM(),
                Helper = Assist.Append(new Assist.HelperInfo(),
                "True:启动当前功能块 False:暂停当前功能块").ToString()
            };
            Trigger = new ValueNodeInput<bool?>()
            {
                Name = "触发信号",
                Editor = new EditorCheckBoxVM(),
                Helper = Assist.Append(new Assist.HelperInfo(),
                "脉冲信号，false - true为一次触发").ToString()
            };
            Object = new ValueNodeInput<object>()
            {
                Name = "对象",
                Editor = null,
                Helper = Assist.Append(new Assist.HelperInfo(),
                "输入的对象(AGV/站点/Pic等)").ToString()
            };
            ObjectType = new ValueNodeInput<int?>()
            {
                Name = "系统对象类型",
                Editor = new EditorComboBoxVM()
                {
                    Items =
                    {
                        "",
                        "AGV",
                        "站点",
                        "路径",
                        "图元",
                    }
                },
                Helper = Assist.Append(new Assist.HelperInfo(),
                "选择系统对象类型，可通过选择系统对象类型以获取该类型下的所有可访问属性的名称列表").ToString()
            };
            PropertyName = new ValueNodeInput<int?>()
            {
                Name = "属性名称",
                Editor = new EditorComboBoxVM()
                {
                },
                Helper = Assist.Append(new Assist.HelperInfo(),
                "输入的对象(AGV/站点/Pic等)").ToString()
            };
            PropertyValue = new ValueNodeOutput<object>()
            {
                Name = "输出属性值",
                Editor = null,
                Helper = Assist.Append(new Assist.HelperInfo(),
                "输出当前选择的属性值").ToString()
            };
            InputPropertyValue = new ValueNodeInput<object>()
            {
                Name = "输入属性值",
                Editor = new EditorTextBoxVM()
                {
                },
                Helper = Assist.Append(new Assist.HelperInfo(),
                "当前输入对象的所有属性").ToString()
            };
            TriggerOut = new ValueNodeOutput<bool?>()
            {
                Name = "信号输出",
                Editor = null,
                Helper = Assist.Append(new Assist.HelperInfo(),
                "输出信号，整个功能块操作完成后输出一次").ToString()
            };
            this.InputsAdd(Enable);
            this.InputsAdd(Object);
            this.InputsAdd(ObjectType);
            this.InputsAdd(PropertyName);
            this.InputsAdd(Trigger);
            this.InputsAdd(InputPropertyValue);
            this.OutputsAdd(PropertyValue);
            this.OutputsAdd(TriggerOut);
        }

        public override void Load()
        {
            actionSelf = new Action<object, object>((obj, val) =>
            {
                // The sender is compared by reference with the endpoint, which is how one handler
                // tells which subscription fired.
                if (obj == ObjectType && val != null)
                {
                    int objectType = (int)val;
                    // The list is rebuilt only when the index differs from the previous one;
                    // reselecting the same type keeps the current list and combo items.
                    if (objectType != selectPrev)
                    {
                        // The index follows the ObjectType items: 1 AGV, 2 站点, 3 路径, 4 图元.
                        System.Type type = objectType == 1 ? typeof(BradeZo.Items.Agv)
                            : objectType == 2 ? typeof(BradeZo.Items.Station)
                            : objectType == 3 ? typeof(BradeZo.Viewer.View.IPath)
                            : objectType == 4 ? typeof(BradeZo.Items.Picture) : null;
                        // Index 0, the blank item, gives no type, so the previous property list
                        // and combo items stay in place while selectPrev still moves to 0.
                        if (type != null)
                        {
                            // Static as well as instance public properties are listed; for a
                            // static property, reflection ignores the object passed to GetValue
                            // and SetValue.
                            var infos = type.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
                            // Sorting gives a stable order that the combo box repeats item for
                            // item, which is what lets an index from the editor pick the right
                            // PropertyInfo.
                            propertyInfoList = infos.OrderBy(x => x.Name).ToArray();
                            typePrev = type;
                            // Editor items are changed through the UI thread invoker. The array is
                            // assigned before this call, so it is already in place when the items
                            // appear.
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                EditorComboBoxVM editor = (this.PropertyName.Editor as EditorComboBoxVM);
                                editor.Items.Clear();
                                foreach (var info in propertyInfoList)
                                {
                                    var name = info.Name;
                                    var showName = Assist.GetNameAlias(info);
                                    // Entries read as "Name", or "Name [alias]" when an alias
                                    // exists; the shown text is never parsed back, only its
                                    // position is used.
                                    var show = string.Format(showName == "" ? "{0}" : "{0} [{1}]", name, showName);
                                    editor.Items.Add(show);
                                }
                            });
                        }
                    }
                    selectPrev = objectType;
                }
                // A change of Object starts no work by itself; the new value is read the next time
                // Trigger rises.
                if (obj == Object && val != null)
                {
                }
                else if (obj == Trigger && val != null)
                {
                    // All four conditions must hold before the edge is examined; otherwise the
                    // else branch clears the edge state and both outputs.
                    if (this.Enable.Value == true && this.propertyInfoList != null && PropertyName.Value != null && Object.Value != null)
                    {
                        var valTmp = (bool)val;
                        // Only a rising edge acts: with triggerPrev false and val true the
                        // property is accessed, while a repeated true or a fall to false only
                        // updates triggerPrev.
                        if (valTmp && !triggerPrev)
                        {
                            int propertyName = (int)PropertyName.Value;
                            // An index outside the current list, such as one left over from a
                            // longer list of another type, skips the access, but TriggerOut still
                            // pulses.
                            if (propertyName >= 0 && propertyName < propertyInfoList.Length)
                            {
                                var info = propertyInfoList[propertyName];
                                try
                                {
                                    // A write is attempted when the editor holds non-empty text or
                                    // the input is wired to another node, so a connected input can
                                    // write even an empty string.
                                    if ((InputPropertyValue.Value != null && InputPropertyValue.Value.ToString() != "") || InputPropertyValue.Connections.Count != 0)
                                    {
                                        var inputPropertyValue = InputPropertyValue.Value;
                                        var inType = inputPropertyValue.GetType();
                                        object convertValue = null;
                                        // The input is converted to the property's type by
                                        // Assist.ConvertTo before SetValue; an exception from the
                                        // conversion or the setter is swallowed, and the read
                                        // below still runs.
                                        Assist.ConvertTo(info.PropertyType, inType, inputPropertyValue, ref convertValue);
                                        info.SetValue(Object.Value, convertValue);
                                    }

                                }
                                catch (Exception)
                                {
                                }
                                try
                                {
                                    // Reading back after the write lets PropertyValue show the
                                    // value the object actually holds.
                                    object objPropertyValue = info.GetValue(Object.Value);
                                    PropertyValue.Value = objPropertyValue;
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // Setting true and then false in sequence gives a one-shot pulse to
                            // nodes listening on TriggerOut.
                            TriggerOut.Value = true;
                            TriggerOut.Value = false;
                        }

                        // Recorded only in the ready branch; the else branch resets it to false,
                        // so the first true after the node becomes ready counts as an edge.
                        triggerPrev = valTmp;
                    }
                    else
                    {
                        triggerPrev = false;
                        TriggerOut.Value = false;
                        PropertyValue.Value = null;
                    }
                }
            });
            // All three subscriptions share actionSelf, which expects the endpoint that changed as
            // its first argument.
            Assist.Subscribe(Assist.WhenAnyValue(ObjectType, x => x.Value), actionSelf, true);
            Assist.Subscribe(Assist.WhenAnyValue(Trigger, x => x.Value), actionSelf, true);
            Assist.Subscribe(Assist.WhenAnyValue(Object, x => x.Value), actionSelf, true);
        }
        /// <summary>
        /// 销毁数据
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }



}
