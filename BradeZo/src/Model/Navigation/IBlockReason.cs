/*
 * Describes why an AGV cannot pass, as a record of the resources that may block it. These are a
 * station, path, route item, pocket, control area, resource point, station-segment locks and
 * ordinary and rotation area locks, plus the suppositions behind the judgement. Every Set method
 * and AddOtherSuppose returns IBlockReason, so a reason can be built in one chained expression.
 * Result gives the judgement, and GetBlockAgvs takes the asking AGV and lists the AGVs holding
 * blocking resources. Serialize and Deserialize go through JObject, and Deserialize is given the
 * AGV to bind the reason to.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Core;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System.Collections.Generic;

namespace BradeZo.Model.Navigation
{
    /// <summary>
    /// 阻塞原因，指AGV无法通行的原因
    /// </summary>
    public interface IBlockReason
    {
        JObject Serialize();
        void Deserialize(IAgv agv, JObject jobj);

        /// <summary>
        /// 判断结果
        /// </summary>
        /// <returns></returns>
        bool Result();

        /// <summary>
        /// 假设
        /// </summary>
        RouteHelper.Suppose Suppose { get; set; }
        /// <summary>
        /// These are suppositions beyond the single Suppose. AddOtherSuppose takes one at a time
        /// and, like the Set methods, returns an IBlockReason for chaining.
        /// </summary>
        List<RouteHelper.Suppose> OtherSupposes { get; set; }
        IBlockReason AddOtherSuppose(RouteHelper.Suppose otherSuppose);

        IBlockReason SetResourcePoint(IResourcePoint resourcePoint);

        /// <summary>
        /// Ignore is settable directly or through SetIgnore, which returns the reason for chaining.
        /// </summary>
        bool Ignore { get; set; }
        IBlockReason SetControlArea(ControlArea controlArea);
        IBlockReason SetPocket(IPocketLines pocket);
        IBlockReason SetIgnore(bool ignore);

        /// <summary>
        /// 上一个可通行站点
        /// </summary>
        IStation LastCanRouteStation { get; set; }
        IBlockReason SetLastCanRouteStation(IStation station);

        IBlockReason SetSuppose(RouteHelper.Suppose suppose);

        /// <summary>
        /// 资源点
        /// </summary>
        IResourcePoint ResourcePoint { get; set; }

        /// <summary>
        /// 标线完全锁住的片段为： 
        /// {路线A点对应的站点SA，路线B点对应的站点SB}
        /// </summary>
        List<ISLock> SLocks { get; set; }

        /// <summary>
        /// 区域锁定集合
        /// </summary>
        ControlArea ControlArea { get; set; }


        IBlockReason SetSLocks(List<ISLock> slocks);

        IAgv Agv { get; set; }

        IBlockReason SetAgv(IAgv agv);


        IRouteItem RouteItem { get; set; }

        IBlockReason SetRouteItem(IRouteItem routeItem);

        IPath Path { get; set; }

        IBlockReason SetPath(IPath path);

        /// <summary>
        /// 与站点相关
        /// </summary>
        IStation Station { get; set; }

        IBlockReason SetStation(IStation station);

        /// <summary>
        /// 与站点有关的资源
        /// </summary>
        IPocketLines Pocket { get; set; }

        /// <summary>
        /// 可控区域锁定
        /// </summary>
        List<IAreaLockCollection> AreaLocks { get; set; }

        /// <summary>
        /// 旋转区域检查锁定集合
        /// </summary>
        List<IAreaLockCollection> RotateAreaLocks { get; set; }

        /// <summary>
        /// AreaLocks and RotateAreaLocks are separate lists with separate setters, so rotation
        /// checks are held apart from ordinary area locks.
        /// </summary>
        IBlockReason SetAreaLocks(List<IAreaLockCollection> areaLocks);

        IBlockReason SetRotateAreaLocks(List<IAreaLockCollection> areaLocks);

        /// <summary>
        /// Clone sits beside two comparison methods, IsSame and Same. Both take another
        /// IBlockReason and return bool.
        /// </summary>
        IBlockReason Clone();

        bool IsSame(IBlockReason other);

        /// <summary>
        /// 获取这他占用资源的AGV
        /// </summary>
        /// <returns></returns>
        List<IAgv> GetBlockAgvs(IAgv self);

        string ToShortString();

        string GetSupposeParameters();

        bool Same(IBlockReason other);
    }
}
