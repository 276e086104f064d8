using System.Collections.Concurrent;
using System.Data.SQLite;
using System.IO;
using static BradeZo.Model.Global;

namespace BradeZo
{
    /// <summary>
    /// The devices that join the shell from outside. Drones holds the drones that scripts add
    /// (nothing else in the shell adds one); HttpServer.StaticTask stores their auto-saved process variables.
    /// </summary>
    public class Interface
    {
        public static Interface Instance { get; } = new Interface();

        public DroneCollection Drones { get; } = new DroneCollection();
    }

    public class DroneCollection
    {
        /// <summary>The drones that are working now.</summary>
        public SafeList<IDrone> Actives { get; } = new SafeList<IDrone>();
    }

    public interface IDrone
    {
        /// <summary>The drone's code, under which its records are stored.</summary>
        string Code { get; }

        ProcessVariables PV { get; }
    }

    /// <summary>A drone's process variables by name.</summary>
    public class ProcessVariables
    {
        public ConcurrentDictionary<string, ProcessVariable> Variables { get; } = new ConcurrentDictionary<string, ProcessVariable>();
    }

    public class ProcessVariable
    {
        public object Value { get; set; }
        /// <summary>Whether the value is written to the map server's database every cycle.</summary>
        public bool AutoSaveDB { get; set; }
        public DateTime ModifyTime { get; set; }
        public DateTime UpdateTime { get; set; }
    }

    /// <summary>The map server's record of process values: table PV of DataBase\MapServer.db in the application folder.</summary>
    public static class MapServer
    {
        private static readonly object lockDb = new object();

        public static void Insert(string code, string category, string source, string name, string value, DateTime modifyTime, DateTime updateTime)
        {
            lock (lockDb)
            {
                string dir = Associate.GetApplicationDirectory() + "\\DataBase";
                Directory.CreateDirectory(dir);
                using var conn = new SQLiteConnection($"Data Source={dir}\\MapServer.db");
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS PV (Code TEXT, Category TEXT, Source TEXT, Name TEXT, Value TEXT, ModifyTime TEXT, UpdateTime TEXT);" +
                    "INSERT INTO PV VALUES (@code, @category, @source, @name, @value, @modifyTime, @updateTime);";
                cmd.Parameters.AddWithValue("@code", code);
                cmd.Parameters.AddWithValue("@category", category);
                cmd.Parameters.AddWithValue("@source", source);
                cmd.Parameters.AddWithValue("@name", name);
                cmd.Parameters.AddWithValue("@value", value);
                cmd.Parameters.AddWithValue("@modifyTime", modifyTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                cmd.Parameters.AddWithValue("@updateTime", updateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                cmd.ExecuteNonQuery();
            }
        }
    }
}
