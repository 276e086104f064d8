using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using System.Collections.Generic;

namespace BradeZo.Model.Navigation
{
    /// <summary>
    /// 区域占用定义
    /// </summary>
    public interface IAreaLockCollection
    {
        /// <summary>
        /// 网络对象
        /// </summary>
        INetwork Network { get; set; }

        /// <summary>
        /// 分区占用
        /// </summary>
        HashSet<(int x, int y)> Areas { get; set; }

        /// <summary>
        /// Kept as a separate member from Areas. This interface does not keep the two in step, so
        /// code that changes one has to update the other.
        /// </summary>
        List<long> AreasCache { get; set; }

        /// <summary>
        /// 占用目标
        /// </summary>
        IAgv Agv { get; set; }

        /// <summary>
        /// 锁定单元
        /// </summary>
        IItem Item { get; set; }

        /// <summary>
        /// 是否需要AGV内部是否有静态障碍可以检测
        /// </summary>
        bool NeedInsideTest { get; set; }

        /// <summary>
        /// 障碍区域是否只在有旋转的情况下
        /// </summary>
        bool OnlyWithRotate { get; set; }

        /// <summary>
        /// 障碍是否是一个装载物区域障碍
        /// </summary>
        bool IsCargoAreaLock { get; set; }

        /// <summary>
        /// 与规划器空间展示的点具有关联关系（分区的细节点）
        /// </summary>
        IResPoint ResPoint { get; set; }

        /// <summary>
        /// 是否是AGV本体扩展到的占用
        /// </summary>
        bool IsAgvBound { get; set; }
        /// <summary>
        /// 是否是AGV扩展扩展到的占用
        /// </summary>
        bool IsAgvExtendBound { get; set; }
        /// <summary>
        /// These join IsAgvBound and IsAgvExtendBound as independent booleans. Nothing here makes
        /// them exclusive, so one collection may carry several of them set.
        /// </summary>
        bool IsAgvPocketProtectBound { get; set; }
        bool IsExtensionPBSBound { get; set; }
        /// <summary>
        /// 占用范围，指AGV升降，Cargo升降，旋转等导致的额外占用
        /// </summary>
        System.Windows.Rect Bound { get; set; }
        bool BoolCache1 { get; }

        IRouteItem RouteItem { get; set; }

    }
}
