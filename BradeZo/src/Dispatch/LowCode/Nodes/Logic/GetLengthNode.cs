/*
 * Reports the element count of a byte array, list or dictionary, or the character count of a
 * string, on the node's single output. The constructor builds and registers one input and one
 * output endpoint. Load then attaches a handler to changes of the input value. That handler
 * recomputes the length from Input.Value itself and ignores the two arguments it is passed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 获取数组\队列长度
    /// </summary>
    public class GetLengthNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }
        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "获取数组/队列/字符串长度";
        public static string FIcon { get; set; } = "\xE6CD";

        /// <summary>
        /// Endpoint metadata is gathered once per type by reflection on the declaring type of this
        /// static initializer, which is GetLengthNode itself.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ValueNodeInput<object> Input { get; set; }
        /// <summary>
        /// Nullable, so the output stays empty until a supported value arrives.
        /// </summary>
        private ValueNodeOutput<int?> Output { get; set; }


        private object prevValue = false;

        private Action<object, object> action = null;

        public GetLengthNode()
        {
            this.Helper = Assist.Append(new Assist.HelperInfo(),
                "可用于获取数组、队列、字典等集合类的成员数量，以及获取字符串的长度")
                .ToString();
            Input = new ValueNodeInput<object>()
            {
                Name = "数组/队列/字典/字符串",
                Editor = new EditorCheckBoxVM(),
                Helper = Assist.Append(new Assist.HelperInfo(),
                "需要获取长度的对象").ToString()
            };
            Output = new ValueNodeOutput<int?>()
            {
                Name = "长度",
                Editor = null,
                Helper = Assist.Append(new Assist.HelperInfo(),
                "输出的长度").ToString()
            };
            this.InputsAdd(Input);
            this.OutputsAdd(Output);
        }

        public override void Load()
        {
            action = new Action<object, object>((obj, val) =>
            {
                // A null input leaves Output at whatever it held before, and so does a value of
                // any other kind; for example, an int input produces no new length.
                if (Input.Value != null)
                {
                    object objValue = Input.Value;
                    // byte[] is tested first although it also implements IList; both paths give
                    // the same count, so a 16-byte buffer yields 16 either way.
                    if (objValue is byte[] arr)
                    {
                        Output.Value = arr.Length;
                    }
                    else if(objValue is System.Collections.IList list)
                    {
                        Output.Value = list.Count;
                    }
                    else if (objValue is System.Collections.IDictionary dic)
                    {
                        Output.Value = dic.Count;
                    }
                    else if(objValue is string str)
                    {
                        Output.Value = str.Length;
                    }
                }
            });
            // Only Input is watched, so the length is refreshed whenever the connected value
            // changes.
            Assist.Subscribe(Assist.WhenAnyValue(Input, x => x.Value), action, true);
        }
        /// <summary>
        /// 销毁数据
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }

}
