namespace BradeZo.Modules.ConfigCenter
{
    #region ConfigMode
    /// <summary>
    /// 以什么方式保存配置
    /// </summary>
    public enum ConfigModeEnum
    {
        /// <summary>
        /// 构造方式(树状，key-value方式)
        /// </summary>
        Struct = 0,
        /// <summary>
        /// 列表方式(直接保存集合)
        /// </summary>
        List = 1,
    }
    #endregion
}
