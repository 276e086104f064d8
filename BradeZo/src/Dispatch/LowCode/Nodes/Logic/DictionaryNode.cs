/*
 * Keeps a key/value table in the Output editor and gives each entry marked active its own input
 * endpoint. A value arriving on one of those inputs is written into the entry with the same name.
 * The handler in `action` runs whenever Output's value changes and adds or removes inputs to match
 * the table. The handler in `actionSelf` serves both Trigger and the dynamic inputs: a rising edge
 * on Trigger is passed on as a pulse on TriggerOut. Load subscribes both handlers, Init runs
 * `action` once directly, and Dispose unsubscribes the dynamic inputs.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class DictionaryNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new CommuNodeType();        //主分类
        public static string NameDefine { get; set; } = CoreHelper.Map("字典");         //名称定义
        public static string FIcon { get; set; } = "\uEC57";        //图标
        public static int SortIndex { get; set; } = 3;      //排序
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType!);       //属性列表

        public override string Name => NameDefine;      //名称定义

        #region 端点
        private ValueNodeInput<bool?> Trigger { get; set; }
        private ValueNodeOutput<object> Output { get; set; }
        private ValueNodeOutput<bool?> TriggerOut { get; set; }
        #endregion

        /// <summary>
        /// Pushes the editor's value into Output and ignores any failure, then runs the sync
        /// handler directly so the inputs match the table before any notification arrives.
        /// </summary>
        public override void Init()
        {
            //初始化
            try
            {
                Output.EditorValueInput(Output.Editor.Value);
            }
            catch
            {

            }
            action!.Invoke(null, null);
        }

        /// <summary>
        /// Last accepted Trigger value, used to detect the false-to-true edge.
        /// </summary>
        private bool triggerPrev = false;
        private Action<object, object>? action = null;
        private Action<object, object>? actionSelf = null;

        public DictionaryNode() : base()
        {
            Helper = new Assist.HelperInfo()
                .Append(CoreHelper.Map("M字典表是用于构建键值模型的工具")).ToString();

            NotDetectID = true;



            #region Nodes

            Output = new ValueNodeOutput<object>()
            {
                Name = CoreHelper.Map("字典表"),
                Editor = new EditorEditableListViewVM(),
                HiddenWhenConnect = false,
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M输出字典表字典表是用于构建")).ToString()
            };

            Trigger = new ValueNodeInput<bool?>()
            {
                Name = CoreHelper.Map("触发传递输入"),
                Editor = new EditorCheckBoxVM()
            };
            TriggerOut = new ValueNodeOutput<bool?>()
            {
                Name = CoreHelper.Map("触发传递输出"),
                Editor = null,
            };

            // One handler serves two roles, because Load subscribes it to Trigger and the sync
            // handler subscribes it to each dynamic input; it tells them apart by the endpoint
            // passed in.
            actionSelf = (obj, val) =>
            {               //监听节点动作               
                //判断是否是trigger在做动作
                if (obj == Trigger)
                {
                    if(val != null)
                    {
                        if((bool)val == true && triggerPrev == false)
                        {
                            // Blocks the calling thread for about 10 ms, then pulses TriggerOut
                            // true and back to false, giving one rising edge per Trigger rising
                            // edge.
                            System.Threading.Tasks.Task.Delay(10).Wait();
                            TriggerOut.Value = true;
                            TriggerOut.Value = false;
                        }
                        triggerPrev = (bool)val;
                    }
                }
                else
                {
                    var inputTmp = obj as ValueNodeInput<object>;
                    var instance = Output.Value as EditorEditableListView.KVItems;
                    try
                    {
                        // Writes into the entry named after the input. Failures, such as no table
                        // or no matching entry, are swallowed.
                        instance[inputTmp.Name] = val;
                    }
                    catch
                    {

                    }

                }

            };

            action = (obj, val) =>
            {
                if(Output.Value != null && Output.Value is EditorEditableListView.KVItems instance)
                {
                    //这轮添加 按顺序
                    foreach (var item in instance.Items)
                    {
                        if (item.Action)
                        {
                            if (item.Name == null)
                            {
                                continue;
                            }
                            // Lookup is by name, so entries that share a name share one input, and
                            // entries with a null name are skipped.
                            var thisInput = Inputs.Where(x => x.Name == item.Name).FirstOrDefault();
                            if (thisInput == null)
                            {
                                var inputTmp = new ValueNodeInput<object>()
                                {
                                    Name = item.Name,
                                    Editor = new EditorTextBoxVM(),
                                    ShowValuePreview = false
                                };

                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    InputsAdd(inputTmp);      //没有才添加
                                });

                                Assist.Subscribe(Assist.WhenAnyValue(inputTmp, x => x.Value), actionSelf!, true);
                            }
                        }
                        else
                        {
                            //监听的处理方式
                            var thisInput = Inputs.Where(x => x.Name == item.Name).FirstOrDefault();
                            if (thisInput != null)
                            {
                                // The entry's value is cleared when it is deactivated, so a value
                                // the input wrote earlier does not remain in the table.
                                item.Value = null;
                                Assist.UnSubscribe(Assist.WhenAnyValue(thisInput as ValueNodeInput<object>, x => x.Value), actionSelf!);
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    InputsRemove(thisInput);
                                });
                            }
                        }
                    }

                    //这轮清除 没有的
                    List<InputEndpoint> inputs = Inputs.ToList();
                    // Removes every input except Trigger whose name no longer matches any entry,
                    // including entries deleted from the table.
                    foreach(var input in inputs)
                    {
                        if(input == Trigger)
                        {
                            continue;
                        }
                        var name = input.Name;
                        if (instance.Items.Where(x => x.Name == name).Count() == 0)
                        {
                            //输入端解除订阅
                            Assist.UnSubscribe(Assist.WhenAnyValue(input as ValueNodeInput<object>, x => x.Value), actionSelf!);
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                InputsRemove(input);
                            });
                        }
                    }
                }
            };
            #endregion


            #region 添加默认Nodes的Edits
            InputsAdd(Trigger);
            OutputsAdd(Output);
            OutputsAdd(TriggerOut);
            #endregion
        }


        /// <summary>
        /// Both subscriptions are made here rather than in the constructor, so neither Trigger nor
        /// table edits do anything before Load runs.
        /// </summary>
        public override void Load()
        {
            Assist.Subscribe(Assist.WhenAnyValue(Trigger, x => x.Value), actionSelf!, true);
            Assist.Subscribe(Assist.WhenAnyValue(Output, x => x.Value), action!, true);
        }

        public override void Dispose()
        {
            // Unsubscribes only the dynamic inputs; the Trigger and Output subscriptions made in
            // Load are left to the base class's Dispose.
            foreach (var input in Inputs)
            {
                if (input == Trigger)
                {
                    continue;
                }
                Assist.UnSubscribe(Assist.WhenAnyValue(input as ValueNodeInput<object>, x => x.Value), actionSelf!);
            }
            base.Dispose();
        }
    }
}
