/*
 * Coordinates access to a chain of linked warehouse elevator stations so that one route at a time
 * can use the elevator. An elevator station passes each request to a control station at one end of
 * the chain. That station orders the chain by numeric floor, reserves the elevator for a route,
 * and reports success only once the car is idle at the requested floor. In virtual simulator mode
 * a background task moves the car one floor at a time toward its target.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View; 
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Items;

public partial class Station
{ 
    /// <summary>
    /// Returns true only when the car is idle at testSta's position in the ordered chain, and
    /// reserves it for route. Otherwise it returns false, which callers must treat as "retry
    /// later".
    /// </summary>
    public bool ElevatorControl(Station testSta, IRoute route)
    {
        // Serialises concurrent callers that read and write the reservation, target and index
        // fields.
        lock (_lockElevatorLock)
        {
            if (BelongRoute != null && !ElevatorRunning)
            {
                // When the car is idle and no route touching the ordered stations still has
                // UseRatio below EndRatio, the reservation is released.
                if (BelongRoute?.Routes?.Where(x => ((IEnumerable<IStation>)OrderElevatorStas).Contains(x.InStation) || ((IEnumerable<IStation>)OrderElevatorStas).Contains(x.OutStation))?.Count(x => x.UseRatio < x.EndRatio) == 0)
                {
                    BelongRoute = null;
                }
            }

            // A live reservation held by a route other than this one or its clone blocks the
            // request.
            if (BelongRoute?.Empty == false && BelongRoute != null && !BelongRoute.EqualsWithCloneFrom(route))
            {
                return false;
            }

            IsMainElevatorStation = true;
            if (OrderElevatorStas == null)
            {
                // Chain ends are elevators with exactly one distinct elevator neighbour besides
                // themselves.
                var mainElevators = ElevatorStas.Where(x => x.RelationStations.Distinct().Where(y => y != x && ((Station)y).IsWareHouseElevator).Count() == 1).ToList();
                if (mainElevators.Count == 2)
                {
                    var mainNetwork = mainElevators.Select(x => x.Network).ToList();
                    var networkIndex0 = Global.Instance.WareHouseNetworks.IndexOf(mainNetwork[0]);
                    var networkIndex1 = Global.Instance.WareHouseNetworks.IndexOf(mainNetwork[1]);
                    // Picks the end whose network sits later in WareHouseNetworks. On equal
                    // indexes, mainElevators[1] is chosen.
                    var mainSta = networkIndex0 > networkIndex1 ? mainElevators[0] : mainElevators[1];

                    List<Station> stas = new List<Station> { (Station)mainSta };
                    GetOrderElevatorStas(stas, mainSta);
                    // Stations whose floor is not numeric are dropped; floors "3", "1", "2" end up
                    // ordered 1, 2, 3, so the index is the floor rank.
                    stas = stas.Where(x => x.WareHouseFloor.isNumber()).OrderBy(x => Convert.ToDouble(x.WareHouseFloor)).ToList();
                    OrderElevatorStas = stas;
                }
            }

            var index = OrderElevatorStas.IndexOf(testSta);

            // The car is already here and idle, so the route takes it now.
            if (index == CurrentOrderElevatorStasIndex && !ElevatorRunning)
            {
                BelongRoute = route;
                return true;
            }
            else if (index != CurrentOrderElevatorStasIndex || ElevatorRunning)
            {
                if ((Global.Instance.SimulatorEnable && Global.Instance.SimulatorMode == Global.SimulatorModeEnum.Virtual))
                {
                    if (!ElevatorRunning)
                    {
                        if (SetElevatorRunning(true))
                        {
                            // The target is unchanged, so the reservation and target are left as
                            // they are.
                            if (TargetElevatorStasIndex == index)
                            {
                                //避免重入
                            }
                            else
                            {
                                BelongRoute = route;
                                TargetElevatorStasIndex = index;
                            }
                        }
                    }

                    if (ElevatorSimTask == null)
                    {
                        // Started once and shared across calls; it ends and clears itself when the
                        // simulator is disabled.
                        ElevatorSimTask = Task.Run(async () =>
                        {
                            int cnt = 0;
                            while (true)
                            {
                                try
                                {
                                    if (Global.Instance.SimulatorEnable == false)
                                    {
                                        ElevatorSimTask = null;
                                        break;
                                    }
                                    if (ElevatorRunning)
                                    {
                                        // Arrival resets the target to -1 and stops the car, which
                                        // lets the next call at this index succeed.
                                        if (TargetElevatorStasIndex == CurrentOrderElevatorStasIndex)
                                        {
                                            TargetElevatorStasIndex = -1;
                                            SetElevatorRunning(false);
                                        }
                                        else
                                        {
                                            // cnt counts 500 ms ticks: the first step happens on
                                            // the third tick, then every second tick, so the car
                                            // moves about one floor per second.
                                            if (cnt >= 2)
                                            {
                                                cnt = 0;
                                                if (TargetElevatorStasIndex < CurrentOrderElevatorStasIndex)
                                                {
                                                    CurrentOrderElevatorStasIndex--;
                                                }
                                                else if (TargetElevatorStasIndex > CurrentOrderElevatorStasIndex)
                                                {
                                                    CurrentOrderElevatorStasIndex++;
                                                }
                                            }

                                            cnt++;
                                        }
                                    }
                                    Debug.WriteLine(CurrentOrderElevatorStasIndex);
                                    await Task.Delay(500);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        });
                    }
                }
                // A request that triggered or is waiting on movement reports false until the car
                // has arrived.
                return false;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Walks the chain from start, appending the single unvisited elevator neighbour each time. It
    /// stops when there are none, or more than one.
    /// </summary>
    public void GetOrderElevatorStas(List<Station> stas, IStation start)
    {
        var r = start.RelationStations.Distinct().Where(x => x != start &&
                                              !((IEnumerable<IStation>)stas).Contains(x) &&
                                              ((Station)x).IsWareHouseElevator).ToList();
        if (r.Count == 1)
        {
            var ele = (Station)r[0];
            stas.Add(ele);
            GetOrderElevatorStas(stas, ele);
        }
    }

    /// <summary>
    /// Entry point for an elevator station. It delegates to the chain's control station, passing
    /// itself as the requested floor.
    /// </summary>
    public bool ElevatorInterface(IRoute route)
    {
        //首先判断是否为电梯，是否已经被记录
        if (IsWareHouseElevator)
        {
            if (ControlSta == null)
            {
                //查到最顶层的作为那个控制站
                var mainElevators = ElevatorStas.Where(x => x.RelationStations.Distinct().Where(y => y != x && ((Station)y).IsWareHouseElevator).Count() == 1).ToList();
                // Without exactly two chain ends, ControlSta stays null and the call returns
                // false; the lookup is tried again on the next call.
                if (mainElevators.Count == 2)
                {
                    var mainNetwork = mainElevators.Select(x => x.Network).ToList();
                    var networkIndex0 = Global.Instance.WareHouseNetworks.IndexOf(mainNetwork[0]);
                    var networkIndex1 = Global.Instance.WareHouseNetworks.IndexOf(mainNetwork[1]);
                    var mainSta = networkIndex0 > networkIndex1 ? mainElevators[0] : mainElevators[1];
                    this.ControlSta = (Station)mainSta;
                }
            }
            if (ControlSta != null)
                return ControlSta.ElevatorControl(this, route);
        }
        return false;
    }

    /// <summary>
    /// 电梯控制站
    /// </summary>
    public Station ControlSta { get; set; }
}
