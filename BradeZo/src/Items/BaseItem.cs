/*
 * Defines a generic item positioned through its view, plus the RotateDirectionEnum shared by path
 * items. Coordinate reads the view's key point and, when written, centers the view on the given
 * point. Position and Radian report NaN values when no view is attached. It registers only the
 * base Item property entries and deserializes to itself.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using BradeZo.Dispatch;
using BradeZo.Modules.Solar;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Items
{
    public class BaseItem : Item
    {
        public BaseItem() { }
        public BaseItem(Point pos)
        {
        }
        public BaseItem(double x, double y)
        {
        }
        /// <summary>
        /// Rotation choice used by the Arc and Bezier RotateDirection properties, both of which
        /// default to Auto.
        /// </summary>
        public enum RotateDirectionEnum
        {
            Auto = 0,
            Clockwise = 1,
            Anticlockwise = 2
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
            // Only the base Item entries are registered; the returned map seeds the static
            // PropertyDetail table.
            Item.addPropertyDetail(collection);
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
            Item.addSavePropertyDetail(collection);
            return collection.Map;
        }

        #endregion

        /// <summary>
        /// Returns this instance unchanged; the JSON input is not read.
        /// </summary>
        public override IItem DeserializeItem(object obj, JObject jobj)
        {
            return this;
        }

        /// <summary>
        /// Without a view the getter gives (0, 0) and the setter does nothing. The setter subtracts
        /// half the view size, so the value becomes the view's center: a 40 × 20 view set to (100,
        /// 100) gets Position (80, 90).
        /// </summary>
        public override System.Windows.Point Coordinate { get => View == null ? new Point(0, 0) : View.KeyPoint; set { if (View == null) return; View.Position = value + new Vector(-View.Size.Width / 2, -View.Size.Height / 2); } }
        /// <summary>
        /// PointNaN comes from the CoreHelper static import; Radian below likewise yields NaN when
        /// there is no view.
        /// </summary>
        public Point Position { get => View == null ? PointNaN : View.KeyPoint; }
        public double Radian { get => View == null ? double.NaN : View.Radian; }

        public override void Init()
        {
        }



    }
}
