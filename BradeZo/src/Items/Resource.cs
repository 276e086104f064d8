/*
 * Defines the settings contract for owners of resource points, and ResourcePoint, a
 * capacity-limited slot that users such as AGVs claim and give back. IResourceOwner carries three
 * integer counts plus static helpers that register them for the editor property grid and for
 * saving. ResourcePoint keeps a Users list bounded by MaxCapacity: Prepare and Request admit a
 * user when there is room or it is already present and the optional callback agrees, Release
 * removes it and consults ReleaseFunc only for the last remaining user, and ForceRelease removes
 * without any callback. Prepare, Request, Release, ForceRelease and Pooling all run under one
 * per-instance lock; Check does not.
 */
using BradeZo.Dispatch.PPT;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using PropertyDetail = BradeZo.Dispatch.PPT.PropertyDetail;

namespace BradeZo.Items
{
    public interface IResourceOwner
    {
        /// <summary>
        /// 唯一位置
        /// </summary>
        Guid ID { get; set; }

        /// <summary>
        /// 系统级别的资源管理器 继承的类需要自己实现资源的接口，如何判断哪些资源
        /// 加入站点列表中还是移出 我们只保证 只有真正退出占用的资源才会进入资源列表
        /// 
        /// </summary>
        SafeList<ResourcePoint> ResourcePoints { get; set; }
        /// <summary>
        /// 为了响应AGV Map Model智能配置功能，将AGV站点提前加入资源管理器
        /// </summary>
        int AdvancePrepareCount { get; set; }

        /// <summary>
        /// 为了响应AGV 与Map智能配置功能，将AGV站点申请下一个资源后，释放之前的资源的时间
        /// </summary>
        int AdvanceRequestCount { get; set; }

        /// <summary>
        /// 为了响应AGV 与Map智能配置功能,将AGV站点中申请下一个资源的时间落后
        /// 同本类中的类变量DelayReleaseCount
        /// </summary>
        int DelayReleaseCount { get; set; }


        /// <summary>
        /// Adds the three counts to the given editor collection as edit-mode entries validated as
        /// integers, with labels passed through CoreHelper.Map, and returns the collection's Map.
        /// </summary>
        public static Dictionary<string, PropertyDetail> addPropertyDetail(PropertyDetailCollection collection)
        {
            PropertyDetail p;
            p = PPTHelper.PropertyAdd<IResourceOwner, int>(collection, c => c.AdvancePrepareCount, CoreHelper.Map("准备提前站点数量"), PropertyDetail.WorkSystemModeEnum.EditMode);
            p.ValueCheckType = PropertyDetail.ValueCheckTypeEnum.Integer;
            p = PPTHelper.PropertyAdd<IResourceOwner, int>(collection, c => c.AdvanceRequestCount, CoreHelper.Map("申请提前站点数量"), PropertyDetail.WorkSystemModeEnum.EditMode);
            p.ValueCheckType = PropertyDetail.ValueCheckTypeEnum.Integer;
            p = PPTHelper.PropertyAdd<IResourceOwner, int>(collection, c => c.DelayReleaseCount, CoreHelper.Map("释放滞后站点数量"), PropertyDetail.WorkSystemModeEnum.EditMode);
            p.ValueCheckType = PropertyDetail.ValueCheckTypeEnum.Integer;
            return collection.Map;
        }

        /// <summary>
        /// Save-side counterpart registering the same three counts, with the raw labels left
        /// unmapped.
        /// </summary>
        public static Dictionary<string, SavePropertyDetail> addSavePropertyDetail(SavePropertyDetailCollection collection)
        {
            SavePropertyDetail p;
            p = SavePropertyDetailHelper.PropertyAdd<IResourceOwner, int>(collection, c => c.AdvancePrepareCount, "准备提前站点数量");
            p = SavePropertyDetailHelper.PropertyAdd<IResourceOwner, int>(collection, c => c.AdvanceRequestCount, "申请提前站点数量");
            p = SavePropertyDetailHelper.PropertyAdd<IResourceOwner, int>(collection, c => c.DelayReleaseCount, "释放滞后站点数量");
            return collection.Map;
        }
    }

    /// <summary>
    /// 资源抽象存储类别
    /// </summary>
    public class ResourcePoint : IResourcePoint, IDisposable
    {
        /// <summary>
        /// Per-instance lock, so operations on different resource points never block each other.
        /// </summary>
        private readonly object _locker = new object();

        public ResourcePoint()
        {
        }

        /// <summary>
        /// Every callback is optional; a null PrepareFunc, RequestFunc or ReleaseFunc lets that
        /// step succeed without asking anyone.
        /// </summary>
        public ResourcePoint(object parent, int maxCapacity,
            Func<IResourcePoint, IResourceUser, object, bool> prepareFunc = null,
            Func<IResourcePoint, IResourceUser, object, bool> requestFunc = null,
             Func<IResourcePoint, IResourceUser, object, bool> releaseFunc = null,
              Func<IResourcePoint, IResourceUser, object, bool> poolingFunc = null

            )
        {
            Parent = parent;
            MaxCapacity = maxCapacity;
            PrepareFunc = prepareFunc;
            RequestFunc = requestFunc;
            ReleaseFunc = releaseFunc;
            PoolingFunc = poolingFunc;

        }
        /// <summary>
        /// 该资源其实占据的2号地图元件 1号地图元件
        /// </summary>
        public object Parent { get; set; } = null;

        /// <summary>
        /// 说明这个地方仅仅只能由MaxCapacity 个个体占用其资源
        /// 而且可以互相管理
        /// </summary>
        public int MaxCapacity { get; set; } = 2;
        /// <summary>
        /// 该资源容量
        /// </summary>
        public int Capacity { get => MaxCapacity - Users.Count; }
        /// <summary>
        /// 有多少个资源人申请了  资源
        /// </summary>
        public int RequestCount { get; set; } = 0;

        /// <summary>
        /// 用户
        /// </summary>
        public SafeList<IResourceUser> Users { get; set; } = new SafeList<IResourceUser>();

        /// <summary>
        /// 资源申请
        /// </summary>
        public Func<IResourcePoint, IResourceUser, object, bool> RequestFunc { get; set; }
        /// <summary>
        /// 资源释放
        /// </summary>
        public Func<IResourcePoint, IResourceUser, object, bool> ReleaseFunc { get; set; }
        /// <summary>
        /// 资源预约
        /// </summary>
        public Func<IResourcePoint, IResourceUser, object, bool> PrepareFunc { get; set; }
        /// <summary>
        /// 资源探索 探索
        /// </summary>
        public Func<IResourcePoint, IResourceUser, object, bool> PoolingFunc { get; set; }

        public void Dispose()
        {
            //控件内部释放 释放模型 资源站点的模型就是地图站点的模型 属于地图	
        }

        /// <summary>
        /// 检查同一地图中是否存在IResourceUser
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool Check(IResourceUser user)
        {
            // Membership uses reference comparison and is read without taking _locker.
            return Users.WhereAny(x => x == user);
        }

        /// <summary>
        /// 资源核心API 进行资源的预约
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool Prepare(IResourceUser user, object para)
        {
            // Example with MaxCapacity 2: with Users {A, B}, Prepare(C) returns false before
            // PrepareFunc is called, while Prepare(A) calls PrepareFunc and returns its result
            // without adding A again.
            lock (_locker)
            {
                if (user == null)
                    return false;
                // A full point refuses only newcomers; an existing user passes through even when
                // full.
                if (Users.Count >= MaxCapacity && Users.IndexOf(user) == -1)
                {
                    return false;
                }
                bool success = true;
                if (PrepareFunc != null)
                    success = PrepareFunc.Invoke(this, user, para);
                if (success)
                {
                    // An already present user returns true here without a second entry or another
                    // RequestCount increment, so Users holds no duplicates.
                    if (Users.IndexOf(user) != -1)
                        return true;
                    Users.Add(user);
                    // No method in this class lowers RequestCount, so it counts admissions made
                    // through Prepare and Request over the point's lifetime.
                    RequestCount++;
                }
                return success;
            }
        }

        /// <summary>
        /// 资源核心API 资源进行资源的申请
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool Request(IResourceUser user, object para)
        {
            // Same admission rules as Prepare but consulting RequestFunc; a user already admitted
            // by Prepare holds its slot, so Request for it only asks the callback.
            lock (_locker)
            {
                    if (user == null)
                    return false;
                if (Users.Count >= MaxCapacity && Users.IndexOf(user) == -1)
                {
                    return false;
                }
                bool success = true;
                if (RequestFunc != null)
                    success = RequestFunc.Invoke(this, user, para);
                if (success)
                {
                    if (Users.IndexOf(user) != -1)
                        return true;
                    Users.Add(user);
                    RequestCount++;
                }

                return success;
            }
        }

        /// <summary>
        /// 资源核心API  资源释放
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool Release(IResourceUser user, object para)
        {
            // Example: with Users {A, B}, Release(A) leaves {B} and returns true without
            // ReleaseFunc; Release(B) then calls ReleaseFunc, and only a true result removes B.
            if (user == null)
                return false;
            lock (_locker)
            {
                bool success = true;
                // A user not in the list gets false and no callback.
                if (Users.IndexOf(user) == -1)
                    return false;
                if (Users.Count > 1)
                {
                    if (Users.IndexOf(user) != -1)
                        Users.Remove(user);
                }
                else
                {
                    if (ReleaseFunc != null)
                        success = ReleaseFunc.Invoke(this, user, para);
                    if (success)
                    {
                        if (Users.IndexOf(user) != -1)
                            Users.Remove(user);
                        //资源真正释放
                    }
                }

                return success;
            }
        }

        /// <summary>
        /// 强制释放资源
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool ForceRelease(IResourceUser user)
        {
            if (user == null)
                return false;
            lock (_locker)
            {
                // Returns true even when the user was not present and never calls ReleaseFunc.
                bool success = true;
                   
                    if (success)
                    {
                        if (Users.IndexOf(user) != -1)
                            Users.Remove(user);
                        //资源真正释放
                    }
                

                return success;
            }

        }


        /// <summary>
        /// 资源核心API 资源退出AGV离开资源占用地图范围
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool Pooling(IResourceUser user, object para)
        {
            if (user == null)
                return false;
            lock (_locker)
            {
                bool success = true;
                // Runs PoolingFunc under the lock but leaves Users unchanged; any non-null user
                // gets true whatever the callback returns.
                if (PoolingFunc != null)
                    success = PoolingFunc.Invoke(this, user, para);
                return true;
            }
        }
    }
}
