/*
 * Looks up a subcategory by the name on its single input and publishes both the subcategory and
 * its children on two outputs. It has no signal input: Load subscribes to the name input itself,
 * so each change of the name repeats the lookup at once.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 分类节点
    /// </summary>

    public class SubCategoryNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        public static string NameDefine { get; set; } = "子分类实体";//节点类型名称,全局唯一!
        public static string FIcon { get; set; } = "\ue6b5";
        public static int SortIndex { get; set; } = 4;
        //程序集中的所有引脚
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name => NameDefine;

        //输入端点

        private ValueNodeInput<string> SubCategoryName { get; set; } = new ValueNodeInput<string>() { Name = "子分类名称", Editor = new EditorTextBoxVM() };

        //输出端点

        private ValueNodeOutput<ISubCategory> SubCategory { get; set; } = new ValueNodeOutput<ISubCategory>() { Name = "子分类实体" };
        private ValueNodeOutput<object> Children { get; set; } = new ValueNodeOutput<object>() { Name = "子分类元素" };


        public SubCategoryNode()
        {

            InputsAdd(SubCategoryName);
            OutputsAdd(SubCategory);
            OutputsAdd(Children);

        }

        public override void Load()
        {

            var action = new Action<object, object>((obj, val) =>
            {

                // Only the name input is subscribed, so this guard passes for every call made
                // here.
                if (obj == SubCategoryName)
                {
                    // A null name leaves both outputs holding their last values.
                    if (val != null)
                    {
                        // The value is cast with as, so a non-string value becomes a null key
                        // passed to the collection's indexer.
                        BradeZo.Viewer.View.SubCategory scvm = SubCategoryCollection.Instance[val as string];
                        SubCategory.Value = scvm;
                        // Children is read from the same looked-up entry, so both outputs describe
                        // one subcategory.
                        Children.Value = scvm.Children;
                    }
                }

            });

            // The subscription watches the name input's Value, making the node react to edits
            // without any signal.
            Assist.Subscribe(Assist.WhenAnyValue(SubCategoryName, x => x.Value), action, true);

        }

        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
