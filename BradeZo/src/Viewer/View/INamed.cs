namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 具名对象
    /// </summary>
    public interface INamed
    {
        /// <summary>
        /// Minimal name contract; many interfaces here declare their own Name instead of extending
        /// it.
        /// </summary>
        string Name { get; set; }
    }
}
