/*
 * Edits one 3D action frame. The control mirrors the frame's Items collection as a stack of
 * ActionItemViewer children, keeps the name box in step with Frame.Name, and reports selections to
 * the owning _3DViewer. The list on screen follows the model: Add and Delete change only
 * Frame.Items, and Items_CollectionChanged adds or removes the matching viewer. Item selection is
 * held in selectedItem and shown by highlighting, while the parent highlights this frame's own
 * border through HighLighting.
 */
using static BradeZo.Model.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DalmeTo;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// ActionFrameEditor.xaml 的交互逻辑
    /// </summary>
    public partial class ActionFrameEditor : UserControl
    {
        /// <summary>
        /// 父级
        /// </summary>
        public _3DViewer Parent { get; set; }
        /// <summary>
        /// 动作帧类型
        /// </summary>
        public _3DActionFrameType Frame { get; set; }

        public ActionFrameEditor(_3DViewer parent, _3DActionFrameType frame)
        {
            Parent = parent;
            Frame = frame;

            // Parent and Frame are assigned before InitializeComponent, so any handler fired while
            // the XAML initialises finds them set.
            InitializeComponent();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Only the model is changed here. The new viewer appears through
            // Items_CollectionChanged, which is subscribed in UserControl_Loaded. The new item
            // gets Frame as its Parent.
            Frame.Items.Add(new _3DActionItemType() { Parent = Frame });


        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Removing from Frame.Items raises a Remove notification, and Items_CollectionChanged
            // then drops the matching viewer. selectedItem keeps its reference after the removal.
            if (selectedItem != null)
                Frame.Items.Remove(selectedItem.Item);
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // Existing items are rendered before the subscription below, so each one gets exactly
            // one viewer.
            foreach (var item in Frame.Items)
            {
                SP_Items.Children.Add(new ActionItemViewer(this, item));
            }
            TB_Name.Text = Frame.Name;
            Frame.Items.CollectionChanged += Items_CollectionChanged;
            // The border brush set in XAML is cached here so that HighLighting(false) can restore
            // it.
            cacheBrush = MainBorder.BorderBrush;
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Add and Remove are mirrored item by item, and Reset empties the panel. Move and
            // Replace notifications change nothing on screen.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems.Cast<_3DActionItemType>())
                {
                    SP_Items.Children.Add(new ActionItemViewer(this, item));
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems.Cast<_3DActionItemType>())
                {
                    // The viewer is found by comparing its Item with the removed model item by
                    // reference.
                    var rm = SP_Items.Children.Cast<ActionItemViewer>().Where(x => x.Item == item).FirstOrDefault();
                    SP_Items.Children.Remove(rm);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                SP_Items.Children.Clear();
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking anywhere on the control asks the parent to treat this frame as selected.
            Parent.FrameSelected(this);
        }

        private System.Windows.Media.Brush cacheBrush = null;
        /// <summary>
        /// 高亮显示
        /// </summary>
        /// <param name="flag"></param>
        public void HighLighting(bool flag)
        {
            if (flag)
            {
                // The shared static green brush marks the frame as highlighted.
                MainBorder.BorderBrush = highlighting;
            }
            else
            {
                MainBorder.BorderBrush = cacheBrush;
            }
        }
        static System.Windows.Media.Brush highlighting = CoreHelper.ToBrush("#80FF00");

        private ActionItemViewer selectedItem = null; 
        /// <summary>
        /// 清空
        /// </summary>
        public void ItemClearSelection()
        {
            selectedItem = null;
            foreach (var item in SP_Items.Children.Cast<ActionItemViewer>())
            {
                item.HighLighting(false);
            }
        }

        /// <summary>
        /// 选中
        /// </summary>
        /// <param name="itemEditor"></param>
        public void ItemSelected(ActionItemViewer itemEditor)
        {
            // Both the parent frame selection and the item selection are reported to the parent.
            // Then only the viewer passed in is highlighted, and every other viewer in the panel
            // is unhighlighted.
            this.selectedItem = itemEditor;
            Parent.FrameSelected(this);
            Parent.ItemSelected(itemEditor);
            foreach (var item in SP_Items.Children.Cast<ActionItemViewer>())
            {
                if (item == itemEditor)
                    item.HighLighting(true);
                else
                    item.HighLighting(false);
            }
        }

        private void TB_Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change is written straight into the model's name.
            Frame.Name = TB_Name.Text;
        }

    }
}
