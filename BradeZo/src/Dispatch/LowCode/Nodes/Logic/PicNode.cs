/*
 * Resolves a Pic name typed into the text-box input to an IPic through Global.Instance.GetPic and
 * places the result on the output endpoint. The constructor registers the input and the output,
 * and Load ties the lookup to changes of the input's value so the output stays in step with each
 * edit. Dispose only calls the base node.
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
    /// 节点 - Pic
    /// </summary>
    public class PicNode : LowCodeNode
    {
        #region 节点基本属性
        public override string Name { get => NameDefine; }

        public static NodeSort MainType { get; set; } = new ConstantNodeType();
        /// <summary>
        /// Unlike the endpoint names in this class, the node name is a literal string that is not
        /// passed through Map.
        /// </summary>
        public static string NameDefine { get; set; } = "Pic";
        public static string FIcon { get; set; } = "\uE7BA";
        public static int SortIndex { get; set; } = 4;
        /// <summary>
        /// In a static initializer, GetCurrentMethod is the type initializer, so DeclaringType is
        /// PicNode and the endpoint list describes this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion 节点基本属性

        #region 输入输出
        #region 输入端点
        /// <summary>
        /// Pic名称输入端点
        /// </summary>
        ValueNodeInput<string> PicName = new ValueNodeInput<string>()
        {
            Name = Map("Pic名称"),
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append(Map("输入Pic的名称")).ToString()
        };
        #endregion

        #region 输出端点
        /// <summary>
        /// Pic输出端点
        /// </summary>
        ValueNodeOutput<IPic> Pic = new ValueNodeOutput<IPic>()
        {
            Name = Map("输出"),
            Editor = null,
            Helper = new Assist.HelperInfo().Append(Map("输出Pic对象")).ToString()
        };
        #endregion
        #endregion

        public PicNode()
        {
            InputsAdd(PicName);
            OutputsAdd(Pic);
        }

        public override void Load()
        {
            void OnValueChanged(object obj, object val)
            {
                // The as cast turns any non-string value into null before GetPic runs, and each
                // change overwrites the output with a new lookup.
                Pic.Value = BradeZo.Model.Global.Instance.GetPic(val as string);
            }
            PicName.WhenAnyValue(x => x.Value).Subscribe(OnValueChanged, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
