/*
 * Each time the signal input becomes true, builds a fresh list of every idle AGV from the global
 * model, then passes the signal on. The list reflects the idle flags at that moment only and stays
 * the same until the next trigger. When no AGV is idle, the output is an empty list rather than
 * null.
 */
using BradeZo.Dispatch.LowCode;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules.Algorithm;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// 获取空闲的AGV列表
    /// </summary>
    public class GetFreeAgvsNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new ConstantNodeType();

        public static string NameDefine { get; set; } = "获取空闲的AGV列表";

        public static new string FIcon { get; set; } = "\uE7BA";

        public static int SortIndex { get; set; } = 2;

        public static List<PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod()!.DeclaringType);

        public override string Name => NameDefine;

        private ValueNodeOutput<List<IAgv>?> Agv = new()
        {
            Name = "Agv列表",
            Editor = null            
        };

        private ValueNodeInput<bool?> TI = new()
        {
            Name = "信号输入",
            Editor = new EditorCheckBoxVM(),
            Helper = Assist
            .Append(new Assist.HelperInfo(), "信号输入")
            .ToString()
        };

        private ValueNodeOutput<bool?> TO = new()
        {
            Name = "信号输出",
            Helper = Assist
            .Append(new Assist.HelperInfo(), "信号输出")
            .ToString()
        };

        public GetFreeAgvsNode() : base()
        {
            InputsAdd(TI);
            OutputsAdd(Agv);
            OutputsAdd(TO);
        }

        public override void Load()
        {
            Action<object?, object?> Watcher = (obj, val) =>
            {
                if (obj == TI)
                {
                    if ((bool?)val == true)
                    {
                        // Filters on each AGV's Idle flag, casts the matches to IAgv and copies
                        // them into a new List, so later changes to the global collection do not
                        // alter this output.
                        Agv.Value = BradeZo.Model.Global.Instance.Agvs.Where(x => x.Idle).Cast<IAgv>().ToList();
                    }

                    // The signal is passed on after the list has been assigned, including false
                    // and null values, which leave the last list in place.
                    TO.Value = (bool?)val;
                }
            };

            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), Watcher, true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
