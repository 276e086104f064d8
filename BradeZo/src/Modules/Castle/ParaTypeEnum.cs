namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 参数类型
    /// </summary>
    public enum ParaTypeEnum
    {
        /// <summary>
        /// 常量
        /// </summary>
        Constant = 0,

        /// <summary>
        /// 表达式
        /// </summary>
        Expression = 1,
    }
}
