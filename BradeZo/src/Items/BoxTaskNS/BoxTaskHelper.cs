/*
 * Extension helpers for box tasks: AddPara records a named, typed parameter on a task, and the two
 * IAgv helpers create or run tasks through the AGV's API, doing nothing when the AGV or its API is
 * null.
 */
using System;
using System.Linq;
using BradeZo.Model.Interface;
using static BradeZo.Items.Agv;

namespace BradeZo.Items.BoxTaskNS
{
    public static class BoxTaskHelper
    {
        /// <summary>
        /// Returns the same task so calls chain, e.g.
        /// task.AddPara&lt;int&gt;("a").AddPara&lt;string&gt;("b").
        /// </summary>
        public static BoxTask AddPara<T>(this BoxTask task, string name)
        {
            BoxTaskPara para = new BoxTaskPara()
            {
                Name = name,
                Type = typeof(T)
            };
            task.Paras.Paras.Add(para);

            return task;
        }

        public static void CreateBoxTask(this IAgv agv, string name, string belongTask, Action<WithValuePara> func)
        {
            if (agv == null) return;

            agv.API?.CreateSubTask(name, belongTask, func);
        }

        public static void RunBoxTask(this IAgv agv, string name, Action<WithValuePara> setPara)
        {
            // Only the first task with exactly this name runs; with no match nothing runs.
            BoxTask task = agv?.API?.AllBoxTasks.Where(x => x.Name == name).FirstOrDefault();
            task?.Run(setPara);
        }
    }
}
