/*
 * A WPF editor that shows an endpoint's value as an editable list of rows, each with a name, a
 * value, an addition text and an action flag. On construction the control takes the list from
 * Model.Editor.Value or keeps its own new one, and binds the ListView to the list's Items. After
 * each add, remove, clear, checkbox or text edit it passes the whole list back through
 * Model.EditorValueInput. FramesItems is that list: it registers itself with Global when built,
 * can be read as a name-keyed dictionary, and turns its rows into JSON, URL-encoded form data or a
 * byte sequence taken from nested byte and frame lists. Unloading unhooks the control and removes
 * the list from Global.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Converter;
using BradeZo.UControl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BradeZo.Dispatch.LowCode.Editor;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
	public partial class EditorEditableFramesBox : UserControl,INotifyPropertyChanged, IEditor
	{
		
		public void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
		    if (PropertyChanged != null)
		    {
		        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		    }
		}
		public event PropertyChangedEventHandler PropertyChanged;
		public Endpoint Model{ get; set; }
		
		
		/// <summary>
		/// Starts as a new list, which registers itself with Global in its constructor; Init
		/// replaces it with the endpoint's value when there is one.
		/// </summary>
		FramesItems Items = new FramesItems();
		
		
		public EditorEditableFramesBox(Endpoint endpoint)
		{
			// InitializeComponent has to run before Init, because Init binds the named elements
			// that it creates.
			InitializeComponent();
			this.Model = endpoint;
			Init();
		}
		
		
		public void Init()
		{
			if(Model.Editor.Value != null) Items = Model.Editor.Value as FramesItems;
			// Each binding reads LockFlag from the endpoint's parent and inverts it, so a locked
			// parent disables the list and the three buttons together.
			listView.SetBinding(UIElement.IsEnabledProperty, new Binding("LockFlag") { Source = Model.Parent, Mode = BindingMode.OneWay, Converter = XConverter.BooleanInvertConverter });
			AddListBtn.SetBinding(UIElement.IsEnabledProperty, new Binding("LockFlag") { Source = Model.Parent, Mode = BindingMode.OneWay, Converter = XConverter.BooleanInvertConverter });
			RemoveBtn.SetBinding(UIElement.IsEnabledProperty, new Binding("LockFlag") { Source = Model.Parent, Mode = BindingMode.OneWay, Converter = XConverter.BooleanInvertConverter });
			ClearBtn.SetBinding(UIElement.IsEnabledProperty, new Binding("LockFlag") { Source = Model.Parent, Mode = BindingMode.OneWay, Converter = XConverter.BooleanInvertConverter });
			// The endpoint keeps a reference to this view until UserControl_Unloaded sets it back
			// to null.
			Model.EditorView = this;
			// The binding follows the FramesItems object's Items property, so if the setter
			// assigns a new collection it raises "Items" and the list view picks up the new
			// collection.
			listView.SetBinding(ListView.ItemsSourceProperty, new Binding("Items") { Source = Items, Mode = BindingMode.OneWay});
			// This fires only for PropertyChanged on the list object itself (the Items setter or
			// IterationParent), not for row edits; the handlers below report row edits themselves.
			Items.PropertyChanged += Items_PropertyChanged;
			// A fresh endpoint starts with one blank row; adding it raises no list-level
			// PropertyChanged, so the model hears of it only at the first edit.
			if(Model.Editor.Value == null) Items.Add(new FramesItem(){Value=""});
		}
		
		
		private void Items_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Model.EditorValueInput(Items);
		}
		
		
		private void AddListClick(object sender, System.Windows.RoutedEventArgs e)
		{
			Items.Add(new FramesItem(){Value=""});
			Model.EditorValueInput(Items);
		}
		private void RemoveClick(object sender, System.Windows.RoutedEventArgs e)
		{
			// Only the selected row is removed; with nothing selected the click does nothing.
			FramesItem i = listView.SelectedItem as FramesItem;
			if(i == null) return;
			Items.Remove(i);
			Model.EditorValueInput(Items);
		}
		private void ClearClick(object sender, System.Windows.RoutedEventArgs e)
		{
			Items.Clear();
			Model.EditorValueInput(Items);
		}

		private void CollapsedClick(object sender, System.Windows.RoutedEventArgs e)
		{
			listView.Visibility = System.Windows.Visibility.Collapsed;
			// Hiding the list alone would leave row 0's space in place, so its height is also set
			// to zero; VisibleClick sets it back to Auto.
			MainGrid.RowDefinitions[0].Height = new System.Windows.GridLength(0);
		}

		private void VisibleClick(object sender, System.Windows.RoutedEventArgs e)
		{
			listView.Visibility = System.Windows.Visibility.Visible;
			MainGrid.RowDefinitions[0].Height = System.Windows.GridLength.Auto;
		}

		private void TextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			// Walks up the visual tree from the focused box to its ListBoxItem and flips that
			// item's selection, which is how a row gets picked for RemoveClick.
			var tb = sender as TextBox;
			DependencyObject parent = tb;
			if(!(parent is ListBoxItem))
			{
				while (!(parent is ListBoxItem))
					parent = VisualTreeHelper.GetParent(parent);
			}
			var listboxitem = ((ListBoxItem)parent);
			listboxitem.IsSelected = !(listboxitem.IsSelected);
		}

		private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
		}

		private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Undoes the links made in Init and the constructor, so the endpoint, the handler and
			// the Global registry no longer refer to this view's list.
			this.Model.EditorView = null;
			Items.PropertyChanged -= Items_PropertyChanged;
			Global.Instance.FramesItemsRemove(Items);
		}


		#region 类
		
		public class FramesItems : INotifyPropertyChanged, IDictionary, ICollection, System.Collections.IEnumerable,EditableItemsControl
		{
			/// <summary>
			/// Set from Global.Instance.GetId in the constructor, so -1 is seen only while
			/// construction runs.
			/// </summary>
			public long ID { get; set; } = -1;
			/// <summary>
			/// Set by the enclosing list when this one is stored as a row value; IterationParent
			/// follows it upward.
			/// </summary>
			public EditableItemsControl Parent { get; set; } = null;
			
			private ObservableCollection<FramesItem> items = new ObservableCollection<FramesItem>();
			public bool IsReadOnly { get; set; } = false;
			public bool IsFixedSize { get; set; } = false;

			public FramesItems()
			{
				ID = Global.Instance.GetId();
				Global.Instance.FramesItemsAdd(this);
			}
			
			public void OnPropertyChanged([CallerMemberName] string propertyName = "")
			{
			    if (PropertyChanged != null)
			    {
			        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			    }
			}
			
		    public event PropertyChangedEventHandler PropertyChanged;
		    public ObservableCollection<FramesItem> Items
		    {
				get => items;
				set
				{
				    items = value;
				    OnPropertyChanged("Items");
				}
		    }
			
			/// <summary>
			/// Matches by row name against key.ToString(), so key must not be null; true if any row
			/// has that name.
			/// </summary>
			public bool Contains(object key)
			{
				string keyStr = key.ToString();
				return Items.Where(x => x.Name == keyStr).Count() > 0;
			}

			/// <summary>
			/// Nested lists are cloned recursively and plain values are shared; null rows are
			/// skipped. The clone is a new list with its own ID and Global registration, and Add
			/// makes it the Parent of each copied row.
			/// </summary>
			public EditableItemsControl Clone()
			{
				FramesItems clone = new FramesItems();
				foreach (var item in Items)
				{
					if(item == null) continue;
					FramesItem fi = item.Clone();
					clone.Add(fi);
				}
				return clone;
			}
			
			
			/// <summary>
			/// Unnamed rows and nested groups are left out, and names and values are URL-encoded
			/// from their ToString. For example, rows a=1 and b=null give "a=1&amp;b=".
			/// </summary>
			public string ToFormData()
			{
				string str = "";
				List<string> kvs = new List<string>();
				foreach (var item in Items)
				{
					if(string.IsNullOrWhiteSpace(item.Name)) continue; 
					EditableItemsControl itemEditableItemsControl = item.Value as EditableItemsControl;
					if (itemEditableItemsControl != null)
					{
						//edic 中 跳过 各种子集合
						continue;
					}
					kvs.Add(string.Format("{0}={1}",System.Web.HttpUtility.UrlEncode(item.Name),System.Web.HttpUtility.UrlEncode(item.Value?.ToString())));
				}
				str = string.Join("&",kvs);
				return str;
			}
			
			/// <summary>
			/// Unnamed rows are skipped and nested lists become nested JSON objects. JObject.Add
			/// throws if two rows share a name, so names must be unique for this to succeed.
			/// </summary>
			public Newtonsoft.Json.Linq.JToken ToJson()
			{
				JObject obj = new JObject();
				foreach (var item in Items)
				{
					if(string.IsNullOrWhiteSpace(item.Name)) continue; 
					EditableItemsControl itemEditableItemsControl = item.Value as EditableItemsControl;
					if (itemEditableItemsControl != null)
					{
						obj.Add(new JProperty(item.Name,itemEditableItemsControl.ToJson()));
					}
					else
					{
						obj.Add(new JProperty(item.Name,item.Value));
					}
				}
				return obj;
			}



			// IEnumerable
			
			public IDictionaryEnumerator GetEnumerator()
			{
				return new SimpleDictionaryEnumerator(this);
			}


		    
			public void Add()
			{
				Items.Add(new FramesItem(){ Parent = this});
			}
			/// <summary>
			/// Setting Parent on the row and on any nested list lets IterationParent walk from a
			/// nested list up to the root.
			/// </summary>
			public void Add(FramesItem item)
			{
				EditableItemsControl parent = item.Value as EditableItemsControl;
				if(parent != null)
				{
					parent.Parent = this;
				}
				item.Parent = this;
				Items.Add(item);
			}
			
			public void Add(object key, object value)
			{
				EditableItemsControl parent = value as EditableItemsControl;
				if(parent != null)
				{
					parent.Parent = this;
				}
				Items.Add(new FramesItem(){ Name=key.ToString(),Value=value,Parent = this});
			}

			public void Clear()
			{
				Items.Clear();
			}

			/// <summary>
			/// Takes either a row object or a name; by name, only the first row with that name is
			/// removed.
			/// </summary>
			public void Remove(object key)
			{
				if (Items.Contains<object>(key))
				{
					Items.Remove(key as FramesItem);
				}
				else
				{
					var item = Items.Where(x => x.Name == key.ToString()).FirstOrDefault();
					if(item != null) Items.Remove(item);
				}
			}
			
			public void CopyTo(System.Array array, int index)
			{
				throw new NotSupportedException();
			}
			
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return Items.GetEnumerator();
			}
			
			/// <summary>
			/// Keys and Values are new lists built on each read, so later changes to the rows don't
			/// show in them.
			/// </summary>
			public ICollection Keys => Items.Select(x => x.Name).ToList();
			
			public ICollection Values => Items.Select(x => x.Value).ToList();
			
			public int Count => Items.Count; 

			public object SyncRoot => throw new NotSupportedException();

			public bool IsSynchronized => throw new NotSupportedException();
			/// <summary>
			/// Lookups return the first row with the matching name, or null for a null key or no
			/// match. The setter only changes an existing row, never adds one, and re-parents a
			/// nested list value.
			/// </summary>
			public object this[object key]
			{
				get{
					if(key == null) return null;
					var item = Items.Where(x => x.Name == key.ToString()).FirstOrDefault();
					if(item == null) return null;
					else return item.Value;
				}
				set
				{
					if(key == null) return;
					var item = Items.Where(x => x.Name == key.ToString()).FirstOrDefault();
					if(item != null){
						item.Value = value;
						EditableItemsControl parent = item.Value as EditableItemsControl;
						if(parent != null)
						{
							parent.Parent = this;
						}
					}
				}
			}
			
			/// <summary>
			/// Recurses to the root before raising, so events run from the top down. For root A
			/// holding B holding C, a call on C raises "Items" on A, then B, then C.
			/// </summary>
			public void IterationParent(EditableItemsControl bytesItems)
			{
				if(bytesItems.Parent != null) IterationParent(bytesItems.Parent);
				bytesItems.OnPropertyChanged("Items");
			}
			
			
			/// <summary>
			/// Gives each byte-list row a running offset; other rows keep their ByteIndex and add
			/// nothing. For byte lists of lengths 4 and 2, they get ByteIndex 0 and 4.
			/// </summary>
			public void ChangeBytesOffset()
			{
				int byteIndex = 0 ;
				foreach(var item in Items)
				{
					var itemv = item.Value as EditorEditableBytesBox.BytesItems;
					if(itemv != null)
					{
						item.ByteIndex = byteIndex;
						byteIndex += itemv.BytesLength;
					}
				}
			}
			
			
			/// <summary>
			/// Each nested byte or frame list parses from the front of the remaining bytes and
			/// reports how many it used, and that many are dropped before the next row. With 10
			/// bytes, if the first uses 4, the second sees the last 6; the return value is the
			/// total used. Rows with any other value are skipped.
			/// </summary>
			public int ParseBytes(List<byte> bytes)
			{
				List<FramesItem> iterations = Items.ToList();
				// Works on a copy, so the caller's list is not shortened.
				List<byte> bufs = bytes.ToList();
				int totalLength = 0;
				foreach(FramesItem iteration in  iterations)
				{
					if(iteration.Value == null) continue;
					EditorEditableBytesBox.BytesItems bytesItems = iteration.Value as EditorEditableBytesBox.BytesItems;
					if(bytesItems != null)
					{
						int length = bytesItems.ParseBytes(bufs);
						totalLength += length;
						bufs = bufs.Skip(length).ToList();
					}
					else
					{
						FramesItems framesItems = iteration.Value as FramesItems;
						if(framesItems != null)
						{
							int length = framesItems.ParseBytes(bufs);
							totalLength += length;
							bufs = bufs.Skip(length).ToList();
						}
					}
				}
				return totalLength;
			}
			/// <summary>
			/// Joins the bytes of nested lists in row order, the same order ParseBytes reads them
			/// in; other values add nothing.
			/// </summary>
			public List<byte> GetBytes()
			{
				List<byte> bytes = new List<byte>();
				List<FramesItem> iterations = Items.ToList();
				foreach(FramesItem iteration in iterations)
				{
					if(iteration.Value == null) continue;
					EditorEditableBytesBox.BytesItems bytesItems = iteration.Value as EditorEditableBytesBox.BytesItems;
					if(bytesItems != null)
					{
						var list = bytesItems.GetBytes();
						bytes.AddRange(list);
					}
					else
					{
						FramesItems framesItems = iteration.Value as FramesItems;
						if(framesItems != null)
						{
							var list = framesItems.GetBytes();
							bytes.AddRange(list);
						}
					}
				}
				return bytes;
			}
			
			
			// IEnumerator
			private class SimpleDictionaryEnumerator : IDictionaryEnumerator
			{
				DictionaryEntry[] items;

				/// <summary>
				/// Starts before the first entry; the first MoveNext moves it to 0.
				/// </summary>
				int index = -1;

				public SimpleDictionaryEnumerator(FramesItems sd)
				{
					items = new DictionaryEntry[sd.Count];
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
					if (index < (items.Length - 1))
					{
						index++;
						return true;
					}
					return false;
				}

				private void ValidateIndex()
				{
					// Reading Current, Key or Value before the first MoveNext lands here and
					// throws.
					if (index < 0 ||
						!(index < items.Length))
						throw new InvalidOperationException("Enumerator is before or after the collection."); 
				}

				public void Reset()
				{
					index = -1;
				}
			}
			
		}
		
		
		
        /// <summary>
        /// One row of the list; each setter raises PropertyChanged with its own property name.
        /// </summary>
        public class FramesItem : INotifyPropertyChanged
        {
			// 父节点
			public EditableItemsControl Parent { get; set; }
        	
			/// <summary>
			/// While true, TextBox_LostFocus leaves the row's name, value and addition unchanged.
			/// </summary>
			bool action = false;
			object _value = null;
			string name = null;
			int byteIndex = 0;
			string addition = "";
			
			
			public FramesItem() { }
			/// <summary>
			/// A nested list value is cloned and its clone gets the original's Parent; Clone of the
			/// list then re-parents it through Add.
			/// </summary>
			public FramesItem Clone()
			{
				FramesItem fi = new FramesItem();
				
				// 值需要判断类型 集合 那就需要 集合类负责 加入Parent
				EditableItemsControl itemEditableItemsControl = Value as EditableItemsControl;
				if(itemEditableItemsControl != null )
				{
					fi.Value = itemEditableItemsControl.Clone();
					EditableItemsControl parent = fi.Value as EditableItemsControl;
					if(parent != null)
					{
						parent.Parent = itemEditableItemsControl.Parent;
					}
				}
				else
				{
					if(Value == null)   fi.Value = null; 
					else  fi.Value = Value;
				}
				
				fi.Name = Name; 
				fi.Addition = Addition;
				fi.Action = Action;
				return fi;
			}
			
			
			
			public void OnPropertyChanged([CallerMemberName] string propertyName = "")
			{
			    if (PropertyChanged != null)
			    {
			        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			    }
			}
			
		    public event PropertyChangedEventHandler PropertyChanged;
		    public bool Action
		    {
		        get => action;
		        set
		        {
		            action = value;
		            OnPropertyChanged("Action");
		        }
		    }
		    public object Value
		    {
		        get => _value;
		        set
		        {
		            _value = value;
		            OnPropertyChanged("Value");
		        }
		    }
		    public string Name
		    {
		        get => name;
		        set
		        {
		            name = value;
		            OnPropertyChanged("Name");
		        }
		    }
		    public int ByteIndex
		    {
		        get => byteIndex;
		        set
		        {
		            byteIndex = value;
		            OnPropertyChanged("ByteIndex");
		        }
		    }
		    public string Addition
		    {
		        get => addition;
		        set
		        {
		            addition = value;
		            OnPropertyChanged("Addition");
		        }
		    }
        }

		#endregion
		private void CBK_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			var cb = sender as CheckBox;
			DependencyObject parent = cb;
			// Finds the row behind the checkbox through its ListBoxItem's DataContext and copies
			// the check state into Action.
			while (!(parent is ListBoxItem))
				parent = VisualTreeHelper.GetParent(parent);
			var listboxitem = ((ListBoxItem)parent);
			
			FramesItem item = listboxitem.DataContext as FramesItem;
			item.Action = (bool)cb.IsChecked;
			Model.EditorValueInput(Items);
		}

		private void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			var tb = sender as TextBox;
			DependencyObject parent = tb;
			while (!(parent is ListBoxItem))
				parent = VisualTreeHelper.GetParent(parent);
			var listboxitem = ((ListBoxItem)parent);
			
			FramesItem item = listboxitem.DataContext as FramesItem;
			// The TextBox name selects which field gets the text; any other name changes nothing,
			// but the model is still given the list.
			string colName = tb.Name;
			if(colName == "TB_Name")
			{
				if(!item.Action) item.Name = tb.Text;
			}
			else if(colName == "TB_Value")
			{
				if(!item.Action) item.Value = tb.Text;
			}
			else if(colName == "TB_Addition")
			{
				if(!item.Action) item.Addition = tb.Text;
			}
			Model.EditorValueInput(Items);
		}
	}
}
