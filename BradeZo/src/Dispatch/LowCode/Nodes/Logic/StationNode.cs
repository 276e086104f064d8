/*
 * Resolves a landmark name typed into the text-box input to an IStation through
 * Global.Instance.GetStation and puts the result on the output endpoint. The constructor registers
 * the two endpoints. Load ties the lookup to changes of the input's value so the output is
 * refreshed on each edit, and Dispose only calls the base node.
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
    /// 节点 - 地标
    /// </summary>
    public class StationNode : LowCodeNode
    {
        #region 节点基本属性
        public override string Name { get => NameDefine; }

        public static NodeSort MainType { get; set; } = new ConstantNodeType();
        public static string NameDefine { get; set; } = Map("地标");
        public static string FIcon { get; set; } = "\uE7BA";
        public static int SortIndex { get; set; } = 5;
        /// <summary>
        /// Evaluated inside the type initializer, GetCurrentMethod yields it, so DeclaringType is
        /// StationNode and this class's endpoints are collected.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion 节点基本属性

        #region 输入输出
        #region 输入端点
        /// <summary>
        /// 地标名称输入端点
        /// </summary>
        ValueNodeInput<string> StationMarkId = new ValueNodeInput<string>()
        {
            Name = Map("地标名称"),
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append(Map("输入地标名称")).ToString()
        };

        #endregion

        #region 输出端点

        /// <summary>
        /// 地标输出端点
        /// </summary>
        ValueNodeOutput<IStation> Station = new ValueNodeOutput<IStation>()
        {
            Name = Map("输出"),
            Editor = null,
            Helper = new Assist.HelperInfo().Append(Map("输出地标对象")).ToString()
        };
        #endregion
        #endregion

        public StationNode()
        {
            InputsAdd(StationMarkId);
            OutputsAdd(Station);
        }

        public override void Load()
        {
            void OnValueChanged(object obj, object val)
            {

                // The handler reads StationMarkId.Value directly instead of the val argument, so
                // the lookup uses the endpoint's current value as a string with no cast. Each
                // change replaces the output with the new result.
                Station.Value = BradeZo.Model.Global.Instance.GetStation(StationMarkId.Value);

            }
            StationMarkId.WhenAnyValue(x => x.Value).Subscribe(OnValueChanged, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
