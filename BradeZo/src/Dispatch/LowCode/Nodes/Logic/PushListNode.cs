/*
 * Collects rows into a list whose element type is built at runtime by reflection. Each row is a
 * ValueTuple whose first element has the current key's runtime type, followed by ValueSum object
 * slots. A ValueSum from 0 to 6 rebuilds the dynamic inputs in IOEx on the UI thread and rebuilds
 * the list type. A key of a new runtime type also rebuilds the list type. Each rebuild replaces
 * the list object, so collected rows are lost. A true TI reads the dynamic inputs in order, builds
 * one tuple with the current key, appends it and publishes the list on List, and a true Clear
 * empties the list.
 */
using BradeZo.Dispatch.LowCode.Editor;
using System.ComponentModel;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class PushListNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }

        private ValueNodeInput<object> KeyObject = new ValueNodeInput<object>() { Name = "键" };
        private ValueNodeInput<int?> ValueSum = new ValueNodeInput<int?>() { Name = "值数量", Editor = new EditorTextBoxVM() };
        private ValueNodeInput<bool?> TI = new ValueNodeInput<bool?>() { Name = "录入信号", Editor = new EditorCheckBoxVM() };
        private ValueNodeInput<bool?> Clear = new ValueNodeInput<bool?>() { Name = "清空" };
        private ValueNodeOutput<object> List = new ValueNodeOutput<object>() { Name = "输出列表", Editor = null };
        private ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>() { Name = "输出信号", Editor = null };

        /// <summary>列表值端口集合，maxVSum=6</summary>
        public BradeZo.Model.Global.SafeList<Endpoint> IOEx { get; set; } = new BradeZo.Model.Global.SafeList<Endpoint>();

        //节点分类
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        //节点名称
        public static string NameDefine { get; set; } = "缓存集合";
        //4.1矢量库中unicode字符
        public static string FIcon { get; set; } = "\ue6b5";
        //排序指标
        public static int SortIndex { get; set; } = 0;

        //缓存类型对应端口
        public static List<PropertyInfo> EndpointsProperties { get; set; } =
            GetAllEndpointsInfo(MethodInfo.GetCurrentMethod().DeclaringType);

        public PushListNode()
        {
            InputsAdd(KeyObject);
            InputsAdd(ValueSum);
            InputsAdd(Clear);
            InputsAdd(TI);
            OutputsAdd(List);
            OutputsAdd(TO);
        }

        /// <summary>
        /// Tuple element types with the key type first; CreateItem looks up the constructor with
        /// exactly this array, so it must stay in step with listWithParaType.
        /// </summary>
        private Type[] parameterTypesItem = null;

        /// <summary>
        /// Example: sum 2 with key "A" resolves System.ValueTuple`3, builds element types [string,
        /// object, object] and creates an empty List&lt;ValueTuple&lt;string, object,
        /// object&gt;&gt;; sum 0 gives a one-element tuple holding only the key.
        /// </summary>
        public void CreateListValueType(int? sum)
        {
            // A null count leaves the earlier tuple type and list in place.
            if (sum == null) return;
            // 泛型 List<> 的类型
            Type listGenericType = typeof(List<>);
            // 泛型 ValueTuple<> 类型
            Type valueTupleType = Type.GetType($"System.ValueTuple`{sum + 1}");

            // 用 Repeat 得到一个有 sum 个 Type 的 IEnumerable
            var list = Enumerable.Repeat(typeof(object), (int)sum).ToList();
            //将键值对赋予相应的类型
            list.Insert(0, KeyObject.Value == null ? typeof(object) : KeyObject.Value.GetType());

            // Kept for the constructor lookup in CreateItem, which needs the same types that make
            // the generic tuple.
            parameterTypesItem = list.ToArray();

            // 用这些 Type 实例化泛型 ValueTuple
            listWithParaType = valueTupleType.MakeGenericType(parameterTypesItem);
            // 用这 1 个 Type 实例化泛型 List
            Type listType = listGenericType.MakeGenericType(listWithParaType);
            //创建列表对象
            this.list = Activator.CreateInstance(listType) as System.Collections.IList;
        }

        /// <summary>设置参数项类型</summary>
        private Type listWithParaType = null;

        /// <summary>【反射】构造一个列表项</summary>
        /// <returns></returns>
        public object CreateItem(object key, object[] objs)
        {
            // Until a list type has been built there is no tuple type, and the TI branch then
            // appends nothing.
            if (listWithParaType == null) return null;
            List<object> objects = new List<object>();
            objects.Add(key);
            objects.AddRange(objs);
            // The argument array is the key followed by objs, and its length and element types
            // must match parameterTypesItem; for example, key "A" with [1, x] invokes new
            // ValueTuple<string, object, object>("A", 1, x).
            var cons = listWithParaType.GetConstructor(parameterTypesItem);
            return cons.Invoke(objects.ToArray());
        }

        /// <summary>
        /// Runtime type of the key that last rebuilt the list; a new key of the same type keeps the
        /// list and its rows.
        /// </summary>
        private Type keyTypePrev = null;
        private Type KeyType = null;
        /// <summary>
        /// Current collection, replaced by every CreateListValueType call that gets a non-null
        /// count.
        /// </summary>
        private System.Collections.IList list = null;

        /// <summary>
        /// Starts at -1 so the first ValueSum value, even 0, counts as a change.
        /// </summary>
        private int sumPrev = -1;

        public override void Load()
        {
            Action<object, object> assistAct = (obj, val) =>
            {
                if (obj == KeyObject)
                {
                    // Null keys are ignored; for example, "A" then "B" keeps the list, but a
                    // following 5 rebuilds it with an int key and drops its rows.
                    if (val != null && keyTypePrev != val.GetType())
                    {
                        KeyType = val.GetType();
                        CreateListValueType(ValueSum.Value);
                        keyTypePrev = KeyType;
                    }
                }
                else if (obj == Clear)
                {
                    if (Clear.Value == true)
                    {
                        // The list is emptied in place and List keeps the same reference, so
                        // downstream nodes get no new value notification.
                        if (list != null) list.Clear();
                    }
                }
                else if (obj == TI)
                {
                    if (TI.Value == true)
                    {
                        // The list stays null until a key or a value count has produced a list
                        // type, and a true TI before then only sets TO.
                        if (list != null)
                        {
                            List<object> objects = new List<object>();
                            // Values are read in IOEx order, which is creation order from input 0
                            // upward, so they fill the tuple slots in that order.
                            IOEx.Foreach(io =>
                            {
                                if (io is ValueNodeInput<object> inputValue)
                                {
                                    objects.Add(inputValue.Value);
                                }
                            });
                            var item = CreateItem(KeyObject.Value, objects.ToArray());
                            if (item != null)
                            {
                                list.Add(item);
                                // The same list instance is assigned every time.
                                List.Value = list;
                            }
                        }
                    }
                    TO.Value = val as bool?;
                }
                else if (obj == ValueSum)
                {
                    if (val != null)
                    {
                        int sum = (int)val;
                        if (sum != sumPrev)
                        {
                            // Values outside 0..6 still update sumPrev below, so for example 3,
                            // then 9, then 3 rebuilds the ports again on the second 3.
                            if (sum >= 0 && sum <= 6)
                            {
                                //切换线程
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    // Every old dynamic endpoint is taken off the node before IOEx
                                    // is cleared, so values on the old ports are lost, and then
                                    // sum new inputs are created.
                                    foreach (var io in IOEx)
                                    {
                                        if (io is InputEndpoint) this.InputsRemove(io as InputEndpoint);
                                        else if (io is OutputEndpoint) this.OutputsRemove(io as OutputEndpoint);
                                    }
                                    IOEx.Clear();
                                    for (int i = 0; i < sum; i++)
                                    {
                                        // Created as ValueNodeInput<object>, so the type test in
                                        // the TI branch matches them.
                                        InputEndpoint inputEndpoint = Activator.CreateInstance(typeof(ValueNodeInput<>).MakeGenericType(typeof(object))) as InputEndpoint;
                                        inputEndpoint.Name = "值输入" + i;
                                        IOEx.Add(inputEndpoint);
                                        this.InputsAdd(inputEndpoint);
                                    }
                                });
                                // Called outside the UI-thread lambda, and it replaces the list,
                                // so collected rows are dropped whenever the count changes within
                                // range.
                                CreateListValueType(sum);
                            }
                        }
                        sumPrev = sum;
                    }
                }
            };
            // All four subscriptions share assistAct, which tells the endpoints apart by obj.
            Assist.Subscribe(Assist.WhenAnyValue(KeyObject, x => x.Value), assistAct);
            Assist.Subscribe(Assist.WhenAnyValue(ValueSum, x => x.Value), assistAct);
            Assist.Subscribe(Assist.WhenAnyValue(Clear, x => x.Value), assistAct);
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), assistAct);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
