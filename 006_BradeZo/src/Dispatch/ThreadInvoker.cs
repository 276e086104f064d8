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
        /// Runs the action on the UI thread and returns once it has run: at once when the caller
        /// is the UI thread (or there is none, with no application), otherwise through the
        /// dispatcher, waiting for it.
        /// </summary>
        public Task RunByUiThread(Action action)
        {
            var ui = dispatcher ?? Application.Current?.Dispatcher;
            if (ui == null || ui.CheckAccess())
                action();
            else
                ui.Invoke(action);
            return Task.CompletedTask;
        }
    }
}
