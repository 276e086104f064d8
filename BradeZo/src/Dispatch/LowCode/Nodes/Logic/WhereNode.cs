/*
 * Implements a filter node. It compiles the text on Expression into a Func<object[], bool> with
 * Roslyn C# scripting and applies it to the rows of List when TI turns true. Each value-tuple
 * element is split into an object[] by CoreHelper.GetItems, and the matching rows are written to
 * Item as a List<object[]>. The compiled predicate is kept in a field between events, so one
 * Expression change serves every later TI pulse. Compile and run failures report their message on
 * ErrorText, and TI is copied to TO.
 */
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class WhereNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new LINQNodeType();
        public override string Name => NameDefine;
        public static string NameDefine { get; set; } = "列表中查找";
        public static string FIcon { get; set; } = "\xE719";
        public static int SortIndex { get; set; } = 3;

        ValueNodeInput<object> List = new ValueNodeInput<object>() { Name = "列表" };
        ValueNodeInput<string> Expression = new ValueNodeInput<string>() { Name = "查询表达式", Editor = new EditorTextBoxVM() };
        ValueNodeOutput<object> Item = new ValueNodeOutput<object>() { Name = "输出" };

        ValueNodeInput<bool?> TI = new ValueNodeInput<bool?>() { Name = "信号输入", Editor = new EditorCheckBoxVM(), Helper = Assist.Append(new(), "信号输入").ToString() };
        ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>() { Name = "信号输出", Helper = Assist.Append(new(), "信号输出").ToString() };

        ValueNodeOutput<string> ErrorText = new ValueNodeOutput<string>() { Name = "错误文本", Helper = Assist.Append(new(), "输出错误文本").ToString() };

        public WhereNode()
        {
            InputsAdd(List);
            InputsAdd(Expression);
            InputsAdd(TI);

            OutputsAdd(Item);
            OutputsAdd(TO);
            OutputsAdd(ErrorText);
        }

        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null until an expression compiles, and reset to null when one fails. While it is null,
        /// TI pulses produce no output and no error text.
        /// </summary>
        private Func<object[], bool>? expression = null;

        public override void Load()
        {
            Action<object, object> action = (obj, val) =>
            {
                if(obj == Expression)
                {
                    var exp = Expression.Value;
                    // Adds a reference to the assembly that defines object[] on top of the default
                    // script options.
                    var opt = ScriptOptions.Default.AddReferences(typeof(object[]).Assembly);
                    try
                    {
                        // The script must evaluate to a Func<object[], bool>. Reading .Result
                        // blocks this handler until compilation and evaluation finish, and any
                        // failure arrives as an exception caught below.
                        expression = CSharpScript.EvaluateAsync<Func<object[], bool>>(exp, opt).Result;
                        ErrorText.Value = "";
                    }
                    catch (Exception ex)
                    {
                        ErrorText.Value = ex.Message;
                        expression = null;
                    }
                }
                else if(obj == TI)
                {
                    if ((bool?)val == true)
                    {
                        // Nothing is written, not even ErrorText, unless List is a non-null IList
                        // and a predicate is compiled.
                        if (List.Value != null && expression != null && List.Value is IList list)
                        {
                            if (list.Count > 0)
                            {
                                try
                                {
                                    List<object[]> oder = new List<object[]>();
                                    foreach (var item in list)
                                    {
                                        // The type is checked per element. Elements that are not
                                        // value tuples, or that have no GetItems entry, are
                                        // dropped before filtering.
                                        var _tp = item.GetType();
                                        if (_tp.IsValueTuple())
                                        {
                                            object[]? objArr = null;
                                            if (_tp.IsGenericType && CoreHelper.GetItems.TryGetValue(_tp.GetGenericTypeDefinition(), out var getItemsMethod))
                                            {
                                                objArr = getItemsMethod(item);
                                                oder.Add(objArr);
                                            }
                                        }
                                    }
                                    // The predicate runs on every row when ToList forces the
                                    // query. An exception from it is reported on ErrorText and
                                    // leaves Item unchanged.
                                    var ob = oder?.Where(expression)?.ToList();
                                    Item.Value = ob;
                                    ErrorText.Value = "";
                                }
                                catch (Exception ex)
                                {
                                    ErrorText.Value = ex.Message;
                                }
                            }
                            else
                            {
                                // An empty list gives an empty result rather than null, and clears
                                // any earlier error.
                                Item.Value = new List<object[]>();
                                ErrorText.Value = "";
                            }
                        }
                    }
                    TO.Value = (bool?)val;
                }
            };
            Assist.Subscribe(Assist.WhenAnyValue(Expression, x => x.Value), action);
            // List is subscribed too, but a List change falls through both branches and does
            // nothing; the list is read only on a TI pulse.
            Assist.Subscribe(Assist.WhenAnyValue(List, x => x.Value), action);
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), action);
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
