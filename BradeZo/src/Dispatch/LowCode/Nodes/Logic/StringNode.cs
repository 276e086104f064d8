/*
 * Provides a string constant node with no inputs and a single string output that carries a
 * text-box editor. The constructor sets the node's helper text and builds and registers that
 * output. Load is empty because there is no input to subscribe to, and Dispose only calls the base
 * node.
 */
using BradeZo.Dispatch.LowCode.Editor;
using System.Collections.Generic;
using System.Linq;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 节点 - 字符串常量
    /// </summary>
    public class StringNode : LowCodeNode
    {
        #region 节点基本属性
        public override string Name { get => NameDefine; }

        public static NodeSort MainType { get; set; } = new ConstantNodeType();
        public static string NameDefine { get; set; } = Map("字符串常量");
        public static string FIcon { get; set; } = "\uE629";
        public static int SortIndex { get; set; } = 3;
        /// <summary>
        /// GetCurrentMethod is evaluated inside the type initializer, so DeclaringType resolves to
        /// StringNode for the endpoint scan.
        /// </summary>
        public static System.Collections.Generic.List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion 节点基本属性

        #region 输入输出
        #region 输出端点
        ValueNodeOutput<string> Output { get; set; }
        #endregion 输出端点
        #endregion 输入输出

        public StringNode()
        {
            // This is the node-level helper text, separate from the Helper set on the output
            // below.
            Helper = new Assist.HelperInfo().Append(Map("自定义设置字符串常量")).ToString();
            //输出

            Output = new ValueNodeOutput<string>()
            {
                Name = "Out",
                Editor = new EditorTextBoxVM(),
                HiddenWhenConnect = false,
                Helper = new Assist.HelperInfo().Append(Map("输出字符串值")).ToString(),
            };
            // The output is built in this constructor rather than in a field initializer, so it is
            // registered here once it exists.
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
