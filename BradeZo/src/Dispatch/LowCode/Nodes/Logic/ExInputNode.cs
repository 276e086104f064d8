/*
 * Defines an external data input node with a text-edited signal name input, an untyped internal
 * output and a nullable boolean signal output. The constructor registers the three endpoints with
 * the base node, and the static properties give its menu category, name, icon, priority and the
 * endpoint properties found by reflection.
 */
using BradeZo.Dispatch.LowCode.Controls.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 外部数据输入
    /// </summary>
    public class ExInputNode : LowCodeNode
    {
        public override string Name=> NameDefine;

        /// <summary>
        /// Typed as object, so any value can arrive through the connection, while the editor is a
        /// text box.
        /// </summary>
        private ValueNodeInput<object> ExInputName = new ValueNodeInput<object>()
        {
            Name = $"信号名称",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("信号名称").ToString()
        };

        /// <summary>
        /// Editor is null, so this output has no editor of its own.
        /// </summary>
        private ValueNodeOutput<object> ExInput_Out = new ValueNodeOutput<object>()
        {
            Name = "内部输出",
            Editor = null,
            Helper = new Assist.HelperInfo().Append("输出属性值").ToString()
        };

        /// <summary>
        /// Nullable bool, so besides true and false the signal can also be unset.
        /// </summary>
        private ValueNodeOutput<bool?> TO = new ValueNodeOutput<bool?>()
        {
            Name = $"信号输出",
            Helper = new Assist.HelperInfo().Append("信号输出").ToString()
        };

        public ExInputNode()
        {
            Helper = new Assist.HelperInfo().Append("提供数据的逻辑与运算工具").ToString();

            InputsAdd(ExInputName);
            OutputsAdd(ExInput_Out);
            OutputsAdd(TO);
        }

        public override void Load()
        {
            System.Action<object?, object?> actionSelf = new((obj, val) =>
            {
        
            });
        }

        public override void Dispose()
        {
             
            base.Dispose();
        }


        /// <summary>
        /// 编辑器菜单中节点的分类
        /// </summary>
        public static NodeSort MainType { get; set; } = new ConstantNodeType();
        /// <summary>
        /// 编辑器菜单中节点的名称
        /// </summary>
        public static string NameDefine { get; set; } = "外部数据输入";

        /// <summary>
        /// 编辑器中显示的图标
        /// </summary>
        public static string FIcon { get; set; } = "\uE7BA";


        /// <summary>
        /// 优先顺序
        /// </summary>
        public static int SortIndex { get; set; } = 2;

        /// <summary>
        /// Read by reflection over this class; GetCurrentMethod runs in the static initializer, so
        /// DeclaringType is ExInputNode.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
