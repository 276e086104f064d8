/*
 * Drives the layer panel: a list bound to the global layer collection, a statistics line, and an
 * edit area used both to create a layer and to change the selected one. Selecting a row sets
 * SelecttedLayer and fills the element counts; while the edit area is open it also reloads the
 * form. Add_Click clears SelecttedLayer so that Apply_Click creates a new layer, while Edit_Click
 * loads the selected layer so that Apply_Click writes back to it. Every add, edit and delete
 * action first checks the map-operation permission and stops silently when it is refused.
 */
using Newtonsoft.Json;
using BradeZo.Model;
using BradeZo.Modules.Authority;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using static BradeZo.Converter.XConverter;
using IsSelectConverter = BradeZo.Modules.UndoRedo.History.IsSelectConverter;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// LayerConfig.xaml 的交互逻辑
    /// </summary>
    public partial class LayerConfig : UserControl
    {

        /// <summary>
        /// The layer the edit form writes to; null means Apply_Click builds and adds a new layer
        /// instead of changing one.
        /// </summary>
        Layer SelecttedLayer = null;
        List<Layer> SelecttedLayers = new List<Layer>();
        /// <summary>
        /// True while the edit area is shown, so that a selection change re-runs Edit_Click and the
        /// form always shows the newly selected layer.
        /// </summary>
        private bool EditorShowFlag { get; set; } = false;

        #region 转换

        /// <summary>
        /// Converter instances kept in static properties so that bindings can share one instance of
        /// each.
        /// </summary>
        public static VisibleConverter VisibleConverter { get; set; } = new VisibleConverter();

        public static VisibleForegroundConverter VisibleForegroundConverter { get; set; } = new VisibleForegroundConverter();

        public static IsLockConverter IsLockConverter { get; set; } = new IsLockConverter();

        public static IsLockForegroundConverter IsLockForegroundConverter { get; set; } = new IsLockForegroundConverter();


        public static ColorConverter ColorConverter { get; set; } = new ColorConverter();

        public static IsSelectConverter IsSelectConverter { get; set; } = new IsSelectConverter();
        #endregion

        public LayerConfig()
        {
            InitializeComponent();

            // One-way binding: the list reads Global.Instance.Layers and never writes back, so
            // layers are added and removed only through LayersAdd and LayersRemove.
            LV_Layers.SetBinding(ListView.ItemsSourceProperty, new Binding("Layers") { Source = Global.Instance, Mode = BindingMode.OneWay });
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Global.Canvas.ConfigAreaClose();
        }

        private void LineColor_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts from the colour currently typed in the text box; on cancel the
            // text and the swatch stay unchanged.
            WindowsAddition.ColorPickerFrm frm = new WindowsAddition.ColorPickerFrm(TB_StrokeColor.Text.ToColor());
            if (frm.ShowDialog() == true)
            {
                Color color = frm.SelectedColor;
                // The text box, not the swatch, is what Apply_Click parses, so it must hold the
                // chosen colour in hex form.
                TB_StrokeColor.Text = color.ToString();
                SolidColorBrush colorBrush = new SolidColorBrush(color);
                // A frozen brush cannot be changed afterwards and costs less for WPF to hold.
                colorBrush.Freeze();
                Border_StrokeColor.Background = colorBrush;
            }
        }

        private void FillColor_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as LineColor_Click, applied to the fill colour text box and its swatch.
            WindowsAddition.ColorPickerFrm frm = new WindowsAddition.ColorPickerFrm(TB_FillColor.Text.ToColor());
            if (frm.ShowDialog() == true)
            {
                Color color = frm.SelectedColor;
                TB_FillColor.Text = color.ToString();
                SolidColorBrush colorBrush = new SolidColorBrush(color);
                colorBrush.Freeze();
                Border_FillColor.Background = colorBrush;
            }
        }

        private void LV_Layers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LV_Layers.SelectionMode == SelectionMode.Single)
            {
                // A null selection, for example after Add_Click clears it, keeps the previous
                // SelecttedLayer and leaves the counts unchanged.
                if (LV_Layers.SelectedItem == null) return;
                SelecttedLayer = LV_Layers.SelectedItem as Layer;
                // Edit_Click runs its own Modify permission check, so without that right the form
                // is not reloaded, but the counts below are still updated.
                if (EditorShowFlag) Edit_Click(null, null);

                if (SelecttedLayer != null)
                {
                    TBK_Items.Text = SelecttedLayer.Children.Count.ToString();
                    // Each count is taken by type over the layer's children; for a layer with 5
                    // children, 2 of them paths and 1 a station, the boxes read 5, 2, 1, 0 and 0.
                    TBK_Paths.Text = SelecttedLayer.Children.Where(x => x is IPath).Count().ToString();
                    TBK_Stations.Text = SelecttedLayer.Children.Where(x => x is StationView).Count().ToString();
                    TBK_Text.Text = SelecttedLayer.Children.Where(x => x is TextView).Count().ToString();
                    TBK_Pics.Text = SelecttedLayer.Children.Where(x => x is PictureView).Count().ToString();
                }
            }
            else if (LV_Layers.SelectionMode == SelectionMode.Multiple)
            {
                if (LV_Layers.SelectedItems == null || LV_Layers.SelectedItems.Count == 0) return;
            }
        }

        #region 图层

        /// <summary>
        /// Shows both editor borders and sets the flag that makes selection changes reload the
        /// form.
        /// </summary>
        public void ShowEditArea()
        {
            EditorShowFlag = true;

            EditorBorder1.Visibility = System.Windows.Visibility.Visible;
            EditorBorder2.Visibility = System.Windows.Visibility.Visible;
        }

        public void HideEditArea()
        {
            EditorShowFlag = false;

            EditorBorder1.Visibility = System.Windows.Visibility.Collapsed;
            EditorBorder2.Visibility = System.Windows.Visibility.Collapsed;
        }

        //添加图层
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Create)) return;

            // The selection is cleared below so that Apply_Click takes its create branch; clearing
            // it fires SelectionChanged, which returns early on a null item.
            ShowEditArea();

            TBK_CreateType.Text = "新建图层".Map();
            LV_Layers.SelectedItem = null;
            SelecttedLayer = null;
            TB_Name.Text = "";
            Slider_StrokeWidth.Value = 3;
            TB_StrokeColor.Text = "#FFFFFF";
            Border_StrokeColor.Background = TB_StrokeColor.Text.ToBrush();
            // In #AARRGGBB form an alpha of 00 makes the default fill fully transparent, while the
            // stroke defaults to opaque white at width 3.
            TB_FillColor.Text = "#00FFFFFF";
            Border_FillColor.Background = TB_FillColor.Text.ToBrush();
            CBX_Visible.IsChecked = true;
            CBX_IsLock.IsChecked = false;
            CBX_IsAllowSelect.IsChecked = true;
            TB_Depth.Text = "0";
            Slider_Aplha.Value = 0;
        }

        //编辑图层
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify)) return;
            // The form needs a layer to copy from; with none, a warning is shown and the edit area
            // stays as it was.
            if (SelecttedLayer == null)
            {
                MessageBox.Show("请线选择一个图层".Map(), "警告".Map());
                return;
            }

            ShowEditArea();

            TBK_CreateType.Text = "编辑图层".Map();
            TB_Name.Text = SelecttedLayer.Name;
            Slider_StrokeWidth.Value = SelecttedLayer.StrokeWidth;
            TB_StrokeColor.Text = SelecttedLayer.Color.ToString();
            Border_StrokeColor.Background = SelecttedLayer.Color.ToBrush();
            TB_FillColor.Text = SelecttedLayer.FillColor.ToString();
            Border_FillColor.Background = SelecttedLayer.FillColor.ToBrush();

            CBX_Visible.IsChecked = SelecttedLayer.Visible;
            CBX_IsLock.IsChecked = SelecttedLayer.IsLock;
            CBX_IsAllowSelect.IsChecked = SelecttedLayer.IsAllowSelect;
            TB_Depth.Text = SelecttedLayer.Depth.ToString();
            Slider_Aplha.Value = SelecttedLayer.Alpha;
        }

        //删除图层
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Delete)) return;
            if (SelecttedLayer != null)
            {
                // Only an explicit No cancels; on Yes the layer is removed, and its elements are
                // removed with it.
                if (MessageBox.Show("M请确认要删除该层吗一旦删除该层内的所有元件都将被删除".Map(), "严重警告".Map(), MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                Global.Instance.LayersRemove(SelecttedLayer);

                // Summary line: layer count, total children across all layers, visible layers and
                // locked layers; with 3 layers holding 4, 0 and 2 children, 2 visible and 1
                // locked, it shows 3, 6, 2 and 1.
                TBK_Info.Text = string.Format("共计".Map() + ":{0}" + "个图层".Map() + ", {1}" + "个元素".Map() + ", " + "显示了".Map() + "{2}" + "个".Map() + ",  " + "锁定了".Map() + "{3}" + "个".Map(),
                    Global.Instance.Layers.Count,
                     Global.Instance.Layers.Sum((x) => x.Children.Count),
                    Global.Instance.Layers.Where((x) => x.Visible).Count(),
                     Global.Instance.Layers.Where((x) => x.IsLock).Count());

            }
        }

        //应用
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.Instance.AuthorityAccess(MainOperateEnum.MapOperate, AuthorityOperateEnum.Modify)) return;
            // Both checks run before any field is written, so a failed check changes nothing and
            // creates nothing.
            if (string.IsNullOrEmpty(TB_Name.Text))
            {
                MessageBox.Show("必须输入名称".Map(), "错误".Map());
                return;
            }
            if (!TB_Depth.Text.isNumber())
            {
                MessageBox.Show("深度必须是数值类型".Map(), "错误".Map());
                return;
            }

            if (SelecttedLayer != null)
            {
                SelecttedLayer.Name = TB_Name.Text;
                SelecttedLayer.StrokeWidth = (float)Slider_StrokeWidth.Value;
                SelecttedLayer.Color = TB_StrokeColor.Text.ToColor();
                SelecttedLayer.FillColor = TB_FillColor.Text.ToColor();
                // The casts assume each checkbox holds true or false, not null.
                SelecttedLayer.Visible = (bool)CBX_Visible.IsChecked;
                SelecttedLayer.IsLock = (bool)CBX_IsLock.IsChecked;
                SelecttedLayer.IsAllowSelect = (bool)CBX_IsAllowSelect.IsChecked;

                if (TB_Depth.Text.isNumber())
                    SelecttedLayer.Depth = Convert.ToInt32(TB_Depth.Text);
                SelecttedLayer.Alpha = Slider_Aplha.Value;

                // After the layer's properties change, each child's Depth is copied into
                // DepthSimple.
                foreach (var item in SelecttedLayer.Children)
                    item.DepthSimple = item.Depth;
            }
            else
            {
                // The depth conversion here relies on the isNumber check above; an empty or
                // non-numeric value never reaches it.
                Layer layer = new Layer(TB_Name.Text, Global.Instance.CurrentNetwork)
                {
                    Name = TB_Name.Text,
                    StrokeWidth = (float)Slider_StrokeWidth.Value,
                    Color = TB_StrokeColor.Text.ToColor(),
                    FillColor = TB_FillColor.Text.ToColor(),
                    Visible = (bool)CBX_Visible.IsChecked,
                    IsLock = (bool)CBX_IsLock.IsChecked,
                    IsAllowSelect = (bool)CBX_IsAllowSelect.IsChecked,
                    Depth = Convert.ToInt32(TB_Depth.Text),
                    Alpha = Slider_Aplha.Value,
                };

                foreach (var item in layer.Children)
                    item.DepthSimple = item.Depth;

                // Adding goes through Global.Instance so that the bound list picks up the new
                // layer.
                Global.Instance.LayersAdd(layer);
            }
            // Same summary as after a delete, recomputed so that name, visibility or lock changes
            // show at once.
            TBK_Info.Text =  string.Format("共计".Map() + ":{0}" + "个图层".Map() + ", {1}" + "个元素".Map() + ", " + "显示了".Map() + "{2}" + "个".Map() + ",  " + "锁定了".Map() + "{3}" + "个".Map(),
                    Global.Instance.Layers.Count,
                     Global.Instance.Layers.Sum((x) => x.Children.Count),
                    Global.Instance.Layers.Where((x) => x.Visible).Count(),
                     Global.Instance.Layers.Where((x) => x.IsLock).Count());

        }

        //融合
        private void Combine_Click(object sender, RoutedEventArgs e)
        {


        }

        //取消
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the editor; values already typed stay in the controls until Add_Click or
            // Edit_Click reloads them.
            HideEditArea();
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the summary line when the control loads, before any add, edit or delete has
            // run.
            TBK_Info.Text = string.Format("共计".Map() + ":{0}" + "个图层".Map() + ", {1}" + "个元素".Map() + ", " + "显示了".Map() + "{2}" + "个".Map() + ",  " + "锁定了".Map() + "{3}" + "个".Map(),
                    Global.Instance.Layers.Count,
                     Global.Instance.Layers.Sum((x) => x.Children.Count),
                    Global.Instance.Layers.Where((x) => x.Visible).Count(),
                     Global.Instance.Layers.Where((x) => x.IsLock).Count());
        }
    }
}
