namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 禁止点击原因
    /// </summary>
    public enum HitTestDisableReason
    {
        /// <summary>
        /// 无禁止原因
        /// </summary>
        None,

        /// <summary>
        /// 没有显示
        /// </summary>
        NotShow,
    }
}
