/*
 * Sends the current value of a single input to the built-in console through Tools.trace each time
 * it changes. The text is the value's ToString followed by a flat dump from GetValueName for byte,
 * short and int arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Intrinsics;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class PrintNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "输出到控制台";
        public override string Name { get => NameDefine; }
        public static string FIcon { get; set; } = "\xE712";
        public static int SortIndex { get; set; } = 2;
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        private ValueNodeInput<object> Input { get; set; }

        System.Action<object, object> action = null;
        public PrintNode()
        {
            Helper = Assist.Append(new Assist.HelperInfo(), "可用于调试输出查看功能块引脚的输出值内容，可将内容打印输出至系统内置的控制台窗口内，注意：引用类型仅可输出其命名空间，例如列表等集合类型输出查看其成员需遍历输出").ToString();

            Input = new ValueNodeInput<object>()
            {
                Name = "In",
                Editor = null
            };
            InputsAdd(Input);

        }

        /// <summary>
        /// This dump has no leading separator and ends with a trailing comma. Bytes are written in
        /// hex, shorts and ints in decimal: byte[]{10, 255} gives "---[0A,FF,]" and int[]{-1, 20}
        /// gives "---[-1,20,]". Any other value, or null, returns an empty string.
        /// </summary>
        public string GetValueName(object value)
        {
            string str = "";
            if (value != null)
            {
                #region 字节数组
                if (value is byte[] b_array)
                {
                    if (b_array != null)
                    {
                        string s = "";
                        for (int i = 0; i < b_array.Length; i++)
                        {
                            s += b_array[i].ToString("X2") + ",";
                        }
                        str += "---[" + s + "]";
                    }
                }
                #endregion
                #region 16位数组
                else if (value is short[] sh_array)
                {
                    if (sh_array != null)
                    {
                        string s = "";
                        for (int i = 0; i < sh_array.Length; i++)
                        {
                            s += sh_array[i].ToString() + ",";
                        }
                        str += "---[" + s + "]";
                    }
                }
                #endregion
                #region 32位数组
                else if (value is int[] in_array)
                {
                    if (in_array != null)
                    {
                        string s = "";
                        for (int i = 0; i < in_array.Length; i++)
                        {
                            s += in_array[i].ToString() + ",";
                        }
                        str += "---[" + s + "]";
                    }
                }
                #endregion
            }
            return str;
        }
        public override void Load()
        {
            action = (obj, val) =>
            {
                // An array prints its type name joined directly to the dump, for example
                // "System.Byte[]---[0A,FF,]". A null input still calls trace, with an empty
                // string.
                var str = this.Input.Value?.ToString() + this.GetValueName(this.Input.Value);
                PublicAPI.Tools.trace(str, 0);
            };
            this.Input.WhenAnyValue(x => x.Value).Subscribe(action, true);
        }
        public override void Dispose()
        {
            base.Dispose();
        }
    }

}
