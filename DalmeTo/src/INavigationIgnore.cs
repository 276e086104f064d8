/*
 * Records an AGV with a timestamp and object-typed start and end marks.
 */
using System;

namespace DalmeTo
{
    public interface INavigationIgnore
    {
        public IAgv Agv { get; set; }
        public DateTime RecordTime { get; set; }

        //可能是点或者路径
        public object StartMark { get; set; }
        public object EndMark { get; set; }
        
        
    }


}
