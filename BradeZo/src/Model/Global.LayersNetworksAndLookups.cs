/*
 * Keeps the editor's working model in sync: the file layers on the main view, the road networks
 * and warehouse networks, the current layer and network selections, and name or ID lookups over
 * stations, control areas, tasks, devices, pictures and paths. Layer and network changes go
 * through the add, remove and clear methods here so that child items are deleted and view handlers
 * detached before the collections are emptied. Lookups scan their collections in order and return
 * null when nothing matches. ClearAllNetsAndLayers resets the item, path, station and device
 * lists, then the networks, then the layers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using BradeZo.Items;

namespace BradeZo.Model
{
    public partial class Global : INotifyPropertyChanged, IDisposable, TaskInfo.ITaskOwner, IGPropertyShowInMapOwner, Modules.Property.ReparseObject, Modules.Recorder.IRecordChild
    {
        #region 主界面文件层级

        /// <summary>
        /// Unknown layer names are ignored, so CurrentLayer keeps its previous value and no change
        /// notification fires.
        /// </summary>
        public void ActiveCurrentLayer(string name)
        {
            var layer = this.GetLayerFromName(name);
            if (layer == null)
                return;
            CurrentLayer = layer;
        }

        public void LayersAdd(Viewer.View.Layer layer)
        {
            Layers.Add(layer);
        }

        /// <summary>
        /// Deletes every child of the layer before dropping the layer itself; any exception while
        /// deleting is swallowed, so the layer is removed from Layers even if some children fail.
        /// </summary>
        public void LayersRemove(Viewer.View.Layer layer)
        {
            try
            {
                // Copies the children first so the loop walks a fixed list even if Delete changes
                // Children.
                var list = layer.Children.ToList();
                foreach (var item in list)
                {
                    item.Delete(false);
                }
            }
            catch
            {

            }
            Layers.Remove(layer);
        }

        public void LayersClear()
        {
            Layers.Clear();
        }

        public void LayersForeach(Action<Viewer.View.Layer> action)
        {
            Layers.Foreach(action);
        }

        #endregion

        #region 管理网络
        /// <summary>
        /// Adds the network only when neither its integer ID nor its GUID already exists in
        /// Networks or WareHouseNetworks; a duplicate is dropped without any error.
        /// </summary>
        public void NetworksAdd(INetwork network)
        {
            if(GetNetFromID(network.ID)==null&&GetNetFromID(network.GUID)==null)Networks.Add(network);
        }

        public void NetworksRemove(INetwork network)
        {
            Networks.Remove(network);
        }
        /// <summary>
        /// Order matters: view handlers are detached first (only while add/delete recording is on),
        /// then each network deletes its items, and only then are both lists emptied, since
        /// DeleteItems needs the networks still present.
        /// </summary>
        public void NetworksClear()
        {
            if(NeedRecordAddDeleteItems)
            {
                List<INetwork> nets = new List<INetwork>();

                nets.Add(Instance.CurrentNetwork);
                nets.AddRange(Instance.WareHouseNetworks);
                foreach (var net in nets)
                {
                    net.Items.Foreach(item =>
                    {
                        item.View.PropertyChanged-= View_PropertyChanged;
                    });
                }
            }

            foreach (var net in Networks.Concat(WareHouseNetworks))
            {
                net.DeleteItems();
            }
            Networks.Clear();
            WareHouseNetworks.Clear();
        }

        public void NetworkForeach(Action<INetwork> action)
        {
            Networks.Foreach(action);
        }

        /// <summary>
        /// Searches Networks before WareHouseNetworks and returns the first match, or null if
        /// neither list holds the ID.
        /// </summary>
        public INetwork GetNetFromID(int id)
        {
            var net = Networks.Where(x => x.ID == id).FirstOrDefault();
            if (net == null)
                net = WareHouseNetworks.Where(x => x.ID == id).FirstOrDefault();

            return net;
        }

        /// <summary>
        /// Same two-stage search as the integer overload, keyed by GUID.
        /// </summary>
        public INetwork GetNetFromID(Guid guid)
        {
            var net = Networks.Where(x => x.GUID == guid).FirstOrDefault();
            if (net == null)
                net=WareHouseNetworks.Where(x => x.GUID == guid).FirstOrDefault();

            return net;
        }
        #endregion

        #region 路况显示网络，管理当前动态网络
        public INetwork CurrentNetwork { get; set; }//当路况显示网络时，这里时行驶中的地图，无需算法处理
        public INetwork VirtualNetwork { get; set; }

        /// <summary>
        /// Setting this raises CurrentAdditionNetwork so bound views refresh; CurrentNetwork and
        /// VirtualNetwork raise no notification.
        /// </summary>
        public INetwork CurrentAdditionNetwork
        {
            get => currentAdditionNetwork;
            set { currentAdditionNetwork = value;OnPropertyChanged("CurrentAdditionNetwork"); }
        }

        public Viewer.View.Layer CurrentLayer
        {
            get => currentLayer;
            set { currentLayer = value; OnPropertyChanged("CurrentLayer"); }
        }

        /// <summary>
        /// Returns a new random Guid on each call, taken under the static lockIDList lock.
        /// </summary>
        public static Guid GetID()
        {
            lock (lockIDList)
            {
                return Guid.NewGuid();
            }
        }

        public static void RecordID(int id)
        {

        }
        #endregion

        #region 其他配置资料

        /// <summary>
        /// Flat lookup collections are emptied before NetworksClear runs, so its DeleteItems calls
        /// act on networks whose items are no longer listed in Items, Paths or Stations.
        /// </summary>
        public void ClearAllNetsAndLayers()
        {
            SimpleSerializes.Clear();
            Views.Clear();
            Items.Clear();
            Paths.Clear();
            Stations.Clear();
            Agvs.Clear();
            SGroups.Clear();
            NetworksClear();
            LayersClear();
        }
        public PublicAPI.Tools.TextBoxOutputter Outputter { get; set; }//日志输出
        public string CurrentModuleViewPath { get; set; }

        public Viewer.View._3DActionItemType CurrentFrameItem { get; set; }//当前三维视图选中模式
        public Viewer.View.I3DModuleOwnerInterface Current3DModuleOwner { get; set; }
        #endregion

        #region 站点附近计算

        public Interface.StationType SelecttedStationType
        {
            get => selecttedStationType;
            set
            {
                selecttedStationType = value;
                OnPropertyChanged("SelecttedStationType");   
            }
        }

        /// <summary>
        /// Matches MarkPointValueMirror exactly and returns the first such station, or null.
        /// </summary>
        public Interface.IStation? GetStation(string mark)
        {
            return Stations.Where(x => x.MarkPointValueMirror == mark).FirstOrDefault();
        }
        #endregion

        #region 管制区计算
        /// <summary>
        /// Exact, case-sensitive name match; the first control area with that name wins.
        /// </summary>
        public Items.ControlArea? GetControlAreas(string name)
        {
            return ControlAreas.Where(x => x.Name == name).FirstOrDefault();
        }
        #endregion

        #region 任务查询
        /// <summary>
        /// Looks in running, then finished, then suspended tasks and returns the first hit, so a
        /// UUID found in RunningTask hides any copy in the later lists. The match is against
        /// UUID.ToString(), so the caller's text must have the same format and letter case.
        /// </summary>
        public TaskInfo.ITaskEntity? GetTask(string uuid)
        {
            var task = Instance.RunningTask.Where(x => x.UUID.ToString() == uuid).FirstOrDefault();
            if (task != null) return task;
            task = Instance.FinishedTask.Where(x => x.UUID.ToString() == uuid).FirstOrDefault();
            if (task != null) return task;
            task = Instance.SuspendTask.Where(x => x.UUID.ToString() == uuid).FirstOrDefault();
            if (task != null) return task;
            return null;
        }


        /// <summary>
        /// Same running, finished, suspended order as the UUID lookup, but compares the task's
        /// GetValue(key) result with value.
        /// </summary>
        public TaskInfo.ITaskEntity? GetTask(string key, string value)
        {
            var task = Instance.RunningTask.Where(x => x.GetValue(key) == value).FirstOrDefault();
            if (task != null) return task;
            task = Instance.FinishedTask.Where(x => x.GetValue(key) == value).FirstOrDefault();
            if (task != null) return task;
            task = Instance.SuspendTask.Where(x => x.GetValue(key) == value).FirstOrDefault();
            if (task != null) return task;
            return null;
        }
        #endregion

        #region 管理设备
        /// <summary>
        /// The callback stores the agv whose Name matches and returns true for it and false
        /// otherwise; if none matches, agvGet stays null and null is returned.
        /// </summary>
        public Model.Interface.IAgv? GetAgv(string name)
        {
            Model.Interface.IAgv? agvGet = null;
            Agvs.Foreach(agv =>
            {
                if (agv.Name == name)
                {
                    agvGet = agv;
                    return true;
                }
                else return false;
            });
            return agvGet;
        }

        public Viewer.View.SGroupView? GetGroup(string name)
        {
            // Compares the Name of each group's view cast to SGroupView, then returns that view,
            // or null when no group matches.
            var group = SGroups.Where(x => (x.View as Viewer.View.SGroupView)!.Name == name).FirstOrDefault();
            return group?.View as Viewer.View.SGroupView;
        }

        /// <summary>
        /// Same captured-variable search as GetAgv, over Doors.
        /// </summary>
        public Items.IDoor? GetDoor(string name)
        {
            Items.IDoor? doorGet = null;
            Doors.Foreach(door =>
            {
                if (door.Name == name)
                {
                    doorGet = door;
                    return true;
                }
                else return false;
            });
            return doorGet;
        }

        /// <summary>
        /// Same captured-variable search as GetAgv, over Elevators.
        /// </summary>
        public Modules.ElevatorDir.IElevatorType? GetElevator(string name)
        {
            Modules.ElevatorDir.IElevatorType? elevatorGet = null;
            Elevators.Foreach(elevator =>
            {
                if (elevator.Name == name)
                {
                    elevatorGet = elevator;
                    return true;
                }
                else return false;
            });
            return elevatorGet;
        }

        /// <summary>
        /// Same captured-variable search as GetAgv, over SignalGenerators.
        /// </summary>
        public Items.ISignalGenerator? GetSignal(string name)
        {
            Items.ISignalGenerator? signalGet = null;
            SignalGenerators.Foreach(signal =>
            {
                if (signal.Name == name)
                {
                    signalGet = signal;
                    return true;
                }
                else return false;
            });
            return signalGet;
        }
        /// <summary>
        /// Same captured-variable search as GetAgv, over CommuEntitys.
        /// </summary>
        public Model.Commu.ICommuMedia? GetCommu(string name)
        {
            Model.Commu.ICommuMedia? commuGet = null;
            CommuEntitys.Foreach(commu =>
            {
                if (commu.Name == name)
                {
                    commuGet = commu;
                    return true;
                }
                else return false;
            });
            return commuGet;
        }


        /// <summary>
        /// Same captured-variable search as GetAgv, over Pictures.
        /// </summary>
        public Model.Interface.IPic? GetPic(string name)
        {
            Model.Interface.IPic? picGet = null;
            Pictures.Foreach(pic =>
            {
                if (pic.Name == name)
                {
                    picGet = pic;
                    return true;
                }
                else return false;
            });
            return picGet;
        }
        #endregion


        #region 查询路线 
        /// <summary>
        /// A path with an empty Name is matched by DefaultName instead. For example, a path with
        /// Name "" and DefaultName "P1" is found by GetPath("P1"), and one named "Main" is found
        /// only by "Main". The loop stops at the first match.
        /// </summary>
        public Viewer.View.IPath? GetPath(string name)
        {
            Viewer.View.IPath? path = null;
            foreach (var item in Paths)
            {
                // Unnamed paths are checked against DefaultName first; if that fails, the Name
                // comparison below can still match when the caller passes an empty name.
                if (string.IsNullOrEmpty(item.Name))
                {
                    if (item.DefaultName == name)
                    {
                        path = item;
                        break;
                    }
                }
                if (item.Name == name)
                {
                    path = item;
                    break;
                }
            }

            return path;
        }
        #endregion
    }
}
