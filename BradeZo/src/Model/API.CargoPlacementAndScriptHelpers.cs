/*
 * Static extension helpers for the logistics model, most of which read or change state held by the
 * CargoInfoCollection singleton. Cargo place and take calls find the matching cargo among a
 * container's children and change its quantity or remove it. They report the change to
 * CargoInfoCollection, refresh the owner and raise place or take events on the ICargoAreaOwner.
 * That owner is found by walking ParentContainer links up to the nearest CargoArea. Other groups
 * register cargo area types and areas, global properties, traffic control checks and per-object
 * cached values, and guard critical sections with semaphores keyed by an index plus the caller's
 * source file. The script helpers find a named folder under the application's script directory,
 * compile and load it on demand, and start or stop it through the script editor on the UI thread.
 */
using Modbus.Device;
using MySql.Data.MySqlClient;
using BradeZo.Dispatch;
using BradeZo.Dispatch.PPT;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules;
using BradeZo.Modules.Database;
using BradeZo.Modules.Property;
using BradeZo.Modules.ScriptEditor;
using BradeZo.Modules.SimpleGanttDir;
using BradeZo.Viewer.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.AspNetCore.Http;
using Microsoft.CodeAnalysis;

namespace BradeZo.Model
{
    public static partial class API
    {
        #region 唯一性识别

        #region 物流系统

        #region 原料

        #region 获取容器指定子项

        /// <summary>
        /// Finds the cargo area paired with owner in a list of (owner, area) tuples; == on
        /// interface-typed operands compares references, so only the same owner instance matches.
        /// </summary>
        public static ICargoArea GetOwnerArea<T>(this List<(ICargoAreaOwner, ICargoArea)> list,ICargoAreaOwner owner)
        {
            // Null and empty lists both give null before any search is made.
            if (list == null)return null;
            if (list.Count == 0)return null;
            // When no tuple matches, FirstOrDefault yields a default value tuple whose Item2 is
            // null, so a missing owner returns null rather than throwing.
            return (list.Where(x => x.Item1 == owner)).FirstOrDefault().Item2;
        }
        #endregion

        #region 取原料

        /// <summary>
        /// 输入的数量若小于0，则取该原料所有
        /// </summary>
        /// <param name="cargoContainer"></param>
        /// <param name="name"></param>
        /// <param name="quanlity"></param>
        /// <returns></returns>
        public static ICargo CargoTake(this ICargosContainer cargoContainer,string name,double quanlity)
        {
            // Resolves the name to its cargo info first; an unknown name returns null without
            // touching the container, otherwise the info overload does the work.
            var info = GetCargoInfo(name);
            if (info == null)
            {
                return null;
            }
            return CargoTake(cargoContainer, info, quanlity);
        }

        /// <summary>
        /// 输入的数量若小于0，则取该原料所有
        /// </summary>
        /// <param name="cargoContainer"></param>
        /// <param name="name"></param>
        /// <param name="quanlity"></param>
        /// <returns></returns>
        public static ICargoBase CargoTakeInner(this ICargosContainer cargoContainer,string name,double quanlity)
        {
            // Tries the name as a cargo info and falls back to a container info, so a name
            // registered as both resolves to the cargo; if both lookups fail the call returns
            // null.
            IInfo info = GetCargoInfo(name);
            if (info == null)
            {
                info = GetContainerInfo(name);
                if (info == null)
                {
                    return null;
                }
            }
            return CargoTakeInner(cargoContainer, info, quanlity);
        }

        #endregion

        #region 放置原料

        /// <summary>
        /// 该函数内部进行了Cargo的容器加入，无需调用AddChild函数进行加入
        /// </summary>
        /// <param name="cargoContainer"></param>
        /// <param name="name"></param>
        /// <param name="quanlity"></param>
        /// <returns></returns>
        public static ICargo CargoPlace(this ICargosContainer cargoContainer,string name,double quanlity)
        {
            // Unknown names give null; otherwise the info overload merges the quantity into an
            // existing cargo or creates a new one.
            var info = GetCargoInfo(name);
            if (info == null)
            {
                return null;
            }
            return CargoPlace(cargoContainer, info, quanlity);
        }
        /// <summary>
        /// 该函数内部进行了Cargo的容器加入，无需调用AddChild函数进行加入
        /// 同时会触发CargoPlace相关事件
        /// </summary>
        /// <param name="cargoContainer"></param>
        /// <param name="info"></param>
        /// <param name="quanlity"></param>
        /// <returns></returns>
        public static ICargo CargoPlace(this ICargosContainer cargoContainer, ICargoInfo info, double quanlity)
        {
            if (cargoContainer == null)
                return null;

            // Only the first child whose Info is the same instance is used, so quantities of one
            // info are merged into that single entry rather than stored as separate children.
            var cargo = cargoContainer.Children.Where(x => x is ICargo && ((x as ICargo).Info == info)).Cast<Cargo>().
                FirstOrDefault();

            // A zero quantity returns the existing cargo, or null when there is none, before any
            // cargo is created, any count changes or any event fires.
            if (quanlity == 0)    //添加数量为0是为了调用原料堆栈事件，通知外部可以使用当前原料
                return cargo;


            if (cargo == null)
            {
                // A new cargo starts with the requested quantity and a back link to this
                // container; GetOwner later follows that link to find the area owner.
                cargo = new Cargo
                {
                    Info = info,
                    Quanlity = quanlity,
                    ParentContainer = cargoContainer
                };
                // The new cargo is registered with CargoInfoCollection and added to the
                // container's children before the place event is raised, so handlers see it
                // already in place.
                CargoInfoCollection.Instance.CargoAdd(cargo);
                cargoContainer.Children.Add(cargo);
                // The owner is the owner of the nearest CargoArea above the cargo; a cargo under
                // no CargoArea gets no place event but is still refreshed.
                var owner = cargo.GetOwner();
                if (owner == null)
                {
                    
                }
                else
                {
                    owner.CargoPlaceEventTrigger(new CargoPlaceEventArgs(quanlity, info, cargo));
                }
                CargoHelper.RefreshOwner(cargo);
            }
            else
            {
                if (cargoContainer is ICargoArea && cargoContainer as ICargoArea is ICargoArea area)
                {
                    if (area.Info.EnableLimitedQuality)
                    {

                    }
                    if (area.Info.EnableLimitedQuanlity)
                    {
                    }
                }
                // For an existing cargo the amount is added: 5 already present plus 3 placed
                // leaves 8, and the event carries the placed amount 3, not the new total.
                cargo.Quanlity += quanlity;//数量叠加--
                var owner = cargo.GetOwner();

                // The cargo stays in its container, so the registry is only told of the changed
                // quantity, with the cargo's name passed along.
                CargoInfoCollection.Instance.CargoModify(cargo,cargo.Name);    //更新数量--
                if (owner == null)
                {

                }
                else
                {
                    owner.CargoPlaceEventTrigger(new CargoPlaceEventArgs(quanlity, info, cargo));
                }
                CargoHelper.RefreshOwner(cargo);

            }
            // The returned cargo is the container's single entry for this info, whether it was
            // just created or merged into.
            return cargo;

        }
        #endregion

        /// <summary>
        /// 取货必须满足叶子节点原则
        /// 取货成功 作用于 ：cargo cargotype cargocontanier(归宿地)
        /// 
        /// 输入的数量若小于0，则取该原料所有
        /// </summary>
        /// <param name="cargoContainer"></param>cargoContainer取货起源地
        /// <param name="info"></param>
        /// <param name="quanlity"></param>
        /// <returns></returns>
        public static ICargo CargoTake(this ICargosContainer cargoContainer, ICargoInfo info, double quanlity)
        {
            if (cargoContainer == null)
                return null;

            // Only direct children of this container are searched, unlike CargoTakeInner, which
            // searches what GetAll returns.
            var cargo = cargoContainer.Children.Where(x => x is ICargo &&(x as ICargo).Info==info).Cast<Cargo>().FirstOrDefault();
            if (cargo == null)
                return null;

            // A negative quantity removes the whole entry whatever its amount; the take event then
            // carries the negative request, not the amount removed.
            if (quanlity<0)  //负数进行取所有操作
            {
                // Removal from the children comes before CargoRemove and RefreshOwner, and the
                // owner is looked up afterwards through the cargo's own ParentContainer link.
                cargoContainer.Children.Remove(cargo);
                CargoInfoCollection.Instance.CargoRemove(cargo, cargoContainer);
                CargoHelper.RefreshOwner(cargo);
                var owner = cargo.GetOwner();
                // Each take whose owner is an AGV increments the global carry count once, whatever
                // amount was taken.
                if (owner is IAgv)Global.Instance.CarryCount++;
                if (owner == null)
                {

                }
                else
                {
                    owner.CargoTakeEventTrigger(new CargoTakeEventArgs(quanlity, info, cargo));
                }
                return cargo;
            }


            // Strictly greater means a partial take: with 10 present, taking 3 leaves 7 and
            // returns the same cargo object now holding 7, while taking 10 or more goes to the
            // branch below, which removes the whole cargo and returns it still holding 10.
            if (cargo.Quanlity>quanlity)
            {
                // The cargo stays in the container, so only CargoModify is needed and no removal.
                cargo.Quanlity -= quanlity;
                CargoInfoCollection.Instance.CargoModify(cargo,cargo.Name);
                CargoHelper.RefreshOwner(cargo);

                var owner = cargo.GetOwner();
                if (owner is IAgv) Global.Instance.CarryCount++;
                if (owner == null)
                {
                    
                }
                else
                {
                    owner.CargoTakeEventTrigger(new CargoTakeEventArgs(quanlity, info, cargo));
                }
            }
            else
            {
                cargoContainer.Children.Remove(cargo);
                CargoInfoCollection.Instance.CargoRemove(cargo,cargoContainer);
                CargoHelper.RefreshOwner(cargo);
                var owner = cargo.GetOwner();
                if (owner is IAgv)Global.Instance.CarryCount++;
                if (owner == null)
                {
                    
                }
                else
                {
                    owner.CargoTakeEventTrigger(new CargoTakeEventArgs(quanlity, info, cargo));
                }
                return cargo;
            }
            return cargo;
        }

        /// <summary>
        /// Works like CargoTake but searches the collection GetAll returns for this container
        /// rather than its direct children, and matches either a cargo or a container by info; a
        /// cargo match wins when both exist.
        /// </summary>
        internal static ICargoBase CargoTakeInner(this ICargosContainer cargoContainer, IInfo info, double quanlity)
        {
            if (cargoContainer == null)
                return null;

            var cargo = GetAll(cargoContainer)
                .Where(x => x is ICargo && (x as ICargo).Info == info)
                .Cast<Cargo>().FirstOrDefault();
            var container =
                GetAll(cargoContainer).Where(x => x is IContainer && (x as IContainer).Info == info)
                .Cast<Container>().FirstOrDefault();

            if (cargo == null&&container==null)
                return null;
            else if (cargo != null)
            {
                if (quanlity < 0)  //负数进行取所有操作
                {
                    // The match may sit deeper than cargoContainer, so removal and CargoRemove use
                    // the cargo's own ParentContainer rather than the container passed in.
                    cargo.ParentContainer.Children.Remove(cargo);
                    CargoInfoCollection.Instance.CargoRemove(cargo, cargo.ParentContainer);
                    CargoHelper.RefreshOwner(cargo);
                    var owner = cargo.GetOwner();
                    if (owner is IAgv)Global.Instance.CarryCount++;
                    if (owner == null)
                    {

                    }
                    else
                    {
                        owner.CargoTakeEventTrigger(new CargoTakeEventArgs(quanlity, cargo.Info, cargo));
                    }

                    return cargo;
                }
                // Same split as CargoTake: a cargo holding more than requested is reduced in
                // place; otherwise the whole cargo is removed and returned with its amount
                // unchanged.
                if (cargo.Quanlity > quanlity)
                {
                    cargo.Quanlity -= quanlity;
                    CargoInfoCollection.Instance.CargoModify(cargo, cargo.Name);
                    CargoHelper.RefreshOwner(cargo);
                    var owner = cargo.GetOwner();
                    if (owner is IAgv)Global.Instance.CarryCount++;
                    if (owner == null)
                    {

                    }
                    else
                    {
                        owner.CargoTakeEventTrigger(new CargoTakeEventArgs(quanlity, cargo.Info, cargo));
                    }
                }
                else
                {
                    cargo.ParentContainer.Children.Remove(cargo);
                    CargoInfoCollection.Instance.CargoRemove(cargo, cargo.ParentContainer);
                    CargoHelper.RefreshOwner(cargo);
                    var owner = cargo.GetOwner();
                    if (owner is IAgv)Global.Instance.CarryCount++;
                    if (owner == null)
                    {

                    }
                    else
                    {
                        owner.CargoTakeEventTrigger(new CargoTakeEventArgs(quanlity, cargo.Info, cargo));
                    }
                    return cargo;
                }
                return cargo;
            }
            else if (container != null)
            {
                // A matched container is always removed whole whatever the quantity, and no take
                // event is raised for it; an AGV owner still increments the carry count.
                if (quanlity < 0)  //负数进行取所有操作
                {
                    container.ParentContainer.Children.Remove(container);
                    CargoInfoCollection.Instance.ContainerRemove(container, container.ParentContainer, true);
                    CargoHelper.RefreshOwner(container);
                    var owner = container.GetOwner();
                    if (owner is IAgv)Global.Instance.CarryCount++;
                    return container;
                }
                else
                {
                    container.ParentContainer.Children.Remove(container);
                    CargoInfoCollection.Instance.ContainerRemove(container, container.ParentContainer, true);
                    CargoHelper.RefreshOwner(container);
                    var owner = container.GetOwner();
                    if (owner is IAgv)Global.Instance.CarryCount++;
                    return container;
                }
            }
            return null;
        }
        #endregion

        #region 容器

        /// <summary>
        /// Returns null for a null child or when GetParent finds no CargoArea on the way up;
        /// otherwise returns that area's Owner.
        /// </summary>
        public static ICargoAreaOwner GetOwner(this IContainerChild child)
        {
            if (child == null)
                return null;
            ICargosContainer parent=null;
            GetParent(child, ref parent);
            if (parent is CargoArea area && area != null)
                return area.Owner;
            return null;
        }

        /// <summary>
        /// Follows ParentContainer links recursively and stores the first CargoArea it meets in
        /// parent; for a cargo in a box in area A that is A. The walk stops without changing parent
        /// when a link is null or a parent is neither a CargoArea nor an IContainerChild. child
        /// itself must not be null, which GetOwner checks first.
        /// </summary>
        public static void GetParent(this IContainerChild child,ref ICargosContainer parent)
        {
            if (child.ParentContainer == null)
                return;
            if (child.ParentContainer is CargoArea)
            {
                parent = child.ParentContainer;
            }
            else if (child.ParentContainer is IContainerChild)
            {
                GetParent(child.ParentContainer as IContainerChild,ref parent);
            }
        }

        //判断容器类型库中是否存在名为name的类型
        public static bool CargoAreaInfoExist(string name)
        {
            // Names are compared with ordinal string equality, so names that differ only in case
            // count as different types.
            return CargoInfoCollection.Instance.CargoAreaInfos.Where(x => x.Name == name).
                Any();
        }

        #region 工厂方法

        /// <summary>
        /// 创建容器类型
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ICargoAreaInfo CargoAreaInfoFactory(string name)
        {
            // Get-or-create by name: an existing info with that name is returned as is; otherwise
            // a new info holding only the name is added to the shared list, so repeated calls
            // yield the same instance.
            var area = CargoInfoCollection.Instance.CargoAreaInfos.Where(x => x.Name == name).FirstOrDefault();
            if (area == null)
            {
                var ret = new CargoAreaInfo
                {
                    Name = name
                    
                };
                CargoInfoCollection.Instance.CargoAreaInfos.Add(ret);
                return ret;
            }
            return area;

        }

        /// <summary>
        /// Returns a registered area with the same info and owner; otherwise it builds a new area
        /// with a fresh ID but does not add it to CargoAreas, so a later call with the same pair
        /// builds yet another area.
        /// </summary>
        public static ICargoArea CargoAreaFactory(this ICargoAreaInfo info, ICargoAreaOwner owner)
        {
            var area = CargoInfoCollection.Instance.CargoAreas.Where(x => x.Info == info && x.Owner == owner).FirstOrDefault();
            if (area != null)
                return area;
            var newArea = new CargoArea(info,owner)
            {
                ID = CargoAreaInfo.GetCargoAreaID()
            };
            return newArea;

        }

        /// <summary>
        /// 容器区域容量放置数量取得范围为[0,Capacity] 
        /// Capacity为最大限制  MinCapacity为最小限制
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool SetCargoArea(ICargoAreaOwner owner,string name)
        {
            // Refuses a second area of the same name for one owner and names with no registered
            // area info; both cases return false with no side effects.
            var area = CargoInfoCollection.Instance.CargoAreas.Where(x => x.Name == name && x.Owner == owner).FirstOrDefault();
            if (area != null)
                return false;
            var info = CargoInfoCollection.Instance.CargoAreaInfos.Where(x => x.Name == name).FirstOrDefault();
            if (info == null)
                return false;
            // The new area gets a fresh ID and is registered through CargoAreaAdd together with
            // its owner; true means it was added.
            var winner = new CargoArea(info, owner)
            {
                ID = CargoAreaInfo.GetCargoAreaID()
            };
            CargoInfoCollection.Instance.CargoAreaAdd(winner, owner);
            return true;
        }
        #endregion

        #endregion

        #endregion

        #region 属性

        /// <summary>
        /// These collection properties pass straight through to the CargoInfoCollection singleton,
        /// so changes made through them change the shared registry.
        /// </summary>
        public static Global.SafeListObserverable<CargoType> CargoTypes => CargoInfoCollection.Instance.CargoTypes;

        public static Global.SafeListObserverable<CargoInfo> CargoInfos => CargoInfoCollection.Instance.CargoInfos;

        public static Global.SafeListObserverable<CargoAreaInfo> CargoAreaInfos => CargoInfoCollection.Instance.CargoAreaInfos;

        public static Global.SafeListObserverable<CargoArea> CargoAreas => CargoInfoCollection.Instance.CargoAreas;

        /// <summary>
        /// 原料类型
        /// </summary>
        public static Model.Navigation.RouteHelper.SmartArray<Items.Cargo> Cargos => CargoInfoCollection.Instance.Cargos;

        public static Global.SafeListObserverable<ContainerInfo> ContainerInfos => CargoInfoCollection.Instance.ContainerInfos;

        public static Model.Navigation.RouteHelper.SmartArray<Items.Container> Containers => CargoInfoCollection.Instance.Containers;

        #endregion

        #endregion

        #region 动态属性功能简化接口

        /// <summary>
        /// 一定要求注册的类是IValueChangerOwner被继承的
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public static GPropertyInfo<T> GPropertyFactory<TOwner,T>(string name)
        {
            // An existing property with this name on TOwner is reused only if its value type is T;
            // one of another type is deleted and replaced, so asking for int after string under
            // the same name discards the string property.
            var exist = GlobalPropertyHelper.Exist(name, typeof(TOwner));
            if (exist != null)
            {
                if (exist is GPropertyInfo<T>)
                    return exist as GPropertyInfo<T>;
                GlobalPropertyHelper.GPropertyDelete(exist);
            }
            GPropertyInfo<T> info;
            info = new GPropertyInfo<T>
            {
                Name = name,
                Type = typeof(T),
                OwnerType = typeof(TOwner)
            };
            // The new info is added to the global collection before ROM.Current.GPCollectionsParse
            // is called for the same name and types.
            GlobalPropertyCollection.Instance.Add(info);
            ROM.Current.GPCollectionsParse<TOwner, T>(name);
            return info;
        }

        /// <summary>
        /// 必须是IValueChangerOwner的子类对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="controlType"></param>
        /// <param name="saveToProj"></param>
        /// <param name="workMode"></param>
        /// <param name="valueChanged"></param>
        /// <returns></returns>
        public static PropertyDetail QuickGProperty<TOwner, T>(string name, PropertyDetail.PropertyCtrlEnum controlType,
            bool saveToProj,PropertyDetail.WorkSystemModeEnum workMode = PropertyDetail.WorkSystemModeEnum.EditMode,
            Action<object,object,object> valueChanged = null)
        {
            // Reuses or creates the property through GPropertyFactory, so repeated calls with the
            // same name and T share one info; then a detail is added for the given work mode and
            // its control type is set.
            var info = GPropertyFactory<TOwner, T>(name);
            var detail = GlobalPropertyHelper.PropertyAdd(info, workMode);
            detail.SetControlType(controlType);
            // With saveToProj set, the property is also registered for saving with the All
            // serialize mode.
            if (saveToProj)
                GlobalPropertyHelper.SavePropertyAdd(info, SavePropertyDetail.SerializeModeEnum.All);
            // The detail's four-argument callback is adapted to the caller's three-argument one by
            // dropping the first argument; a null valueChanged leaves a callback that does
            // nothing.
            detail.ValueChanged = (d, obj,oldval, val) =>
            {
                valueChanged?.Invoke(obj,oldval,val);
            };
            return detail;
        }

        #endregion

        #region 流量管控API

        /// <summary>
        /// 获取路径指定站点向前的潜在拥堵站点  
        /// 一般用于 拥堵点 与多个原料取货站点之间的 拥堵管控站点取舍
        /// </summary>
        /// <param name="route"></param>
        /// <param name="targetSta"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        public static IStation GetControlPointToTargetSta(this IRoute route,IStation targetSta,int interval)
        {
            // Null or empty routes, and targets not on the route, give null.
            if (route== null || route.Empty) return null;
            if (!route.Stations.Contains(targetSta)) return null;
            int index = route.Stations.IndexOf(targetSta);
            // Steps back interval stations from the target and clamps at the first station: with
            // stations A B C D E, target D (index 3) and interval 2 give B, while interval 5 gives
            // -2, which becomes A.
            int ret = index - interval;
            if (ret < 0) ret = 0;
            return route.Stations[ret];
            
        }
        /// <summary>
        /// 流量管控码  给指定targetSta进行潜在拥堵校验（默认使用等级1）
        /// </summary>
        /// <param name="targetStas"></param>
        /// <param name="checkFunc">(bool,IStation)  (是否进行潜在拥堵地管控点,管控点)</param>
        public static void ManualTrafficControl(List<IStation> targetStas, Func<IRoute,IStation,(bool, IStation)> checkFunc)
        {
            if (targetStas==null) return;
            if (checkFunc==null) return;
            // Registrations are keyed by ManualTraffic.KeyString of the station list, so a list
            // with the same key replaces the earlier entry's stations and check function instead
            // of adding a second entry.
            var exist =
                ManualTrafficCollection.Instance.Items.Where(x => ManualTraffic.KeyString(x.TargetStas) == ManualTraffic.KeyString(targetStas)).FirstOrDefault();
            if (exist != null)
            {
                exist.TargetStas = targetStas;
                exist.CheckFunc = checkFunc;
            }
            else
            {
                exist = new ManualTraffic();
                exist.TargetStas = targetStas;
                exist.CheckFunc = checkFunc;
                ManualTrafficCollection.Instance.Items.Add(exist);
            }
            
        }

        /// <summary>
        /// 获取route中的routeItem，使其入口站点为inSta
        /// </summary>
        /// <param name="route"></param>
        /// <param name="inSta"></param>
        /// <returns></returns>
        public static IRouteItem GetRouteItemFromIn(this IRoute route, IStation inSta)
        {
            if (route == null || inSta==null)
                return null;
            if (route.Empty)
                return null;
            // Returns the first route item whose entry station is inSta; later items with the same
            // entry are ignored, and no match gives null.
            return route.Routes.Where(x => x.InStation == inSta).FirstOrDefault();
        }

        public static IRouteItem GetRouteItemFromOut(this IRoute route, IStation outSta)
        {
            if (route == null || outSta == null)
                return null;
            if (route.Empty)
                return null;
            // Mirrors GetRouteItemFromIn but matches on the exit station.
            return route.Routes.Where(x => x.OutStation == outSta).FirstOrDefault();
        }

        #endregion

        #region GUI API

        public static void SetShowCargoAreaLayerInfo(double layerInfo)
        {
            Global.Instance.ShowCargoAreaLayerInfo = layerInfo;
        }

        public static void ShowGanttView(Action<SimpleGanttViewer> ret)
        {
            // The Gantt window is created and shown on the UI thread, and the callback, which may
            // be null, receives it there after Show.
            ThreadInvoker.Instance.RunByUiThread(() => {
                var viewer = new SimpleGanttViewer();
                viewer.Show();
                ret?.Invoke(viewer);
            });
            
        }

        #endregion

        #region Util API
        public static string ToColorString(byte r, byte g, byte b, byte alpha = 255)
        {
            // Builds an ARGB hex string with alpha first: r 255, g 0, b 128 and the default alpha
            // give #FFFF0080.
            return $"#{alpha:X2}{r:X2}{g:X2}{b:X2}";
        }

        #endregion

        #region DataLocker 【慎用】

        #region 注释
        /*
         *  慎用！！！   目前调用层没有重入逻辑
         *  目前数据量不大
         *  作为一个后台恢复层，等待数据更新结束后（只写一次），推进数据通宵【最终一致性】
         *  极大的减少数据访问开销
         *  如果遇到速度较慢的数据结构，达到了逻辑瓶颈
         *  可以使用该方法 ，数据失效最长时间间隔为1s 既LockerInterval
         */
        #endregion
        /// <summary>
        /// 目前数据锁只能缓存基本类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        public static void LockerConfig<T>(this ISystemObj obj,string name)
        {
            if (obj == null)
                return;
            // Items are keyed by name together with the object's ID, so the same name on two
            // objects gives two separate cached values.
            var exist = DataLockerCollection.Instance.Items.Where(x => x.Name == name && x.ID == obj.ID).FirstOrDefault();
            if (exist == null)
            {
                // A new item starts at default(T) with T recorded as its value type and is
                // initialised, added, then passed to Recovery. An existing item skips creation and
                // goes straight to Recovery, so calling again with the same key creates no
                // duplicate.
                DataLockerItem item = new DataLockerItem
                {
                    ID = obj.ID,
                    ValueType = typeof(T),
                    Name = name,
                    Value = default(T)
                };
                item.Init();
                DataLockerCollection.Instance.Items.Add(item);
                DataLockerCollection.Instance.Recovery(item);
            }
            else
            {
                DataLockerCollection.Instance.Recovery(exist);
            }
            
        }

        public static T LockerGet<T>(this ISystemObj obj, string name)
        {
            // Returns default(T) for a null object or for a name never set up by LockerConfig, so
            // 0 or null here can mean either a stored value or no item.
            if (obj == null)
                return default(T);
            var exist = DataLockerCollection.Instance.Items.Where(x => x.Name == name && x.ID == obj.ID).FirstOrDefault();
            if (exist == null)
                return default(T);
            // The stored value is cast to T; a boxed value of another type, such as an item set up
            // as int and read with T long, throws InvalidCastException.
            return (T)exist.Value;
        }
        /// <summary>
        /// Only updates items that LockerConfig has created and returns false otherwise; on success
        /// it replaces the value and sets NeedWrite so the change is queued for writing.
        /// </summary>
        public static bool LockerSet<T>(this ISystemObj obj, string name,T value)
        {
            if (obj == null)
                return false;
            var exist = DataLockerCollection.Instance.Items.Where(x => x.Name == name && x.ID == obj.ID).FirstOrDefault();
            if (exist == null)
                return false;
            exist.Value = value;

            //立即进行更新排队
            exist.NeedWrite = true;
            return true;
        }

        #endregion

        #region Graphics
        /// <summary>
        /// 显示/关闭  物体名字信息
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="name"></param>
        /// <param name="flag"></param>
        public static void ShowInMap(this IGPropertyShowInMapOwner owner,string name, bool flag)
        {
            if (owner == null)
                return;
            // The null-conditional skips owners with no in-map info; otherwise the flag for this
            // name is set there.
            owner.GPropertyInMapInfo?.Set(name, flag);
        }
        #endregion

        #region 自动化脚本
        /// <summary>
        /// 供外部调用，一键执行默认启动脚本
        /// </summary>
        public static void RunScript()
        {
        }

        /// <summary>
        /// 供外部调用，一键停止默认启动脚本
        /// </summary>
        public static void StopScript()
        {
            
        }


        #endregion

        #region 充电API

        /// <summary>
        /// A null AGV is ignored; otherwise the flag is set directly on it.
        /// </summary>
        public static void SetNeedCharge(this IAgv agv,bool needCharge)
        {
            if (agv == null)
                return;
            agv.NeedCharge = needCharge;
        }

        #endregion

        #region 临界区控制API

        //只有调用源相同的地方才会出现阻塞
        /// <summary>
        /// 进入临界区
        /// 阻塞等待返回
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="memberName"></param>
        /// <param name="sourceFilePath"></param>
        /// <param name="sourceLineNumber"></param>
        public static void EnterCritical(int idx, [CallerMemberName] string memberName = "", [CallerFilePath]string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // The lookup and insertion run under _lockCritical, so two callers cannot create
            // separate semaphores for one key. WaitOne runs after the lock is released, so a
            // blocked caller does not stop others from finding their semaphores.
            SemaphoreInfo info = null;
            lock (_lockCritical)
            {
                // The key is idx plus the caller's source file path supplied by CallerFilePath, so
                // the same idx used from two source files gives two independent semaphores and
                // only calls from the same file contend.
                info = SemaphoreInfos.
                    Where(x => x.Idx == idx && x.SrcFilePath == sourceFilePath).
                    FirstOrDefault();
                if (info == null)
                {
                    info = new SemaphoreInfo
                    {
                        Idx = idx,
                        SrcFilePath = sourceFilePath
                    };
                    SemaphoreInfos.Add(info);
                }
            }
            // Blocks until this key's semaphore can be taken.
            info.Sem.WaitOne();
        }

        /// <summary>
        /// 退出临界区
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="memberName"></param>
        /// <param name="sourceFilePath"></param>
        /// <param name="sourceLineNumber"></param>
        public static void ExitCritical(int idx, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Must be called from the same source file as EnterCritical because the file path is
            // part of the key; an unknown key is ignored and nothing is released. Unlike in
            // EnterCritical, this lookup is not made under _lockCritical.
            var info = SemaphoreInfos.
                Where(x => x.Idx == idx && x.SrcFilePath == sourceFilePath).
                FirstOrDefault();
            if (info != null)
            {
                info.Sem.Release();
            }
        }

        #endregion

        #region 脚本快捷Api

        /// <sumarry>
        /// <br>SugarItem API</br>
        /// <br>获取所有启动脚本路径名称列表</br>
        /// </summary>
        /// <returns></returns>
        public static List<string> GetStartUpAppScripts()
        {
            return new List<string>();
        }
        /// <sumarry>
        /// <br>SugarItem API</br>
        /// <br>运行指定名称的脚本（脚本窗口若在使用，本次请求无效）</br>
        /// </summary>
        /// <param name="name"></param>
        public static void RunAppScript(string name)
        {
            // Looks only at the top level of the script folder under the application directory;
            // Directory.GetDirectories throws DirectoryNotFoundException if that folder does not
            // exist.
            var dir = Associate.GetApplicationDirectory() + "\\script";
            string dirName = "";
            bool flag = false;
            var dirs = Directory.GetDirectories(dir, "*.*", SearchOption.TopDirectoryOnly);
            foreach (var item in dirs)
            {
                // GetFileNameWithoutExtension treats the folder name as a file name, so a folder
                // named demo.v2 is compared as demo; the first folder whose trimmed name equals
                // name is used, and its full path becomes dirName.
                var dirNam = Path.GetFileNameWithoutExtension(item);
                if (dirNam == name)
                {
                    dirName = item;
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                // A script already held by AppScriptCollection under this folder and name is run
                // as is. Otherwise it is prepared with CreateCompiler and compiled, and only an
                // empty result string from Compile counts as success, after which the script is
                // fetched again, loaded and initialised.
                var compiled = AppScriptCollection.Instance[dirName, name];
                if (compiled == null)
                {
                    var ret = CodeCompiler.CreateCompiler(name, dirName, true, true, null, null);
                    var compilerInfo = CodeCompiler.GetCompilerInfo(name, dirName, true);
                    if (compilerInfo != null)
                    {
                        ret = AppScriptHelper.Compile(AppScriptCollection.Instance, name, dirName);
                        if (ret == "")
                        {
                            compiled = AppScriptCollection.Instance[dirName, name];
                            compiled?.Load();
                            compiled?.Init();
                        }
                    }
                }
                // The script is started through the script editor on the UI thread, and only when
                // a compiled script exists and is not already running; a failed compile leaves
                // compiled null and the request does nothing.
                ThreadInvoker.Instance.RunByUiThread(() => {
                    if (compiled != null)
                    {
                        if (!compiled.Running)
                            Global.Instance.ScriptEditor.ScriptEditorCtrl.Run(name, dirName);
                    }
                });
            }
        }

        public static string ObjToString(this object obj)
        {
            string debugInfo = "";
            // IItem values use their display text, enums their member name, and all other values
            // CoreHelper.convertToString.
            if (obj is IItem item)
            {
                debugInfo = item.ShowText;
            }
            else if (obj is Enum e)
            {
                debugInfo = Enum.GetName(e.GetType(), e);
            }
            else
            {
                debugInfo = CoreHelper.convertToString(obj);
            }
            // Results of 128 characters or more are cut to the first 128, so a 200-character text
            // becomes 128 characters and a 128-character one is unchanged.
            if (debugInfo.Length >= 128)  //长度过长截取
                debugInfo = debugInfo.Substring(0, 128);
            return debugInfo;
        }


        public static string ToDebugString<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            // Keys and values go through ObjToString, so each is capped at 128 characters; each
            // pair becomes { key  =  value }, the pairs are joined with newlines after the Dic:
            // prefix, and an empty dictionary gives just the prefix.
            return "Dic: " + string.Join(Environment.NewLine, dictionary.Select(kv => "{ " + kv.Key.ObjToString() + "  =  " + kv.Value.ObjToString() + " }"));
        }

        /// <sumarry>
        /// <br>SugarItem API</br>
        /// <br>Terminate指定名称的脚本</br>
        /// </summary>
        /// <param name="name"></param>
        public static void KillAppScript(string name)
        {
            // Uses the same folder lookup as RunAppScript but never compiles; a script not yet in
            // AppScriptCollection, or not running, is left alone.
            var dir = Associate.GetApplicationDirectory() + "\\script";
            string dirName = "";
            bool flag = false;
            var dirs = Directory.GetDirectories(dir, "*.*", SearchOption.TopDirectoryOnly);
            foreach (var item in dirs)
            {
                var dirNam = Path.GetFileNameWithoutExtension(item);
                if (dirNam == name)
                {
                    dirName = item;
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                var compiled = AppScriptCollection.Instance[dirName, name];
                // The stop request goes through the script editor on the UI thread, after the
                // running check made there.
                ThreadInvoker.Instance.RunByUiThread(() => {
                    if (compiled != null)
                    {
                        if (compiled.Running)
                            Global.Instance.ScriptEditor.ScriptEditorCtrl.Stop(name, dirName);
                    }
                });
            }
        }

        /// <summary>
        /// 启动虚拟模拟器
        /// </summary>
        /// <returns></returns>
        public static bool StartVirtualSim()
        {
            // Both simulator calls pass straight through to Global.Instance.
            return Global.Instance.StartVirtualSim();
        }
        /// <sumarry>
        /// <br>SugarItem API</br>
        /// <br>关闭虚拟模拟器</br>
        /// </summary>
        public static void StopVirtualSim()
        {
            Global.Instance.StopVirtualSim();
        }

        #endregion
    }
}
