/*
 * Keeps the per-object instances of global properties for one owner object. CreateGProperty looks
 * in the GlobalPropertyCollection singleton for a definition with the same name, an owner type
 * related by inheritance in either direction, and exactly type T. It then adds a GProperty<T>
 * instance linked to that definition through Parent. GPropertyInfo<T>.GetValue and SetValue call
 * it before they search this list by Parent.
 */
using static BradeZo.Model.Navigation.RouteHelper;
using System;
using System.Linq;

namespace BradeZo.Modules.Property
{
    /// <summary>
    /// 全局属性集合
    /// </summary>
    public class GPropertyCollection
    {
        public object Owner { get; set; }
        public Type OwnerType { get; set; }
        /// <summary>
        /// 全局属性集合
        /// </summary>
        public SmartArray<IGlobalProperty> GProperties { get; set; } = new SmartArray<IGlobalProperty>();

        public GPropertyCollection(object owner)
        {
            this.Owner = owner;
            // The owner must not be null, because GetType would throw; the runtime type is stored,
            // not the declared type.
            this.OwnerType = owner.GetType();
        }

        internal void CreateGProperty<T>(string name, object obj)
        {
            // An existing instance with the same name and type stops creation, so repeated calls
            // add at most one instance per name and T.
            var record = this.GProperties.Where(x => x.Name == name&& x.Type == typeof(T)).FirstOrDefault();
            if (record == null)
            {
                // Matching works both ways: a definition on a base class applies to derived
                // owners, and one on a derived class also applies to a base-typed owner.
                var ipt = GlobalPropertyCollection.Instance.Properties.Where(x => x.Name == name && (x.OwnerType.IsAssignableFrom(this.OwnerType) || this.OwnerType.IsAssignableFrom(x.OwnerType))).FirstOrDefault();
                if (ipt == null) return;
                if (ipt.Type != typeof(T))
                    return;
                GProperty<T> pt = new GProperty<T>();
                pt.Parent = ipt;
                // If obj is not an IGlobalPropertyOwner, Object stays null and value changes
                // notify only the instance itself.
                pt.Object = obj as IGlobalPropertyOwner;
                pt.Name = ipt.Name;
                pt.Type = ipt.Type;
                pt.OwnerType = ipt.OwnerType;
                this.GProperties.Add(pt);
            }
        }

    }
}
