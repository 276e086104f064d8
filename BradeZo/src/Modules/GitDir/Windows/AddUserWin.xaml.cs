using System.Windows;

namespace BradeZo.Modules.GitDir.Windows
{
    /// <summary>
    /// 选择要加入项目的用户与其访问级别
    /// </summary>
    public partial class AddUserWin : Window
    {
        public string UserName { get; set; }
        public string UserType { get; set; }

        public AddUserWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CB_User.ItemsSource = git.Instance.Users;
            CB_Type.ItemsSource = GitMember.AccessLevelMapping.Values;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Null when no user is chosen. This is the display name, not the login, and SetMember
            // matches users on it.
            UserName = (CB_User.SelectedItem as GitUser)?.name;
            UserType = CB_Type.SelectedItem as string;
            Close();
        }
    }
}
