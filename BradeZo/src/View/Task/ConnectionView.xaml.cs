/*
 * Draws one link between two task ports as a curved path. Construction stores the model, calls
 * Init, points the model's View back at this control, subscribes to PositionChanged on both port
 * views and rebuilds Geometry each time either port moves. Dispose removes those handlers, and
 * runs on Unloaded or when an end is missing. The line's brush comes from RemoveFlag: the removal
 * brush when set, otherwise NormalColor, which follows the output port's icon brush. The curve is
 * two quadratic Bezier segments meeting halfway, with control points pushed out along each port's
 * direction.
 */
using BradeZo.Model.Interface;

using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using BradeZo.Model.TaskInfo;
using BradeZo.Viewer.View;

namespace BradeZo.View.Task;

/// <summary>
/// 连接视图
/// </summary>
public partial class ConnectionView : UserControl, INotifyPropertyChanged, System.IDisposable
{
    /// <summary>
    /// 最小渐变
    /// </summary>
    private const double MinGradient = 10.0;
    /// <summary>
    /// Scales the horizontal gap inside the square root in BuildSmoothBezier, so control arms grow
    /// with the square root of the gap.
    /// </summary>
    private const double WidthScaling = 5;
    /// <summary>
    /// 更改属性时
    /// </summary>
    /// <param name="propertyName"></param>
    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        // Raises PropertyChanged with the caller's name, so RemoveFlag and ConnectionColor
        // announce themselves without passing a string.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    /// <summary>
    /// 路径位置依赖属性
    /// </summary>
    public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(System.Windows.Media.Geometry), typeof(ConnectionView));
    /// <summary>
    /// 几何图形
    /// </summary>
    public System.Windows.Media.Geometry Geometry
    {
        // Geometry lives in the dependency property system, so changes reach bindings directly and
        // do not go through OnPropertyChanged.
        get { return (System.Windows.Media.Geometry)GetValue(GeometryProperty); }
        set { SetValue(GeometryProperty, value); }
    }
    /// <summary>
    /// 属性监听事件
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// 连接线路的红色标记
    /// </summary>
    private bool _removeFlag = false;
    /// <summary>
    /// 移除该连接线路的标志
    /// </summary>
    public bool RemoveFlag
    {
        get => _removeFlag;
        set
        {
            // The setter recomputes the brush on every assignment, even when the value is
            // unchanged; Init relies on this to refresh the colour.
            _removeFlag = value;
            if (_removeFlag)
            {
                // On true the removal brush replaces whatever colour was showing.
                ConnectionColor = removeConnectionColor;
            }
            else
            {
                // NormalColor is read at this moment, so a later change to the output port's brush
                // shows only on the next RemoveFlag assignment.
                ConnectionColor = NormalColor;
            }
            this.OnPropertyChanged();
        }
    }
    /// <summary>
    /// 连接线路的普通可视化
    /// </summary>
    static System.Windows.Media.Brush normalConnectionColor = "#c0c0c0c0".ToBrush();
    /// <summary>
    /// 移除的红色可视化
    /// </summary>
    static System.Windows.Media.Brush removeConnectionColor = "#ff0000".ToBrush();
    /// <summary>
    /// 选中的紫色可视化
    /// </summary>
    static System.Windows.Media.Brush selectConnectionColor = "#D500FF".ToBrush();
    /// <summary>
    /// 更随画布数据
    /// </summary>
    public System.Windows.Media.Brush NormalColor
    {
        get
        {
            // Model is still null while field initializers run, so the shared default brush is
            // used until the constructor assigns it.
            if (Model == null)
            {
                return normalConnectionColor;
            }
            else
            {
                if (this.Model.Output != null )
                {
                    // Uses the output port view's FIconColor, so the line takes the colour of the
                    // port it leaves from.
                    return (this.Model.Output.View as TaskIOView).FIconColor;
                }
                else
                {
                    return normalConnectionColor;
                }
            }
        }
    }
    /// <summary>
    /// 连接线路可视化
    /// </summary>
    System.Windows.Media.Brush connectionColor = normalConnectionColor;
    /// <summary>
    /// 连接路径的可视化颜色
    /// </summary>
    public System.Windows.Media.Brush ConnectionColor
    {
        // The setter raises PropertyChanged on every assignment, with no equality check.
        get => connectionColor;
        set
        {
            this.connectionColor = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// 连接任务数据的数据通道
    /// </summary>
    public TaskIOConnection Model { get; set; }
    /// <summary>
    /// 连线所在的网络
    /// </summary>
    public NetWork Network { get; set; }
    /// <summary>
    /// 任务连接线路构造函数
    /// </summary>
    /// <param name="model"></param>
    public ConnectionView(TaskIOConnection model, NetWork network = null)
    {
        // InitializeComponent must run first because Init binds PendingPath, which comes from the
        // markup.
        InitializeComponent();
        Model = model;
        Network = network;
        Init();
    }
    /// <summary>
    /// 任务连接线路初始化
    /// </summary>
    public void Init()
    {
        // The back-reference is set before the end check, so even a model missing an end points at
        // this view.
        this.Model.View = this;
        // With either end missing, the view releases any handlers and returns with no geometry and
        // no opacity binding.
        if (this.Model.Input == null || this.Model.Output == null)
        {
            this.Dispose();
            return;
        }
        (this.Model.Input.View as TaskIOView).PositionChanged += View_PositionChanged;
        (this.Model.Output.View as TaskIOView).PositionChanged += View_PositionChanged;
        // The curve runs from the input port to the output port, each with its own direction.
        this.Geometry = BuildSmoothBezier((Model.Input.View as TaskIOView).Position, (Model.Input.Direction), (Model.Output.View as TaskIOView).Position, (Model.Output.Direction));
        // Opacity follows the network's PendingFlag (set while a connection is drawn) through the
        // converter, with 0.3 as its parameter.
        this.PendingPath.SetBinding(OpacityProperty, new System.Windows.Data.Binding()
        {
            Path = new PropertyPath(nameof(NetWork.PendingFlag)),
            Source = Network ?? (Model.Input.View as TaskIOView).Network,
            Mode = System.Windows.Data.BindingMode.OneWay,
            Converter = (System.Windows.Data.IValueConverter)Converter.XConverter.BooleanToAlphaConverter3,
            ConverterParameter = 0.3,
        });
        // Self-assignment runs the RemoveFlag setter so ConnectionColor is recomputed now that
        // Model is set; before this it held the static default.
        this.RemoveFlag = this.RemoveFlag;
    }
    /// <summary>
    /// 取消连接
    /// </summary>
    public void Dispose()
    {
        // Each end is checked on its own, so a model with only one end still releases that end's
        // handler.
        if (this.Model != null && this.Model.Input != null && this.Model.Input.View != null)
        {
            (this.Model.Input.View as TaskIOView).PositionChanged -= View_PositionChanged;
        }
        if (this.Model != null && this.Model.Output != null && this.Model.Output.View != null)
        {
            (this.Model.Output.View as TaskIOView).PositionChanged -= View_PositionChanged;
        }
    }
    /// <summary>
    /// 位置改变时
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void View_PositionChanged(object sender, PositionChangedEventArgs e)
    {
        // Rebuilds the whole geometry from the current positions whichever port moved; sender and
        // e are not used.
        this.Geometry = BuildSmoothBezier((Model.Input.View as TaskIOView).Position, (Model.Input.Direction), (Model.Output.View as TaskIOView).Position, (Model.Output.Direction));
    }
    /// <summary>
    /// 调整箭头方向
    /// </summary>
    /// <param name="portPosition"></param>
    /// <returns></returns>
    /// <exception cref="System.NotImplementedException"></exception>
    static Vector ToGradient(TaskIODirection portPosition)
    {
        // An input port faces left and an output port faces right; any other direction throws.
        switch (portPosition)
        {
            case TaskIODirection.Input:
                return new Vector(-1, 0);
            case TaskIODirection.Output:
                return new Vector(+1, 0);
            default:
                throw new System.NotImplementedException();
        }
    }
    /// <summary>
    /// 创建数据路径
    /// </summary>
    /// <param name="startPoint"></param>
    /// <param name="startPosition"></param>
    /// <param name="endPoint"></param>
    /// <param name="endPosition"></param>
    /// <returns></returns>
    public static System.Windows.Media.PathGeometry BuildSmoothBezier(System.Windows.Point startPoint, TaskIODirection startPosition, System.Windows.Point endPoint, TaskIODirection endPosition)
    {
        var _startGradient = ToGradient(startPosition);
        var _endGradient = ToGradient(endPosition);
        return BuildSmoothBezier(startPoint, _startGradient, endPoint, _endGradient);
    }
    /// <summary>
    /// With no end direction the end faces opposite the start, e.g. an Output start gives (+1,0)
    /// and an end arriving from (-1,0).
    /// </summary>
    public static System.Windows.Media.PathGeometry BuildSmoothBezier(System.Windows.Point startPoint, TaskIODirection startPosition, System.Windows.Point endPoint)
    {
        var _startGradient = ToGradient(startPosition);
        var _endGradient = -_startGradient;
        return BuildSmoothBezier(startPoint, _startGradient, endPoint, _endGradient);
    }
    /// <summary>
    /// 初步构造路径绘图
    /// </summary>
    /// <param name="startPoint"></param>
    /// <param name="startGradient"></param>
    /// <param name="endPoint"></param>
    /// <param name="endGradient"></param>
    /// <returns></returns>
    private static System.Windows.Media.PathGeometry BuildSmoothBezier(System.Windows.Point startPoint, Vector startGradient, System.Windows.Point endPoint, Vector endGradient)
    {
        // Only the horizontal gap sizes the control arms; the vertical gap has no effect on their
        // length.
        double width = endPoint.X - startPoint.X;
        // The absolute value keeps the root real when the end lies left of the start. Example:
        // width 200 gives sqrt(200*5+100) ≈ 33.2; width 0 gives exactly MinGradient, 10.
        double ditance = System.Math.Sqrt(System.Math.Abs(width) * WidthScaling + MinGradient * MinGradient);
        // Each control point sits the arm length out from its port along that port's direction
        // vector.
        System.Windows.Point _startControl = startPoint + startGradient * ditance;
        System.Windows.Point _endControl = endPoint + endGradient * ditance;
        // Example: start (0,0) Output and end (200,100) Input give controls (33.2,0) and
        // (166.8,100), so the midpoint is (100,50).
        var midPosition = (_startControl.X + _endControl.X) / 2;
        System.Windows.Point midPoint = new System.Windows.Point(midPosition, (startPoint.Y + endPoint.Y) / 2);
        //输入
        var pathFigure = new System.Windows.Media.PathFigure { StartPoint = startPoint, IsClosed = false };
        // The first segment bends from the start through its control to the midpoint; the second,
        // from the midpoint through the end control. Both are stroked.
        pathFigure.Segments.Add(new System.Windows.Media.QuadraticBezierSegment(_startControl, midPoint, true));
        pathFigure.Segments.Add(new System.Windows.Media.QuadraticBezierSegment(_endControl, endPoint, true));
        //输出
        var pathGeometry = new System.Windows.Media.PathGeometry();
        pathGeometry.Figures.Add(pathFigure);
        return pathGeometry;
    }
    /// <summary>
    /// 触发取消时
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
    {
        // Unloading detaches the handlers so moving ports no longer rebuild the geometry of a line
        // that has left the tree.
        this.Dispose();
    }
}
