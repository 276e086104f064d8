/*
 * Models an elevator station on the map. Its settings (resource points, advance and delay counts,
 * communications, simulator) live in an ElevatorConfigType that several elevators can share by
 * name. Each elevator binds itself to one floor of that config. Binding creates an ElevatorPath
 * that joins it to the elevator on the floor just below, and moving the view re-aims the paths to
 * the floors below and above. Saved data keeps only the config name and the floor number, and the
 * ElevatorConfig and ElevatorFloor getters turn these back into objects when they are first read.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Simulator;
using BradeZo.Modules.ElevatorDir;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using static BradeZo.Viewer.View.SDrawing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using static BradeZo.Dispatch.PPT.PropertyDetail;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{
    /// <summary>
    /// Elevators that name the same config share one ElevatorConfigType object. Setting
    /// ResourcePoints or any of the counts below on one elevator therefore changes it for every
    /// elevator that uses that config.
    /// </summary>
    public class Elevator : Station, IResourceOwner
    {
        /// <summary>
        /// 资源点集合
        /// </summary>
        public SafeList<ResourcePoint> ResourcePoints
        {
            get => ElevatorConfig.ResourcePoints;
            set => ElevatorConfig.ResourcePoints = value;
        }

        /// <summary>
        /// 提前申请准备时间
        /// </summary>
        public int AdvancePrepareCount
        {
            get => ElevatorConfig.AdvancePrepareCount;
            set => ElevatorConfig.AdvancePrepareCount = value;
        }

        /// <summary>
        /// 提前申请使用时间
        /// </summary>
        public int AdvanceRequestCount
        {
            get => ElevatorConfig.AdvanceRequestCount;
            set => ElevatorConfig.AdvanceRequestCount = value;
        }

        /// <summary>
        /// 延迟释放时间
        /// </summary>
        public int DelayReleaseCount
        {
            get => ElevatorConfig.DelayReleaseCount;
            set => ElevatorConfig.DelayReleaseCount = value;
        }

        /// <summary>
        /// Default picture, built from the application directory at construction time.
        /// </summary>
        public string ImgPath { get; set; } = $"{Associate.GetApplicationDirectory()}\\Resources\\SysImgs\\ElevatorImages\\elevator-1.png";

        /// <summary>
        /// Last config resolved by name. It is kept when the name no longer matches any config in
        /// the collection.
        /// </summary>
        ElevatorConfigType elevatorConfig = null;
        /// <summary>
        /// Bound floor. The ElevatorFloor getter fills this from ElevatorFloorDouble the first time
        /// it is read.
        /// </summary>
        ElevatorFloor elevatorFloor = null;
        /// <summary>
        /// Set when the floor is cleared on purpose, so the getter does not bind the saved floor
        /// number again.
        /// </summary>
        bool floorUnbound = false;

        /// <summary>
        /// 使用系统控制电梯的进出入
        /// </summary>
        public bool UseSystemControl { get; set; } = true;


        /// <summary>
        /// Each constructor creates the view, links the view back to this model, and then runs Init
        /// so the location handler is attached.
        /// </summary>
        public Elevator()
        {
            View = new ElevatorView();
            View.Model = this;

            Init();
        }

        public Elevator(Point pos)
        {
            View = new ElevatorView(pos);
            View.Model = this;

            Init();
        }

        public Elevator(double x, double y)
        {
            View = new ElevatorView(new Point(x, y));
            View.Model = this;

            Init();
        }

        /// <summary>
        /// The Contains check keeps a repeated Init from registering this elevator twice in the
        /// global resource-owner list.
        /// </summary>
        public override void Init()
        {
            if (!Global.Instance.ResourceOwners.Contains(this))
                Global.Instance.ResourceOwners.Add(this);
            base.Init();
            View.LocationEvent += View_LocationEvent;
        }
        /// <summary>
        /// Only detaches the location handler that Init attached.
        /// </summary>
        public override void Delete()
        {
            View.LocationEvent -= View_LocationEvent;
        }

        /// <summary>
        /// When this elevator's view moves, two paths follow it. The path from the floor below is
        /// this elevator's BelongPathPrev, and the path to the floor above belongs to the elevator
        /// above. Example: floors [1,2,3] with this elevator on index 1. Its own path runs from
        /// floor 1's elevator to here, and floor 3's path runs from here to floor 3's elevator.
        /// </summary>
        private void View_LocationEvent(object sender, LocationEventArgs e)
        {
            // This reads the field, not the ElevatorFloor getter, so nothing is updated until a
            // floor has been resolved.
            if (ElevatorConfig == null || ElevatorConfig.Floors == null || elevatorFloor == null) return;
            int i = ElevatorConfig.Floors.IndexOf(elevatorFloor);
            if (i != -1)
            {
                ElevatorFloor ef = elevatorFloor;
                // A floor at index 0 has no floor below and no incoming path.
                if (i - 1 >= 0)
                {
                    IElevatorFloor lowerFloor = ElevatorConfig.Floors[i - 1];
                    ElevatorPathView view = BelongPathPrev?.View as ElevatorPathView;
                    if (lowerFloor.BindingElevator != null && view != null)
                    {
                        view.P1 = lowerFloor.BindingElevator.View.KeyPoint;
                        view.P2 = ef.BindingElevator.View.KeyPoint;
                        view.CalcBound();
                    }
                }

                // The top floor has no floor above, so nothing above needs updating.
                if (i + 1 < ElevatorConfig.Floors.Count)
                {
                    IElevatorFloor upperFloor = ElevatorConfig.Floors[i + 1];
                    ElevatorPathView view = upperFloor.BindingElevator?.BelongPathPrev?.View as ElevatorPathView;
                    if (view != null)
                    {
                        view.P1 = ef.BindingElevator.View.KeyPoint;
                        view.P2 = upperFloor.BindingElevator.View.KeyPoint;
                        view.CalcBound();
                    }
                }
            }
        }

        /// <summary>
        /// Each read looks the config up again by ElevatorConfigName, so later changes to the
        /// shared collection are picked up. The setter records the name, which is the value that
        /// gets saved.
        /// </summary>
        public ElevatorConfigType ElevatorConfig
        {
            get
            {
                if (ElevatorConfigName != null)
                {
                    var res = ElevatorConfigCollection.Instance.Configs.Where(x => x.Name == ElevatorConfigName).FirstOrDefault();
                    if (res != null) elevatorConfig = res;
                }
                return elevatorConfig;
            }
            set
            {
                elevatorConfig = value;
                ElevatorConfigName = elevatorConfig?.Name;
            }
        }

        /// <summary>
        /// On first read the saved ElevatorFloorDouble is matched exactly against FloorNumber in
        /// the current config. The matching floor is then bound to this elevator and its incoming
        /// path is built.
        /// </summary>
        public ElevatorFloor ElevatorFloor
        {
            get
            {
                _ = ElevatorFloorDouble;
                if (ElevatorConfig != null && elevatorFloor == null && !floorUnbound)
                {
                    var res = ElevatorConfig.Floors.Where(x => x.FloorNumber == ElevatorFloorDouble).FirstOrDefault();
                    if (res != null)
                    {
                        DeleteFloor();
                        elevatorFloor = res as ElevatorFloor;
                        elevatorFloor.BindingElevator = this;
                        RefreshFloor();
                    }
                }
                return elevatorFloor;
            }
            // Releases the old floor and its path first. When the value is null, floorUnbound
            // stops the getter from binding the saved number again. For a real floor, the number
            // is stored for saving and the incoming path is rebuilt.
            set
            {
                if (elevatorFloor != null) DeleteFloor();
                elevatorFloor = value;
                floorUnbound = value == null;
                if (elevatorFloor != null)
                {
                    elevatorFloor.BindingElevator = this;
                    ElevatorFloorDouble = elevatorFloor.FloorNumber;
                    RefreshFloor();
                }
            }
        }

        /// <summary>
        /// Path from the elevator on the floor below to this one. This elevator creates and deletes
        /// it.
        /// </summary>
        public ElevatorPath BelongPathPrev { get; set; }

        /// <summary>
        /// Removes the incoming path from the map. The floor's binding is cleared only if it still
        /// points here, so an elevator that has taken over the floor keeps it.
        /// </summary>
        public void DeleteFloor()
        {
            if (elevatorFloor == null) return;
            if (BelongPathPrev != null) Global.Instance.DeleteItem(BelongPathPrev);
            BelongPathPrev = null;
            if (elevatorFloor.BindingElevator == this) elevatorFloor.BindingElevator = null;
        }

        /// <summary>
        /// Replaces the incoming path with a new one, but only if this floor has a floor below it.
        /// Endpoints are set only when the lower floor already has an elevator; otherwise that
        /// elevator's location handler sets them later.
        /// </summary>
        public void RefreshFloor()
        {
            if (elevatorFloor == null) return;
            int i = ElevatorConfig.Floors.IndexOf(elevatorFloor);
            if (i != -1)
            {
                ElevatorFloor ef = elevatorFloor;
                if (i - 1 >= 0)
                {
                    if (BelongPathPrev != null) Global.Instance.DeleteItem(BelongPathPrev);
                    IElevatorFloor lowerFloor = ElevatorConfig.Floors[i - 1];
                    BelongPathPrev = new ElevatorPath();
                    BelongPathPrev.BelongElevator = this;
                    BelongPathPrev.ElevatorID = ID;
                    ElevatorPathView view = BelongPathPrev.View as ElevatorPathView;
                    if (lowerFloor.BindingElevator != null)
                    {
                        view.P1 = lowerFloor.BindingElevator.View.KeyPoint;
                        view.P2 = ef.BindingElevator.View.KeyPoint;
                        view.CalcBound();
                    }

                    // Uses the editor's network when one exists, and this item's own network
                    // otherwise.
                    INetwork network = Global.Instance.AgvMapEditorObjectNetWork == null ? Network : Global.Instance.AgvMapEditorObjectNetWork;
                    Global.Instance.AddItems(BelongPathPrev, Global.Instance.CurrentLayer, network);
                }
            }
        }

        public string ElevatorConfigName { get; set; }
        public double ElevatorFloorDouble { get; set; }
        /// <summary>
        /// Communications belong to the shared config. Writes are dropped while no config is
        /// resolved.
        /// </summary>
        public override SafeListObserverable<ICommuMedia> Commus
        {
            get => ElevatorConfig?.Commus;
            set
            {
                if (ElevatorConfig == null) return;
                ElevatorConfig.Commus = value;
            }
        }

        public bool UseSystemControlBtn { get; set; }

        /// <summary>
        /// One ElevatorVirtual is created per config. If another elevator on the same config has
        /// already started it, this elevator skips the base start.
        /// </summary>
        public override void StartSimulator()
        {
            if (ElevatorConfig == null) return;
            if (ElevatorConfig.ElevatorVirtual == null)
            {
                if (ElevatorConfig.ElevatorVirtual == null) ElevatorConfig.ElevatorVirtual = new ElevatorVirtual(ElevatorConfig);
                base.StartSimulator();
            }
        }
        /// <summary>
        /// Disposes the virtual elevator held by the shared config, so it stops for every elevator
        /// that uses that config.
        /// </summary>
        public override void StopSimulator()
        {
            if (ElevatorConfig == null) return;
            ElevatorConfig?.ElevatorVirtual?.Dispose();
            ElevatorConfig.ElevatorVirtual = null;
            base.StopSimulator();
        }

        /// <summary>
        /// 属性框数据源处理
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            // Station entries are added first, so elevator entries come after them in the
            // collection.
            Station.addPropertyDetail(collection);

            var pd = collection.PropertyAdd((Elevator c) => c.ElevatorConfig, CoreHelper.Map("电梯"), WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyCtrlEnum.ComboBox);
            pd.ComboBoxValueType = ComboBoxValueTypeEnum.String;
            // Lists every config name, with an empty entry first so the selection can be cleared.
            pd.ComboListBindingAction = (obj, pd) =>
            {
                if (pd == null) return;
                var li = ElevatorConfigCollection.Instance.Configs.Select(x => x.Name).ToList();
                li.Insert(0, "");
                pd.ComboList = li;
            };
            // An empty or unknown name gives null. Choosing a config other than the current
            // floor's parent clears the floor binding, which also removes its path.
            pd.ValueConverter += (obj, val) =>
            {
                Elevator elevator = obj as Elevator;
                var res = ElevatorConfigCollection.Instance.Configs.Where(x => x.Name == val as string).FirstOrDefault();
                if (res == null) return null;
                else
                {
                    if (elevator?.ElevatorFloor?.Parent != res) elevator.ElevatorFloor = null;
                    return res;
                }
            };
            pd.ValueInvertConverter += (obj, val) =>
            {
                if (val == null) return "";
                else return (val as ElevatorConfigType).Name;
            };

            pd = collection.PropertyAdd((Elevator c) => c.ElevatorFloor, CoreHelper.Map("楼层"), WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyCtrlEnum.ComboBox);
            pd.ComboBoxValueType = ComboBoxValueTypeEnum.String;
            // Floor choices are the FloorNumber values of the selected config, shown as strings.
            pd.ComboListBindingAction = (obj, pd) =>
            {
                if (pd == null) return;
                Elevator elevator = obj as Elevator;
                if (elevator.ElevatorConfig == null) return;
                var li = elevator?.ElevatorConfig?.Floors?.Select(x => x.FloorNumber.ToString())?.ToList();
                li.Insert(0, "");
                pd.ComboList = li;
            };
            // Matches by string form. For example, "2" matches FloorNumber 2.0, because that
            // double prints as "2".
            pd.ValueConverter += (obj, val) =>
            {
                Elevator elevator = obj as Elevator;
                if (elevator.ElevatorConfig == null) return null;

                return elevator?.ElevatorConfig?.Floors?.Where(x => x.FloorNumber.ToString() == val as string)?.FirstOrDefault();
            };
            pd.ValueInvertConverter += (obj, val) =>
            {
                if (val == null) return "";
                else return (val as ElevatorFloor).FloorNumber.ToString();
            };

            pd = collection.PropertyAdd((Elevator c) => c.UseSystemControl, CoreHelper.Map("使用系统控制"), WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyCtrlEnum.CheckBox);
            pd.RelationAdd(true, (Elevator c) => c.UseSystemControlBtn);

            return collection.Map;
        }

        /// <summary>
        /// 序列化处理
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            // Only the config name, the floor number and the control flag are saved. The getters
            // resolve the objects from these after loading.
            Station.addSavePropertyDetail(collection);

            var pd = collection.PropertyAdd((Elevator c) => c.ElevatorConfigName, $"电梯");

            pd = collection.PropertyAdd((Elevator c) => c.ElevatorFloorDouble, $"楼层");

            pd = collection.PropertyAdd((Elevator c) => c.UseSystemControl, $"使用系统控制");

            return collection.Map;
        }

        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static initializers run in the order written, so PropertyShow and PropertySave exist
        /// before the add methods fill them.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new(MethodInfo.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static SavePropertyDetailCollection PropertySave { get; set; } = new(MethodInfo.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
    }
}
