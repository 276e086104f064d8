/*
 * Collects assembly references, writes an MSBuild project file, manages files in the script tree,
 * starts an external debugger, and resolves symbols for the script editor. GetAllReference scans
 * several folders for DLLs and tags each one with where it came from. CreateCSProjFile uses
 * AddItems2 and AddItems to write reference and compile items into a .csproj. The file-menu
 * handlers create or rename files next to selectFileName and refresh ScriptTreeView;
 * OpenSelecttedFile sets selectFileName and activates or opens the matching document.
 * FindSymbolsExtension splices a candidate word into the current line, asks Roslyn for the symbol
 * at a position, and turns its documentation XML into MemberXmlInfo records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ScintillaNET;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System.Diagnostics;
using System.IO;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Reflection;
using Newtonsoft.Json.Linq;
using BradeZo.PublicAPI;
using TreeViewFileExplorer.ShellClasses;
using System.Collections.Concurrent;
using System.Windows.Interop;
using BradeZo.Model;
using BradeZo.Viewer.View;
using AvalonDock.Layout;
using BradeZo.Modules.GitDir.Windows;
using System.ComponentModel;
using System.Net.Http;
using BradeZo.Items;
using BradeZo.Dispatch;
using Line = ScintillaNET.Line;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// EditorEntity.xaml 的交互逻辑
    /// </summary>
    public partial class EditorEntity : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the reference list in a fixed order: the application's lib folder, the folder of
        /// the loaded project file, the given script folder, then each folder from
        /// GenerateReferenceAssembliesFolderPath. Each folder is searched recursively for *.dll,
        /// and every hit is tagged with its ReferenceType. A DLL reachable from two sources is
        /// added twice, once per tag. Errors in the project and script folder scans are swallowed,
        /// so those sources then add nothing. Errors in the lib folder or the reference-assembly
        /// folders leave the method as exceptions.
        /// </summary>
        public static List<AssemblyReference> GetAllReference(ProjectConfigClass config, string path)
        {
            var referenceAssem = config.GenerateReferenceAssembliesFolderPath();
            List<AssemblyReference> assemblyReferences = new List<AssemblyReference>();
            string libPath = Associate.GetApplicationDirectory() + "\\lib\\";
            foreach (var dllFileString in Directory.GetFiles(libPath, "*.dll", System.IO.SearchOption.AllDirectories))
            {
                // The reference name is the file name without its extension, e.g.
                // lib\sub\Foo.Bar.dll gives Foo.Bar.
                assemblyReferences.Add(new AssemblyReference(dllFileString, Path.GetFileNameWithoutExtension(dllFileString), AssemblyReference.ReferenceType.LibFolder));
            }

            // ProjectName holds a full file path, so the folder containing it is scanned. A null
            // or empty name skips this source entirely.
            if (DataModel.model.ProjectName != null && DataModel.model.ProjectName != "")
            {
                try
                {
                    libPath = Path.GetDirectoryName(DataModel.model.ProjectName);
                    foreach (var dllFileString in Directory.GetFiles(libPath, "*.dll", System.IO.SearchOption.AllDirectories))
                    {
                        assemblyReferences.Add(new AssemblyReference(dllFileString, Path.GetFileNameWithoutExtension(dllFileString), AssemblyReference.ReferenceType.ProjectFolder));
                    }
                }
                catch
                {

                }
            }

            // A null or empty path skips the script folder. A folder that doesn't exist throws
            // inside the try and adds nothing.
            if (path != null&&path!="")
            {
                try
                {
                    foreach (var dllFileString in Directory.GetFiles(path, "*.dll", System.IO.SearchOption.AllDirectories))
                    {
                        assemblyReferences.Add(new AssemblyReference(dllFileString, Path.GetFileNameWithoutExtension(dllFileString), AssemblyReference.ReferenceType.ScriptFolder));
                    }
                }
                catch
                {

                }
            }
            // These folders are scanned outside any try, so one path that doesn't exist ends the
            // whole call with an exception.
            foreach (var refer in referenceAssem)
            {
                foreach (var dllFileString in Directory.GetFiles(refer, "*.dll", System.IO.SearchOption.AllDirectories))
                {
                    assemblyReferences.Add(new AssemblyReference(dllFileString, Path.GetFileNameWithoutExtension(dllFileString), AssemblyReference.ReferenceType.DotNetFolder));
                }
            }
            return assemblyReferences;
        }
        private void OpenFile()
        { }
        public void FocusDockPanel()
        {
            dockPanel.Focus();
        }
        /// <summary>
        /// Regenerates the project's .csproj inside the script folder. It first removes the .vs
        /// folder and the .sln named after the folder. It then writes Debug/AnyCPU and version
        /// properties, one Reference item with a HintPath per configured assembly, and one Compile
        /// item per file selected by the config rules. A null info does nothing. Any later
        /// exception is swallowed, so the steps that already ran stay done.
        /// </summary>
        public void CreateCSProjFile(CompilerInfo info)
        {
            if(info==null) return;
            var csproj = Microsoft.Build.Construction.ProjectRootElement.Create();
            var group = csproj.AddPropertyGroup();
            try
            {
                try
                {
                    // Deleting .vs has its own try, so a locked or busy cache folder doesn't stop
                    // the project file from being written.
                    if (Directory.Exists(info.FullPath + "\\.vs"))
                        Directory.Delete(info.FullPath + "\\.vs", true);
                }
                catch
                {
                }
                // The base name is the folder's last segment with any extension-like suffix
                // removed. C:\scripts\Demo gives Demo.sln, while a folder named My.Proj gives
                // My.sln. The .csproj below uses the same base name.
                if (File.Exists(info.FullPath + "\\" + Path.GetFileNameWithoutExtension(info.FullPath) + ".sln"))
                    File.Delete(info.FullPath + "\\" + Path.GetFileNameWithoutExtension(info.FullPath) + ".sln");

                group.AddProperty("Configuration", "Debug");
                group.AddProperty("Platform", "AnyCPU");
                group.AddProperty("FileVersion", "1.0.01");
                group.AddProperty("AssemblyVersion", "1.0.0.1");
                group.AddProperty("IsPublishable", "True");
                // Reference items go into their own item group first; the Compile items follow in
                // a second group.
                AddItems2(csproj, "Reference", info.Config);
                List<string> fileNames = new List<string>();
              
                    // Allfiles is replaced with the rule-based file list, so anyone reading info
                    // afterwards sees exactly the files written as Compile items.
                    info.Allfiles = CodeCompiler.GetFilesOnConfigRule(info.Config, info.FullPath);
                    foreach (var fileName in info.Allfiles)
                    {
                        fileNames.Add(fileName);
                    }
                AddItems(csproj, "Compile", fileNames.ToArray());
                // CsprojPath is assigned before Save, so it is set even if saving then throws.
                info.CsprojPath = info.FullPath + "\\" + Path.GetFileNameWithoutExtension(info.FullPath) + ".csproj";
                csproj.Save(info.CsprojPath);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Scans every running process for one with the given id and returns it, or null if there
        /// is none. Reading a process that has already exited can throw; such entries are skipped
        /// so the search carries on.
        /// </summary>
        public static Process AlreadyHaveChild(int id)
        {
            var procs = Process.GetProcesses();
            foreach (var m in procs)
            {
                try
                {
                    if (m.Id == id)
                    {
                        return m;
                    }
                }
                catch
                {

                }
            }
            return null;
        }
        /// <summary>
        /// Each call adds a new item group holding one item of type groupName per entry in items.
        /// An empty array yields an empty group.
        /// </summary>
        static void AddItems(Microsoft.Build.Construction.ProjectRootElement elem, string groupName, params string[] items)
        {
            var group = elem.AddItemGroup();
            foreach (var item in items)
            {
                group.AddItem(groupName, item);
            }
        }
        /// <summary>
        /// Each configured reference becomes an item named after the assembly, with HintPath
        /// metadata pointing at its file. AddItem writes the metadata into the item during the
        /// call, so clearing and refilling the one dictionary for each item is enough.
        /// </summary>
        static void AddItems2(Microsoft.Build.Construction.ProjectRootElement elem, string groupName, ProjectConfigClass config)
        {
            var group = elem.AddItemGroup();
            Dictionary<string, string> meta = new Dictionary<string, string>();
            foreach (var item in config.Collections.ReferenceAssCollection)
            {
                meta.Clear();
                meta.Add("HintPath", item.FilePath);
                group.AddItem(groupName, item.Name, meta);
            }
        }
        /// <summary>
        /// Copies the template folder over the application's script folder with overwrite enabled,
        /// then tells the user to reopen the editor. The copy and the message box both run on the
        /// calling thread.
        /// </summary>
        public void ThreadFunc()
        {
            var folderPath = Associate.GetApplicationDirectory() + @"\System\AppScriptTemplete";
            var changeFolder= Associate.GetApplicationDirectory() + @"\script";
            CopyDirectoryFile(folderPath, changeFolder, true);
            MessageBox.Show(CoreHelper.Map("项目更新完成请重新打开脚本编辑器查阅"));
        }
        public bool MaxFlag { get; set; }
        public void CleanClose()
        {
        }
        public void FocusFront()
        {
        }
        /// <summary>
        /// Takes a 1-based line number and moves to Scintilla's 0-based line, e.g. 10 goes to
        /// Lines[9]. Numbers above the line count are ignored, as is a call with no active editor.
        /// </summary>
        private void GotoLine(int lineNumber)
        {
            if (ActiveDocument == null||ActiveDocument.Scintilla==null)
                return;
            if (lineNumber > ActiveDocument.Scintilla.Lines.Count)
                return;

            ActiveDocument.Scintilla.Lines[lineNumber - 1].Goto();
        }
        /// <summary>
        /// Parses the editor's whole text as C# script, runs the Roslyn formatter with the parser's
        /// workspace, and replaces the text with the result. It only proceeds when the parser has a
        /// document for the active file. Any error leaves the text as it was. Nothing inside is
        /// awaited, so the work finishes before the returned task does.
        /// </summary>
        async Task FormatDocumentAsync()
        {
            try
            {
                if (ActiveDocument != null)
                {
                    var doc = parser.GetDocFromName(ActiveDocument.FilePath);
                    if (doc == null) return;
                    // Script kind accepts top-level statements, so loose script code parses
                    // without a surrounding class.
                    CSharpParseOptions pOpts = new CSharpParseOptions(LanguageVersion.Default, DocumentationMode.None, SourceCodeKind.Script);
                    // Captured before the text is replaced, so the same top line can be scrolled
                    // back into view afterwards.
                    int recordCurLine = ActiveDocument.Scintilla.FirstVisibleLine;
                    var Tree = CSharpSyntaxTree.ParseText(ActiveDocument.Scintilla.Text, pOpts);

                    var formatter = Microsoft.CodeAnalysis.Formatting.Formatter.Format(Tree.GetCompilationUnitRoot(), CodeAnalysis_Parser.workspace);
                    ActiveDocument.Scintilla.Text = formatter.GetText().ToString();
                    ActiveDocument.Scintilla.FirstVisibleLine = recordCurLine;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Starts formatting without awaiting it; errors are already caught inside
        /// FormatDocumentAsync.
        /// </summary>
        private void Btn_Formatting_Click(object sender, RoutedEventArgs e)
        {
            FormatDocumentAsync();
        }

        /// <summary>
        /// Asks for a name and creates an empty file in the selected folder, or in the folder of
        /// the selected file. A name without a dot gets .cs appended, e.g. Helper becomes
        /// Helper.cs, while notes.txt is kept as is. If the dialog is cancelled or the folder is
        /// missing, nothing is created. IO errors are swallowed.
        /// </summary>
        private void MI_AddFile(object sender, RoutedEventArgs e)
        {
            string fileName = "";
            AddFileFrm form = new AddFileFrm();
            var diag = form.ShowDialog().Value;
            try
            {
                string dirName = "";
                if (Directory.Exists(selectFileName))
                    dirName = selectFileName;
                else
                    dirName = Path.GetDirectoryName(selectFileName);
                if (diag&& Directory.Exists(dirName))
                {
                    var info = form.FileName;
                    if (info.IndexOf(".") == -1)
                        fileName = info + ".cs";
                    else
                        fileName = info;
                    DirectoryInfo dirInfo = new DirectoryInfo(dirName);
                    // File.Create truncates an existing file of the same name to empty. The stream
                    // is closed at once so the file isn't left open.
                    var fms = File.Create(dirName + "\\" + fileName);
                    fms.Flush();
                    fms.Close();

                    var tmp = dirName + "\\" + fileName;
                    // The refresh comes before the lookup so the tree holds a node for the folder,
                    // which is then expanded to show the new file.
                    ScriptTreeView?.RefreshTreeView();
                    ScriptFileSystemObjectInfo fsOi = ScriptTreeView?.GetFileSystemObjFromPath(dirName);
                    if (fsOi != null)
                        fsOi.IsExpanded = true;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Runs only when selectFileName is an existing file. The dialog is prefilled with the
        /// current name, and a new name without a dot gets .cs appended. The file is moved to the
        /// new name within the same folder. If the target name already exists, File.Move throws,
        /// the catch swallows it, and the file keeps its old name.
        /// </summary>
        private void MI_Rename(object sender, RoutedEventArgs e)
        {
            if (File.Exists(selectFileName))
            {
                string fileName = "";
                string exName = Path.GetFileName(selectFileName);
                AddFileFrm form = new AddFileFrm(exName);
                try
                {
                    string dirName = "";
                    // File.Exists is false for directories, so selectFileName is a file here and
                    // this takes its containing directory.
                    if (Directory.Exists(selectFileName))
                        dirName = selectFileName;
                    else
                        dirName = Path.GetDirectoryName(selectFileName);
                    if (form.ShowDialog().Value && Directory.Exists(dirName))
                    {
                        var info = form.FileName;
                        if (info.IndexOf(".") == -1)
                            fileName = info + ".cs";
                        else
                            fileName = info;
                        DirectoryInfo dirInfo = new DirectoryInfo(dirName);
                        File.Move(selectFileName, dirName + "\\" + fileName);
                        var tmp = dirName + "\\" + fileName;
                        ScriptTreeView?.RefreshTreeView();
                        // Unlike adding a file, this looks up the node of the renamed file itself,
                        // not its folder.
                        ScriptFileSystemObjectInfo fsOi = ScriptTreeView?.GetFileSystemObjFromPath(tmp);
                        if (fsOi != null)
                            fsOi.IsExpanded = true;
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Stores the tree selection in currentFileInfo and selectFileName, which the add and
        /// rename handlers read later. For a valid file name it activates an open document with the
        /// same path, or else opens the file, and keeps the result in selectDoc.
        /// </summary>
        public void OpenSelecttedFile(ScriptFileSystemObjectInfo fileInfo)
        {
            currentFileInfo = fileInfo;
            selectFileName = fileInfo.FileSystemInfo.FullName;
            if (IsValidFileName(currentFileInfo.FileSystemInfo.FullName))
            {
                var docs = GetAllDocuments();
                foreach (var doc in docs)
                {
                    // Only the first character is lowercased, so paths that differ only in
                    // drive-letter case match, e.g. c:\a.cs and C:\a.cs. Any other case difference
                    // counts as a different file.
                    string left = doc.FilePath.Substring(0, 1).ToLower() + doc.FilePath.Substring(1);
                    string right = currentFileInfo.FileSystemInfo.FullName.Substring(0, 1).ToLower() + currentFileInfo.FileSystemInfo.FullName.Substring(1);
                    if (left == right)
                    {
                        selectDoc = doc;
                        selectDoc.IsActive = true;
                        return;
                    }
                }
                selectDoc = OpenFile(currentFileInfo.FileSystemInfo.FullName);
            }

        }
        /// <summary>
        /// Does nothing if the project folder already has a .git folder. Otherwise it shows a
        /// notice on a separate thread so the message box doesn't block this handler. It then asks
        /// the git module to create a project named after the config, with a description and the
        /// private setting, and to bind that project to the project path. Both completion callbacks
        /// are empty.
        /// </summary>
        private void Btn_CreateGitProj_Click(object sender, RoutedEventArgs e)
        {
            if (CurProjConfig == null) return;
            if (System.IO.Directory.Exists(CurProjConfig.ProjectPath + "\\.git"))  //existing project
            {
                MessageBox.Show(CoreHelper.Map("已包含Git文件夹"), CoreHelper.Map("警告"));
                return;
            }
            else
            {
                Thread myTh = new Thread(() => MessageBox.Show(CoreHelper.Map("开始新建项目配置"), CoreHelper.Map("警告")));
                myTh.Start();
                GitDir.git.Instance.CreateProject(CurProjConfig.Name, () =>
                {
                }, CurProjConfig.Name + CoreHelper.Map("脚本项目"), true, "private");
                GitDir.git.Instance.SetProjectPath(CurProjConfig.Name, CurProjConfig.ProjectPath, () =>
                {
                });
            }
        }
        /// <summary>
        /// If the project has no name, its path's last segment is stored back into
        /// CurProjConfig.Name, e.g. C:\scripts\Demo gives Demo. The git window then opens for that
        /// project.
        /// </summary>
        private void Btn_OpenGit_Click(object sender, RoutedEventArgs e)
        {
            if (CurProjConfig == null) return;
            GitConfig gci = new GitConfig();
            if (string.IsNullOrEmpty(CurProjConfig.Name))
                CurProjConfig.Name = Path.GetFileNameWithoutExtension(CurProjConfig.ProjectPath);
            gci.SpecialProjectName = CurProjConfig.Name;
            gci.Show();
        }
        private void Btn_OpenApis_Click(object sender, RoutedEventArgs e)
        {
            Modules.APIDocuments.APIViewer apiViewer = new Modules.APIDocuments.APIViewer();
            apiViewer.Show();
        }

        /// <summary>
        /// Requires Debugger.exe under DebuggerPath and a selected project. It starts the debugger
        /// if no process with that name is running. It then posts JSON with this process id,
        /// project name, path and assembly name to the debugger's local HTTP endpoint. A failed
        /// request shows an error on the UI thread; other exceptions are swallowed.
        /// </summary>
        private void Btn_SimInside_Click(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(DebuggerPath + "\\Debugger.exe"))
            {
                MessageBox.Show("没有安装调试器，请联系技术支持!");
                return;
            }
            if (curProjConfig == null)
            {
                MessageBox.Show("必须先选中项目，才能进行调试!");
                return;
            }
            try
            {
                Process[] procs = Process.GetProcesses();
                // Process names have no extension and are compared in lowercase, so Debugger.exe
                // shows up as debugger.
                var m = procs.Where(x => x.ProcessName.ToLower() == "Debugger".ToLower()).FirstOrDefault();
                if (m == null)
                {
                    Process process = new Process();
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = DebuggerPath + "\\Debugger.exe";
                    process.StartInfo.Arguments = "";
                    process.StartInfo.CreateNoWindow = false;
                    process.Start();
                }
                // The process list was taken before any launch; the process named BradeZo is found
                // in that snapshot, and its id goes into the request.
                var curS = procs.Where(x => x.ProcessName == "BradeZo").FirstOrDefault();
                JObject obj = new JObject();
                obj.Add("PID", curS.Id);
                obj.Add("ProjectName", curProjConfig.Name);
                obj.Add("Path", curProjConfig.ProjectPath);
                // The assembly name is the project name plus .dll, e.g. a project named Demo gives
                // Demo.dll.
                obj.Add("AssemblyName", curProjConfig.Name + ".dll");
                string data = Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented);
                HttpTool.ajax(new AJAX()
                {
                    type = "POST",
                    url = "http://localhost:9871/StartDebugger",
                    contentType = "application/json",
                    data = data,
                    successWhole = (responseStr, response) =>
                    {
                        JObject objs = JObject.Parse(responseStr);
                        string result = objs["Status"].ToObject<string>();
                        if (result == "")
                        {

                        }
                    },
                    errorWhole = (responseStr, response) =>
                    {
                        // The error callback isn't tied to the UI thread, so the message box is
                        // marshalled through ThreadInvoker.
                        ThreadInvoker.Instance.RunByUiThread(() =>
                        {
                            MessageBox.Show("无法连接调试器!");
                        });

                    },
                });
            }
            catch
            {

            }
        }
        /// <summary>
        /// Compares full type names instead of Type objects, so System.ObsoleteAttribute matches
        /// any attribute type with exactly that name. Only attributes declared on the method itself
        /// count, because inherit is false.
        /// </summary>
        public static bool HasAttribute(MethodInfo method, string fullName)
        {
            //获取所有定义在这个方法上的特性  
            foreach (Attribute item in method.GetCustomAttributes(false))
            {
                if (item.GetType().FullName == fullName)
                    return true;
            }
            return false;
        }
        private async Task<List<PCAutoCompleteInfo>> PrintCompletionResultsLower(Microsoft.CodeAnalysis.Document document, int position, Scintilla scintilla)
        {
            return null;
        }
        /// <summary>
        /// Hands completion items to the popup with a minimum fragment of 0, so the list shows
        /// without any typed characters. A null or empty result leaves the current list untouched.
        /// </summary>
        async Task PrintCompletionResults(Microsoft.CodeAnalysis.Document document, int position, Scintilla scintilla)
        {
            var items = await PrintCompletionResultsLower(document, position, scintilla);
            if (items == null || items.Count == 0)
                return;

            AutoComplete.MinFragmentLength = 0;
            AutoComplete.SetAutocompleteItems(items);
        }
        public List<PCAutoCompleteInfo> LocalNamespaceAutoCList { get => localNamespaceAutoCList; set => localNamespaceAutoCList = value; }

        /// <summary>
        /// Builds the general completion list from keywords, local namespace items for the
        /// position, project items and reference items, in that order. The keyword items are built
        /// from KnownKeywordsSet1 once and then cached. DistinctBy keeps the first entry for each
        /// Text, so a keyword wins over a project symbol with the same spelling. A minimum fragment
        /// of 1 makes the popup wait for one typed character.
        /// </summary>
        public void GetGlobalAutoC(int position)
        {
            List<PCAutoCompleteInfo> list = new List<PCAutoCompleteInfo>();
            if (KnownKeywordsSet1AutoC.Count == 0)
            {
                // Splitting on spaces drops empty entries, e.g. "int  string" yields two keyword
                // items.
                string[] PropEmiter = KnownKeywordsSet1.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in PropEmiter)
                {
                    KnownKeywordsSet1AutoC.Add(new PCAutoCompleteInfo(s, PCAutoCompleteInfo.ItemTypeEnum.KeyWord));
                }
            }
            // Refreshes LocalNamespaceAutoCList for this position before it is added to the list
            // below.
            GetLocalNamespaceAutoC(position);
            list.AddRange(KnownKeywordsSet1AutoC);
            list.AddRange(LocalNamespaceAutoCList);
            list.AddRange(parser.ProjectAutoCList);
            list.AddRange(ReferenceAutoCList);
            var result = list.DistinctBy(p => p.Text);
            list = new List<PCAutoCompleteInfo>(result);

            AutoComplete.SetAutocompleteItems(list);
            AutoComplete.MinFragmentLength = 1;
        }
        /// <summary>
        /// Resolves what needText would refer to if it were typed at the caret. The caret's line is
        /// rebuilt with the word under the caret replaced by needText, a copy of the Roslyn
        /// document gets that text, and the symbol at positionInner is looked up. If that symbol's
        /// name differs from needText, needText is searched for among the members of the symbol's
        /// type and then its interfaces. The result holds one MemberXmlInfo per documentation
        /// entry, or a bare entry when there is no comment. Null means nothing was resolved.
        /// </summary>
        public async Task<List<CodeAnalysis_Parser.MemberXmlInfo>> FindSymbolsExtension(Scintilla scintilla, int positionInner, string needText)
        {
            string sWord = scintilla.GetWordFromPosition(scintilla.CurrentPosition);
            string originCode = scintilla.Text;
            // Without a loaded project there is no Roslyn document to query, so the method falls
            // through to null.
            if (parser.ProjectItem != null)
            {
                var curDoc = parser.GetDocFromName(ActiveDocument.FilePath);
                if (curDoc == null) return null;
                try
                {
                    Line lineNext = null;
                    // lineTo is the caret's line; lineNext marks where the untouched text after it
                    // starts again, and is null on the last line.
                    Line lineTo = ActiveDocument.Scintilla.Lines[scintilla.CurrentLine];
                    if (scintilla.CurrentLine + 1 < ActiveDocument.Scintilla.Lines.Count)
                        lineNext = ActiveDocument.Scintilla.Lines[scintilla.CurrentLine + 1];
                    string lineStr = scintilla.Lines[scintilla.LineFromPosition(scintilla.CurrentPosition)].Text;
                    int startPos = scintilla.Lines[scintilla.LineFromPosition(scintilla.CurrentPosition)].Position;//pos of start of the line
                    int curPos = scintilla.CurrentPosition;
                    int endPos = scintilla.Lines[scintilla.LineFromPosition(scintilla.CurrentPosition)].EndPosition;

                    // GetTextRange takes a start and a length, so these are the parts of the line
                    // before and after the caret.
                    string curLineText = scintilla.GetTextRange(startPos, curPos - startPos);
                    string nextLineText = scintilla.GetTextRange(curPos, endPos - curPos);

                    // Example: on the line obj.Na with the caret at its end and needText Name, the
                    // word is Na. Its last index is 4, so sub is obj. and the rebuilt line reads
                    // obj.Name.
                    string text = scintilla.GetWordFromPosition(scintilla.CurrentPosition);
                    if (text != "")
                    {
                        var index = curLineText.LastIndexOf(text);
                        string sub = curLineText.Substring(0, index);
                        lineStr = sub + needText + nextLineText;
                    }
                    else
                    {
                        // With no word at the caret, needText is inserted at the caret, e.g. obj.
                        // becomes obj.Name.
                        lineStr = curLineText + needText + nextLineText;
                    }
                    string after = "";
                    // nextLineText runs to the line's EndPosition, which includes its line break,
                    // and after starts at the next line. So front + lineStr + after keeps every
                    // line break in place.
                    string front = originCode.Substring(0, lineTo.Position);

                    if (lineNext != null)
                        after = originCode.Substring(lineNext.Position);
                    string newCode = front + lineStr + after;
                    // WithText returns a new document; only this local copy sees the spliced text,
                    // and the workspace is left unchanged.
                    curDoc = curDoc.WithText(SourceText.From(newCode));
                }
                catch
                {
                    // Any splice failure, such as the word not appearing before the caret, ends
                    // the lookup with null.
                    curDoc = curDoc.WithText(SourceText.From(originCode));
                    return null;
                }
                // positionInner is applied to the spliced text, so the caller must pass an offset
                // that is valid in it.
                var symbol = await Microsoft.CodeAnalysis.FindSymbols.SymbolFinder.FindSymbolAtPositionAsync(curDoc, positionInner);
                if (symbol != null)
                {
                    // A symbol that already has needText's name is used as is.
                    if (symbol.Name == needText)
                    {
                    }
                    else
                    {
                        // Picks the type whose members are searched. That is the type of a local,
                        // parameter or property, the return type of a method, or the first type
                        // argument of a generic type, e.g. List<Foo> searches Foo. Other kinds,
                        // such as fields or non-generic types, give no type and end with null.
                        ITypeSymbol type = null;
                        if (symbol is ILocalSymbol)
                        {
                            var localSymbol = symbol as ILocalSymbol;
                            type = localSymbol.Type;
                        }
                        else if (symbol is IMethodSymbol)
                        {
                            var methodSym = symbol as IMethodSymbol;
                            type = methodSym.ReturnType;
                        }
                        else if (symbol is INamedTypeSymbol)
                        {
                            var namedTypeSymbol = symbol as INamedTypeSymbol;
                            type = namedTypeSymbol.TypeArguments.Length > 0 ? namedTypeSymbol.TypeArguments[0] : null;
                        }
                        else if (symbol is IParameterSymbol)
                        {
                            var paraSymbol = symbol as IParameterSymbol;
                            type = paraSymbol.Type;
                        }
                        else if (symbol is IPropertySymbol)
                        {
                            var propertySymbol = symbol as IPropertySymbol;
                            type = propertySymbol.Type;
                        }
                        bool found = false;
                        if (type == null)
                        {
                            curDoc = curDoc.WithText(SourceText.From(originCode));
                            return null;
                        }
                        // GetMembers returns only members declared on the type itself, matched by
                        // exact name. The first match wins, so among overloads the first one
                        // returned is used.
                        var members = type.GetMembers();
                        foreach (var tmp in members)
                        {
                            if (tmp.Name == needText)
                            {
                                symbol = tmp;
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            // Next come the interfaces the type lists directly; base classes are
                            // not searched.
                            foreach (var tmp in type.Interfaces)
                            {
                                if (found) break;
                                var interfaces = tmp.GetMembers();
                                foreach (var tmp2 in interfaces)
                                {
                                    if (tmp2.Name == needText)
                                    {
                                        symbol = tmp2;
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!found)
                        {
                            curDoc = curDoc.WithText(SourceText.From(originCode));
                            return null;
                        }
                    }
                }
                // Set only when the final symbol is a local; otherwise every result carries null
                // here.
                ILocalSymbol LocalSymbol = null;
                if (symbol is ILocalSymbol)
                {
                    LocalSymbol = symbol as ILocalSymbol;
                }
                IEnumerable<Microsoft.CodeAnalysis.FindSymbols.ReferencedSymbol> references = null;
                if (symbol != null)
                    references = await Microsoft.CodeAnalysis.FindSymbols.SymbolFinder.FindReferencesAsync(symbol, curDoc.Project.Solution);
                List<CodeAnalysis_Parser.MemberXmlInfo> mxiList = new List<CodeAnalysis_Parser.MemberXmlInfo>();
                CodeAnalysis_Parser.MemberXmlInfo mxiTmp = null;

                List<MethodBase> miList = new List<MethodBase>();
                Microsoft.CodeAnalysis.IMethodSymbol methodSymbol = null;
                string returnStr = "";
                // For a method, this collects the alias of its return type and the reflection
                // methods that match its method, type and assembly names. Each documentation entry
                // is later paired with one of these MethodBase objects.
                if (symbol is Microsoft.CodeAnalysis.IMethodSymbol)
                {
                    methodSymbol = symbol as Microsoft.CodeAnalysis.IMethodSymbol;
                    var its = methodSymbol.ContainingType;
                    var ias = symbol.ContainingAssembly;
                    returnStr = CodeAnalysisAssit.GetTypeNameAlias(methodSymbol.ReturnType);
                    miList = GetMethodInfoFromReferenceAssembliesList(methodSymbol.Name, its.Name, ias.Name);
                }
                if (symbol is IPropertySymbol)
                {
                    var propertyS = symbol as IPropertySymbol;
                    returnStr = CodeAnalysisAssit.GetTypeNameAlias(propertyS.Type);
                }
                if (references != null)
                {
                    if (references.Count() > 0)
                    {
                        bool isRef = false;
                        // commentId is Roslyn's documentation ID, e.g.
                        // M:Ns.Type.Run(System.Int32); its leading letter gives the member kind.
                        var commentId = references.First().Definition.GetDocumentationCommentId();
                        var comment = references.First().Definition.GetDocumentationCommentXml();
                        // An empty embedded comment falls back to the assembly's documentation
                        // through the parser, and isRef records that the text came from there.
                        if (comment == "" && symbol.ContainingAssembly != null)
                        {
                            comment = parser.GetCommentFromMember(symbol.ContainingAssembly.Name, commentId);
                            isRef = true;
                        }

                        if (comment != "")
                        {
                            mxiTmp = CodeAnalysis_Parser.GetInfoFromXmlMember(comment);
                            if (methodSymbol != null)
                                mxiTmp.IMI = methodSymbol;
                            mxiTmp.LocalSymbol = LocalSymbol;
                            mxiTmp.Symbol = symbol;
                            mxiTmp.Reference = symbol.DeclaringSyntaxReferences;
                            mxiTmp.MI = GetMIFromParamStructure(miList, mxiTmp);
                            mxiTmp.ReturnStr = returnStr;
                            if (mxiTmp != null)
                            {
                                // For a method documented through that fallback, each overload's
                                // comment becomes its own entry, paired with a MethodBase from
                                // miList. If no overload comments are found, the single entry is
                                // used.
                                if (isRef && mxiTmp.Type == "M")
                                {
                                    var comments = parser.GetCommentWithOverloadFromMember(symbol.ContainingAssembly.Name, commentId);
                                    if (comments == null || comments.Count == 0)
                                        mxiList.Add(mxiTmp);
                                    else
                                    {
                                        foreach (string tmpStr in comments)
                                        {
                                            mxiTmp = CodeAnalysis_Parser.GetInfoFromXmlMember(tmpStr);
                                            mxiTmp.MI = GetMIFromParamStructure(miList, mxiTmp);
                                            if (methodSymbol != null)
                                                mxiTmp.IMI = methodSymbol;
                                            mxiTmp.LocalSymbol = LocalSymbol;
                                            mxiTmp.Symbol = symbol;
                                            mxiTmp.Reference = symbol.DeclaringSyntaxReferences;
                                            mxiTmp.ReturnStr = returnStr;
                                            if (mxiTmp != null)
                                                mxiList.Add(mxiTmp);
                                        }
                                    }
                                }
                                else
                                {
                                    mxiList.Add(mxiTmp);
                                }
                            }
                        }
                        else
                        {
                            // With no comment but a documentation ID, the entry takes the ID's
                            // prefix as its kind and the full ID as its name, e.g. P:Ns.Type.Count
                            // gives kind P.
                            if (commentId != null)
                            {
                                mxiTmp = new CodeAnalysis_Parser.MemberXmlInfo();
                                string type = "";
                                if (commentId != "" && commentId.Contains(":"))
                                {
                                    type = commentId.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries)[0];
                                }
                                if (miList != null)
                                {
                                    if (miList.Count > 0)
                                        mxiTmp.MI = miList[0];
                                }
                                if (methodSymbol != null)
                                    mxiTmp.IMI = methodSymbol;
                                mxiTmp.LocalSymbol = LocalSymbol;
                                mxiTmp.Symbol = symbol;
                                mxiTmp.Reference = symbol.DeclaringSyntaxReferences;
                                mxiTmp.Type = type;
                                mxiTmp.Name = commentId;
                                mxiTmp.ReturnStr = returnStr;
                                mxiList.Add(mxiTmp);
                            }
                            else//local var
                            {
                                // With no documentation ID, as for a local variable, the entry is
                                // named by the symbol's plain name.
                                mxiTmp = new CodeAnalysis_Parser.MemberXmlInfo();
                                if (miList != null)
                                {
                                    if (miList.Count > 0)
                                        mxiTmp.MI = miList[0];
                                }
                                if (methodSymbol != null)
                                    mxiTmp.IMI = methodSymbol;
                                mxiTmp.LocalSymbol = LocalSymbol;
                                mxiTmp.Reference = symbol.DeclaringSyntaxReferences;
                                mxiTmp.Name = symbol.Name;
                                mxiTmp.Symbol = symbol;
                                mxiTmp.ReturnStr = returnStr;
                                mxiList.Add(mxiTmp);
                            }
                        }
                    }
                }
                // Resets the local document copy to the original text before returning.
                curDoc = curDoc.WithText(SourceText.From(originCode));
                if (mxiList != null)
                {
                    if (mxiList.Count > 0)
                        return mxiList;
                }
            }
            // Reached when there is no project, no symbol, no references or no entries to return.
            return null;
        }

    }
}
