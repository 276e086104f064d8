/*
 * Provides a static facade and extension methods for creating, placing, moving, taking and
 * searching cargo and containers held in the cargo areas of items. Factories for named kinds
 * (cargo types, cargo infos, container infos) look up the shared CargoInfoCollection singleton by
 * name and register a new entry only on a miss, while plain cargo and container instances are
 * built without being registered. Move and take operations follow the same sequence: update the
 * collection's records, reparent or clear children, raise take or place events on the owners, then
 * recompute area locks and request a redraw for owners that are items. Search and gather methods
 * walk nested containers recursively, so a match can sit at any depth below an area.
 */
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using static BradeZo.Model.Navigation.RouteHelper;
using BradeZo.Viewer;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using static BradeZo.Items.ContainerInfo;
using static BradeZo.Model.Navigation.RouteHelper.SmartArray<BradeZo.Items.Item>;

// 外部项目调用该类的API

namespace BradeZo.Model
{
    /// <summary>
    /// API类，对外提供外部访问整个项目的桥梁
    /// </summary>
    public static partial class API
    {
        #region 货物类型
        /// <summary>
        /// 工厂创建货物类型
        /// </summary>
        /// <param name="name">货物名称</param>
        /// <returns></returns>
        public static ICargoType CargoTypeFactory(string name)
        {
            // Exact, case-sensitive name match; if several registered types share a name, the
            // first one in the collection is returned.
            CargoType cargoType = CargoInfoCollection.Instance.CargoTypes.Where(x => x.Name == name).FirstOrDefault();
            if (cargoType != null) return cargoType;

            // Registering the new type means a later call with the same name returns this same
            // instance instead of creating another.
            cargoType = new CargoType() { Name = name };
            CargoInfoCollection.Instance.CargoTypeAdd(cargoType);
            return cargoType;
        }
        #endregion

        #region 货物详细信息
        /// <summary>
        /// 工厂创建货物详细
        /// </summary>
        /// <param name="name">货物名称</param>
        /// <param name="size">货物尺寸</param>
        /// <returns></returns>
        public static ICargoInfo CargoInfoFactory(string name, CargoSize size)
        {
            // The size argument is only used when a new info is created; an existing info with
            // this name is returned with its stored size, even if a different size is passed.
            CargoInfo cargo = CargoInfoCollection.Instance.CargoInfos.Where(x => x.Name == name).FirstOrDefault();
            if (cargo != null) return cargo;

            // Registered in the shared collection so later name lookups, including GetCargoInfo
            // and VagueSearchCargoInfos, can find it.
            cargo = new CargoInfo() { Name = name, Size = size};
            CargoInfoCollection.Instance.CargoInfoAdd(cargo);
            return cargo;
        }
        #endregion

        #region 货物来源和存放位置

        /// <summary>
        /// 货物来源添加
        /// </summary>
        /// <param name="cargoType"></param>
        public static void CargoTypeAdd(CargoType cargoType)
        {
            CargoInfoCollection.Instance.CargoTypeAdd(cargoType);
        }

        /// <summary>
        /// 货物来源修改
        /// </summary>
        /// <param name="cargoType"></param>
        /// <param name="oldName"></param>
        public static void CargoTypeModify(CargoType cargoType, string oldName)
        {
            // Both the changed type and its former name are handed to the shared collection.
            CargoInfoCollection.Instance.CargoTypeModify(cargoType, oldName);
        }

        /// <summary>
        /// 货物来源删除
        /// </summary>
        /// <param name="cargoType"></param>
        public static void CargoTypeRemove(CargoType cargoType)
        {
            CargoInfoCollection.Instance.CargoTypeRemove(cargoType);
        }

        #endregion

        #region 货物
        /// <summary>
        /// 工厂创建货物
        /// </summary>
        /// <param name="info">货物详细信息</param>
        /// <param name="quanlity">货物数量</param>
        /// <returns></returns>
        public static ICargo CargoFactory(ICargoInfo info, double quanlity)
        {
            // The cargo is neither registered in the collection nor given a parent; quantity is
            // stored exactly as passed, with no range check on zero or negative values.
            Cargo cargo = new Cargo() { Info = info, Quanlity = quanlity };
            return cargo;
        }
        #endregion
        #region 集装箱信息

        /// <summary>
        /// 工厂创建集装箱信息
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="type">默认类型</param>
        /// <returns></returns>
        public static IContainerInfo ContainerInfoFactory(string name, DefaultTypeEnum type)
        {
            // As with the other named factories, the default type is ignored when a container info
            // with this name already exists.
            ContainerInfo cargo = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.Name == name).FirstOrDefault();
            if (cargo != null) return cargo;

            cargo = new ContainerInfo() { Name = name, DefaultType = type };
            CargoInfoCollection.Instance.ContainerInfosAdd(cargo);
            return cargo;
        }

        /// <summary>
        /// 工厂创建集装箱
        /// </summary>
        /// <param name="containerInfo">集装箱信息</param>
        /// <returns></returns>
        public static IContainer ContainerFactory(IContainerInfo containerInfo)
        {
            // Only the info is set here, with no ID or parent; ContainerPlace with an info instead
            // assigns an ID from CargoAreaInfo.GetCargoAreaID and registers the container.
            Container container = new Container() { Info = containerInfo };
            return container;
        }
        #endregion
        #region 拓展函数
        /// <summary>
        /// 拓展方法:比较两个含存放位置对象对应的存放位置列表类型和顺序是否一致
        /// </summary>
        /// <param name="owner1"></param>
        /// <param name="owner2"></param>
        /// <returns></returns>
        public static bool CargoAreaMatch(this ICargoAreaOwner owner1, ICargoAreaOwner owner2)
        {
            // Null on either side yields false, so two null owners do not match.
            if (owner1 == null || owner2 == null) return false;
            // A different number of areas can never match, so the index loop below may assume
            // equal lengths.
            if (owner1.CargoAreas.Count != owner2.CargoAreas.Count) return false;

            for (int i = 0; i < owner1.CargoAreas.Count; i++)
            {
                ICargoArea cargoArea1 = owner1.CargoAreas[i];
                ICargoArea cargoArea2 = owner2.CargoAreas[i];
                // Areas are paired by index and only their Info is compared, not their names, so
                // order matters: owners whose areas have the same infos in a different order do
                // not match.
                if (cargoArea1.Info != cargoArea2.Info) return false;
            }

            return true;
        }

        /// <summary>
        /// 拓展方法：将这个对象的货物搬离到另外一个对象去
        /// </summary>
        /// <param name="owner1">源对象</param>
        /// <param name="owner2">目标对象</param>
        /// <param name="areaName1">源对象的存放位置名称</param>
        /// <param name="areaName2">目标对象的存放位置名称</param>
        public static void MoveToOtherOwner(this ICargoAreaOwner owner1, ICargoAreaOwner owner2, string areaName1 = "", string areaName2 = "")
        {
            // When either name is missing, areas are paired by position. For example, a source
            // with 3 areas and a target with 2 moves areas 0 and 1; source area 2 keeps its cargo.
            if (string.IsNullOrEmpty(areaName1) || string.IsNullOrEmpty(areaName2))
            {
                for (int i = 0; i < owner1.CargoAreas.Count; i++)
                {
                    // Guards against a target with fewer areas than the source; extra source areas
                    // are skipped.
                    if (i < owner1.CargoAreas.Count && i < owner2.CargoAreas.Count)
                    {
                        ICargoArea area1 = owner1.CargoAreas[i];
                        ICargoArea area2 = owner2.CargoAreas[i];

                        area1.MoveToOtherArea(area2);
                    }
                }
            }
            else
            {
                // The first area with a matching name is used on each side; if either is missing
                // nothing moves, but the lock and redraw steps below still run.
                ICargoArea area1 = owner1.CargoAreas.Where(x => x.Name == areaName1)?.FirstOrDefault();
                ICargoArea area2 = owner2.CargoAreas.Where(x => x.Name == areaName2)?.FirstOrDefault();

                if (area1 != null && area2 != null)
                    area1.MoveToOtherArea(area2);
            }

            // Owners are refreshed again after all area moves, even when no area moved. AGVs
            // recompute locks through SafeCalcLockAreas, other items through their view; any
            // exception there is swallowed so the redraw still runs.
            if (owner1 is IItem sourceItem)
            {
                try
                {
                    if (sourceItem is IAgv)
                        ((IAgv)sourceItem).SafeCalcLockAreas();
                    else
                        sourceItem.View.CalcAreaLocks();
                }
                catch
                { }
                sourceItem.View.SafeInvalidate();
            }
            // The target owner gets the same lock recomputation and redraw as the source.
            if (owner2 is IItem targetItem)
            {
                try
                {
                    if (targetItem is IAgv)
                        ((IAgv)targetItem).SafeCalcLockAreas();
                    else
                        targetItem.View.CalcAreaLocks();
                }
                catch
                { }
                targetItem.View.SafeInvalidate();
            }
        }

        #region 取走货物
        /// <summary>
        /// 拓展方法：将这个对象所有的货物搬走，直接清空所有存放位置
        /// </summary>
        /// <param name="owner"></param>
        public static List<IContainerChild> TakeAll(this ICargoAreaOwner owner) 
        {
            // A null owner returns null rather than an empty list.
            if(owner == null) return null;

            List<IContainerChild> allCargos = new List<IContainerChild>();
            // For an AGV with loaded areas the count rises by 1 here. Each area.TakeAll call
            // counts again on the same test, so that increment is taken back before the call.
            if (owner is IAgv && !owner.CargoAreas.IsEmpty())
                Global.Instance.CarryCount++;

            // Children are collected area by area in area order. With an AGV whose two areas both
            // hold cargo, the count goes +1 here, then per area -1 and +1 inside area.TakeAll, a
            // net +1; if only area 0 is loaded, area 1 is already empty by its turn, so neither
            // step fires there and the net is still +1.
            owner.CargoAreas.Foreach(area =>
            {
                if (area.Owner is IAgv && !area.Owner.CargoAreas.IsEmpty())
                    Global.Instance.CarryCount--;
                // Each per-area call removes records, clears the area and raises its own take
                // event and refresh.
                allCargos.AddRange(area.TakeAll());
            });
            return allCargos;
        }

        /// <summary>
        /// 拓展方法：将这个存放位置所有的货物搬走，直接清空这个存放位置
        /// </summary>
        /// <param name="area"></param>
        public static List<IContainerChild> TakeAll(this ICargoArea area)
        {
            // A null area returns null rather than an empty list.
            if (area == null) return null;

            List<IContainerChild> allCargos = new();
            var owner = area.Owner;
            // The test is on the whole owner, so the count rises once per call whenever the AGV
            // holds cargo in any area, even if this particular area is empty.
            if (owner is IAgv && !owner.CargoAreas.IsEmpty())
                Global.Instance.CarryCount++;

            // A copy is added, so clearing the area afterwards does not empty the returned list.
            allCargos.AddRange(area.Children.ToList());
            // Iterating a separate copy keeps the loop independent of any change the removal calls
            // make to Children.
            foreach (var child in area.Children.ToList())
            {
                if (child is ICargo cargo)
                {
                    // Only direct children are handled here; cargos go through CargoRemove and
                    // containers through ContainerRemove with the area as their recorded parent.
                    CargoInfoCollection.Instance.CargoRemove(cargo as Cargo, area);
                }
                else if (child is IContainer childContainer)
                {
                    CargoInfoCollection.Instance.ContainerRemove(childContainer as Container, area, false);
                }
            }
            // The area is cleared only after every child's record has been removed from the
            // collection.
            area.Children.Clear();

            // An area without an owner is still emptied, but no event, lock recomputation or
            // redraw takes place.
            if (owner == null) return allCargos;

            // The take event fires even when the area was already empty, using the same fixed
            // arguments as every take and place event in this class.
            owner.CargoTakeEventTrigger(new CargoTakeEventArgs(1, null, null));

            // Unlike the owner-level methods, the redraw sits inside the try, so a failure in lock
            // recomputation also skips the redraw.
            try
            {
                if (owner is IItem item)
                {
                    if (item is IAgv)
                        ((IAgv)item).SafeCalcLockAreas();
                    else
                        item.View.CalcAreaLocks();
                    item.View?.SafeInvalidate();
                }
            }
            catch
            { }
            return allCargos;
        }
        #endregion
        /// <summary>
        /// 拓展方法：将这个对象指定的存放位置的货物搬离到另外一个对象的另外一个指定的存放位置去
        /// </summary>
        /// <param name="owner1">源对象</param>
        /// <param name="areaName1">源对象的存放位置名称</param>
        /// <param name="owner2">目标对象</param>
        /// <param name="areaName2">目标对象的存放位置名称</param>
        public static void MoveToOtherArea(this ICargoAreaOwner owner1, string areaName1, ICargoAreaOwner owner2, string areaName2)
        {
            // A null owner or an unmatched name makes the whole call a silent no-op.
            var area1 = owner1?.CargoAreas.Where(x => x.Name == areaName1).FirstOrDefault();
            var area2 = owner2?.CargoAreas.Where(x => x.Name == areaName2).FirstOrDefault();
            if (area1 == null || area2 == null) return;

            // The area-level move already refreshes both owners; the blocks below refresh owner1
            // and owner2 once more.
            area1.MoveToOtherArea(area2);

            if (owner1 is IItem sourceItem)
            {
                try
                {
                    if (sourceItem is IAgv)
                        ((IAgv)sourceItem).SafeCalcLockAreas();
                    else
                        sourceItem.View.CalcAreaLocks();
                }
                catch
                { }
                sourceItem.View.SafeInvalidate();
            }
            if (owner2 is IItem targetItem)
            {
                try
                {
                    if (targetItem is IAgv)
                        ((IAgv)targetItem).SafeCalcLockAreas();
                    else
                        targetItem.View.CalcAreaLocks();
                }
                catch
                { }
                targetItem.View.SafeInvalidate();
            }
        }

        /// <summary>
        /// 拓展方法：将这个对象指定的存放位置的货物搬离到另外一个指定的存放位置去
        /// </summary>
        /// <param name="area1">源对象的存放位置</param>
        /// <param name="area2">目标对象的存放位置</param>
        public static void MoveToOtherArea(this ICargoArea area1, ICargoArea area2)
        {
            // Either area being null aborts before any count, record or event changes.
            if (area1 == null || area2 == null) return;
            // 源对象
            ICargoAreaOwner owner1 = area1.Owner;
            // 目标对象
            ICargoAreaOwner owner2 = area2.Owner;

            // Only the source side counts: the count rises when the source is an AGV holding cargo
            // in any area, even if area1 itself is empty; loading onto a target AGV does not add
            // here.
            if (owner1 is IAgv && owner1?.CargoAreas.IsEmpty() != true)
                Global.Instance.CarryCount++;

            // Snapshot taken before area1 is cleared, so every child is reparented and added to
            // area2 exactly once.
            List<IContainerChild> children1 = area1.Children.ToList();
            foreach (var child in children1)
            {
                // 如果子节点是载具，改变容器信息里面该载具的存放位置信息
                if (child is ICargo cargo)
                {
                    // The collection record is moved from area1's ID to area2's ID; the new ID is
                    // passed first, the old one second.
                    CargoInfoCollection.Instance.CargoModify(cargo as Cargo, area2.ID, area1.ID);
                }

                // 如果子节点是集装箱，首先改变容器信息里面该集装箱的存放位置信息以及改变集装箱里面的载具的存放位置信息
                else if (child is IContainer container)
                {
                    // Containers get the same record update, keyed by the same pair of area IDs.
                    CargoInfoCollection.Instance.ContainerModify(container as Container, area2.ID, area1.ID);
                }

                // 改变子节点的父结点
                child.ParentContainer = area2;
                // 目标对象的指定的存放位置添加该节点
                area2.Children.Add(child);
            }

            (area1 as CargoArea)?.ChildrenChangedCacheAdd(true);
            (area2 as CargoArea)?.ChildrenChangedCacheAdd(true);

            // 源对象的指定的存放位置的子节点清除
            area1.Children.Clear();

            // Events fire after the children have moved and area1 is cleared, so handlers see the
            // final state; they fire even when nothing moved.
            owner1?.CargoTakeEventTrigger(new CargoTakeEventArgs(1, null, null));

            owner2?.CargoPlaceEventTrigger(new CargoPlaceEventArgs(1, null, null));

            // Source and target owners that are items get lock recomputation and a redraw, with
            // exceptions from the lock step swallowed.
            if (owner1 is IItem sourceItem)
            {
                try
                {
                    if (sourceItem is IAgv)
                        ((IAgv)sourceItem).SafeCalcLockAreas();
                    else
                        sourceItem.View.CalcAreaLocks();
                }
                catch
                { }
                sourceItem.View.SafeInvalidate();
            }
            if (owner2 is IItem targetItem)
            {
                try
                {
                    if (targetItem is IAgv)
                        ((IAgv)targetItem).SafeCalcLockAreas();
                    else
                        targetItem.View.CalcAreaLocks();
                }
                catch
                { }
                targetItem.View.SafeInvalidate();
            }
        }

        /// <summary>
        /// 拓展方法：该集合是否为空(Container列表全为空)
        /// </summary>
        /// <param name="areas"></param>
        /// <returns></returns>
        public static bool IsEmpty(this SmartArray<ICargoArea> areas)
        {
            // A null or zero-length area list counts as empty.
            if (areas == null) return true;
            if (areas.Count() == 0) return true;
            foreach (var area in areas)
            {
                // The check is recursive, so an area holding only an empty container still counts
                // as not empty, because the container itself is a child.
                if (area.GetAllChildren().Count() > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 拓展方法：获取这个对象所有存放位置的子节点(包括载具和集装箱)
        /// </summary>
        /// <param name="owner"></param>
        public static List<IContainerChild> GetAllChildren(this ICargoAreaOwner owner)
        {
            // Each area's children are flattened in area order; the owner must not be null.
            List<IContainerChild> allCargos = new List<IContainerChild>();
            foreach (var area in owner.CargoAreas)
            {
                var childs = area.GetAllChildren();
                allCargos.AddRange(childs);
            }
            return allCargos;
        }

        /// <summary>
        /// 拓展方法：获取这个存放位置所有的子节点(包括载具和集装箱)
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>
        public static List<IContainerChild> GetAllChildren(this ICargoArea area)
        {
            // The result is depth-first with each container listed before its contents: an area
            // holding container C with cargo a, followed by cargo b, yields C, a, b.
            List<IContainerChild> allCargos = new List<IContainerChild>();
            GetAllChildren(area, ref allCargos);
            return allCargos;
        }

        /// <summary>
        /// 拓展方法：获取这个可以放置货物的对象所有的子节点(包括载具和集装箱)
        /// </summary>
        /// <param name="container">可以放置货物的对象</param>
        /// <param name="allCargos">子节点列表</param>
        public static void GetAllChildren(this ICargosContainer container, ref List<IContainerChild> allCargos)
        {
            // Children that are neither cargo nor container are skipped.
            foreach (var child in container.Children)
            {
                if (child is ICargo cargo)
                {
                    allCargos.Add(cargo);
                }
                else if (child is IContainer childContainer)
                {
                    allCargos.Add(childContainer);

                    // Recursion adds the container's own contents right after it, keeping that
                    // parent-first order.
                    GetAllChildren(childContainer, ref allCargos);
                }
            }
        }


        /// <summary>
        /// 拓展方法：货物的放置(集装箱)
        /// </summary>
        /// <param name="cargoContainer">可以放置货物的对象</param>
        /// <param name="name">集装箱名称</param>
        /// <returns>创建的集装箱对象</returns>
        public static IContainer ContainerPlace(this ICargosContainer cargoContainer, string name)
        {
            // The name is resolved only against registered container infos; an unregistered name
            // yields a null info, which is passed on as is.
            if (cargoContainer == null || string.IsNullOrEmpty(name)) return null;
            var info = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.Name == name).FirstOrDefault();

            return ContainerPlace(cargoContainer, info);
        }

        /// <summary>
        /// 拓展方法：货物的放置(集装箱)
        /// </summary>
        /// <param name="cargoContainer">可以放置货物的对象</param>
        /// <param name="info">集装箱类型</param>
        /// <returns>创建的集装箱对象</returns>
        public static IContainer ContainerPlace(this ICargosContainer cargoContainer, ContainerInfo info)
        {
            if (cargoContainer == null) return null;

            // A parent holds at most one direct container per info: if one already exists it is
            // returned, and nothing is created, registered or signalled.
            Container container = cargoContainer.Children.Where(x => x is Container && (x as Container).Info == info).Cast<Container>().FirstOrDefault();
            if (container == null)
            {
                // A new container gets a fresh ID from CargoAreaInfo.GetCargoAreaID before being
                // registered under this parent, followed by a place event on its owner and an
                // owner refresh.
                container = new Container() { Info = info, ID = CargoAreaInfo.GetCargoAreaID(), ParentContainer = cargoContainer };

                // 改变新添加集装箱的父结点
                container.ParentContainer = cargoContainer;

                // 将集装箱添加到容器信息
                CargoInfoCollection.Instance.ContainerAdd(container, cargoContainer);

                // 获取集装箱的所属结点
                var owner = GetOwner(container);

                // 触发放置货物事件
                owner?.CargoPlaceEventTrigger(new CargoPlaceEventArgs(1, null, null));

                // 改变附带meta信息
                CargoHelper.RefreshOwner(container);
            }

            // The result is either the existing container with this info or the newly created one.
            return container;
        }

        /// <summary>
        /// 拓展方法：货物的放置(集装箱)
        /// </summary>
        /// <param name="cargoContainer">可以放置货物的对象</param>
        /// <param name="container">集装箱</param>
        /// <returns>创建的集装箱对象</returns>
        public static IContainer ContainerPlace(this ICargosContainer cargoContainer, Container container)
        {
            if (cargoContainer == null || container == null) return null;

            // Matching is by info, not identity; if a container with the same info is already
            // present, the passed container is not added.
            var inner = cargoContainer.Children.Where(x => x is Container && (x as Container).Info == container.Info).Cast<Container>().FirstOrDefault();
            // Only on a miss is the passed container reparented, registered, announced with a
            // place event and refreshed.
            if (inner == null)
            {
                // 改变新添加集装箱的父结点
                container.ParentContainer = cargoContainer;

                // 将集装箱添加到容器信息
                CargoInfoCollection.Instance.ContainerAdd(container, cargoContainer);

                // 获取集装箱的所属结点
                var owner = GetOwner(container);

                // 触发放置货物事件
                owner?.CargoPlaceEventTrigger(new CargoPlaceEventArgs(1, null, null));

                // 改变附带meta信息
                CargoHelper.RefreshOwner(container);
            }

            // The argument is returned either way, so a non-null result does not show that it was
            // placed.
            return container;
        }

        /// <summary>
        /// 拓展方法：货物的拿取(集装箱)
        /// </summary>
        /// <param name="cargoContainer">可以放置货物的对象</param>
        /// <param name="name">集装箱名称</param>
        /// <returns>拿取的集装箱对象</returns>
        public static IContainer ContainerTake(this ICargosContainer cargoContainer, string name)
        {
            // Same name-to-info resolution as ContainerPlace; an unknown name passes a null info
            // on.
            if (cargoContainer == null || string.IsNullOrEmpty(name)) return null;
            var info = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.Name == name).FirstOrDefault();

            return ContainerTake(cargoContainer, info);
        }

        /// <summary>
        /// 拓展方法：货物的拿取(集装箱)
        /// </summary>
        /// <param name="cargoContainer">可以放置货物的对象</param>
        /// <param name="info">集装箱信息</param>
        /// <returns>拿取的集装箱对象</returns>
        public static IContainer ContainerTake(this ICargosContainer cargoContainer, ContainerInfo info)
        {
            if (cargoContainer == null) return null;

            // Only direct children are searched; a container with this info nested deeper is not
            // found.
            var container = cargoContainer.Children.Where(x => x is Container && (x as Container).Info == info).Cast<Container>().FirstOrDefault();
            if (container != null)
            {
                // 集装箱中的载具状态清空
                var children = container.Children.ToList();
                // The container is emptied before it is removed: cargos are taken by their info
                // and quantity, and nested containers recursively through this same method, so
                // inner records go first.
                foreach (var child in children)
                {
                    if (child is ICargo cargo)
                    {
                        container.CargoTake(cargo.Info, cargo.Quanlity);
                    }
                    else if (child is IContainer childContainer)
                    {
                        container.ContainerTake(childContainer.Info as ContainerInfo);
                    }
                }

                // 从容器信息中移除该集装箱
                CargoInfoCollection.Instance.ContainerRemove(container, cargoContainer, false);

                // 获取集装箱的所属结点
                var owner = GetOwner(container);

                // 触发拿取货物事件
                owner?.CargoTakeEventTrigger(new CargoTakeEventArgs(1, null, null));

                // 改变附带meta信息
                CargoHelper.RefreshOwner(container);
            }

            // Returns the removed container, or null when no direct child had this info.
            return container;
        }
        #endregion

        #region 查找
        /// <summary>
        /// 查找：按名称查找所有的货物
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<ICargo> SearchCargos(this string name)
        {
            // Exact name match over all registered cargos; a null or empty name returns null, not
            // an empty list.
            if (string.IsNullOrEmpty(name)) return null;
            return CargoInfoCollection.Instance.Cargos.Where(x => x.Name == name).Cast<ICargo>().ToList();
        }

        /// <summary>
        /// 查找：按模糊名称查找
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static List<ICargoInfo> VagueSearchCargoInfos(this string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            // Both sides are uppercased, making the substring test case-insensitive: "box" matches
            // "Big BOX".
            return CargoInfoCollection.Instance.CargoInfos.Where(x => x.Name.ToUpper().Contains(name.ToUpper())).Cast<ICargoInfo>().ToList();
        }

        /// <summary>
        /// 拓展方法：查找存放位置
        /// </summary>
        /// <param name="name">存放位置名称</param>
        /// <returns>该存放所属父结点</returns>
        public static ICargoArea Contains(this ICargoAreaOwner owner, string name)
        {
            // The result is the area containing the match, not the matched cargo or container
            // itself.
            ICargoArea ret = null;
            bool found = false;
            owner.CargoAreas.Foreach(area =>
            {
                // The area search looks inside nested containers, so the match may be at any
                // depth.
                var match = area.Contains(name);
                if (match != null)
                {
                    ret = area;
                    found = true;
                    return true;
                }
                else
                {
                    return false;
                }
            });
            return ret;
        }

        /// <summary>
        /// 拓展方法：查找载具或者集装箱
        /// </summary>
        /// <param name="name">载具或者集装箱名称</param>
        /// <returns>该载具或者集装箱</returns>
        public static IContainerChild Contains(this ICargoArea area, string name)
        {
            IContainerChild ret = null;
            bool found = false;
            area.Children.Foreach(child =>
            {
                // Cargos are matched by their info's name, containers by their own name.
                if (child is ICargo cargo)
                {
                    if (cargo.Info.Name == name)
                    {
                        ret = cargo;
                        found = true;
                        return true;
                    }
                }
                else if (child is IContainer container)
                {
                    if (container.Name == name)
                    {
                        ret = container;
                        found = true;
                        return true;
                    }
                    // A container whose own name does not match is then searched inside, so deeper
                    // matches are found too.
                    var match = container.Contains(name);
                    if (match != null)
                    {
                        ret = match;
                        found = true;
                        return true;
                    }
                }
                return false;
            });
            return ret;
        }

        /// <summary>
        /// 拓展方法：查找集装箱
        /// </summary>
        /// <param name="name">集装箱名称</param>
        /// <returns>该集装箱</returns>
        public static IContainerChild Contains(this ICargosContainer container, string name)
        {
            // Same search as the area version, starting from any object that can hold cargo.
            IContainerChild ret = null;
            bool found = false;
            container.Children.Foreach(child =>
            {
                if (child is ICargo cargo)
                {
                    if (cargo.Info.Name == name)
                    {
                        ret = cargo;
                        found = true;
                        return true;
                    }
                }
                else if (child is IContainer childContainer)
                {
                    if (childContainer.Name == name)
                    {
                        ret = childContainer;
                        found = true;
                        return true;
                    }
                    var match = childContainer.Contains(name);
                    if (match != null)
                    {
                        ret = match;
                        found = true;
                        return true;
                    }
                }
                return false;
            });
            return ret;
        }


        /// <summary>
        /// 拓展方法：查找可容纳对象里面是否存在继承于某个接口的类
        /// </summary>
        /// <typeparam name="T">预筛查的接口</typeparam>
        /// <param name="container">可容纳对象</param>
        /// <returns>是否存在标志</returns>
        public static bool Contains<T>(this ICargosContainer container)
        {
            // Matching uses the runtime type's interface list, which includes inherited
            // interfaces; T must therefore be an interface, and a class type for T never matches.
            bool found = false;
            container.Children.Foreach(child =>
            {
                if (child is ICargo cargo)
                {
                    if (cargo.GetType().GetInterfaces().Contains(typeof(T)))
                    {
                        found = true;
                        return true;
                    }
                }
                else if (child is IContainer c)
                {
                    if (c.GetType().GetInterfaces().Contains(typeof(T)))
                    {
                        found = true;
                        return true;
                    }

                    // Nested containers are searched after their own type has been checked.
                    bool flg = c.Contains<T>();
                    if (flg)
                    {
                        found = true;
                        return true;
                    }
                }
                return false;
            });
            return found;
        }
        #endregion

        #region 拓展获取
        /// <summary>
        /// 拓展方法:获取集装箱里面的所有载具
        /// </summary>
        /// <param name="container">集装箱</param>
        /// <returns>载具列表</returns>
        public static List<ICargo> GetAllCargos(this ICargosContainer container)
        {
            // A null container returns null; otherwise CargoHelper fills the list with the cargos
            // found.
            if (container == null) return null;
            List<ICargo> cargos = new List<ICargo>();
            CargoHelper.GetAllCargosInternal(container, cargos);
            return cargos;
        }

        /// <summary>
        /// 拓展方法:获取集装箱(可容纳载具的对象)里面的所有集装箱+载具
        /// </summary>
        /// <param name="container">集装箱(可容纳载具的对象)</param>
        /// <returns>载具+集装箱 集合</returns>
        public static List<ICargoBase> GetAll(this ICargosContainer container)
        {
            // A null container returns null; otherwise CargoHelper fills a list holding both
            // containers and cargos.
            if (container == null) return null;
            List<ICargoBase> all = new List<ICargoBase>();
            CargoHelper.GetAllInternal(container, all);
            return all;
        }

        /// <summary>
        /// 拓展方法:获取载具信息
        /// </summary>
        /// <param name="name">载具名称</param>
        /// <returns>载具信息</returns>
        public static ICargoInfo GetCargoInfo(this string name)
        {
            // Exact name match; returns null when no info has this name.
            return CargoInfoCollection.Instance.CargoInfos.Where(x => x.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// 拓展方法:获取集装箱信息
        /// </summary>
        /// <param name="name">集装箱名称</param>
        /// <returns>集装箱信息</returns>
        public static IContainerInfo GetContainerInfo(this string name)
        {
            // Exact name match against registered container infos; returns null when none matches.
            return CargoInfoCollection.Instance.ContainerInfos.Where(x => x.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// 拓展方法:在子分类中查找含有指定名称载具或集装箱的对象及其存放位置
        /// </summary>
        /// <param name="sc">子分类</param>
        /// <param name="name">载具或集装箱名称</param>
        /// <returns>对象和存放位置列表</returns>
        public static List<(ICargoAreaOwner, ICargoArea)> GetCargoFromSubCategory(this ISubCategory sc, string name)
        {
            // A null subcategory returns null, but no matches give an empty list.
            if (sc == null) return null;

            List<(ICargoAreaOwner, ICargoArea)> list = new List<(ICargoAreaOwner, ICargoArea)>();
            // Only direct children that own cargo areas are searched, and each contributes at most
            // one owner-and-area pair.
            sc.Children.Foreach(child =>
            {
                if (child is ICargoAreaOwner cargoAreaOwner)
                {
                    var area = cargoAreaOwner.Contains(name);
                    if (area != null)
                    {
                        list.Add((cargoAreaOwner, area));
                    }
                }
            });

            return list;
        }

        /// <summary>
        /// 拓展方法：将查找出来的结果List进行类型转换
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<T> AsType<T>(this List<(ICargoAreaOwner, ICargoArea)> list)
        {
            // Null or empty input yields an empty list, never null.
            if (list == null) return new List<T>();
            if (list.Count == 0) return new List<T>();
            // Each pair is reduced to its owner; the area half is dropped.
            var tmp = list.Select(x => x.Item1).ToList();
            // Only the owners that are T are kept; owners of other types are skipped.
            return tmp.OfType<T>().ToList();
        }
        #endregion
    }
}
