/*
 * Shows each directory in the static ScriptPaths list as an expanded root of a file tree, and lets
 * the user open, add, rename and delete script files and create or edit project configs. Selecting
 * a node stores it in treeViewSelection and passes the project name, which is the first folder
 * below a root, to the attached EditorEntity. Project paths come from GetProjectPathFromFileName,
 * which always yields the first root. Selecting a root node records it in the shared
 * currentSelecttedRootPath, and creating a new project depends on that.
 */
using Debugger.Modules.Configs;
using Debugger.Viewer.Editor.Base;
using Debugger.Viewer.View;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TreeViewFileExplorer.ShellClasses;

namespace Debugger.Modules.ScriptEditor
{
    /// <summary>
    /// ScriptTreeView.xaml 的交互逻辑
    /// </summary>
    public partial class ScriptTreeView : UserControl
    {
        /// <summary>
        /// Shared by every instance and read by the constructor, so it must be filled before the
        /// control is created. With the empty default the tree stays empty.
        /// </summary>
        public static string[] ScriptPaths { get; set; }=new string[] { };
        public ScriptTreeView()
        {
            InitializeComponent();
            RefreshTreeView();
        }

        public ScriptEditor Editor { get; set; }
        public EditorEntity ScriptEditor { get; set; }
        private void treeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (treeViewSelection == null) return;
            // Does nothing when no EditorEntity is attached.
            ScriptEditor?.OpenSelecttedFile(treeViewSelection);
        }

        /// <summary>
        /// Set only in treeView_SelectedItemChanged. It is null when the selected item is not a
        /// ScriptFileSystemObjectInfo, and it still points at the old node after RefreshTreeView
        /// rebuilds the tree.
        /// </summary>
        ScriptFileSystemObjectInfo treeViewSelection = null;
    

        /// <summary>
        /// The config window is opened before loading, so it is closed again when LoadConfig
        /// returns null. Changes are saved and the tree rebuilt only when the window closes with
        /// Yes.
        /// </summary>
        private void MI_EditConfig(object sender, RoutedEventArgs e)
        {
            if (treeView.SelectedItem == null) return;
            var win = Model.DataModel.mainWin.ShowWindow<EditorProjectConfig>() as EditorProjectConfig;
            var path = treeViewSelection.FileSystemInfo.FullName;
            var projPath = GetProjectPathFromFileName(path);


            // The config is loaded from the first root, whatever node is selected. The callback
            // rebuilds the tree.
            win.ProjectConfig = CodeCompiler.LoadConfig(projPath,true, () =>
              {
                  RefreshTreeView();
              });
            if (win.ProjectConfig == null)
            {
                Model.DataModel.mainWin.CloseWindow<EditorProjectConfig>();
                return;
            }
          
            win.Init();
            win.DockItemCloseEvent += delegate (object a, EventArgs d)
            {
                if (win.CloseType == Windows.DockUserControl.CloseTypeEnum.Yes)
                {
                    win.ProjectConfig.Save();
                    RefreshTreeView();
                }
            };
        }

        /// <summary>
        /// Opens Explorer only when the stored project path names an existing directory. Any
        /// failure to start the process is ignored.
        /// </summary>
        private void MI_OpenDir(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(currentSelecttedProjectPath))
            {
                try
                {
                    System.Diagnostics.Process.Start("explorer.exe", currentSelecttedProjectPath);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Creates an empty NewFileN.cs in the first root, using the smallest N not yet taken by a
        /// top-level file, compared case-insensitively. With NewFile1.cs and newfile2.CS present, N
        /// runs 1, 2, 3, and NewFile3.cs is made.
        /// </summary>
        private void MI_AddFile(object sender, RoutedEventArgs e)
        {
            if (treeViewSelection == null) return;
            var path = treeViewSelection.FileSystemInfo.FullName;
            var projPath = GetProjectPathFromFileName(path);
            if (!Directory.Exists(projPath)) return;
            string[] array2 = Directory.GetFiles(projPath, "*.*", SearchOption.TopDirectoryOnly);

            int cnt = 1;
            var name = "";
            while (true)
            {
                name = $"NewFile{cnt}.cs";
                if (array2.Where(x => Path.GetFileName(x).ToLower() == name.ToLower()).Count() > 0)
                    cnt++;
                else
                    break;
            }
            var newfilepath = projPath + "\\" + name;
            using (FileStream fileStream = new FileStream(newfilepath, FileMode.Create))
            {
                fileStream.Flush();
            }
            RefreshTreeView();
        }

        /// <summary>
        /// Only files inside a folder below a root get deleted. For root C:\S, the path
        /// C:\S\Proj\a.cs gives the segment Proj and passes. C:\S\Proj gives Proj and ends with it,
        /// so it is skipped, as is C:\S\a.cs, which gives a.cs. Paths under no root give an empty
        /// segment and are skipped.
        /// </summary>
        private void MI_DeleteFile(object sender, RoutedEventArgs e)
        {
            if (treeViewSelection == null) return;
            var path = treeViewSelection.FileSystemInfo.FullName;
            var projPath = GetDirtoryNameFromFileName(path);
            if (projPath != "")
            {
                var projPath2 = GetProjectPathFromFileName(path);
                if (!path.EndsWith(projPath))//欲删除的是文件非目录
                {
                    // Stops if the first root is missing or the selected path is itself a
                    // directory.
                    if (!Directory.Exists(projPath2) || Directory.Exists(path)) return;
                    if (MessageBox.Show(CoreHelper.Map("确定要删除该文件嘛请注意不可恢复"), CoreHelper.Map("严重警告"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                       File.Delete(path);
                        RefreshTreeView();
                    }
                }
            }
        }


        /// <summary>
        /// Uses the same file-inside-a-project-folder test as deletion. The new name comes from a
        /// modal RenameFileViewer prefilled with the current file name and is read back after it
        /// closes.
        /// </summary>
        private void MI_Rename(object sender, RoutedEventArgs e)
        {
            if (treeViewSelection == null) return;
            var path = treeViewSelection.FileSystemInfo.FullName;
            var projPath = GetDirtoryNameFromFileName(path);
            if (projPath != "")
            {
                var projPath2 = GetProjectPathFromFileName(path);
                if (!path.EndsWith(projPath))//欲重命名的是文件非目录
                {
                    if (!Directory.Exists(projPath2) || Directory.Exists(path)) return;
                    var v0 = new RenameFileViewer();
                    v0.Name = Path.GetFileName(path) ;
                    v0.ShowDialog();
                    var name = v0.Name;

                    string[] array2 = Directory.GetFiles(projPath2, "*.*", SearchOption.TopDirectoryOnly);

                    // Rejects the name when another top-level file of the first root already has
                    // it, ignoring case. The file's own name is excluded, so changing only its
                    // case passes.
                    if (array2.Where(x => Path.GetFileName(x) != Path.GetFileName(path) && Path.GetFileName(x).ToLower() == name?.ToLower()).Count() > 0)
                    {
                        MessageBox.Show(CoreHelper.Map("文件名重复重命名无效"));
                        return;
                    }

                    if (path != projPath2 + "\\" + v0.Name)
                    {
                        File.Move(path, projPath2 + "\\" + v0.Name);
                        RefreshTreeView();
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search below parent for the first node whose FullName equals path exactly,
        /// with case counted. Returns null when nothing matches.
        /// </summary>
        public ScriptFileSystemObjectInfo GetFileSystemObjFromPath(ScriptFileSystemObjectInfo parent, string path)
        {
            foreach (ScriptFileSystemObjectInfo FileSystemItem in parent.Children)
            {
                if (FileSystemItem != null)
                {
                    var type = (ScriptFileSystemObjectInfo)FileSystemItem;

                    if (type.FileSystemInfo != null && type.FileSystemInfo.FullName == path)
                        return type;
                    if (type.Children != null && type.Children.Count > 0)
                    {
                        var p = GetFileSystemObjFromPath(type, path);
                        if (p != null)
                            return p;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the same search from each top-level tree item, skipping items of other types.
        /// Returns null for an empty tree.
        /// </summary>
        public ScriptFileSystemObjectInfo GetFileSystemObjFromPath(string path)
        {
            if (treeView.Items == null || treeView.Items.Count == 0)
            {
                return null;
            }
            foreach (var child in treeView.Items)
            {
                if (child is ScriptFileSystemObjectInfo)
                {
                    var type = (ScriptFileSystemObjectInfo)child;
                    if (type.FileSystemInfo.FullName == path)
                        return type;
                    if (type.Children != null && type.Children.Count > 0)
                    {
                        var p = GetFileSystemObjFromPath(type, path);
                        if (p != null)
                            return p;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Discards every node and builds one new root node per ScriptPaths entry, creating missing
        /// directories first. Earlier node references and the selection therefore go stale.
        /// </summary>
        public void RefreshTreeView()
        {
            ScriptFileSystemObjectInfo fso = null;
            treeView.Items.Clear();
            foreach (var path in ScriptPaths)
            {
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);

                if (Directory.Exists(path))
                {
                    fso = new ScriptFileSystemObjectInfo(new DirectoryInfo(path));
                    fso.BeforeExplore += new EventHandler(FileSystemObject_BeforeExplore);
                    fso.AfterExplore += new EventHandler(FileSystemObject_AfterExplore);
                    fso.IsExpanded = true;
                    treeView.Items.Add(fso);
                }

            }
        }
        private void FileSystemObject_AfterExplore(object sender, EventArgs e)
        {
            RefreshLabelRunStatus();
            Cursor = Cursors.Arrow;
        }

        private static string currentSelecttedProjectPath = "";
        private static string currentSelecttedRootPath = "";

        /// <summary>
        /// Returns the first folder or file name below the first root found anywhere in filename,
        /// or an empty string. For root C:\App\script and C:\App\script\Demo\script.cs, the text
        /// after the root and its separator is Demo\script.cs, which is cut at the next backslash
        /// to Demo. When filename equals a root, that root is stored in currentSelecttedRootPath
        /// and the search continues.
        /// </summary>
        public static string GetDirtoryNameFromFileName(string filename)
        {

            foreach (var rootPath in ScriptPaths)
            {
                var t = rootPath;
                int idx = -1;
                idx=filename.IndexOf(t);
                if (filename.IndexOf(t) != -1)
                {
                    if (filename.Length > rootPath.Length)
                    {
                        var str = filename.Substring(rootPath.Length + 1);

                        if (str.Contains("\\"))
                        {
                            idx = str.IndexOf("\\");
                            str = str.Substring(0, idx);
                        }
                       
                        return str;
                    }
                    else if(filename.Length==rootPath.Length)
                    {
                        currentSelecttedRootPath = rootPath;
                    }
                }
                      
            }

            return "";
        }
        /// <summary>
        /// Ignores filename and returns the first root, or null when ScriptPaths is empty.
        /// </summary>
        public static string GetProjectPathFromFileName(string filename)
        {
            return ScriptPaths.FirstOrDefault();
        }
        /// <summary>
        /// Looks up each top-level folder of the script, CommuScript and InitScript directories
        /// under the application folder, running a full depth-first tree search for each one. For
        /// every folder found, it computes the project name and path.
        /// </summary>
        public void RefreshLabelRunStatus()
        {
            string name = "";
            string projpath = "";
            string[] projectTypes = new string[] { "script", "CommuScript", "InitScript" };

            foreach (var type in projectTypes)
            {
                if (Directory.Exists(Associate.GetApplicationDirectory() + "\\" + type))
                {
                    string[] array = Directory.GetDirectories(Associate.GetApplicationDirectory() + "\\" + type, "*", SearchOption.TopDirectoryOnly);
                    foreach (string path in array)
                    {
                        var item = GetFileSystemObjFromPath(path);
                        if (item != null)
                        {
                            name = GetDirtoryNameFromFileName(path);
                            projpath = GetProjectPathFromFileName(path);
                        }
                    }
                }
            }
        }

        private void FileSystemObject_BeforeExplore(object sender, EventArgs e)
        {
            Cursor = Cursors.Wait;
        }

        /// <summary>
        /// Selecting a root node itself yields an empty project name and, through
        /// GetDirtoryNameFromFileName, makes that root the target for Btn_AddNew_Click.
        /// </summary>
        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (treeView.SelectedItem == null) return;
            treeViewSelection = treeView.SelectedItem as ScriptFileSystemObjectInfo;

            var projName = GetDirtoryNameFromFileName(treeViewSelection.FileSystemInfo.FullName);
            var projPath = GetProjectPathFromFileName(treeViewSelection.FileSystemInfo.FullName);
            ScriptEditor?.SelectProjectChanged(projName, projPath);
            TB_CurrentProj.Text = projName;
        }

        /// <summary>
        /// Same flow as the config menu item, except that a failed load leaves the config window
        /// open.
        /// </summary>
        private void Btn_Config_Click(object sender, RoutedEventArgs e)
        {
            if (treeView.SelectedItem == null) return;
            var win = Model.DataModel.mainWin.ShowWindow<EditorProjectConfig>() as EditorProjectConfig;
            var path = treeViewSelection.FileSystemInfo.FullName;
            var projPath = GetProjectPathFromFileName(path);

            win.ProjectConfig = CodeCompiler.LoadConfig(projPath, true, () =>
             {
                 RefreshTreeView();
             });
            if (win.ProjectConfig == null) return;
            win.Init();
            win.DockItemCloseEvent += delegate (object a, EventArgs d)
            {
                if (win.CloseType == Windows.DockUserControl.CloseTypeEnum.Yes)
                {
                    win.ProjectConfig.Save();
                    RefreshTreeView();
                }
            };
        }

        /// <summary>
        /// Opens the config window with a new blank config. The project folder is created only on a
        /// Yes close, and only after a root node has been selected at some point. If a folder with
        /// that name already exists, the close does nothing.
        /// </summary>
        private void Btn_AddNew_Click(object sender, RoutedEventArgs e)
        {
            if (treeView.SelectedItem == null) return;

            var win = Model.DataModel.mainWin.ShowWindow<EditorProjectConfig>() as EditorProjectConfig;
            win.ProjectConfig = new ProjectConfigClass();
            RefreshTreeView();
            win.Init();
            win.DockItemCloseEvent += delegate (object a, EventArgs c)
            {
                if (string.IsNullOrEmpty(currentSelecttedRootPath)) return;
                if (win.CloseType == Windows.DockUserControl.CloseTypeEnum.Yes)
                {
                    // The root folder's name picks the template and base type. It is compared
                    // case-sensitively with script, CommuScript and InitScript.
                    var rootName = Path.GetFileName(currentSelecttedRootPath);
                    var dirpath = currentSelecttedRootPath + "\\" + win.ProjectConfig.Name;
                    if (!Directory.Exists(dirpath))
                    {
                   
                        Directory.CreateDirectory(dirpath);

                        win.ProjectConfig.IsEnable = true;
                        win.ProjectConfig.LibVersion = "net6.0";
                        win.ProjectConfig.Collections = CompilerAsset.GetDefaultAssembliesInfo();
                        win.ProjectConfig.ProjectPath = dirpath;

                        var template = "";
                      
                        if (rootName == "CommuScript")
                        {
                            template = Associate.GetApplicationDirectory() + "\\System\\CommuTemplete\\Template.cs";
                            var helpTempl = Associate.GetApplicationDirectory() + "\\System\\CommuTemplete\\Helper.cs";
                            // CommuScript projects also get a Helper.cs built from its template,
                            // when that template exists.
                            if (File.Exists(helpTempl))
                            {
                                var text = File.ReadAllText(helpTempl, Encoding.Default);
                                text = text.Replace("[ScriptName]", win.ProjectConfig.Name);
                                File.WriteAllText(dirpath + "\\Helper.cs", text, Encoding.UTF8);
                            }
                        }
                        else
                            template = Associate.GetApplicationDirectory() + "\\System\\ScriptTemplete\\Template.cs";
                        if (File.Exists(template))
                        {
                            // Templates are read with the system default encoding and written as
                            // UTF-8. The placeholder becomes the project name, plus a base
                            // interface for script and InitScript roots: project Demo under script
                            // turns [ScriptName] into Demo: IAppScript.
                            var text = File.ReadAllText(template, Encoding.Default);
                            string name= win.ProjectConfig.Name;
                            if(rootName=="script")
                                name+=": IAppScript";
                            else if(rootName=="InitScript")
                                name+=": ISystemInit";

                            text = text.Replace("[ScriptName]", name);
                            File.WriteAllText(dirpath + "\\script.cs", text, Encoding.UTF8);

                        }

                        win.ProjectConfig.Save();
                        RefreshTreeView();
                    }
                }
            };



        }
    }
}
