/*
 * Simulates an AGV arriving at a station in cargo-gathering mode, with two station flags deciding
 * whether the AGV is unloaded, loaded or both. With GetAllCargos, the station's consumption
 * requirements are registered through PlaceNeedArea, then the AGV's first cargo area is moved into
 * the station's first area. With SendAllCargos, cargo is taken from the areas named by produce
 * entries, then any cargo the station does not consume is taken from all its areas. Both passes
 * place the items on the AGV's first cargo area. Unloading runs before loading.
 */
using Newtonsoft.Json;
using AvalonDock.Layout;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Modules.Property;
using BradeZo.Modules.Recorder;
using BradeZo.Viewer.View;
using System.Linq;
using System.Windows;
using System.Text.Json;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System;
using Microsoft.Win32;
#pragma warning disable CS1591


namespace BradeZo.Items
{
    /// <summary>站點</summary>
    public partial class Station: Item,IStation,ReparseObject
    {


        #region 攬貨模式模擬

        public void SimAgvArrival(IAgv agv, IStation _station)
        {
            var station = _station as Station;

            //攬貨模式将agv上面所有东西卸掉
            if (station.GetAllCargos)
            {
                if (agv.CargoAreas?.Count > 0)
                {
                    // Produce entries that also consume take priority: when at least one exists,
                    // only their consume lists are registered and the station's plain consume
                    // infos are ignored.
                    if (station.Sim_ProduceCargoInfos?.Infos?.Any(y => y.ConsumeInfos?.Count > 0) == true)
                    {
                        //如果这个站点上有produce，那就需要放的东西作为需求进行放置
                        var target = station.Sim_ProduceCargoInfos?.Infos?.Where(y => y.ConsumeInfos?.Count > 0).ToList();

                        foreach (var need in target)
                            PlaceNeedArea(station, agv, need.ConsumeInfos);
                    }
                    else if (station.Sim_ConsumeInfos?.Infos?.Count > 0)
                    {
                        //否则就当作need进行处理
                        foreach (var need in station.Sim_ConsumeInfos?.Infos)
                            PlaceNeedArea(station, agv, need.ConsumeInfos);
                    }

                    // Only the AGV's first cargo area is transferred, and it always goes to the
                    // station's first area.
                    var source = agv.CargoAreas?.FirstOrDefault();
                    API.MoveToOtherArea(source, station.CargoAreas?.FirstOrDefault());
                }
            }

            if (station.SendAllCargos)
            {
                if (station.Sim_ProduceCargoInfos?.Infos?.Count > 0)
                {
                    // Flattens the ProduceInfos of every produce entry so each one can be matched
                    // to a station area by its PlaceArea name.
                    var produceInfos = station.Sim_ProduceCargoInfos.Infos.SelectMany(x => x.ProduceInfos)
                        .ToList();
                    foreach (var produceInfo in produceInfos)
                    {
                        // Areas are matched by exact name; when none matches, list stays null and
                        // this produce entry is skipped.
                        var area = station.CargoAreas
                            .Where(x => x.Name == produceInfo.PlaceArea)
                            .FirstOrDefault();

                        // Sorting on "is not IContainer" puts containers first because false
                        // orders before true, e.g. [loose A, container C, loose B] becomes [C, A,
                        // B].
                        var list = area != null
                            ? API.GetAll(area)
                                .OrderBy(x => x is not IContainer)
                                .ToList() : null;
                        if (list != null)
                        {
                            foreach (dynamic cargo in list)
                            {
                                // Loose cargo with zero or negative quantity is skipped;
                                // containers are taken whatever their quantity.
                                if (cargo.Quanlity > 0 || (cargo is IContainer))
                                {
                                    var name = (string)cargo.Info.Name;
                                    // Requests the full reported quantity of that name; a null
                                    // result places nothing.
                                    dynamic cargoResult = API.CargoTakeInner(area, name, (double)cargo.Quanlity);
                                    if (cargoResult != null)
                                    {
                                        // A container moves whole, while loose cargo is re-created
                                        // on the AGV by name and quantity; if the AGV has no cargo
                                        // area, nothing is placed.
                                        var container = cargoResult as IContainer;
                                        if (container != null)
                                        {
                                            var agvArea = agv.CargoAreas?.FirstOrDefault();
                                            agvArea?.ContainerPlace(container as Container);
                                        }
                                        else
                                        {
                                            var agvArea = agv.CargoAreas?.FirstOrDefault();
                                            agvArea?.CargoPlace((string)cargoResult.Info.Name, (double)cargoResult.Quanlity);
                                        }
                                    }
                                    // Copies the station's pallet angle to the AGV when its cargo
                                    // areas still report empty after the placement attempt.
                                    if (agv.CargoAreas.IsEmpty())
                                        agv.CargoPalletAngle = station.CargoPalletAngle;
                                }
                            }
                        }
                    }
                }

                if (!station.CargoAreas.IsEmpty())
                {
                    // Builds the names the station consumes, from produce entries and plain
                    // consume infos, so those cargos stay on the station; duplicates are harmless
                    // because the list is only used for Contains.
                    var dics = station.Sim_ProduceCargoInfos.Infos.SelectMany(x => x.ConsumeInfos).Select(x => x.CargoName).ToList();
                    dics.AddRange(station.Sim_ConsumeInfos.Infos.SelectMany(x => x.ConsumeInfos).Select(x => x.CargoName).ToList());

                    foreach (var area in station.CargoAreas)
                    {
                        // Every station area is scanned here, not only produce areas, again with
                        // containers first.
                        var list = API.GetAll(area).OrderBy(x => x is not IContainer).ToList();
                        foreach (dynamic cargo in list)
                        {
                            // Same positive-quantity-or-container rule as the first pass, plus the
                            // cargo name must not be one the station consumes.
                            if (dics.Contains(cargo.Info.Name) == false && (cargo.Quanlity > 0 || cargo is IContainer))
                            {
                                var name = (string)cargo.Info.Name;
                                dynamic result = API.CargoTakeInner(area, name, (double)cargo.Quanlity);
                                if (result != null)
                                {
                                    var container = result as IContainer;
                                    if (container != null)
                                    {
                                        var agvArea = agv.CargoAreas?.FirstOrDefault();
                                        agvArea?.ContainerPlace(container as Container);
                                    }
                                    else
                                    {
                                        var agvArea = agv.CargoAreas?.FirstOrDefault();
                                        agvArea?.CargoPlace((string)result.Info.Name, (double)result.Quanlity);
                                    }
                                }
                                // Same pallet-angle rule as in the first pass.
                                if (agv.CargoAreas.IsEmpty())
                                    agv.CargoPalletAngle = station.CargoPalletAngle;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
