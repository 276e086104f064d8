/*
 * Declares a constant boolean node for the low-code editor. It has no inputs and one nullable-bool
 * output whose value is edited through a check box, and Load adds no behaviour, so the output
 * carries whatever value that editor holds.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer;
using BradeZo.Viewer.View;
using MenuItem = System.Windows.Controls.MenuItem;

namespace BradeZo.Dispatch.LowCode.Nodes.Constant
{
    public class BooleanNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new ConstantNodeType();
        public static string NameDefine { get; set; } = CoreHelper.Map("布尔值常量");
        public static string FIcon { get; set; } = "\uE665";
        public static int SortIndex { get; set; } = 2;
        /// <summary>
        /// The static initializer runs in the type's static constructor, so DeclaringType is
        /// BooleanNode and the endpoint list is built once per type, not per instance.
        /// </summary>
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name { get => NameDefine;}
        /// <summary>
        /// The output is a nullable bool, so it can be unset as well as true or false.
        /// </summary>
        private ValueNodeOutput<bool?> Output { get; set; }
        public BooleanNode() : base()
        {
            Helper = new Assist.HelperInfo().Append(CoreHelper.Map("M自定义设置布尔值常量")).ToString();

            Output = new ValueNodeOutput<bool?>() { Name = "Out", Helper = new Assist.HelperInfo().Append(CoreHelper.Map("输出bool值")).ToString(), Editor = new EditorCheckBoxVM(), HiddenWhenConnect = false };
            OutputsAdd(Output);
        }

        public override void Load()
        {

        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
