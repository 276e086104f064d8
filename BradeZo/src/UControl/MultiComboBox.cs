using System.Windows;
using System.Windows.Controls;

namespace BradeZo.UControl
{
    /// <summary>
    /// A drop-down list whose items are ticked on and off: SelectedItems holds the ticked ones and
    /// Text shows them joined by ",". Its template is in Themes/Generic.xaml.
    /// </summary>
    public class MultiComboBox : ListBox
    {
        static MultiComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiComboBox), new FrameworkPropertyMetadata(typeof(MultiComboBox)));
            SelectionModeProperty.OverrideMetadata(typeof(MultiComboBox), new FrameworkPropertyMetadata(SelectionMode.Multiple));
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(MultiComboBox), new PropertyMetadata(""));
        public string Text { get => (string)GetValue(TextProperty); private set => SetValue(TextProperty, value); }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(MultiComboBox), new PropertyMetadata(false));
        /// <summary>A read-only box does not open, so its ticks cannot be changed by hand.</summary>
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(MultiComboBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public bool IsDropDownOpen { get => (bool)GetValue(IsDropDownOpenProperty); set => SetValue(IsDropDownOpenProperty, value); }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            Text = string.Join(",", Items.Cast<object>().Where(x => SelectedItems.Contains(x)));
            base.OnSelectionChanged(e);
        }
    }
}
