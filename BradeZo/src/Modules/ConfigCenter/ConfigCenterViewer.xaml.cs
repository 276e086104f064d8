/*
 * Shows a window that lists the shared Global.Instance.ConfigObjs collection and edits the
 * selected entry. The list view mirrors that collection: it is filled on load, then kept in step
 * through CollectionChanged until the window unloads. Picking an entry stores it in
 * selectedConfig, which RefreshInfos, Save_Click, Edit_Click and RefreshEditor all read.
 * RefreshEditor then puts a list or struct editor for it into MainContainer. The title-bar
 * handlers drag the window, toggle topmost, minimize, and run a manual maximize/restore that
 * remembers the earlier bounds.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.UControl;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace BradeZo.Modules.ConfigCenter
{
    /// <summary>
    /// ConfigCenterViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigCenterViewer : Window
    {
        public ConfigCenterViewer()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Existing entries are copied first and the handler is attached afterwards, so later
            // adds and removes reach the list view through ConfigObjs_CollectionChanged.
            foreach (var v in Global.Instance.ConfigObjs)
            {
                LV.Items.Add(v);
            }
            Global.Instance.ConfigObjs.CollectionChanged += ConfigObjs_CollectionChanged;

            foreach(var v in ConfigType.ModeMapping)
            {
                // CB_Mode is not itself the ComboBox: the real ComboBox is looked up inside it
                // with Common.FindChild, as for TB_Name elsewhere. Its items are the ModeMapping
                // values, which Save_Click later maps back to a key.
                Common.FindChild<ComboBox>(CB_Mode, null).Items.Add(v.Value);
            }
        }

        private void ConfigObjs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are mirrored; Reset, Replace and Move actions leave LV
            // unchanged.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var v in e.NewItems)
                {
                    LV.Items.Add(v);
                }
            }
            else if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var v in e.OldItems)
                {
                    LV.Items.Remove(v);
                }
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching from the global singleton's event stops the collection from holding a
            // reference to this window after it unloads.
            Global.Instance.ConfigObjs.CollectionChanged -= ConfigObjs_CollectionChanged;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // DragMove runs until the mouse button is released. A left-button-up event is then
            // raised on the window by hand, so MouseLeftButtonUp handlers still run after a drag.
            this.DragMove();
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            {
                RoutedEvent = MouseLeftButtonUpEvent
            });
        }

        private void TopMostChanged(object sender, RoutedEventArgs e)
        {
            this.Topmost = !this.Topmost;
            // The button's glyph is swapped after the toggle so it shows the new Topmost state.
            if (this.Topmost)
            {
                Btn_TopMostChanged.FIcon3 = "\ue966";
            }
            else
            {
                Btn_TopMostChanged.FIcon3 = "\ue70b";
            }
        }

        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        public bool MaxFlag { get; set; }
        private double leftPrev = 0;
        private double topPrev = 0;
        private double widthPrev = 0;
        private double heightPrev = 0;

        private void Max(object sender, RoutedEventArgs e)
        {
            // The state is reset to Normal first, so the Left, Top, Width and Height set below
            // decide the window's size rather than a system maximize.
            this.WindowState = WindowState.Normal;
            if (MaxFlag == false)
            {
                // The current bounds are saved before the window is stretched over the work area,
                // so the next call can put them back.
                leftPrev = this.Left;
                topPrev = this.Top;
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // Saved bounds filling the work area: fall back to 800 x 600 centred. On a 1920 x 1040
                // area that gives Left 960 - 400 = 560 and Top 520 - 300 = 220. Otherwise the
                // bounds saved before maximizing are restored.
                if (
                    leftPrev == SystemParameters.WorkArea.Left &&
                    topPrev == SystemParameters.WorkArea.Top &&
                    heightPrev == SystemParameters.WorkArea.Height &&
                    widthPrev == SystemParameters.WorkArea.Width)
                {
                    //默认大小
                    this.Width = 800;
                    this.Height = 600;
                    // Centring uses only the work area's width and height. For example, with an
                    // 800 x 600 window on a 1920 x 1040 area, Left is 560 and Top is 220.
                    this.Left = (SystemParameters.WorkArea.Width) / 2 - this.Width / 2;
                    this.Top = (SystemParameters.WorkArea.Height) / 2 - this.Height / 2;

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

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection returns early and keeps the previous selectedConfig. A
            // non-ConfigType item makes selectedConfig null, and RefreshInfos then does nothing.
            if (LV.SelectedItem == null) return;
            selectedConfig = LV.SelectedItem as ConfigType;
            RefreshInfos();
        }

        public void RefreshInfos()
        {
            if (selectedConfig != null)
            {
                Common.FindChild<TextBox>(TB_Name, null).Text = selectedConfig.Name;
                // The mode is shown by selecting its ModeString in the ComboBox found inside
                // CB_Mode.
                Common.FindChild<ComboBox>(CB_Mode, null).SelectedItem = selectedConfig.ModeString;
                RefreshEditor();
            }
        }

        /// <summary>
        /// Holds the entry being edited; it is shared by the selection, save, add, edit and
        /// editor-refresh handlers.
        /// </summary>
        ConfigType selectedConfig = null;

        private void Delete_Click(object sender, RoutedEventArgs e)
        {

        }

        private void LV_ROMs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void TB_Name_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (selectedConfig == null) return;
            selectedConfig.Name = Common.FindChild<TextBox>(TB_Name, null).Text;
            // The cast to object makes this a reference comparison, so the ComboBox's selected
            // item must be the very ModeMapping value instance to match.
            var modeItem = ConfigType.ModeMapping.Where(x => (object)x.Value == Common.FindChild<ComboBox>(CB_Mode, null).SelectedItem).FirstOrDefault();
            selectedConfig.Mode = modeItem.Key;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            var item = new ConfigType();

            // A new entry starts with a root that already holds one child item whose Parent points
            // back at the root.
            ConfigRoot root = new ConfigRoot();
            ConfigItem configItem = new ConfigItem();
            configItem.Parent = root;
            root.Children.Add(configItem);

            item.Root = root;

            // Picks the first unused name made of the prefix plus a counter. For example, if
            // suffixes 0 and 1 are taken, the loop stops at i = 2.
            for (int i = 0; i < int.MaxValue; i++)
            {
                var testName = "未命名_" + i.ToString();
                var exist = Global.Instance.ConfigObjs.Where(x => x.Name == testName).Any();
                if (!exist)
                {
                    item.Name = testName;
                    break;
                }
            }

            // Adding to the global collection fires ConfigObjs_CollectionChanged, which is what
            // puts the new entry into LV.
            Global.Instance.ConfigObjs.Add(item);

            Common.FindChild<TextBox>(TB_Name, null).Text = item.Name;
            Common.FindChild<ComboBox>(CB_Mode, null).SelectedItem = item.ModeString;

            selectedConfig = item;
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (selectedConfig == null) return;
            ColumnConfigViewer dialog = new ColumnConfigViewer();
            // The dialog works on a deep clone, so cancelling leaves selectedConfig.Root
            // untouched. A positive Result stores a second clone of the edited tree.
            dialog.Item = selectedConfig.Root.DeepClone();
            dialog.ShowDialog();
            if (dialog.Result) selectedConfig.Root = (dialog.Item.DeepClone()) as ConfigRoot;
            RefreshEditor();
        }

        public void RefreshEditor()
        {
            if (selectedConfig == null) return;
            // Each call builds a new editor and replaces MainContainer.Child. A mode that is
            // neither List nor Struct leaves the previous editor in place.
            if(selectedConfig.Mode == ConfigModeEnum.List)
            {
                RowsEditor rowsEditor = new RowsEditor();
                rowsEditor.Config = selectedConfig;
                MainContainer.Child = rowsEditor;
            }else if (selectedConfig.Mode == ConfigModeEnum.Struct)
            {
                StructSetValueViewer structSetEditor = new StructSetValueViewer();
                structSetEditor.Config = selectedConfig;
                MainContainer.Child = structSetEditor;
            }
        }
    }
}
