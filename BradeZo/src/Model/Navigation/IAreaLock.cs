using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;

namespace BradeZo.Model.Navigation
{
    /// <summary>
    /// 区域占用定义
    /// </summary>
    public interface IAreaLock
    {
        /// <summary>
        /// 分区占用
        /// </summary>
        (int x, int y) Area { get; set; }
        /// <summary>
        /// 占用目标
        /// </summary>
        IAgv Agv { get; set; }

        /// <summary>
        /// 是否是AGV扩展到的占用
        /// </summary>
        bool IsAgvBound { get; set; }

        /// <summary>
        /// 与规划器空间展示的点具有关联关系（分区的细节点）
        /// </summary>
        IResPoint ResPoint { get; set; }

        /// <summary>
        /// 锁定单元
        /// </summary>
        IItem Item { get; set; }
    }
}
