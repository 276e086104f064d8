/*
 * A WPF window for defining cargo records. The upper list LV shows
 * CargoInfoCollection.Instance.CargoInfos, and a side editor (Editor, in column 1 of SecondGrid)
 * opens either for a new record held in Added or for an existing one held in Modified. DefaultShow
 * or ShowSelectted fills the editor fields. The name/value detail rows are edited on a working
 * copy, InfosTmp, bound to listView, so the stored record is untouched until Apply_Click.
 * Apply_Click validates the name, writes the fields and a clone of InfosTmp into the target, calls
 * CargoInfoAdd or CargoInfoModify, then hides the editor and clears selectted, Added and Modified.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.UControl;
using System;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Viewer.View.CargoDir
{
    /// <summary>
    /// CargoInfoDefineWin.xaml 的交互逻辑
    /// </summary>
    public partial class CargoInfoDefineWin : Window
    {
        /// <summary>
        /// Set once in Window_Loaded; it stays null if TB_Type contains no MultiComboBox.
        /// </summary>
        UControl.MultiComboBox comboBox = null;
        /// <summary>
        /// Current list item, set by a selection change or a double click and cleared after
        /// Apply_Click.
        /// </summary>
        ICargoInfo selectted = null;

        public CargoInfoDefineWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The editor starts hidden, and its grid column is collapsed to zero width until Add,
            // Modify or a double click opens it at 250 px.
            Editor.Visibility = Visibility.Collapsed;
            SecondGrid.ColumnDefinitions[1].Width = new GridLength(0);

            comboBox = TB_Type.FindChild<MultiComboBox>();
            if (comboBox != null)
            {
                // The items are type names (strings); Apply_Click maps the selected names back to
                // ICargoType objects by name.
                comboBox.ItemsSource = CargoInfoCollection.Instance.CargoTypes.Select(x => x.Name).ToList();
            }

            LV.SetBinding(ListView.ItemsSourceProperty, new Binding()
            {
                Source = CargoInfoCollection.Instance,
                Path = new PropertyPath("CargoInfos"),
                Mode = BindingMode.OneWay,
            });
        }

        /// <summary>
        /// 新增的专属属性
        /// </summary>
        ICargoInfo Added
        {
            // Non-null only while an add is in progress; Apply_Click then uses it as the target
            // and passes it to CargoInfoAdd.
            get;
            set;
        }

        /// <summary>
        /// 修改的专属属性
        /// </summary>
        ICargoInfo Modified
        {
            // The existing record being edited; Apply_Click reads its Name before overwriting it
            // and passes that old name to CargoInfoModify.
            get;
            set;
        }

        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselection, including the SelectedIndex = -1 set at the end of Apply_Click, returns
            // here, so the detail list keeps its last binding.
            if (LV.SelectedItem == null) return;

            selectted = LV.SelectedItem as ICargoInfo;

            // With the editor open, picking another item abandons any pending add and switches the
            // editor to modifying the new selection.
            if (Editor.Visibility == Visibility.Visible)
            {
                if (Added != null)
                    Added = null;

                ShowSelectted();

                Modified = selectted;
            }

            // The old binding is cleared first so listView never shows rows from the previous
            // working copy.
            BindingOperations.ClearAllBindings(listView);
            // A clone, so adding, removing or editing rows in listView does not touch the stored
            // record until Apply_Click copies it back.
            InfosTmp = selectted.Infos.Clone();

            if (InfosTmp != null)
                listView.SetBinding(ListView.ItemsSourceProperty, new Binding()
                {
                    Source = InfosTmp,
                    Path = new PropertyPath("Infos"),
                    Mode = BindingMode.OneWay,
                });
        }

        public void DefaultShow()
        {
            TB_Name.FindChild<TextBox>().Text = "";
            // The numeric fields are reset to "0" rather than left empty.
            TB_Quality.FindChild<TextBox>().Text = "0";
            TB_Size.FindChild<CargoSizeConfig>().SizeWidth = 0;
            TB_Size.FindChild<CargoSizeConfig>().SizeHeight = 0;
            TB_Size.FindChild<CargoSizeConfig>().SizeLength = 0;
            TB_RotateAngle.FindChild<TextBox>().Text = "0";
            CB_NotCalcAreaLock.FindChild<CheckBox>().IsChecked = false;
            TB_Image.FindChild<Image>().Source = null;
            TB_ImagePath.FindChild<TextBox>().Text = "";
            comboBox.SelectedItems.Clear();
        }

        public void ShowSelectted()
        {
            if (selectted == null) return;

            TB_Name.FindChild<TextBox>().Text = selectted.Name;
            TB_Quality.FindChild<TextBox>().Text = selectted.Quality.ToString();
            // When Size is null, the size control keeps whatever values it showed before.
            if(selectted.Size != null)
            {
                TB_Size.FindChild<CargoSizeConfig>().SizeWidth = selectted.Size.Width;
                TB_Size.FindChild<CargoSizeConfig>().SizeHeight = selectted.Size.Height;
                TB_Size.FindChild<CargoSizeConfig>().SizeLength = selectted.Size.Length;
            }
            TB_RotateAngle.FindChild<TextBox>().Text = selectted.ImageRotate.ToString();
            CB_NotCalcAreaLock.FindChild<CheckBox>().IsChecked = selectted.NotCalcAreaLock;
            TB_Image.FindChild<Image>().Source = selectted.ImageSource;
            TB_ImagePath.FindChild<TextBox>().Text = selectted.ImagePath;
            // Converted to names so they match the string items given to comboBox in
            // Window_Loaded.
            var t = selectted.CargoType.Select(x => x.Name).ToList();
            comboBox.SelectedItems.Clear();
            foreach (var cargoType in t)
            {
                comboBox.SelectedItems.Add(cargoType);
            }
        }

        private void UploadImage_Click(object sender, RoutedEventArgs e)
        {
            // Copies the chosen image into the project's Images folder and points the editor at
            // the copy. If any step throws, the exception is swallowed; this can leave the path
            // text set without a preview if only the image lookup fails.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = CoreHelper.Map("文件打开路径");
            openFileDialog.Filter = CoreHelper.Map("M图片文件");
            openFileDialog.AddExtension = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = openFileDialog.FileName;

                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        string t = System.IO.Path.GetFileName(path);
                        // Only the file name is kept, so a source whose name matches an existing
                        // file in Images reuses that file without overwriting it.
                        if (!System.IO.File.Exists(SCanvas.ProjDir["Images"] + "\\" + t))
                            System.IO.File.Copy(path, SCanvas.ProjDir["Images"] + "\\" + t);

                        // The full path is shown here; Apply_Click shortens it to a path relative
                        // to the project when it lies under the project's Images folder.
                        TB_ImagePath.FindChild<TextBox>().Text = SCanvas.ProjDir["Images"] + "\\" + t;
                        TB_Image.FindChild<Image>().Source = DrawingAsset.SKImageLib[SCanvas.ProjDir["Images"] + "\\" + t].ImageSource;
                    }
                    catch
                    {

                    }
                }
            }
        }

        private void ClearImage_Click(object sender, RoutedEventArgs e)
        {
            TB_Image.FindChild<Image>().Source = null;
            TB_ImagePath.FindChild<TextBox>().Text = "";
        }

        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            // Opens the editor on blank fields with a fresh CargoInfo and an empty detail list.
            Editor.Visibility = Visibility.Visible;
            SecondGrid.ColumnDefinitions[1].Width = new GridLength(250, GridUnitType.Pixel);
            Added = new CargoInfo();
            DefaultShow();

            BindingOperations.ClearAllBindings(listView);
            InfosTmp = new CargoAInfos();

            if (InfosTmp != null)
                listView.SetBinding(ListView.ItemsSourceProperty, new Binding()
                {
                    Source = InfosTmp,
                    Path = new PropertyPath("Infos"),
                    Mode = BindingMode.OneWay,
                });
        }

        private void Btn_Modify_Click(object sender, RoutedEventArgs e)
        {
            if (selectted == null) return;

            // The fields are filled before the editor becomes visible, so it never shows stale
            // values.
            ShowSelectted();
            Editor.Visibility = Visibility.Visible;
            SecondGrid.ColumnDefinitions[1].Width = new GridLength(250, GridUnitType.Pixel);
            // Must run before Modified is set, so that Apply_Click takes the modify path instead
            // of adding a new record.
            DropPendingAdd();
            Modified = selectted;
        }

        /// <summary>
        /// A pending add is dropped with its empty detail list, so the selection's own details are
        /// shown and saved.
        /// </summary>
        private void DropPendingAdd()
        {
            if (Added == null) return;
            Added = null;
            BindingOperations.ClearAllBindings(listView);
            InfosTmp = selectted.Infos.Clone();
            if (InfosTmp != null)
                listView.SetBinding(ListView.ItemsSourceProperty, new Binding("Infos") { Source = InfosTmp, Mode = BindingMode.OneWay });
        }

        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (selectted == null) return;
            // Nothing is removed unless the user answers Yes.
            var t = MessageBox.Show(CoreHelper.Map("确定删除该项该操作不可恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo);

            if (t == MessageBoxResult.No) return;

            // The cast to CargoInfo means the collection receives the concrete type.
            CargoInfoCollection.Instance.CargoInfoRemove(selectted as CargoInfo);

            DefaultShow();
            Editor.Visibility = Visibility.Collapsed;
            SecondGrid.ColumnDefinitions[1].Width = new GridLength(0);

            // The detail list is unbound so the removed item's rows disappear.
            BindingOperations.ClearAllBindings(listView);
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // An empty name is rejected before anything is written.
            if (string.IsNullOrEmpty(TB_Name.FindChild<TextBox>().Text))
            {
                MessageBox.Show(CoreHelper.Map("名称不可为空"));
 
                return;
            }
            // Captured before the name is overwritten below, so CargoInfoModify receives the name
            // the record had before this edit.
            string lastname = Modified?.Name;
            ICargoInfo ci = null;
            if(Added != null)
            {
                ci = Added;
            }
            else if(Modified != null)
            {
                // Uniqueness is checked only when modifying, and by reference, so keeping a
                // record's own name passes. Renaming "A" to "B" while another "B" exists shows the
                // message and changes nothing.
                var nameTest = TB_Name.FindChild<TextBox>().Text;
                var c = CargoInfoCollection.Instance.CargoInfos.Where(x => x.Name == nameTest).FirstOrDefault();
                if (c != null && c != Modified)
                {
                    MessageBox.Show(CoreHelper.Map("名称已存在请更换名称后重试"));
                    return;
                }
                ci = Modified;
            }

            ci.Name = TB_Name.FindChild<TextBox>().Text;
            // A non-numeric quality leaves the target's current value unchanged.
            if (TB_Quality.FindChild<TextBox>().Text?.isNumber() == true)
                ci.Quality = Convert.ToDouble(TB_Quality.FindChild<TextBox>().Text);
            
            var size = TB_Size.FindChild<CargoSizeConfig>();
            // The constructor takes width, length, height in that order, not the control's width,
            // height, length order.
            ci.Size = new CargoSize(size.SizeWidth, size.SizeLength, size.SizeHeight);

            ci.CargoType.Clear();

            // Selected names with no matching cargo type are dropped, and each remaining name maps
            // to the first type with that name.
            var types = comboBox.SelectedItems.Cast<string>().ToList().Where(x => CargoInfoCollection.Instance.CargoTypes.Where(y => y.Name == x).Any()).Select(x => CargoInfoCollection.Instance.CargoTypes.Where(y => y.Name == x).FirstOrDefault()).ToList<ICargoType>();
            if (types != null)
                ci.CargoType.AddRange(types);

            var imgR = TB_RotateAngle.FindChild<TextBox>().Text;
            if(imgR?.isNumber() == true)
                ci.ImageRotate = Convert.ToDouble(TB_RotateAngle.FindChild<TextBox>().Text);

            ci.NotCalcAreaLock = CB_NotCalcAreaLock.FindChild<CheckBox>().IsChecked.Value;

            // CargoType was changed in place, so change notification for the derived
            // CargoTypeString is raised by hand.
            ci.OnPropertyChanged("CargoTypeString");

            var imgPath = TB_ImagePath.FindChild<TextBox>().Text;

            // An image path under <project file's folder>\<PureString(ProjectName)>\Images becomes
            // relative. For example, with the project file at D:\p\x.proj and a cleaned name of
            // Demo, "D:\p\Demo\Images\a.png" is stored as "\Images\a.png". Any other path is
            // stored unchanged.
            if (!string.IsNullOrEmpty(Global.Instance.CurrentProjectPath))
            {
                if(!string.IsNullOrEmpty(imgPath))
                {
                    string baseDir = System.IO.Path.GetDirectoryName(Global.Instance.CurrentProjectPath);
                    string imgDir = baseDir + "\\" + SCanvas.PureString(Model.DataModel.model.ProjectName) + "\\Images";
                    if (imgPath.StartsWith(imgDir))
                        imgPath = "\\Images" + imgPath.Substring(imgDir.Length);
                }
            }

            ci.ImagePath = imgPath;

            //移除掉name为空的item
            var rm = InfosTmp.Infos.Where(x => string.IsNullOrEmpty(x.Name)).ToList();
            // Rows added with Btn_AddInfo but never given a name are discarded here.
            InfosTmp.Infos.RemoveRange(rm);


            // The record gets its own clone, so it shares no rows with the working copy.
            ci.Infos = InfosTmp.Clone();
            if (Added != null)
                CargoInfoCollection.Instance.CargoInfoAdd(Added as CargoInfo);
            if (Modified != null)
                CargoInfoCollection.Instance.CargoInfoModify(Modified as CargoInfo, lastname);

            SecondGrid.ColumnDefinitions[1].Width = new GridLength(0);
            Editor.Visibility = Visibility.Collapsed;

            //添加完成时清理
            selectted = null;
            // Both are cleared so the next Apply_Click cannot reuse a finished add or modify
            // target.
            Added = null;
            Modified = null;

            // Clearing the list selection fires LV_SelectionChanged with no item, which returns
            // early.
            LV.SelectedIndex = -1;
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        #region 窗口基本操作相关
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove returns only after the button is released, and the MouseUp is raised
            // afterwards for any handler that listens for it.
            e.Handled = true;
            this.DragMove();
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = Mouse.MouseUpEvent });
        }
        /// <summary>
        /// Window bounds saved by Max before it fills the work area, and restored on the next call.
        /// </summary>
        double leftPrev = 0;
        double topPrev = 0;
        double widthPrev = 0;
        double heightPrev = 0;
        /// <summary>
        /// True while the window is stretched over the work area by Max.
        /// </summary>
        public bool MaxFlag { get; set; } = false;
        private void Min(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Max(object sender, RoutedEventArgs e)
        {
            // Maximizing is done by setting the bounds to SystemParameters.WorkArea rather than by
            // using WindowState.Maximized.
            WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                leftPrev = this.Left; topPrev = this.Top; widthPrev = this.ActualWidth; heightPrev = this.ActualHeight;
                Left = SystemParameters.WorkArea.Left;
                Top = SystemParameters.WorkArea.Top;
                Height = SystemParameters.WorkArea.Height;
                Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // If the saved bounds already equal the work area, restoring them would change
                // nothing, so the window becomes 800x600 and centred instead. On a 1920x1040 work
                // area that puts it at Left 560, Top 220.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    Width = 800;
                    Height = 600;
                    Left = SystemParameters.WorkArea.Width / 2 - Width / 2;
                    Top = SystemParameters.WorkArea.Height / 2 - Height / 2;
                }
                else
                {
                    Left = leftPrev;
                    Top = topPrev;
                    Height = heightPrev;
                    Width = widthPrev;
                }
                MaxFlag = false;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        /// <summary>
        /// Does the same as Btn_Modify_Click, but takes the record directly from the clicked list
        /// item.
        /// </summary>
        private void LV_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (LV.SelectedItem == null) return;

            selectted = LV.SelectedItem as ICargoInfo;
            if (selectted == null) return;

            ShowSelectted();
            Editor.Visibility = Visibility.Visible;
            SecondGrid.ColumnDefinitions[1].Width = new GridLength(250, GridUnitType.Pixel);
            DropPendingAdd();
            Modified = selectted;
        }

        /// <summary>
        /// Working copy of the detail rows shown in listView; it is null until the first selection
        /// or Add.
        /// </summary>
        CargoAInfos InfosTmp
        {
            get;
            set;
        }

        private void Btn_AddInfo_Click(object sender, RoutedEventArgs e)
        {
            if (InfosTmp == null) return;
            // New rows start with no name, and Apply_Click drops them unless a name is entered.
            InfosTmp.Infos.Add(new CargoAInfo());
        }

        private void Btn_RemoveInfo_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no list item is selected, including during an add started with
            // nothing selected.
            if (selectted == null) return;
            var selecttedItem = listView.SelectedItem as CargoAInfo;
            if (selecttedItem == null) return;
            // Every row with the same name as the selected row is removed, not just the selected
            // one.
            var infos = InfosTmp.Infos.Where(x => x.Name == selecttedItem.Name).ToList();
            InfosTmp.Infos.RemoveRange(infos);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            DependencyObject obj = textBox;
            // Walks up the visual tree from the focused cell editor to its row. Focusing toggles
            // that row's selection, which is what Btn_RemoveInfo_Click reads.
            while (!(obj is ListViewItem))
                obj = VisualTreeHelper.GetParent(obj);
            ListViewItem item = (ListViewItem)obj;
            item.IsSelected = !item.IsSelected;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            DependencyObject obj = textBox;
            // Same walk up to the row, whose DataContext is the CargoAInfo in InfosTmp that this
            // TextBox edits.
            while (!(obj is ListViewItem))
                obj = VisualTreeHelper.GetParent(obj);
            ListViewItem item = (ListViewItem)obj;
            var p = item.DataContext as CargoAInfo;

            var name = textBox.Name;

            // The TextBox name decides the target: TB_Name sets Name and TB_Value sets Value.
            // Either way the row's Type is set to string.
            if (name == "TB_Name")
            {
                p.Name = textBox.Text;
                p.Type = typeof(string);
            }
            else if(name == "TB_Value")
            {
                p.Type = typeof(string);
                p.Value = textBox.Text;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
