/*
 * Edits a list of DatabaseFieldType rows held in an Endpoint's editor value, and writes the whole
 * collection back through Model.EditorValueInput after each edit of the rows. The constructor runs
 * Init, which adopts the stored collection, ties the list and its Add, Remove and Clear buttons to
 * the parent's LockFlag, registers itself as Model.EditorView and subscribes to CollectionChanged;
 * UserControl_Unloaded undoes the last two. Row-level handlers climb the visual tree from the
 * sending control to its ListBoxItem, then either toggle that row's selection or copy the
 * control's value onto the row's DatabaseFieldType, read from the item's DataContext.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    /// <summary>
    /// EditorFieldWithType.xaml 的交互逻辑
    /// </summary>
    public partial class EditorFieldWithType : UserControl, INotifyPropertyChanged, IEditor
    {
        /// <summary>
        /// 绑定通知类
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// 绑定通知
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// 数据模型
        /// </summary>
        public Endpoint Model { get; set; }
        /// <summary>
        /// Backing store for Items; Init replaces it when the endpoint already holds a value,
        /// otherwise it is the collection that receives the first empty row.
        /// </summary>
        private ObservableCollection<DatabaseFieldType> items = new ObservableCollection<DatabaseFieldType>();
        /// <summary>
         /// 构造函数
         /// </summary>
         /// <param name="endpoint"></param>
        public EditorFieldWithType(Endpoint endpoint)
        {
            // InitializeComponent must run before Init, because Init binds the named controls
            // listView, AddListBtn, RemoveBtn and ClearBtn.
            InitializeComponent();
            Model = endpoint;
            Init();
        }
        /// <summary>
        /// Items
        /// </summary>
        public ObservableCollection<DatabaseFieldType> Items
        {
            get
            {
                return items;
            }
            // Raises PropertyChanged so the OneWay ItemsSource binding on listView follows a
            // replaced collection; the CollectionChanged subscription stays on whichever
            // collection was current when Init subscribed.
            set
            {
                items = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// 初始化变量
        /// </summary>
        public void Init()
        {
            // The stored value is taken by reference cast, so later edits change the same
            // collection object the model holds.
            if (Model.Editor.Value != null)
                Items = Model.Editor.Value as ObservableCollection<DatabaseFieldType>;
            // Each of these four bindings reads LockFlag from Model.Parent through
            // XConverter.BooleanInvertConverter, so the list and its Add, Remove and Clear buttons
            // follow the parent's lock state.
            listView.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter,
            });
            AddListBtn.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter,
            });
            RemoveBtn.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter,
            });
            ClearBtn.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter,
            });
            // Registers this control as the endpoint's view; UserControl_Unloaded sets it back to
            // null.
            Model.EditorView = this;
            listView.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("Items")
            {
                Source = this,
                Mode = System.Windows.Data.BindingMode.OneWay
            });
            // Subscribing before the default row is added means that, when the endpoint has no
            // value yet, adding the first empty DatabaseFieldType raises CollectionChanged and
            // pushes the new one-row collection into the model.
            Items.CollectionChanged += Items_CollectionChanged;
            if (Model.Editor.Value == null)
                Items.Add(new DatabaseFieldType());
        }

        /// <summary>
        /// Pushes the whole collection to the model on any add, remove or clear, whichever item
        /// changed.
        /// </summary>
        private void Items_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Model.EditorValueInput<ObservableCollection<DatabaseFieldType>>(Items);
        }

        /// <summary>
        /// Items.Add also raises CollectionChanged, so EditorValueInput runs once from the handler
        /// and again on the next line.
        /// </summary>
        private void AddListClick(object sender, RoutedEventArgs e)
        {
            Items.Add(new DatabaseFieldType());
            Model.EditorValueInput<ObservableCollection<DatabaseFieldType>>(Items);
        }

        /// <summary>
        /// Does nothing when no row is selected; otherwise removes the selected row object and
        /// pushes the collection.
        /// </summary>
        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            var item = listView.SelectedItem as DatabaseFieldType;
            if (item == null) return;
            Items.Remove(item);
            Model.EditorValueInput<ObservableCollection<DatabaseFieldType>>(Items);
        }

        private void ClearClick(object sender, RoutedEventArgs e)
        {
            Items.Clear();
            Model.EditorValueInput<ObservableCollection<DatabaseFieldType>>(Items);
        }

        /// <summary>
        /// Hides the list and zeroes the height of MainGrid's first row so its space closes;
        /// VisibleClick shows the list again and sets that row back to Auto.
        /// </summary>
        private void CollapsedClick(object sender, RoutedEventArgs e)
        {
            listView.Visibility = System.Windows.Visibility.Collapsed;
            MainGrid.RowDefinitions[0].Height = new GridLength(0);
        }

        private void VisibleClick(object sender, RoutedEventArgs e)
        {
            listView.Visibility = System.Windows.Visibility.Visible;
            MainGrid.RowDefinitions[0].Height = GridLength.Auto;
        }

        /// <summary>
        /// Climbs parents from the focused TextBox until it reaches the ListBoxItem holding it,
        /// then flips IsSelected: focusing a field in an unselected row selects it, and focusing
        /// one in a row that is already selected deselects it.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            var parent = VisualTreeHelper.GetParent(tb);
            while (!(parent is ListBoxItem))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            var listBoxItem = (ListBoxItem)parent;
            listBoxItem.IsSelected = !listBoxItem.IsSelected;
        }

        /// <summary>
        /// Same ancestor walk and selection toggle as TextBox_GotFocus, for the row's ComboBox.
        /// </summary>
        private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as ComboBox;
            var parent = VisualTreeHelper.GetParent(tb);
            while (!(parent is ListBoxItem))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            var listBoxItem = (ListBoxItem)parent;
            listBoxItem.IsSelected = !listBoxItem.IsSelected;
        }

        /// <summary>
        /// Reverses Init's registration and subscription, so the model no longer points at this
        /// view and later collection changes no longer push through it.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.EditorView = null;
            Items.CollectionChanged -= Items_CollectionChanged;
        }

        /// <summary>
        /// Copies the CheckBox state into the row object's ConflictDetect, then pushes the whole
        /// collection.
        /// </summary>
        private void CBK_Checked(object sender, RoutedEventArgs e)
        {
            var cbk = sender as CheckBox;
            var parent = VisualTreeHelper.GetParent(cbk);
            while (!(parent is ListBoxItem))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            var listBoxItem = (ListBoxItem)parent;
            var item = listBoxItem.DataContext as DatabaseFieldType;
            item.ConflictDetect = cbk.IsChecked.Value;
            Model.EditorValueInput<ObservableCollection<DatabaseFieldType>>(Items);
        }

        /// <summary>
        /// Runs on every keystroke; the TextBox's Name picks the property that gets the text, e.g.
        /// a box named TB_DefaultValue sets DefaultValue, while a name matching no case changes
        /// nothing but the collection is still pushed.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            var parent = VisualTreeHelper.GetParent(tb);
            while (!(parent is ListBoxItem))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            var listBoxItem = (ListBoxItem)parent;
            var item = listBoxItem.DataContext as DatabaseFieldType;
            switch (tb.Name)
            {
                case "TB_Name":
                    item.Name = tb.Text;
                    break;
                case "TB_DefaultValue":
                    item.DefaultValue = tb.Text;
                    break;
                case "TB_Addition":
                    item.Addition = tb.Text;
                    break;
            }
            Model.EditorValueInput<ObservableCollection<DatabaseFieldType>>(Items);
        }

        /// <summary>
        /// Stores the selected item as ValueType; a selection that is not a string becomes null
        /// through the as cast.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tb = sender as ComboBox;
            var parent = VisualTreeHelper.GetParent(tb);
            while (!(parent is ListBoxItem))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            var listBoxItem = (ListBoxItem)parent;
            var item = listBoxItem.DataContext as DatabaseFieldType;
            item.ValueType = tb.SelectedItem as string;
            Model.EditorValueInput<ObservableCollection<DatabaseFieldType>>(Items);
        }

        /// <summary>
        /// Same name-based dispatch as TextBox_TextChanged, run again when a field loses focus so
        /// its final text is written and pushed.
        /// </summary>
        private void TB_Name_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            var parent = VisualTreeHelper.GetParent(tb);
            while (!(parent is ListBoxItem))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            var listBoxItem = (ListBoxItem)parent;
            var item = listBoxItem.DataContext as DatabaseFieldType;
            switch (tb.Name)
            {
                case "TB_Name":
                    item.Name = tb.Text;
                    break;
                case "TB_DefaultValue":
                    item.DefaultValue = tb.Text;
                    break;
                case "TB_Addition":
                    item.Addition = tb.Text;
                    break;
            }
            Model.EditorValueInput<ObservableCollection<DatabaseFieldType>>(Items);
        }
    }
}
