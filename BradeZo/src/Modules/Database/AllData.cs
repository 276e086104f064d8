/*
 * Keeps the application's database tables and its live events in step. SystemInit declares two
 * tables in the system data center. Init declares the main data center's record tables, copies
 * saved communication counters back into the matching communication entities, and attaches
 * handlers to warnings, login changes, operations, suspended tasks and AGVs. Those handlers turn
 * each event into a row queued with InsertCache in the matching table, so nothing is recorded
 * until Init has run. The single shared instance holds these subscriptions until Dispose detaches
 * them.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Commu;
using BradeZo.Model.TaskInfo;
using BradeZo.Modules.Warning;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Global = BradeZo.Model.Global;

namespace BradeZo.Modules.Database
{
    /// <summary>
    /// Disposable so that the global event subscriptions made in Init can be undone; Dispose is the
    /// only place where the subscriptions to warnings, logins, operations and the task and AGV
    /// collections are removed.
    /// </summary>
    public class AllData : IDisposable
    {
        #region Single

        /// <summary>
        /// Created when the class is first used, so every caller of Instance shares one set of
        /// subscriptions. Calling Init twice on it would attach each global handler a second time,
        /// and every event would then be recorded twice.
        /// </summary>
        private static AllData instance = new AllData();

        /// <summary>
        /// Getter only: the shared reference is never replaced after the static initializer runs.
        /// </summary>
        public static AllData Instance { get => instance;  }

        #endregion


        /// <summary>
        /// Declares the two tables kept in SystemDataCenter rather than DataCenter. Unlike Init, it
        /// uses no null-conditional call, so SystemDataCenter goes to DTableHelper.DTableFactory as
        /// it is.
        /// </summary>
        public void SystemInit()
        {
            DTableHelper.DTableFactory(Global.Instance.SystemDataCenter,"SystemInfo","系统信息", table =>
            {
                // Every table here and in Init starts with an auto-incrementing integer primary
                // key named id, which is why no InsertCache call in this class ever sets id.
                table.AddField<int>("id","",f=>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })

                .AddField<DateTime>("datetime","发生时间")
                .AddField<double>("fps", "帧率", null, SqlDbType.Text)
                .AddField<double>("ram", "内存", null, SqlDbType.Text)
                .AddField<double>("cpu", "CPU使用率", null, SqlDbType.Text)
                .AddField<double>("redrawRate", "重绘率", null, SqlDbType.Text)
                .AddField<string>("projectName", "当前项目名称");

            });

            // A second system table that holds accumulated figures such as total run time and open
            // count, instead of the per-sample readings in SystemInfo.
            DTableHelper.DTableFactory(Global.Instance.SystemDataCenter, "SystemKeepInfo", "系统保持信息", table =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<DateTime>("datetime", "更新时间")
                .AddField<double>("useDate", "运行总时长", null, SqlDbType.Text)
                .AddField<int>("openSystemCount", "系统打开次数", null, SqlDbType.Text);
            });
        }


        /// <summary>
        /// Only acts on what Global.Instance already holds. Counters are restored only into
        /// communication entities already in CommuEntitys, and only AGVs already in Agvs are
        /// subscribed directly. When DataCenter is null, the ?. chains skip every table declaration
        /// and the restore query, but the event subscriptions still happen.
        /// </summary>
        public void Init()
        {
            // Subscriptions are attached first. Each handler writes through DataCenter?., so an
            // event raised while DataCenter is null is dropped without error.
            DWarningCollection.Instance.NewWarningOccurEvent += Instance_NewWarningOccurEvent;
            Global.Instance.LoginChangedEvent += Model_LoginChangedEvent;
            Global.Instance.LoginErrorEvent+= Model_LoginErrorEvent;
            Global.Instance.OperateChangedEvent += Model_OperateChangedEvent;
            Global.Instance.SuspendTask.CollectionChanged += SuspendTask_CollectionChanged;
       
            DWarningHelper.WarningFactory(WarningTypeEnum.Info, "建立数据管理区", "系统", "正在建立全局数据管理区");

            // Registers long/int conversions with ObjectConverterHelper. Unless the project
            // compiles with overflow checking, the long-to-int cast is unchecked, so 2147483648
            // becomes -2147483648 instead of throwing.
            ObjectConverterHelper.ObjectConverterFactory<long, int>((input) => { return (int)input; });
            ObjectConverterHelper.ObjectConverterFactory<int, long>((input) => { return input; });

            // IndexNum is a string column kept apart from the numeric id key, so it holds whatever
            // text the caller supplies as the sequence number.
            Global.Instance.DataCenter?.DTableFactory("ConsoleRecord", "控制台记录", (table) =>
            {
                table.AddField<int>("id", "",f=>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("IndexNum", "序号")
                .AddField<DateTime>("PrintTime", "时间")
                .AddField<string>("PrintText", "内容");
            });

            // WarningInfo receives every warning from Instance_NewWarningOccurEvent.
            // AgvWarningRecord below has the same columns plus agvName and receives only warnings
            // whose object is an Agv.
            Global.Instance.DataCenter?.DTableFactory("WarningInfo", "系统告警", (table) =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("name", "告警名称")
                .AddField<DateTime>("datetime", "发生时间")
                .AddField<string>("detail", "详情")
                .AddField<int>("taskId", "所属任务Id")
                .AddField<string>("objectType", "所属对象类型")
                .AddField<string>("objectName", "所属对象名称")
                .AddField<int>("level", "告警等级")
                .AddField<int>("count", "发生次数");
            });

            Global.Instance.DataCenter?.DTableFactory("AgvWarningRecord", "AGV告警", (table) =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("agvName", "Agv名称")
                .AddField<string>("name", "告警名称")
                .AddField<DateTime>("datetime", "发生时间")
                .AddField<string>("detail", "详情")
                .AddField<int>("taskId", "所属任务Id")
                .AddField<string>("objectType", "所属对象类型")
                .AddField<string>("objectName", "所属对象名称")
                .AddField<int>("level", "告警等级")
                .AddField<int>("count", "发生次数");
            });

            // The four AGV record tables share one shape: agvName, one string value and occurTime.
            // Battery and ping values are stored as strings in these tables, while AgvInfo stores
            // battery as a double.
            Global.Instance.DataCenter?.DTableFactory("AgvStatusRecord", "AGV状态", (table) =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("agvName", "Agv名称")
                .AddField<string>("status", "状态")
                .AddField<DateTime>("occurTime", "发生时间");
            });

            Global.Instance.DataCenter?.DTableFactory("AgvConnectionRecord", "AGV连接状态", (table) =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("agvName", "Agv名称")
                .AddField<string>("connectStatus", "状态")
                .AddField<DateTime>("occurTime", "发生时间");
            });

            Global.Instance.DataCenter?.DTableFactory("AgvUpDownRecord", "AGV上下线状态", (table) =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("agvName", "Agv名称")
                .AddField<string>("upDownStatus", "状态")
                .AddField<DateTime>("occurTime", "发生时间");
            });

            Global.Instance.DataCenter?.DTableFactory("AgvBatteryRecord", "AGV电量记录", (table) =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("agvName", "Agv名称")
                .AddField<string>("battery", "电量")
                .AddField<DateTime>("occurTime", "发生时间");
            });


            Global.Instance.DataCenter?.DTableFactory("AgvPingStrRecord", "AGV通讯延迟记录", (table) =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("agvName", "Agv名称")
                .AddField<string>("pingString", "延迟")
                .AddField<DateTime>("occurTime", "发生时间");
            });

            // Shared by the login-changed, login-error and operation handlers. The success column
            // tells successful login changes (true) apart from the other two handlers, which
            // always write false.
            Global.Instance.DataCenter?.DTableFactory("AuthorityInfo", "系统账户登录及操作", (table) =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("name", "登陆者")
                .AddField<DateTime>("datetime", "发生时间")
                .AddField<string>("content", "内容")
                .AddField<string>("originAccount", "原账户")
                .AddField<string>("currentAccount", "当前账户")
                .AddField<string>("operate", "操作")
                .AddField<bool>("success", "是否成功");

            });


            // taskId is declared UNIQUE, so the table expects one row per task ID.
            // SuspendTask_CollectionChanged fills only createTime among the four time columns and
            // leaves startTime, errorTime and finishedTime out of its insert.
            Global.Instance.DataCenter?.DTableFactory("TaskInfo", "任务记录", (table) =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("name", "任务名称")
                .AddField<DateTime>("createTime", "建立时间")
                .AddField<DateTime>("startTime", "开始时间")
                .AddField<DateTime>("errorTime", "出错时间")
                .AddField<DateTime>("finishedTime", "完成时间")
                .AddField<string>("detail", "详情")
                .AddField<string>("creator", "任务创建者")
                .AddField<string>("source", "任务起源")
                .AddField<string>("status", "状态")
                .AddField<double>("rate", "任务完成百分比")
                .AddField<int>("taskId", "任务Id", f => { f.UNIQUE = true; })
                .AddField<string>("objects","任务关联对象");
            });


            Global.Instance.DataCenter?.DTableFactory("AgvInfo", "Agv运行信息", (table) =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("name", "Agv名称")
                .AddField<string>("status", "Agv状态")
                .AddField<DateTime>("datetime", "发生时间")
                .AddField<double>("battery", "电量")
                .AddField<double>("distance", "行驶路程")
                .AddField<int>("taskCount", "任务数量")
                .AddField<double>("commuQuality", "通讯质量")
                .AddField<bool>("connectted", "通讯连接状态")
                .AddField<string>("markId", "当前地标")
                .AddField<string>("position", "当前坐标");
            });

            DWarningHelper.WarningFactory(WarningTypeEnum.Info, "数据管理区完成", "系统", "全局数据管理区建立完成");
            DWarningHelper.WarningFactory(WarningTypeEnum.Info, "恢复全局数据", "系统", "正在恢复全局数据...");

            // Logs connection state by name and time for each event. CommuKeepInfo below keeps
            // running totals per name instead.
            Global.Instance.DataCenter?.DTableFactory("CommuInfo", "通讯运行信息", (table) =>
            {

                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("name", "通讯名称")
                .AddField<DateTime>("datetime", "发生时间")
                .AddField<bool>("connectted", "通讯连接状态");
            });

            // One row per communication name, enforced by the UNIQUE and NOT NULL name column.
            // That is what lets the restore below match rows to entities by name alone.
            Global.Instance.DataCenter?.DTableFactory("CommuKeepInfo", "Commu保持信息", (table) =>
            {
                table.AddField<int>("id", "", f =>
                {
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                })
                .AddField<string>("name", "通讯名称", f => 
                {
                    f.UNIQUE = true;
                    f.NOT_NULL = true;
                }) //【关键】唯一约束
                .AddField<DateTime>("datetime", "更新时间")
                .AddField<int>("connectCount", "连接次数")
                .AddField<int>("disconnectCount", "断线次数")
                .AddField<int>("commuDataCount", "总通讯数据量")
                .AddField<int>("commuSendDataCount", "发送数据量")
                .AddField<int>("commuRecvDataCount", "接收数据量")
                .AddField<int>("commuParseCount", "已解析数据量")
                .AddField<int>("commuUnknownCount", "未解析数据量");
            });

            //查询并恢复Commu信息...
            Global.Instance.DataCenter?.QueryLow("select * from CommuKeepInfo").Foreach(result =>
            {
                // Rows are matched to live entities by name. FirstOrDefault takes the first entity
                // with that name, and a row whose name matches no entity is skipped, leaving its
                // saved counters in the table untouched.
                string name = DDatabaseHelper.ToObject<string>(result["name"]);
                var commu = Global.Instance.CommuEntitys.Where(x => x.Name == name).FirstOrDefault();
                if (commu != null)
                {
                    // Saved values overwrite the entity's counters instead of adding to them. For
                    // example, a row with connectCount 12 sets ConnectCount to 12 even if the
                    // entity has already counted 3 connections since start.
                    commu.CommuInfo.ConnectCount = DDatabaseHelper.ToObject<int>(result["connectCount"]);
                    commu.CommuInfo.DisconnectCount = DDatabaseHelper.ToObject<int>(result["disconnectCount"]);
                    commu.CommuInfo.CommuDataCount = DDatabaseHelper.ToObject<int>(result["commuDataCount"]);
                    commu.CommuInfo.CommuSendDataCount = DDatabaseHelper.ToObject<int>(result["commuSendDataCount"]);
                    commu.CommuInfo.CommuRecvDataCount = DDatabaseHelper.ToObject<int>(result["commuRecvDataCount"]);
                    commu.CommuInfo.CommuParseCount = DDatabaseHelper.ToObject<int>(result["commuParseCount"]);
                    commu.CommuInfo.CommuUnknownCount = DDatabaseHelper.ToObject<int>(result["commuUnknownCount"]);
                }
            });

            DWarningHelper.WarningFactory(WarningTypeEnum.Info, "全局数据恢复完成", "系统", "全局数据恢复完成");

            // AGVs already in the list get their handlers here. AGVs added afterwards are hooked
            // by Agvs_CollectionChanged once it is attached on the line after this loop.
            Global.Instance.Agvs.Foreach(agv =>
            {
                agv.GetNewMarkIdEvent += Agv_GetNewMarkIdEvent;
                agv.GetNewRoutesEvent += Agv_GetNewRoutesEvent;
            });
            Global.Instance.Agvs.CollectionChanged += Agvs_CollectionChanged;
        }

        private bool breakFlag = false;
        private CancellationTokenSource cancellationTokenSource = null;
        /// <summary>
        /// Reacts only to Add. Each task added to SuspendTask gets the five task handlers and a
        /// queued TaskInfo row with status 挂起 and rate 0. Remove, Replace and Reset are ignored, so
        /// a task that leaves SuspendTask keeps its handlers until it finishes, errors, or Dispose
        /// runs.
        /// </summary>
        private void SuspendTask_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Cast<TaskEntity> throws InvalidCastException if any added item is not a
                // TaskEntity; ToList reads all new items before any subscription is made.
                var newTasks = e.NewItems.Cast<TaskEntity>().ToList();
                foreach (var newTask in newTasks)
                {
                    newTask.TaskErrorEvent += NewTask_TaskErrorEvent;
                    newTask.TaskFinishedEvent += NewTask_TaskFinishedEvent;
                    newTask.TaskNextStepEvent += NewTask_TaskNextStepEvent;
                    newTask.TaskPauseEvent += NewTask_TaskPauseEvent;
                    newTask.TaskResumeEvent += NewTask_TaskResumeEvent;

                    // Text columns get a one-space placeholder. createTime is the local clock at
                    // the moment the task enters SuspendTask, not any time carried by the task
                    // itself.
                    Global.Instance.DataCenter?.InsertCache("TaskInfo", f =>
                    {
                        f["name"] = newTask.Name;
                        f["createTime"] = DateTime.Now;
                        f["detail"] = " ";
                        f["creator"] = " ";
                        f["source"] = " ";
                        f["status"] = "挂起";
                        f["rate"] = 0D;
                        f["taskId"] = newTask.ID;
                        f["objects"] = " ";
                    });
                }
            }
        }

        private void NewTask_TaskResumeEvent(object sender, TaskEntity.TaskResumeEventArgs e)
        {
            var task = sender as TaskEntity;
        }

        private void NewTask_TaskPauseEvent(object sender, TaskEntity.TaskPauseEventArgs e)
        {
            var task = sender as TaskEntity;
        }

        private void NewTask_TaskNextStepEvent(object sender, TaskEntity.TaskNextStepEventArgs e)
        {
            var task = sender as TaskEntity;
        }

        /// <summary>
        /// A finished task detaches all five handlers, so it stops calling back into this class.
        /// Removing a handler that is not attached does nothing, so repeating the same removals in
        /// the error handler or in Dispose has no further effect.
        /// </summary>
        private void NewTask_TaskFinishedEvent(object sender, TaskEntity.TaskFinishedEventArgs e)
        {
            var task = sender as TaskEntity;
            task.TaskErrorEvent -= NewTask_TaskErrorEvent;
            task.TaskFinishedEvent -= NewTask_TaskFinishedEvent;
            task.TaskNextStepEvent -= NewTask_TaskNextStepEvent;
            task.TaskPauseEvent -= NewTask_TaskPauseEvent;
            task.TaskResumeEvent -= NewTask_TaskResumeEvent;
        }

        /// <summary>
        /// Ends the task's subscription the same way the finish handler does, so a failed task no
        /// longer reaches any handler in this class.
        /// </summary>
        private void NewTask_TaskErrorEvent(object sender, TaskEntity.TaskErrorEventArgs e)
        {
            var task = sender as TaskEntity;
            task.TaskErrorEvent -= NewTask_TaskErrorEvent;
            task.TaskFinishedEvent -= NewTask_TaskFinishedEvent;
            task.TaskNextStepEvent -= NewTask_TaskNextStepEvent;
            task.TaskPauseEvent -= NewTask_TaskPauseEvent;
            task.TaskResumeEvent -= NewTask_TaskResumeEvent;
        }

        private void Agv_GetNewRoutesEvent(object sender, Model.Interface.GetNewRoutesEventArgs e)
        {
            var agv = sender as Agv;
        }

        /// <summary>
        /// Every operation is recorded with success false and an empty originAccount. For Account
        /// A, MainOperate M and Operate O, the content reads "A 对 M 申请进行了 O 操作;".
        /// </summary>
        private void Model_OperateChangedEvent(object sender, Global.OperateChangedEventArgs e)
        {
            Global.Instance.DataCenter?.InsertCache("AuthorityInfo", f =>
            {
                f["name"] = e.Account;
                f["datetime"] = DateTime.Now;
                f["content"] = $"{ e.Account} 对 {e.MainOperate} 申请进行了 {e.Operate} 操作;";
                f["originAccount"] = "";
                f["currentAccount"] = e.Account;
                f["operate"] = e.Operate;
                f["success"] = false;
            });
        }

        /// <summary>
        /// A failed switch stores the attempted account in both name and currentAccount, with
        /// originAccount empty, operate empty and success false.
        /// </summary>
        private void Model_LoginErrorEvent(object sender, Global.LoginErrorEventArgs e)
        {
            Global.Instance.DataCenter?.InsertCache("AuthorityInfo", f =>
            {
                f["name"] = e.ErrorAccount;
                f["datetime"] = DateTime.Now;
                f["content"] = $"用户权限切换失败，切换权限账户为：{ e.ErrorAccount }";
                f["originAccount"] = "";
                f["currentAccount"] = e.ErrorAccount;
                f["operate"] = "";
                f["success"] = false;
            });
        }

        /// <summary>
        /// The only AuthorityInfo record with success true and a filled originAccount, so each row
        /// pairs the previous account with the new one.
        /// </summary>
        private void Model_LoginChangedEvent(object sender, Global.LoginChangedEventArgs e)
        {
            Global.Instance.DataCenter?.InsertCache("AuthorityInfo", f =>
            {
                f["name"] = e.CurrentAccount;
                f["datetime"] = DateTime.Now;
                f["content"] = $"用户权限切换成功，切换权限账户为：{ e.CurrentAccount }";
                f["originAccount"] = e.OriginAccount;
                f["currentAccount"] = e.CurrentAccount;
                f["operate"] = "";
                f["success"] = true;
            });
        }

        private void Agv_GetNewMarkIdEvent(object sender, Model.Interface.GetNewMarkIdEventArgs e)
        {
            var agv = sender as Agv;
        }

        /// <summary>
        /// Keeps per-AGV subscriptions in step with the list: added AGVs are hooked and removed
        /// ones unhooked. OfType skips any item that is not an Agv instead of throwing. Replace and
        /// Reset are not handled, so AGVs that arrive or leave that way keep their previous
        /// subscription state.
        /// </summary>
        private void Agvs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var agv in e.NewItems.OfType<Agv>())
                {
                    agv.GetNewMarkIdEvent += Agv_GetNewMarkIdEvent;
                    agv.GetNewRoutesEvent += Agv_GetNewRoutesEvent;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var agv in e.OldItems.OfType<Agv>())
                {
                    agv.GetNewMarkIdEvent -= Agv_GetNewMarkIdEvent;
                    agv.GetNewRoutesEvent -= Agv_GetNewRoutesEvent;
                }
            }
        }

        /// <summary>
        /// Every warning lands in WarningInfo. A warning whose Obj is an Agv is also written to
        /// AgvWarningRecord with agvName filled, so one AGV warning yields two rows. Times come
        /// from the warning's OccurTime, not from the moment of insertion.
        /// </summary>
        private void Instance_NewWarningOccurEvent(object sender, NewWarningOccurEventArgs e)
        {
            object parentObj = e.Warning.Obj;
            Agv agv = parentObj as Agv;
            if (agv != null)
            {
                Global.Instance?.DataCenter?.InsertCache("AgvWarningRecord", f =>
                {
                    f["agvName"] = agv.Name;
                    f["name"] = e.Warning.Name;
                    f["datetime"] = e.Warning.OccurTime;
                    f["detail"] = e.Warning.Detail;
                    f["taskId"] = e.Warning.BelongTaskId;
                    f["objectType"] = e.Warning.SourceType;
                    f["objectName"] = e.Warning.Source;
                    f["level"] = e.Warning.Level;
                    f["count"] = e.Warning.OccurCount;
                });
            }



            Global.Instance?.DataCenter?.InsertCache("WarningInfo", f =>
            {
                f["name"] = e.Warning.Name;
                f["datetime"] = e.Warning.OccurTime;
                f["detail"] = e.Warning.Detail;
                f["taskId"] = e.Warning.BelongTaskId;
                f["objectType"] = e.Warning.SourceType;
                f["objectName"] = e.Warning.Source;
                f["level"] = e.Warning.Level;
                f["count"] = e.Warning.OccurCount;
            });
        }

        /// <summary>
        /// Detaches the global handlers attached in Init, then walks SuspendTask, RunningTask and
        /// FinishedTask to remove the task handlers. Using -= on a task that was never subscribed
        /// does nothing, so sweeping all three lists reaches every task wherever it has moved,
        /// without tracking which ones were hooked.
        /// </summary>
        public void Dispose()
        {
            DWarningCollection.Instance.NewWarningOccurEvent -= Instance_NewWarningOccurEvent;

            Global.Instance.Agvs.CollectionChanged -= Agvs_CollectionChanged;

            Global.Instance.LoginChangedEvent -= Model_LoginChangedEvent;
            Global.Instance.LoginErrorEvent -= Model_LoginErrorEvent;
            Global.Instance.OperateChangedEvent -= Model_OperateChangedEvent;
            Global.Instance.SuspendTask.CollectionChanged -= SuspendTask_CollectionChanged;

            // Tasks may have moved from SuspendTask to the running or finished lists since they
            // were hooked, which is why all three lists are swept.
            Global.Instance.SuspendTask.Foreach(task =>
            {
                task.TaskErrorEvent -= NewTask_TaskErrorEvent;
                task.TaskFinishedEvent -= NewTask_TaskFinishedEvent;
                task.TaskNextStepEvent -= NewTask_TaskNextStepEvent;
                task.TaskPauseEvent -= NewTask_TaskPauseEvent;
                task.TaskResumeEvent -= NewTask_TaskResumeEvent;
            });
            Global.Instance.RunningTask.Foreach(task =>
            {
                task.TaskErrorEvent -= NewTask_TaskErrorEvent;
                task.TaskFinishedEvent -= NewTask_TaskFinishedEvent;
                task.TaskNextStepEvent -= NewTask_TaskNextStepEvent;
                task.TaskPauseEvent -= NewTask_TaskPauseEvent;
                task.TaskResumeEvent -= NewTask_TaskResumeEvent;
            });
            Global.Instance.FinishedTask.Foreach(task =>
            {
                task.TaskErrorEvent -= NewTask_TaskErrorEvent;
                task.TaskFinishedEvent -= NewTask_TaskFinishedEvent;
                task.TaskNextStepEvent -= NewTask_TaskNextStepEvent;
                task.TaskPauseEvent -= NewTask_TaskPauseEvent;
                task.TaskResumeEvent -= NewTask_TaskResumeEvent;
            });
        }
    }
}
