/*
 * Settings page for updates that shows the running version and edits two values, whether updates
 * are disabled and which of two release channels to follow. UserControl_Loaded fills the controls
 * from Parent.Config, and Apply writes both values back.
 */
using Newtonsoft.Json;
using BradeZo.Model;
using System.Windows;
using System.Windows.Controls;


namespace BradeZo.Modules.Settings
{
    /// <summary>
    /// Settings_Update.xaml 的交互逻辑
    /// </summary>
    public partial class Settings_Update : UserControl, RegisterDir.ISettingsChild
    {
        public RegisterDir.SystemSettings Parent { get; set; }
        public Settings_Update()
        {
            InitializeComponent();
        }

        //提交配置
        public void Apply()
        {
            Parent.Config.DisableUpdate = Items.Common.FindChild<CheckBox>(CB_DisableUpdate).IsChecked.Value;
            // The channel is stored as the selected string itself, so it has to match one of the
            // strings added on load for the same entry to be selected next time.
            Parent.Config.UpdateSource = Items.Common.FindChild<ComboBox>(CB_UpdateFrom).SelectedItem.ToString();
        }

        //加载配置
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading overwrites the stored CurrentVersion with Global.Version before showing it,
            // so after this page opens Config carries the running build's version.
            Parent.Config.CurrentVersion = Global.Version;
            Items.Common.FindChild<TextBlock>(CB_CurrentVersion, "Label").Text = Parent.Config.CurrentVersion;

            Items.Common.FindChild<ComboBox>(CB_UpdateFrom).Items.Add("尝鲜版");
            Items.Common.FindChild<ComboBox>(CB_UpdateFrom).Items.Add("稳定版");

            Items.Common.FindChild<CheckBox>(CB_DisableUpdate).IsChecked = Parent.Config.DisableUpdate;
            // An empty UpdateSource falls back to entry 0, the first channel string added above.
            if (Parent.Config.UpdateSource == "") Items.Common.FindChild<ComboBox>(CB_UpdateFrom).SelectedIndex = 0;
            else Items.Common.FindChild<ComboBox>(CB_UpdateFrom).SelectedItem = Parent.Config.UpdateSource;
        }
    }
}
