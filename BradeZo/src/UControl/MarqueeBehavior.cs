namespace BradeZo.UControl
{
    /// <summary>
    /// 走马灯行为
    /// </summary>
    public enum MarqueeBehavior
    {
        /// <summary>
        /// 无限
        /// </summary>
        Scroll,

        /// <summary>
        /// 跳动一次
        /// </summary>
        Slide,

        /// <summary>
        /// 左右震荡
        /// </summary>
        Alternate,
    }
}
