namespace DalmeTo
{
    public class PassageWaysCollection
    {
        private static PocketLinesCollection instance = new PocketLinesCollection();
        public static PocketLinesCollection Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// The public setter lets callers replace the whole list outright.
        /// </summary>
        public SmartArray<IPassageWays> Collections { get; set; } = new SmartArray<IPassageWays>();
    }
}
