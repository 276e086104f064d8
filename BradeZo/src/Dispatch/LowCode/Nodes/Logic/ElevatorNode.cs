/*
 * Declares an elevator node with one text-box input for an elevator name and one output typed as
 * Elevator. The constructor registers both endpoints, Load subscribes a handler to changes of the
 * name input's value, and Dispose only defers to the base node.
 */
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using BradeZo.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 节点 - 电梯
    /// </summary>
    public class ElevatorNode : LowCodeNode
    {
        #region 节点基本属性
        public override string Name { get => NameDefine; }

        public static NodeSort MainType { get; set; } = new ConstantNodeType();
        public static string NameDefine { get; set; } = Map("电梯");
        public static string FIcon { get; set; } = "\uE7BA";
        public static int SortIndex { get; set; } = 7;
        /// <summary>
        /// This runs from a static field initializer, where GetCurrentMethod returns the type
        /// initializer, so DeclaringType is ElevatorNode itself and the endpoint list is built for
        /// this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion 节点基本属性

        #region 输入输出
        #region 输入端点
        /// <summary>
        /// 电梯名称输入端点
        /// </summary>
        ValueNodeInput<string> ElevatorName = new ValueNodeInput<string>()
        {
            Name = Map("电梯名称"),
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append(Map("输入电梯名称")).ToString()
        };
        #endregion

        #region 输出端点
        /// <summary>
        /// 电梯输出端点
        /// </summary>
        ValueNodeOutput<Elevator> Elevator = new ValueNodeOutput<Elevator>()
        {
            Name = Map("输出"),
            Editor = null,
            Helper = new Assist.HelperInfo().Append(Map("输出电梯对象")).ToString()
        };
        #endregion
        #endregion

        /// <summary>
        /// Field initializers run before this constructor body, so ElevatorName and Elevator are
        /// already created when they are registered here.
        /// </summary>
        public ElevatorNode()
        {
            InputsAdd(ElevatorName);
            OutputsAdd(Elevator);
        }

        public override void Load()
        {
            void OnValueChanged(object obj, object val)
            {

            }
            ElevatorName.WhenAnyValue(x => x.Value).Subscribe(OnValueChanged, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
