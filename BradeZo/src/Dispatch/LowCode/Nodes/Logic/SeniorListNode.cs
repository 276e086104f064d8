/*
 * Keeps an editable list as the Output value, reports its item count, and lets connected pins add
 * items, remove items, clear the list, or write single items by index. The constructor builds
 * three delegates over shared state. action matches the dynamic per-item inputs to the items whose
 * Action flag is set and updates ListCount. actionSelf writes a dynamic input's value into the
 * list slot whose index is the input's name. actionOperate handles the add, remove and clear pins.
 * Changes to the list and to the input collection are sent to the UI thread through ThreadInvoker.
 * Load attaches the subscriptions, Init runs action once directly, and Dispose detaches the input
 * subscriptions.
 */
using static BradeZo.Dispatch.LowCode.Assist;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Editor;
using System.Reflection;
using System.Windows.Markup;
using static BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListBox;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 列表高级
    /// </summary>
    public class SeniorListNode : LowCodeNode
    {
        /// <summary>
        /// 名称
        /// </summary>
        public override string Name { get => NameDefine; }
        #region[Property]       
        private ValueNodeInput<object> ListAddItem { get; set; }
        private ValueNodeInput<object> ListRemoveItem { get; set; }
        private ValueNodeInput<bool?> ClearList { get; set; }
        /// <summary>
        /// Its value is passed to AddToList as the second argument each time an item is added
        /// through ListAddItem.
        /// </summary>
        private ValueNodeInput<bool> SameCheck { get; set; }
        private ValueNodeOutput<object> Output { get; set; }
        private ValueNodeOutput<int> ListCount { get; set; }
        #endregion

        #region[Variable]
        /// <summary>
        /// Last non-null ClearList value, used so that only a false-to-true change clears the list.
        /// </summary>
        private bool clearFlagPrev = false;  //防止多次触发
        /// <summary>
        /// Handler for the dynamic inputs named "0", "1" and so on.
        /// </summary>
        System.Action<object, object> actionSelf = null;
        private System.Action<object, object> action = null;
        private System.Action<object, object> actionOperate = null;
        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        public override void Init()
        {
            try
            {
                // Pushes the editor's current list into the output. Any failure is ignored so that
                // the sync below still runs.
                Output.EditorValueInput(Output.Editor.Value);
            }
            catch { }
            // action ignores its arguments and reads Output.Value, so passing nulls is enough to
            // sync the inputs with the list.
            action(null, null);
        }

        /// <summary>
        /// 构造函数
        /// </summary>        
        public SeniorListNode() : base()
        {
            Helper = new HelperInfo().Append(Map("M提供列表的创建及编辑工具")).ToString();
            NotDetectID = true;

            Output = new ValueNodeOutput<object>() { Name = Map("列表"), Editor = new EditorEditableListBoxVM(), HiddenWhenConnect = false, Helper = new HelperInfo().Append(Map("M输出列表对象可以与其他列表")).ToString() };
            ListCount = new ValueNodeOutput<int>() { Name = Map("列表长度"), HiddenWhenConnect = false, Helper = new HelperInfo().Append(Map("输出列表对象成员数量")).ToString() };

            SameCheck = new ValueNodeInput<bool>() { Name = Map("去重检测"), Editor = new EditorCheckBoxVM(), ExpertEndpoint = true, Helper = new HelperInfo().Append(Map("添加成员项至列表中时是否开启重复成员检测")).ToString() };
            ListAddItem = new ValueNodeInput<object>() { Name = Map("添加项"), Editor = new EditorTextBoxVM(), ExpertEndpoint = true, Helper = new HelperInfo().Append(Map("输入要添加至列表中的成员项")).ToString() };
            ListRemoveItem = new ValueNodeInput<object>() { Name = Map("移除项"), Editor = new EditorTextBoxVM(), ExpertEndpoint = true, Helper = new HelperInfo().Append(Map("输入要从列表中移除的成员项")).ToString() };
            ClearList = new ValueNodeInput<bool?>() { Name = Map("清空列表"), Editor = new EditorCheckBoxVM(), ExpertEndpoint = true, Helper = new HelperInfo().Append(Map("清空整个列表的所有内容")).ToString() };

            actionSelf = (obj, val) =>
            {
                var input = obj as ValueNodeInput<object>;                
                if (Output.Value is LBItems lbItems)
                {
                    try
                    {
                        // The input's name is its item index: an input named "3" writes val into
                        // lbItems[3]. A non-numeric name, a null input or an exception from the
                        // indexer is swallowed.
                        var idx = Convert.ToInt32(input.Name);
                        lbItems[idx] = val;
                    }
                    catch { }
                }
            };

            action = (obj, val) =>
            {
                if (Output.Value is LBItems lbItems)
                {
                    // idx advances once per item, flagged or not, so input names always equal item
                    // positions. For example, flagged items at 0 and 2 get inputs "0" and "2".
                    int idx = 0;
                    foreach (var item in lbItems.Items)
                    {
                        if (item.Action)
                        {
                            // Looking the input up by name keeps a repeated sync from creating a
                            // second input for the same index.
                            var inputB = Inputs.Where(x => x.Name == (idx).ToString()).FirstOrDefault();
                            if (inputB == null)
                            {
                                var inputTmp = new ValueNodeInput<object>() { Name = (idx).ToString(), Editor = new EditorTextBoxVM(), ShowValuePreview = false };
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    InputsAdd(inputTmp);
                                });
                                // The subscription is attached at once, while the input itself is
                                // added later on the UI thread.
                                inputTmp.WhenAnyValue(x => x.Value).Subscribe(actionSelf, true);
                            }
                        }
                        else
                        {
                            var input = Inputs.Where(x => x.Name == (idx).ToString()).FirstOrDefault();
                            if (input != null)
                            {
                                // When an item stops being flagged and its input still exists, the
                                // item's value is cleared before the input is detached and
                                // removed.
                                item.Value = null;
                                (input as ValueNodeInput<object>).WhenAnyValue(x => x.Value).UnSubscribe(actionSelf);
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    InputsRemove(input);
                                });
                            }
                        }
                        idx++;
                    }

                    // Iterates a snapshot, so removals made during the loop cannot change the
                    // sequence being enumerated.
                    var inputs = Inputs.ToList();
                    foreach (var input in inputs)
                    {
                        // The four fixed pins are skipped. Every other input is taken to be an
                        // index pin, and its name is parsed here without a try.
                        if (input == SameCheck || input == ListAddItem || input == ListRemoveItem || input == ClearList) continue;
                        var index = Convert.ToInt32(input.Name);
                        // Removes inputs whose index is past the end of the list. With 3 items,
                        // inputs "3" and above are removed.
                        if (index >= lbItems.Items.Count)
                        {
                            (input as ValueNodeInput<object>).WhenAnyValue(x => x.Value).UnSubscribe(actionSelf);
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                InputsRemove(input);
                            });
                        }
                    }
                    ListCount.Value = lbItems.Items.Count;
                }
            };

            // One handler serves all three operation pins and tells them apart by which input
            // raised the change.
            actionOperate = (obj, val) =>
            {
                if (obj == ListAddItem)
                {
                    // When there is no list yet, a non-null item is added to the editor view's own
                    // Items, and that collection is then pushed as the output value. On this path
                    // a null item is ignored.
                    if (Output.Value == null)
                    {
                        if (val != null)
                        {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                if (Output.EditorView is EditorEditableListBox)
                                {
                                    var listBox = Output.EditorView as EditorEditableListBox;
                                    listBox.Items.AddToList(val, SameCheck.Value);
                                    ListCount.Value = listBox.Items.Count;
                                    Output.EditorValueInput(listBox.Items);
                                }
                            });
                        }
                    }
                    else
                    {
                        if (Output.Value is LBItems lbItems)
                        {
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                lbItems.AddToList(val, SameCheck.Value);
                                ListCount.Value = lbItems.Items.Count;
                                // Re-sending the editor value makes the output publish the changed
                                // list.
                                Output.EditorValueInput(Output.Editor.Value);
                            });
                        }
                    }
                }
                else if (obj == ListRemoveItem)
                {
                    if (Output.Value is LBItems lbItems)
                    {
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            lbItems.RemoveToList(val);
                            ListCount.Value = lbItems.Items.Count;
                            Output.EditorValueInput(Output.Editor.Value);
                        });
                    }
                }
                else if (obj == ClearList)
                {
                    if (val != null)
                    {
                        bool thisVal = (bool)val;
                        // With thisVal true, this is true only when clearFlagPrev was false, so
                        // holding the checkbox on clears the list once.
                        if (thisVal && !(clearFlagPrev == thisVal))
                        {
                            if (Output.Value is LBItems lbItems)
                            {
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    lbItems.Clear();
                                    ListCount.Value = lbItems.Items.Count;
                                    Output.EditorValueInput(Output.Editor.Value);
                                });
                            }
                        }
                        clearFlagPrev = thisVal;
                    }
                }
            };

            // The fixed pins are added first, so the dynamic index inputs created later come after
            // them in Inputs.
            InputsAdd(SameCheck);
            InputsAdd(ListAddItem);
            InputsAdd(ListRemoveItem);
            InputsAdd(ClearList);
            OutputsAdd(ListCount);
            OutputsAdd(Output);
        }

        /// <summary>
        /// 加载时
        /// </summary>
        public override void Load()
        {
            // Every new Output value, including edits made in the list editor, runs action again
            // to resync the index inputs and the count.
            Output.WhenAnyValue(x => x.Value).Subscribe(action, true);
            ListAddItem.WhenAnyValue(x => x.Value).Subscribe(actionOperate, true);
            ListRemoveItem.WhenAnyValue(x => x.Value).Subscribe(actionOperate, true);
            ClearList.WhenAnyValue(x => x.Value).Subscribe(actionOperate, true);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            foreach (var input in Inputs)
            {
                // The fixed operation pins detach actionOperate, and every remaining input, cast
                // by its declared type, detaches actionSelf.
                if(input == ListAddItem || input == ListRemoveItem)(input as ValueNodeInput<object>).WhenAnyValue(x => x.Value).UnSubscribe(actionOperate);
                else if (input == ClearList) (input as ValueNodeInput<bool?>).WhenAnyValue(x => x.Value).UnSubscribe(actionOperate);
                else if (input == SameCheck) (input as ValueNodeInput<bool>).WhenAnyValue(x => x.Value).UnSubscribe(actionSelf);
                else (input as ValueNodeInput<object>).WhenAnyValue(x => x.Value).UnSubscribe(actionSelf);
            }
            base.Dispose();
        }

        public static NodeSort MainType { get; set; } = new CommuNodeType();
        public static string NameDefine { get; set; } = Map("M列表高级");
        public static string FIcon { get; set; } = "\uE799";
        public static int SortIndex { get; set; } = 2;
        /// <summary>
        /// Inside the static initializer the current method's declaring type is this class, so its
        /// own endpoint properties are collected.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
