/*
 * Defines a low-code graph node that divides input N1 by input N2 and writes the quotient to the
 * Out endpoint. The constructor registers the endpoints, and Load subscribes to both inputs,
 * calling Set once both hold a value. Set normalizes each operand to int or double and then
 * divides in the widest type present. Any exception during conversion or division sets Out to
 * null. Static properties describe the node's category, display name, icon, sort position and
 * endpoint list.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class DivideNode : LowCodeNode
    {
        /// <summary>
        /// Returns the static NameDefine, so all DivideNode instances share one display name.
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
            Helper = new Assist.HelperInfo().Append("输入第一个值").ToString()
        };
        /// <summary>
        /// 输入端2
        /// </summary>
        private ValueNodeInput<Object> Input2 { get; set; } = new ValueNodeInput<Object>()
        {
            Name = "N2",
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("输入第二个值").ToString()
        };

        /// <summary>
        /// 返回值输出端
        /// </summary>
        private ValueNodeOutput<Object> Output { get; set; } = new ValueNodeOutput<Object>()
        {
            Name = "Out",
            Editor = null,
            Helper = new Assist.HelperInfo().Append("输出两个值相除的结果").ToString()
        };

        private StringBuilder actionString = new();

        /// <summary>
        /// 除法运算节点
        /// </summary>
        public DivideNode()
        {
            // Registers N1 (the dividend) before N2 (the divisor), along with the Out endpoint
            // that Set writes to.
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
                // A null operand clears Out so that no earlier quotient remains; Load never passes
                // nulls, so this guards direct callers.
                if (val1 == null || val2 == null)
                {
                    
                    this.Output.Value = null;
                    return;
                }
                // Integer-looking operands become int, and numeric non-integers become double
                // below. A throwing Convert call reaches the outer catch, which sets Out to null.
                if (CoreHelper.isInteger(val1.ToString()))
                {
                    val1 = Convert.ToInt32(val1);
                }
                if (CoreHelper.isInteger(val2.ToString()))
                {
                    val2 = Convert.ToInt32(val2);
                }
                //处理非整数的数值型数据
                if (CoreHelper.isNumber(val1.ToString()) == true && CoreHelper.isInteger(val1.ToString()) == false)
                {
                    val1 = Convert.ToDouble(val1);
                }
                if (CoreHelper.isNumber(val2.ToString()) == true && CoreHelper.isInteger(val2.ToString()) == false)
                {
                    val2 = Convert.ToDouble(val2);
                }
                // If neither operand is a double, long, int, short or byte, no branch runs, and
                // Out keeps its previous value.
                try
                {
                    // The widest type present decides the arithmetic. An int 7 and a double 2.0
                    // give 3.5, while two ints take the int branch, where 7 / 2 gives 3 because
                    // integer division truncates toward zero.
                    if (val1 is double || val2 is double)
                    {
                        this.Output.Value = (Double)(val1.To<double>() / val2.To<double>());
                        return;
                    }
                    if (val1 is long || val2 is long)
                    {
                        this.Output.Value = (long)(val1.To<long>() / val2.To<long>());
                        return;
                    }
                    if (val1 is int || val2 is int)
                    {
                        // An int divisor of 0 throws DivideByZeroException, which the catch below
                        // turns into a null Out.
                        this.Output.Value = (int)(val1.To<int>() / val2.To<int>());
                        return;

                    }
                    if (val1 is short || val2 is short)
                    {
                        this.Output.Value = (short)(val1.To<short>() / val2.To<short>());
                        return;
                    }
                    if (val1 is byte || val2 is byte)
                    {
                        // byte / byte is computed as int and cast back; the result never exceeds
                        // the dividend, so the cast cannot wrap.
                        this.Output.Value = (byte)((val1.To<byte>()) / val2.To<byte>());
                        return;
                    }
                }
                catch
                {
                    // Any exception from a numeric branch sets Out to null. Unlike the addition
                    // node, there is no text fallback. Double division by zero does not throw; it
                    // yields infinity or NaN instead.
                    this.Output.Value = null;
                    return;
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
            // Compares obj with each input to learn which one changed, pairs the new value with
            // the other input's current Value, and keeps N1 as dividend and N2 as divisor. Set
            // runs only when both are non-null.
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
        public static string NameDefine { get; set; } = "除法";
        /// <summary>
        /// 用于声明节点图标
        /// </summary>
        public static string FIcon { get; set; } = "\xe658";

        /// <summary>
        /// 
        /// 排序用
        /// </summary>
        public static int SortIndex { get; set; } = 3;

        /// <summary>
        /// Inside a static initializer, GetCurrentMethod returns the static constructor, whose
        /// DeclaringType is DivideNode, so the endpoint list is collected for this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);



    }

}
