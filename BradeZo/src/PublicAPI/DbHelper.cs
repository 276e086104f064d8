/*
 * Keeps one shared list of DbOperate objects and ticks each of them from a single background
 * thread. CreateDb takes an explicit name, or the name of the calling class. It keeps only the
 * text after the last dot, strips characters that are not allowed in paths, and registers a
 * DbOperate stamped with the current time and its update interval. The indexer and GetDb find
 * entries by name. Adding, lookup, removal and the polling loop all use one lock, and the loop
 * calls DbOperateThreadFunc on each entry whose interval has passed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;



namespace BradeZo.PublicAPI
{

    /// <summary>
    /// 数据库工具
    /// </summary>
    public class DbHelper
    {
        /// <summary>
        /// 封装静态引用
        /// </summary>
        static internal DbHelper Instance { get => DbHelper.instance; set => DbHelper.instance = value; }

        /// <summary>
        /// 操作数据库
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public DbOperate this[string dbName]
        {
            get
            {
                //获取 操作对象
                return GetDb(dbName);
            }
        }

        /// <summary>
        /// 获取 数据库 文件根目录
        /// </summary>
        static internal string DbHelperDir
        {
            // The path ends with a backslash, so a file name can be appended directly.
            get => Associate.GetApplicationDirectory() + "\\ScriptDataBase\\";
        }


        /// <summary>
        /// 额外数据库目录
        /// </summary>
        public string DBHelperDirEx { get; set; }


        /// <summary>
        /// 获取 调用类名称
        /// </summary>
        /// <returns></returns>
        static internal string NameOfCallingClass()
        {
            string fullName;
            Type declaringType;
            // Frame 0 is this method and frame 1 is CreateDb, so frame 2 is the code that called
            // CreateDb.
            int skipFrames = 2;
            do
            {
                MethodBase method = new StackFrame(skipFrames, false).GetMethod();
                declaringType = method.DeclaringType;
                if (declaringType == null)
                {
                    // A method with no declaring type ends the walk, and its method name is used
                    // as the database name.
                    return method.Name;
                }
                skipFrames++;
                fullName = declaringType.FullName;
            } while (declaringType.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase));
            return fullName;
        }

        /// <summary>
        /// 获取合法的 文件名
        /// </summary>
        /// <param name="illegal"></param>
        /// <returns></returns>
        static internal string PureString(string illegal)
        {
            string regexSearch = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            // All invalid characters are escaped and wrapped in one character class, and every
            // match is removed. For example, "a:b?c" becomes "abc".
            Regex r = new Regex(string.Format("[{0}]", Regex.Escape(regexSearch)));
            illegal = r.Replace(illegal, "");
            return illegal;
        }

        /// <summary>
        /// 创建 数据库操作
        /// </summary>
        /// <param name="updateTimeMS">更新间隔 ms</param>
        /// <param name="dbName">库名</param>
        /// <returns></returns>
        static public DbOperate CreateDb(int updateTimeMS = 2000, string dbName = "")
        {
            if (Instance == null)
                Instance = new DbHelper();

            //默认账号
            string dbName_ = "";
            // A null or empty name makes the name come from the caller. Any exception while
            // walking the stack leaves dbName_ empty, so the method returns null.
            if (dbName == null || dbName == "")
                try
                {
                    dbName_ = NameOfCallingClass();
                }
                catch
                {
                    ;
                }
            else
                dbName_ = dbName;

            if (dbName_ != null && dbName_ != "")
            {
                //固定账号
                string dbName2 = dbName_;
                // The dot rule also applies to explicit names. "Demo.Scripts.MyScript" becomes
                // "MyScript", and "data.v1" becomes "v1".
                if (dbName_.Contains('.'))
                    dbName2 = dbName_.Substring(dbName_.LastIndexOf('.') + 1);
                dbName2 = PureString(dbName2);




                //建立数据库
                return CreateDbInner(dbName2, updateTimeMS);
            }

            // This is reached only when no name could be found.
            return null;
        }

        /// <summary>
        /// 创建 数据库操作
        /// </summary>
        /// <param name="updateTimeMS">更新间隔 ms</param>
        /// <param name="dbName">库名</param>
        /// <returns></returns>
        static public DbOperate CreateDbInner(string dbName, int updateTimeMS = 2000)
        {
            // 创建数据
            DbOperate dbOperate = new DbOperate(dbName) { RecordTime = DateTime.Now, UpdateTime = updateTimeMS };

            // 保存数据集合
            Instance.AddDb(dbOperate);

            // No check for an existing name is made. A second database with the same name is added
            // next to the first, and name lookups return the one added earlier.
            return dbOperate;
        }


        /// <summary>
        /// 获取 数据操作
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        static public DbOperate GetDb(string dbName)
        {
            // Returns null when no registered database has this name.
            return Instance.GetDbInternal(dbName);
        }



        /// <summary>
        /// 数据库集合
        /// </summary>
        List<DbOperate> dbOperateList = new List<DbOperate>();

        /// <summary>
        /// 数据库集合 看守者
        /// </summary>
        readonly object lockDbOperateList = new object();

        /// <summary>
        /// 数据库操作 持续进行的线程
        /// </summary>
        Thread DbOperateThread = null;

        #region 数据


        /// <summary>
        /// 构造 函数
        /// </summary>
        public DbHelper()
        {
            // Each new DbHelper creates the directory if needed and starts its own polling thread
            // over its own list.
            Init();
        }

        /// <summary>
        /// 初始化 相关信息
        /// </summary>
        internal void Init()
        {
            // 判断 根目录 是否存在
            if (!Directory.Exists(DbHelperDir))
                Directory.CreateDirectory(DbHelperDir);


            // 启用 数据操作线程
            DbOperateThread = new Thread(DbOperateThreadFunc);
            // As a background thread it does not keep the process alive when the foreground
            // threads end.
            DbOperateThread.IsBackground = true;
            DbOperateThread.Priority = ThreadPriority.BelowNormal;
            DbOperateThread.Start();
        }



        /// <summary>
        /// 将 数据库 放入集合中
        /// </summary>
        /// <param name="operate"></param>
        internal void AddDb(DbOperate operate)
        {
            lock (lockDbOperateList)
            {
                dbOperateList.Add(operate);
            }
        }

        /// <summary>
        /// 获取 数据库操作
        /// </summary>
        /// <param name="dbName"></param>
        /// <returns></returns>
        internal DbOperate GetDbInternal(string dbName)
        {
            lock (lockDbOperateList)
            {
                foreach (DbOperate db_ in dbOperateList)
                {
                    // Names are compared with ordinal, case-sensitive equality, and the first
                    // match in insertion order wins.
                    if (db_.DbName == dbName)
                        return db_;
                }
            }

            return null;
        }

        /// <summary>
        /// 释放 相关数据库
        /// </summary>
        public void DisposeDB(DbOperate db)
        {
            lock (lockDbOperateList)
            {
                // Removal happens under the lock that the polling loop holds while it ticks, so
                // after this point the loop can no longer reach the database that is being
                // disposed. A database that is not in the list is still disposed.
                dbOperateList.Remove(db);
            }

            db.Dispose();
        }

        /// <summary>
        /// 数据库 轮询操作
        /// </summary>
        internal void DbOperateThreadFunc()
        {
            while (true)
            {
                //休眠
                Thread.Sleep(500);

                lock (lockDbOperateList)
                {
                    foreach (DbOperate db_ in dbOperateList)
                    {
                        // Duration() makes the difference absolute, so a clock moved backwards
                        // also counts as elapsed time. With UpdateTime 2000 the tick fires on the
                        // first 500 ms check after more than 2000 ms have passed.
                        if ((DateTime.Now.Subtract(db_.RecordTime)).Duration().TotalMilliseconds > db_.UpdateTime)
                        {
                            // RecordTime is reset before the tick runs, so the next interval is
                            // measured from the tick's start. The tick runs inside the lock, so a
                            // slow tick delays adding, lookups, removal and the other databases.
                            db_.RecordTime = DateTime.Now;
                            db_.DbOperateThreadFunc();
                        }
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// 单例对象
        /// </summary>
        static DbHelper instance = new DbHelper();
    }

}
