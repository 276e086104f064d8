/*
 * On a true signal, reports which AGVs are driving towards a named station. An AGV counts when its
 * cached route ends in a path whose exit station is that station. Load wires one handler to the TI
 * input. Each true TI resolves the station by name, scans the global AGV collection, and writes
 * Has, HasNot, HasCount and the AGV list before TO passes the signal on. Changing only the Station
 * text does nothing until TI is set to true again.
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
    //站点存在驶来的AGV
    public class StationHasAgvComingNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        public static string NameDefine { get; set; } = "站点存在驶来的AGV";//节点类型名称,全局唯一!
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
        /// <summary>
        /// HasCount is a nullable int, but every branch shown writes a number into it, including 0
        /// for an unknown station.
        /// </summary>
        private ValueNodeOutput<int?> HasCount { get; set; } = new ValueNodeOutput<int?>() { Name = "存在的数量" };
        private ValueNodeOutput<bool?> HasNot { get; set; } = new ValueNodeOutput<bool?>() { Name = "不存在" };
        /// <summary>
        /// Typed as object; after a true signal it holds a List&lt;IAgv&gt;, or null when the
        /// station is unknown.
        /// </summary>
        private ValueNodeOutput<object> Agvs { get; set; } = new ValueNodeOutput<object>() { Name = "驶来的Agv" };

        //输出信号端点

        private ValueNodeOutput<bool?> TO { get; set; } = new ValueNodeOutput<bool?>() { Name = "信号输出" };


        public StationHasAgvComingNode()
        {

            InputsAdd(Station);
            InputsAdd(TI);

            OutputsAdd(Has);
            OutputsAdd(HasCount);
            OutputsAdd(HasNot);
            OutputsAdd(Agvs);
            OutputsAdd(TO);

        }


        /// <summary>
        /// Only a true TI runs the lookup. TO mirrors every TI change, so downstream nodes fire
        /// even when nothing was computed.
        /// </summary>
        public override void Load()
        {

            // The handler receives the endpoint that changed as obj and its new value as val.
            var action = new Action<object, object>((obj, val) =>
            {

                if (obj == TI)
                {
                    // A false or null signal skips the lookup entirely, so Has, HasNot, HasCount
                    // and Agvs keep the values from the last true signal.
                    if ((bool?)val == true)
                    {
                        var stName = Station.Value;
                        // The station is looked up again on every true signal, so a renamed or
                        // newly added station is picked up without reloading.
                        var station = BradeZo.Model.Global.Instance.GetStation(stName);

                        if (station != null)
                        {
                            int cnt = 0;
                            List<IAgv> agvs = new();

                            // Every AGV in the global collection is checked. Those without a
                            // cached route, a route list, a decision or a current path get a null
                            // outStation and are skipped.
                            BradeZo.Model.Global.Instance.Agvs.Foreach(agv =>
                            {
                                //AGV最后的路径的出口站点
                                var outStation = agv.CacheRoute?.Routes?.LastOrDefault()?.Decision?.Info.CurPath?.OutStation;
                                if (outStation != null)
                                {
                                    // Only the exit station of the last route entry is compared,
                                    // so an AGV that passes this station earlier in its route is
                                    // not counted.
                                    if (outStation == station)
                                    {
                                        agvs.Add(agv);
                                        cnt++;
                                    }
                                }
                            });

                            // cnt always equals agvs.Count here, so HasCount and the list length
                            // agree.
                            if (cnt > 0)
                            {
                                // For example, with two AGVs whose last path exits at this
                                // station, HasCount becomes 2, Has true, HasNot false, and Agvs a
                                // list of those two.
                                HasCount.Value = cnt;
                                Has.Value = true;
                                HasNot.Value = false;
                                Agvs.Value = agvs;
                            }
                            else
                            {
                                HasCount.Value = 0;
                                Has.Value = false;
                                HasNot.Value = true;
                                // A known station with no incoming AGV yields an empty list, not
                                // null. Downstream logic can then tell "none coming" apart from
                                // "station unknown".
                                Agvs.Value = agvs;
                            }

                        }
                        else
                        {
                            // For an unknown station, Has and HasNot are both null rather than
                            // opposite values, and only HasCount falls back to 0.
                            HasCount.Value = 0;
                            Has.Value = null;
                            HasNot.Value = null;
                            Agvs.Value = null;
                        }

                    }
                    // TO is written only after the result outputs, so the signal leaves this node
                    // after its results are set.
                    TO.Value = (bool?)val;
                }

            });

            // Only TI is subscribed. Station is read inside the handler but does not trigger it.
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), action, true);

        }

        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
