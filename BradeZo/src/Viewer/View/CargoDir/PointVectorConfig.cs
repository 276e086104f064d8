using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Viewer.View.CargoDir
{
    /// <summary>
    /// 坐标输入：X、Y 两个输入框。Position 可绑定，设置后两个输入框显示它的值；
    /// 读取 X、Y 得到输入框中的数（不是数字时为 0）
    /// </summary>
    public class PointVectorConfig : UserControl
    {
        /// <summary>
        /// One-way: a new Position fills the boxes, but typing does not change Position; read X and
        /// Y instead.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register(nameof(Position), typeof(Point), typeof(PointVectorConfig),
                new PropertyMetadata(new Point(0, 0), (d, e) => ((PointVectorConfig)d).ShowPosition((Point)e.NewValue)));

        private readonly TextBox tbX = new TextBox() { MinWidth = 60, Margin = new Thickness(2, 0, 6, 0) };
        private readonly TextBox tbY = new TextBox() { MinWidth = 60, Margin = new Thickness(2, 0, 0, 0) };

        public PointVectorConfig()
        {
            var panel = new StackPanel() { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock() { Text = "X", VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(tbX);
            panel.Children.Add(new TextBlock() { Text = "Y", VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(tbY);
            Content = panel;
            // The default (0,0) raises no change callback, so it is shown here.
            ShowPosition(Position);
        }

        public Point Position
        {
            get => (Point)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public double X
        {
            get => Read(tbX);
            // Invariant culture both ways: 1.5 shows as "1.5" on any system and reads back the
            // same.
            set => tbX.Text = value.ToString(CultureInfo.InvariantCulture);
        }

        public double Y
        {
            get => Read(tbY);
            set => tbY.Text = value.ToString(CultureInfo.InvariantCulture);
        }

        private void ShowPosition(Point p)
        {
            X = p.X;
            Y = p.Y;
        }

        private static double Read(TextBox tb)
        {
            // Empty or unparsable text reads as 0; "1,5" also gives 0, as the comma is not
            // accepted.
            return double.TryParse(tb.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0;
        }
    }
}
