namespace BradeZo.Modules.Database
{
    /// <summary>
    /// 薛定谔的数据库一共只有四种……
    /// </summary>
    public enum DataBaseTypeEnum
    {
        /// <summary>
        /// 初始值
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// SQLite
        /// </summary>
        Sqlite = 1,

        /// <summary>
        /// Mysql
        /// </summary>
        Mysql = 2,

        /// <summary>
        /// 微软
        /// </summary>
        SqlServer = 3,

        /// <summary>
        /// 甲骨文
        /// </summary>
        Oracle = 4,
    }
}
