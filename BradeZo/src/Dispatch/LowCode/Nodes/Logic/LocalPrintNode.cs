/*
 * Collects values arriving on a multi-connection input and shows each one as text in the node's
 * text-area editor, so the node works as a console on the canvas. Load installs a handler on the
 * input's value. Each time it runs, the handler takes the queued (sender, value) pairs and formats
 * each one by its shape: key-value dictionary, list of rows, or single value. It appends the text
 * to the editor's items and then removes that value from the input. GetValueString formats single
 * cells, and GetValueName adds a hex dump for byte, short and int collections.
 */
using BradeZo.Viewer.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Intrinsics;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class LocalPrintNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "微型控制台";
        public override string Name { get => NameDefine; }
        public static string FIcon { get; set; } = "\xE712";
        public static int SortIndex { get; set; } = 1;
        /// <summary>
        /// This runs in the static initializer, so GetCurrentMethod returns the type's static
        /// constructor and DeclaringType resolves to LocalPrintNode. Endpoint discovery therefore
        /// happens once per type, not once per instance.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the pending (sender, value) pairs. The Load handler drains it by calling
        /// ValueRemove for each value it prints.
        /// </summary>
        private ValueNodeInputList<object> Input { get; set; }

        /// <summary>
        /// Built in Load and kept in a field. Its three arguments are ignored by the body, which
        /// reads Input.Value directly instead.
        /// </summary>
        System.Action<object, object, object> action = null;
        public LocalPrintNode()
        {
            Helper = Assist.Append(new Assist.HelperInfo(), "可用于调试输出查看功能块引脚的输出值内容，注意：引用类型仅可输出其命名空间，例如列表等集合类型输出查看其成员需遍历输出").ToString();

            Input = new ValueNodeInputList<object>()
            {
                Name = "In",
                Editor = new Editor.EditorTextAreaVM(),
                HiddenWhenConnect = false,
                ShowValuePreview = false,
                ForceSyncSubscribe = true,
                FIcon = "\xE71D",
                FIconSize = 13,
                FIconColor = "#80f000".ToBrush(),
                MaxListCount = 1024,
                Helper = Assist.Append(new Assist.HelperInfo(), "需要打印到控制台的数据输入").ToString()
            };
            InputsAdd(Input);

        }

        /// <summary>
        /// Returns a hex dump for byte arrays, byte lists, short arrays and int arrays, prefixed
        /// with a line break, and an empty string for null or anything else. X2 pads each element
        /// to at least two hex digits but keeps wider values whole: byte[]{10, 255} gives a line
        /// break then "---[0A,FF]", int 4096 gives "1000" and short -1 gives "FFFF".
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
            // The line break is added only when something was dumped, so callers can test the
            // result with IsNullOrEmpty to decide whether to add a name line.
            if (str != "")
                return "\r\n" + str;
            return "";
        }
        /// <summary>
        /// Agv and Station values are wrapped in parentheses around their ToString text, and
        /// anything else returns plain ToString. A null item throws here, and the list branch of
        /// Load catches that.
        /// </summary>
        public string GetValueString(object item)
        {
            string str = "";
            if (item is BradeZo.Items.Agv agv)
                str = string.Format("({0})", agv.ToString());
            else if (item is BradeZo.Items.Station Station)
                str = string.Format("({0})", Station.ToString());
            else
                str = item.ToString();
            return str;
        }
        public override void Load()
        {
            // Each run reprocesses everything currently queued on Input, so each value is printed
            // once and then removed.
            action = (sender, obj, val) =>
            {
                if (Input.Value != null)
                {
                    // ToList copies the queue, so the ValueRemove calls inside the loop don't
                    // change the sequence being iterated.
                    var value_lst = Input.Value.ToList();
                    foreach (var item in value_lst)
                    {
                        var value = item.Item2;
                        var sender_item = item.Item1;
                        string senderStr = "";
                        // Labels the output with the owning node's name and ID and the endpoint
                        // name, for example "--- From: [Add:7]@Out" followed by a line break.
                        // Senders that aren't endpoints get no label.
                        if (sender_item is Endpoint point)
                            senderStr = string.Format("--- From: [{0}:{1}]@{2}\r\n", point?.Parent?.Name, point?.Parent?.ID, point.Name);

                        #region 字典
                        // A dictionary prints one "key = value" line per entry, and each entry is
                        // looked up by the key's string form. An empty dictionary prints nothing
                        // and stays queued.
                        if (value is Controls.Editor.EditorEditableListView.KVItems kv)
                        {
                            if (kv.Count > 0)
                            {
                                var keys = new List<string>();
                                foreach (var k in kv.Keys)
                                {
                                    var str = k.ToString();
                                    var v = kv[str];
                                    keys.Add($"{str} = {v}");
                                }

                                string s = string.Join("\r\n", keys);
                                if (senderStr != "")
                                    s = s.Insert(0, senderStr);

                                Input.Editor.Items.Add(s);
                                Input.ValueRemove(value);
                            }
                        }
                        #endregion
                        #region IList
                        else if (value is IList iList)
                        {
                            // Empty lists are skipped and stay queued. The element type for the
                            // whole list is taken from element 0.
                            if (iList.Count > 0)
                            {
                                // Any exception while splitting or formatting, such as a null
                                // first element or a failed cast, skips this value without output
                                // and leaves it queued.
                                try
                                {
                                    Type type = iList[0].GetType();
                                    List<object[]> ls = new List<object[]>();
                                    // A list of ValueTuples is split into one cell per tuple
                                    // field, using the CoreHelper.GetItems converter registered
                                    // for that tuple's generic definition. A tuple with no
                                    // registered converter adds no row.
                                    if (CoreHelper.IsValueTuple(type))
                                    {
                                        foreach (object tpl in iList)
                                        {
                                            object[] objs = null;
                                            if (type.IsGenericType && CoreHelper.GetItems.TryGetValue(type.GetGenericTypeDefinition(), out Func<object, object[]> func))
                                            {
                                                objs = func.Invoke(tpl);
                                                ls.Add(objs);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (var element in iList)
                                        {
                                            // Each array element becomes one row of cells, and
                                            // every other element becomes a single-cell row. The
                                            // cast needs a reference-type element array; an int[]
                                            // element throws and lands in the catch.
                                            if (element.GetType().IsArray)
                                            {
                                                ls.Add((object[])element);
                                            }
                                            else
                                                ls.Add(new object[] { element });
                                        }
                                    }

                                    if (ls != null && ls.Count > 0)
                                    {
                                        List<string> strLst = new List<string>();
                                        List<string> strs = new List<string>();
                                        // Cells join with " , " and rows join with line breaks, so
                                        // [(1, "a"), (2, "b")] renders as "1 , a" on one line and
                                        // "2 , b" on the next.
                                        foreach (var row in ls)
                                        {
                                            strs.Clear();
                                            foreach (var cell in row)
                                            {
                                                strs.Add(GetValueString(cell));
                                            }
                                            string str = string.Join(" , ", strs);
                                            strLst.Add(str);
                                        }
                                        string str1 = string.Join("\r\n", strLst);

                                        // GetValueName adds a name line with a hex dump only for
                                        // byte, short and int collections. Other lists print just
                                        // their rows.
                                        var keyvalueStr = this.GetValueName(value);
                                        string s = "";
                                        if (string.IsNullOrEmpty(keyvalueStr))
                                            s = string.Format("{0}", str1);
                                        else
                                            s = string.Format("名称:{0}\r\n{1}", GetValueName(value), str1);

                                        if (senderStr != "")
                                            s = s.Insert(0, senderStr);
                                        Input.Editor.Items.Add(s);
                                        Input.ValueRemove(value);
                                    }
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                        }
                        #endregion
                        else
                        {
                            // Arrays and List<T> implement IList and take the branch above, so
                            // here GetValueName only adds text for IList<byte> types that aren't
                            // IList. A null value prints as an empty entry.
                            var keyvalueStr = this.GetValueName(value);
                            string s = "";
                            if (string.IsNullOrEmpty(keyvalueStr))
                                s = string.Format("{0}", value?.ToString());
                            else
                                s = string.Format("名称:{0}\r\n{1}", GetValueName(value), this.GetValueString(value));
                            if (senderStr != "")
                                s = s.Insert(0, senderStr);
                            Input.Editor.Items.Add(s);
                            Input.ValueRemove(value);
                        }
                    }
                }
            };
            // The action is assigned above because Subscribe receives the delegate held in the
            // field at this point.
            this.Input.WhenAnyValue(x => x.Value).Subscribe(action, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }

}
