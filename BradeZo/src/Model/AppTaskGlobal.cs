/*
 * A process-wide singleton list of registered AppTask objects; GetAppTask returns the first task
 * with the given name, or null.
 */
using System.Linq;

namespace BradeZo.Model
{
    public class AppTaskGlobal
    {
        public Global.SafeList<AppTask> Tasks { get; set; } = new Global.SafeList<AppTask>();
        private static AppTaskGlobal instance = new AppTaskGlobal();
        public static AppTaskGlobal Instance => instance;
        public AppTask GetAppTask(string name)
        {
            return Tasks.Where(x => x.Name == name).FirstOrDefault();
        }
    }
}
