/*
 * Connects the script editor's AvalonDock layout, its Scintilla text views and its menu commands,
 * and can hand a file over to a running Visual Studio instance. Compile results held in
 * ResultDispInfo are drawn onto the active document as indicators and annotations, and the scroll
 * and highlight helpers move the view to a reported line. Document lookup walks the layout tree
 * from Root, and OpenFile and NewDocument add new documents to the first document pane found
 * there. Menu handlers act on ActiveDocument, or on every open document for view settings, and
 * file commands first pass an authority check.
 */
using AvalonDock.Layout;
using BradeZo.Model;
using BradeZo.Modules.Authority;
using ScintillaNET;
using ScintillaNET_FindReplaceDialog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// EditorEntity.xaml 的交互逻辑
    /// </summary>
    public partial class EditorEntity : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 打开visual studio
        /// </summary>
        public static void OpenFileInVisualStudio(string fileName, int? lineNr = null)
        {
            // Finds a running Visual Studio through the COM Running Object Table. GetDteByName
            // returns null instead of throwing when nothing matches, so TryFor does not retry in
            // that case: the loop ends after one pass and the null check below throws.
            EnvDTE.DTE dte = null;
            TryFor(1000, () =>
            {
                dte = GetDteByName("VisualStudio.DTE");
            });
            if (dte == null)
                throw new Exception("Visual Studio not running?");

            // The window is activated before the file is opened, and each DTE call gets its own
            // one-second retry window.
            dte.MainWindow.Activate();
            TryFor(1000, () => dte.ItemOperations.OpenFile(fileName));

            // lineNr is passed to GotoLine unchanged, and the true argument selects the whole
            // line.
            if (lineNr != null)
                TryFor(1000, () => ((EnvDTE.TextSelection)dte.ActiveDocument.Selection).GotoLine(lineNr.Value, true));
        }

        /// <summary>
        /// Runs action repeatedly, with no pause, until it completes without throwing. An exception
        /// raised before the deadline is ignored and the action is retried. The first exception
        /// raised after the deadline is rethrown. With ms = 1000, failures are retried for about
        /// one second after the call starts.
        /// </summary>
        private static void TryFor(int ms, Action action)
        {
            // This value is the deadline, not the start time: it is the current time plus ms.
            var start = DateTime.Now.AddMilliseconds(ms);
            bool success = false;
            do
            {
                try
                {
                    action();
                    success = true;
                }
                catch (Exception ex)
                {
                    if (DateTime.Now > start)
                        throw ex;
                }
            } while (!success);
        }

        /// <summary>
        /// Enumerates every entry in the Running Object Table and returns the first one whose
        /// moniker display name contains name, cast to EnvDTE.DTE. The test is a substring match,
        /// so when several instances are registered the first one enumerated wins. Returns null
        /// when no entry matches.
        /// </summary>
        private static EnvDTE.DTE GetDteByName(string name)
        {
            // Unmanaged 4-byte buffer that IEnumMoniker.Next writes the fetched count into.
            IntPtr numFetched = Marshal.AllocHGlobal(4);
            IRunningObjectTable rot;
            IEnumMoniker enumMoniker;

            IMoniker[] monikers = new IMoniker[1];
            IBindCtx bindCtx;
            // A failing HRESULT from creating the bind context becomes a managed exception here.
            Marshal.ThrowExceptionForHR(NativeMethods.CreateBindCtx(0, out bindCtx));
            bindCtx.GetRunningObjectTable(out rot);
            rot.EnumRunning(out enumMoniker);
            enumMoniker.Reset();

            // Next returns 0 (S_OK) only while it still fetches the requested single moniker, so
            // the loop ends when the enumeration runs out.
            while (enumMoniker.Next(1, monikers, numFetched) == 0)
            {
                IBindCtx ctx;

                NativeMethods.CreateBindCtx(0, out ctx);
                // A fresh bind context is created for each moniker, only to read its display name.
                monikers[0].GetDisplayName(ctx, null, out string runningObjectName);

                if (runningObjectName.Contains(name))
                {
                    rot.GetObject(monikers[0], out object runningObjectVal);
                    return (EnvDTE.DTE)runningObjectVal;
                }
            }

            return null;
        }
        /// <summary>
        /// 搜索编辑
        /// </summary>
        public FindReplace FindReplaceAsset { get; set; }

        /// <summary>
        /// Draws a box indicator across a whole 1-based line of the active document, in the color
        /// taken from a WPF resource. The indicator style, color and current-indicator setting are
        /// applied before the range check, so they change even when the line is out of range.
        /// </summary>
        public void AddExceptionLineFlag(int line, int columnStart)
        {
            var afcol = System.Windows.Application.Current.FindResource("脚本编辑器_文本_异常行颜色") as System.Windows.Media.Color?;
            // WPF resources hold System.Windows.Media.Color, but ScintillaNET takes
            // System.Drawing.Color, so the ARGB channels are copied across one by one.
            var actual_fcol = System.Drawing.Color.FromArgb(((System.Windows.Media.Color)afcol).A,
                                                  ((System.Windows.Media.Color)afcol).R,
                                                  ((System.Windows.Media.Color)afcol).G,
                                                  ((System.Windows.Media.Color)afcol).B);

            ActiveDocument.Scintilla.Indicators[Indicator_Exception].Style = IndicatorStyle.Box;
            ActiveDocument.Scintilla.Indicators[Indicator_Exception].ForeColor = actual_fcol;
            // IndicatorFillRange always paints with the current indicator, so this must be set
            // before the fill below.
            ActiveDocument.Scintilla.IndicatorCurrent = Indicator_Exception;

            if (line - 1 >= ActiveDocument.Scintilla.Lines.Count)
                return;

            var actuslLine = ActiveDocument.Scintilla.Lines[line - 1];

            if (actuslLine != null)
            {
                // Covers the line from its start for its full length, so the mark spans the whole
                // line rather than starting at a column.
                ActiveDocument.Scintilla.IndicatorFillRange(actuslLine.Position, actuslLine.Length);
            }
        }

        /// <summary>
        /// Same as AddExceptionLineFlag, but uses the error indicator, a low squiggle, and the
        /// error-line color resource.
        /// </summary>
        public void AddErrorLineFlag(int line, int columnStart)
        {
            var afcol = System.Windows.Application.Current.FindResource("脚本编辑器_文本_错误行颜色") as System.Windows.Media.Color?;
            var actual_fcol = System.Drawing.Color.FromArgb(((System.Windows.Media.Color)afcol).A,
                                                  ((System.Windows.Media.Color)afcol).R,
                                                  ((System.Windows.Media.Color)afcol).G,
                                                  ((System.Windows.Media.Color)afcol).B);

            ActiveDocument.Scintilla.Indicators[Indicator_ErrLine].Style = IndicatorStyle.SquiggleLow;
            ActiveDocument.Scintilla.Indicators[Indicator_ErrLine].ForeColor = actual_fcol;
            ActiveDocument.Scintilla.IndicatorCurrent = Indicator_ErrLine;

            if (line - 1 >= ActiveDocument.Scintilla.Lines.Count)
                return;

            var actuslLine = ActiveDocument.Scintilla.Lines[line - 1];

            if (actuslLine != null)
            {
                ActiveDocument.Scintilla.IndicatorFillRange(actuslLine.Position, actuslLine.Length);
            }
        }

        /// <summary>
        /// Attaches annotation text under a 1-based line using AnnotationsStyle. It does nothing
        /// when the line is past the end of the document.
        /// </summary>
        public void AddAnnotationsToLine(int line, string annotations)
        {
            if (line - 1 >= ActiveDocument.Scintilla.Lines.Count)
                return;

            var actuslLine = ActiveDocument.Scintilla.Lines[line - 1];

            if (actuslLine != null)
            {
                actuslLine.AnnotationText = annotations;
                actuslLine.AnnotationStyle = AnnotationsStyle;
            }
        }

        /// <summary>
        /// Same as AddAnnotationsToLine, but uses AnnotationsExceptionStyle.
        /// </summary>
        public void AddExceptionAnnotationsToLine(int line, string annotations)
        {
            if (line - 1 >= ActiveDocument.Scintilla.Lines.Count)
                return;

            var actuslLine = ActiveDocument.Scintilla.Lines[line - 1];

            if (actuslLine != null)
            {
                actuslLine.AnnotationText = annotations;
                actuslLine.AnnotationStyle = AnnotationsExceptionStyle;
            }
        }

        /// <summary>
        /// Redraws compile results for one file. It clears both indicator kinds and all
        /// annotations, then marks and annotates each Error entry in ResultDispInfo whose File
        /// matches fileName. File names compare equal after lowercasing only their first character,
        /// so "C:\a.cs" matches "c:\a.cs", but a difference anywhere else still fails.
        /// </summary>
        public void DispExceptionLineFromDoc(string fileName)
        {
            if (fileName == "")
                return;

            // Names of two characters or fewer are ignored, which also keeps the Substring calls
            // below in range.
            if (fileName.Length <= 2)
                return;

            string currentDoc = fileName.Substring(0, 1).ToLower() + fileName.Substring(1);

            ActiveDocument.Scintilla.IndicatorCurrent = Indicator_ErrLine;
            // Both indicators are cleared across the whole text, so marks left over from an
            // earlier error display are removed as well.
            ActiveDocument.Scintilla.IndicatorClearRange(0, ActiveDocument.Scintilla.TextLength);
            ActiveDocument.Scintilla.IndicatorCurrent = Indicator_Exception;
            ActiveDocument.Scintilla.IndicatorClearRange(0, ActiveDocument.Scintilla.TextLength);

            // Annotations are shown indented under their line. AnnotationClearAll removes the ones
            // from the previous run before new ones are added.
            ActiveDocument.Scintilla.AnnotationVisible = Annotation.Indented;
            ActiveDocument.Scintilla.AnnotationClearAll();
            for (int i = 0; i < ResultDispInfo.Count; i++)
            {
                if (ResultDispInfo[i].File == null)
                    continue;

                if (ResultDispInfo[i].File.Length <= 2)
                    continue;

                string itemDoc = ResultDispInfo[i].File.Substring(0, 1).ToLower() + ResultDispInfo[i].File.Substring(1);

                // Only entries of type Error are drawn. Other result types are skipped.
                if (ResultDispInfo[i].Type == CompileResult.ResultType.Error)
                {
                    if (itemDoc == currentDoc)
                    {
                        AddExceptionLineFlag(ResultDispInfo[i].Line, 0);
                        AddExceptionAnnotationsToLine(ResultDispInfo[i].Line, ResultDispInfo[i].Info);
                    }
                }
            }

            // Scrolls to the line of the first result entry, whichever file that entry names and
            // whatever its type.
            if (ResultDispInfo.Count > 0)
                ScrollToLine(ResultDispInfo[0].Line);
        }

        /// <summary>
        /// Same matching and redraw as DispExceptionLineFromDoc, but it clears and draws only the
        /// error indicator, uses the normal annotation style, and does not scroll.
        /// </summary>
        public void DispErrorLineFromDoc(string fileName)
        {
            if (fileName == "")
                return;

            if (fileName.Length <= 2)
                return;

            string currentDoc = fileName.Substring(0, 1).ToLower() + fileName.Substring(1);

            ActiveDocument.Scintilla.IndicatorCurrent = Indicator_ErrLine;
            ActiveDocument.Scintilla.IndicatorClearRange(0, ActiveDocument.Scintilla.TextLength);

            ActiveDocument.Scintilla.AnnotationVisible = Annotation.Indented;
            ActiveDocument.Scintilla.AnnotationClearAll();
            for (int i = 0; i < ResultDispInfo.Count; i++)
            {
                if (ResultDispInfo[i].File == null)
                    continue;

                if (ResultDispInfo[i].File.Length <= 2)
                    continue;

                string itemDoc = ResultDispInfo[i].File.Substring(0, 1).ToLower() + ResultDispInfo[i].File.Substring(1);

                if (ResultDispInfo[i].Type == CompileResult.ResultType.Error)
                {
                    if (itemDoc == currentDoc)
                    {
                        AddErrorLineFlag(ResultDispInfo[i].Line, 0);
                        AddAnnotationsToLine(ResultDispInfo[i].Line, ResultDispInfo[i].Info);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a character offset in the active document into a 0-based line index, clamped at
        /// 0. It returns 0 when no document is active.
        /// </summary>
        public int SpanToLine(int span)
        {
            if (ActiveDocument == null)
                return 0;

            int line = ActiveDocument.Scintilla.LineFromPosition(span);
            line = line > 0 ? line : 0;
            return line;
        }

        /// <summary>
        /// Scrolls the active document so that the start of the line holding startSpan is visible.
        /// A start and end range at the same position just brings that point into view.
        /// </summary>
        public void ScrollToSpan(int startSpan)
        {
            if (ActiveDocument == null)
                return;

            int line = ActiveDocument.Scintilla.LineFromPosition(startSpan);
            line = line > 0 ? line : 0;

            if (line < ActiveDocument.Scintilla.Lines.Count)
            {
                Line ln = ActiveDocument.Scintilla.Lines[line];

                ActiveDocument.Scintilla.ScrollRange(ln.Position, ln.Position);
            }
        }

        /// <summary>
        /// Highlights the line holding startSpan with a background marker, using the area-selection
        /// color resources.
        /// </summary>
        public void DispSelecttedLineFromSpan(int startSpan)
        {
            if (ActiveDocument == null)
                return;

            var afcol = Application.Current.FindResource("脚本编辑器_文本_区域选择颜色") as Color?;
            var abgcol = Application.Current.FindResource("脚本编辑器_文本_区域选择边框颜色") as Color?;
            // afcol.Value throws if the resource is missing or is not a Color, because the as cast
            // then yields null.
            var actual_fcol = System.Drawing.Color.FromArgb(afcol.Value.A, afcol.Value.R, afcol.Value.G, afcol.Value.B);
            var actual_bgcol = System.Drawing.Color.FromArgb(abgcol.Value.A, abgcol.Value.R, abgcol.Value.G, abgcol.Value.B);

            int line = ActiveDocument.Scintilla.LineFromPosition(startSpan);
            if (line < ActiveDocument.Scintilla.Lines.Count)
            {
                Line ln = ActiveDocument.Scintilla.Lines[line];

                Marker marker = ActiveDocument.Scintilla.Markers[BOOKMARK_Select_MARKER];
                marker.Symbol = MarkerSymbol.Background;
                marker.SetBackColor(actual_fcol);
                marker.SetForeColor(actual_bgcol);
                // All earlier instances of this marker are removed first, so only one highlighted
                // line exists at a time.
                marker.DeleteAll();
                ln.MarkerAdd(BOOKMARK_Select_MARKER);
            }
        }

        /// <summary>
        /// Highlights a 1-based line with the same background marker, using the line-selection
        /// color resources. Any exception, such as a missing resource or an index outside the
        /// document, is caught and leaves the existing highlight unchanged.
        /// </summary>
        public void DispSelecttedLine(int line)
        {
            try
            {
                if (ActiveDocument == null)
                    return;

                var afcol = Application.Current.FindResource("脚本编辑器_文本_行选择颜色") as Color?;
                var abgcol = Application.Current.FindResource("脚本编辑器_文本_行选择边框颜色") as Color?;
                var actual_fcol = System.Drawing.Color.FromArgb(afcol.Value.A, afcol.Value.R, afcol.Value.G, afcol.Value.B);
                var actual_bgcol = System.Drawing.Color.FromArgb(abgcol.Value.A, abgcol.Value.R, abgcol.Value.G, abgcol.Value.B);

                Line ln = ActiveDocument.Scintilla.Lines[line - 1];

                Marker marker = ActiveDocument.Scintilla.Markers[BOOKMARK_Select_MARKER];
                marker.Symbol = MarkerSymbol.Background;
                marker.SetBackColor(actual_fcol);
                marker.SetForeColor(actual_bgcol);
                marker.DeleteAll();
                ln.MarkerAdd(BOOKMARK_Select_MARKER);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the top visible line directly. FirstVisibleLine is 0-based, unlike the 1-based line
        /// used by ScrollToLine.
        /// </summary>
        public void ScrollToLine2(int line)
        {
            if (ActiveDocument == null)
                return;
            ActiveDocument.Scintilla.FirstVisibleLine = line;
        }

        /// <summary>
        /// Scrolls so that the start of a 1-based line is visible. Any exception in the try block,
        /// including an index outside the line collection, leaves the view where it was.
        /// </summary>
        public void ScrollToLine(int line)
        {
            if (ActiveDocument == null)
                return;

            try
            {
                int lines = ActiveDocument.Scintilla.LinesOnScreen;
                lines -= 2;

                int frontLine = ActiveDocument.Scintilla.Lines[line - (lines / 2)].Position;
                int backLine = ActiveDocument.Scintilla.Lines[line + (lines / 2)].Position;

                Line ln = ActiveDocument.Scintilla.Lines[line - 1];
                ActiveDocument.Scintilla.ScrollRange(ln.Position, ln.Position);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Collects every DocumentForm reachable from Root.Children, depth first and in child
        /// order. Panes found directly under the root are read here, and panels and pane groups are
        /// handed to the recursive overload.
        /// </summary>
        public List<DocumentForm> GetAllDocuments()
        {
            List<DocumentForm> matchingDocuments = new List<DocumentForm>();

            // Iterate over all children in the LayoutRoot
            foreach (var child in Root.Children)
            {
                // If the child is a LayoutDocumentPane, check its children
                if (child is LayoutDocumentPane documentPane)
                {
                    foreach (var content in documentPane.Children)
                    {
                        if (content is DocumentForm documentForm)
                            matchingDocuments.Add(documentForm);
                    }
                }
                else if (child is LayoutPanel panel)
                {
                    // Recursively search the panel
                    var panelDocs = GetAllDocuments(panel);

                    matchingDocuments.AddRange(panelDocs);
                }
                else if (child is LayoutDocumentPaneGroup pane)
                {
                    // Recursively search the panel
                    var panelDocs = GetAllDocuments(pane);

                    matchingDocuments.AddRange(panelDocs);
                }
            }

            return matchingDocuments;
        }

        /// <summary>
        /// Recursive walk for a single layout element. Panels and pane groups recurse into each
        /// child, and a document pane adds the DocumentForm items among its children. Elements of
        /// any other type contribute nothing.
        /// </summary>
        public List<DocumentForm> GetAllDocuments(ILayoutPanelElement element)
        {
            List<DocumentForm> matchingDocuments = new List<DocumentForm>();

            // If the element is a LayoutPanel, search its children
            if (element is LayoutPanel panel)
            {
                foreach (var child in panel.Children)
                {
                    List<DocumentForm> panelDocs = GetAllDocuments(child);

                    matchingDocuments.AddRange(panelDocs);
                }
            }

            // If the element is a LayoutDocumentPaneGroup, search its children
            if (element is LayoutDocumentPaneGroup paneGroup)
            {
                foreach (var child in paneGroup.Children)
                {
                    List<DocumentForm> panelDocs = GetAllDocuments(child);

                    matchingDocuments.AddRange(panelDocs);
                }
            }

            // If the element is a LayoutDocumentPane, check its children
            if (element is LayoutDocumentPane documentPane)
            {
                foreach (var content in documentPane.Children)
                {
                    if (content is DocumentForm documentForm)
                    {
                        matchingDocuments.Add(documentForm);
                    }
                }
            }

            return matchingDocuments;
        }

        /// <summary>
        /// Picks the pane that new documents go into. It looks at the root's children by kind
        /// rather than by position: the first LayoutPanel wins, then the first
        /// LayoutDocumentPaneGroup, then the first LayoutDocumentPane. It returns null only when
        /// none of these exist.
        /// </summary>
        public LayoutDocumentPane GetFirstPane()
        {
            var firstpanedoc = Root.Children
                .Where(x => x is LayoutPanel)
                .FirstOrDefault();


            if (firstpanedoc != null)
                return GetFirstPane((firstpanedoc as LayoutPanel)!);

            var firstgroupdoc = Root.Children
                .Where(x => x is LayoutDocumentPaneGroup)
                .FirstOrDefault();


            if (firstgroupdoc != null)
                return GetFirstPane((firstgroupdoc as LayoutDocumentPaneGroup)!);


            var firstdoc = Root.Children
                .Where(x => x is LayoutDocumentPane)
                .FirstOrDefault();


            if (firstdoc != null)
                return firstdoc as LayoutDocumentPane;

            return null;
        }

        /// <summary>
        /// Recursively finds the first LayoutDocumentPane in a LayoutPanel.
        /// </summary>
        public LayoutDocumentPane GetFirstPane(LayoutPanel group)
        {
            //first gruop
            var firstpanedoc = group.Children
                .Where(x => x is LayoutDocumentPaneGroup)
                .FirstOrDefault();


            if (firstpanedoc != null)
                return GetFirstPane((firstpanedoc as LayoutDocumentPaneGroup)!);

            var firstdoc = group.Children
                .Where(x => x is LayoutDocumentPane)
                .FirstOrDefault();


            if (firstdoc != null)
                return firstdoc as LayoutDocumentPane;

            return null;
        }

        /// <summary>
        /// Recursively finds the first LayoutDocumentPane in a LayoutDocumentPaneGroup.
        /// </summary>
        public LayoutDocumentPane GetFirstPane(LayoutDocumentPaneGroup group)
        {
            //first gruop
            var firstpanedoc = group.Children
                .Where(x => x is LayoutDocumentPaneGroup)
                .FirstOrDefault();


            if (firstpanedoc != null)
                return GetFirstPane((firstpanedoc as LayoutDocumentPaneGroup)!);


            var firstdoc = group.Children
                .Where(x => x is LayoutDocumentPane)
                .FirstOrDefault();


            if (firstdoc != null)
                return firstdoc as LayoutDocumentPane;

            return null;
        }

        /// <summary>
        /// Loads a file into a new DocumentForm, titles it with the file name, adds it to the pane
        /// chosen by GetFirstPane and makes it active. An empty or null path returns null before
        /// anything is added to the layout.
        /// </summary>
        public DocumentForm OpenFile(string filePath, int? fontSize = null)
        {
            DocumentForm document = new DocumentForm();

            // Editor options and the optional font size are applied before the text is loaded.
            SetScintillaToCurrentOptions(document, fontSize);

            if (string.IsNullOrEmpty(filePath)) return null;

            // The entire file is read into the editor at once, and any I/O exception propagates to
            // the caller.
            document.Scintilla.Text = File.ReadAllText(filePath);
            document.Title = Path.GetFileName(filePath);
            document.FilePath = filePath;

            var firstpane = GetFirstPane();
            // The returned pane is used without a null check, so this relies on the layout
            // containing a document pane.
            firstpane.Children.Add(document);

            List<DocumentForm> Docs = GetAllDocuments();

            document.IsActive = true;
            return document;
        }

        /// <summary>
        /// Creates an empty document titled NEW_DOCUMENT_TEXT followed by a counter. The
        /// pre-increment makes the first new document number 1, the next 2, and so on. It is added
        /// and activated the same way as OpenFile.
        /// </summary>
        private DocumentForm NewDocument()
        {
            DocumentForm document = new DocumentForm();
            SetScintillaToCurrentOptions(document);
            document.Title = string.Format(CultureInfo.CurrentCulture, "{0}{1}", NEW_DOCUMENT_TEXT, ++_newDocumentCount);

            var firstpane = GetFirstPane();
            firstpane.Children.Add(document);

            document.IsActive = true;

            return document;
        }

        #region Window Menu

        /// <summary>
        /// Closes only the active document. Nothing happens when no document is active.
        /// </summary>
        private void closeWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
                ActiveDocument.Close();
        }

        #endregion Window Menu

        #region File Menu

        /// <summary>
        /// Each file command checks the ScriptEdit permission for its own operation (Create, Read
        /// or Modify) and does nothing when access is denied.
        /// </summary>
        private void newMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.ScriptEdit, AuthorityOperateEnum.Create, true))
                return;

            NewDocument();
        }

        private void openMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.ScriptEdit, AuthorityOperateEnum.Read, true))
                return;

            // Calls an OpenFile overload that takes no arguments, not the path-based one above.
            OpenFile();
        }

        private void saveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.ScriptEdit, AuthorityOperateEnum.Modify, true))
                return;

            if (ActiveDocument != null)
                ActiveDocument.Save();
        }

        private void saveAsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.ScriptEdit, AuthorityOperateEnum.Modify, true))
                return;

            if (ActiveDocument != null)
                ActiveDocument.SaveAs();
        }

        private void saveAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.ScriptEdit, AuthorityOperateEnum.Modify, true))
                return;

            // Saves every document in Documents, not just the active one, under a single Modify
            // check.
            foreach (DocumentForm document in Documents)
            {
                document.Save();
            }
        }

        #endregion File Menu

        #region Edit Menu

        /// <summary>
        /// The edit commands pass straight to the active Scintilla control and do nothing when no
        /// document is active.
        /// </summary>
        private void undoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
                ActiveDocument.Scintilla.Undo();
        }

        private void redoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
                ActiveDocument.Scintilla.Redo();
        }

        private void cutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
                ActiveDocument.Scintilla.Cut();
        }

        private void copyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
                ActiveDocument.Scintilla.Copy();
        }

        private void pasteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
                ActiveDocument.Scintilla.Paste();
        }

        private void selectLineMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
            {
                // Selects the caret's current line. The caret is placed at the line end and the
                // anchor at the line start.
                Line line = ActiveDocument.Scintilla.Lines[ActiveDocument.Scintilla.CurrentLine];
                ActiveDocument.Scintilla.SetSelection(line.Position + line.Length, line.Position);
            }
        }

        private void selectAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
                ActiveDocument.Scintilla.SelectAll();
        }

        private void clearSelectionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
                ActiveDocument.Scintilla.SetEmptySelection(0);
        }

        private void incrementalSearchMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
                ActiveDocument.FindReplace.ShowIncrementalSearch();
        }

        /// <summary>
        /// Find and replace go to the ScriptFindAndReplace control located from the panel, not to
        /// the per-document FindReplace. They do nothing when that control is not found.
        /// </summary>
        private void findMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ScriptFindAndReplace userControlFromPanel = this.SearchUserControlFromPanel<ScriptFindAndReplace>();
            if (userControlFromPanel == null)
                return;

            userControlFromPanel.ShowFind();
        }

        private void replaceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ScriptFindAndReplace userControlFromPanel = this.SearchUserControlFromPanel<ScriptFindAndReplace>();
            if (userControlFromPanel == null)
                return;

            userControlFromPanel.ShowReplace();
        }

        private void gotoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument == null)
                return;
            // The GoTo dialog takes the underlying Scintilla control that the document's Scintilla
            // wrapper exposes.
            var go = new ScintillaNET_FindReplaceDialog.GoTo(ActiveDocument.Scintilla.Scintilla);
            go.ShowGoToDialog();
        }

        private void toggleBookmarkMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument == null)
                return;
            // MarkerGet returns a bit mask of the markers on the line, so marker n is present when
            // bit 1 << n is set. For example, a marker number of 3 tests the mask 8.
            Line line = ActiveDocument.Scintilla.Lines[ActiveDocument.Scintilla.CurrentLine];
            uint markers = line.MarkerGet();
            if ((markers & (1 << BOOKMARK_MARKER)) > 0)
            {
                // Line already has marker so clear it
                line.MarkerDelete(BOOKMARK_MARKER);
            }
            else
            {
                line.MarkerAdd(BOOKMARK_MARKER);
            }
        }

        private void previousBookmarkMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument == null)
                return;
            // The search starts on the line above the caret, so a bookmark on the current line is
            // skipped. A result of -1 means no earlier bookmark exists.
            var prevLine = ActiveDocument.Scintilla.Lines[ActiveDocument.Scintilla.CurrentLine - 1].MarkerPrevious(1 << BOOKMARK_MARKER);

            if (prevLine != -1)
                ActiveDocument.Scintilla.Lines[prevLine].Goto();
        }

        private void nextBookmarkMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument == null)
                return;
            // The search starts on the line below the caret, which again skips the current line. A
            // result of -1 means there are no later bookmarks.
            var nextLine = ActiveDocument.Scintilla.Lines[ActiveDocument.Scintilla.CurrentLine + 1].MarkerNext(1 << BOOKMARK_MARKER);

            if (nextLine != -1)
                ActiveDocument.Scintilla.Lines[nextLine].Goto();
        }

        private void clearBookmarksMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Removes this bookmark marker from every line of the active document. The
            // selection-highlight marker is left in place.
            if (ActiveDocument != null)
                ActiveDocument.Scintilla.MarkerDeleteAll(BOOKMARK_MARKER);
        }

        private void makeUpperCaseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
                ActiveDocument.Scintilla.ExecuteCmd(Command.Uppercase);
        }

        private void makeLowerCaseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument != null)
                ActiveDocument.Scintilla.ExecuteCmd(Command.Lowercase);
        }

        #endregion Edit Menu

        #region View Menu

        private void toolbarMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Flips the toolbar's visibility through Toggle and then syncs the menu check mark
            // with the result.
            toolStrip.Visibility = Toggle(toolStrip.Visibility);
            toolbarMenuItem.IsChecked = toolStrip.Visibility == Visibility.Visible;
        }

        private void whitespaceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The check mark is flipped first, so the loop applies the new state to every open
            // document. This pattern repeats for word wrap, end-of-line and line numbers.
            whitespaceMenuItem.IsChecked = !whitespaceMenuItem.IsChecked;
            foreach (DocumentForm document in Documents)
            {
                if (whitespaceMenuItem.IsChecked)
                    document.Scintilla.ViewWhitespace = ScintillaNET.WhitespaceMode.VisibleAlways;
                else
                    document.Scintilla.ViewWhitespace = ScintillaNET.WhitespaceMode.Invisible;
            }
        }

        private void wordWrapMenuItem_Click(object sender, RoutedEventArgs e)
        {
            wordWrapMenuItem.IsChecked = !wordWrapMenuItem.IsChecked;
            foreach (DocumentForm document in Documents)
            {
                if (wordWrapMenuItem.IsChecked)
                    document.Scintilla.WrapMode = WrapMode.Word;
                else
                    document.Scintilla.WrapMode = WrapMode.None;
            }
        }

        private void endOfLineMenuItem_Click(object sender, RoutedEventArgs e)
        {
            endOfLineMenuItem.IsChecked = !endOfLineMenuItem.IsChecked;
            foreach (DocumentForm document in Documents)
            {
                document.Scintilla.ViewEol = endOfLineMenuItem.IsChecked;
            }
        }

        /// <summary>
        /// Pushes the shared _zoomLevel to every document in documentsContainer. The cast in the
        /// foreach throws if that container holds any child that is not a DocumentForm.
        /// </summary>
        private void UpdateAllScintillaZoom()
        {
            foreach (DocumentForm d in documentsContainer.Children)
                d.Scintilla.Zoom = _zoomLevel;
        }

        private void zoomInMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Zoom steps change a single level shared by all documents. Reset sets it back to 0,
            // which is Scintilla's unzoomed size.
            _zoomLevel++;
            UpdateAllScintillaZoom();
        }

        private void zoomOutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _zoomLevel--;
            UpdateAllScintillaZoom();
        }

        private void resetZoomMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _zoomLevel = 0;
            UpdateAllScintillaZoom();
        }

        private void lineNumbersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            lineNumbersMenuItem.IsChecked = !lineNumbersMenuItem.IsChecked;
            foreach (DocumentForm document in Documents)
            {
                if (lineNumbersMenuItem.IsChecked)
                    document.Scintilla.Margins[NUMBER_MARGIN].Width = LINE_NUMBERS_MARGIN_WIDTH;
                else
                    document.Scintilla.Margins[NUMBER_MARGIN].Width = 0;
            }
        }

        private void foldLevelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Collapses the fold at the caret's line in the active document only.
            if (ActiveDocument != null)
                ActiveDocument.Scintilla.Lines[ActiveDocument.Scintilla.CurrentLine].FoldLine(FoldAction.Contract);
        }

        #endregion
    }
}
