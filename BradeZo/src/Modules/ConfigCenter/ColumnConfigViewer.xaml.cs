/*
 * Shows a ConfigItem tree in a borderless window and lets the user confirm it. On load, RenderItem
 * walks Item recursively and adds one ConfigItemViewer per non-root node, nesting each node's
 * children inside its parent viewer's Container. After that, the window follows additions to and
 * removals from Item's direct children until it unloads. Viewers are built with a reference to
 * this window, which exposes the highlight and expand-refresh events to other listeners. The title
 * bar drags the window, its buttons minimise it, toggle a work-area maximise or close it, and Save
 * closes with Result true only when every descendant has a name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using BradeZo.Viewer.View;

namespace BradeZo.Modules.ConfigCenter
{
    /// <summary>
    /// ColumnConfigViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ColumnConfigViewer : Window
    {
        public event HighLightChangedEventHandler HighLightChangedEvent;
        public event RefreshExpandEventHandler RefreshExpandEvent;


        /// <summary>
        /// Root of the tree to show; it must be set before the window loads, because Window_Loaded
        /// reads it once to render and subscribe.
        /// </summary>
        public ConfigItem Item { get; set; }
        /// <summary>
        /// Set to true only by Save_Click after validation passes, so a caller that reads it after
        /// the window closes can tell a save from a cancel.
        /// </summary>
        public bool Result { get; set; } =  false;

        public ColumnConfigViewer()
        {
            InitializeComponent();
        }
        
        public void HighLightChanged(ConfigItem item)
        {            
            HighLightChangedEvent?.Invoke(this, new HighLightChangedEventArgs(item));
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(Item != null)
            {
                RenderItem(SP_ColumnDefined, Item);

                // The subscription is made after the initial render, so the handler only reacts to
                // later changes and no row is added twice.
                Item.Children.CollectionChanged += Children_CollectionChanged;
            }
        }

        void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the handler so that Item, which may outlive the window, no longer holds a
            // reference to it.
            if(Item != null) Item.Children.CollectionChanged -= Children_CollectionChanged;
        }

        void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.Action == NotifyCollectionChangedAction.Add)
            {
                List<ConfigItem> AddItems = e.NewItems.Cast<ConfigItem>().ToList();
                foreach(ConfigItem c in AddItems)
                {
                    // Parent must already be set when the child is added, because the position
                    // comes from the parent's list; for example, a child added at index 2 gets its
                    // viewer inserted at panel index 2, assuming the panel order matches Children.
                    int parent_idx = c.Parent.Children.IndexOf(c);
                    ConfigItemViewer ci = new ConfigItemViewer(this) { Item = c };
                    SP_ColumnDefined.Children.Insert(parent_idx,ci);
                }
            }
            else if(e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach(var item in e.OldItems)
                {
                    // Matches the viewer by ConfigItem reference; the Cast requires every element
                    // in the panel to be a ConfigItemViewer.
                    ConfigItemViewer ci = SP_ColumnDefined.Children.Cast<ConfigItemViewer>().Where(x => x.Item == (item as ConfigItem)).FirstOrDefault();
                    SP_ColumnDefined.Children.Remove(ci);
                }
            }
        }
        

        /// <summary>
        /// Recursive: a non-root node gets its own viewer and its children go into that viewer's
        /// Container, while the root adds no viewer and its children go straight into
        /// ParentContainer. For Root → [A, B → C], SP_ColumnDefined gets viewers for A and B, and
        /// C's viewer sits inside B's Container.
        /// </summary>
        public void RenderItem(StackPanel ParentContainer, ConfigItem item)
        {
            if(item == null) return;

            if(!item.IsRoot)
            {
                ConfigItemViewer ci = new ConfigItemViewer(this) { Item = item };
                ParentContainer.Children.Add(ci);

                // The null-conditional check lets a node with null or empty Children end the
                // recursion.
                if(item.Children?.Count > 0)
                {
                    foreach(ConfigItem c in item.Children)
                    {
                        RenderItem(ci.Container, c);
                    }
                }
            }
            else
            {
                if(item.Children?.Count > 0)
                {
                    foreach(ConfigItem c in item.Children)
                    {
                        RenderItem(ParentContainer,c);
                    }
                }
            }
        }

        public void RefreshExpand()
        {
            RefreshExpandEvent?.Invoke(this, new RefreshExpandEventArgs());
        }

        void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // DragMove returns only when the button is released; a MouseLeftButtonUp is then
            // raised on the window by hand, so handlers that listen for the release still run.
            this.DragMove();

            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = Window.MouseLeftButtonUpEvent });
        }

        void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Bounds saved before the work-area maximise; they stay zero until Max runs for the first
        /// time.
        /// </summary>
        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;

        /// <summary>
        /// True while the window is stretched to the work area; Max flips it on each call.
        /// </summary>
        public bool MaxFlag { get; set; }

        void Max(object sender, RoutedEventArgs e)
        {
            // Resetting to Normal first lets the explicit Left, Top, Width and Height values below
            // take effect.
            this.WindowState = WindowState.Normal;

            if(!MaxFlag)
            {
                leftPrev = Left;
                topPrev = Top;
                // ActualWidth and ActualHeight are saved rather than Width and Height, so the
                // rendered size is restored even when no explicit size was set.
                widthPrev = ActualWidth;
                heightPrev = ActualHeight;

                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;

                MaxFlag = true;
            }
            else
            {
                // If the saved bounds exactly cover the work area, it falls back to a centred
                // 800x600 window. With a 1920x1040 work area that is Left 560, Top 220. Otherwise
                // the saved bounds are restored.
                if(leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;

                    this.Left = (SystemParameters.WorkArea.Width / 2) - (this.Width / 2);
                    this.Top = (SystemParameters.WorkArea.Height / 2) - (this.Height / 2);
                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;

                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }

                MaxFlag = false;
            }
        }

        void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        void Add_Click(object sender, RoutedEventArgs e)
        {

        }

        void Delete_Click(object sender, RoutedEventArgs e)
        {

        }

        void LV_ROMs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            
        }

        void TB_Name_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }

        void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            
        }

        void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void Save_Click(object sender, RoutedEventArgs e)
        {
            // On failure an error box is shown and the window stays open, with Result left
            // unchanged.
            if(!ValidCheck(Item))
            {
                MessageBox.Show(CoreHelper.Map("存在未定义字段_无法保存"), CoreHelper.Map("错误"));
            }
            else
            {
                Result = true;
                Close();
            }
        }

        /// <summary>
        /// Depth-first check that returns false at the first descendant whose Name is null or
        /// empty; the node passed in is not checked itself. A node without children passes. For
        /// example, Root → B("x") → C("") returns false when the check reaches C.
        /// </summary>
        public bool ValidCheck(ConfigItem item)
        {
            foreach(var child in item.Children)
            {
                if(string.IsNullOrEmpty(child.Name)) return false;
                var pass = ValidCheck(child);
                if(!pass) return false;
            }
            return true;
        }

    }
}
