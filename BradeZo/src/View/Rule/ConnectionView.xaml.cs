/*
 * Draws one connection line between two port views as a path of two joined quadratic Bezier
 * segments, exposed through the Geometry dependency property. The constructor links the model back
 * to this view and subscribes to both ports' PositionChanged events. Whenever either port moves,
 * the whole curve is rebuilt; Dispose, which also runs on Unloaded, detaches those handlers. The
 * line colour follows RemoveFlag: red when the line is marked for removal, otherwise the output
 * port's icon colour or a grey default.
 */
using BradeZo.Model.Rule;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using static BradeZo.Converter.XConverter;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.View.Rule
{
    public partial class ConnectionView : UserControl, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        private const double MinGradient = 10;
        /// <summary>
        /// Multiplies the horizontal gap between the ends when BuildSmoothBezier computes how far
        /// each control point sits out from its port.
        /// </summary>
        private const double WidthScaling = 5;

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        static public readonly DependencyProperty GeometryProperty =
           DependencyProperty.Register("Geometry", typeof(Geometry), typeof(ConnectionView));

        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        #region 事件
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region 属性
        /// <summary>
        /// 删除标记
        /// </summary>
        public bool RemoveFlag
        {
            get { return _removeFlag; }
            set
            {
                _removeFlag = value;
                // Clearing the flag reads NormalColor again instead of restoring a stored brush,
                // so the line picks up the output port's current icon colour.
                if (_removeFlag)
                    ConnectionColor = removeConnectionColor;
                else
                    ConnectionColor = NormalColor;
                OnPropertyChanged("RemoveFlag");
            }
        }

        /// <summary>
        /// 普通连接线的颜色
        /// </summary>
        public Brush NormalColor
        {
            get
            {
                if (Model == null) return normalConnectionColor;
                // The line takes the colour of the port it leaves; the output's view is read as a
                // RuleTriggerIOView.
                if (Model.Output != null) return (Model.Output.View as RuleTriggerIOView).FIconColor;
                return normalConnectionColor;
            }
        }

        /// <summary>
        /// 链接线的颜色
        /// </summary>
        public Brush ConnectionColor
        {
            get { return connectionColor; }
            set
            {
                connectionColor = value;
                OnPropertyChanged("ConnectionColor");
            }
        }

        /// <summary>
        /// 连接线包含的数据模型
        /// </summary>
        public RuleTriggerIOConnection Model { get; set; }

        private bool _removeFlag = false;

        private Brush connectionColor = normalConnectionColor;
        private static Brush normalConnectionColor = "#c0c0c0c0".ToBrush();
        private static Brush removeConnectionColor = "#ff0000".ToBrush();
        private static Brush selectConnectionColor = "#D500FF".ToBrush();
        #endregion

        #region MVVM
        public ConnectionView(RuleTriggerIOConnection model)
        {
            InitializeComponent();
            // Model must be assigned before Init, which dereferences it without a null check.
            Model = model;
            Init();
        }

        public void Init()
        {
            // 初始化绑定
            Model.View = this;

            // If either end or its view is missing, no handlers are attached and no curve is
            // built, so the control keeps an empty Geometry; the Dispose call here only runs its
            // guarded detaching.
            if (Model.Input == null || Model.Output == null || Model.Input.View == null || Model.Output.View == null)
            {
                Dispose();
            }
            else
            {
                // 绑定事件
                (Model.Input.View as RuleTriggerIOView).PositionChanged += View_PositionChanged;
                (Model.Output.View as RuleTriggerIOView).PositionChanged += View_PositionChanged;

                // The initial curve is built from both ports' current positions and directions, so
                // the line is drawn before any port moves.
                Geometry = BuildSmoothBezier((Model.Input.View as RuleTriggerIOView).Position, Model.Input.Direction,
                    (Model.Output.View as RuleTriggerIOView).Position, Model.Output.Direction);

                //绑定PendingPath
                PendingPath.SetBinding(UIElement.OpacityProperty, new Binding("PendingFlag") { Source = BradeZo.Model.Rule.Global.Instance.NetWork, Mode = BindingMode.OneWay, Converter = BooleanToAlphaConverter3, ConverterParameter = 0.3 });

                // Assigning RemoveFlag to itself runs the setter, which applies the initial colour
                // now that the output port's view is reachable.
                RemoveFlag = RemoveFlag;
            }
        }

        public void Dispose()
        {
            // 解绑
            if (Model != null && Model.Input != null && Model.Input.View != null) (Model.Input.View as RuleTriggerIOView).PositionChanged -= View_PositionChanged;
            // Each detach is guarded by null checks, so Dispose can run from Init's
            // incomplete-model branch and again on Unloaded; removing a handler that was never
            // added has no effect on a C# event.
            if (Model != null && Model.Output != null && Model.Output.View != null) (Model.Output.View as RuleTriggerIOView).PositionChanged -= View_PositionChanged;
        }

        private void View_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            // Rebuilds the full curve from both current positions, whichever port raised the
            // event.
            Geometry = BuildSmoothBezier((Model.Input.View as RuleTriggerIOView).Position, Model.Input.Direction,
                (Model.Output.View as RuleTriggerIOView).Position, Model.Output.Direction);
        }

        #endregion

        #region 静态方法
        private static Vector ToGradient(Model.Rule.RuleTriggerIODirection portPosition)
        {
            // Input ports point left (-1,0) and output ports point right (1,0), so every curve
            // leaves and enters its ports horizontally; any other value throws.
            switch (portPosition)
            {
                case RuleTriggerIODirection.Input:
                    return new Vector(-1, 0);
                case RuleTriggerIODirection.Output:
                    return new Vector(1, 0);
                default:
                    throw new ArgumentOutOfRangeException(nameof(portPosition));
            }
        }

        public static PathGeometry BuildSmoothBezier(Point startPoint, Model.Rule.RuleTriggerIODirection startPosition, Point endPoint, Model.Rule.RuleTriggerIODirection endPosition)
        {
            var startGradient = ToGradient(startPosition);
            var endGradient = ToGradient(endPosition);

            return BuildSmoothBezier(startPoint, startGradient, endPoint, endGradient);
        }

        public static PathGeometry BuildSmoothBezier(Point startPoint, Model.Rule.RuleTriggerIODirection startPosition, Point endPoint)
        {
            var startGradient = ToGradient(startPosition);
            // With only a start direction given, the end tangent is its negation; for example,
            // starting from Output (1,0) gives an end gradient of (-1,0), the same as entering an
            // Input port.
            var endGradient = -startGradient;

            return BuildSmoothBezier(startPoint, startGradient, endPoint, endGradient);
        }

        private static PathGeometry BuildSmoothBezier(Point startPoint, Vector startGradient, Point endPoint, Vector endGradient)
        {
            var xDiff = endPoint.X - startPoint.X;
            // The control-point distance grows with the square root of the horizontal gap. For
            // xDiff = 200 it is sqrt(200*5+100) = sqrt(1100) ≈ 33.2; at xDiff = 0 it is sqrt(100)
            // = 10. Abs gives the same distance when the end lies left of the start.
            var gradient = Math.Sqrt(Math.Abs(xDiff) * WidthScaling + 100);

            // Each control point is pushed out along its port's direction. For example, a start at
            // (0,0) with Output gives point1 = (33.2,0), and an end at (200,50) with Input gives
            // point2 = (166.8,50).
            var point1 = startPoint + startGradient * gradient;
            var point2 = endPoint + endGradient * gradient;
            // The join point sits halfway between the two control points in X and halfway between
            // the endpoints in Y; in the example that is (100,25). Because the gradients are
            // horizontal, point1→pointM and pointM→point2 are the same vector, (66.8,25), so the
            // two segments meet with a matching tangent.
            var pointM = new Point((point1.X + point2.X) / 2, (startPoint.Y + endPoint.Y) / 2);
            var pathFigure = new PathFigure
            {
                StartPoint = startPoint,
                IsClosed = false,
                Segments =
            {
                new QuadraticBezierSegment(point1,pointM, true),
                new QuadraticBezierSegment(point2, endPoint, true),
            }
            };
            var geometry = new PathGeometry();
            geometry.Figures.Add(pathFigure);
            return geometry;
        }
        #endregion

        #region 响应事件
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the port handlers so a removed line stops rebuilding its geometry when
            // ports move.
            Dispose();
        }
        #endregion
    }
}
