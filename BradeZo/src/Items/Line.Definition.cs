/*
 * Models a straight path item between two points, with per-path travel settings such as time
 * ratio, acknowledgement flag, AGV speed and rotation direction. The StationType setter keeps this
 * line in the matching type's Paths list. After every item has loaded, the forbidden-AGV list is
 * rebuilt from the saved names. Property-box and save entries come from Item followed by
 * IPathModel.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using BradeZo.Viewer.View;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{
    public class Line : Item, IPathModel, INeedAckItem
    {
        /// <summary>
        /// 直线路径时间系统倍率
        /// </summary>
        public double PathAdditionRatio { get; set; } = 1;

        /// <summary>
        /// 途径时需要应答 true:需要  false:忽略 默认为false
        /// </summary>
        public bool NeedAck { get; set; } = false;

        /// <summary>
        /// AGV速度 0-5 m/s
        /// </summary>
        public double AgvSpeed { get; set; } = 3;

        /// <summary>
        /// 半径转弯门限
        /// </summary>
        public double SpecialFittingThreshold { get; set; } = -1;
        /// <summary>
        /// 旋转方向
        /// </summary>
        public BaseItem.RotateDirectionEnum RotateDirection { get; set; } = BaseItem.RotateDirectionEnum.Auto;

        /// <summary>
        /// Holds the last assigned type so the setter can remove this line from that type's Paths
        /// list.
        /// </summary>
        StationType stationTypePrev = null;
        StationType stationType = null;

        public Line()
        {
            View = new LineView();
            View.Model = this;
        }

        public Line(Point p1, Point p2)
        {
            View = new LineView(p1, p2);
            View.Model = this;
        }

        /// <summary>
        /// Runs once all items exist, so saved AGV names can be matched to AGV objects. The list is
        /// cleared first so repeated calls do not add duplicates. Names with no matching AGV are
        /// dropped.
        /// </summary>
        public override void AllLoaded()
        {
            var pv = View as IPath;
            pv.ForbiddenAgvs.Clear();
            foreach (var name in pv.ForbiddenAgvsString)
            {
                var agv = Global.Instance.Agvs.Where(x => x.Name == name).FirstOrDefault();
                if (agv != null) pv.ForbiddenAgvs.Add(agv);
            }

            base.AllLoaded();
        }

        public StationType StationType
        {
            get => stationType;
            // A new non-null value adds this line to that type's Paths. Any change removes it from
            // the type assigned last.
            set
            {
                stationType = value;
                if (stationTypePrev != stationType)
                {
                    if (stationTypePrev != null) stationTypePrev.Paths.Remove(this);
                    if (stationType != null) stationType.Paths.Add(this);
                }
                stationTypePrev = stationType;
            }
        }

        /// <summary>
        /// 属性框数据源处理
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            Item.addPropertyDetail(collection);
            // Path entries are added after the general Item entries.
            IPathModel.addPropertyDetail(collection);

            return collection.Map;
        }

        /// <summary>
        /// 序列化处理
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            Item.addSavePropertyDetail(collection);
            // Same order as the property box: Item entries first, then path entries.
            IPathModel.addSavePropertyDetail(collection);

            return collection.Map;
        }

        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These initializers run in the order written, so each collection exists before its add
        /// method fills it.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new(MethodInfo.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static SavePropertyDetailCollection PropertySave { get; set; } = new(MethodInfo.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
    }
}
