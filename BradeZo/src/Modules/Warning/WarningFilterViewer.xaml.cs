/*
 * Lists the DWarningFilter entries of DWarningCollection.Instance.Filters and lets the user delete
 * the selected filter or clear them all. The last selected filter is kept in selecttedFilter, and
 * Delete and Clear reset it so a removed filter is not reused.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace BradeZo.Modules.Warning
{
    /// <summary>
    /// WarningFilterViewer.xaml 的交互逻辑
    /// </summary>
    public partial class WarningFilterViewer : Window
    {
        public WarningFilterViewer()
        {
            InitializeComponent();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private DWarningFilter selecttedFilter = null;
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until a filter has been selected.
            if (selecttedFilter == null)
                return;
            DWarningCollection.Instance.Filters.Remove(selecttedFilter);
            selecttedFilter = null;
        }
        private void LV_Filters_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A null selection leaves the stored filter unchanged.
            if (this.LV_Filters.SelectedItem == null)
                return;
            selecttedFilter = this.LV_Filters.SelectedItem as DWarningFilter;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is bound one-way to the list inside the singleton's FilterCollection
            // (Filters.Filters), so it follows changes made anywhere in that collection.
            LV_Filters.SetBinding(System.Windows.Controls.ListView.ItemsSourceProperty, new Binding("Filters.Filters")
            { Source = DWarningCollection.Instance, Mode = BindingMode.OneWay });

        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // The shared filter collection is cleared only after the user answers Yes.
            if (MessageBox.Show(BradeZo.Viewer.View.CoreHelper.Map("请确认该操作该操作不可恢复"), BradeZo.Viewer.View.CoreHelper.Map("严重警告"), MessageBoxButton.YesNo)
                == MessageBoxResult.No)
                return;
            DWarningCollection.Instance.Filters.Clear();
            selecttedFilter = null;
        }
    }
}
