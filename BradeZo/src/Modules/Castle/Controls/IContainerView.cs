/*
 * Gives a container view a settable link to the container view that encloses it.
 */
namespace BradeZo.Modules.Castle.Controls
{
    /// <summary>
    /// 容器类型的视图
    /// </summary>
    public interface IContainerView
    {
        IContainerView Parent { get; set; }
    }
}
