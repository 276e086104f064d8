/*
 * Drives a find-and-replace window for the script editor. It reads the search text and the case
 * and whole-word toggles, turns them into Scintilla SearchFlags, and runs searches through the
 * editor's FindReplaceAsset, either on the active document or across every file in the current
 * project config. Find Next steps an index through the active document's matches and wraps back to
 * the first. Find All and Replace All open each project file in turn, collect every hit as a
 * SearchResult and hand the list to a FindResultControl panel. The toggles, a change of document
 * and a change of search text all reset the shared findIdx counter to zero.
 */
using AvalonDock.Layout;
using Debugger;
using Debugger.Converter;
using Debugger.Page;
using Debugger.Viewer.View;
using Debugger.Windows;
using Newtonsoft.Json;
using ScintillaNET;
using ScintillaNET_FindReplaceDialog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace Debugger.Modules.ScriptEditor;

/// <summary>
/// ScriptFindAndReplace.xaml 的交互逻辑
/// </summary>
public partial class ScriptFindAndReplace : Window, INotifyPropertyChanged, EditorEntity.IEditorControl
{
    /// <summary>
    /// Raised by the Aa and AllWordsMatch setters, so the border bindings set up in ShowFind and
    /// ShowReplace redraw the toggle buttons.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Index of the match Find Next will select next within the active document's result list. It
    /// counts up by one per click and wraps to 0 when it passes the end.
    /// </summary>
    private int findIdx = 0;
    /// <summary>
    /// Last document path and search text seen by Find Next. When either differs from the current
    /// value, findIdx restarts at 0, so a new search or document begins at its first match.
    /// </summary>
    private string prevFilePath = "";
    private string prevSearch = "";
    /// <summary>
    /// One-shot flag read by Show. When it is set and the Find view is shown, the flag is cleared
    /// and Find All runs at once.
    /// </summary>
    public bool SHIFTSearch { get; set; } = false;

    /// <summary>
    /// One hit produced by Find All or Replace All. It carries the file, the zero-based line
    /// number, the trimmed line text and the character range, which the results panel receives
    /// through SetResults.
    /// </summary>
    public class SearchResult
    {
        private int lineCount;
        private int columnCount;
        private string projectName;
        private string projectPath;
        private string lineStr;
        private string filePath;
        private string fileName;
        private CharacterRange range;

        public int LineCount { get => lineCount; set => lineCount = value; }
        public int ColumnCount { get => columnCount; set => columnCount = value; }
        public string ProjectName { get => projectName; set => projectName = value; }
        public string ProjectPath { get => projectPath; set => projectPath = value; }
        public string LineStr { get => lineStr; set => lineStr = value; }
        public string FilePath { get => filePath; set => filePath = value; }
        public string FileName { get => fileName; set => fileName = value; }
        public string SearchText { get; set; } = "";
        public SearchFlags SearchFlags { get; set; } = SearchFlags.None;
        public CharacterRange Range { get => range; set => range = value; }
    }

    /// <summary>
    /// Filled by Find All and Replace All and passed to FindResultCtrl.SetResults. Each run clears
    /// it first, so it holds only the latest run's hits.
    /// </summary>
    public ObservableCollection<SearchResult> SearchResultsList { get; set; } = new ObservableCollection<SearchResult>();
    /// <summary>
    /// Default values for the case and whole-word toggles; InitBtn copies them into Aa and
    /// AllWordsMatch.
    /// </summary>
    public bool WholeWord { get; set; } = true;
    public bool WordCase { get; set; } = true;
    public ScriptFindAndReplace()
    {
        InitializeComponent();

    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {

    }
    public FindResultControl FindResultCtrl { get; set; }
    public ScriptEditor Editor { get; set; }

    /// <summary>
    /// Both resolve through Editor with null-conditional access, so they are null whenever Editor
    /// or its ScriptEditorCtrl is null; the handlers check them before use.
    /// </summary>
    public DocumentForm ActiveDocument => Editor?.ScriptEditorCtrl?.ActiveDocument;
    public ScintillaNET_FindReplaceDialog.FindReplace FindReplaceAsset => Editor?.ScriptEditorCtrl?.FindReplaceAsset;

    private void Btn_FindNext_Click(object sender, RoutedEventArgs e)
    {

        // When focus is anywhere but the search box, the box is refilled from the editor: with the
        // selected text if there is any, otherwise with the word under the caret.
        if (!TB_Search.IsFocused)
        {
            if (ActiveDocument != null)
            {
                if (ActiveDocument.Scintilla.SelectedText != null && ActiveDocument.Scintilla.SelectedText != "")
                    TB_Search.Text = ActiveDocument.Scintilla.SelectedText;
                else
                    TB_Search.Text = ActiveDocument.Scintilla.GetWordFromPosition(ActiveDocument.Scintilla.CurrentPosition);
            }

        }

        string search = TB_Search.Text;
        if (ActiveDocument != null && FindReplaceAsset != null)
        {
            // Changing document or search text restarts the cycle, so the first match of the new
            // search is shown.
            if (prevFilePath != ActiveDocument.FilePath)
            {
                prevFilePath = ActiveDocument.FilePath;
                findIdx = 0;
            }
            if (prevSearch != search)
            {
                prevSearch = search;
                findIdx = 0;
            }

            // The two toggles map to flags as follows: both off gives None, Aa alone gives
            // MatchCase, AllWordsMatch alone gives WholeWord, and both give WholeWord | MatchCase.
            SearchFlags searchFlags = SearchFlags.None;
            if (!Aa && !AllWordsMatch)
                searchFlags = SearchFlags.None;
            else if (Aa && !AllWordsMatch)
                searchFlags = SearchFlags.MatchCase;
            else if (!Aa && AllWordsMatch)
                searchFlags = SearchFlags.WholeWord;
            else if (Aa && AllWordsMatch)
                searchFlags = SearchFlags.WholeWord | SearchFlags.MatchCase;

            // The full match list is rebuilt on every click, and findIdx only picks which entry to
            // show, so edits between clicks change which match a given index lands on.
            var results = FindReplaceAsset.FindAll(search, searchFlags, false, false);

            if (results != null && results.Count != 0)
            {
                // Wrap-around example: with 3 matches, clicks use indexes 0, 1 and 2; findIdx then
                // reaches 3, which is not below 3, so the fourth click resets it to 0 and shows
                // the first match again.
                if (!(findIdx < results.Count))
                    findIdx = 0;
                var result = results[findIdx];

                // The document is focused at the match start, then the span cpMin..cpMax is
                // selected. findIdx is advanced only after a match was shown, so an empty result
                // list leaves it unchanged.
                Editor?.ScriptEditorCtrl?.FocusSelecttedText(ActiveDocument.FilePath, result.cpMin);
                ActiveDocument.DispSelecttedWord(result.cpMin, result.cpMax);
                findIdx++;
            }
        }
    }

    private void Btn_FindAll_Click(object sender, RoutedEventArgs e)
    {
        string search = TB_Search.Text;

        // Same toggle-to-flag mapping as Find Next.
        SearchFlags searchFlags = SearchFlags.None;

        if (!Aa && !AllWordsMatch)
            searchFlags = SearchFlags.None;
        else if (Aa && !AllWordsMatch)
            searchFlags = SearchFlags.MatchCase;
        else if (!Aa && AllWordsMatch)
            searchFlags = SearchFlags.WholeWord;
        else if (Aa && AllWordsMatch)
            searchFlags = SearchFlags.WholeWord | SearchFlags.MatchCase;


        // Hits from any earlier run are dropped, and resultsRanges groups the ranges found under
        // each file path.
        SearchResultsList.Clear();
        Dictionary<string, List<CharacterRange>> resultsRanges = new Dictionary<string, List<CharacterRange>>();
        // Editor.SearchFlag stays true while files are opened and closed for the search. It is
        // reset after the try/catch, so an exception in the loop, which the catch absorbs, still
        // clears it.
        Editor.SearchFlag = true;

        try
        {

            if (Editor?.ScriptEditorCtrl?.Documents != null && FindReplaceAsset != null && Editor?.ScriptEditorCtrl?.CurProjConfig != null)
            {
                List<string> documentPaths = Editor?.ScriptEditorCtrl?.Documents.Select(x => x.FilePath).ToList();

                string activeDocumentPath = "";

                if (ActiveDocument != null)
                    activeDocumentPath = ActiveDocument.FilePath;

                FindResultControl findResultControl;
                if (Editor?.ScriptEditorCtrl?.CurProjConfig.Files != null)
                {
                    foreach (string documentPath in Editor?.ScriptEditorCtrl?.CurProjConfig.Files)
                    {
                        if (documentPath.Contains(".git"))
                        {
                            continue;
                        }
                        if (documentPath == "")
                        {
                            continue;
                        }

                        // Mode index 1 limits the search to the document that was active when Find
                        // All started; any other index searches every project file.
                        if (CB_SearchReplaceMode.SelectedIndex == 1)
                        {
                            if (activeDocumentPath != documentPath)
                                continue;
                        }

                        // Dictionary.Add throws on a repeated key, so a path listed twice in Files
                        // raises an exception that the catch absorbs, ending the run before the
                        // panel is shown.
                        resultsRanges.Add(documentPath, new List<CharacterRange>());
                        // Each file is opened through the editor before FindAll runs, and the line
                        // lookup below reads from ActiveDocument. The steps therefore run in this
                        // order for each file: open, search, map lines, close.
                        DocumentForm doc = Editor?.ScriptEditorCtrl?.OpenFile(documentPath);

                        var results = FindReplaceAsset.FindAll(search, searchFlags, false, false);
                        resultsRanges[documentPath].AddRange(results);

                        foreach (var result in results)
                        {
                            // LineFromPosition returns a zero-based line, and the bound check
                            // skips any position that maps past the last line.
                            int line_num = ActiveDocument.Scintilla.LineFromPosition(result.cpMin);

                            if (line_num < ActiveDocument.Scintilla.Lines.Count)
                            {
                                Line line = ActiveDocument.Scintilla.Lines[line_num];

                                // LineStr drops leading spaces and tabs and the trailing line
                                // break, so "\t  foo();\r\n" becomes "foo();".
                                SearchResultsList.Add(new()
                                {
                                    SearchFlags = searchFlags,
                                    SearchText = search,
                                    ProjectName = Editor?.ScriptEditorCtrl?.CurProjConfig.Name,
                                    ProjectPath = Editor?.ScriptEditorCtrl?.CurProjConfig.ProjectPath,
                                    FilePath = documentPath,
                                    LineStr = line.Text.TrimStart(' ', '\t').TrimEnd('\r', '\n'),
                                    LineCount = line_num,
                                    FileName = Path.GetFileName(documentPath),
                                    Range = result
                                });
                            }
                        }

                        // When reflection finds a non-public CloseInternal method on the document,
                        // doc.SearchFlag is set and that method is invoked; otherwise the public
                        // Close is used.
                        Type docType = doc.GetType();
                        MethodInfo methodInfo = docType.GetMethod("CloseInternal", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (methodInfo != null)
                        {
                            doc.SearchFlag = true;
                            methodInfo.Invoke(doc, null);
                        }
                        else
                            doc.Close();
                    }
                }


                // The results panel is shown and filled once, after all files are searched, even
                // when the list is empty.
                findResultControl = Editor?.ScriptEditorCtrl?.Show<FindResultControl>();
                FindResultCtrl = findResultControl;
                FindResultCtrl?.SetResults(SearchResultsList);
            }
        }
        catch (Exception ex)
        {

        }
        Editor.SearchFlag = false;
    }

    private void Btn_Replace_Click(object sender, RoutedEventArgs e)
    {
        string search = TB_Search.Text;
        string replace = TB_Replace.Text;

        SearchFlags searchFlags = SearchFlags.None;

        if (!Aa && !AllWordsMatch)
            searchFlags = SearchFlags.None;
        else if (Aa && !AllWordsMatch)
            searchFlags = SearchFlags.MatchCase;
        else if (!Aa && AllWordsMatch)
            searchFlags = SearchFlags.WholeWord;
        else if (Aa && AllWordsMatch)
            searchFlags = SearchFlags.WholeWord | SearchFlags.MatchCase;




        if (ActiveDocument != null && FindReplaceAsset != null)
        {
            // ReplaceNext replaces one match and returns its range, which is then focused and
            // selected like a Find Next hit. This path neither reads nor changes findIdx.
            CharacterRange result = FindReplaceAsset.ReplaceNext(search, replace, searchFlags);

            Editor?.ScriptEditorCtrl?.FocusSelecttedText(ActiveDocument.FilePath, result.cpMin);
            ActiveDocument.DispSelecttedWord (result.cpMin, result.cpMax);
        }
    }

    private void Btn_ReplaceAll_Click(object sender, RoutedEventArgs e)
    {
        string search = TB_Search.Text;
        string replace = TB_Replace.Text;

        SearchFlags searchFlags = SearchFlags.None;

        if (!Aa && !AllWordsMatch)
            searchFlags = SearchFlags.None;
        else if (Aa && !AllWordsMatch)
            searchFlags = SearchFlags.MatchCase;
        else if (!Aa && AllWordsMatch)
            searchFlags = SearchFlags.WholeWord;
        else if (Aa && AllWordsMatch)
            searchFlags = SearchFlags.WholeWord | SearchFlags.MatchCase;

        // Replace All runs only if the user answers Yes in the confirmation box; answering No
        // leaves every file unchanged.
        if (MessageBox.Show(CoreHelper.Map("一旦替换将无法快速恢复确认全部替换吗"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        {

            SearchResultsList.Clear();
            Dictionary<string, List<CharacterRange>> resultsRanges = new Dictionary<string, List<CharacterRange>>();

            if (Editor?.ScriptEditorCtrl?.Documents != null && FindReplaceAsset != null && Editor?.ScriptEditorCtrl?.CurProjConfig != null)
            {
                string activeDocumentPath = "";
                int CurCaretPos = 0;
                int SelStart = 0;
                int SelEnd = 0;
                string SelText = "";

                // The caret, the selection and the path of the active document are saved, and the
                // document is closed before the loop, so it can be reopened and reselected
                // afterwards. SelText holds the file path, not the selected text.
                if (ActiveDocument != null)
                {
                    activeDocumentPath = ActiveDocument.FilePath;
                    CurCaretPos = ActiveDocument.Scintilla.CurrentPosition;
                    SelStart = ActiveDocument.Scintilla.SelectionStart;
                    SelEnd = ActiveDocument.Scintilla.SelectionEnd;
                    SelText = ActiveDocument.FilePath;
                    ActiveDocument.Close();
                }

                FindResultControl findResultControl;
                // The CurProjConfig.Files list is walked, as in Find All, and ".git" paths are skipped.
                foreach (string documentPath in Editor?.ScriptEditorCtrl?.CurProjConfig.Files ?? Enumerable.Empty<string>())
                {
                    if (documentPath.Contains(".git"))
                    {
                        continue;
                    }
                    if (documentPath == "")
                    {
                        continue;
                    }

                    // Mode index 1 limits the replacement to the file that was active, matched
                    // against the saved path in SelText.
                    if (CB_SearchReplaceMode.SelectedIndex == 1)
                    {
                        if (SelText != documentPath)
                            continue;
                    }

                    resultsRanges.Add(documentPath, new List<CharacterRange>());
                    DocumentForm doc = Editor?.ScriptEditorCtrl?.OpenFile(documentPath);

                    // After replacing, the search runs on the replacement text rather than the
                    // original, so the listed ranges point at the new text while SearchText
                    // records the original search.
                    FindReplaceAsset.ReplaceAll(search, replace, searchFlags, false, false);
                    var results = FindReplaceAsset.FindAll(replace, searchFlags, false, false);
                    resultsRanges[documentPath].AddRange(results);

                    foreach (var result in results)
                    {
                        int line_num = ActiveDocument.Scintilla.LineFromPosition(result.cpMin);

                        if (line_num < ActiveDocument.Scintilla.Lines.Count)
                        {
                            Line line = ActiveDocument.Scintilla.Lines[line_num];

                            SearchResultsList.Add(new()
                            {
                                SearchFlags = searchFlags,
                                SearchText = search,
                                ProjectName = Editor?.ScriptEditorCtrl?.CurProjConfig.Name,
                                ProjectPath = Editor?.ScriptEditorCtrl?.CurProjConfig.ProjectPath,
                                FilePath = documentPath,
                                LineStr = line.Text.TrimStart(' ', '\t').TrimEnd('\r', '\n'),
                                LineCount = line_num,
                                FileName = Path.GetFileName(documentPath),
                                Range = result
                            });
                        }
                    }

                    // Each file is saved before it is closed, so the replacements reach disk file
                    // by file as the loop goes.
                    doc.Save();
                    doc.Close();
                }

                // When a document was active before the loop, it is reopened and the saved span
                // SelStart..SelEnd is selected again.
                if (SelText != "")
                {
                    DocumentForm doc = Editor?.ScriptEditorCtrl?.OpenFile(SelText);

                    Editor?.ScriptEditorCtrl?.FocusSelecttedText(ActiveDocument.FilePath, SelStart);
                    ActiveDocument.DispSelecttedWord(SelStart, SelEnd);
                }

                // As in Find All, the panel is shown and filled once, after every file has been
                // processed.
                findResultControl = Editor?.ScriptEditorCtrl?.Show<FindResultControl>();

                FindResultCtrl = findResultControl;
                FindResultCtrl?.SetResults(SearchResultsList);
            }
        }

    }

    /// <summary>
    /// Flips the whole-word toggle and copies the new value to the editor control's WholeWord, so
    /// both hold the same setting.
    /// </summary>
    private void Btn_AllWordsMatch_Click(object sender, RoutedEventArgs e)
    {
        AllWordsMatch = !AllWordsMatch;
        if (Editor?.ScriptEditorCtrl != null)
        {
            Editor.ScriptEditorCtrl.WholeWord = AllWordsMatch;
        }
    }

    public void ShowFind()
    {
        // Each toggle button's border thickness is bound one-way to Aa or AllWordsMatch through a
        // converter, so flipping a toggle redraws its button. The bindings are set again on every
        // call.
        Btn_Aa.SetBinding(BorderThicknessProperty, new Binding("Aa") { Source = this, Mode = BindingMode.OneWay, Converter = XConverter.BooleanToThicknessConverter });
        Btn_AllWordsMatch.SetBinding(BorderThicknessProperty, new Binding("AllWordsMatch") { Source = this, Mode = BindingMode.OneWay, Converter = XConverter.BooleanToThicknessConverter });
        Grid_FindReplace.Visibility = Visibility.Visible;
        // Any open results panel is closed, and the replace row is collapsed so only the search
        // row shows.
        FindResultCtrl?.Close(DockUserControl.CloseTypeEnum.Yes);
        Grid_Replace.Visibility = Visibility.Collapsed;
        if (ActiveDocument != null)
        {
            if (ActiveDocument.Scintilla.SelectedText != null && ActiveDocument.Scintilla.SelectedText != "")
                TB_Search.Text = ActiveDocument.Scintilla.SelectedText;
            else
                TB_Search.Text = ActiveDocument.Scintilla.GetWordFromPosition(ActiveDocument.Scintilla.CurrentPosition);
        }
        TB_Search.Focus();
    }

    public void ShowReplace()
    {
        // Same steps as ShowFind, except that the replace row is made visible.
        Btn_Aa.SetBinding(BorderThicknessProperty, new Binding("Aa") { Source = this, Mode = BindingMode.OneWay, Converter = XConverter.BooleanToThicknessConverter });
        Btn_AllWordsMatch.SetBinding(BorderThicknessProperty, new Binding("AllWordsMatch") { Source = this, Mode = BindingMode.OneWay, Converter = XConverter.BooleanToThicknessConverter });
        Grid_FindReplace.Visibility = Visibility.Visible;
        FindResultCtrl?.Close(DockUserControl.CloseTypeEnum.Yes);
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

    public bool HookKeyDown(object sender, KeyHandler.KeyPressedArgs e)
    {
        // Escape closes the results panel, then falls through to the focus check below instead of
        // returning at once.
        if (e.KeyPressed == Key.Escape)
        {
            FindResultCtrl?.Close(DockUserControl.CloseTypeEnum.Yes);
        }
        else
        {
            // Ctrl+F and Ctrl+H open the find and replace views and return true at once. The
            // modifier test uses a mask, so Ctrl held together with other modifiers also matches.
            bool n = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.KeyPressed == Key.F;
            if (n)
            {
                ShowFind();
                return true;
            }
            bool o = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.KeyPressed == Key.H;
            if (o)
            {
                ShowReplace();
                return true;
            }
        }
        // For other keys, the method returns true when the dock panel, this window or the active
        // editor has focus, checking both the WPF host and the hosted Scintilla control; otherwise
        // it returns false.
        if ((bool)Editor?.ScriptEditorCtrl?.dockPanel.IsFocused || IsFocused || (ActiveDocument != null && ActiveDocument.Scintilla != null && (ActiveDocument.Scintilla.IsFocused || ActiveDocument.Scintilla.Scintilla.Focused)))
        {
            return true;
        }


        return false;
    }

    private void Btn_Aa_Click(object sender, RoutedEventArgs e)
    {
        // Flips case matching and copies the new value into the editor control's WordCase.
        Aa = !Aa;
        if (Editor?.ScriptEditorCtrl != null)
        {
            Editor.ScriptEditorCtrl.WordCase = Aa;
        }
    }

    private bool aa = false;
    private bool aaPrev = false;
    /// <summary>
    /// Setting a new value resets findIdx, so Find Next restarts at the first match under the new
    /// flags. Setting the same value only raises PropertyChanged.
    /// </summary>
    public bool Aa
    {
        get => aa; set
        {
            aaPrev = aa;
            aa = value;

            if (aaPrev != aa)
                findIdx = 0;

            OnPropertyChanged("Aa");
        }
    }

    private bool allWordsMatchPrev = false;
    private bool allWordsMatch = false;
    /// <summary>
    /// Works like Aa: a changed value resets findIdx, and every set raises PropertyChanged for the
    /// button binding.
    /// </summary>
    public bool AllWordsMatch
    {
        get => allWordsMatch; set
        {
            allWordsMatchPrev = allWordsMatch;
            allWordsMatch = value;

            if (allWordsMatchPrev != allWordsMatch)
                findIdx = 0;

            OnPropertyChanged("AllWordsMatch");
        }
    }

    /// <summary>
    /// Chooses which view Show opens.
    /// </summary>
    public enum ShowTypeEnum
    {
        Find = 0,
        Replace,
    }

    public void Show(ShowTypeEnum type)
    {
        switch (type)
        {
            case ShowTypeEnum.Find:
                {
                    ShowFind();
                    // SHIFTSearch is cleared before Find All runs, so the automatic search happens
                    // once for each time the flag is set. The handler is called with null
                    // arguments, which it never reads.
                    if (SHIFTSearch == true)
                    {
                        this.SHIFTSearch = false;
                        Btn_FindAll_Click(null, null);
                    }
                }
                break;
            case ShowTypeEnum.Replace:
                {
                    ShowReplace();
                }
                break;
        }
    }

    /// <summary>
    /// Copies the default toggles into Aa and AllWordsMatch through their setters, so findIdx
    /// resets on any change and the button bindings update.
    /// </summary>
    public void InitBtn()
    {
        Aa = WordCase;
        AllWordsMatch = WholeWord;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
    }
}
