using static BradeZo.Model.Global;

namespace BradeZo.Modules.Database
{
    /// <summary>
    /// 数据库表对象
    /// </summary>
    public interface IDTable
    {
        /// <summary>
        /// in data base,单词使用下划线分割
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 用于展示
        /// </summary>
        string OtherName { get; set; }

        /// <summary>
        /// 字段列表
        /// </summary>
        SafeList<IDField> Fields { get; set; }
    }
}
