namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 图元上的特殊点：拖动把手（Handler）和附着点（AttachPoint）共同的标记
    /// </summary>
    public interface ISpecialPoint
    {
    }
}
