/*
 * Shows the script editor in quick-script mode, a setting applied after InitializeComponent
 * creates the editor. The close button calls ConfigArea2Close on the global Canvas, and the load
 * and unload handlers are empty.
 */
namespace BradeZo.Viewer.View
{
    using static BradeZo.Model.Global;
    using BradeZo.Modules.ScriptEditor;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;


    public partial class QuickScriptFrm : UserControl
    {
        public QuickScriptFrm()
        {
            InitializeComponent();
            ScriptEditorCtrl.QuickScriptMode = true;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            BradeZo.Model.Global.Canvas.ConfigArea2Close();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }


    }
}
