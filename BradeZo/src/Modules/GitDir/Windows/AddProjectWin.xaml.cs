using System.Windows;

namespace BradeZo.Modules.GitDir.Windows
{
    /// <summary>
    /// 新建git项目：名称、描述和可见性（0 private，1 internal，2 public）
    /// </summary>
    public partial class AddProjectWin : Window
    {
        /// <summary>
        /// new hides Window.Name; this holds the entered project name.
        /// </summary>
        public new string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The combo box index is used as the visibility, and it is -1 when nothing is selected.
        /// </summary>
        public new int Visibility { get; set; }

        public AddProjectWin()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Name = TB_Name.Text;
            Description = TB_Description.Text;
            Visibility = CB_Visibility.SelectedIndex;
            Close();
        }
    }
}
