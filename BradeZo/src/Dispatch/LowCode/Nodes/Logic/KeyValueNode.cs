/*
 * Reads and writes entries of dictionaries, lists and objects with an indexer, addressed by a key
 * name that may be a dot-separated path. Three handlers built in the constructor and subscribed in
 * Load share the endpoints. A rising edge on Trigger reads the key from KeyValuePair into
 * OutputValue, a change of InputValue writes into that key, and a change of KeyValuePair reads the
 * key from the new object. Names containing a dot are split and handed to GetValue or SetValue,
 * which walk the path one segment at a time, while single names are handled inline. List and
 * indexer lookups sit in try blocks that swallow failures.
 */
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
    /// 键值队对象访问
    /// </summary>
    public class KeyValueNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }
        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "键值访问器";
        public static string FIcon { get; set; } = "\xE64F";

        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>触发信号 - 在第一次读取/写入  key-value时输入</summary>
        private ValueNodeInput<bool?> Trigger { get; set; }
        /// <summary>输入对象 </summary>
        private ValueNodeInput<object> KeyValuePair { get; set; }
        /// <summary>
        /// A name containing '.' is always split into a path, so "a.b" means key b inside the entry
        /// for key a.
        /// </summary>
        private ValueNodeInput<string> AccessorName { get; set; }
        private ValueNodeInput<object> InputValue { get; set; }
        private ValueNodeOutput<object> OutputValue { get; set; }

        /// <summary>
        /// 通过"."传入嵌套的读出对象内容的路径
        /// </summary>
        /// <param name="accessList"></param>
        public void GetValue(List<string> accessList)
        {
            // An empty path leaves OutputValue unchanged.
            if (accessList == null || accessList.Count == 0) return;
            object dataRead = KeyValuePair.Value;
            foreach (var read in accessList)
            {
                // Each segment is applied to the result of the previous one; for "orders.0.id" the
                // walk is dict["orders"], then list[0], then ["id"] on that element.
                if (dataRead is System.Collections.IDictionary dict)
                {
                    // This step is not wrapped in try, so an exception from the dictionary indexer
                    // propagates to the caller before OutputValue is set.
                    dataRead = dict[read];
                }
                else if (dataRead is System.Collections.IList list)
                {
                    // If a segment is not a number or is out of range, the error is swallowed and
                    // dataRead stays on the list, so the next segment is applied to the list
                    // itself.
                    try
                    {
                        int index = Convert.ToInt32(read);
                        dataRead = list[index];
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        // The dynamic call binds to the object's indexer at run time; a null
                        // dataRead or a type without a matching indexer throws, the error is
                        // ignored, and the current value is kept.
                        dataRead = (dataRead as dynamic)[read];
                    }
                    catch { }
                }
            }
            // The output gets whatever object the walk stopped on; after a failed step this is an
            // intermediate container rather than the leaf.
            OutputValue.Value = dataRead;
        }
        /// <summary>
        /// 通过"."传入嵌套的写入对象内容的路径
        /// </summary>
        /// <param name="accessList"></param>
        public void SetValue(List<string> accessList, object val)
        {
            // The walk is the same as in GetValue but stops one segment short, so the final
            // segment names the slot to assign.
            if (accessList == null || accessList.Count == 0) return;
            //需要写的数据集合类
            object dataWrite = KeyValuePair.Value;
            //遍历直到倒数第二个
            foreach (var write in accessList.Take(accessList.Count - 1))
            {
                if (dataWrite is System.Collections.IDictionary dict)
                {
                    dataWrite = dict[write];
                }
                else if (dataWrite is System.Collections.IList list)
                {
                    try
                    {
                        int index = Convert.ToInt32(write);
                        dataWrite = list[index];
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        dataWrite = (dataWrite as dynamic)[write];
                    }
                    catch { }
                }
            }

            // For "a.b" the loop visits a only and b is assigned here; for a single segment, as
            // produced from "a.", the loop visits nothing and the key is set on KeyValuePair.Value
            // itself.
            string last = accessList[accessList.Count - 1];
            // With the standard dictionary types, assigning through the indexer adds the key when
            // it is absent and replaces its value otherwise.
            if (dataWrite is System.Collections.IDictionary lastDict)
                lastDict[last] = val;
            else if (dataWrite is System.Collections.IList lastList)
            {
                try { lastList[Convert.ToInt32(last)] = val; } catch { }
            }
            else if (dataWrite != null)
            {
                try { (dataWrite as dynamic)[last] = val; } catch { }
            }
        }


        public KeyValueNode()
        {
            this.Helper = Assist.Append(new Assist.HelperInfo(),
                "提供键值对组成的数据类型所对应的快速访问工具，简化数据结构解析，可通过键名称直接访问到数据内容")
                .ToString();
            // Level input that is watched for a false-to-true edge.
            Trigger = new ValueNodeInput<bool?>()
            {
                Name = "立刻转换",
                Editor = new EditorCheckBoxVM(),
                Helper = Assist.Append(new Assist.HelperInfo(),
                "立刻根据键名获取键值").ToString()
            };
            KeyValuePair = new ValueNodeInput<object>()
            {
                Name = "键值对象",
                Editor = null,
                Helper = Assist.Append(new Assist.HelperInfo(),
                "需要检索键值的对象").ToString()
            };

            AccessorName = new ValueNodeInput<string>()
            {
                Name = "键名",
                Editor = new EditorTextBoxVM(),
                Helper = Assist.Append(new Assist.HelperInfo(),
                "用于检索键值的键名").ToString()
            };
            // Changing this value is what starts a write; the value preview is turned off here and
            // on the output.
            InputValue = new ValueNodeInput<object>()
            {
                Name = "输入值",
                Editor = new EditorTextBoxVM(),
                ShowValuePreview = false,
                Helper = Assist.Append(new Assist.HelperInfo(),
                "根据键名将输入值赋值给对应的键值对象").ToString()
            };
            OutputValue = new ValueNodeOutput<object>()
            {
                Name = "对应值",
                Editor = null,
                ShowValuePreview = false,
                Helper = Assist.Append(new Assist.HelperInfo(),
                "根据键名将键值输出").ToString()
            };

            // Read on demand: only a Trigger change with a non-null value is handled, and only its
            // rising edge performs the read.
            action = new Action<object, object>((obj, valTmp) =>
            {
                if (obj == Trigger && valTmp != null)
                {
                    var val = (bool)valTmp;
                    if (val && !triggerPrev)
                    {
                        if (KeyValuePair.Value != null && AccessorName.Value != null)
                        {
                            string name = this.AccessorName.Value;
                            object target = this.KeyValuePair.Value;
                            List<string> names = null;
                            //根据符号分离名称
                            if (name.IndexOf(".") != -1)
                            {
                                // RemoveEmptyEntries drops empty segments, so "a..b" becomes
                                // ["a","b"] and "a." becomes ["a"].
                                names = name.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            }

                            if (names == null)
                            {
                                if (target is System.Collections.IDictionary dict)
                                {
                                    // Dictionary reads are not in try; a missing key yields
                                    // whatever the indexer returns for it.
                                    var valObj = dict[name];
                                    OutputValue.Value = valObj;
                                }
                                else if (target is System.Collections.IList list)
                                {
                                    try
                                    {
                                        // A list is indexed by the name parsed as an integer; a
                                        // non-numeric name or a bad index leaves OutputValue
                                        // unchanged.
                                        int index = Convert.ToInt32(name);
                                        var valObj = list[index];
                                        OutputValue.Value = valObj;
                                    }
                                    catch { }
                                }
                                else
                                {
                                    try
                                    {
                                        var valObj = (target as dynamic)[name];
                                        OutputValue.Value = valObj;
                                    }
                                    catch { }
                                }
                            }
                            else
                            {
                                this.GetValue(names);
                            }
                        }
                    }
                    // Updated on every non-null trigger change, including changes that did nothing
                    // because the object or the name was null.
                    triggerPrev = val;
                }
            });
            // Write path, run on each change of InputValue.
            actionSelf = new Action<object, object>((obj, valTmp) =>
            {
                // The guard reads InputValue.Value from the endpoint, while the value actually
                // written is the handler argument valTmp.
                if (InputValue.Value != null && KeyValuePair.Value != null && this.AccessorName.Value != null)
                {
                    // An unconnected input must hold non-empty text, as read through
                    // Assist.To<string>, before it writes, so clearing the editor does not
                    // overwrite the key. A connected input writes any non-null value.
                    if ((InputValue.Connections.Count == 0 && Assist.To<string>(valTmp) != "") || InputValue.Connections.Count > 0)
                    {
                        object objInput = valTmp;
                        string name = this.AccessorName.Value;
                        List<string> names = null;
                        //根据符号分离名称
                        if (name.IndexOf(".") != -1)
                        {
                            names = name.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        }

                        if (names == null)
                        {
                            object target = KeyValuePair.Value;
                            if (target is System.Collections.IDictionary dict)
                            {
                                dict[name] = objInput;
                                action?.Invoke(null, null);
                            }
                            else if (target is System.Collections.IList list)
                            {
                                try
                                {
                                    int index = Convert.ToInt32(name);
                                    // Assigning to the list requires the index to already exist;
                                    // an out-of-range index throws, the error is swallowed and
                                    // nothing is written.
                                    list[index] = objInput;
                                    action?.Invoke(null, null);
                                }
                                catch { }
                            }
                            else
                            {
                                try
                                {
                                    //手动调用该实现类中的indexer[name] = objInput修改指定属性
                                    //以下代码的含义：(obj as dynamic)[name] = objInput修改第一对象中的name对应属性值为第二个对象
                                    //(obj as dynamic)强制类型转换到dynamic类型，目的是为了获取可动态赋值的对象(可类比Javascript)
                                    (target as dynamic)[name] = objInput;
                                    action?.Invoke(null, null);
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            // Dotted paths are written through SetValue, which does not update
                            // OutputValue.
                            this.SetValue(names, objInput);
                        }
                    }
                }
            });
            // Runs when KeyValuePair changes and reads the current key from the new object passed
            // as valTmp, so OutputValue follows a replaced container without waiting for Trigger.
            actionData = new Action<object, object>((obj, valTmp) =>
            {
                // This read also requires a non-null InputValue, so with an empty input it does
                // not happen.
                if (InputValue.Value != null && valTmp != null && AccessorName.Value != null)
                {
                    string name = this.AccessorName.Value;

                    object objOutput = valTmp;

                    List<string> names = null;
                    //根据符号分离名称
                    if (name.IndexOf(".") != -1)
                    {
                        names = name.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    }

                    if (names == null)
                    {
                        if (objOutput is System.Collections.IDictionary dict)
                        {
                            var objVal = dict[name];
                            OutputValue.Value = objVal;
                        }
                        else if (objOutput is System.Collections.IList list)
                        {
                            try
                            {
                                int index = Convert.ToInt32(name);
                                var objVal = list[index];
                                OutputValue.Value = objVal;
                            }
                            catch { }
                        }
                        else
                        {
                            try
                            {
                                //手动调用该实现类中的indexer[name]获取指定属性值
                                //以下代码的含义：(obj as dynamic)[name] 读取第二对象中的name对应属性值
                                //(obj as dynamic)强制类型转换到dynamic类型，目的是为了获取可动态赋值的对象(可类比Javascript)
                                var objVal = (objOutput as dynamic)[name];
                                OutputValue.Value = objVal;
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // GetValue starts its walk from KeyValuePair.Value rather than from
                        // valTmp.
                        this.GetValue(names);
                    }

                }
            });
            this.InputsAdd(Trigger);
            this.InputsAdd(KeyValuePair);
            this.InputsAdd(AccessorName);
            this.InputsAdd(InputValue);
            this.OutputsAdd(OutputValue);
        }

        /// <summary>
        /// Edge state for Trigger; only the read handler uses it.
        /// </summary>
        private bool triggerPrev = false;
        private Action<object, object> actionSelf;
        private Action<object, object> action;
        private Action<object, object> actionData;

        public override void Load()
        {
            // The handlers already exist from the constructor, so Load only links each one to the
            // input it serves.
            Assist.Subscribe(Assist.WhenAnyValue(Trigger, x => x.Value), action, true);
            Assist.Subscribe(Assist.WhenAnyValue(InputValue, x => x.Value), actionSelf, true);
            Assist.Subscribe(Assist.WhenAnyValue(KeyValuePair, x => x.Value), actionData, true);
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
