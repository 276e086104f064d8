namespace BradeZo.Modules.ConfigCenter
{
    #region 配置类型
    /// <summary>
    /// 配置类型
    /// </summary>
    public enum ConfigTypeEnum
    {
        /// <summary>
        /// 布尔
        /// </summary>
        Boolean = 0,

        /// <summary>
        /// 实数
        /// </summary>
        Double = 1,

        /// <summary>
        /// int
        /// </summary>
        Int = 2,

        /// <summary>
        /// 字符串
        /// </summary>
        String = 3,

        /// <summary>
        /// 对象
        /// </summary>
        Object = 4,

        /// <summary>
        /// 数组
        /// </summary>
        Array = 5,
    }
    #endregion
}
