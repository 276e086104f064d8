/*
 * Computes a comparison node for a low-code graph: two object inputs, N1 and N2, are compared with
 * the operator chosen in the Mode combo box, and the result is published on the nullable bool
 * output Out. Load subscribes to all three inputs and re-runs one decision on every change. If
 * both values are non-null and count as numbers, directly or through their text, NumberCompare
 * applies the operator as a double comparison. Otherwise only "==" and "!=" give true or false,
 * through IsObjectEquals, which flattens lists and dictionaries to text with GetDictionaryValue.
 * Null inputs and mixed numeric and non-numeric pairs get fixed results, and the static members
 * supply the node's display name, icon, category, sort position and endpoint list.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Reflection;
using System.Linq.Expressions;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 比较器节点
    /// </summary>
    public class CompareNode : LowCodeNode
    {
        /// <summary>
        /// Name reads the static NameDefine on every call, so every instance shows the same display
        /// name, and reassigning NameDefine renames all compare nodes at once.
        /// </summary>
        public override string Name
        {
            get => NameDefine;
        }

        /// <summary>
        /// 输入端1
        /// </summary>
        private ValueNodeInput<Object> Input1 { get; set; } = new ValueNodeInput<Object>()
        {
            Name = "N1",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("需要比较的第一个值，不仅支持数值、还支持对象等").ToString()
        };
        /// <summary>
        /// 输入端2
        /// </summary>
        private ValueNodeInput<Object> Input2 { get; set; } = new ValueNodeInput<Object>()
        {
            Name = "N2",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("需要比较的第二个值，不仅支持数值、还支持对象等").ToString()
        };
        //比较类型
        private ValueNodeInput<int?> Mode { get; set; } = new ValueNodeInput<int?>()
        {
            Name = "模式",
            Editor = new EditorComboBoxVM() { Items = { "==", "!=", ">", "<", ">=", "<=" } },
            Helper = new Assist.HelperInfo().Append("比较模式").ToString()
        };

        /// <summary>
        /// 返回值输出端
        /// </summary>
        private ValueNodeOutput<bool?> Output { get; set; } = new ValueNodeOutput<bool?>()
        {
            Name = "Out",
            Editor = null,
            Helper = new Assist.HelperInfo().Append("比较的结果").ToString()
        };

        /// <summary>
        /// 比较器（布尔、数值比较器）
        /// </summary>
        public CompareNode()
        {
            // Mode is registered third. Its value is an index into the combo items, where 0 is
            // "==", 1 is "!=", 2 is ">", 3 is "<", 4 is ">=" and 5 is "<=".
            this.Helper = new Assist.HelperInfo().Append("提供多类型、多功能的比较器，默认进行Bool型或数值型数据的相等及大小比较，允许不同数据类型的数值比较（输入值可转换为数值类型的皆可比较），引用类型数据仅可进行相等比较").ToString();

            // The constructor registers the same property instances that Load later subscribes to
            // and compares by reference, so replacing Input1, Input2 or Mode after construction
            // would detach them from the node.
            this.InputsAdd(this.Input1);
            this.InputsAdd(this.Input2);
            this.InputsAdd(this.Mode);

            // Out is the only output. Comparison results are published only through Output.Value,
            // and NumberCompare and the Load handlers return nothing to their callers.
            this.OutputsAdd(this.Output);
        }

        /// <summary>
        /// 数值方式比较
        /// </summary>
        public void NumberCompare(Object input1, Object input2, Object modeIndex = null)
        {
            // The try covers the mode lookup, the unboxing cast, the Items indexer and every
            // To<double> call, so an exception from any of them ends in the catch below instead of
            // reaching the subscription that called this method.
            try
            {
                // A modeIndex passed by the caller wins over Mode.Value. With neither set, Out is
                // left unchanged.
                if (Mode.Value != null || modeIndex != null)
                {
                    // modeIndex must hold a boxed int. Any other boxed type makes the cast throw,
                    // and the catch below sets Out to false.
                    var index = modeIndex == null ? Mode.Value.Value : (int)modeIndex;
                    // An index beyond the item list matches nothing and leaves Out unchanged.
                    if (Mode.Editor.Items.Count > index)
                    {
                        // The switch matches the item's text, not its position. Reordering Items
                        // in the combo editor changes which index selects which operator, but each
                        // operator text keeps its meaning.
                        switch (Mode.Editor.Items[index])
                        {
                            // Both operands are converted again in each case on every call.
                            // Nothing is cached, so a later call sees the current inputs.
                            case ">":
                                // The ordering cases compare as double, not as text. So "10" > "9"
                                // is true, though "10" sorts before "9" as a string.
                                if (input1.To<double>() > input2.To<double>())
                                {
                                    // Every matched case writes Out, replacing any earlier result.
                                    // Only the unmatched and no-mode paths keep the previous
                                    // value.
                                    this.Output.Value = true;
                                }
                                else
                                {
                                    this.Output.Value = false;
                                }
                                break;
                            // The operands stay in the same order as in ">", so this tests N1 <
                            // N2. Swapping the arguments in a caller would invert the ordering
                            // cases but not "==" or "!=".
                            case "<":
                                if (input1.To<double>() < input2.To<double>())
                                {
                                    this.Output.Value = true;
                                }
                                else
                                {
                                    this.Output.Value = false;
                                }
                                break;
                            // Equality on double is exact, with no tolerance. Two inputs whose
                            // conversions differ only in the last bit compare unequal here.
                            case "==":
                                // Equality and inequality compare as double too, so 1.0 and 1
                                // are equal, as ">=" and "<=" both find.
                                if (input1.To<double>() == input2.To<double>())
                                {
                                    this.Output.Value = true;
                                }
                                else
                                {
                                    this.Output.Value = false;
                                }
                                break;
                            // ">=" is evaluated directly, not as the negation of "<". With a NaN
                            // operand, ">=" gives false, while !(a < b) would give true.
                            case ">=":
                                if (input1.To<double>() >= input2.To<double>())
                                {
                                    this.Output.Value = true;
                                }
                                else
                                {
                                    this.Output.Value = false;
                                }
                                break;
                            // "<=" likewise uses its own operator, so a NaN operand gives false
                            // here as well.
                            case "<=":
                                if (input1.To<double>() <= input2.To<double>())
                                {
                                    this.Output.Value = true;
                                }
                                else
                                {
                                    this.Output.Value = false;
                                }
                                break;
                            // With a NaN operand, "!=" is true and "==" is false, because double
                            // NaN is unequal to every value, including itself.
                            case "!=":
                                if (input1.To<double>() != input2.To<double>())
                                {
                                    this.Output.Value = true;
                                }
                                else
                                {
                                    this.Output.Value = false;
                                }
                                break;
                            // An item outside the six known operators leaves Out unchanged.
                            default:
                                // This branch also takes any item text added to the editor later,
                                // so a new operator has no effect on Out until it gets its own
                                // case.
                                break;
                        }
                    }
                }
            }
            catch
            {
                // Any conversion or lookup failure gives false for every operator, "!=" included.
                this.Output.Value = false;
            }
        }

        /// <summary>
        /// 特别方式对象判断
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns></returns>
        public bool IsObjectEquals(object obj1, object obj2)
        {
            // Two nulls count as equal. Exactly one null counts as unequal, in the final else.
            if (obj1 == null && obj2 == null)
                return true;

            // With both values non-null, the type checks run in the order bool, list, dictionary,
            // and the first check that matches both values decides. A bool against a list matches
            // none of them and falls through to the text check.
            if (obj1 != null && obj2 != null)
            {
                // case bool
                if (obj1 is bool bool1 && obj2 is bool bool2)
                {
                    // Two bools compare by value. A bool and the string "True" skip this case and
                    // reach the ToString check, where true.ToString() is "True", so they count as
                    // equal.
                    if (bool1 == bool2)
                        return true;
                    else
                        return false;
                }
                //case list
                if (obj1 is IList list && obj2 is IList list1)
                {
                    // The counts must match first. o1 and o2 keep growing across iterations, so
                    // step i compares all flattened elements up to i. [1,2] vs [1,2] compares "1"
                    // with "1", then "12" with "12".
                    if (list.Count != list1.Count)
                        return false;
                    // The concrete list type is ignored, so an int array and a List<int> holding
                    // the same elements compare equal.
                    StringBuilder o1 = new StringBuilder(), o2 = new StringBuilder();
                    // The loop stops at the first index where the accumulated texts differ, so
                    // later elements are never flattened.
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Element types are ignored once flattened: int 1 and string "1" both give
                        // "1".
                        GetDictionaryValue(list[i], o1);
                        // Nested lists are flattened by GetDictionaryValue. So [1,[2]] and [1,2]
                        // both have count 2 and both reach "12" at the last step, and they compare
                        // equal.
                        GetDictionaryValue(list1[i], o2);
                        // Comparing the full accumulated text at each step means the check after
                        // the last index covers the whole flattened content of both lists.
                        if (o1.ToString() != o2.ToString()) return false;
                    }
                    // Two empty lists skip the loop and are equal.
                    return true;
                }

                //case 字典
                if (obj1 is IDictionary dic && obj2 is IDictionary dic2)
                {
                    // Key text is compared in each dictionary's enumeration order, with no
                    // separator between keys. So keys "ab","c" and "a","bc" produce the same text
                    // "abc".
                    if (dic.Count != dic2.Count)
                        return false;

                    // These builders are new and separate from the ones in the list branch. Both
                    // receive keys in each dictionary's own enumeration order, so the same entries
                    // enumerated in different orders give different text and compare unequal.
                    StringBuilder o1 = new StringBuilder(), o2 = new StringBuilder();
                    // Each key is formatted by string interpolation, so the key's type is lost. An
                    // int key 1 and a string key "1" give the same text.
                    foreach (var k in dic.Keys)
                        o1.Append(k == null ? null : $"{k}");
                    foreach (var k in dic2.Keys)
                        o2.Append(k == null ? null : $"{k}");
                    // Keys are compared before any value is flattened, so a key mismatch returns
                    // early without walking nested values.
                    if (o1.ToString() != o2.ToString())
                        return false;

                    // Values are appended after the keys in the same builders. This second check
                    // therefore covers keys and values together.
                    foreach (var v in dic.Values) GetDictionaryValue(v, o1);
                    // Values go through GetDictionaryValue, so nested dictionaries and lists add
                    // their own keys and values into the same text. For {a:1}, o1 holds "a" after
                    // the keys and "a1" after the values.
                    foreach (var v in dic2.Values) GetDictionaryValue(v, o2);
                    if (o1.ToString() != o2.ToString())
                        return false;

                    // Two empty dictionaries build two empty texts and are equal.
                    return true;
                }

                // Equal ToString() text decides first, so int 1 and string "1" are equal. Equals
                // is consulted only when the texts differ.
                if (obj1.ToString() == obj2.ToString())
                    return true;
                else
                    return obj1.Equals(obj2);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 递归把字典值转化为字符串
        /// </summary>
        /// <param name="value"></param>
        /// <param name="sb"></param>
        public void GetDictionaryValue(object value, StringBuilder sb)
        {
            // Flattens a value into sb. A dictionary gives its keys and then its values, a list
            // gives its elements in order, and nested dictionaries and lists recurse. A null key,
            // value or element appends nothing, so null and "" flatten the same.
            var dic = value as IDictionary;
            // The dictionary test comes before the list test, so a value that implements both
            // interfaces is flattened as a dictionary.
            if (dic != null)
            {
                // All keys are appended before any value. {a:1,b:2} therefore flattens to "ab12",
                // not "a1b2".
                foreach (var k in dic.Keys)
                    sb.Append(k == null ? null : $"{k}");
                foreach (var v in dic.Values)
                {
                    // The dictionary and list branches make the same recursive call. The type is
                    // tested again at the top of GetDictionaryValue, so one call would do for
                    // both.
                    if (v is IDictionary)
                        GetDictionaryValue(v, sb);
                    else if (v is IList)
                        GetDictionaryValue(v, sb);
                    else
                        sb.Append(v == null ? null : $"{v}");
                }
                // Returning here keeps a dictionary from also reaching the list test or the final
                // append.
                return;
            }
            // A string is not an IList, so a string value skips this branch and is appended whole
            // by the last line, not character by character.
            var data = value as IList;
            if (data != null)
            {
                // Example: [1, {x:2}, null] flattens to "1x2". The nested dictionary adds its key
                // and then its value, and the null adds nothing.
                foreach (var v in data)
                {
                    if (v is IDictionary)
                        GetDictionaryValue(v, sb);
                    else if (v is IList)
                        GetDictionaryValue(v, sb);
                    else
                        sb.Append(v == null ? null : $"{v}");
                }
                // Returning here keeps a list from being appended a second time as its ToString
                // text.
                return;
            }
            // Scalars land here as their interpolated text. A bool gives "True" or "False", and a
            // double uses the current culture's formatting.
            sb.Append(value == null ? null : $"{value}");
        }

        /// <summary>
        /// 加载完毕执行
        /// </summary>
        public override void Load()
        {
            // Handles changes to N1 or N2. The changed endpoint's value comes in as val, and the
            // other endpoint is read from its property. N1 always stays the left operand.
            Action<object, object> action = (obj, val) =>
            {
                // obj is compared with the Input1 instance by reference, because == on object
                // compares references. A different object with equal content would not match
                // either branch, and the change would be ignored.
                if (obj == Input1)
                {
                    // val is the new N1 value from the change, and Input2.Value is whatever N2
                    // currently holds. A comparison is made only when both are present.
                    if (val != null && Input2.Value != null)
                    {
                        // Values are compared numerically when both pass IsNumber(). They are also
                        // compared numerically when both fail it but their texts pass isNumber().
                        if (val.IsNumber() && Input2.Value.IsNumber())
                        {
                            // No modeIndex is passed, so NumberCompare reads Mode.Value. If no
                            // mode is selected, Out keeps its previous value.
                            NumberCompare(val, Input2.Value);
                        }
                        else if (!val.IsNumber() && !Input2.Value.IsNumber())
                        {
                            // The text test is a second chance for values whose objects fail
                            // IsNumber but whose ToString output passes isNumber.
                            bool isNumberState = false;
                            string input1string = val.ToString();
                            string input2string = Input2.Value.ToString();
                            if (input1string.isNumber() && input2string.isNumber())
                            {
                                isNumberState = true;
                            }
                            if (isNumberState)
                            {
                                // The original objects are passed, not their strings, so
                                // NumberCompare does its own To<double> conversion on val and
                                // Input2.Value.
                                NumberCompare(val, Input2.Value);
                            }
                            else
                            {
                                // Non-numeric values support only "==" and "!=", through
                                // IsObjectEquals. Ordering operators give null, meaning no result.
                                // A null Mode leaves Out unchanged.
                                if (Mode.Value != null)
                                {
                                    // A Mode.Value that is too large fails this test and leaves
                                    // Out unchanged, while a valid index always writes Out.
                                    if (Mode.Editor.Items.Count > Mode.Value.Value)
                                    {
                                        switch (Mode.Editor.Items[Mode.Value.Value])
                                        {
                                            case "==":
                                                //对象引用型比较 
                                                this.Output.Value = IsObjectEquals(val, Input2.Value);
                                                // IsObjectEquals gets N1 first. Its checks are
                                                // symmetric, so swapping the operands would not
                                                // change the result.
                                                break;
                                            case "!=":
                                                this.Output.Value = !IsObjectEquals(val, Input2.Value);
                                                break;
                                            default:
                                                // A non-numeric pair with an ordering operator
                                                // writes null, clearing any earlier true or false.
                                                // NumberCompare, by contrast, leaves Out unchanged
                                                // on an unknown item.
                                                this.Output.Value = null;
                                                break;
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            // Exactly one value passes IsNumber(). The pair is still compared
                            // numerically when both texts pass isNumber(), so 5 and "7" can be
                            // ordered.
                            bool isNumberState = false;
                            // This branch is reached when exactly one value passes IsNumber. The
                            // text test below still lets such a pair be ordered when both texts
                            // look numeric.
                            string input1string = val.ToString();
                            string input2string = Input2.Value.ToString();
                            if (input1string.isNumber() && input2string.isNumber())
                            {
                                isNumberState = true;
                            }
                            if (isNumberState)
                            {
                                NumberCompare(val, Input2.Value);
                            }
                            else
                            {
                                if (Mode.Value != null)
                                {
                                    if (Mode.Editor.Items.Count > Mode.Value.Value)
                                    {
                                        switch (Mode.Editor.Items[Mode.Value.Value])
                                        {
                                            case "==":
                                                //对象引用型比较
                                                this.Output.Value = false;
                                                // The pair mixes a numeric and a non-numeric value,
                                                // so it is treated as unequal without calling
                                                // IsObjectEquals. "==" is false even when the two
                                                // texts match.
                                                break;
                                            case "!=":
                                                // "!=" is therefore always true for a mixed pair
                                                // that fails the text test.
                                                this.Output.Value = true;
                                                break;
                                            default:
                                                this.Output.Value = null;
                                                break;
                                        }
                                    }

                                }
                            }
                        }
                    }
                    else if(val is null && Input2.Value is null)
                    {
                        //空引用
                        if (Mode.Value != null)
                        {
                            // Both inputs null: "==" gives true, "!=" gives false, and the
                            // ordering operators give null.
                            if (Mode.Editor.Items.Count > Mode.Value.Value)
                            {
                                // Two nulls never reach NumberCompare or IsObjectEquals. The
                                // result depends only on the selected operator.
                                switch (Mode.Editor.Items[Mode.Value.Value])
                                {
                                    case "==":
                                        //空引用
                                        this.Output.Value = true;
                                        break;
                                    case "!=":
                                        this.Output.Value = false;
                                        break;
                                    default:
                                        this.Output.Value = null;
                                        break;
                                }
                            }

                        }
                    }
                    else
                    {
                        // Exactly one input null: "==" gives false, "!=" gives true, and the
                        // ordering operators give null.
                        if (Mode.Value != null)
                        {
                            // This is the last branch, reached when exactly one side is null,
                            // because the earlier branches took both-present and both-null.
                            if (Mode.Editor.Items.Count > Mode.Value.Value)
                            {
                                switch (Mode.Editor.Items[Mode.Value.Value])
                                {
                                    case "==":
                                        this.Output.Value = false;
                                        break;
                                    case "!=":
                                        this.Output.Value = true;
                                        break;
                                    default:
                                        this.Output.Value = null;
                                        break;
                                }
                            }

                        }
                    }

                }
                else if (obj == Input2)
                {
                    // Mirrors the N1 branch with the incoming value as the right operand. Any rule
                    // change above must be repeated here and in the Mode handler.
                    if (Input1.Value != null && val != null)
                    {
                        // In this branch the stored Input1.Value stays the left operand and the
                        // new val becomes the right, so ">" still means N1 > N2.
                        if (Input1.Value.IsNumber() && val.IsNumber())
                        {
                            NumberCompare(Input1.Value, val);
                        }
                        else if (!Input1.Value.IsNumber() && !val.IsNumber())
                        {
                            bool isNumberState = false;
                            string input1string = Input1.Value.ToString();
                            string input2string = val.ToString();
                            if (input1string.isNumber() && input2string.isNumber())
                            {
                                isNumberState = true;
                            }
                            if (isNumberState)
                            {
                                // As in the N1 branch, the objects are passed rather than their
                                // texts, and Mode.Value supplies the operator.
                                NumberCompare(Input1.Value, val);
                            }
                            else
                            {
                                if (Mode.Value != null)
                                {
                                    if (Mode.Editor.Items.Count > Mode.Value.Value)
                                    {
                                        switch (Mode.Editor.Items[Mode.Value.Value])
                                        {
                                            case "==":
                                                //对象引用型比较 对比集合比较
                                                this.Output.Value = IsObjectEquals(Input1.Value, val);
                                                break;
                                            case "!=":
                                                this.Output.Value = !IsObjectEquals(Input1.Value, val);
                                                break;
                                            default:
                                                this.Output.Value = null;
                                                break;
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            bool isNumberState = false;
                            string input1string = Input1.Value.ToString();
                            string input2string = val.ToString();
                            if (input1string.isNumber() && input2string.isNumber())
                            {
                                isNumberState = true;
                            }
                            if (isNumberState)
                            {
                                NumberCompare(Input1.Value, val);
                            }
                            else
                            {
                                if (Mode.Value != null)
                                {
                                    if (Mode.Editor.Items.Count > Mode.Value.Value)
                                    {
                                        switch (Mode.Editor.Items[Mode.Value.Value])
                                        {
                                            case "==":
                                                //对象引用型比较
                                                this.Output.Value = false;
                                                // A mixed numeric and non-numeric pair is unequal,
                                                // exactly as in the N1 branch.
                                                break;
                                            case "!=":
                                                this.Output.Value = true;
                                                break;
                                            default:
                                                this.Output.Value = null;
                                                break;
                                        }
                                    }

                                }
                            }
                        }
                    }
                    else if (Input1.Value is null && val is null)
                    {
                        //空引用
                        if (Mode.Value != null)
                        {
                            if (Mode.Editor.Items.Count > Mode.Value.Value)
                            {
                                switch (Mode.Editor.Items[Mode.Value.Value])
                                {
                                    // Two nulls give "==" true, whichever input changed last.
                                    case "==":
                                        //空引用
                                        this.Output.Value = true;
                                        break;
                                    case "!=":
                                        this.Output.Value = false;
                                        break;
                                    default:
                                        this.Output.Value = null;
                                        break;
                                }
                            }

                        }
                    }
                    else 
                    {
                        if (Mode.Value != null)
                        {
                            if (Mode.Editor.Items.Count > Mode.Value.Value)
                            {
                                switch (Mode.Editor.Items[Mode.Value.Value])
                                {
                                    // One null input gives "==" false, even if the other input
                                    // holds an empty string or an empty collection.
                                    case "==":
                                        //空引用
                                        this.Output.Value = false;
                                        break;
                                    case "!=":
                                        this.Output.Value = true;
                                        break;
                                    default:
                                        this.Output.Value = null;
                                        break;
                                }
                            }

                        }


                    }
                }
            };
            // N1 and N2 share one action, and its obj argument routes each change to the matching
            // branch. Changing one input re-evaluates using the other input's stored value.
            this.Input1.WhenAnyValue(x => x.Value).Subscribe(action, true);
            // Because the same action serves N2, the N2 branch in it must stay consistent with the
            // N1 branch.
            this.Input2.WhenAnyValue(x => x.Value).Subscribe(action, true);
            // Reruns the same decision when the operator changes. The new index val is used
            // throughout, as modeIndex for NumberCompare and in the direct item lookups.
            this.Mode.WhenAnyValue(x => x.Value).Subscribe((obj, val) =>
            {
                // The Mode handler reads both stored input values, and it needs no obj check
                // because only Mode uses it.
                if (Input1.Value != null && Input2.Value != null)
                {
                    if (Input1.Value.IsNumber() && Input2.Value.IsNumber())
                    {
                        // The new index val is passed as modeIndex. If val is null, NumberCompare
                        // falls back to Mode.Value, and with no mode either, Out is left
                        // unchanged.
                        NumberCompare(Input1.Value, Input2.Value, val);
                    }
                    else if (!Input1.Value.IsNumber() && !Input2.Value.IsNumber())
                    {
                        bool isNumberState = false;
                        string input1string = Input1.Value.ToString();
                        string input2string = Input2.Value.ToString();
                        if (input1string.isNumber() && input2string.isNumber())
                        {
                            isNumberState = true;
                        }
                        if (isNumberState)
                        {
                            NumberCompare(Input1.Value, Input2.Value, val);
                        }
                        else
                        {
                            // With no operator selected, the non-numeric path makes no change and
                            // Out keeps its last value.
                            if (val != null)
                            {
                                // val arrives as an object holding the int index and is unboxed
                                // for each lookup.
                                if (Mode.Editor.Items.Count > (int)val)
                                {
                                    switch (Mode.Editor.Items[(int)val])
                                    {
                                        case "==":
                                            //对象引用型比较
                                            this.Output.Value = IsObjectEquals(Input1.Value, Input2.Value);
                                            break;
                                        case "!=":
                                            this.Output.Value = !IsObjectEquals(Input1.Value, Input2.Value);
                                            break;
                                        default:
                                            this.Output.Value = null;
                                            break;
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // This mixed branch mirrors the input handlers, but reads the operator
                        // from val instead of Mode.Value.
                        bool isNumberState = false;
                        string input1string = Input1.Value.ToString();
                        string input2string = Input2.Value.ToString();
                        if (input1string.isNumber() && input2string.isNumber())
                        {
                            isNumberState = true;
                        }
                        if (isNumberState)
                        {
                            // Passing val as modeIndex makes NumberCompare use the new index
                            // rather than Mode.Value.
                            NumberCompare(Input1.Value, Input2.Value, val);
                        }
                        else
                        {
                            if (val != null)
                            {
                                if (Mode.Editor.Items.Count > (int)val)
                                {
                                    switch (Mode.Editor.Items[(int)val])
                                    {
                                        case "==":
                                            //对象引用型比较
                                            this.Output.Value = false;
                                            break;
                                        case "!=":
                                            this.Output.Value = true;
                                            break;
                                        default:
                                            this.Output.Value = null;
                                            break;
                                    }
                                }

                            }
                        }
                    }
                }
                else if (Input1.Value is null && Input2.Value is null)
                {
                    //空引用
                    if (val != null)
                    {
                        // For two nulls, the new operator alone decides the result. Ordering
                        // operators give null.
                        if (Mode.Editor.Items.Count > (int)val)
                        {
                            switch (Mode.Editor.Items[(int)val])
                            {
                                case "==":
                                    //空引用
                                    this.Output.Value = true;
                                    break;
                                case "!=":
                                    this.Output.Value = false;
                                    break;
                                default:
                                    this.Output.Value = null;
                                    break;
                            }
                        }

                    }
                }
                else
                {
                    if (val != null)
                    {
                        // With exactly one null input, "==" gives false and "!=" gives true, as in
                        // the input handlers.
                        if (Mode.Editor.Items.Count > (int)val)
                        {
                            switch (Mode.Editor.Items[(int)val])
                            {
                                case "==":
                                    //空引用
                                    this.Output.Value = false;
                                    break;
                                case "!=":
                                    this.Output.Value = true;
                                    break;
                                default:
                                    this.Output.Value = null;
                                    break;
                            }
                        }

                    }
                }
            }, true);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            // Dispose adds no cleanup of its own and defers entirely to the base class.
            base.Dispose();
        }

        //信息标识区域、标识整体信息

        /// <summary>
        /// 类别
        /// </summary>
        public static NodeSort MainType { get; set; } = new MathNodeType();
        /// <summary>
        /// 用于声明节点显示名称
        /// </summary>
        public static string NameDefine { get; set; } = "比较器";
        /// <summary>
        /// 用于声明节点图标
        /// </summary>
        public static string FIcon { get; set; } = "\xe765";

        /// <summary>
        /// 
        /// 排序用
        /// </summary>
        public static int SortIndex { get; set; } = 4;
        /// <summary>
        /// Resolves to CompareNode through the static constructor, as in the other nodes.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        
    }
}
