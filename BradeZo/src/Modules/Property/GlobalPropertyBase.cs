/*
 * Defines global properties and stores their per-object values. GlobalPropertyBase holds the
 * metadata, an optional set of related widget types and change notification. GPropertyInfo<T> acts
 * as a definition: GetValue and SetValue lazily create the owner's GPropertyCollection and its
 * matching GProperty<T> instance, then read or write that instance's Value. GProperty<T> holds the
 * value and raises change notifications on itself and on its owner. WidgetTypesAdd fills
 * WidgetTypes from ToyTypeEnum values and returns the definition, so calls can be chained.
 */
using BradeZo.Modules.Database;
using BradeZo.Viewer.View.Toys;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BradeZo.Modules.Property
{
    public class GlobalPropertyBase : IGlobalProperty, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// When the definition has this flag set, GPropertyInfo&lt;T&gt;.SetValue also saves each
        /// written value through ROMHelper.
        /// </summary>
        public bool AutoRom { get; set; } = false;

        /// <summary>
        /// 父节点
        /// </summary>
        public IGlobalProperty Parent { get; set; } = null;

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// 所属类
        /// </summary>
        public Type OwnerType { get; set; }

        /// <summary>
        /// 关联类型项
        /// 如ScrollText有一个属性叫速度,则可在此添加ScrollText
        /// </summary>
        public List<Type> WidgetTypes { get; set; }

        /// <summary>
        /// The base version returns null and the base SetValue does nothing; GPropertyInfo&lt;T&gt;
        /// overrides both.
        /// </summary>
        public virtual object GetValue(object obj)
        {
            return null;
        }

        public virtual void SetValue(object obj, object val)
        {
        }
        /// <summary>
        /// 是否包含指定类型，若未设置限制类型则返回false
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool WidgetTypesContains(Type type)
        {
            // A null list means no widget types were ever added, and it is treated as not
            // containing the type.
            if (WidgetTypes == null) return false;
            if(WidgetTypes.Contains(type)) return true;
            return false;
        }
    }

    public class GPropertyInfo<T> : GlobalPropertyBase
    {
        /// <summary>
        /// Returns null when obj is not an IGlobalPropertyOwner, or when CreateGProperty found no
        /// registered definition with this name, a related owner type and type T.
        /// </summary>
        public override object GetValue(object obj)
        {
            IGlobalPropertyOwner owenr = obj as IGlobalPropertyOwner;
            if (owenr != null)
            {
                if (owenr.GProperties == null)
                    owenr.GProperties = new GPropertyCollection(owenr);
                owenr.GProperties.CreateGProperty<T>(this.Name, owenr);
                // The instance is found by reference to this definition object, so a value comes
                // back only when this object is the registered definition that CreateGProperty
                // linked as Parent.
                IGlobalProperty prop = owenr.GProperties.GProperties.Where(x => x.Parent == this).FirstOrDefault();
                if (prop is GProperty<T> gprop)
                {
                    return gprop.Value;
                }
            }

            return null;
        }

        public override void SetValue(object obj, object val)
        {
            IGlobalPropertyOwner owenr = obj as IGlobalPropertyOwner;
            if (owenr != null)
            {
                if (owenr.GProperties == null)
                    owenr.GProperties = new GPropertyCollection(owenr);
                owenr.GProperties.CreateGProperty<T>(this.Name, owenr);
                IGlobalProperty prop = owenr.GProperties.GProperties.Where(x => x.Parent == this).FirstOrDefault();
                // A val that is null or not a T fails the pattern match, so the write is skipped
                // entirely.
                if (prop is GProperty<T> gprop && val is T t)
                {
                    // Parent is this definition, so this checks this.AutoRom. The key joins the
                    // owner ID and the name, for example ID 7 and Name "Speed" give "7_Speed". The
                    // save happens before the in-memory value changes.
                    if (prop?.Parent?.AutoRom == true)
                        ROMHelper.SetFromGP(ROM.Current, owenr.ID.ToString() + "_" + this.Name, t,ROMHelper.SaveModeEnum.System);
                    gprop.Value = t;
                }
            }
        }

        /// <summary>
        /// Maps each ToyTypeEnum value to its widget class; a value missing from this table makes
        /// WidgetTypesAdd throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<ToyTypeEnum, Type> toyMapping = new Dictionary< ToyTypeEnum, Type>()
        {
            {ToyTypeEnum.Toy_ChargingFlag,typeof(Toy_ChargingFlag)},
            {ToyTypeEnum.Toy_AdditionAOFlag,typeof(Toy_AdditionAOFlag)},
            {ToyTypeEnum.Toy_BatteryStatus,typeof(Toy_BatteryStatus)},
            {ToyTypeEnum.Toy_Button,typeof(Toy_Button)},
            {ToyTypeEnum.Toy_EventFlag,typeof(Toy_EventFlag)},
            {ToyTypeEnum.Toy_Forbidden,typeof(Toy_Forbidden)},
            {ToyTypeEnum.Toy_GoodsMarks,typeof(Toy_GoodsMarks)},
            {ToyTypeEnum.Toy_NetStatus,typeof(Toy_NetStatus)},
            {ToyTypeEnum.Toy_RoutingFlag,typeof(Toy_RoutingFlag)},
            {ToyTypeEnum.Toy_TrafficLight,typeof(Toy_TrafficLight)},
        };

        /// <summary>
        /// Creates the list on first use and skips a type that is already present, so adding the
        /// same enum twice stores it once.
        /// </summary>
        public GPropertyInfo<T> WidgetTypesAdd(ToyTypeEnum typeEnum)
        {
            if (this.WidgetTypes == null) this.WidgetTypes = new List<Type>();
            Type widgetType = toyMapping[typeEnum];
            if(!this.WidgetTypes.Contains(widgetType))
            this.WidgetTypes.Add(widgetType);
            return this;
        }

        /// <summary>
        /// An empty argument list adds nothing and leaves WidgetTypes as it was, possibly null.
        /// </summary>
        public GPropertyInfo<T> WidgetTypesAdd(params ToyTypeEnum[] typeEnums)
        {
            foreach(var item in typeEnums)
            {
                WidgetTypesAdd(item);
            }
            return this;
        }
    }

    public class GProperty<T> : GPropertyInfo<T>
    {
        private T _value = default(T);

        public T Value
        {
            get { return _value; }
            // Notifies on every assignment, even when the value is unchanged. "Value" updates
            // bindings to this instance, and the property's Name updates bindings on the owner
            // object.
            set
            {
                _value = value;
                OnPropertyChanged("Value");
                Object?.OnPropertyChanged(this.Name);
            }
        }

        /// <summary>
        /// Set by GPropertyCollection.CreateGProperty to the owner; null when the owner is not an
        /// IGlobalPropertyOwner.
        /// </summary>
        public IGlobalPropertyOwner Object { get; set; }
    }
}
