/*
 * Places a free-text note on the editing canvas as a single text input that cannot be connected to
 * other nodes and has its value preview hidden. Load attaches no handlers, so the label does
 * nothing while the graph runs.
 */
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using System.Collections.Generic;
using System.ComponentModel;

using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 介绍标签
    /// </summary>
    public class LabelNode : LowCodeNode
    {
        public override string Name { get => NameDefine; }
        public static NodeSort MainType { get; set; } = new SystemNodeType();
        public static string NameDefine { get; set; } = "注释标签";
        public static string FIcon { get; set; } = "\xE772";
        public static int SortIndex { get; set; } = 0;

        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ValueNodeInput<string> Label { get; set; }
        
        public LabelNode()
        {
            this.Helper = Assist.Append(new Assist.HelperInfo(),
                "提供页面注释功能")
                .ToString();
            // The wide text box editor is the only source of the text, since no wire can reach
            // this input.
            Label = new ValueNodeInput<string>()
            {
                Name = "注释标签",
                Editor = new EditorTextBoxMaxWidthVM(),
                ShowValuePreview = false,
                HiddenPreview = true,
                HideConnectionEndpoint =true,
            };
            this.InputsAdd(Label);

        }
        /// <summary>
        /// There is nothing to subscribe: the text is only shown, never processed.
        /// </summary>
        public override void Load()
        {
        }
        /// <summary>
        /// 销毁数据
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
