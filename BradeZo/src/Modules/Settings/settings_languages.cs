/*
 * Settings page for the interface language, with a combo box offering two built-in languages, a
 * text box holding the path of an imported .xaml language file, and a check box that decides
 * whether the import is used. Loading fills the combo box and copies Parent.Config into the
 * controls; Apply writes the three values back.
 */
using Newtonsoft.Json;
using BradeZo.Model;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Settings
{
    /// <summary>
    /// Settings_Languages.xaml 的交互逻辑
    /// </summary>
    public partial class Settings_Languages : UserControl, RegisterDir.ISettingsChild
    {
        public RegisterDir.SystemSettings Parent { get; set; }

        public Settings_Languages()
        {
            InitializeComponent();
        }

        //选择语言包
        private void SelectLanguage_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is used to open a file, not save one; the path reaches the text box only
            // after OK and only if the file exists, so cancelling keeps the previous path.
            System.Windows.Forms.OpenFileDialog saveDialog = new System.Windows.Forms.OpenFileDialog();
            saveDialog.Title = Viewer.View.CoreHelper.Map("文件打开路径");
            saveDialog.Filter = "(*.xaml)|*.xaml";
            saveDialog.AddExtension = true; //自动在文件名中添加扩展名
            if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = saveDialog.FileName;
                if (File.Exists(path))
                {
                    Items.Common.FindChild<TextBox>(CB_ImportLanguage).Text = path;
                }
            }
        }

        //提交配置
        public void Apply()
        {
            // SelectedItem.ToString() needs a selection, which UserControl_Loaded provides when
            // CurrentLanguage is empty or equals one of the two strings it adds.
            Parent.Config.CurrentLanguage = Items.Common.FindChild<ComboBox>(CB_DefaultLanguage).SelectedItem.ToString();
            Parent.Config.ImportLanguage = Items.Common.FindChild<TextBox>(CB_ImportLanguage).Text;
            Parent.Config.UseImportLanguage = Items.Common.FindChild<CheckBox>(CB_UseLanguageTheme).IsChecked.Value;
        }
        //加载配置
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Items.Common.FindChild<ComboBox>(CB_DefaultLanguage).Items.Add("中文");
            Items.Common.FindChild<ComboBox>(CB_DefaultLanguage).Items.Add("英文");
            // An empty stored language selects entry 0, the first added string; any other value is
            // matched against the added strings through SelectedItem.
            if (Parent.Config.CurrentLanguage == "") Items.Common.FindChild<ComboBox>(CB_DefaultLanguage).SelectedIndex = 0;
            else Items.Common.FindChild<ComboBox>(CB_DefaultLanguage).SelectedItem = Parent.Config.CurrentLanguage;
            Items.Common.FindChild<TextBox>(CB_ImportLanguage).Text = Parent.Config.ImportLanguage;
            Items.Common.FindChild<CheckBox>(CB_UseLanguageTheme).IsChecked = Parent.Config.UseImportLanguage;
        }

    }
}
