/*
 * Draws a link between two node endpoints as a curve made of two quadratic Bézier segments, and
 * recolours it for the remove, select and normal states. The constructor stores the connection
 * model and calls Init. Init registers this view on the model, subscribes to the PositionChanged
 * event of both endpoint views and builds the first Geometry. From then on, every endpoint move
 * rebuilds the curve through the static BuildSmoothBezier overloads, which other code can also
 * call without an instance. Unloading unsubscribes through Dispose, and a later Loaded subscribes
 * again and redraws.
 */
using BradeZo.Converter;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using BradeZo.Viewer.View;
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.Linq;

namespace BradeZo.Dispatch.LowCode
{
    public partial class ConnectionView : UserControl, INotifyPropertyChanged, IDisposable, IConnectionView
    {
        /// <summary>
        /// The caller's member name fills propertyName, so the RemoveFlag setter raises
        /// "RemoveFlag". Nothing is raised while there are no subscribers.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Registered as a dependency property so the XAML path can bind to the computed curve.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
          DependencyProperty.Register("Geometry", typeof(Geometry), typeof(ConnectionView));

        /// <summary>
        /// State轉折點顏色
        /// </summary>
        public static Brush normalConnectionColor_State = CoreHelper.ToBrush("#80c000");
        /// <summary>
        /// 一般顏色
        /// </summary>
        public static Brush normalConnectionColor = CoreHelper.ToBrush("#c0c0c0");
        /// <summary>
        /// 移除顏色
        /// </summary>
        public static Brush removeConnectionColor = CoreHelper.ToBrush("#ff0000");
        /// <summary>
        /// 選取顏色
        /// </summary>
        public static Brush selectConnectionColor = CoreHelper.ToBrush("#D500FF");

        // rendered line thingy
        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        private bool _removeFlag = false;
        /// <summary>
        /// 移除旗標，若啟始為移除則轉紅色
        /// </summary>
        public bool RemoveFlag
        {
            get => _removeFlag;
            // Clearing the flag restores NormalColor rather than the selection colour. A view that
            // is still selected therefore shows the normal colour after RemoveFlag is set to
            // false.
            set
            {
                _removeFlag = value;

                if (_removeFlag)
                    ConnectionColor = removeConnectionColor;
                else
                    ConnectionColor = NormalColor;

                OnPropertyChanged();
            }
        }

        private bool _selectFlag = false;
        /// <summary>
        /// 選取旗標，選取時轉為選取顏色
        /// </summary>
        public bool SelectFlag
        {
            get => _selectFlag;
            set
            {
                _selectFlag = value;

                if (_selectFlag)
                    ConnectionColor = selectConnectionColor;
                else
                    ConnectionColor = NormalColor;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 一般轉折點連線顏色
        /// </summary>
        public Brush NormalColor
        {
            get
            {
                // The checks run in order, so a state-machine input wins over the output's icon
                // colour. The alpha is truncated from ConnectionAlpha * 255, so 0.5 gives 127.
                if (Model == null)
                    return normalConnectionColor;
                else if (Model.Input is ValueNodeInput<StateMachineNode.StateType>)
                    return normalConnectionColor_State;
                else if (Model.Output != null)
                    return Model.Output.FIconColor.AddAlphaBrush((byte)(Global.Instance.ConnectionAlpha * 255));
                return normalConnectionColor;
            }
        }

        /// <summary>
        /// Every instance starts with the shared grey brush until a flag setter assigns another
        /// one.
        /// </summary>
        private Brush connectionColor = normalConnectionColor;
        public Brush ConnectionColor
        {
            get => connectionColor;
            set
            {
                connectionColor = value;
                OnPropertyChanged();
            }
        }

        public IConnection Model { get; set; }
        public bool InPreview { get; set; }

        const double MinGradient = 10;
        const double WidthScaling = 5;
        public ConnectionView(Connection connection, bool isPreview = false)
        {
            InitializeComponent();
            InPreview = isPreview;

            Model = connection;
            this.Init();
            Loaded += UserControl_Loaded;

            // Links into a state input are drawn solid, with the dash array cleared, and 3 units
            // thick.
            if (Model.Input is ValueNodeInput<StateMachineNode.StateType>)
            {
                this.PendingPath.StrokeDashArray = null;
                this.PendingPath.StrokeThickness = 3;
            }
        }
        private bool _unloaded = false;
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _unloaded = true;
            Dispose();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded also fires on the first load, when Init has already subscribed. Returning
            // unless the control was unloaded first keeps the handler from being attached twice.
            if (!_unloaded) return;
            _unloaded = false;
            Model.Input.View.PositionChanged += View_PositionChanged;
            Model.Output.View.PositionChanged += View_PositionChanged;
            View_PositionChanged(this, null);
        }
        public void Init()
        {
            Model.ConnectionView = this;
            Model.Input.View.PositionChanged += View_PositionChanged;
            Model.Output.View.PositionChanged += View_PositionChanged;
            Geometry = BuildSmoothBezier(Model.Input.View.Position, Model.Input.Type, Model.Output.View.Position, Model.Output.Type);

            // The dashed pending path's opacity follows the global PendingFlag through the
            // converter, with 0.3 passed as the converter parameter.
            this.PendingPath.SetBinding(OpacityProperty, new System.Windows.Data.Binding("PendingFlag")
            {
                Source = Global.Instance,
                Mode = System.Windows.Data.BindingMode.OneWay,
                Converter = XConverter.BooleanToAlphaConverter3,
                ConverterParameter = 0.3d,
            });
        }
        private void View_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            // Guards against endpoints that have been cleared while the event was still
            // subscribed.
            if (Model.Input != null && Model.Output != null)
            {
                Geometry = BuildSmoothBezier(Model.Input.View.Position, Model.Input.Type, Model.Output.View.Position, Model.Output.Type);
            }
        }

        public static PathGeometry BuildSmoothBezier(Point startPoint, EndpointType startPosition, Point endPoint, EndpointType endPosition)
        {
            var startGradient = ToGradient(startPosition);
            var endGradient = ToGradient(endPosition);
            return BuildSmoothBezier(startPoint, startGradient, endPoint, endGradient);
        }

        public static PathGeometry BuildSmoothBezier(Point startPoint, EndpointType startPosition, Point endPoint)
        {
            var startGradient = ToGradient(startPosition);
            // With only one endpoint type known, the end tangent mirrors the start tangent, which
            // gives the usual S-shape.
            var endGradient = -startGradient;
            return BuildSmoothBezier(startPoint, startGradient, endPoint, endGradient);
        }

        /// <summary>
        /// An input port's tangent points left and an output port's points right. The curve
        /// therefore leaves an output heading right and enters an input from the left. Any other
        /// value throws.
        /// </summary>
        private static Vector ToGradient(EndpointType portPosition)
        {
            switch (portPosition)
            {
                case EndpointType.Input:
                    return new Vector(-1, 0);
                case EndpointType.Output:
                    return new Vector(1, 0);
                default:
                    throw new ArgumentOutOfRangeException(nameof(portPosition));
            }
        }

        /// <summary>
        /// Worked example with the start at (0,0) as an output and the end at (100,50) as an input.
        /// xDiff = 100 and distance = sqrt(100*5+100) ≈ 24.49, so the control points are (24.49,0)
        /// and (75.51,50), and the middle point is (50,25). The +100 keeps the distance at 10 or
        /// more when both points share an X.
        /// </summary>
        private static PathGeometry BuildSmoothBezier(Point startPoint, Vector startGradient, Point endPoint, Vector endGradient)
        {
            var xDiff = endPoint.X - startPoint.X;
            var distance = Math.Sqrt(Math.Abs(xDiff) * WidthScaling + 100);

            var startControlPoint = startPoint + (startGradient * distance);
            var endControlPoint = endPoint + (endGradient * distance);
            // The middle point's X averages the control points and its Y averages the endpoints.
            // Both segments meet there on the line between the control points, so the joint has no
            // kink.
            var middlePoint = new Point((startControlPoint.X + endControlPoint.X) / 2, (startPoint.Y + endPoint.Y) / 2);

            var figure = new PathFigure { StartPoint = startPoint, IsClosed = false };
            figure.Segments.Add(new QuadraticBezierSegment(startControlPoint, middlePoint, true));
            figure.Segments.Add(new QuadraticBezierSegment(endControlPoint, endPoint, true));

            var geo = new PathGeometry();
            geo.Figures.Add(figure);
            return geo;
        }

        /// <summary>
        /// Only unsubscribes, and checks for null at each level, so calling it repeatedly or on a
        /// partly built model is harmless.
        /// </summary>
        public void Dispose()
        {
            if (Model != null && Model.Input != null && Model.Input.View != null)
                Model.Input.View.PositionChanged -= View_PositionChanged;
            if (Model != null && Model.Output != null && Model.Output.View != null)
                Model.Output.View.PositionChanged -= View_PositionChanged;
        }
    }
}
