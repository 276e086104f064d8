/*
 * Finds, when the signal input turns true, the AGV with the smallest known map distance to the
 * station named by the landmark input. The search can be limited to one AGV type and to idle AGVs.
 * The constructor registers three value inputs, the signal input and two outputs, and Load
 * subscribes one handler to changes of the signal input only. The handler reads the other inputs
 * as they stand at that moment, so they must be set before the signal rises. It passes the signal
 * on to the signal output whether or not a search ran.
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
    /// <summary>
    /// 离目标地标最近的AGV
    /// </summary>

    public class SearchNearestAgvNode : LowCodeNode
    {
        public static NodeSort MainType { get; set; } = new OperateNodeType();
        public static string NameDefine { get; set; } = "距离目标地标最近的AGV";//节点类型名称,全局唯一!
        public static string FIcon { get; set; } = "\ue6b5";
        public static int SortIndex { get; set; } = 4;
        //程序集中的所有引脚
        public static List<System.Reflection.PropertyInfo> EndpointsProperties { get; set; } = LowCodeNode.GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the static type name, so every instance reports the same name.
        /// </summary>
        public override string Name => NameDefine;

        //输入端点

        private ValueNodeInput<string> MarkPoint { get; set; } = new ValueNodeInput<string>() { Name = "查询地标", Editor = new EditorTextBoxVM() };
        private ValueNodeInput<string> AgvType { get; set; } = new ValueNodeInput<string>() { Name = "Agv类型限定", Editor = new EditorTextBoxVM() };
        private ValueNodeInput<bool?> FreeAgv { get; set; } = new ValueNodeInput<bool?>() { Name = "空闲AGV", Editor = new EditorCheckBoxVM() };

        //输入信号端点
        private ValueNodeInput<bool?> TI { get; set; } = new ValueNodeInput<bool?>() { Name = "信号输入", Editor = new EditorCheckBoxVM() };
        //输出端点

        private ValueNodeOutput<IAgv> Agv { get; set; } = new ValueNodeOutput<IAgv>() { Name = "距离最近的AGV" };

        //输出信号端点

        private ValueNodeOutput<bool?> TO { get; set; } = new ValueNodeOutput<bool?>() { Name = "信号输出" };


        public SearchNearestAgvNode()
        {

            InputsAdd(MarkPoint);
            InputsAdd(AgvType);
            InputsAdd(FreeAgv);
            InputsAdd(TI);

            OutputsAdd(Agv);
            OutputsAdd(TO);

        }


        public override void Load()
        {

            // Called with the endpoint that changed and its new value; only the signal input is
            // subscribed here, so the comparison with TI acts as a guard.
            var action = new Action<object, object>((obj, val) =>
            {

                if (obj == TI)
                {
                    // Only a true signal starts the search; false or null skips straight to
                    // passing the signal on.
                    if ((bool?)val == true)
                    {
                        if (MarkPoint.Value != null)
                        {
                            var m = MarkPoint.Value;
                            // The landmark text is resolved to a station; when no station matches,
                            // nothing is searched and the AGV output keeps its previous value.
                            var station = BradeZo.Model.Global.Instance.GetStation(m);
                            // An unset idle checkbox (null) counts as false, so busy AGVs are
                            // considered too.
                            var isFree = FreeAgv.Value ?? false;
                            if (station != null)
                            {
                                //仅查询类型为XXX的AGV
                                var filterType = AgvType.Value;
                                List<Agv> agvList = new();
                                // An empty or null type filter takes every non-null AGV; otherwise
                                // only AGVs whose type name equals the filter text exactly are
                                // kept.
                                if (string.IsNullOrEmpty(filterType)) agvList = BradeZo.Model.Global.Instance.Agvs.Where(x => x != null).ToList();
                                else agvList = BradeZo.Model.Global.Instance.Agvs.Where(x => x.AgvType.Name == filterType).ToList();
                                //执行过滤
                                if (isFree) agvList = agvList.Where(x => x.Idle).ToList();

                                // With no candidates left after filtering, the AGV output is left
                                // unchanged rather than cleared.
                                if (agvList.Count > 0)
                                {
                                    List<(IAgv, double)> agvtimes = new();
                                    foreach (var agv in agvList)
                                    {
                                        // Distance is looked up between the index of the markpoint
                                        // the AGV currently stands on and the index of the
                                        // station's markpoint. An AGV on a path or nowhere is left out.
                                        if (agv.Location.GetAgvOn() is not IMarkPoint on) continue;
                                        double dis = MapAnalysisInfo.Instance.GetKnownDistance(on.GetCurrentIndex(), station.MarkPoint.GetCurrentIndex());
                                        agvtimes.Add((agv, dis));
                                    }
                                    // An ascending sort by distance puts the nearest first, and
                                    // OrderBy is stable, so ties keep list order: distances 12.5,
                                    // 4.0, 4.0 pick the first AGV at 4.0. If every candidate was
                                    // skipped, FirstOrDefault gives the default tuple and the
                                    // output becomes null.
                                    Agv.Value = agvtimes.OrderBy(x => x.Item2).FirstOrDefault().Item1;
                                }
                            }
                        }
                    }
                    // Written after the AGV output, so the result is already in place when the
                    // signal output changes.
                    TO.Value = (bool?)val;
                }
            });

            // Only changes of the signal input's Value run the handler; the landmark, type and
            // idle inputs are read, not watched.
            Assist.Subscribe(Assist.WhenAnyValue(TI, x => x.Value), action, true);

        }

        /// <summary>
        /// Adds nothing beyond the base disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
                
    }
}
