/*
 * Registers typed global properties per owner type in GlobalPropertyCollection.Instance, and links
 * them to an owner type's static PropertyShow (display) and PropertySave (save) collections, which
 * are found by reflection. The factories reuse a matching registration, or replace one whose value
 * type differs. The delete path undoes both links before unregistering. Per-object values live in
 * each IGlobalPropertyOwner's GProperties collection: GetValue<T> and SetValue create the entry on
 * demand, while the untyped GetValue only reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using BradeZo.Items;
using BradeZo.Dispatch.PPT;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Database;

namespace BradeZo.Modules.Property
{
    public static class GlobalPropertyHelper
    {
        /// <summary>
        /// Returns the existing registration for name and TOwner when its value type is T. A
        /// registration under the same name with another value type is deleted from the show/save
        /// maps and the collection, then replaced. For example, calling it with
        /// &lt;Agv,int&gt;("Speed") after &lt;Agv,double&gt;("Speed") drops the double one. The new
        /// property is also handed to ROM.Current.GPCollectionsParse.
        /// </summary>
        public static GPropertyInfo<T> GPropertyFactory<TOwner, T>(string name)
        {
            var gp = GlobalPropertyHelper.Exist(name, typeof(TOwner));
            if(gp != null)
            {
                if(gp is GPropertyInfo<T>)
                    return gp as GPropertyInfo<T>;
                else
                    GlobalPropertyHelper.GPropertyDelete(gp);
            }
            GPropertyInfo<T> t = new GPropertyInfo<T>() { Name = name, Type = typeof(T), OwnerType =typeof(TOwner) };
            GlobalPropertyCollection.Instance.Add(t);
            ROM.Current.GPCollectionsParse<TOwner, T>(name);
            return t;
        }

        /// <summary>
        /// Same steps as the generic factory, with the owner type given at runtime as an extension
        /// on Type.
        /// </summary>
        public static GPropertyInfo<T> GPropertyFactory<T>(this Type type, string name)
        {
            var gp = GlobalPropertyHelper.Exist(name, type);
            if (gp != null)
            {
                if (gp is GPropertyInfo<T>)
                    return gp as GPropertyInfo<T>;
                else
                    GlobalPropertyHelper.GPropertyDelete(gp);
            }
            GPropertyInfo<T> t = new GPropertyInfo<T>() { Name = name, Type = typeof(T), OwnerType = type };
            GlobalPropertyCollection.Instance.Add(t);
            ROM.Current.GPCollectionsParse<T>(type, name);
            return t;
        }

        /// <summary>
        /// The cast yields null for implementations not derived from GlobalPropertyBase, and the
        /// overload then returns without doing anything.
        /// </summary>
        public static void GPropertyDelete(this IGlobalProperty gproperty)
        {
            GlobalPropertyHelper.GPropertyDelete(gproperty as GlobalPropertyBase);
        }

        public static void AutoRom(this IGlobalProperty gproperty,bool enable)
        {
            gproperty.AutoRom = enable;
        }

        /// <summary>
        /// The display and save entries are keyed as the collection's TypeName followed by the
        /// property Name, so both are removed by that key before the property is unregistered.
        /// </summary>
        public static void GPropertyDelete(this GlobalPropertyBase gproperty)
        {
            if (gproperty == null) return;
            string keyName = "PropertyShow";
            // Non-public members are searched too, and f_pro is null when the owner type declares
            // no PropertyShow; GetValue(null) then reads it as a static member.
            var f_pro = gproperty.OwnerType.GetProperty(keyName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            PropertyDetailCollection pdc = f_pro?.GetValue(null) as PropertyDetailCollection;
            // With no PropertyShow collection, there is no display entry to remove.
            if (pdc != null)
                pdc.Map.Remove(pdc.TypeName + gproperty.Name);

            keyName = "PropertySave";
            f_pro = gproperty.OwnerType.GetProperty(keyName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            pdc = f_pro?.GetValue(null) as PropertyDetailCollection;
            // Without a PropertySave collection, there is no save entry to remove.
            if (pdc != null)
                pdc.Map.Remove(pdc.TypeName + gproperty.Name);

            GlobalPropertyCollection.Instance.Remove(gproperty);
        }

        public static PropertyDetail PropertyAdd(this GlobalPropertyBase gproperty, PropertyDetail.WorkSystemModeEnum workMode = PropertyDetail.WorkSystemModeEnum.EditMode)
        {
            return gproperty.PropertyAdd(null, workMode);
        }

        public static PropertyDetail PropertyAdd(this GlobalPropertyBase gproperty,string psName, PropertyDetail.WorkSystemModeEnum workMode)
        {
            return gproperty.PropertyAdd(psName, gproperty.Name, workMode);
        }

        public static PropertyDetail PropertyAdd(this GlobalPropertyBase gproperty, string psName,string _keyname, PropertyDetail.WorkSystemModeEnum workMode)
        {
            // When no collection name is given, the display collection PropertyShow is used.
            if (string.IsNullOrEmpty(psName))
                psName = "PropertyShow";
            if (gproperty == null) return null;

            Type targetType = null;

#region 确定特化类型（相对于gp定义时的类型而言）
            // Interface owner types are mapped to the concrete class whose static collection holds
            // the details; owner types not listed keep their own type.
            if (gproperty.OwnerType == typeof(IAgv))
                targetType = typeof(Agv);
            else if (gproperty.OwnerType == typeof(IStation))
                targetType = typeof(Station);
            else if (gproperty.OwnerType == typeof(IPath))
            {
                if (gproperty.OwnerType == typeof(LineView))
                    targetType = typeof(LineView);
                else if (gproperty.OwnerType == typeof(ArcView))
                    targetType = typeof(ArcView);
                else if (gproperty.OwnerType == typeof(BezierView))
                    targetType = typeof(BezierView);
                else if (gproperty.OwnerType == typeof(CircleView))
                    targetType = typeof(CircleView);
                else if (gproperty.OwnerType == typeof(PolygonView))
                    targetType = typeof(PolygonView);
                else
                    targetType = typeof(Item);
            }
            else if (gproperty.OwnerType == typeof(IPic))
                targetType = typeof(Picture);
            else if (gproperty.OwnerType == typeof(IText))
                targetType = typeof(Text);
            else if (gproperty.OwnerType == typeof(SGroupView))
                targetType = typeof(SGroupView);
            else if (gproperty.OwnerType == typeof(ISGroupView))
                targetType = typeof(SGroupView);
#endregion

            if (targetType == null) targetType = gproperty.OwnerType;


            var f_pro = targetType.GetProperty(psName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            PropertyDetailCollection pdc = f_pro?.GetValue(null) as PropertyDetailCollection;
            // If there is no such static property, or it is not a PropertyDetailCollection, no
            // detail is created and null is returned.
            if (pdc == null) return null;

            // The detail gets the collection's Map and TypeName, the property's Name, and the key
            // name; the shorter overloads pass the property's Name as the key.
            var pddDd = new PropertyDetail(pdc.Map, PropertyDetail.DetailTypeEnum.GInfo, gproperty, pdc.TypeName, gproperty.Name,_keyname);

            // 以下针对默认值进行分类
            if (gproperty.Type == typeof(int) || gproperty.Type == typeof(short) || gproperty.Type == typeof(byte) || gproperty.Type == typeof(long))
            {
                pddDd.ValueCheckType = PropertyDetail.ValueCheckTypeEnum.Integer;
            }
            else if (gproperty.Type == typeof(double) || gproperty.Type == typeof(float) || gproperty.Type == typeof(decimal))
            {
                pddDd.ValueCheckType = PropertyDetail.ValueCheckTypeEnum.Number;
            }
            else if (gproperty.Type == typeof(bool)){
            }
            pddDd.WorkMode = workMode;
            return pddDd;

        }

        /// <summary>
        /// Uses the PropertySave collection, with the property's Name as the key.
        /// </summary>
        public static SavePropertyDetail SavePropertyAdd(this GlobalPropertyBase gproperty,SavePropertyDetail.SerializeModeEnum workMode)
        {
            return gproperty.SavePropertyAdd(null, workMode);
        }

        public static SavePropertyDetail SavePropertyAdd(this GlobalPropertyBase gproperty, string psName, SavePropertyDetail.SerializeModeEnum workMode)
        {
            return gproperty.SavePropertyAdd(psName, gproperty.Name, workMode);
        }

        public static SavePropertyDetail SavePropertyAdd(this GlobalPropertyBase gproperty, string psName,string _keyname, SavePropertyDetail.SerializeModeEnum workMode = SavePropertyDetail.SerializeModeEnum.FileSystem)
        {
            if (string.IsNullOrEmpty(psName))
                psName = "PropertySave";

            // Unlike PropertyAdd, this looks on OwnerType directly, with no interface-to-class
            // mapping.
            var f_pro = gproperty.OwnerType.GetProperty(psName, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            
            if (f_pro == null) return null;
            var pdc = f_pro.GetValue(null) as SavePropertyDetailCollection;
            
            if (pdc == null) return null;


            var pddDd = new SavePropertyDetail(pdc.Map, PropertyDetail.DetailTypeEnum.GInfo, gproperty, pdc.TypeName, gproperty.Name,_keyname);
            pddDd.WorkMode = workMode;

            // Existing objects are re-parsed so they pick up the new save entry; items or their
            // drawing views are walked in the current network and every warehouse network. Only
            // the owner type's direct BaseType is compared, so deeper subclasses skip this step.
            if (gproperty.OwnerType.BaseType == typeof(Item)||gproperty.OwnerType.BaseType ==typeof(IItem))
            {
                var networks = new List<INetwork>();
                networks.Add(Global.Instance.CurrentNetwork);
                networks.AddRange(Global.Instance.WareHouseNetworks);
                foreach (var network in networks)
                {
                    network.Items.Foreach(item => item.Reparse());
                }
            }
            else if (gproperty.OwnerType.BaseType == typeof(SDrawing)||gproperty.OwnerType.BaseType ==typeof(ISDrawing))
            {
                var networks = new List<INetwork>();
                networks.Add(Global.Instance.CurrentNetwork);
                networks.AddRange(Global.Instance.WareHouseNetworks);
                foreach (var network in networks)
                {
                    network.Items.Foreach(item => {
                        ISDrawing view = item.View;
                        view.Reparse();
                    });
                }
            }
            else if (gproperty.OwnerType.BaseType == typeof(Global))
            {
                Global.Instance.Reparse();
            }


            return pddDd;

        }

        /// <summary>
        /// Reading also registers: the GProperties collection is created on first use and
        /// CreateGProperty&lt;T&gt; is called before the lookup. Owner types match in either
        /// inheritance direction. If the found entry is not a GProperty&lt;T&gt;, for example
        /// because it was created with another value type, default(T) is returned.
        /// </summary>
        public static T GetValue<T>(this object owner,string name)
        { 
            if(owner == null) return default(T);
            var ownerpp = owner as IGlobalPropertyOwner;
            if(ownerpp != null)
            {
                if(ownerpp.GProperties == null) ownerpp.GProperties = new GPropertyCollection(owner);
                ownerpp.GProperties.CreateGProperty<T>(name, owner);
                var p = ownerpp.GProperties.GProperties.Where(x => x.Name == name && (x.OwnerType.IsAssignableFrom(owner.GetType()) || owner.GetType().IsAssignableFrom(x.OwnerType))).FirstOrDefault();
                if (p is GProperty<T>)
                {
                    return (p as GProperty<T>).Value;
                }
                return default(T);
            }
            return default(T);
        }

        /// <summary>
        /// Value types return their boxed default, for example 0 for int; reference types return
        /// null.
        /// </summary>
        public static Object GetDefault(this Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// Unlike GetValue&lt;T&gt;, this never creates a collection or an entry: it returns null
        /// when either is missing, and reads Value through dynamic.
        /// </summary>
        public static object GetValue(this object owner, string name)
        {
            if (owner == null) return null;
            var ownerpp = owner as IGlobalPropertyOwner;
            if (ownerpp != null)
            {

                if (ownerpp.GProperties != null)
                {
                    var p = ownerpp.GProperties.GProperties.Where(x => x.Name == name && (x.OwnerType.IsAssignableFrom(owner.GetType()) || owner.GetType().IsAssignableFrom(x.OwnerType))).FirstOrDefault();
                    if(p == null) return null;
                    return ((dynamic)p)?.Value;
                }
                else
                    return null;
                
            }
            return null;
        }

        /// <summary>
        /// Creates the entry when needed, then assigns only non-null values to a
        /// GProperty&lt;T&gt;. When the parent has AutoRom set, the value is first written to ROM
        /// under the owner's ID and the name, for example ID 7 and "Speed" give "7_Speed".
        /// </summary>
        public static void SetValue<T,TOwner>(this TOwner owner, string name,T _value) where TOwner : IGlobalPropertyOwner
        {
            var ownerpp = owner as IGlobalPropertyOwner;
            if (ownerpp != null)
            {
                if (ownerpp.GProperties == null) ownerpp.GProperties = new GPropertyCollection(owner);
                ownerpp.GProperties.CreateGProperty<T>(name, owner);
                var p = ownerpp.GProperties.GProperties.Where(x => x.Name == name && (x.OwnerType.IsAssignableFrom(owner.GetType()) || owner.GetType().IsAssignableFrom(x.OwnerType))).FirstOrDefault();
                if (_value != null && p is GProperty<T>)
                {
                    if (p?.Parent?.AutoRom == true)
                    {
                        ROM.Current.SetFromGP(owner.ID.ToString() + "_" + name, _value, ROMHelper.SaveModeEnum.System);
                    }
                    (p as GProperty<T>).Value = _value;
                }
            }
        }

        public static IGlobalProperty Exist(string  name, Type ownerType)
        {
            return GlobalPropertyCollection.Instance[name, ownerType];
        }

        /// <summary>
        /// Matches by name across all owner types, so when several owners use the same name, the
        /// first one in the collection's order is returned.
        /// </summary>
        public static IGlobalProperty Exist(string name)
        {
            return GlobalPropertyCollection.Instance.Properties.Where(x => x.Name == name).FirstOrDefault();
        }

        public static IGlobalProperty Exist(this Type ownerType, string name)
        {
            return GlobalPropertyCollection.Instance[name, ownerType];
        }

        /// <summary>
        /// Compares owner types for exact equality, so properties registered on base classes or
        /// interfaces are not included.
        /// </summary>
        static internal List<IGlobalProperty> GetWidgetProperty(this Type ownerType)
        {
            var lstGp = GlobalPropertyCollection.Instance.Properties.Where(x => x.OwnerType == ownerType).ToList<IGlobalProperty>();

            return lstGp;
        }

    }
}
