/*
 * Drop-down editor for an endpoint whose value is a selected index. Its items come from
 * Model.Editor.Items, and the stored value picks the initial index. Each later selection change
 * pushes the new SelectedIndex through EditorValueInput. The parent's LockFlag drives whether it
 * is enabled, and unloading clears the EditorView link.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BradeZo.Converter;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    /// <summary>
    /// EditorComboBox.xaml 的交互逻辑

    /// </summary>
    public partial class EditorComboBox : UserControl, INotifyPropertyChanged, IEditor
    {
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        ObservableCollection<string> items = new();
        /// <summary>
        /// Raises PropertyChanged only when the collection is replaced; the ComboBox binds to
        /// Model.Editor's Items, not to this collection.
        /// </summary>
        public ObservableCollection<string> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                OnPropertyChanged("Items");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public Endpoint Model { get; set; }
        public EditorComboBox(Endpoint endpoint)
        {
            InitializeComponent();
            Model = endpoint;
            Init();
        }

        public void Init()
        {
            // ItemsSource is bound before SelectedIndex is set, so the stored index is applied
            // against the endpoint's item list.
            ComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items")
            {
                Source = Model.Editor,
                Mode = BindingMode.OneWay,
            });

            if (Model.Editor.Value != null)
            {
                ComboBox.SelectedIndex = Assist.To<int>(Model.Editor.Value);
            }
            Model.EditorView = this;
            ComboBox.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = XConverter.BooleanInvertConverter
            });
            // Subscribed after the initial index is applied, so restoring the stored value does
            // not call EditorValueInput.
            ComboBox.SelectionChanged += ComboBox_SelectionChanged;


        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, and that value is passed on
            // unchanged.
            Model.EditorValueInput(ComboBox.SelectedIndex);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.EditorView = null;
        }
    }
}
