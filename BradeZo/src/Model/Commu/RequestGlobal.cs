/*
 * Keeps one process-wide list of requests and polls it on a background loop. Every 500 ms the loop
 * calls TimeoutDetect on each registered request. The constructor calls Init, so the loop starts
 * as soon as the static instance is created. Dispose stops the loop and empties the list.
 */
using BradeZo.Model.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BradeZo.Model.Commu
{
    public class RequestGlobal : IDisposable
    {
        private static RequestGlobal instance = new RequestGlobal();
        public static RequestGlobal Instance => instance;

        public void AddRequest(IRequestBase request)
        {
            RequestCollection.Add(request);
        }
        public void RemoveRequest(IRequestBase request)
        {
            RequestCollection.Remove(request);
        }

        public Global.SafeList<IRequestBase> RequestCollection { get; set; } = new Global.SafeList<IRequestBase>();

        private bool breakFlag = false;

        private Task task = null;
        private CancellationTokenSource cancellationTokenSource = null;

        public RequestGlobal()
        {
            Init();
        }

        /// <summary>
        /// A loop already created has its token cancelled before a new source is made. The token
        /// passed to Task.Run only prevents a task that has not started yet, and a running loop
        /// exits through breakFlag.
        /// </summary>
        public void Init()
        {
            breakFlag = false;
            if (task != null)
                cancellationTokenSource.Cancel();
            cancellationTokenSource = new CancellationTokenSource();
            task = Task.Run(async () =>
            {
                while (true)
                {
                    RequestCollection.Foreach(request =>
                    {
                        request.TimeoutDetect();
                    });
                    await Task.Delay(500);
                    // breakFlag is checked after each delay, so Dispose takes effect within about
                    // one 500 ms wait.
                    if (breakFlag)
                    {
                        break;
                    }
                }
            }, cancellationTokenSource.Token).ContinueWith(task =>
            {
            }, TaskContinuationOptions.NotOnCanceled);
        }
        public void Dispose()
        {
            breakFlag = true;
            cancellationTokenSource?.Cancel();
            RequestCollection.Clear();
        }
    }
}
