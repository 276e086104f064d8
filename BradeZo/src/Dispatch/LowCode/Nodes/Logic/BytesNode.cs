/*
 * Keeps an editable table of bit fields in the Output editor and packs it into a byte array on
 * OutputBuffer. Each table row marked active gets its own input endpoint, and a value on that
 * input writes into the row of the same name and repacks the table. The handler in `action` runs
 * whenever Output's value changes: it adds inputs for active rows and removes inputs for inactive
 * or deleted rows. The handler in `actionConvert` repacks the table on a rising edge of Trigger.
 * Load subscribes these two handlers, Init runs `action` once directly, and Dispose unsubscribes
 * every dynamic input.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class BytesNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new CommuNodeType();        //主分类
        public static string NameDefine { get; set; } = CoreHelper.Map("字节编辑器");         //名称定义
        public static string FIcon { get; set; } = "\uE751";        //图标
        public static int SortIndex { get; set; } = 4;      //排序
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType!);       //属性列表

        public override string Name => NameDefine;     //名称定义


        private ValueNodeInput<bool?> Trigger { get; set; }
        private ValueNodeOutput<object> Output { get; set; }
        private ValueNodeOutput<byte[]> OutputBuffer { get; set; }
        private ValueNodeOutput<bool> ByteConvertFinish { get; set; }

        

        /// <summary>
        /// Pushes the editor's value into Output and ignores any failure. It then runs the sync
        /// handler once directly so the dynamic inputs match the table; that handler is set in the
        /// constructor, so it is non-null here.
        /// </summary>
        public override void Init()
        {
            try
            {
                Output.EditorValueInput(Output.Editor.Value);
            }
            catch
            {

            }
            action!(null, null);
        }


        private bool triggerPrev = false;
        /// <summary>
        /// Handler subscribed to each dynamic input created by the sync handler.
        /// </summary>
        private Action<object, object>? actionSelf = null;
        /// <summary>
        /// Sync handler that keeps the dynamic inputs in line with the table rows.
        /// </summary>
        private Action<object, object>? action = null;
        /// <summary>
        /// Handler subscribed to Trigger that repacks the table on a rising edge.
        /// </summary>
        private Action<object, object>? actionConvert = null;


        public BytesNode() : base()
        {
            Helper = new Assist.HelperInfo()
                .Append(CoreHelper.Map("M可以添加编辑报文字节")).ToString();

            NotDetectID = true;

            #region Nodes 

            Trigger = new ValueNodeInput<bool?>()
            {
                Name = CoreHelper.Map("立刻转换"),
                Editor = new EditorCheckBoxVM(),
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("触发输出转换后字节数组数据")).ToString()
            };

            ByteConvertFinish = new ValueNodeOutput<bool>()
            {
                Name = CoreHelper.Map("发生改变"),
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("触发输出转换后字节数组数据")).ToString()
            };

            Output = new ValueNodeOutput<object>()
            {
                Name = CoreHelper.Map("字节表"),
                Editor = new EditorEditableBytesBoxVM(),
                HiddenWhenConnect = false,
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M输出字节表配合帧编辑器使用")).ToString()
            };

            OutputBuffer = new ValueNodeOutput<byte[]>()
            {
                Name = CoreHelper.Map("字节数组"),
                Editor = null,
                HiddenWhenConnect = false,
                Helper = new Assist.HelperInfo().Append(CoreHelper.Map("输出转换后得到的字节数组")).ToString()
            };

            #endregion

            // Writes the new value into the row named after the input that changed, then repacks
            // the table. Any exception, such as no table or no row with that name, is swallowed,
            // and OutputBuffer then keeps its old value.
            actionSelf = (obj, val) =>
            {
                var inputTmp = obj as ValueNodeInput<object>;
                var instance = Output.Value as EditorEditableBytesBox.BytesItems;
                try
                {
                    instance[inputTmp.Name] = val;
                    OutputBuffer.Value = ConvertByteBuffer();
                }
                catch
                {

                }
            };

            action = (obj, val) =>
            {
                // Set to false on any run that creates a new input, and such a run skips the final
                // repack.
                bool isConvertToData = true;

                if(Output.Value != null && Output.Value is EditorEditableBytesBox.BytesItems instance)
                {
                    //这轮添加 按顺序
                    foreach (var item in instance.Items)
                    {
                        // Only rows with Action set get an input. Lookup is by name, so rows that
                        // share a name share one input.
                        if(item.Action)
                        {
                            if(item.Name == null)
                            {
                                continue;
                            }
                            var thisInput = Inputs.Where(x => x.Name == item.Name).FirstOrDefault();
                            if (thisInput == null)
                            {
                                var inputTmp = new ValueNodeInput<object>()
                                {
                                    Name = item.Name,
                                    Editor = new EditorTextBoxVM(),
                                    ShowValuePreview = false
                                };

                                // Changes to the endpoint list go through the UI-thread invoker,
                                // while the subscription below is made directly on the current
                                // thread.
                                ThreadInvoker.Instance.RunByUiThread(() =>
                                {
                                    InputsAdd(inputTmp);      //没有才添加
                                });
                                //强制布局
                                isConvertToData = false;

                                Assist.Subscribe(Assist.WhenAnyValue(inputTmp, x => x.Value), actionSelf!, true);
                            }
                        }
                        else
                        {
                            var thisInput = Inputs.Where(x => x.Name == item.Name).FirstOrDefault();
                            if(thisInput != null)
                            {
                                // Clearing the value of a deactivated row makes ConvertByteBuffer
                                // return null until the row gets a value again.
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
                    // Second pass: every input except Trigger whose name matches no row at all is
                    // unsubscribed and removed.
                    foreach (var input in inputs)
                    {
                        if (input == Trigger)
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

                if (isConvertToData)
                {
                    //输出缓冲列表
                    OutputBuffer.Value = ConvertByteBuffer();
                }
            };

            // Repacks the table only when Trigger turns from false to true; a null value leaves
            // triggerPrev unchanged.
            actionConvert = (obj, val) =>
            {
                if (val != null)
                {
                    bool triggerCurr = (bool)val;
                    if (triggerCurr == true && triggerPrev == false)
                    {
                        //输出缓冲列表
                        OutputBuffer.Value = ConvertByteBuffer();
                    }
                    triggerPrev = triggerCurr;
                }
            };


            #region 添加默认Nodes的Edits
            InputsAdd(Trigger);

            OutputsAdd(Output);
            OutputsAdd(ByteConvertFinish);
            OutputsAdd(OutputBuffer);
            #endregion
        }

        /// <summary>
        /// Each row's Value is parsed as a long and its low BitsLength bits are appended most
        /// significant bit first. The bit list is then packed eight bits per byte, most significant
        /// bit first. For example, rows 5 (4 bits) and 10 (4 bits) give the bits 0101 1010, which
        /// is the single byte 0x5A. The method returns null when there is no table, when any row is
        /// null or not an integer, when there are no bits, or when the bit count is not a multiple
        /// of 8.
        /// </summary>
        public byte[] ConvertByteBuffer()
        {
            if(Output.Value != null && Output.Value is EditorEditableBytesBox.BytesItems instance)
            {
                List<byte> bitsTmp = new List<byte>();
                List<byte> bytesTmp = new List<byte>();
                long baseBit = 1;
                long nodeTmpValue = 0;
                foreach (var item in instance.Items)
                {
                    if(item.Value == null)
                    {
                        return null;
                    }

                    if(!long.TryParse(item.Value.ToString(), out nodeTmpValue))
                    {
                        return null;
                    }

                    // Higher bits are dropped: the value 17 in a 4-bit field gives the bits 0001.
                    for (int i = item.BitsLength - 1; i >= 0; i--)
                    {
                        if ((nodeTmpValue & (baseBit << i)) == (baseBit << i))
                            bitsTmp.Add(1);
                        else
                            bitsTmp.Add(0);
                    }
                }
                if(bitsTmp.Count > 0)
                {
                    if (bitsTmp.Count % 8 > 0)
                    {
                        return null;
                    }
                    byte byteTmp = 0;
                    for (int j = 0; j < bitsTmp.Count;)
                    {
                        byteTmp = 0;
                        for (int i = 0; i < 8; i++)
                        {
                            byteTmp |= (byte)(bitsTmp[j + i] << (7 - i));
                        }
                        bytesTmp.Add(byteTmp);
                        j += 8;
                    }

                    // Pulsed true and then false only after a successful pack, so each conversion
                    // appears as a single transition on this output.
                    ByteConvertFinish.Value = true;
                    ByteConvertFinish.Value = false;
                    return bytesTmp.ToArray();
                }
                
            }
            return null;

        }

        public override void Load()
        {
            Assist.Subscribe(Assist.WhenAnyValue(Trigger, x => x.Value), actionConvert!, true);
            Assist.Subscribe(Assist.WhenAnyValue(Output, x => x.Value), action!, true);
        }

        /// <summary>
        /// Unsubscribes the row handler from every input except Trigger. The Trigger and Output
        /// subscriptions made in Load are not removed here.
        /// </summary>
        public override void Dispose()
        {
            foreach(var input in Inputs)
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
