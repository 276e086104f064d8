/*
 * On a true signal, checks whether any AGV stands on a named station and reports the result
 * through Has, HasNot and one AGV. Load subscribes a single handler to TI. A true value resolves
 * the station through the global model and reads its AgvOns collection, and every TI value is then
 * copied to TO. Outputs are written only while handling a true signal, so false or null leaves
 * them as they were.
 */
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    //站点存在AGV
    public class StationHasAgvNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        public static string NameDefine { get; set; } = "站点存在AGV";//节点类型名称,全局唯一!
        public static string FIcon { get; set; } = "\ue6b5";
        public static int SortIndex { get; set; } = 4;
        //程序集中的所有引脚
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name => NameDefine;

        //输入端点

        private ValueNodeInput<string> Station { get; set; } = new ValueNodeInput<string>() { Name = "站点", Editor = new EditorTextBoxVM() };

        //输入信号端点
        private ValueNodeInput<bool?> TI { get; set; } = new ValueNodeInput<bool?>() { Name = "信号输入", Editor = new EditorCheckBoxVM() };
        //输出端点

        private ValueNodeOutput<bool?> Has { get; set; } = new ValueNodeOutput<bool?>() { Name = "存在" };
        private ValueNodeOutput<bool?> HasNot { get; set; } = new ValueNodeOutput<bool?>() { Name = "不存在" };
        /// <summary>
        /// Holds at most one AGV, even though a station may list several in AgvOns.
        /// </summary>
        private ValueNodeOutput<IAgv> Agv { get; set; } = new ValueNodeOutput<IAgv>() { Name = "存在的Agv" };

        //输出信号端点

        private ValueNodeOutput<bool?> TO { get; set; } = new ValueNodeOutput<bool?>() { Name = "信号输出" };


        public StationHasAgvNode()
        {

            InputsAdd(Station);
            InputsAdd(TI);

            OutputsAdd(Has);
            OutputsAdd(HasNot);
            OutputsAdd(Agv);
            OutputsAdd(TO);

        }


        /// <summary>
        /// The pattern matches the other station nodes: a true TI runs the check, and TO always
        /// mirrors TI.
        /// </summary>
        public override void Load()
        {

            // The handler receives the changed endpoint as obj and its new value as val.
            var action = new Action<object, object>((obj, val) =>
            {

                if (obj == TI)
                {
                    // A false or null signal skips the check. Has, HasNot and Agv then keep their
                    // last values, and only TO is updated.
                    if ((bool?)val == true)
                    {
                        var stName = Station.Value;
                        // The name is resolved anew on every true signal, so edits to Station take
                        // effect at the next signal.
                        var station = BradeZo.Model.Global.Instance.GetStation(stName);

                        if (station != null)
                        {

                            // Only the first AGV in AgvOns is reported, even when several AGVs are
                            // on the station.
                            if (station.AgvOns.Count > 0)
                            {
                                Has.Value = true;
                                HasNot.Value = false;
                                // For example, if AgvOns holds AGVs A and B in that order, Has is
                                // true, HasNot false, and Agv is A.
                                Agv.Value = station.AgvOns.FirstOrDefault();
                            }
                            else
                            {
                                Has.Value = false;
                                HasNot.Value = true;
                                // Clearing Agv here keeps an AGV reported by an earlier signal
                                // from remaining on the output after the station empties.
                                Agv.Value = null;
                            }
                        }
                        else
                        {
                            // Unknown station: all three outputs become null. This differs from an
                            // empty station, which gives Has false and HasNot true.
                            Has.Value = null;
                            HasNot.Value = null;
                            Agv.Value = null;
                        }

                    }
                    // TO is set last, after Has, HasNot and Agv, so the passed-on signal follows
                    // the written results.
                    TO.Value = (bool?)val;
                }

            });

            // Only TI changes start the handler. Editing Station alone recomputes nothing.
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), action, true);

        }

        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
