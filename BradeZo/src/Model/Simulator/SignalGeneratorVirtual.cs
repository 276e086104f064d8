/*
 * Drives a simulated signal generator by stepping each signal's animation frames on a background
 * loop. Every pass, about 50 ms apart, counts down the delay of each signal's current frame and
 * marks it used when the delay runs out. Once all frames are used, the animation restarts. Every
 * second pass collects each animated signal's current trigger into a map. In DigitalTwin mode that
 * map goes out through UpdateStatusEvent over the virtual link set up in the constructor;
 * otherwise it goes straight to SignalRecv. Init starts a fresh loop and cancels any earlier one,
 * and Dispose stops it and releases the link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BradeZo.Items;
using BradeZo.Model.Commu;
using BradeZo.Model.Simulator.Commu;
using static BradeZo.Items.SignalGenerator;
using static BradeZo.Model.Global;

namespace BradeZo.Model.Simulator
{
    /// <summary>
    /// 信號燈虛擬接口
    /// </summary>
    public class SignalGeneratorVirtual : ISignalGeneratorVirtual
    {
        public string ShowText => ID.ToString();

        public Guid ID { get; set; } = Guid.Empty;

        public IVirtualCommu Commu { get; set; } = null;
        public SignalGenerator SGObject { get; set; }

        public bool Record { get; set; } = false; 

        /// <summary>
        /// cnt counts passes. The trigger block runs when cnt reaches 2, resets it to 0, and the
        /// increment below makes it 1. Triggers are therefore sent on passes 3, 5, 7 and so on,
        /// about every 100 ms.
        /// </summary>
        async Task doRunAsync(CancellationToken token)
        {
            int cnt = 0;
            while (true)
            {
                if (cnt >= 2)
                {
                    cnt = 0;
                    //trigger
                    Dictionary<int, bool> triggers = new Dictionary<int, bool>();
                    SGObject.Signals.Foreach(signal =>
                    {
                        if (signal.Animation != null)
                        {

                            // The current frame is the first one still marked NotUse. When none is
                            // left, all frames are reset and their delays reloaded so the
                            // animation loops. A signal with no frames adds no entry.
                            var next = signal.Animation.Frames.Where(x => x.NotUse)?.FirstOrDefault();
                            //如果沒有未使用的
                            if (next == null && signal.Animation.Frames.Count > 0)
                            {
                                //重頭
                                signal.Animation.Frames.Foreach(frame =>
                                {
                                    frame.NotUse = true;
                                    frame.DelayWithPrevCurrent = frame.DelayWithPrev;
                                });
                                next = signal.Animation.Frames.Where(x => x.NotUse)?.FirstOrDefault();
                            }
                            if (next != null)
                            {
                                // The map is keyed by signal number, and Dictionary.Add throws if
                                // two signals share a number.
                                triggers.Add(signal.Number, next.Trigger);
                            }
                        }
                    });
                    if(Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
                        UpdateStatusEvent?.Invoke(this, new ISignalGeneratorUpdateStatusEventArgs()
                        {
                            Triggers = triggers
                        });
                    else
                    {
                        //Sync update
                        SGObject?.SignalRecv(triggers);
                    }

                }
                //visible 
                SGObject.Signals.Foreach(signal =>
                {
                    // A reset here counts nothing down in the same pass, so a restarted animation
                    // begins ticking on the next pass.
                    if (signal.Animation != null)
                    {
                        //是否有正在跑的
                        var runing = signal.Animation.Frames.Where(x => x.NotUse)?.FirstOrDefault();
                        //如果沒有未使用的
                        if (runing == null && signal.Animation.Frames.Count > 0)
                        {
                            //重頭
                            signal.Animation.Frames.Foreach(frame =>
                            {
                                frame.NotUse = true;
                                frame.DelayWithPrevCurrent = frame.DelayWithPrev;
                            });
                        }
                        else
                        {
                            //減延遲 啟用
                            //有還在跑的     
                            if (runing != null)
                            {
                                if (runing.DelayWithPrevCurrent > 0)
                                {
                                    // Each pass removes 0.05 × SimulatorRate. With rate 2, a frame
                                    // whose delay is 0.3 loses 0.1 per pass and is marked used on
                                    // the third pass. The next unused frame then becomes current.
                                    runing.DelayWithPrevCurrent -= (50.0 * Global.Instance.SimulatorRate / 1000.0);
                                }
                                if (runing.DelayWithPrevCurrent <= 0)
                                    runing.NotUse = false;
                            }
                        }
                    }
                });
                cnt++;
                // The flag and the token of this run are the exits. They are checked before the
                // delay, so Dispose stops the loop within one pass.
                if (breakFlag || token.IsCancellationRequested)
                    break;
                await Task.Delay(50);
            }
        }
        /// <summary>
        /// Init and Dispose share these three fields. Init replaces the token source each time, so
        /// each loop watches only its own token.
        /// </summary>
        Task keepTask = null;
        CancellationTokenSource cancellationTokenSource = null;
        bool breakFlag = false;
        public SignalGeneratorVirtual(SignalGenerator simTarget)
        {
            SGObject = simTarget;
  
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                // The virtual link is built around the loopback server that VirtualHelper finds or
                // creates for this generator's first medium.
                var (commu, devInfo) = VirtualHelper.ConfigVirtualCommu(SGObject);
                if (Commu == null)
                    Commu = new VirtualCommu(this, simTarget, commu, devInfo);
            }
            Init();

        }
        public void Init()
        {
            // A loop counts as running if one was started and Dispose has not set breakFlag since.
            // Only then is this object unregistered before registering again, because Dispose
            // already unregisters it.
            bool wasRunning = keepTask != null && !breakFlag;
            breakFlag = false;
            // The old loop is not awaited. It exits at its own next token check.
            if (keepTask != null)
                cancellationTokenSource.Cancel();
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                var map = Commu.Commu.GetEventMap<ISignalGeneratorVirtual>();
                if(map != null)
                {
                    if (wasRunning)
                        map.Unregister?.Invoke(this);
                    map.InnerRegister(this);
                }
            }
           
            cancellationTokenSource = new CancellationTokenSource();
            var token = cancellationTokenSource.Token;
            keepTask = Task.Run(() => doRunAsync(token), token);
        }

        public event ISignalGeneratorVirtual.UpdateStatusEventHandler UpdateStatusEvent;

        /// <summary>
        /// Unregistering and disposing the link happen only in DigitalTwin mode, which is where the
        /// link was set up. Setting breakFlag makes a later Init treat the generator as not
        /// running.
        /// </summary>
        public void Dispose()
        {
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
            {
                var map = Commu.Commu.GetEventMap<ISignalGeneratorVirtual>();
                map?.Unregister?.Invoke(this);
            }
            if (Global.Instance.SimulatorMode == Global.SimulatorModeEnum.DigitalTwin)
                Commu?.Dispose();
            breakFlag = true;
            cancellationTokenSource?.Cancel();
        }

        public Action<ICommuOwner, ICommuMedia> ConnecttedCallback { get; set; } = new Action<ICommuOwner, ICommuMedia>((owner, media) => { });

        public Action<ICommuOwner, ICommuMedia> DisconnecttedCallback { get; set; } = new Action<ICommuOwner, ICommuMedia>((owner, media) => { });
        public SafeListObserverable<ICommuMedia> Commus { get; set; } = new SafeListObserverable<ICommuMedia>();
    }

    public static class RandomExtensions
    {
        /// <summary>
        /// Scales the [0, 1) draw into [minValue, maxValue). With 2 and 5, a draw of 0.5 gives 0.5
        /// × 3 + 2 = 3.5.
        /// </summary>
        public static double NextDouble(this Random random, double minValue, double maxValue)
        {
            return random.NextDouble() * (maxValue - minValue) + minValue;
        }
    }
}
