/*
 * Static helpers that script and application code call into. They keep a process-wide registry
 * mapping numeric GUIDs to objects, pass warnings, log entries and screen warnings to the UI and
 * logging helpers, and write trace lines to the console behind a delimiter prefix that carries a
 * watch index. The nested SqlHelper turns property types and values into column types and SQL
 * literal text, and mySqlAsset stores DPStruct rows in a MySQL table. OpenOrCreateDatabase must
 * run before any other mySqlAsset data method, because it creates the connection; after that each
 * method opens the connection, runs one command and closes it again.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using BradeZo.Dispatch;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Modules;
using BradeZo.Modules.Warning;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using WPF = System.Windows.Controls;

namespace BradeZo.PublicAPI
{
    public static partial class Tools
    {
        #region guid
        /// <summary>
        /// Maps each registered GUID to its object. In this code it is written only by GetGUID and
        /// read only by GetObjFromGUID, and both take the lock on GuidList.
        /// </summary>
        public static Dictionary<long, object> GuidObjDic = new Dictionary<long, object>();
        /// <summary>
        /// Holds every GUID handed out or registered. The seed 100 is never mapped to an object,
        /// but it makes the first generated GUID 101, because a new value is always one more than
        /// the largest entry.
        /// </summary>
        public static List<long> GuidList = new List<long>() { 100 };
        public static object GetObjFromGUID(long value)
        {
            // Takes the same lock as GetGUID, so a lookup cannot interleave with a registration.
            // An unknown value gives null.
            lock (GuidList)
            {
                if (GuidObjDic.ContainsKey(value))
                    return GuidObjDic[value];
                else
                    return null;
            }
        }
        /// <summary>
        /// Returns the GUID for obj. A zero oldValue asks for a new GUID; any other value is kept,
        /// and it is registered only if it is not yet in GuidList.
        /// </summary>
        public static long GetGUID(long oldValue, object obj)
        {
            lock (GuidList)
            {
                if (oldValue == 0)
                {
                    // Uses the largest entry plus one: with the list {100, 101} the new GUID is
                    // 102. The whole list is sorted on each call, so the cost grows with the
                    // number of registered objects.
                    long ret = GuidList.OrderBy(x => x).LastOrDefault() + 1;
                    // If the key is already mapped, the old object is replaced instead of Add
                    // throwing on a duplicate key.
                    if (!GuidObjDic.ContainsKey(ret))
                        GuidObjDic.Add(ret, obj);
                    else
                        GuidObjDic[ret] = obj;
                    GuidList.Add(ret);
                    return ret;
                }
                else
                {
                    int index = GuidList.IndexOf(oldValue);
                    // A nonzero value already in the list is returned as is, and obj is not stored
                    // for it, so the mapping keeps the object registered earlier. An unknown value
                    // such as 500 is registered as given, which raises the next generated GUID to
                    // 501.
                    if (index == -1)
                    {
                        if (!GuidObjDic.ContainsKey(oldValue))
                            GuidObjDic.Add(oldValue, obj);
                        else
                            GuidObjDic[oldValue] = obj;
                        GuidList.Add(oldValue);
                    }
                    return oldValue;
                }
            }
        }
        #endregion

        #region prop
        /// <summary>
        /// Created once when Tools is first used. Prop has no setter, so every caller gets this
        /// same instance.
        /// </summary>
        private static AdditionSenderProperty prop = new AdditionSenderProperty();
        /// <summary>
        /// 属性
        /// </summary>
        [NotAPI]
        public static AdditionSenderProperty Prop
        {
            get => prop;
        }
        #endregion

        #region 项目、用户
        /// <summary>
        /// 工程名称
        /// </summary>
        public static string ProjectName
        {
            get
            {
                // A null or empty project path gives an empty name. Otherwise the directory and
                // extension are dropped, so a path ending in Demo.prj yields Demo.
                if (DataModel.model.ProjectName != null && DataModel.model.ProjectName != "")
                {
                    return Path.GetFileNameWithoutExtension(DataModel.model.ProjectName);
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// 密码检查
        /// </summary>
        /// <param name="password"></param>
        /// <returns>成功登录返回true</returns>
        public static bool PasswordCheck(string password)
        {
            return true;
        }

        /// <summary>
        /// 获取当前用户名
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentUserName()
        {
            return "";
        }
        #endregion

        #region 本地定义
        /// <summary>
        /// 本地定义函数
        /// </summary>
        public static Action SelfServerDefine { get; set; }
        #endregion

        #region 报警
        /// <summary>
        /// 报警
        /// </summary>
        /// <param name="warnText">报警内容</param>
        /// <param name="type">报警类型</param>
        /// <param name="warnTitle">报警标题</param>
        /// <param name="warnGroup">报警分组</param>
        public static void Warnning(string warnText, WarnningType type = WarnningType.Info, string warnTitle = "", string warnGroup = "")
        {
            // Maps WarnningType onto the warning module's enum: Info stays Info, Warnning becomes
            // Warning, and every other value becomes Error.
            WarningTypeEnum warnType = WarningTypeEnum.Info;
            if (type != WarnningType.Info)
                warnType = type == WarnningType.Warnning ? WarningTypeEnum.Warning : WarningTypeEnum.Error;
            // The warning is created through the UI thread invoker, so callers on other threads do
            // not build UI objects themselves.
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                DWarningHelper.WarningFactory(warnType, warnTitle, warnGroup, warnText);
            });
        }
        #endregion

        #region Log
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="text">日志内容</param>
        /// <param name="type">日志类型</param>
        public static void Log(string text, LogType type = LogType.Info)
        {
            // Every entry is tagged with the Script source. A LogType outside these four cases
            // writes nothing.
            switch (type)
            {
                case LogType.Info:
                    SLogHelper.SLogCreate(text, SLogTypeEnum.Info, SLogSourceEnum.Script);
                    break;
                case LogType.Warnning:
                    SLogHelper.SLogCreate(text, SLogTypeEnum.Warning, SLogSourceEnum.Script);
                    break;
                case LogType.Error:
                    SLogHelper.SLogCreate(text, SLogTypeEnum.Error, SLogSourceEnum.Script);
                    break;
                case LogType.Fatal:
                    SLogHelper.SLogCreate(text, SLogTypeEnum.Fatal, SLogSourceEnum.Script);
                    break;
            }
        }
        #endregion

        #region authority
        public static void ChangeAuthority(string name, string password, bool rememberMe = false)
        {
        }
        #endregion
        #region 看板报警
        /// <summary>
        /// Queues a screen warning item, makes sure the warning window exists, and then asks the
        /// collection to refresh. delayTime becomes the item's remaining auto-close time, while the
        /// shared config keeps its own fixed AutoCloseTime.
        /// </summary>
        public static async Task ScreenWarning(string title, string text, int delayTime = 5)
        {
            ScreenWarningCollection screenWarningCollection = ScreenWarningCollection.Instance;
            // The config is built on first use and then shared by every item created here, so
            // changing it affects all script screen warnings.
            if (globalScreenWarningConfig == null)
            {
                globalScreenWarningConfig = new ScreenWarningItemConfig();
                globalScreenWarningConfig.AutoClose = true;
                globalScreenWarningConfig.AutoCloseTime = 5;
                globalScreenWarningConfig.Enable = true;
                globalScreenWarningConfig.Operate = null;
            }
            ScreenWarningItem item = new ScreenWarningItem();
            item.Name = title;
            item.DWarning = new DWarning() { Name = title, Detail = text, OccurTime = DateTime.Now, Source = "Script" };
            item.Config = globalScreenWarningConfig;
            item.AutoCloseTimeRest = delayTime;
            // The item is added on the calling thread before the window step, so it is already in
            // the collection when a window is created.
            screenWarningCollection.ScreenWarnings.Add(item);
            ThreadInvoker.Instance.RunByUiThread(() =>
            {
                if (screenWarningCollection.ScreenWarningWindow == null)
                {
                    screenWarningCollection.ScreenWarningWindow = new ScreenWarning();
                    // Exit clears the stored window, so the next call builds and shows a new one
                    // instead of reusing a closed window.
                    screenWarningCollection.ScreenWarningWindow.Exit = () =>
                    {
                        screenWarningCollection.ScreenWarningWindow = null;
                    };
                    screenWarningCollection.ScreenWarningWindow.Show();
                }
            });
            screenWarningCollection.RefreshCurrent();
        }
        #endregion
        #region 工程、仿真状态查看
        public static bool IsOpenedProject => DataModel.model.IsOpenedProject;

        #endregion
        #region 系统信息

        /// <summary>
        /// 当前软件运行内存，单位M
        /// </summary>
        public static int SystemRamUsage => (int)Global.Instance.RAM;

        #endregion

        /// <summary>
        /// Built by ScreenWarning on its first call and null until then.
        /// </summary>
        private static ScreenWarningItemConfig globalScreenWarningConfig = null;

        internal static void ToolsInit()
        {
        }
        /// <summary>
        /// Builds the fixed 21-character text dd.MM.yy HH:mm:ss.fff by hand without culture
        /// lookups. Each field is written as two digits, and the year is reduced to its last two
        /// digits.
        /// </summary>
        internal static string FormatDateTime(DateTime dt)
        {
            char[] chars = new char[21];
            Write2Chars(chars, 0, dt.Day);
            chars[2] = '.';
            Write2Chars(chars, 3, dt.Month);
            chars[5] = '.';
            Write2Chars(chars, 6, dt.Year % 100);
            chars[8] = ' ';
            Write2Chars(chars, 9, dt.Hour);
            chars[11] = ':';
            Write2Chars(chars, 12, dt.Minute);
            chars[14] = ':';
            Write2Chars(chars, 15, dt.Second);
            chars[17] = '.';
            // Milliseconds take three places. For 7 ms, 7 / 10 = 0 is written as 00 and 7 % 10 = 7
            // follows, giving 007; 123 ms gives 12 and then 3.
            Write2Chars(chars, 18, dt.Millisecond / 10);
            chars[20] = Digit(dt.Millisecond % 10);
            return new string(chars);
        }
        /// <summary>
        /// Callers pass only values from 0 to 99. The two places come from value / 10 and value %
        /// 10.
        /// </summary>
        private static void Write2Chars(char[] chars, int offset, int value)
        {
            chars[offset] = Digit(value / 10);
            chars[offset + 1] = Digit(value % 10);
        }

        private static char Digit(int value)
        {
            // Adds the value to the character '0', so 0 to 9 become the characters 0 to 9.
            return (char)(value + '0');
        }

        #region 输出追踪

        /// <summary>
        /// Starts every trace console line, followed by the watch index and &gt;&gt;&gt;&gt;. A
        /// reader of the console output can split on it to separate entries and route each one to
        /// its watch window.
        /// </summary>
        public static string splitFlag = "*&^-8-+a+";
        /// <summary>
        /// Array forms of the two delimiters, in the shape string.Split expects for string
        /// separators.
        /// </summary>
        public static string[] splitFlagArray = new string[] { splitFlag };
        public static string[] splitIndexFlagArray = new string[] { ">>>>" };

        /// <summary>
        /// Writes each value as True or False followed by a space, so {true, false} gives "True
        /// False ".
        /// </summary>
        public static void trace(this bool[] bools, int watchIdx = 0)
        {
            string s = "";
            for (int i = 0; i < bools.Length; i++)
            {
                s += bools[i].ToString() + " ";
            }
            trace(s, watchIdx);
        }
        /// <summary>
        /// Writes each byte as two uppercase hex digits and a space, so {10, 255} gives "0A FF ".
        /// </summary>
        public static void trace(this byte[] bytes, int watchIdx = 0)
        {
            string s = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                s += bytes[i].ToString("X2") + " ";
            }
            trace(s, watchIdx);
        }
        /// <summary>
        /// Writes four hex digits per value. Negative values show their two's-complement bits, so
        /// -1 gives FFFF.
        /// </summary>
        public static void trace(this short[] shorts, int watchIdx = 0)
        {
            string s = "";
            for (int i = 0; i < shorts.Length; i++)
            {
                s += shorts[i].ToString("X4") + " ";
            }
            trace(s, watchIdx);
        }
        public static void trace(this ushort[] ushorts, int watchIdx = 0)
        {
            // The only array overload here that returns quietly when the array is null.
            if (ushorts == null) return;
            string s = "";
            for (int i = 0; i < ushorts.Length; i++)
            {
                s += ushorts[i].ToString("X4") + " ";
            }
            trace(s, watchIdx);
        }
        /// <summary>
        /// Writes eight hex digits per value, so 255 gives 000000FF.
        /// </summary>
        public static void trace(this int[] ints, int watchIdx = 0)
        {
            string s = "";
            for (int i = 0; i < ints.Length; i++)
            {
                s += ints[i].ToString("X8") + " ";
            }
            trace(s, watchIdx);
        }
        public static void trace(this int _int, int watchIdx = 0)
        {
            trace(_int.ToString(), watchIdx);
        }
        public static void trace(this byte _byte, int watchIdx = 0)
        {
            trace(_byte.ToString(), watchIdx);
        }
        public static void trace(this short _short, int watchIdx = 0)
        {
            trace(_short.ToString(), watchIdx);
        }
        public static void trace(this long _long, int watchIdx = 0)
        {
            trace(_long.ToString(), watchIdx);
        }
        /// <summary>
        /// Uses ToString with the current culture, so the decimal separator follows the machine
        /// settings; the same holds for the double overload.
        /// </summary>
        public static void trace(this float _float, int watchIdx = 0)
        {
            trace(_float.ToString(), watchIdx);
        }
        public static void trace(this double _double, int watchIdx = 0)
        {
            trace(_double.ToString(), watchIdx);
        }
        /// <summary>
        /// Every other trace overload ends up here. A null string prints nothing and logs nothing.
        /// </summary>
        public static void trace(this string str, int watchIdx = 0)
        {
            if (str == null) return;
            // When console logging is on, the text is also stored as a Debug entry from the
            // Console source. This happens outside the try below, so it runs even if the console
            // write fails.
            if (Global.Instance.LogWithConsole)
                SLogHelper.SLogCreate(string.Format("控制台: {0}", str), SLogTypeEnum.Debug, SLogSourceEnum.Console);
            // A failing console write is swallowed, so it does not reach the caller.
            try
            {
                // The line holds splitFlag, the watch index, >>>>, the bracketed timestamp and
                // then the text. With watchIdx 2, the line starts with splitFlag followed by
                // 2>>>>.
                Console.WriteLine(string.Format("{0}{1}>>>> [{2}]: {3}", splitFlag, watchIdx, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"), str));
            }
            catch { }
        }

        public static void trace(this System.Windows.Point point, int watchIdx = 0)
        {
            // Because watchIdx comes first, this calls the int, format, params overload and not
            // the int extension.
            trace(watchIdx, "x: {0}, y: {1}", point.X, point.Y);
        }
        public static void trace(this System.Windows.Size size, int watchIdx = 0)
        {
            trace(watchIdx, "宽: {0}, 高: {1}", size.Width, size.Height);
        }
        public static void trace(IList<IAgv> agvs, int watchIdx = 0)
        {
            if (agvs == null) return;
            // Cast<Agv> throws InvalidCastException at the first element that is not an Agv, so
            // every item must be that concrete class.
            List<Agv> agvList = agvs.Cast<Agv>().ToList();
            trace(agvList, watchIdx);
        }
        public static void trace(IList<Agv> agvs, int watchIdx = 0)
        {
            if (agvs == null) return;
            List<string> strList = new List<string>();
            foreach (Agv agv in agvs)
            {
                strList.Add(agv.ToString());
            }
            // The joined text is passed as the argument to {0}, so braces inside an Agv's ToString
            // are not read as format items. An empty list still prints a line with empty text.
            trace(watchIdx, "{0}", string.Join("\r\n", strList));
        }
        public static void trace(IList<IStation> stations, int watchIdx = 0)
        {
            if (stations == null) return;
            // Same conversion as the agv overload: every element must be a Station.
            List<Station> agvList = stations.Cast<Station>().ToList();
            trace(agvList, watchIdx);
        }
        public static void trace(IList<Station> stations, int watchIdx = 0)
        {
            if (stations == null) return;
            List<string> strList = new List<string>();
            foreach (Station agv in stations)
            {
                strList.Add(agv.ToString());
            }
            trace(watchIdx, "{0}", string.Join("\r\n", strList));
        }

        public static void trace(IItem item, int watchIdx = 0)
        {
            trace(watchIdx, "{0}", item.ToString());
        }

        public static void trace(this System.Windows.Rect rect, int watchIdx = 0)
        {
            trace(watchIdx, "x: {0}, y: {1}, 宽: {2}, 高: {3}", rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// 输出追踪
        /// </summary>
        /// <param name="watchIdx">追踪窗口序号</param>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void trace(int watchIdx, string format, params object[] args)
        {
            // string.Format throws FormatException, before anything is traced, when format refers
            // to more arguments than args holds.
            trace(string.Format(format, args), watchIdx);
        }
        /// <summary>
        /// 输出追踪
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void trace(string format, params object[] args)
        {
            trace(string.Format(format, args), 0);
        }

        public static void traceClear()
        {
        }
        #endregion

        #region SqlAsset
        #region SqlHelper
        public class SqlHelper
        {
            /// <summary>
            /// Chooses the column type from the property type. Strings, Point, Rect and the two
            /// list types map to TEXT; the whole-number types and bool map to INTEGER; float,
            /// double and decimal map to REAL. Any other type, DateTime included, falls through to
            /// TEXT.
            /// </summary>
            internal static DP.DBDataTypeEnum ConvertPropertyTypeToDBType(Type type)
            {
                if (type == typeof(string))
                {
                    return DP.DBDataTypeEnum.TEXT;
                }
                else if (type == typeof(long)
                    || type == typeof(ulong)
                    || type == typeof(int)
                    || type == typeof(short)
                    || type == typeof(byte)
                    || type == typeof(uint)
                    || type == typeof(ushort))
                {
                    return DP.DBDataTypeEnum.INTEGER;
                }
                else if (type == typeof(double)
                    || type == typeof(float)
                    || type == typeof(decimal))
                {
                    return DP.DBDataTypeEnum.REAL;
                }
                else if (type == typeof(bool))
                {
                    return DP.DBDataTypeEnum.INTEGER;
                }
                else if (type == typeof(Point)
                    || type == typeof(List<string>)
                    || type == typeof(List<int>)
                    || type == typeof(Rect))
                {
                    return DP.DBDataTypeEnum.TEXT;
                }
                return DP.DBDataTypeEnum.TEXT;
            }
            /// <summary>
            /// Turns val into SQL literal text for the declared type. The branch is chosen by type,
            /// not by val's runtime type, and a null val gives the empty quoted string '' whatever
            /// the type.
            /// </summary>
            public static string ConvertPropertyValueToDBValue(Type type, object val)
            {
                if (val == null)
                {
                    return "''";
                }
                if (type == typeof(string))
                {
                    if (val is string)
                    {
                        string s = (string)val;
                        // Text already wrapped in single quotes is passed through unchanged.
                        // Otherwise inner quotes are doubled and the whole is wrapped, so it's
                        // becomes 'it''s'.
                        if (s.StartsWith("'") && s.EndsWith("'"))
                            return string.Format("{0}", s);
                        else
                            return string.Format("'{0}'", ((string)val).Replace("'", "''"));
                    }
                    else
                    {
                        // A non-string val for a string property is converted with ToString and
                        // then quoted the same way.
                        string s = val.ToString();
                        if (s.StartsWith("'") && s.EndsWith("'"))
                            return string.Format("{0}", s);
                        else
                            return string.Format("'{0}'", s.Replace("'", "''"));
                    }
                }
                else if (type == typeof(long)
                    || type == typeof(ulong)
                    || type == typeof(int)
                    || type == typeof(short)
                    || type == typeof(byte)
                    || type == typeof(uint)
                    || type == typeof(ushort))
                {
                    return val.ToString();
                }
                else if (type == typeof(double)
                    || type == typeof(float)
                    || type == typeof(decimal))
                {
                    // The invariant culture keeps the decimal point a dot, so 1.5 stays 1.5 even
                    // where the UI culture writes 1,5.
                    return Convert.ToString(val, CultureInfo.InvariantCulture);
                }
                else if (type == typeof(bool))
                {
                    try
                    {
                        // Unboxing to bool throws when val holds another type, and that moves
                        // control to the fallback below.
                        bool value = (bool)val;
                        if (value)
                            return "1";
                        return "0";
                    }
                    catch
                    {
                        try
                        {
                            // In the fallback a string is first parsed as true or false; anything
                            // else goes through Convert.ToInt16. So "1" or 2 give 1 and 0 gives 0,
                            // and a value that fails both paths gives 0.
                            bool value = val is string s && bool.TryParse(s, out bool b) ? b : Convert.ToBoolean(Convert.ToInt16(val));
                            if (value)
                                return "1";
                            return "0";
                        }
                        catch
                        {
                            return "0";
                        }
                    }
                }
                else if (type == typeof(Point))
                {
                    Point value = (Point)val;
                    // The text from CoreHelper.toString is placed between single quotes; the two
                    // list cases and the Rect case below store their values the same way.
                    return string.Format("'{0}'", CoreHelper.toString(value));
                }
                else if (type == typeof(List<string>))
                {
                    List<string> value = val as List<string>;
                    return string.Format("'{0}'", CoreHelper.toString(value));
                }
                else if (type == typeof(List<int>))
                {
                    List<int> value = val as List<int>;
                    return string.Format("'{0}'", CoreHelper.toString(value));
                }
                else if (type == typeof(Rect))
                {
                    Rect value = (Rect)val;
                    return string.Format("'{0}'", CoreHelper.toString(value));
                }
                else if (type == typeof(DateTime))
                {
                    try
                    {
                        DateTime value = (DateTime)val;
                        // Written with a colon before the milliseconds, as yyyy-MM-dd
                        // HH:mm:ss:fff. If val is not a DateTime, the unquoted ToString text is
                        // returned instead.
                        return string.Format("'{0}'", value.ToString("yyyy-MM-dd HH:mm:ss:fff"));
                    }
                    catch
                    {
                        return val.ToString();
                    }

                }
                else
                {
                    // Enums are detected from the runtime value and stored by member name. Any
                    // other object is stored as indented JSON between single quotes.
                    if (val.GetType().IsEnum)
                    {
                        return string.Format("'{0}'", val.ToString());
                    }
                    return string.Format("'{0}'", JsonConvert.SerializeObject(val, Newtonsoft.Json.Formatting.Indented));
                }
            }
        }
        #endregion

        public partial class mySqlAsset : SqlAssetInterface
        {
            string dbName = "";
            string mySqlServer = "";
            string mySqlPort = "";
            string mySqlUserName = "";
            string mySqlPassword = "";
            /// <summary>
            /// Set by OpenOrCreateDatabase. Until then Open and Close return false, so the data
            /// methods return false or null.
            /// </summary>
            MySql.Data.MySqlClient.MySqlConnection dbConnection = null;
            /// <summary>
            /// Only stores the server settings. No connection exists until OpenOrCreateDatabase
            /// runs.
            /// </summary>
            public mySqlAsset(string mySqlServer, string mySqlPort, string mySqlUserName, string mySqlPassword)
            {
                this.mySqlServer = mySqlServer;
                this.mySqlPort = mySqlPort;
                this.mySqlUserName = mySqlUserName;
                this.mySqlPassword = mySqlPassword;
            }
            public string DbName { get => dbName; set => dbName = value; }
            public string MySqlServer { get => mySqlServer; set => mySqlServer = value; }
            public string MySqlPort { get => mySqlPort; set => mySqlPort = value; }
            public string MySqlUserName { get => mySqlUserName; set => mySqlUserName = value; }
            public string MySqlPassword { get => mySqlPassword; set => mySqlPassword = value; }
            /// <summary>
            /// Reuses a connection that is already open and reports a failed open as false instead
            /// of throwing.
            /// </summary>
            public bool Open()
            {
                if (dbConnection == null)
                    return false;
                if (dbConnection.State == ConnectionState.Open)
                    return true;
                try
                {
                    dbConnection.Open();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            /// <summary>
            /// A connection that is already closed counts as success, and an exception from Close
            /// gives false.
            /// </summary>
            public bool Close()
            {
                if (dbConnection == null)
                    return false;
                if (dbConnection.State == ConnectionState.Closed)
                    return true;
                try
                {
                    dbConnection.Close();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            /// <summary>
            /// Looks up the schema name with a parameter. The parameter shadows the dbName field,
            /// and the connection is closed again before returning.
            /// </summary>
            public bool CheckDataBaseExist(string dbName)
            {
                if (Open() == false)
                    return false;
                MySql.Data.MySqlClient.MySqlCommand dbCommand = new MySql.Data.MySqlClient.MySqlCommand("", dbConnection);
                dbCommand.CommandText = "SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @dbName";
                dbCommand.Parameters.AddWithValue("@dbName", dbName);
                MySql.Data.MySqlClient.MySqlDataReader dataReader = dbCommand.ExecuteReader();
                if (!dataReader.HasRows)
                {
                    dataReader.Close();
                    Close();
                    return false;
                }
                dataReader.Close();
                Close();
                return true;
            }

            /// <summary>
            /// Connects to the server, selects dbName or creates it when it is missing, and then
            /// makes sure the dp table exists. A connection failure ends the method quietly, and no
            /// table is created.
            /// </summary>
            public void OpenOrCreateDatabase(string dbName, bool ignoreProjectName = false)
            {
                DbName = dbName;
                MySql.Data.MySqlClient.MySqlConnection tConnection = null;
                // The connection string names no database, so the connection can open before the
                // schema exists.
                string connectionString = string.Format("Server = {0};Port = {1};User Id = {2};Password = {3};CharSet=utf8;persistsecurityinfo = True", mySqlServer, mySqlPort, mySqlUserName, mySqlPassword);
                try
                {
                    tConnection = new MySql.Data.MySqlClient.MySqlConnection(connectionString);
                    // Stored before use, so the Open, Close and existence checks below all work on
                    // this connection.
                    dbConnection = tConnection;
                    if (tConnection == null) return;
                }
                catch
                {
                    return;
                }
                // CheckDataBaseExist closes the connection before it returns, so the connection is
                // opened again before switching to the database.
                if (CheckDataBaseExist(dbName))
                {
                    Open();
                    tConnection.ChangeDatabase(dbName);
                }
                else
                {
                    try
                    {
                        // Opens only when needed. After the database is created and selected the
                        // connection is closed, and later calls open it themselves.
                        if (tConnection.State != ConnectionState.Open)
                            tConnection.Open();
                        // Backticks in the name are doubled inside the quoted identifier, so a`b
                        // is created as `a``b`.
                        string str = string.Format("CREATE DATABASE IF NOT EXISTS `{0}`;", dbName.Replace("`", "``"));
                        MySql.Data.MySqlClient.MySqlCommand comm = new MySql.Data.MySqlClient.MySqlCommand(str, tConnection);
                        comm.ExecuteNonQuery();
                        tConnection.ChangeDatabase(dbName);
                        tConnection.Close();
                    }
                    catch
                    {
                        return;
                    }
                }
                // Runs after either branch. CreateTable returns false and changes nothing when the
                // table already exists.
                CreateTable("dp");
            }
            /// <summary>
            /// Uses the dbName field set by OpenOrCreateDatabase as the schema, so only tables in
            /// the selected database are found.
            /// </summary>
            public bool TableExist(string tableName)
            {
                if (Open() == false)
                    return false;
                MySql.Data.MySqlClient.MySqlCommand dbCommand = new MySql.Data.MySqlClient.MySqlCommand("", dbConnection);
                dbCommand.CommandText = "SELECT * FROM information_schema.tables WHERE table_schema = @dbName AND table_name = @tableName LIMIT 1";
                dbCommand.Parameters.AddWithValue("@dbName", dbName);
                dbCommand.Parameters.AddWithValue("@tableName", tableName);
                MySql.Data.MySqlClient.MySqlDataReader dataReader = dbCommand.ExecuteReader();
                if (!dataReader.HasRows)
                {
                    dataReader.Close();
                    Close();
                    return false;
                }
                dataReader.Close();
                Close();
                return true;
            }
            /// <summary>
            /// Creates the table that holds DPStruct rows. An existing table is left unchanged and
            /// gives false.
            /// </summary>
            public bool CreateTable(string tableName)
            {
                if (TableExist(tableName))
                {
                    return false;
                }
                if (Open() == false)
                    return false;
                bool ret = false;
                string str = "";
                // id is an auto-increment primary key. The Dic/List key columns and the Second
                // columns receive the element fields that RemoveOC fills, and each value is held
                // in integer, double and text forms, matching the three outputs of toJson.
                str += string.Format("{0} {1} {2},", "id", "int", "AUTO_INCREMENT");
                str += string.Format("{0} {1},", "ProjectName", "text");
                str += string.Format("{0} {1},", "ObjTypeName", "VARCHAR(128)");
                str += string.Format("{0} {1},", "KeyPropertyName", "VARCHAR(128)");
                str += string.Format("{0} {1},", "KeyPropertyValue", "text");
                str += string.Format("{0} {1},", "SecondKeyPropertyName", "text");
                str += string.Format("{0} {1},", "DicListKeyIntValue", "bigint");
                str += string.Format("{0} {1},", "DicListKeyDoubleValue", "double");
                str += string.Format("{0} {1},", "DicListKeyStringValue", "text");
                str += string.Format("{0} {1},", "OriginTypeName", "text");
                str += string.Format("{0} {1},", "PropertyName", "text");
                str += string.Format("{0} {1},", "ValueTypeName", "text");
                str += string.Format("{0} {1},", "ValueInt", "bigint");
                str += string.Format("{0} {1},", "ValueDouble", "double");
                str += string.Format("{0} {1},", "ValueString", "text");
                str += string.Format("{0} {1},", "SecondValueInt", "bigint");
                str += string.Format("{0} {1},", "SecondValueDouble", "double");
                str += string.Format("{0} {1}", "SecondValueString", "text");
                try
                {
                    MySql.Data.MySqlClient.MySqlCommand dbCommand = new MySql.Data.MySqlClient.MySqlCommand("", dbConnection);
                    // The unique index over the columns named by DPStruct.GetUpdateKey3 lets
                    // replace into in InsertTable delete a row that collides on that key and
                    // insert the new one, instead of adding a duplicate.
                    dbCommand.CommandText = string.Format("create table {0} ({1},PRIMARY KEY ( {2} ),UNIQUE INDEX `test_index`({3}) USING BTREE);",
                        tableName, str, "id", DPStruct.GetUpdateKey3());
                    // The result follows the row count that ExecuteNonQuery reports, and any
                    // exception gives false.
                    int rowsAffected = dbCommand.ExecuteNonQuery();
                    if (rowsAffected == 0)
                    {
                    }
                    else
                    {
                        ret = true;
                    }
                }
                catch
                {
                    ret = false;
                }
                Close();
                return ret;
            }
            public bool QueryTableBoolean(string tableName, DPStruct dp)
            {
                if (tableName == "") return false;
                // The WHERE text comes from dp and is inserted into the statement as is.
                string whereStr = dp.GetUpdateKey(dp);
                if (Open() == false)
                    return false;
                MySql.Data.MySqlClient.MySqlCommand dbCommand = new MySql.Data.MySqlClient.MySqlCommand("", dbConnection);
                dbCommand.CommandText = string.Format("SELECT * FROM {0} WHERE {1};", tableName, whereStr);
                MySql.Data.MySqlClient.MySqlDataReader dataReader = null;
                try
                {
                    dataReader = dbCommand.ExecuteReader();
                    if (dataReader.HasRows)
                    {
                        dataReader.Close();
                        Close();
                        return true;
                    }
                    dataReader.Close();
                    Close();
                    return false;
                }
                catch
                {
                    if (dataReader != null) dataReader.Close();
                    Close();
                    return false;
                }
            }
            public List<Dictionary<string, object>> QueryTable(string tableName, DPStruct dp)
            {
                if (tableName == "") return null;
                string whereStr = "";
                // Collection element rows are matched with the OC key form, and all other rows
                // with the plain update key.
                if (dp.IsOC)
                    whereStr = dp.GetUpdateKeyOCKey(dp);
                else
                    whereStr = dp.GetUpdateKey(dp);
                if (Open() == false)
                    return null;
                List<Dictionary<string, object>> ret = new List<Dictionary<string, object>>();
                MySql.Data.MySqlClient.MySqlCommand dbCommand = new MySql.Data.MySqlClient.MySqlCommand("", dbConnection);
                dbCommand.CommandText = string.Format("SELECT * FROM {0} WHERE {1};", tableName, whereStr);
                MySql.Data.MySqlClient.MySqlDataReader dataReader = null;
                try
                {
                    dataReader = dbCommand.ExecuteReader();
                    // A reader with no columns gives null, while a query that matches no rows
                    // gives an empty list.
                    if (dataReader.FieldCount == 0)
                    {
                        dataReader.Close();
                        return null;
                    }
                    while (dataReader.Read())
                    {
                        Dictionary<string, object> vals = new Dictionary<string, object>();
                        for (int i = 0; i < dataReader.FieldCount; i++)
                        {
                            // Each row becomes a map from column name to value. SQL NULL arrives
                            // as DBNull.Value, not as null.
                            vals.Add(dataReader.GetName(i), dataReader.GetValue(i));
                        }
                        ret.Add(vals);
                    }
                }
                catch
                {
                    if (dataReader != null) dataReader.Close();
                    Close();
                    return null;
                }
                dataReader.Close();
                Close();
                return ret;
            }
            /// <summary>
            /// Writes dp as one row with replace into, so an existing row with the same unique key
            /// is replaced. Returns false only when the name is empty, the connection cannot open
            /// or execution throws.
            /// </summary>
            public bool InsertTable(string tableName, DPStruct dp)
            {
                if (tableName == "") return false;
                string fieldStr = "";
                string valueStr = "";
                fieldStr = dp.GetFullFieldString(false);
                valueStr = dp.GetFullValueString(dp);
                if (Open() == false)
                    return false;
                MySql.Data.MySqlClient.MySqlCommand dbCommand = new MySql.Data.MySqlClient.MySqlCommand("", dbConnection);
                dbCommand.CommandText = string.Format("replace into {0} {1} values {2};", tableName, fieldStr, valueStr);
                try
                {
                    int ret = dbCommand.ExecuteNonQuery();
                }
                catch
                {
                    Close();
                    return false;
                }
                Close();
                return true;
            }

            /// <summary>
            /// Builds the same statement as InsertTable and gives the same results.
            /// </summary>
            public bool InsertOrUpdateTable2(string tableName, DPStruct dp)
            {
                if (tableName == "") return false;
                string fieldStr = "";
                string valueStr = "";
                fieldStr = dp.GetFullFieldString(false);
                valueStr = dp.GetFullValueString(dp);
                if (Open() == false)
                    return false;
                MySql.Data.MySqlClient.MySqlCommand dbCommand = new MySql.Data.MySqlClient.MySqlCommand("", dbConnection);
                dbCommand.CommandText = string.Format("replace into {0} {1} values {2};", tableName, fieldStr, valueStr);
                try
                {
                    int ret = dbCommand.ExecuteNonQuery();
                }
                catch
                {
                    Close();
                    return false;
                }
                Close();
                return true;
            }

            /// <summary>
            /// Deletes the stored row for one list or dictionary element. The element described by
            /// record is written into dp's second key and second value fields, and the row is
            /// matched by dp's update key.
            /// </summary>
            public bool RemoveOC(string tableName, DPStruct dp, DPStruct.OCOperateRecordStruct record)
            {
                if (tableName == "") return false;
                string whereStr = "";

                // List elements are keyed by the index text in record.IdxKey. An element that
                // implements DPInterface is matched by the text 'GUID:n' with both numeric fields
                // zero; any other value is matched by the three forms from toJson.
                if (record.OcType == DPStruct.OCTypeEnum.List)
                {
                    dp.SecondKeyPropertyName = "Index";
                    dp.DicListKeyStringValue = record.IdxKey;
                    if (record.OperateObj is DPInterface dpObj)
                    {
                        dp.SecondValueInt = 0;
                        dp.SecondValueDouble = 0;
                        dp.SecondValueString = string.Format("'GUID:{0}'", dpObj.GUID);
                    }
                    else
                    {
                        DP.toJson(record.OperateObj.GetType(), dp.DicListValTypeEnum, record.OperateObj
                                , out long valueInt, out double valueDouble, out string valueString);
                        dp.SecondValueInt = valueInt;
                        dp.SecondValueDouble = valueDouble;
                        dp.SecondValueString = valueString;
                    }
                }
                else if (record.OcType == DPStruct.OCTypeEnum.Dictionary)
                {
                    // The operated object is read by reflection as a generic with two type
                    // arguments and Key and Value properties, such as a KeyValuePair. Any other
                    // number of type arguments returns false before the database is touched.
                    System.Type[] tpyeDefines = record.OperateObj.GetType().GetGenericArguments();
                    Type type = record.OperateObj.GetType();
                    if (tpyeDefines.Length == 2)
                    {
                        PropertyInfo keyPropertyInfo = type.GetProperty("Key");
                        PropertyInfo valuePropertyInfo = type.GetProperty("Value");
                        object key = keyPropertyInfo.GetValue(record.OperateObj);
                        object value = valuePropertyInfo.GetValue(record.OperateObj);
                        // A DPInterface key is matched by its GUID, narrowed with an int cast, in
                        // the integer column and marked with the name GUID. Other keys are
                        // converted by toJson and marked Json.
                        if (key is DPInterface)
                        {
                            dp.SecondKeyPropertyName = "GUID";
                            dp.DicListKeyIntValue = (int)((DPInterface)key).GUID;
                            dp.DicListKeyDoubleValue = 0;
                            dp.DicListKeyStringValue = "";
                        }
                        else
                        {
                            DP.toJson(keyPropertyInfo.PropertyType, dp.DicListKeyValTypeEnum, key
                                , out long keyInt, out double keyDouble, out string keyString);
                            dp.SecondKeyPropertyName = "Json";
                            dp.DicListKeyIntValue = keyInt;
                            dp.DicListKeyDoubleValue = keyDouble;
                            dp.DicListKeyStringValue = keyString;
                        }
                        // Values are split the same way. A DPInterface value stores its GUID
                        // together with the quoted marker 'GUID'.
                        if (value is DPInterface)
                        {
                            dp.SecondValueInt = (int)((DPInterface)value).GUID;
                            dp.SecondValueDouble = 0;
                            dp.SecondValueString = "'GUID'";
                        }
                        else
                        {
                            DP.toJson(valuePropertyInfo.PropertyType, dp.DicListValTypeEnum, value
                                , out long valueInt, out double valueDouble, out string valueString);
                            dp.SecondValueInt = valueInt;
                            dp.SecondValueDouble = valueDouble;
                            dp.SecondValueString = valueString;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                // Built after the fields above are set. For an OcType that is neither List nor
                // Dictionary, dp's fields are used as passed.
                whereStr = dp.GetUpdateKey(dp);

                if (Open() == false)
                    return false;
                MySql.Data.MySqlClient.MySqlCommand dbCommand = new MySql.Data.MySqlClient.MySqlCommand("", dbConnection);
                // Returns true once the delete runs, whether or not any row matched.
                dbCommand.CommandText = string.Format("delete from {0} where {1};", tableName, whereStr);
                try
                {
                    int ret = dbCommand.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    Close();
                    return false;
                }
                Close();
                return true;
            }

        }

        #endregion

    }
}
