/*
 * Plots live values coming from an endpoint as time-stamped lines on an OxyPlot chart. Init builds
 * the plot model with a time axis along the bottom, a linear axis on the left and a legend, then
 * subscribes to the editor's item collection. Each added (name, value) tuple finds or creates the
 * line for that name and appends a point stamped with the current time. Each line's point list is
 * capped by the static MaxRecordCount, which every instance shares, and the oldest points are
 * dropped first. Pause only suppresses redraws, so data keeps accumulating while paused; Reset
 * events and the reset button drop every line.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows;
using OxyPlot;
using System.Text.RegularExpressions;
using OxyPlot.Axes;

namespace BradeZo.Dispatch.LowCode.Controls.Editor
{
    /// <summary>
    /// EditorTimeChart.xaml 的交互逻辑
    /// </summary>
    public partial class EditorTimeChart : UserControl, IEditor, INotifyPropertyChanged
    {
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged = null;

        public Endpoint Model { get; set; }
        PlotModel plotModel = null; 
        public List<LineSeriesType> LineSeriesCollections { get; set; } = new List<LineSeriesType>();
        private readonly object lockLineSeriesCollections = new object(); 
        /// <summary>
        /// Static, so changing it from one chart's checkbox changes the cap for every line in every
        /// instance.
        /// </summary>
        public static int MaxRecordCount { get; set; } = 256;  

        public EditorTimeChart(Endpoint endpoint)
        {
            InitializeComponent();
            Model = endpoint;
            Init();
        }

        /// <summary>
        /// Pairs a name with an OxyPlot line series and the point list that the series reads
        /// directly, so appending to Data changes what is drawn at the next invalidation.
        /// </summary>
        public class LineSeriesType
        {
            public string Name { get; set; }
            public OxyPlot.Series.LineSeries LineSeries { get; set; }
            public List<DataPoint> Data { get; set; } = new List<DataPoint>();

            private readonly object lockData = new object();
            public OxyPlot.PlotModel Parent { get; set; }
            public void Create(PlotModel parent, string name)
            {
                Parent = parent;
                Name = name;
                LineSeries = new OxyPlot.Series.LineSeries
                {
                    Title = Name,
                    MarkerSize = 0,
                    StrokeThickness = 2,
                    TextColor = OxyColor.FromRgb(200, 200, 200),
                };

                // {2} is the X value shown as minutes:seconds milliseconds and {4} is the Y value.
                LineSeries.TrackerFormatString = "{2:mm:ss fff},\n{4}";

                // The series holds this exact list instance, so Data must not be replaced after
                // Create, or the series keeps drawing the old list.
                LineSeries.ItemsSource = Data;
                Parent.Series.Add(LineSeries);
            }
            public void AddData(double data)
            {
                var src = new DataPoint(OxyPlot.Axes.DateTimeAxis.ToDouble(DateTime.Now), data);
                AddData(src);
            }
            public void AddData(DataPoint data)
            {
                lock (lockData)
                {
                    Data.Add(data);
                    // Removes at most one point per add. With a cap of 256 and 256 points, an add
                    // gives 257 and then drops the oldest, leaving 256. After the cap is lowered,
                    // RefreshData has to trim the excess.
                    if (Data.Count > MaxRecordCount) Data.RemoveAt(0);
                }
            }
            public void RefreshData()
            {
                lock (lockData)
                { 
                    // Trims from the front until the count fits. For example, 2048 points with the
                    // cap back at 256 lose their 1792 oldest entries.
                    while (true)
                    {
                        if (Data.Count > MaxRecordCount) Data.RemoveAt(0);
                        else break;
                    } 
                }
            }
            public void Delete()
            {
                // Detaches the series from the chart but does not remove this object from any
                // collection that holds it.
                Parent.Series.Remove(LineSeries);
                lock (lockData)
                {
                    Data.Clear();
                }
                LineSeries = null;
            }


        }
        public OxyPlot.PlotModel PlotModel
        {
            get { return plotModel; }
            set
            {
                plotModel = value;
                OnPropertyChanged("PlotModel");
            }
        }
        public void LineSeriesCollectionsAdd(LineSeriesType series)
        {
            lock (lockLineSeriesCollections)
            {
                // LineSeriesType does not override Equals, so duplicates are detected by
                // reference.
                if (!LineSeriesCollections.Contains(series)) LineSeriesCollections.Add(series);
            }
        }

        public void LineSeriesCollectionsRemove(LineSeriesType series)
        {
            lock (lockLineSeriesCollections)
            {
                if (LineSeriesCollections.Contains(series)) LineSeriesCollections.Remove(series);
            }
        }

        public void LineSeriesCollectionsClear()
        {
            lock (lockLineSeriesCollections)
            {
                LineSeriesCollections.Clear();
            }
        }

        public LineSeriesType GetLineSeriesCollections(string name)
        {
            lock (lockLineSeriesCollections)
            {
                // Exact, case-sensitive name match; returns null when no line has that name.
                LineSeriesType line = LineSeriesCollections.Where(x => x.Name == name).FirstOrDefault();
                return line;
            }
        }

        public int GetLineSeriesCollectionsIndex(LineSeriesType line)
        {
            lock (lockLineSeriesCollections)
            {
                // The index doubles as the vertical band for boolean lines; it is -1 if the line
                // is absent.
                return LineSeriesCollections.IndexOf(line);
            }
        }

        public void RefreshLineSeriesCollectionsDataCount()
        {
            lock (lockLineSeriesCollections)
            {
                foreach (var item in LineSeriesCollections)
                { 
                    item.RefreshData();
                }
            }
        }
        public void CreateLineSeriesCollections(string name)
        {
            // Returns without change when a line of that name already exists. Otherwise the series
            // is created on the current PlotModel, which is null until Init has run.
            if (GetLineSeriesCollections(name) != null) return;
            lock (lockLineSeriesCollections)
            {
                LineSeriesType line = new LineSeriesType() { Name = name };
                LineSeriesCollections.Add(line);
                line.Create(PlotModel, name);
            }
        }

        public void LineSeriesCollectionsAddData(string name, object val)
        {
            if (val == null) return;
            LineSeriesType line = GetLineSeriesCollections(name);
            if (line != null)
            {
                bool value = false;
                // A boolean adds two points almost at the same instant, drawing a vertical step.
                // Each line is offset by index × 1.2 into its own band. For the line at index 2
                // the base is 2.4: true adds 2.4 then 3.4 and ends high, while false adds 3.4 then
                // 2.4 and ends low.
                if (val is bool)
                {
                    value = (bool)val;
                    var xindex = GetLineSeriesCollectionsIndex(line);
                    if (value)
                    {
                        line.AddData(0 + xindex * 1.2);
                        line.AddData(1 + xindex * 1.2);
                    }
                    else
                    {
                        line.AddData(1 + xindex * 1.2);
                        line.AddData(0 + xindex * 1.2);
                    }
                }
                else if (IsNumber(val) || isNumber(val.ToString()))
                {
                    try
                    {
                        double cdata = Convert.ToDouble(val);
                        line.AddData(cdata);
                    }
                    catch { }

                }
            }
        }
        public void Init()
        {
            PlotModel = new OxyPlot.PlotModel();
            // plot1 is the plot view declared in XAML; it renders this model.
            plot1.Model = PlotModel;

           // Axis labels show only minutes and seconds, so times an hour apart share a label.
           Func<double, string> LabelFormatter = x => OxyPlot.Axes.DateTimeAxis.ToDateTime(x).ToString("mm:ss");
             
            PlotModel.PlotAreaBorderColor = OxyColor.FromRgb(200, 200, 200);

            PlotModel.Axes.Add(new OxyPlot.Axes.DateTimeAxis
            {
              AxislineStyle = OxyPlot.LineStyle.None,
                Position = OxyPlot.Axes.AxisPosition.Bottom,
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.Dot,
                LabelFormatter = LabelFormatter,  
                ExtraGridlineColor = OxyColor.FromRgb(60, 60, 60),
                AxislineColor = OxyColor.FromRgb(60, 60, 60),
                MajorGridlineColor = OxyColor.FromRgb(60, 60, 60),
                MinorGridlineColor = OxyColor.FromRgb(60, 60, 60),
                TicklineColor = OxyColor.FromRgb(60, 60, 60),
                TextColor = OxyColor.FromRgb(200, 200, 200),
                MinorTicklineColor = OxyColor.FromRgb(60, 60, 60),
                TitleColor = OxyColor.FromRgb(200, 200, 200),
            });
            LinearAxis userAction = new LinearAxis  
            {
                Position = OxyPlot.Axes.AxisPosition.Left,
                MajorGridlineStyle = OxyPlot.LineStyle.Dash,
                MinorGridlineStyle = OxyPlot.LineStyle.None,

                ExtraGridlineColor = OxyColor.FromRgb(60, 60, 60),
                AxislineColor = OxyColor.FromRgb(60, 60, 60),
                MajorGridlineColor = OxyColor.FromRgb(60, 60, 60),
                MinorGridlineColor = OxyColor.FromRgb(60, 60, 60),
                TicklineColor = OxyColor.FromRgb(60, 60, 60),
                TextColor = OxyColor.FromRgb(200, 200, 200),
                MinorTicklineColor = OxyColor.FromRgb(60, 60, 60),
                TitleColor = OxyColor.FromRgb(200, 200, 200),
            };
            var Legend = new OxyPlot.Legends.Legend
            {
                LegendTitle = "图例",
                LegendPlacement = OxyPlot.Legends.LegendPlacement.Outside,
                LegendTextColor = OxyColor.FromRgb(200, 200, 200),
                LegendTitleColor = OxyColor.FromRgb(200, 200, 200),
                LegendFontSize = 10,
            };
            PlotModel.Legends.Add(Legend);
            PlotModel.Axes.Add(userAction);

            plot1.InvalidatePlot(true);

            // Model must already be set, because this registers the control as the endpoint's view
            // and starts listening for new values.
            Model.EditorView = this;
            Model.Editor.ItemsObj.CollectionChanged += Items_CollectionChanged;
        }
        bool pause = false;
        public bool Pause
        {
            get
            {
                return pause;
            }
            set
            {
                pause = value;
                // Resuming redraws once, so the data received while paused appears.
                if (!pause) plot1.InvalidatePlot(true);
            }
        }
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)//添加部分变化
            {
                foreach (var newItem in e.NewItems)
                {
                    // Every new item is expected to be a Tuple<string, object>.
                    var arr = newItem as Tuple<string, object>;
                    string key = arr.Item1;
                    object value = arr.Item2;

                    // Items with a null or empty key are ignored.
                    if (string.IsNullOrEmpty(key))
                    {
                    }
                    else
                    {
                        if (value == null)
                        {
                            // Null values are skipped before any line is created, so a name that
                            // only ever has null values gets no series.
                            continue;
                        }
                        LineSeriesType line = GetLineSeriesCollections(key);
                        if (line == null) CreateLineSeriesCollections(key);
                        LineSeriesCollectionsAddData(key, value);
                        // Redraws after each item unless paused.
                        if (!Pause) plot1.InvalidatePlot(true);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Forgets all line objects and their series, so the next value for any name creates a fresh series.
                LineSeriesCollectionsClear();
                // Clearing the list does not detach the series from the model, so they are removed
                // here as well.
                PlotModel.Series.Clear();
                if (!Pause) plot1.InvalidatePlot(true);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Reverses Init: clears the lines, unsubscribes, detaches from the endpoint and
            // disposes the plot view.
            LineSeriesCollectionsClear();
            Model.Editor.ItemsObj.CollectionChanged -= Items_CollectionChanged;
            Model.EditorView = null;
            plot1.Dispose();
            GC.SuppressFinalize(this);
        }

        private void ResetViewClick(object sender, RoutedEventArgs e)
        {
            LineSeriesCollectionsClear();
            PlotModel.Series.Clear();
            // Each axis is reset first, then the zoom and pan of every axis is reset, before the
            // redraw.
            foreach (var axz in PlotModel.Axes)
                axz.Reset();
            PlotModel.ResetAllAxes();
            PlotModel.InvalidatePlot(true);
        }

        private void StopClick(object sender, RoutedEventArgs e)
        {
            Pause = true;
        }

        private void ResumeClick(object sender, RoutedEventArgs e)
        {
            Pause = false;
        }

        private void OutputClick(object sender, RoutedEventArgs e)
        {
            // Renders the chart at 3600×2400 pixels and 200 DPI and puts the result on the
            // clipboard as an image.
            var exporter = new OxyPlot.Wpf.PngExporter { Width = 3600,
                                                         Height = 2400,
                                                         Resolution = 200 };
            var drawImage= (System.Windows.Media.Imaging.BitmapSource)(exporter.ExportToBitmap(plotModel)); 
            Clipboard.SetImage(drawImage);
        }

        private void BulletCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Branches on the checkbox's current state. Checked raises the cap to 2048 and lets
            // lines grow as points arrive. Unchecked restores 256 and trims every line
            // immediately.
            if (BulletCheckBox.IsChecked.Value)
            {
                MaxRecordCount = 2048;
            }
            else
            {
                MaxRecordCount = 256;
                RefreshLineSeriesCollectionsDataCount();
            }
        }

        public bool isNumber(string value)
        {
            if (value == "")
                return false;
            if (value == null)
                return false;

            // Optional minus, digits, optional fractional part: "-12.5" matches, while "1e3", "+3"
            // and ".5" do not.
            string pattern = "^(-?\\d+)(\\.\\d+)?$";
            return Regex.IsMatch(value, pattern);
        }
        public bool IsNumber(object value)
        {
            // Only boxed primitive numeric types qualify; char, bool and numeric strings do not.
            return value is sbyte
                        || value is byte
                        || value is short
                        || value is ushort
                        || value is int
                        || value is uint
                        || value is long
                        || value is ulong
                        || value is float
                        || value is double
                        || value is decimal;
        }
    }
}
