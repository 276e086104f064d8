using BradeZo.Items;
using static BradeZo.Model.Global;

namespace BradeZo.Viewer.View
{
    /// <summary>A named sub-category of items (e.g. PLC::s7-1200); SubCategory is the one kind.</summary>
    public interface ISubCategory
    {
        string Name { get; set; }
        SafeListObserverable<IItem> Children { get; set; }
        /// <summary>Adds the item, and the category to the item's BelongSubCategorys.</summary>
        void Add(IItem item);
        void Remove(IItem item);
    }
}
