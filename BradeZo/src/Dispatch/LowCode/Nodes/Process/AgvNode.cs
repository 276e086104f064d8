/*
 * Looks up an AGV object by name for the low-code graph: a text input holds the name and one
 * output exposes the result. Load subscribes a handler to the name input, so each new value is
 * passed to Global.Instance.GetAgv and the return value becomes the output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Dispatch.LowCode.Nodes.Constant;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Viewer;
using BradeZo.Viewer.View;

namespace BradeZo.Dispatch.LowCode.Nodes.Process
{
    public class AgvNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new ConstantNodeType();
        public static string NameDefine { get; set; } = "Agv";
        public static string FIcon { get; set; } = "\uE7BA";
        public static int SortIndex { get; set; } = 4;
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name { get => NameDefine;}
        /// <summary>
        /// Field initializers create both endpoints before the constructor body registers them.
        /// </summary>
        ValueNodeInput<string> AgvName = new ValueNodeInput<string>() { Name = CoreHelper.Map("AGV名称"), Helper = new Assist.HelperInfo().Append("输入AGV的名称").ToString(), Editor = new EditorTextBoxVM() };
        ValueNodeOutput<IAgv> Agv = new ValueNodeOutput<IAgv>() { Name = CoreHelper.Map("输出"), Helper = new Assist.HelperInfo().Append(CoreHelper.Map("输出AGV对象")).ToString(), Editor = null };
        public AgvNode() : base()
        {
            InputsAdd(AgvName);
            OutputsAdd(Agv);
        }

        public override void Load()
        {
            Action<object, object> action = (obj, val) =>
            {
                // val as string turns any non-string value into null before the lookup, and
                // whatever GetAgv returns, including null, replaces the previous output.
                Agv.Value = BradeZo.Model.Global.Instance.GetAgv((val as string));
            };
            Assist.Subscribe(AgvName.WhenAnyValue(x => x.Value), action, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
