/*
 * A WPF control that shows four script root folders as a file tree, with menu and button handlers
 * to add, rename and delete files, edit a project's configuration and create new projects from
 * templates. A path is mapped back to its project by matching it against ScriptPaths.
 * GetDirtoryNameFromFileName gives the project name, and GetProjectPathFromFileName gives the
 * project folder. Both also store the last resolved root or project folder in static fields, which
 * other handlers read later. A selection change passes the project to the editor.
 * RefreshLabelRunStatus marks each project node as running by asking four script collections or
 * the compiler record.
 */
using System;
using System.Linq;

using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using TreeViewFileExplorer.ShellClasses;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// ScriptTreeView.xaml 的交互逻辑
    /// </summary>
    public partial class ScriptTreeView : UserControl
    {
        /// <summary>
        /// The order matters: path matching returns on the first root found in a file name.
        /// RefreshTreeView creates any root that is missing, and the sample root is the only one
        /// left collapsed.
        /// </summary>
        public static string[] ScriptPaths { get; set; } = new string[]
        {
            Associate.GetApplicationDirectory()+"\\脚本样例",
            Associate.GetApplicationDirectory()+"\\script",
            Associate.GetApplicationDirectory()+"\\CommuScript",
            Associate.GetApplicationDirectory()+"\\InitScript",
        };

        /// <summary>
        /// This is set only in treeView_SelectedItemChanged, so it stays null until the user first
        /// selects a node.
        /// </summary>
        private TreeViewFileExplorer.ShellClasses.ScriptFileSystemObjectInfo treeViewSelection = null;

        public ScriptTreeView()
        {
            InitializeComponent();
            // The tree is built as soon as the control is constructed.
            RefreshTreeView();
        }

        
        
        public ScriptEditor Editor { get; set; }

        private void treeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (treeViewSelection == null)
                return;
 
            // Opening goes through the ScriptEditor property, not Editor.
            this.ScriptEditor?.OpenSelecttedFile(treeViewSelection);

        }
        
        //编辑工程
        private void MI_EditConfig(object sender,RoutedEventArgs e)
        {
            // Apart from this guard, the handler relies on treeViewSelection. If the configuration
            // fails to load, the window is closed, whereas Btn_Config_Click leaves it open.
            if (treeView.SelectedItem == null)
                return;

            var win = Model.DataModel.mainWin.ShowWindow<EditorProjectConfig>(null, null) as EditorProjectConfig;

            var pathtext = GetProjectPathFromFileName(treeViewSelection.FileSystemInfo.FullName);

            // LoadConfig gets a callback that refreshes the tree. A null result means there is no
            // configuration to edit.
            win.ProjectConfig = CodeCompiler.LoadConfig(pathtext, true, () =>
            {
                RefreshTreeView();
            });

            if (win.ProjectConfig == null)
            {
                Model.DataModel.mainWin.CloseWindow<EditorProjectConfig>(null);
                return;
            }

            win.Init();

            // The configuration is saved and the tree refreshed only when the dock window closes
            // with Yes.
            win.DockItemCloseEvent += (a, b) =>
            {
                if (win.CloseType == Windows.DockUserControl.CloseTypeEnum.Yes)
                {
                    win.ProjectConfig.Save();

                    RefreshTreeView();
                }
            };
        }
        
        //打开文件夹
        private void MI_OpenDir(object sender,RoutedEventArgs e)
        {
            // This uses the last project folder stored by GetProjectPathFromFileName, which is
            // usually set when the selection changes. It is empty before any project has been
            // resolved.
            if (System.IO.Directory.Exists(currentSelecttedProjectPath))
            {
                try
                {
                    System.Diagnostics.Process.Start("explorer.exe", currentSelecttedProjectPath);
                }
                catch { }
            }
        }

        //添加文件
        private void MI_AddFile(object sender, RoutedEventArgs e)
        {
            if (treeViewSelection == null)
                return;

            // This call also stores pathtext in currentSelecttedProjectPath, so the file built
            // below lands in the same folder that was searched.
            var pathtext = GetProjectPathFromFileName(treeViewSelection.FileSystemInfo.FullName);

            if (!System.IO.Directory.Exists(pathtext))
                return;

            var items = System.IO.Directory.GetFiles(
               pathtext,
               "*.*", System.IO.SearchOption.TopDirectoryOnly);

            int index = 1;
            string name = "";

            // Picks the first free name, comparing case-insensitively against the top-level files.
            // With NewFile1.cs and newfile2.CS present, the result is NewFile3.cs.
            while(true)
            {
                name = $"NewFile{index}.cs";
                if (items.Where(x=>System.IO.Path.GetFileName(x).ToLower()== name.ToLower()).Count() > 0)
                    index++;
                else
                {
                    break;
                }
            }

            string file = currentSelecttedProjectPath + "\\" + name;
            // FileMode.Create with no writes leaves an empty file.
            using (System.IO.FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Create))
            {
                fs.Flush();
            }

            RefreshTreeView();
        }

        //删除文件
        private void MI_DeleteFile(object sender, RoutedEventArgs e)
        {
            if (treeViewSelection == null)
                return;

            // An empty rootdir means the path is a root folder itself or lies outside all roots,
            // and then nothing happens.
            string rootdir = GetDirtoryNameFromFileName(treeViewSelection.FileSystemInfo.FullName);
            if (rootdir != "")
            {
                var pathtext = GetProjectPathFromFileName(treeViewSelection.FileSystemInfo.FullName);
                // A path ending with the project name, such as the project folder itself, is not
                // deleted.
                if (!treeViewSelection.FileSystemInfo.FullName.EndsWith(rootdir))
                {
                    // Directories are refused here, so only files inside an existing project
                    // folder reach the confirmation dialog.
                    if (!System.IO.Directory.Exists(pathtext) || System.IO.Directory.Exists(treeViewSelection.FileSystemInfo.FullName))
                        return;

                    if (MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("确定要删除该文件嘛请注意不可恢复"), BradeZo.Viewer.View.CoreHelper.Map("严重警告"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        System.IO.File.Delete(treeViewSelection.FileSystemInfo.FullName);
                        RefreshTreeView();
                    }
                }
            }
        }

        //重命名文件
        private void MI_Rename(object sender, RoutedEventArgs e)
        {
            if (treeViewSelection == null)
                return;

            // The guards match MI_DeleteFile: the path must lie under a project, must not be the
            // project folder itself, and must be a file.
            string rootdir = GetDirtoryNameFromFileName(treeViewSelection.FileSystemInfo.FullName);
            if (rootdir != "")
            {
                var pathtext = GetProjectPathFromFileName(treeViewSelection.FileSystemInfo.FullName);
                if (!treeViewSelection.FileSystemInfo.FullName.EndsWith(rootdir))
                {
                    if (!System.IO.Directory.Exists(pathtext) || System.IO.Directory.Exists(treeViewSelection.FileSystemInfo.FullName))
                        return;

                    RenameFileViewer renameFileViewer = new RenameFileViewer();
                    renameFileViewer.Name = System.IO.Path.GetFileName(treeViewSelection.FileSystemInfo.FullName);
                    renameFileViewer.ShowDialog();

                    var items = System.IO.Directory.GetFiles(
                       pathtext,
                       "*.*", System.IO.SearchOption.TopDirectoryOnly);

                    string name = renameFileViewer.Name;



                    // The check is case-insensitive against the project folder's top-level files.
                    // Keeping the current name unchanged therefore also shows the duplicate
                    // message.
                    if (items.Where(x => System.IO.Path.GetFileName(x).ToLower() == name.ToLower()).Count() > 0)
                    {
                        MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("文件名重复重命名无效"));

                    }
                    else
                    {
                        if (treeViewSelection.FileSystemInfo.FullName != pathtext + "\\" + renameFileViewer.Name)
                        {
                            // The new path is always the project folder plus the entered name.
                            System.IO.File.Move(treeViewSelection.FileSystemInfo.FullName, pathtext + "\\" + renameFileViewer.Name);

                            RefreshTreeView();
                        }
                    }
                       
                }
            }
        }

        /// <summary>
        /// A depth-first search that returns the first node whose FullName equals path exactly, or
        /// null. Children that are not ScriptFileSystemObjectInfo are skipped, and only nodes
        /// already present in Children are searched.
        /// </summary>
        public ScriptFileSystemObjectInfo GetFileSystemObjFromPath(ScriptFileSystemObjectInfo parent, string path)
        { 
            ScriptFileSystemObjectInfo objInfo;
            foreach (var item in parent.Children)
            {
                if (item is ScriptFileSystemObjectInfo objInfo2)
                {
                    objInfo = objInfo2;

                    //判断是否符合路径要求的obj
                    if (objInfo.FileSystemInfo != null && objInfo.FileSystemInfo.FullName == path)
                        return objInfo;

                    if (objInfo.Children != null)
                    {
                        if (objInfo.Children.Count > 0)
                        {
                            var objResult = GetFileSystemObjFromPath(objInfo, path);

                            if (objResult != null) 
                                return objResult;
                        }
                    }
                }    
            }

            return null;

        }

        /// <summary>
        /// Checks each root node, then searches beneath it. Returns null for an empty tree.
        /// </summary>
        public ScriptFileSystemObjectInfo GetFileSystemObjFromPath(string path)
        {

            if (this.treeView.Items == null || this.treeView.Items.Count == 0)
                return null;

            foreach (var item in this.treeView.Items)
            {
                //获取根节点
                if (item is ScriptFileSystemObjectInfo objInfo2)
                {
                    if (objInfo2.FileSystemInfo.FullName == path)
                        return objInfo2;

                    if (objInfo2.Children != null)
                    {
                        if (objInfo2.Children.Count > 0)
                        {
                            var objResult = GetFileSystemObjFromPath(objInfo2, path);

                            if (objResult != null)
                                return objResult;
                        }
                    }
                }
            }

            return null;

        }

        //刷新显示列表
        public void RefreshTreeView()
        {
            ScriptFileSystemObjectInfo fileSystemObject = null;

            // Every refresh throws away all nodes, along with their expansion and selection, and
            // builds fresh root nodes.
            this.treeView.Items.Clear();

            foreach (var item in ScriptPaths)
            {
                //自动创建路径
                if (!System.IO.Directory.Exists(item))
                    System.IO.Directory.CreateDirectory(item);

                if (System.IO.Directory.Exists(item))
                {
                    fileSystemObject = new TreeViewFileExplorer.ShellClasses.ScriptFileSystemObjectInfo(
                                                new System.IO.DirectoryInfo(item));
                    // The explore handlers show a wait cursor while children load and restore it
                    // afterwards.
                    fileSystemObject.BeforeExplore += FileSystemObject_BeforeExplore;
                    fileSystemObject.AfterExplore += FileSystemObject_AfterExplore;

                    if (item != Associate.GetApplicationDirectory() + "\\脚本样例")
                        fileSystemObject.IsExpanded = true;

                    this.treeView.Items.Add(fileSystemObject);
                }
            }
        }

        //保存对编辑器的控制代理
        public EditorEntity ScriptEditor { get; set; }

        //获取子节点完成
        private void FileSystemObject_AfterExplore(object sender, EventArgs e)
        {
            // Nodes that have just loaded get their running labels here.
            RefreshLabelRunStatus();

            this.Cursor = Cursors.Arrow;
        }

        //通过文件全名判断当目录
        public static string GetDirtoryNameFromFileName(string filename)
        {
            // Take root "C:\App\script" and file "C:\App\script\Demo\script.cs". The text after
            // the root and its separator is "Demo\script.cs", and cutting it at the first
            // backslash gives "Demo". A name that equals a root stores that root in
            // currentSelecttedRootPath and keeps checking later roots. The Substring relies on the
            // root being found at the start of the name.
            foreach (var path in ScriptPaths)
            {
                string pathtext = path;
                int index = -1;

                index = filename.IndexOf(pathtext);

                if (filename.IndexOf(pathtext) != -1)
                {
                    if (filename.Length > path.Length)
                    {
                        string projectName = filename.Substring(path.Length + 1);

                        if (projectName.Contains("\\"))
                        {
                            index = projectName.IndexOf("\\");
                            projectName = projectName.Substring(0, index);
                        }

                        

                        return projectName;
                    }
                    else if (filename.Length == path.Length)
                    {
                        currentSelecttedRootPath = path;
                    }


                }
            }

            return "";
        }

        //获取当前选中工程路径
        public static string GetProjectPathFromFileName(string filename)
        {
            // Uses the same matching as GetDirtoryNameFromFileName, but returns the root plus the
            // project folder, for example "C:\App\script\Demo", and stores it in
            // currentSelecttedProjectPath. A root path returns an empty string and stores
            // currentSelecttedRootPath instead.
            foreach (var path in ScriptPaths)
            {
                string pathtext = path;
                int index = -1;

                index = filename.IndexOf(pathtext);

                if (filename.IndexOf(pathtext) != -1)
                {
                    if (filename.Length > path.Length)
                    {
                        string part1 = filename.Substring(0, path.Length + 1);

                        string projectName = filename.Substring(path.Length + 1);

                        if (projectName.Contains("\\"))
                        {
                            index = projectName.IndexOf("\\");
                            projectName = projectName.Substring(0, index);
                        }

                        currentSelecttedProjectPath = part1 + projectName;

                        return currentSelecttedProjectPath;
                    }
                    else if (filename.Length == path.Length)
                    {
                        currentSelecttedRootPath = path;
                    }
                }
            }

            return "";
        }

        //刷新显示状态
        public void RefreshLabelRunStatus()
        {
            // For each project folder under the four roots that has a node, the first collection
            // holding an entity for (path, projName) sets the label. The order is app scripts,
            // system init, protocol init, then samples. Only if none of them holds one does the
            // compiler record's IsThreadRunning decide.
            string projName = "";
            string path = "";
            var list = new string[] {"script","CommuScript","InitScript","脚本样例" };

            foreach (var item in list)
            {
                if (System.IO.Directory.Exists(Associate.GetApplicationDirectory() + $"\\{item}"))
                {
                    foreach (var fileinfo in System.IO.Directory.GetDirectories(
                        Associate.GetApplicationDirectory() + $"\\{item}", "*",
                        System.IO.SearchOption.TopDirectoryOnly))
                    {
                        var obj = GetFileSystemObjFromPath(fileinfo);

                        if (obj != null)
                        {
                            //显示运行状态
                            projName = GetDirtoryNameFromFileName(fileinfo);
                            path = GetProjectPathFromFileName(fileinfo);
                            if (projName != "")
                            {
                                var appScript = AppScriptCollection.Instance[path, projName];
                                var initScript = SystemInitCollection.Instance[path, projName];
                                var protocolScript = Commu.ProtocolInitCollection.Instance[path, projName];
                                var sampleScript = SamplesScriptCollection.Instance[path, projName];

                                if (appScript != null)
                                {
                                    obj.IsRunning = appScript.Running ? "[运行中]" : "";
                                }
                                else if (initScript != null)
                                {
                                    obj.IsRunning = initScript.Running ? "[运行中]" : "";
                                }
                                else if (protocolScript != null)
                                {
                                    obj.IsRunning = protocolScript.Running ? "[运行中]" : "";
                                }
                                else if (sampleScript != null)
                                {
                                    obj.IsRunning = sampleScript.Running ? "[运行中]" : "";
                                }
                                else
                                {
                                    var compilerInfo = CodeCompiler.GetCompilerInfo(projName, path, true);

                                    if (compilerInfo != null && compilerInfo.IsThreadRunning)
                                        obj.IsRunning = "[运行中]";
                                    else
                                        obj.IsRunning = "";
                                }
                            }
                        }
                    }
                }
            }

        }

        //开始获取子节点
        private void FileSystemObject_BeforeExplore(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Wait;
        }

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            //修复选中对象为空
            if (this.treeView.SelectedItem == null)
                return;

            // The cast gives null for items of any other type.
            this.treeViewSelection = this.treeView.SelectedItem as TreeViewFileExplorer.ShellClasses.ScriptFileSystemObjectInfo;

            //刷新编辑器显示
            string projName = GetDirtoryNameFromFileName(treeViewSelection.FileSystemInfo.FullName);
            // Besides returning the path, this records the project folder, or the root when a root
            // is selected. MI_OpenDir, MI_AddFile and Btn_AddNew_Click read those stored values.
            string path = GetProjectPathFromFileName(treeViewSelection.FileSystemInfo.FullName);
            this.ScriptEditor?.SelectProjectChanged(projName, path);

            this.TB_CurrentProj.Text = projName;

        }

        
  

        /// <summary>
        /// Does the same as MI_EditConfig, except that a failed load leaves the opened window in
        /// place.
        /// </summary>
        private void Btn_Config_Click(object sender, RoutedEventArgs e)
        {
            if (this.treeView.SelectedItem == null)
                return;

            var win = Model.DataModel.mainWin.ShowWindow<EditorProjectConfig>(null, null) as EditorProjectConfig;

            var pathtext = GetProjectPathFromFileName(treeViewSelection.FileSystemInfo.FullName);

            win.ProjectConfig = CodeCompiler.LoadConfig(pathtext, true, () =>
            {
                RefreshTreeView();
            });

            if (win.ProjectConfig == null)
            {
                return;
            }
            win.Init();

            win.DockItemCloseEvent += (a, b) =>
            {
                if (win.CloseType == Windows.DockUserControl.CloseTypeEnum.Yes)
                {
                    win.ProjectConfig.Save();

                    RefreshTreeView();
                }
            };
        }

        //添加一个工程
        private void Btn_AddNew_Click(object sender, RoutedEventArgs e)
        {
            // The new project goes under currentSelecttedRootPath, the last root the path helpers
            // resolved. That field is static and never cleared, so a root chosen earlier still
            // counts. Nothing is created if no root was ever resolved, the dialog is not closed
            // with Yes, or the folder already exists.
            if (this.treeView.SelectedItem == null)
                return;

            var win = Model.DataModel.mainWin.ShowWindow<EditorProjectConfig>(null, null) as EditorProjectConfig;

            win.ProjectConfig = new ProjectConfigClass();

            RefreshTreeView();

         
            win.Init();

            win.DockItemCloseEvent += (a, b) =>
            {
                if (!string.IsNullOrEmpty(currentSelecttedRootPath))
                {
                    if (win.CloseType == Windows.DockUserControl.CloseTypeEnum.Yes)
                    {
                        // The root folder's name chooses the template. CommuScript also gets
                        // Helper.cs.
                        string rootdir = System.IO.Path.GetFileName(currentSelecttedRootPath);
                        //solution工程目录
                        string projpath = currentSelecttedRootPath + "\\" + win.ProjectConfig.Name;

                        //如果目录不存在自动创建
                        if (!System.IO.Directory.Exists(projpath))
                        {

                            System.IO.Directory.CreateDirectory(projpath);

                            win.ProjectConfig.IsEnable = true;
                            win.ProjectConfig.LibVersion = "net6.0";
                            win.ProjectConfig.Collections = CompilerAsset.GetDefaultAssembliesInfo();
                            win.ProjectConfig.ProjectPath = projpath;

                            //单个文件路径
                            string filepath = "";


                            //如果是串口通讯插件码,添加通讯脚本模板
                            if (rootdir == "CommuScript")
                            {
                                filepath = Associate.GetApplicationDirectory() + "\\System\\CommuTemplete\\Template.cs";

                                string helperPath = Associate.GetApplicationDirectory() + "\\System\\CommuTemplete\\Helper.cs";
                                if (System.IO.File.Exists(helperPath))
                                {
                                    string helperText = System.IO.File.ReadAllText(helperPath, Encoding.Default);

                                    // The template placeholder [ScriptName] is replaced with the
                                    // project name.
                                    helperText = helperText.Replace("[ScriptName]", win.ProjectConfig.Name);


                                    System.IO.File.WriteAllText(projpath + "\\Helper.cs", helperText, System.Text.Encoding.UTF8);
                                }
                            }
                            else
                            {
                                filepath = Associate.GetApplicationDirectory() + "\\System\\ScriptTemplete\\Template.cs";

                            }

                            //保存脚本文件
                            if (System.IO.File.Exists(filepath))
                            {
                                string fileText = System.IO.File.ReadAllText(filepath, Encoding.Default);

                                // For name "Demo", the placeholder becomes "Demo: IAppScript"
                                // under script and "Demo: ISystemInit" under InitScript. The other
                                // roots get the bare name.
                                string projname2 = win.ProjectConfig.Name;
                                if (rootdir == "script")
                                    projname2 = projname2 + ": IAppScript";
                                else if (rootdir == "InitScript")
                                    projname2 = projname2 + ": ISystemInit";

                                fileText = fileText.Replace("[ScriptName]", projname2);

                                // Templates are read in the system default encoding and written as
                                // UTF-8.
                                System.IO.File.WriteAllText(projpath + "\\script.cs",
                                    fileText, System.Text.Encoding.UTF8);
                            }
                            


                            win.ProjectConfig.Save();

                            RefreshTreeView();

                        }
                    }
                }
            };

        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The third grid row is capped at half the control's height, so a 600 px control
            // allows at most 300 px.
            this.MainGrid.RowDefinitions[2].MaxHeight = this.ActualHeight * 0.5;
        }

        /// <summary>
        /// These fields are static, so every instance of the control shares them through the path
        /// helpers.
        /// </summary>
        private static string currentSelecttedProjectPath = "";
        private static string currentSelecttedRootPath = "";

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives the resource viewer a reference back to this tree once the control is loaded.
            this.ResViewer.Tree = this;
        }

        
    }

}
