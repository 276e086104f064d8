/*
 * Edits a list of strings held by an Endpoint's editor and writes the whole list back with
 * Model.EditorValueInput after each add, remove or clear. Init picks the starting collection,
 * binds LB_Items to Items, registers as Model.EditorView and ties LB_Items and five buttons to the
 * parent's LockFlag. The button handlers change Items directly and push it themselves, since no
 * CollectionChanged handler is attached here.
 */
using BradeZo.UControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    /// <summary>
    /// EditorListBox.xaml 的交互逻辑
    /// </summary>
    public partial class EditorListBox : UserControl, INotifyPropertyChanged, IEditor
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
        /// Backing store for Items; Init overwrites it from the editor's Items and then, when
        /// present, from its Value.
        /// </summary>
        private ObservableCollection<string> items = new ObservableCollection<string>();
        /// <summary>
         /// 构造函数
         /// </summary>
         /// <param name="endpoint"></param>
        public EditorListBox(Endpoint endpoint)
        {
            InitializeComponent();
            Model = endpoint;
            Init();
        }
        /// <summary>
        /// Items
        /// </summary>
        public ObservableCollection<string> Items
        {
            get
            {
                return items;
            }
            // Raises PropertyChanged so LB_Items, bound after the first assignment in Init, moves
            // to any later replacement collection.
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
            // Editor.Items is the starting list; if it is not an ObservableCollection<string>, the
            // as cast leaves Items null unless a non-null Value replaces it below.
            Items = Model.Editor.Items as ObservableCollection<string>;
            LB_Items.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items")
            {
                Source = this,
                Mode = BindingMode.OneWay
            });
            // A stored Value takes priority over Editor.Items; because the binding already exists,
            // the setter's PropertyChanged moves LB_Items to this collection.
            if (Model.Editor.Value != null)
            {
                Items = Model.Editor.Value as ObservableCollection<string>;
                //设置值的时候可能为空，加这段兼容
                if (Items == null) Items = new ObservableCollection<string>();
            }
            Model.EditorView = this;
            // These bindings pass the parent's LockFlag through XConverter.BooleanInvertConverter
            // into IsEnabled of the list and of every button, including the collapse and expand
            // buttons.
            LB_Items.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter,
            });
            AddListBtn.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter,
            });
            RemoveBtn.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter,
            });
            ClearBtn.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter,
            });
            CollapsedBtn.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter,
            });
            VisibleBtn.SetBinding(IsEnabledProperty, new Binding("LockFlag")
            {
                Source = Model.Parent,
                Mode = BindingMode.OneWay,
                Converter = BradeZo.Converter.XConverter.BooleanInvertConverter,
            });
        }

        /// <summary>
        /// Ignores null or empty text; whitespace and duplicates are accepted, and TB_Item keeps
        /// its text after adding.
        /// </summary>
        private void AddListClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(TB_Item.Text))
            {
                Items.Add(TB_Item.Text);
                Model.EditorValueInput<ObservableCollection<string>>(Items);
            }
        }

        /// <summary>
        /// Remove deletes the first string equal to the selection, so with ["a","b","a"] and the
        /// last "a" selected, the one at index 0 is removed.
        /// </summary>
        private void RemoveClick(object sender, RoutedEventArgs e)
        {
            if (LB_Items.SelectedItem == null) return;
            Items.Remove(LB_Items.SelectedItem as string);
            Model.EditorValueInput<ObservableCollection<string>>(Items);
        }

        /// <summary>
        /// Clears and pushes only when the user answers Yes in the confirmation box.
        /// </summary>
        private void ClearClick(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("确认清空？", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Items.Clear();
                Model.EditorValueInput<ObservableCollection<string>>(Items);
            }
        }

        /// <summary>
        /// Hides both the list and the input box and zeroes MainGrid's first row; VisibleClick
        /// shows both again and sets that row to Auto.
        /// </summary>
        private void CollapsedClick(object sender, RoutedEventArgs e)
        {
            LB_Items.Visibility = System.Windows.Visibility.Collapsed;
            TB_Item.Visibility = System.Windows.Visibility.Collapsed;
            MainGrid.RowDefinitions[0].Height = new GridLength(0);
        }

        private void VisibleClick(object sender, RoutedEventArgs e)
        {
            LB_Items.Visibility = System.Windows.Visibility.Visible;
            TB_Item.Visibility = System.Windows.Visibility.Visible;
            MainGrid.RowDefinitions[0].Height = GridLength.Auto;
        }

        /// <summary>
        /// Only drops the view registration made in Init; no event subscriptions were made here to
        /// undo.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Model.EditorView = null;
        }
    }
}
