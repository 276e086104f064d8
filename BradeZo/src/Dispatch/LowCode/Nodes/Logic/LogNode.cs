/*
 * Writes the text of an input value to the application log, at a level picked in a combo box. Load
 * subscribes to the content input. On each change the handler builds the text from the value's
 * ToString plus the hex dump from GetValueName. It then passes that text to Tools.Log with Info,
 * Warnning or Error, chosen by the Type index.
 */
using BradeZo.PublicAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.Intrinsics;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class LogNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "日志记录";
        public override string Name { get => NameDefine; }
        public static string FIcon { get; set; } = "\xE75D";
        public static int SortIndex { get; set; } = 11;
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        private ValueNodeInput<object> Input { get; set; }
        /// <summary>
        /// Index into the combo items added in the constructor: 0 is Info, 1 is Warnning and 2 is
        /// Error.
        /// </summary>
        private ValueNodeInput<int?> Type { get; set; }
        System.Action<object, object> action = null;
        public LogNode()
        {
            Helper = Assist.Append(new Assist.HelperInfo(), "提供自定义信息的日志记录工具").ToString();

            Input = new ValueNodeInput<object>()
            {
                Name = "日志内容",
                Editor = null,
                Helper = Assist.Append(new Assist.HelperInfo(), "输入待写入的日志内容信息").ToString()
            };

            Type = new ValueNodeInput<int?>()
            {
                Name = "日志类型",
                Editor = new Editor.EditorComboBoxVM(),
                Helper = Assist.Append(new Assist.HelperInfo(), "选择日志信息的记录类别，支持信息、告警及错误类别信息分类记录").ToString()

            };
            Type.Editor.Items.Add("信息");
            Type.Editor.Items.Add("告警");
            Type.Editor.Items.Add("错误");
            // Defaults to the first combo item, so entries log at Info level until the user picks
            // another.
            Type.Value = 0;


            InputsAdd(Input);
            InputsAdd(Type);
        }

        /// <summary>
        /// Produces the same hex dump as the console node, but with a two-space prefix so it stays
        /// on the log line: byte[]{1, 171} yields "  ---[01,AB]". Non-array values and null yield
        /// an empty string.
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
                        List<string> lst = new List<string>();
                        for (int i = 0; i < b_array.Length; i++)
                        {
                            lst.Add(b_array[i].ToString("X2"));
                        }
                        str += "---[" + string.Join(",", lst) + "]";
                    }
                }
                else if (value is List<byte> b_lst)
                {
                    if (b_lst != null)
                    {
                        List<string> lst = new List<string>();
                        for (int i = 0; i < b_lst.Count; i++)
                        {
                            lst.Add(b_lst[i].ToString("X2"));
                        }
                        str += "---[" + string.Join(",", lst) + "]";
                    }
                }
                else if (value is IList<byte> iList)
                {
                    if (iList != null)
                    {
                        List<string> lst = new List<string>();
                        for (int i = 0; i < iList.Count; i++)
                        {
                            lst.Add(iList[i].ToString("X2"));
                        }
                        str += "---[" + string.Join(",", lst) + "]";
                    }
                }
                #endregion
                #region 16位数组
                else if (value is short[] sh_array)
                {
                    if (sh_array != null)
                    {
                        List<string> lst = new List<string>();
                        for (int i = 0; i < sh_array.Length; i++)
                        {
                            lst.Add(sh_array[i].ToString("X2"));
                        }
                        str += "---[" + string.Join(",", lst) + "]";
                    }
                }
                #endregion
                #region 32位数组
                else if (value is int[] in_array)
                {
                    if (in_array != null)
                    {
                        List<string> lst = new List<string>();
                        for (int i = 0; i < in_array.Length; i++)
                        {
                            lst.Add(in_array[i].ToString("X2"));
                        }
                        str += "---[" + string.Join(",", lst) + "]";
                    }
                }
                #endregion
            }
            if (str != "")
                return "  " + str;
            return "";
        }
        public override void Load()
        {
            action = (obj, val) =>
            {
                // An array logs its type name followed by the dump, for example "System.Byte[]
                // ---[01,AB]". A null value gives an empty string, and nothing is logged.
                var str = this.Input.Value?.ToString() + this.GetValueName(this.Input.Value);
                if (str != "")
                {
                    // Only 0, 1 and 2 log. A null index or any other index drops the entry without
                    // logging.
                    switch (this.Type.Value)
                    {
                        case 0:
                            Tools.Log(str, Tools.LogType.Info);
                            break;
                        case 1:
                            Tools.Log(str, Tools.LogType.Warnning);
                            break;
                        case 2:
                            Tools.Log(str, Tools.LogType.Error);
                            break;
                    }
                }
            };
            // Only changes to the content input trigger logging. Changing the level alone logs
            // nothing until the next content value arrives.
            this.Input.WhenAnyValue(x => x.Value).Subscribe(action, true);

        }

        public override void Dispose()
        {
            base.Dispose();
        }

    }

}
