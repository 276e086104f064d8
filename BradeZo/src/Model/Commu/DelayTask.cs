/*
 * Debounces actions: each call to Action cancels the pending delay and starts a new one, so only
 * the last action of a burst runs, DelayTime milliseconds after the final call, either on the
 * application dispatcher or directly on the continuation's thread.
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace BradeZo.Model.Commu
{
    public class DelayTask
    {
        Task delayTask = null;
        CancellationTokenSource cancellationTokenSource = null;

        public int DelayTime { get; set; } = 100;
        public bool IsUIThread = true;

        int actionCnt = 0;
        public DelayTask(int delayTime = 100, bool isUIThread = true)
        {
            DelayTime = delayTime;
            IsUIThread = isUIThread;
        }
        /// <summary>
        /// Example with DelayTime 100: calls at 0 ms and 50 ms cancel the first delay, so only the
        /// action passed at 50 ms runs, near 150 ms.
        /// </summary>
        public void Action(Action action)
        {
            GlobalAsset.DelayTaskCount++;
            if (delayTask != null)
                cancellationTokenSource.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            delayTask = Task.Delay(DelayTime, cancellationTokenSource.Token);
            // NotOnCanceled keeps a cancelled delay from running its action.
            delayTask.ContinueWith(t =>
            {
                // Invoke blocks the continuation until the dispatcher has run the action.
                if (IsUIThread)
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, action);
                else
                {
                    try
                    {
                        action();
                    }
                    catch { Debug.Write($"延迟执行线程错误！");
                        if (delayTask != null)
                        {
                            cancellationTokenSource.Cancel();
                        }
                    }
                }
            }, TaskContinuationOptions.NotOnCanceled);
        }
    }
}
