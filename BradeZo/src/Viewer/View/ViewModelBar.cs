/*
 * Builds a LiveCharts column chart model: one ColumnSeries in the given colors, a label-only X
 * axis and a hidden Y axis, exposed as Series, XAxes and YAxes for binding. WriteData replaces the
 * chart's labels and values in one call, putting a blank label and a zero value in front.
 * GetSeparators and Formatter compute time-based tick positions and "ago" text.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BradeZo.Viewer.View
{
    public class ViewModelBar
    {
        /// <summary>
        /// Kept as a field so WriteData can replace its Labels.
        /// </summary>
        private readonly Axis _customAxis;
        private readonly List<double> _values = new List<double>();
        public int RecordMaxCount { get; set; } = 128;

        public ObservableCollection<ISeries> Series { get; set; }
        public Axis[] XAxes { get; set; }
        public Axis[] YAxes { get; set; }

        /// <summary>
        /// color1 strokes the column outlines at 0.5 thickness and color2 fills the columns.
        /// </summary>
        public ViewModelBar(SKColor color1, SKColor color2, int recordMaxCount = 128)
        {
            RecordMaxCount = recordMaxCount;
            series1 = new ColumnSeries<double>
            {
                Name = "",
                Rx = 0.1,
                Ry = 0.1,
                Padding = 2,
                DataLabelsPosition = DataLabelsPosition.Middle,
                Fill = new SolidColorPaint(color2),
                Stroke = new SolidColorPaint(color1) { StrokeThickness = 0.5f },
                Values = _values
            };

            Series = new ObservableCollection<ISeries>
            {
                series1
            };

            // Separators and ticks are painted with alpha 0, so only the white size-7 labels show;
            // MinLimit 0 starts the axis at the first index.
            _customAxis = new Axis
            {
                Labels = new string[] { }, // The formatter becomes a fallback method if this property is set.
                SeparatorsPaint = new SolidColorPaint(SKColors.White.WithAlpha(0)),
                SeparatorsAtCenter = false,
                TicksPaint = new SolidColorPaint(SKColors.White.WithAlpha(0)),
                ForceStepToMin = true,
                TextSize = 7,
                LabelsPaint = new SolidColorPaint(SKColors.White),
                MinLimit = 0,
            };

            XAxes = new[] { _customAxis };


            // IsVisible = false hides this axis entirely, so its paints and text size have no
            // visible effect.
            YAxes = new Axis[]
            {
                new Axis
                {
                    Name = "",
                    NamePaint = new SolidColorPaint(SKColors.Red.WithAlpha(0)),
                    LabelsPaint= new SolidColorPaint(SKColors.Green),
                    TextSize=6,
                    IsVisible=false,
                    SeparatorsPaint = new SolidColorPaint(SKColors.White.WithAlpha(0)),
                }
            };
        }

        #region 绘图显示
        ColumnSeries<double> series1 = null;
        /// <summary>
        /// Changes the caller's lists in place. Labels ["A","B"] and values [3,5] become
        /// ["","A","B"] and [0,3,5], so real data starts at index 1 after an empty zero column.
        /// Passing the same lists again adds another leading entry each time.
        /// </summary>
        public void WriteData(List<string> labels, List<double> value)
        {
            labels.Insert(0, "");
            value.Insert(0, 0);
            _customAxis.Labels  = labels;
            series1.Values = value;
        }
        #endregion
        /// <summary>
        /// Returns six positions in DateTime ticks, 5 seconds apart, from 25 seconds ago up to now.
        /// </summary>
        private static double[] GetSeparators()
        {
            var now = DateTime.Now;

            return new double[]
            {
            now.AddSeconds(-25).Ticks,
            now.AddSeconds(-20).Ticks,
            now.AddSeconds(-15).Ticks,
            now.AddSeconds(-10).Ticks,
            now.AddSeconds(-5).Ticks,
            now.Ticks
            };
        }
        /// <summary>
        /// For example, 0.4 s gives "now", 42.3 s gives "42s ago" and 125 s gives "2m5s". N0
        /// rounds, so 59.6 s gives "60s ago".
        /// </summary>
        private static string Formatter(DateTime date)
        {
            var secsAgo = (DateTime.Now - date).TotalSeconds;

            if(secsAgo<1) return "now";
            else if (secsAgo < 60) return $"{secsAgo:N0}s ago";
            else return $"{((int)(secsAgo / 60))}m{((int)(secsAgo % 60))}s";
        }
    }
}
