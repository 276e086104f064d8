/*
 * Builds the script editor control's whole UI in code and holds static state shared by every
 * editor instance. InitializeComponent creates the run-button bar, the main menu, the toolbar, an
 * AvalonDock document area and an info panel, wires each control to its click or event handler,
 * and stacks them in a DockPanel that becomes the control's Content. Static members keep the list
 * of position records, a type-to-extension-method map and the routed commands.
 * ReflectionExtensions collects extension methods whose first parameter matches a given type by
 * namespace and name, caches each assembly's static classes, and recurses into the type's
 * interfaces.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ScintillaNET;
using Microsoft.Win32;
using AvalonDock;
using AvalonDock.Layout;
using AvalonDock.Themes;
using System;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Linq;
using Microsoft.CodeAnalysis.Editing;
using System.Windows.Shapes;
using BradeZo.UControl;
using BradeZo.Viewer.View;
using System.Reflection;
using System.Xml.XPath;
using static BradeZo.Modules.ScriptEditor.ReflectionExtensions;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics;
using EventManager = System.Windows.EventManager;
using Microsoft.CodeAnalysis.Host.Mef;
using System.Collections.Immutable;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO.Compression;
using QRCoder;
using System.Net.NetworkInformation;
using static System.Net.Mime.MediaTypeNames;
using GZipStream = System.IO.Compression.GZipStream;
using System.Windows.Media.Animation;
using ThreadState = System.Threading.ThreadState;

namespace BradeZo.Modules.ScriptEditor
{
    public partial class EditorEntity : UserControl, INotifyPropertyChanged
    {
        #region 签名|属性
        private static bool isFirst = false;

        /// <summary>
        /// Static, so one list is shared by all EditorEntity instances rather than kept per editor.
        /// </summary>
        private static List<PositionRecord> PositionRecordList = new List<PositionRecord>();

        /// <summary>
        /// A position in a file: the path, a line, and a separate offset line, all set by the only
        /// constructor.
        /// </summary>
        public class PositionRecord
        {
            public PositionRecord(string filePath, int line, int offsetLine)
            {
                FilePath = filePath;
                Line = line;
                OffsetLine = offsetLine;
            }

            public string FilePath
            {
                get => filePath;
                set => filePath = value;
            }

            public int Line
            {
                get => line;
                set => line = value;
            }

            public int OffsetLine { get; set; }

            private string filePath = "";
            private int line = -1;
        }

        /// <summary>
        /// Static map from a type to a list of MethodInfo, shared across all editors.
        /// </summary>
        internal static Dictionary<Type, List<MethodInfo>> ExtensionMethodsMapping { get; set; } = new Dictionary<Type, List<MethodInfo>>();


        public static string CurrentFont = "";
        /// <summary>
        /// Evaluated once, when the class is first used, as a path below the application directory.
        /// </summary>
        private static string DebuggerPath = Associate.GetApplicationDirectory() + "\\Debugger\\x64\\Debug\\net6.0-windows";

        #endregion

        /// <summary>
        /// Static RoutedCommand objects give every editor instance the same command identities; a
        /// RoutedCommand does nothing until a CommandBinding handles it.
        /// </summary>
        public static RoutedCommand NewFileCommand = new RoutedCommand();
        public static RoutedCommand OpenFileCommand = new RoutedCommand();
        public static RoutedCommand SaveFileCommand = new RoutedCommand();
        public static RoutedCommand SaveAllFilesCommand = new RoutedCommand();
        public static RoutedCommand PrintFileCommand = new RoutedCommand();
        public static RoutedCommand UndoCommand = new RoutedCommand();
        public static RoutedCommand RedoCommand = new RoutedCommand();
        public static RoutedCommand CutCommand = new RoutedCommand();
        public static RoutedCommand CopyCommand = new RoutedCommand();
        public static RoutedCommand PasteCommand = new RoutedCommand();
        public static RoutedCommand SelectAllCommand = new RoutedCommand();
        public static RoutedCommand IncrementalSearchCommand = new RoutedCommand();
        public static RoutedCommand FindCommand = new RoutedCommand();
        public static RoutedCommand ReplaceCommand = new RoutedCommand();
        public static RoutedCommand GotoCommand = new RoutedCommand();
        /// <summary>
        /// Contract for a control that exposes a settable ScriptEditor.
        /// </summary>
        public interface IEditorControl
        {
            ScriptEditor Editor { get; set; }
        }

        /// <summary>
        /// P/Invoke entry points into ole32 for a COM bind context and the running object table.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("ole32.dll", EntryPoint = "CreateBindCtx")]
            public static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);

            [DllImport("ole32.dll", EntryPoint = "GetRunningObjectTable")]
            public static extern void GetRunningObjectTable(int reserved, out IRunningObjectTable prot);
        }

        #region 布局
        /// <summary>
        /// These layout fields are assigned only in InitializeComponent and stay null until it has
        /// run.
        /// </summary>
        internal System.Windows.Controls.Border MainBorder;
        internal System.Windows.Controls.Border Border_Menu;
        internal FButton Btn_Compile;
        internal FButton Btn_Run;
        internal FButton Btn_Stop;
        internal FButton Btn_SimInSide;
        internal FButton Btn_Sim;
        internal FButton Btn_CreateGitProj;
        internal FButton Btn_OpenGit;
        internal FButton Btn_OpenApis;
        internal System.Windows.Controls.Menu MainMenu;
        internal System.Windows.Controls.MenuItem undoMenuItem;
        internal System.Windows.Controls.MenuItem redoMenuItem;
        internal System.Windows.Controls.MenuItem cutMenuItem;
        internal System.Windows.Controls.MenuItem copyMenuItem;
        internal System.Windows.Controls.MenuItem pasteMenuItem;
        internal System.Windows.Controls.MenuItem selectLine;
        internal System.Windows.Controls.MenuItem selectAllMenuItem;
        internal System.Windows.Controls.MenuItem clearSelection;
        internal System.Windows.Controls.MenuItem findMenuItem;
        internal System.Windows.Controls.MenuItem replaceMenuItem;
        internal System.Windows.Controls.MenuItem gotoMenuItem;
        internal System.Windows.Controls.MenuItem toggleBookmarkMenuItem;
        internal System.Windows.Controls.MenuItem previousBookmarkMenuItem;
        internal System.Windows.Controls.MenuItem nextBookmarkMenuItem;
        internal System.Windows.Controls.MenuItem clearBookmarksMenuItem;
        internal System.Windows.Controls.MenuItem makeUpperCaseMenuItem;
        internal System.Windows.Controls.MenuItem makeLowerCaseMenuItem;
        internal System.Windows.Controls.MenuItem toolbarMenuItem;
        internal System.Windows.Controls.MenuItem showCompileInfo;
        internal System.Windows.Controls.MenuItem whitespaceMenuItem;
        internal System.Windows.Controls.MenuItem wordWrapMenuItem;
        internal System.Windows.Controls.MenuItem endOfLineMenuItem;
        internal System.Windows.Controls.MenuItem zoomInMenuItem;
        internal System.Windows.Controls.MenuItem zoomOutMenuItem;
        internal System.Windows.Controls.MenuItem resetZoomMenuItem;
        internal System.Windows.Controls.MenuItem lineNumbersMenuItem;
        internal System.Windows.Controls.MenuItem foldLevelMenuItem;
        internal System.Windows.Controls.MenuItem unfoldLevelMenuItem;
        internal System.Windows.Controls.MenuItem foldAllMenuItem;
        internal System.Windows.Controls.MenuItem unfoldAllMenuItem;
        internal System.Windows.Controls.MenuItem closeWindowMenuItem;
        internal System.Windows.Controls.Primitives.ToolBarPanel toolStrip;
        internal FButton MenuBtn1;
        internal Split MenuBtn2;
        internal FButton MenuBtn3;
        internal FButton Btn_Formatting;
        internal System.Windows.Controls.Grid DockGrid;
        internal DockingManager dockPanel;
        internal LayoutRoot Root;
        internal LayoutDocumentPane documentsContainer;
        internal System.Windows.Controls.ScrollViewer scrolls;
        internal NGrid gridInfoPanel;

        /// <summary>
        /// Attaches the handler to Click, so a checkable item built here still raises Click besides
        /// Checked and Unchecked.
        /// </summary>
        private static System.Windows.Controls.MenuItem CreateMenuItem(string header, RoutedEventHandler click)
        {
            var item = new System.Windows.Controls.MenuItem { Header = header };
            item.Click += click;
            return item;
        }

        /// <summary>
        /// Order matters in the final DockPanel: the run bar, menu and toolbar dock to the top in
        /// the order they are added, and DockGrid, added last, fills the remaining space.
        /// DockGrid's first row is star-sized and the second is Auto, so the info panel's
        /// ScrollViewer takes only its desired height and the documents take the rest. The two font
        /// items share FontChanged, and showCompileInfo routes both Checked and Unchecked to
        /// CompileInfoCheckChanged, so those handlers must tell the cases apart themselves.
        /// </summary>
        private void InitializeComponent()
        {
            Loaded += UserControl_Loaded;
            Unloaded += UserControl_Unloaded;

            // 运行按钮栏
            Btn_Compile = new FButton();
            Btn_Run = new FButton();
            Btn_Stop = new FButton();
            Btn_SimInSide = new FButton();
            Btn_Sim = new FButton();
            Btn_CreateGitProj = new FButton();
            Btn_OpenGit = new FButton();
            Btn_OpenApis = new FButton();
            Btn_Compile.Content = CoreHelper.Map("编译");
            Btn_Compile.Click += Btn_Compile_Click;
            Btn_Run.Content = CoreHelper.Map("运行");
            Btn_Run.Click += Btn_Run_Click;
            Btn_Stop.Content = CoreHelper.Map("停止");
            Btn_Stop.Click += Btn_Stop_Click;
            Btn_SimInSide.Content = CoreHelper.Map("调试");
            Btn_SimInSide.Click += Btn_SimInside_Click;
            Btn_Sim.Content = CoreHelper.Map("附加");
            Btn_Sim.Click += Btn_Sim_Click;
            Btn_CreateGitProj.Content = CoreHelper.Map("创建Git项目");
            Btn_CreateGitProj.Click += Btn_CreateGitProj_Click;
            Btn_OpenGit.Content = "Git";
            Btn_OpenGit.Click += Btn_OpenGit_Click;
            Btn_OpenApis.Content = "API";
            Btn_OpenApis.Click += Btn_OpenApis_Click;
            var menuButtons = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            menuButtons.Children.Add(Btn_Compile);
            menuButtons.Children.Add(Btn_Run);
            menuButtons.Children.Add(Btn_Stop);
            menuButtons.Children.Add(Btn_SimInSide);
            menuButtons.Children.Add(Btn_Sim);
            menuButtons.Children.Add(Btn_CreateGitProj);
            menuButtons.Children.Add(Btn_OpenGit);
            menuButtons.Children.Add(Btn_OpenApis);
            Border_Menu = new System.Windows.Controls.Border { Child = menuButtons };

            // 菜单
            undoMenuItem = CreateMenuItem("Undo", undoMenuItem_Click);
            redoMenuItem = CreateMenuItem("Redo", redoMenuItem_Click);
            cutMenuItem = CreateMenuItem("Cut", cutMenuItem_Click);
            copyMenuItem = CreateMenuItem("Copy", copyMenuItem_Click);
            pasteMenuItem = CreateMenuItem("Paste", pasteMenuItem_Click);
            selectLine = CreateMenuItem("Select Line", selectLineMenuItem_Click);
            selectAllMenuItem = CreateMenuItem("Select All", selectAllMenuItem_Click);
            clearSelection = CreateMenuItem("Clear Selection", clearSelectionMenuItem_Click);
            findMenuItem = CreateMenuItem("Find", findMenuItem_Click);
            replaceMenuItem = CreateMenuItem("Replace", replaceMenuItem_Click);
            gotoMenuItem = CreateMenuItem("Go To", gotoMenuItem_Click);
            toggleBookmarkMenuItem = CreateMenuItem("Toggle Bookmark", toggleBookmarkMenuItem_Click);
            previousBookmarkMenuItem = CreateMenuItem("Previous Bookmark", previousBookmarkMenuItem_Click);
            nextBookmarkMenuItem = CreateMenuItem("Next Bookmark", nextBookmarkMenuItem_Click);
            clearBookmarksMenuItem = CreateMenuItem("Clear Bookmarks", clearBookmarksMenuItem_Click);
            makeUpperCaseMenuItem = CreateMenuItem("Make Upper Case", makeUpperCaseMenuItem_Click);
            makeLowerCaseMenuItem = CreateMenuItem("Make Lower Case", makeLowerCaseMenuItem_Click);
            toolbarMenuItem = CreateMenuItem("Toolbar", toolbarMenuItem_Click);
            showCompileInfo = CreateMenuItem("Compile Info", showCompileInfo_Click);
            showCompileInfo.IsCheckable = true;
            showCompileInfo.Checked += CompileInfoCheckChanged;
            showCompileInfo.Unchecked += CompileInfoCheckChanged;
            var fontMenuItem1 = CreateMenuItem("Consolas", FontChanged);
            var fontMenuItem2 = CreateMenuItem("Courier New", FontChanged);
            whitespaceMenuItem = CreateMenuItem("Whitespace", whitespaceMenuItem_Click);
            wordWrapMenuItem = CreateMenuItem("Word Wrap", wordWrapMenuItem_Click);
            endOfLineMenuItem = CreateMenuItem("End Of Line", endOfLineMenuItem_Click);
            zoomInMenuItem = CreateMenuItem("Zoom In", zoomInMenuItem_Click);
            zoomOutMenuItem = CreateMenuItem("Zoom Out", zoomOutMenuItem_Click);
            resetZoomMenuItem = CreateMenuItem("Reset Zoom", resetZoomMenuItem_Click);
            lineNumbersMenuItem = CreateMenuItem("Line Numbers", lineNumbersMenuItem_Click);
            foldLevelMenuItem = CreateMenuItem("Fold Level", foldLevelMenuItem_Click);
            unfoldLevelMenuItem = CreateMenuItem("Unfold Level", unfoldLevelMenuItem_Click);
            foldAllMenuItem = CreateMenuItem("Fold All", foldAllMenuItem_Click);
            unfoldAllMenuItem = CreateMenuItem("Unfold All", unfoldAllMenuItem_Click);
            closeWindowMenuItem = CreateMenuItem("Close Window", closeWindowMenuItem_Click);

            var fileMenu = new System.Windows.Controls.MenuItem { Header = "File" };
            fileMenu.Items.Add(CreateMenuItem("Save", saveMenuItem_Click));
            fileMenu.Items.Add(CreateMenuItem("Save As", saveAsMenuItem_Click));
            fileMenu.Items.Add(CreateMenuItem("Save All", saveAllMenuItem_Click));
            fileMenu.Items.Add(CreateMenuItem("Add File", MI_AddFile));
            fileMenu.Items.Add(CreateMenuItem("Rename File", MI_Rename));

            var editMenu = new System.Windows.Controls.MenuItem { Header = "Edit" };
            editMenu.Items.Add(undoMenuItem);
            editMenu.Items.Add(redoMenuItem);
            editMenu.Items.Add(cutMenuItem);
            editMenu.Items.Add(copyMenuItem);
            editMenu.Items.Add(pasteMenuItem);
            editMenu.Items.Add(selectLine);
            editMenu.Items.Add(selectAllMenuItem);
            editMenu.Items.Add(clearSelection);
            editMenu.Items.Add(findMenuItem);
            editMenu.Items.Add(replaceMenuItem);
            editMenu.Items.Add(gotoMenuItem);
            editMenu.Items.Add(toggleBookmarkMenuItem);
            editMenu.Items.Add(previousBookmarkMenuItem);
            editMenu.Items.Add(nextBookmarkMenuItem);
            editMenu.Items.Add(clearBookmarksMenuItem);
            editMenu.Items.Add(makeUpperCaseMenuItem);
            editMenu.Items.Add(makeLowerCaseMenuItem);
            editMenu.Items.Add(CreateMenuItem("Incremental Search", incrementalSearchMenuItem_Click));
            editMenu.Items.Add(CreateMenuItem("Comment", commentMenuItem_Click));
            editMenu.Items.Add(CreateMenuItem("Uncomment", uncommentMenuItem_Click));
            editMenu.Items.Add(CreateMenuItem("Increase Indent", indentIncMenuItem_Click));
            editMenu.Items.Add(CreateMenuItem("Decrease Indent", indentDecMenuItem_Click));

            var fontMenu = new System.Windows.Controls.MenuItem { Header = "Font" };
            fontMenu.Items.Add(fontMenuItem1);
            fontMenu.Items.Add(fontMenuItem2);

            var viewMenu = new System.Windows.Controls.MenuItem { Header = "View" };
            viewMenu.Items.Add(toolbarMenuItem);
            viewMenu.Items.Add(showCompileInfo);
            viewMenu.Items.Add(CreateMenuItem("Close Compile Info", Btn_CloseCompileInfo));
            viewMenu.Items.Add(fontMenu);
            viewMenu.Items.Add(whitespaceMenuItem);
            viewMenu.Items.Add(wordWrapMenuItem);
            viewMenu.Items.Add(endOfLineMenuItem);
            viewMenu.Items.Add(zoomInMenuItem);
            viewMenu.Items.Add(zoomOutMenuItem);
            viewMenu.Items.Add(resetZoomMenuItem);
            viewMenu.Items.Add(lineNumbersMenuItem);
            viewMenu.Items.Add(foldLevelMenuItem);
            viewMenu.Items.Add(unfoldLevelMenuItem);
            viewMenu.Items.Add(foldAllMenuItem);
            viewMenu.Items.Add(unfoldAllMenuItem);

            var projectMenu = new System.Windows.Controls.MenuItem { Header = "Project" };
            projectMenu.Items.Add(CreateMenuItem("New Project", Btn_CreateNewProject_Click));
            projectMenu.Items.Add(CreateMenuItem("Project Config", Btn_ConfigProject_Click));
            projectMenu.Items.Add(CreateMenuItem("Delete Project", Btn_RemoveNewProject_Click));
            projectMenu.Items.Add(CreateMenuItem("Open Project Folder", MI_OpenDir));
            projectMenu.Items.Add(CreateMenuItem("Update APP Projects From Template", Btn_AddAPPByTemplete_Click));

            var windowMenu = new System.Windows.Controls.MenuItem { Header = "Window" };
            windowMenu.Items.Add(closeWindowMenuItem);

            MainMenu = new System.Windows.Controls.Menu();
            MainMenu.Items.Add(fileMenu);
            MainMenu.Items.Add(editMenu);
            MainMenu.Items.Add(viewMenu);
            MainMenu.Items.Add(projectMenu);
            MainMenu.Items.Add(windowMenu);

            // 工具栏
            var newButton = new System.Windows.Controls.Button { Content = "New" };
            newButton.Click += newMenuItem_Click;
            var openButton = new System.Windows.Controls.Button { Content = "Open" };
            openButton.Click += openMenuItem_Click;
            var backButton = new System.Windows.Controls.Button { Content = "Back" };
            backButton.Click += Btn_MovePrev_Click;
            var forwardButton = new System.Windows.Controls.Button { Content = "Forward" };
            forwardButton.Click += Btn_MoveNext_Click;
            MenuBtn1 = new FButton();
            MenuBtn2 = new Split();
            MenuBtn3 = new FButton();
            Btn_Formatting = new FButton { Content = CoreHelper.Map("格式化") };
            Btn_Formatting.Click += Btn_Formatting_Click;
            toolStrip = new System.Windows.Controls.Primitives.ToolBarPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            toolStrip.Children.Add(newButton);
            toolStrip.Children.Add(openButton);
            toolStrip.Children.Add(backButton);
            toolStrip.Children.Add(forwardButton);
            toolStrip.Children.Add(MenuBtn1);
            toolStrip.Children.Add(MenuBtn2);
            toolStrip.Children.Add(MenuBtn3);
            toolStrip.Children.Add(Btn_Formatting);

            // 文档区
            documentsContainer = new LayoutDocumentPane();
            Root = new LayoutRoot();
            Root.RootPanel.Children.Add(documentsContainer);
            dockPanel = new DockingManager { Layout = Root };
            dockPanel.ActiveContentChanged += dockPanel_ActiveContentChanged;
            dockPanel.DocumentClosed += dockPanel_DocumentClosed;
            dockPanel.LayoutFloatingWindowControlCreated += dockPanel_LayoutFloatingWindowControlCreated;
            dockPanel.LayoutFloatingWindowControlClosed += dockPanel_LayoutFloatingWindowControlClosed;

            // 信息区
            gridInfoPanel = new NGrid();
            scrolls = new System.Windows.Controls.ScrollViewer { Content = gridInfoPanel };

            DockGrid = new System.Windows.Controls.Grid();
            DockGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            DockGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
            System.Windows.Controls.Grid.SetRow(dockPanel, 0);
            System.Windows.Controls.Grid.SetRow(scrolls, 1);
            DockGrid.Children.Add(dockPanel);
            DockGrid.Children.Add(scrolls);
            DockGrid.SizeChanged += DockGrid_SizeChanged;

            var mainPanel = new System.Windows.Controls.DockPanel();
            System.Windows.Controls.DockPanel.SetDock(Border_Menu, System.Windows.Controls.Dock.Top);
            System.Windows.Controls.DockPanel.SetDock(MainMenu, System.Windows.Controls.Dock.Top);
            System.Windows.Controls.DockPanel.SetDock(toolStrip, System.Windows.Controls.Dock.Top);
            mainPanel.Children.Add(Border_Menu);
            mainPanel.Children.Add(MainMenu);
            mainPanel.Children.Add(toolStrip);
            mainPanel.Children.Add(DockGrid);

            MainBorder = new System.Windows.Controls.Border { Child = mainPanel };
            Content = MainBorder;
        }
        #endregion
    }

    /// <summary>
    /// A C# static class compiles to an abstract sealed type, which is how the filter below finds
    /// candidate extension classes.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Per-assembly cache of candidate static classes, so GetTypes scans each assembly only
        /// once.
        /// </summary>
        private static Dictionary<Assembly, List<Type>> LocalTypes { get; set; } = new Dictionary<Assembly, List<Type>>();

        /// <summary>
        /// Appends to list and never clears it. Because interfaces are visited recursively and each
        /// interface's GetInterfaces repeats the ones it inherits, the same method can be appended
        /// more than once.
        /// </summary>
        public static void GetExtensionMethods(this Type type, List<MethodInfo> list, Assembly extensionsAssembly)
        {
            // Every exception is swallowed, leaving list with whatever was appended before the
            // failure.
            try
            {
                List<Type> StaticClass = new List<Type>();
                if (LocalTypes.TryGetValue(extensionsAssembly, out var Types))
                {
                    StaticClass = Types;
                }
                else
                {
                    // Keeps top-level, non-generic, abstract sealed types, which are the classes
                    // C# allows extension methods in.
                    StaticClass = extensionsAssembly.GetTypes()
                        .Where(t => !t.IsGenericType // 排除泛型类型
                            && !t.IsNested // 排除嵌套类
                            && t.IsAbstract && t.IsSealed)
                        .ToList();
                    // TryAdd leaves any existing entry for the assembly unchanged.
                    LocalTypes.TryAdd(extensionsAssembly, StaticClass);
                }
                // Matches the first parameter by namespace and Name, not by type identity. A
                // generic Name carries only its arity, so an extension on IEnumerable<T>
                // (System.Collections.Generic, IEnumerable`1) matches a type whose interface is
                // IEnumerable<int>, whatever the type argument. Taking parameter [0] is valid
                // because an extension method always has at least one parameter.
                var methods = StaticClass
                        .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic), (t, m) => new { t, m })
                        .Where(a => a.m.IsDefined(typeof(ExtensionAttribute), false))
                        .Where(a => a.m.GetParameters()[0].ParameterType.Namespace == type.Namespace && a.m.GetParameters()[0].ParameterType.Name == type.Name)
                        .Select(a => a.m);
                // The lazy query runs here, and only matching methods are appended.
                list.AddRange(methods);

                // 处理接口扩展方法(增加null检查)
                Type[]? interfaces = type.GetInterfaces();
                if (interfaces != null)
                {
                    foreach (Type i in interfaces)
                    {
                        // Each interface is searched as if it were the type itself, so extensions
                        // declared on implemented interfaces are included too.
                        GetExtensionMethods(i, list, extensionsAssembly);
                    }
                }
            }
            catch
            {

            }
        }
    }
}
