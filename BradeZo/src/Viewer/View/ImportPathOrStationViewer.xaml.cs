using BradeZo.Model;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 从Json文件导入路径和站点：文件是一个数组，每项有 X、Y，路径另有终点 X2、Y2。
    /// 选中的项放在 Selections，选择的坐标系放在 SelecttedDot（不选则按像素坐标）
    /// </summary>
    public partial class ImportPathOrStationViewer : Window
    {
        /// <summary>
        /// One entry of the file. An end point of (0, 0) makes it a station at X, Y; otherwise it is
        /// a line from (X, Y) to (X2, Y2).
        /// </summary>
        public class PathOrStation
        {
            public double X { get; set; }
            public double Y { get; set; }
            public double X2 { get; set; }
            public double Y2 { get; set; }
            public string TypeName => X2 != 0 || Y2 != 0 ? CoreHelper.Map("路径") : CoreHelper.Map("站点");
        }

        /// <summary>
        /// Null until Apply; Apply with nothing selected leaves it null.
        /// </summary>
        public List<PathOrStation> Selections { get; set; } = null;

        public DotInfo SelecttedDot { get; set; } = null;

        public ImportPathOrStationViewer()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CB_Dots.ItemsSource = DotInfoCollection.Instance.Dots.ToList();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog() { Filter = "Json|*.json" };
            if (dialog.ShowDialog() != true) return;
            try
            {
                var arr = JArray.Parse(System.IO.File.ReadAllText(dialog.FileName));
                // Missing coordinates read as 0.
                LV.ItemsSource = arr.OfType<JObject>().Select(x => new PathOrStation()
                {
                    X = x["X"]?.ToObject<double>() ?? 0,
                    Y = x["Y"]?.ToObject<double>() ?? 0,
                    X2 = x["X2"]?.ToObject<double>() ?? 0,
                    Y2 = x["Y2"]?.ToObject<double>() ?? 0,
                }).ToList();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, CoreHelper.Map("错误"));
            }
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            LV.SelectAll();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            Selections = LV.SelectedItems.Cast<PathOrStation>().ToList();
            SelecttedDot = CB_Dots.SelectedItem as DotInfo;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
