/*
 * Picks the row of the incoming list whose key is largest and writes that whole row to Item as a
 * List<object> whenever TI carries true. Each element becomes an object[] row: tuple fields come
 * from CoreHelper.GetItems, and any other element stands alone. ItemIndex chooses which field
 * serves as the key, and PropertyName, when set, reads a property of that field by reflection. Any
 * exception on the way is swallowed and leaves Item as it was, while the signal is still passed on
 * to TO. Load wires this up after the constructor has registered the endpoints.
 */
using HelperInfo = BradeZo.Dispatch.LowCode.Assist.HelperInfo;
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using CoreHelper = BradeZo.Viewer.View.CoreHelper;
namespace BradeZo.Dispatch.LowCode.Nodes.Logic;
/// <summary>
/// 按某个属性最大值项
/// </summary>
public class MaxByNode : LowCodeNode
{
    /// <summary>
    /// Returns the static NameDefine, so changing that property renames all instances.
    /// </summary>
    public override string Name
    {
        get
        {
            return NameDefine;
        }
    }
    /// <summary>
    /// 列表输入
    /// </summary>
    private ValueNodeInput<object> List = new()
    {
        Name = "列表",
    };
    /// <summary>
    /// 取第几项为对象
    /// </summary>
    private ValueNodeInput<int?> ItemIndex = new()
    {
        Name = "第几项",
        Editor = new Editor.EditorTextBoxVM()
    };
    /// <summary>
    /// 字符串匹配
    /// </summary>
    private ValueNodeInput<string> PropertyName = new()
    {
        Name = "属性名称",
        Editor = new Editor.EditorTextBoxVM(),
        Helper = new HelperInfo().Append("输入属性名称").ToString()
    };
    /// <summary>
    /// 对象输出
    /// </summary>
    private ValueNodeOutput<object> Item = new()
    {
        Name = "输出"
    };
    /// <summary>
    /// 输入信号
    /// </summary>
    private ValueNodeInput<bool?> TI = new()
    {
        Name = "信号输入",
        Editor = new Editor.EditorCheckBoxVM(),
        Helper = new HelperInfo().Append("信号输入").ToString()
    };
    /// <summary>
    /// 输出信号
    /// </summary>
    private ValueNodeOutput<bool?> TO = new()
    {
        Name = "信号输出",
        Helper = new HelperInfo().Append("信号输出").ToString()
    };
    public MaxByNode()
    {
        InputsAdd(List);
        InputsAdd(ItemIndex);
        InputsAdd(PropertyName);
        InputsAdd(TI);
        OutputsAdd(Item);
        OutputsAdd(TO);
    }
    public override void Load()
    {
        // Acts only when its first argument is TI; List, ItemIndex and PropertyName are all read
        // at that moment rather than when they change.
        Action<object, object> update = (obj, val) =>
        {
            if (obj == TI)
            {
                // A null signal is treated as false, so nothing is computed, though TO still
                // receives the null.
                if (((bool?)val).GetValueOrDefault())
                {
                    if (List.Value != null && List.Value is IList values)
                    {
                        if (values.Count > 0)
                        {
                            try
                            {
                                // The first element's type decides tuple splitting for every
                                // element; a null first element throws here and the catch keeps
                                // the previous Item.
                                var tmp = values[0].GetType();
                                List<object[]> keyValuePairs = new();
                                if (CoreHelper.IsValueTuple(tmp))
                                {
                                    foreach (var item in values)
                                    {
                                        object[] items = null;
                                        // Elements whose generic definition is not a key of
                                        // GetItems are dropped; if none remain, MaxBy returns
                                        // null, ToList throws and Item is left alone.
                                        if (tmp.IsGenericType && CoreHelper.GetItems.TryGetValue(tmp.GetGenericTypeDefinition(), out var action))
                                        {
                                            items = action(item);
                                            keyValuePairs.Add(items);
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (var i in values)
                                    {
                                        keyValuePairs.Add(new object[] { i });
                                    }
                                }
                                // A missing index means field 0, and a negative one is clamped to
                                // 0. An index past a row's length throws inside MaxBy and is
                                // caught. Plain elements make one-field rows, so only 0 works for
                                // them.
                                var idx = ItemIndex == null || ItemIndex.Value is null ? 0 : ItemIndex.Value.Value;
                                idx = idx < 0 ? 0 : idx;
                                var propertyName = PropertyName.Value;
                                object result = null;
                                if (string.IsNullOrEmpty(propertyName))
                                {
                                    // Fields are compared with the default object comparer, so
                                    // they must be mutually comparable; rows [5], [9], [2] give
                                    // Item = [9], the whole winning row. On equal maxima MaxBy
                                    // keeps the first.
                                    result = keyValuePairs.MaxBy(x => x[idx]).ToList();
                                }
                                else
                                {
                                    // The property is looked up on each field's runtime type,
                                    // public or not, instance or static. An unknown name makes
                                    // GetProperty return null, the call throws, and Item is
                                    // unchanged.
                                    result = keyValuePairs.MaxBy(x => x[idx].GetType().GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(x[idx])).ToList();
                                }
                                {
                                    Item.Value = result;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                // Forwarded after Item is written, whatever happened above.
                TO.Value = (bool?)val;
            }
        };
        List.WhenAnyValue(x => x.Value).Subscribe(update, true);
        TI.WhenAnyValue(x => x.Value).Subscribe(update, true);
    }
    public override void Dispose()
    {
        base.Dispose();
    }

    public static NodeSort MainType { get; set; } = new LINQNodeType();

    public static string NameDefine { get; set; } = "列表中最大";

    public static string FIcon { get; set; } = "\uE719";

    public static int SortIndex { get; set; } = 6;

    /// <summary>
    /// Endpoint metadata is gathered once per type, using the static constructor's DeclaringType to
    /// name this class.
    /// </summary>
    public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
}
