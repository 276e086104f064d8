/*
 * Defines a circle item whose drawing is done by a CircleView that is linked back to it as its
 * model. Static tables of copiable properties, display details and save details are built once for
 * the type. Each table is filled by letting Item add the shared entries and then exposing the
 * collection's Map.
 */
using BradeZo.Dispatch.PPT;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View.Controls;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Global = BradeZo.Model.Global;

namespace BradeZo.Items
{

    /// <summary>
    /// 圆
    /// </summary>
    public class Circle : Item
    {

        /// <summary>
        /// 所有属性
        /// </summary>
        /// 
        #region 静态属性
        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType, false);

        /// <summary>
        /// Inside a static initializer the current method is the type's static constructor, so
        /// DeclaringType resolves to Circle and the collection is named after it.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);

        /// <summary>
        /// Static initializers run in textual order, so PropertyShow must stay above this line or
        /// it would still be null here.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);

        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            Item.addPropertyDetail(collection);
            return collection.Map;
        }
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);

        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);

        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            Item.addSavePropertyDetail(collection);
            return collection.Map;
        }

        #endregion

        public Circle()
        {
            this.View = new CircleView();
            this.View.Model = this;
        }
        public Circle(Point center, double radius)
        {
            this.View = new CircleView(center, radius);
            this.View.Model = this;
        }




    }
}
