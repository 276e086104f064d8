/*
 * Stores a distance known for one AGV between two object-typed marks.
 */
namespace DalmeTo
{
    public interface INavigationKnownDistance
    {
        public IAgv Agv { get; set; }
        public double Distance { get; set; }

        //可能是点或者路径
        public object StartMark { get; set; }
        public object EndMark { get; set; }
    }
}
