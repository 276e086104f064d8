/*
 * Edits a list of name/value rows for an Endpoint and writes the whole list back through
 * Model.EditorValueInput after each change. The control takes the KVItems held in
 * Model.Editor.Value, or a fresh one with a single blank row. It binds the ListView to that list's
 * Items collection and allows editing only while the parent's LockFlag is false. Row handlers find
 * their Item by walking up the visual tree to the enclosing ListBoxItem. KVItems presents the rows
 * as a non-generic dictionary keyed by name, can hold nested lists linked through Parent, and
 * renders them as form data or JSON.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Converter;
using BradeZo.UControl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    /// <summary>
    /// EditorEditableListView.xaml 的交互逻辑
    /// </summary>
    public partial class EditorEditableListView : UserControl, INotifyPropertyChanged, IEditor
    {
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public Endpoint Model { get; set; }
        /// <summary>
        /// This starts as a new list, which already passes itself to Global through the KVItems
        /// constructor. Init swaps in the endpoint's stored list when there is one, so every
        /// binding and subscription must come after that swap.
        /// </summary>
        KVItems Items = new KVItems();
        public EditorEditableListView(Endpoint endpoint)
        {
            InitializeComponent();
            Model = endpoint;
            Init();
        }

        /// <summary>
        /// Init must run after InitializeComponent, because it binds the named controls.
        /// </summary>
        public void Init()
        {
            if (Model.Editor.Value != null)
                Items = Model.Editor.Value as KVItems;
            // All four controls follow one rule: they are enabled only while Model.Parent.LockFlag
            // is false, through the inverting converter.
            listView.SetBinding(UIElement.IsEnabledProperty, new Binding("LockFlag") { Source = Model.Parent, Mode = BindingMode.OneWay, Converter = XConverter.BooleanInvertConverter });
            AddListBtn.SetBinding(UIElement.IsEnabledProperty, new Binding("LockFlag") { Source = Model.Parent, Mode = BindingMode.OneWay, Converter = XConverter.BooleanInvertConverter });
            RemoveBtn.SetBinding(UIElement.IsEnabledProperty, new Binding("LockFlag") { Source = Model.Parent, Mode = BindingMode.OneWay, Converter = XConverter.BooleanInvertConverter });
            ClearBtn.SetBinding(UIElement.IsEnabledProperty, new Binding("LockFlag") { Source = Model.Parent, Mode = BindingMode.OneWay, Converter = XConverter.BooleanInvertConverter });
            Model.EditorView = this;
            // The source is the Items instance chosen above, and the path "Items" reads its
            // ObservableCollection. The OneWay binding picks up a replacement collection when
            // KVItems raises PropertyChanged for Items.
            listView.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(Items)) { Source = Items, Mode = BindingMode.OneWay });
            // Any PropertyChanged raised on the list, for example by IterationParent, pushes the
            // list back to the model.
            Items.PropertyChanged += Items_PropertyChanged;
            // A brand-new editor shows one empty row to type into. This add does not itself call
            // EditorValueInput.
            if (Model.Editor.Value == null)
                Items.Add();
        }

        private void Items_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The handler sends the whole list to the endpoint, whatever property changed.
            Model.EditorValueInput<KVItems>(Items, null);
        }

        private void AddListClick(object sender, RoutedEventArgs e)
        {
            Items.Add();
            Model.EditorValueInput<KVItems>(Items, null);
        }


        /// <summary>
        /// Nothing happens when no row is selected. Otherwise the handler removes that exact Item
        /// instance through KVItems.Remove.
        /// </summary>
        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            if (listView.SelectedItem is not Item i)
                return;
            Items.Remove(i);
            Model.EditorValueInput<KVItems>(Items, null);
        }


        private void ClearClick(object sender, RoutedEventArgs e)
        {
            Items.Clear();
            Model.EditorValueInput<KVItems>(Items, null);
        }


        /// <summary>
        /// The handler hides the rows and shrinks the first grid row to zero height. VisibleClick
        /// undoes both and sizes row 0 to its content.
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
        /// Focusing a row's text box toggles that row's selection, so focusing a box in a row that
        /// is already selected deselects it. The box must sit inside a ListBoxItem, because the
        /// loop climbs parents until it finds one.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            var dependencyObj = tb as DependencyObject;
            while (!(dependencyObj is ListBoxItem))
                dependencyObj = VisualTreeHelper.GetParent(dependencyObj);
            var parent = dependencyObj as ListBoxItem;
            parent.IsSelected = !parent.IsSelected;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The handler undoes Init's links: it clears the endpoint's view reference, drops the
        /// subscription and passes the list to Global.Instance.KVItemsRemove, the counterpart of
        /// the KVItemsAdd call in the KVItems constructor.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.EditorView = null;
            Items.PropertyChanged -= Items_PropertyChanged;
            Global.Instance.KVItemsRemove(Items);
        }

        /// <summary>
        /// The handler copies the box's checked state into the row's Action flag and reports the
        /// list. While Action is true, TextBox_LostFocus leaves Value unchanged.
        /// </summary>
        private void CBK_Checked(object sender, RoutedEventArgs e)
        {
            var cbk = sender as CheckBox;
            var dependencyObj = cbk as DependencyObject;
            while (!(dependencyObj is ListBoxItem))
                dependencyObj = VisualTreeHelper.GetParent(dependencyObj);
            var parent = dependencyObj as ListBoxItem;
            var d = parent.DataContext as Item;
            d.Action = cbk.IsChecked.Value;
            Model.EditorValueInput<KVItems>(Items, null);
        }

        /// <summary>
        /// The box's Name picks which field gets the text: TB_Name goes to Name, TB_Value to Value
        /// and TB_Addition to Addition. Any other name changes nothing but still reports the list.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            var dependencyObj = tb as DependencyObject;
            while (!(dependencyObj is ListBoxItem))
                dependencyObj = VisualTreeHelper.GetParent(dependencyObj);
            var parent = dependencyObj as ListBoxItem;
            var d = parent.DataContext as Item;
            var name = (tb as FrameworkElement)!.Name;
            if (name == "TB_Name")
            {
                d.Name = tb.Text;
            }
            else if (name == "TB_Value")
            {
                // Rows flagged with Action keep their current Value, so text typed into TB_Value
                // is dropped for them.
                if (!d.Action)
                    d.Value = tb.Text;
            }
            else if (name == "TB_Addition")
            {
                d.Addition = tb.Text;
            }
            Model.EditorValueInput<KVItems>(Items, null);
        }

        /// <summary>
        /// The rows form a non-generic dictionary keyed by Name. Lookups take the first row whose
        /// Name equals key.ToString(), so with duplicate names the later rows are reachable only
        /// through Items. Parent links a nested list to the list that holds it.
        /// </summary>
        public class KVItems : INotifyPropertyChanged, IDictionary, EditableItemsControl
        {
            public event PropertyChangedEventHandler? PropertyChanged;

            public long ID { get; set; } = -1;
            public EditableItemsControl Parent { get; set; } = null;

            private ObservableCollection<Item> items = new ObservableCollection<Item>();

            public ObservableCollection<Item> Items { get => items; set { items = value; OnPropertyChanged(nameof(Items)); } }


            public bool IsReadOnly { get; set; } = false;

            public bool IsFixedSize { get; set; } = false;

            /// <summary>
            /// Keys and Values are fresh lists built on each call, in row order, so they do not
            /// follow later edits.
            /// </summary>
            public ICollection Keys => Items!.Select(x => x.Name).ToList();

            public ICollection Values => Items!.Select(x => x.Value).ToList();

            public int Count => Items!.Count;

            public object SyncRoot => throw new NotImplementedException();

            public bool IsSynchronized => throw new NotImplementedException();

            public object? this[object key]
            {
                get
                {
                    // A null key or no matching row gives null, the same result as a row whose
                    // Value is null.
                    if (key == null)
                        return null;
                    else
                    {
                        var item = Items!.Where(x => x.Name == key.ToString()).FirstOrDefault();
                        return item == null ? null : item.Value;
                    }
                }
                // Setting a null or unknown key adds no row, and only an existing row is updated.
                // A nested value gets this list as its Parent.
                set
                {
                    if (key == null) return;
                    var item = Items!.Where(x => x.Name == key.ToString()).FirstOrDefault();
                    if (item != null)
                    {
                        item.Value = value;
                        if (item.Value is EditableItemsControl ops)
                        {
                            ops.Parent = this;
                        }
                    }
                }
            }

            /// <summary>
            /// Each instance, including every clone, takes a new ID from Global.Instance.GetId and
            /// passes itself to KVItemsAdd.
            /// </summary>
            public KVItems()
            {
                ID = Global.Instance.GetId();
                Global.Instance.KVItemsAdd(this);
            }

            public void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Returns true when at least one row's Name equals key.ToString().
            /// </summary>
            public bool Contains(object key)
            {
                string keyStr = key.ToString();
                return (Items?.Where(x => x.Name == keyStr).Count() > 0) ? true : false;
            }

            /// <summary>
            /// Each non-null row is copied through Item.Clone into a new list. Adding through Add
            /// points each nested clone's Parent at the new list, overriding the Parent that
            /// Item.Clone set.
            /// </summary>
            public EditableItemsControl Clone()
            {
                KVItems kvItems = new KVItems();
                foreach (var item in Items)
                {
                    if (item == null)
                        continue;
                    var i = item.Clone();
                    kvItems.Add(i);
                }
                return kvItems;
            }

            /// <summary>
            /// Rows with blank names and nested lists are left out, and names and values are
            /// URL-encoded: rows a=1, b=x&amp;y and one with a blank name give "a=1&amp;b=x%26y"; no
            /// rows give "".
            /// </summary>
            public string ToFormData()
            {
                string s = "";
                List<string> sl = new List<string>();
                foreach (var item in Items)
                {
                    if (string.IsNullOrWhiteSpace(item.Name))
                        continue;
                    if (item.Value is EditableItemsControl ops)
                        continue;
                    // A null Value encodes to nothing, so a row named a with a null value gives
                    // "a=".
                    sl.Add($"{System.Web.HttpUtility.UrlEncode(item.Name)}={System.Web.HttpUtility.UrlEncode(item.Value?.ToString())}");
                }
                s = string.Join("&", sl);
                return s;
            }

            /// <summary>
            /// Builds one JSON object. Blank-named rows are skipped, nested lists become nested
            /// objects through their own ToJson, and other values go in as JSON values. Rows a=1
            /// and b holding a nested list with c="x" give {"a":1,"b":{"c":"x"}}. Two rows with the
            /// same non-blank name make JObject.Add throw.
            /// </summary>
            public JToken ToJson()
            {
                JObject o = new JObject();
                foreach (var item in Items)
                {
                    if (string.IsNullOrWhiteSpace(item.Name))
                        continue;
                    if (item.Value is EditableItemsControl ops)
                    {
                        o.Add(new JProperty(item.Name, ops.ToJson()));
                    }
                    else
                    {
                        o.Add(new JProperty(item.Name, item.Value));
                    }
                }
                return o;
            }

            /// <summary>
            /// The walk reaches the outermost list first and then raises PropertyChanged for Items
            /// on each level on the way back. For C inside B inside A, A is notified, then B, then
            /// C, so subscribers of outer lists, such as the editor's Items_PropertyChanged, hear
            /// about nested changes.
            /// </summary>
            public void IterationParent(EditableItemsControl kvItems)
            {
                if (kvItems.Parent != null)
                    IterationParent(kvItems.Parent);
                kvItems.OnPropertyChanged(nameof(Items));
            }

            public void Add()
            {
                Items!.Add(new Item());
            }

            /// <summary>
            /// Adding a row that holds a nested list makes this list its Parent, which
            /// IterationParent depends on.
            /// </summary>
            public void Add(Item item)
            {
                if (item.Value is EditableItemsControl ops)
                {
                    ops.Parent = this;
                }
                Items!.Add(item);
            }

            public void Add(object key, object value)
            {
                if (value is EditableItemsControl ops)
                {
                    ops.Parent = this;
                }
                Items!.Add(new Item { Name = key.ToString(), Value = value });
            }

            public void Clear()
            {
                Items!.Clear();
            }

            public IDictionaryEnumerator GetEnumerator()
            {
                return new SimpleDictionaryEnumerator(this);
            }

            /// <summary>
            /// The key can be an Item instance, which is removed directly, or a name, which removes
            /// only the first row with that name.
            /// </summary>
            public void Remove(object key)
            {
                if (((IEnumerable<object>)Items).Contains(key))
                {
                    Items.Remove(key as Item);
                }
                else
                {
                    var item = Items.Where(x => x.Name == key.ToString()).FirstOrDefault();
                    if (item != null)
                        Items.Remove(item);
                }
            }

            public void CopyTo(Array array, int index)
            {
                throw new NotImplementedException();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return Items.GetEnumerator();
            }

            /// <summary>
            /// The enumerator snapshots names and values when it is created, so edits made during
            /// enumeration are not seen. The index starts at -1, so reading Current, Key or Value
            /// before the first MoveNext throws InvalidOperationException. With no rows, MoveNext
            /// returns false at once.
            /// </summary>
            private class SimpleDictionaryEnumerator : IDictionaryEnumerator
            {
                private DictionaryEntry[] items;
                private int index = -1;

                public SimpleDictionaryEnumerator(KVItems sd)
                {
                    items = new DictionaryEntry[sd.Count];
                    for (int i = 0; i < sd.Count; i++)
                    {
                        items[i].Key = sd.Items![i].Name;
                        items[i].Value = sd.Items![i].Value;
                    }
                }
                public object Current
                {
                    get
                    {
                        ValidateIndex();
                        return items[index];
                    }
                }
                public DictionaryEntry Entry
                {
                    get
                    {
                        return (DictionaryEntry)Current;
                    }
                }
                public object Key
                {
                    get
                    {
                        ValidateIndex();
                        return items[index].Key;
                    }
                }
                public object Value
                {
                    get
                    {
                        ValidateIndex();
                        return items[index].Value;
                    }
                }
                public bool MoveNext()
                {
                    // Stops at the last entry: with 2 rows, MoveNext returns true, true, then
                    // false, and the index stays at 1.
                    if (index < items.Length - 1)
                    {
                        index++;
                        return true;
                    }
                    else return false;
                }
                private void ValidateIndex()
                {
                    if (index < 0 || !(index < items.Length))
                        throw new InvalidOperationException("Enumerator is before or after the collection.");
                }
                public void Reset()
                {
                    index = -1;
                }
            }
        }

        /// <summary>
        /// One row holds a Name, a Value, an Action flag and an Addition note. Value may be a plain
        /// value or a nested EditableItemsControl, and every setter raises PropertyChanged for its
        /// own property.
        /// </summary>
        public class Item : INotifyPropertyChanged
        {
            public Item()
            {
            }
            /// <summary>
            /// Nested lists are deep-copied through their Clone, and the copy keeps the original's
            /// Parent. Any other value, including null, is assigned as the same object.
            /// </summary>
            public Item Clone()
            {
                Item i = new Item();
                i.Name = Name;
                if (Value is EditableItemsControl ops)
                {
                    i.Value = ops.Clone();
                    if (i.Value is EditableItemsControl iops)
                    {
                        iops.Parent = ops.Parent;
                    }
                }
                else
                {
                    if (Value == null)
                        i.Value = null;
                    else
                        i.Value = Value;
                }
                i.Action = Action;
                i.Addition = Addition;
                return i;
            }

            public void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public event PropertyChangedEventHandler? PropertyChanged;

            private bool action = false;
            private string name = "";
            private object _value = null;
            private string addition = "";

            public bool Action { get => action; set { action = value; OnPropertyChanged(nameof(Action)); } }
            public string Name { get => name; set { name = value; OnPropertyChanged(nameof(Name)); } }

            public object Value { get => _value; set { _value = value; OnPropertyChanged(nameof(Value)); } }
            public string Addition { get => addition; set { addition = value; OnPropertyChanged(nameof(Addition)); } }
        }
    }
}
