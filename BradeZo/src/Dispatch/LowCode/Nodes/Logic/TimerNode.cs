/*
 * A logic node that produces a timed boolean signal from four inputs: enable, mode, one-shot
 * trigger and interval in milliseconds. Load subscribes one shared action to changes of the
 * interval and enable inputs. When enabled, that action starts a single background loop, guarded
 * by isRunning. The loop waits about one interval, then pulses or toggles the output, and repeats
 * until a stop condition holds. A change of the one-shot input runs a separate single delayed
 * output. Dispose sets a flag that both paths check before waiting.
 */
using System;
using System.Threading.Tasks;
using BradeZo.Dispatch.LowCode.Editor;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class TimerNode : LowCodeNode
    {
        public TimerNode() 
        {
            Helper = Assist.Append(new Assist.HelperInfo(), "设置定时时间，可按所设置的周期时间值生成周期触发信号，支持翻转及脉冲形式信号输出").ToString();

            //输入端点
            Enable = new ValueNodeInput<bool?>()
            {
                Name = "使能(周期触发)",
                Editor = new EditorCheckBoxVM(),
                Helper = Assist.Append(new Assist.HelperInfo(), "True:启动当前功能块周期触发 False:暂停当前功能块周期触发").ToString()
            };
            // Each input starts with a concrete value so the running code sees false or 1000
            // rather than null.
            Enable.Value = false;

            Mode = new ValueNodeInput<bool?>()
            {
                Name = "翻转/脉冲(勾选)",
                Editor = new EditorCheckBoxVM(),
                ExpertEndpoint = true,
                Helper = Assist.Append(new Assist.HelperInfo(), "True:每次计时到达，翻转输出引脚的布尔值 False:每次计时到达时，输出引脚跃迁至True，随后回复成False").ToString()
            };
            Mode.Value = false;

            Input = new ValueNodeInput<int?>()
            {
                Name = "间隔(毫秒)",
                Editor = new EditorTextBoxVM(),
                Helper = Assist.Append(new Assist.HelperInfo(), "设置定时器工作时间，单位毫秒。注意，为了系统性能，设定值应大于10毫秒，否则系统也将保持最低10毫秒的工作周期").ToString()
            };
            Input.Value = 1000;

            TriggerOnce = new ValueNodeInput<bool?>()
            {
                Name = "单次触发",
                Editor = new EditorCheckBoxVM(),
                ExpertEndpoint = true,
                Helper = Assist.Append(new Assist.HelperInfo(), "该引脚为True时，且计时时间到，只触发一次，使用单次触发时，请关闭“使能(周期触发引脚)”").ToString()
            };
            TriggerOnce.Value = false;

            //输出端点
            Output = new ValueNodeOutput<bool?>()
            {
                Name = "输出",
                Helper = Assist.Append(new Assist.HelperInfo(), "定时器输出引脚，根据模式不同，输出引脚的输出方式也不同。").ToString()
            };
            Output.Value = false;

            // Endpoints are registered in this order.
            InputsAdd(Mode);
            InputsAdd(Enable);
            InputsAdd(TriggerOnce);
            InputsAdd(Input);
            OutputsAdd(Output);
        }

        //节点类型
        public static NodeSort MainType { get; set; } = new TimeNodeType();

        //属性定义
        //节点名称
        public static string NameDefine { get; set; } = "定时器";
        public override string Name => NameDefine;
        //节点图标
        public static string FIcon { get; set; } = "\ue635";
        //节点排序索引
        public static int SortIndex { get; set; } = 1;

        //端点属性集合
        #region 属性

        /// <summary>
        /// 端点集合
        /// </summary>
        public static System.Collections.Generic.List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 输入端点 
        /// </summary>
        ValueNodeInput<bool?> Enable { get; set; }

        /// <summary>
        /// 工作模式
        /// </summary>
        ValueNodeInput<bool?> Mode { get; set; }

        /// <summary>
        /// 仅启动一次
        /// </summary>
        ValueNodeInput<bool?> TriggerOnce { get; set; }

        /// <summary>
        /// 定时时间输入
        /// </summary>
        ValueNodeInput<int?> Input { get; set; }

        /// <summary>
        /// 输出端点
        /// </summary>
        ValueNodeOutput<bool?> Output { get; set; }

        #endregion

        //运算
        bool isRunning = false;
        /// <summary>
        /// Read by the loop and the one-shot task; set by Dispose and reset by Load.
        /// </summary>
        bool dispose = false;
        Action<object, object> action = null;
        public override void Load()
        {
            // Clearing the flag lets a node that was disposed be loaded and run again.
            dispose = false;
            action = (x, val) =>
            {
                // While a loop runs, further value changes start nothing; the running loop picks
                // up new Input and Enable values on its next pass.
                if (isRunning)
                    return;
                if (Enable.Value.HasValue && Enable.Value.Value)//启动使能
                {
                    isRunning = true;
                    Task.Run(() =>
                    {
                        while (true)
                        {
                            int mSecond;
                            // The stop conditions are checked only before each wait. A change that
                            // arrives during the wait still lets that tick's output happen.
                            if (Enable.Value == false || !Input.Value.HasValue || dispose || Disable)
                                return;
                            mSecond = Input.Value.Value;
                            // The wait is the interval minus 10 ms, at least 1 ms. For example,
                            // 1000 gives 990 ms, 15 gives 5 ms, and 10 or less gives 1 ms.
                            Task.Delay((mSecond > 10) ? mSecond - 10 : 1).Wait();
                            // In pulse mode the output goes true and straight back to false;
                            // otherwise the output flips its value.
                            if (Mode.Value == true)
                            {
                                Output.Value = true;
                                Output.Value = false;
                            }
                            else
                            {
                                // A null output stays null, so toggling never starts from an
                                // unknown state.
                                Output.Value = Output.Value.HasValue ? !Output.Value.Value : null;
                            }
                        }
                    }).ContinueWith(t =>
                    {
                        // Clearing the guard after the loop ends lets the next Enable or Input
                        // change start a new loop.
                        isRunning = false;
                        return;
                    });
                }
            };
            //数据改变
            Assist.Subscribe(Assist.WhenAnyValue(Input, x => x.Value), action, true);
            Assist.Subscribe(Assist.WhenAnyValue(Enable, x => x.Value), action, true);
            // Each change of this input starts its own task, so quick repeated changes can queue
            // several delayed outputs.
            Assist.Subscribe(Assist.WhenAnyValue(TriggerOnce, x => x.Value), (x, val) =>
             {
                 Task.Run(() =>
                 {
                     // The one-shot path works only when Enable is not true, which keeps it from
                     // firing alongside the periodic loop.
                     if (Enable.Value == true || !Input.Value.HasValue || dispose || Disable)
                         return;
                     if ((bool?)val == true)
                     {
                         int mSecond = Input.Value.Value;
                         Task.Delay((mSecond > 10) ? mSecond - 10 : 1).Wait();
                         if (Mode.Value == true)
                         {
                             Output.Value = true;
                             Output.Value = false;
                         }
                         else
                         {
                             Output.Value = Output.Value.HasValue ? !Output.Value.Value : null;
                         }
                     }
                 });
             });
        }
        /// <summary>
        /// Running loops see the flag at their next check, so a wait already under way still
        /// finishes first.
        /// </summary>
        public override void Dispose()
        {
            dispose = true;
            base.Dispose();
        }
    }
}
