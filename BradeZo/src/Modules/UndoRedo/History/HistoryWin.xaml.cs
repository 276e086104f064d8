/*
 * Shows the undo history as a stack of Item rows, one row per step in
 * UnRedo.Instance.IntervalInfos, and keeps the rows in line with that collection while the control
 * is loaded. Loading rebuilds every row and then subscribes to collection changes and to changes
 * of Current; unloading removes both subscriptions. Mapping pairs each step with its row, so
 * removals and the current-step highlight can find a row by step reference.
 */
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BradeZo.Modules.UndoRedo.History
{
    /// <summary>
    /// HistoryWin.xaml 的交互逻辑
    /// </summary>
    public partial class HistoryWin : UserControl
    {
        /// <summary>
        /// Each pair is added and removed as a whole, so a found pair holds both a step and its
        /// row. Entries keep the order in which their rows were added.
        /// </summary>
        public List<(UnRedo.IntervalInfo, Item)> Mapping { get; set; } = new List<(UnRedo.IntervalInfo, Item)>();
        private readonly object _lock = new object();
        public HistoryWin()
        {
            InitializeComponent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UnRedo.Instance.IntervalInfos.CollectionChanged -= IntervalInfos_CollectionChanged;
            UnRedo.Instance.PropertyChanged -= Instance_PropertyChanged;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {

            Model.Global.Canvas.ConfigAreaClose();
        }

        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // Rows left from an earlier load are removed before the rebuild, so reloading does not
            // show each step twice.
            lock (_lock)
            {
                foreach (var m in Mapping)
                    StackList.Children.Remove(m.Item2);
                Mapping.Clear();
            }
            foreach (var item in UnRedo.Instance.IntervalInfos)
            {
                Item win = new Item();
                win.Info = item;
                StackList.Children.Add(win);
                lock (_lock)
                {
                    Mapping.Add((item, win));
                }
            }
            // The newest step is the last row, so the view opens at the bottom.
            scrolls.ScrollToBottom();
            UnRedo.Instance.IntervalInfos.CollectionChanged += IntervalInfos_CollectionChanged;
            UnRedo.Instance.PropertyChanged += Instance_PropertyChanged;

        }

        private UnRedo.IntervalInfo prevCurrent = null;
        /// <summary>
        /// Only changes of Current matter here. The row of the previous Current loses its highlight
        /// and the row of the new Current gains it. FirstOrDefault yields (null, null) when no pair
        /// matches, and then no row is touched.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Current")
            {
                if (prevCurrent != null)
                {
                    var item = Mapping.Where(x => x.Item1 == prevCurrent).FirstOrDefault();
                    if (item.Item1 != null || item.Item2 != null)
                        item.Item2.IsCurrent = false;

                }

                var currentItem = Mapping.Where(x => x.Item1 == UnRedo.Instance.Current).FirstOrDefault();
                if (currentItem.Item1 != null || currentItem.Item2 != null)
                    currentItem.Item2.IsCurrent = true;
                prevCurrent = UnRedo.Instance.Current;
            }
        }

        /// <summary>
        /// Add appends one row per new step at the bottom and scrolls to it. Remove finds each
        /// removed step by reference and drops both its row and its pair. Other actions, such as a
        /// reset, leave the rows as they are.
        /// </summary>
        private void IntervalInfos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            if (e.Action == NotifyCollectionChangedAction.Add)
            {

                foreach (var item in e.NewItems)
                {
                    var info = item as UnRedo.IntervalInfo;
                    Item win = new Item();
                    win.Info = info;
                    StackList.Children.Add(win);
                    scrolls.ScrollToBottom();
                    lock (_lock)
                    {
                        Mapping.Add((info, win));
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    var info = item as UnRedo.IntervalInfo;
                    lock (_lock)
                    {
                        var des = Mapping.Where(x => x.Item1 == info).FirstOrDefault();
                        var index = Mapping.IndexOf(des);
                        StackList.Children.Remove(des.Item2);
                        Mapping.RemoveAt(index);
                    }
                }
            }
        }
    }
}
