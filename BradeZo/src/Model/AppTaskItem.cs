/*
 * Holds one keyed record of an AppTask. Its parameter list mirrors the parent's parameter
 * definitions, and the parameter named by Parent.KeyPara identifies the record. Reading a
 * parameter through the indexer first looks in the parent's DataCenter for the row whose key
 * column equals this item's key, and returns a non-null stored value if there is one; otherwise it
 * returns the in-memory copy. Writing stores the value in memory, then inserts a whole row or
 * updates one column, using the cache methods when Parent.DBCahceMode is set, and finally calls
 * Parent.SubscribeInvoke. The constructor needs a parent whose Paras and KeyPara are already
 * defined.
 */
using BradeZo.Modules.Database;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.PublicAPI;
using System;
using System.Data;
using System.Linq;

namespace BradeZo.Model
{
    public class AppTaskItem:IDisposable
    {
        public AppTask Parent{ get; set; } = null;
        /// <summary>
        /// 获取变量默认值
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object GetDefault(Type type)
        {
            // Value types get a fresh zero instance, so typeof(int) gives 0 and typeof(bool) gives
            // false; every reference type gives null.
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// 参数列表
        /// </summary>
        public SafeList<CommonPara> Paras { get; set; } = new SafeList<CommonPara>();

        public AppTaskItem(AppTask parent,string key) 
        {
            Parent = parent;
            // Copies the parent's parameter definitions in order, so every item starts with the
            // same names and types, each holding its type's default.
            Parent.Paras.Foreach((para) =>
            {
                Paras.Add(new CommonPara(para.Name, GetDefault(para.Type), para.Type));
            });
            // Setting the key through the indexer runs the full setter. With a DataCenter, a
            // non-null key and no stored row yet, a row holding all current parameter values is
            // inserted, so constructing an item persists it; subscribers are then notified.
            this[Parent.KeyPara] = key;
        }
    


        /// <summary>
        /// 关键变量的值
        /// </summary>
        internal object? KeyValue
        {
            get
            {
                // Gives null when Parent is null, when no parameter has the key name, or when the
                // key value is unset.
                return Paras?.Where(x => x.Name == Parent?.KeyPara)?.FirstOrDefault()?.Value;
            }
        }

        /// <summary>
        /// Key变量查询将要查询的字符串区间，比如key是string类型，那么返回的字符串将会是 "'value'"
        /// </summary>
        internal string KeyWhereClause
        {
            get
            {
                // Gives an empty string when KeyValue is null; otherwise AutoAddQuotation formats
                // the text form of the value according to its type.
                return (KeyValue?.ToString())?.AutoAddQuotation(KeyValue) ?? "";
            }
        }

        /// <summary>
        /// 通过索引器设置或获参数值
        /// </summary>
        /// <param name="paraName"></param>
        /// <returns></returns>
        public object? this[string paraName]
        {
            get
            {
                // An unknown name returns null without touching the database.
                var para = Paras?.Where((x) => x.Name == paraName)?.FirstOrDefault();    //找到参数
                if (para == null) return null;
                try
                {
                    // Reads at most one row whose key column matches this item's key. A null
                    // DataCenter gives null here, so the in-memory value is returned.
                    var tbValues = Parent.DataCenter?.Query(Parent.Name, $"{Parent.KeyPara} = {KeyWhereClause}", "", "limit 1"); //查询表
                    if(tbValues != null && tbValues.Count > 0) //如果表中有数据
                    {
                        var dbVal = tbValues[0][paraName];  //找到对应行，读取对应参数
                        // A null column value keeps the memory value. Any exception from the query
                        // or the column lookup is swallowed, and the memory value is returned
                        // instead.
                        if(dbVal != null)   //参数不为空
                        {
                            para.Value = dbVal;       //将参数给到内存中去
                            return dbVal;   //返回参数值
                        }
                    }
                }
                catch { }
                return para.Value;  //返回参数值
            }
            set
            {
                try
                {
                    //找到参数
                    var para = Paras.Where((x) => x.Name == paraName).FirstOrDefault();
                    // Names not in Paras are ignored, with no database write and no notification.
                    if (para != null) {
                        // The value is stored before the query runs, so setting the key parameter
                        // itself looks up the row by the new key value.
                        para.Value = value;
                        if (Parent.DataCenter != null)
                        {
                            var tbValues = Parent.DataCenter.Query(Parent.Name, $"{Parent.KeyPara} = {KeyWhereClause}", "", "limit 1"); //查询表
                            if (tbValues == null || tbValues.Count == 0)
                            {
                                // Re-reads the key through the getter. A null key cannot identify
                                // a row, so only subscribers are notified and nothing is inserted.
                                if (this[Parent.KeyPara] == null)
                                {
                                    this.Parent.SubscribeInvoke(paraName, this, value);
                                    return;
                                }
                                // A new row takes every parameter's current value, not only the
                                // one being set, so all of its columns start filled.
                                if (Parent.DBCahceMode) Parent.DataCenter.InsertCache(Parent.Name, (DValueCollection dvalues) =>
                                {
                                    Paras.Foreach((paraTmp) =>
                                    {
                                        dvalues[paraTmp.Name] = paraTmp.Value;
                                    });
                                });
                                else Parent.DataCenter.Insert(Parent.Name, (dvalues) =>
                                {
                                    Paras.Foreach((paraTmp) =>
                                    {
                                        dvalues[paraTmp.Name] = paraTmp.Value;
                                    });
                                });
                            }
                            else
                            {
                                // An existing row changes only the column named paraName, matched
                                // by the key condition.
                                if (Parent.DBCahceMode) Parent.DataCenter.UpdateCache(Parent.Name, (dvalues) =>
                                {
                                    dvalues[paraName] = para.Value;
                                }, $"{Parent.KeyPara} = {KeyWhereClause}");
                                else Parent.DataCenter.Update(Parent.Name, (dvalues) =>
                                {
                                    dvalues[paraName] = para.Value;
                                }, $"{Parent.KeyPara} = {KeyWhereClause}");
                            }
                        }
                        this.Parent.SubscribeInvoke(paraName, this, value);
                    }
                }
                catch(Exception err)
                {
                    // Errors go to the trace with their stack and are not rethrown. A failure
                    // after the value is stored leaves it changed in memory and skips the
                    // notification.
                    Tools.trace(err.Message + "\r\n" + err.StackTrace);
                }
            }
        }

        public void Dispose()
        {
            
        }
    }
}
