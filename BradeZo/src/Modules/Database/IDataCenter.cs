using static BradeZo.Model.Global;

namespace BradeZo.Modules.Database
{
    /// <summary>
    /// 数据中心，统一的数据库管理接口
    /// </summary>
    public interface IDataCenter
    {
        /// <summary>
        /// 用于展示
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 数据库类型
        /// </summary>
        DataBaseTypeEnum DBType { get; }

        /// <summary>
        /// 数据库对象
        /// </summary>
        IDDatabase Database { get; set; }

        /// <summary>
        /// 数据表列表
        /// </summary>
        SafeList<DTable> Tables { get; set; }

        /// <summary>
        /// 通过名字找Table
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        IDTable this[string name] { get; }

        /// <summary>
        /// 执行一个非查询语句
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        object ExecuteNonQuery(string query);

        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="table"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        bool CreateTable(DTable table);

        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="createStr"></param>
        /// <returns></returns>
        bool CreateTable(string tbl, string createStr);

        /// <summary>
        /// 查询数量
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="where"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        int QueryCount(string tbl, string where, params object[] para);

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
        /// 更新
        /// </summary>
        /// <param name="action"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        bool Update(string tbl, System.Action<DValueCollection> action, string where, params object[] para);

        /// <summary>
        /// 只有添加，按需生成
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        bool Insert(string tbl, System.Action<DValueCollection> action);

        /// <summary>
        /// 更新或添加
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="action"></param>
        /// <param name="where"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        bool InsertUpdate(string tbl, System.Action<DValueCollection> action, string where, params object[] para);

        /// <summary>
        /// 批量数据
        /// </summary>
        /// <param name="ls"></param>
        /// <returns></returns>
        bool InsertMany(string tbl, System.Action<DValueList> action);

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
