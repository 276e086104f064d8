/*
 * Drives a boolean output from a MicroTimer, either toggling it or pulsing it each time the timer
 * elapses. The constructor creates the timer and stores OnTimedEvent in tickEvent. Load subscribes
 * one handler to both Enable and Interval, and that handler starts or stops the timer and sets its
 * period. Every attach and detach in Load and Dispose uses the single delegate held in tickEvent.
 * Dispose detaches it and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    public class HighPrecisionTimerNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }
        private ValueNodeInput<bool?> Enable { get; set; }
        private ValueNodeInput<bool?> Mode { get; set; }
        private ValueNodeInput<double?> Interval { get; set; }
        private ValueNodeOutput<bool?> Output { get; set; }

        private Stopwatch sw = new Stopwatch();
        private MicroTimer.MicroTimerElapsedEventHandler tickEvent = null;
        private MicroTimer microTimer = null;
        private Action<object, object> action = null;
        public HighPrecisionTimerNode() : base()
        {
            Helper = Assist.Append(new(), "比普通定时器更消耗CPU周期。注意，过小的间隔时间，将带来较大的CPU消耗，请合理设置定时器周期").ToString();
            this.Enable = new ValueNodeInput<bool?>()
            {
                Name = "使能",
                Editor = new EditorCheckBoxVM(),
                Helper = Assist.Append(new(), "True:启动当前功能块 False:暂停当前功能块").ToString()
            };
            this.Enable.Value = false;
            this.Mode = new ValueNodeInput<bool?>()
            {
                Name = "翻转/脉冲(勾选)",
                Editor = new EditorCheckBoxVM(),
                ExpertEndpoint = true,
                Helper = Assist.Append(new(), "True:每次计时到达，翻转输出引脚的布尔值 False:每次计时到达时，输出引脚跃迁至True，随后回复成False").ToString()
            };
            this.Enable.Value = false;
            this.Interval = new ValueNodeInput<double?>()
            {
                Name = "间隔(毫秒)",
                Editor = new EditorTextBoxVM(),
                Helper = Assist.Append(new(), "设置定时器工作时间，单位毫秒。注意，为了系统性能，设定值应大于10毫秒，否则系统也将保持最低10毫秒的工作周期").ToString()
            };
            // The default period is 1000 ms. It reaches the timer only through the Interval
            // handler in Load, which converts it and applies the 10 ms floor.
            this.Interval.Value = 1000;
            this.Output = new ValueNodeOutput<bool?>()
            {
                Name = "输出",
                Editor = null,
                Helper = Assist.Append(new(), "定时器输出引脚，根据模式不同，输出引脚的输出方式也不同。").ToString()
            };
            Output.Value = false;

            tickEvent = OnTimedEvent;
            microTimer = new MicroTimer();

            InputsAdd(Mode);
            InputsAdd(Enable);
            InputsAdd(Interval);
            OutputsAdd(Output);
        }

        /// <summary>
        /// Runs on each timer elapse. With Mode true, Output is set to true and then straight back
        /// to false, a pulse that subscribers to Output see as two changes. With Mode false or
        /// null, Output toggles, and a null Output stays null because ! on a bool? keeps null.
        /// </summary>
        private void OnTimedEvent(object sender, MicroTimerEventArgs timerEventArgs)
        {
            var mode = Mode.Value;
            if (mode.GetValueOrDefault())
            {
                Output.Value = true;
                Output.Value = false;
            }
            else
            {
                Output.Value = !Output.Value;
            }
        }
        public override void Load()
        {
            action = (obj, val) =>
            {
                if (obj == Enable && val != null)
                {
                    // The handler is removed before it is added, so a repeated true cannot attach
                    // it twice, which would make two toggles per tick and leave Output unchanged.
                    if ((bool)val)
                    {
                        microTimer.MicroTimerElapsed -= tickEvent;
                        microTimer.MicroTimerElapsed += tickEvent;
                        microTimer.Enabled = true;
                        microTimer.Start();
                    }
                    else
                    {
                        // False detaches the handler before stopping the timer, so no further
                        // ticks reach Output. A null Enable is ignored and leaves the timer as it
                        // is.
                        microTimer.MicroTimerElapsed -= tickEvent;
                        microTimer.Enabled = false;
                        microTimer.Stop();
                    }
                }
                else if (obj == Interval && Interval.Value.HasValue)
                {
                    // Milliseconds, raised to at least 10, times 1000, floored, e.g. 12.5 ms gives
                    // 12500. Fractions below one thousandth of a millisecond are dropped.
                    microTimer.Interval = (long)Math.Floor(Math.Max(Interval.Value.Value, 10.0) * 1000.0);
                }
            };
            Assist.Subscribe(Assist.WhenAnyValue(Interval, x => x.Value), action, true);
            Assist.Subscribe(Assist.WhenAnyValue(Enable, x => x.Value), action, true);
        }
        public override void Dispose()
        {
            microTimer.MicroTimerElapsed -= tickEvent;
            microTimer.Enabled = false;
            microTimer.Stop();
            base.Dispose();
        }
        public static new NodeSort MainType { get; set; } = new TimeNodeType();
        public static new string NameDefine { get; set; } = "高精度定时器(高CPU)";
        public static new string FIcon { get; set; } = "\ue635";
        public static new int SortIndex { get; set; } = 2;
        public static new List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
