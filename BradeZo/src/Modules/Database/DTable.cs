/*
 * Defines a table as a named, ordered list of column definitions, with helpers that build tables
 * and turn their columns into the column part of a CREATE TABLE statement for MySQL, SQL Server or
 * SQLite. DTableFactory creates a DTable, lets a callback add columns through the chainable
 * AddField, and then passes the table to a DataCenter. ToConstructorString fills in each column's
 * SQL type text, and for MySQL and SQL Server also its inferred SqlDbType, writing both back onto
 * the field objects. QueryResult holds query rows as DValueCollection items and adds JSON export
 * and an index that is checked against bounds.
 */
using System.Data;
using static BradeZo.Model.Global;
using BradeZo.Modules.Database.DB;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Database;

/// <summary>
/// 数据库表
/// </summary>
public class DTable : IDTable
{
    public DTable(string name, string otherName = "")
    {
        Name = name;
        OtherName = otherName;
    }

    //表名称
    public string Name { get; set; }
    //其他对应表名称，一般为数据库名称+表名称
    public string OtherName { get; set; }
    //表字段列表
    public SafeList<IDField> Fields { get; set; } = new SafeList<IDField>();

    public void Add(IDField field)
    {
        Fields.Add(field);
    }

    public IDField this[string name]
    {
        // Looks up by Name, the C# value name, not by FieldName, and returns the first match or
        // null when none exists.
        get => Fields.WhereFirstOrDefault(x => x.Name == name);
    }
}


/// <summary>
/// 用于方便表的回调定义函数，一般在存储对象的stoage里面
/// </summary>
public static class DTableHelper
{
    #region 初始化表相关

    /// <summary>
    /// 创建数据表
    /// </summary>
    /// <param name="name"></param>
    /// <param name="otherName"></param>
    /// <param name="action"></param>
    /// <returns></returns>
    public static IDTable DTableFactory(this DataCenter center, string name, string otherName, Action<DTable> action)
    {
        DTable newtable = new DTable(name, otherName);
        // The callback runs before CreateTable, so every column it adds is part of the created
        // table; with a null center the table is only built and returned.
        action?.Invoke(newtable);
        center?.CreateTable(newtable);
        return newtable;
    }


    /// <summary>
    /// 向数据表添加一个字段
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="fieldName"></param>
    /// <param name="name"></param>
    /// <param name="init"></param>
    /// <param name="dbType"></param>
    /// <param name="para"></param>
    /// <returns></returns>
    public static DTable AddField<T>(this DTable table, string fieldName, string name, Action<DField<T>> init = null, SqlDbType? dbType = null, params object[] para)
    {
        // The duplicate check is on Name only: a second AddField with an existing Name is ignored
        // and the first definition stays, even if fieldName differs, while two fields with
        // different Names but the same fieldName are both added.
        var value = table[name];
        if (value != null) return table;

        // With no extra arguments the params array is empty, not null, so ToConstructorString sees
        // Length 0 and falls back to varchar(255).
        DField<T> ndField = new DField<T>() { FieldName = fieldName, Name = name, DbType = dbType, InitParas = para };
        // init runs before the field is added, so flags such as PRIMARY_KEY set in it are already
        // in place when the table is used.
        init?.Invoke(ndField);
        table.Add(ndField);
        return table;
    }








    /// <summary>
    /// Builds one line per column, joined by a comma and a newline; any database type other than
    /// the three handled gives an empty string.
    /// </summary>
    public static string ToConstructorString(this DTable table, DataBaseTypeEnum dbType)
    {
        var ret = new List<string>();
        if (dbType == DataBaseTypeEnum.Mysql)
        {
            table.Fields.Foreach(field =>
            {
                // An unset DbType is inferred from the C# type and stored on the field, so later
                // calls reuse it instead of inferring it again.
                if (field.DbType == null)
                    field.DbType = DBMySql.CsharpType2SqlType(field.Type);

                field.DbTypeString = DBMySql.SqlType2SqlTypeString(field.DbType);
                if (field.DbTypeString.ToLower().Contains("varchar"))
                {
                    // The varchar length comes from the first init parameter when it is numeric: a
                    // field whose type text contains varchar and whose first parameter is 64 gets
                    // varchar(64). A missing or non-numeric first parameter, or one
                    // Convert.ToInt32 cannot convert (such as 1e12, which overflows), gives
                    // varchar(255).
                    if (field.InitParas.Length > 0 && CoreHelper.IsNumber(field.InitParas[0]))
                    {
                        try
                        {
                            field.DbTypeString = string.Format("varchar({0})", Convert.ToInt32(field.InitParas[0]));
                        }
                        catch
                        {
                            field.DbTypeString = "varchar(255)";
                        }
                    }
                    else
                        field.DbTypeString = "varchar(255)";
                }

                // The order is name, type, UNIQUE, NOT NULL, AUTO_INCREMENT, PRIMARY KEY; flags
                // left off become empty strings but keep their separating spaces, so a plain
                // column ends in trailing spaces.
                string text = string.Format("`{0}` {1} {2} {3} {4} {5}", field.FieldName, field.DbTypeString, (field.UNIQUE ? "UNIQUE" : ""), (field.NOT_NULL ? "NOT NULL" : ""), (field.AUTO_INCREMENT ? "AUTO_INCREMENT" : ""), (field.PRIMARY_KEY ? "PRIMARY KEY" : ""));
                ret.Add(text);

            });
            return string.Join("," + Environment.NewLine, ret);
        }
        else if (dbType == DataBaseTypeEnum.SqlServer)
        {
            table.Fields.Foreach(field =>
            {
                // The SQL Server branch uses the same DBMySql type mapping as MySQL.
                if (field.DbType == null)
                    field.DbType = DBMySql.CsharpType2SqlType(field.Type);

                field.DbTypeString = DBMySql.SqlType2SqlTypeString(field.DbType);
                if (field.DbTypeString.ToLower().Contains("varchar"))
                {
                    if (field.InitParas.Length > 0 && CoreHelper.IsNumber(field.InitParas[0]))
                    {
                        try
                        {
                            field.DbTypeString = string.Format("varchar({0})", Convert.ToInt32(field.InitParas[0]));
                        }
                        catch
                        {
                            field.DbTypeString = "varchar(255)";
                        }
                    }
                    else
                        field.DbTypeString = "varchar(255)";
                }

                // Differs from the MySQL line only in leaving the name unquoted and writing
                // IDENTITY for auto-increment.
                string text = string.Format("{0} {1} {2} {3} {4} {5}", field.FieldName, field.DbTypeString, (field.UNIQUE ? "UNIQUE" : ""), (field.NOT_NULL ? "NOT NULL" : ""), (field.AUTO_INCREMENT ? "IDENTITY" : ""), (field.PRIMARY_KEY ? "PRIMARY KEY" : ""));
                ret.Add(text);

            });
            return string.Join("," + Environment.NewLine, ret);
        }
        else if (dbType == DataBaseTypeEnum.Sqlite)
        {
            table.Fields.Foreach(field =>
            {

                // SQLite takes its type text straight from the C# type, ignoring DbType and
                // InitParas, and writes no auto-increment keyword.
                field.DbTypeString = DBSqlite.GetTypeToTypeString(field.Type);

                string text = string.Format("`{0}` {1} {2} {3} {4} ", field.FieldName, field.DbTypeString, (field.UNIQUE ? "UNIQUE" : ""), (field.NOT_NULL ? "NOT NULL" : ""), (field.PRIMARY_KEY ? "PRIMARY KEY" : ""));
                ret.Add(text);

            });
            return string.Join("," + Environment.NewLine, ret);
        }

        return "";
    }
    #endregion
}

/// <summary>
/// 数据库获取的结果
/// </summary>
public class QueryResult : SafeList<DValueCollection>
{
    /// <summary>
    /// 将结果集转换成Json
    /// </summary>
    /// <returns></returns>
    public Newtonsoft.Json.Linq.JArray ToJson()
    {
        Newtonsoft.Json.Linq.JArray ret = new Newtonsoft.Json.Linq.JArray();
        if (Count == 0)
            return ret;

        foreach (var item in this)
        {
            Newtonsoft.Json.Linq.JObject jObject = new Newtonsoft.Json.Linq.JObject();
            foreach (var cell in item.DValues)
            {
                // Each cell becomes a property named after its column; a row with two cells of the
                // same name makes JObject.Add throw.
                jObject.Add(new Newtonsoft.Json.Linq.JProperty(cell.Name, cell.Value));
            }
            ret.Add(jObject);
        }
        return ret;
    }

    /// <summary>
    /// 获取当前内容的DValueCollection
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public new DValueCollection this[int idx]
    {
        get
        {
            // Out-of-range indexes return null instead of throwing. This applies only when the
            // list is reached through a QueryResult reference, because new hides the base indexer
            // rather than overriding it.
            if (idx >= 0 && idx < Count)
                return base[idx];
            else
                return null;
        }
    }

    /// <summary>
    /// Both overloads forward to the base Foreach unchanged, typed to DValueCollection.
    /// </summary>
    public new void Foreach(Action<DValueCollection> action)
    {
        base.Foreach(action);
    }

    public new void Foreach(Func<DValueCollection, bool> action)
    {
        base.Foreach(action);
    }
}
