/*
 * Outputs the first entry of an incoming list when the signal input TI is true. As in the other
 * list nodes, each item is flattened into an object array: value tuples go through
 * CoreHelper.GetItems and other items become one-element arrays. Only the first array is used, and
 * it is output as a List<object>. So a tuple gives the list of its elements, and a plain item
 * gives a one-element list that holds it. TO is then given the signal value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using Microsoft.Web.WebView2.Wpf;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 列表中第一个值
    /// </summary>
    public class FirstOrDefaultNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new LINQNodeType();
        public static string NameDefine { get; set; } = "列表中第一项";
        public static string FIcon { get; set; } = "\uE719";
        public static int SortIndex { get; set; } = 0;
        /// <summary>
        /// Inside this static initializer GetCurrentMethod has FirstOrDefaultNode as its
        /// DeclaringType, so the endpoints are read from this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType!);
        public override string Name => NameDefine;
        ValueNodeInput<object?> List = new ValueNodeInput<object?>()
        {
            Name = "列表",
        };
        ValueNodeOutput<object?> Item = new ValueNodeOutput<object?>()
        {
            Name = "输出",
        };
        ValueNodeInput<bool?> TI = new ValueNodeInput<bool?>()
        {
            Name = "信号输入",
            Editor = new EditorCheckBoxVM(),
            Helper = new Assist.HelperInfo()
                .Append("信号输入")
                .ToString()
        };
        ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>()
        {
            Name = "信号输出",
            Helper = new Assist.HelperInfo()
                .Append("信号输出")
                .ToString()
        };
        public FirstOrDefaultNode()
        {
            InputsAdd(List);
            InputsAdd(TI);
            OutputsAdd(Item);
            OutputsAdd(TO);
        }

        public override void Load()
        {
            Action<object, object?> call = (obj, val) =>
            {
                if (obj == TI)       //输入数据
                {
                    // A null or false signal leaves Item as it was; only TO is written.
                    if (TI.Value ?? false)
                    {
                        if (List.Value != null && List.Value is IList ls)
                        {
                            if (ls.Count > 0)
                            {
                                try
                                {
                                    // The first item's type decides the splitting for the whole
                                    // list; a null first item throws here and the catch keeps the
                                    // old Item.
                                    var itmType = ls[0].GetType();
                                    List<object[]> itmsStd = new List<object[]>();
                                    if (itmType.IsValueTuple())
                                    {
                                        foreach (object o in ls)
                                        {
                                            object[]? objArry = null;
                                            // Tuple items whose generic definition is missing from
                                            // CoreHelper.GetItems add no row.
                                            if (itmType.IsGenericType && CoreHelper.GetItems.TryGetValue(itmType.GetGenericTypeDefinition(), out Func<object, object[]>? func))
                                            {                                              
                                                objArry = func.Invoke(o);
                                                itmsStd.Add(objArry);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (object o in ls)
                                            itmsStd.Add(new object[] { o });
                                    }

                                    object? result = null;
                                    // Because ls.Count is above zero, itmsStd is empty only when
                                    // every tuple item was skipped; then FirstOrDefault gives null
                                    // and Item becomes null. Example: [(5,"x"),(6,"y")] gives
                                    // [5,"x"], and [7,8] gives [7].
                                    result = itmsStd.FirstOrDefault()?.ToList();
                                    Item.Value = result;
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    // This is written for every TI value, after Item, so downstream nodes read the
                    // new Item when the signal arrives.
                    TO.Value = val as bool?;
                }
            };
            Assist.Subscribe(List.WhenAnyValue(x => x.Value), call, true);
            Assist.Subscribe(TI.WhenAnyValue(x => x.Value), call, true);
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
