/*
 * A drawable item with a reference angle and two axis-flip flags. Each constructor creates a
 * CircleDotView and points that view back at the item as its model. When the class is first used,
 * its static initializers build two tables: the editor property table and the saved-property
 * table. Each table gets the base Item entries first, then this class's three values. Editing any
 * of the three in edit mode invalidates the item's view so it redraws.
 */
using BradeZo.Dispatch.PPT;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using static BradeZo.Dispatch.PPT.PropertyDetail;

namespace BradeZo.Items
{
    public class CircleDot : Item
    {
        public double ReferenceAngle { get; set; } = 0;
        public bool XAxisInvert { get; set; } = false;
        public bool YAxisInvert { get; set; } = false;
        public CircleDot()
        {
            this.View = new CircleDotView();
            this.View.Model = this;
        }

        public CircleDot(Point center)
        {
            this.View = new CircleDotView(center);
            this.View.Model = this;
        }

        /// <summary>
        /// Base entries are registered first, then the three values of this class; the returned
        /// dictionary is the collection's Map after every addition.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            Item.addPropertyDetail(collection);
            var pd = PPTHelper.PropertyAdd<CircleDot, bool>(collection, c => c.XAxisInvert, CoreHelper.Map("X轴翻转"), WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyCtrlEnum.CheckBox);
            // The cast and null-conditionals make the handler do nothing when the changed object
            // is not a CircleDot or has no view.
            pd.ValueChanged = (d, obj, oldval, val) =>
            {
                (obj as CircleDot)?.View?.SafeInvalidate();
            };
            pd = PPTHelper.PropertyAdd<CircleDot, bool>(collection, c => c.YAxisInvert, CoreHelper.Map("Y轴翻转"), WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyCtrlEnum.CheckBox);
            pd.ValueChanged = (d, obj, oldval, val) =>
            {
                (obj as CircleDot)?.View?.SafeInvalidate();
            };
            pd = PPTHelper.PropertyAdd<CircleDot, double>(collection, c => c.ReferenceAngle, CoreHelper.Map("参考角度"), WorkSystemModeEnum.EditMode);
            pd.SetControlType(PropertyCtrlEnum.TextBox);
            pd.ValueChanged = (d, obj, oldval, val) =>
            {
                (obj as CircleDot)?.View?.SafeInvalidate();
            };
            return collection.Map;
        }
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            Item.addSavePropertyDetail(collection);
            // Keys here are the raw strings, whereas the display names above pass through
            // CoreHelper.Map; all three values use the file-system serialize mode.
            var pd = SavePropertyDetailHelper.PropertyAdd<CircleDot, bool>(collection, c => c.XAxisInvert, "X轴翻转", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = SavePropertyDetailHelper.PropertyAdd<CircleDot, bool>(collection, c => c.YAxisInvert, "Y轴翻转", SavePropertyDetail.SerializeModeEnum.FileSystem);
            pd = SavePropertyDetailHelper.PropertyAdd<CircleDot, double>(collection, c => c.ReferenceAngle, "参考角度", SavePropertyDetail.SerializeModeEnum.FileSystem);
            return collection.Map;
        }
        /// <summary>
        /// Inside a static initializer GetCurrentMethod is the type initializer, so DeclaringType
        /// resolves to CircleDot here and in the lines below.
        /// </summary>
        public static List<PropertyInfo> PropertiesInfo { get; set; } = BradeZo.Model.Global.GetCopiableProperties(MethodBase.GetCurrentMethod().DeclaringType);
        public static PropertyDetailCollection PropertyShow { get; set; } = new PropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// Static initializers run in source order, so PropertyShow must stay above this line and
        /// PropertySave above PropertySaveDetail, or null collections would be passed in.
        /// </summary>
        public static Dictionary<string, PropertyDetail> PropertyDetail { get; set; } = addPropertyDetail(PropertyShow);
        public static SavePropertyDetailCollection PropertySave { get; set; } = new SavePropertyDetailCollection(MethodBase.GetCurrentMethod().DeclaringType.Name);
        public static Dictionary<string, SavePropertyDetail> PropertySaveDetail { get; set; } = addSavePropertyDetail(PropertySave);
    }
}
