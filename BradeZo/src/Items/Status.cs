/*
 * Tracks an AGV's statuses: four mutually exclusive master statuses created with the collection,
 * plus sub statuses added under a master. Statuses are found by name or by master enum, and each
 * lookup takes the first match. Activating a master deactivates the other masters, while
 * activating a sub status sets only its own flag. The Active extension also records each
 * activation in the data center cache.
 */
using BradeZo.Items;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using BradeZo.Viewer.View;
using System.Windows.Interop;
using BradeZo.Modules.Database;
using System.Windows.Controls;
using System.Windows;
using BradeZo.Model;
using BradeZo.Model.Interface;

namespace BradeZo.Items
{
    public class Status : IStatus
    {
        public string Name { get; set; }
        public bool IsMaster { get; set; } = false;
        public bool Active
        {
            get;
            set;
        } = false;
        public IStatus Parent { get; set; }
        public BradeZo.Model.Interface.IAgv Agv { get; set; }
        public MasterStatusEnum Enum { get; set; }
        public StatusCollection Collection { get; set; }
    }
    public static class StatusCollectionHelper
    {
        /// <summary>
        /// Activation goes through the collection by name, so if names are duplicated, the first
        /// status with that name is the one activated. The record holds the AGV name, the status
        /// name and the current local time.
        /// </summary>
        public static void Active(this BradeZo.Items.Status status)
        {
            var collection = status.Collection;
            collection.Active(status.Name);
            Global.Instance?.DataCenter?.InsertCache("AgvStatusRecord", x =>
            {
                x["agvName"] = status?.Agv?.Name;
                x["status"] = status.Name;
                x["occurTime"] = DateTime.Now;
            });
        }
        /// <summary>
        /// Unlike Active, deactivation writes no record.
        /// </summary>
        public static void Deactive(this BradeZo.Items.Status status)
        {
            var collection = status.Collection;
            collection.Deactive(status.Name);
        }
    }
    public class StatusCollection
    {
        public Status CurStatus
        {
            // Gives the first active master, or null when no master is active.
            get => StatusSet.Where(x => x.IsMaster && x.Active).FirstOrDefault();
        }
        public MasterStatusEnum CurMainStatus
        {
            get => CurStatus == null ? MasterStatusEnum.Unknown : CurStatus.Enum;
        }

        /// <summary>
        /// 当前小状态集合，在master管理下的子状态
        /// </summary>
        public Global.SafeList<Status> StatusSet { get; set; } = new Global.SafeList<Status>();

        public StatusCollection(BradeZo.Model.Interface.IAgv agv)
        {
            // Names go through CoreHelper.Map, so lookups by name must use the mapped text.
            StatusSet.Add(new Status() { Name = CoreHelper.Map("错误"), Agv = agv, IsMaster = true, Enum = MasterStatusEnum.Error, Collection = this });
            StatusSet.Add(new Status() { Name = CoreHelper.Map("空闲"), Agv = agv, IsMaster = true, Enum = MasterStatusEnum.Idle, Collection = this });
            StatusSet.Add(new Status() { Name = CoreHelper.Map("移动中"), Agv = agv, IsMaster = true, Enum = MasterStatusEnum.Moving, Collection = this });
            StatusSet.Add(new Status() { Name = CoreHelper.Map("动作中"), Agv = agv, IsMaster = true, Enum = MasterStatusEnum.Action, Collection = this });
        }
        /// <summary>
        /// 添加状态
        /// </summary>
        /// <param name="parentStatus">父状态</param>
        /// <param name="name">状态名称</param>
        public Status Add(MasterStatusEnum parentStatus, string name)
        {
            // The parent is looked up by enum; when no status has that enum, null is returned and
            // nothing is added. The new sub status shares the parent's AGV and collection and
            // starts inactive.
            var parent = this[parentStatus];
            if (parent == null)
                return null;

            Status subStatus = new Status() { Name = name, Agv = parent.Agv, IsMaster = false, Parent = parent, Active = false, Collection = parent.Collection };
            StatusSet.Add(subStatus);
            return subStatus;
        }
        /// <summary>
        /// 获取指定状态
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Status this[string name]
        {
            get => StatusSet.Where(x => x.Name == name).FirstOrDefault();
        }
        /// <summary>
        /// 获取指定状态
        /// </summary>
        /// <param name="_enum"></param>
        /// <returns></returns>
        public Status this[MasterStatusEnum _enum]
        {
            get => StatusSet.Where(x => x.Enum == _enum).FirstOrDefault();
        }
        /// <summary>
        /// 激活指定状态
        /// </summary>
        /// <param name="name">状态名</param>
        /// <returns></returns>
        public Status Active(string name)
        {
            var status = StatusSet.Where(x => x.Name == name).FirstOrDefault();
            if (status != null)
            {
                // In the master case every master is visited and only the named one ends up
                // active; for example, activating Idle while Moving is active leaves Idle true and
                // Moving false. Sub statuses are untouched in either case.
                if (status.IsMaster)
                {
                    var ss = StatusSet.Where(x => x.IsMaster);
                    foreach (var s in ss)
                    {
                        if (s == status)
                            status.Active = true;
                        else
                            s.Active = false;
                    }
                }
                else
                    status.Active = true;
            }
            // Returns null when no status has the name.
            return status;
        }
        /// <summary>
        /// 停用指定状态
        /// </summary>
        /// <param name="name">状态名</param>
        public Status Deactive(string name)
        {
            // Only the named status is cleared; for a master this can leave no active master, so
            // CurMainStatus becomes Unknown.
            var status = StatusSet.Where(x => x.Name == name).FirstOrDefault();
            if (status != null)
                status.Active = false;
            return status;
        }
    }
}
