/*
 * Resolves a path name typed into the text-box input to an IPath through Global.Instance.GetPath
 * and places the result on the single output endpoint. The constructor registers both endpoints.
 * Load ties the lookup to changes of the name input so the output is refreshed on each edit, and
 * Dispose only calls the base node.
 */
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 节点 - 路径
    /// </summary>
    public class PathNode : LowCodeNode
    {
        #region 节点基本属性
        public override string Name { get => NameDefine; }

        public static NodeSort MainType { get; set; } = new ConstantNodeType();
        public static string NameDefine { get; set; } = Map("路径");
        public static string FIcon { get; set; } = "\uE7BA";
        public static int SortIndex { get; set; } = 6;
        /// <summary>
        /// In a static initializer, GetCurrentMethod is the type initializer, so DeclaringType is
        /// PathNode and the endpoint list describes this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion 节点基本属性

        #region 输入输出
        #region 输入端点
        /// <summary>
        /// 路径名称输入端点
        /// </summary>
        ValueNodeInput<string> PathName = new ValueNodeInput<string>()
        {
            Name = Map("路径名称"),
            Editor = new EditorTextBoxVM(),
            Helper = new Assist.HelperInfo().Append(Map("输入路径名称")).ToString()
        };
        #endregion

        #region 输出端点
        /// <summary>
        /// 路径输出端点
        /// </summary>
        ValueNodeOutput<IPath> Path = new ValueNodeOutput<IPath>()
        {
            Name = Map("输出"),
            Editor = null,
            Helper = new Assist.HelperInfo().Append(Map("输出路径对象")).ToString()
        };
        #endregion
        #endregion

        public PathNode()
        {
            InputsAdd(PathName);
            OutputsAdd(Path);
        }

        public override void Load()
        {
            void OnValueChanged(object obj, object val)
            {
                // A non-string value turns into null through the as cast before GetPath is called.
                // Each change overwrites the output with the result of a fresh lookup.
                Path.Value = BradeZo.Model.Global.Instance.GetPath(val as string);
            }
            PathName.WhenAnyValue(x => x.Value).Subscribe(OnValueChanged, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }


    }
}
