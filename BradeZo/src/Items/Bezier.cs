/*
 * Models a Bézier path item whose geometry is held by a BezierView linked back to it through
 * View.Model. It follows the same pattern as the arc item. Once everything is loaded it turns
 * stored forbidden AGV names into AGV objects. Its StationType setter keeps the type's Paths list
 * current. Static tables list its copyable, displayed and database-saved properties, drawn from
 * the Item and IPathModel entries.
 */
using BradeZo.Model;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using BradeZo.Dispatch.PPT;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;

namespace BradeZo.Items
{
    public class Bezier : Item, IPathModel, INeedAckItem
    {
        /// <summary>
        /// Last assigned StationType; the setter removes this path from its Paths list on the next
        /// assignment.
        /// </summary>
        private StationType stationTypePrev = null;
        private StationType stationType = null;
        public Bezier()
        {
            View = new BezierView();
            View.Model = this;
        }
        public Bezier (Point p1, Point p2, Point c1, Point c2)
        {
            View = new BezierView(p1, p2, c1, c2);
            View.Model = this;
        }

        /// <summary>
        /// 全部加载完毕
        /// </summary>
        public override void AllLoaded()
        {
            // The list is cleared before refilling so repeated calls don't duplicate entries. Each
            // name maps to the first AGV with that name in Global.Instance.Agvs, and unknown names
            // are skipped.
            IPath path = View as IPath;
            path.ForbiddenAgvs.Clear();
            foreach (var name in path.ForbiddenAgvsString)
            {
                var agv = Global.Instance.Agvs.Where(x => x.Name == name).FirstOrDefault();
                if (agv != null)
                    path.ForbiddenAgvs.Add(agv);
            }
            base.AllLoaded();
        }

        /// <summary>
        /// 站点类型
        /// </summary>
        public new StationType StationType
        {
            get => stationType;
            set
            {
                // Any value takes this path out of the last assigned type's Paths; a non-null
                // value then adds it to that type's Paths.
                stationType = value;
                // Unlike the arc version, no change check is made here, so reassigning the same
                // type removes this path and then adds it back to Paths.
                if (stationTypePrev != null)
                    stationTypePrev.Paths.Remove(this);
                if (stationType != null)
                    stationType.Paths.Add(this);
                stationTypePrev = stationType;
            }
        }


        #region 序列化时保存的属性

        /// <summary>
        /// 序列化保存项
        /// </summary>
        public new static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);
        /// <summary>
        /// 序列化保存到本地的属性
        /// </summary>
        public static new Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            // Base Item entries come first, then IPathModel entries. The returned map seeds
            // PropertyDetail, which must follow PropertyShow because static initializers run in
            // declaration order.
            Item.addPropertyDetail(collection);
            IPathModel.addPropertyDetail(collection);
            return collection.Map;
        }

        #endregion

        #region 显示在属性面板的属性

        /// <summary>
        /// 显示在属性面板的属性集合
        /// </summary>
        public new static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// 显示属性对照表：
        /// Key className.propertyName  
        /// Value : PropertyDetail  
        /// </summary>
        public static new Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);


        #endregion

        #region 数据库上传属性保存

        /// <summary>
        /// 数据库要保存的属性
        /// </summary>
        public new static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// 保存属性对照表：
        /// Key className.propertyName  
        /// Value : SavePropertyDetail  
        /// </summary>
        public static new Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
        /// <summary>
        /// 数据库要保存的属性
        /// </summary>
        public static new Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            // Database counterpart: the same two sources fill PropertySave, and the returned map
            // becomes PropertySaveDetail.
            Item.addSavePropertyDetail(collection);
            IPathModel.addSavePropertyDetail(collection);
            return collection.Map;
        }

        #endregion
        public double PathAdditionRatio { get; set; } = 1;       //路径挂靠时添加的额外路径比例
        /// <summary>
        /// Defaults: no acknowledgement, a speed of 3, a threshold of -1 and automatic rotation,
        /// the same as for arcs.
        /// </summary>
        public bool NeedAck { get; set; } = false;
        public double AgvSpeed { get; set; } = 3;
        public double SpecialFittingThreshold { get; set; } = -1;
        public BaseItem.RotateDirectionEnum RotateDirection { get; set; } = BaseItem.RotateDirectionEnum.Auto;
    }
}
