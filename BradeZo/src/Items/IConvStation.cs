/*
 * Declares IConvStation, which groups a list of IStation entries under one MainStation. It records
 * the IPocketLines it belongs to and links to other IConvStation objects through Relations. Single
 * is read-only, and Init is the only method. IMapAnalysisInfo keys these objects by IStation in
 * ConvStationMap.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Windows;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Items
{
    public interface IConvStation
    {
        int Idx { get; set; }
        bool Single { get; }
        IStation MainStation { get; set; }
        List<IStation> Stations { get; set; }
        IPocketLines BelongPocket { get; set; }
        List<IConvStation> Relations { get; set; }
        void Init();
    }
}
