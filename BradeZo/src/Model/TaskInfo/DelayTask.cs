/*
 * Debounces an action: each call to Action restarts a delay of DelayTime milliseconds, and the
 * action runs only if no newer call arrives before the delay ends. It runs either through the WPF
 * dispatcher or, when IsUIThread is false, on the continuation's own thread, where exceptions are
 * caught and logged.
 */
#define DEBUG
using static BradeZo.Model.Global;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace BradeZo.Model.TaskInfo
{
    public class DelayTask
    {
        private System.Threading.Tasks.Task delayTask = null;
        private System.Threading.CancellationTokenSource cancellationTokenSource = null;
        public int DelayTime { get; set; } =100;

        public bool IsUIThread = true;

        private int actionCnt = 0;
        public DelayTask(int delayTime=100,bool isUIThread=true)
        {
            DelayTime = delayTime;
            IsUIThread = isUIThread;
        }

        public void Action(Action action)
        {
            GlobalAsset.DelayTaskCount++;
            // Cancelling the previous delay makes its task end as cancelled, so its NotOnCanceled
            // continuation is skipped. With DelayTime 100, calls at 0 ms and 50 ms give a single
            // run near 150 ms.
            if (delayTask != null) cancellationTokenSource.Cancel();
            cancellationTokenSource = new System.Threading.CancellationTokenSource();

            delayTask = System.Threading.Tasks.Task.Delay(DelayTime,cancellationTokenSource.Token);
            delayTask.ContinueWith((t) =>
            {
                if (IsUIThread)
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);
                else
                {
                    try
                    {
                        action.Invoke();
                    }
                    catch
                    {
                        Debug.Write("延迟执行线程错误！");
                        if (delayTask != null)
                        {
                            cancellationTokenSource.Cancel();
                        }
                    }
                }
            },System.Threading.Tasks.TaskContinuationOptions.NotOnCanceled);
            
        }
    }
}
