/*
 * Pairs an AGV with a long lock priority.
 */
namespace DalmeTo
{
    public interface ISLock
    {
        public long LockPriority { get; set; }
        public IAgv Agv { get; set; }

    }
}
