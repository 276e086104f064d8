/*
 * Edits a list-type configuration as a table. On load it builds one grid column for each top-level
 * child of Config.Root, typed by that child's ConfigTypeEnum. It shows the rows of a JArray in
 * which each row is a JObject keyed by column name. Add appends a row filled with default values.
 * On unload the array is written back to Config.ListData. Nested children below the top level get
 * no columns.
 */
using BradeZo.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace BradeZo.Modules.ConfigCenter
{
    /// <summary>
    /// RowsEditor.xaml 的交互逻辑
    /// </summary>
    public partial class RowsEditor : UserControl
    {
        /// <summary>
        /// A property so each Boolean column binding can use this one converter instance.
        /// </summary>
        public BooleanToStringConverter BooleanToStringConverter { get; set; } = new BooleanToStringConverter();
        public ConfigType Config {get;set;}
        /// <summary>
        /// Starts empty and is replaced by Config.ListData on load when that list exists, so edits
        /// change the config's own array.
        /// </summary>
        public JArray Data { get; set; } = new JArray();
        public RowsEditor()
        {
            InitializeComponent(); 
        }

        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Defaults depend on the column type: Boolean is false, Double is 0.0, Int is 0 and String
        /// is empty; any other type is null. For example, columns (Name: String, On: Boolean) give
        /// {"Name":"","On":false}. Nothing is added when Config is null.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (Config != null)
            {
                JObject obj = new JObject();
                //默认值
                foreach (var item in Config.Root.Children)
                {
                    if (item.Type == ConfigTypeEnum.Boolean)
                        obj.Add(new JProperty(item.Name, false));
                    else if (item.Type == ConfigTypeEnum.Double)
                        obj.Add(new JProperty(item.Name, 0.0));
                    else if (item.Type == ConfigTypeEnum.Int)
                        obj.Add(new JProperty(item.Name, 0));
                    else if (item.Type == ConfigTypeEnum.String)
                        obj.Add(new JProperty(item.Name, ""));
                    else
                        obj.Add(new JProperty(item.Name, null));
                }
                Data.Add(obj);
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each cell is built from a FrameworkElementFactory template bound TwoWay to the property
        /// that has the column's name, so edits go straight into the row's JObject.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //绘制GridVew
            if (Config != null)
            {
                GridView gridView = new GridView();
                gridView.ColumnHeaderContainerStyle = Application.Current.FindResource("Normal_ListViewHead") as Style;
                LV.View = gridView;

                foreach (var item in Config.Root.Children)
                {
                    GridViewColumn column = new GridViewColumn();
                    column.Header = item.Name;
                    column.Width = 120;
                    FrameworkElementFactory template = null;
                    if (item.Type == ConfigTypeEnum.Boolean)
                    {
                        template = new FrameworkElementFactory(typeof(CheckBox));
                        var binding = new Binding(item.Name);
                        // Check-box cells convert through BooleanToStringConverter, so the check
                        // box is ticked only when the row value's text is exactly "true", and
                        // writes "true" or "false".
                        binding.Converter = this.BooleanToStringConverter;
                        binding.Mode = BindingMode.TwoWay;
                        template.SetValue(CheckBox.IsCheckedProperty, binding);
                        template.SetValue(FrameworkElement.HeightProperty, 27.0);
                        template.SetValue(CheckBox.ForegroundProperty, Application.Current.FindResource("按钮前景") as Brush);
                        template.SetValue(CheckBox.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
                        template.SetValue(FrameworkElement.StyleProperty, Application.Current.FindResource("普通勾选框") as Style);
                    }
                    else
                    {
                        template = new FrameworkElementFactory(typeof(TextBox));
                        var binding = new Binding(item.Name); //绑定的值
                        binding.Mode = BindingMode.TwoWay;
                        template.SetValue(TextBox.TextProperty, binding);
                        template.SetValue(FrameworkElement.HeightProperty, 27.0);
                        // Negative side margins stretch the text box to fill the grid cell's
                        // padding.
                        template.SetValue(FrameworkElement.MarginProperty,new Thickness(-8.5,0,-4,0));
                        template.SetValue(Control.ForegroundProperty, Application.Current.FindResource("按钮前景") as Brush);
                        template.SetValue(Control.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
                        template.SetValue(FrameworkElement.StyleProperty, Application.Current.FindResource("普通文本框样式_UI") as Style);
                        template.SetValue(ControlAttachProperty.CornerRadiusProperty, new CornerRadius(0));
                        template.AddHandler(LostFocusEvent, new RoutedEventHandler(TextBox_LostFocus));
                    }
                    DataTemplate dataTemplate = new DataTemplate();
                    dataTemplate.VisualTree = template;

                    column.CellTemplate = dataTemplate;
                    gridView.Columns.Add(column);
                }
                

                // A null ListData keeps the empty Data array, which Unloaded then stores in the
                // config.
                if (Config.ListData != null)
                {
                    Data = Config.ListData;
                }

                LV.ItemsSource = Data;
            }
        }

        /// <summary>
        /// Writes the array back even when nothing was added, so after one load and unload the
        /// config always has a list.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            //保存数据变化
            Config.ListData = Data;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
