/*
 * Models a named map area whose type is Normal, Collision or Parking, and tracks which AGVs occupy
 * it, target it or wait to enter it, plus the route items it covers. The constructor builds the
 * view and calls Init, which starts a background loop. Every 500 ms that loop compares the three
 * tracking-list counts with the previous pass and redraws the view when any count changes. Chosen
 * parking areas are saved as names and turned back into area objects in AllLoaded. Static
 * initializers register the editor and save descriptors for the properties, and ControlAreaHelper
 * adds station lookups over HitItems and pocket lines.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace BradeZo.Items
{
    /// <summary>
    /// An area is tied to AGVs and route items in both directions, since both keep a ControlAreas
    /// list that Delete removes this area from.
    /// </summary>
    public class ControlArea : Item
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; } = CoreHelper.Map("区域?");

        /// <summary>
        /// 控制区域类型
        /// </summary>
        [Copiable(true)]
        public ControlAreaTypeEnum ControlType { get; set; } = ControlAreaTypeEnum.Normal;

        /// <summary>
        /// 冲突阻止AGV一切路径规划
        /// </summary>
        [Copiable(true)]
        public bool CollisionPreventAgvMove { get; set; } = false;

        /// <summary>
        /// 在冲突区达到上限后 自动让AGV行驶到停车区
        /// </summary>
        [Copiable(true)]
        public bool AutoLetCollisionAgvGoToParking { get; set; } = false;

        /// <summary>
        /// 允许多车经过
        /// </summary>
        [Copiable(true)]
        public bool AllowMultiPass { get; set; } = false;

        /// <summary>
        /// 进入区域时 AGV将在HitStations列表中选择一个新的站点进行等待
        /// </summary>
        [Copiable(true)]
        public bool EnterWait { get; set; } = false;


        /// <summary>
        /// 冲突区允许容纳的最大上限
        /// </summary>
        [Copiable(true)]
        public int CollisionMaxCapacity { get; set; } = 1;

        /// <summary>
        /// 涂漆区颜色
        /// </summary>
        [Copiable(true)]
        public Color GroundColor { get; set; } = CoreHelper.ToColor("#D08000");

        /// <summary>
        /// 冲突区CollisionPreventAgvMove达到冲突上限后 且AutoLetCollisionAgvGoToParking为true 所弹出的可以进入的停车区区域
        /// </summary>
        public SafeList<ControlArea> SelecttedParkings { get; set; } = new SafeList<ControlArea>();
        /// <summary>
        /// Holds the parking areas by name for saving. The save converter refills it from
        /// SelecttedParkings, and AllLoaded resolves it back into SelecttedParkings.
        /// </summary>
        public List<string> SelecttedParkingsStrings { get; set; } = new List<string>();

        #region 三维管理
        /// <summary>
        /// 三维管理
        /// </summary>
        [Copiable(true)]
        public bool AsGroundArea { get; set; }
        #endregion

        /// <summary>
        /// Set only by Delete. It is the only condition the polling loop in Init checks to leave
        /// its while loop.
        /// </summary>
        bool processBreakFlag = false;
        /// <summary>
        /// Non-null once Init has run. A second Init call then cancels the previous token before
        /// starting a new loop.
        /// </summary>
        Task processTask = null;
        /// <summary>
        /// The token is given to Task.Run, so cancelling it stops the delegate only if it has not
        /// started yet. A loop that is already running ends through processBreakFlag.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = null;

        #region 区域管理
        /// <summary>
        /// 在此区域占用的AGV
        /// </summary>
        public SmartArray<IAgv> HitAgvs { get; set; } = new SmartArray<IAgv>();

        /// <summary>
        /// 任务目标点为此冲突区的车辆 只存储而不作为权限判断(请判断TargetPoint是不是此区域的而不是AsTargetAgvs Contains)
        /// </summary>
        public SmartArray<IAgv> AsTargetAgvs { get; set; } = new SmartArray<IAgv>();

        /// <summary>
        /// 冲突区控制的道路所包含的节点(可能包括分支的)
        /// </summary>
        public SmartArray<IItem> HitItems { get; set; } = new SmartArray<IItem>();

        /// <summary>
        /// 缓存中将要冲突区的所有AGV
        /// </summary>
        public SmartArray<IAgv> Cache { get; set; } = new SmartArray<IAgv>();

        /// <summary>
        /// Start at -1 so the first polling pass always redraws, because real counts are never
        /// negative.
        /// </summary>
        int prevHitAgvs = -1;
        int prevAsTargetAgvs = -1;
        int prevHitItems = -1;

        #endregion

        /// <summary>
        /// The view gets its Model before Init starts the loop, since the loop reads View as
        /// ControlAreaView.
        /// </summary>
        public ControlArea()
        {


            View = new ControlAreaView();
            View.Model = this;

            Init();
        }

        /// <summary>
        /// Runs after the whole map is loaded, so Global.Instance.ControlAreas is filled and saved
        /// names can be found. A name with no match is skipped, and a repeated name resolves to the
        /// first area carrying it.
        /// </summary>
        public override void AllLoaded()
        {
            foreach (var name in SelecttedParkingsStrings)
            {
                var controlArea = Global.Instance.ControlAreas.Where(x => x.Name == name).FirstOrDefault();
                if (controlArea != null) SelecttedParkings.Add(controlArea);
            }

            // Base handling runs after SelecttedParkings has been rebuilt from the names.
            base.AllLoaded();
        }

        /// <summary>
        /// Puts the loaded parking areas into a new SafeList instance, so later edits go to a list
        /// this area owns rather than the object assigned while loading.
        /// </summary>
        public override void Loaded()
        {
            var newList = new SafeList<ControlArea>();
            newList.AddRange(SelecttedParkings);
            SelecttedParkings = newList;
            base.Loaded();
        }
        public override void Init()
        {
            if (processTask != null) cancellationTokenSource.Cancel();
            cancellationTokenSource = new CancellationTokenSource();

            // Polling loop: waits 1 s, then every 500 ms checks whether any of HitAgvs,
            // AsTargetAgvs or HitItems changed size and, if so, asks the view to redraw.
            processTask = Task.Run(async () =>
            {
                var view = View as ControlAreaView;


                await Task.Delay(1000);
                while (true)
                {
                    if (processBreakFlag == true)
                        break;



                    // Redraws when any of the three counts differs from the last pass. Example:
                    // HitAgvs goes from 1 to 2 while the other counts stay the same, so
                    // SafeInvalidate runs once. Swapping one AGV for another keeps the count the
                    // same and does not redraw.
                    if (!(prevHitAgvs == HitAgvs.Count && prevAsTargetAgvs == AsTargetAgvs.Count)
                        || !(prevHitItems == HitItems.Count))
                    {
                        view.SafeInvalidate();
                    }

                    // The counts are saved after the check, so the next pass compares against what
                    // this pass saw.
                    prevHitAgvs = HitAgvs.Count;
                    prevAsTargetAgvs = AsTargetAgvs.Count;
                    prevHitItems = HitItems.Count;

                    await Task.Delay(500);

                }
            }, cancellationTokenSource.Token);
        }



        /// <summary>
        /// Removes this area from every AGV and item that lists it, then stops the polling loop,
        /// before the base deletion runs.
        /// </summary>
        public override void Delete()
        {
            foreach (var agv in HitAgvs)
            {
                agv.ControlAreas.Remove(this);
            }

            foreach (var item in HitItems)
            {
                item.ControlAreas.Remove(this);
            }

            processBreakFlag = true;
            cancellationTokenSource?.Cancel();

            base.Delete();
        }

        /// <summary>
        /// 获取当前区域中占用的AGV
        /// </summary>
        /// <param name="trueOccupy">当trueOccupy为真时 只计算目标点为自身的区域</param>
        /// <returns></returns>
        public List<IAgv> GetOccupyAgvs(bool trueOccupy = false)
        {

            // Copies are taken (ToList) so the filters below work on a snapshot and never change
            // the tracking lists.
            var newAsTargetAgvs = AsTargetAgvs.ToList();
            //只找作为目标点的AGV
            if (trueOccupy)
                newAsTargetAgvs = newAsTargetAgvs.Where(x => x.Waiting == false && x.CurRouteItem != null && HitItems.Contains(x.CurRouteItem?.OutStation)).ToList();

            // Cache holds AGVs about to enter. How many of them count depends on AllowMultiPass.
            var newCache = Cache.ToList();

            //精细化分析缓存中可能即将冲突占用的AGV
            if (!AllowMultiPass)//如果不允许多车经过 则直接假设车辆都将占用 此举避免车速较慢或等待情况下 递次车辆进入
                newCache = newCache.Where(x => x.Waiting == false).ToList();
            else//允许多车经过时 予以更细致的判断 若当前路径的TargetPoint订为本冲突区 则当前车辆必定占用
                newCache = newCache.Where(x => x.Waiting == false && x.CurRouteItem != null && HitItems.Contains(x.CurRouteItem?.OutStation)).ToList();


            // Result is the union of AGVs targeting the area (filtered if trueOccupy), AGVs inside
            // it, and the filtered cache. Distinct removes an AGV that appears in more than one
            // source. Example: AsTarget {A}, Hit {A,B}, Cache {C waiting, D moving},
            // AllowMultiPass false gives {A,B,D}.
            var list = new List<IAgv>();

            list.AddRange(newAsTargetAgvs);//以冲突区为目标点的
            list.AddRange(HitAgvs.ToList());//已经进入区域的agv
            list.AddRange(newCache);//在门外等待的agv 

            var lastList = list.Distinct().ToList();
            return lastList;
        }





        /// <summary>
        /// 冲突管理类型
        /// </summary>
        public enum ControlAreaTypeEnum
        {
            /// <summary>
            /// 一般
            /// </summary>
            Normal = 0,
            /// <summary>
            /// 冲突区
            /// </summary>
            Collision = 1,
            /// <summary>
            /// 停靠区
            /// </summary>
            Parking = 2,
        }

        #region I/O
        /// <summary>
        /// 待加载的属性
        /// </summary>
        public static List<System.Reflection.PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, false);

        /// <summary>
        /// 用于属性显示的 属性集合
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

        /// <summary>
        /// 用于属性显示的 属性集合页签细节
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        /// <summary>
        /// 用于保存的属性集合
        /// </summary>
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

        /// <summary>
        /// 用于保存的属性集合页签细节
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        /// <summary>
        /// Builds the editor rows: base Item rows first, then this type's rows in display order,
        /// and returns the collection's map. It is used as a static initializer, so PropertyShow
        /// must be declared above PropertyDetail, otherwise it would receive null.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            Item.addPropertyDetail(collection);

            {
                var pd = PPTHelper.PropertyAdd<ControlArea, string>(collection, c => c.Name, CoreHelper.Map("区域名称"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                // ControlType is edited as a combo box and stored by index. The parking-related
                // rows are tied to the Collision value (1).
                var pd = PPTHelper.PropertyAdd<ControlArea, ControlAreaTypeEnum>(collection, c => c.ControlType, CoreHelper.Map("控制区域类型"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);

                //与其绑定连带关系的PropertyDetail
                pd.RelationAdd<ControlArea, bool>((int)ControlAreaTypeEnum.Collision, c => c.AutoLetCollisionAgvGoToParking);
                pd.RelationAdd<ControlArea, SafeList<ControlArea>>((int)ControlAreaTypeEnum.Collision, c => c.SelecttedParkings);
                pd.RelationAdd<ControlArea, bool>((int)ControlAreaTypeEnum.Collision, c=>c.CollisionPreventAgvMove);


                // With Index mode, the label order in ComboList must follow the enum values 0, 1,
                // 2 (Normal, Collision, Parking).
                pd.ComboBoxValueType = Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.Index;
                pd.ComboListBindingAction = (controlArea, pd) =>
                {
                    if (pd == null)
                        return;

                    var list = new List<string>() { CoreHelper.Map("一般"), CoreHelper.Map("冲突区"), CoreHelper.Map("停靠区") };



                    pd.ComboList = list;
                };
                // Converts the enum to its int index, with null giving 0. The inverse casts an int
                // back to the enum, with null giving Normal.
                pd.ValueConverter += (controlArea, val) =>
                {
                    if (val == null)
                        return 0;

                    return (int)val;
                };
                pd.ValueInvertConverter += (controlArea, val) =>
                {
                    if (val == null)
                        return ControlAreaTypeEnum.Normal;

                    return (ControlAreaTypeEnum)val;
                };
            }
            {
                var pd = PPTHelper.PropertyAdd<ControlArea, int>(collection, c => c.CollisionMaxCapacity, CoreHelper.Map("最大容量"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.TextBox);
            }
            {
                var pd = PPTHelper.PropertyAdd<ControlArea, bool>(collection, c => c.EnterWait, CoreHelper.Map("进入区域时，主动进行导航分段"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd<ControlArea, bool>(collection, c => c.AutoLetCollisionAgvGoToParking, CoreHelper.Map("在冲突区达到上限后 自动让AGV行驶到停车区"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd<ControlArea, bool>(collection, c => c.CollisionPreventAgvMove, CoreHelper.Map("冲突阻止AGV一切路径规划"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                var pd = PPTHelper.PropertyAdd<ControlArea, bool>(collection, c => c.AllowMultiPass, CoreHelper.Map("允许多车经过"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
            }
            {
                // Multi-select of parking areas, offered by name: only areas whose ControlType is
                // Parking are listed.
                var pd = PPTHelper.PropertyAdd<ControlArea, SafeList<ControlArea>>(collection, c => c.SelecttedParkings, CoreHelper.Map("选择的停车区域"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.MultiComboBox);
                pd.ComboBoxValueType = Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
                pd.ComboListBindingAction = (controlArea, pd) =>
                {
                    if (pd == null)
                        return;

                    var list = Global.Instance.ControlAreas.Where(x => x?.ControlType == ControlAreaTypeEnum.Parking).Select(x => x.Name).ToList();



                    pd.ComboList = list;
                };
                // Turns a List<string> of names into the matching areas, skipping any name with no
                // area. A non-null val that is not a List<string> leaves strs null and the foreach
                // throws.
                pd.ValueConverter += (controlArea, val) =>
                {
                    if (val == null)
                        return new SafeList<ControlArea>();


                    var list = new SafeList<ControlArea>();

                    var strs = val as List<string>;
                    foreach (var name in strs)
                    {
                        var area = Global.Instance.ControlAreas.Where(x => x.Name == name).FirstOrDefault();
                        if (area != null)
                        {
                            list.Add(area);
                        }
                    }

                    return list;
                };
                // Turns the selected areas back into their names, in list order. A null value
                // gives null.
                pd.ValueInvertConverter += (controlArea, val) =>
                {
                    if (val == null)
                        return null;

                    var list = new List<string>();
                    var safeList = val as SafeList<ControlArea>;
                    foreach (var item in safeList)
                    {
                        list.Add(item.Name);
                    }

                    return list;
                };
            }
            {
                // Title row that opens the 3D section of the editor.
                PPTHelper.PropertyAdd(collection, CoreHelper.Map("三维M"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode).SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
            }
            {
                var pd = PPTHelper.PropertyAdd<ControlArea, bool>(collection, c => c.AsGroundArea, CoreHelper.Map("作为三维地面涂漆区"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.CheckBox);
                // GroundColor is tied to AsGroundArea being true.
                pd.RelationAdd<ControlArea, Color>(true, c => c.GroundColor);
            }
            {
                var pd = PPTHelper.PropertyAdd<ControlArea, Color>(collection, c => c.GroundColor, CoreHelper.Map("涂漆区颜色"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
                pd.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ColorPicker);
            }

            return collection.Map;
        }

        /// <summary>
        /// Registers the saved properties after the base Item ones and returns the map.
        /// PropertySave must be declared above PropertySaveDetail for the same initializer-order
        /// reason as the display map. ControlType is stored under the key "Type".
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            Item.addSavePropertyDetail(collection);

            {
                var pd = SavePropertyDetailHelper.PropertyAdd<ControlArea, string>(collection, c => c.Name, nameof(Name), SavePropertyDetail.SerializeModeEnum.FileSystem);
            }
            {
                var pd = SavePropertyDetailHelper.PropertyAdd<ControlArea, ControlAreaTypeEnum>(collection, c => c.ControlType, "Type", SavePropertyDetail.SerializeModeEnum.FileSystem);
            }
            {
                var pd = SavePropertyDetailHelper.PropertyAdd<ControlArea, bool>(collection, c => c.AutoLetCollisionAgvGoToParking, "AutoLetCollisionAgvGoToParking", SavePropertyDetail.SerializeModeEnum.FileSystem);
            }
            {
                var pd = SavePropertyDetailHelper.PropertyAdd<ControlArea, bool>(collection, c => c.CollisionPreventAgvMove, "CollisionPreventAgvMove", SavePropertyDetail.SerializeModeEnum.FileSystem);
            }
            {
                var pd = SavePropertyDetailHelper.PropertyAdd<ControlArea, bool>(collection, c => c.AllowMultiPass, "AllowMultiPass", SavePropertyDetail.SerializeModeEnum.FileSystem);
            }
            {
                var pd = SavePropertyDetailHelper.PropertyAdd<ControlArea, int>(collection, c => c.CollisionMaxCapacity, "CollisionMaxCapacity", SavePropertyDetail.SerializeModeEnum.FileSystem);
            }
            {
                var pd = SavePropertyDetailHelper.PropertyAdd<ControlArea, List<string>>(collection, c => c.SelecttedParkingsStrings, "SelecttedParkingsStrings", SavePropertyDetail.SerializeModeEnum.FileSystem);
                // At save time, the names are rebuilt from the current SelecttedParkings, so the
                // saved list reflects the live selection rather than what was loaded. The
                // property's own list is returned.
                pd.ValueInvertConverter += (controlArea, val) =>
                {
                    if (val == null)
                        return null;



                    var me = controlArea as ControlArea;


                    me.SelecttedParkingsStrings.Clear();
                    foreach (var item in me.SelecttedParkings)
                    {
                        me.SelecttedParkingsStrings.Add(item.Name);
                    }


                    return me.SelecttedParkingsStrings;
                };
            }
            {
                var pd = SavePropertyDetailHelper.PropertyAdd<ControlArea, bool>(collection, c => c.EnterWait, nameof(EnterWait), SavePropertyDetail.SerializeModeEnum.FileSystem);
            }
            {
                var pd = SavePropertyDetailHelper.PropertyAdd<ControlArea, bool>(collection, c => c.AsGroundArea, nameof(AsGroundArea), SavePropertyDetail.SerializeModeEnum.FileSystem);
            }
            {
                var pd = SavePropertyDetailHelper.PropertyAdd<ControlArea, Color>(collection, c => c.GroundColor, nameof(GroundColor), SavePropertyDetail.SerializeModeEnum.FileSystem);
            }
            return collection.Map;
        }
        #endregion


    }

    public static class ControlAreaHelper
    {
        /// <summary>
        /// 获取区域内包含的所有站点
        /// </summary>
        /// <param name="controlArea"></param>
        /// <returns></returns>
        public static List<IStation> GetStations(this ControlArea controlArea)
        {
            // Keeps only the HitItems that are stations, in HitItems order. An area with no
            // stations gives an empty list.
            return controlArea.HitItems.Where(x => x is IStation).Cast<IStation>().ToList();
        }



        /// <summary>
        /// 获取站点最深处 没有任务的站点
        /// </summary>
        /// <returns></returns>
        public static IStation GetDeepestStation(this IPocketLines pocket)
        {
            // Returns the first station in OrderStations order that has no AGV on it and an
            // AsTarget count of zero. A station whose AsTarget is null is skipped, because null ==
            // 0 is false. Returns null when no station qualifies.
            return pocket.OrderStations.Where(x => x.AgvOns.Count == 0 && x.AsTarget?.Count == 0).FirstOrDefault();
        }

    }

}
