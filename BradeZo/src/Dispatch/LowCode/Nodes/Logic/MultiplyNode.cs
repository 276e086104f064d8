/*
 * Multiplies the two inputs N1 and N2 once both have values and writes the product to Out. Load
 * subscribes to both inputs; each change calls Set with the new value and the other input's
 * current value. Set first turns numeric text into int or double and then picks the arithmetic
 * type from the operand types.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
	public class MultiplyNode : LowCodeNode
	{
        /// <summary>
        /// 节点名称
        /// </summary>
        public override string Name { get => NameDefine; }

        private ValueNodeInput<object> Input1 { get; set; } = new ValueNodeInput<object>()
        {
            Name = "N1",
            Editor = new EditorTextBoxVM(),
            Helper = Assist.Append(new Assist.HelperInfo(), "输入第一个值").ToString()
        };   
        private ValueNodeInput<object> Input2 { get; set; } = new ValueNodeInput<object>()
        {
            Name = "N2",
            Editor = new EditorTextBoxVM(),
            Helper = Assist.Append(new Assist.HelperInfo(), "输入第二个值").ToString()
        };
        private ValueNodeOutput<object> Output { get; set; } = new ValueNodeOutput<object>()
        {
            Name = "Out",
            Editor = null,
            Helper = Assist.Append(new Assist.HelperInfo(), "输出两个值相乘的结果").ToString()
        };

        private StringBuilder actionString = new StringBuilder();

        /// <summary>
        ///  实例化时被调用，添加输入、输出端点
        /// </summary>
        public MultiplyNode()
        {
            InputsAdd(Input1);
            InputsAdd(Input2);
            OutputsAdd(Output);
        }
        /// <summary>
        /// Integer text becomes int and other numeric text becomes double. The result type is the
        /// first present in the order double, long, int, short, byte. For example, "3" and "2.5"
        /// become 3 and 2.5 and give 7.5 as double, while "4" and "5" give the int 20. If neither
        /// operand matches any of these types, Output is left unchanged.
        /// </summary>
        public void Set(object val1, object val2)
        {
            try
            {
                if (val1 == null || val2 == null)
                {
                    Output.Value = null;
                    return;
                }

                // A value that passes the integer test but exceeds the int range makes
                // Convert.ToInt32 throw; the outer catch then sets Output to null.
                if (CoreHelper.isInteger(val1.ToString())) val1 = Convert.ToInt32(val1);
                if (CoreHelper.isInteger(val2.ToString())) val2 = Convert.ToInt32(val2);
                if (CoreHelper.isNumber(val1.ToString()) && !CoreHelper.isInteger(val1.ToString())) val1 = Convert.ToDouble(val1);
                if (CoreHelper.isNumber(val2.ToString()) && !CoreHelper.isInteger(val2.ToString())) val2 = Convert.ToDouble(val2);
				try
                {
                    // short and byte products are computed as int and cast back to their type. Any
                    // conversion failure inside Assist.To sets Output to null.
                    if (val1 is double || val2 is double) Output.Value = Assist.To<double>(val1) * Assist.To<double>(val2);
                    else if (val1 is long || val2 is long) Output.Value = Assist.To<long>(val1) * Assist.To<long>(val2);
					else if (val1 is int || val2 is int) Output.Value = Assist.To<int>(val1) * Assist.To<int>(val2);
					else if (val1 is short || val2 is short) Output.Value = (short)(Assist.To<short>(val1) * Assist.To<short>(val2));
					else if (val1 is byte || val2 is byte) Output.Value = (byte)(Assist.To<byte>(val1) * Assist.To<byte>(val2));
                }
                catch 
                {
                    Output.Value = null;
                }
			}
            catch
            {
                Output.Value = null;
            }
		}
        /// <summary>
        /// 加载，可能在打开流程或者启动流程时被执行
        /// </summary>
        public override void Load()
        {
            // Set is called only when both values are present, so clearing one input leaves the
            // last Output in place.
            Action<object, object> action = new Action<object, object>((obj, val) =>
            {
                if (obj == Input1)
                {
                    if (val != null && Input2.Value!=null)
                    {
                        Set(val, Input2.Value);
                    }
                }
                else if (obj == Input2)
                {
                    if (Input1.Value!=null && val != null)
                    {
                        Set(Input1.Value,val);
                    }
                }
            });
            // Subscriptions are made in Load, not in the constructor, so values propagate only
            // once the node is loaded.
            Assist.Subscribe(Assist.WhenAnyValue(Input1, x => x.Value), action, true);
            Assist.Subscribe(Assist.WhenAnyValue(Input2, x => x.Value), action, true);
        }

        
        /// <summary>
        /// 释放，一般当退出流程或主动执行
        /// 建议取消、释放订阅和事件，否则所有连接都会被保留
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// 分类
        /// </summary>
        public static NodeSort MainType { get; set; } = new MathNodeType();
        /// <summary>
        /// 节点描述
        /// </summary>
        public static string NameDefine { get; set; } = "乘法";
        /// <summary>
        /// 节点图标
        /// </summary>
        public static string FIcon { get; set; } = "\ue7a9";
        /// <summary>
        /// 排序权重
        /// </summary>
        public static int SortIndex { get; set; } = 2;
        /// <summary>
        /// 端点信息
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
