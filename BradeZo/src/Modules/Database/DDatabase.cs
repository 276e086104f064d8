/*
 * Keeps a process-wide registry of named DataCenter objects, each wrapping one IDDatabase backend
 * and a list of table definitions. DataCenterFactory creates a center on the first request for a
 * name. It instantiates the backend type, links the backend back to the center and registers the
 * center in DataCenterGlobal; later requests with the same name return the registered center
 * unchanged. DataCenter forwards each query, insert, update and delete to its backend, returning
 * null, false or 0 when no backend is set. Dispose removes a center from the registry, except for
 * the shared low-code center.
 */
using MySql.Data.MySqlClient;

using System.Data.SQLite;
using System.Windows;

using Newtonsoft.Json.Linq;

using static BradeZo.Model.Global;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Database
{
    public static class DataCenterHelper
    {
        /// <summary>
        /// Lookup is by exact name, so a second call with an existing name ignores both T and init
        /// and returns the earlier center. The backend is created through its parameterless
        /// constructor. init receives it cast to T to configure it, and Init() is called only when
        /// init is given, after init has run.
        /// </summary>
        public static DataCenter DataCenterFactory<T>(string name, Action<T> init) where T : IDDatabase
        {
            var dc = DataCenterGlobal.Instance.DataCenters.WhereFirstOrDefault(x => x.Name == name);
            if (dc != null)
                return dc;
            dc = new DataCenter() { Name = name };
            dc.Database = Activator.CreateInstance(typeof(T)) as IDDatabase;
            if (dc.Database != null)
            {
                // The back-reference lets backend operations reach this center, for example
                // DeleteTable reaching its table list through BindingDataCenter.
                dc.Database.BindingDataCenter = dc;
            }
            if (init != null)
            {
                init((T)dc.Database);
                dc.Database.Init();
            }
            // Registration comes last, so if init or Init throws, the center is never added and
            // cannot be found by name.
            DataCenterGlobal.Instance.DataCenters.Add(dc);
            return dc;
        }

        /// <summary>
        /// Returns false and leaves the center in place when it is the global low-code center.
        /// Otherwise it disposes the backend and drops the center from the registry, so a later
        /// DataCenterFactory call with the same name builds a fresh center.
        /// </summary>
        public static bool Dispose(this DataCenter dataCenter)
        {
            // The low-code data center is shared by every block and editor, so none of them
            // disposes it.
            if (dataCenter == BradeZo.Model.Global.Instance.LowCodeDataCenter) return false;
            dataCenter.Database.Dispose();
            DataCenterGlobal.Instance.DataCenters.Remove(dataCenter);
            return true;
        }

        /// <summary>
        /// Thin extension over the backend: the paging arithmetic lives in the backend's QueryPage,
        /// and QueryRange below takes a starting row index and count instead of a page number.
        /// </summary>
        public static QueryResult QueryPage(this IDataCenter center ,string tbl, int pageIdx, int pageSize,  string select, string order, string where, params object?[] para)
        {
            return center.Database.QueryPage(tbl, pageIdx, pageSize, select, order, where, para);
        }

        public static QueryResult QueryRange(this IDataCenter center,string tbl, int startIdx, int count,  string select, string order, string where, params object?[] para)
        {
            return center.Database.QueryRange(tbl, startIdx, count, select, order,  where, para);
        }
    }
    public class DataCenter: IDataCenter
    {
        #region 字段，属性


        public string Name { get; set; }
        /// <summary>
        /// Reports Unknown while no backend is attached, so CreateTable can still pass a defined
        /// value to ToConstructorString.
        /// </summary>
        public DataBaseTypeEnum DBType
        {
            get
            {
                if (Database == null)
                    return DataBaseTypeEnum.Unknown;
                return Database.DBType;
            }
        }
        public IDDatabase Database { get; set; }

        /// <summary>
        /// Holds the definitions registered through CreateTable(DTable); the indexer and
        /// DeleteTable look tables up here by name.
        /// </summary>
        public SafeList<DTable> Tables { get; set; } = new SafeList<DTable>();
        /// <summary>
        /// Returns null for a null or empty name, or when no table has that exact name; with
        /// duplicate names the first match wins.
        /// </summary>
        public IDTable this[string name]
        {
            get
            {
                if (string.IsNullOrEmpty(name))
                    return null;
                return Tables.WhereFirstOrDefault(x => x.Name == name);
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 通用执行非数据查询命令
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public object? ExecuteNonQuery(string query)
        {
            if (Database == null)
                return null;
            return Database.ExecuteNonQuery(query);
        }

        /// <summary>
        /// 判断表格是否存在
        /// </summary>
        /// <param name="tbl">tbl名</param>
        /// <returns></returns>
        public bool TableExists(string tbl)
        {
            if (Database == null)
                return false;
            return Database.TableExists(tbl);
        }

        /// <summary>
        /// 返回表格定义的内容[字段名，类型名]
        /// </summary>
        /// <param name="tbl"></param>
        /// <returns></returns>
        public List<(int, string nama, string tipe)>? TableInfo(string tbl)
        {
            if (Database == null)
                return null;
            return Database.TableInfo(tbl);
        }

        /// <summary>
        /// 创建表格
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        public bool CreateTable(DTable table)
        {
            if (table == null)
                return false;
            // A table object already in the list counts as already created, so the method returns
            // false and issues no SQL.
            if (!Tables.Contains(table))
                Tables.Add(table);
            else
                return false;
            // The CREATE statement is built for the current DBType, so its dialect depends on
            // which backend is attached, and it is then sent through the string overload.
            var str = table.ToConstructorString(this.DBType);
            this.CreateTable(table.Name, str);
            return true;
        }

        /// <summary>
        /// 已经构造好了的语句创建
        /// </summary>
        /// <param name="tbl">tbl名</param>
        /// <param name="createStr">完整的语句</param>
        /// <returns></returns>
        public bool CreateTable(string tbl, string createStr)
        {
            if (Database == null)
                return false;
            return Database.CreateTable(tbl, createStr);
        }

        /// <summary>
        /// 查询获取数量的条数，查询的计数之和
        /// </summary>
        /// <param name="tbl">tbl名</param>
        /// <param name="where">条件语句</param>
        /// <param name="para">参数</param>
        /// <returns>条数</returns>
        public int QueryCount(string tbl, string where, params object?[] para)
        {
            if (Database == null)
                return 0;
            return Database.QueryCount(tbl, where, para);
        }

        public QueryResult QueryLow(string str, params object?[] para)
        {
            if (Database == null)
                return null;
            return Database.QueryLow(str, para);
        }

        /// <summary>
        /// 查询语句返回结果
        /// </summary>
        /// <param name="tableName">表格名</param>
        /// <param name="whereStr">where条件语句</param>
        /// <param name="orderStr">order条件语句</param>
        /// <param name="limitStr">limit条件语句</param>
        /// <returns></returns>
        public QueryResult Query(string tableName, string whereStr = "", string orderStr = "", string limitStr = "")
        {
            if (Database == null)
                return null;
            // A non-empty filter that lacks the word where in any case gets the keyword prefixed.
            // For example, "id=1" becomes "where id=1", while "WHERE id=1" is passed unchanged.
            // The order and limit clauses are passed as given.
            if (whereStr != "" && !whereStr.ToLower().Contains("where"))
                whereStr = "where " + whereStr;
            return Database.Query(tableName, whereStr, orderStr, limitStr);
        }

        /// <summary>
        /// 修改数据
        /// 
        /// </summary>
        /// <param name="tbl">表格名</param>
        /// <param name="action">DValueCollection,需要保存的键值对,如果没有值默认值为null</param>
        /// <param name="where">条件语句</param>
        /// <param name="para">占位符参数</param>
        /// <returns></returns>
        public bool Update(string tbl, Action<DValueCollection>? action, string where, params object?[] para)
        {
            if (Database == null)
                return false;
            return Database.Update(tbl, action, where, para);
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="tbl">表格名</param>
        /// <param name="action">DValueCollection,需要保存的键值对,如果没有值默认值为null</param>
        /// <returns></returns>
        public bool Insert(string tbl, Action<DValueCollection>? action)
        {
            if (Database == null)
                return false;
            return Database.Insert(tbl, action);
        }

        /// <summary>
        /// 插入数据，如果已经存在，就更新数据(系列)
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool InsertUpdate(string tbl, Action<DValueCollection> action)
        {
            if (Database == null)
                return false;
            return Database.InsertUpdate(tbl, action);
        }

        /// <summary>
        /// 插入数据，如果已经存在，就更新数据(系列)
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <param name="where"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public bool InsertUpdate(string tbl, Action<DValueCollection> action, string where, params object[]? para)
        {
            if (Database == null)
                return false;
            return Database.InsertUpdate(tbl, action, where, para);
        }


        /// <summary>
        /// 修改缓存
        /// 
        /// </summary>
        /// <param name="tbl">表格名</param>
        /// <param name="action">DValueCollection,需要保存的键值对,如果没有值默认值为null</param>
        /// <param name="where">条件语句</param>
        /// <param name="para">占位符参数</param>
        /// <returns></returns>
        public bool UpdateCache(string tbl, Action<DValueCollection>? action, string where, params object?[] para)
        {
            if (Database == null)
                return false;
            return Database.UpdateCache(tbl, action, where, para);
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="tbl">表格名</param>
        /// <param name="action">DValueCollection,需要保存的键值对,如果没有值默认值为null</param>
        /// <returns></returns>
        public bool InsertCache(string tbl, Action<DValueCollection> action)
        {
            if (Database == null)
                return false;
            return Database.InsertCache(tbl, action);
        }

        public bool InsertCache(string tbl, Action<DValueList> action)
        {
            if (Database == null)
                return false;
            return Database.InsertCache(tbl, action);
        }

        /// <summary>
        /// 执行插入多条数据
        /// </summary>
        /// <param name="tbl">表格名</param>
        /// <param name="action">DValueList,需要保存的键值对,如果没有值默认值为null</param>
        /// <returns></returns>
        public bool InsertMany(string tbl, Action<DValueList> action)
        {
            if (Database == null)
                return false;
            return Database.InsertMany(tbl, action);
        }

        /// <summary>
        /// The connection and transaction come from the caller as plain objects and are handed
        /// through untouched, so the insert joins the caller's transaction rather than opening its
        /// own.
        /// </summary>
        public async Task<bool> InsertManyInternalEx(object cn,object transaction, string tbl, Action<DValueList>? action)
        {
            if (Database == null)
                return false;

            return await Database.InsertManyInternalEx(cn,transaction, tbl, action);
        }

        /// <summary>
        /// 删除指定内容
        /// </summary>
        /// <param name="tbl">表格名</param>
        /// <param name="where">条件语句</param>
        /// <param name="para">参数占位符</param>
        /// <returns></returns>
        public bool Delete(string tbl, string where, params object?[] para)
        {
            if (Database == null)
                return false;
            return Database.Delete(tbl, where, para);
        }

        /// <summary>
        /// 删除表格
        /// </summary>
        /// <param name="tbl">表格名</param>
        /// <returns></returns>
        public bool DeleteTable(string tbl)
        {
            if (Database == null)
                return false;
            // The local definition is removed first so the indexer no longer finds it; for centers
            // built by DataCenterFactory, BindingDataCenter is this center itself. The backend
            // then drops the table, and its result is returned.
            if (this.Database.BindingDataCenter != null)
            {
                var table = this.Database.BindingDataCenter[tbl];
                if (table != null)
                    this.Database.BindingDataCenter.Tables.Remove(table as DTable);
            }
            return Database.DeleteTable(tbl);
        }

        public DataCenter()
        {

        }

        #endregion
    }

    public class DataCenterGlobal
    {
        /// <summary>
        /// Created once at type initialization and never replaced, so every caller shares one
        /// registry.
        /// </summary>
        private static DataCenterGlobal instance = new DataCenterGlobal();
        public static DataCenterGlobal Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Names stay unique only through DataCenterFactory's lookup; if entries are added to this
        /// list directly and share a name, the factory returns the first match.
        /// </summary>
        public SafeList<DataCenter> DataCenters { get; set; } = new SafeList<DataCenter>();
    }
}
