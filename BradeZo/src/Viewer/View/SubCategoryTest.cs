using BradeZo.Items;
using BradeZo.Model;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Viewer.View
{
    public static class SubCategoryTest
    {
        public static void Test()
        {
            // Registers one sub-category in the shared SubCategoryCollection, with every entry of
            // Global.Instance.Agvs as its children.
            var UC = SubCategoryHelper.SubCategoryFactory("测试", Global.Instance.Agvs.Cast<IItem>().ToList());
            var SubCategory = new SubCategory() { Name = "测试子分类"};
            SubCategory.Children.AddRange(Global.Instance.Agvs);
            SubCategoryCollection.Instance.Add(SubCategory);
        }
    }
}
