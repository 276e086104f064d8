/*
 * Edits a user-defined frame layout held as the FramesItems value of Output, and converts between
 * that layout and raw bytes. Bytes arriving on InputBytes, or a change of ParseFlag, are parsed
 * into the frame items; a change of Trigger serialises the items back into a byte array on
 * OutputBytes. Whenever Output's value changes, each item flagged with Action gets its own text
 * input endpoint, created at runtime and kept in step with the item list, and edits on those
 * inputs are written back into the items by name. The handlers are built in the constructor,
 * subscribed in Load and run once directly by Init, and the per-item subscriptions are released in
 * Dispose.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 帧数据管理器
    /// </summary>
    public class FramesNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new CommuNodeType();
        public static string NameDefine { get; set; } = CoreHelper.Map("帧编辑器");
        public static string FIcon { get; set; } = "\uE666";
        public static int SortIndex { get; set; } = 5;
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name => NameDefine;

        #region 通讯属性

        private ValueNodeInput<object> InputBytes { get; set; }
        private ValueNodeInput<bool?> ParseFlag { get; set; }
        private ValueNodeInput<bool?> Trigger { get; set; }
        private ValueNodeOutput<object> Output { get; set; }
        private ValueNodeOutput<byte[]> OutputBytes { get; set; }
        #endregion
        public override void Init()
        {
            // Copies the frame layout held by Output's editor into Output's value. Any exception,
            // such as one from a null editor, is swallowed so that the input rebuild below still
            // runs.
            try
            {
                Output.EditorValueInput(Output.Editor.Value);
            }
            catch
            {

            }
            // Calls the rebuild handler directly, so the dynamic inputs are built from the current
            // items right away rather than waiting for a value change.
            action(null, null);
        }
        /// <summary>
        /// Kept as fields because the same delegate instance passed to Assist.Subscribe is later
        /// passed to Assist.UnSubscribe in action and in Dispose.
        /// </summary>
        System.Action<object, object> actionSelf = null;
        System.Action<object, object> action = null;
        System.Action<object, object> actionConvertNow = null;
        System.Action<object, object> actionParseNow = null;
        public FramesNode() : base()
        {
            Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M提供自定义帧的定义及编辑工具")).ToString();
            NotDetectID = true;
            InputBytes = new ValueNodeInput<object>() { Name = CoreHelper.Map("输入字节"), Editor = null, ShowValuePreview = false, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("传入待解析的字节表数据")).ToString() };
            ParseFlag = new ValueNodeInput<bool?>() { Name = CoreHelper.Map("立刻解析"), Editor = new EditorCheckBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("触发执行输入的字节表数据按帧格式匹配")).ToString() };
            Trigger = new ValueNodeInput<bool?>() { Name = CoreHelper.Map("立刻转换"), Editor = new EditorCheckBoxVM(), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("触发输出转换后的字节表数据和字节数组数据")).ToString() };
            Output = new ValueNodeOutput<object>() { Name = CoreHelper.Map("字节表"), Editor = new EditorEditableFramesBoxVM(), HiddenWhenConnect = false, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("输出按帧格式解析获得到的字节表数据")).ToString() };
            OutputBytes = new ValueNodeOutput<byte[]>() { Name = CoreHelper.Map("输出字节"), Editor = null, HiddenWhenConnect = false, ShowValuePreview = false, Helper = new Assist.HelperInfo().Append(CoreHelper.Map("输出按帧格式解析获得到的字节数组")).ToString() };
            actionSelf = (obj, val) =>
            {
                // Expects obj to be the dynamic input that changed and uses its name as the key
                // into the frame items. A wrong type, null items or an unknown name throws, and
                // the empty catch ignores it.
                var input = obj as ValueNodeInput<object>;
                var items = Output.Value as EditorEditableFramesBox.FramesItems;
                try
                {
                    items[input.Name] = val;
                }
                catch
                {

                }
            };
            //监测显示项发生变动相关事件接口
            action = (obj, val) =>
            {
                if (Output.Value is EditorEditableFramesBox.FramesItems framesItems)
                {
                    //首先根据显示项添加或删除输入接口
                    foreach (var item in framesItems.Items)
                    {
                        // An item with Action set needs an input of the same name, and one is
                        // created only when no input with that name exists yet. Unnamed items are
                        // skipped. The endpoint is added on the UI thread, while the subscription
                        // to its value is made here.
                        if (item.Action)
                        {
                            if (item.Name == null)
                            {
                                continue;
                            }
                            var input = Inputs.Where(x => x.Name == item.Name).FirstOrDefault();
                            if (input == null)
                            {
                                ValueNodeInput<object> inputTmp = new ValueNodeInput<object>() { Name = item.Name, Editor = new EditorTextBoxVM(), ShowValuePreview = false };
                                ThreadInvoker.Instance.RunByUiThread(() => { InputsAdd(inputTmp); });
                                Assist.Subscribe(Assist.WhenAnyValue(inputTmp, x => x.Value), actionSelf, true);
                            }
                        }
                        else
                        {
                            // For an item without Action, any input carrying its name is
                            // unsubscribed and removed, and the item's value is cleared first.
                            var input = Inputs.Where(x => x.Name == item.Name).FirstOrDefault();
                            if (input != null)
                            {
                                item.Value = null;
                                Assist.UnSubscribe(Assist.WhenAnyValue(input as ValueNodeInput<object>, x => x.Value), actionSelf);
                                ThreadInvoker.Instance.RunByUiThread(() => { InputsRemove(input); });
                            }
                        }
                    }
                    //无用的生成的已经更新数据的输入接口，处理移动了数据位置发生变动的情况
                    //首先获取输入接口的拷贝
                    List<InputEndpoint> inputs = Inputs.ToList();
                    // This second pass walks a copy of Inputs because inputs are removed along the
                    // way. The fixed endpoints are skipped by their mapped names, and any other
                    // input whose name no longer matches an item is dropped. For example, renaming
                    // an item from "Len" to "Length" adds a "Length" input in the loop above and
                    // removes the stale "Len" input here.
                    foreach (var input in inputs)
                    {
                        if (input.Name == CoreHelper.Map("立刻转换") ||
                                    input.Name == CoreHelper.Map("立刻解析") ||
                                    input.Name == CoreHelper.Map("输入字节") ||
                                    input.Name == CoreHelper.Map("MTrue顶部高位"))
                        {
                            continue;
                        }
                        else
                        {
                            var count = framesItems.Items.Where(x => x.Name == (input.Name)).Count();
                            if (count == 0)
                            {
                                Assist.UnSubscribe(Assist.WhenAnyValue(input as ValueNodeInput<object>, x => x.Value), actionSelf);
                                ThreadInvoker.Instance.RunByUiThread(() => { InputsRemove(input); });
                            }
                        }
                    }
                }
            };
            actionConvertNow = (obj, val) =>
            {
                // The value of Trigger itself is not read, so any change of the checkbox,
                // including clearing it, converts. An empty list from GetBytes leaves OutputBytes
                // at its previous value.
                if (Output.Value != null)
                {
                    if (Output.Value is EditorEditableFramesBox.FramesItems framesItems)
                    {
                        var list = framesItems.GetBytes();
                        if (list.Count > 0)
                        {
                            OutputBytes.Value = list.ToArray();
                        }
                    }
                }
            };
            actionParseNow = (obj, val) =>
            {
                if (InputBytes.Value != null && Output.Value != null)
                {
                    if (Output.Value is EditorEditableFramesBox.FramesItems framesItems)
                    {
                        // Accepts a byte[], copied into a List<byte>, or a List<byte>; any other
                        // input type is ignored.
                        if (InputBytes.Value is byte[] byteArray)
                        {
                            framesItems.ParseBytes(byteArray.ToList());
                        }
                        else
                        {
                            if (InputBytes.Value is List<byte> byteList)
                            {
                                framesItems.ParseBytes(byteList);
                            }
                        }
                    }
                }
            };
            InputsAdd(InputBytes);
            InputsAdd(ParseFlag);
            InputsAdd(Trigger);
            OutputsAdd(Output);
            OutputsAdd(OutputBytes);
        }

        public override void Load()
        {
            // InputBytes and ParseFlag share actionParseNow, so new bytes are parsed immediately
            // and toggling the checkbox re-parses the current bytes.
            Assist.Subscribe(Assist.WhenAnyValue(InputBytes, x => x.Value), actionParseNow, true);
            Assist.Subscribe(Assist.WhenAnyValue(ParseFlag, x => x.Value), actionParseNow, true);
            Assist.Subscribe(Assist.WhenAnyValue(Trigger, x => x.Value), actionConvertNow, true);
            Assist.Subscribe(Assist.WhenAnyValue(Output, x => x.Value), action, true);
        }

        public override void Dispose()
        {
            //移除后台监听响应事件
            foreach (var item in Inputs)
            {
                if (item.Name == CoreHelper.Map("立刻转换") ||
                        item.Name == CoreHelper.Map("立刻解析") ||
                        item.Name == CoreHelper.Map("输入字节") ||
                        item.Name == CoreHelper.Map("True:顶部高位/Fslse:底部高位"))
                {
                    continue;
                }
                else
                {
                    // Every input not recognised by name as a fixed endpoint is treated as a
                    // dynamic one and unsubscribed from actionSelf before base.Dispose runs.
                    Assist.UnSubscribe(Assist.WhenAnyValue(item as ValueNodeInput<object>, x => x.Value), actionSelf);
                }
            }
            base.Dispose();
        }
    }
}
