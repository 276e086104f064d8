/*
 * Shows the API call records of one Agv in a draggable window and lets the user narrow the list by
 * function name. Window_Loaded copies the records into Records and binds them to
 * APICallRecrodsContainer. A right-click on a record's Border builds a context menu whose items
 * all go to MI_Setting_Click. That handler sets ShowAll, ShowFunctionName or FilterFunctionName
 * and then calls Refresh_Click, which rebuilds Records from those three values. Records is a plain
 * property with no change notification, so the ItemsSource binding is cleared and set again each
 * time the list is replaced.
 */
using Microsoft.CodeAnalysis;
using static BradeZo.Items.Agv;
using static BradeZo.Items.Agv.AgvAPI;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace BradeZo.Modules.APICallViewer
{
    /// <summary>
    /// APICallViewerWin.xaml 的交互逻辑
    /// </summary>
    public partial class APICallViewerWin : Window
    {
        /// <summary>
        /// Set by the constructor before InitializeComponent; Window_Loaded and Refresh_Click both
        /// read its API record collection, so it must not be null by then.
        /// </summary>
        public Items.Agv Agv { get;set; }
        /// <summary>
        /// A list copied with ToList, so filtering never changes the Agv's own collection; each
        /// refresh replaces it with a new list.
        /// </summary>
        public List<APICallRecord> Records { get; set; } = new List<APICallRecord>();

        /// <summary>
        /// 是否显示所有，控制过滤面板的两个按钮都不按下
        /// </summary>
        public bool ShowAll { get; set; } = true;

        /// <summary>
        /// Function names to hide; used only when ShowAll is false and ShowFunctionName is empty.
        /// </summary>
        public List<string> FilterFunctionName { get; set; } = new List<string>();

        /// <summary>
        /// When not empty and ShowAll is false, only records with exactly this FunctionName are
        /// shown, and FilterFunctionName is ignored.
        /// </summary>
        public string ShowFunctionName { get; set; } = "";
        public APICallViewerWin(Items.Agv agv)
        {
            this.Agv= agv;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            Records = Agv.API.APICallRecordCollections.APICallRecords.ToList();
            TBK_Sum.Text = Records.Count.ToString();
            // Binds to this window's Records; since Refresh_Click swaps in a new list instead of
            // editing this one, it sets the binding again after each swap.
            APICallRecrodsContainer.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Records") { Source = this, Mode = BindingMode.OneWay });
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void APICallRecrodsContainer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void APICallRecrodsContainer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
 
        }

        private void Border_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // sender is the Border of one list item and its DataContext is that record; if the
            // context is not an APICallRecord, no menu is built.
            var grid=sender as Border;
            var apiType = grid.DataContext as APICallRecord;
            if(apiType!=null)
            {
                //右键菜单
                ContextMenu mainMenu = new ContextMenu();
                   // FindResource throws if the key is missing, and the as cast leaves the style
                   // null if the resource is not a Style.
                   mainMenu.Style = Application.Current.FindResource("DefaultContextMenu") as Style;
                MenuItem menu = null;
           
                //显示所有菜单
                menu = new MenuItem();
                menu.Header = CoreHelper.Map("过滤这个类型");
                BradeZo.Core.ControlAttachProperty.SetFIcon(menu, "\ue8d5");
                // Each item carries the clicked record so MI_Setting_Click can read its
                // FunctionName.
                menu.DataContext = apiType;
                menu.Click += MI_Setting_Click;
                mainMenu.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = CoreHelper.Map("只显示这个类型");
                BradeZo.Core.ControlAttachProperty.SetFIcon(menu, "\ue79f");
                menu.DataContext = apiType;
                menu.Click += MI_Setting_Click;
                mainMenu.Items.Add(menu);

                menu = new MenuItem();
                menu.Header = CoreHelper.Map("显示全部");
                BradeZo.Core.ControlAttachProperty.SetFIcon(menu, "\ue7bb");
                menu.DataContext = apiType;
                menu.Click += MI_Setting_Click;
                mainMenu.Items.Add(menu);

                // The menu is built again and attached to this Border on every right-button-down.
                grid.ContextMenu = mainMenu;
            }
        }

        private void MI_Setting_Click(object sender, RoutedEventArgs e)
        {
            // The action is picked by comparing Header with the same mapped strings used to build
            // the menu, so those texts must match exactly.
            var item = (MenuItem)e.Source;
            var apiType = item.DataContext as APICallRecord;
            if (item.Header.ToString() == CoreHelper.Map("过滤这个类型"))
            {
                // Clearing the show-only name lets Refresh_Click reach the exclusion branch. Names
                // add up across clicks and Distinct removes repeats, so excluding A, then B, then
                // A again leaves [A, B].
                ShowFunctionName = "";
                FilterFunctionName.Add(apiType.FunctionName);
                FilterFunctionName = FilterFunctionName.Distinct().ToList();
                ShowAll = false;
            }
            else if(item.Header.ToString() == CoreHelper.Map("只显示这个类型"))
            {
                // Show-only drops any earlier exclusions, so only one mode is in effect at a time.
                ShowAll = false;
                FilterFunctionName.Clear();
                ShowFunctionName=apiType.FunctionName;
            }
            else if(item.Header.ToString() == CoreHelper.Map("显示全部"))
            {
                ShowAll = true;
                FilterFunctionName.Clear();
                ShowFunctionName = "";
            }
            // Both arguments are null; Refresh_Click does not read them.
            Refresh_Click(null, null);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the press handled so it stops routing. DragMove returns once the button is
            // released, and a left-button-up is then raised on the window by hand so its handlers
            // still run after the drag.
            e.Handled = true;
            this.DragMove();
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = Window.MouseLeftButtonUpEvent });
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            BindingOperations.ClearAllBindings(APICallRecrodsContainer);
            // Checks run in order: show all, then show-only, then exclusion. If ShowAll is false
            // and both filters are empty, Records keeps its last value.
            if (ShowAll)
            {
                Records = Agv.API.APICallRecordCollections.APICallRecords.ToList();
            }
            else if(!string.IsNullOrEmpty(ShowFunctionName))
            {
                Records = Agv.API.APICallRecordCollections.APICallRecords.Where(x => x.FunctionName == ShowFunctionName).ToList();
            }
            else if (FilterFunctionName?.Count > 0)
            {
                // Keeps records whose FunctionName is not in the list; for [A] and records A, B,
                // A, C the result is B, C.
                Records = Agv.API.APICallRecordCollections.APICallRecords.Where(x => FilterFunctionName.Contains(x.FunctionName)==false).ToList();
            }
            // The count shows the filtered list, not the full collection.
            TBK_Sum.Text = Records.Count.ToString();
            APICallRecrodsContainer.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Records") { Source = this, Mode = BindingMode.OneWay });
        }
    }
}
