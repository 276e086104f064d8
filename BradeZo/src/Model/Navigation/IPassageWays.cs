/*
 * A pocket-lines group with two gates. Each side has its own gate station, gate parking stations
 * and ordered station array. These sit beside the single Gate, GateParking and OrderStations
 * inherited from IPocketLines.
 */
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;

namespace BradeZo.Model.Navigation
{
    public interface IPassageWays : IPocketLines, IDisposable
    {
        Interface.IStation Gate1 { get; set; }
        List<Interface.IStation> GateParking1 { get; set; }
        RouteHelper.SmartArray<Interface.IStation> OrderStations1 { get; set; }


        Interface.IStation Gate2 { get; set; }
        List<Interface.IStation> GateParking2 { get; set; }
        RouteHelper.SmartArray<Interface.IStation> OrderStations2 { get; set; }
    }
}
