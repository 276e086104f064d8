/*
 * Repeatedly assigns unallocated Task2 orders to vehicles and starts their work, one pass every
 * five seconds until breakFlag is set. Each pass gathers free vehicles, allocated tasks that are
 * not running, and unallocated tasks, then runs CalcCacheRatios for each unallocated task in
 * parallel before its CacheRatios candidates are read. Tasks are then taken in priority order, and
 * each either goes to an idle vehicle, is spliced after an allocated task, or is appended to the
 * tail of another task's chain. Chains are linked through Prev and Next, and the vehicle and "已分配"
 * status are then spread along each chain and recorded in that vehicle's Task2Relation in
 * Task2Infos. A pass that throws is dropped, and the next one starts after the delay.
 */
using AvalonDock.Layout;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.OpenApi.Models;

using Newtonsoft.Json;

using BradeZo.Items;
using BradeZo.Model.Navigation;
using BradeZo.Model.TaskInfo;
using BradeZo.Windows;

using QRCoder;

using Swashbuckle.AspNetCore.Filters;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Linq;
using System.Net.WebSockets;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Xml.Linq;

using Task = System.Threading.Tasks.Task;

namespace BradeZo.Model {
    public static partial class API {
        /// <summary>
        /// Runs for the life of the loop and returns only after breakFlag is seen set at the end of
        /// a pass.
        /// </summary>
        static async Task Each_Task2() {
            // Decides whether a vehicle counts as free for this allocation; the task argument is
            // not read, and a null vehicle always counts as free.
            bool isFreeForTask2(Task2 task, BradeZo.Model.Interface.IAgv agv) {
                if (agv is null) return true;
                // Tasks whose TaskInfo is "推挤任务" are left out of the count, so a vehicle doing
                // only those can still be treated as free.
                var otherTaskCount = agv.Tasks.Where(x => x.TaskInfo != "推挤任务").Count();
                return otherTaskCount == 0 && Task2Infos.Instance.GetTaskFromDev(agv) is null || Task2Infos.Instance.GetTaskFromDev(agv)?.Count == 0;
            }

            while (true) {
                try {
                    // Each free vehicle is paired with its current mark-point value, which is null
                    // when the vehicle is not on a mark point, and with a false flag.
                    var freeAgvs = 
                        Agvs.Where(x => isFreeForTask2(null,x)) //TaskEntity中没Simple Task或Task信息不是'推挤任务'则认为没有任何外部任务
                            .Select(x => new FreeAgv<string, BradeZo.Items.Agv, bool>(x.Location?.OnMarkPoint?.MarkPointValueMirror, x, false))
                            .ToList();
                    // Picks the AgvType shared by the most free vehicles; for two of type A and
                    // three of type B it yields B. It is null when there are no free vehicles, and
                    // among tied types the one whose group comes last wins.
                    var moreAgvType = freeAgvs.GroupBy(x => x.agv.AgvType).OrderBy(x => x.Count()).LastOrDefault()?.Key;

                    // These allocated tasks are candidates that a new task can be spliced after.
                    var allocationTasks = Task2Infos.Instance.AllTasks.Where(x => x.Status == "已分配" && !x.Running).ToList();
                    // Status "" marks a task as unallocated, and Distinct drops repeats as Task2
                    // equality defines them. This list is shared by the scoring tasks and shrinks
                    // under the lock.
                    var tasks = Task2Infos.Instance.AllTasks.Where(x => x.Status == "").Distinct().ToList();
                    // A separate copy ordered by Time, which the scoring loop walks; because it is
                    // never trimmed, every unallocated task gets scored.
                    var unallocationTasks = tasks.OrderBy(x => x.Time).ToList();
                    DateTime start = DateTime.Now;
                    var scoringTasks = new List<Task>();

                    // 遍历所有未分配的任务
                    foreach (var task in unallocationTasks) {
                        // Under the lock, each task picks the nearest free vehicle, allocated
                        // drop-off and unallocated drop-off to its pickup by Manhattan distance and
                        // removes only one of them, in that order of preference. Its candidates
                        // are then scored into CacheRatios from copies of the lists as it read them.
                        var scoringTask = Task.Run(async () => {
                            await Task.Delay(10); // 任务启动延迟
                            RefreshCacheUsing cache;
                            // The Task.Run bodies run concurrently, and this one lock on freeAgvs
                            // guards all three shared lists while they are read, copied and
                            // trimmed.
                            lock (freeAgvs) {
                                var nearestFreeAgv = freeAgvs.MinBy(x => x.agv.View.KeyPoint.ManhattanDist(task.FromSta.View.KeyPoint));
                                var nearestAllocatedTask = allocationTasks.MinBy(x => x.ToSta.View.KeyPoint.ManhattanDist(task.FromSta.View.KeyPoint));
                                var nearestUnallocatedTask = tasks.MinBy(x => x.ToSta.View.KeyPoint.ManhattanDist(task.FromSta.View.KeyPoint));
                                // The snapshot is taken before the removal below, so this task
                                // still scores the candidate it is about to take away from later
                                // tasks.
                                cache = new RefreshCacheUsing() { freeAgvs = freeAgvs.ToList(), moreAgvType = moreAgvType, allocationTasks = allocationTasks.ToList(), unallocationTasks = tasks.ToList() };
                                if (nearestFreeAgv is not null) {
                                    freeAgvs.Remove(nearestFreeAgv);
                                }
                                else if (nearestAllocatedTask is not null) {
                                    allocationTasks.Remove(nearestAllocatedTask);
                                }
                                else {
                                    // When tasks is empty, nearestUnallocatedTask is null and
                                    // List.Remove(null) simply returns false.
                                    tasks.Remove(nearestUnallocatedTask);
                                }
                            }
                            // Scoring runs outside the lock, so it overlaps with the scoring of
                            // other tasks.
                            await CalcCacheRatios(task, cache);
                        });
                        scoringTasks.Add(scoringTask);
                        // The 5 ms stagger makes earlier tasks by Time likely, though not certain,
                        // to reach the lock first.
                        await Task.Delay(5);
                    }

                    // All CacheRatios must be filled before the selection loop below reads them.
                    await System.Threading.Tasks.Task.WhenAll(scoringTasks);
                    // Holds targets that received a new neighbour in this pass, so that each one
                    // takes at most one new task per pass.
                    var extendedTargets = new List<Task2>();
                    // 按优先级排序
                    var sortedTaskList = unallocationTasks.OrderByDescending(x => x.Priority).ThenBy(x => x.Time).ToList();
                    foreach (var pendingTask in sortedTaskList) {
                        var fromMark = pendingTask.FromMark;
                        var toMark = pendingTask.ToMark;
                        var type = pendingTask.Type;

                        // 优先级策略
                        var ratios = pendingTask.CacheRatios.OrderBy(x => x.Item4?.Item2 == null ? int.MaxValue : (x.Item3 == null ? x.Item4.Value.Item2.Value : x.Item4.Value.Item2.Value + x.Item3.PrevRatioSum)).ToList();
                        if (pendingTask.Priority != 0) {
                            // For a priority task, candidates are re-sorted by how many
                            // nonzero-priority tasks their vehicle already holds. OrderBy is
                            // stable, so the cost order still breaks ties, and a null vehicle
                            // sorts last.
                            ratios = ratios.OrderBy(x => x.Item2 == null ? int.MaxValue : (Task2Infos.Instance.TaskRelation.Where(y => y.Agv == x.Item2).FirstOrDefault()?.Task2s.Where(y => y.Priority != 0).Count() ?? 0)).ToList();
                        }

                        // The first candidate that passes its checks takes the task and breaks
                        // out; if none passes, the task stays unallocated until the next pass.
                        foreach (var item in ratios) {
                            if (extendedTargets.Contains(item.Item3)) continue;
                            // 优先从空闲AGV中选择最佳匹配
                            if (item.Item1 == Task2PickFromEnum.IdleAgv) {
                                var agv = item.Item2;
                                var count = agv.Tasks.Where(x => x.TaskInfo != "推挤任务").Count();
                                // The vehicle's state is checked again here because the cached
                                // entry was scored earlier in the pass.
                                if (count == 0 && (Task2Infos.Instance.GetTaskFromDev(agv) is null || Task2Infos.Instance.GetTaskFromDev(agv)?.Count == 0)) {

                                    pendingTask.Agv = agv;

                                    // Finds this vehicle's relation, or creates one and registers
                                    // it, so each vehicle keeps one list of its Task2s.
                                    var taskRelation = Task2Infos.Instance.TaskRelation.Where(x => x.Agv == agv)?.FirstOrDefault();
                                    if (taskRelation == null) {
                                        taskRelation = new Task2Relation() { Agv = agv };
                                        Task2Infos.Instance.TaskRelation.Add(taskRelation);
                                    }
                                    taskRelation.Task2s.Add(pendingTask);
                                    break;
                                }
                            }
                            // 其次选择可合并的已分配任务
                            else if (item.Item1 == Task2PickFromEnum.AllocationTask) {
                                var target = item.Item3;
                                var agv = target.Agv;

                                // Skips targets that are already on the same chain as the pending
                                // task, whichever way round.
                                if (pendingTask.ChainContains(target) || target.ChainContains(pendingTask)) {
                                    continue;
                                }

                                // A null Item4 makes the comparison false, so such a candidate
                                // passes only for a priority task.
                                if (item.Item4?.Item1 <= Global.Instance.MergeTaskAbsoluteValue || pendingTask.Priority != 0) {
                                    if (agv != null) {
                                        var taskRelation = Task2Infos.Instance.TaskRelation.Where(x => x.Agv == agv)?.FirstOrDefault();
                                        // Average ignores null counts and is null when there are
                                        // no relations. With counts 2, 4 and 6 the limit is 6, so
                                        // a vehicle holding 5 may take more but one holding 6 may
                                        // not.
                                        var total = Task2Infos.Instance.TaskRelation.Average(x => x.Task2s?.Count);
                                        if (taskRelation == null || (taskRelation.Task2s?.Count ?? 0) < 1.5 * total) {
                                            var succ = target.Next;
                                            // When the target's successor has the pending task's
                                            // type but not the target's type, the empty run from
                                            // the pending drop-off to the successor's pickup is
                                            // checked. If it exceeds MergeTaskMostValue, the
                                            // candidate is skipped.
                                            if (succ != null && succ.Type == pendingTask.Type && target.Type != succ.Type) {

                                                var mergeThawRation = CalcSrcToDestRatio(pendingTask.ToMark, succ.FromMark, null, moreAgvType);
                                                if (mergeThawRation?.Item1 > Global.Instance.MergeTaskMostValue) {
                                                    continue;
                                                }
                                            }

                                            //计算空载比例
                                            var totalFree = succ == null ? (0, 0) : CalcSrcToDestRatio(pendingTask.ToMark, succ.FromMark, null, moreAgvType);
                                            // With no successor, the empty-run check passes
                                            // outright, but the target's type must still differ
                                            // from the pending task's type.
                                            if ((succ == null || totalFree?.Item1 <= Global.Instance.MergeTaskMostValue) &&
                                                target.Type != pendingTask.Type) {

                                                //补差
                                                extendedTargets.Add(target);
                                                pendingTask.Agv = agv;

                                                // Splices the pending task into the doubly linked
                                                // chain, so A→C becomes A→B→C, with Prev updated on
                                                // both sides.
                                                target.Next = pendingTask;
                                                pendingTask.Prev = target;
                                                pendingTask.Next = succ;
                                                if (succ != null)
                                                    succ.Prev = pendingTask;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // 最后选择无后续任务的任务
                            else if (item.Item1 == Task2PickFromEnum.UnallocationTask) {
                                var target = item.Item3;
                                var agv = target.Agv;
                                // Only tails that already have a vehicle qualify. In this pass
                                // that includes unallocated tasks given a vehicle earlier in the
                                // priority order.
                                if (target.Next == null && agv != null) {
                                    if (pendingTask.ChainContains(target) || target.ChainContains(pendingTask)) {
                                        continue;
                                    }
                                    var taskRelation = Task2Infos.Instance.TaskRelation.Where(x => x.Agv == agv)?.FirstOrDefault();
                                    var total = Task2Infos.Instance.TaskRelation.Average(x => x.Task2s?.Count);
                                    if (taskRelation == null || (taskRelation.Task2s?.Count ?? 0) < 1.5 * total) {
                                        extendedTargets.Add(target);
                                        pendingTask.Agv = agv;
                                        target.Next = pendingTask;
                                        pendingTask.Prev = target;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    #region 详情1

                    if (unallocationTasks.Count > 0) {
                        var unallocationTasksWithAgv = unallocationTasks.Where(x => x.Agv != null);
                        foreach (var pendingTask in unallocationTasksWithAgv) {
                            var agv = pendingTask.Agv;
                            var fromMark = pendingTask.FromMark;
                            var toMark = pendingTask.ToMark;
                            var type = pendingTask.Type;

                            var agvRelation = Task2Infos.Instance.TaskRelation.Where(x => x.Agv == agv).FirstOrDefault();
                            var next = pendingTask.Next;
                            // Walks forward from the pending task, giving each later chain member
                            // the same vehicle and adding it to the relation once.
                            while (next != null) {
                                next.Agv = agv;
                                if (!agvRelation.Task2s.Contains(next))
                                    agvRelation.Task2s.Add(next);
                                next = next.Next;
                            }
                            var head = pendingTask.GetHead();

                            if (agvRelation.Task2s.Where(x => x.Priority != 0).Any()) {
                                var prioritys = agvRelation.Task2s.Where(x => x.Priority != 0).OrderByDescending(x => x.Priority).ToList();
                                foreach (var item in prioritys) {
                                    var idx = item.GetIdx();
                                }
                            }

                            // Walks the whole chain from the head found by GetHead. Only entries
                            // still at Status "" are changed, so tasks already allocated keep
                            // their settings.
                            while (head != null) {
                                if (head.Status == "") {
                                    // The target station of "入库" and "紧急回流" tasks is recorded once
                                    // in AsStorageSta.
                                    if (head.Type == "入库" || head.Type == "紧急回流")
                                        if (!Task2Infos.Instance.AsStorageSta.Contains(head.ToSta))
                                            Task2Infos.Instance.AsStorageSta.Add(head.ToSta);
                                    head.Agv = agv;
                                    head.Status = "已分配";
                                    head.AllocationTime = DateTime.Now;
                                    head.Parent = Task2Infos.Instance.TaskRelation.Where(x => x.Agv == agv).FirstOrDefault();
                                    if (!agvRelation.Task2s.Contains(head))
                                        agvRelation.Task2s.Add(head);
                                }
                                head = head.Next;
                            }
                        }
                    }

                    #endregion

                    var elapsed = (start - DateTime.Now).Duration().TotalSeconds;

                    // A relation is dispatched only when its vehicle's Tasks count is zero and it
                    // has no RunningTask. A null Tasks makes the comparison false, so that vehicle
                    // is skipped.
                    Task2Infos.Instance.TaskRelation.Foreach(relation => {
                        var agv = relation.Agv;
                        if (agv.Tasks?.Count == 0) {
                            if (relation.RunningTask == null) {
                                // Only the head of the chain reached from the relation's first
                                // Task2 is started, and only if it is not already running.
                                Task2 task = relation.Task2s.FirstOrDefault()?.GetHead();
                                if (task != null) {
                                    if (task.Running == false) {
                                        task.Parent = relation;
                                        task.Run();
                                    }
                                }
                            }
                        }
                    });
                }
                catch (Exception) {
                }

                // Five seconds between passes; breakFlag is read only after this wait, so stopping
                // can take up to that long.
                await System.Threading.Tasks.Task.Delay(5000);

                if (breakFlag) break;
            }
        }
    }
}
