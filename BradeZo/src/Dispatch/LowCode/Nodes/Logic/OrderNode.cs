/*
 * Sorts the rows of the incoming list and writes the sorted rows to Item each time TI carries
 * true. Each element becomes an object[] row: tuple fields come from CoreHelper.GetItems, and any
 * other element stands alone. ItemIndex chooses the sort field, and PropertyName can swap that
 * field for one of its properties read by reflection. OrderType picks ascending (0) or descending
 * (1) order. Failures are swallowed and keep the previous Item, and the signal is forwarded to TO
 * afterwards. The constructor fills the OrderType choices and sets the default, and Load attaches
 * the behaviour.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using HelperInfo = BradeZo.Dispatch.LowCode.Assist.HelperInfo;
using CoreHelper = BradeZo.Viewer.View.CoreHelper;
namespace BradeZo.Dispatch.LowCode.Nodes.Logic;
/// <summary>
/// 按某个属性排序
/// </summary>
public class OrderNode : LowCodeNode
{
    /// <summary>
    /// Mirrors the static NameDefine, so all instances share one display name.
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
    /// 可选
    /// </summary>
    private ValueNodeInput<int?> OrderType = new()
    {
        Name = "排序方式",
        Editor = new Editor.EditorComboBoxVM()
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

    public OrderNode()
    {
        // Combo positions map to OrderType values, 0 for the first entry and 1 for the second;
        // setting Value to 0 makes a new node sort ascending until changed.
        OrderType.Editor.Items.Add("正序");
        OrderType.Editor.Items.Add("反序");
        OrderType.Value = 0;
        InputsAdd(List);
        InputsAdd(OrderType);
        InputsAdd(ItemIndex);
        InputsAdd(PropertyName);
        InputsAdd(TI);
        OutputsAdd(Item);
        OutputsAdd(TO);
    }
    public override void Load()
    {
        // Works only when its first argument is TI; List, OrderType, ItemIndex and PropertyName
        // are all read at that instant.
        Action<object, object> update = (obj, val) =>
        {
            if (obj == TI)
            {
                // A null signal acts like false, skipping the sort but still reaching TO.
                if (((bool?)val).GetValueOrDefault())
                {
                    if (List.Value != null && List.Value is IList values)
                    {
                        if (values.Count > 0)
                        {
                            try
                            {
                                // The first element decides whether every element is split as a
                                // tuple; if it is null, GetType throws and Item is left unchanged.
                                var tmp = values[0].GetType();
                                List<object[]> keyValuePairs = new();
                                if (CoreHelper.IsValueTuple(tmp))
                                {
                                    foreach (var item in values)
                                    {
                                        object[] items = null;
                                        // Elements lacking a GetItems entry for their generic
                                        // definition are skipped, so the sorted output can be
                                        // shorter than the input list.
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
                                // A null index means field 0 and negatives are clamped to 0; an
                                // index beyond a row's length throws while sorting and is caught.
                                var idx = ItemIndex == null || ItemIndex.Value is null ? 0 : ItemIndex.Value.Value;
                                idx = idx < 0 ? 0 : idx;
                                var propertyName = PropertyName.Value;
                                object result = null;
                                // Any other value, including null, leaves result null, so Item is
                                // set to null.
                                if (OrderType.Value == 0)
                                {
                                    // Item receives a List<object[]> of whole rows, not just keys:
                                    // plain [3, 1, 2] gives [[1], [2], [3]]. OrderBy is stable, so
                                    // rows with equal keys keep their input order.
                                    if (string.IsNullOrEmpty(propertyName))
                                        result = keyValuePairs.OrderBy(x => x[idx]).ToList();
                                    else
                                    {
                                        // Keys come from the named property on each field's
                                        // runtime type, public or not; a missing property throws
                                        // and the catch keeps the old Item.
                                        result = keyValuePairs.OrderBy(x => x[idx].GetType().GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(x[idx])).ToList();
                                    }
                                }
                                else if (OrderType.Value == 1)
                                {
                                    // Same as above in reverse: plain [3, 1, 2] gives [[3], [2],
                                    // [1]].
                                    if (string.IsNullOrEmpty(propertyName))
                                        result = keyValuePairs.OrderByDescending(x => x[idx]).ToList();
                                    else
                                    {
                                        // ToList forces the sort and every reflection call to run
                                        // now, inside the try, so their exceptions are caught here
                                        // rather than surfacing later in a consumer of Item.
                                        result = keyValuePairs.OrderByDescending(x => x[idx].GetType().GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(x[idx])).ToList();
                                    }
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
                // Forwarded after Item is set, for true, false and null alike.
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

    public static string NameDefine { get; set; } = "列表排序";

    public static string FIcon { get; set; } = "\uE719";

    public static int SortIndex { get; set; } = 8;

    /// <summary>
    /// Gathered once per type through the static constructor's DeclaringType.
    /// </summary>
    public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
}
