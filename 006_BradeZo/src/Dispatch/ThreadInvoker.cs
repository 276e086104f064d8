using System.Windows;
using System.Windows.Threading;

namespace BradeZo.Dispatch
{
    /// <summary>
    /// Hands work to the UI thread, whose dispatcher MainWindow registers with InitDispatcher.
    /// </summary>
    public class ThreadInvoker
    {
        public static ThreadInvoker Instance { get; } = new ThreadInvoker();

        private Dispatcher dispatcher;

        /// <summary>Takes the calling thread's dispatcher as the UI thread's.</summary>
        public void InitDispatcher()
        {
            dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Queues the action on the UI thread; the task ends when it has run. With no UI thread
        /// (no application), the action runs at once on the calling thread.
        /// </summary>
        public Task RunByUiThread(Action action)
        {
            var ui = dispatcher ?? Application.Current?.Dispatcher;
            if (ui == null)
            {
                action();
                return Task.CompletedTask;
            }
            return ui.InvokeAsync(action).Task;
        }
    }
}
