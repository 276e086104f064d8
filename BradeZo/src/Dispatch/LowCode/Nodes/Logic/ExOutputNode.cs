/*
 * Defines a node that sends a value out under a signal name, with three inputs: the name, the
 * internal value and a check-box trigger. The constructor registers them with the base node, Load
 * subscribes a local handler to value changes of the value and trigger inputs, and Dispose only
 * calls the base. The static properties give its menu category, name, icon, priority and the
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
    /// 外部数据输出
    /// </summary>
    public class ExOutputNode : LowCodeNode
    {
        public override string Name=> NameDefine;

        private ValueNodeInput<object> ExInputName = new ValueNodeInput<object>()
        {
            Name = $"信号名称",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("信号名称").ToString()
        };
        /// <summary>
        /// Typed as object, so a connected endpoint can deliver any value; the editor is a text
        /// box.
        /// </summary>
        private ValueNodeInput<object> ExOutput_In = new ValueNodeInput<object>()
        {
            Name = $"内部输入",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append("内部输入").ToString()
        };

        /// <summary>
        /// Nullable bool edited by a check box, so besides true and false it can stay unset.
        /// </summary>
        private ValueNodeInput<bool?> TI = new ValueNodeInput<bool?>()
        {
            Name = $"信号输出触发",
            Editor = new BradeZo.Dispatch.LowCode.Editor.EditorCheckBoxVM(),
            Helper = new Assist.HelperInfo().Append("信号输出触发").ToString()
        };

        public ExOutputNode()
        {
            Helper = new Assist.HelperInfo().Append("提供数据的逻辑与运算工具").ToString();

            InputsAdd(ExInputName);
            InputsAdd(ExOutput_In);
            InputsAdd(TI);
        }

        public override void Load()
        {
            System.Action<object?, object?> actionSelf = new((obj, val) =>
            {
            });


            // The name input is not subscribed; only changes to the value and the trigger reach
            // the handler.
            ExOutput_In.WhenAnyValue(x => x.Value).Subscribe(actionSelf);
            TI.WhenAnyValue(x => x.Value).Subscribe(actionSelf);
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
        public static string NameDefine { get; set; } = "信号输出至外部";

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
        /// DeclaringType is ExOutputNode.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
