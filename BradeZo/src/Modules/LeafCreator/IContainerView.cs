/*
 * Links a container view in this module to its parent container view.
 */
namespace BradeZo.Modules.LeafCreator
{
    /// <summary>
    /// 容器类型的视图移动，鼠标样式会变化
    /// </summary>
    public interface IContainerView
    {
        IContainerView Parent { get; set; }
    }
}
