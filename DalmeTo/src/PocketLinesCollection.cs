/*
 * Holds one shared, process-wide SmartArray of IPocketLines behind a static Instance created with
 * the class; the array property stays settable, so it can be replaced.
 */
namespace DalmeTo
{
    public class PocketLinesCollection
    {
        private static PocketLinesCollection instance = new PocketLinesCollection();
        public static PocketLinesCollection Instance
        {
            get { return instance; }
        }
        public SmartArray<IPocketLines> Collections { get; set; } = new SmartArray<IPocketLines>();
    }
}
