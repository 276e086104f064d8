using System.IO;
using System.Text;
using AvalonDock.Layout;
using BradeZo.Viewer.View;
using ScintillaNET.WPF;
using ScintillaNET_FindReplaceDialog;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// One file open in the script editor: a document tab of the dock panel holding a Scintilla
    /// editor.
    /// </summary>
    public class DocumentForm : LayoutDocument
    {
        /// <summary>
        /// The name the editor's title shows beside the active document's.
        /// </summary>
        public static class ProgramBase
        {
            public static string Title => CoreHelper.Map("脚本编辑器");
        }

        public DocumentForm()
        {
            Scintilla = new ScintillaWPF();
            Content = Scintilla;
        }

        public ScintillaWPF Scintilla { get; }

        /// <summary>
        /// The editor's find and replace, pointed at this document while it is active.
        /// </summary>
        public FindReplace FindReplace { get; set; }

        /// <summary>
        /// The file shown; "" for a new document not saved yet.
        /// </summary>
        public string FilePath { get; set; } = "";

        /// <summary>
        /// Set for documents opened only to search them, so selecting them does not switch the
        /// current project.
        /// </summary>
        public bool SearchFlag { get; set; } = false;

        /// <summary>
        /// Writes the text to FilePath; a new document asks for a file first.
        /// </summary>
        public bool Save()
        {
            if (string.IsNullOrEmpty(FilePath))
                return SaveAs();
            File.WriteAllText(FilePath, Scintilla.Text, Encoding.UTF8);
            return true;
        }

        public bool SaveAs()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "C# (*.cs)|*.cs|All (*.*)|*.*",
                FileName = string.IsNullOrEmpty(FilePath) ? Title : Path.GetFileName(FilePath),
            };
            if (!string.IsNullOrEmpty(FilePath))
                dialog.InitialDirectory = Path.GetDirectoryName(FilePath);
            if (dialog.ShowDialog() != true)
                return false;
            FilePath = dialog.FileName;
            Title = Path.GetFileName(FilePath);
            return Save();
        }

        /// <summary>
        /// Selects the text from start to end and scrolls it into view.
        /// </summary>
        public void DispSelecttedWord(int start, int end)
        {
            Scintilla.SetSelection(end, start);
            Scintilla.ScrollRange(start, end);
        }
    }
}
