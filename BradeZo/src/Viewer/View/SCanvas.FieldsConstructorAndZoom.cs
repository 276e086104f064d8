/*
 * Holds the state of the map canvas control and sets up its construction, drawing toolbar, render
 * callbacks, drag offset and zoom. The constructor publishes the instance through Global.Canvas,
 * builds toolbar buttons by reflection, creates one GlesImage as the shared render target and
 * registers the compass, selection borders and attach point as global views. The renderer is
 * attached only in OnLoaded, which routes the bottom, middle and normal layers to their painters.
 * Zoom reaches SetZoomImpl either from the wheel through SetZoom or from an outside write to
 * ZoomFactor, and the isUpdatingZoomFactor flag keeps one change from running it twice.
 */
using BradeZo.Model;
using BradeZo.UControl;
using BradeZo.Viewer.View.Controls;
using BradeZo.Viewer.View.Controls.Info;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using WpfGles;
using WpfGles.Utils;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Image = System.Windows.Controls.Image;
using ListView = System.Windows.Controls.ListView;

namespace BradeZo.Viewer.View;

/// <summary>
/// X变大,Y向下变大
/// </summary>
public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
{
    public string SearchText { get; set; } = "";

    public string SearchTextPrev { get; set; } = "";

    /// <summary>
    /// 为了计算选中物体中心点和选框的角度之差
    /// </summary>
    public double PrevRotateSelecttion { get; set; } = 0;

    /// <summary>
    /// 选框选中物体中心点与选框自身角度之差
    /// </summary>
    public double RotateSelecttion { get; set; } = 0;

    /// <summary>
    /// 为了计算选框大小是否发送变化
    /// </summary>
    public Size RecordSelecttedRectangle { get; set; } = new Size(0, 0);

    /// <summary>
    /// 为了计算选中物体中心点和选框的角度之差
    /// </summary>
    public System.Windows.Point RecordSelecttedRectangleCenter { get; set; } = new System.Windows.Point(
        double.MaxValue,
        double.MaxValue
    );

    public bool ConfigAreaFullScreen { get; set; } = false;

    /// <summary>
    /// Each of the three groups here pairs a stop flag, a task and its cancellation source, and all
    /// of them start cleared, with no task held.
    /// </summary>
    bool breakFlagCalcLock = false;
    Task taskCalcLock = null;
    CancellationTokenSource cancellationTokenSourceCalcLock = null;

    bool breakFlagAreaOver = false;
    Task taskAreaOver = null;
    CancellationTokenSource cancellationTokenSourceAreaOver = null;

    bool breakFlagQA = false;
    Task taskQA = null;
    CancellationTokenSource cancellationTokenSourceQA = null;

    /// <summary>
    /// 搜索线程取消令牌
    /// </summary>
    CancellationTokenSource cancellationTokenSource = null;

    /// <summary>
    /// 搜索任务
    /// </summary>
    System.Threading.Tasks.Task SrearhTask = null;

    RoutedEventHandler textChanged = null;

    bool dragMouseDown = false;
    bool dragMouseMove = false;
    Point dragMousePoint = default;

    /// <summary>
    /// 性能分析器
    /// </summary>
    public ViewModelFPS ViewModelFPS { get; set; } = new ViewModelFPS();

    /// <summary>
    /// CPU占用监控
    /// </summary>
    public ViewModelCPU ViewModelCPU { get; set; } = new ViewModelCPU();

    /// <summary>
    /// 流量监控
    /// </summary>
    public ViewModelTraffic ViewModelTraffic { get; set; } = new ViewModelTraffic(
            CoreHelper.ToColor("#D5FF82").ToSKColor(),
            CoreHelper.ToColor("#20B6EF47").ToSKColor(),
            CoreHelper.ToColor("#FF496C").ToSKColor(),
            CoreHelper.ToColor("#50FF496C").ToSKColor(),
            256
        );

    /// <summary>
    /// Ram占用监控
    /// </summary>
    public ViewModelNormal ViewModelRAM { get; set; } =
        new(CoreHelper.ToColor("#ffe83b").ToSKColor(), CoreHelper.ToColor("#30ffe83b").ToSKColor(), 256);
    /// <summary>
    /// 电池电量
    /// </summary>
    public ViewModelNormal ViewModelBattery { get; set; } =
        new(CoreHelper.ToColor("#ff9452").ToSKColor(), CoreHelper.ToColor("#30ff9452").ToSKColor(), 256);
    /// <summary>
    /// 场内货物总量
    /// </summary>
    public ViewModelNormal ViewModelCarry { get; set; } =
        new(CoreHelper.ToColor("#52ffae").ToSKColor(), CoreHelper.ToColor("#3052ffae").ToSKColor(), 256);

    /// <summary>
    /// 24小时完成货物数
    /// </summary>
    public ViewModelBar ViewModelCarryInHour { get; set; } =
        new(CoreHelper.ToColor("#eb3477").ToSKColor(), CoreHelper.ToColor("#60eb3477").ToSKColor(), 256);

    /// <summary>
    /// Dashed two-pixel stroke: intervals of 2.5 on and 2.5 off make a 5-unit cycle, so a phase of
    /// 5 starts the pattern exactly where a phase of 0 would. The antialias flag is read from
    /// Global.Instance.MapIsAntialias once, when the field is initialized, and later changes to
    /// that setting do not reach this paint.
    /// </summary>
    private SKPaint attachLinePaint = new SKPaint()
    {
        Color = CoreHelper.ToColor("#00BEFF").ToSKColor(),
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 2,
        PathEffect = SKPathEffect.CreateDash(new float[] { 2.5f, 2.5f }, 5)
    };

    public class AttachViewInfo
    {
        /// <summary>The map point of the other drawing the cursor lines up with.</summary>
        public System.Windows.Point ViewPoint { get; set; }
        /// <summary>The cursor, as a map point.</summary>
        public System.Windows.Point MousePoint { get; set; }
        /// <summary>The drawing that owns ViewPoint.</summary>
        public ISDrawing Drawing { get; set; } = null;
        public ISDrawing c1 { get; set; } = null;
        public ISDrawing c2 { get; set; } = null;
        public ISDrawing c3 { get; set; } = null;
    }

    /// <summary>
    /// Horizontal and vertical matches are held in separate fields, so one of each can be kept at
    /// the same time.
    /// </summary>
    AttachViewInfo prevHorAttachViewInfo = null;
    AttachViewInfo prevVerAttachViewInfo = null;

    /// <summary>
    /// Red two-pixel outline paint; like attachLinePaint, it takes its antialias flag once, at
    /// construction.
    /// </summary>
    SKPaint paintCircle = new SKPaint()
    {
        Color = CoreHelper.ToColor("#ff0000").ToSKColor(),
        IsAntialias = Global.Instance.MapIsAntialias,
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 2
    };

    #region 绘图
    int fpsCnt = 0;
    DateTime fpsCountStartTime = DateTime.Now;
    /// <summary>
    /// Each refresh kind has its own timestamp, and all of them are taken when the control is
    /// constructed.
    /// </summary>
    DateTime statsRefreshTime = DateTime.Now;
    DateTime ringChartRefreshTime = DateTime.Now;
    DateTime lineChartRefreshTime = DateTime.Now;
    DateTime carryInHourRefreshTime = DateTime.Now;
    bool breakFlag = false;
    Task task = null;
    CancellationTokenSource cpuRamCts = null;

    DateTime ramRecordTime = DateTime.Now;

    float historyArrowPhase = 0;
    DateTime toysAnimation = DateTime.Now;

    double zoomPrev = 0;
    List<BradeZo.Items.Station> StationAsTarget = new List<BradeZo.Items.Station>();
    DateTime stationAsTargetTimeRecord = DateTime.Now;

    DateTime cargoTimeRecord = DateTime.Now;

    DateTime renderTimeCountRecord = DateTime.Now;

    bool refreshEngine = false;
    protected int delayAllDirtyCnt = 0;

    /// <summary>
    /// Copy of Global.Instance.ShowGrid taken at construction; later changes to the global setting
    /// do not update this field by themselves.
    /// </summary>
    bool showGridPrev = BradeZo.Model.Global.Instance.ShowGrid;

    /// <summary>
    /// 是否需要重绘格子
    /// </summary>
    public bool NeedRedrawGrid { get; set; } = true;

    /// <summary>
    /// 是否需要重绘所有路径
    /// </summary>
    public bool NeedRedrawPaths { get; set; } = true;

    /// <summary>
    /// The point array starts empty and the point lists start as empty lists, so they can be
    /// iterated before any data is filled in.
    /// </summary>
    System.Windows.Point[] PointsCloud = new System.Windows.Point[] { };
    List<SKPoint> ALPoints = new List<SKPoint>();
    List<SKPoint> AgvBoundALPoints = new List<SKPoint>();
    List<SKPoint> AgvBoundExtendALPoints = new List<SKPoint>();
    List<SKPoint> AgvBoundPocketProtectExtendALPoints = new List<SKPoint>();
    List<SKPoint> OnlyRotatePoints = new List<SKPoint>();
    List<SKPoint> FrontPBSPoints = new List<SKPoint>();
    List<SKPoint> VALPoints = new List<SKPoint>();

    /// <summary>
    /// Unlike the point lists above, both groupings start null and must be checked before use until
    /// assigned.
    /// </summary>
    List<IGrouping<AType, LineView>> lineGroups = null;
    List<IGrouping<AType2, StationView>> stationGroups = null;

    /// <summary>
    /// 用来统计渲染时间
    /// </summary>
    long RecordTimeCount = 0L;
    #endregion

    /// <summary>
    /// 延迟隐藏快速操作-延迟任务
    /// </summary>
    DelayTask delayHideQuickOperate = new DelayTask(1000, true);

    public bool Draging { get; set; } = false;

    /// <summary>
    /// 上一选中物体
    /// </summary>
    IPath PrevHitPath = null;

    /// <summary>
    /// <para>多物体操纵延迟任务</para>
    /// <para>例如不手动设置是否需要涉及静态路径寻路(功能已由LinesMergeTool代替)，这个任务就可以帮你完成</para>
    /// </summary>
    DelayTask delayTaskMultiOperator = new DelayTask(500, true);

    /// <summary>
    /// 移动距离平均值
    /// </summary>
    public double PathAverageLength = 0;

    /// <summary>
    /// 全局路径色相分析
    /// </summary>
    CancellationTokenSource globalAnalysisCancellationToken = null;

    /// <summary>
    /// 相同地标检查延迟任务
    /// </summary>
    DelayTask sameMarkCheckDelayTask = new DelayTask(500, false);

    /// <summary>
    /// 口袋线分析延迟任务
    /// </summary>
    DelayTask pocketLinesDelayTask = new DelayTask(500, false);

    /// <summary>
    /// Snapshot of one gesture that transforms several drawings: the selection and hit at press
    /// time, a grab offset, and per-drawing states before and after the change.
    /// </summary>
    public class MultiTranslateInfo
    {
        public ItemSelecttion ItemSelecttion { get; set; } = null;

        /// <summary>
        /// Same tuple shape as the canvas's hitInfo, so a press-time hit can be stored here without
        /// conversion.
        /// </summary>
        public System.Tuple<bool, BradeZo.Model.IRenderThing, Handler> HitInfo { get; set; } = null;

        public SKPoint downIndexToRotatePointOffset { get; set; } = new SKPoint(0, 0);

        /// <summary>Each transformed drawing as it was when the gesture started, for undo.</summary>
        public List<(ISDrawing Drawing, System.Windows.Point StartPoint, double Radian, Size Size, object GeometrySource)> Origins { get; set; } = new();

        /// <summary>The drawings the gesture changed, as they are after it, for redo.</summary>
        public List<(ISDrawing Drawing, System.Windows.Point StartPoint, double Radian, Size Size, object GeometrySource)> Currents { get; set; } = new();

        /// <summary>
        /// keyPoint and keyInfo are stored in the StartPoint and GeometrySource slots. No earlier
        /// entry for the same drawing is looked up, so a second call for one drawing adds a second
        /// snapshot.
        /// </summary>
        public void AddOrigin(ISDrawing drawing, System.Windows.Point keyPoint, double radian, Size size, object keyInfo)
            => Origins.Add((drawing, keyPoint, radian, size, keyInfo));

        /// <summary>
        /// Same tuple shape as AddOrigin, so Origins and Currents line up entry by entry only when
        /// both are filled in the same drawing order.
        /// </summary>
        public void AddCurrent(ISDrawing drawing, System.Windows.Point keyPoint, double radian, Size size, object keyInfo)
            => Currents.Add((drawing, keyPoint, radian, size, keyInfo));

    }

    public MultiTranslateInfo TranslateInfo { get; set; } = null;

    /// <summary>
    /// tag记录方向刚体变换矩阵
    /// </summary>
    double multiRadian = 0d;
    DelayTask delayTask = new DelayTask(200, true);

    DelayTask delayLoadingTask = new DelayTask(100, false);

    public List<BradeZo.Items.IItem> AgvOnsChangedItems { get; set; } = new();

    /// <summary>
    /// Readonly, so every lock statement that uses it sees the same instance.
    /// </summary>
    readonly object lockAgvOnsChangedDrawings = new object();

    /// <summary>
    /// Translucent yellow: the leading 60 is the alpha byte of the #AARRGGBB form, and the
    /// remaining six digits are the colour.
    /// </summary>
    System.Windows.Media.Brush ColorLockEdit = CoreHelper.ToBrush("#60ffff00");

    /// <summary>
    /// 当前鼠标正在拖动创建的GlobalView
    /// </summary>
    GlobalView CurrentCreateGlobalView { get; set; } = null;

    bool prevShowSimData = true;

    public List<(int hour, double count)> carryInHours = new();

    /// <summary>
    /// Starts at -1, an hour that DateTime.Hour never returns because its range is 0 to 23, so the
    /// first real hour always differs from it.
    /// </summary>
    int prevHour = -1;
    int prevHourCarryCount = 0;

    /// <summary>
    /// Defaults of 1 mean 96 DPI until the constructor copies the actual scale from mainGrid.
    /// </summary>
    public double dpiScaleX { get; set; } = 1d;
    public double dpiScaleY { get; set; } = 1d;

    /// <summary>
    /// 外部选中物体边框上一矩阵
    /// </summary>
    public SKRect Prev_SelecttedBorder { get; set; } =
        new SKRect(float.MinValue, float.MinValue, float.MinValue, float.MinValue);

    /// <summary>
    /// 外部选中物体边框矩阵
    /// </summary>
    public SKRect SelecttedBorder { get; set; } =
        new SKRect(float.MinValue, float.MinValue, float.MinValue, float.MinValue);

    /// <summary>
    /// 脏的外部选中物体边框上一矩阵
    /// </summary>
    public SKRect Prev_Dirty_SelecttedRectangle { get; set; } =
        new SKRect(float.MinValue, float.MinValue, float.MinValue, float.MinValue);

    /// <summary>
    /// This rectangle and the other selection rectangles start with all four edges at
    /// float.MinValue. That gives zero width and height, so each one is empty until set.
    /// </summary>
    SKRect selecttedRectangle =
        new SKRect(float.MinValue, float.MinValue, float.MinValue, float.MinValue);

    /// <summary>
    /// 上一选中物体区域
    /// </summary>
    public SKRect Prev_SelecttedRectangle { get; set; } =
        new SKRect(float.MinValue, float.MinValue, float.MinValue, float.MinValue);

    Point attachPointPosition = new Point(double.MinValue, double.MinValue);

    /// <summary>
    /// SCanvas的子项容器<para>左上角才是（0,0）</para><para>Y轴向下</para><para>X轴向右</para>
    /// </summary>
    public IList<ISDrawing> Children { get; set; } = new List<ISDrawing>();

    /// <summary>
    /// 可以绘制内容的Panel控件
    /// </summary>
    SKElement se = null;
    string canvasDrawInfoText = "";

    /// <summary>
    /// gl白色绘制网格
    /// </summary>
    SKElement grid_se = null;
    GlesImage grid_gi = null;

    /// <summary>
    /// 一开始选中的工具栏会保存到这里
    /// </summary>
    SDrawingInfo drawingItemInfo = null;

    /// <summary>
    /// 当前是否正在绘制状态中,持续为true直到用户点击退出绘制状态
    /// </summary>
    private bool isDrawing = false;

    /// <summary>
    /// SKia渲染区域
    /// </summary>
    Rect viewArea = default;

    CompassView CompassView = null;

    /// <summary>
    /// 选中物体外包括选中矩阵
    /// </summary>
    SelectionBorder SelectionBorder = null;

    /// <summary>
    /// 选中矩阵
    /// </summary>
    SelectBorder SelectBorder = null;

    /// <summary>
    /// 连接物体处的中心点视图
    /// </summary>
    public AttachPointView AttachPointView { get; set; } = null;

    #region 鼠标输入框体、按键和手势

    public bool IsDraggingEnabled { get; set; } = true;

    public MouseGesture MouseDoubleDownGesture { get; set; } = new MouseGesture(MouseAction.LeftDoubleClick);

    /// <summary>
    /// 左键按下手势
    /// </summary>
    public MouseGesture MouseDownGesture { get; set; } =
          new MouseGesture(MouseAction.LeftClick, ModifierKeys.Shift);

    /// <summary>
    /// MouseDownGesture above needs Shift held, so with this Ctrl gesture and the Alt gesture, left
    /// clicks are told apart by modifier key.
    /// </summary>
    public MouseGesture MouseDownWithCtrlGesture { get; set; } =
          new MouseGesture(MouseAction.LeftClick, ModifierKeys.Control);

    public MouseGesture MouseDownWithAltGesture { get; set; } =
          new MouseGesture(MouseAction.LeftClick, ModifierKeys.Alt);

    public MouseGesture MouseDownRightGesture { get; set; } =
          new MouseGesture(MouseAction.RightClick);
    #endregion

    /// <summary>
    /// 多选起始点
    /// </summary>
    SKPoint multiSelectStartPoint = new SKPoint(0, 0);
    /// <summary>
    /// 多选移动点
    /// </summary>
    SKPoint multiSelectMovingPoint = new SKPoint(0, 0);

    /// <summary>
    /// 正在多选
    /// </summary>
    bool multiSelect = false;

    bool hitItemFlag = false;

    /// <summary>
    /// 鼠标在被按下的一瞬间的碰撞信息
    /// </summary>
    Tuple<bool, BradeZo.Model.IRenderThing, Handler> hitInfo = null;

    /// <summary>
    /// Kept apart from hitInfo, so a right-click hit and a left-press hit can be held at the same
    /// time.
    /// </summary>
    Tuple<bool, BradeZo.Model.IRenderThing, Handler> hitInfo_RightClick = null;

    public ItemSelecttion ItemSelecttion { get; set; } = new();

    #region 缩放

    public List<ISDrawing> CopiesDrawings { get; set; } = new List<ISDrawing>();
    readonly object lockCopiesDrawings = new object();

    /// <summary>
    /// 缩放比例，实时快速
    /// </summary>
    public double ZoomFactor_Fast { get; set; } = 1;

    /// <summary>
    /// 偏移值，实时快速
    /// </summary>
    public Point DragOffset_Fast { get; set; } = new Point(0, 0);
    /// <summary>
    /// Accumulator behind wheel zoom. OnMouseWheel maps it to a scale as 2·ln(1 + offset/10), so
    /// the starting value of 6 corresponds to about 0.94.
    /// </summary>
    double _wheelOffset = 6;
    #endregion

    public Size prevSize { get; set; } = new Size(double.MaxValue, 0);
    public Point prevPoint { get; set; } = new Point(0, 0);

    public SCanvas()
    {
        // Runs before anything touches mainGrid, mainBorder or SP_Tools, which must exist by the
        // time the steps below use them.
        InitializeComponent();
        try
        {
            // The instance is published globally before the later steps, so anything they reach
            // through Global.Canvas already sees this control.
            Global.Canvas = this;
            UKeyNavigate = new UKeyNavigateType();
            MoveCargo = new BradeZo.Items.MoveCargoType();
            // The DPI scale is read once here, at construction, and copied into dpiScaleX and
            // dpiScaleY.
            DpiScale dpi = VisualTreeHelper.GetDpi(mainGrid);
            dpiScaleX = dpi.DpiScaleX;
            dpiScaleY = dpi.DpiScaleY;
            GetToolsBar();
            // One GlesImage is shared as Global.Instance.RenderImage and as mainCanvas, and it is
            // added to mainGrid. It has no renderer until OnLoaded assigns one.
            Global.Instance.RenderImage = new GlesImage();
            mainCanvas = Global.Instance.RenderImage;
            Global.Instance.RenderImage.Name = "scancas";
            mainGrid.Children.Add(Global.Instance.RenderImage);
            Loaded += OnLoaded;

            // Registers the overlay views in order: compass, outer selection border, selection
            // rectangle, and then the attach point flagged as the main one.
            CompassView = new CompassView();
            Global.Instance.GlobalViewsAdd(CompassView);
            SelectionBorder = new SelectionBorder();
            Global.Instance.GlobalViewsAdd(SelectionBorder);
            SelectBorder = new SelectBorder();
            Global.Instance.GlobalViewsAdd(SelectBorder);
            AttachPointView = new AttachPointView();
            AttachPointView.IsMainAttachPoint = true;
            Global.Instance.GlobalViewsAdd(AttachPointView);

            mainBorder.Focus();
            // CPUAndRam has its own empty catch, so a failure there is ignored and does not reach
            // the message box below; the earlier setup steps are already done when it runs.
            try
            {
                CPUAndRam();
            }
            catch
            {
            }
        }
        catch (Exception ex)
        {
            // Any other failure is shown as a message and then swallowed, so the constructor
            // returns with only the setup that ran before the throw.
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// 获取工具条工具
    /// </summary>
    public void GetToolsBar()
    {
        var types = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t =>
                t.IsClass
                && t.IsPublic
                && t.Namespace == "BradeZo.Viewer.View.Controls"
            )
            .ToList();

        foreach (var type in types)
        {
            PropertyInfo prop = type.GetProperty(
                "Info",
                BindingFlags.Public
                    | BindingFlags.NonPublic
                    | BindingFlags.Static
                    | BindingFlags.Instance
            );
            if (prop != null)
            {
                var drawingInfo = prop.GetValue(null) as SDrawingInfo;
            }
        }

        // One list is reused for every group: it is cleared, filled, then replaced by a sorted
        // copy. This places each group's buttons together in ShowNumber order.
        List<SDrawingInfo> infos = new List<SDrawingInfo>();
        foreach (var item in SDrawingTypeCollection.TypeList)
        {
            infos.Clear();
            foreach (var controlType in item.ControlTypeList)
            {
                // GetValue(null) reads Info as a static property. Each control type therefore
                // needs a static Info that holds an SDrawingInfo, because a non-static property
                // throws and a value of another type leaves drawingInfo null before AllowShow is
                // read.
                PropertyInfo prop = controlType.GetProperty(
                    "Info",
                    BindingFlags.Public
                        | BindingFlags.NonPublic
                        | BindingFlags.Static
                        | BindingFlags.Instance
                );
                if (prop != null)
                {
                    var drawingInfo = prop.GetValue(null) as SDrawingInfo;
                    if (drawingInfo.AllowShow) infos.Add(drawingInfo);
                }
            }

            // LINQ OrderBy is stable, so tools with equal ShowNumber keep their order from
            // ControlTypeList.
            infos = infos.OrderBy(x => x.ShowNumber).ToList();
            foreach (var info in infos)
            {
                // FindResource throws if the style key is not found in the application resources,
                // which would stop construction at this point.
                FButton btn = new()
                {
                    Style = Application.Current.FindResource("小工具栏按钮") as Style,
                };
                // A non-empty Icon2 is used and goes to FIcon3; otherwise Icon goes to FIcon2.
                if (info.Icon2 != "")
                    btn.FIcon3 = info.Icon2;
                else
                    btn.FIcon2 = info.Icon;
                // The control type's class name becomes the WPF Name, which must be a valid
                // identifier for the assignment to succeed.
                btn.Name = info.ControlType.Name;
                // SetResourceReference binds dynamically, so the foreground colour and the button
                // size follow changes to these resources after the button is created.
                btn.SetResourceReference(Control.ForegroundProperty, "地图编辑器绘图工具栏前景色");
                btn.SetResourceReference(WidthProperty, "地图编辑器图标尺寸");
                btn.SetResourceReference(HeightProperty, "地图编辑器图标尺寸");
                btn.ShowButtonShadow = Visibility.Collapsed;
                btn.FIcon = "";
                btn.BorderThickness = new Thickness(0, 0, 0, 0);
                btn.Background = Brushes.Transparent;
                btn.ToolTip = info.Name;
                btn.FIcon2Size = (int)info.IconSize;
                btn.FIconMargin = new Thickness(3, 0, 0, 0);
                btn.FIcon3Margin = new Thickness(3, 0, 0, 0);
                btn.FIcon3Size = (int)info.IconSize;
                btn.Click += Btn_Click;
                // The SDrawingInfo is kept in Tag, and Btn_Click receives the button as its
                // sender.
                btn.Tag = info;
                SP_Tools.Children.Add(btn);
            }
        }
    }

    #region callback
    private void gl_PaintSurface(object sender, SKPaintGLSurfaceEventArgs e)
    {
        // Clip bounds are truncated to whole pixels before painting, so a width of 800.6 becomes
        // 800.
        var canvas = e.Surface.Canvas;
        OnPaintSurface_Grid(
            canvas,
            (int)e.Surface.Canvas.LocalClipBounds.Width,
            (int)e.Surface.Canvas.LocalClipBounds.Height
        );
    }

    private void gl_PaintSurface2(object sender, SKPaintGLSurfaceEventArgs e)
    {
        // Same as gl_PaintSurface, but feeds the main painter instead of the grid painter.
        var canvas = e.Surface.Canvas;
        OnPaintSurface(
            canvas,
            (int)e.Surface.Canvas.LocalClipBounds.Width,
            (int)e.Surface.Canvas.LocalClipBounds.Height
        );
    }

    public DispatcherTimer timer { get; set; }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        // Nearest-neighbour scaling keeps WPF from smoothing the rendered bitmap when it stretches
        // the image.
        RenderOptions.SetBitmapScalingMode(Global.Instance.RenderImage, BitmapScalingMode.NearestNeighbor);
        RenderOptions.SetEdgeMode(Global.Instance.RenderImage, EdgeMode.Unspecified);
        // Each layer callback casts width and height to int. Loaded can fire again when the
        // control re-enters a visual tree, and each time a new renderer replaces the previous one.
        Global.Instance.RenderImage.GlesRenderer = new SkiaRenderer()
        {
            Parent = this,
            NormalRenderFunc = (canvas, w, h) => OnPaintSurface(canvas, (int)w, (int)h),
            BottomRenderFunc = (canvas, w, h) => OnPaintSurface_Grid(canvas, (int)w, (int)h),
            MiddleLayerRenderFunc = (canvas, w, h) => OnPaintSurface_Middle(canvas, (int)w, (int)h),
        };
    }

    #endregion

    #region Drag
    public Point DragOffset
    {
        get
        {
            return (Point)GetValue(DragOffsetProperty);
        }
        set
        {
            SetValue(DragOffsetProperty, value);
        }
    }

    private static void DragOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var thisControl = (SCanvas)d;

        // Values that are not a Point are ignored.
        if (e.NewValue is Point offset)
        {
            // Passes the difference from _previousDragOffset, and RestorePrevoidOffset adds it
            // back, so _previousDragOffset ends equal to the new offset. For example, moving from
            // (10,5) to (30,-5) gives a delta of (20,-10).
            thisControl.RestorePrevoidOffset(offset.X - thisControl._previousDragOffset.X,
                offset.Y - thisControl._previousDragOffset.Y);
        }
    }

    public MouseGesture StartDragGesture
    {
        get
        {
            return (MouseGesture)GetValue(StartDragGestureProperty);
        }
        set
        {
            SetValue(StartDragGestureProperty, value);
        }
    }

    public event DragStartEventHandler DragStart;

    public event DragMoveEventHandler DragMove;

    public event DragEndEventHandler DragStop;

    /// <summary>
    /// Accumulates deltas rather than storing an absolute value; DragOffsetChanged is the caller
    /// that feeds it.
    /// </summary>
    private void RestorePrevoidOffset(double deltaX, double deltaY)
    {
        _previousDragOffset = new Point(_previousDragOffset.X + deltaX,
            _previousDragOffset.Y + deltaY);
    }
    #endregion

    #region Zoom

    public Point MouseDownPoint
    {
        get;
        set;
    }

    public Point MouseUpPoint
    {
        get;
        set;
    }

    private static void OnZoomFactorPropChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        var thisControl = (SCanvas)d;

        // Skipped while SetZoom writes ZoomFactor, because SetZoom has already applied the zoom.
        // An outside write zooms about the control's centre, so an 800×600 control zooms about
        // (400,300).
        if (!thisControl.isUpdatingZoomFactor)
        {
            thisControl.SetZoomImpl(new Point(thisControl.ActualWidth / 2, thisControl.ActualHeight / 2),
                (double)e.OldValue, (double)e.NewValue, null);
        }
    }

    private static object ZoomFactorValueCoerce(DependencyObject d, object baseValue)
    {
        // Clamps into the range MinZoomFactor to MaxZoomFactor. With bounds of 0.2 and 5, a
        // request of 8 becomes 5 and 0.1 becomes 0.2; values in range and non-double values pass
        // through unchanged.
        if (baseValue is double value)
        {
            var thisControl = (SCanvas)d;

            if (value < thisControl.MinZoomFactor)
            {
                return thisControl.MinZoomFactor;
            }
            else if (value > thisControl.MaxZoomFactor)
            {
                return thisControl.MaxZoomFactor;
            }
        }

        return baseValue;
    }

    public double ZoomFactor
    {
        get
        {
            return (double)GetValue(ZoomFactorProperty);
        }
        set
        {
            SetValue(ZoomFactorProperty, value);
        }
    }

    public event EventHandler<ZoomEventArgs> Zoom;

    public double MaxZoomFactor
    {
        get
        {
            return (double)GetValue(MaxZoomFactorProperty);
        }
        set
        {
            SetValue(MaxZoomFactorProperty, value);
        }
    }

    private static void MaxZoomFactorChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        double value = (double)e.NewValue;
        // NaN, infinities, zero and negative values are all rejected by throwing from the change
        // callback.
        if (double.IsNaN(value) || double.IsInfinity(value) || value <= 0)
        {
            throw new ArgumentException("MaxZoomFactor can not be NaN, Infinity or less than zero");
        }

        var thisControl = (SCanvas)d;

        // Pushes the bound source value into ZoomFactor again, so it is coerced against the new
        // bound. When ZoomFactor has no binding, nothing is refreshed here.
        BindingExpression binding = BindingOperations.GetBindingExpression(thisControl, ZoomFactorProperty);
        binding?.UpdateTarget();
    }

    public double MinZoomFactor
    {
        get
        {
            return (double)GetValue(MinZoomFactorProperty);
        }
        set
        {
            SetValue(MinZoomFactorProperty, value);
        }
    }

    private static void MinZoomFactorChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        double value = (double)e.NewValue;
        if (double.IsNaN(value) || double.IsInfinity(value) || value <= 0)
        {
            throw new ArgumentException("MinZoomFactor can not be NaN, Infinity or less than zero");
        }

        var thisControl = (SCanvas)d;

        BindingExpression binding = BindingOperations.GetBindingExpression(thisControl, ZoomFactorProperty);
        binding?.UpdateTarget();
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        // Marks the wheel event as handled, so it stops routing to parent elements such as scroll
        // viewers.
        e.Handled = true;

        // Each notch moves the accumulator by Delta/500, so a standard notch of 120 adds 0.24.
        // From 6, the scale goes from 2·ln(1.6) ≈ 0.940 to 2·ln(1.624) ≈ 0.970, and one notch back
        // gives 2·ln(1.576) ≈ 0.910.
        double targetWheelOffset = _wheelOffset + (e.Delta / 500.0);
        // The logarithm makes equal wheel steps add less scale as the offset grows, so zooming in
        // slows down at higher scales.
        double targetScale = Math.Log(1 + targetWheelOffset / 10) * 2;
        // When the target falls outside the range, the scale is clamped and _wheelOffset keeps its
        // old value. Turning the wheel the other way then responds at once instead of first
        // undoing the overshoot.
        if (targetScale < MinZoomFactor)
        {
            targetScale = MinZoomFactor;
        }
        else if (targetScale > MaxZoomFactor)
        {
            targetScale = MaxZoomFactor;
        }
        else
            _wheelOffset = targetWheelOffset;

        // Zooms about the cursor position, taken in this control's own coordinates.
        Point zoomCenter = e.GetPosition(this);
        SetZoom(zoomCenter, targetScale, e);
    }

    /// <summary>
    /// 改变Zoom
    /// </summary>
    /// <param name="zoomCenter"></param>
    /// <param name="newScale"></param>
    public void SetZoom(Point zoomCenter, double newScale, MouseEventArgs parentEvent)
    {
        // SetZoomImpl runs while ZoomFactor still holds the old scale, so it receives both the old
        // and new values; the property is updated only afterwards.
        SetZoomImpl(zoomCenter, ZoomFactor, newScale, parentEvent);
        isUpdatingZoomFactor = true; // Prevent OnZoomFactorPropChanged from recursion

        // ZoomFactor goes through coercion, while ZoomFactor_Fast takes newScale exactly as given.
        ZoomFactor = newScale;
        ZoomFactor_Fast = newScale;
        // Arrow shapes are rebuilt after ZoomFactor changes, using base sizes of 3 for path arrows
        // and 4 for history arrows, passed through DrawingAsset.ConvertWithScale.
        PathHelper.ArrowPath = PathHelper.CreateArrowPath((float)DrawingAsset.ConvertWithScale(3f));
        PathHelper.ArrowPathInvert = PathHelper.CreateArrowPathInvert((float)DrawingAsset.ConvertWithScale(3f));
        LineView.HistoryDirectionPath = LineView.CreateArrowPath((float)DrawingAsset.ConvertWithScale(4f));
        LineView.HistoryDirectionPathInvert = LineView.CreateArrowPathInvert((float)DrawingAsset.ConvertWithScale(4f));

        // Each old effect is detached from its paint before it is disposed, so no paint is left
        // holding a disposed native object.
        if (PathHelper.ArrowPathPaint?.PathEffect != null)
        {
            SKPathEffect old = PathHelper.ArrowPathPaint.PathEffect;
            PathHelper.ArrowPathPaint.PathEffect = null;
            old.Dispose();
        }
        if (PathHelper.ArrowPathPaintInvert?.PathEffect != null)
        {
            SKPathEffect old = PathHelper.ArrowPathPaintInvert.PathEffect;
            PathHelper.ArrowPathPaintInvert.PathEffect = null;
            old.Dispose();
        }

        if (LineView.HistoryDirectionPathPaint?.PathEffect != null)
        {
            SKPathEffect old = LineView.HistoryDirectionPathPaint.PathEffect;
            LineView.HistoryDirectionPathPaint.PathEffect = null;
            old.Dispose();
        }
        if (LineView.HistoryDirectionPathPaintInvert?.PathEffect != null)
        {
            SKPathEffect old = LineView.HistoryDirectionPathPaintInvert.PathEffect;
            LineView.HistoryDirectionPathPaintInvert.PathEffect = null;
            old.Dispose();
        }

        // The new 1D path effects stamp the rebuilt arrow every 24 scaled units for path arrows
        // and every 22 for history arrows, starting at phase 0. Rotate turns each stamp to follow
        // the direction of the stroke.
        if (PathHelper.ArrowPathPaint.PathEffect == null)
            PathHelper.ArrowPathPaint.PathEffect = SKPathEffect.Create1DPath(PathHelper.ArrowPath, (float)DrawingAsset.ConvertWithScale(24d), 0f, SKPath1DPathEffectStyle.Rotate);
        if (PathHelper.ArrowPathPaintInvert.PathEffect == null)
            PathHelper.ArrowPathPaintInvert.PathEffect = SKPathEffect.Create1DPath(PathHelper.ArrowPathInvert, (float)DrawingAsset.ConvertWithScale(24d), 0f, SKPath1DPathEffectStyle.Rotate);
        if (LineView.HistoryDirectionPathPaint.PathEffect == null)
            LineView.HistoryDirectionPathPaint.PathEffect = SKPathEffect.Create1DPath(LineView.HistoryDirectionPath, (float)DrawingAsset.ConvertWithScale(22d), 0f, SKPath1DPathEffectStyle.Rotate);
        if (LineView.HistoryDirectionPathPaintInvert.PathEffect == null)
            LineView.HistoryDirectionPathPaintInvert.PathEffect = SKPathEffect.Create1DPath(LineView.HistoryDirectionPathInvert, (float)DrawingAsset.ConvertWithScale(22d), 0f, SKPath1DPathEffectStyle.Rotate);

        // Cleared once every write above has finished, so later outside changes to ZoomFactor run
        // SetZoomImpl again.
        isUpdatingZoomFactor = false;
    }
    #endregion
}
