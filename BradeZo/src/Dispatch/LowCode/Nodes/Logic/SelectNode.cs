/*
 * Projects each row of the incoming list to a single value and writes the resulting flat
 * List<object> to Item whenever TI carries true. Elements become object[] rows: tuple fields come
 * from CoreHelper.GetItems, and any other element stands alone. ItemIndex selects which field to
 * keep, and a non-empty PropertyName replaces it with the value of one of its properties read by
 * reflection. Any exception leaves Item as it was, and the signal is forwarded to TO afterwards.
 * Load must run to wire the inputs to this behaviour.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using HelperInfo = BradeZo.Dispatch.LowCode.Assist.HelperInfo;
using CoreHelper = BradeZo.Viewer.View.CoreHelper;
namespace BradeZo.Dispatch.LowCode.Nodes.Logic;
/// <summary>
/// 列表中选择
/// </summary>
public class SelectNode : LowCodeNode
{
    /// <summary>
    /// Taken from the static NameDefine, shared across instances.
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
    public SelectNode()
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
        // Acts only for calls whose first argument is TI, reading the list, index and property
        // name at that time.
        Action<object, object> update = (obj, val) =>
        {
            if (obj == TI)
            {
                // Null is handled as false: no projection, but TO still receives the null.
                if (((bool?)val).GetValueOrDefault())
                {
                    if (List.Value != null && List.Value is IList values)
                    {
                        if (values.Count > 0)
                        {
                            try
                            {
                                // Whether elements are split as tuples depends only on the first
                                // element's type; a null first element throws and the catch keeps
                                // Item.
                                var tmp = values[0].GetType();
                                List<object[]> keyValuePairs = new();
                                if (CoreHelper.IsValueTuple(tmp))
                                {
                                    foreach (var item in values)
                                    {
                                        object[] items = null;
                                        // Elements whose generic definition is missing from
                                        // GetItems contribute nothing, so the output list can be
                                        // shorter than the input.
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
                                // A null index means field 0, and negative values are clamped to
                                // 0; an index past a row's end throws during ToList and is caught.
                                var idx = ItemIndex == null || ItemIndex.Value is null ? 0 : ItemIndex.Value.Value;
                                idx = idx < 0 ? 0 : idx;
                                var propertyName = PropertyName.Value;
                                object result = null;
                                if (string.IsNullOrEmpty(propertyName))
                                {
                                    // Plain [3, 7] gives Item = [3, 7], and with tuple rows each
                                    // output entry is the field at idx.
                                    result = keyValuePairs.Select(x => x[idx]).ToList();
                                }
                                else
                                {
                                    // Strings "ab" and "xyz" with PropertyName "Length" give [2,
                                    // 3]. A field lacking the property makes GetProperty return
                                    // null, and the exception discards the whole result.
                                    result = keyValuePairs.Select(x => x[idx].GetType().GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(x[idx])).ToList();
                                }
                                {
                                    // ToList above already ran the projection inside the try, so
                                    // Item receives a finished list and no deferred query.
                                    Item.Value = result;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                // Forwarded after Item, whatever happened above.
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

    public static string NameDefine { get; set; } = "列表中选择";

    public static string FIcon { get; set; } = "\uE719";

    public static int SortIndex { get; set; } = 4;

    /// <summary>
    /// Gathered once per type through the static constructor's DeclaringType.
    /// </summary>
    public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
}
