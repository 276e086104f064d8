/*
 * Describes a set of locked grid cells belonging to a network, together with its owner, a bounding
 * rectangle, the route item it serves and flags that mark what kind of lock it is.
 */
using System.Collections.Generic;
using System.Windows;

namespace DalmeTo
{
    public interface IAreaLockCollection
    {
        /// <summary>
        /// 归属网络
        /// </summary>
        INetwork Network { get; set; }

        /// <summary>
        /// 固体区域
        /// </summary>
        HashSet<(int, int)> Areas { get; set; }
        /// <summary>
        /// <see cref="Areas"/>的缓存查找数据
        /// </summary>
        List<long> AreasCache { get; set; }
        #region 拥有者
        IAgv Agv { get; set; }
        IItem Item { get; set; }
        #endregion

        /// <summary>
        /// 需要进行GeometryHelper.AreaLock.Inside测试
        /// </summary>
        bool NeedInsideTest { get; set; }

        /// <summary>
        /// 只有带旋转才使用
        /// </summary>
        bool OnlyWithRotate { get; set; }

        /// <summary>
        /// This and the other Is flags are independent booleans, so one collection can carry
        /// several of them at once.
        /// </summary>
        bool IsCargoAreaLock { get; set; }

        IResPoint ResPoint { get; set; }

        /// <summary>
        /// Agv主体锁
        /// </summary>
        bool IsAgvBound { get; set; }

        bool IsAgvExtendBound { get; set; }

        /// <summary>
        /// BoolCache1 has only a getter, so callers working through this interface cannot set it.
        /// </summary>
        bool BoolCache1 { get; }

        bool IsAgvPocketProtectBound { get; set; }
        /// <summary>
        /// Agv拓展锁
        /// </summary>
        bool IsExtensionPBSBound { get; set; }

        Rect Bound { get; set; }

        IRouteItem RouteItem { get; set; }
    }
}
