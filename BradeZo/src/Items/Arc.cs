/*
 * Models a circular-arc path item whose geometry lives in an ArcView that links back to it through
 * View.Model. Once all items are loaded, the arc turns its stored forbidden AGV names into AGV
 * objects. Assigning a StationType keeps that type's Paths list in step with this arc. Static
 * tables, built once per type, list the properties to copy, to show in the property panel and to
 * save to the database, each combining the Item and IPathModel entries.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;

namespace BradeZo.Items
{
    using BradeZo.Viewer.View.Controls;

    public class Arc : Item, IPathModel, INeedAckItem
    {
        /// <summary>
        /// Remembers the last assigned StationType so the setter can find the Paths list this arc
        /// must leave.
        /// </summary>
        private StationType stationTypePrev = null;
        private StationType stationType = null;
        public Arc()
        {
            View = new ArcView();
            View.Model = this;            
        }
        /// <summary>
        /// Builds the arc from two points plus a center and radius; the overload below takes start
        /// and end radians instead.
        /// </summary>
        public Arc(Point p1, Point p2, Point center, double radius)
        {
            View = new ArcView(p1, p2, center, radius);
            View.Model = this;
        }
        public Arc(double startRadian, double endRadian, Point center, double radius)
        {
            View = new ArcView(startRadian, endRadian, center, radius);
            View.Model = this;
        }
        /// <summary>
        /// 全部加载完毕
        /// </summary>
        public override void AllLoaded()
        {
            // Clearing first keeps a repeated call from adding the same AGV twice. Each stored
            // name resolves to the first AGV in Global.Instance.Agvs with that name, and names
            // with no match are dropped silently.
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
        public new StationType StationType { 
            get => stationType;
            // Assigning a different type removes this path from the previously assigned type's
            // Paths and, for a non-null value, adds it to that type's Paths.
            set
            {
                stationType = value;
                // Both steps check that the type changed, so assigning the same type again neither
                // removes nor re-adds this arc.
                if(stationTypePrev != null && stationTypePrev != stationType)
                    stationTypePrev.Paths.Remove(this);
                if(stationType != null && stationTypePrev != stationType)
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
            // Base Item entries are added before the IPathModel ones. The filled map seeds the
            // static PropertyDetail table, which must be declared after PropertyShow because
            // static initializers run in declaration order.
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
            // Database counterpart of the method above: Item entries first, then path entries,
            // returning the map that becomes PropertySaveDetail.
            Item.addSavePropertyDetail(collection);
            IPathModel.addSavePropertyDetail(collection);
            return collection.Map;
        }

        #endregion    
        public double PathAdditionRatio { get; set; } = 1;       //路径挂靠时添加的额外路径比例
        /// <summary>
        /// Defaults for a new arc: no acknowledgement, a speed of 3, a threshold of -1 and
        /// automatic rotation direction.
        /// </summary>
        public bool NeedAck { get; set; } = false;
        public double AgvSpeed { get; set; } = 3;
        public double SpecialFittingThreshold { get; set; } = -1;
        public BaseItem.RotateDirectionEnum RotateDirection { get; set; } = BaseItem.RotateDirectionEnum.Auto;
    }
}
