/*
 * Hosts the script editor's docking area and the auxiliary panels and windows that sit around it.
 * When loaded, it applies the dock theme, starts a background parse thread and subscribes to the
 * main window's key hook, where Ctrl+F, Ctrl+Shift+F and Ctrl+H open a find/replace window near
 * the top right of the editor. Helper controls are created on demand by Show<T>, kept in
 * OtherControls, found again by exact type and removed by Hide<T>. A bounded history of file/line
 * positions, indexed by curPtr, backs the next/previous navigation, with MoveTo opening or
 * activating the file and scrolling to the line.
 */
namespace BradeZo.Modules.ScriptEditor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using AvalonDock.Themes;
using AvalonDock.Layout;
using ScintillaNET;
using System.Windows.Interop;
using BradeZo.Page;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BradeZo.UControl;

using BradeZo.Model;

using Control = System.Windows.Controls.Control;
using File = System.IO.File;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Keyboard = System.Windows.Input.Keyboard;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Rectangle = System.Windows.Shapes.Rectangle;
using Binding = System.Windows.Data.Binding;
using CheckBox = System.Windows.Controls.CheckBox;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using DataObject = System.Windows.DataObject;
using ComboBox = System.Windows.Controls.ComboBox;
using Async = System.Threading.Tasks.Task;
using Environment = System.Environment;
using Brush = System.Windows.Media.Brush;
using DataFormats = System.Windows.DataFormats;
using Button = System.Windows.Controls.Button;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Path = System.IO.Path;
using TextBox = System.Windows.Controls.TextBox;
using TreeViewFileExplorer.ShellClasses;
using System.IO.Ports;
using System.Diagnostics.Metrics;
using Newtonsoft.Json.Linq;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.Win32;
using BradeZo.Page.KeyHandler;

/// <summary>
/// Interaction logic for EditorEntity.xaml
/// </summary>
public partial class EditorEntity : UserControl,INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName fills propertyName with the calling member's name when no argument is
    /// given, so a property setter can call this with no argument.
    /// </summary>
    public void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// When true, UserControl_Loaded hides the project, simulation and menu controls, shrinks the
    /// toolbar and reopens every document that has a non-empty file path.
    /// </summary>
    public bool QuickScriptMode
    {
        get;set;
    } = false;
    // 共用 object
    public List<object> OtherControls
    {
        // Holds each control created by Show<T>. Lookups compare exact runtime types, so Show<T>
        // never creates a second instance of a type while one is still listed.
        get;set;
    }=new List<object>();

    /// <summary>
    /// Win32 call returning the foreground window's handle. The key handler compares it with this
    /// control's host window handle, so shortcuts only act when that window is in front.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();

    /// <summary>
    /// GDI call that adds the fonts in a font file for the current session and returns how many
    /// were added, zero on failure.
    /// </summary>
    [DllImport("gdi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int AddFontResource([In][MarshalAs(UnmanagedType.LPWStr)] string lpFileName);

    /// <summary>
    /// Index into PositionRecordList of the current navigation position. PositionRecordListAdd
    /// moves it to the last entry, and MoveNext/MovePrev step it while keeping it within
    /// 0..Count-1.
    /// </summary>
    private int curPtr = 0;
    /// <summary>
    /// 搜尋 Updown 共用之參數
    /// </summary>
    public bool WholeWord { get; set; } = true;
    public bool WordCase { get; set; } = true;

    /// <summary>
    /// Started in UserControl_Loaded at below-normal priority. As a background thread, it does not
    /// keep the process alive when the application exits.
    /// </summary>
    Thread ParseThread = null;

    private TimeSpan testTime;

    private const int AnnotationsStyle = 100;
    private const int AnnotationsExceptionStyle = 101;
    private const string NEW_DOCUMENT_TEXT = "Untitled";
    private const int LINE_NUMBERS_MARGIN_WIDTH = 50;
    private const int BACK_COLOR = 0x282828;
    private const int FORE_COLOR = 0xFFFFFF;
    /// <summary>
    /// Margin numbers and marker numbers are separate index spaces in Scintilla, so the bookmark
    /// margin and the marker constants can share the values 2 and 3 without clashing.
    /// </summary>
    private const int NUMBER_MARGIN = 1;
    private const int BOOKMARK_MARGIN = 2;
    private const int BOOKMARK_MARKER = 2;
    private const int BOOKMARK_Select_MARKER = 3;
    private const int FOLDING_MARGIN = 3;
    private const bool CODEFOLDING_CIRCULAR = false;
    private int _newDocumentCount;

    /// <summary>
    /// Indicator numbers select separate highlight layers. They are public so other code can set or
    /// clear the same layer.
    /// </summary>
    public const int Indicator_ErrLine = 0;
    public const int Indicator_SelectLine = 1;
    public const int Indicator_Exception = 8;

    private int _zoomLevel;

    /// <summary>
    /// Raw Scintilla message ids for setting and reading a line's indentation, used when sending
    /// messages directly to the control.
    /// </summary>
    private const int SCI_SETLINEINDENTATION = 2126;
    private const int SCI_GETLINEINDENTATION = 2127;

    private CodeAnalysis_Parser parser;

    public EditorEntity()
    {
        // The XAML tree must be built first, because the controls it names are used by every
        // handler below.
        InitializeComponent();

        // Create Find Dialog Asset
        FindReplaceAsset = new();
        // Key presses made while the find/replace dialog has focus reach FindReplace_KeyPressed
        // through this subscription.
        FindReplaceAsset.KeyPressed += new ScintillaNET_FindReplaceDialog.FindReplace.KeyPressedHandler(FindReplace_KeyPressed);
    }

    ProjectConfigClass curProjConfig = null;
    DocumentForm selectDoc = null;

    bool maxFlag = false;
    double leftPrev = 0;
    double topPrev = 0;
    double widthPrev = 0;
    double heightPrev = 0;
    string expandPath = "";
    ScriptFileSystemObjectInfo currentFileInfo = null;

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // While isFirst is false, a Loaded event only sets it to true and returns, so the setup
        // below runs on a later Loaded event.
        if (!isFirst)
        {
            isFirst = true;
            return;
        }

        // Any value other than "Dark" or "Light", including a missing resource, falls through to
        // the dark theme.
        var theme = Application.Current.FindResource("脚本编辑器主题") as string;

        if (theme == "Dark")
        {
            Vs2013DarkTheme newtheme = new Vs2013DarkTheme();
            dockPanel.Theme = newtheme;
        }
        else if (theme == "Light")
        {
            Vs2013LightTheme newtheme = new Vs2013LightTheme();
            dockPanel.Theme = newtheme;
        }
        else
        {
            Vs2013DarkTheme newtheme = new Vs2013DarkTheme();
            dockPanel.Theme = newtheme;
        }

        // A new parse thread is created and started on each Loaded event that passes the isFirst
        // check.
        ParseThread = new Thread(ParseThreadFunc);
        ParseThread.IsBackground = true;
        ParseThread.Priority = ThreadPriority.BelowNormal;
        ParseThread.Start();

        // Construction failures are swallowed and leave AutoComplete null, so code that uses it
        // has to check for null.
        if (AutoComplete == null)
        {
            try
            {
                AutoComplete = new PCAutoCompleteView(this);
            }
            catch
            {
            }
        }

        // Paired with the unsubscription in UserControl_Unloaded, so an unloaded editor stops
        // reacting to main-window keys.
        DataModel.mainWin.HookKeyDown += MainWin_HookKeyDown;

        GridInfoPanel.ChildrenChanged += ScriptInfoPanel_ChildrenChanged;

        if (QuickScriptMode == true)
        {
            // 隱藏按鈕 project相關,local編譯,離線模擬,選單,工具列
            Btn_CreateGitProj.Visibility = Visibility.Collapsed;
            Btn_OpenGit.Visibility = Visibility.Collapsed;
            Btn_Sim.Visibility= Visibility.Collapsed;
            MenuBtn1.Visibility=Visibility.Collapsed;
            MenuBtn2.Visibility = Visibility.Collapsed;
            MenuBtn3.Visibility = Visibility.Collapsed;
            // 修改工具列高度
            Border_Menu.Height = 32;
            Border_Menu.Padding=new Thickness(1);

            // 隱藏主選單
            MainMenu.Visibility=Visibility.Collapsed;
            MainBorder.BorderThickness= new Thickness(0);

            var docForms = GetAllDocuments();
            foreach(var doc in docForms)
            {
                // Empty paths are skipped because the Substring calls below need at least one
                // character.
                if (doc.FilePath == "")
                    continue;

                // Only the first character is lowercased, e.g. "C:\s\a.cs" becomes "c:\s\a.cs",
                // which normalizes the drive letter the same way MoveTo does.
                var docPath = doc.FilePath.Substring(0,1).ToLower() + doc.FilePath.Substring(1);
                
                var o=OpenFile(docPath, 7);

                var dirName = ScriptTreeView.GetDirtoryNameFromFileName(doc.FilePath);
                var projPath=ScriptTreeView.GetProjectPathFromFileName(doc.FilePath);
                // Each reopened document also reselects its project in the tree, so the project of
                // the last document in the loop ends up selected.
                SelectProjectChanged(dirName, projPath);

            }

            // Called with null arguments to refresh state for the active document after all files
            // are reopened.
            dockPanel_ActiveContentChanged(null,null);
        }

    }

    private void ScriptInfoPanel_ChildrenChanged(object sender, NStackPanel.ChildrenEventArgs args)
    {
        // Both the panel and its scroll container are shown while it has children and collapsed
        // when it becomes empty; a negative count changes neither.
        if (args.Count > 0)
        {
            GridInfoPanel.Visibility = Visibility.Visible;
            scrolls.Visibility = Visibility.Visible;
        }
        else if (args.Count == 0)
        {
            GridInfoPanel.Visibility = Visibility.Collapsed;
            scrolls.Visibility = Visibility.Collapsed;
        }

        // Keeps OtherControls in step when a child is removed from the panel, so
        // SearchUserControlFromPanel no longer returns it.
        if (args.Mode == NStackPanel.ChildrenEventArgs.ModeEnum.Remove)
            OtherControls.Remove(args.Child);
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        // Undoes the subscriptions made in UserControl_Loaded and Init.
        DataModel.mainWin.HookKeyDown -= MainWin_HookKeyDown;

        if (Editor != null)
            Editor.LocationOrSizeChanged -= Editor_LocationChanged;

        GridInfoPanel.ChildrenChanged -= ScriptInfoPanel_ChildrenChanged;
    }

    public void Init()
    {
        // Must be called after Editor is assigned, since it dereferences it. Each call adds one
        // more subscription, while Unloaded removes one.
        Editor.LocationOrSizeChanged += Editor_LocationChanged;
    }

    public void Editor_LocationChanged(object sender, EventArgs args)
    {
        // Only a find/replace window that Show<T> created and that is still listed in
        // OtherControls is repositioned.
        var form = this.SearchUserControlFromPanel<ScriptFindAndReplace>();
        if (form != null)
        {
            var toMainWin = dockPanel.TransformToAncestor(Global.MainWin);
            // The window is placed 25 px in from the dock panel's right edge and 27 px down. For
            // example, with a panel 800 wide and a form 300 wide, the local point is (475, 27). It
            // is then mapped into main-window coordinates, and the main window's Left/Top are
            // added to get screen coordinates.
            Point localPos = new Point(dockPanel.ActualWidth - form.ActualWidth - 25, 27);
            Point mainWinPos = toMainWin.Transform(localPos);
            form.Left = Global.MainWin.Left + mainWinPos.X;
            form.Top = Global.MainWin.Top + mainWinPos.Y;
        }
    }

    public BradeZo.UControl.NGrid GridInfoPanel
    {
        get => gridInfoPanel;
    }
    /// <summary>
    /// Returns the first entry whose runtime type is exactly T, so a subclass of T is not matched;
    /// when nothing matches, it returns default(T), which is null for reference types.
    /// </summary>
    public T SearchUserControlFromPanel<T>()
    {
        Type type;
        foreach (var c in OtherControls)
        {
            type = c.GetType();

            if (type == typeof(T))
                return (T)c;
        }
        return default(T);
    }
    /// <summary>
    /// Windows are closed, and other controls are removed from GridInfoPanel, then dropped from
    /// OtherControls. If T is not a Control, nothing is found and nothing happens.
    /// </summary>
    public void Hide<T>()
    {
        Control control = this.SearchUserControlFromPanel<T>() as Control;

        if (control != null)
        {
            if (!(control is Window))
                GridInfoPanel.Children.Remove(control);
            else
                (control as Window).Close();
            OtherControls.Remove(control);

        }
    }
    public ScriptEditor Editor
    {
        get; set;
    }
    /// <summary>
    /// Returns the listed instance when one exists. Otherwise it creates T through its public
    /// parameterless constructor, passes the Editor to it if it implements IEditorControl, lists
    /// it, then either adds it to GridInfoPanel or shows it as a window with manual placement. Any
    /// exception during listing or showing is swallowed and default(T) is returned, as it is when T
    /// is not a Control.
    /// </summary>
    public T Show<T>()
    {
        Control control = this.SearchUserControlFromPanel<T>() as Control;
        if (control == null)
        {
            Type type = typeof(T);
            control = Activator.CreateInstance(type) as Control;

            IEditorControl edCtrl = control as IEditorControl;
            if (edCtrl != null)
                edCtrl.Editor = this.Editor;

            // 將不在 Winform 的 Edit 加入
            try
            {
                if (control != null)
                {
                    OtherControls.Add(control);

                    // 若通用使用的UserControl放進Column
                    if (!(control is Window))
                        GridInfoPanel.Children.Add(control);
                    else
                    {
                        (control as Window).WindowStartupLocation = WindowStartupLocation.Manual;
                        (control as Window).Show();
                    }
                    // Casting through object is needed because T has no constraint that would let
                    // a Control convert to it directly.
                    return (T)(object)control;
                }
            }
            catch
            {
            }
        }
        else
            return (T)(object)control;

        return default(T);
    }
    private void MainWin_HookKeyDown(object sender, KeyPressedArgs e)
    {
        // A key already marked as consumed is ignored, including one consumed by this handler on
        // an earlier run.
        if (e.Handler)
            return;

        // 若其他視窗未關閉，當Esc Key按下關閉視窗
        if (e.KeyPressed == Key.Escape)
        {
            // Escape closes the find/replace window whichever tab is active.
            Hide<ScriptFindAndReplace>();
        }
        if (Global.Instance?.ActiveTabName == "Tab_Script" || Global.Instance?.ScriptEditor?.IsVisible == true)
        {
            // Ctrl+Shift+F must be tested before Ctrl+F, because the Ctrl+F test below also
            // matches when Shift is held.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
                    (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift &&
                    e.KeyPressed == Key.F)
            {

                // Only reacts when the editor's own window (the main window, or the dock window the
                // menu opens it in) is in the foreground and the dock window is not inactive.
                if (Editor?.DockWin?.IsActive == false ||
                     !GetForegroundWindow().Equals(new WindowInteropHelper(Window.GetWindow(this)).Handle)
                   )
                    return;

                // With no dock window the point stays (0,0) and is unused. Otherwise it sums the
                // dock grid's offset in this control, this control's offset relative to Editor and
                // the dock window's screen position.
                Point ctrlLoc = Editor.DockWin == null ? new Point(0, 0) :
                DockGrid.TranslatePoint(new Point(0, 0), this)
                + new Vector(TranslatePoint(new Point(0, 0), Editor).X, TranslatePoint(new Point(0, 0), Editor).Y)
                + new Vector(Editor.DockWin.Left, Editor.DockWin.Top);
                {
                    // Hiding first closes any open find window, so the Show call below creates a
                    // fresh one instead of returning the existing instance.
                    this.Hide<ScriptFindAndReplace>();

                    var form = this.Show<ScriptFindAndReplace>();

                    form.Topmost = true;
                    form.WholeWord = WholeWord;
                    form.WordCase = WordCase;
                    // Only the Ctrl+Shift+F branch sets SHIFTSearch; the Ctrl+F and Ctrl+H
                    // branches leave it as the new form has it.
                    form.SHIFTSearch = true;
                    form.InitBtn();
                    form.Show(ScriptFindAndReplace.ShowTypeEnum.Find);

                    if (Editor.DockWin == null)
                    {
                        var toMainWin = dockPanel.TransformToAncestor(Global.MainWin);
                        Point localPos = new Point(dockPanel.ActualWidth - form.ActualWidth - 25, 27);
                        Point mainWinPos = toMainWin.Transform(localPos);
                        form.Left = Global.MainWin.Left + mainWinPos.X;
                        form.Top = Global.MainWin.Top + mainWinPos.Y;
                    }
                    else
                    {
                        // ActualWidth is zero before layout, so the main window's width is used as
                        // a fallback. The form is then aligned 1 px inside the right edge and 1 px
                        // below the top.
                        var width = ActualWidth != 0 ? ActualWidth : DataModel.mainWin.ActualWidth;

                        form.Left = ctrlLoc.X + width - form.ActualWidth - 1;
                        form.Top = ctrlLoc.Y + 1;
                    }
                }

                // Marks the key as consumed so this handler ignores it on a later run.
                e.Handler = true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
               e.KeyPressed == Key.F)
            {
                if (Editor?.DockWin?.IsActive == false ||
                     !GetForegroundWindow().Equals(new WindowInteropHelper(Window.GetWindow(this)).Handle)
                    )
                    return;

                Point ctrlLoc = Editor.DockWin == null ? new Point(0, 0) :
                DockGrid.TranslatePoint(new Point(0, 0), this)
                + new Vector(TranslatePoint(new Point(0, 0), Editor).X, TranslatePoint(new Point(0, 0), Editor).Y)
                + new Vector(Editor.DockWin.Left, Editor.DockWin.Top);
                {
                    this.Hide<ScriptFindAndReplace>();

                    var form = this.Show<ScriptFindAndReplace>();

                    form.Topmost = true;
                    form.WholeWord = WholeWord;
                    form.WordCase = WordCase;
                    form.InitBtn();
                    form.Show(ScriptFindAndReplace.ShowTypeEnum.Find);

                    if (Editor.DockWin == null)
                    {
                        var toMainWin = dockPanel.TransformToAncestor(Global.MainWin);
                        Point localPos = new Point(dockPanel.ActualWidth - form.ActualWidth - 25, 27);
                        Point mainWinPos = toMainWin.Transform(localPos);
                        form.Left = Global.MainWin.Left + mainWinPos.X;
                        form.Top = Global.MainWin.Top + mainWinPos.Y;
                    }
                    else
                    {
                        var width = ActualWidth != 0 ? ActualWidth : DataModel.mainWin.ActualWidth;

                        form.Left = ctrlLoc.X + width - form.ActualWidth - 1;
                        form.Top = ctrlLoc.Y + 1;
                    }
                }

                e.Handler = true;
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
                e.KeyPressed == Key.H)
            {
                if (Editor?.DockWin?.IsActive == false ||
                     !GetForegroundWindow().Equals(new WindowInteropHelper(Window.GetWindow(this)).Handle)
                    )
                    return;

                Point ctrlLoc = Editor.DockWin == null ? new Point(0, 0) :
                DockGrid.TranslatePoint(new Point(0, 0), this)
                + new Vector(TranslatePoint(new Point(0, 0), Editor).X, TranslatePoint(new Point(0, 0), Editor).Y)
                + new Vector(Editor.DockWin.Left, Editor.DockWin.Top);

                {
                    this.Hide<ScriptFindAndReplace>();
                    var form = this.Show<ScriptFindAndReplace>();

                    form.Topmost = true;
                    form.WholeWord = WholeWord;
                    form.WordCase = WordCase;
                    form.InitBtn();
                    // Same placement as the find branches, but the form opens in replace mode.
                    form.Show(ScriptFindAndReplace.ShowTypeEnum.Replace);

                    if (Editor.DockWin == null)
                    {
                        var toMainWin = dockPanel.TransformToAncestor(Global.MainWin);
                        Point localPos = new Point(dockPanel.ActualWidth - form.ActualWidth - 25, 27);
                        Point mainWinPos = toMainWin.Transform(localPos);
                        form.Left = Global.MainWin.Left + mainWinPos.X;
                        form.Top = Global.MainWin.Top + mainWinPos.Y;
                    }
                    else
                    {
                        var width = ActualWidth != 0 ? ActualWidth : DataModel.mainWin.ActualWidth;

                        form.Left = ctrlLoc.X + width - form.ActualWidth - 1;
                        form.Top = ctrlLoc.Y + 1;
                    }
                }

                e.Handler = true;
            }
        }

        // Any key arriving while the dock panel, this control or the active document's editor
        // (either its WPF host or the inner Scintilla control) has focus is marked consumed,
        // whether or not a shortcut above matched.
        if (dockPanel.IsFocused || this.IsFocused || (this.ActiveDocument?.Scintilla?.IsFocused == true || this.ActiveDocument?.Scintilla?.Scintilla.Focused == true))
            e.Handler = true;
    }

    public void PositionRecordListAddWithSpan(string filePath, int startSpan)
    {
        if (ActiveDocument is null || ActiveDocument.Scintilla is null)
            return;

        var _eol = ActiveDocument.Scintilla.LineFromPosition(startSpan) + 1;

        PositionRecordListAdd(filePath, _eol - (ActiveDocument.Scintilla.LinesOnScreen/2), 0);
    }

    public void PositionRecordListAdd(string filePath, int line, int offsetline)
    {
        if (ActiveDocument is null || ActiveDocument.Scintilla is null)
            return;

        // When the pointer is not on the last entry, only entries up to and including curPtr are
        // kept and those after it are dropped.
        if (PositionRecordList.Count > 0 && curPtr != (PositionRecordList.Count - 1))
            PositionRecordList = PositionRecordList.Take(curPtr + 1).ToList();

        // Adding the same file and line as the last entry does nothing, so repeated jumps to one
        // place make one history entry.
        if (PositionRecordList.LastOrDefault()?.FilePath == filePath && PositionRecordList.LastOrDefault()?.Line == line)
            return;

        PositionRecordList.Add(new PositionRecord(filePath, line, offsetline));
        // Once the list reaches 32 after an add, the oldest entry is dropped, so at most 31
        // entries remain; for example, 31 + 1 = 32, then back to 31.
        if (PositionRecordList.Count >= 32)
            PositionRecordList.RemoveAt(0);

        curPtr = PositionRecordList.Count - 1;
    }
    public void MoveTo(PositionRecord @record)
    {
        // MoveNext and MovePrev return null at the ends of the history, which makes this a no-op
        // there.
        if (@record == null)
            return;

        bool isExist = false;

        var docForms = GetAllDocuments();

        foreach (var doc in docForms)
        {
            if (doc.FilePath == "")
                continue;

            // Paths are compared after lowercasing only the first character, so "C:\a.cs" matches
            // "c:\a.cs", but a difference in case anywhere else is not a match.
            var docPath = doc.FilePath.Substring(0, 1).ToLower() + doc.FilePath.Substring(1);
            if (@record.FilePath == "")
                continue;

            var recordPath = @record.FilePath.Substring(0, 1).ToLower() + @record.FilePath.Substring(1);

            if (docPath == recordPath)
            {
                selectDoc = doc;
                selectDoc.IsActive = true;
                isExist = true;
                break;
            }
        }

        // A record whose file is not open is opened, and the new document becomes selectDoc before
        // scrolling.
        if (!isExist)
        {
            // 讀取動作開啟文件
            selectDoc = OpenFile(@record.FilePath);
        }

        // Scrolling happens before the line is highlighted, and both act on the document just
        // activated or opened.
        ScrollToLine2(@record.Line);

        DispSelecttedLine(@record.Line);
    }
    public void MoveDocNext()
    {
        var p = MoveNext();
        MoveTo(p);
    }
    public void MoveDocPrev()
    {
        var p = MovePrev();
        MoveTo(p);
    }

    public PositionRecord MoveNext()
    {
        // At the last entry it returns null and clamps curPtr to Count-1, which is -1 for an empty
        // list.
        if (curPtr < PositionRecordList.Count - 1)
        {
            curPtr++;
            return PositionRecordList[curPtr];
        }
        else
        {
            curPtr = PositionRecordList.Count - 1;
            return null;
        }
    }
    public PositionRecord MovePrev()
    {
        if (curPtr > 0)
        {
            curPtr--;
            // If curPtr pointed one past the last entry, the first decrement lands on the last
            // index and this steps back once more; for example, with 3 entries and curPtr 3, the
            // result is entry 1.
            if (curPtr == PositionRecordList.Count - 1)
                curPtr--;
            if (curPtr < 0)
                curPtr = 0;
            return PositionRecordList[curPtr];
        }
        else
        {
            curPtr = 0;
            return null;
        }
    }

    public ScriptTreeView ScriptTreeView
    {
        get; set;
    }

    public string Title
    {
        get;
        set;
    }

    /// <summary>
    /// 檢查檔名格式是否有效
    /// </summary>
    /// <param name="testName"></param>
    /// <returns></returns>
    private bool IsValidFileName(string testName)
    {
        try
        {
            if (File.Exists(testName))
                return true;
            else
                return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Created once, in UserControl_Loaded, and may stay null if construction failed.
    /// </summary>
    PCAutoCompleteView AutoComplete = null;
    List<PCAutoCompleteInfo> IDevAC = new List<PCAutoCompleteInfo>();
    List<PCAutoCompleteInfo> localNamespaceAutoCList = new List<PCAutoCompleteInfo>();
    List<PCAutoCompleteInfo> KnownKeywordsSet1AutoC = new List<PCAutoCompleteInfo>();
    string AutoCLineString = "";
    int AutoCCharPosition = 0;
    int AutoCCurrentPosition = 0;

    int writeFileCount = 0;
    string selectFileName = "";

    public string KeywordsSet2_Reference = "";
    public string KeywordsSet3_Reference = "";

    public string KeywordsSet2_Project = "";
    public string KeywordsSet3_Project = "";


    /// <summary>
    /// One space-separated word list that contains repeated words and ends with a space, so code
    /// splitting it must tolerate empty and duplicate entries.
    /// </summary>
    public const string KnownKeywordsSet1 = "class extends implements import interface new case do while else if for in switch throw get set function var try catch finally while with default break continue delete return each const namespace package include use is as instanceof typeof author copy default deprecated eventType example exampleText exception haxe inheritDoc internal link mtasc mxmlc param private return see serial serialData serialField since throws usage version langversion playerversion productversion dynamic private public partial static intrinsic internal native override protected AS3 final super this arguments null Infinity NaN undefined true false abstract as base bool break by byte case catch char checked class const continue decimal default delegate do double descending explicit event extern else enum false finally fixed float for foreach from goto group if implicit in int interface internal into is lock long new null namespace object operator out override orderby params private protected public readonly ref return switch struct sbyte sealed short sizeof stackalloc static string select this throw true try typeof uint ulong unchecked unsafe ushort reference var virtual volatile void while where yield using ";
    public const string KeywordsSet2_Known = "Null ArgumentError Date DefinitionError EvalError Function Namespace RangeError ReferenceError RegExp SecurityError String SyntaxError TypeError XML XMLList IntPtr Void Path File System Windows Forms ";

    double heightCurrent = 0;
    string prevWord = "";

    Assembly mscorlibAssembly = null;

    bool commentProcess = false;

    Thread CopyFileThread = null;

    /// <summary>
    /// Created in the signaled state, so waiters pass through until something calls Reset.
    /// </summary>
    internal ManualResetEvent PreviousTokenIsNeedSem = new(true);

    #region miscFunc
    private ShowSymbolInfo SymbolInfo;

    private void CompileInfoCheckChanged(object sender, RoutedEventArgs e)
    {

    }

    // 編譯訊息用
    int prevLines = 0;

    /// <summary>
    /// An ObservableCollection raises change notifications, so any view bound to it updates as
    /// compile results are added or cleared.
    /// </summary>
    ObservableCollection<CompileResult> resultDispInfo = new ObservableCollection<CompileResult>();
    bool compileInfoDisp = false;
    Dictionary<MethodInfo, Type> methodDic = new Dictionary<MethodInfo, Type>();
    List<PCAutoCompleteInfo> ReferenceAutoCList = new List<PCAutoCompleteInfo>();
    Dictionary<string, Type> Objects = new Dictionary<string, Type>();

    List<Assembly> assemblyRefList = new List<Assembly>();


    #endregion

}
