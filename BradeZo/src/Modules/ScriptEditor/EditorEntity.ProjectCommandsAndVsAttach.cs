/*
 * Handles the script editor's keyboard shortcuts and its toolbar and menu actions for the current
 * project: configure, delete, open its folder, edit its config and update from a template. It also
 * comments, uncomments and indents the selected lines in the active Scintilla document. Several
 * navigation methods share one pattern: find an open document whose path matches, ignoring only
 * the case of the first character, or else open the file, keep it in selectDoc, then scroll and
 * highlight. A background loop every 1.5 seconds copies project and document text on the UI
 * thread, parses it off that thread, refreshes the structure view and supplies member completions
 * after a dot. Attach launches or reuses a Visual Studio instance, located through the setup
 * configuration API and the COM running object table, and attaches its debugger to BradeZo.exe
 * processes.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics;
using System.Threading;
using Process = System.Diagnostics.Process;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Interop;
using Microsoft.Win32;
using BradeZo.Windows;
using BradeZo.UControl;
using AvalonDock;
using Task = System.Threading.Tasks.Task;
using Exception = System.Exception;
using System.Collections;
using BradeZo.Model;
using BradeZo.Dispatch;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using AvalonDock.Layout;
using ScintillaNET_FindReplaceDialog;
using Style = ScintillaNET.Style;
using ScintillaNET;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Runtime.CompilerServices;
using System.ComponentModel.Design;
using BradeZo.Modules.ScriptEditor.Editor;
using Microsoft.VisualStudio.Setup.Configuration;

namespace BradeZo.Modules.ScriptEditor
{
    public partial class EditorEntity : UserControl, INotifyPropertyChanged
    {
        #region ScintillaEvents
        /// <summary>
        /// Maps editor keys to actions. The plain F5 test ignores modifiers, so Ctrl+F5 and
        /// Shift+F5 also run the compile handler before the run or stop handler. Run and stop act
        /// only when their buttons are enabled and visible. Ctrl+S and the find and go-to branches
        /// below form one else-if chain, and each branch suppresses the key so Scintilla does not
        /// also handle it.
        /// </summary>
        private void ScintillaNet_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Null when the sender is not a Scintilla control; the go-to branch then falls back to
            // the active document's editor.
            ScintillaNET.Scintilla scintillaNet = sender as ScintillaNET.Scintilla;

            // Every key press hides the symbol info popup first.
            if (SymbolInfo != null) SymbolInfo.SetVisible(false);

            if (e.KeyCode == System.Windows.Forms.Keys.F5)
            {
                Btn_Compile_Click(null, null);
            }
            if (e.Control && e.KeyCode == System.Windows.Forms.Keys.F5)
            {
                if (Btn_Run.IsEnabled && Btn_Run.Visibility == Visibility.Visible) Btn_Run_Click(null, null);
            }

            if (e.Shift && e.KeyCode == System.Windows.Forms.Keys.F5)
            {
                if (Btn_Stop.IsEnabled && Btn_Stop.Visibility == Visibility.Visible) Btn_Stop_Click(null, null);
            }

            if (e.Control && e.KeyCode == System.Windows.Forms.Keys.S)
            {
                ActiveDocument.Save();

                e.SuppressKeyPress = true;  // Supress the key
            }

            else if (e.Shift && e.KeyCode == System.Windows.Forms.Keys.F3)
            {
                // Shift+F3 has to be tested before plain F3, because the plain F3 branch matches
                // whether or not Shift is held.
                FindReplaceAsset.Window.FindPrevious();
                e.SuppressKeyPress = true;
            }

            else if (e.KeyCode == System.Windows.Forms.Keys.F3)
            {
                FindReplaceAsset.Window.FindNext();
                e.SuppressKeyPress = true;
            }


            else if (e.Control && e.KeyCode == System.Windows.Forms.Keys.I)
            {
                FindReplaceAsset.ShowIncrementalSearch();
                e.SuppressKeyPress = true;
            }
            else if (e.Control && e.KeyCode == System.Windows.Forms.Keys.G)
            {
                // Uses the control that raised the key event first, then the active document's
                // editor.
                GoTo go = new GoTo(scintillaNet ?? ActiveDocument?.Scintilla?.Scintilla);
                go.ShowGoToDialog();
                e.SuppressKeyPress = true;
            }
        }
        #endregion
        /// <summary>
        /// Sends keys pressed in the find/replace window through the same shortcut handling as the
        /// editor.
        /// </summary>
        private void FindReplace_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            ScintillaNet_KeyDown(sender, e);
        }

        #region ButtonEvents

        /// <summary>
        /// Only runs the Create permission check; no further action follows in either outcome.
        /// </summary>
        private void Btn_CreateNewProject_Click(object sender, RoutedEventArgs e)
        {
            if (!BradeZo.Model.Global.Instance.AuthorityAccess(BradeZo.Modules.Authority.MainOperateEnum.ScriptEdit, BradeZo.Modules.Authority.AuthorityOperateEnum.Create, true))
            {
                return;
            }
        }

        /// <summary>
        /// Opens the configuration window for the loaded project after a Modify permission check;
        /// nothing happens when no project is loaded.
        /// </summary>
        private void Btn_ConfigProject_Click(object sender, RoutedEventArgs e)
        {
            if (!BradeZo.Model.Global.Instance.AuthorityAccess(BradeZo.Modules.Authority.MainOperateEnum.ScriptEdit, BradeZo.Modules.Authority.AuthorityOperateEnum.Modify, true))
            {
                return;
            }
            if (CurProjConfig == null) return;
            EditorProjectConfig win = DataModel.mainWin.ShowWindow<EditorProjectConfig>(null, null) as EditorProjectConfig;
            win.ProjectConfig = CurProjConfig;
            win.Init();
            // The configuration is saved and the script tree refreshed only when the window closes
            // with the Yes close type; any other close leaves the file untouched.
            win.DockItemCloseEvent += (object a, EventArgs b) =>
            {
                if (win.CloseType == DockUserControl.CloseTypeEnum.Yes)
                {
                    win.ProjectConfig.Save();
                    ScriptTreeView.RefreshTreeView();
                }
            };
        }

        /// <summary>
        /// Deletes the whole project directory after a permission check and user confirmation. The
        /// project must not be running. Open documents under the project folder are closed before
        /// the directory is removed.
        /// </summary>
        private void Btn_RemoveNewProject_Click(object sender, RoutedEventArgs e)
        {
            if (CurProjConfig == null) return;
            if (!BradeZo.Model.Global.Instance.AuthorityAccess(BradeZo.Modules.Authority.MainOperateEnum.ScriptEdit, BradeZo.Modules.Authority.AuthorityOperateEnum.Delete, true))
            {
                return;
            }
            if (MessageBox.Show("是否确定删除项目，一旦删除，无法恢复", "确认", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            // An empty name or path stops here, so a blank path never reaches the recursive
            // delete.
            if (CurProjConfig?.Name == "") return;
            if (CurProjConfig?.ProjectPath == "") return;
            CompilerInfo info = CodeCompiler.GetCompilerInfo(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true);
            // A project whose compiler thread is still running cannot be deleted; the user is told
            // to stop it first.
            if (info != null && info.IsThreadRunning)
            {
                _ = MessageBox.Show("项目正在运行，请先停止运行！");
                return;
            }
            // Lowers only the first character so drive letters compare without case, e.g. D:\Proj
            // and d:\Proj match; the rest of the path stays case-sensitive.
            string configPath = CurProjConfig?.ProjectPath.Substring(0, 1).ToLower() + CurProjConfig?.ProjectPath.Substring(1);
            List<DocumentForm> removeDocuments = new List<DocumentForm>();
            List<DocumentForm> allDocuments = GetAllDocuments();
            foreach (DocumentForm item in allDocuments)
            {
                if (string.IsNullOrEmpty(item.FilePath)) continue;
                string filePath = item.FilePath.Substring(0, 1).ToLower() + item.FilePath.Substring(1);
                // Contains matches any document whose path includes the project path, which covers
                // files in subfolders.
                if (filePath.Contains(configPath))
                {
                    removeDocuments.Add(item);
                }
            }
            // Documents are closed in a second pass, after the scan of allDocuments has finished.
            for (int i = 0; i < removeDocuments.Count; i++)
            {
                removeDocuments[i].Close();
            }
            try
            {
                // Recursive delete. A failure is only shown to the user, and the project is still
                // cleared from the editor below.
                Directory.Delete(CurProjConfig?.ProjectPath, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            CurProjConfig = null;
            // The current project is cleared even when the delete failed, then the tree is
            // refreshed.
            ScriptTreeView?.RefreshTreeView();
        }

        /// <summary>
        /// Puts // at the start of each line the selection touches, then reselects from the start
        /// of the first line to one character before the end of the last line. A line is skipped
        /// only when // is at column 0, so an indented comment such as '    //x' gets a second
        /// prefix.
        /// </summary>
        private void commentMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument == null) return;
            ScintillaNET.Scintilla scintilla = ActiveDocument.Scintilla.Scintilla;
            // Set true for the whole edit and back to false at the end; the uncomment and indent
            // handlers wrap their edits the same way.
            commentProcess = true;
            int nSelectStartLine = scintilla.LineFromPosition(scintilla.SelectionStart);
            int nSelectEndLine = scintilla.LineFromPosition(scintilla.SelectionEnd);
            for (int nLine = nSelectStartLine; nLine <= nSelectEndLine; nLine++)
            {
                string strLine = scintilla.Lines[nLine].Text;
                if (!strLine.StartsWith("//"))
                {
                    scintilla.InsertText(scintilla.Lines[nLine].Position, "//");
                }
            }
            scintilla.SelectionStart = scintilla.Lines[nSelectStartLine].Position;
            scintilla.SelectionEnd = scintilla.Lines[nSelectEndLine].EndPosition - 1;
            commentProcess = false;
        }

        /// <summary>
        /// Removes the first // on each selected line when only whitespace comes before it.
        /// Everything in front of the slashes goes too: for '    //x', GetFirstUsedChar returns 4
        /// and Substring(6) leaves 'x'.
        /// </summary>
        private void uncommentMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument == null) return;
            commentProcess = true;
            ScintillaNET.Scintilla scintilla = ActiveDocument.Scintilla.Scintilla;
            int nSelectStartLine = scintilla.LineFromPosition(scintilla.SelectionStart);
            int nSelectEndLine = scintilla.LineFromPosition(scintilla.SelectionEnd);
            for (int nLine = nSelectStartLine; nLine <= nSelectEndLine; nLine++)
            {
                string strLine = scintilla.Lines[nLine].Text;
                int nChar = GetFirstUsedChar(strLine);
                if (nChar != -1)
                {
                    strLine = strLine.Substring(nChar + 2);
                    // The target runs from the line's Position to its EndPosition, so
                    // ReplaceTarget swaps the whole line for the shortened text read from that
                    // same line.
                    scintilla.TargetStart = scintilla.Lines[nLine].Position;
                    scintilla.TargetEnd = scintilla.Lines[nLine].EndPosition;
                    scintilla.ReplaceTarget(strLine);
                }
            }
            // As in the comment handler, the selection is reset to cover the edited lines.
            scintilla.SelectionStart = scintilla.Lines[nSelectStartLine].Position;
            scintilla.SelectionEnd = scintilla.Lines[nSelectEndLine].EndPosition - 1;
            commentProcess = false;
        }

        /// <summary>
        /// Removes one leading space or tab from each selected line, at the index GettChar finds.
        /// '\tfoo' gives index 0 and becomes 'foo'; a line indented with four spaces loses only
        /// one.
        /// </summary>
        private void indentDecMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument == null) return;
            commentProcess = true;
            ScintillaNET.Scintilla scintilla = ActiveDocument.Scintilla.Scintilla;
            int nSelectStartLine = scintilla.LineFromPosition(scintilla.SelectionStart);
            int nSelectEndLine = scintilla.LineFromPosition(scintilla.SelectionEnd);
            for (int nLine = nSelectStartLine; nLine <= nSelectEndLine; nLine++)
            {
                string strLine = scintilla.Lines[nLine].Text;
                int nChar = GettChar(strLine);
                if (nChar != -1)
                {
                    strLine = strLine.Substring(nChar + 1);
                    scintilla.TargetStart = scintilla.Lines[nLine].Position;
                    scintilla.TargetEnd = scintilla.Lines[nLine].EndPosition;
                    scintilla.ReplaceTarget(strLine);
                }
            }
            scintilla.SelectionStart = scintilla.Lines[nSelectStartLine].Position;
            scintilla.SelectionEnd = scintilla.Lines[nSelectEndLine].EndPosition - 1;
            commentProcess = false;
        }

        /// <summary>
        /// Adds one tab at the start of every selected line by rewriting each whole line through
        /// the target range.
        /// </summary>
        private void indentIncMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveDocument == null) return;
            commentProcess = true;
            ScintillaNET.Scintilla scintilla = ActiveDocument.Scintilla.Scintilla;
            int nSelectStartLine = scintilla.LineFromPosition(scintilla.SelectionStart);
            int nSelectEndLine = scintilla.LineFromPosition(scintilla.SelectionEnd);
            for (int nLine = nSelectStartLine; nLine <= nSelectEndLine; nLine++)
            {
                string strLine = scintilla.Lines[nLine].Text;

                // Empty lines get a tab as well.
                strLine = strLine.Insert(0, "\t");
                scintilla.TargetStart = scintilla.Lines[nLine].Position;
                scintilla.TargetEnd = scintilla.Lines[nLine].EndPosition;
                scintilla.ReplaceTarget(strLine);
            }
            scintilla.SelectionStart = scintilla.Lines[nSelectStartLine].Position;
            scintilla.SelectionEnd = scintilla.Lines[nSelectEndLine].EndPosition - 1;
            commentProcess = false;
        }

        /// <summary>
        /// Opens the project folder in Explorer when a project with a name is loaded.
        /// </summary>
        private void MI_OpenDir(object sender, RoutedEventArgs e)
        {
            if (CurProjConfig?.Name != null)
            {
                OpenFolder(CurProjConfig?.ProjectPath);
            }
        }

        private void Btn_MovePrev_Click(object sender, RoutedEventArgs e)
        {
            MoveDocPrev();
        }

        private void Btn_MoveNext_Click(object sender, RoutedEventArgs e)
        {
            MoveDocNext();
        }

        /// <summary>
        /// After confirmation, runs ThreadFunc on a background thread at below-normal priority and
        /// keeps that thread in CopyFileThread.
        /// </summary>
        private void Btn_AddAPPByTemplete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("确定根据模板更新APP项目？", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                CopyFileThread = new Thread(ThreadFunc);
                CopyFileThread.IsBackground = true;
                CopyFileThread.Priority = ThreadPriority.BelowNormal;
                CopyFileThread.Start();
            }
        }
        #endregion

        #region ManuEvents

        private void MI_EditConfig(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!BradeZo.Model.Global.Instance.AuthorityAccess(BradeZo.Modules.Authority.MainOperateEnum.ScriptEdit, BradeZo.Modules.Authority.AuthorityOperateEnum.Modify, true))
            {
                return;
            }
            if (CurProjConfig?.Name == "") return;
            CurProjConfig = CodeCompiler.LoadConfig(CurProjConfig?.ProjectPath, true, () =>
            {
                InitializeFileSystemObjects();
            });
        }
        #endregion

        #region Funcs

        /// <summary>
        /// Copies the contents of sourcePath into targetPath recursively, creating folders as
        /// needed and skipping any folder named .git at every level.
        /// </summary>
        private void CopyDirectoryFile(string sourcePath, string targetPath, bool copyBigFileflag = true)
        {
            // A missing source folder is created rather than copied, and the method returns
            // without touching the target.
            if (!Directory.Exists(sourcePath))
            {
                Directory.CreateDirectory(sourcePath);
                return;
            }

            DirectoryInfo info = new DirectoryInfo(sourcePath);
            FileSystemInfo[] Finfos = info.GetFileSystemInfos();
            if (!Directory.Exists(targetPath)) Directory.CreateDirectory(targetPath);

            foreach (FileSystemInfo fs in Finfos)
            {
                if (fs is DirectoryInfo)
                {
                    if (fs.Name == ".git")
                    {
                        continue;
                    }
                    // Paths are joined with a backslash; the recursive call would also create the
                    // folder if it were still absent.
                    if (!Directory.Exists(targetPath + @"\" + fs.Name)) Directory.CreateDirectory(targetPath + @"\" + fs.Name);
                    CopyDirectoryFile(fs.FullName, targetPath + @"\" + fs.Name, true);
                }
                else
                {
                    CopyFile(fs.FullName, targetPath + @"\" + fs.Name);
                }
            }
        }

        /// <summary>
        /// Copies one file in 1 MiB chunks. The loop stops at the first read shorter than the
        /// buffer: a 2.5 MiB file takes reads of 1 MiB, 1 MiB and 0.5 MiB. FileMode.Create
        /// overwrites an existing destination.
        /// </summary>
        private void CopyFile(string originalPath, string destPath)
        {
            using (FileStream inStream = new FileStream(originalPath, FileMode.Open))
            {
                using (FileStream outStream = new FileStream(destPath, FileMode.Create))
                {
                    byte[] bs = new byte[1048576];
                    while (true)
                    {
                        int read = inStream.Read(bs, 0, bs.Length);
                        outStream.Write(bs, 0, read);
                        if (read < bs.Length)
                        {
                            break;
                        }
                    }
                    // Lowers the shared writeFileCount by one for each completed file copy.
                    writeFileCount--;
                }
            }
        }


        /// <summary>
        /// Starts Explorer with the folder path in quotes so a path with spaces stays one argument;
        /// does nothing if the folder does not exist.
        /// </summary>
        private void OpenFolder(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                ProcessStartInfo sinfo = new ProcessStartInfo
                {
                    Arguments = "\"" + folderPath + "\"",
                    FileName = "explorer.exe",
                };

                Process.Start(sinfo);
            }
        }

        /// <summary>
        /// Activates the open document for file, or opens it, then scrolls to and highlights the
        /// text at character offset startSpan.
        /// </summary>
        public void FocusSelecttedText(string file, int startSpan)
        {
            bool alreadyOpen = false;
            System.Collections.Generic.List<DocumentForm> allDocuments = this.GetAllDocuments();

            foreach (DocumentForm doc in allDocuments)
            {
                // Documents without a path cannot match and are skipped.
                if (doc.FilePath == "")
                {
                    continue;
                }
                // The first character is lowered on both sides, as elsewhere in this class, so
                // only drive-letter case is ignored.
                string filePathTmp = doc.FilePath.Substring(0, 1).ToLower() + doc.FilePath.Substring(1);
                if(file=="")
                {
                    continue;
                }
                string fileTmp = file.Substring(0, 1).ToLower() + file.Substring(1);
                if (filePathTmp == fileTmp)
                {
                    selectDoc = doc;
                    selectDoc.IsActive = true;
                    alreadyOpen = true;

                    break;
                }
            }
            // selectDoc is a field shared with the other focus methods, so it holds the document
            // focused last.
            if (!alreadyOpen) selectDoc = OpenFile(file, null);
            ScrollToSpan(startSpan);
            DispSelecttedLineFromSpan(startSpan);
        }


        /// <summary>
        /// Uses the same document lookup as FocusSelecttedText, then scrolls so lineNumber sits
        /// about mid-screen and highlights line lineNumber + 1.
        /// </summary>
        public void FocusSelecttedTextFromLineNumber(string file, int lineNumber)
        {
            bool alreadyOpen = false;
            System.Collections.Generic.List<DocumentForm> allDocuments = this.GetAllDocuments();

            foreach (DocumentForm doc in allDocuments)
            {
                if (doc.FilePath == "")
                {
                    continue;
                }
                string filePathTmp = doc.FilePath.Substring(0, 1).ToLower() + doc.FilePath.Substring(1);
                if (file == "")
                {
                    continue;
                }
                string fileTmp = file.Substring(0, 1).ToLower() + file.Substring(1);
                if (filePathTmp == fileTmp)
                {
                    selectDoc = doc;
                    selectDoc.IsActive = true;
                    alreadyOpen = true;

                    break;
                }
            }
            if (!alreadyOpen) selectDoc = OpenFile(file, null);
            // Stops here when no document is active after the lookup or open.
            if (ActiveDocument == null) return;
            int spareLine = lineNumber - ActiveDocument.Scintilla.LinesOnScreen / 2;
            spareLine = spareLine > 0 ? spareLine : 0;
            // A first visible line at or past the line count is not applied, and the scroll
            // position stays as it was.
            if (spareLine < ActiveDocument.Scintilla.Lines.Count)
            {
                ActiveDocument.Scintilla.FirstVisibleLine = spareLine;
            }
            DispSelecttedLine(lineNumber + 1);
        }
        /// <summary>
        /// 打开或跳转文件
        /// </summary>
        public DocumentForm OpenOrFocusFile(string filePath)
        {
            // Returns null for a null or empty path. Otherwise it returns the matching open
            // document, or whatever OpenFile returns, and stores that result in selectDoc as well.
            if (string.IsNullOrEmpty(filePath)) return null;
            bool alreadyOpen = false;
            List<DocumentForm> allDocuments = GetAllDocuments();

            foreach (DocumentForm doc in allDocuments)
            {
                if (doc.FilePath == "")
                {
                    continue;
                }
                string filePathTmp = doc.FilePath.Substring(0, 1).ToLower() + doc.FilePath.Substring(1);
                if (filePath == "")
                {
                    continue;
                }
                string fileTmp = filePath.Substring(0, 1).ToLower() + filePath.Substring(1);
                if (filePathTmp == fileTmp)
                {
                    selectDoc = doc;
                    selectDoc.IsActive = true;
                    alreadyOpen = true;

                    break;
                }
            }
            if (!alreadyOpen) selectDoc = OpenFile(filePath, null);
            return selectDoc;
        }
        /// <summary>
        /// Jumps to a compile result: activates or opens eccr.File, then scrolls to and highlights
        /// eccr.Line.
        /// </summary>
        public void FocusSelecttedLine(CompileResult eccr)
        {
            bool alreadyOpen = false;
            System.Collections.Generic.List<DocumentForm> allDocuments = GetAllDocuments();
            foreach (DocumentForm doc in allDocuments)
            {
                if (doc.FilePath == "")
                {
                    continue;
                }
                string filePathTmp = doc.FilePath.Substring(0, 1).ToLower() + doc.FilePath.Substring(1);
                if (eccr.File == "")
                {
                    continue;
                }
                string fileTmp = eccr.File.Substring(0, 1).ToLower() + eccr.File.Substring(1);
                if (filePathTmp == fileTmp)
                {
                    selectDoc = doc;
                    selectDoc.IsActive = true;
                    alreadyOpen = true;
                    break;
                }
            }
            if (!alreadyOpen) selectDoc = OpenFile(eccr.File, null);
            ScrollToLine(eccr.Line);
            DispSelecttedLine(eccr.Line);
        }

        /// <summary>
        /// Returns the index of the first // that has only CR, LF, tab or space before it, or -1. '
        /// //x' gives 2 and 'a//x' gives -1. A single slash not followed by another is skipped like
        /// whitespace, so '/ //' gives 2. The loop stops before the last character, so any string
        /// shorter than two characters gives -1.
        /// </summary>
        public int GetFirstUsedChar(string str)
        {
            int index = 0;
            while (index + 1 < str.Length)
            {
                char c = str[index];

                if (c == '/')
                {
                    if (index + 1 < str.Length)
                    {
                        if (str[index + 1] == '/') return index;
                        else index++;
                    }
                    else
                    {
                        index++;
                    }
                }
                else if (c == 0x0D || c == '\n' || c == '\t' || c == ' ')
                {
                    index++;
                }
                else
                {
                    return -1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of the first space or tab when only CR or LF come before it, otherwise
        /// -1; the indent-decrease handler removes the character at that index. '\tx' gives 0 and
        /// 'x' gives -1. The last character is never examined, so a lone space gives -1.
        /// </summary>
        public int GettChar(string str)
        {
            int index = 0;
            while (index + 1 < str.Length)
            {
                char c = str[index];

                if (c == ' ')
                {
                    return index;
                }
                else if (c == '\r')
                {
                    index++;
                }
                else if (c == '\n')
                {
                    index++;
                }
                else if (c == '\t')
                {
                    return index;
                }
                else
                {
                    return -1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Decides whether the code at position follows a member-access dot. Starting from the
        /// token at position, it steps back over at most one token of each kind, in this order:
        /// open paren, open bracket, open brace, close brace, close paren, close bracket,
        /// semicolon, identifier. It returns true when the token it reaches is a dot. For 'obj.Do('
        /// with the token at '(', it steps back to Do, then to '.', and returns true.
        /// </summary>
        public async Task<bool> PreviousTokenIsNeed(string lineString,int position)
        {
            SyntaxToken token = parser.GetToken( position);
            SyntaxToken tokenPrev = token;
            if (token.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.OpenParenToken)
            {
                token = token.GetPreviousToken();
            }

            if (token.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.OpenBracketToken)
            {
                token = token.GetPreviousToken();
            }

            if (token.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.OpenBraceToken)
            {
                token = token.GetPreviousToken();
            }

            if (token.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.CloseBraceToken)
            {
                token = token.GetPreviousToken();
            }

            if (token.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.CloseParenToken)
            {
                token = token.GetPreviousToken();
            }

            if (token.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.CloseBracketToken)
            {
                token = token.GetPreviousToken();
            }

            if (token.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.SemicolonToken)
            {
                token = token.GetPreviousToken();
            }
            if (token.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.IdentifierToken)
            {
                token = token.GetPreviousToken();
            }
            
            if (token.Kind() == Microsoft.CodeAnalysis.CSharp.SyntaxKind.DotToken)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs forever with a 1.5 second pause per pass, and does work only while the script tab
        /// is active and a project is loaded. Each pass reads shared state on the UI thread, parses
        /// on this thread, then posts results back. Any exception in a pass is swallowed so the
        /// loop keeps going. timeCnt counts passes so the structure view is rebuilt about every
        /// third pass even when the line count has not changed.
        /// </summary>
        public void ParseThreadFunc()
        {
            DocumentForm ActiveDocumentTmp = null;
            string allFileText = "";
            string currentText = "";
            int timeCnt = 0;
            while (true)
            {
                try
                {
                    if (BradeZo.Model.Global.Instance.ActiveTabName == "Tab_Script")
                    {
                        if (CurProjConfig != null)
                        {
                            // On the UI thread, takes the active document, the text of all project
                            // files and the active document's text, and sets run mode according to
                            // whether the project's compiler thread is running.
                            ThreadInvoker.Instance.RunByUiThread(() =>
                            {
                                if (ActiveDocument == null) return;
                                ActiveDocumentTmp = ActiveDocument;
                                allFileText = CurProjConfig.GetAllDirFilesText();
                                if (ActiveDocumentTmp != null) currentText = ActiveDocumentTmp.Scintilla.Text;
                                if (CurProjConfig?.Name != "")
                                {
                                    CompilerInfo info = CodeCompiler.GetCompilerInfo(CurProjConfig?.Name, CurProjConfig?.ProjectPath, true);
                                    if (info != null && info.IsThreadRunning) RunMode(true);
                                    else RunMode(false);
                                }
                            });
                        }
                        if (CurProjConfig?.Name != null)
                        {
                            if (CurProjConfig != null)
                            {
                                if (ActiveDocumentTmp != null)
                                {
                                    (SyntaxTree, List<MemberDeclarationSyntax>) listStruct = parser.DoParse(this, assemblyRefList, allFileText, currentText);
                                    // Parsing happens on this background thread; only the view
                                    // refresh goes back to the UI thread. The structure view is
                                    // rebuilt when the editor's line count differs from prevLines
                                    // or the pass counter has reached 2.
                                    _ = ThreadInvoker.Instance.RunByUiThread(() =>
                                    {
                                        try
                                        {
                                            if (ActiveDocument == null) return;
                                            CodeResourceViewerWin dock = Editor.CodeResourceViewer;
                                            if (dock != null)
                                            {
                                                if (prevLines != ActiveDocument.Scintilla.Lines.Count || timeCnt >= 2)
                                                {
                                                    dock.Structs = new List<MemberDeclarationSyntax>();
                                                    dock.RefreshDataSource(listStruct);
                                                }
                                                if(timeCnt>=2)timeCnt = 0;
                                                prevLines = ActiveDocument.Scintilla.Lines.Count;
                                            }
                                        }
                                        catch { }
                                    });
                                    // A nonempty AutoCLineString together with a nonzero
                                    // AutoCCharPosition marks a pending completion request.
                                    if (AutoCLineString != "" && AutoCCharPosition != 0)
                                    {
                                        // .Result blocks this background thread until the dot
                                        // check finishes.
                                        if(PreviousTokenIsNeed(AutoCLineString, AutoCCharPosition).Result)
                                        {
                                            ThreadInvoker.Instance.RunByUiThread(() => {
                                                // Completions are computed from the parsed document
                                                // for the file captured above, at
                                                // AutoCCurrentPosition. The pending request fields
                                                // are then cleared so the request is served only
                                                // once.
                                                List<PCAutoCompleteInfo> lp = PrintCompletionResultsLower(
                                                    parser.GetDocFromName(ActiveDocumentTmp.FilePath),
                                                    AutoCCurrentPosition, ActiveDocument?.Scintilla?.Scintilla).Result;
                                                AutoComplete.MinFragmentLength = 0;
                                                AutoComplete.SetAutocompleteItems(lp);
                                                AutoCLineString = "";
                                                AutoCCharPosition = 0;
                                                AutoCCurrentPosition = 0;
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
                // Counts every pass, including skipped and failed ones.
                timeCnt++;
                Thread.Sleep(1500);
            }
        }

        
        #region ConnectReactiveUI

        /// <summary>
        /// Opens the project in Visual Studio and attaches its debugger. An instance recorded in
        /// info.VsId is reused, together with its stored DTE, if its process is found and
        /// responding. Otherwise a new one is launched and its pid and DTE are stored in info.
        /// Attaching happens on the UI thread once the process is found, followed by opening every
        /// file in info.Allfiles.
        /// </summary>
        public void Attach(CompilerInfo info)
        {
            Process vsProcess = null;
            bool launchVsProcess = false;
            // A VsId of -1 means no Visual Studio instance is recorded for this project.
            if (info.VsId == -1) launchVsProcess = true;
            else
            {
                Process process = AlreadyHaveChild(info.VsId);
                if (process == null || !process.Responding) launchVsProcess = true;
                else
                {
                    vsProcess = process;
                }
            }

            EnvDTE.DTE dte = null;
            if (launchVsProcess)
            {
                try
                {
                    dte = LaunchVsDte(info, out vsProcess);
                    info.Dte = dte;
                }
                catch (Exception e)
                {
                    // A launch failure is shown to the user; without both a process and a DTE
                    // nothing further happens.
                    MessageBox.Show(e.Message);
                }
            }
            else
            {
                dte = info.Dte;
            }

            if (vsProcess != null && dte != null)
            {
                int timeoutCnt = 0;
                System.Threading.CancellationTokenSource s = new System.Threading.CancellationTokenSource();
                // Checks every 200 ms until AlreadyHaveChild finds the recorded process. After
                // every LINE_NUMBERS_MARGIN_WIDTH checks the user is asked whether to keep
                // waiting; answering No ends the wait, and the continuation still runs.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        Process processPrev = AlreadyHaveChild(info.VsId);
                        if (processPrev != null)
                        {
                            
                            break;
                        }
                        if(timeoutCnt >= LINE_NUMBERS_MARGIN_WIDTH)
                        {
                            timeoutCnt = 0;
                            if (MessageBox.Show("等待时间超时，是否继续等待？", "警告", MessageBoxButton.YesNo) == MessageBoxResult.No)
                            {
                                break;
                            }
                        }
                        await Task.Delay(200);
                        timeoutCnt++;
                    }
                }, s.Token).ContinueWith(task =>
                {
                    // Runs on the UI thread. If the DTE has no debugger, or reading it throws, the
                    // recorded instance is dropped (VsId -1, Dte null) so the next Attach launches
                    // a new one.
                    ThreadInvoker.Instance.RunByUiThread(() =>
                    {
                        EnvDTE.Processes procs = null;
                        try
                        {
                            if (dte != null && dte.Debugger != null)
                            {
                                procs = dte.Debugger.LocalProcesses;
                            }
                            else
                            {
                                info.VsId = -1;
                                info.Dte = null;
                            }
                        }
                        catch
                        {
                            info.VsId = -1;
                            info.Dte = null;
                        }
                        if (procs != null)
                        {
                            try
                            {
                                // Attaches to every local process whose name contains
                                // "BradeZo.exe", so every running instance is attached, not
                                // only this one.
                                foreach (EnvDTE.Process? proc in procs.Cast<EnvDTE.Process>().Where(proc => proc.Name.IndexOf("BradeZo.exe") != -1))
                                    proc?.Attach();
                            }
                            catch (Exception e2)
                            {
                                MessageBox.Show(e2.Message);
                            }
                            // Each file in info.Allfiles is opened through ItemOperations; a file
                            // that fails to open is skipped.
                            EnvDTE.ItemOperations? ops = dte.ItemOperations;
                            foreach (var x in info.Allfiles)
                            {
                                try
                                {
                                    ops.OpenFile(x, "{00000000-0000-0000-0000-000000000000}");
                                }
                                catch { }
                            }
                        }
                    });
                }, TaskContinuationOptions.NotOnCanceled);
            }
        }

        /// <summary>
        /// Acts only if the recorded Visual Studio process is still found and a DTE is stored. It
        /// detaches from every process whose name contains "BradeZo.exe".
        /// </summary>
        public static void Detach(CompilerInfo info)
        {
            Process vsProcess = null;
            
            // With no recorded instance there is nothing to look up.
            if (info.VsId != -1)
            {
                Process process = AlreadyHaveChild(info.VsId);
                if (process != null) vsProcess = process;
            }

            if (vsProcess != null)
            {
                EnvDTE.DTE dte = info.Dte;
                if (dte != null)
                {
                    EnvDTE.Processes procs = dte.Debugger.LocalProcesses;
                    foreach (EnvDTE.Process proc in procs.Cast<EnvDTE.Process>().Where(proc => proc.Name.IndexOf("BradeZo.exe") != -1))
                        proc.Detach(true);
                }
            }
        }

        #region ActiveObject

        /// <summary>
        /// Starts devenv.exe from the first installed non-prerelease Visual Studio with the project
        /// file as its argument, stores the pid in info.VsId, then looks up the DTE in the running
        /// object table. Two pid-qualified display names are tried, each up to 60 times at 100 ms,
        /// about 6 seconds apiece; null if neither appears. First throws if no matching instance is
        /// installed.
        /// </summary>
        private static EnvDTE.DTE LaunchVsDte(CompilerInfo info, out Process processOut)
        {
            ISetupInstance selectedInstance = GetSetupInstance(false);
            string vsInstallPath = selectedInstance.GetInstallationPath();
            string vsInstallPath2 = Path.Combine(vsInstallPath, "Common7\\IDE\\devenv.exe");
            Process proc = new Process();
            proc.StartInfo.FileName = vsInstallPath2;
            proc.StartInfo.Arguments = info.CsprojPath;
            proc.Start();
            info.VsId = proc.Id;
            processOut = proc;
            var VisualStudioDTEProgId = $"VisualStudio.DTE.17.0:{proc.Id}";
            IEnumerable<string> availableObjects;
            int i = 0;
            while (i < 60)
            {
                object ro;
                try
                {
                    ro = GetRunningObject(VisualStudioDTEProgId, out availableObjects);
                }
                catch
                {
                    ro = null;
                }
                if (ro != null) return (EnvDTE.DTE)ro;
                Thread.Sleep(100);
                i++;
            }
            // Falls back to the second display name once the wait for the first runs out.
            VisualStudioDTEProgId = $"VisualStudio.DTE.16.0:{proc.Id}";
            int u = 0;
            while (u < 60)
            {
                object ro;
                try
                {
                    ro = GetRunningObject(VisualStudioDTEProgId, out availableObjects);
                }
                catch
                {
                    ro = null;
                }
                if (ro != null) return (EnvDTE.DTE)ro;
                Thread.Sleep(100);
                u++;
            }
            return null;
        }

        /// <summary>
        /// Walks the running object table, collects every readable display name and returns the
        /// object whose name ends with displayName, or null. When several names match, the last one
        /// wins. A matching moniker that yields no object throws, and names whose lookup is denied
        /// are skipped.
        /// </summary>
        private static object GetRunningObject(string displayName, out IEnumerable<string> runningObjectDisplayNames)
        {
            NativeMethods.CreateBindCtx(0, out var ctx);
            ctx.GetRunningObjectTable(out var table);
            table.EnumRunning(out var enumMon);
            object running = null;
            var allNames = new List<string>();
            var mon = new IMoniker[1];
            while (enumMon.Next(1, mon, IntPtr.Zero) == 0)
            {
                IMoniker monoker = mon[0];

                string name = null;

                try
                {
                    monoker.GetDisplayName(ctx, null, out name);
                }
                catch (UnauthorizedAccessException)
                {
                }

                if (!string.IsNullOrWhiteSpace(name))
                {
                    allNames.Add(name);
                }

                // Ordinal EndsWith lets the pid-qualified name match whatever characters come
                // before it in the moniker's display name.
                if (name != null && name.EndsWith(displayName, StringComparison.Ordinal))
                {
                    table.GetObject(monoker, out running);
                    if (running == null) throw new InvalidOperationException("Failed to get running object with display name " + displayName);
                }
            }
            runningObjectDisplayNames = allNames;
            return running;
        }

        /// <summary>
        /// Returns the first instance whose prerelease flag equals isPreRelease; First throws when
        /// there is none.
        /// </summary>
        private static ISetupInstance GetSetupInstance(bool isPreRelease)
        {
            return GetSetupInstances().First(i => IsPreRelease(i) == isPreRelease);
        }

        /// <summary>
        /// Takes instances one at a time from the setup enumerator and yields each non-null one,
        /// stopping when a fetch delivers none.
        /// </summary>
        private static IEnumerable<ISetupInstance> GetSetupInstances()
        {
            var setupConfiguration = (ISetupConfiguration)new SetupConfiguration(); // >= 2017
            var enumerator = setupConfiguration.EnumInstances();

            int instancesCountFetched;
            do
            {
                ISetupInstance[] setupInstances = new ISetupInstance[1];
                // One instance is requested per call; instancesCountFetched equal to 1 means one
                // was delivered.
                enumerator.Next(1, setupInstances, out instancesCountFetched);
                if (instancesCountFetched == 1 && setupInstances != null && setupInstances.Length == 1 && setupInstances[0] != null)
                {
                    yield return setupInstances[0];
                }
            } while (instancesCountFetched == 1);
        }

        /// <summary>
        /// Reads the prerelease flag through the instance's catalog interface.
        /// </summary>
        private static bool IsPreRelease(ISetupInstance setupInstance)
        {
            var setupInstance2 = (ISetupInstanceCatalog)setupInstance;
            return setupInstance2.IsPrerelease();
        }

        #endregion
        #endregion
        #endregion
    }
}
