/*
 * Feeds values from a multi-connection input into a time-chart editor as (source label, value)
 * pairs. On every input change, Load's handler takes the queued pairs and labels each one with its
 * sending endpoint. It adds each pair to the chart's ItemsObj and then removes it from the input.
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
    public class OscilloscopeNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "示波器";
        public static string FIcon { get; set; } = "\xE788";
        public static int SortIndex { get; set; } = 1;
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        private ValueNodeInputList<object> Input { get; set; }

        System.Action<object, object, object> action = null;
        public OscilloscopeNode()
        {
            Helper = Assist.Append(new Assist.HelperInfo(), "提供对输入数据的图形化监视工具").ToString();

            Input = new ValueNodeInputList<object>()
            {
                Name = "In",
                Editor = new Editor.EditorTimeChartVM(),
                HiddenWhenConnect = false,
                ShowValuePreview = false,
                ForceSyncSubscribe = true,
                MaxListCount = 1024,
                Helper = Assist.Append(new Assist.HelperInfo(), "需要显示到示波器的数据输入").ToString()
            };
            InputsAdd(Input);

        }
        public override void Load()
        {
            // Declared outside the handler, so the label persists between runs. A value from a
            // sender that isn't an endpoint reuses the last endpoint's label, or an empty label if
            // no endpoint has been seen.
            var senderStr = "";
            action = (sender, obj, val) =>
            {
                if (Input.Value != null)
                {
                    // A copy of the queue, so ValueRemove inside the loop doesn't change the
                    // sequence being iterated.
                    var value_lst = Input.Value.ToList();
                    foreach (var item in value_lst)
                    {
                        var sender_item = item.Item1;
                        var value = item.Item2;
                        if (sender_item is Endpoint point)
                            senderStr = string.Format("[{0}:{1}]@{2}", point?.Parent?.Name, point?.Parent?.ID, point.Name);

                        Input.Editor.ItemsObj.Add(new Tuple<string, object>(senderStr, value));
                        Input.ValueRemove(value);
                    }
                }
            };
            this.Input.WhenAnyValue(x => x.Value).Subscribe(action, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

    }

}
