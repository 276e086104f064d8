using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BradeZo.Viewer.View;
using BradeZo.Windows;
using static BradeZo.Modules.ScriptEditor.ScriptFindAndReplace;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// The script editor's "find all" results, shown in its info panel; a double click opens the
    /// file at the match.
    /// </summary>
    public partial class FindResultControl : DockUserControl, EditorEntity.IEditorControl
    {
        public FindResultControl()
        {
            InitializeComponent();
            Init(ModeEnum.Control, false, 800, 200, CoreHelper.Map("查找结果"), "&#xe721;", MainGrid, controlBar);
            // Closing takes it out of the info panel it sits in.
            EmbeddedMode = EmbeddedModeEnum.Other;
        }

        public ScriptEditor Editor { get; set; }

        /// <summary>
        /// One row a match; lines are shown from 1.
        /// </summary>
        public void SetResults(IEnumerable<SearchResult> results)
        {
            LV_Results.ItemsSource = results.Select(r => new { r.FileName, Line = r.LineCount + 1, r.LineStr, Result = r }).ToList();
        }

        private void LV_Results_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = LV_Results.SelectedItem;
            if (item == null || Editor?.ScriptEditorCtrl == null)
                return;
            SearchResult result = (SearchResult)item.GetType().GetProperty("Result").GetValue(item);
            Editor.ScriptEditorCtrl.FocusSelecttedTextFromLineNumber(result.FilePath, result.LineCount);
            Editor.ScriptEditorCtrl.ActiveDocument?.DispSelecttedWord(result.Range.cpMin, result.Range.cpMax);
        }
    }
}
