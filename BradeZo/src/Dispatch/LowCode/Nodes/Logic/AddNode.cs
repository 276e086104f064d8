/*
 * Defines a low-code graph node that adds its inputs N1 and N2 and writes the result to the Out
 * endpoint. The constructor registers the endpoints. Load subscribes to both inputs and calls Set
 * once both hold a value. Set normalizes each operand to int or double and then picks the
 * arithmetic type. If the arithmetic throws, Set falls back to joining both values as text, and
 * other failures set Out to null. Static properties carry the node's category, display name, icon,
 * sort position and endpoint list.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using static System.Collections.Specialized.BitVector32;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
     public class AddNode : LowCodeNode
    {
        /// <summary>
        /// Returns the static NameDefine, so every AddNode instance shows the same display name,
        /// and reassigning NameDefine renames all of them.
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
            Helper = new Assist.HelperInfo().Append("输入1").ToString()
        };
        /// <summary>
        /// 输入端2
        /// </summary>
        private ValueNodeInput<Object> Input2 { get; set; } = new ValueNodeInput<Object>()
        {
            Name = "N2",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("输入2").ToString()
        };

        /// <summary>
        /// 返回值输出端
        /// </summary>
        private ValueNodeOutput<Object> Output { get; set; } = new ValueNodeOutput<Object>()
        {
            Name = "Out",
            Editor = null,
            Helper = new Assist.HelperInfo().Append("输出输入1加上输入2的值").ToString()
        };

        /// <summary>
        /// Reused buffer for the text-joining fallback in Set; it is cleared before each use, so
        /// text from an earlier call never leaks into a new result.
        /// </summary>
        private StringBuilder actionString = new();

        /// <summary>
        /// 加法运算节点
        /// </summary>
        public AddNode()
        {
            this.Helper = new Assist.HelperInfo().Append("提供所输入的数值的加法运算工具").ToString();

            // Registers the endpoints that Load subscribes to and that Set writes to, with N1
            // added before N2.
            this.InputsAdd(this.Input1);
            this.InputsAdd(this.Input2);

            this.OutputsAdd(this.Output);
        }

        /// <summary>
        /// 执行动作
        /// </summary>
        /// <param name="val1"></param>
        /// <param name="val2"></param>
        public void Set(Object val1, Object val2)
        {

            try
            {
                // A missing operand clears Out instead of leaving an earlier sum; Load already
                // skips nulls, so this matters for direct calls to Set.
                if (val1 == null || val2 == null)
                {

                    this.Output.Value = null;
                    return;
                }
                // Integer-looking values become int first, and only values that look numeric but
                // not integral become double below. Each operand therefore ends as an int, a
                // double, or its original object. If a Convert call throws, the outer catch sets
                // Out to null.
                if (Viewer.View.CoreHelper.isInteger(val1.ToString()))
                {
                    val1 = Convert.ToInt32(val1);
                }
                if (Viewer.View.CoreHelper.isInteger(val2.ToString()))
                {
                    val2 = Convert.ToInt32(val2);
                }
                //处理非整数的数值型数据
                if (Viewer.View.CoreHelper.isNumber(val1.ToString()) == true && Viewer.View.CoreHelper.isInteger(val1.ToString()) == false)
                {
                    val1 = Convert.ToDouble(val1);
                }
                if (Viewer.View.CoreHelper.isNumber(val2.ToString()) == true && Viewer.View.CoreHelper.isInteger(val2.ToString()) == false)
                {
                    val2 = Convert.ToDouble(val2);
                }
                try
                {
                    // Checks run from the widest type to the narrowest, so the widest type present
                    // decides the arithmetic. An int 3 and a double 2.5 give 5.5, and a long
                    // paired with an int takes the long branch.
                    if (val1 is double || val2 is double)
                    {
                        this.Output.Value = (Double)(val1.To<double>() + val2.To<double>());
                        return;
                    }
                    if (val1 is long || val2 is long)
                    {
                        this.Output.Value = (long)(val1.To<long>() + val2.To<long>());
                        return;
                    }
                    if (val1 is int || val2 is int)
                    {
                        this.Output.Value = (int)(val1.To<int>() + val2.To<int>());
                        return;

                    }
                    if (val1 is short || val2 is short)
                    {
                        this.Output.Value = (short)(val1.To<short>() + val2.To<short>());
                        return;
                    }
                    if (val1 is byte || val2 is byte)
                    {
                        // byte + byte is evaluated as int and then cast to byte, so in the default
                        // unchecked context 200 + 100 becomes 300 and is stored as 44.
                        this.Output.Value = (byte)((val1.To<byte>()) + val2.To<byte>());
                        return;
                    }
                }
                catch
                {
                    // Runs only when a numeric branch throws. The text forms of val1 and val2 are
                    // joined in that order, so "ab" and "cd" give "abcd". If no branch matches and
                    // nothing throws, Out keeps its previous value.
                    try
                    {
                        //拼接
                        actionString.Clear();
                        actionString.Append(val1.ToString().To<string>());
                        actionString.Append(val2.ToString().To<string>());
                        this.Output.Value = actionString.ToString();
                        return;

                    }
                    catch
                    {
                        this.Output.Value = null;
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                this.Output.Value = null;
                return;
            }
        }

        /// <summary>
        /// 加载完毕执行
        /// </summary>
        public override void Load()
        {
            // The handler tells which input changed by comparing obj with Input1 and Input2. It
            // pairs the new value with the other input's current Value and calls Set only when
            // both are non-null.
            Action<object, object> action = (obj, val) =>
            {
                if (obj == Input1)
                {
                    if (val != null && Input2.Value != null)
                    {
                        Set(val, Input2.Value);
                    }
                }
                else if (obj == Input2)
                {
                    if (Input1.Value != null && val != null)
                    {
                        Set(Input1.Value, val);
                    }
                }
            };
            this.Input1.WhenAnyValue(x => x.Value).Subscribe(action, true);
            this.Input2.WhenAnyValue(x => x.Value).Subscribe(action, true);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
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
        public static string NameDefine { get; set; } = "加法";
        /// <summary>
        /// 用于声明节点图标
        /// </summary>
        public static string FIcon { get; set; } = "\xe6d0";
        /// <summary>
        /// 
        /// 排序用
        /// </summary>
        public static int SortIndex { get; set; } = 0;

        /// <summary>
        /// GetCurrentMethod inside a static initializer returns the static constructor, whose
        /// DeclaringType is this class, so the endpoint list is gathered for AddNode without naming
        /// it.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);



    }
}
