/*
 * Routes a boolean condition to two complementary outputs. A true IF sets True to true and False
 * to false, and a false IF does the reverse. A null condition leaves both outputs at their
 * previous values.
 */
using BradeZo.Dispatch.LowCode.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// If条件选择分支
    /// </summary>
    public class IFNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new FlowControlNodeType();
        public static string NameDefine { get; set; } = "条件分支";
        public static string FIcon { get; set; } = "\uE675";
        public static int SortIndex { get; set; } = 1;
        /// <summary>
        /// Inside this static initializer GetCurrentMethod has IFNode as its DeclaringType, so the
        /// endpoints come from this class.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType!);
        public override string Name => NameDefine;
        ValueNodeInput<bool?> IF { get; set; }
        ValueNodeOutput<bool?> True { get; set; }
        ValueNodeOutput<bool?> False { get; set; }

        /// <summary>
        /// Holds the handler that Load subscribes to the IF endpoint.
        /// </summary>
        Action<object, object?>? actionSelf = null;
        public IFNode()
        {
            Helper = new Assist.HelperInfo()
                .Append("提供If条件选择分支工具，可用于分支选择逻辑处理")
                .ToString();
            IF = new ValueNodeInput<bool?>()
            {
                Name = "条件",
                Editor = new EditorCheckBoxVM(),
                Helper = new Assist.HelperInfo()
                .Append("启动信号，false - true开始一次循环，索引自动恢复到最小索引")
                .ToString()
            };
            True = new ValueNodeOutput<bool?>()
            {
                Name = "真",
                Helper = new Assist.HelperInfo()
                .Append("输出信号，整个功能块操作完成后输出一次")
                .ToString()
            };
            False = new ValueNodeOutput<bool?>()
            {
                Name = "假",
                Helper = new Assist.HelperInfo()
                .Append("输出信号，整个功能块操作完成后输出一次")
                .ToString()
            };
            InputsAdd(IF);
            OutputsAdd(True);
            OutputsAdd(False);
        }
        public override void Load()
        {
            actionSelf = (obj, val) =>
            {
                // Only IF is subscribed, and the check still ignores any other obj.
                if (obj == IF)
                {
                    // A null value skips the update; a non-null value is cast directly to bool.
                    if (val != null)
                    {
                        if ((bool)val)
                        {
                            // In both branches True is written before False, so a listener on
                            // False already sees the new True value.
                            True.Value = true;
                            False.Value = false;
                        }
                        else
                        {
                            True.Value = false;
                            False.Value = true;
                        }
                    }
                }
            };
            Assist.Subscribe(IF.WhenAnyValue(x => x.Value), actionSelf, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
