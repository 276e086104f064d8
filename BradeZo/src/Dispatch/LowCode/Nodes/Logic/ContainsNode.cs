/*
 * Reports whether a target value appears in an incoming list, and acts only when the signal input
 * TI is true. Each list item is flattened into an object array: value tuples are split into their
 * elements through CoreHelper.GetItems, and other items become one-element arrays. The target is
 * then compared column by column against all rows with List.Contains, and the first match sets the
 * Item output true. After that work, TO is given the signal value, so downstream nodes see the
 * result before the signal.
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
    /// 输入两个对象是否包含，处理数组，List等类型数据的Contains方法
    /// </summary>
    public class ContainsNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new LINQNodeType();
        public static string NameDefine { get; set; } = "列表中包含";
        public static string FIcon { get; set; } = "\uE719";
        public static int SortIndex { get; set; } = 2;
        /// <summary>
        /// Inside this static initializer MethodBase.GetCurrentMethod has ContainsNode as its
        /// DeclaringType, so the endpoint list is built for this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType!);
        public override string Name => NameDefine;
        ValueNodeInput<object?> List = new ValueNodeInput<object?>()
        {
            Name = "列表",
        };
        /// <summary>
        /// Compared with Equals against each element, so text typed in the editor as "2" does not
        /// match an int 2 in the list.
        /// </summary>
        ValueNodeInput<object?> TargetObject = new ValueNodeInput<object?>()
        {
            Name = "目标对象",
            Editor = new EditorTextBoxVM(),
        };
        ValueNodeOutput<bool?> Item = new ValueNodeOutput<bool?>()
        {
            Name = "已包含",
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
        public ContainsNode()
        {
            InputsAdd(List);
            InputsAdd(TargetObject);
            InputsAdd(TI);
            OutputsAdd(Item);
            OutputsAdd(TO);
        }
        public override void Load()
        {
            // A single handler serves both subscriptions; it does any work only when obj is TI,
            // and for any other obj it does nothing.
            Action<object, object?> call = (obj, val) =>
            {
                if (obj == TI)       //输入数据
                {
                    // A null or false signal skips the search and leaves Item unchanged, but TO
                    // below is still written.
                    if (TI.Value ?? false)
                    {
                        if (List.Value != null && List.Value is IList ls)
                        {
                            if (ls.Count > 0)
                            {
                                try
                                {
                                    // The first item's type decides how every item is split; if
                                    // the first item is null, GetType throws and the catch leaves
                                    // Item unchanged.
                                    var itmType = ls[0].GetType();
                                    List<object[]> itmsStd = new List<object[]>();
                                    int length = 0;
                                    if (itmType.IsValueTuple())
                                    {
                                        foreach (object o in ls)
                                        {
                                            object[]? objArry = null;
                                            // Items whose generic type definition has no entry in
                                            // CoreHelper.GetItems are skipped, and length ends up
                                            // as the element count of the last item that was
                                            // split.
                                            if (itmType.IsGenericType && CoreHelper.GetItems.TryGetValue(itmType.GetGenericTypeDefinition(), out Func<object, object[]>? func))
                                            {
                                                objArry = func.Invoke(o);
                                                length = objArry.Length;
                                                itmsStd.Add(objArry);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (object o in ls)
                                            itmsStd.Add(new object[] { o });
                                        length = 1;
                                    }
                                    Boolean bRes = false;
                                    // Example: with rows [1,"a"] and [2,"b"] and target "b",
                                    // column 0 is [1,2] and does not match, column 1 is ["a","b"]
                                    // and matches, so bRes is true and the loop stops.
                                    for (int i = 0; i < length; i++)
                                    {
                                        var tmp = itmsStd.Select(x => x[i]).ToList();
                                        if (tmp.Contains(TargetObject.Value))
                                        {
                                            bRes = true;
                                            break;//退出循环
                                        }
                                    }
                                    Item.Value = new bool?(bRes);
                                }
                                catch(Exception ex) { }
                            }
                        }
                    }
                    // This runs whenever obj is TI, whether the value is true or false, and it
                    // runs after any result update, so TO mirrors the signal input.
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
