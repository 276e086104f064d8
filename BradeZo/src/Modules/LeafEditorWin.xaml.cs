/*
 * Builds a docked editor panel for Leaf scripts. On load it asks LeafDataStruct to rebuild its
 * metadata, turns enums, control members and global functions into completion lists, and writes
 * them as the JavaScript module Completer.js in the FrontEnd folder. It then fills the tree view
 * with the PagesDictionary and Samples folders. Double-clicking a file points the embedded WebView
 * at Editor.html on the local IP, with that file as a query parameter. Toolbar handlers add a
 * script folder with a generated import header, delete items, tie a folder to a Git project, open
 * help and refresh viewers. LeafItemContainer is a display node whose Type and Inner flag pick its
 * icon and colors.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MySqlX.XDevAPI.Relational;
using TreeViewFileExplorer.ShellClasses;
using System.Net.NetworkInformation;
using BradeZo.Viewer.View;
using BradeZo.Windows;
using System.Windows.Input;
using BradeZo.Model;
using Microsoft.Win32;
using ioFile = System.IO.File;
using System.Windows.Markup;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Animation;
using System.Drawing.Imaging;
using System.Windows.Media.Media3D;
using Microsoft.Web.WebView2;
using Microsoft.Web.WebView2.Core;
using System.Runtime.Intrinsics.X86;
using BradeZo.Modules.GitDir.Windows;

namespace BradeZo.Modules
{
    /// <summary>
    /// LeafEditorWin.xaml 的交互逻辑
    /// </summary>
    public partial class LeafEditorWin : DockUserControl
    {
        public string CurrentSelecttedFile { get; set; }
        /// <summary>
        /// Set from MainWindow.GetLocalIpAddress at the end of the Loaded handler and used as the
        /// host of every editor URL built on double-click.
        /// </summary>
        string ip = "";
        public bool HideSide { get; set; } = false;
        /// <summary>
        /// Last non-null tree selection. It stays set when the selection becomes null, because
        /// SelectedItemChanged returns early in that case.
        /// </summary>
        TreeViewFileExplorer.ShellClasses.ScriptFileSystemObjectInfo treeViewSelection = null;
        /// <summary>
        /// Root for user pages. It is created on load if missing, and it is the only root the tree
        /// is rebuilt with after an add or a remove. Double-click strips this prefix, so the editor
        /// receives a path relative to it.
        /// </summary>
        static string path = Associate.GetApplicationDirectory() + "\\views\\PagesDictionary";
        /// <summary>
        /// Samples root. It is shown only if it exists, and its files are passed to the editor by
        /// full path.
        /// </summary>
        static string sysPath = Associate.GetApplicationDirectory() + "\\views\\Samples";
        static string pathFrontEnd = Associate.GetApplicationDirectory() + "\\views\\FrontEnd";
        /// <summary>
        /// Runs on every load. It calls Dispose, SyntaxAnalysis and Load on LeafDataStruct in that
        /// order before reading its collections, then regenerates Completer.js, rebuilds the tree
        /// and focuses the WebView.
        /// </summary>
        private void DockUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LeafDataStruct.Instance.Dispose();
            LeafDataStruct.Instance.SyntaxAnalysis();
            LeafDataStruct.Instance.Load();

            // Outer object that ends up with three keys in this order: propertiesCompleters
            // (values per enum name), typeCompleters (members per control name) and
            // globalCompletions (top-level names). The text rewriting further down depends on this
            // order.
            JObject propertiesCompleters = new JObject();
            JObject typesCompleters = new JObject();
            // Each enum becomes an array of its keys stored under the enum name. JObject.Add
            // throws if two enums share a name.
            foreach (var enumInfo in LeafDataStruct.Instance.EnumInfos)
            {
                JArray propertiesCompleter = new JArray();
                foreach (var kv in enumInfo.KVs)
                {
                    JObject propertiesCompleterItem = new JObject();
                    // The comment is taken from the first KVExplainN entry whose Name equals the
                    // key. A key with no such entry gets an empty description and meta.
                    var targetParaInfo = enumInfo.KVExplainN.Where(x => x.Name == kv.Key).FirstOrDefault();
                    var descriptor = enumInfo.KVExplainN.Where(x => x.Name == kv.Key).Any() ? targetParaInfo.Comment : "";
                    propertiesCompleterItem.Add(new JProperty("discription", descriptor));
                    propertiesCompleterItem.Add(new JProperty("value", kv.Key));
                    propertiesCompleterItem.Add(new JProperty("meta", descriptor));
                    // Member entries score 100, below the 999 given to global entries, so global
                    // names rank higher when both match.
                    propertiesCompleterItem.Add(new JProperty("score", 100));
                    propertiesCompleter.Add(propertiesCompleterItem);
                }
                typesCompleters.Add(new JProperty(enumInfo.Name, propertiesCompleter));
            }
            propertiesCompleters.Add(new JProperty("propertiesCompleters", typesCompleters));
            // Reused for control members; the enum object is already attached to the outer object
            // under propertiesCompleters.
            typesCompleters = new JObject();
            foreach (var controlInfo in LeafDataStruct.Instance.ControlInfos)
            {
                JArray propertiesCompleter = new JArray();
                // Properties are added before functions, in one array under the control name. Meta
                // joins Comment and Type with a space, e.g. Comment "width" and Type "int" give
                // "width int".
                foreach (var property in controlInfo.Properties)
                {
                    JObject propertiesCompleterItem = new JObject();
                    propertiesCompleterItem.Add(new JProperty("discription", property.Explain));
                    propertiesCompleterItem.Add(new JProperty("value", property.Name));
                    propertiesCompleterItem.Add(new JProperty("meta", $"{property.Comment} {property.Type}"));
                    propertiesCompleterItem.Add(new JProperty("score", 100));
                    propertiesCompleter.Add(propertiesCompleterItem);
                }
                // Functions use their Declaration as meta, so the hint shows the full signature.
                foreach (var function in controlInfo.Functions)
                {
                    JObject propertiesCompleterItem = new JObject();
                    propertiesCompleterItem.Add(new JProperty("discription", function.Explain));
                    propertiesCompleterItem.Add(new JProperty("value", function.Name));
                    propertiesCompleterItem.Add(new JProperty("meta", function.Declaration));
                    propertiesCompleterItem.Add(new JProperty("score", 100));
                    propertiesCompleter.Add(propertiesCompleterItem);
                }
                typesCompleters.Add(new JProperty(controlInfo.Name, propertiesCompleter));
            }
            propertiesCompleters.Add(new JProperty("typeCompleters", typesCompleters));
            // Flat list of top-level names: every control, every enum not marked Inner, and every
            // global function.
            JArray globalCompletions = new JArray();
            foreach (var controlInfo in LeafDataStruct.Instance.ControlInfos)
            {
                JObject propertiesCompleterItem = new JObject();
                propertiesCompleterItem.Add(new JProperty("discription", controlInfo.Explain));
                // Meta is the first token of Explain's first line, split on commas, spaces, full
                // stops and their full-width forms. E.g. "Button, a clickable control" gives
                // "Button". A null Explain is read as empty, ReadLine returns null and meta
                // becomes "".
                var reader = new StringReader(controlInfo.Explain == null ? "" : controlInfo.Explain);
                var isA = reader.ReadLine()?.Split(new char[] { ',', ' ', '\r', '，', '。', '.' }, StringSplitOptions.RemoveEmptyEntries);
                propertiesCompleterItem.Add(new JProperty("value", controlInfo.Name));
                propertiesCompleterItem.Add(new JProperty("meta", isA != null && isA.Length > 0 ? isA[0] : ""));
                propertiesCompleterItem.Add(new JProperty("score", 999));
                globalCompletions.Add(propertiesCompleterItem);
            }
            foreach (var controlInfo in LeafDataStruct.Instance.EnumInfos)
            {
                // Inner enums still get their values in propertiesCompleters but are not offered
                // as global names.
                if (controlInfo.Inner)
                    continue;
                JObject propertiesCompleterItem = new JObject();
                propertiesCompleterItem.Add(new JProperty("discription", controlInfo.Explain));
                var reader = new StringReader(controlInfo.Explain == null ? "" : controlInfo.Explain);
                var isA = reader.ReadLine()?.Split(new char[] { ',', ' ', '\r', '，', '。', '.' }, StringSplitOptions.RemoveEmptyEntries);
                propertiesCompleterItem.Add(new JProperty("value", controlInfo.Name));
                propertiesCompleterItem.Add(new JProperty("meta", isA != null && isA.Length > 0 ? isA[0] : ""));
                propertiesCompleterItem.Add(new JProperty("score", 999));
                globalCompletions.Add(propertiesCompleterItem);
            }
            foreach (var controlInfo in LeafDataStruct.Instance.GlobalFunctionInfos)
            {
                JObject propertiesCompleterItem = new JObject();
                propertiesCompleterItem.Add(new JProperty("discription", controlInfo.Explain));
                var reader = new StringReader(controlInfo.Explain == null ? "" : controlInfo.Explain);
                var isA = reader.ReadLine()?.Split(new char[] { ',', ' ', '\r', '，', '。', '.' }, StringSplitOptions.RemoveEmptyEntries);
                propertiesCompleterItem.Add(new JProperty("value", controlInfo.Name));
                propertiesCompleterItem.Add(new JProperty("meta", isA != null && isA.Length > 0 ? isA[0] : ""));
                propertiesCompleterItem.Add(new JProperty("score", 999));
                globalCompletions.Add(propertiesCompleterItem);
            }
            propertiesCompleters.Add(new JProperty("globalCompletions", globalCompletions));
            // Converts the JSON to module text. ToString produces indented output with \r\n breaks
            // and a two-space indent, and the Replace patterns match exactly that layout. After
            // the outer braces are stripped, each top-level key becomes a var declaration. For
            // example, ",\r\n  \"typeCompleters\":" becomes ";\r\n\r\n  var typeCompleters = ".
            string s = propertiesCompleters.ToString();
            s = s.TrimStart(new char[] { '{' });
            s = s.TrimEnd(new char[] { '}' });
            s = s.Replace("\"propertiesCompleters\":", "var propertiesCompleters = ");
            s = s.Replace(",\r\n  \"typeCompleters\":", ";\r\n\r\n  var typeCompleters = ");
            s = s.Replace(",\r\n  \"globalCompletions\":", ";\r\n\r\n  var globalCompletions = ");
            // The export line names all three declarations so the editor page can import them.
            s += "\r\n\r\nexport {globalCompletions, typeCompleters, propertiesCompleters};\r\n";
            string filepath = pathFrontEnd + "\\" + $"Completer.js";
            // Overwrites Completer.js on each load. WriteAllText throws if the FrontEnd folder
            // does not exist.
            File.WriteAllText(filepath, s);

            ScriptFileSystemObjectInfo fso = null;
            treeView.Items.Clear();

            // The pages root is created when missing, so it is always listed first. sysPath is
            // never created and is simply skipped when absent.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            if (Directory.Exists(path))
            {
                fso = new ScriptFileSystemObjectInfo(new DirectoryInfo(path));
                // Shows the wait cursor while a node explores its children and restores the arrow
                // afterwards.
                fso.BeforeExplore += FileSystemObject_BeforeExplore;
                fso.AfterExplore += FileSystemObject_AfterExplore;
                fso.IsExpanded = true;
                treeView.Items.Add(fso);
            }
            if (Directory.Exists(sysPath))
            {
                fso = new ScriptFileSystemObjectInfo(new DirectoryInfo(sysPath));
                fso.BeforeExplore += FileSystemObject_BeforeExplore;
                fso.AfterExplore += FileSystemObject_AfterExplore;
                fso.IsExpanded = true;
                treeView.Items.Add(fso);
            }
            ip = MainWindow.GetLocalIpAddress();
            // Gives the WebView both logical and keyboard focus so key presses reach the editor
            // page.
            webView.Focus();
            Keyboard.Focus(webView);
        }
        private void FileSystemObject_BeforeExplore(object sender, EventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
        }
        private void FileSystemObject_AfterExplore(object sender, EventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        /// <summary>
        /// Only files are opened; folders return at once. For a file under path, e.g.
        /// ...\PagesDictionary\Demo\Demo.js, the query becomes fileName=\Demo\Demo.js. Files under
        /// sysPath are sent by full path, and files under neither root do nothing. The test is
        /// Contains, not a prefix match.
        /// </summary>
        private void treeView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (treeViewSelection == null) return;
            if (Directory.Exists(treeViewSelection.FileSystemInfo.FullName))
            {
                return;
            }
            else
            {
                if (treeViewSelection.FileSystemInfo.FullName.Contains(path))
                {
                    var fileParam = treeViewSelection.FileSystemInfo.FullName.Replace(path, "");
                    webView.Source = new Uri($"http://{ip}:10001/FrontEnd/Editor.html?fileName={fileParam}");
                }
                else if (treeViewSelection.FileSystemInfo.FullName.Contains(sysPath))
                {
                    var fileParam = treeViewSelection.FileSystemInfo.FullName;
                    webView.Source = new Uri($"http://{ip}:10001/FrontEnd/Editor.html?fileName={fileParam}");

                }

            }
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A null selection leaves treeViewSelection as it was.
            if (treeView.SelectedItem == null) return;
            treeViewSelection = treeView.SelectedItem as ScriptFileSystemObjectInfo;
        }

        private void DockUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public LeafEditorWin()
        {
            InitializeComponent();
            // Hands the DockUserControl Init the mapped title text along with the MainGrid and
            // controlBar elements. The panel is then made not topmost, transparent and docked at
            // the bottom.
            Init(ModeEnum.Control, false, 1024, 800, CoreHelper.Map("灵风2编辑器"), "&#xe708;", MainGrid, controlBar);
            this.TopMost = false;
            Transparent = true;
            this.EmbeddedMode = EmbeddedModeEnum.BottomDock;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passes left-button presses on the border to the base class's
            // MouseLeftButtonDownProcess.
            MouseLeftButtonDownProcess(sender, e);
        }
        /// <summary>
        /// Walks the tree depth-first, setting the folder, then each of its files, then each
        /// subfolder to FileAttributes.Normal. This clears read-only flags so the recursive
        /// Directory.Delete can remove everything. A null argument does nothing.
        /// </summary>
        private void ClearReadOnly(DirectoryInfo parentDirectory)
        {
            if (parentDirectory != null)
            {
                parentDirectory.Attributes = FileAttributes.Normal;
                foreach (FileInfo file in parentDirectory.GetFiles())
                {
                    file.Attributes = FileAttributes.Normal;
                }
                foreach (DirectoryInfo subDirectory in parentDirectory.GetDirectories())
                {
                    ClearReadOnly(subDirectory);
                }
            }
        }
        /// <summary>
        /// After confirmation, deletes the selected folder recursively or the selected file. The
        /// WebView is blanked first so the deleted item is no longer shown. Folder deletion errors
        /// are caught and ignored, while file deletion errors propagate. Either way the tree is
        /// rebuilt holding only the path root.
        /// </summary>
        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (treeView.SelectedItem == null) return;
            if (MessageBox.Show(CoreHelper.Map("M请问确认删除嘛无法恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            // Taken from treeViewSelection, the last selected node, while the null check above
            // uses treeView.SelectedItem.
            var p = treeViewSelection.FileSystemInfo.FullName;
            if (Directory.Exists(p))
            {
                webView.Source = new Uri("about:blank");
                try
                {
                    DirectoryInfo rootDir = new DirectoryInfo(p);
                    ClearReadOnly(rootDir);
                    Directory.Delete(p, true);
                }
                catch { }
                ScriptFileSystemObjectInfo fso = null;
                treeView.Items.Clear();
                if (Directory.Exists(path))
                {
                    fso = new ScriptFileSystemObjectInfo(new DirectoryInfo(path));
                    fso.BeforeExplore += FileSystemObject_BeforeExplore;
                    fso.AfterExplore += FileSystemObject_AfterExplore;
                    fso.IsExpanded = true;
                    treeView.Items.Add(fso);
                }
            }
            else if (ioFile.Exists(p))
            {
                webView.Source = new Uri("about:blank");
                File.Delete(p);
                ScriptFileSystemObjectInfo fso = null;
                treeView.Items.Clear();
                if (Directory.Exists(path))
                {
                    fso = new ScriptFileSystemObjectInfo(new DirectoryInfo(path));
                    fso.BeforeExplore += FileSystemObject_BeforeExplore;
                    fso.AfterExplore += FileSystemObject_AfterExplore;
                    fso.IsExpanded = true;
                    treeView.Items.Add(fso);
                }
            }
        }
        /// <summary>
        /// Asks for a name (default NoFilename.js), creates a folder under path named after it
        /// without extension, and writes the script inside. E.g. "Report" gives Report\Report.js,
        /// and "a.b" gives a\a.b.js. If the folder already exists, nothing is written.
        /// </summary>
        private void Btn_AddNew_Click(object sender, RoutedEventArgs e)
        {
            ScriptEditor.AddFileFrm add = new ScriptEditor.AddFileFrm();
            add.FileName = "NoFilename.js";
            add.ShowDialog();
            var dirN = Path.GetFileNameWithoutExtension(add.FileName);
            if (!Directory.Exists(path + "\\" + dirN))
            {
                Directory.CreateDirectory(path + "\\" + dirN);
                if (!add.FileName.EndsWith(".js")) add.FileName = add.FileName + ".js";
                string relativePath = dirN + "\\" + add.FileName;
                // Depth counts backslashes in relativePath. With folder\file it is 1, so backPath
                // is "../" and each import gains one extra parent level.
                int depth = relativePath.Where(x => x == '\\').Count();
                string backPath = "";
                for (int i = 0; i < depth; i++)
                {
                    backPath += "../";
                }
                string importHeader = "/***\r\nimport '../JavaScript/bootstrap.bundle.min.js';\r\nimport '../JavaScript/bootstrap-select/bootstrap-select.min.js';\r\nimport '../Resources/Css/bootstrap_table/bootstrap-table.min.js';\r\nimport '../JavaScript/clone/clone.js';\r\nimport '../JavaScript/chartjs/chartjs.js';\r\nimport '../JavaScript/chartjs/chartjs-adapter-date-fns.bundle.min.js';\r\nimport '../JavaScript/chartjs/chartjs-plugin-zoom.min.js';\r\nimport '../JavaScript/chartjs/hammer.min.js';\r\nimport '../JavaScript/Leaf.js';\r\nimport '../JavaScript/ElementQueries.js';\r\nimport '../JavaScript/DefaultTheme.js';\r\nimport '../JavaScript/datetimepicker/moment-with-locales.min.js';\r\nimport '../JavaScript/datetimepicker/bootstrap-datetimepicker.min.js';\r\nimport '../JavaScript/dayjs.min.js';\r\nimport '../JavaScript/relativeTime.js';\r\nimport '../JavaScript/duration.js';\r\nimport '../JavaScript/fileinput/fileinput.js';\r\nimport '../JavaScript/fileinput/zh.js';\r\nimport '../Resources/Plugins/dtree/layui/layui.all.js';\r\n\r\nimport '../Resources/IconFont/website/iconfont_if10.css';\r\nimport '../Resources/Css/bootstrap2.css';\r\nimport '../Resources/Css/bootstrap-select.min.css';\r\nimport '../Resources/Css/commonPage.css';\r\nimport '../Resources/Css/bootstrap_table/bootstrap-table.min.css';\r\nimport '../Resources/Css/bootstrap_table/bootstrap-table-jumpto.css';\r\nimport '../Resources/Css/bootstrap-datetimepicker.min.css';\r\nimport '../Resources/Plugins/fileinput/fileinput.css';\r\nimport '../Resources/Plugins/dtree/layui/css/layui.css';\r\n***/";
                var lines = importHeader.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
                List<string> ls = new List<string>();
                foreach (var line in lines)
                {
                    if (line.Contains("import"))
                    {
                        // The insert goes just after the opening quote, in front of the existing
                        // "../". With one backslash in relativePath, "import '../JavaScript/Leaf.js';"
                        // becomes "import '../../JavaScript/Leaf.js';".
                        int insertIndex = line.IndexOf(" '../") + 2;
                        string importLine = line.Insert(insertIndex, backPath);
                        ls.Add(importLine);
                    }
                }
                string scriptText = ($"//{add.FileName}\r\n/***\r\n" + string.Join("\r\n", ls) + "\r\n***/\r\n\r\n");
                File.WriteAllText(path + "\\" + relativePath, scriptText);
                ScriptFileSystemObjectInfo fso = null;
                treeView.Items.Clear();
                if (Directory.Exists(path))
                {
                    fso = new ScriptFileSystemObjectInfo(new DirectoryInfo(path));
                    fso.BeforeExplore += FileSystemObject_BeforeExplore;
                    fso.AfterExplore += FileSystemObject_AfterExplore;
                    fso.IsExpanded = true;
                    treeView.Items.Add(fso);
                }
            }
        }

        private void webView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            webView.Focus();
            Keyboard.Focus(webView);
        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Toggles the side panel: hiding narrows SideGrid's first column to 16 and collapses
            // Tree, while showing restores 250 and makes Tree visible. It starts shown because
            // HideSide defaults to false.
            HideSide = !HideSide;
            if (HideSide)
            {
                SideGrid.ColumnDefinitions[0].Width = new GridLength(16);
                Tree.Visibility = Visibility.Collapsed;
            }
            else
            {
                SideGrid.ColumnDefinitions[0].Width = new GridLength(250);
                Tree.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Needs a selected item without a .git subfolder. The name without extension is used as
        /// the project name and as the start of the description.
        /// </summary>
        private void Btn_CreateGitProj_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewSelection?.FileSystemInfo == null)
                return;
            if (Directory.Exists(treeViewSelection.FileSystemInfo.FullName + "\\.git"))
            {
                MessageBox.Show(CoreHelper.Map("已包含Git文件夹"), CoreHelper.Map("警告"));
                return;
            }
            var p = Path.GetFileNameWithoutExtension(treeViewSelection.FileSystemInfo.FullName);
            // The message box runs on a separate thread, so the handler does not wait for it to be
            // closed before calling CreateProject.
            Thread thread = new Thread(() =>
            {
                MessageBox.Show(CoreHelper.Map("开始新建项目配置"), CoreHelper.Map("警告"));
            });
            thread.Start();

            GitDir.git.Instance.CreateProject(p, () =>
            {

            }, p + CoreHelper.Map("脚本项目"), true, "private");
            // Called right after CreateProject returns, linking the project name to the selected
            // folder's full path; both callbacks are empty.
            GitDir.git.Instance.SetProjectPath(p, treeViewSelection.FileSystemInfo.FullName, () =>
            {

            });
        }
        /// <summary>
        /// Opens a GitConfig window for the selected item, using the same extension-less name that
        /// Btn_CreateGitProj_Click gives the project.
        /// </summary>
        private void Btn_OpenGit_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewSelection?.FileSystemInfo == null)
                return;
            var p = Path.GetFileNameWithoutExtension(treeViewSelection.FileSystemInfo.FullName);
            GitConfig gc = new GitConfig();
            if (string.IsNullOrEmpty(p))
                p = Path.GetFileNameWithoutExtension(treeViewSelection.FileSystemInfo.FullName);
            gc.SpecialProjectName = p;
            gc.Show();
        }
        /// <summary>
        /// Reuses the help window recorded in Global.Instance.LeafHelperWin by activating it. Only
        /// when none is recorded does it create and show a new one.
        /// </summary>
        private void Btn_Helper(object sender, RoutedEventArgs e)
        {
            if (Global.Instance.LeafHelperWin != null)
            {
                Global.Instance.LeafHelperWin.Activate();
                return;
            }
            LeafHelperWin win = new LeafHelperWin();
            win.Show();
        }
        /// <summary>
        /// Clears the main window's web cache, refreshes it, then calls Refresh on every
        /// user-defined window viewer.
        /// </summary>
        private void Btn_Compile_Click(object sender, RoutedEventArgs e)
        {
            Global.MainWin.Web_ClearCache_Click(null, null);
            Global.MainWin.Web_Refresh_Click(null, null);
            API.UserDefineWindowViewers.Foreach((viewer) =>
            {
                viewer.Refresh();
            });
        }
    }
    /// <summary>
    /// Tree node for Leaf items. Type chooses the icon glyph and icon color, Inner chooses the name
    /// color, and Members holds the child nodes.
    /// </summary>
    public class LeafItemContainer
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public object Object { get; set; }
        public bool Inner { get; set; }
        public bool InheritFlag { get; set; }
        public LeafItemTypeEnum Type { get; set; }
        /// <summary>
        /// Static brushes shared by all instances: one per item type, a fallback, and name colors
        /// for normal and inner items.
        /// </summary>
        static System.Windows.Media.Brush PropertyColor { get; set; } = CoreHelper.ToBrush("#a25bb5");
        static System.Windows.Media.Brush FunctionColor { get; set; } = CoreHelper.ToBrush("#5061b5");
        static System.Windows.Media.Brush EnumColor { get; set; } = CoreHelper.ToBrush("#65b5ad");
        static System.Windows.Media.Brush ControlColor { get; set; } = CoreHelper.ToBrush("#b59440");
        static System.Windows.Media.Brush NormalColor { get; set; } = CoreHelper.ToBrush("#A8A8A8");
        static System.Windows.Media.Brush NormalNameColor { get; set; } = CoreHelper.ToBrush("#F0F0F0");
        static System.Windows.Media.Brush InnerNameColor { get; set; } = CoreHelper.ToBrush("#60F0F0F0");
        public System.Windows.Media.Brush NameColor { get => Inner ? InnerNameColor : NormalNameColor; }
        /// <summary>
        /// Property, Function, Enum and Control each map to their own glyph; any other Type falls
        /// back to a default glyph.
        /// </summary>
        public string IconText
        {
            get
            {
                if (Type == LeafItemTypeEnum.Property)
                    return "\ue751";
                else if (Type == LeafItemTypeEnum.Function)
                    return "\ue63c";
                else if (Type == LeafItemTypeEnum.Enum)
                    return "\ue676";
                else if (Type == LeafItemTypeEnum.Control)
                    return "\ue6f2";
                else return "\ue64e";
            }
        }
        /// <summary>
        /// Uses the same Type mapping as IconText; any other Type gets NormalColor.
        /// </summary>
        public System.Windows.Media.Brush IconColor
        {
            get
            {
                if (Type == LeafItemTypeEnum.Property)
                    return PropertyColor;
                else if (Type == LeafItemTypeEnum.Function)
                    return FunctionColor;
                else if (Type == LeafItemTypeEnum.Enum)
                    return EnumColor;
                else if (Type == LeafItemTypeEnum.Control)
                    return ControlColor;
                else return NormalColor;
            }
        }
        /// <summary>
        /// Child nodes, created empty for each instance.
        /// </summary>
        public Model.Global.SafeListObserverable<LeafItemContainer> Members { get; set; } = new Model.Global.SafeListObserverable<LeafItemContainer>();
    }
}
