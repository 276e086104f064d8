/*
 * Takes the final element of the list on the List input and writes its fields to Item as a
 * List<object>, each time the TI signal input carries true. Load attaches one update delegate to
 * both List and TI. When it runs, the delegate reads List.Value afresh and turns every element
 * into an object[] row: tuple fields come from CoreHelper.GetItems, and any other element stands
 * alone. It then takes the last row and forwards the signal to TO. Nothing reacts until Load has
 * run on a node whose constructor has registered the endpoints.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using HelperInfo = BradeZo.Dispatch.LowCode.Assist.HelperInfo;
using CoreHelper = BradeZo.Viewer.View.CoreHelper;
namespace BradeZo.Dispatch.LowCode.Nodes.Logic;
/// <summary>
/// 列表中最后一项
/// </summary>
public class LastOrDefaultNode : LowCodeNode
{
    /// <summary>
    /// Reads the static NameDefine on every call, so reassigning NameDefine renames every instance
    /// at once.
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
    public LastOrDefaultNode()
    {
        InputsAdd(List);
        InputsAdd(TI);
        OutputsAdd(Item);
        OutputsAdd(TO);
    }
    public override void Load()
    {
        // Only a call whose first argument is the TI endpoint does any work; the list is read from
        // List.Value at that moment, not taken from val.
        Action<object, object> update = (obj, val) =>
        {
            if (obj == TI)
            {
                // A null signal counts as false: no output is computed, but the null is still
                // forwarded to TO below.
                if (((bool?)val).GetValueOrDefault())
                {
                    if (List.Value != null && List.Value is IList values)
                    {
                        if (values.Count > 0)
                        {
                            try
                            {
                                // The first element alone decides whether every row is split as a
                                // tuple; if that element is null, GetType throws and the catch
                                // leaves Item unchanged.
                                var tmp = values[0].GetType();
                                List<object[]> keyValuePairs = new();
                                if (CoreHelper.IsValueTuple(tmp))
                                {
                                    foreach (var item in values)
                                    {
                                        object[] items = null;
                                        // An element whose generic definition has no entry in
                                        // GetItems adds no row, so there can be fewer rows than
                                        // elements.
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
                                        // A non-tuple element becomes a one-field row, e.g. [3, 7,
                                        // 9] gives rows [3], [7], [9].
                                        keyValuePairs.Add(new object[] { i });
                                    }
                                }
                                object result = null;
                                // The last row is copied into a List<object>, so [3, 7, 9] yields
                                // Item = [9]. With no rows, LastOrDefault returns null, ToList
                                // throws, and the catch keeps the previous Item.
                                result = keyValuePairs.LastOrDefault().ToList();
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
                // The signal is forwarded after Item is written, whether it is true, false or null
                // and even when the list was missing or empty.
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

    public static string NameDefine { get; set; } = "列表中最后一项";

    public static string FIcon { get; set; } = "\uE719";

    public static int SortIndex { get; set; } = 1;

    /// <summary>
    /// In this static initializer, GetCurrentMethod yields the type's static constructor, whose
    /// DeclaringType is this class, so the endpoint lookup needs no hard-coded type.
    /// </summary>
    public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
}
