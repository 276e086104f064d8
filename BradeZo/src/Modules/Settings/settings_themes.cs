/*
 * Settings page for the colour theme, laid out like the language page, with two built-in theme
 * names in a combo box, a path to an imported .xaml theme file, and a check box that turns that
 * import on. UserControl_Loaded adds the names and loads Parent.Config into the controls, and
 * Apply stores the current control values back into the same Config fields.
 */
using Newtonsoft.Json;
using BradeZo.Model;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Settings
{
    /// <summary>
    /// Settings_Themes.xaml 的交互逻辑
    /// </summary>
    public partial class Settings_Themes : UserControl, RegisterDir.ISettingsChild
    {
        /// <summary>
        /// Settings window whose Config supplies and receives the theme values; it must be assigned
        /// before loading or applying.
        /// </summary>
        public RegisterDir.SystemSettings Parent { get; set; }
        //选择主题包
        private void SelectTheme_Click(object sender, RoutedEventArgs e)
        {
            // An open dialog filtered to .xaml files; the text box changes only when OK is pressed
            // and the chosen file exists.
            System.Windows.Forms.OpenFileDialog saveDialog = new System.Windows.Forms.OpenFileDialog();
            saveDialog.Title = Viewer.View.CoreHelper.Map("文件打开路径");
            saveDialog.Filter = "(*.xaml)|*.xaml";
            saveDialog.AddExtension = true; //自动在文件名中添加扩展名
            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = saveDialog.FileName;
                if (File.Exists(path))
                {
                    Items.Common.FindChild<TextBox>(CB_ImportTheme).Text = path;
                }
            }
        }

        public Settings_Themes()
        {
            InitializeComponent();
        }

        //提交配置
        public void Apply()
        {
            // Apply needs an item selected in the combo box, otherwise SelectedItem is null and
            // ToString throws; loading selects one when CurrentTheme is empty or matches an added
            // name.
            Parent.Config.CurrentTheme = Items.Common.FindChild<ComboBox>(CB_DefaultTheme).SelectedItem.ToString();
            Parent.Config.ImportTheme = Items.Common.FindChild<TextBox>(CB_ImportTheme).Text;
            Parent.Config.UseImportTheme = Items.Common.FindChild<CheckBox>(CB_UseImportTheme).IsChecked.Value;
        }
        //加载配置
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Items.Common.FindChild<ComboBox>(CB_DefaultTheme).Items.Add("灰暗");
            Items.Common.FindChild<ComboBox>(CB_DefaultTheme).Items.Add("明亮");
            // No stored theme means the first added name, index 0, becomes the selection.
            if (Parent.Config.CurrentTheme == "") Items.Common.FindChild<ComboBox>(CB_DefaultTheme).SelectedIndex = 0;
            else Items.Common.FindChild<ComboBox>(CB_DefaultTheme).SelectedItem = Parent.Config.CurrentTheme;
            Items.Common.FindChild<TextBox>(CB_ImportTheme).Text = Parent.Config.ImportTheme;
            Items.Common.FindChild<CheckBox>(CB_UseImportTheme).IsChecked = Parent.Config.UseImportTheme;
        }
    }
}
