namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 附加点类型
    /// </summary>
    public enum AttachPointTypeEnum
    {
        /// <summary>
        /// 一般附加点
        /// </summary>
        Normal = 0,

        /// <summary>
        /// 中心点
        /// </summary>
        Center = 1,

        /// <summary>
        /// 中心线点
        /// </summary>
        Middle = 2,

        /// <summary>
        /// 路径点
        /// </summary>
        OnPath = 3,
    }
}
