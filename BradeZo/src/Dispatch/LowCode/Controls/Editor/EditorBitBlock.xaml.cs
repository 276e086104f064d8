/*
 * A WPF editor that lets a user lay out a packed bit-field record for an Endpoint and converts
 * between the field values and a byte list. BytesItems holds an ordered list of BytesItem fields,
 * each with a name, a width of at most 64 bits, a value and a computed byte and bit position.
 * Fields are packed back to back, most significant bit first, and GetBytes and ParseBytes convert
 * in the two directions using that layout. The control takes its BytesItems from the endpoint's
 * editor value or starts with one empty field, disables editing while the endpoint's parent is
 * locked, and calls EditorValueInput after adding, removing, clearing, or changing a field's
 * width, value or Action flag. BytesItems also acts as a name-keyed IDictionary and can export
 * JSON or form data, and each instance registers itself with Global when it is constructed.
 */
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

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    /// <summary>
    /// EditorEditableBytesBox.xaml 的交互逻辑
    /// </summary>
    public partial class EditorEditableBytesBox : UserControl,INotifyPropertyChanged,IEditor
    {
        /// <summary>
        /// Uses CallerMemberName to default to the calling member's name, and does nothing while no
        /// handler is attached.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The endpoint whose editor value this control edits. Init reads Model.Editor.Value and
        /// Model.Parent, so Model must be set before Init runs.
        /// </summary>
        public Endpoint Model { get; set; }
        /// <summary>
        /// The field initializer creates a fresh BytesItems, which registers itself with Global.
        /// Init replaces it when the endpoint already holds a value.
        /// </summary>
        BytesItems Items = new BytesItems();

        /// <summary>
        /// The order of these steps matters. InitializeComponent creates listView and the buttons
        /// that Init binds, and Model must be assigned before Init reads it.
        /// </summary>
        public EditorEditableBytesBox(Endpoint endpoint)
        {
            this.InitializeComponent();
            this.Model = endpoint;
            this.Init();
        }
        
        public void Init()
        {
            // An existing value is adopted by reference through an as-cast, so edits here change
            // the endpoint's own collection rather than a copy.
            if (Model.Editor.Value != null)
                this.Items = Model.Editor.Value as BytesItems;
            // All four bindings feed the parent's LockFlag through BooleanInvertConverter. A
            // locked parent therefore disables the list and the add, remove and clear buttons
            // together.
            listView.SetBinding(ListView.IsEnabledProperty, new Binding("LockFlag") { Source = this.Model.Parent, Mode = BindingMode.OneWay, Converter = BradeZo.Converter.XConverter.BooleanInvertConverter });
            AddListBtn.SetBinding(Button.IsEnabledProperty, new Binding("LockFlag") { Source = this.Model.Parent, Mode = BindingMode.OneWay, Converter = BradeZo.Converter.XConverter.BooleanInvertConverter });
            RemoveBtn.SetBinding(Button.IsEnabledProperty, new Binding("LockFlag") { Source = this.Model.Parent, Mode = BindingMode.OneWay, Converter = BradeZo.Converter.XConverter.BooleanInvertConverter });
            ClearBtn.SetBinding(Button.IsEnabledProperty, new Binding("LockFlag") { Source = this.Model.Parent, Mode = BindingMode.OneWay, Converter = BradeZo.Converter.XConverter.BooleanInvertConverter });

            // Registers this control as the endpoint's current view; UserControl_Unloaded sets it
            // back to null.
            this.Model.EditorView = this;
            // Binds to the collection's Items property. Replacing that ObservableCollection
            // through its setter raises PropertyChanged("Items") and the list follows, while
            // single adds and removes reach the list through the ObservableCollection itself.
            listView.SetBinding(ListView.ItemsSourceProperty, new Binding("Items") { Source = Items, Mode = BindingMode.OneWay });
            // Any PropertyChanged raised by the collection, for example by the Items setter or
            // IterationParent, pushes the whole collection back into the endpoint.
            Items.PropertyChanged += Items_PropertyChanged;
            // A new endpoint starts with one empty field, and this initial row is not pushed to
            // the endpoint. An existing value is shown as it is.
            if (this.Model.Editor.Value == null)
            {
                Items.Add(new BytesItem { Value="" });
            }
        }
        private void Items_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            this.Model.EditorValueInput(Items);
        }

        /// <summary>
        /// The new row has an empty-string Value and BitsLength 0, so DetectValueValid fails and
        /// the row shows the invalid border until a width and a value are entered. BytesItems.Add
        /// makes the collection the row's Parent.
        /// </summary>
        private void AddListClick(object sender, RoutedEventArgs e)
        {
            Items.Add(new BytesItem { Value = ""  });
            this.Model.EditorValueInput(Items);
        }
        /// <summary>
        /// Only the selected row is removed, and the click does nothing when no row is selected.
        /// Remove(object) first tries the instance itself, so the exact selected row goes even when
        /// another row shares its name.
        /// </summary>
        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            BytesItem? obj = listView.SelectedItem as BytesItem;
            if (obj == null) return;
            Items.Remove(obj);
            this.Model.EditorValueInput(Items);
        }
        /// <summary>
        /// Leaves an empty collection and pushes it as the endpoint value. BytesLength is then 0
        /// and GetBytes returns an empty list.
        /// </summary>
        private void ClearClick(object sender, RoutedEventArgs e)
        {
            Items.Clear();
            this.Model.EditorValueInput(Items);
        }
        /// <summary>
        /// Also collapses row 0 of MainGrid to zero height; VisibleClick restores that row to Auto.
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
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // 获取焦点时切换所在行的选中状态
            var tb = sender as TextBox;
            // The climb stops only at a ListBoxItem, so the TextBox is expected to sit inside a
            // list row. Because the row's selection is toggled rather than set, focusing a cell in
            // an already selected row deselects that row.
            DependencyObject? depObj = tb;
            while (!((DependencyObject?)depObj is ListBoxItem)) depObj = System.Windows.Media.VisualTreeHelper.GetParent(depObj);
            var lbi = (ListBoxItem)depObj;
            lbi.IsSelected = !lbi.IsSelected;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Undoes Init: detaches this view from the endpoint, stops forwarding collection changes,
        /// and removes this control's collection from Global's registry.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Model.EditorView = null;
            Items.PropertyChanged -= Items_PropertyChanged;
            Global.Instance.BytesItemsRemove(Items);
        }

        private void CBK_Checked(object sender, RoutedEventArgs e)
        {
            var tb = sender as CheckBox;
            DependencyObject? depObj = tb;
            while (!((DependencyObject?)depObj is ListBoxItem)) depObj = System.Windows.Media.VisualTreeHelper.GetParent(depObj);
            var lbi = (ListBoxItem)depObj;
            BytesItem? item = lbi.DataContext as BytesItem;
            // The row's BytesItem is the ListBoxItem's DataContext. While Action is true,
            // TextBox_LostFocus stops copying text into that item. The change is pushed to the
            // endpoint at once.
            item.Action = (bool)tb.IsChecked;
            this.Model.EditorValueInput(Items);
        }

        /// <summary>
        /// Chooses the target property by the TextBox's Name and leaves items with Action set
        /// unchanged. Only width and value edits set valueFlag and push the collection to the
        /// endpoint; name and addition edits are stored on the item without a push.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            DependencyObject? depObj = tb;
            while (!((DependencyObject?)depObj is ListBoxItem)) depObj = System.Windows.Media.VisualTreeHelper.GetParent(depObj);
            var lbi = (ListBoxItem)depObj;
            int index = listView.Items.IndexOf(tb);
            BytesItem? item = lbi.DataContext as BytesItem;
            string flag = tb.Name;
            bool valueFlag = false;
            switch (flag)
            {
                case "TB_Name":
                    if (!item.Action)
                        item.Name = tb.Text;
                    break;
                case "TB_BitsLength":
                    valueFlag = true;
                    if (!item.Action)
                    {
                        try
                        {
                            // Text that Convert.ToInt32 rejects (empty, non-numeric or beyond int
                            // range) resets the box to "0" and the width to 0. The BitsLength
                            // setter clamps widths above 64 and re-lays out every field of the
                            // parent collection.
                            item.BitsLength = Convert.ToInt32(tb.Text);
                        }
                        catch
                        {
                            tb.Text = "0";
                            item.BitsLength = Convert.ToInt32(tb.Text);
                        }
                    }
                    break;
                case "TB_Value":
                    valueFlag = true;

                    if (!item.Action)
                        item.Value = tb.Text;
                    break;
                case "TB_Addition":
                    if (!item.Action)
                        item.Addition = tb.Text;
                    break;
            }
            if (valueFlag)
                this.Model.EditorValueInput(Items);

        }

        /// <summary>
        /// An ordered list of bit fields that also works as a dictionary keyed by field Name.
        /// Lookups take the first field whose Name equals key.ToString(), so duplicate names are
        /// allowed but only the first of them can be reached by key.
        /// </summary>
        public class BytesItems : System.ComponentModel.INotifyPropertyChanged,System.Collections.IDictionary, EditableItemsControl
        {
            /// <summary>
            /// Assigned from Global.Instance.GetId() in the constructor; it is -1 only until then.
            /// </summary>
            public long ID { get; set; } = -1;
            /// <summary>
            /// The owning container when this collection is nested as another field's value. Add
            /// and the indexer set it on nested controls, and IterationParent climbs through it.
            /// </summary>
            public EditableItemsControl Parent { get; set; } = null;

            private ObservableCollection<BytesItem> items = new ObservableCollection<BytesItem>();
            public new event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Replacing the collection raises PropertyChanged("Items"). In the editor this rebinds
            /// the list and pushes the value to the endpoint.
            /// </summary>
            public new ObservableCollection<BytesItem> Items { get => items; set { items = value; OnPropertyChanged("Items"); } }
            public bool IsReadOnly { get; set; } = false;
            public bool IsFixedSize { get; set; } = false;
            /// <summary>
            /// Keys and Values build new lists on each call, so they do not follow later changes.
            /// </summary>
            public ICollection Keys => Items.Select(x => x.Name).ToList();
            public ICollection Values => Items.Select(x => x.Value).ToList();
            public int Count => Items.Count;
            /// <summary>
            /// SyncRoot, IsSynchronized and CopyTo throw NotSupportedException, so the dictionary
            /// view offers no synchronization and no array copy.
            /// </summary>
            public object SyncRoot => throw new NotSupportedException();
            public bool IsSynchronized => throw new NotSupportedException();
            /// <summary>
            ///  BitsLengt 总和占据字节的长度
            /// </summary>
            public int BytesLength { 
                // Besides returning the byte count, the getter rewrites every field's BitIndex and
                // ByteIndex, so reading it also refreshes the layout. Fields are packed from bit 7
                // of byte 0 onward, and a field starts at the sum of the earlier widths. Example:
                // widths 3, 6 and 1 start at stream bits 0, 3 and 9. That gives BitIndex 7, 4 and
                // 6 and ByteIndex 0, 0 and 1.
                get { 
                    int nextBitIndex = 7;  //默认从偏移7开始
                    int bitLengthSum = 0;
                    int nextbyteIndex = 0;
                    foreach (BytesItem item in Items)
                    {
                        item.BitIndex = nextBitIndex - bitLengthSum % 8;
                        bitLengthSum += item.BitsLength; 
                        item.ByteIndex = nextbyteIndex / 8;
                        nextbyteIndex += item.BitsLength;
                    }
                    // Rounds up, so a partial last byte counts as a whole one. The 10 bits of the
                    // example give 2, and no fields or all-zero widths give 0.
                    int bytesLength = bitLengthSum / 8;
                    if(bitLengthSum % 8!=0) return bytesLength+1;
                    else return bytesLength;
                } 
            }
            /// <summary>
            /// Every instance gets a fresh ID and is added to Global's registry, including those
            /// made by Clone and by the editor's field initializer.
            /// </summary>
            public BytesItems()
            {
                this.ID = Global.Instance.GetId();
                Global.Instance.BytesItemsAdd(this);
            }
            public void OnPropertyChanged([CallerMemberName] string? propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            /// <summary>
            /// Compares each Name with key.ToString(), so a null key throws at ToString.
            /// </summary>
            public bool Contains(object key)
            {
                var keyStr = key.ToString();
                return Items.Where(x => x.Name== keyStr).Count() > 0;
            }
            /// <summary>
            /// Makes a deep copy. Each non-null field is cloned through BytesItem.Clone and added
            /// with Add, which reparents the copy, and any nested collection it holds, to the new
            /// collection. The new collection's own Parent stays null.
            /// </summary>
            public EditableItemsControl Clone()
            {
                BytesItems bs = new BytesItems();
                foreach (BytesItem temp in Items)
                {
                    if (temp == null) continue;
                    var item = temp.Clone();
                    bs.Add(item);
                }
                return bs;
            }

            /// <summary>
            /// Unnamed fields and nested collections are left out; names and values are URL-encoded.
            /// Example: fields a=1 and b with a null value give "a=1&amp;b=".
            /// </summary>
            public string ToFormData()
            {
                string result = "";
                List<string> temps= new List<string>();
                foreach (var item in Items)
                {
                    if (String.IsNullOrWhiteSpace(item.Name)) continue;
                    EditableItemsControl control = item.Value as EditableItemsControl;
                    if (control != null) continue;
                    temps.Add(string.Format("{0}={1}", System.Web.HttpUtility.UrlEncode(item.Name), System.Web.HttpUtility.UrlEncode(item.Value?.ToString())));
                }
                // When no field qualifies, the result is an empty string.
                result = String.Join("&", temps);
                return result;
            }
            /// <summary>
            /// Builds one JSON property per named field, in field order. Nested
            /// EditableItemsControl values recurse through their own ToJson, and other values go
            /// through JProperty's object constructor. JObject.Add throws when a property name is
            /// already present, so duplicate field names make the call fail.
            /// </summary>
            public Newtonsoft.Json.Linq.JToken ToJson()
            {
                Newtonsoft.Json.Linq.JObject json = new Newtonsoft.Json.Linq.JObject();
                foreach (var item in Items)
                {
                    if (String.IsNullOrWhiteSpace(item.Name)) continue;
                    EditableItemsControl control = item.Value as EditableItemsControl;
                    if (control != null)
                    { 
                        json.Add(new Newtonsoft.Json.Linq.JProperty(item.Name, control.ToJson()));
                    }
                    else
                    {
                        json.Add(new Newtonsoft.Json.Linq.JProperty(item.Name, item.Value));
                    }
                }
                return json;
            }

            /// <summary>
            /// Adds a blank field owned by this collection, with a null Value and width 0.
            /// </summary>
            public void Add()
            {
                Items.Add(new BytesItem { Parent=this });
            }
            /// <summary>
            /// Sets Parent on both the field and any nested collection in its Value. Width changes
            /// can then reach ChangeBitsOffset, and IterationParent can climb out of nested data.
            /// </summary>
            public void Add(BytesItem item)
            {
                EditableItemsControl control = item.Value as EditableItemsControl;
                if (control != null)
                {
                    control.Parent = this;
                }
                item.Parent = this;
                Items.Add(item);
            }
            /// <summary>
            /// A dictionary-style add: the key's string form becomes the field Name, with no check
            /// for an existing field of that name.
            /// </summary>
            public void Add(object key, object value)
            { 
                EditableItemsControl control = value as EditableItemsControl;
                if (control != null)
                {
                    control.Parent = this;
                }
                Items.Add(new BytesItem { Name =key.ToString(), Value=value, Parent=this});
            }
            public void Clear()
            { 
                Items.Clear();
            }
            /// <summary>
            /// IDictionary enumeration yields DictionaryEntry pairs of Name and Value, taken from a
            /// snapshot. The non-generic IEnumerable.GetEnumerator below yields the BytesItem
            /// objects themselves, so the element type depends on which interface is used to
            /// enumerate.
            /// </summary>
            public System.Collections.IDictionaryEnumerator GetEnumerator()
            { return new SimpleDictionaryEnumerator(this); }

            /// <summary>
            /// Accepts either a BytesItem instance, which is removed by reference, or a key that is
            /// compared with each Name. Only the first name match is removed, an unknown key is
            /// ignored, and a null key throws at ToString.
            /// </summary>
            public void Remove(object key)
            { 
                if(Items.Contains(key)) Items.Remove(key as BytesItem);
                else
                {
                    BytesItem? item = Items.Where(x => x.Name == key.ToString()).FirstOrDefault();
                    if (item != null) Items.Remove(item);
                }
            }

            public void CopyTo(Array array, int index)
            {
                throw new NotSupportedException();
            }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            { return Items.GetEnumerator(); }

            /// <summary>
            /// Returns null for a null or unknown key, so a missing field looks the same as one
            /// whose Value is null.
            /// </summary>
            public object this[object key]
            {
                get
                {
                    if (key == null) return null;
                    BytesItem? temp = Items.Where(x => x.Name == key.ToString()).FirstOrDefault();
                    return temp == null ? null : temp.Value;
                }
                // Only updates an existing field; an unknown key is ignored rather than added.
                // Assigning through Value revalidates the field, and a nested collection is
                // reparented to this one.
                set
                {
                    if (key == null) return;
                    BytesItem? item = Items.Where(x => x.Name == key.ToString()).FirstOrDefault();
                    if (item != null)
                    {
                        item.Value = value;
                        EditableItemsControl control = item.Value as EditableItemsControl;
                        if (control != null)
                        {
                            control.Parent = this;
                        }
                    }
                }
            }
            /// <summary>
            /// Recurses to the root first, so PropertyChanged("Items") fires on the outermost
            /// container before the inner ones and ends with the argument itself. On a collection
            /// that an editor watches, that notification pushes the collection to the endpoint.
            /// </summary>
            public void IterationParent(EditableItemsControl bytesItems)
            {
                if (bytesItems.Parent != null) IterationParent(bytesItems.Parent);
                bytesItems.OnPropertyChanged("Items");
            }
            /// <summary>
            /// Uses the same packing as the BytesLength getter but returns no byte count;
            /// BytesItem.BitsLength runs it whenever a width changes. ByteIndex is assigned before
            /// BitIndex because the BitIndex setter rebuilds BitIndexStr from the current
            /// byteIndex. Example: with widths 5 and 4, the second field gets ByteIndex 0 and
            /// BitIndex 2, shown as "Byte0.Bit2".
            /// </summary>
            public void ChangeBitsOffset()
            { 
                int pos = 0;
                int bitIndex = 7;
                foreach (var item in Items)
                {
                    item.ByteIndex = pos / 8;  
                    item.BitIndex = bitIndex - pos % 8;  
                    pos += item.BitsLength;
                }
            }
            /// <summary>
            /// Decodes a byte list into field values, the inverse of GetBytes. The first step
            /// expands the first BytesLength bytes into single bits. Bytes beyond the layout are
            /// ignored, and missing bytes just shorten the bit list. BytesLength is read again on
            /// each pass of the loop, which recomputes the layout each time.
            /// </summary>
            public int ParseBytes(List<byte> bytes)
            {
                List<byte> bytesLength = new List<byte>();
                for (int i = 0; i < BytesLength; i++)
                {
                    if (i < bytes.Count)
                    {
                        var temp = bytes[i];
                        // Starting with j = 0 takes bit 7 first, so the bit list keeps wire order:
                        // 0xB4 becomes 1,0,1,1,0,1,0,0.
                        for (int j = 0; j < 8; j++)
                        {
                            //将int中的每一位取出来 
                            byte flag = (byte)((temp & (0x1 << (7-j))) >> (7-j) & 0x1);
                            bytesLength.Add(flag);
                        }
                    }
                }
                // The second step walks the fields in order with a running bit offset. Each field
                // reads BitsLength bits and assembles them big-endian. Example: for 0xB4, widths 3
                // and 5 read 101 = 5 and 10100 = 20.
                int start = 0;
                int length = 0;
                List<BytesItem> itemList = Items.ToList();
                foreach (BytesItem item in itemList)
                {
                    length = item.BitsLength;
                    // A zero-width field uses no bits and keeps its Value.
                    if (length == 0) continue;
                    // A field that would run past the available bits keeps its old Value. start
                    // still advances, so every later field is skipped as well.
                    if (start < bytesLength.Count && (start + length) <= bytesLength.Count)
                    {
                        List<byte> valueTemp = bytesLength.GetRange(start,length);
                        // The result type follows the width: a single bit is stored as a byte, up
                        // to 8 bits as a byte, then UInt16, UInt32 or UInt64. The Value setter's
                        // DetectValueValid therefore sees an unsigned type that fits the width.
                        if (item.BitsLength <= 1)
                        {
                            item.Value = valueTemp[0];
                        }
                        else if (item.BitsLength <= 8)
                        {
                            byte temp = 0;
                            for (int i = 0; i < length; i++)
                            {
                                temp |= (byte)( valueTemp[i] << (length-1-i));
                            }
                            item.Value = temp;
                        }
                        else if (item.BitsLength <= 16)
                        {
                           UInt16 temp = 0;
                            for (int i = 0; i < length; i++)
                                temp |= (UInt16)(valueTemp[i] << (length - 1 - i));
                            item.Value = temp;
                        }
                        else if (item.BitsLength <= 32)
                        {
                            UInt32 temp = 0;
                            for (int i = 0; i < length; i++)
                                temp |= (UInt32)valueTemp[i] << (length - 1 - i);
                            item.Value = temp;
                        }
                        else if (item.BitsLength <= 64)
                        {
                            UInt64 temp = 0;
                            for (int i = 0; i < length; i++)
                                temp |= (UInt64)valueTemp[i] << (length - 1 - i);
                            item.Value = temp;
                        }
                    }
                    start += length;
                }
                // Returns the layout's byte count even when fewer bytes were supplied.
                return BytesLength;
            }
            /// <summary>
            /// Encodes the fields into bytes, the inverse of ParseBytes. Each field contributes
            /// exactly BitsLength bits taken from DetectValueValid's output, which is already
            /// masked to that width. DetectValueValid's true/false result is ignored, so an
            /// out-of-range value is cut to its low bits rather than rejected. A value that cannot
            /// be read, or that makes Convert.ToUInt64 throw, is written as zeros.
            /// </summary>
            public List<byte> GetBytes()
            {
                List<byte> result = new List<byte>();
                List<byte> bytesList = new List<byte>();
                List<BytesItem> itemList = Items.ToList();
                foreach (var item in itemList)
                {
                    int length = item.BitsLength;
                    ulong value = 0;
                    try
                    {
                        item.DetectValueValid(out object outVal);
                        value = Convert.ToUInt64(outVal);
                    }
                    catch { }

                    ulong mask = 0x1;
                    List<byte> vlist = new List<byte>();
                    // Bits are collected from the least significant upward and then reversed, so
                    // each field lands most significant bit first. Example: width 3 with value 5
                    // gives 1,0,1.
                    for (int i = 0; i < length; i++)
                    {
                        vlist.Add((byte)((value & (mask << i)) >> i));
                    }
                    vlist.Reverse();   //反向
                    bytesList.AddRange(vlist);
                }
                // Rounds up to whole bytes. Stream bit k goes to byte k/8 at bit 7 - k%8, and the
                // unused low bits of a final partial byte stay 0. Example: values 5 and 20 at
                // widths 3 and 5 give 0xB4, and a lone 4-bit field with value 3 gives 0x30.
                int byteCount = bytesList.Count / 8;
                if (bytesList.Count % 8 != 0) byteCount++;
                for (int i = 0; i < byteCount; i++)
                {
                    byte temp = 0;
                    for (byte j = 0; j < 8; j++)
                    {
                        if (i * 8 + j < bytesList.Count)
                        {
                            var item = bytesList[(int)(i * 8 + j)];
                            var c = (byte)(item << (7 - j));
                            temp |= c;
                        }
                    }
                    result.Add(temp);
                }
                return result;
            }

            /// <summary>
            /// Enumerates a copy of the Name/Value pairs taken at creation, so later changes to the
            /// collection are not seen. The index starts at -1, so Current, Key and Value throw
            /// InvalidOperationException until MoveNext first returns true. Reset returns to that
            /// starting state.
            /// </summary>
            private class SimpleDictionaryEnumerator : System.Collections.IDictionaryEnumerator
            {
                private System.Collections.DictionaryEntry[] items;
                private int index = -1;

                public SimpleDictionaryEnumerator(BytesItems sd)
                {
                    items = new System.Collections.DictionaryEntry[sd.Count];

                    for (int i = 0; i < sd.Count; i++)
                    {
                        items[i].Key = sd.Items[i].Name;
                        items[i].Value = sd.Items[i].Value;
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
                /// <summary>
                /// Casts Current, so it throws in the same cases.
                /// </summary>
                public System.Collections.DictionaryEntry Entry
                {
                    get { return (System.Collections.DictionaryEntry)Current; }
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

                /// <summary>
                /// At the end, MoveNext returns false without moving, so the last entry stays
                /// readable. For an empty collection the index stays -1 and every read throws.
                /// </summary>
                public bool MoveNext()
                {
                    if (index < items.Length - 1) { index++; return true; }
                    else return false;
                }
                private void ValidateIndex()
                {  // How Hashtable does it.
                    if (index < 0 || index >= items.Length)
                        throw new System.InvalidOperationException("Enumerator is before or after the collection.");
                }
                public void Reset() { index = -1; }



            }
        }
        /// <summary>
        /// One field of the layout: a name, a width, a value of any type checked against that
        /// width, free-text Addition, an Action flag that the editor treats as a lock on text
        /// edits, and a computed position. Each property raises PropertyChanged so the bound list
        /// row updates.
        /// </summary>
        public class BytesItem : INotifyPropertyChanged
        {
            /// <summary>
            /// The owning collection, set by BytesItems.Add. Width changes re-lay out the sibling
            /// fields only when this is a BytesItems.
            /// </summary>
            public  EditableItemsControl Parent { get; set; }
            /// <summary>
            /// Shared brushes for the valid and the invalid border state; the Value setter chooses
            /// between them.
            /// </summary>
            private static System.Windows.Media.Brush borderBrushValid = BradeZo.Viewer.View.CoreHelper.ToBrush("#00000000");
            private static System.Windows.Media.Brush borderBrushInvalid = BradeZo.Viewer.View.CoreHelper.ToBrush("#20f02000");
            private System.Windows.Media.Brush borderBrush = borderBrushValid;
            private bool action = false;
            private object? _value = null;
            private string? name = null;
            private int bitsLength = 0;
            private int bitIndex = 7;
            private String bitIndexStr = "";
            private int byteIndex = 0;
            private String addition = "";


            public event PropertyChangedEventHandler PropertyChanged;
            public System.Windows.Media.Brush BorderBrush { get => borderBrush; set { borderBrush = value; OnPropertyChanged("BorderBrush"); } }
            public bool Action { get => action; set { action = value; OnPropertyChanged("Action"); } }
            /// <summary>
            /// Storing a value revalidates it against the current BitsLength and switches
            /// BorderBrush before raising PropertyChanged("Value"). A later change of BitsLength
            /// does not revalidate.
            /// </summary>
            public object? Value
            {
                get => _value;
                set
                {
                    _value = value; 
                    object outVal;
                    if(DetectValueValid(out outVal)) BorderBrush = borderBrushValid;
                    else BorderBrush = borderBrushInvalid;
                    this.OnPropertyChanged("Value");
                }
            }
            public string? Name { get => name; set { name = value; OnPropertyChanged("Name"); } }
            /// <summary>
            /// Widths above 64 are clamped to 64, the size of the UInt64 the encoders use, and
            /// there is no lower bound. The parent's ChangeBitsOffset then recomputes every
            /// position, since a changed width shifts all later fields.
            /// </summary>
            public int BitsLength
            {
                get => bitsLength; set
                {
                    bitsLength = value;
                    if (bitsLength > 64) bitsLength = 64;
                    if (Parent != null && Parent is BytesItems parent)
                    {
                        parent.ChangeBitsOffset();
                    }
                    OnPropertyChanged("BitsLength");
                }
            }
            /// <summary>
            /// Assigning BitIndexStr with a dummy value makes it rebuild the display text and raise
            /// its own notification.
            /// </summary>
            public int BitIndex { get => bitIndex; set { bitIndex = value; BitIndexStr = ""; OnPropertyChanged("BitIndex"); } }
            /// <summary>
            /// Ignores the assigned value and formats the text from byteIndex and bitIndex; for
            /// example, ByteIndex 1 and BitIndex 6 give "Byte1.Bit6". Setting ByteIndex alone does
            /// not refresh this text.
            /// </summary>
            public String BitIndexStr { get => bitIndexStr; set { String temp = string.Format("Byte{0}.Bit{1}", byteIndex, bitIndex); bitIndexStr = temp; OnPropertyChanged("BitIndexStr"); } }
            public int ByteIndex { get => byteIndex; set { byteIndex = value; OnPropertyChanged("ByteIndex"); } }
            public String Addition { get => addition; set { addition = value; OnPropertyChanged("Addition"); } }

            public BytesItem() 
            { 
            }
            /// <summary>
            /// A nested EditableItemsControl is cloned and the copy gets the source's Parent. Any
            /// other value is shared, so a reference-type value stays shared between original and
            /// clone. The clone's own Parent is left unset, which means setting BitsLength here
            /// re-lays out nothing; BytesItems.Add sets that Parent.
            /// </summary>
            public BytesItem Clone()
            {
                var temp = new BytesItem();
                var sourceControl = Value as EditableItemsControl;
                if (sourceControl != null)
                {
                    temp.Value = sourceControl.Clone();
                    var copyControl = temp.Value as EditableItemsControl;
                    if (copyControl != null)
                    {
                        copyControl.Parent = sourceControl.Parent;
                    }
                }
                else
                {          
                    if(Value==null) temp.Value = null;
                    else  temp.Value = Value;
                }
                temp.Name = Name;
                temp.Addition = Addition;
                temp.Action = Action;
                temp.BitsLength = BitsLength;
                return temp;
            }

            public void OnPropertyChanged([CallerMemberName] string? propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            /// <summary>
            /// True only for a non-empty string of hex digits, with no prefix or sign.
            /// </summary>
            public bool IsIntegerAndX16(string value)
            {
                if (value == "") return false;
                if (value == null) return false;
                string pattern = @"^[0-9A-Fa-f]*$";
                return System.Text.RegularExpressions.Regex.IsMatch(value, pattern);
            }
            /// <summary>
            /// True only for a non-empty string of decimal digits; signs, spaces and separators
            /// fail.
            /// </summary>
            public bool IsInteger(string value)
            {
                if (value == "") return false;
                if (value == null) return false;
                string pattern = @"^[0-9]*$";
                return System.Text.RegularExpressions.Regex.IsMatch(value, pattern);
            }
            /// <summary>
            /// Builds a mask of the low BitsLength bits: width 5 gives 0x1F, 0 gives 0 and 64 gives
            /// all ones.
            /// </summary>
            public ulong CalcMask()
            {
                ulong temp = 0;  //保留bit位 从低位到高位
                ulong pow = 0x1;
                for (int i = 0; i < BitsLength; i++)
                {
                    pow = 0x1;
                    temp |= pow << i;
                }
                return temp;
            }
            /// <summary>
            /// Reports whether Value fits in BitsLength unsigned bits, and outputs the value masked
            /// to that width even when the result is false. outValue stays 0 when Value is null,
            /// BitsLength is 0 or the text cannot be read. j equals CalcMask(), the largest value
            /// the width allows.
            /// </summary>
            public bool DetectValueValid(out object outValue)
            {
                outValue = 0;
                if (Value == null) return false;
                if (BitsLength == 0) return false;
                ulong j = 0;
                for (int i = 0; i < BitsLength; i++)
                {
                    j |= 0x1UL << i;
                }
                ulong result = 0;
                ulong mask = CalcMask();
                // A bool always passes, as 1 or 0. Unsigned integers keep their type, are masked,
                // and fail when larger than the width allows. Signed integers are reinterpreted as
                // unsigned, so any negative value fails at widths below 64; for example, Int32 -1
                // at width 8 outputs 255 and returns false.
                if (Value is bool valueBool) { if(valueBool) result = 0x1;  else result = 0x0; outValue = result; }
                else if (Value is byte valueByte) { outValue = (byte)(valueByte & mask); if (valueByte > j) return false; }
                else if (Value is UInt16 valueUInt16) { outValue = (UInt16)(valueUInt16 & mask); if (valueUInt16 > j) return false; }
                else if (Value is UInt32 valueUInt32) { outValue = (UInt32)(valueUInt32 & mask); if (valueUInt32 > j) return false; }
                else if (Value is UInt64 valueUInt64) { outValue = valueUInt64 & mask; if (valueUInt64 > j) return false; }
                else if (Value is Int16 valueInt16) { outValue = (Int16)((UInt16)valueInt16 & mask); if ((ulong)valueInt16 > j) return false; }
                else if (Value is Int32 valueInt32) { outValue = (Int32)((UInt32)valueInt32 & mask); if ((ulong)valueInt32 > j) return false; }
                else if (Value is Int64 valueInt64) { outValue = valueInt64 & (long)mask; if ((UInt64)valueInt64 > j) return false; }
                else
                {
                    // Any other type is judged by its text. "true" or "false" in any case passes
                    // as 1 or 0, "null" fails, decimal digits parse as UInt64, and a lowercase
                    // "0x" prefix before hex digits parses as hexadecimal. At width 4, "0x1F"
                    // outputs 15 and returns false, while "12" returns true. Text too long for
                    // UInt64 makes Convert throw; the throw is caught and the check returns false.
                    string? sValue = "";

                    if (Value is not string)
                    {
                        sValue = Value?.ToString();
                    }
                    else
                    {
                        sValue = (Value as string);
                    }
                    if (sValue!.ToUpper() == "TRUE") { outValue = 1; return true; }
                    else if (sValue.ToUpper()=="FALSE") { outValue = 0; return true; }
                    if (sValue!.ToUpper()=="NULL") return false; 
                    if (IsInteger(sValue))
                    { 
                        try
                        {
                            var temp = Convert.ToUInt64(sValue);
                            outValue = temp & mask;
                            if (temp > j) return false; return true;
                        }
                        catch { }
                    }
                    else if (sValue.StartsWith("0x") && IsIntegerAndX16(sValue.Substring(2)))
                    {
                        try
                        {
                            var temp = Convert.ToUInt64(sValue.Substring(2), 16);
                            outValue = temp & mask;
                            if (temp > j) return false; return true;
                        }
                        catch { }
                    }
                    return false;
                }
                return true;
            }
        }
    }
}
