using BradeZo.Windows;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using System.Windows;

namespace BradeZo.Model
{
    /// <summary>
    /// The shell's session state: the open project, the dock sides, the console, the windows that
    /// are open, and one slot per managed window type that MainWindow.ShowWindow fills and
    /// GetFrmFromType reads.
    /// </summary>
    public class DataModel
    {
        /// <summary>
        /// The single shared instance; its constructor reads local.cfg once, when the class is
        /// first used.
        /// </summary>
        public static DataModel model = new DataModel();

        public static MainWindow mainWin;

        /// <summary>The window slots: every property whose type is a Window or an IDockItem.</summary>
        public static List<PropertyInfo> ManageWindowsPropertiesList { get; } = typeof(DataModel).GetProperties()
            .Where(x => typeof(Window).IsAssignableFrom(x.PropertyType) || typeof(IDockItem).IsAssignableFrom(x.PropertyType)).ToList();

        public enum ConsoleModeEnum
        {
            /// <summary>跟踪: every line is appended.</summary>
            Console_Stream,
            /// <summary>监视: one row per channel, updated in place.</summary>
            Console_Watch,
        }

        /// <summary>The settings kept in local.cfg of the application folder.</summary>
        public class LocalConfig
        {
            public string ScriptFont { get; set; } = "";
        }

        public DataModel()
        {
            // A missing, unreadable or malformed file, or a file holding JSON null, leaves the
            // default LocalConfig in place.
            try
            {
                string path = Associate.GetApplicationDirectory() + "\\local.cfg";
                if (File.Exists(path))
                    LocalConfigInfo = JsonConvert.DeserializeObject<LocalConfig>(File.ReadAllText(path)) ?? LocalConfigInfo;
            }
            catch
            {
            }
        }

        #region 工程
        public string ProjectName { get; set; } = "";
        public bool IsOpenedProject { get; set; }
        public string LowCodeFileSavePath { get; set; }
        public LocalConfig LocalConfigInfo { get; set; } = new LocalConfig();
        #endregion

        #region 停靠
        public bool DockLeftShow { get; set; }
        public bool DockRightShow { get; set; }
        public bool DockBottomShow { get; set; }
        public double DockLeftSize { get; set; } = 300;
        public double DockRightSize { get; set; } = 300;
        public double DockBottomSize { get; set; } = 250;
        #endregion

        #region 控制台
        public ConsoleModeEnum ConsoleMode { get; set; } = ConsoleModeEnum.Console_Stream;
        public bool StopTrace { get; set; }
        public bool ConsoleAutoScrollFlag { get; set; } = true;
        public List<BradeZo.PublicAPI.Tools.ConsoleTextInfo> ConsoleTextInfoList { get; } = new List<BradeZo.PublicAPI.Tools.ConsoleTextInfo>();

        /// <summary>The channels (entry Idx as text) that the console watches.</summary>
        public List<string> ConsoleFilterIdxList { get; } = new List<string>();

        /// <summary>
        /// The filter list holds no duplicates. All three list methods lock the list itself, so a
        /// reader that locks it never sees a half-done change.
        /// </summary>
        public void ConsoleFilterIdxListAdd(string idx)
        {
            lock (ConsoleFilterIdxList)
                if (!ConsoleFilterIdxList.Contains(idx)) ConsoleFilterIdxList.Add(idx);
        }

        public void ConsoleFilterIdxListRemove(string idx)
        {
            lock (ConsoleFilterIdxList) ConsoleFilterIdxList.Remove(idx);
        }

        public void ConsoleFilterIdxListClear()
        {
            lock (ConsoleFilterIdxList) ConsoleFilterIdxList.Clear();
        }
        #endregion

        #region 窗口
        private readonly List<Window> openedWindows = new List<Window>();

        public void OpenedWindowsAdd(Window win)
        {
            // Null windows and windows already tracked are ignored.
            if (win != null && !openedWindows.Contains(win)) openedWindows.Add(win);
        }

        public void OpenedWindowsRemove(Window win)
        {
            openedWindows.Remove(win);
        }

        /// <summary>
        /// Any property whose type is a Window or an IDockItem becomes a slot in
        /// ManageWindowsPropertiesList on its own.
        /// </summary>
        public BradeZo.View.Task.TaskViewer TaskViewer { get; set; }
        public BradeZo.Modules.UConsole.ConsoleCtrl ConsoleCtrl { get; set; }
        public BradeZo.Modules.Authority.AuthorityEditFrm AuthorityEditFrm { get; set; }
        public BradeZo.Modules.WarningViewer WarningViewer { get; set; }
        public BradeZo.Modules.LeafEditorWin LeafEditorWin { get; set; }
        public BradeZo.Modules.Information.Viewer.DeviceStatusViewer DeviceStatusViewer { get; set; }
        public BradeZo.Modules.ScriptEditor.ScriptEditor ScriptEditor { get; set; }
        public BradeZo.Modules.ScriptEditor.ReferenceImportFrm ReferenceImportFrm { get; set; }
        public BradeZo.Modules.ScriptEditor.EditorProjectConfig EditorProjectConfig { get; set; }
        #endregion
    }
}
