/*
 * Singleton that holds every monitor template and entity, and keeps their on-screen values
 * current. Building the single instance starts a background loop. Every 500 ms that loop reads
 * each item of every entity that has a viewer, then pushes the value to the item's control on the
 * UI thread. The constructor also registers the AGV template and its display items. Entities are
 * created per object through CreateEntity, dropped through RemoveEntity, or rebuilt by name
 * through Remove.
 */
using BradeZo.Dispatch;
using BradeZo.Items;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Modules.Information.Viewer;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using static BradeZo.Model.API;

namespace BradeZo.Modules.Information
{
    /// <summary>
    /// 监视项目集合
    /// </summary>
    public class DeviceMonitorCollection : IDisposable
    {
        /// <summary>
        /// Created during static initialization, so the first access to Instance starts the polling
        /// loop and registers the AGV template.
        /// </summary>
        static DeviceMonitorCollection instance = new DeviceMonitorCollection();
        public static DeviceMonitorCollection Instance
        {
            get { return DeviceMonitorCollection.instance; }
        }


        /// <summary>
        /// 显示
        /// </summary>
        public DeviceStatusViewer Viewer { get; set; }

        /// <summary>
        /// 监视列表
        /// </summary>
        public SafeListObserverable<DeviceMonitor> DeviceMonitors { get; set; } = new SafeListObserverable<DeviceMonitor>();

        /// <summary>
        /// Read after each delay; Dispose sets it so the loop ends within one period.
        /// </summary>
        bool breakFlag = false;
        /// <summary>
        /// The token passed to Task.Run only affects whether the task starts; the running loop
        /// stops through breakFlag.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = null;


        /// <summary>
        /// The AGV template; Remove excludes it from the monitors it disposes.
        /// </summary>
        DeviceMonitor agvMonitor= null;
        List<Agv> agvList = new List<Agv>();

        #region 颜色预设
        /// <summary>
        /// Text brushes chosen by the alarm item according to the warning level.
        /// </summary>
        Brush InfoWarningColorInfo = CoreHelper.ToBrush("#C0C0C0");
        Brush InfoWarningColorWarning = CoreHelper.ToBrush("#FA7320");
        Brush InfoWarningColorError = CoreHelper.ToBrush("#FF4000");
        #endregion

        public DeviceMonitorCollection()
        {

            #region DeviceMonitorViewer 显示器数据更新线程
            cancellationTokenSource = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (true)
                {
                    

                    if (Viewer != null)
                    {
                        DeviceMonitors.Foreach(monitor =>
                        {
                            // Templates and entities without an attached panel are skipped, so
                            // only shown entities are polled.
                            if (!(monitor is DeviceMonitorEntity)) return false;
                            var entity = (DeviceMonitorEntity)monitor;
                            if (entity.Viewer == null) return false;

                            //字典刷新
                            try
                            {
                                // An exception thrown while refreshing one entity abandons that
                                // entity's remaining items for this pass; the catch below keeps
                                // the loop alive.
                                entity.Items.Foreach(item =>
                                {
                                    // Item.Viewer is set while the item's control is loaded and
                                    // cleared on unload, so hidden items are not read.
                                    if (item.Viewer == null) return false;


                                    // The value is computed on the background thread; only the
                                    // control update is marshalled to the UI thread, so getter
                                    // lambdas must tolerate running off the UI thread.
                                    var value = item?.GetValue();

                                    ThreadInvoker.Instance.RunByUiThread(() => {
                                        item?.Viewer?.SetItemValue(value);
                                    });

                                    return false;
                                });
                            }
                            catch
                            {
                            }

                            return false;
                        });
                    }

                    // Sets the refresh period; breakFlag is checked only after this wait, so
                    // Dispose takes effect within about 500 ms.
                    await Task.Delay(500);

                    if (breakFlag)
                    {
                        break;
                    }
                  

                }
            }, cancellationTokenSource.Token).ContinueWith(task =>
            {
            }, TaskContinuationOptions.LongRunning);
            #endregion
            
            #region AGV查看器
            #region 创建监视器

            //创建监视器
            agvMonitor = this.DeviceMonitorFactory<Agv>(CoreHelper.Map("Agv设备监视"));

            #region 添加监视项
            // The display items are registered on the template in this order. Every AGV entity
            // later receives clones of them, and each clone's lambda reads that entity's AGV.
            // Names go through CoreHelper.Map.
            agvMonitor.MonitorItemFactory<BradeZo.Model.Interface.IAgv,string>(CoreHelper.Map("图片"),typeof(DeviceStatusItemImage),PlacementEnum.Image,(item,agv)=>agv?.ImgPath);
            agvMonitor.MonitorItemFactory<BradeZo.Model.Interface.IAgv,string>(CoreHelper.Map("名称"), typeof(DeviceStatusItemTextBlock),PlacementEnum.Header,(item,agv)=>agv?.Name);
            agvMonitor.MonitorItemFactory<BradeZo.Model.Interface.IAgv,double?>(CoreHelper.Map("通讯质量"), typeof(DeviceStatusItemNetStatus), PlacementEnum.Header, (item, agv) => agv?.AgvInfo?.CommuQuality);
            // Rounds to one decimal, e.g. 87.46 gives "87.5%"; if agv is null, .Value throws and
            // GetValueInnerFunc catches it, returning null.
            agvMonitor.MonitorItemFactory<BradeZo.Model.Interface.IAgv,string>(CoreHelper.Map("电量"), typeof(DeviceStatusItemTextBlock),PlacementEnum.Header, (item, agv) => string.Format("{0}%",Math.Round((agv?.AgvInfo.BatteryCapacity).Value, 1)));
            // Feeds the raw double to the battery control, which accepts only double values.
            agvMonitor.MonitorItemFactory<BradeZo.Model.Interface.IAgv,double?>("H", typeof(DeviceStatusItemBattery),PlacementEnum.Header, (item, agv) => agv?.AgvInfo.BatteryCapacity);
            agvMonitor.MonitorItemFactory<BradeZo.Model.Interface.IAgv,string>(CoreHelper.Map("状态"), typeof(DeviceStatusItemTextBlock),PlacementEnum.Brief, (item, agv) => agv?.Status?.CurStatus == null ?"未知": agv?.Status?.CurStatus?.Name);
            // Rounds to two decimals, e.g. 1.234 gives "1.23 m/s"; a null AGV yields "未知".
            agvMonitor.MonitorItemFactory<BradeZo.Model.Interface.IAgv,string>(CoreHelper.Map("车速"),typeof(DeviceStatusItemTextBlock) , PlacementEnum.Brief, (item, agv) => {
                if (agv != null)
                    return string.Format("{0} m/s", Math.Round(agv.AgvInfo.Speed, 2));

                return "未知";

            });
            agvMonitor.MonitorItemFactory<BradeZo.Model.Interface.IAgv,string>(CoreHelper.Map("当前地标"), typeof(DeviceStatusItemTextBlock), PlacementEnum.Brief, (item, agv) => agv?.AgvInfo?.Mark);
            agvMonitor.MonitorItemFactory<BradeZo.Model.Interface.IAgv,string>(CoreHelper.Map("当前坐标"), typeof(DeviceStatusItemTextBlock),  PlacementEnum.MainArea, (item, agv) =>
              {
                  if (agv == null || agv.AgvInfo == null)
                      return CoreHelper.Map("未知");
                  // Rounds each coordinate to three decimals, e.g. X 12.34567 gives "X: 12.346".
                  return "X: " + Math.Round(agv.AgvInfo.Location.X, 3) + "  Y: " + Math.Round(agv.AgvInfo.Location.Y, 3) + "  Yaw: " + Math.Round(agv.AgvInfo.Angle, 3);
              });
            // The item passed in is the entity's clone, so AddColor tints only this AGV's alarm
            // line; an empty string is returned when the carousel has nothing to show.
            agvMonitor.MonitorItemFactory<BradeZo.Model.Interface.IAgv,string>(CoreHelper.Map("告警信息"), typeof(DeviceStatusItemTextBlock), PlacementEnum.Tail, (item, agv) =>
            {
                var showMessageParam = agv?.AgvInfo?.InfoWarningCarousel?.ShowMessage;

                if (!showMessageParam.HasValue)
                    return "";
                
                var level = showMessageParam.Value.Item2;

                if (level == InfoWarningLevel.Info)
                    item.AddColor(InfoWarningColorInfo);

                if (level == InfoWarningLevel.Warning)
                    item.AddColor(InfoWarningColorWarning);

                if (level == InfoWarningLevel.Error)
                    item.AddColor(InfoWarningColorError);

                return showMessageParam.Value.Item1;
            });
            #endregion
            #endregion
            #endregion
        }

        /// <summary>
        /// 创建实体
        /// </summary>
        /// <param name="monitor"></param>
        /// <param name="obj"></param>
        public void CreateEntity(IDeviceMonitor monitor, object obj)
        {
            // CreateEntityFactory returns null and adds nothing for a null object, a type mismatch
            // or an existing entity for the same object.
            monitor?.CreateEntityFactory(obj);
        }

        /// <summary>
        /// 移除监视实体
        /// </summary>
        /// <param name="monitorName"></param>
        /// <param name="obj"></param>
        public void RemoveEntity(string monitorName, object obj)
        {
            // Matches on raw or mapped name and on the same object reference; only the first match
            // is removed, and it is not disposed here.
            var deviceMonitorToRemove = DeviceMonitors
                .Where(x => x is DeviceMonitorEntity)
                .Cast<DeviceMonitorEntity>()
                .Where(x => (x.Name == monitorName || x.Name == CoreHelper.Map(monitorName)) && x.Object == obj)
                .FirstOrDefault();
            if (deviceMonitorToRemove != null)
                DeviceMonitors.Remove(deviceMonitorToRemove);
        }

        /// <summary>
        /// 移除监视实体
        /// </summary>
        /// <param name="monitorName"></param>
        public void Remove(string monitorName)
        {

            #region 找出监视器
            // Snapshot taken before the inserts below, so the replacement entities are not removed
            // later. Templates with this name are included too, except the AGV template.
            var deviceMonitorEntityToRemove = DeviceMonitors.Where(x => (x.Name == monitorName || x.Name == CoreHelper.Map(monitorName)) && x != agvMonitor).ToList();
            #endregion
            // Pairs of insert position and existing entity, for entities that are rebuilt from the
            // AGV template.
            var marilList = new List<(int,DeviceMonitor)>();

            #region 删除对象关联的监视实体
            // index counts entities already recorded, because each earlier insert shifts later
            // ones by one. Example: entities at 2 and 5 are recorded as 2 and 6. Each replacement
            // then lands just before its old entity.
            for (int i = 0,index=0; i < DeviceMonitors.Count; i++)
            {
                if ((DeviceMonitors[i].Name == monitorName || DeviceMonitors[i].Name == CoreHelper.Map(monitorName)) && DeviceMonitors[i] is DeviceMonitorEntity)
                {
                    marilList.Add((i+index, DeviceMonitors[i]));
                    index++;
                }
            }

            if(marilList.Count > 0)
            {
                foreach (var item in marilList)
                {
                    var listDeviceMonitorEntity = item.Item2 as DeviceMonitorEntity;
                    var entity = listDeviceMonitorEntity.Object;
                    var agv = entity as Agv;
                    if (agv != null)
                    {
                        // Only Agv objects get a replacement, built from the current template
                        // found by name; entities of other objects are just removed below.
                        var monitor = Instance["Agv设备监视"];

                        if (monitor != null)
                        {
                            agv.DeviceMonitor = monitor;

                            // Create clones the template's items afresh, so the replacement picks
                            // up any items added to the template since the old entity was built.
                            var addEntity = monitor.Create(listDeviceMonitorEntity.Object);
                            addEntity.Object = listDeviceMonitorEntity.Object;
                            addEntity.Parent = monitor.Parent;

                            DeviceMonitors.Insert(item.Item1, addEntity);
                        }
                    }
                }
            }

            #endregion

            if (deviceMonitorEntityToRemove!=null)
            {
                // Disposing the old entity also disposes its cloned items and empties its list.
                foreach (var item in deviceMonitorEntityToRemove)
                {
                    DeviceMonitors.Remove(item);
                    item.Dispose();
                }
            }


        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="monitor"></param>
        public void Add(DeviceMonitor monitor)
        {
            // No duplicate check here; DeviceMonitorFactory and CreateEntityFactory do that before
            // calling Add.
            DeviceMonitors.Add(monitor);
        }

        /// <summary>
        /// 索引器
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DeviceMonitor this[string name]
        {
            // Matches raw or mapped name and returns the first in list order, whether template or
            // entity.
            get { return DeviceMonitors.Where(x => x.Name == name || x.Name == CoreHelper.Map(name)).FirstOrDefault(); }
        }

        public void Dispose()
        {
            // The flag ends the polling loop; cancelling the token does not interrupt a loop that
            // is already running.
            breakFlag = true;
            cancellationTokenSource.Cancel();
        }
    }
}
