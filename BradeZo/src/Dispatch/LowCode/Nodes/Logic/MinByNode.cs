/*
 * Finds the row of the incoming list with the smallest key and writes the whole row to Item as a
 * List<object> each time TI carries true. Elements are first turned into object[] rows: tuple
 * fields come from CoreHelper.GetItems, and any other element is a single field. ItemIndex selects
 * the key field, and a non-empty PropertyName replaces the field with one of its properties, read
 * by reflection. Every failure is caught and leaves Item untouched, and the signal is forwarded to
 * TO afterwards. Load must have run for any of this to react.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using HelperInfo = BradeZo.Dispatch.LowCode.Assist.HelperInfo;
using CoreHelper = BradeZo.Viewer.View.CoreHelper;
namespace BradeZo.Dispatch.LowCode.Nodes.Logic;
/// <summary>
/// 按某个属性最小值项
/// </summary>
public class MinByNode : LowCodeNode
{
    /// <summary>
    /// Reflects the static NameDefine, shared by every instance.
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
    public MinByNode()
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
        // Does nothing unless its first argument is TI; the other inputs are read only at that
        // point.
        Action<object, object> update = (obj, val) =>
        {
            if (obj == TI)
            {
                // Null is treated as false here: no result, but TO still gets the null.
                if (((bool?)val).GetValueOrDefault())
                {
                    if (List.Value != null && List.Value is IList values)
                    {
                        if (values.Count > 0)
                        {
                            try
                            {
                                // Tuple splitting is decided from the first element only; a null
                                // first element throws and is caught, keeping the old Item.
                                var tmp = values[0].GetType();
                                List<object[]> keyValuePairs = new();
                                if (CoreHelper.IsValueTuple(tmp))
                                {
                                    foreach (var item in values)
                                    {
                                        object[] items = null;
                                        // Elements without a GetItems entry for their generic
                                        // definition add no row; with no rows at all, MinBy yields
                                        // null and ToList throws into the catch.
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
                                // A null index becomes 0 and a negative one is raised to 0; one
                                // beyond the row length throws during MinBy and is caught.
                                // Non-tuple rows hold a single field, so only 0 is useful for
                                // them.
                                var idx = ItemIndex == null || ItemIndex.Value is null ? 0 : ItemIndex.Value.Value;
                                idx = idx < 0 ? 0 : idx;
                                var propertyName = PropertyName.Value;
                                object result = null;
                                if (string.IsNullOrEmpty(propertyName))
                                {
                                    // Uses the default object comparer, so the fields must be
                                    // comparable with each other; rows [5], [9], [2] give Item =
                                    // [2]. MinBy keeps the first of several equal minima.
                                    result = keyValuePairs.MinBy(x => x[idx]).ToList();
                                }
                                else
                                {
                                    // Reads the named property from each field's runtime type,
                                    // whatever its visibility and whether static or not. If the
                                    // property does not exist, GetProperty returns null and the
                                    // resulting exception leaves Item as before.
                                    result = keyValuePairs.MinBy(x => x[idx].GetType().GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(x[idx])).ToList();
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
                // Sent after Item, for every signal value, success or not.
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

    public static string NameDefine { get; set; } = "列表中最小";

    public static string FIcon { get; set; } = "\uE719";

    public static int SortIndex { get; set; } = 5;

    /// <summary>
    /// Collected once through the static constructor's DeclaringType, which is this class.
    /// </summary>
    public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
}
