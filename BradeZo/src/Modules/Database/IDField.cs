using System;
using System.Data;

namespace BradeZo.Modules.Database
{
    /// <summary>
    /// 数据字段
    /// </summary>
    public interface IDField
    {
        /// <summary>
        /// 用于DataBase和程序识别
        /// </summary>
        string FieldName { get; set; }

        /// <summary>
        /// 字段名，用于展示
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 字段的CLR类型
        /// </summary>
        Type Type { get; set; }

        /// <summary>
        /// 主键
        /// </summary>
        bool PRIMARY_KEY { get; set; }

        /// <summary>
        /// 累加键
        /// </summary>
        bool AUTO_INCREMENT { get; set; }

        /// <summary>
        /// 不能为空
        /// </summary>
        bool NOT_NULL { get; set; }

        /// <summary>
        /// 唯一
        /// </summary>
        bool UNIQUE { get; set; }

        /// <summary>
        /// 最大长度
        /// </summary>
        int MaxLength { get; set; }

        /// <summary>
        /// 类型名
        /// </summary>
        string DbTypeString { get; set; }

        /// <summary>
        /// 数据库类型
        /// </summary>
        SqlDbType? DbType { get; set; }

        /// <summary>
        /// 类型初始化参数
        /// </summary>
        object[] InitParas { get; set; }

        /// <summary>
        /// 类型串得格式化转换
        /// </summary>
        Func<object, string> StringFormat { get; set; }
    }
}
