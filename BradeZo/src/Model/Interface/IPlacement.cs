using System.Windows;
using static BradeZo.Model.Interface.IPlacementOwner;

namespace BradeZo.Model.Interface
{
    /// <summary>
    /// 摆放
    /// </summary>
    public interface IPlacement
    {
        /// <summary>
        /// Coordinate is a plain point and Location the fuller position record. Both are settable
        /// independently of each other.
        /// </summary>
        Point Coordinate { get; set; }
        /// <summary>
        /// 位置信息
        /// </summary>
        LocationInfo Location { get; set; }
    }

    /// <summary>
    /// 摆放擁有者
    /// </summary>
    public interface IPlacementOwner
    {
        /// <summary>
        /// 摆放转移事件
        /// </summary>
        event PlacementChangedEventHandler PlacementChangedEvent;
        /// <summary>
        /// The owner's own point. Moving placements between owners is announced by
        /// PlacementChangedEvent.
        /// </summary>
        Point Coordinate { get; set; }
        /// <summary>
        /// 摆放列表
        /// </summary>
        Global.SafeList<IPlacement> Placements { get; set; }

        /// <summary>
        /// 添加摆放
        /// </summary>
        /// <param name="placement"></param>
        void AddPlacement(IPlacement placement);


        /// <summary>
        /// 移除摆放
        /// </summary>
        /// <param name="placement"></param>
        void RemovePlacement(IPlacement placement);

        /// <summary>
        /// 摆放转移事件处理器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void PlacementChangedEventHandler(object sender, PlacementChangedEventArgs e);
    }
}
