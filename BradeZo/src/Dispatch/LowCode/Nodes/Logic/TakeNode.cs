/*
 * Implements a skip-and-take node over a list. When TI turns true, it converts each list element
 * into an object[] row and writes rows skip through skip+take-1 to Item as a List<object[]>. If
 * that range does not fit the list, Item becomes null. Value-tuple elements are split into their
 * fields through CoreHelper.GetItems, and any other element becomes a one-field row. TI is then
 * copied to TO; only TI drives the work, and List is read at that moment.
 */
using BradeZo.Dispatch.LowCode.Editor;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class TakeNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new LINQNodeType();
        public override string Name => NameDefine;
        public static string NameDefine { get; set; } = "列表中取值";
        public static string FIcon { get; set; } = "\xE719";
        public static int SortIndex { get; set; } = 9;

        ValueNodeInput<object> List = new ValueNodeInput<object>() { Name = "列表" };

        ValueNodeInput<int?> Skip = new ValueNodeInput<int?>() { Name = "略过数量" ,Editor = new EditorTextBoxVM()};
        ValueNodeInput<int?> Take = new ValueNodeInput<int?>() { Name = "取值数量", Editor = new EditorTextBoxVM() };
        ValueNodeOutput<object> Item = new ValueNodeOutput<object>() { Name = "输出" };

        ValueNodeInput<bool?> TI = new ValueNodeInput<bool?>() { Name = "信号输入" , Editor = new EditorCheckBoxVM(),Helper = Assist.Append(new(),"信号输入").ToString()};
        ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>() { Name = "信号输出", Helper = Assist.Append(new(), "信号输出").ToString() };

        public TakeNode()
        {
            InputsAdd(List);
            InputsAdd(Skip);
            InputsAdd(Take);
            InputsAdd(TI);

            OutputsAdd(Item);
            OutputsAdd(TO);
        }

        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The handler is also subscribed to List, but a List change matches no branch and does
        /// nothing.
        /// </summary>
        public override void Load()
        {
            Action<object, object> ac = (obj,val) =>
            {
                if (obj == TI)
                {
                    if ((bool?)val == true)
                    {
                        // A null, non-IList or empty list leaves Item as it was; TO is still
                        // updated.
                        if(List.Value != null && List.Value is IList list)
                        {
                            if(list.Count > 0)
                            {
                                // Any exception during conversion or slicing is swallowed and
                                // leaves Item unchanged.
                                try
                                {
                                    var firstTp = list[0];
                                    // The first element's type decides the path for the whole
                                    // list. A null first element throws here, and the catch leaves
                                    // Item unchanged.
                                    var _tp = firstTp.GetType();
                                    List<object[]> oder = new List<object[]>();
                                    if (_tp.IsValueTuple())
                                    {
                                        foreach (var item in list)
                                        {
                                            object[]? objArr = null;
                                            // A row is produced only when GetItems has an entry
                                            // for the tuple's generic type definition; otherwise
                                            // that element is left out, which shrinks the count
                                            // used below.
                                            if (_tp.IsGenericType && CoreHelper.GetItems.TryGetValue(_tp.GetGenericTypeDefinition(), out var getItemsMethod))
                                            {
                                                objArr = getItemsMethod(item);
                                                oder.Add(objArr);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (var item in list)
                                        {
                                            oder.Add(new object[] { item});
                                        }
                                    }
                                    // A missing Skip or Take counts as 0, so with no Take value a
                                    // valid skip yields an empty list.
                                    int skip = Skip.Value.HasValue ? Skip.Value.Value : 0;
                                    int take = Take.Value.HasValue ? Take.Value.Value : 0;
                                    // Valid ranges are 0 ≤ skip < count, 0 ≤ take ≤ count and skip
                                    // + take ≤ count. Example with 5 rows: skip 2 and take 3 give
                                    // rows 2 to 4; skip 2 and take 4 need 6 rows and give null;
                                    // skip 5 gives null even with take 0.
                                    if (skip < 0 || skip >= oder.Count)
                                    {
                                        Item.Value = null;
                                    }
                                    else if(take < 0 || take > oder.Count)
                                    {
                                        Item.Value = null;
                                    }
                                    else if(skip + take > oder.Count)
                                    {
                                        Item.Value = null;
                                    }
                                    else
                                    {
                                        List<object[]>? qu = oder.Skip(skip).Take(take).ToList();
                                        Item.Value = qu;
                                    }
                                }
                                catch(Exception)
                                {
                                }
                            }
                        }
                       
                    }
                    TO.Value = (bool?)val;
                }
            };
            Assist.Subscribe(Assist.WhenAnyValue(List, x => x.Value), ac);
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), ac);
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
