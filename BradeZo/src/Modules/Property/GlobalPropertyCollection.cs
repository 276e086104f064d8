/*
 * Holds the process-wide registry of global property definitions in one static instance.
 * GPropertyCollection.CreateGProperty searches it to decide which per-object properties may be
 * created. Add and Remove change the list, and Dispose empties it.
 */
using static BradeZo.Model.Global;
using BradeZo.Model.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Modules.Property
{
    /// <summary>
    /// 全局属性集合
    /// </summary>
    public class GlobalPropertyCollection : IDisposable
    {
        static GlobalPropertyCollection instance = new GlobalPropertyCollection();
        public static GlobalPropertyCollection Instance => instance;

        /// <summary>
        /// 全局属性集合
        /// </summary>
        public SafeList<IGlobalProperty> Properties { get; set; } = new SafeList<IGlobalProperty>();

        /// <summary>
        /// Matches the owner type exactly, unlike CreateGProperty's inheritance match, and returns
        /// null when nothing matches; it always reads the static Instance.
        /// </summary>
        public IGlobalProperty this[string name, Type ownerType] => Instance.Properties.Where(x => x.Name == name && x.OwnerType == ownerType).FirstOrDefault();

        internal void Add(IGlobalProperty property)
        {
            this.Properties.Add(property);
        }

        internal void Remove(IGlobalProperty property)
        {
            this.Properties.Remove(property);
        }

        public void Dispose()

        {
            this.Properties.Clear();
        }

        public void Init()
        {

        }
    }
}
