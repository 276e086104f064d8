/*
 * Declares a named event that owns a list of IOs, and a collection of such events shared through a
 * static Instance that is set once by its initializer and has no setter.
 */
using static BradeZo.Model.Global;
using BradeZo.Model.Rule;
using BradeZo.Viewer.View;

namespace BradeZo.Model.Event
{
    public class DEvent:IDEvent
    {
        public string Name { get; set; }
        public SafeList<IDEventIO> IOs { get; set; }=new SafeList<IDEventIO>();
    }
    public class DEventCollection
    {
        private static DEventCollection instance = new DEventCollection();
        public static DEventCollection Instance
        {
            get=>instance;
        }

        public SafeList<DEvent> DEvents { get; set; } = new SafeList<DEvent>();
    }
}
