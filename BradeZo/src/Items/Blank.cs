/*
 * Models a placeholder item that can be bound to a child object produced by a selectable blank
 * type. In edit mode the property panel offers a combo box of blank type names. Choosing one
 * unbinds any current child, then creates and binds a new one at the view's key point. Saving
 * stores the type name, and loading looks that name up again and rebuilds the child the same way.
 * Deleting the item unbinds the child first.
 */
using BradeZo.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using BradeZo.Viewer.View;
using BradeZo.Modules.BlankItem;
using BradeZo.Dispatch.PPT;
using BradeZo.Viewer.View.Controls;

namespace BradeZo.Items
{
    public class Blank : Item
    {
        public Blank()
        {
            View = new BlankView();
            View.Model = this;
        }
        /// <summary>
        /// Selected blank type; setting it through the combo box also creates Child.
        /// </summary>
        public IBlankType ChildType { get; set; }

        public IBlankChild Child { get; set; }

        /// <summary>
        /// Unbinding runs before the base deletion, so the child is detached while this item is
        /// still in place.
        /// </summary>
        public override void Delete()
        {
            if (Child != null)
                Child.Unbinding();
            base.Delete();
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
            Item.addPropertyDetail(collection);

            PropertyDetail p;
            // Adds the editable ChildType row; the lambdas below convert between the type object
            // and its displayed name.
            p = PPTHelper.PropertyAdd<Blank, IBlankType>(collection, c => c.ChildType, "绑定子对象", Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            p.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.ComboBox);
            p.ComboBoxValueType = Dispatch.PPT.PropertyDetail.ComboBoxValueTypeEnum.String;
            // The list is rebuilt from Global.Instance.BlankTypes each time it is bound, with a
            // blank entry at the top.
            p.ComboListBindingAction = (blank, pd) =>
            {
                if (pd == null)
                    return;
                List<string> names = Global.Instance.BlankTypes.Select(x => x.Name).ToList();
                names.Insert(0, "");
                pd.ComboList = names;
            };
            // A shown name maps to the first blank type with that name, or to null when none
            // matches.
            p.ValueConverter += (blank, val) =>
            {
                if (val == null)
                    return null;
                string name = val as string;
                var blankType = Global.Instance.BlankTypes.Where(x => x.Name == name).FirstOrDefault();
                return blankType;
            };
            p.ValueInvertConverter += (blank, val) =>
            {
                if (val == null)
                    return null;
                IBlankType blankType = val as IBlankType;
                return blankType.Name;
            };
            // The previous child is unbound before Child is replaced, and any new child is created
            // at the view's key point and bound to this item.
            p.ValueChanged = (d, obj, oldval, val) =>
            {
                Blank blank = obj as Blank;
                if (oldval is IBlankType oldBlankType)
                {
                    if (blank.Child != null)
                        blank.Child.Unbinding();
                }
                if (val is IBlankType newBlankType)
                {
                    blank.Child = newBlankType.Factory(blank.View.KeyPoint);
                    blank.Child.Binding(blank);
                }
            };
            // Adds a title row whose text goes through CoreHelper.Map; it is the last row this
            // method adds.
            p = PPTHelper.PropertyAdd(collection, CoreHelper.Map("子对象属性"), Dispatch.PPT.PropertyDetail.WorkSystemModeEnum.EditMode);
            p.SetControlType(Dispatch.PPT.PropertyDetail.PropertyCtrlEnum.Title);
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
            SavePropertyDetail p;
            // ChildType is saved to the file system as a string, hence the string
            // ValueConverterType.
            p = SavePropertyDetailHelper.PropertyAdd<Blank, IBlankType>(collection, c => c.ChildType, "绑定子对象", SavePropertyDetail.SerializeModeEnum.FileSystem);
            p.ValueConverterType = typeof(string);
            // Loading rebuilds the child: the matching type creates it and binds it, and the view
            // puts it at the key point once Center is read. An unknown name yields null and no child.
            p.ValueConverter += (obj, val) =>
            {
                Blank blank = obj as Blank;
                var blankType = Global.Instance.BlankTypes.Where(x => x.Name == val as string).FirstOrDefault();
                if (blankType == null)
                    return null;
                blank.Child = blankType.Factory(blank.View.KeyPoint);
                blank.Child.Binding(blank);
                return blankType;
            };
            // Saving writes the type's name, or an empty string when no type is set.
            p.ValueInvertConverter += (agv, val) =>
            {
                if (val == null)
                    return "";
                return (val as IBlankType).Name;
            };
            return collection.Map;
        }

        #endregion

    }
}
