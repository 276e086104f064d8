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
        /// Runs the action on the UI thread: at once when the caller is the UI thread (or there is
        /// none, with no application), returning after it has run; from any other thread it is
        /// queued on the dispatcher without waiting, and the task ends when it has run.
        /// </summary>
        public Task RunByUiThread(Action action)
        {
            var ui = dispatcher ?? Application.Current?.Dispatcher;
            if (ui != null && !ui.CheckAccess())
                return ui.InvokeAsync(action).Task;
            action();
            return Task.CompletedTask;
        }
    }
}
