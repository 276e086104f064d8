/*
 * Tracks several lists of route items for one station, along with two kinds of lock. The main lock
 * is held by one AGV and is optionally tied to a route, while a list of extra locks can belong to
 * several AGVs. Lock moves an AGV's route-less lock from its previous point to this one, so
 * through this method such an AGV holds at most one route-less lock at a time. Each remove method
 * matches items through EqualsWithCloneFrom rather than by reference.
 */
using CommonStruct;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalmeTo
{
    /// <summary>
    /// 库：一个库的理论拥有资源数目会根据库的容量进行调整，或者根据<see cref="IRouteItem"/> 的虚位法进行
    /// <br/>
    /// 锁：锁属于库，但非库的成员，基于继承锁可以组合，锁作用域遵循可重入原则，就是说”自己“可以无限次锁库
    /// <br/>
    /// 继承：一个锁在手上，用当前所使用的锁去锁库（必须是占有第六点优先级的位置才能锁库）
    /// <br/>
    /// 优先级:指的就是链表的排序(底层实现使用链表)
    /// <br/>
    /// 例子：A是某<see cref="IPocketLine"/>的一个终点，A对应着<see cref="IAgv"/>数量的语义，
    /// 假设这个库对应数量为1，那么我们假设有A，B俩个 <see cref="IAgv"/>到此位置，
    /// 遵循约定为A成为优先锁持有（就是在输送线上和输送线的最右端的<see cref="IStation"/>意义一样）谁先到谁为先，
    /// 这样做的目的将规则统一，这样也方便了其他算法实现，比如：输送线路没有岔路时，一直进行向前锁库，有了岔路时
    /// ，上层应用通过向某分叉继承锁可以把锁传递到这些线路，输送线的中间则不必关注此概念，等待处理
    /// <br/>
    /// 优先级第一深可重入锁，不遵循继承，优先级第二可重入锁，不遵循继承，优先级最低为申请者(什么都没有时)
    /// <br/>
    /// 死锁涉及的问题：本算法的死锁拥有进入死锁，持有死锁，破除死锁三大概念，不同的状态表现不一样，但是统一的
    /// 可重入锁的机制：引发的程序在 <see cref="IAgv"/> 的寻路语义接受后将排他伫列中的申请排队死掉
    /// 杜绝了由于 <see cref="IAgv"/> 与环境的变化造成的用户先申请后处理的断收断发的高误差行为
    /// 除非取消，从<see cref="IAgv"/> 实例化起，没有自己的申请者的 <see cref="IResPoint"/> 与 <see cref="IAgv"/>之间将不存在任何联系
    /// 这是锁死进入死锁的机制，<see cref="IAgv"/>在进入某些死点后不会被释放，直到 <see cref="IAgv"/>取消寻路语义，或者外部进行解锁操作。
    /// 当 <see cref="IAgv"/> 在等待一个占据锁时，调度程序将将这个锁标记为持有死锁状态
    /// 当 两个 <see cref="IAgv"/> 在 等待对方的锁的时候，调度程序将选择一个进入预持有死锁状态，这时候这个预死的 <see cref="IAgv"/> 对象将不会取消自己的持有的最高优先级锁，
    /// (这里有一个隐喻):对外表现为 <see cref="RequestConflict"/> ，<see cref="ResPoint.AsTargetRouteItems"/>，看起来呈现一种环境变化，随机量造成了程序不一定死死不假
    /// <br/>
    /// 注意：此方法会强制释放本锁 但是不会强制释放资源对象锁等待队列中的第六项锁（它是顺延的），从持有死锁机制之上的进入死锁不会被本方法所加重或者缓解
    /// <br/>
    /// 死点：也许有人会问了：明明G是一尾站点，只有一条出路，大家判断如果不采取强制解锁的情况，程序将死死伫立在继承机制的
    /// 那里给到，会返回由于 <see cref="IResPoint"/> 环境而无法处理的结果，那么死点机制在这里有何作用呢？
    /// G的情况需要这么处理，上层应用主动请求继承一个高等级锁在G内部的其他锁中，这样G将会出现两个 <see cref="IAgv"/>的锁继承锁
    /// 离去的 <see cref="IAgv"/> 将会在header处等待 G上被解锁从而得到锁，内部和header的 <see cref="IAgv"/> 将会延续底层进行重新叠锁，继承锁不会被破除(这也是继承锁的另一重意义)，直到我们的这个 <see cref="IAgv"/> 离去后
    /// (其他原因被强制解锁）
    /// </summary>
    public class ResPoint : IResPoint
    {
        public ResPoint(IStation station)
        {
            this.Station = station;
        }
        /// <summary>
        /// 本资源对应的站点
        /// </summary>
        public IStation Station { set; get; }
        public SmartArray<IRouteItem> RouteItems { set; get; } = new SmartArray<IRouteItem>();
        /// <summary>
        /// 自己为起点的线路
        /// </summary>
        public SmartArray<IRouteItem> InRouteItems { set; get; } = new SmartArray<IRouteItem>();
        /// <summary>
        /// 自己为终点的线路(一般情况下，当Agv进入自己的库的时候增加此选项为1，离开的时候为0。当搜索线路无法满足此隐性要求的时候
        /// 可以减少一个。
        /// </summary>
        public SmartArray<IRouteItem> OutRouteItems { set; get; } = new SmartArray<IRouteItem>();

        public SmartArray<IRouteItem> AsTargetRouteItems { set; get; } = new SmartArray<IRouteItem>();

        public SmartArray<ISLock> SLocks { set; get; } = new SmartArray<ISLock>(200);

        /// <summary>
        /// Empties every list but leaves LockAgv and LockRoute as they are.
        /// </summary>
        public void Dispose()
        {
            RouteItems.Clear();
            InRouteItems.Clear();
            OutRouteItems.Clear();
            AsTargetRouteItems.Clear();
            SLocks.Clear();
        }

        /// <summary>
        /// Null entries in SLocks are ignored.
        /// </summary>
        public bool SLocksContains(IAgv agv)
        {
            return SLocks.Where(x => x != null && x.Agv == agv).Any();
        }

        /// <summary>
        /// Adding a lock that is already present does nothing, so one lock object is never listed
        /// twice.
        /// </summary>
        public void SLock_Lock(ISLock slock)
        {
            if (slock == null) return;
            if (SLocks.IndexOf(slock) == -1)
                SLocks.Add(slock);
        }

        public void SLock_UnLock(ISLock slock)
        {
            if (slock == null) return;
            if (SLocks.IndexOf(slock) != -1)
                SLocks.Remove(slock);
        }

        /// <summary>
        /// Drops every lock held by agv. The matches are copied to a list first, so SLocks is not
        /// changed while the query is still reading it.
        /// </summary>
        public void SLock_UnLockAll(IAgv agv)
        {
            if (agv == null) return;
            var locks = SLocks.Where(x => x != null && x.Agv == agv).ToList();
            foreach (var item in locks)
                SLocks.Remove(item);
        }
        /// <summary>
        /// 如果为True，则意味着当前资源对象已被锁，再次对次资源的申请将直接失败
        /// </summary>
        public bool IsLock { get => LockAgv != null; }
        /// <summary>
        /// Set only by Lock, together with LockAgv. IsLock looks only at LockAgv, so a route stored
        /// without an AGV does not count as locked.
        /// </summary>
        public IRoute LockRoute { set; get; }
        public IAgv LockAgv { set; get; }
        /// <summary>
        /// 如果为True，则意味着当前资源对象已被自锁，再次-自锁资源将直接失败
        /// 这是一个不太可能的事情，因为即使是自锁，在释放之前本库也必然是库的被锁状态
        /// (其实很有可能，在既是申请者，又是停靠者的情况下，自锁是有意义的)
        /// </summary>
        public bool IsSLock { get => SLocks.RealCount > 0; }

        private readonly object _lock = new object();
        /// <summary>
        /// 此方法为可重锁定
        /// </summary>
        /// <param name="agv"></param>
        public void Lock(IAgv agv, IRoute route)
        {
            // A repeat call with the same AGV just rewrites the same fields. Nothing is counted,
            // so one UnLock always clears the lock.
            lock (_lock)
            {
                IResPoint last = null;
                // Only a lock without a route is tracked on the AGV. If the AGV's previous point
                // was also locked without a route, that point is released below once it is
                // confirmed to still be held by this AGV. A lock with a route leaves
                // agv.LockResPoint unchanged.
                if (route == null && agv != null)
                {
                    //因为前置条件已经决定了之前的锁只能是 优先方式 而非 碰压方式，所以此判断只为了性能
                    //之前的锁只能为 优先方式 的两种情况：1：全新的锁对象"别人已经拿了锁"，2：锁已经离去，今后持有此锁的一定是带有 IRouteItem 的锁
                    if (agv.LockResPoint != null && agv.LockResPoint != this && agv.LockResPoint.LockRoute == null)
                        last = agv.LockResPoint;
                    agv.LockResPoint = this;
                }
                this.LockAgv = agv;
                if (last != null && last != this && last?.LockAgv == agv)
                    last.LockAgv = null;
                // UnLock passes nulls here, which clears LockAgv and LockRoute but not the
                // LockResPoint of the AGV that held the lock.
                this.LockRoute = route;
            }
        }
        public void UnLock()
        {
            this.Lock(null, null);
        }

        /// <summary>
        /// Registers the route item's AGV once on each control area of the station, then stores the
        /// item; duplicates of the item itself are not checked.
        /// </summary>
        public void AsTargetRouteItemsAdd(IRouteItem routeItem)
        {
            if (this?.Station?.ControlAreas?.Count > 0)
            {
                foreach (var area in this?.Station?.ControlAreas)
                {
                    if (area.AsTargetAgvs.IndexOf(routeItem.Parent?.Agv) == -1)
                        area.AsTargetAgvs.Add(routeItem.Parent?.Agv);
                }
            }
            AsTargetRouteItems.Add(routeItem);
        }
        /// <summary>
        /// Appends without checking for duplicates, as do InRouteItemsAdd and OutRouteItemsAdd.
        /// </summary>
        public void RouteItemsAdd(IRouteItem routeItem)
        {
            RouteItems.Add(routeItem);
        }
        public void InRouteItemsAdd(IRouteItem routeItem)
        {
            InRouteItems.Add(routeItem);
        }
        public void OutRouteItemsAdd(IRouteItem routeItem)
        {
            OutRouteItems.Add(routeItem);
        }
        /// <summary>
        /// Only the first matching item is removed, and the AGV that AsTargetRouteItemsAdd
        /// registered on the control areas stays there.
        /// </summary>
        public void AsTargetRouteItemsRemove(IRouteItem routeItem)
        {
            var x = AsTargetRouteItems.Where(x => x != null ? x.EqualsWithCloneFrom(routeItem) : false).FirstOrDefault();
            if (x != null)
            {
                AsTargetRouteItems.Remove(x);
            }
        }
        /// <summary>
        /// Uses the same matching rule: the first item equal through EqualsWithCloneFrom is
        /// removed, and nothing happens if there is none.
        /// </summary>
        public void InRouteItemsRemove(IRouteItem routeItem)
        {
            var x = InRouteItems.Where(x => x != null ? x.EqualsWithCloneFrom(routeItem) : false).FirstOrDefault();
            if (x != null) InRouteItems.Remove(x);
        }
        public void RouteItemsRemove(IRouteItem routeItem)
        {
            var x = RouteItems.Where(x => x != null ? x.EqualsWithCloneFrom(routeItem) : false).FirstOrDefault();
            if (x != null) RouteItems.Remove(x);
        }
        public void OutRouteItemsRemove(IRouteItem routeItem)
        {
            var x = OutRouteItems.Where(x => x != null ? x.EqualsWithCloneFrom(routeItem) : false).FirstOrDefault();
            if (x != null) OutRouteItems.Remove(x);
        }
    }
}
