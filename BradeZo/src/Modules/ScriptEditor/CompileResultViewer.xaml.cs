using System.Collections.ObjectModel;
using System.Windows.Input;
using BradeZo.Viewer.View;
using BradeZo.Windows;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// The errors and warnings of the last compile, shown in the script editor's info panel; a
    /// double click opens the file at the line and marks the errors in it.
    /// </summary>
    public partial class CompileResultViewer : DockUserControl, EditorEntity.IEditorControl
    {
        public CompileResultViewer()
        {
            InitializeComponent();
            Init(ModeEnum.Control, false, 800, 200, CoreHelper.Map("编译结果"), "&#xe7ba;", MainGrid, controlBar);
            // Closing takes it out of the info panel it sits in.
            EmbeddedMode = EmbeddedModeEnum.Other;
        }

        public ScriptEditor Editor { get; set; }

        public void SetResults(ObservableCollection<CompileResult> results)
        {
            LV_Results.ItemsSource = results;
            if (Editor?.ScriptEditorCtrl != null)
                Editor.ScriptEditorCtrl.ResultDispInfo = results;
        }

        private void LV_Results_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(LV_Results.SelectedItem is CompileResult result) || string.IsNullOrEmpty(result.File) || Editor?.ScriptEditorCtrl == null)
                return;
            Editor.ScriptEditorCtrl.FocusSelecttedLine(result);
            Editor.ScriptEditorCtrl.DispErrorLineFromDoc(result.File);
        }
    }
}
