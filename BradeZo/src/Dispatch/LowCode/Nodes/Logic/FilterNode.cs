/*
 * Filters key/value data by a case-insensitive substring of the key. Whenever the InputData value
 * changes, the handler built in Load compares the KeyString text against a single
 * KeyValuePair<string, object>, or against every string key of an IDictionary. It then publishes
 * the matching key on KeyOutput and its value on Output. Both outputs are written only on a match,
 * so they keep their previous values when nothing matches.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 过滤器
    /// </summary>
    public class FilterNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new CommuNodeType();
        public static string NameDefine { get; set; } = CoreHelper.Map("M过滤器数据自动输出");
        public static string FIcon { get; set; } = "\uE669";
        public static int SortIndex { get; set; } = 17;
        /// <summary>
        /// Evaluated once by the static initializer, where
        /// MethodBase.GetCurrentMethod().DeclaringType is FilterNode itself, so the reflected
        /// endpoint list belongs to this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name => NameDefine;
        #region 通讯属性

        private ValueNodeInput<string> KeyString { get; set; }
        private ValueNodeInput<object> InputData { get; set; }
        private ValueNodeOutput<object> Output { get; set; }
        private ValueNodeOutput<string> KeyOutput { get; set; }

        #endregion

        public FilterNode() : base()
        {
            Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M提供字典表的信息过滤工具")).ToString();
            KeyString = new ValueNodeInput<string>() { Name = CoreHelper.Map("M过滤字符串粗匹配"), Editor = new EditorTextBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M过滤器的过滤字符串用于匹配键值对的键")).ToString() };
            //输入字典集合
            InputData = new ValueNodeInput<object>() { Name = CoreHelper.Map("输入键值数据"), Editor = null, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M需要过滤的数据值")).ToString() };
            KeyOutput = new ValueNodeOutput<string>() { Name = CoreHelper.Map("键输出"), Editor = null, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("匹配得到的键值对的键")).ToString() };
            Output = new ValueNodeOutput<object>() { Name = CoreHelper.Map("值输出"), Editor = null, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("匹配得到的键值对的值")).ToString() };
            //以上为固定项，不可删除
            InputsAdd(KeyString);
            InputsAdd(InputData);
            OutputsAdd(KeyOutput);
            OutputsAdd(Output);
        }

        public override void Load()
        {
            // Runs on each InputData value change and reads KeyString at that moment, so editing
            // the filter text alone does not re-run the match. Both sides are lowered with
            // ToLower, so "Temp" matches the key "RoomTemperature" because
            // "roomtemperature".IndexOf("temp") is 4. An empty filter string matches every key,
            // because IndexOf("") returns 0.
            Action<object, object> action = (obj, val) =>
            {
                if (KeyString.Value != null && val != null)
                {

                    if (val is System.Collections.Generic.KeyValuePair<string, object> keyValue)
                    {
                        var v = keyValue.Key.ToLower();
                        var k = KeyString.Value.ToLower();
                        if (v.IndexOf(k) != -1)
                        {
                            Output.Value = keyValue.Value;
                            KeyOutput.Value = keyValue.Key;
                        }
                    }
                    else
                    {
                        if (val is System.Collections.IDictionary dict)
                        {
                            var k = KeyString.Value.ToLower();
                            // Every key is checked and each match overwrites the outputs, so when
                            // several keys match, the last one in the dictionary's enumeration
                            // order wins. Keys that are not strings are skipped.
                            foreach (var key in dict.Keys)
                            {
                                if (key.GetType() == typeof(string))
                                {
                                    var kv = key.ToString();
                                    var ki = kv.ToLower().IndexOf(k);
                                    if (ki != -1)
                                    {
                                        Output.Value = dict[key];
                                        KeyOutput.Value = kv;
                                    }
                                }
                            }
                        }
                    }
                }
            };
            Assist.Subscribe(Assist.WhenAnyValue(InputData, x => x.Value), action, true);
        }

        public override void Dispose()
        {
            base.Dispose();

        }
    }
}
