/*
 * Lists the screen-warning configs of ScreenWarningCollection, bound one-way on load, and lets the
 * user add configs, delete the selected one or clear all of them. The current selection is kept in
 * selectted, and Delete and Clear reset it. Add opens ScreenWarningAddFrm and creates a config
 * through ScreenWarningHelper from the name it returns.
 */
using System.Windows;
using System.Windows.Data;

namespace BradeZo.Modules.Warning
{
    /// <summary>
    /// ScreenWarningConfig.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenWarningConfig : Window
    {
        public ScreenWarningConfig()
        {
            InitializeComponent();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private ScreenWarningItemConfig selectted = null;
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until a row has been selected.
            if (selectted == null)
                return;
            ScreenWarningHelper.RemoveScreenWarningConfig(selectted);
            selectted = null;
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // The shared config collection is cleared only after the user answers Yes.
            if (MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("请确认该操作该操作不可恢复"), BradeZo.Viewer.View.CoreHelper.Map("严重警告"), MessageBoxButton.YesNo)
                == MessageBoxResult.No)
                return;
            ScreenWarningCollection.Instance.ScreenWarningConfigs.Clear();
            selectted = null;
        }

        private void LV_ScreenWarning_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A null selection, such as after a removal, leaves selectted unchanged, which is why
            // Delete and Clear reset it themselves.
            if (this.LV_ScreenWarning.SelectedItem == null)
                return;
            selectted = this.LV_ScreenWarning.SelectedItem as ScreenWarningItemConfig;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LV_ScreenWarning.SetBinding(System.Windows.Controls.ListView.ItemsSourceProperty, new Binding("ScreenWarningConfigs")
            { Source = ScreenWarningCollection.Instance, Mode = BindingMode.OneWay });

        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            ScreenWarningAddFrm frm = new ScreenWarningAddFrm();
            frm.ShowDialog();
            var name = frm.WriteName;
            // A null name means the dialog was cancelled; any other name, even an empty one,
            // creates a config.
            if (name != null)
                ScreenWarningHelper.SetScreenWarningConfigFactory(name, true, 10, null);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_AutoClose_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_AutoClose_Unchecked(object sender, RoutedEventArgs e)
        {

        }
    }
}
