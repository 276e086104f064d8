/*
 * Lets a graph call a method picked from the input object's runtime type. Methods marked with
 * LowCodeMethodAttribute are sorted by name into both the methods list and the method-name combo
 * box, so a combo index is also an index into methods. Choosing an index stores the method in
 * cacheMethod and rebuilds the extra endpoints in IOEx: one input per parameter, plus one output
 * for a non-void return. A true signal calls the method on the object with those inputs' values
 * and writes the result to the output. The object's type and the method name are saved, so Load
 * can rebuild the list and selection before any object arrives.
 */
using BradeZo.Dispatch.LowCode.Editor;
using static BradeZo.Model.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class GetMethodNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }

        #region 可序列类型数组
        /// <summary>
        /// Parameter and return types that get an endpoint of their own type; any other type gets
        /// an object endpoint instead.
        /// </summary>
        private static Type[] KnownTypes = new[] {
                typeof(byte),
                typeof(short),
                typeof(ushort),
                typeof(int),
                typeof(uint),
                typeof(long),
                typeof(bool),
                typeof(string),
                typeof(object),
                typeof(byte?),
                typeof(short?),
                typeof(ushort?),
                typeof(int?),
                typeof(uint?),
                typeof(long?),
                typeof(bool?)
            };

        #endregion

        /// <summary>
        /// Only an exact match counts: a derived class, or an unlisted type such as double or
        /// int[], returns false and falls back to object.
        /// </summary>
        public bool IsKnownType(Type type)
        {
            if (KnownTypes.Contains(type))
                return true;
            return false;
        }

        #region 用户属性标记
        /// <summary>
        /// Marks a method as callable from this node. Comments is shown beside the name in the
        /// combo box, ParaComments are used in order as the names of the parameter inputs, and
        /// ReturnComments names the return output.
        /// </summary>
        [AttributeUsage(AttributeTargets.Method)]
        public class LowCodeMethodAttribute : Attribute
        {
            public string Comments { get; set; } = "";
            public List<string> ParaComments { get; set; } = new List<string>();
            public string ReturnComments { get; set; } = "";

            /// <summary>
            /// paraComments is positional, so the first string names the first parameter. For
            /// example ("add", "sum", "a", "b") on a two-parameter method gives inputs a and b and
            /// an output named sum.
            /// </summary>
            public LowCodeMethodAttribute(string comments, string returnComments, params string[] paraComments)
            {
                Comments = comments;
                ReturnComments = returnComments;
                ParaComments.AddRange(paraComments);
            }
        } 
        #endregion

        /// <summary>
        /// 获取被打上属性标记的方法，该方法支持返回值和参数注释信息的生成
        /// </summary>
        public static List<(MethodInfo, LowCodeMethodAttribute)> GetMethods(Type type)
        {
            // Results keep reflection order, which is not sorted; both callers sort by name before
            // filling the combo box.
            List<(MethodInfo, LowCodeMethodAttribute)> methods = new List<(MethodInfo, LowCodeMethodAttribute)>();
            //默认访问所有公共，非公共（private 和 internal），实例和静态的方法
            MethodInfo[] methodsInfo = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach(var methodinfo in methodsInfo)
            {
                // Methods without the attribute are skipped, so a type with no marked methods
                // yields an empty list and an empty combo box.
                var lowcodeattr = Attribute.GetCustomAttribute(methodinfo, typeof(LowCodeMethodAttribute)) as LowCodeMethodAttribute;
                if (lowcodeattr != null)
                    methods.Add((methodinfo, lowcodeattr));
            }
            return methods;
        }

        /// <summary>
        /// Holds only the endpoints built by CreateIOEx: inputs first in parameter order, then at
        /// most one output. Keeping them here lets them be removed as a group when another method
        /// is chosen.
        /// </summary>
        public BradeZo.Model.Global.SafeList<Endpoint> IOEx { get; set; } = new BradeZo.Model.Global.SafeList<Endpoint>();

        /// <summary>
        /// Has no editor, so its value comes from a connection; the runtime type of that value
        /// decides which methods are listed.
        /// </summary>
        private ValueNodeInput<object> Object = new ValueNodeInput<object>
        {
            Name = "对象",
            Editor = null,
            Helper = Assist.Append(new Assist.HelperInfo(), "输入对象").ToString(),
        };

        /// <summary>
        /// Holds an index into the combo box items, which is also an index into methods; null or -1
        /// means nothing is selected.
        /// </summary>
        private ValueNodeInput<int?> MethodName = new ValueNodeInput<int?>
        {
            Name = "方法名称",
            Editor = new EditorComboBoxVM(),
            Helper = Assist.Append(new Assist.HelperInfo(), "选择方法名称").ToString(),
        };

        private ValueNodeInput<bool?> TI = new ValueNodeInput<bool?>
        {
            Name = "信号输入",
            Editor = new EditorCheckBoxVM(),
            Helper = Assist.Append(new Assist.HelperInfo(), "信号输入").ToString(),
        };

        /// <summary>
        /// Repeats the signal input after a call is attempted, so downstream nodes are triggered
        /// once the result is written.
        /// </summary>
        private ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>
        {
            Name = "信号输出",
            Helper = Assist.Append(new Assist.HelperInfo(), "信号输出").ToString(),
        };

        /// <summary>
        /// Persists the object's Type as its full name. On load, Type.GetType resolves that name
        /// back and returns null when it cannot resolve it; an empty string also loads as null.
        /// </summary>
        private LowCodeNode.NodeSaveInfo ObjectType = new LowCodeNode.NodeSaveInfo
        {
            Name = "对象类型",
            Serialize = (info) =>
            {
                if (info.Data != null)
                {
                    var type = info.Data as Type;
                    return type.FullName;
                }
                return "";
            },
            Deserialize = (info, serilizeData) =>
            {
                if (string.IsNullOrEmpty(serilizeData))
                    return null;
                try
                {
                    return Type.GetType(serilizeData);
                }
                catch
                {
                }
                return null;
            }
        };

        /// <summary>
        /// Stores the name of the selected method, set when an index is chosen. It is used to find
        /// the combo entry again after the list is rebuilt.
        /// </summary>
        private LowCodeNode.NodeSaveInfo MethodSelectted = new LowCodeNode.NodeSaveInfo
        {
            Name = "方法选择",
        };

        #region 变量保存

        /// <summary>
        /// Sorted by name, in the same order as the combo box items; replaced only when a newly
        /// found list differs from it.
        /// </summary>
        private List<MethodInfo> methods { get; set; } = new List<MethodInfo>();
        /// <summary>
        /// Compared by reference, so only a different instance runs the method lookup again.
        /// </summary>
        private object prevObject = null;   // 上一个对象
        private MethodInfo cacheMethod = null;  // 上一个选择的方法名

        /// <summary>
        /// The method whose endpoints are currently built; selecting the same method again leaves
        /// IOEx untouched.
        /// </summary>
        private MethodInfo cacheMethod_Prev = null;
        #endregion

        /// <summary>
        /// The base endpoints are fixed here; the per-method endpoints are added later by
        /// CreateIOEx.
        /// </summary>
        public GetMethodNode()
        {
            this.Helper = Assist.Append(new Assist.HelperInfo(), "提供数据的逻辑与运算工具").ToString();
            this.InputsAdd(Object);
            this.InputsAdd(MethodName);
            this.InputsAdd(TI);

            this.OutputsAdd(TO);

            SaveInfosAdd(ObjectType);
            SaveInfosAdd(MethodSelectted);
        }

        //创建新的方法输入输出端点
        public void CreateIOEx(object val)
        {
            // val is used as a Type, and all endpoint changes run on the UI thread through
            // ThreadInvoker.
            if (val != null)
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {

                    // cacheMethod must come from this same type, because MethodInfo equality is
                    // what finds its attribute and parameter comments.
                    List<(MethodInfo, LowCodeMethodAttribute)> methodAttrs = GetMethods(val as Type);

                    // 1.获取标记属性
                    var methodattr = ((List<(MethodInfo, LowCodeMethodAttribute)>)methodAttrs).
                        Where(x => x.Item1.Equals(cacheMethod)).FirstOrDefault();



                    //2.清空可拓展端点
                    foreach (var ep in IOEx)
                    {
                        // Old endpoints are detached from the node before the list is cleared, so
                        // no endpoint from the previous method stays on the node.
                        if (ep is InputEndpoint) InputsRemove(ep as InputEndpoint);
                        else if (ep is OutputEndpoint) OutputsRemove(ep as OutputEndpoint);
                    }
                    IOEx.Clear();

                    //3.生成输入端点
                    int i = 0;
                    // For a method (int count, SomeClass item) this builds a ValueNodeInput<int>
                    // named ParaComments[0] and a ValueNodeInput<object> named ParaComments[1].
                    foreach (var para in cacheMethod.GetParameters())
                    {
                        //根据当前方法生成输入类型
                        var type = Activator.CreateInstance(typeof(ValueNodeInput<>).MakeGenericType(IsKnownType(para.ParameterType) ? para.ParameterType : typeof(object)));
                        InputEndpoint ep = type as InputEndpoint;
                        ep.Name = methodattr.Item2.ParaComments[i];
                        IOEx.Add(ep);
                        InputsAdd(ep);
                        i++;
                    }

                    // 4.生成输出端点
                    if (cacheMethod.ReturnType != typeof(void))
                    {
                        // A void method gets no output. A string return gives a
                        // ValueNodeOutput<string>, while a double return gives a
                        // ValueNodeOutput<object>.
                        var type = Activator.CreateInstance(typeof(ValueNodeOutput<>).MakeGenericType(IsKnownType(cacheMethod.ReturnType) ? cacheMethod.ReturnType : typeof(object)));
                        OutputEndpoint ep = type as OutputEndpoint;
                        ep.Name = methodattr.Item2.ReturnComments;
                        IOEx.Add(ep);
                        OutputsAdd(ep);
                    }
                });
            }
        }

        /// <summary>
        /// Rebuilds the method list from the saved type first, then subscribes one handler to all
        /// three inputs; the handler tells them apart by the endpoint passed as obj.
        /// </summary>
        public override void Load()
        {
            #region 创建可选择的方法名集合避免访问界面对象的方法名编辑器时产生线程不匹配的问题

            // ObjectType.Data is set either by loading a saved graph or by an earlier object
            // input.
            if (ObjectType.Data != null)
            {
                //生成方法的注释
                List<(MethodInfo, LowCodeMethodAttribute)> methodAttrs = GetMethods(ObjectType.Data as Type);
                List<(MethodInfo, LowCodeMethodAttribute)> listTmp = ((List<(MethodInfo, LowCodeMethodAttribute)>)methodAttrs).
                    OrderBy(x => x.Item1.Name).ToList();

                List<MethodInfo> listMethods = listTmp.
                    Select(x => x.Item1).ToList();

                //取得最新的属性
                if (!Items.Common.ListEquals<MethodInfo>(listMethods, methods))
                {
                    methods = listMethods;
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        EditorComboBoxVM editor = MethodName.Editor as EditorComboBoxVM;
                        editor.Items.Clear();
                        foreach (var info in listTmp)
                        {
                            var name = info.Item1.Name;
                            var comment = info.Item2.Comments;
                            // Entries read "Name", or "Name [comment]" when the attribute has a
                            // comment, e.g. "Start [begins run]".
                            var comb = string.Format(comment == "" ? "{0}" : "{0} [{1}]", name, comment);
                            editor.Items.Add(comb);
                        }

                        //新增选中赋值
                        if (MethodSelectted.Data != null)
                        {
                            // The saved name is matched by prefix, so the first entry starting
                            // with it is chosen; among overloads, that is the first in sort order.
                            string str = editor.Items.Where(
                                x => x.StartsWith(MethodSelectted.Data.ToString())).
                                FirstOrDefault();

                            MethodName.Value = editor.Items.IndexOf(str);
                        }
                    });
                }
            }

            #endregion

            var OnTrigger = (object obj, object val) =>
            {
                if (obj == Object) //输入对象有变化
                {
                    // A null object is ignored here but still stored in prevObject, so the same
                    // object arriving again afterwards is treated as new.
                    if (val != null && val != prevObject)
                    {
                        //保存输入对象的类型
                        ObjectType.Data = val.GetType();

                        // Saving the type lets Load rebuild the list when the graph is reloaded
                        // with no object connected.
                        List<(MethodInfo, LowCodeMethodAttribute)> methodAttrs = GetMethods(val.GetType());
                        List<(MethodInfo, LowCodeMethodAttribute)> listTmp = ((List<(MethodInfo, LowCodeMethodAttribute)>)methodAttrs).
                            OrderBy(x => x.Item1.Name).ToList();

                        List<MethodInfo> listMethods = listTmp.
                            Select(x => x.Item1).ToList();

                        // When ListEquals reports the new list equal to the current one, the combo
                        // box and the selection stay as they are.
                        if (!Items.Common.ListEquals<MethodInfo>(listMethods, methods))
                        {
                            methods = listMethods;
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                EditorComboBoxVM editor = MethodName.Editor as EditorComboBoxVM;
                                editor.Items.Clear();
                                foreach (var info in listTmp)
                                {
                                    var name = info.Item1.Name;
                                    var comment = info.Item2.Comments;
                                    var comb = string.Format(comment == "" ? "{0}" : "{0} [{1}]", name, comment);
                                    editor.Items.Add(comb);
                                }
                                // The old index refers to the previous list, so the selection is
                                // cleared and chosen again by the saved name in the new list.
                                MethodName.Value = -1;
                                if (MethodSelectted.Data != null)
                                    MethodName.Value = editor.Items.IndexOf(editor.Items.Where(x => x.StartsWith(MethodSelectted.Data.ToString())).FirstOrDefault());

                            });
                        }
                    }

                    prevObject = val;
                }
                else if (obj == MethodName)//选择方法名有变化
                {
                    // 1.记录选择的方法
                    if (MethodName.Value is not null && MethodName.Value != -1 && MethodName.Value < methods.Count && methods.Count > 0)
                    {
                        // Because methods and the combo items share one order, the index picks the
                        // method shown at that position.
                        cacheMethod = methods[MethodName.Value.Value];

                        // 新增选中赋值
                        MethodSelectted.Data = cacheMethod.Name;

                        // 2.加载方法输入部分，目前暂时取消类型推断功能
                        if (cacheMethod != null && cacheMethod_Prev != cacheMethod)
                        {
                            // Before any object arrives, the saved type is used so endpoints can
                            // be rebuilt right after loading; otherwise the live object's type is
                            // used.
                            if (Object.Value == null && ObjectType.Data != null)
                                CreateIOEx(ObjectType.Data);
                            else if (Object.Value != null)
                                CreateIOEx(Object.Value.GetType());
                        }

                        cacheMethod_Prev = cacheMethod;
                    }
                }
                else if (obj == TI)
                {
                    // Without an object nothing runs and the signal is not passed on.
                    if (Object.Value != null)
                    {
                        if (val as bool? == true)
                        {
                            // 3.执行方法
                            if (MethodName.Value is not null && MethodName.Value != -1 && MethodName.Value < methods.Count && methods.Count > 0)
                            {
                                // The method is taken again from the current index at call time.
                                cacheMethod = methods[MethodName.Value.Value];

                                List<object> objs = new();
                                // Input endpoints sit in IOEx in parameter order, so their current
                                // values line up with the method's parameters.
                                foreach (var ep in IOEx)
                                {
                                    if (ep is InputEndpoint)
                                    {
                                        objs.Add(ep.CurValue);
                                    }
                                }

                                try
                                {
                                    if (cacheMethod != null)
                                    {
                                        // Object.Value is the target for an instance method, and
                                        // Invoke ignores it for a static one. Any exception is
                                        // discarded and the output keeps its previous value.
                                        object result = cacheMethod.Invoke(Object.Value, objs.ToArray());
                                        // The return pin is the only output endpoint in IOEx.
                                        IOEx.FirstOrDefault(x => x is OutputEndpoint)?.SetValue(result);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        // Once an object is present, the signal is passed on for any value (true,
                        // false or null); only true makes a call.
                        TO.Value = val as bool?;
                    }
                }
            };

            Assist.Subscribe(Object.WhenAnyValue(x => x.Value), OnTrigger, true);
            Assist.Subscribe(MethodName.WhenAnyValue(x => x.Value), OnTrigger, true);
            Assist.Subscribe(TI.WhenAnyValue(x => x.Value), OnTrigger, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Static descriptors of the node type: category, display name, icon glyph and sort
        /// position.
        /// </summary>
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        public static string NameDefine { get; set; } = "获取方法";
        public static string FIcon { get; set; } = "\ue6b5";
        public static int SortIndex { get; set; } = 3;//类型的排序
        /// <summary>
        /// In a static initializer GetCurrentMethod is this class's static constructor, so
        /// DeclaringType is GetMethodNode.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodInfo.GetCurrentMethod().DeclaringType);

    }
}
