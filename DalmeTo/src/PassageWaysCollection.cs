/*
 * Holds one shared, process-wide SmartArray of IPassageWays behind a static Instance created with
 * the class; the array property stays settable, so it can be replaced.
 */
namespace DalmeTo
{
    public class PassageWaysCollection
    {
        private static PassageWaysCollection instance = new PassageWaysCollection();
        public static PassageWaysCollection Instance
        {
            get { return instance; }
        }
        public SmartArray<IPassageWays> Collections { get; set; } = new SmartArray<IPassageWays>();
    }
}
