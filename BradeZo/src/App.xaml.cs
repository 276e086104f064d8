using System.Windows;

namespace BradeZo
{
    /// <summary>
    /// The shell's start: App.xaml opens MainWindow and holds the theme and localisation dictionaries.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// A project path on the command line (e.g. from a double-clicked .rpj file) is opened by
        /// MainWindow once it has loaded; with no arguments Args stays null.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
                BradeZo.Model.AppStartupInfo.Instance.Args = e.Args;
        }
    }
}
