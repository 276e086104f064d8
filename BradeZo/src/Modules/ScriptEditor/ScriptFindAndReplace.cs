/*
 * Provides a find-and-replace window for the script editor. It searches either the active document
 * or every file listed in the current project configuration, using the editor's FindReplaceAsset.
 * Find Next steps through the match ranges of the active document with a cursor index, which
 * resets when the file, the search text or a search option changes. Find All and Replace All open
 * each project file in turn, collect SearchResult rows and hand them to a FindResultControl. The
 * Aa and AllWordsMatch properties hold the match-case and whole-word options, are mirrored onto
 * the editor control, and drive button border bindings that ShowFind and ShowReplace set up.
 */
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// ScriptFindAndReplace.xaml
    /// </summary>
    public partial class ScriptFindAndReplace : Window, INotifyPropertyChanged, EditorEntity.IEditorControl
    {
        /// <summary>
        /// Raised by the Aa and AllWordsMatch setters so that the border-thickness bindings on the
        /// option buttons refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = null;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// One row for the result list: the match's character range, its zero-based line index from
        /// LineFromPosition, the trimmed line text, the file and project it came from, and the
        /// search text and flags that produced it.
        /// </summary>
        public class SearchResult
        {
            public string SearchText { get; set; } = "";

            /// <summary>
            /// Defaults to 0, which is the same value as SearchFlags.None.
            /// </summary>
            public ScintillaNET.SearchFlags SearchFlags { get; set; } = 0;

            private int lineCount;
            public int LineCount { get => lineCount; set => lineCount = value; }

            private int columnCount;
            public int ColumnCount { get => columnCount; set => columnCount = value; }

            private string projectName ;
            public string ProjectName { get => projectName; set => projectName = value; }
            private string projectPath ;
            public string ProjectPath { get => projectPath; set => projectPath = value; }
            private string lineStr ;
            public string LineStr { get => lineStr; set => lineStr = value; }
            private string filePath ;
            public string FilePath { get => filePath; set => filePath = value; }
            private string fileName;
            public string FileName { get => fileName; set => fileName = value; }

            private ScintillaNET_FindReplaceDialog.CharacterRange range;
            public ScintillaNET_FindReplaceDialog.CharacterRange Range { get => range; set => range = value; }
        }




        /// <summary>
        /// Index into the range list of the match the next Find Next selects. It is reset to 0 when
        /// the active file, the search text or either option changes, and wrapped to 0 once it
        /// passes the last match.
        /// </summary>
        int findIdx = 0;
        /// <summary>
        /// The path and search text from the previous Find Next, compared on each click to detect
        /// that a new search has started.
        /// </summary>
        string prevFilePath = "";
        string prevSearch = "";
        /// <summary>
        /// Cleared and refilled by Find All and Replace All, then passed to the result control.
        /// </summary>
        public ObservableCollection<SearchResult> SearchResultsList { get; set; } =
            new ObservableCollection<SearchResult>();

        /// <summary>
        /// The previous values exist only so the setters can tell whether an option actually
        /// changed.
        /// </summary>
        bool matchCasePrev = false;
        bool allWordsMatchPrev = false;
        /// <summary>
        /// Backing fields for the Aa and AllWordsMatch properties.
        /// </summary>
        bool matchCase = false;
        bool allWordsMatch = false;

        public ScriptFindAndReplace()
        {
            InitializeComponent();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        public FindResultControl FindResultCtrl { get; set; }

        public ScriptEditor Editor { get; set; } = null;
        /// <summary>
        /// A one-shot flag read by Show: when set, showing the find view also runs Find All once
        /// and then clears the flag.
        /// </summary>
        public bool SHIFTSearch { get; set; } = false;
        /// <summary>
        /// Starting option values, copied into AllWordsMatch and Aa by InitBtn.
        /// </summary>
        public bool WholeWord { get; set; } = true;
        public bool WordCase { get; set; } = true;
        /// <summary>
        /// Both lookups go through null-conditional chains, so they yield null when there is no
        /// editor, editor control or open document; the handlers test for null before using them.
        /// </summary>
        public DocumentForm ActiveDocument { get => Editor?.ScriptEditorCtrl?.ActiveDocument; }
        public ScintillaNET_FindReplaceDialog.FindReplace FindReplaceAsset { get => 
                Editor?.ScriptEditorCtrl?.FindReplaceAsset; }

        /// <summary>
        /// Selects the next match in the active document. It computes every match on each click and
        /// picks one by findIdx, rather than searching forward from the caret.
        /// </summary>
        private void Btn_FindNext_Click(object sender, RoutedEventArgs e)
        {
            // When the search box lacks focus and the active document has no selection, the word
            // under the caret becomes the search text, so Find Next searches for that word without
            // any typing.
            if(!TB_Search.IsFocused)
            {
                if (ActiveDocument!=null)
                {
                    if (ActiveDocument.Scintilla.SelectedText == null || ActiveDocument.Scintilla.SelectedText == "")
                        TB_Search.Text = ActiveDocument.Scintilla.GetWordFromPosition(ActiveDocument.Scintilla.CurrentPosition);
                }
            }
            //如果有内容变化，从第一个开始查找
            string Search = TB_Search.Text;
            if (ActiveDocument != null && FindReplaceAsset != null)
            {
                // Switching to another file restarts the cycle at its first match.
                if (prevFilePath != ActiveDocument.FilePath)
                {
                    prevFilePath = ActiveDocument.FilePath;
                    findIdx = 0;
                }

                // Changed search text also restarts at the first match.
                if (prevSearch != Search)
                {
                    prevSearch = Search;
                    findIdx = 0;
                }

                // Maps the two toggles onto Scintilla flags. For example, Aa true with
                // AllWordsMatch false gives MatchCase, and both true gives WholeWord | MatchCase.
                // The same mapping is repeated in Find All, Replace and Replace All.
                ScintillaNET.SearchFlags searchFlags = 0;
                if (!Aa && !AllWordsMatch)
                    searchFlags = ScintillaNET.SearchFlags.None;
                else if (Aa && !AllWordsMatch)
                    searchFlags = ScintillaNET.SearchFlags.MatchCase;
                else if (!Aa && AllWordsMatch)
                    searchFlags = ScintillaNET.SearchFlags.WholeWord;
                else if (Aa && AllWordsMatch)
                    searchFlags = ScintillaNET.SearchFlags.WholeWord | ScintillaNET.SearchFlags.MatchCase;

                List<ScintillaNET_FindReplaceDialog.CharacterRange> ranges =
                    FindReplaceAsset.FindAll(Search, searchFlags);
                if (ranges != null && ranges.Count != 0)
                {
                    // Wraps around. For example, with 3 matches findIdx runs 0, 1, 2; on the
                    // fourth click it is 3, which is not below 3, so it returns to 0 and the first
                    // match is selected again.
                    if (!(findIdx < ranges.Count))
                        findIdx = 0;

                    var range = ranges[findIdx];

                    // Scrolls the editor control to the line holding the match start before the
                    // range is highlighted.
                    if (Editor?.ScriptEditorCtrl != null)
                        Editor?.ScriptEditorCtrl?.FocusSelecttedTextFromLineNumber(ActiveDocument.FilePath, Editor.ScriptEditorCtrl.SpanToLine(range.cpMin));
                    ActiveDocument.DispSelecttedWord(range.cpMin, range.cpMax);

                    // Advances so that the next click selects the following match.
                    findIdx++;
                }
            }
        }

        /// <summary>
        /// Searches every file in the current project, or only the active file, and lists each
        /// match as a row in the result panel.
        /// </summary>
        private void Btn_FindAll_Click(object sender, RoutedEventArgs e)
        {
            string Search = TB_Search.Text;

            ScintillaNET.SearchFlags searchFlags = 0;
            if (!Aa && !AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.None;
            else if (Aa && !AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.MatchCase;
            else if (!Aa && AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.WholeWord;
            else if (Aa && AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.WholeWord | ScintillaNET.SearchFlags.MatchCase;

            // Results from any earlier search are dropped before the new search runs.
            SearchResultsList.Clear();
            Dictionary<string, List<ScintillaNET_FindReplaceDialog.CharacterRange>> range =
                new Dictionary<string, List<ScintillaNET_FindReplaceDialog.CharacterRange>>();

            //开始搜索
            this.Editor.SearchFlag = true;
            // Editor.SearchFlag is set before this block and cleared after it. Any exception
            // inside is caught by the empty handler, so execution still reaches the line that
            // clears the flag.
            try
            {
                if (Editor?.ScriptEditorCtrl?.Documents != null &&
                FindReplaceAsset != null && Editor?.ScriptEditorCtrl?.CurProjConfig != null)
                {
                    List<string> activeFilePaths = this.Editor?.ScriptEditorCtrl?.Documents.Select(x => x.FilePath).ToList();
                    string curFilePath = "";
                    if (ActiveDocument != null)
                        curFilePath = ActiveDocument.FilePath;

                    if (Editor?.ScriptEditorCtrl?.CurProjConfig.Files != null)
                    {
                        foreach (var fil in Editor?.ScriptEditorCtrl?.CurProjConfig.Files)
                        {
                            // Empty entries and any path containing ".git" are skipped.
                            if (fil == "" || fil.Contains(".git")) continue;

                            // Mode index 1 limits the search to the file that was active when the
                            // search began; any other index searches every listed file.
                            if ((CB_SearchReplaceMode.SelectedIndex == 1 && curFilePath != fil))
                                continue;

                            range.Add(fil, new List<ScintillaNET_FindReplaceDialog.CharacterRange>());
                            // The file is opened through the editor control, then searched with
                            // FindReplaceAsset and read through ActiveDocument. These steps
                            // therefore depend on OpenFile leaving that file as the active
                            // document.
                            var activeDocument = Editor?.ScriptEditorCtrl?.OpenFile(fil);

                            var ranges = FindReplaceAsset.FindAll(Search, searchFlags);
                            range[fil].AddRange(ranges);

                            foreach (var rag in ranges)
                            {
                                // Converts the match start to a zero-based line index; the bounds
                                // check keeps only indices present in Lines before the line text
                                // is read.
                                int index = ActiveDocument.Scintilla.LineFromPosition(rag.cpMin);
                                if (index < ActiveDocument.Scintilla.Lines.Count)
                                {

                                    ScintillaNET.Line line = ActiveDocument.Scintilla.Lines[index];

                                    // The row's LineStr drops leading tabs and spaces and the
                                    // trailing line break, so that it reads as one line in the
                                    // result list.
                                    SearchResultsList.Add(new SearchResult()
                                    {
                                        SearchFlags = searchFlags,
                                        SearchText = Search,
                                        ProjectName = Editor?.ScriptEditorCtrl?.CurProjConfig.Name,
                                        ProjectPath = Editor?.ScriptEditorCtrl?.CurProjConfig.ProjectPath,
                                        FilePath = fil,
                                        LineStr = line.Text.TrimStart('\t', ' ').TrimEnd('\r', '\n'),
                                        LineCount = index,
                                        FileName = System.IO.Path.GetFileName(fil),
                                        Range = rag
                                    });
                                }

                            }

                            // Closes the file once it has been searched. If the document type has
                            // a non-public instance method named CloseInternal, that method is
                            // invoked by reflection after the document's SearchFlag is set;
                            // otherwise the public Close is called.
                            Type t = activeDocument.GetType();
                            MethodInfo method = t.GetMethod("CloseInternal", BindingFlags.Instance | BindingFlags.NonPublic);
                            if (method != null)
                            {
                                activeDocument.SearchFlag = true;
                                method.Invoke(activeDocument, new object[] { });
                            }
                            else
                                activeDocument.Close();
                        }
                    }
                    // Obtains the result dock control from the editor control and fills it with
                    // the collected rows.
                    var findResultCtrl = Editor?.ScriptEditorCtrl?.Show<FindResultControl>();
                    FindResultCtrl = findResultCtrl;
                    FindResultCtrl?.SetResults(SearchResultsList);
                }
            }
            catch (Exception)
            { }

            this.Editor.SearchFlag = false;
        }

        /// <summary>
        /// Replaces the next match in the active document through FindReplaceAsset.ReplaceNext,
        /// then scrolls to and highlights the range that call returns.
        /// </summary>
        private void Btn_Replace_Click(object sender, RoutedEventArgs e)
        {
            string Search = TB_Search.Text;
            string Replace = TB_Replace.Text;

            ScintillaNET.SearchFlags searchFlags = 0;
            if (!Aa && !AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.None;
            else if (Aa && !AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.MatchCase;
            else if (!Aa && AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.WholeWord;
            else if (Aa && AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.WholeWord | ScintillaNET.SearchFlags.MatchCase;

            if (ActiveDocument != null && FindReplaceAsset != null)
            {
                var range = FindReplaceAsset.ReplaceNext(Search, Replace, searchFlags);

                if (Editor?.ScriptEditorCtrl != null)
                    Editor?.ScriptEditorCtrl?.FocusSelecttedTextFromLineNumber(ActiveDocument.FilePath, Editor.ScriptEditorCtrl.SpanToLine(range.cpMin));
                ActiveDocument.DispSelecttedWord(range.cpMin, range.cpMax);
            }
        }

        /// <summary>
        /// Replaces every match in the project's files, or only the active file, and saves each
        /// file afterwards. It then lists where the replacement text now appears.
        /// </summary>
        private void Btn_ReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            string Search = TB_Search.Text;
            string Replace = TB_Replace.Text;

            ScintillaNET.SearchFlags searchFlags = 0;
            if (!Aa && !AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.None;
            else if (Aa && !AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.MatchCase;
            else if (!Aa && AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.WholeWord;
            else if (Aa && AllWordsMatch)
                searchFlags = ScintillaNET.SearchFlags.WholeWord | ScintillaNET.SearchFlags.MatchCase;

            // Asks for a Yes/No confirmation first; any answer other than Yes leaves all files
            // untouched.
            var ret = MessageBox.Show(CoreHelper.Map("一旦替换将无法快速恢复确认全部替换吗"), CoreHelper.Map("警告"), MessageBoxButton.YesNo);
            if (ret == MessageBoxResult.Yes)
            {
                SearchResultsList.Clear();
                Dictionary<string, List<ScintillaNET_FindReplaceDialog.CharacterRange>> range =
                    new Dictionary<string, List<ScintillaNET_FindReplaceDialog.CharacterRange>>();
                if (Editor?.ScriptEditorCtrl?.Documents != null &&
                    FindReplaceAsset != null && Editor?.ScriptEditorCtrl?.CurProjConfig != null)
                {
                    string curFilePath = "";
                    int curSelectStart = 0;
                    int curSelectend = 0, curPos = 0;
                    string originFilePath = "";
                    // The active document's path and selection bounds are recorded and the
                    // document is closed before the loop reopens files one at a time. Afterwards,
                    // the recorded path is used to reopen that file and restore its selection.
                    if (ActiveDocument != null)
                    {
                        curFilePath = ActiveDocument.FilePath;
                        curPos = ActiveDocument.Scintilla.CurrentPosition;
                        curSelectStart = ActiveDocument.Scintilla.SelectionStart;
                        curSelectend = ActiveDocument.Scintilla.SelectionEnd;
                        originFilePath = ActiveDocument.FilePath;
                        ActiveDocument.Close();
                    }

                    // This walks CurProjConfig.Files, as Find All does, with the same .git skip.
                    string[] files = Editor?.ScriptEditorCtrl?.CurProjConfig.Files;

                    // Walks the same list as Find All, with the same rules for empty and ".git"
                    // entries and for mode index 1.
                    foreach (var fil in files)
                    {
                        if (fil == "" || fil.Contains(".git")) continue;
                        //当前面板
                        if (CB_SearchReplaceMode.SelectedIndex == 1)
                            if (originFilePath != fil) continue;


                        range.Add(fil, new List<ScintillaNET_FindReplaceDialog.CharacterRange>());

                        // Opens the file, replaces all matches, then searches for the replacement
                        // text. As a result, the rows list every occurrence of that text in the
                        // file, including any that existed before the replace.
                        var activeDocument = Editor?.ScriptEditorCtrl?.OpenFile(fil);
                        FindReplaceAsset.ReplaceAll(Search, Replace, searchFlags);


                        var ranges = FindReplaceAsset.FindAll(Replace, searchFlags);
                        range[fil].AddRange(ranges);

                        foreach (var rag in ranges)
                        {
                            // Converts the match start to a line index and reads that line's text,
                            // with the same bounds check as in Find All.
                            int index = ActiveDocument.Scintilla.LineFromPosition(rag.cpMin);
                            if (index < ActiveDocument.Scintilla.Lines.Count)
                            {

                                ScintillaNET.Line line = ActiveDocument.Scintilla.Lines[index];


                                SearchResultsList.Add(new SearchResult()
                                {
                                    SearchFlags = searchFlags,
                                    SearchText = Search,
                                    ProjectName = Editor?.ScriptEditorCtrl?.CurProjConfig.Name,
                                    ProjectPath = Editor?.ScriptEditorCtrl?.CurProjConfig.ProjectPath,
                                    FilePath = fil,
                                    LineStr = line.Text.TrimStart('\t', ' ').TrimEnd('\r', '\n'),
                                    LineCount = index,
                                    FileName = System.IO.Path.GetFileName(fil),
                                    Range = rag
                                });


                            }

                        }

                        // Each file is saved and closed before the next is opened, so the
                        // replacements are written out file by file.
                        activeDocument.Save();
                        activeDocument.Close();

                    }

                    // Runs only if a document was active before the replace: it reopens that file
                    // and re-selects the saved range from curSelectStart to curSelectend.
                    if (curFilePath != "")
                    {
                        var activeDocument = Editor?.ScriptEditorCtrl?.OpenFile(curFilePath);
                        if (Editor?.ScriptEditorCtrl != null)
                            Editor?.ScriptEditorCtrl?.FocusSelecttedTextFromLineNumber(ActiveDocument.FilePath, Editor.ScriptEditorCtrl.SpanToLine(curSelectStart));
                        ActiveDocument.DispSelecttedWord(curSelectStart, curSelectend);
                    }

                    // Shows the result panel with the rows collected during the replace.
                    var findResultCtrl = Editor?.ScriptEditorCtrl?.Show<FindResultControl>();
                    FindResultCtrl = findResultCtrl;
                    FindResultCtrl?.SetResults(SearchResultsList);
                }
            }
        }

        /// <summary>
        /// Toggles whole-word matching and copies the new value to the editor control's WholeWord,
        /// so both places hold the same option.
        /// </summary>
        private void Btn_AllWordsMatch_Click(object sender, RoutedEventArgs e)
        {
            AllWordsMatch = !AllWordsMatch;
            if (Editor?.ScriptEditorCtrl != null)
            {
                Editor.ScriptEditorCtrl.WholeWord = AllWordsMatch;
            }
        }

        /// <summary>
        /// Prepares the find view. It binds both option buttons' border thickness to Aa and
        /// AllWordsMatch, shows the find grid with the replace row collapsed, and closes any open
        /// result panel. It then fills the search box from the selection, or from the word at the
        /// caret when nothing is selected.
        /// </summary>
        public void ShowFind()
        {
            Btn_Aa.SetBinding(
                Button.BorderThicknessProperty,
                new Binding("Aa") { Source = this, Mode = BindingMode.OneWay, Converter = Converter.XConverter.BooleanToThicknessConverter });
            Btn_AllWordsMatch.SetBinding(
                Button.BorderThicknessProperty,
                new Binding("AllWordsMatch") { Source = this, Mode = BindingMode.OneWay, Converter = Converter.XConverter.BooleanToThicknessConverter });

            Grid_FindReplace.Visibility = Visibility.Visible;
           
            // Any result panel from a previous search is closed when the view is shown again.
            FindResultCtrl?.Close(Windows.DockUserControl.CloseTypeEnum.Yes);
            Grid_Replace.Visibility = Visibility.Collapsed;

            if (ActiveDocument != null)
            {
                if (ActiveDocument.Scintilla.SelectedText != null && ActiveDocument.Scintilla.SelectedText != "")
                    TB_Search.Text = ActiveDocument.Scintilla.SelectedText;
                else
                    TB_Search.Text = ActiveDocument.Scintilla.GetWordFromPosition(ActiveDocument.Scintilla.CurrentPosition);
            }

            // Focus goes to the search box; Find Next checks this focus when deciding whether to
            // overwrite the text with the word at the caret.
            TB_Search.Focus();
        }

        /// <summary>
        /// Same as ShowFind, except that the replace row is made visible.
        /// </summary>
        public void ShowReplace()
        {
            Btn_Aa.SetBinding(
                Button.BorderThicknessProperty,
                new Binding("Aa") { Source = this, Mode = BindingMode.OneWay, Converter = Converter.XConverter.BooleanToThicknessConverter });
            Btn_AllWordsMatch.SetBinding(
                Button.BorderThicknessProperty,
                new Binding("AllWordsMatch") { Source = this, Mode = BindingMode.OneWay, Converter = Converter.XConverter.BooleanToThicknessConverter });

            Grid_FindReplace.Visibility = Visibility.Visible;
            FindResultCtrl?.Close(Windows.DockUserControl.CloseTypeEnum.Yes);
            Grid_Replace.Visibility = Visibility.Visible;

            if (ActiveDocument != null)
            {
                if (ActiveDocument.Scintilla.SelectedText != null && ActiveDocument.Scintilla.SelectedText != "")
                    TB_Search.Text = ActiveDocument.Scintilla.SelectedText;
                else
                    TB_Search.Text = ActiveDocument.Scintilla.GetWordFromPosition(ActiveDocument.Scintilla.CurrentPosition);
            }

            TB_Search.Focus();
        }

        /// <summary>
        /// Handles the editor's keys. Ctrl+F and Ctrl+H open the find or replace view and return
        /// true. Escape closes the result panel and then falls through to the focus test. Any other
        /// key returns that same focus test.
        /// </summary>
        public bool HookKeyDown(object sender, Page.KeyHandler.KeyPressedArgs e)
        {
            if (e.KeyPressed == Key.Escape)
            {

                FindResultCtrl?.Close(Windows.DockUserControl.CloseTypeEnum.Yes);
            }
            //判断ctrl+f 键盘是否按下
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
                        e.KeyPressed == System.Windows.Input.Key.F)
            {
                ShowFind();
                return true;

            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
                        e.KeyPressed == System.Windows.Input.Key.H)
            {
                ShowReplace();
                return true;
            }

            // True when the dock panel, this window or the active document's editor has focus. The
            // editor check is made both on the WPF host control and on the inner Forms control,
            // matching the two framework builds named in the comments below.
            bool ret = ((Editor?.ScriptEditorCtrl?.dockPanel.IsFocused == true || this.IsFocused) ||
                        (ActiveDocument != null && ActiveDocument.Scintilla != null &&
                                            ((ActiveDocument.Scintilla.IsFocused) || //wpf框架版用这个判断
                                             (ActiveDocument.Scintilla.Scintilla.Focused))));//Forms框架版用这个判断

            return ret;
        }

        /// <summary>
        /// Toggles match case and copies the new value to the editor control's WordCase.
        /// </summary>
        private void Btn_Aa_Click(object sender, RoutedEventArgs e)
        {
            Aa = !Aa;
            if (Editor?.ScriptEditorCtrl != null)
            {
                Editor.ScriptEditorCtrl.WordCase = Aa;
            }
        }

        /// <summary>
        /// The match-case option that the search handlers read when building SearchFlags.
        /// </summary>
        public bool Aa
        {
            set {
                matchCasePrev = matchCase;
                matchCase = value;
                // Only a real change resets findIdx, so Find Next restarts at the first match
                // under the new option; setting the same value keeps the current position.
                if (matchCasePrev != matchCase)
                    findIdx = 0;
                // Raised on every set, even without a change, so the bound border thickness always
                // refreshes.
                OnPropertyChanged("Aa");
            }
            get { return this.matchCase; }
        }

        /// <summary>
        /// The whole-word option, with the same reset and notify rules as Aa.
        /// </summary>
        public bool AllWordsMatch
        {
            set { 
                allWordsMatchPrev = allWordsMatch;
                allWordsMatch = value;
                if (allWordsMatchPrev != allWordsMatch)
                    findIdx = 0;
                OnPropertyChanged("AllWordsMatch");
            }
            get { return allWordsMatch; }
        }

        public enum ShowTypeEnum
        {
            Find = 0, Replace = 1
        }
        /// <summary>
        /// Opens the find or replace view according to type; any other value does nothing.
        /// </summary>
        public void Show(ShowTypeEnum type)
        {
            if (type == ShowTypeEnum.Find)
            {
                ShowFind();
                // When SHIFTSearch is set, the find view also runs Find All at once, with null
                // sender and event arguments, which that handler does not read.
                if (SHIFTSearch)
                {
                    SHIFTSearch = false;
                    Btn_FindAll_Click(null, null);
                }
            }else if (type == ShowTypeEnum.Replace)
            {
                ShowReplace();
            }
        }

        /// <summary>
        /// Copies WordCase and WholeWord into Aa and AllWordsMatch through their setters, which
        /// reset findIdx if a value changes and notify the button bindings.
        /// </summary>
        public void InitBtn()
        {
            Aa = WordCase;
            AllWordsMatch =WholeWord;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
