/*
 * Fills a task's CacheRatios with scored candidates from CalcSrcToDestRatio after setting
 * SelfRatio from the task's own route. It scans idle AGVs, allocated tasks and unallocated tasks,
 * each ordered by Manhattan distance to the task's FromSta, and tags each entry with its source.
 * Each scan can stop early on a good score, and short awaits yield between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using BradeZo.Model.Interface;
using static BradeZo.Model.API;
using BradeZo.Model.TaskInfo;
using BradeZo.PublicAPI;
using Task = System.Threading.Tasks.Task;
namespace BradeZo.Model
{
    public static partial class API
    {
        static async Task CalcCacheRatios(Task2 task, RefreshCacheUsing cache)
        {
            string FromMark = task.FromMark;
            string ToMark = task.ToMark;
            string type=task.Type;
            if(type== "入库"||type== "紧急回流")
            {
                // The Contains check adds each station only once.
                if (!Task2Infos.Instance.AsStorageSta.Contains(task.ToSta)) Task2Infos.Instance.AsStorageSta.Add(task.ToSta);
            }    
            task.CacheRatios.Clear();
            //计算除自己外的所有任务
            //计算本次任务的
            var t = CalcSrcToDestRatio(FromMark, ToMark, null, cache.moreAgvType);
            // t is a nullable tuple, so both it and its Item2 are checked before unwrapping;
            // otherwise SelfRatio becomes 1000000.
            if (t != null && t?.Item2 != null)
            {
                var val = (t.GetValueOrDefault()).Item2;
                task.SelfRatio = (double)val;
            }
            else
                task.SelfRatio = 1000000;

            var freeAgvOrdered = cache.freeAgvs.Where(x => x.agv != null).OrderBy(x => ManhattanDist(x.agv.View.KeyPoint, task.FromSta.View.KeyPoint)).ToList();
            int i = 0;
            //找一个空闲车
            foreach (var freeAgv in freeAgvOrdered)
            {
                if (freeAgv.used || freeAgv.agv == null) continue;
                // An AGV holding any task whose TaskInfo differs from 推挤任务 is skipped.
                if (freeAgv.agv.Tasks.Where(x => x.TaskInfo is not "推挤任务").Count() != 0) continue;
                var agvRelation = Task2Infos.Instance.TaskRelation.Where(x => x.Agv == freeAgv.agv).FirstOrDefault();
                var avgTaskCount = Task2Infos.Instance.TaskRelation.Average(x => x.Task2s?.Count);
                // AGVs holding more than 1.5 times the average task count are skipped: with an
                // average of 2, one holding 4 is skipped and one holding 3 is kept. The nullable
                // Average ignores null counts and gives null for an empty TaskRelation, which
                // skips nothing.
                if ((agvRelation != null && ((agvRelation.Task2s?.Count > (1.5 * avgTaskCount)) && avgTaskCount.HasValue)))
                    continue;
                t = CalcSrcToDestRatio(freeAgv.current, FromMark, freeAgv.agv, null);
                task.CacheRatios.Add((Task2PickFromEnum.IdleAgv, freeAgv.agv, null, t));
                // && binds tighter than ||, so the scan stops on a score at or under
                // MergeTaskAbsoluteValue, or on the third at or under MergeTaskMostValue. ++i runs
                // only when that comparison holds, and a null score passes neither test.
                if(t?.Item1 <= Global.Instance.MergeTaskAbsoluteValue
                    || t?.Item1 <= Global.Instance.MergeTaskMostValue && ++i >= 3)
                    break;
                await Task.Delay(5);
            }
            await Task.Delay(10);
            i=0;
            //找一个正在执行的任务
            var allocationTasks= cache.allocationTasks.OrderBy(x => ManhattanDist(x.ToSta.View.KeyPoint,
            task.FromSta.View.KeyPoint)).ToList();
            foreach (var runningTask in allocationTasks)
            {
                var agvRelation = Task2Infos.Instance.TaskRelation.Where(x => x.Agv == runningTask.Agv).FirstOrDefault();
                var avgTaskCount = Task2Infos.Instance.TaskRelation.Average(x => x.Task2s?.Count);
                if ((agvRelation != null && ((agvRelation.Task2s?.Count > (1.5 * avgTaskCount)) && avgTaskCount.HasValue)))
                    continue;
                t = CalcSrcToDestRatio(runningTask.ToMark, FromMark, runningTask.Agv, null);
                task.CacheRatios.Add((Task2PickFromEnum.AllocationTask,
                    runningTask.Agv, runningTask, t));

                if (t?.Item1 <= Global.Instance.MergeTaskAbsoluteValue
                    || t?.Item1 <= Global.Instance.MergeTaskMostValue && ++i >= 3)
                    break;
                await Task.Delay(5);
            }
            await Task.Delay(10);
            i=0;
            //找一个任务
            var unallocationTasks = cache.unallocationTasks.OrderBy(x => ManhattanDist(x.ToSta.View.KeyPoint,
task.FromSta.View.KeyPoint)).ToList();
            foreach (var unallocationTask in unallocationTasks)
            {
                // The task itself is skipped. This scan has no load check and passes
                // cache.moreAgvType instead of an AGV.
                if (unallocationTask == task) continue;
                t = CalcSrcToDestRatio(unallocationTask.ToMark, FromMark, null, cache.moreAgvType);
                task.CacheRatios.Add((Task2PickFromEnum.UnallocationTask, null, unallocationTask, t));
                if (t?.Item1 <= Global.Instance.MergeTaskAbsoluteValue
                     || t?.Item1 <= Global.Instance.MergeTaskMostValue && ++i >= 3)
                    break;
                await Task.Delay(5);
            }
        }
    }
}
