/*
 * Debounces actions: each call to Action cancels any pending delay and starts a new one, so only
 * the last action requested within DelayTime milliseconds runs. The action runs on the WPF
 * dispatcher or directly on the continuation's thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Debugger.Model.Commu
{
    /// <summary>
    /// 【延迟执行Task】
    /// 在指定时间后执行Task，若还没到执行时间被执行则重置计时器
    /// </summary>
    public class DelayTask
    {
        /// <summary>
        /// 延迟执行内部Task
        /// </summary>
        private Task delayTask = null;

        /// <summary>
        /// 任务取消
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// 延迟时间
        /// </summary>
        public int DelayTime { get; set; } = 100;

        /// <summary>
        /// 是否在UI线程执行
        /// </summary>
        public bool IsUIThread = true;

        /// <summary>
        /// 构造方法
        /// </summary>
        public DelayTask(int delayTime = 100,bool isUIThread = true)
        {
            DelayTime = delayTime;
            IsUIThread = isUIThread;
        }

        int actionCnt = 0;

        /// <summary>
        /// 延迟执行Action
        /// </summary>
        /// <param name="action"></param>
        public void Action(Action action)
        {
            // Cancelling the previous delay marks it canceled, so the NotOnCanceled option skips
            // its continuation. For example, with a delay of 100, calls at 0 ms and 50 ms run only
            // the second action, at about 150 ms.
            if (delayTask != null) cancellationTokenSource.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            delayTask = Task.Delay(DelayTime, cancellationTokenSource.Token);

            delayTask.ContinueWith((t) =>
            {
                // Invoke blocks this continuation until the UI thread finishes the action, and
                // this branch does not catch its exceptions.
                if(IsUIThread) Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, action);
                else
                {
                    try
                    {
                        action();
                    }catch
                    {
                        Debug.Write("延迟执行线程错误！");
                        if (delayTask != null)
                        {
                            // Cancels whichever delay is currently pending, which may belong to a
                            // later call.
                            cancellationTokenSource.Cancel();
                        }
                    }
                }
            }, TaskContinuationOptions.NotOnCanceled);
        }
    }
}
