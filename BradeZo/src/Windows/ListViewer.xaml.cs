using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BradeZo.Model;

namespace BradeZo.Windows
{
    /// <summary>
    /// Shows a list or dictionary that a script registered with API.ShowList: one column for
    /// each of its fields, its right-click menu items, and removal where the list allows it.
    /// </summary>
    public partial class ListViewer : Window
    {
        /// <summary>
        /// One row: the element (a dictionary entry for a dictionary) and its column values.
        /// </summary>
        public class Row
        {
            public object Item { get; set; }
            public object[] Values { get; set; }
        }

        public ListViewer()
        {
            InitializeComponent();
        }

        public API.ShowListInfo ListInfo { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = ListInfo?.Name;
            Btn_Remove.Visibility = ListInfo?.EnableRemove == true ? Visibility.Visible : Visibility.Collapsed;
            var fields = ListInfo?.Fields ?? new List<string>();
            for (int i = 0; i < fields.Count; i++)
                DG_Items.Columns.Add(new DataGridTextColumn { Header = fields[i], Binding = new Binding($"Values[{i}]") });
            Refresh();
        }

        private void Refresh()
        {
            List<Row> rows = new List<Row>();
            if (ListInfo?.Dictionary != null)
            {
                foreach (DictionaryEntry entry in ListInfo.Dictionary)
                    rows.Add(new Row { Item = entry, Values = new[] { entry.Key, entry.Value } });
            }
            else if (ListInfo?.List != null)
            {
                foreach (var item in ListInfo.List)
                {
                    var values = ListInfo.GetValues(item);
                    // Items without fields or properties are shown as they are, in one column.
                    rows.Add(new Row { Item = item, Values = values.Count > 0 ? values.Values.ToArray() : new[] { item } });
                }
            }
            DG_Items.ItemsSource = rows;
        }

        private void Btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (ListInfo == null || !ListInfo.EnableRemove || !(DG_Items.SelectedItem is Row row))
                return;
            if (ListInfo.Dictionary != null && row.Item is DictionaryEntry entry)
                ListInfo.Dictionary.Remove(entry.Key);
            else
                ListInfo.List?.Remove(row.Item);
            Refresh();
        }

        /// <summary>
        /// The menu holds the list's right-click items; each is called with its header and the
        /// selected element.
        /// </summary>
        private void DG_Items_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            CM_Items.Items.Clear();
            if (ListInfo == null || ListInfo.RightMenus.Count == 0 || !(DG_Items.SelectedItem is Row row))
            {
                e.Handled = true;
                return;
            }
            foreach (var menu in ListInfo.RightMenus)
            {
                var item = new MenuItem { Header = menu.Header };
                item.Click += (s, a) => menu.Func?.Invoke(menu.Header, row.Item);
                CM_Items.Items.Add(item);
            }
        }
    }
}
