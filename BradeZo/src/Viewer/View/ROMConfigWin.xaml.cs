/*
 * Lists the items of ROM.Current and lets the user view, edit or delete the selected item in a
 * window with its own title bar. Loaded binds the list, and each selection fills the name, type
 * and value editors. Boolean items get a checkbox and all other types get a text box, and both are
 * locked when the item forbids UI changes. Apply and Remove check authority before they write
 * through ROMHelper. Both rely on selecttedROMItem, which the selection handler sets. The
 * title-bar handlers drag, minimise, close and switch between filling the work area and the bounds
 * saved before that.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Modules.Authority;
using BradeZo.Modules.Database;
using BradeZo.UControl;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// ROMConfigWin.xaml 的交互逻辑
    /// </summary>
    public partial class ROMConfigWin : Window
    {
        private ComboBox comboBox = null;

        public ROMConfigWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The binding is OneWay, so the list view only reads ROMItems from ROM.Current and
            // never writes to it.
            var binds = new Binding() {   Source = ROM.Current ,Path = new PropertyPath("ROMItems"),Mode = BindingMode.OneWay};
            LV.SetBinding(ListView.ItemsSourceProperty, binds);
        }

        /// <summary>
        /// This is not cleared when the selection becomes null, so Remove can still act on the item
        /// that was selected last.
        /// </summary>
        ROMItemBase selecttedROMItem = null;

        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV.SelectedItem == null) return;
            selecttedROMItem = LV.SelectedItem as ROMItemBase;
            TB_Name.FindChild<TextBox>().Text = selecttedROMItem.Name;
            TB_Type.FindChild<TextBox>().Text = selecttedROMItem.TypeName;

            // Turning off hit testing and focus on the checkbox stops it being toggled by either
            // mouse or keyboard.
            if (selecttedROMItem.Type == typeof(bool))
            {
                TB_Value.Visibility = Visibility.Collapsed;
                CBX_Value.Visibility = Visibility.Visible;
                CBX_Value.FindChild<CheckBox>().IsHitTestVisible = !selecttedROMItem.ForbiddenUIModify;
                CBX_Value.FindChild<CheckBox>().Focusable = !selecttedROMItem.ForbiddenUIModify;
                if (!string.IsNullOrEmpty(selecttedROMItem.ValueString))
                {
                    // A value such as "yes" makes Convert.ToBoolean throw. The exception is
                    // swallowed, so the checkbox keeps the state it had for the previous item.
                    try
                    {
                        CBX_Value.FindChild<CheckBox>().IsChecked = Convert.ToBoolean(selecttedROMItem.ValueString);
                    }
                    catch { }
                }
                else
                    CBX_Value.FindChild<CheckBox>().IsChecked = false;
             
            }
            else
            {
                TB_Value.Visibility = Visibility.Visible;
                // Hidden, unlike Collapsed, keeps the checkbox's layout space while the text box
                // is shown.
                CBX_Value.Visibility = Visibility.Hidden;
                TB_Value.FindChild<TextBox>().IsReadOnly = selecttedROMItem.ForbiddenUIModify;
                TB_Value.FindChild<TextBox>().Text = selecttedROMItem.ValueString;
            }
         
        }

        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            // The Delete permission is checked before the selection is looked at. A false result
            // ends the handler.
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Delete, true)) return;
            if (selecttedROMItem == null) return;
            if (selecttedROMItem.ForbiddenUIModify)
            {
                MessageBox.Show("该记录被标记为不可UI操作".Map(), "严重警告".Map());
                return;
            }
            // The record is removed only after the user answers Yes. Both texts go through Map
            // before they are shown.
            if(MessageBox.Show("确定要删除该ROM记录吗该操作不可恢复".Map(), "严重警告".Map(), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ROMHelper.Remove(ROM.Current,selecttedROMItem.Name);
            }
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.PropertyOperate, AuthorityOperateEnum.Modify, true)) return;
            if (LV.SelectedItem == null) return;
            // A boolean item is written from the checkbox as a bool. Any other type goes back as
            // the raw text-box string through SetFromString. Both use the System save mode.
            if (selecttedROMItem.Type == typeof(bool))
                ROMHelper.Set<bool>(ROM.Current, selecttedROMItem.Name, CBX_Value.FindChild<CheckBox>().IsChecked.Value, ROMHelper.SaveModeEnum.System);
            else
                ROMHelper.SetFromString(ROM.Current, selecttedROMItem.Name, TB_Value.FindChild<TextBox>().Text, ROMHelper.SaveModeEnum.System);
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove does not return until the button is released. After that, a left-button-up
            // event is raised on the window, so handlers waiting for the release still get one.
            e.Handled = true;
            DragMove();
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = UIElement.MouseLeftButtonUpEvent });
        }

        /// <summary>
        /// These fields track the custom maximised state and the bounds recorded before maximising.
        /// Max uses them to restore the window.
        /// </summary>
        public bool MaxFlag { get; set; } = false;
        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;
        private void Min(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Max(object sender, RoutedEventArgs e)
        {
            // The window is set to Normal first, so it fills the work area through its own bounds
            // instead of WindowState.Maximized. This also brings a minimised window back.
            WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                // ActualWidth and ActualHeight record the rendered size even when Width or Height
                // are unset.
                leftPrev = this.Left; topPrev = this.Top; widthPrev = ActualWidth; heightPrev = ActualHeight;
                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // If the saved bounds fill the work area, it falls back to 800x600 centred. For a
                // 1920x1040 work area that gives Left 560 and Top 220. Otherwise the bounds saved
                // before maximising are restored.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - this.Height / 2;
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
            this.Close();
        }
    }
}
