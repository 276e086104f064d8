using BradeZo.Items;
using BradeZo.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BradeZo.Viewer.View.CargoDir
{
    /// <summary>
    /// 载具类型定义：列出 CargoInfoCollection.ContainerInfos，可新增、修改、删除。
    /// 编辑区显示选中的载具；没有选中时，应用会新增一个载具类型
    /// </summary>
    public partial class ContainerInfoDefineWin : Window
    {
        /// <summary>
        /// The carrier kind being edited; null while a new one is being entered.
        /// </summary>
        ContainerInfo selectted = null;

        public ContainerInfoDefineWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LV.SetBinding(ListView.ItemsSourceProperty, new Binding("ContainerInfos") { Source = CargoInfoCollection.Instance, Mode = BindingMode.OneWay });
            CB_DefaultType.FindChild<ComboBox>().ItemsSource = Enum.GetValues(typeof(ContainerInfo.DefaultTypeEnum));
            LB_LimitedCargoType.FindChild<ListBox>().ItemsSource = CargoInfoCollection.Instance.CargoTypes.Select(x => x.Name).ToList();
            LB_LimitedCargo.FindChild<ListBox>().ItemsSource = CargoInfoCollection.Instance.CargoInfos.Select(x => x.Name).ToList();
            // The window opens with an empty editor, so Apply then adds a new carrier kind.
            Show(null);
        }

        /// <summary>
        /// Fills the editor from a carrier kind, or with the defaults of a new one for null.
        /// </summary>
        private void Show(ContainerInfo info)
        {
            // A fresh ContainerInfo only supplies defaults; nothing is added until Apply. A
            // missing Size shows as 0.
            var c = info ?? new ContainerInfo();
            TB_Name.FindChild<TextBox>().Text = c.Name;
            CB_DefaultType.FindChild<ComboBox>().SelectedItem = c.DefaultType;
            TB_Quality.FindChild<TextBox>().Text = c.Quality.ToString();
            var size = TB_Size.FindChild<CargoSizeConfig>();
            size.SizeWidth = c.Size?.Width ?? 0;
            size.SizeLength = c.Size?.Length ?? 0;
            size.SizeHeight = c.Size?.Height ?? 0;
            TB_ImagePath.FindChild<TextBox>().Text = c.ImagePath;
            CBX_UseSimpleIcon.FindChild<CheckBox>().IsChecked = c.UseSimpleIcon;
            Select(LB_LimitedCargoType.FindChild<ListBox>(), c.LimitedCargoType.Select(x => x.Name));
            Select(LB_LimitedCargo.FindChild<ListBox>(), c.LimitedCargo.Select(x => x.Name));
        }

        private static void Select(ListBox listBox, System.Collections.Generic.IEnumerable<string> names)
        {
            // Cleared first so the previous entry's choices do not carry over.
            listBox.SelectedItems.Clear();
            foreach (var name in names)
                listBox.SelectedItems.Add(name);
        }

        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null after Add_Click clears the selection; the editor and selectted are reset there
            // instead.
            if (LV.SelectedItem == null) return;
            selectted = LV.SelectedItem as ContainerInfo;
            Show(selectted);
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            LV.SelectedIndex = -1;
            selectted = null;
            Show(null);
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (selectted == null) return;
            if (MessageBox.Show(CoreHelper.Map("确定删除该项该操作不可恢复"), CoreHelper.Map("警告"), MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            CargoInfoCollection.Instance.ContainerInfosRemove(selectted);
            selectted = null;
            // Back to new-entry mode, so a following Apply adds rather than modifies.
            Show(null);
        }

        private void Image_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog() { Title = CoreHelper.Map("文件打开路径"), Filter = CoreHelper.Map("M图片文件") };
            if (dialog.ShowDialog() == true)
                TB_ImagePath.FindChild<TextBox>().Text = dialog.FileName;
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            string name = TB_Name.FindChild<TextBox>().Text;
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show(CoreHelper.Map("名称不可为空"));
                return;
            }
            // Another carrier kind of the same name blocks the change; keeping its own name is allowed.
            var same = CargoInfoCollection.Instance.ContainerInfos.Where(x => x.Name == name).FirstOrDefault();
            if (same != null && same != selectted)
            {
                MessageBox.Show(CoreHelper.Map("名称已存在请更换名称后重试"));
                return;
            }
            if (!CoreHelper.isNumber(TB_Quality.FindChild<TextBox>().Text))
            {
                MessageBox.Show(CoreHelper.Map("重量必须为数值"));
                return;
            }

            var c = selectted ?? new ContainerInfo();
            // The previous name is passed to ContainerInfosModify; for example, renaming "A" to
            // "B" passes "A".
            string lastName = c.Name;
            c.Name = name;
            // With no default type chosen, the current value is kept.
            if (CB_DefaultType.FindChild<ComboBox>().SelectedItem is ContainerInfo.DefaultTypeEnum type)
                c.DefaultType = type;
            c.Quality = Convert.ToDouble(TB_Quality.FindChild<TextBox>().Text);
            var size = TB_Size.FindChild<CargoSizeConfig>();
            // Size is always replaced by a new CargoSize, never edited in place.
            c.Size = new CargoSize(size.SizeWidth, size.SizeLength, size.SizeHeight);
            c.ImagePath = TB_ImagePath.FindChild<TextBox>().Text ?? "";
            c.UseSimpleIcon = CBX_UseSimpleIcon.FindChild<CheckBox>().IsChecked == true;

            // Only names of defined cargo types and cargo kinds are kept.
            var typeNames = LB_LimitedCargoType.FindChild<ListBox>().SelectedItems.Cast<string>().ToList();
            c.LimitedCargoType.Clear();
            c.LimitedCargoType.AddRange(CargoInfoCollection.Instance.CargoTypes.Where(x => typeNames.Contains(x.Name)).ToList<ICargoType>());
            var cargoNames = LB_LimitedCargo.FindChild<ListBox>().SelectedItems.Cast<string>().ToList();
            c.LimitedCargo.Clear();
            c.LimitedCargo.AddRange(CargoInfoCollection.Instance.CargoInfos.Where(x => cargoNames.Contains(x.Name)).ToList<ICargoInfo>());

            if (selectted == null)
                CargoInfoCollection.Instance.ContainerInfosAdd(c);
            else
                CargoInfoCollection.Instance.ContainerInfosModify(c, lastName);
            // Selecting the applied entry runs LV_SelectionChanged, which shows it again and
            // leaves the editor in modify mode.
            selectted = c;
            LV.SelectedItem = c;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
