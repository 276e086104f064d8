/*
 * Settings page of fifteen check boxes, each paired with one NotShow flag on Parent.Config.
 * UserControl_Loaded copies the flags into the boxes and Apply copies the boxes back, so Parent
 * must be assigned before the control loads and before Apply runs. Each box is reached by passing
 * the named element to Items.Common.FindChild. The two methods must list the same flags in
 * matching pairs, or a flag will be shown but not saved, or saved but never shown.
 */
using Newtonsoft.Json;
using BradeZo.Model;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Settings
{
    /// <summary>
    /// Settings_Display.xaml 的交互逻辑
    /// </summary>
    public partial class Settings_Display : UserControl, RegisterDir.ISettingsChild
    {
        /// <summary>
        /// Settings window whose Config is read on load and written by Apply; both methods
        /// dereference it, so it must not be null when they run.
        /// </summary>
        public RegisterDir.SystemSettings Parent { get; set; }
        public Settings_Display()
        {
            InitializeComponent();
        }

        //提交配置
        public void Apply()
        {
            // IsChecked is a nullable bool and .Value throws InvalidOperationException when it is
            // null, so each box must be checked or unchecked, never indeterminate, when Apply is
            // called.
            Parent.Config.NotShowBradeZo = Items.Common.FindChild<CheckBox>(CB_NotShowBradeZo).IsChecked.Value;
            Parent.Config.NotShowQRCode = Items.Common.FindChild<CheckBox>(CB_NotShowQRCode).IsChecked.Value;
            Parent.Config.NotShowWMS = Items.Common.FindChild<CheckBox>(CB_NotShowWMS).IsChecked.Value;
            Parent.Config.NotShow3D = Items.Common.FindChild<CheckBox>(CB_NotShow3D).IsChecked.Value;
            Parent.Config.NotShowUpdate = Items.Common.FindChild<CheckBox>(CB_NotShowUpdate).IsChecked.Value;
            Parent.Config.NotShowLowCode = Items.Common.FindChild<CheckBox>(CB_NotShowLowCode).IsChecked.Value;
            Parent.Config.NotShowTooltip = Items.Common.FindChild<CheckBox>(CB_NotShowTooltip).IsChecked.Value;
            Parent.Config.NotShowSolar = Items.Common.FindChild<CheckBox>(CB_NotShowSolar).IsChecked.Value;
            Parent.Config.NotShowSettings = Items.Common.FindChild<CheckBox>(CB_NotShowSettings).IsChecked.Value;
            Parent.Config.NotShowVideosWall = Items.Common.FindChild<CheckBox>(CB_NotShowVideosWall).IsChecked.Value;
            Parent.Config.NotShowUpCloud = Items.Common.FindChild<CheckBox>(CB_NotShowUpCloud).IsChecked.Value;
            Parent.Config.NotShowGit = Items.Common.FindChild<CheckBox>(CB_NotShowGit).IsChecked.Value;
            Parent.Config.NotShowRecord = Items.Common.FindChild<CheckBox>(CB_NotShowRecord).IsChecked.Value;
            Parent.Config.NotShowOperateHistory = Items.Common.FindChild<CheckBox>(CB_NotShowOperateHistory).IsChecked.Value;
            Parent.Config.NotShowBugReport = Items.Common.FindChild<CheckBox>(CB_NotShowBugReport).IsChecked.Value;
        }

        //加载配置
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each assignment is a plain bool, so every box ends up checked or unchecked, which
            // keeps the .Value reads in Apply valid unless a box is made three-state.
            Items.Common.FindChild<CheckBox>(CB_NotShowBradeZo).IsChecked = Parent.Config.NotShowBradeZo;
            Items.Common.FindChild<CheckBox>(CB_NotShowQRCode).IsChecked = Parent.Config.NotShowQRCode;
            Items.Common.FindChild<CheckBox>(CB_NotShowWMS).IsChecked = Parent.Config.NotShowWMS;
            Items.Common.FindChild<CheckBox>(CB_NotShow3D).IsChecked = Parent.Config.NotShow3D;
            Items.Common.FindChild<CheckBox>(CB_NotShowUpdate).IsChecked = Parent.Config.NotShowUpdate;
            Items.Common.FindChild<CheckBox>(CB_NotShowLowCode).IsChecked = Parent.Config.NotShowLowCode;
            Items.Common.FindChild<CheckBox>(CB_NotShowTooltip).IsChecked = Parent.Config.NotShowTooltip;
            Items.Common.FindChild<CheckBox>(CB_NotShowSolar).IsChecked = Parent.Config.NotShowSolar;
            Items.Common.FindChild<CheckBox>(CB_NotShowSettings).IsChecked = Parent.Config.NotShowSettings;
            Items.Common.FindChild<CheckBox>(CB_NotShowVideosWall).IsChecked = Parent.Config.NotShowVideosWall;
            Items.Common.FindChild<CheckBox>(CB_NotShowUpCloud).IsChecked = Parent.Config.NotShowUpCloud;
            Items.Common.FindChild<CheckBox>(CB_NotShowGit).IsChecked = Parent.Config.NotShowGit;
            Items.Common.FindChild<CheckBox>(CB_NotShowRecord).IsChecked = Parent.Config.NotShowRecord;
            Items.Common.FindChild<CheckBox>(CB_NotShowOperateHistory).IsChecked = Parent.Config.NotShowOperateHistory;
            Items.Common.FindChild<CheckBox>(CB_NotShowBugReport).IsChecked = Parent.Config.NotShowBugReport;
        }
    }
}
