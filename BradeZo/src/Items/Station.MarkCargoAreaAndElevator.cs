/*
 * Station members for marker values, the enable state, station-type membership, per-cargo-area
 * settings, lock-area calculation and elevator queries. The four cargo-area info lists are padded
 * against the cached cargoAreasName. AllLoaded resolves the loaded names into control areas and
 * cargo areas, copies the stored settings onto those cargo areas, and then calls CalcLockAreas.
 * CalcLockAreas rebuilds this station's AreaLocks and its entries in
 * RouteHelper.AreaLockCollections, and it runs again whenever CargoPalletAngle changes. The
 * elevator methods work over OrderElevatorStas and ElevatorStas, which are assigned outside this
 * code.
 */
using Newtonsoft.Json;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using static BradeZo.Model.Interface.IMarkPoint;
using static BradeZo.Model.Interface.StationType;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Items
{
    public partial class Station : Item, IStation
    {
        /// <summary>
        /// The getter ignores the stored realCoordinate field and recomputes the point each time:
        /// Dot and Coordinate are converted to a dot coordinate, then to world space. The setter
        /// only stores the field, so a value that is set is not what a later read returns.
        /// </summary>
        public override Point RealCoordinate
        {
            get
            {
                Point p = DotInfoHelper.ConvertToDotCoordinate(Dot, Coordinate);

                return API.ToWorldPoint(p);
            }
            set
            {
                realCoordinate = value;
                // Paths are re-anchored to View.KeyPoint, not to the assigned value, and only when
                // accurate positioning is on.
                if (Global.Instance.AccuratePositioning)
                {


                    this.PathInfos.Foreach(new Action<IOnPathInfo>((path) => //与该站点相关状态的路线包含的其他状态一起修正
                    {
                        if (path.InStation == this)
                        {
                            var t = path.Path.StationInfos.Where(x => x.StationModel == this).FirstOrDefault();
                            if (t.RelationType == DalmeTo.RelationTypeEnum.StartPoint) //如果和起点相关
                                path.Path.SetStartPoint(this.View.KeyPoint);
                            else if (t.RelationType == DalmeTo.RelationTypeEnum.EndPoint) //如果和终点相关
                                path.Path.SetEndPoint(this.View.KeyPoint);
                        }
                    }));


                }
                OnPropertyChanged("RealCoordinate");
            }
        }

        /// <summary>
        /// With no view attached, this returns the NaN point instead of throwing.
        /// </summary>
        public Point Position => this.View == null ? CoreHelper.PointNaN : this.View.KeyPoint;


        /// <summary>
        /// Like Position, this is NaN when no view is attached.
        /// </summary>
        public double Radian => this.View == null ? Double.NaN : this.View.Radian;


        [Copiable(true, false)]
        public MarkPointValueTypeEnum MarkPointValueType { get; set; }
        [Copiable(true, false)]
        public MarkPointTypeEnum MarkPointType { get; set; }

        /// <summary>
        /// Only the view's colours react to this flag; the setter does nothing else.
        /// </summary>
        public bool StaEnable
        {
            get => staEnable;
            set
            {
                staEnable = value;
                var vstaion = this.View as StationView;
                // The else belongs to the inner if, so both branches run only when the view is a
                // StationView.
                if (vstaion != null)
                    if (!staEnable)
                    {
                        vstaion.StationFillSKColor = StationView.stationFillColorDisable.ToSKColor();
                        vstaion.StationStrokeSKColor = StationView.stationStrokeColorDisable.ToSKColor();
                    }
                    else
                    {
                        // Each colour property is assigned to its own current value so that its
                        // setter runs again and replaces the disabled SK colours.
                        vstaion.StationFillColor = vstaion.StationFillColor;
                        vstaion.StationStrokeColor = vstaion.StationStrokeColor;
                    }
            }
        }



        /// <summary>
        /// This property and Mark share one field. Setting either rebuilds unionName as value + "_"
        /// + ID, for example "A1" with ID 7 gives "A1_7".
        /// </summary>
        public string MarkPointValueMirror
        {
            get => markPointValueMirror;
            set
            {
                markPointValueMirror = value;
                this.unionName = MarkPointValueMirror + "_" + this.ID;

            }
        }       //充当标识使用

        /// <summary>
        /// This is an alias of MarkPointValueMirror, so a write through either name changes both.
        /// </summary>
        public string Mark
        {
            get => markPointValueMirror;
            set
            {
                markPointValueMirror = value;
                this.unionName = MarkPointValueMirror + "_" + this.ID;

            }
        }

        /// <summary>
        /// stationTypePrev remembers the last type so that a reassignment can undo the old
        /// membership. Assigning null removes the station from its old type and clears the memory.
        /// Assigning the same type again removes the station and then adds it back.
        /// </summary>
        public StationType StationType
        {
            get => stationType;
            set
            {
                // A station is removed from its previous type before it is added to the new one.
                stationType = value;
                if (stationTypePrev != null) stationTypePrev.Stations.Remove(this);
                if (stationType != null) stationType.Stations.Add(this);
                stationTypePrev = stationType;
            }
        }

        /// <summary>
        /// GetElevatorMainSta chooses the main elevator station from this collection.
        /// </summary>
        public SmartArray<IStation> ElevatorStas { get; set; }


        /// <summary>
        /// The list is repaired only when its count differs from cargoAreasName. Each missing name
        /// gets LayerInfo 0, and duplicates are then collapsed, keeping the first entry per name.
        /// For example, names [A, B] with entries [A] gives [A, B(0)]. Entries whose names have
        /// left the list are kept.
        /// </summary>
        public List<CargoAreaLayerInfo> CargoAreasLayerInfos
        {
            get
            {
                if (cargoAreasLayerInfos.Count != cargoAreasName.Count)
                {
                    var diffName = cargoAreasName.Except(cargoAreasLayerInfos.Select(x => x.Name)).ToList();
                    foreach (var t in diffName)
                    {
                        cargoAreasLayerInfos.Add(new CargoAreaLayerInfo() { Name = t, LayerInfo = 0 });
                    }

                    cargoAreasLayerInfos = cargoAreasLayerInfos.DistinctBy(x => x.Name).ToList();
                }

                return cargoAreasLayerInfos;
            }
            set => cargoAreasLayerInfos = value;
        }


        /// <summary>
        /// The same padding as CargoAreasLayerInfos; a missing name defaults to NotCalc = false.
        /// </summary>
        public List<CargoAreaCalcAreaLockInfo> CargoAreaCalcAreaLockInfos
        {
            get
            {
                if (cargoAreaCalcAreaLockInfos.Count != cargoAreasName.Count)
                {
                    var diffName = cargoAreasName.Except(cargoAreaCalcAreaLockInfos.Select(x => x.Name)).ToList();
                    foreach (var t in diffName)
                    {
                        cargoAreaCalcAreaLockInfos.Add(new CargoAreaCalcAreaLockInfo() { Name = t, NotCalc = false });
                    }

                    cargoAreaCalcAreaLockInfos = cargoAreaCalcAreaLockInfos.DistinctBy(x => x.Name).ToList();
                }

                return cargoAreaCalcAreaLockInfos;
            }
            set => cargoAreaCalcAreaLockInfos = value;
        }

        /// <summary>
        /// The same padding; a missing name defaults to ConstantAreaLock None.
        /// </summary>
        public List<CargoAreaConstantAreaLockInfo> CargoAreaConstantAreaLockInfos
        {
            get
            {
                if (cargoAreaConstantAreaLockInfos.Count != cargoAreasName.Count)
                {
                    var diffName = cargoAreasName.Except(cargoAreaConstantAreaLockInfos.Select(x => x.Name)).ToList();
                    foreach (var t in diffName)
                    {
                        cargoAreaConstantAreaLockInfos.Add(new CargoAreaConstantAreaLockInfo() { Name = t, ConstantAreaLock = CargoAreaConstantAreaLockEnum.None });
                    }

                    cargoAreaConstantAreaLockInfos = cargoAreaConstantAreaLockInfos.DistinctBy(x => x.Name).ToList();
                }

                return cargoAreaConstantAreaLockInfos;
            }
            set => cargoAreaConstantAreaLockInfos = value;
        }

        /// <summary>
        /// The same padding; a missing name defaults to Show = false.
        /// </summary>
        public List<CargoAreaOverlapShowInfo> CargoAreaOverlapShowInfos
        {
            get
            {
                if (cargoAreaOverlapShowInfos.Count != cargoAreasName.Count)
                {
                    var diffName = cargoAreasName.Except(cargoAreaOverlapShowInfos.Select(x => x.Name)).ToList();
                    foreach (var t in diffName)
                    {
                        cargoAreaOverlapShowInfos.Add(new CargoAreaOverlapShowInfo() { Name = t, Show = false });
                    }

                    cargoAreaOverlapShowInfos = cargoAreaOverlapShowInfos.DistinctBy(x => x.Name).ToList();
                }

                return cargoAreaOverlapShowInfos;
            }
            set => cargoAreaOverlapShowInfos = value;
        }

        /// <summary>
        /// Each read rebuilds the cache from CargoAreas, which discards any list that was set. A
        /// set value survives only until the next read, so AllLoaded, which iterates the field
        /// directly, sees the names that were loaded.
        /// </summary>
        public List<string> CargoAreasName
        {
            get
            {
                if (CargoAreas?.Count > 0)
                    cargoAreasName = CargoAreas.Select(x => x.Name).ToList();
                else cargoAreasName = new List<string>();
                return cargoAreasName;
            }
            set
            {
                cargoAreasName = value;
            }
        }

        /// <summary>
        /// The order matters here. Cargo areas are created from cargoAreasName before the four info
        /// loops, because those loops find their targets in CargoAreas by name. The loops read the
        /// fields, not the padding getters, so only stored entries are applied. Names with no
        /// matching control area or cargo area are skipped.
        /// </summary>
        public override void AllLoaded()
        {
            foreach (var name in SelecttedParkingsStrings)
            {
                var p = Global.Instance.ControlAreas.Where(x => x.Name == name).FirstOrDefault();
                if (p != null)
                    SelecttedParkings.Add(p);
            }
            foreach (var name in AvoidByPassControlAreasStrings)
            {
                var p = Global.Instance.ControlAreas.Where(x => x.Name == name).FirstOrDefault();
                if (p != null)
                    AvoidByPassControlAreas.Add(p);
            }

            foreach (var name in cargoAreasName)
            {
                var cargoAreaInfo = CargoInfoCollection.Instance.CargoAreaInfos.Where(x => x.Name == name).FirstOrDefault();
                // If the factory returns null, the name is skipped and no cargo area is registered
                // for it.
                ICargoArea cargoArea = API.CargoAreaFactory(cargoAreaInfo, this);
                if (cargoArea == null) continue;
                CargoInfoCollection.Instance.CargoAreaAdd(cargoArea as CargoArea, this);
            }
            foreach (var layerInfo in cargoAreasLayerInfos)
            {
                var r = CargoAreas.Where(x => x.Name == layerInfo.Name).FirstOrDefault();
                if (r != null) r.LayerInfo = layerInfo.LayerInfo;
            }
            foreach (var info in cargoAreaCalcAreaLockInfos)
            {
                var r = CargoAreas.Where(x => x.Name == info.Name).FirstOrDefault();
                if (r != null) r.NotCalcAreaLock = info.NotCalc;
            }
            foreach (var info in cargoAreaConstantAreaLockInfos)
            {
                var r = CargoAreas.Where(x => x.Name == info.Name).FirstOrDefault();
                if (r != null) r.ConstantAreaLock = info.ConstantAreaLock;
            }
            foreach (var info in cargoAreaOverlapShowInfos)
            {
                var r = CargoAreas.Where(x => x.Name == info.Name).FirstOrDefault();
                if (r != null) r.OverlapShow = info.Show;
            }

            // The same disabled colours as the StaEnable setter are applied here for a station
            // that loaded as disabled.
            if (!StaEnable)
            {
                StationView vstation1 = this.View as StationView;
                if (vstation1 != null)
                {
                    vstation1.StationFillSKColor = StationView.stationFillColorDisable.ToSKColor();
                    vstation1.StationStrokeSKColor = StationView.stationStrokeColorDisable.ToSKColor();
                }
            }
            // Lock areas are computed after all cargo-area settings are restored, and before the
            // base class finishes loading.
            CalcLockAreas();
            base.AllLoaded();
        }


        /// <summary>
        /// Work is done only on a real change: setting 90 twice recalculates and repaints once.
        /// cargoPalletAnglePrev is updated on every set.
        /// </summary>
        [Copiable(true, false)]
        public double CargoPalletAngle
        {
            get => cargoPalletAngle;
            set
            {
                cargoPalletAngle = value;
                if (cargoPalletAngle != cargoPalletAnglePrev)
                {
                    CalcLockAreas();
                    View.SafeInvalidate();
                }

                cargoPalletAnglePrev = value;
            }
        }
        public Rect AreaLocksBound { get; set; }



        /// <summary>
        /// Nothing happens when collision areas are disabled globally. Two cell sets are computed:
        /// one from the constant lock areas, whose bound is kept, and one from the ordinary
        /// cargo-area locks. Both use the station key point and the pallet angle in radians. New
        /// locks are added first, and the earlier ones are then removed by their snapshots.
        /// </summary>
        public void CalcLockAreas()
        {
            if (!Global.Instance.EnableCollisionArea) return;

            // This snapshot holds only the previous locks, so the removal at the end leaves the
            // ones added below.
            var initAreaLocks = AreaLocks.ToList();
          
            HashSet<(int, int)> areaLocks1 = new HashSet<(int, int)>();
            Agv.CargoAreasConstantLockArea(areaLocks1, this, this.View.KeyPoint, CargoPalletAngle.AngleToRadian(), 180);

            Rect bound = AreaList.GetBound2(areaLocks1);

            HashSet<(int, int)> areaLocks = new HashSet<(int, int)>();
            Agv.CargoAreasLockArea(areaLocks, this, this.View.KeyPoint, CargoPalletAngle.AngleToRadian(), 180);

            foreach (var t in areaLocks)
            {
                var areaLock = new AreaLock(t, this, ResPoint);
                areaLock.IsAgvBound = false;
                AreaLocks.Add(areaLock);
            }

            // This is captured before the new collections are added, so RemoveRange drops only the
            // earlier collections of this station.
            var pareaLockCollections = RouteHelper.AreaLockCollections.Where(x => x != null && x.Item == this).ToList();
            // When UseCargoAreaLock is false, nothing is added but the old collections are still
            // removed, leaving this station with none.
            if (UseCargoAreaLock)
            {
                if (areaLocks?.Count > 0)
                {
                    RouteHelper.AreaLockCollections.Add(new AreaLockCollection(areaLocks, this) { IsCargoAreaLock = true, Network = Network });
                }
                if (areaLocks1?.Count > 0)
                {
                    // Only the constant-area collection is marked NeedInsideTest.
                    RouteHelper.AreaLockCollections.Add(new AreaLockCollection(areaLocks1, this) { IsCargoAreaLock = true, NeedInsideTest = true, Network = Network });
                }
            }
            RouteHelper.AreaLockCollections.RemoveRange(pareaLockCollections);

            if (initAreaLocks.Count > 0)
            {
                foreach (var t in initAreaLocks)
                    AreaLocks.Remove(t);
            }
            // The bound covers the new AreaLocks and is widened by the constant-area bound, unless
            // that bound has zero width or height.
            AreaLocksBound = AreaList.GetBound2(AreaLocks);
            if (!(bound.Width == 0 || bound.Height == 0))
                AreaLocksBound = AreaLocksBound.Combine(bound);
        }

        public bool PushLock { get; set; }
        public List<Station> OrderElevatorStas { get; set; }
        public Task ElevatorSimTask { get; set; }
        public bool IsMainElevatorStation { get; set; }
        public IRoute BelongRoute { get; set; }

        /// <summary>
        /// Only the main elevator station answers; any other station returns null. AGVs are
        /// gathered from each ordered station and from its outer or elevator paths. Nulls and
        /// duplicates are dropped, and the first AGV found in OrderElevatorStas order is returned,
        /// or null when there is none.
        /// </summary>
        public IAgv GetOnElevatorAgv()
        {
            if (!this.IsMainElevatorStation) return null;
            if (OrderElevatorStas == null) return null;

            List<IAgv> agvs = new List<IAgv>();

            foreach (var staion in OrderElevatorStas)
            {
                agvs.AddRange(staion.AgvOns);
                var outerRoute = staion.PathInfos.Where(x => x.IsOuterPathInfo ||x.IsElevatorPathInfo).ToList();

                foreach (var o in outerRoute)
                    agvs.AddRange(o.Path.AgvOns);
            }

            agvs = agvs.Where(x => x != null).Distinct().ToList();
            return agvs.FirstOrDefault();
        }


        /// <summary>
        /// The first ordered station on that floor sets the index. For an unknown floor the current
        /// index stays unchanged.
        /// </summary>
        public void SetElevatorFloor(string floor)
        {
            var t = OrderElevatorStas.Where(x => x.WareHouseFloor == floor).FirstOrDefault();
            if (t != null)
                CurrentOrderElevatorStasIndex = OrderElevatorStas.IndexOf(t);
        }
        /// <summary>
        /// The flag is stored as given, and the method reports true in every case.
        /// </summary>
        public bool SetElevatorRunning(bool flag)
        {
            ElevatorRunning = flag;
            return true;
        }

        /// <summary>
        /// A candidate is an elevator station whose distinct relations, excluding itself, contain
        /// exactly one warehouse-elevator station. A main station is chosen only when there are
        /// exactly two candidates; otherwise the result is null. A network missing from
        /// WareHouseNetworks has index -1, so it counts as earliest.
        /// </summary>
        public Station GetElevatorMainSta()
        {
            var candidates = ElevatorStas.Where(x => x.RelationStations.Distinct().Where(y => y != x && (y as Station).IsWareHouseElevator).Count() == 1).ToList();
            if (candidates.Count == 2)
            {
                var networks = candidates.Select(x => x.Network).ToList();
                var networkIndex0 = Global.Instance.WareHouseNetworks.IndexOf(networks[0]);
                var networkIndex1 = Global.Instance.WareHouseNetworks.IndexOf(networks[1]);
                // The candidate whose network comes later in WareHouseNetworks wins. For example,
                // indexes 2 and 0 pick candidates[0]; equal indexes pick candidates[1].
                var main = networkIndex0 > networkIndex1 ? candidates[0] : candidates[1];
                return main as Station;
            }
            else return null;
        }
    }
}
