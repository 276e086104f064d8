/*
 * Edits the cargo types held by CargoInfoCollection.Instance: LV lists them, and a hidden Editor
 * panel with a name, an addition and a detail list handles adding and modifying. Added or Modified
 * marks which kind of edit is pending, and selectted tracks the type chosen in LV. InfosTmp is a
 * cloned working copy of the detail rows bound to listView, so row edits reach a stored type only
 * when Apply_Click copies them back. Row text boxes write into their CargoAInfo when they lose
 * focus.
 */
using BradeZo.Items;
using BradeZo.UControl;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Viewer.View.CargoDir
{
    /// <summary>
    /// CargoTypeDefineWin.xaml 的交互逻辑
    /// </summary>
    public partial class CargoTypeDefineWin : Window
    {
        public CargoTypeDefineWin()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The editor stays hidden until Add or Modify is pressed. LV is bound one way and
            // never writes back to CargoTypes.
            Editor.Visibility = Visibility.Collapsed;
            this.LV.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CargoTypes") { Source = CargoInfoCollection.Instance, Mode = BindingMode.OneWay });
        }

        ICargoType Added { get; set; } = null;
        ICargoType Modified { get; set; } = null;
        ICargoType selectted = null;
        /// <summary>
        /// This is the working copy of the detail rows shown in listView, and Apply keeps only its
        /// named rows.
        /// </summary>
        CargoAInfos InfosTmp { get; set; }
        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV.SelectedItem == null) return;
            selectted = LV.SelectedItem as ICargoType;
            // With the editor open, choosing another type drops a pending add and switches the
            // editor to modifying that type.
            if (Editor.Visibility == Visibility.Visible)
            {
                if (Added != null) Added = null;
                ShowSelectted();
                Modified = selectted;
            }
            // A fresh clone replaces InfosTmp, so unapplied row edits are discarded when another
            // type is chosen.
            BindingOperations.ClearAllBindings(listView);
            InfosTmp = selectted.Infos.Clone();
            if (InfosTmp != null) this.listView.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Infos") { Source = InfosTmp, Mode = BindingMode.OneWay });
        }

        public void ShowSelectted()
        {
            if (selectted == null) return;
            this.TB_Name.FindChild<TextBox>().Text = selectted.Name;
            this.TB_Addition.FindChild<TextBox>().Text = selectted.Addition;
        }
        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            this.Editor.Visibility = Visibility.Visible;
            // The new type stays outside the collection until Apply adds it, and it starts with
            // blank fields and an empty detail list.
            Added = new CargoType();
            this.TB_Name.FindChild<TextBox>().Text = "";
            this.TB_Addition.FindChild<TextBox>().Text = "";
            BindingOperations.ClearAllBindings(listView);
            InfosTmp = new CargoAInfos();
            if (InfosTmp != null) this.listView.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Infos") { Source = InfosTmp, Mode = BindingMode.OneWay });
        }

        private void Btn_Modify_Click(object sender, RoutedEventArgs e)
        {
            if (selectted == null) return;
            ShowSelectted();
            this.Editor.Visibility = Visibility.Visible;
            // A pending add is dropped with its empty detail list, so the selection's own
            // details are shown and saved.
            if (Added != null)
            {
                Added = null;
                BindingOperations.ClearAllBindings(listView);
                InfosTmp = selectted.Infos.Clone();
                if (InfosTmp != null) this.listView.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Infos") { Source = InfosTmp, Mode = BindingMode.OneWay });
            }
            Modified = selectted;
        }

        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (selectted == null) return;
            // Answering No cancels the removal. Otherwise the type leaves the collection, the
            // editor is hidden and its detail list is unbound.
            if (MessageBox.Show(CoreHelper.Map("确定删除该项该操作不可恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) == MessageBoxResult.No) return;
            CargoInfoCollection.Instance.CargoTypeRemove(selectted as CargoType);
            this.TB_Name.FindChild<TextBox>().Text = "";
            this.TB_Addition.FindChild<TextBox>().Text = "";
            Editor.Visibility = Visibility.Collapsed;
            BindingOperations.ClearAllBindings(listView);
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.TB_Name.FindChild<TextBox>().Text)) { MessageBox.Show(CoreHelper.Map("名称不可为空")); return; }
            // The old name is read before the type is renamed below, so CargoTypeModify receives
            // the name the type was stored under.
            string oldName = Modified?.Name;
            ICargoType cargoType = null;
            // Added is used when it is set, otherwise Modified is. One of them must be set, or
            // cargoType is still null at the assignment below.
            if (Added != null)
            {
                cargoType = Added;
            }
            else
            if (Modified != null)
            {
                string nameTest = this.TB_Name.FindChild<TextBox>().Text;
                CargoType test = CargoInfoCollection.Instance.CargoTypes.Where(x => x.Name == nameTest).FirstOrDefault();
                // Names only have to differ from other types. Renaming A to B fails when a type B
                // exists, while keeping the name A finds A itself, which equals Modified, and
                // passes.
                if (test != null && test != Modified)
                {
                    MessageBox.Show(CoreHelper.Map("名称已存在请更换名称后重试")); return;
                }
                else
                {
                    cargoType = Modified;
                }
            }
            cargoType.Name = this.TB_Name.FindChild<TextBox>().Text;
            cargoType.Addition = this.TB_Addition.FindChild<TextBox>().Text;
            // Rows without a name are dropped: rows named W, empty and null leave only W. A clone
            // of the remaining rows is then stored on the type.
            var removeItem = InfosTmp.Infos.Where(x => string.IsNullOrEmpty(x.Name)).ToList();
            InfosTmp.Infos.RemoveRange(removeItem);
            cargoType.Infos = InfosTmp.Clone();
            if (Added != null) CargoInfoCollection.Instance.CargoTypeAdd(Added as CargoType);
            if (Modified != null) CargoInfoCollection.Instance.CargoTypeModify(Modified as CargoType, oldName);
            this.Editor.Visibility = Visibility.Collapsed;
            selectted = null;
            Added = null;
            Modified = null;
            // Clearing the selection raises LV_SelectionChanged with no item, and that handler
            // returns at once.
            LV.SelectedIndex = -1;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.DragMove();
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }
        #region 最大化、最小化、关闭

        /// <summary>
        /// 标记窗口的最大化状态，True为最大化，False为默认大小
        /// </summary>
        public bool MaxFlag { set; get; }
        /// <summary>
        /// 窗口最小化方法。先给WindowState赋值为Minimize
        /// </summary>
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// 窗口最大化方法
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Normal;
            // When the saved bounds already equal the work area, restoring centres an 800x600
            // window instead: a 1280x720 work area gives Left 240 and Top 60.
            if (MaxFlag == false)
            {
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
                if (leftPrev == SystemParameters.WorkArea.Left &&
                topPrev == SystemParameters.WorkArea.Top &&
                heightPrev == SystemParameters.WorkArea.Height &&
                widthPrev == SystemParameters.WorkArea.Width)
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

        /// <summary>
        /// 窗口关闭方法
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            DependencyObject parent = textBox;
            // This loop climbs the visual tree to the row holding the text box. A text box outside
            // any ListBoxItem would walk past the root and make GetParent throw. Focusing toggles
            // the row's selection, so entering a box in an already selected row deselects it.
            while (!(parent is ListBoxItem))
                parent = VisualTreeHelper.GetParent(parent);
            ListBoxItem item = (ListBoxItem)parent;
            item.IsSelected = !item.IsSelected;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            DependencyObject parent = textBox;
            // Values are written back only when focus leaves, chosen by the text box's Name, and
            // either box also sets the row's Type to string.
            while (!(parent is ListBoxItem))
                parent = VisualTreeHelper.GetParent(parent);
            ListBoxItem item = (ListBoxItem)parent;
            CargoAInfo info = (item.DataContext) as CargoAInfo;
            string name = textBox.Name;
            if (name == "TB_Name")
            {
                info.Name = textBox.Text;
                info.Type = typeof(string);
            }
            else
            if (name == "TB_Value")
            {
                info.Type = typeof(string);
                info.Value = textBox.Text;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void Btn_AddInfo_Click(object sender, RoutedEventArgs e)
        {
            // New rows start blank and are dropped by Apply unless they are given a name.
            InfosTmp.Infos.Add(new CargoAInfo());
        }

        private void Btn_RemoveInfo_Click(object sender, RoutedEventArgs e)
        {
            // This returns when no cargo type is selected in LV, even if a detail row is selected.
            if (selectted == null) return;
            CargoAInfo selecttedItem = this.listView.SelectedItem as CargoAInfo;
            if (selecttedItem == null) return;
            // Every row sharing the chosen row's name is removed: with rows W, W and H, choosing
            // either W removes both.
            InfosTmp.Infos.RemoveRange(InfosTmp.Infos.Where(x => x.Name == selecttedItem.Name).ToList());
        }
    }
}
