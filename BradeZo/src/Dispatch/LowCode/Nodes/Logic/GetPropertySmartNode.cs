/*
 * Exposes a property of the object on the 对象 input as a node value. Readable properties tagged
 * with LowCodePropertyAttribute are listed, sorted by name, in the 属性名称 combo box, and the chosen
 * index picks the matching entry in the parallel properties list. Choosing a property rebuilds one
 * extra input endpoint, typed after the property, whose value is written back when 修改属性信号输入 fires.
 * A true 信号输入 reads the property into 属性值 and forwards the signal to 信号输出. The object type and the
 * selected name are saved, so Load can refill the combo box before any object arrives; one handler
 * registered in Load serves all four inputs.
 */
using Newtonsoft.Json;
using BradeZo.Dispatch.LowCode.Editor;
using System.Text.Json.Serialization;
using BradeZo.Items;
using static BradeZo.Model.Global;
using System.Reflection;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.GetPropertySmartNode;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Windows;
using System.Data;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class GetPropertySmartNode : LowCodeNode
    {
        /// <summary>
        /// Marks a property as visible to this node, since GetProperties skips any readable
        /// property without it. Comments becomes the bracketed hint in the combo box text.
        /// CanReadorWrite only picks the suffix of the extra endpoint's name, and that suffix in
        /// turn decides whether a write is allowed.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, Inherited = true)]
        public class LowCodePropertyAttribute : System.Attribute
        {
            /// <summary>
            /// 描述
            /// </summary>
            public string Comments { get; set; } = "";

            /// <summary>
            /// 描述
            /// </summary>
            public PropertyRWEnum CanReadorWrite { get; set; } = PropertyRWEnum.RW;

            /// <param name="comments">描述</param>
            /// <param name="rw">可读可写</param>
            public LowCodePropertyAttribute(string comments, PropertyRWEnum rw = PropertyRWEnum.RW)
            {
                Comments = comments;
                CanReadorWrite = rw;
            }
        }

        /// <summary>
        /// RW, RO and WO map to the endpoint name suffixes (可以读写), (只读) and (只写). The write path in
        /// Load looks for the RW suffix text, so only RW properties can be written through the
        /// node.
        /// </summary>
        public enum PropertyRWEnum
        {
            RW, RO, WO
        }




        /// <summary>
        /// 内容节点枚举类型
        /// </summary>
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        /// <summary>
        /// 节点名称
        /// </summary>
        public static string NameDefine { get; set; } = "智能获取属性";
        /// <summary>
        /// 节点图标,系统内置图标SVG内容,100伊始须自行增加SVG图标到XamlUserSVG.xaml文件内,前缀x
        /// </summary>
        public static string FIcon { get; set; } = "\ue6b5";
        /// <summary>
        /// 排序索引,索引小的优先显示
        /// </summary>
        public static int SortIndex { get; set; } = 1;
        public override string Name => NameDefine;

        /// <summary>
        /// Collects the instance and static, public and non-public properties of type that can be
        /// read and carry LowCodePropertyAttribute, pairing each with its first such attribute. The
        /// order is whatever reflection returns, so callers sort by name themselves; a type with no
        /// tagged properties yields an empty list.
        /// </summary>
        public static List<(PropertyInfo info, LowCodePropertyAttribute lowCode)> GetProperties(Type type)
        {
            List<(PropertyInfo info, LowCodePropertyAttribute lowCode)> infos = new List<(PropertyInfo info, LowCodePropertyAttribute lowCode)>();
            var pi = type.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (var item in pi)
            {
                if (item.CanRead)
                {
                    var attributes = (LowCodePropertyAttribute)Attribute.GetCustomAttributes(item, typeof(LowCodePropertyAttribute)).FirstOrDefault();
                    if (attributes != null)
                    {
                        infos.Add((item, attributes));
                    }
                }
            }
            return infos;
        }

        /// <summary>
        /// Holds the endpoints created at run time by CreateIOEx, so the next selection can remove
        /// exactly these before adding a new one. The write path takes IOEx[0] as the value to
        /// store.
        /// </summary>
        public SafeList<Endpoint> IOEx { get; set; } = new SafeList<Endpoint>();

        ValueNodeInput<object> Object = new ValueNodeInput<object>() { Name = "对象", Editor = null, Helper = Assist.Append(new Assist.HelperInfo(), "输入对象").ToString() };
        /// <summary>
        /// Holds the combo box index, not a name. The index only has meaning against the properties
        /// list, which is filled in the same sorted order as the combo items.
        /// </summary>
        ValueNodeInput<int?> PropertyName = new ValueNodeInput<int?>() { Name = "属性名称", Editor = new EditorComboBoxVM(), Helper = Assist.Append(new Assist.HelperInfo(), "输入属性名称").ToString() };
        ValueNodeInput<bool?> TI = new ValueNodeInput<bool?>() { Name = "信号输入", Editor = new EditorCheckBoxVM(), Helper = Assist.Append(new Assist.HelperInfo(), "信号输入").ToString() };
        ValueNodeInput<bool?> ModifyTI = new ValueNodeInput<bool?>() { Name = "修改属性信号输入", Editor = new EditorCheckBoxVM(), Helper = Assist.Append(new Assist.HelperInfo(), "修改属性信号输入").ToString() };
        ValueNodeOutput<object> PropertyValue = new ValueNodeOutput<object>() { Name = "属性值", Editor = null, Helper = Assist.Append(new Assist.HelperInfo(), "输出属性值").ToString() };
        ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>() { Name = "信号输出", Helper = Assist.Append(new Assist.HelperInfo(), "信号输出").ToString() };
        /// <summary>
        /// Persists the object's Type as its FullName and restores it with Type.GetType. An empty
        /// string or a failed lookup restores null, and then Load skips rebuilding the list until
        /// an object arrives. Type.GetType resolves a bare full name only for types in the calling
        /// assembly or the core library.
        /// </summary>
        NodeSaveInfo ObjectType = new NodeSaveInfo() { Name = "对象类型", Serialize = (info) => { if (info.Data != null) { var t = (Type)info.Data; return t.FullName; } else return ""; }, Deserialize = (info, serilizeData) => { if (string.IsNullOrEmpty(serilizeData)) return null; else { try { var type = Type.GetType(serilizeData); return type; } catch { } return null; } } };
        /// <summary>
        /// Stores the selected property's name, so the selection can be found again when indices
        /// shift after the list is rebuilt for a loaded or changed type.
        /// </summary>
        NodeSaveInfo PropertySelectted = new NodeSaveInfo() { Name = "属性选择" };
        public GetPropertySmartNode()
        {
            Helper = Assist.Append(new Assist.HelperInfo(), "提供数据的逻辑与运算工具").ToString();

            InputsAdd(Object);
            InputsAdd(PropertyName);
            InputsAdd(TI);
            InputsAdd(ModifyTI);
            OutputsAdd(PropertyValue);
            OutputsAdd(TO);
            SaveInfosAdd(ObjectType);
            SaveInfosAdd(PropertySelectted);
        }


        /// <summary>
        /// Looks the property up by name on the runtime type of obj across public, non-public,
        /// instance and static members. Type.GetProperty returns null when nothing matches and
        /// throws AmbiguousMatchException when several do; a null obj throws before the lookup.
        /// </summary>
        public PropertyInfo GetProeprtyInfo(object obj, string name)
        {
            Type t = obj.GetType();
            PropertyInfo pi = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return pi;
        }

        /// <summary>
        /// Expects val to be a Type despite the object parameter, and cacheProperty to be set
        /// already. On the UI thread it removes every endpoint in IOEx, then adds one
        /// ValueNodeInput named after the property with its read/write suffix. A null val leaves
        /// the endpoints unchanged.
        /// </summary>
        public void CreateIOEx(object val)
        {
            if (val != null)
            {
                ThreadInvoker.Instance.RunByUiThread(() =>
                {
                    var all = GetProperties((Type)val);
                    // Finds the attribute for the cached property by name, because cacheProperty
                    // alone does not carry the LowCodePropertyAttribute needed for the suffix.
                    var p = all.Where(x => x.info.Name == cacheProperty.Name).FirstOrDefault();
                    foreach (Endpoint io in IOEx)
                    {
                        if (io is InputEndpoint) InputsRemove(io as InputEndpoint);
                        else if (io is OutputEndpoint) OutputsRemove(io as OutputEndpoint);
                    }
                    IOEx.Clear();
                    var item = cacheProperty;
                    // Uses the property type as the generic argument only when IsKnownType accepts
                    // it. Example: an int? property gets a ValueNodeInput<int?>, while a double or
                    // class-typed property gets ValueNodeInput<object>.
                    InputEndpoint input = Activator.CreateInstance(typeof(ValueNodeInput<>).MakeGenericType(IsKnownType(item.PropertyType) ? item.PropertyType : typeof(object))) as InputEndpoint;
                    if (p.lowCode.CanReadorWrite == PropertyRWEnum.RW)
                    {
                        input.Name = p.info.Name + "(可以读写)";
                    }
                    else if (p.lowCode.CanReadorWrite == PropertyRWEnum.WO)
                    {
                        input.Name = p.info.Name + "(只写)";
                    }
                    else if (p.lowCode.CanReadorWrite == PropertyRWEnum.RO)
                    {
                        input.Name = p.info.Name + "(只读)";
                    }
                    IOEx.Add(input);
                    InputsAdd(input);
                });
            }
        }

        /// <summary>
        /// Lists the types an extra endpoint may use directly: byte, short, ushort, int, uint,
        /// long, bool, string, object and the nullable forms of the value types among them.
        /// Floating-point and all other types fall back to object in CreateIOEx.
        /// </summary>
        private static Type[] KnownTypes = new Type[] { typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(bool), typeof(string), typeof(object), typeof(byte?), typeof(short?), typeof(ushort?), typeof(int?), typeof(uint?), typeof(long?), typeof(bool?) };
        /// <summary>
        /// 端点列表属性
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Sorted by name and parallel to the combo box items, with PropertyName.Value indexing
        /// into it. Both must be rebuilt together from the same sorted list for an index to pick
        /// the shown entry.
        /// </summary>
        List<PropertyInfo> properties { get; set; } = new List<PropertyInfo>();
        /// <summary>
        /// Last value seen on the 对象 input, null included. It is used to ignore repeat
        /// notifications for the same instance and as the target object of a property write.
        /// </summary>
        private object prevObject = null;
        private PropertyInfo cacheProperty = null;
        /// <summary>
        /// The property the extra endpoint was last built for. Comparing against it keeps a
        /// repeated selection of the same property from recreating the endpoint.
        /// </summary>
        private PropertyInfo cacheProperty_Prev = null;
        /// <summary>
        /// 节点加载完成后被执行一次,可以用来加载节点默认运行状态,参考节点:修改器.主要期初不能使用模型属性
        /// </summary>
        public override void Load()
        {
            // Restores the list from the saved type before any object arrives, so a saved
            // selection can be shown right after a graph is loaded.
            if (ObjectType.Data != null)
            {
                var all = GetProperties((Type)ObjectType.Data);
                var listTmp = all.OrderBy(x => x.info.Name).ToList();
                var list = listTmp.Select(x => x.info).ToList();
                // Skips refilling the combo box when the rebuilt list matches the current one.
                if (!list.ListEquals<PropertyInfo>(properties))
                {
                    properties = list;
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        var Object = (PropertyName.Editor as EditorComboBoxVM);
                        Object.Items.Clear();
                        foreach (var item in listTmp)
                        {
                            string name = item.info.Name;
                            string comments = item.lowCode.Comments;
                            // Example: property Speed with comment 速度 gives "Speed [速度]", and with
                            // an empty comment just "Speed".
                            string text = string.Format(comments == "" ? "{0}" : "{0} [{1}]", name, comments);
                            Object.Items.Add(text);
                        }
                        if (PropertySelectted.Data != null)
                        {
                            // Reselects by prefix because the item text may carry a bracketed
                            // comment. The first item, in sorted order, whose text starts with the
                            // saved name is chosen.
                            var content = Object.Items.Where(x => (x as string).StartsWith(PropertySelectted.Data.ToString())).FirstOrDefault();
                            PropertyName.Value = Object.Items.IndexOf(content);
                        }
                    });
                }
            }
            // Serves all four subscribed inputs: obj is the endpoint that changed and val is its
            // new value, so each branch reacts only to its own endpoint.
            var action = new Action<object, object>((obj, val) =>
            {
                if (obj == Object)
                {
                    //属性选择列表更新
                    if (val != null)
                    {
                        // Compares by reference, so the same instance arriving again is ignored. A
                        // new instance of the same type passes here but, by the next check, keeps
                        // the current list and selection.
                        if (prevObject != val)
                        {
                            // Rebuilds only when the runtime type differs from the remembered
                            // type, and records the new type first so it is saved with the node.
                            if (ObjectType.Data == null || val.GetType() != ObjectType.Data)
                            {
                                ObjectType.Data = val.GetType();
                                //先排序 然后从中取出属性名称作为新集合
                                var all = GetProperties(val.GetType());
                                var listTmp = all.OrderBy(x => x.info.Name).ToList();
                                var list = listTmp.Select(x => x.info).ToList();
                                properties = list;
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    var Object = (PropertyName.Editor as EditorComboBoxVM);
                                    Object.Items.Clear();
                                    foreach (var item in listTmp)
                                    {
                                        string name = item.info.Name;
                                        string comments = item.lowCode.Comments;
                                        string text = string.Format(comments == "" ? "{0}" : "{0} [{1}]", name, comments);
                                        Object.Items.Add(text);
                                    }
                                    // The old index refers to the previous list, so the selection is
                                    // cleared and chosen again by the saved name in the new list.
                                    cacheProperty_Prev = null;
                                    PropertyName.Value = -1;
                                    if (PropertySelectted.Data != null)
                                    {
                                        var content = Object.Items.Where(x => (x as string).StartsWith(PropertySelectted.Data.ToString())).FirstOrDefault();
                                        PropertyName.Value = Object.Items.IndexOf(content);
                                    }
                                });
                            }
                        }
                    }
                    // Updated on every notification for this input, null included, so a later
                    // write targets the most recent object.
                    prevObject = val;
                }
                else if (obj == PropertyName)
                {
                    // Rejects an unset index (null or -1) or a stale one that no longer fits the
                    // list, e.g. index 5 after the list shrank to 3 entries.
                    if (PropertyName.Value != null && PropertyName.Value != -1 && PropertyName.Value < properties.Count && properties.Count > 0)
                    {
                        cacheProperty = properties[(int)PropertyName.Value];
                        // Stores the name rather than the index so the choice survives reordering
                        // when the list is rebuilt.
                        PropertySelectted.Data = cacheProperty.Name;
                        if (cacheProperty != null && cacheProperty_Prev != cacheProperty)
                        {
                            // Uses the saved type while no object is connected, and otherwise the
                            // live object's type, to look up the attribute for the new endpoint.
                            if (Object.Value == null && ObjectType.Data != null)
                                CreateIOEx(ObjectType.Data);
                            else if (Object.Value != null)
                                CreateIOEx(Object.Value.GetType());
                        }
                        cacheProperty_Prev = cacheProperty;
                    }
                }
                else if (obj == TI)
                {
                    // Without an object nothing happens, and the signal is not forwarded to 信号输出
                    // either.
                    if (Object.Value != null)
                    {
                        if (TI.Value != null && TI.Value.Value)
                        {
                            // Re-reads the property from the list at fire time, so the value
                            // follows the current index.
                            if (PropertyName.Value != null && (int)PropertyName.Value != -1 && (int)PropertyName.Value < properties.Count && properties.Count > 0)
                            {
                                cacheProperty = properties[(int)PropertyName.Value];
                                if (cacheProperty != null)
                                    PropertyValue.Value = cacheProperty.GetValue(Object.Value);
                                else
                                    PropertyValue.Value = null;
                            }
                        }
                        // Forwards the signal value itself, so false and null pass through as well
                        // as true.
                        TO.Value = (bool?)val;
                    }
                }
                else if (obj == ModifyTI)
                {
                    if (Object.Value != null)
                    {
                        if (ModifyTI.Value != null && ModifyTI.Value.Value)
                        {
                            if (PropertyName.Value != null && (int)PropertyName.Value != -1 && (int)PropertyName.Value < properties.Count && properties.Count > 0)
                            {
                                cacheProperty = properties[(int)PropertyName.Value];
                                //能读写
                                if (cacheProperty != null && IOEx.Count > 0 && IOEx.Where(x => (x as Endpoint).Name.Contains("可以读写")).ToList().Count > 0)
                                    cacheProperty.SetValue(prevObject,IOEx[0].CurValue);
                                else
                                    PropertyValue.Value = null;
                            }
                        }
                    }
                }
            });
            // Each of the four inputs registers the same handler, whose obj argument tells which
            // one changed.
            Object.WhenAnyValue(x => x.Value).Subscribe(action, true);
            PropertyName.WhenAnyValue(x => x.Value).Subscribe(action, true);
            TI.WhenAnyValue(x => x.Value).Subscribe(action, true);
            ModifyTI.WhenAnyValue(x => x.Value).Subscribe(action, true);
        }


        /// <summary>
        /// Tests for exact membership in KnownTypes. Derived types and enums are not matched, so
        /// their endpoints are typed object.
        /// </summary>
        public bool IsKnownType(Type type)
        {
            if (KnownTypes.Contains(type))
                return true;
            return false;
        }
        /// <summary>
        /// 节点被删除时执行,可以清理使用的资源
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }

}
