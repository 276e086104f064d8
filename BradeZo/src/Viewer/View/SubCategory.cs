/*
 * Sorts items into named sub-categories and keeps the link two-way: adding or removing an item in
 * a SubCategory also updates that item's BelongSubCategorys. SubCategoryCollection holds the
 * single shared list, and SubCategoryHelper finds a sub-category there by name or creates and
 * registers one. A sub-category saves its name and its children's IDs. Loading resolves those IDs
 * against the current network's items, so the network must already hold them.
 */
namespace BradeZo.Viewer.View
{
    using Newtonsoft.Json.Linq;
    using BradeZo.Items;
    using BradeZo.Model;
    using static BradeZo.Model.Global;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml.Linq;

    /// <summary>
    /// 子分类
    /// 例如 变频器::T系列(T系列是变频器下面的子分类) F系列
    ///  PLC::s7-200 s7-1200
    /// </summary>
    public class SubCategory : ISerialize, IDisposable, INotifyPropertyChanged, ISubCategory
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string name = "";
        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }//子项名称

        public SafeListObserverable<IItem> Children { get; set; } = new SafeListObserverable<IItem>();
       
        /// <summary>
        /// Adds this sub-category to the item's backlinks before listing the item as a child;
        /// Remove undoes both sides.
        /// </summary>
        public void Add(IItem item)
        {
            item.BelongSubCategorys.Add(this);
            Children.Add(item);
        }

        public void Remove(IItem item)
        {
            item.BelongSubCategorys.Remove(this);
            Children.Remove(item);
        }

        public void Clear()
        {
            // Removes this sub-category from every child's backlinks before the list is emptied,
            // so no item keeps pointing here.
            foreach (var child in Children)
            {
                child.BelongSubCategorys.Remove(this);
            }
            Children.Clear();
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // Absent keys leave the current values in place.
            if (jobj["Name"] != null) Name = jobj["Name"].ToObject<string>();
            if (jobj["Children"] != null) Children.Deserialize(this, (jobj["Children"] as JObject));

            if (jobj["Children"] != null)
            {
                List<Guid> childrenID = new List<Guid>();
                // Each Children entry is read as a string and converted to a Guid, matching the ID
                // list that Serialize writes.
                foreach (var tk in jobj["Children"])
                {
                    var itemID = tk.ToObject<string>();
                    var guid = (Guid)CoreHelper.fromString(itemID, typeof(Guid), null);
                    childrenID.Add(guid);
                }

                if (childrenID != null && childrenID.Count > 0)
                {
                    foreach (var childID in childrenID)
                    {
                        // Only IDs with a matching item in the current network are added, through
                        // Add so the backlink is set; unknown IDs are dropped.
                        var child = Global.Instance.CurrentNetwork.Items.Where(x => x.ID == childID).FirstOrDefault();
                        if (child != null)
                            Add(child);
                    }
                }
            }
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("Name", Name));
            // Children are stored by ID only, not as full items.
            jobj.Add(new JProperty("Children", Children.Select(x=>x.ID).ToList()));
            return jobj;
        }

        public void Dispose()
        {
            // Disposing only detaches the children; the items themselves remain.
            Clear();
        }
    }

    /// <summary>
    /// 子分类集合
    /// </summary>
    public class SubCategoryCollection : ISerialize, IDisposable
    {
        /// <summary>
        /// Process-wide instance that SubCategoryHelper reads and registers into.
        /// </summary>
        public static SubCategoryCollection Instance { get => instance; }

        private static SubCategoryCollection instance = new SubCategoryCollection();

        public SafeListObserverable<SubCategory> SubCategorys { get; set; } = new SafeListObserverable<SubCategory>();

        public void Add(SubCategory subCategory)
        {
            SubCategorys.Add(subCategory);
        }

        public void Remove(SubCategory subCategory)
        {
            SubCategorys.Remove(subCategory);
        }

        public void Modify(SubCategory subCategory, string oldname)
        {
        }

        public SubCategory this[string name]
        {
            // Returns the first sub-category whose name matches exactly, or null.
            get => SubCategorys.Where(x => x.Name == name).FirstOrDefault();
        }

        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj["SubCategorys"] != null) SubCategorys.Deserialize(this, (jobj["SubCategorys"] as JObject));
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("SubCategorys", SubCategorys.Serialize()));
            return jobj;
        }

        public void Dispose()
        {
            // Each sub-category is disposed, which detaches its items, before the list is cleared.
            SubCategorys.Foreach(subCategory =>
            {
                subCategory.Dispose();
            });
            SubCategorys.Clear();
        }
    }

    public static class SubCategoryHelper
    {
        /// <summary>
        /// Reuses an existing sub-category with the same name or creates and registers one.
        /// Children are added through Add without a duplicate check, so repeated calls
        /// accumulate.
        /// </summary>
        public static SubCategory SubCategoryFactory(string name, IList<IItem> children)
        {
            // Matching is by exact name, taking the first hit.
            var r = SubCategoryCollection.Instance.SubCategorys.Where(x => x.Name == name).FirstOrDefault();
            if (r == null)
            {
                r = new SubCategory
                {
                    Name = name
                };
                SubCategoryCollection.Instance.Add(r);
            }
            foreach (var child in children)
                r.Add(child);
            return r;
        }
    }
}
