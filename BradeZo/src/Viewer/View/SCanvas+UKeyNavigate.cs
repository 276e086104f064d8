/*
 * Drives quick operations on the canvas from single-item selections. In GoTo mode an idle AGV and
 * then a station are chosen, after which a navigation task is run and logged. In PickAndDrop mode
 * a loaded station and then a different empty station are chosen over two Steps, and their marks
 * are stored on the AGV. With a set of AGV names, one station selection sends all of them to it.
 * Each completed or cancelled operation ends with Clear and hides the quick-operate panel.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.TaskInfo;
using BradeZo.Viewer.View.Controls;
using System.Collections.Generic;
using System.Windows;
using static BradeZo.Model.API;
using Global = BradeZo.Model.Global;

namespace BradeZo.Viewer.View
{
    public partial class SCanvas
    {
        public partial class UKeyNavigateType
        {
            private void ItemSelecttion_SelectionChanged(object sender, ItemSelecttion.SelectionChangedEventArgs e)
            {
                // Nothing happens until Start is set, and Clear resets it, so each operation must
                // be started again.
                if (!Start) return;
                // Only a single selected item counts. Empty or multi-item selections are ignored.
                if (e.ItemSelecttion.Count == 1)
                {
                    if (OperatorType == OperatorTypeEnum.GoTo)
                    {
                        if (e.ItemSelecttion[0] is AgvView agv)
                        {
                            Agv agvModel = agv.Model as Agv;
                            // The first idle AGV clicked is kept. Later AGV clicks are ignored
                            // while Agv is set.
                            if (agvModel.Idle && string.IsNullOrEmpty(Agv))
                            {
                                Agv = agvModel.Name;
                            }
                        }
                        else if (e.ItemSelecttion[0] is StationView station)
                        {
                            // A station becomes the target only after an AGV is chosen, and only
                            // once. Its MarkPoint value, as text, becomes TargetMark.
                            if (string.IsNullOrEmpty(TargetMark) && !string.IsNullOrEmpty(Agv))
                                TargetMark = (station.Model as Station).MarkPoint.GetValue().ToString();
                        }
                        // With both Agv and TargetMark filled, the navigation task is sent, its
                        // start and end marks are logged, and the state is reset.
                        if (Finished())
                        {
                            //添加任务
                            TaskResult taskResult = TaskHelper.RunTask(CoreHelper.Map("导航到目标点"), (paras) =>
                            {
                                // The same mark is passed under both the target key and the
                                // landmark key.
                                paras["AGV"] = Agv;
                                paras["目标点"] = TargetMark;
                                paras["地标信息"] = TargetMark;
                            });

                            SLogHelper.SLogCreate($"创建导航任务 Agv:{Agv}, 起点:{GetAgv(Agv)?.Location?.OnMarkPoint?.MarkPointValueMirror}, 终点:{TargetMark}", SLogTypeEnum.Info, SLogSourceEnum.Task);
                            Clear();
                            Global.Canvas.HideQuickOperate();
                        }
                    }
                    else if (OperatorType == OperatorTypeEnum.PickAndDrop)
                    {
                        // Records whether the clicked station was accepted for the current step.
                        bool flag = false;
                        // Step 0 picks the pick-up station, which must have cargo areas and not be
                        // empty per API.IsEmpty. Any other selection cancels the operation.
                        if (Step == 0)
                        {
                            if (e.ItemSelecttion[0] is StationView station)
                            {
                                Station station1 = station.Model as Station;
                                if (station1.CargoAreas.Count > 0)
                                {
                                    if (!API.IsEmpty(station1))
                                    {
                                        PickMark = station1.Mark;
                                        flag = true;
                                    }
                                }
                            }
                            if (!flag)
                            {
                                Clear();
                                Global.Canvas.HideQuickOperate();
                            }
                            else
                            {
                                // Prompt for the drop station and wait for the next selection.
                                Global.Canvas.LongTimeQuickoOperate(new List<string>(), CoreHelper.Map("请选择需要Agv送货的站点"));
                                Step++;
                            }
                        }
                        else if (Step == 1)
                        {
                            // A selection that is not a station, or is the pick station again, is
                            // ignored, and Step stays at 1.
                            if (e.ItemSelecttion[0] is StationView station && (station.Model as Station).Mark != PickMark)
                            {
                                if (e.ItemSelecttion[0] is StationView station1)
                                {
                                    Station station2 = station1.Model as Station;
                                    // The drop station must have cargo areas and be empty.
                                    // Otherwise the operation is cancelled.
                                    if (station2.CargoAreas.Count > 0)
                                    {
                                        if (API.IsEmpty(station2))
                                        {
                                            DropMark = station2.Mark;
                                            flag = true;
                                        }
                                    }
                                }
                                if (!flag)
                                {
                                    //  取消导航
                                    Clear();
                                    Global.Canvas.HideQuickOperate();
                                }
                                else
                                {
                                    //  添加取放货
                                    Agv agv = GetAgv(Agv) as Agv;
                                    // The marks are stored on the AGV named by Agv, not run as a
                                    // task here. Clear then resets the operation.
                                    agv.PickAndDrop = new Agv.PickAndDropInfo
                                    {
                                        PickMark = PickMark,
                                        DropMark = DropMark
                                    };
                                    Clear();
                                    Global.Canvas.HideQuickOperate();
                                }
                            }
                        }
                    }
                }
                // If the single-AGV flow above already ran Clear, AgvCollection is null and this
                // block is skipped.
                if (AgvCollection?.Count > 0 && e.ItemSelecttion.Count == 1)
                {
                    if (e.ItemSelecttion[0] is StationView station)
                    {
                        // A station overwrites any earlier TargetMark. A non-station selection
                        // keeps the previous one, so tasks are still sent if one was set.
                        TargetMark = (station.Model as Station).MarkPoint.GetValue().ToString();
                    }
                    if (!string.IsNullOrEmpty(TargetMark))
                    {
                        // One navigation task per AGV, each lambda capturing its own loop
                        // variable.
                        foreach (string agvTmp in AgvCollection)
                        {
                            //添加任务
                            TaskResult taskResult = TaskHelper.RunTask(CoreHelper.Map("导航到目标点"), (paras) =>
                            {
                                paras["AGV"] = agvTmp;
                                paras["目标点"] = TargetMark;
                            });

                            SLogHelper.SLogCreate($"创建导航任务 Agv:{agvTmp}, 起点:{GetAgv(agvTmp)?.Location?.OnMarkPoint?.MarkPointValueMirror}, 终点:{TargetMark}", SLogTypeEnum.Info, SLogSourceEnum.Task);
                        }

                        //  导航完成
                        Clear();
                        Global.Canvas.HideQuickOperate();
                    }
                }
            }

            public enum OperatorTypeEnum
            {
                GoTo,
                PickAndDrop
            }

            public string Agv { get; set; }
            public string TargetMark { get; set; }
            public bool Start { get; set; }
            public string PickMark { get; set; }
            public string DropMark { get; set; }

            /// <summary>
            /// True only once both an AGV name and a target mark are non-empty. PickMark and
            /// DropMark play no part.
            /// </summary>
            public bool Finished()
            {
                return !string.IsNullOrEmpty(Agv) && !string.IsNullOrEmpty(TargetMark);
            }

            /// <summary>
            /// Resets to an idle GoTo state with Start off, so selection changes are ignored until
            /// Start is set again.
            /// </summary>
            public void Clear()
            {
                OperatorType = OperatorTypeEnum.GoTo;
                Start = false;
                Agv = null;
                AgvCollection = null;
                TargetMark = null;
                PickMark = null;
                DropMark = null;
                Step = 0;
            }
        }
    }
}
