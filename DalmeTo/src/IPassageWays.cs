/*
 * Extends pocket lines with two gates, each with its own parking stations and ordered station
 * list, suffixed 1 and 2.
 */
using System.Collections.Generic;

namespace DalmeTo
{
    public interface IPassageWays: IPocketLines
    {
        public IStation Gate1 { get; set; }
        public List<IStation> GateParking1 { get; set; }
        public SmartArray<IStation> OrderStations1 { get; set; } 


        public IStation Gate2 { get; set; }
        public List<IStation> GateParking2 { get; set; }
        public SmartArray<IStation> OrderStations2 { get; set; } 
    }
}
