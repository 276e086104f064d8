/*
 * Manages the shared template list from the canvas config area. The list is bound one-way to
 * TempleteCollection.Instance.Tempeletes when loaded; picking a template copies its name into the
 * TextBox inside TB_Name, Apply writes that text back as the new name, and Delete removes the
 * template from the collection after confirmation. Dragging with the left button pressed starts a
 * move drag carrying all selected templates as one list.
 */
using BradeZo.Model;
using BradeZo.Modules.Authority;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.Generic;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// TempleteViewer.xaml 的交互逻辑
    /// </summary>
    public partial class TempleteViewer : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
        /// <summary>
        /// Set by listView_SelectionChanged; Apply and Delete do nothing while it is null.
        /// </summary>
        private Templete selected = null;
        public TempleteViewer()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
           Global.Canvas.ConfigAreaClose();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void ModeChangedView_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ModeChangedModel_Click(object sender, RoutedEventArgs e)
        {

        }

        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selected = listView.SelectedItem as Templete;
            if(selected != null)
            {
                    // TB_Name is searched for an inner TextBox, and the same lookup is used in
                    // Apply_Click to read the edited name.
                    Items.Common.FindChild<TextBox>(TB_Name).Text = selected.Name;
            }
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (selected == null) return;
            string name = Items.Common.FindChild<TextBox>(TB_Name).Text;
            selected.Name = name;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (selected == null) return;
            // Deletion only happens on Yes; the dialog warns that it cannot be undone.
            if(System.Windows.MessageBox.Show(CoreHelper.Map("删除后无法恢复"), CoreHelper.Map("确认删除"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                TempleteCollection.Instance.Tempeletes.Remove(selected);
            }
        }

        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            listView.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("Tempeletes") { Source = TempleteCollection.Instance, Mode = System.Windows.Data.BindingMode.OneWay });
        }

        private void listView_MouseMove(object sender, MouseEventArgs e)
        {
            // Any mouse movement with the left button held starts a drag, so moving over the list
            // while pressing sends the current selection.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.Source != null)
                {
                    List<Templete> ts = new();
                    // Each selected item is cast to Templete, so the payload is a plain List of
                    // the selected templates in selection order.
                    foreach (Templete t in listView.SelectedItems)
                    {
                        ts.Add(t);
                    }
                    // Passing an object alone makes WPF store it under its type name as the
                    // format, so a drop target must ask for a List of Templete to read it.
                    DataObject dd = new DataObject(ts);
                    System.Windows.DragDrop.DoDragDrop(listView, dd, DragDropEffects.Move);
                }
            }
        }
    }
}
