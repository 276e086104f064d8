using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DalmeTo
{
    public class DelayTask
    {
        public int DelayTime { set; get; } = 100;
        public bool IsUIThread = true;
        int actionCnt = 0;
        public DelayTask(int delayTime = 100, bool isUIThread = true)
        {
            DelayTime = delayTime;
            IsUIThread = isUIThread;
        }
        private Task delayTask = null;
        private CancellationTokenSource cancellationTokenSource = null;
        public void Cancel()
        {
            if (delayTask != null)
                cancellationTokenSource?.Cancel();
        }
        /// <summary>
        /// Each call cancels the pending delay, so only the last action within DelayTime ms runs.
        /// With 100 ms, calls at 0 and 60 ms run only the second one, near 160 ms.
        /// </summary>
        public void Action(Action action)
        {
            if (delayTask != null)
                cancellationTokenSource?.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            delayTask = Task.Delay(DelayTime, cancellationTokenSource.Token);
            // NotOnCanceled skips superseded delays. Once the continuation runs, Cancel no longer
            // stops it.
            delayTask.ContinueWith((t) =>
            {
                // When Application.Current is null, the action is dropped.
                if (IsUIThread)
#if WINDOWS
                    Application.Current?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);
#else
                    { } // the net8.0 build has no WPF Application: Application.Current would be null
#endif
                else
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Debug.Write("延迟执行线程错误！");
                        if (delayTask != null)
                            cancellationTokenSource.Cancel();
                    }
                }
            }, TaskContinuationOptions.NotOnCanceled);
        }
    }
}
