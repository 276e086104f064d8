using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BradeZo.Modules.Database
{
    /// <summary>
    /// 数据库的对象
    /// </summary>
    public interface IDDatabase : IDisposable
    {
        /// <summary>
        /// 绑定的数据中心
        /// </summary>
        IDataCenter BindingDataCenter { get; set; }

        /// <summary>
        /// 数据库名
        /// </summary>
        string DbName { get; set; }

        /// <summary>
        /// 数据库类型
        /// </summary>
        DataBaseTypeEnum DBType { get; }

        /// <summary>
        /// 访问配置
        /// </summary>
        string ConnectionString { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        bool Init();

        /// <summary>
        /// 执行一个非查询语句
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        object ExecuteNonQuery(string query);

        /// <summary>
        /// 表存在
        /// </summary>
        /// <param name="tbl"></param>
        /// <returns></returns>
        bool TableExists(string tbl);

        /// <summary>
        /// 列的信息
        /// </summary>
        /// <param name="tbl"></param>
        /// <returns></returns>
        List<(int, string nama, string tipe)> TableInfo(string tbl);

        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="createStr"></param>
        /// <returns></returns>
        bool CreateTable(string tbl, string createStr);

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        QueryResult QueryLow(string str, params object[] para);

        /// <summary>
        /// 把数据表的内容，原原本本地当成列表返回
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        QueryResult Query(string tableName, string whereStr, string orderStr, string limitStr);

        /// <summary>
        /// 查询数量
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="where"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        int QueryCount(string tbl, string where, params object[] para);

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="action"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        bool Update(string tbl, Action<DValueCollection> action, string where, params object[] para);

        /// <summary>
        /// 只有添加，按需生成
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        bool Insert(string tbl, Action<DValueCollection> action);

        /// <summary>
        /// 更新或添加
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        bool InsertUpdate(string tbl, Action<DValueCollection> action);

        /// <summary>
        /// 更新或添加
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <param name="where"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        bool InsertUpdate(string tbl, Action<DValueCollection> action, string where, params object[] para);

        /// <summary>
        /// Update函数的缓存版本
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <param name="where"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        bool UpdateCache(string tbl, Action<DValueCollection> action, string where, params object[] para);

        /// <summary>
        /// 批量数据
        /// </summary>
        /// <param name="ls"></param>
        /// <returns></returns>
        bool InsertMany(string tbl, Action<DValueList> action);

        /// <summary>
        /// 将多个数据合在一起插入
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="transaction"></param>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        Task<bool> InsertManyInternalEx(object cn, object transaction, string tbl, Action<DValueList> action);

        /// <summary>
        /// Insert函数的缓存版本，先积攒着，TF卡不伤
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        bool InsertCache(string tbl, Action<DValueCollection> action);

        /// <summary>
        /// 插入列表
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        bool InsertCache(string tbl, Action<DValueList> action);

        /// <summary>
        /// 删除条目
        /// </summary>
        /// <param name="profiles"></param>
        /// <returns></returns>
        bool Delete(string tbl, string where, params object[] para);

        /// <summary>
        /// 删除表
        /// </summary>
        /// <param name="tbl"></param>
        /// <returns></returns>
        bool DeleteTable(string tbl);
    }
}
