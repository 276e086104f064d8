/*
 * Lets the user edit an endpoint's value as a list of text entries, and defines the list type that
 * holds them. On creation the control takes the endpoint's stored LBItems, or starts a new list
 * with one blank entry. It binds the list view to that list and disables the list and its Add,
 * Remove and Clear buttons while the parent's LockFlag is set. Each add, remove, clear, text edit
 * or checkbox change updates the LBItems and then passes the whole list back through
 * Model.EditorValueInput. Each LBItems registers itself with Global.Instance when created, and the
 * control removes its list from that registry on unload. The list can render itself as a JSON
 * array, recursing into nested lists, or as URL-encoded form data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BradeZo.Converter;
using BradeZo.UControl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    /// <summary>
    /// EditorEditableListBox.xaml 的交互逻辑
    /// </summary>
    public partial class EditorEditableListBox : System.Windows.Controls.UserControl, INotifyPropertyChanged, IEditor
    {
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public Endpoint Model { get; set; }
        /// <summary>
        /// The LBItems constructor runs here, before the control's constructor body, so this
        /// instance is already registered with Global.Instance even if Init later replaces it with
        /// the endpoint's stored list.
        /// </summary>
        public LBItems Items = new LBItems();
        /// <summary>
        /// InitializeComponent must run first, because Init uses the named elements it creates and
        /// needs Model to be set.
        /// </summary>
        public EditorEditableListBox(Endpoint endpoint)
        {
            InitializeComponent();
            Model = endpoint;
            Init();
        }

        public void Init()
        {
            // The "as" cast yields null when the stored value is not an LBItems.
            if (Model.Editor.Value != null)
                Items = Model.Editor.Value as LBItems;
            // The list and the three buttons are enabled only while the parent's LockFlag is
            // false; the converter inverts it.
            listView.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = XConverter.BooleanInvertConverter
            });
            AddListBtn.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = XConverter.BooleanInvertConverter
            });
            RemoveBtn.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = XConverter.BooleanInvertConverter
            });
            ClearBtn.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = XConverter.BooleanInvertConverter
            });
            // Links the endpoint back to this view; UserControl_Unloaded clears the link.
            Model.EditorView = this;
            // The binding source is the LBItems object held at this moment, so Items must already
            // be final here. Assigning the field later would not reach the view, though replacing
            // the inner collection through the Items setter would, since that raises
            // PropertyChanged("Items").
            listView.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("Items")
            {
                Source = Items,
                Mode = System.Windows.Data.BindingMode.OneWay
            });
            // LBItems raises PropertyChanged only when its inner collection is swapped, not when
            // entries are added or removed. That is why each handler below calls EditorValueInput
            // itself.
            Items.PropertyChanged += Items_PropertyChanged;
            // A new endpoint gets one blank row so the user has somewhere to type.
            if (Model.Editor.Value == null)
                Items.Add(new LBItem { Value = "" });
        }

        private void Items_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Model.EditorValueInput(Items);
        }

        private void AddListClick(object sender, RoutedEventArgs e)
        {
            Items.Add(new LBItem { Value = "" });
            Model.EditorValueInput(Items);
        }

        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            // With nothing selected this does nothing; Remove matches the LBItem object itself,
            // not its value.
            if (listView.SelectedItem is not LBItem item)
                return;
            Items.Remove(item);
            Model.EditorValueInput(Items);
        }

        private void ClearClick(object sender, RoutedEventArgs e)
        {
            Items.Clear();
            Model.EditorValueInput(Items);
        }

        /// <summary>
        /// Hiding the list alone would leave row 0 holding its space, so its height is also set to
        /// zero; VisibleClick restores Auto so the row sizes to its content.
        /// </summary>
        private void CollapsedClick(object sender, RoutedEventArgs e)
        {
            listView.Visibility = Visibility.Collapsed;
            MainGrid.RowDefinitions[0].Height = new GridLength(0);
        }

        private void VisibleClick(object sender, RoutedEventArgs e)
        {
            listView.Visibility = Visibility.Visible;
            MainGrid.RowDefinitions[0].Height = GridLength.Auto;
        }

        /// <summary>
        /// The TextBox must sit inside a ListBoxItem template; the loop climbs visual parents until
        /// it reaches one. Each focus toggles that row's selection, so focusing a selected row
        /// deselects it.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            DependencyObject p = tb;
            while (p is not System.Windows.Controls.ListBoxItem)
            {
                p = VisualTreeHelper.GetParent(p);

            }
            ListBoxItem v = (ListBoxItem)p;
            v.IsSelected = !v.IsSelected;
        }

        /// <summary>
        /// On each keystroke in a TB_Value box, the text becomes the row's Value unless the row's
        /// Action is set. EditorValueInput runs in either case.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

            var tb = sender as TextBox;
            DependencyObject p = tb;
            while (p is not System.Windows.Controls.ListBoxItem)
            {
                p = VisualTreeHelper.GetParent(p);
            }
            System.Windows.Controls.ListBoxItem v = (System.Windows.Controls.ListBoxItem)p;
            LBItem item = v.DataContext as LBItem;
            var name = tb.Name;
            switch (name)
            {
                case "TB_Value":
                    {
                        if (!item.Action)
                            item.Value = tb.Text;
                    }
                    break;
            }
            Model.EditorValueInput(Items);
        }

        /// <summary>
        /// Undoes Init: unlinks the view, drops the handler, and removes the list's Global.Instance
        /// registration made by the LBItems constructor.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.EditorView = null;
            Items.PropertyChanged -= Items_PropertyChanged;
            Global.Instance.LBItemsRemove(Items);
        }

        /// <summary>
        /// Copies the checkbox state into the row's Action. While Action is true, text edits no
        /// longer change Value.
        /// </summary>
        private void CBK_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            DependencyObject p = cb;
            while (p is not System.Windows.Controls.ListBoxItem)
            {
                p = VisualTreeHelper.GetParent(p);
            }
            System.Windows.Controls.ListBoxItem v = (System.Windows.Controls.ListBoxItem)p;
            LBItem item = v.DataContext as LBItem;
            item.Action = cb.IsChecked.Value;
            Model.EditorValueInput(Items);
        }

        /// <summary>
        /// The write-back goes through the LBItems indexer, which ignores any index outside
        /// 0..Count-1 and which skips rows whose Action is set.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            DependencyObject p = tb;
            while (p is not System.Windows.Controls.ListBoxItem)
            {
                p = VisualTreeHelper.GetParent(p);
            }
            System.Windows.Controls.ListBoxItem v = (System.Windows.Controls.ListBoxItem)p;
            var index = listView.Items.IndexOf(tb);
            LBItem item = v.DataContext as LBItem;
            var name = tb.Name;
            switch (name)
            {
                case "TB_Value":
                    {
                        if (!item.Action)
                        {
                            Items[index] = tb.Text;
                            Model.EditorValueInput(Items);
                        }
                    }
                    break;
            }


        }

        /// <summary>
        /// A list of LBItem entries exposed as an IList. The indexer and the enumerator work with
        /// the entries' Values, but Add, Insert, IndexOf, Contains, Remove and CopyTo work with
        /// LBItem objects.
        /// </summary>
        public class LBItems : INotifyPropertyChanged, IList, EditableItemsControl
        {
            /// <summary>
            /// The -1 default is always overwritten by the constructor.
            /// </summary>
            public long ID { get; set; } = -1;

            /// <summary>
            /// Set when this list is stored as a value in another list's entry through that list's
            /// indexer. LBItem.Clone also copies it onto a cloned nested list.
            /// </summary>
            public EditableItemsControl? Parent
            {
                get;
                set;
            } = null;

            public event PropertyChangedEventHandler? PropertyChanged;
            /// <summary>
            /// The editor binds its ItemsSource to this path, so assigning a new collection here
            /// refreshes the view.
            /// </summary>
            public ObservableCollection<LBItem> Items
            {
                get => items;
                set
                {
                    items = value;
                    OnPropertyChanged("Items");
                }
            }

            private ObservableCollection<LBItem> items = new ObservableCollection<LBItem>();

            /// <summary>
            /// Every instance gets a fresh id and registers itself, including those made by Clone
            /// and by field initializers.
            /// </summary>
            public LBItems()
            {
                ID = Global.Instance.GetId();
                Global.Instance.LBItemsAdd(this);
            }

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// Entries are cloned through LBItem.Clone, so nested lists are copied deeply and null
            /// entries are dropped. The copy has its own id and registration, and its Parent stays
            /// null.
            /// </summary>
            public EditableItemsControl Clone()
            {
                LBItems lBItems = new LBItems();
                foreach (var item in Items)
                {
                    if (item == null)
                        continue;
                    var li = item.Clone();
                    lBItems.Add(li);
                }
                return lBItems;
            }

            /// <summary>
            /// Null and nested-list values are skipped. The key counts only emitted entries and values
            /// are URL-encoded, so values ["a", null, "b"] give "0=a&amp;1=b". An empty list gives "".
            /// </summary>
            public string ToFormData()
            {
                string formData = "";
                List<string> pairs = new List<string>();
                int i = 0;
                foreach (var item in Items)
                {
                    if (item.Value == null)
                        continue;
                    var item_EIC = item.Value as EditableItemsControl;
                    if (item_EIC != null)
                    {
                        continue;
                    }
                    pairs.Add($"{i}={System.Web.HttpUtility.UrlEncode(item.Value?.ToString())}");
                    i++;
                }
                formData = string.Join("&", pairs);
                return formData;
            }

            /// <summary>
            /// Unlike ToFormData, nested lists are kept here as inner arrays. For example, values
            /// ["a", null, nested ["x"]] give ["a",["x"]].
            /// </summary>
            public JToken ToJson()
            {
                JArray jArray = new JArray();
                foreach (var item in Items)
                {


                    if (item.Value == null)
                        continue;
                    var item_EIC = item.Value as EditableItemsControl;
                    if (item_EIC != null)
                    {
                        jArray.Add(item_EIC.ToJson());
                    }
                    else
                        jArray.Add(item.Value);
                }
                return jArray;
            }

            /// <summary>
            /// Reads and writes the entry's Value rather than the LBItem itself. For example, with
            /// values ["a","b"], this[5] returns null, this[1] = "c" gives ["a","c"], and this[-1]
            /// = "c" changes nothing. A stored nested list has its Parent set to this list.
            /// </summary>
            public object this[int index]
            {
                get
                {
                    if (index >= 0 && index < Count)
                    {
                        var item = Items[index];
                        return item.Value;
                    }
                    else
                        return null;
                }
                set
                {
                    if (index >= 0 && index < Count)
                    {
                        var item = Items[index];
                        item.Value = value;
                        if (item.Value is EditableItemsControl ei)
                            ei.Parent = this;
                    }
                }
            }

            public bool IsReadOnly { get; set; } = false;

            public bool IsFixedSize { get; set; } = false;

            public int Count => Items.Count;

            public object SyncRoot => ((ICollection)Items).SyncRoot;

            public bool IsSynchronized => false;

            /// <summary>
            /// Only LBItem instances are kept as themselves; any other object becomes a null entry
            /// through the "as" cast.
            /// </summary>
            public int Add(object? value)
            {
                Items.Add(value as LBItem);
                return 1;
            }
            /// <summary>
            /// With sameFlag set, the value is added only if no existing non-null Value Equals it.
            /// It returns 1 when added and 0 when skipped. For example, with values ["a","b"],
            /// AddToList("a", true) returns 0 and AddToList("a", false) adds a second "a". A null
            /// value is never found as a duplicate.
            /// </summary>
            public int AddToList(object? value, bool sameFlag)
            {
                var flag = true;
                if (sameFlag)
                {
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (Items[i].Value != null && Items[i].Value!.Equals(value))
                        {
                            flag = false;
                            break;
                        }
                    }
                }
                if (flag)
                {
                    Items.Add(new LBItem { Value = value });
                    return 1;
                }
                return 0;
            }

            /// <summary>
            /// Compares the argument against the LBItem entries themselves, so a plain value such
            /// as "a" is not found.
            /// </summary>
            public bool Contains(object? value)
            {
                if (Items.Contains(value))
                    return true;
                return false;
            }

            public void Clear()
            {
                Items.Clear();
            }

            public int IndexOf(object? value)
            {
                return Items.IndexOf(value as LBItem);
            }

            public void Insert(int index, object? value)
            {
                Items.Insert(index, value as LBItem);
            }

            public void Remove(object? value)
            {
                Items.Remove(value as LBItem);
            }
            /// <summary>
            /// Scans from the end and removes only the last entry whose Value Equals the argument.
            /// For example, ["a","b","a"] with "a" becomes ["a","b"] and returns 1; no match
            /// returns 0.
            /// </summary>
            public int RemoveToList(object? value)
            {
                if (!(Items.Count > 0))
                    return 0;
                LBItem old = null;
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    if (Items[i].Value != null && Items[i].Value!.Equals(value))
                    {
                        old = Items[i];
                        break;
                    }
                }
                if (old != null)
                {
                    Items.Remove(old);
                    return 1;
                }
                return 0;
            }
            public void RemoveAt(int index)
            {
                Items.RemoveAt(index);
            }

            /// <summary>
            /// Copies LBItem objects, whereas enumeration yields their Values.
            /// </summary>
            public void CopyTo(Array array, int index)
            {
                Items.CopyTo(array as LBItem[], index);
            }

            /// <summary>
            /// foreach over an LBItems therefore sees values; code inside this class loops over the
            /// Items collection to get LBItem entries.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                IEnumerable<object> enumerable = Items.Select(x => x.Value).AsEnumerable();
                return enumerable.GetEnumerator();
            }
        }

        /// <summary>
        /// One row of the list. Action marks a row whose Value text edits must not overwrite.
        /// </summary>
        public class LBItem : INotifyPropertyChanged
        {
            private bool action = false;
            private object _value = null;
            public LBItem()
            {
            }
            /// <summary>
            /// A nested list is cloned deeply, and the copy's Parent is set to the original nested
            /// list's Parent. Any other value is shared by reference. Action is copied as well.
            /// </summary>
            public LBItem Clone()
            {
                var li = new LBItem();
                if (Value is EditableItemsControl eic)
                {
                    li.Value = eic.Clone();
                    var eicCopy = li.Value as EditableItemsControl;
                    if (eicCopy != null)
                    {
                        eicCopy.Parent = eic.Parent;
                    }
                }
                else
                    if (Value == null)
                    li.Value = null;
                else
                    li.Value = Value;
                li.Action = Action;
                return li;
            }
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public event PropertyChangedEventHandler? PropertyChanged;
            /// <summary>
            /// Raises PropertyChanged on every set, even when the value is unchanged; Value does
            /// the same.
            /// </summary>
            public bool Action
            {
                get => action;
                set
                {
                    action = value;
                    OnPropertyChanged("Action");
                }
            }
            public object? Value
            {
                get => _value;
                set
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }
    }
}
