/*
 * Provides a floating-point constant node with no inputs and one nullable double output that
 * carries a text-box editor. The constructor sets the node's helper text and then builds and
 * registers that output. Load is empty because there is no input to watch.
 */
using Newtonsoft.Json;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Dispatch.LowCode.Nodes.Constant;
using BradeZo.Model;
using System.Collections.Generic;
using System.Linq;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 节点 - 浮点数常量
    /// </summary>
    public class FloatNode : LowCodeNode
    {
        #region 节点基本属性
        public override string Name { get => NameDefine; }

        public static NodeSort MainType { get; set; } = new ConstantNodeType();
        public static string NameDefine { get; set; } = Map("浮点数常量");
        public static string FIcon { get; set; } = "\uED26";
        public static int SortIndex { get; set; } = 1;
        /// <summary>
        /// GetCurrentMethod is evaluated inside the type initializer, so DeclaringType resolves to
        /// FloatNode and the endpoints of this class are collected.
        /// </summary>
        public static System.Collections.Generic.List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion 节点基本属性

        #region 输入输出
        #region 输出端点
        /// <summary>
        /// The type is double?, so the output can be null until a value is assigned.
        /// </summary>
        ValueNodeOutput<double?> Output { get; set; }
        #endregion 输出端点
        #endregion 输入输出

        public FloatNode()
        {
            // This helper text belongs to the node as a whole and is separate from the Helper that
            // the output sets for itself below.
            Helper = new Assist.HelperInfo().Append(Map("自定义设置浮点数常量")).ToString();
            //输出

            Output = new ValueNodeOutput<double?>()
            {
                Name = "Out",
                Editor = new EditorTextBoxVM(),
                HiddenWhenConnect = false,
                Helper = new Assist.HelperInfo().Append(Map("输出浮点数值")).ToString(),
            };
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
