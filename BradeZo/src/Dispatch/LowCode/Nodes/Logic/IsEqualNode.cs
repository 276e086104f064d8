/*
 * Compares two values when a signal arrives. On a true 信号输入 the handler converts both inputs to
 * strings, writes whether they match exactly to Out, then forwards the signal to 信号输出. Two null
 * inputs count as equal, exactly one null as unequal. IsObjectEquals and its helper
 * GetDictionaryValue offer a separate structural comparison that flattens lists and dictionaries
 * to text.
 */
using Newtonsoft.Json;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using static BradeZo.Model.Global;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Text.Json.Serialization;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class IsEqualNode : LowCodeNode
    {
        /// <summary>
        /// 内容节点枚举类型
        /// </summary>
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        /// <summary>
        /// 节点名称
        /// </summary>
        public static string NameDefine { get; set; } = "相等";
        /// <summary>
        /// 节点图标,系统内置图标SVG内容,100伊始须自行增加SVG图标到XamlUserSVG.xaml文件内,前缀x
        /// </summary>
        public static string FIcon { get; set; } = "\ue6b5";
        /// <summary>
        /// 排序索引,索引小的优先显示
        /// </summary>
        public static int SortIndex { get; set; } = 4;
        /// <summary>
        /// 端点列表属性
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name => NameDefine;


        /// <summary>
        /// Input1 is typed string while Input2 accepts any object. Only the signal input triggers a
        /// comparison, so changing either operand alone leaves Out as it was.
        /// </summary>
        ValueNodeInput<string> Input1 { get; set; } = new ValueNodeInput<string>() { Name = "比较项", Editor = new EditorTextBoxVM() };
        ValueNodeInput<object> Input2 { get; set; } = new ValueNodeInput<object>() { Name = "输入项" };
        ValueNodeInput<bool?> TI { get; set; } = new ValueNodeInput<bool?>() { Name = "信号输入", Editor = new EditorCheckBoxVM() };
        ValueNodeOutput<bool?> Output { get; set; } = new ValueNodeOutput<bool?>() { Name = "Out" };
        ValueNodeOutput<bool?> TO { get; set; } = new ValueNodeOutput<bool?>() { Name = "信号输出" };
        public IsEqualNode()
        {
            InputsAdd(Input1);
            InputsAdd(Input2);
            InputsAdd(TI);
            OutputsAdd(Output);
            OutputsAdd(TO);
        }

        /// <summary>
        /// Tests in this order: both null is true, one null is false, and two bools compare by
        /// value. Two ILists compare element by element through flattened text, and two IDictionary
        /// values compare key text, then value text. Anything else is equal when ToString matches,
        /// with Equals as the last test.
        /// </summary>
        public bool IsObjectEquals(object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null) return true;
            if (obj1 != null && obj2 != null)
            {
                if (obj1 is bool && obj2 is bool)
                {
                    bool b1 = (bool)obj1;
                    bool b2 = (bool)obj2;
                    if (b1 == b2)
                        return true;
                    else
                        return false;
                }
                else if (obj1 is IList && obj2 is IList)
                {
                    var obj1list = obj1 as IList;
                    var obj2list = obj2 as IList;
                    // Lists of different lengths are unequal at once, before any flattening.
                    if (obj1list.Count != obj2list.Count) return false;
                    StringBuilder sb1 = new StringBuilder();
                    StringBuilder sb2 = new StringBuilder();
                    for (int i = 0; i < obj1list.Count; i++)
                    {
                        // The builders accumulate across elements and are compared after each
                        // step. So ["1","23"] against ["12","3"] fails at the first element ("1"
                        // vs "12"), while [1,[2,3]] against [1,"23"] matches because both flatten
                        // to "123".
                        GetDictionaryValue(obj1list[i], sb1);
                        GetDictionaryValue(obj2list[i], sb2);
                        if (sb1.ToString() != sb2.ToString())
                            return false;
                    }
                    return true;
                }
                else if (obj1 is IDictionary && obj2 is IDictionary)
                {
                    var obj1list = obj1 as IDictionary;
                    var obj2list = obj2 as IDictionary;
                    if (obj1list.Count != obj2list.Count) return false;
                    StringBuilder sb1 = new StringBuilder();
                    StringBuilder sb2 = new StringBuilder();
                    // Joins the keys in enumeration order without separators, so two dictionaries
                    // holding the same keys but enumerating them in different orders compare
                    // unequal.
                    foreach (var item in obj1list.Keys)
                    {
                        sb1.Append(item?.ToString());
                    }
                    foreach (var item in obj2list.Keys)
                    {
                        sb2.Append(item?.ToString());
                    }
                    if (sb1.ToString() != sb2.ToString())
                        return false;
                    // Appends the values after the keys in the same builders, so the second
                    // comparison covers keys and values together.
                    foreach (var item in obj1list.Values)
                    {
                        GetDictionaryValue(item, sb1);
                    }
                    foreach (var item in obj2list.Values)
                    {
                        GetDictionaryValue(item, sb2);
                    }
                    if (sb1.ToString() != sb2.ToString())
                        return false;
                    return true;
                }
                else if (obj1.ToString() == obj2.ToString())
                {
                    return true;
                }
                return obj1.Equals(obj2);
            }
            return false;
        }

        /// <summary>
        /// Flattens value into sb. A dictionary appends all its keys, then its values; a list
        /// appends its elements; nested lists and dictionaries are handled recursively. Any other
        /// item appends its ToString, a null appends nothing, and nothing separates the pieces.
        /// </summary>
        public void GetDictionaryValue(object value, StringBuilder sb)
        {
            if (value is IDictionary dir)
            {
                foreach (var item in dir.Keys)
                {
                    sb.Append(item?.ToString());
                }
                foreach (var item in dir.Values)
                {
                    if (item is IDictionary)
                        GetDictionaryValue(item, sb);
                    else if (item is IList)
                        GetDictionaryValue(item, sb);
                    else
                        sb.Append(item?.ToString());
                }
            }
            else if (value is IList list)
            {
                foreach (var item in list)
                {
                    if (item is IDictionary)
                        GetDictionaryValue(item, sb);
                    else if (item is IList)
                        GetDictionaryValue(item, sb);
                    else
                        sb.Append(item?.ToString());
                }
            }
            else
            {
                sb.Append(value?.ToString());
            }
        }

        /// <summary>
        /// 节点加载完成后被执行一次,可以用来加载节点默认运行状态,参考节点:修改器.主要期初不能使用模型属性
        /// </summary>
        public override void Load()
        {
            Action<object, object> action = new Action<object, object>(
            (obj, val) =>
            {
                if (obj == TI)
                {
                    if (TI.Value != null && TI.Value.Value)
                    {
                        if (Input1.Value != null && Input2.Value != null)
                        {
                            var item = Input1.Value;
                            var item2 = Input2.Value;
                            try
                            {
                                string input2Str = "";
                                // Compares an Items.Item by its ShowText rather than by converting
                                // the object itself.
                                if (item2 is Items.Item it)
                                    input2Str = it.ShowText;
                                else
                                    input2Str = Assist.To<string>(item2);
                                // String == is ordinal and case-sensitive, so "abc" and "ABC" are
                                // unequal. A failure inside the conversion is caught and reported
                                // as false.
                                Output.Value = (Assist.To<string>(item) == input2Str);
                            }
                            catch
                            {
                                Output.Value = false;
                            }
                        }
                        else if (Input1.Value == null && Input2.Value == null)
                        {
                            Output.Value = true;
                        }
                        else if ((Input1.Value != null && Input2.Value == null) || (Input1.Value == null && Input2.Value != null))
                        {
                            Output.Value = false;
                        }
                    }
                    // Forwards the signal value as received, false included, after Out is updated.
                    TO.Value = (bool?)val;
                }
            });
            TI.WhenAnyValue(x => x.Value).Subscribe(action, true);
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
