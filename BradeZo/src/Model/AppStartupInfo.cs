/*
 * Holds one shared, settable string array, Args, which stays null until something assigns it.
 */
namespace BradeZo.Model
{
    public class AppStartupInfo
    {
        public static AppStartupInfo Instance => instance;
        static AppStartupInfo instance = new AppStartupInfo();

        public string[] Args { get; set; } = null;
    }
}
