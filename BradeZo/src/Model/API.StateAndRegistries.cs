/*
 * Holds the shared static state of the API partial class: registries for script tasks and event
 * handlers, manual traffic rules, a small value store persisted to SQLite, and lists of open HTTP,
 * Modbus, MQTT, OPC UA, TCP, UDP and S7 connections. ManualTrafficCollection checks traffic rules
 * against a route and picks the first control station that is still ahead on it.
 * DataLockerCollection.Init must run first. It opens the "DataLocker" SQLite data center, makes
 * sure the DataLockerData table exists, and starts a loop that flushes items marked NeedWrite
 * every 500 ms. Recovery loads a saved value or inserts the current one, and Dispose flushes once
 * more before stopping the loop. Each connection class implements IAPICommu, whose Shutdown logs
 * the closing, disposes the connection and removes it from its registry list.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MQTTnet;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Database;
using DB = BradeZo.Modules.Database.DB;
using BradeZo.Modules.MsgBox;
using BradeZo.Modules.UserDefineWindow;
using BradeZo.PublicAPI;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using static BradeZo.Model.Navigation.RouteHelper;


namespace BradeZo.Model
{
    public static partial class API
    {
        #region 脚本 任务管理
        /// <summary>
        /// Shared registry of script task controls, each paired with a string.
        /// </summary>
        internal static Global.SafeList<(string, TaskControl)> TaskControls { get; set; } = new Global.SafeList<(string, TaskControl)>();
        /// <summary>
        /// Gives a running script two stop signals: a cancellation token for awaited operations and
        /// a Break flag for loops that poll it.
        /// </summary>
        public class TaskControl
        {
            public TaskControl()
            {
                // Each instance gets its own source, so cancelling one task leaves the others
                // running.
                Cts = new CancellationTokenSource();
            }
            public CancellationTokenSource Cts { get; set; }
            public bool Break { get; set; } = false;
            /// <summary>
            /// Sets both signals, so code that watches only one of them still stops. The null check
            /// covers a Cts that was set to null through the public setter.
            /// </summary>
            public void Cancel()
            {
                Cts?.Cancel();
                Break = true;
            }
        }
        #endregion

        #region 脚本 事件
        /// <summary>
        /// Keeps the target object, EventInfo and Delegate of a subscription together, which is
        /// enough to detach it later with EventInfo.RemoveEventHandler(target, delegate).
        /// </summary>
        internal static List<(object, EventInfo, string, Delegate)> ScriptHandler { get; set; } = new List<(object, EventInfo, string, Delegate)>();
        #endregion

        #region 管制
        /// <summary>
        /// A traffic rule bound to the stations in TargetStas. CheckFunc receives the route and the
        /// station, and returns whether the rule fires and which station to hold at.
        /// </summary>
        internal class ManualTraffic
        {
            public Func<IRoute, IStation, (bool, IStation)> CheckFunc { get; set; }
            public List<IStation> TargetStas { get; set; } = new List<IStation>();

            /// <summary>
            /// Joins the stations' Mark values with commas, so stations marked A and B give "A,B".
            /// It returns an empty string for a null list or one that holds only nulls.
            /// </summary>
            public static string KeyString(List<IStation> stas)
            {
                if (stas == null || stas.Where(_ => _ != null).Count() == 0)
                    return "";
                var strs = string.Join(",", stas.Select(_ => _.Mark));
                return strs;
            }
        }

        internal class ManualTrafficCollection
        {
            /// <summary>
            /// Process-wide single instance. Every caller shares the same Items.
            /// </summary>
            public static ManualTrafficCollection Instance { get => instance; }
            private static ManualTrafficCollection instance = new ManualTrafficCollection();

            public SmartArray<ManualTraffic> Items { get; set; } = new SmartArray<ManualTraffic>();

            /// <summary>
            /// Returns the control station for a vehicle at sta on route, or null. It collects the
            /// stations proposed by every rule that fires for sta. It keeps only those that still
            /// have unfinished route segments entering them, then returns the one that comes
            /// earliest in route.Stations.
            /// </summary>
            public IStation GetControlPointFromCheckFunc(IStation sta, IRoute route) 
            {
                if (route == null)
                    return null;
                var returnStation = new List<IStation>();

                // Selects rules whose TargetStas contain sta, comparing by reference.
                var containsItems = Items.Where(x => x.TargetStas.Where(y => y == sta).Any()).ToList();
                if (containsItems.Count > 0)
                {
                    foreach (var item in containsItems) 
                    {
                        // Only a rule that returns true adds its station. A rule that returns
                        // false adds nothing, even if it also returns a station.
                        var testResult = item.CheckFunc(route, sta);
                        if (testResult.Item1)
                            returnStation.Add(testResult.Item2);
                    }
                    // Stops early when no rule fired or none of the proposed stations lies on this
                    // route.
                    if (returnStation.Count == 0 || returnStation.Where(x => route.Stations.IndexOf(x) != -1).Count() == 0)
                        return null;

                    var removeStations = new List<IStation>();
                    foreach (var testSta in returnStation)
                    {
                        // These are the segments of the route that end at the proposed station.
                        var routes = route.Routes.Where(x => x.InStation == testSta).ToList();
                        // A station is dropped when every segment entering it is Completed and has
                        // UseRatio at or past EndRatio. It is also dropped when no segment enters
                        // it at all, because Any on an empty list is false.
                        if (!routes.Where(x => !x.Completed || x.UseRatio < x.EndRatio).Any())
                            removeStations.Add(testSta);
                    }
             
                    foreach (var item in removeStations)
                        returnStation.Remove(item);
                    
                    // For example, with Stations [S1, S2, S3] and remaining candidates S3 and S2,
                    // this returns S2 at index 1. If every candidate was removed, MinBy on the
                    // empty sequence returns null.
                    var minSta = returnStation.Where(x => route.Stations.IndexOf(x) != -1).MinBy(x => route.Stations.IndexOf(x));
                    return minSta;
                }
                else
                    return null;
            }
        }
        #endregion
        #region 数据锁
        /// <summary>
        /// One named value saved under its GUID and Name, together with the CLR type used to
        /// convert it back when it is loaded.
        /// </summary>
        internal class DataLockerItem : IDisposable
        {
            public Type ValueType { get; set; }
            public string TypeName { get => ValueType?.FullName; }
            public Guid ID { get; set; }
            public string Name { get; set; }
            public object Value { get; set; }

            /// <summary>
            /// Marks the item for the next Flush. Flush clears it once the item's row has been
            /// built.
            /// </summary>
            public bool NeedWrite { get; set; } = false;
            public SaveTypeEnum SaveType { get; set; }
            
            /// <summary>
            /// Turns the SQLite column type for ValueType into SaveType. BLOB is stored as Text,
            /// and a type that maps to none of the four checked strings leaves SaveType unchanged.
            /// Call this before Flush or Recovery, because both choose a column by SaveType.
            /// </summary>
            public void Init()
            {
                var type = DB.DBSqlite.GetTypeToTypeString(ValueType);
                if (type == "INTEGER")
                    SaveType = SaveTypeEnum.Integer;
                else if (type == "BLOB")
                    SaveType = SaveTypeEnum.Text;
                else if (type == "REAL")
                    SaveType = SaveTypeEnum.Real;
                else if (type == "TEXT")
                    SaveType = SaveTypeEnum.Text;
            }

            public void Dispose()
            {
            }
        }
        /// <summary>
        /// Process-wide single instance that owns the SQLite data center, the table schema and the
        /// background flush loop.
        /// </summary>
        internal class DataLockerCollection : IDisposable
        {
            public static DataLockerCollection Instance { get => instance; }
            private static DataLockerCollection instance = new DataLockerCollection();

            public SmartArray<DataLockerItem> Items { get; set; } = new SmartArray<DataLockerItem>();

            /// <summary>
            /// Assigned by Init. Flush, Recovery and Dispose all read it, so Init has to run before
            /// any of them.
            /// </summary>
            public DataCenter DataCenter { get; set; }
            public DTable Table { get; set; }
            #region 刷新
            /// <summary>
            /// Setting this ends the flush loop after its current delay. Dispose sets it.
            /// </summary>
            private bool breakFlag = false;
            private Task task = null;
            private CancellationTokenSource cancellationTokenSource = null;

            /// <summary>
            /// Writes every item marked NeedWrite as a new row in one transaction, on a connection
            /// it opens itself from the DBSqlite connection string. Items that are not marked
            /// produce no rows.
            /// </summary>
            public async Task Flush() 
            {
                DB.DBSqlite dbSqlite = DataCenter.Database as DB.DBSqlite;
                using (System.Data.SQLite.SQLiteConnection cn = new System.Data.SQLite.SQLiteConnection(dbSqlite.ConnectionString))
                {
                    cn.Open();
                    using (var tran = cn.BeginTransaction())
                    {
                        // Items whose flag was cleared in this pass, so that a failure can set the
                        // flag back.
                        var queued = new List<DataLockerItem>();
                        try
                        {
                        // The callback runs inside InsertManyInternalEx and adds one row per
                        // marked item. A false result is turned into an exception so that the
                        // catch below restores the flags.
                        if (!await DataCenter.InsertManyInternalEx(cn, tran, "DataLockerData", (DValueList l) => 
                        {
                            foreach (var item in this.Items)
                            {
                                if (item.NeedWrite)
                                {
                                    l.Add((f) =>
                                    {
                                        f["GUID"] = item.ID;
                                        f["TypeName"] = item.TypeName;
                                        f["Name"] = item.Name;
                                        f["SaveType"] = (int)item.SaveType;
                                        // The value goes into exactly one of the Int, Double or
                                        // String columns, chosen by SaveType. The other two are
                                        // left unset.
                                        if (item.SaveType == SaveTypeEnum.Integer)
                                            f["Int"] = item.Value;
                                        else if (item.SaveType == SaveTypeEnum.Real)
                                            f["Double"] = item.Value;
                                        else if (item.SaveType == SaveTypeEnum.Text)
                                            f["String"] = item.Value;
                                    });
                                    // The flag is cleared while the row is built, before the
                                    // commit, which is why queued is kept so the flags can be
                                    // undone.
                                    item.NeedWrite = false;
                                    queued.Add(item);
                                }
                            }
                        }))
                            throw new Exception("DataLockerData");
                        await tran.CommitAsync();
                        }
                        catch
                        {
                            // Restores the flags so the next Flush retries these items, then
                            // rethrows. The background loop catches and ignores that exception.
                            foreach (var item in queued)
                                item.NeedWrite = true;
                            throw;
                        }
                    }
                }
            }
            #endregion

            #region 恢复
            /// <summary>
            /// Looks up the item's row by GUID, Name, TypeName and SaveType. If there is no row, it
            /// inserts the current Value and leaves the item unchanged. Otherwise it reads the
            /// column for SaveType and converts the text back to ValueType with
            /// CoreHelper.fromString.
            /// </summary>
            public void Recovery(DataLockerItem item) 
            {
                // Doubles single quotes so the text fits in an SQL string literal, for example a'b
                // becomes a''b.
                var name = item.Name?.Replace("'", "''");
                var typeName = item.TypeName?.Replace("'", "''");
                // Inside the literal, the GUID is compared with the ID text wrapped in double
                // quotes.
                string str = $"select * from DataLockerData where GUID='\"{item.ID}\"' and Name='{name}' and TypeName='{typeName}' and SaveType={(int)item.SaveType}";
                QueryResult result = DataCenter.QueryLow(str);
                if (result.Count == 0)
                {
                    DataCenter.Insert("DataLockerData", (f) => 
                    {
                        f["GUID"] = item.ID;
                        f["TypeName"] = item.TypeName;
                        f["Name"] = item.Name;
                        f["SaveType"] = (int)item.SaveType;
                        if (item.SaveType == SaveTypeEnum.Integer)
                            f["Int"] = item.Value;
                        else if (item.SaveType == SaveTypeEnum.Real)
                            f["Double"] = item.Value;
                        else if (item.SaveType == SaveTypeEnum.Text)
                            f["String"] = item.Value;
                    });
                    return;
                }
                // If several rows match, only the first one is read.
                var dValueCollection = result.FirstOrDefault();
                if (item.SaveType == SaveTypeEnum.Integer)
                    item.Value = CoreHelper.fromString(dValueCollection["Int"].ToString(), item.ValueType);
                else if (item.SaveType == SaveTypeEnum.Real)
                    item.Value = CoreHelper.fromString(dValueCollection["Double"].ToString(), item.ValueType);
                else if (item.SaveType == SaveTypeEnum.Text)
                    item.Value = CoreHelper.fromString(dValueCollection["String"].ToString(), item.ValueType);
            }
            #endregion

            #region 释放
            /// <summary>
            /// Flushes pending items synchronously, disposes and clears the items, then stops the
            /// loop. Every exception is swallowed. If Flush throws, the remaining steps are skipped
            /// and the loop keeps running.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    Flush().Wait();
                    foreach (var item in Items)
                    {
                        item.Dispose();
                    }
                    Items.Clear();
                    breakFlag = true;
                    cancellationTokenSource?.Cancel();
                }
                catch 
                {
                
                }
            }
            #endregion

            #region 初始化
            /// <summary>
            /// Creates the DataLocker SQLite data center in the application directory, defines the
            /// DataLockerData schema, makes sure the table exists and starts the 500 ms flush loop.
            /// </summary>
            public void Init() 
            {
                breakFlag = false;
                DataCenter = DataCenterHelper.DataCenterFactory<DB.DBSqlite>("DataLocker", (db) =>
                {
                    db.DbName = "DataLocker";
                    db.SpecialFileDirectory = Associate.GetApplicationDirectory();
                });
                List<(int Cid, string Name, string Type)> fieldInfo = DataCenter.TableInfo("DataLockerData");
                Table = new DTable("DataLockerData", "");
                // Auto-increment primary key, so each Flush adds new rows rather than updating
                // existing ones.
                Table.AddField<int>("id", "", (f) =>
                { 
                    f.PRIMARY_KEY = true;
                    f.NOT_NULL = true;
                    f.AUTO_INCREMENT = true;
                });
                Table.AddField<string>("GUID", "唯一ID");
                Table.AddField<string>("Name", "名称");
                Table.AddField<string>("TypeName", "类型名称");
                Table.AddField<int>("SaveType", "值类型");

                // A row holds its value in only one of these three columns, chosen by SaveType.
                Table.AddField<int>("Int", "整数");
                Table.AddField<double>("Double", "浮点数");
                Table.AddField<string>("String", "字符串");

                var str = Table.ToConstructorString(DataBaseTypeEnum.Sqlite);
                if (!DataCenter.TableExists("DataLockerData"))
                {
                    DataCenter.CreateTable(Table);
                    // Created only together with a new table. It makes a second row with the same
                    // GUID and Name fail to insert.
                    string createIndexSql = $"CREATE UNIQUE INDEX unique_index ON DataLockerData(GUID, Name);";
                    DataCenter.ExecuteNonQuery(createIndexSql);
                }
                else
                {
                    DataCenter.CreateTable(Table);
                }
                // A new source is made on each Init. Its token only keeps Task.Run from starting
                // the loop if it is cancelled beforehand. The loop itself exits through breakFlag.
                cancellationTokenSource = new CancellationTokenSource();
                task = Task.Run(async () =>
                {
                    while (true)
                    {
                        try
                        {
                            // Errors are ignored so the loop keeps running. Items that failed stay
                            // marked and are retried on the next pass, 500 ms later.
                            await Flush();
                        }
                        catch (Exception)
                        {
                        }
                        await Task.Delay(500);
                        // The flag is checked only after the delay, so once Dispose sets it, the
                        // loop can still finish the Flush it is in before it stops.
                        if (breakFlag)
                            break;
                    }
                }, cancellationTokenSource.Token).ContinueWith(task =>
                {
                }, TaskContinuationOptions.NotOnCanceled);
            }
            #endregion

        }
        #endregion

        /// <summary>
        /// Pairs a semaphore with SrcFilePath and Idx. The semaphore has a count of one and a
        /// maximum of one, so it works as a lock, and unlike a Monitor it can be released by a
        /// thread other than the one that took it.
        /// </summary>
        internal class SemaphoreInfo : IDisposable
        {
            private Semaphore _semaphore;
            public SemaphoreInfo()
            {
                _semaphore = new Semaphore(1, 1);
            }

            public string SrcFilePath { get; set; }
            public int Idx { get; set; }
            /// <summary>
            /// Read-only, created once in the constructor and disposed together with this object.
            /// </summary>
            public Semaphore Sem { get => _semaphore; }


            public void Dispose()
            {
                Sem.Dispose();
            }
        }
        internal static SmartArray<SemaphoreInfo> SemaphoreInfos { get; set; } = new SmartArray<SemaphoreInfo>();

        #region 线程同步
        private static readonly object _lockCritical = new object();
        #endregion

        #region 用户自定义窗口
        public static SmartArray<UserDefineWindowViewer> UserDefineWindowViewers { get; set; } = new SmartArray<UserDefineWindowViewer>();

        #endregion

        #region 系统

        public static bool RecoveryFinished { get; set; } = false;

        public static double BaseInterval { get; set; } = 1;

        #region 取最短
        private static SmartArray<IAgv> GetShortestLockAgvs = new SmartArray<IAgv>();
        private static readonly object lockGetShortest = new object();
        #endregion

        #region Ping
        public static int PingTimeout { get; set; } = 2000;
        #endregion

        #region 关闭
        private static bool breakFlag2 = false;
        private static Task task2 = null;
        private static CancellationTokenSource cancellationTokenSource2 = null;
        #endregion

        #endregion

        #region 快捷菜单
        public static List<RightMenu> RightMenus { get; set; } = new List<RightMenu>();
        #endregion

        #region 约定性路径字符串

        /// <summary>
        /// Built with backslash separators under the application directory's views folder.
        /// </summary>
        private static string path = Associate.GetApplicationDirectory() + @"\views\" + @"PagesDictionary";
        private static string sysPath = Associate.GetApplicationDirectory() + @"\views\" + @"Samples";
        #endregion

        #region 协议实现
        #region 因避免冲突所有子类型字典统一命名为类型名称 变量名

        #region 通讯实现
        #region HTTP(双向)(服务端/客户端)
        /// <summary>
        /// This is the static API.breakFlag. Inside DataLockerCollection, the instance field with
        /// the same name hides it, so the flush loop reads its own flag.
        /// </summary>
        private static bool breakFlag = false;
        private static CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// Public mutable fields, so any caller can change the content type used everywhere else.
        /// </summary>
        public static string ContentTypeJson = "application/json";
        public static string ContentTypeForm = "application/x-www-form-urlencoded";
        #region 描述实例
        /// <summary>
        /// A connection the API keeps open (HTTP, Modbus, MQTT, OPC UA, S7, TCP, UDP); Shutdown
        /// closes it and drops it from its list.
        /// </summary>
        public interface IAPICommu
        {
            void Shutdown();
        }

        /// <summary>
        /// Wraps an ASP.NET Core WebApplication that serves MVC controllers, static files, sessions
        /// and Swagger UI at Url. The constructor builds it unless skipInit is set, and Start then
        /// runs it.
        /// </summary>
        internal class HttpCommu : IDisposable, IAPICommu
        {
            private WebApplicationBuilder builder;
            private WebApplication app;

            public WebApplication App
            {
                get => app;
                set => app = value;
            }
            public string Name { get; set; } = "Http";
            public bool SkipInit { get; set; } = false;
            public string Url { get; set; } = "";
            /// <summary>
            /// With skipInit set, no builder is created, so App must be assigned before Start is
            /// called.
            /// </summary>
            public HttpCommu(string name, string url, bool skipInit = false)
            {
                SkipInit = skipInit;
                Name = name;
                Url = url;
                if (!skipInit)
                    Init();
            }

            public void Init()
            {
                // The environment is Staging, so IsDevelopment below is false and the developer
                // exception page is never added.
                builder = WebApplication.CreateBuilder(new WebApplicationOptions()
                {
                    ApplicationName = nameof(BradeZo),
                    ContentRootPath = Associate.GetApplicationDirectory(),
                    EnvironmentName = Environments.Staging
                });
                // LogLevel.None turns off all framework logging for this server.
                builder.Logging.SetMinimumLevel(LogLevel.None);


                builder.Services.AddEndpointsApiExplorer();
                builder.Services.AddSwaggerGen(c => { c.SwaggerDoc("v1", new() { Title = "Api", Version = "v1" }); });


                builder.Services.AddDistributedMemoryCache();//集成内存缓存
                builder.Services.AddSession();//添加Session服务

                /*注入MVC服务*/
                builder.Services.AddControllersWithViews();
                //添加目录浏览服务
                builder.Services.AddDirectoryBrowser();

                // The middleware order follows ASP.NET Core's rules: session and static files come
                // first, then routing, then authorization, then endpoint mapping.
                app = builder.Build();

                if (app.Environment.IsDevelopment())
                {
                    app.UseDeveloperExceptionPage();
                }
                //使用Session 默认存放在内存中
                app.UseSession();
                app.UseStaticFiles();
                app.UseRouting();
                app.UseAuthorization();
                app.MapDefaultControllerRoute();

                app.UseSwagger();
                // Serves the document that was registered as "v1" with AddSwaggerGen above.
                app.UseSwaggerUI(c => c.SwaggerEndpoint("/swagger/v1/swagger.json", "Api v1"));
            }

            public void Start()
            {
                // The task from RunAsync is discarded, so Start returns at once. The log line is
                // written whether or not the server actually bound to Url.
                _ = app.RunAsync(Url);
                SLogHelper.SLogCreate($"HTTP服务已建立 Url:{Url}", SLogTypeEnum.Info, SLogSourceEnum.Commu);

            }

            /// <summary>
            /// Logs the shutdown, disposes the app, then removes this instance from HttpCommus.
            /// </summary>
            public void Shutdown()
            {
                SLogHelper.SLogCreate($"HTTP服务已关闭 Url:{Url}", SLogTypeEnum.Info, SLogSourceEnum.Commu);
                Dispose();
                HttpCommus.Remove(this);
            }

            /// <summary>
            /// When SkipInit is set and Init was not called, the app is not disposed here, even if
            /// one was assigned.
            /// </summary>
            public void Dispose()
            {
                if(!SkipInit || builder != null)
                    this.App?.DisposeAsync().AsTask().Wait();
            }
        }
        /// <summary>
        /// 通讯连接信息
        /// </summary>
        internal static Global.SafeList<HttpCommu> HttpCommus { get; set; } = new Global.SafeList<HttpCommu>();

        /// <summary>
        /// HTTP(WebService) 默认编号 0
        /// </summary>
        public static int HttpNameIndex { get; set; } = 0;
        #endregion
        #endregion

        #region 延时
        /// <summary>
        /// 延时信息
        /// </summary>
        internal class DelayInfo : IDisposable
        {
            public string MemberName { get; set; }
            public string SrcFilePath { get; set; }
            public int LineNumber { get; set; }
            public DateTime RecordTime { get; set; }

            public void Dispose()
            {

            }
        }
        internal static SmartArray<DelayInfo> DelayInfos { get; set; } = new SmartArray<DelayInfo>();
        #endregion

        #region ModbusTCP(双向)(服务端/客户端)
        /// <summary>
        /// Process-wide list of open message box viewers. CloseAll calls CloseAuto on each one and
        /// then empties the list.
        /// </summary>
        internal class MsgBoxCollection
        {
            private static MsgBoxCollection instance = new MsgBoxCollection();
            public static MsgBoxCollection Instance { get => instance; }

            public SmartArray<MsgBoxViewer> MsgBoxViewers { get; set; } = new SmartArray<MsgBoxViewer>();
            public void CloseAll()
            {
                MsgBoxViewers.Foreach(viewer => 
                {
                    viewer.CloseAuto();
                });
                MsgBoxViewers.Clear();
            }
        }
        /// <summary>
        /// One cached connection per (Mode, IP, Port, SlaveID). Equals compares exactly these four
        /// fields, and the lookups match on the same four. Lock lets reads share the connection
        /// and makes writes exclusive.
        /// </summary>
        internal class ModbusCommu : IDisposable, IAPICommu
        {
            public CommuLock Lock { get; } = new CommuLock();

            /// <summary>
            /// A reader/writer lock tied to no thread: most calls in API.ModbusRetry.cs take it on the
            /// caller's thread and release it in their continuation, on a pool thread, which a
            /// ReaderWriterLock refuses. Every call site waits with Timeout.Infinite.
            /// </summary>
            internal class CommuLock
            {
                /// <summary>
                /// Serves both as the writer lock and as the gate that readers hold as a group.
                /// </summary>
                readonly SemaphoreSlim write = new SemaphoreSlim(1, 1);
                int readers;
                public void AcquireWriterLock(int millisecondsTimeout) => write.Wait(millisecondsTimeout);
                public void ReleaseWriterLock() => write.Release();
                /// <summary>
                /// Only the first reader waits on the semaphore, and it waits inside lock(this).
                /// While a writer holds the semaphore, later readers queue behind that first
                /// reader.
                /// </summary>
                public void AcquireReaderLock(int millisecondsTimeout) { lock (this) if (readers++ == 0) write.Wait(millisecondsTimeout); }
                /// <summary>
                /// The last reader to leave releases the semaphore. For example, the count goes 0
                /// to 1 (take), 1 to 2, 2 to 1, then 1 to 0 (release). A writer gets in only once
                /// the count is back at zero.
                /// </summary>
                public void ReleaseReaderLock() { lock (this) if (--readers == 0) write.Release(); }
            }

            public override bool Equals(object? obj)
            {
                var m = obj as ModbusCommu;
                return m != null && m.Mode == Mode && m.IP == IP && m.Port == Port && m.SlaveID == SlaveID;
            }

            /// <summary>
            /// Hashes the same four fields that Equals compares, so hash-based lookups agree with
            /// Equals.
            /// </summary>
            public override int GetHashCode() => HashCode.Combine(Mode, IP, Port, SlaveID);

            /// <summary>
            /// Connects straight away through Init.
            /// </summary>
            public ModbusCommu(string ip, int port, ModBusModeEnum mode, byte slaveID = 1)
            {
                IP = ip;
                Port = port;
                Mode = mode;
                SlaveID = slaveID;
                Init();
            }
            public ModBusCommunication ModBus { get; set; }
            public string IP { get; set; }
            public int Port { get; set; }
            public ModBusModeEnum Mode { get; set; }
            public byte SlaveID { get; set; }

            /// <summary>
            /// Creates a new ModBusCommunication and sets it up as master for the given Mode. A
            /// Mode outside the four checked values leaves it uninitialized, and the log line is
            /// written either way.
            /// </summary>
            public void Init()
            {
                ModBus = new ModBusCommunication();
                if (Mode == ModBusModeEnum.Tcp)
                    ModBus.InitMasterModBusTCP_NetTcp(IP, Port, SlaveID);
                else if (Mode == ModBusModeEnum.Udp)
                    ModBus.InitMasterModBusTCP_NetUdp(IP, Port, SlaveID);
                else if (Mode == ModBusModeEnum.RTUTcp)
                    ModBus.InitMasterModBusRTU_NetTcp(IP, Port, SlaveID);
                else if (Mode == ModBusModeEnum.RTUUdp)
                    ModBus.InitMasterModBusRTU_NetUdp(IP, Port, SlaveID);
                SLogHelper.SLogCreate($"Modbus新建连接 IP:{IP}, Port:{Port}", SLogTypeEnum.Info, SLogSourceEnum.Commu);
            }

            /// <summary>
            /// The RTU modes reuse the TCP or UDP reconnect that matches their transport. After
            /// Dispose has set ModBus to null, this does nothing except log.
            /// </summary>
            public void Reconnect()
            {
                SLogHelper.SLogCreate($"Modbus重连 IP:{IP}, Port:{Port}", SLogTypeEnum.Info, SLogSourceEnum.Commu);
                if (Mode == ModBusModeEnum.Tcp)
                    ModBus?.ReConnectTcp();
                else if (Mode == ModBusModeEnum.Udp)
                    ModBus?.ReConnectUdp();
                else if (Mode == ModBusModeEnum.RTUTcp)
                    ModBus?.ReConnectTcp();
                else if (Mode == ModBusModeEnum.RTUUdp)
                    ModBus?.ReConnectUdp();
            }

            public void Shutdown()
            {
                SLogHelper.SLogCreate($"Modbus通讯关闭 IP:{IP}, Port:{Port}", SLogTypeEnum.Info, SLogSourceEnum.Commu);
                Dispose();
                ModbusCommus.Remove(this);
            }

            /// <summary>
            /// Setting ModBus to null makes Reconnect and any further Dispose calls do nothing.
            /// </summary>
            public void Dispose()
            {
                ModBus?.Dispose();
                ModBus = null;
            }
        }
        /// <summary>
        /// 通讯连接信息
        /// </summary>
        internal static Global.SafeList<ModbusCommu> ModbusCommus { get; set; } = new Global.SafeList<ModbusCommu>();
        #endregion

        #region MQTT(双向)(服务端/客户端)
        internal partial class MQTTClient : IDisposable, IAPICommu
        {
            /// <summary>
            /// Holds the broker address, credentials, options and the receive callback for one MQTT
            /// client connection.
            /// </summary>
            public IMqttClient Client { get; set; }
            public MqttClientFactory Factory { get; set; }

            public string ServerIP { get; set; }
            public int ServerPort { get; set; }
            public string ClientId { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }

            public MqttClientOptions Options { get; set; }

            public Action<string, byte[]> RecvCallback { get; set; }
        }
        /// <summary>
        /// MQTT clients and servers each have two registries: a plain List of (string, instance)
        /// pairs alongside a SafeList of the instances themselves.
        /// </summary>
        internal static List<(string, MQTTClient)> MQTTClientsInfos { get; set; } = new List<(string, MQTTClient)>();
        internal static Global.SafeList<MQTTClient> MQTTClients { get; set; } = new Global.SafeList<MQTTClient>();
        internal static List<(string, MQTTServer)> MQTTServersInfos { get; set; } = new List<(string, MQTTServer)>();
        internal static Global.SafeList<MQTTServer> MQTTServers { get; set; } = new Global.SafeList<MQTTServer>();
        #endregion

        #region OPC UA 统一架构(行业标准)(单向)
        internal static List<(string ,OPC_UA_Client)> OPC_UA_ClientInfos { get; set; } = new List<(string, OPC_UA_Client)>();
        internal static Global.SafeList<OPC_UA_Client> OPC_UA_Clients { get; set; } = new Global.SafeList<OPC_UA_Client>();
        #endregion

        #region TCP(双向)(服务端/客户端)
        /// <summary>
        /// TCP clients and servers are kept in separate lists.
        /// </summary>
        internal static Global.SafeList<TcpClientCommu> TcpClientCommus { get; set; } = new Global.SafeList<TcpClientCommu>();
        internal static Global.SafeList<TcpServerCommu> TcpServerCommus { get; set; } = new Global.SafeList<TcpServerCommu>();
        #endregion

        #region UDP(双向)(服务端/客户端)
        internal static Global.SafeList<UdpCommu> UdpCommus { get; set; } = new Global.SafeList<UdpCommu>();
        #endregion

        #region  S7协议(西门子)(双向)
        /// <summary>
        /// S7 connections follow the same pattern as MQTT: a plain List of (string, instance) pairs
        /// next to a SafeList of the instances.
        /// </summary>
        internal static List<(string, S7Net)> S7NetsInfos { get; set; } = new List<(string, S7Net)>();

        internal static Global.SafeList<S7Net> S7Nets { get; set; } = new Global.SafeList<S7Net>();
        #endregion
        #endregion
        #endregion
        #endregion

        #region 监视
        #region 监视集合
        internal static Global.SafeList<SeeVarInfo> SeeVarInfos { get; set; } = new Global.SafeList<SeeVarInfo>();
        #endregion

        #region ShowList管理
        public static Global.SafeList<ShowListInfo> ShowListInfos { get; set; } = new Global.SafeList<ShowListInfo>();
        #endregion
        #endregion

        #region 信号(上下文支持泛型)
        /// <summary>
        /// Shared registry of SIGNALType instances.
        /// </summary>
        internal static SmartArray<SIGNALType> SIGNALs { get; set; } = new SmartArray<SIGNALType>();
        #endregion
    }
}
