using System.Windows;

namespace BradeZo.Modules.ScriptEditor
{
    /// <summary>
    /// Asks for a file's new name: Name holds the current name when shown, and the entered one
    /// after OK (cancelling leaves it unchanged).
    /// </summary>
    public partial class RenameFileViewer : Window
    {
        public RenameFileViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A file name, which FrameworkElement.Name (an identifier) cannot hold.
        /// </summary>
        public new string Name { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TB_Name.Text = Name;
            TB_Name.Focus();
            TB_Name.SelectAll();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(TB_Name.Text))
                Name = TB_Name.Text.Trim();
            DialogResult = true;
        }
    }
}
