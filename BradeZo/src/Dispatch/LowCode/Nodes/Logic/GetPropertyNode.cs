/*
 * Reads a property by name, through reflection, from whatever object arrives on the input. A
 * change to the object or to the name looks the property up on the object's runtime type, caches
 * it in cacheProperty and writes its value to the output straight away, or null when no such
 * property exists. A true signal reads the value again through the cached property, so changes
 * made to the object since then are picked up, and then passes the signal on.
 */
using BradeZo.Dispatch.LowCode.Editor;
using System.Collections.Generic;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class GetPropertyNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }

        private ValueNodeInput<object> Object = new ValueNodeInput<object>
        {
            Name = "对象",
            Editor = new EditorTextBoxVM(),
            Helper = Assist.Append(new Assist.HelperInfo(), "输入对象").ToString(),
        };

        private ValueNodeInput<string> PropertyName = new ValueNodeInput<string>
        {
            Name = "属性名称",
            Editor = new EditorTextBoxVM(),
            Helper = Assist.Append(new Assist.HelperInfo(), "输入属性名称").ToString(),
        };

        private ValueNodeInput<bool?> TI = new ValueNodeInput<bool?>
        {
            Name = "信号输入",
            Editor = new EditorCheckBoxVM(),
            Helper = Assist.Append(new Assist.HelperInfo(), "信号输入").ToString(),
        };

        private ValueNodeOutput<object> PropertyValue = new ValueNodeOutput<object>
        {
            Name = "属性值",
            Editor = null,
            Helper = Assist.Append(new Assist.HelperInfo(), "输出属性值").ToString(),
        };

        private ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>
        {
            Name = "信号输出",
            Helper = Assist.Append(new Assist.HelperInfo(), "信号输出").ToString(),
        };

        /// <summary>
        /// Set whenever both object and name are present; otherwise it keeps the result of the last
        /// lookup.
        /// </summary>
        private PropertyInfo cacheProperty = null;

        public GetPropertyNode()
        {
            this.Helper = Assist.Append(new Assist.HelperInfo(), "提供数据的逻辑与运算工具").ToString();
            this.InputsAdd(Object);
            this.InputsAdd(PropertyName);
            this.InputsAdd(TI);

            this.OutputsAdd(PropertyValue);
            this.OutputsAdd(TO);
        }

        /// <summary>
        /// Searches the runtime type, not a declared type, for instance or static, public or
        /// non-public properties, and returns null when no property has that exact name. obj must
        /// not be null; both callers check it first.
        /// </summary>
        public PropertyInfo GetProeprtyInfo(object obj, string name)
        {
            var t = obj.GetType();
            PropertyInfo myPropInfo = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return myPropInfo;
        }

        public override void Load()
        {
            var OnTrigger = (object obj, object val) =>
            {
                if (obj == Object) //输入对象有变化
                {
                    // Nothing changes while the name is null, so the output keeps its last value.
                    if (val != null && PropertyName.Value != null)
                    {
                        cacheProperty = GetProeprtyInfo(val, PropertyName.Value);
                        if (cacheProperty != null)
                            PropertyValue.Value = cacheProperty.GetValue(val);
                        else
                            PropertyValue.Value = null;
                    }

                }
                else if (obj == PropertyName)//属性名称有变化
                {
                    // Mirrors the object branch, so whichever of object and name arrives second
                    // triggers the read.
                    if (Object.Value != null && val != null)
                    {
                        cacheProperty = GetProeprtyInfo(Object.Value, val as string);

                        if (cacheProperty != null)
                            PropertyValue.Value = cacheProperty.GetValue(Object.Value);
                        else
                            PropertyValue.Value = null;
                    }
                }
                else if (obj == TI)//触发获取属性信息
                {
                    if (val as bool? == true)
                    {

                        // The cached property is used only if it belongs to the current object's
                        // type; a null object, or one of an unrelated type, gives null.
                        if (cacheProperty != null && cacheProperty.DeclaringType.IsInstanceOfType(Object.Value))
                            PropertyValue.Value = cacheProperty.GetValue(Object.Value);
                        else
                            PropertyValue.Value = null;


                        // Only a true signal is passed on; false or null leaves TO unchanged.
                        TO.Value = val as bool?;

                    }
                }
            };

            Assist.Subscribe(Object.WhenAnyValue(x => x.Value), OnTrigger, true);
            Assist.Subscribe(PropertyName.WhenAnyValue(x => x.Value), OnTrigger, true);
            Assist.Subscribe(TI.WhenAnyValue(x => x.Value), OnTrigger, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public static NodeSort MainType { get; set; } = new OperateNodeType();
        public static string NameDefine { get; set; } = "获取属性";
        public static string FIcon { get; set; } = "\ue6b5";
        public static int SortIndex { get; set; } = 2;//类型的排序
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
