/*
 * Replaces a stored template with the contents of a given group view. The window lists the
 * templates of TempleteCollection.Instance, records the one the user picks, and on Apply asks for
 * confirmation before calling ReplaceFrom with the group view passed to the constructor, then
 * closes.
 */
using BradeZo.Model;
using BradeZo.Modules.Authority;
using System.Windows;
using System.Windows.Controls;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using System.Windows.Media;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BradeZo.Items;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// TempleteUpdate.xaml 的交互逻辑
    /// </summary>
    public partial class TempleteUpdate : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
        /// <summary>
        /// The source that Apply copies into the chosen template; it is set once by the
        /// constructor.
        /// </summary>
        public ISGroupView GroupView { get; set; }
        private Templete selected = null;
        public TempleteUpdate(ISGroupView groupView)
        {
            InitializeComponent();
            GroupView = groupView;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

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
            // The cast gives null when nothing is selected, and Apply_Click then does nothing.
            selected = listView.SelectedItem as Templete;
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (selected == null) return;
            // Only a Yes answer goes on; the dialog warns that the update cannot be undone, and
            // the window closes only after a replace.
            if (System.Windows.MessageBox.Show(CoreHelper.Map("更新后无法恢复"), CoreHelper.Map("确认更新"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                selected.ReplaceFrom(GroupView);
                this.Close();
            }
        }

        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // One-way binding to the Tempeletes property of the shared collection, so the list
            // shows the collection's templates but cannot write back to it.
            listView.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("Tempeletes") { Source = TempleteCollection.Instance, Mode = System.Windows.Data.BindingMode.OneWay });
        }
    }
}
