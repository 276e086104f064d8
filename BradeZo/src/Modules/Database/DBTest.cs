/*
 * Runs the same database sequence twice, first on a SQLite data center and then on a MySQL one,
 * and ends by writing and reading configuration values. Each run builds a DTable with an
 * auto-increment integer key and two value columns, then creates the table. It then inserts a row,
 * updates it, calls insert-or-update, inserts a batch of two rows, deletes a row and selects
 * everything. The MySQL run also gives each column an explicit SqlDbType, adds a string formatter
 * and runs paging and count queries.
 */
using BradeZo.Modules.Database.DB;
using BradeZo.Viewer.View;
using System.Data;
using System.Linq;

namespace BradeZo.Modules.Database
{
     public class DBTest
     {
         public void Test()
         {
             // The factory is typed by the database class and takes a name plus a callback that
             // sets DbName on the new database object before use.
             DataCenter dc = DataCenterHelper.DataCenterFactory<DBSqlite>("agv", db =>
             {
                 db.DbName = "test";
             });
             DTable dt = new DTable("test","");
             // id is primary key, not null and auto increment, and none of the inserts below set
             // id.
             dt.AddField<int>("id", "", f => {
                 f.PRIMARY_KEY = true;
                 f.NOT_NULL = true;
                 f.AUTO_INCREMENT = true;
             });
             dt.AddField<double>("distance", "位移");
             dt.AddField<string>("markId", "地标");
             //创建
             string CreateConstructorString = dt.ToConstructorString(DataBaseTypeEnum.Sqlite); 
             // The SQLite table is created from the statement text that the DTable generates for
             // DataBaseTypeEnum.Sqlite, while the MySQL run passes its DTable straight to
             // CreateTable.
             dc.CreateTable("test", CreateConstructorString);
             //新增
             dc.Insert("test", f =>
             {
                 f["distance"] = 10.0;
                 f["markId"] = "123";
             });
             //更新
             dc.Update("test", f =>
             {
                 // Rows are filled by assigning columns through the indexer, and the row filter
                 // comes after the callback as a format string with its arguments, here id 1.
                 f["distance"] = 30.0;
                 f["markId"] = "222";
             }, "id={0}", 1);
             //增量C
             dc.InsertUpdate("test", f =>
             {
                 // On SQLite the row for insert-or-update is picked by the condition argument id
                 // 9, which is the same id that Delete removes further down.
                 f["distance"] = 999.0;
                 f["markId"] = "999";
             }, "id={0}", 9);
             //列表新增
             dc.InsertMany("test", l =>
             {
                 // Add returns an object that has Add again, so the two rows are chained inside
                 // one InsertMany call.
                 l.Add(f =>
                 {
                     f["distance"] = 1.0;
                     f["markId"] = "1";
                 }).Add(f =>
                 {
                     f["distance"] = 2.0;
                     f["markId"] = "2";
                 });
             });
             //移除
             dc.Delete("test", "id={0}", 9);
             //查询record 每一项为结果
             var r = dc.QueryLow($"select * from test");

             // The second data center gets its own name and, besides DbName, the server address,
             // port and login needed for MySQL.
             DataCenter dcMysql = DataCenterHelper.DataCenterFactory<DBMySql>("agv2", db =>
             {
                 db.DbName = "test111";
                 db.ServerUrl = "localhost";
                 db.ServerPort = 3306;
                 db.UserName = "root";
                 db.Password = "<password>";
             });
             DTable dtMysql = new DTable("test", "");
             dtMysql.AddField<int>("id", "", f =>
             {
                 f.PRIMARY_KEY = true;
                 f.NOT_NULL = true;
                 f.AUTO_INCREMENT = true;
             }, dbType: SqlDbType.Int);
             dtMysql.AddField<double>("distance", "位移" , dbType: SqlDbType.Real);
             dtMysql.AddField<string>("markId", "地标", f =>
             {
                 // markId gets a StringFormat that turns values into text with ToString, and it is
                 // declared as VarChar with 500 as the final argument.
                 f.StringFormat = val =>
                 {
                     return val.ToString();
                 };
             }, SqlDbType.VarChar,500);
             //创建表
             dcMysql.CreateTable(dtMysql);
             //新增
             dcMysql.Insert("test", f =>
             {
                 f["distance"] = 10.0;
                 f["markId"] = "123";
             });
             //更新
             dcMysql.Update("test", f =>
             {
                 f["distance"] = 30.0;
                 f["markId"] = "222";
             }, "id={0}", 1);
             //增量C
             dcMysql.InsertUpdate("test", f =>
             {
                 // Unlike the SQLite call, this insert-or-update passes no condition and instead
                 // sets id 1 inside the row itself.
                 f["id"] = 1;
                 f["distance"] = 666.0;
                 f["markId"] = "666";
             });
             //列表新增
             dcMysql.InsertMany("test", l =>
             {
                 l.Add(f =>
                 {
                     f["distance"] = 1.0;
                     f["markId"] = "1";
                 }).Add(f =>
                 {
                     f["distance"] = 2.0;
                     f["markId"] = "2";
                 });
             });
             //移除
             dcMysql.Delete("test", "id={0}", 9);
             //查询record 每一项为结果
             var q = dcMysql.QueryLow($"select * from test");
             var result = dcMysql.QueryPage("test", 2, 20, "", "", "");
             // QueryCount takes the same format-string condition form as Update and Delete.
             var wnum = dcMysql.QueryCount("test","distance={0}", 1);

             //读取配置
             ROMHelper.Config(ROM.Current, "speed",8.0,p=> p.IsNumber()?double.Parse(p.ToString()):0,null);
             // The "speed" entry above has default 8.0 and a converter that parses numeric values
             // and returns 0 for anything else, while "height" passes null for both converter
             // slots.
             ROMHelper.Config(ROM.Current, "height", 10.5, null, null);
             //设置某一项
             ROMHelper.Set(ROM.Current, "name", "demo_user", ROMHelper.SaveModeEnum.System);

             //读取系统配置
             string v = ROMHelper.Get<string>(ROM.Current, "name");
             // Get reads values back in the requested type, including "name", which was just
             // stored with SaveModeEnum.System.
             double speed = ROMHelper.Get<double>(ROM.Current, "speed");
         }
    }
}
