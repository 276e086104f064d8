/*
 * Describes one table column. DFieldBase holds the column name, the C# value name and type, the
 * SQL constraint flags, the SQL type and its text, and any type parameters. DField<T> only fixes
 * the C# type to T, so AddField can build columns without passing a Type.
 */
using System;
using System.Data;

namespace BradeZo.Modules.Database;



/// <summary>
/// 数据表的列信息基类
/// </summary>
public class DFieldBase : IDField
{
    //数据库列名称
    public string FieldName { get; set; }
    //C#值
    public string Name { get; set; }
    //对应值的类型
    public Type Type { get; set; }
    //是否主键
    public bool PRIMARY_KEY { get; set; }
    //自动增加
    public bool AUTO_INCREMENT { get; set; }
    //非空
    public bool NOT_NULL { get; set; }
    //唯一
    public bool UNIQUE { get; set; }
    //当前字段数据长度,实际运行不要设置，程序自动设置
    public int MaxLength { get; set; } = 4000;
    //数据库值类型，空代表自行判断
    public SqlDbType? DbType { get; set; }
    //数据库类型的类型字符串
    public string DbTypeString { get; set; } = "TEXT";
    //数据库初始化类型携带参数
    public object[] InitParas { get; set; }
    //字符串打印使用的格式化函数
    public Func<object, string> StringFormat { get; set; }
}

/// <summary>
/// 数据表的列信息
/// </summary>
public class DField<T> : DFieldBase
{
    public DField()
    {
        // Type comes from the generic argument, so a DField<int> starts with typeof(int) and only
        // a later assignment can change it.
        Type = typeof(T);
    }
}
