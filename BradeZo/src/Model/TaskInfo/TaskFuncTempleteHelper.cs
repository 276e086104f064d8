/*
 * Builds the catalogue of task step templates. Init registers named categories, then creates
 * TaskItemFunc entries, attaches their input and output ports through TaskValueIOHelper, and
 * assigns each entry a Function delegate that takes the running task, its inputs and its outputs.
 * The shared Instance holds two SafeListObserverable lists: a flat list of every function, and a
 * list of categories whose Members hold those same objects. Categories must exist before functions
 * can join them, so Init registers the types first. The delegates for navigation, route following,
 * free AGV search and the two cargo actions coordinate through task state such as WithAgv, JumpTo
 * targets and a runtime list of AGVs to skip.
 */
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Linq;
using static BradeZo.Model.Global;

namespace BradeZo.Model.TaskInfo
{
    public class TaskFuncTempleteHelper
    {
        /// <summary>
        /// Created when the type is first used. The constructor runs Init, so Instance already
        /// holds the full catalogue. The constructor is public, so a separately constructed helper
        /// builds and fills its own collections.
        /// </summary>
        private static TaskFuncTempleteHelper instance = new TaskFuncTempleteHelper();
        public static TaskFuncTempleteHelper Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// Flat list of every registered function, searched by the string indexer. The same objects
        /// also appear in their category's Members.
        /// </summary>
        public SafeListObserverable<TaskItemFunc> TaskItemFuncCollection { get; set; }
            = new SafeListObserverable<TaskItemFunc>();

        /// <summary>
        /// Categories. Each TaskType's Members holds the functions that FactoryCreate filed under
        /// it.
        /// </summary>
        public SafeListObserverable<TaskType> TaskTypeCollection { get; set; }
            = new SafeListObserverable<TaskType>();
        public TaskFuncTempleteHelper()
        {
            Init();
        }
        /// <summary>
        /// A null or empty category falls back to "未分类". The name is not checked for duplicates.
        /// The category must already be registered, because GetTaskType returns null for an unknown
        /// name and its Members is used straight away.
        /// </summary>
        public TaskItemFunc FactoryCreate(string name,string typeName,bool waitSignal)
        {
            if (string.IsNullOrEmpty(typeName)) typeName = "未分类";
            TaskItemFunc ret = new TaskItemFunc(name, waitSignal);
            TaskItemFuncCollection.Add(ret);

            if (typeName != null)
            {
                TaskType type = GetTaskType(typeName);
                type.Members.Add(ret);
            }

            return ret;
        }
        /// <summary>
        /// Appends a category without checking for an existing name. Later name lookups return the
        /// first match.
        /// </summary>
        public void FactoryCreateType(string typeName,string iconImg = "")
        {
            TaskType ret = new TaskType(typeName, iconImg);
            TaskTypeCollection.Add(ret);
        }

        public int Count
        {
            get
            {
                return TaskItemFuncCollection.Count;
            }
        }
        public System.Collections.Generic.IEnumerator<TaskItemFunc> GetEnumerator()
        {
            return TaskItemFuncCollection.GetEnumerator();
        }
        /// <summary>
        /// Returns the first function with exactly this name, or null when none matches. Init uses
        /// it to reach the entry it has just created.
        /// </summary>
        public TaskItemFunc this[string name]
        {
            get
            {
                return TaskItemFuncCollection.Where(x => x.Name == name).FirstOrDefault();
            }
        }
        /// <summary>
        /// Uses the same first-match rule as the indexer and returns null for an unknown category.
        /// </summary>
        public TaskType GetTaskType(string name)
        {
            return TaskTypeCollection.Where(x => x.Name == name).FirstOrDefault();
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            //创建类型
            FactoryCreateType("任务","工作任务.svg");
            FactoryCreateType("信息","信息.svg");
            FactoryCreateType("导航","导航2.svg");
            FactoryCreateType("通讯","通讯.svg");
            FactoryCreateType("系统","itmis_system.svg");
            FactoryCreateType("列表","002_列表.svg");
            FactoryCreateType("数学","计算.svg");
            FactoryCreateType("逻辑","逻辑.svg");
            FactoryCreateType("未分类","问号.svg");

            // Functions are created only after every category above exists, since FactoryCreate
            // adds each one to its category's Members.
            FactoryCreate("任务输入","任务",false);
            // 任务输入 gets a single output port and 任务输出 a single input port. Both delegates do no
            // work and return null.
            TaskValueIOHelper.Add<object>(this["任务输入"].Outputs, "输入", "");
            this["任务输入"].Function = (task, inputs, outputs) =>
            {
                return null;
            };
            FactoryCreate("任务输出","任务",false);
            TaskValueIOHelper.Add<object>(this["任务输出"].Inputs, "输出", "", false);
            this["任务输出"].Function = (task, inputs, outputs) =>
            {
                return null;
            };
            FactoryCreate("导航至目标点(获取路径)", "导航", true);
            // Each inner Add's result is passed as the target of the next one, so the inputs are
            // registered in the order AGV, 目标点, 地标信息.
            TaskValueIOHelper.Add<object>(
                TaskValueIOHelper.Add<string>(
                TaskValueIOHelper.Add<object>(this["导航至目标点(获取路径)"].Inputs, "AGV", "需要导航的AGV"), 
                    "目标点", "需要导航的目的地"),
                "地标信息", "需要导航的地标信息");
            TaskValueIOHelper.Add<IRoute>(this["导航至目标点(获取路径)"].Outputs, "路径", "导航路径");
            this["导航至目标点(获取路径)"].Function = (task, inputs, outputs) =>
            {
                // The AGV input may hold an IAgv or its name. A name resolves to the first AGV in
                // Global.Instance.Agvs with that Name. 地标信息 is not read by this delegate.
                object agv = TaskValueIOHelper.ToObject<object>(inputs["AGV"]).Value;
                string target = TaskValueIOHelper.ToObject<string>(inputs["目标点"]).Value;

                IAgv agvobj = null;
                if (agv is IAgv) agvobj = agv as IAgv;
                else if (agv is string agvName)  agvobj = Model.Global.Instance.Agvs.Where(x => x.Name == agvName).FirstOrDefault();
                // With no AGV value or an empty 目标点, the step reports failure and stops before any
                // AGV state is touched.
                if (agv == null || string.IsNullOrEmpty(target))
                {
                    TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = false;
                    TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = true;
                    return null;
                }
                if (agv is IAgv) agvobj = agv as IAgv;
                else if (agv is string agvName) agvobj = Model.Global.Instance.Agvs.Where(x => x.Name == agvName).FirstOrDefault();
                if (agvobj != null)
                {
                    // The target mark is recorded on the task and FirstNavigate is set on the
                    // vehicle only when the task has no AGV attached yet.
                    if (task.WithAgv == null)
                    {
                        task.TargetMark = target;
                        agvobj.FirstNavigate = true;
                    }
                    // Both action-finished flags are cleared before the vehicle moves. The later
                    // 取货动作 and 放货动作 steps test GetActionFinish and SendActionFinish, so they
                    // succeed only once the flag is set again.
                    agvobj.GetActionFinish = false;
                    agvobj.SendActionFinish = false;
                    var deststa = MarkPointHelper.FindStation(target);
                    // When the vehicle already stands on a mark of the destination station, an
                    // empty Route marked as fully travelled is output and the step succeeds
                    // without planning, so the move step ends at once.
                    if (agvobj?.Location?.OnMarkPoint != null && agvobj?.Location?.OnMarkPoint?.RelationSta == deststa)
                    {
                        task.WithAgv = agvobj;
                        agvobj.TaskAttach(task);
                        TaskValueIOHelper.ToObject<IRoute>(outputs["路径"]).Value = new Route() { Radio = 1.0d, Finished = true };
                        TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = true;
                        TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = false;
                        return null;
                    }
                    // From here the AGV is attached to the task. Its location is set to Unknown
                    // before GetAgvOn reports what the vehicle is on: a mark point or a path.
                    task.WithAgv = agvobj;
                    agvobj.TaskAttach(task);
                    agvobj.Location.SetLocation(LocationInfo.LocationTypeEnum.Unknown);
                    IAgvOn agvon = agvobj.Location.GetAgvOn();
                    bool navIgnore = false;
                    // The ignore check needs both a known destination station and a vehicle
                    // standing on a mark point, because it compares the current indices of the two
                    // marks.
                    if (deststa != null)
                    {
                        if (agvon is IMarkPoint mp)
                        {
                            int srcIdx = mp.GetCurrentIndex();
                            int destIdx = deststa.MarkPoint.GetCurrentIndex();

                            // A non-null result means this AGV's trip from srcIdx to destIdx is
                            // marked as ignored. The AGV is recorded in the task's 忽略AGV列表, which
                            // 找寻空闲AGV removes from its candidates. The task then jumps to that
                            // step to pick a vehicle instead of planning a route.
                            if (MapAnalysisInfo.Instance.NavigationIgnoresExist(agvobj, srcIdx, destIdx) != null)
                            {
                                List<IAgv> ignores = task.RunTimeInfo.Take<List<IAgv>>("忽略AGV列表");
                                if (ignores != null && !ignores.Contains(agvobj)) ignores.Add(agvobj);
                                else
                                {
                                    ignores = new List<IAgv>();
                                    ignores.Add(agvobj);
                                    RunTimeInfoHelper.Add(task.RunTimeInfo, "忽略AGV列表", ignores);
                                }
                                task.JumpTo("找寻空闲AGV");
                                navIgnore = true;
                            }
                        }
                    }
                    if (!navIgnore)
                    {
                        // destMark is the mark the vehicle's position resolves to. It is either
                        // the mark the vehicle stands on or, on a path, the station whose mark
                        // value equals the AGV's reported Mark.
                        IMarkPoint destMark = null;
                        if (agvon is IMarkPoint id) destMark = id;
                        else if (agvon is IPath pd)
                        {
                            for (int i = 0; i < pd.StationInfos.Count; i++)
                            {
                                if (agvobj.AgvInfo?.Mark == pd.StationInfos[i].StationModel.MarkPoint.MarkPointValueMirror)
                                {
                                    destMark = pd.StationInfos[i].StationModel.MarkPoint;
                                    break;
                                }
                            }
                            //三个站点的起点不是当前站点，就需要走到最近的站点，导航到该站点再去往目标点
                            if (destMark == null)
                            {
                                // Fallback to the station nearest the vehicle by
                                // GeometryHelper.Dist; for example, distances of 3.0 and 1.5 pick
                                // the second. Starting from double.MaxValue lets any finite
                                // distance win the first comparison, and the strict < keeps the
                                // earlier station on a tie.
                                double length = double.MaxValue;
                                for (int i = 0; i < pd.StationInfos.Count; i++)
                                {
                                    double curLength = GeometryHelper.Dist(agvobj.Position, pd.StationInfos[i].Station.Position);
                                    if (curLength < length)
                                    {
                                        length = curLength;
                                        destMark = pd.StationInfos[i].StationModel.MarkPoint;
                                    }
                                }
                            }
                        }
                        // destMark is only checked for null. When the position resolves to no
                        // mark, the step returns without writing any output.
                        if (destMark == null) 
                        {
                            return null;
                        }
                        // A non-empty cached route is output at once and the step succeeds.
                        // Otherwise planning starts with Renavigate toward the destination
                        // station's mark, but only while the vehicle is not already navigating, so
                        // repeated runs do not restart it.
                        if (agvobj?.CacheRoute != null && !agvobj.CacheRoute.Empty)
                        {
                            TaskValueIOHelper.ToObject<IRoute>(outputs["路径"]).Value = agvobj.CacheRoute;
                            TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = true;
                            TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = false;
                            return null;
                        }
                        else
                        {
                            if (!agvobj.Navigating)
                            {
                                task.FirstRun = false;
                                agvobj.Renavigate(task, deststa?.MarkPoint);
                            }
                        }
                    }

                }
                if (agvobj == null)
                {
                    return null;
                }
                // Shared exit for a resolved AGV. The step succeeds when CacheRoute now holds a
                // non-empty route; otherwise it writes 完成 false and 错误 true, which includes the
                // run that has just called Renavigate with nothing cached yet.
                if (agvobj?.CacheRoute != null && !agvobj.CacheRoute.Empty)
                {
                    TaskValueIOHelper.ToObject<IRoute>(outputs["路径"]).Value = agvobj.CacheRoute;
                    TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = true;
                    TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = false;
                }
                else
                {
                    TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = false;
                    TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = true;
                }
                return null;
            };
            FactoryCreate("按照导航路径移动至目标点","导航",true);
            TaskValueIOHelper.Add<IRoute>(
                TaskValueIOHelper.Add<object>(this["按照导航路径移动至目标点"].Inputs,"AGV","需要移动的AGV"), 
                    "导航路径", "导航路径");
            // Does not move the vehicle itself. It only reads the route input and reports progress
            // and completion.
            this["按照导航路径移动至目标点"].Function = (task, inputs, outputs) => {
                //获取输入
                object agv = TaskValueIOHelper.ToObject<object>(inputs["AGV"]).Value;

                IAgv agvobj = null;
                if (agv is IAgv) agvobj = agv as IAgv;
                else if (agv is string agvName) agvobj = Model.Global.Instance.Agvs.Where(x => x.Name == agvName).FirstOrDefault();

                IRoute route = TaskValueIOHelper.ToObject<IRoute>(inputs["导航路径"]).Value;
                bool onAnnular = false;
                // onAnnular is true only when UseExAlgorithm is on and either the
                // ExNavigateAlgorithm file exists or UseDllEx is set. In that mode completion
                // comes from task.Percent, and no output is written while Percent is below 100.
                if (Model.Global.Instance.UseExAlgorithm)
                {
                    if (System.IO.File.Exists(Model.Global.Instance.ExNavigateAlgorithm) || Model.Global.Instance.UseDllEx)
                    {
                        onAnnular = true;
                    }
                }
                if (onAnnular)
                {
                    if (task.Percent >= 100)
                    {
                        TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = true;
                        TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = false;
                    }
                }
                //处理输出
                if (!onAnnular)
                {
                    // && binds tighter than ||. The step therefore completes when the input route
                    // is fully travelled (Radio exactly 1.0 and Finished) or when the AGV's cached
                    // route reports Finished.
                    if (route != null && route.Radio == 1.0d && route.Finished || agvobj?.CacheRoute?.Finished == true)
                    {
                        TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = true;
                        TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = false;
                    }
                    else
                    {
                        // Percent adds the share of finished waitable steps to this step's share
                        // scaled by route progress. For example, 2 finished of 4 with Radio 0.5
                        // gives (2/4 + 1/4 × 0.5) × 100 = 62.5. A null route counts as zero
                        // progress, and the cast to double keeps the first division from
                        // truncating.
                        task.Percent = ((task.FinishedTaskItemCount / (double)task.WaitableTaskCount) + ((1.0 / task.WaitableTaskCount) * (route != null ? route.Radio : 0))) * 100;
                        TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = false;
                        TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = false;
                    }
                }
                // Runs after the branches above, so a missing AGV value overrides whatever they
                // wrote with a failure result.
                if (agv == null)
                {
                    TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = false;
                    TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = true;
                    return null;
                }
                return null;
            };
            FactoryCreate("找寻空闲AGV","信息",true);
            TaskValueIOHelper.Add<string>(
                TaskValueIOHelper.Add<string>(this["找寻空闲AGV"].Inputs, "AGV类型", "是否限定找寻AGV的类型", false), "目标站点", "是否设置一个查找范围", false);
            TaskValueIOHelper.Add<IAgv>(this["找寻空闲AGV"].Outputs, "AGV", "找到的AGV");
            // Candidates are the AGVs whose IsCanUse is true. A non-empty AGV类型 is first taken as
            // an AGV name when GetAgv finds one, narrowing the list to that vehicle. Otherwise it
            // is matched against AgvType.Name.
            this["找寻空闲AGV"].Function = (task, inputs, outputs) => {
                string agvType = TaskValueIOHelper.ToObject<string>(inputs["AGV类型"]).Value;
                string sta = TaskValueIOHelper.ToObject<string>(inputs["目标站点"]).Value;

                var candidate = Model.Global.Instance.Agvs.Where(x => x.IsCanUse());
                IAgv finded = null;
                if (!string.IsNullOrEmpty(agvType)){
                    if (Model.Global.Instance.GetAgv(agvType) != null)
                    {
                        candidate = candidate.Where(x => x.Name == agvType).ToList();
                    }
                    else
                    {
                        candidate = candidate.Where(x => x.AgvType.Name == agvType).ToList();
                    }
                }
                IStation station = null;
                // A non-empty 目标站点 is resolved to a station. An unknown name leaves station null,
                // and the search then ignores distance.
                if (!string.IsNullOrEmpty(sta))
                {
                    station = MarkPointHelper.FindStation(sta);
                }
                foreach (var item in candidate)
                {
                    IAgvOn agvOn = item.Location.GetAgvOn();
                }

                //filter
                if (candidate.Count() > 0)
                {
                    var agvs = candidate.ToList();
                    // With a station, AGVs on a mark point whose trip to the station is in the
                    // navigation ignore set are dropped. AGVs on a path are kept here but left out
                    // later by the distance query.
                    if (station != null)
                    {
                        foreach (Agv agv in candidate)
                        {
                            IAgvOn agvOn = agv.Location.GetAgvOn();
                            if (agvOn != null && agvOn is IMarkPoint mp)
                            {
                                int srcIdx= mp.GetCurrentIndex();
                                int destIdx = station.MarkPoint.GetCurrentIndex();

                                if (MapAnalysisInfo.Instance.NavigationIgnoresExist(agv, srcIdx, destIdx) != null)
                                {
                                    agvs.Remove(agv);
                                }
                            }
                        }
                    }
                    List<IAgv> ignores = task.RunTimeInfo.Take<List<IAgv>>("忽略AGV列表");
                    if (ignores!=null)
                    {
                        // When the ignore list is at least as long as the remaining candidates, it
                        // is cleared first (for example, 2 ignored and 2 left), so every candidate
                        // becomes eligible again.
                        if (ignores.Count >= agvs.Count)
                        {
                            ignores.Clear();
                        }
                        foreach (IAgv item in ignores)
                        {
                            agvs.Remove(item as Agv);
                        }
                    }
                    if (station!=null)
                    {
                        
                        // Among the remaining AGVs on a mark point, the one with the smallest
                        // GetKnownDistance from its mark index to the station's mark index wins.
                        // If none stands on a mark, nothing is found. Without a station, the first
                        // remaining AGV is taken.
                        var dists = from x in agvs where x.Location.GetAgvOn() != null && x.Location.GetAgvOn() is IMarkPoint select new { agv = x, dist = MapAnalysisInfo.Instance.GetKnownDistance((x.Location.GetAgvOn() as IMarkPoint).GetCurrentIndex(), station.MarkPoint.GetCurrentIndex()) };
                        var min = dists.OrderBy(x => x.dist).FirstOrDefault();
                        if (min != null)
                        {
                            finded = min.agv;
                        }
                    }
                    else
                    {
                        finded = agvs.FirstOrDefault();
                    }
                }
                // The found AGV is also set as task.WithAgv. The navigation step therefore sees a
                // vehicle already attached and skips recording TargetMark and setting
                // FirstNavigate.
                if (finded != null)
                {
                    task.WithAgv = finded;
                    TaskValueIOHelper.ToObject<IAgv>(outputs["AGV"]).Value = finded;
                    TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = true;
                    TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = false;
                }
                else
                {
                    TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = false;
                    TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = true;
                }
                return true;
            };
            FactoryCreate("取货动作", "信息", true);
            TaskValueIOHelper.Add<string>(TaskValueIOHelper.Add<object>(this["取货动作"].Inputs,"AGV","需要执行的AGV"),"取货指令","取货动作指令名称",false);
            // DoAction is sent on every run, and success needs GetActionFinish, which the
            // navigation step cleared before moving. Until the flag is set, the task jumps back to
            // this same step and the outputs read 完成 false and 错误 true, the same result as when no
            // AGV resolves.
            this["取货动作"].Function = (task, inputs, outputs) => {

                object agv = TaskValueIOHelper.ToObject<object>(inputs["AGV"]).Value;
                string actionName = TaskValueIOHelper.ToObject<string>(inputs["取货指令"]).Value;
                IAgv agvobj = agv as IAgv;

                if (agvobj == null && agv is string agvName)  agvobj = Model.Global.Instance.Agvs.Where(x => x.Name == agvName).FirstOrDefault();
                
                if (agvobj != null)
                {
                    agvobj.DoAction(actionName);
                    if (agvobj.GetActionFinish)
                    {
                        if (task.GetCargoCallback != null)
                        {//调用当前工序回调方法，否则会卡住
                            task.GetCargoCallback(task);
                        }
                        TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = true;
                        TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = false;
                        return null;
                    }
                    else
                    {
                        task.JumpTo("取货动作");
                    }
                }
                TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = false;
                TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = true;
                return null;
            };
            FactoryCreate("放货动作", "信息", true);
            TaskValueIOHelper.Add<string>(TaskValueIOHelper.Add<object>(this["放货动作"].Inputs, "AGV", "需要执行的AGV"), "放货指令", "放货动作指令名称", false);
            // Same flow as 取货动作, but it waits on SendActionFinish and calls SendCargoCallback.
            this["放货动作"].Function = (task, inputs, outputs) => {

                object agv = TaskValueIOHelper.ToObject<object>(inputs["AGV"]).Value;
                string actionName = TaskValueIOHelper.ToObject<string>(inputs["放货指令"]).Value;
                IAgv agvobj = agv as IAgv;

                if (agvobj == null && agv is string agvName)  agvobj = Model.Global.Instance.Agvs.Where(x => x.Name == agvName).FirstOrDefault();

                if (agvobj != null)
                {
                    agvobj.DoAction(actionName);
                    if (agvobj.SendActionFinish)
                    {
                        if (task.SendCargoCallback != null)
                        {//调用当前工序回调方法，否则会卡住
                            task.SendCargoCallback(task);
                        }
                        TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = true;
                        TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = false;
                        return null;
                    }
                    else
                    {
                        task.JumpTo("放货动作");
                    }
                }
                TaskValueIOHelper.ToObject<bool?>(outputs["完成"]).Value = false;
                TaskValueIOHelper.ToObject<bool?>(outputs["错误"]).Value = true;
                return null;
            };
            FactoryCreate("站点存在AGV", "信息", true);
            FactoryCreate("存在某个信号", "信息", false);
            FactoryCreate("获取AGV某个属性", "信息", false);
            FactoryCreate("全局AGV列表", "信息", false);
            FactoryCreate("全局站点列表", "信息", false);
            FactoryCreate("全局图元列表", "信息", false);
            FactoryCreate("全局路径列表", "信息", false);
            FactoryCreate("脚本回调", "系统", true);
            
            FactoryCreate("列表中某个对象的最小值", "列表", false);
            FactoryCreate("列表中某个对象的最大值", "列表", false);
            FactoryCreate("对某个对象进行排序", "列表", false);
            FactoryCreate("对某个对象进行反向排序", "列表", false);
            FactoryCreate("列表中第一个值", "列表", false);
            FactoryCreate("列表中最后一个值", "列表", false);
            FactoryCreate("列表中第N个值", "列表", false);

            FactoryCreate("比较器", "数学", false);
            FactoryCreate("加法器", "数学", false);
            FactoryCreate("减法器", "数学", false);
            FactoryCreate("乘法器", "数学", false);
            FactoryCreate("除法器", "数学", false);

            FactoryCreate("与", "逻辑", false);
            FactoryCreate("或", "逻辑", false);
            FactoryCreate("非", "逻辑", false);
            FactoryCreate("异或", "逻辑", false);
            FactoryCreate("同或", "逻辑", false);
        }
    }
}
