/*
 * Turns an AGV name typed into the node's text-box input into the matching IAgv object from
 * Global.Instance and publishes it on the single output endpoint. The constructor registers both
 * endpoints. Load wires changes of the input's value to the lookup, so the output follows each
 * edit, and Dispose only defers to the base node.
 */
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Model;
using BradeZo.Model.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 节点 - AGV
    /// </summary>
    public class DoorNode : LowCodeNode
    {
        #region 节点基本属性
        public override string Name { get => NameDefine; }

        public static NodeSort MainType { get; set; } = new ConstantNodeType();
        public static string NameDefine { get; set; } = Map("Agv");
        public static string FIcon { get; set; } = "\uE7BA";
        public static int SortIndex { get; set; } = 9;
        /// <summary>
        /// This runs from a static field initializer, where GetCurrentMethod returns the type
        /// initializer, so DeclaringType is DoorNode itself and the endpoint list is gathered for
        /// this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion 节点基本属性

        #region 输入输出
        #region 输入端点
        /// <summary>
        /// AGV名称输入端点
        /// </summary>
        ValueNodeInput<string> AgvName = new ValueNodeInput<string>()
        {
            Name = Map("AGV名称"),
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append(Map("输入AGV的名称")).ToString()
        };
        #endregion

        #region 输出端点
        /// <summary>
        /// AGV输出端点
        /// </summary>
        ValueNodeOutput<IAgv> Agv = new ValueNodeOutput<IAgv>()
        {
            Name = Map("输出"),
            Editor = null,
            Helper = new Assist.HelperInfo().Append(Map("输出AGV对象")).ToString()
        };
        #endregion
        #endregion

        public DoorNode()
        {
            InputsAdd(AgvName);
            OutputsAdd(Agv);
        }

        public override void Load()
        {
            void OnValueChanged(object obj, object val)
            {
                // The lookup is redone on each change, and its result replaces the previous output
                // value. A value that is not a string becomes null through the as cast before it
                // reaches GetAgv.
                Agv.Value = BradeZo.Model.Global.Instance.GetAgv(val as string);
            }
            AgvName.WhenAnyValue(x => x.Value).Subscribe(OnValueChanged, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
