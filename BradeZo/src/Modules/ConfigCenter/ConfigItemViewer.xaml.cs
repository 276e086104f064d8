/*
 * Displays and edits one ConfigItem as a row in the tree of a ColumnConfigViewer, writing name,
 * type and remark edits straight back to the item. Each row listens to its item's Children
 * collection and adds or removes child row viewers in Container to match. This way the add, insert
 * and remove buttons, which change only the model, show up in the tree. From Loaded to Unloaded it
 * also subscribes to the parent view's highlight and expand-refresh events. These let one row's
 * hover reset the others and keep expand buttons in step with child counts.
 */
using static BradeZo.Model.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Modules.ConfigCenter
{
    /// <summary>
    /// ConfigItemViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigItemViewer : UserControl
    {
        public ConfigItem Item { get; set; }
        public ColumnConfigViewer ParentView { get; set; }

        public ConfigItemViewer(ColumnConfigViewer parentView)
        {
            InitializeComponent();
            ParentView = parentView;
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Item != null)
                Item.Children.CollectionChanged += Children_CollectionChanged;
            ParentView.HighLightChangedEvent += ParentView_HighLightChangedEvent;
            ParentView.RefreshExpandEvent += ParentView_RefreshExpandEvent;

            foreach (ConfigTypeEnum name in Enum.GetValues(typeof(ConfigTypeEnum)))
            {
                // The enum names are added before the item's type is selected below, so the string
                // SelectedItem matches one of them by value.
                CB_Types.Items.Add(name.ToString());
            }


            TB_Name.Text = Item.Name;
            // Setting the selection here also fires combo_SelectionChanged, which parses the same
            // name back into Item.Type.
            CB_Types.SelectedItem = Item.Type.ToString();
            TB_Remarks.Text = Item.Remark;

            DetectExpand();
        }

        private void ParentView_RefreshExpandEvent(object? sender, RefreshExpandEventArgs e)
        {
            DetectExpand();
        }

        private void ParentView_HighLightChangedEvent(object? sender, HighLightChangedEventArgs e)
        {
            // A highlight on another item returns this row to its idle look through
            // CommonMouseEnter.
            if (e.HightLightItem != Item)
            {
                CommonMouseEnter(sender, null);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Item != null)
                Item.Children.CollectionChanged -= Children_CollectionChanged;
            ParentView.HighLightChangedEvent -= ParentView_HighLightChangedEvent;
            ParentView.RefreshExpandEvent -= ParentView_RefreshExpandEvent;
        }

        private void Children_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // New viewers go in at the model's starting index, which goes up by one per item
                // so a multi-item add keeps its order. For example, two items added at index 2
                // land at 2 and 3. A -1 index, or one past Container's count, appends instead.
                int index = e.NewStartingIndex;
                foreach (ConfigItem item in e.NewItems.Cast<ConfigItem>())
                {
                    ConfigItemViewer viewer = new ConfigItemViewer(ParentView);
                    viewer.Item = item;
                    if (index >= 0 && index <= Container.Children.Count)
                        Container.Children.Insert(index++, viewer);
                    else
                        Container.Children.Add(viewer);
                }
            }
            else
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var oldItem in e.OldItems)
                {
                    // The row to drop is found by comparing each child viewer's Item reference
                    // with the removed model item.
                    var item = Container.Children.Cast<ConfigItemViewer>().Where(x => x.Item == oldItem).FirstOrDefault();
                    Container.Children.Remove(item);
                }
            }
        }

        private void Expand_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            CommonMouseEnter(sender, e);
        }

        public TaskControl TC { get; set; }

        private void Border_MouseEnter_1(object sender, MouseEventArgs e)
        {
            BorderAddItem.Visibility = Visibility.Visible;
            BorderVisible.Visibility = Visibility.Collapsed;

            // Reports this item as highlighted. Other rows reset themselves when ParentView raises
            // HighLightChangedEvent for a different item.
            if (ParentView != null) ParentView.HighLightChanged(Item);
        }

        private void BorderAddItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CommonMouseEnter(sender, e);
            // A row with no Parent, such as the root's, gets no sibling.
            if (Item.Parent == null) return;
            var newItem = new ConfigItem();
            // The new sibling goes right after this item. For example, an item at index 1 gets the
            // new one at index 2, and -1 (not found) appends it.
            var index = Item.Parent.Children.IndexOf(Item);
            newItem.Parent = Item.Parent;
            if (index == -1)
                Item.Parent.Children.Add(newItem);
            else
                Item.Parent.Children.Insert(index + 1, newItem);
            // RefreshExpand makes subscribed rows rerun DetectExpand through RefreshExpandEvent,
            // since a child count may have changed.
            ParentView.RefreshExpand();
        }

        public void DetectExpand()
        {
            if (Item.Children.Count > 0)
                Btn_Expand.Visibility = Visibility.Visible;
            else
                Btn_Expand.Visibility = Visibility.Collapsed;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (Item == null) return;
            var newItem = new ConfigItem();
            newItem.Parent = Item;
            // Adding to Children fires this row's Children_CollectionChanged, which creates the
            // viewer for the new child.
            Item.Children.Add(newItem);
            ParentView.RefreshExpand();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (Item.Parent == null) return;
            // Removing from the parent's Children fires the parent row's handler, which takes this
            // viewer out of its Container.
            Item.Parent.Children.Remove(Item);
            ParentView.RefreshExpand();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Item.Name = TB_Name.Text;
        }

        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CB_Types.SelectedItem == null) return;
            // CB_Types only holds ConfigTypeEnum names, so the parse is given a valid name.
            Item.Type = (ConfigTypeEnum)Enum.Parse(typeof(ConfigTypeEnum), CB_Types.SelectedItem.ToString());
        }

        private void TextBox_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            Item.Remark = TB_Remarks.Text;
        }

        private void CommonMouseEnter(object sender, MouseEventArgs e)
        {
            // Despite its name, this restores the idle look: it hides the add strip and shows
            // BorderVisible.
            BorderAddItem.Visibility = Visibility.Collapsed;
            BorderVisible.Visibility = Visibility.Visible;
            if (TC != null)
            {
                // A held TaskControl has Break set and is cancelled, then the reference is
                // cleared.
                TC.Break = true;
                TC?.Cancel();
                TC = null;
            }
        }
    }
}
