/*
 * Edits the shared TrackTypes list of straight and curved track types: the list view shows the
 * entries, the form fields edit the selected one, and the canvas previews its shape. The ComboBox
 * index doubles as the TrackTypeEnum value, so index 0 is straight and 1 is curve, and the
 * handlers cast between the two. selecttedTrace is the object being edited; it either comes from
 * the list or, after Btn_Add_Click, is a new object that Apply_Click adds. Switching the kind of
 * an existing entry replaces it in the list with a fresh object of the other class that keeps only
 * the name.
 */
using BradeZo.Items;
using BradeZo.Modules.Algorithm;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Linq;
using System.Windows;


namespace BradeZo.Modules.Solar
{
    /// <summary>
    /// TrackTypeConfig.xaml 的交互逻辑
    /// </summary>
    public partial class TrackTypeConfig : UserControl, ISettingsChild
    {
        /// <summary>
        /// Shared by every instance and used for both the straight line and the curve outline in
        /// the preview.
        /// </summary>
        public static Brush TraceColor = CoreHelper.ToBrush("#C0C0C0");

        /// <summary>
        /// Set by RailConfig before the page is placed in its container.
        /// </summary>
        public RailConfig Parent { get; set; }


        /// <summary>
        /// True while selecttedTrace is an object that is not yet in the shared list.
        /// Only then does Apply_Click consider adding it.
        /// </summary>
        bool newCreate = false;
        /// <summary>
        /// Its concrete class must match its Type, because the handlers cast to StraightTrackType
        /// or CurveTrackType by Type alone.
        /// </summary>
        ITrackType? selecttedTrace = null;

        #region 构造函数
        public TrackTypeConfig()
        {
            InitializeComponent();

        }
        #endregion

        public void Apply()
        {
           
        }

        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedTrace == null) return;
            // Only the list entry is removed; selecttedTrace and the form keep the removed object,
            // so a later Apply_Click edits it without adding it back because newCreate is false.
            TrackTypes.Instance.Types.Remove(selecttedTrace);
        }

        //应用到轨形
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            if (selecttedTrace == null) return;
            // Name and Type are written before any field is checked, so a rejected length, radius
            // or angle still leaves these two changed.
            selecttedTrace.Name = Common.FindChild<TextBox>(CB_TrackName, null).Text;
            selecttedTrace.Type = (TrackTypeEnum)((ComboBox)Common.FindChild<ComboBox>(CB_TrackType, null)).SelectedIndex;
            if (selecttedTrace.Type == TrackTypeEnum.Straight)
            {
                StraightTrackType? type = selecttedTrace as StraightTrackType;
                if (!CoreHelper.isNumber(Common.FindChild<TextBox>(CB_TrackLength, null).Text))
                {
                    MessageBox.Show("轨道长度必须是数字");
                    return;
                }
                // A numeric but zero length such as "0" is rejected.
                if (Convert.ToDouble(Common.FindChild<TextBox>(CB_TrackLength, null).Text) == 0)
                {
                    MessageBox.Show("轨道长度不可为0");
                    return;
                }
                type.Length = Convert.ToDouble(Common.FindChild<TextBox>(CB_TrackLength, null).Text);

            }
            else
            {
                CurveTrackType? type = selecttedTrace as CurveTrackType;
                if (!CoreHelper.isNumber(Common.FindChild<TextBox>(CB_TrackRadius, null).Text))
                {
                    MessageBox.Show("曲轨半径必须是数字");
                    return;
                }
                if (Convert.ToDouble(Common.FindChild<TextBox>(CB_TrackRadius, null).Text) == 0)
                {
                    MessageBox.Show("曲轨半径不可为0");
                    return;
                }
                if (!CoreHelper.isNumber(Common.FindChild<TextBox>(CB_StartAngle, null).Text))
                {
                    MessageBox.Show("曲轨起始角度必须是数字");
                    return;
                }
                if (!CoreHelper.isNumber(Common.FindChild<TextBox>(CB_EndAngle, null).Text))
                {
                    MessageBox.Show("曲轨终点角度必须是数字");
                    return;
                }
                // Equal start and end angles, e.g. 90 and 90, would give a curve with no span and
                // are rejected.
                if (Convert.ToDouble(Common.FindChild<TextBox>(CB_StartAngle, null).Text) == Convert.ToDouble(Common.FindChild<TextBox>(CB_EndAngle, null).Text))
                {
                    MessageBox.Show("曲轨角度不可重合");
                    return;
                }
                type.Radius = Convert.ToDouble(Common.FindChild<TextBox>(CB_TrackRadius, null).Text);
                type.StartAngle = Convert.ToDouble(Common.FindChild<TextBox>(CB_StartAngle, null).Text);
                type.EndAngle = Convert.ToDouble(Common.FindChild<TextBox>(CB_EndAngle, null).Text);
            }
            // newCreate stays true after the add, so a second click finds the object already in
            // the list and does not add it twice.
            if (newCreate && !TrackTypes.Instance.Types.Contains(selecttedTrace)) TrackTypes.Instance.Types.Add(selecttedTrace);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the curve fields are hidden here; ComboBox_SelectionChanged toggles all four
            // fields afterwards.
            CB_TrackRadius.Visibility = Visibility.Collapsed;
            CB_StartAngle.Visibility = Visibility.Collapsed;
            CB_EndAngle.Visibility = Visibility.Collapsed;
            // Item order fixes the mapping to TrackTypeEnum: "直轨" at index 0 for straight, "曲轨" at
            // index 1 for curve.
            Common.FindChild<ComboBox>(CB_TrackType, null).Items.Add("直轨");
            Common.FindChild<ComboBox>(CB_TrackType, null).Items.Add("曲轨");

 
            // Binds to the same Types list that adding, removing and type changes modify, so the
            // view shows the shared entries.
            LV.SetBinding(ListView.ItemsSourceProperty, new Binding()
            {
                Source = TrackTypes.Instance,
                Path = new PropertyPath("Types"),
                Mode = BindingMode.OneWay,
            });


        }

        private void LV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early when nothing is selected, leaving the form as it was.
            if (LV.SelectedItem == null) return;
            // newCreate and selecttedTrace are set before the ComboBox index, so the
            // SelectionChanged handler it triggers sees a matching type and neither prompts nor
            // creates a new object.
            newCreate = false;
            selecttedTrace = LV.SelectedItem as ITrackType; 
            ((ComboBox)Common.FindChild<ComboBox>(CB_TrackType, null)).SelectedIndex = (int)selecttedTrace.Type;
            Common.FindChild<TextBox>(CB_TrackName, null).Text = selecttedTrace.Name;
            if (selecttedTrace.Type == TrackTypeEnum.Straight)
            {
                StraightTrackType? type = selecttedTrace as StraightTrackType;
                Common.FindChild<TextBox>(CB_TrackLength, null).Text = type.Length.ToString();
            }
            else
            {
                CurveTrackType? type = selecttedTrace as CurveTrackType;
                Common.FindChild<TextBox>(CB_TrackRadius, null).Text = type.Radius.ToString();
                Common.FindChild<TextBox>(CB_StartAngle, null).Text = type.StartAngle.ToString();
                Common.FindChild<TextBox>(CB_EndAngle, null).Text = type.EndAngle.ToString();
            }
            RefreshCanvas();
        }

        public void RefreshCanvas()
        {
            MainCanvas.Children.Clear();
            double width = MainCanvas.ActualWidth;
            double height = MainCanvas.ActualHeight;
            // A 400 by 300 canvas, for example, gives a centre of (200, 150), and the shape is
            // drawn around it.
            Point panelCenter = new Point(width / 2, height / 2);

            // The canvas is cleared first, so a null selection leaves it empty. ActualWidth and
            // ActualHeight are zero before layout, which would centre the shape at the origin.
            if (selecttedTrace == null) return;
            if (selecttedTrace.Type == TrackTypeEnum.Straight)
            {
                StraightTrackType? type = selecttedTrace as StraightTrackType;
                double length = API.ToPixelSize(type.Length);
                var trace = new System.Windows.Shapes.Line();
                trace.StrokeThickness = 10;
                trace.Stroke = TraceColor;

                // A length of 100 pixels on that canvas runs from (150, 150) to (250, 150).
                var p1 = panelCenter + new Vector(-length / 2, 0);
                var p2 = panelCenter + new Vector(length / 2, 0);
                trace.X1 = p1.X;
                trace.X2 = p2.X;
                trace.Y1 = p1.Y;
                trace.Y2 = p2.Y;
                MainCanvas.Children.Add(trace);



            }
            else if (selecttedTrace.Type == TrackTypeEnum.Curve)
            {
                CurveTrackType? type = selecttedTrace as CurveTrackType;
                double radius = API.ToPixelSize(type.Radius);
                double startAngle = type.StartAngle;
                double endAngle = type.EndAngle;

                var p1 = GeometryHelper.PointOnCircle(panelCenter, radius, GeometryHelper.AngleToRadian(startAngle));
                var p2 = GeometryHelper.PointOnCircle(panelCenter, radius, GeometryHelper.AngleToRadian(endAngle));

                // Handles are perpendicular to the radius at each endpoint, turned +90° at the
                // start and −90° at the end, so the cubic Bezier leaves and reaches the circle
                // along its tangent.
                double handleAngle1 = GeometryHelper.Radian(panelCenter, p1) + Math.PI / 2;
                double handleAngle2 = GeometryHelper.Radian(panelCenter, p2) - Math.PI / 2;
                double CirclePC = 0.594;//贝塞尔圆拟合系数
                // With a radius of 100 pixels both handles are 59.4 pixels long; the Bezier only
                // approximates the circular arc.
                double handleLength1 = Math.Abs(radius * CirclePC) ;
                double handleLength2 = Math.Abs(radius * CirclePC) ;
                var handle1 = GeometryHelper.PointOnCircle(p1, handleLength1, handleAngle1);
                var handle2 = GeometryHelper.PointOnCircle(p2, handleLength2, handleAngle2);
                //贝塞尔绘制 
                Path geoPath = new Path();
                geoPath.StrokeThickness = 10;
                geoPath.Stroke = TraceColor;
                PathFigure tmpPathFigure = new PathFigure { StartPoint = p1, IsClosed = false };
                tmpPathFigure.Segments.Add(new BezierSegment(handle1, handle2, p2, true));
                PathGeometry myPathGeometry = new PathGeometry();
                myPathGeometry.Figures.Add(tmpPathFigure);


                geoPath.Data = myPathGeometry;
                MainCanvas.Children.Add(geoPath);
            }
        }


        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {

            // Set first so the SelectedIndex changes below build a new object instead of asking to
            // change an existing entry's type.
            newCreate = true;

            Common.FindChild<TextBox>(CB_TrackName, null).Text = "";
            ((ComboBox)Common.FindChild<ComboBox>(CB_TrackType, null)).SelectedIndex = 0;
            // Default values for a new entry are a length of 1, a radius of 0.5 and a 0 to 90
            // degree curve.
            Common.FindChild<TextBox>(CB_TrackLength, null).Text = "1";
            Common.FindChild<TextBox>(CB_TrackRadius, null).Text = "0.5";
            Common.FindChild<TextBox>(CB_StartAngle, null).Text = "0";
            // The index is then set to -1 and back to 0 so SelectionChanged fires even if it was
            // already 0. Starting from index 1, for example, the steps make a StraightTrackType,
            // then a CurveTrackType for -1, then the final StraightTrackType.
            Common.FindChild<TextBox>(CB_EndAngle, null).Text = "90";
            ((ComboBox)Common.FindChild<ComboBox>(CB_TrackType, null)).SelectedIndex = -1;
            ((ComboBox)Common.FindChild<ComboBox>(CB_TrackType, null)).SelectedIndex = 0;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            // Index -1 also falls into the curve branch.
            if (cb.SelectedIndex == 0)
            {
                CB_TrackLength.Visibility = Visibility.Visible;
                CB_TrackRadius.Visibility = Visibility.Collapsed;
                CB_StartAngle.Visibility = Visibility.Collapsed;
                CB_EndAngle.Visibility = Visibility.Collapsed;

                if (newCreate)
                {
                    // A new entry's object is replaced on every kind change, discarding any
                    // earlier unsaved new object.
                    selecttedTrace = new StraightTrackType();
                    selecttedTrace.Type = TrackTypeEnum.Straight;
                }

            }
            else
            {
                CB_TrackLength.Visibility = Visibility.Collapsed;
                CB_TrackRadius.Visibility = Visibility.Visible;
                CB_StartAngle.Visibility = Visibility.Visible;
                CB_EndAngle.Visibility = Visibility.Visible;

                if (newCreate)
                {
                    selecttedTrace = new CurveTrackType();
                    selecttedTrace.Type = TrackTypeEnum.Curve;
                }
            }

            // Reached when an existing entry is edited. A matching index, as after
            // LV_SelectionChanged or a revert, changes only field visibility.
            if (!newCreate)
            {
                    if (selecttedTrace == null) return;
                if (((int)selecttedTrace.Type) != cb.SelectedIndex) {
                    // Answering No puts the index back to the entry's own type; that nested
                    // SelectionChanged finds the types equal and returns without a prompt.
                    if (MessageBox.Show("您将修改轨道类型，请确认该操作！", "警告", MessageBoxButton.YesNo) 
                        == MessageBoxResult.No)
                    {
                        ((ComboBox)Common.FindChild<ComboBox>(CB_TrackType, null)).SelectedIndex = (int)selecttedTrace.Type;
                        return;
                    }
                    newCreate = false;
                    // The new object takes the old one's list position. If the old object was no
                    // longer in the list, index is -1 and nothing is inserted.
                    int index = TrackTypes.Instance.Types.IndexOf(selecttedTrace);
                    TrackTypes.Instance.Types.Remove(selecttedTrace);
                    if (cb.SelectedIndex == 0)
                    {
                        selecttedTrace = new StraightTrackType();
                        selecttedTrace.Type = TrackTypeEnum.Straight;

                    }
                    else if (cb.SelectedIndex == 1)
                    {
                        selecttedTrace = new CurveTrackType();
                        selecttedTrace.Type = TrackTypeEnum.Curve;
                    }
                    // Only the name text is carried over; length, radius and angles keep the new
                    // object's own values until Apply_Click writes them.
                    selecttedTrace.Name = Common.FindChild<TextBox>(CB_TrackName, null).Text;
                    if (index >= 0) TrackTypes.Instance.Types.Insert(index, selecttedTrace);
                }


            }
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {



        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {

        }
    }
}
