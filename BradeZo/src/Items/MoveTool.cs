/*
 * Models a map item drawn between two points through MoveToolView, with no state of its own. Its
 * property-box and save entries are the Item entries followed by the IPathModel path entries, the
 * same as a Line.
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
    public class MoveTool : Item
    {
        public MoveTool()
        {
            View = new MoveToolView();
            View.Model = this;
        }

        public MoveTool(Point p1, Point p2)
        {
            View = new MoveToolView(p1, p2);
            View.Model = this;
        }

        /// <summary>
        /// Adds nothing to the base Loaded behaviour.
        /// </summary>
        public override void Loaded()
        {
            base.Loaded();
        }

        /// <summary>
        /// 属性框数据源处理
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            Item.addPropertyDetail(collection);
            // Path entries follow the general Item entries.
            IPathModel.addPropertyDetail(collection);

            return collection.Map;
        }

        /// <summary>
        /// 序列化处理
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            Item.addSavePropertyDetail(collection);
            IPathModel.addSavePropertyDetail(collection);

            return collection.Map;
        }

        public static List<PropertyInfo> PropertiesInfo { get; set; } = Global.GetCopiableProperties(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Collections are created before the add methods fill them, because static initializers
        /// run in the order written.
        /// </summary>
        public static PropertyDetailCollection PropertyShow { get; set; } = new(MethodInfo.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static SavePropertyDetailCollection PropertySave { get; set; } = new(MethodInfo.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
    }
}
