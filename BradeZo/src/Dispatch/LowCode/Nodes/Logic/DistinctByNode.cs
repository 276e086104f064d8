/*
 * Removes duplicates from an incoming list by a chosen key, and acts only when the signal input TI
 * is true. Items are flattened into object arrays: value tuples are split by CoreHelper.GetItems
 * and other items are wrapped as one-element arrays. ItemIndex picks which element of each array
 * is examined. When PropertyName is given, that property of the element is read and used as the
 * key. The output is the list of surviving arrays, not the original items, and TO is set to the
 * signal value afterward.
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

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 处理 LINQ 的DistinctBy功能，根据对象中的属性值去重
    /// </summary>
    public class DistinctByNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new LINQNodeType();
        public static string NameDefine { get; set; } = "列表中去重";
        public static string FIcon { get; set; } = "\uE719";
        public static int SortIndex { get; set; } = 7;
        /// <summary>
        /// Inside this static initializer GetCurrentMethod has DistinctByNode as its DeclaringType,
        /// so the endpoints are collected for this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType!);
        public override string Name => NameDefine;
        ValueNodeInput<object?> List = new ValueNodeInput<object?>()
        {
            Name = "列表",
        };
        /// <summary>
        /// The position inside each flattened item; dos turns null into 0 and clamps negatives to
        /// 0.
        /// </summary>
        ValueNodeInput<int?> ItemIndex = new ValueNodeInput<int?>()
        {
            Name = "第几项",
            Editor = new EditorTextBoxVM(),
        };
        ValueNodeInput<string?> PropertyName = new ValueNodeInput<string?>()
        {
            Name = "属性名称",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo()
            .Append("输入属性名称")
            .ToString()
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
        public DistinctByNode()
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
            // Both subscriptions share dos, which ignores any obj other than TI.
            Action<object, object?> call = dos;
            Assist.Subscribe(List.WhenAnyValue(x => x.Value), call, true);
            Assist.Subscribe(TI.WhenAnyValue(x => x.Value), call, true);
        }
        private void dos(object obj, object? val)
        {
            if (obj == TI)       //输入数据
            {
                if (TI.Value ?? false)
                {
                    if (List.Value != null && List.Value is IList ls)
                    {
                        if (ls.Count > 0)
                        {
                            try
                            {
                                // The first item's type decides how all items are split; a null
                                // first item makes GetType throw, and the catch leaves Item
                                // unchanged.
                                var itmType = ls[0].GetType();
                                List<object[]> itmsStd = new List<object[]>();

                                if (itmType.IsValueTuple())
                                {
                                    foreach (object o in ls)
                                    {
                                        object[]? objArry = null;
                                        // A tuple type with no entry in CoreHelper.GetItems adds
                                        // no rows, so such items drop out of the result.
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
                                // For example, -3 becomes 0. An index past the end of a row's
                                // array throws IndexOutOfRangeException, which the catch swallows,
                                // leaving Item unchanged.
                                var idx = ItemIndex?.Value ?? 0;
                                idx = idx < 0 ? 0 : idx;
                                string? propertyName = PropertyName.Value;
                                object? result = null;

                                if (string.IsNullOrEmpty(propertyName))
                                {
                                    // DistinctBy keeps the first row for each key, in list order.
                                    // Example with idx 0: rows [1,"a"], [1,"b"] and [2,"c"] give
                                    // [1,"a"] and [2,"c"].
                                    result = itmsStd.DistinctBy(x => x[idx]).ToList();
                                }
                                else
                                {
                                    // The property is looked up on each element's own runtime
                                    // type, whether public or not and whether static or instance;
                                    // if it does not exist, GetValue is called on null, the
                                    // exception is caught, and Item is left unchanged.
                                    result = itmsStd.DistinctBy(x => x[idx].GetType()
                                                                .GetProperty(
                                                                 propertyName,
                                                                 BindingFlags.Static
                                                                | BindingFlags.Instance
                                                                | BindingFlags.NonPublic
                                                                | BindingFlags.Public
                                                                )!.GetValue(x[idx])).ToList();
                                }

                                // Item receives a List<object[]>, so a plain list of numbers comes
                                // out as a list of one-element arrays.
                                Item.Value = result;
                            }
                            catch (Exception ex) { }
                        }
                    }
                }
                // This runs for every TI value after any result update, so TO repeats the signal
                // after Item is set.
                TO.Value = val as bool?;
            }
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
