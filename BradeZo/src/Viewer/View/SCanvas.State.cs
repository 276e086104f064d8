using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Modules.Algorithm;
using BradeZo.Modules.QACenter;
using BradeZo.Modules.UndoRedo;
using BradeZo.Viewer.View.Controls;
using SkiaSharp;
using SkiaSharp.Views.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WpfGles;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// What a map canvas answers besides being a UserControl.
    /// </summary>
    public interface ISCanvas
    {
        void OnIsPresentationOnlyChanged();
    }

    /// <summary>
    /// The canvas' core state: colours and paints, grid metrics, the zoom and drag dependency
    /// properties, mouse state, the coordinate transforms, hit testing and the side panels.
    /// Screen points are WPF device-independent units on the control; view points are map
    /// coordinates (screen pixel = view × ZoomFactor_Fast + DragOffset_Fast × dpi).
    /// </summary>
    public partial class SCanvas : UserControl, INotifyPropertyChanged, ISCanvas
    {
        #region Colours, paints and grid
        public static SKColor bgColor = new SKColor(0x28, 0x28, 0x28);
        public static SKColor gridColor = new SKColor(0x38, 0x38, 0x38);
        /// <summary>Paths and stations go to the middle (low-level) canvas layer (ThemeConfig.ImproveFPS).</summary>
        public static bool DrawInLowLevelCanvas = false;
        /// <summary>The middle layer is cleared once on its next frame.</summary>
        public static bool NeedClearLowLevelCanvasOnce = false;
        /// <summary>Cells of the recorded area locks drawn in replay (colour set by Global.CollisionAreaColor).</summary>
        public static SKPaint PaintArea = new SKPaint { Color = new SKColor(0xFF, 0x92, 0x00, 0x60), IsAntialias = true, Style = SKPaintStyle.Fill };

        SKPaint paintGrid = null;
        SKPaint paintGridMain = null;
        float gridStrokeOrigin = 0.5f;
        float mainGridStrokeOrigin = 1f;
        /// <summary>Grid spacing in map units; every mainGridSpace-th line is a main line.</summary>
        double gridIntervalOrigin = 20;
        int mainGridSpace = 5;
        int ShowCollisionAreaCnt = 0;
        float StationAsTargetCount = 0;
        int globalInnerDepth = 0;

        static SKPaint LockCellPaint(SKColor color) => new SKPaint { Color = color, IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Square, StrokeWidth = 1 };
        SKPaint PointCloudPaint = new SKPaint { Color = SKColors.White, IsAntialias = false, Style = SKPaintStyle.Stroke, StrokeWidth = 1 };
        SKPaint VirtualAreaLockPointsPaint = LockCellPaint(new SKColor(0x00, 0xBE, 0xFF, 0x50));
        SKPaint AreaLockPointsPaint = LockCellPaint(new SKColor(0xFF, 0x92, 0x00, 0x60));
        SKPaint AgvBoundAreaLockPointsPaint = LockCellPaint(new SKColor(0xFF, 0x30, 0x30, 0x70));
        SKPaint AgvBoundExtendAreaLockPointsPaint = LockCellPaint(new SKColor(0xFF, 0xE8, 0x3B, 0x50));
        SKPaint AgvBoundPocketProtextExtendAreaLockPointsPaint = LockCellPaint(new SKColor(0xB0, 0x52, 0xFF, 0x50));
        SKPaint OnlyRotateAreaLockPointsPaint = LockCellPaint(new SKColor(0x52, 0xFF, 0xAE, 0x50));
        SKPaint FrontPBSPointsPaint = LockCellPaint(new SKColor(0xEB, 0x34, 0x77, 0x50));

        /// <summary>The GL image the renderer paints into (it lives in mainGrid).</summary>
        GlesImage mainCanvas = null;
        #endregion

        #region Project directories
        public static string ProjPath = "";
        public static string ProjResDir = "";
        public static ProjectDir ProjDir = new ProjectDir();
        #endregion

        #region Zoom and drag dependency properties
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register(nameof(ZoomFactor), typeof(double), typeof(SCanvas),
            new FrameworkPropertyMetadata(1d, OnZoomFactorPropChanged, ZoomFactorValueCoerce));
        public static readonly DependencyProperty MaxZoomFactorProperty = DependencyProperty.Register(nameof(MaxZoomFactor), typeof(double), typeof(SCanvas),
            new PropertyMetadata(20d, MaxZoomFactorChanged));
        public static readonly DependencyProperty MinZoomFactorProperty = DependencyProperty.Register(nameof(MinZoomFactor), typeof(double), typeof(SCanvas),
            new PropertyMetadata(0.02d, MinZoomFactorChanged));
        public static readonly DependencyProperty DragOffsetProperty = DependencyProperty.Register(nameof(DragOffset), typeof(Point), typeof(SCanvas),
            new PropertyMetadata(new Point(0, 0), DragOffsetChanged));
        /// <summary>The press that starts panning: the right button (a plain left press selects).</summary>
        public static readonly DependencyProperty StartDragGestureProperty = DependencyProperty.Register(nameof(StartDragGesture), typeof(MouseGesture), typeof(SCanvas),
            new PropertyMetadata(new MouseGesture(MouseAction.RightClick)));

        /// <summary>Set while SetZoom writes ZoomFactor, so the property callback does not zoom again.</summary>
        bool isUpdatingZoomFactor = false;

        /// <summary>
        /// Zooms from oldScale to newScale keeping the map point under zoomCenter (a screen point)
        /// where it is, and updates the offset, the visible area and the Zoom event.
        /// </summary>
        void SetZoomImpl(Point zoomCenter, double oldScale, double newScale, MouseEventArgs parentEvent)
        {
            if (oldScale <= 0 || double.IsNaN(oldScale))
                oldScale = ZoomFactor_Fast;
            var drag = DragOffset_Fast;
            var offset = new Point(zoomCenter.X - (zoomCenter.X - drag.X) * newScale / oldScale,
                zoomCenter.Y - (zoomCenter.Y - drag.Y) * newScale / oldScale);
            ZoomFactor_Fast = newScale;
            _previousDragOffset = offset;
            DragOffset_Fast = offset;
            DragOffset = offset;
            prevPoint = new Point(-offset.X / newScale, -offset.Y / newScale);
            prevSize = new Size(ActualWidth / newScale, ActualHeight / newScale);
            ViewArea = new Rect(prevPoint, prevSize);
            Zoom?.Invoke(this, new ZoomEventArgs(parentEvent, new ScaleTransform(oldScale, oldScale), new ScaleTransform(newScale, newScale), offset));
        }
        #endregion

        #region Mouse state
        bool mouseDown = false;
        bool mouseRightDown = false;
        bool _dragActive = false;
        Point _previousMouseScreenPos = new Point(0, 0);
        Point _originScreenCoordPosition = new Point(0, 0);
        /// <summary>The pan offset at the start of the current drag (screen units).</summary>
        public Point _previousDragOffset = new Point(0, 0);
        #endregion

        #region Coordinates
        /// <summary>Screen point (control units) to map point.</summary>
        public Point TransPointToView(Point p)
        {
            return new Point((p.X - DragOffset_Fast.X) * dpiScaleX / ZoomFactor_Fast,
                (p.Y - DragOffset_Fast.Y) * dpiScaleY / ZoomFactor_Fast);
        }

        /// <summary>Map point to screen point (control units); the inverse of TransPointToView.</summary>
        public Point TransPointToWolrd(Point p)
        {
            return new Point(p.X * ZoomFactor_Fast / dpiScaleX + DragOffset_Fast.X,
                p.Y * ZoomFactor_Fast / dpiScaleY + DragOffset_Fast.Y);
        }
        #endregion

        #region Hit testing
        /// <summary>
        /// Finds what lies under a screen point. Global views (ruler, borders, cut line) lie above
        /// the map and are asked first; then the selected drawings (their handles may stand outside
        /// their area cells); then the drawings in the area cells under the point whose layer allows
        /// selection, topmost first.
        /// Each one asked gets the mouse event of the mode.
        /// </summary>
        public Tuple<bool, IRenderThing, Handler> HitTest(Point position, HitTestMouseMode mode, HitTestMouseClickCount cnt, MouseEventArgs e)
        {
            var p = TransPointToView(position);
            Tuple<bool, IRenderThing, Handler> result = null;
            Global.Instance.GlobalViewsForeach(view =>
            {
                if (view.Visible)
                {
                    var hit = view.HitTest(p, mode, cnt, e);
                    if (hit.Item1 && result == null)
                        result = new Tuple<bool, IRenderThing, Handler>(true, view, hit.Item2);
                }
                return false;
            });
            if (result != null)
                return result;

            var selected = ItemSelecttion.Selections.OfType<ISDrawing>().ToList();
            foreach (var drawing in selected.OrderByDescending(x => x.Depth))
            {
                if (!drawing.GetValidNetwork())
                    continue;
                var hit = drawing.HitTest(p, mode, cnt, e);
                if (hit.Item1)
                    return new Tuple<bool, IRenderThing, Handler>(true, drawing, hit.Item2);
            }

            var areas = AreaList.GetAreas(Global.Instance.AreaList, new Rect(p, new Size(1, 1)));
            var things = areas.SelectMany(x => Global.Instance.AreaList.GetMapChildren(x)).Distinct()
                .Where(x => x is ISDrawing && !selected.Contains(x as ISDrawing) && DrawingAsset.GetValidNetwork2(x) && (x as ISDrawing).Layer?.IsAllowSelect != false)
                .OrderByDescending(x => x.Depth).ToList();
            foreach (var thing in things)
            {
                var hit = thing.HitTest(p, mode, cnt, e);
                if (hit.Item1)
                    return new Tuple<bool, IRenderThing, Handler>(true, thing, hit.Item2);
            }
            return new Tuple<bool, IRenderThing, Handler>(false, null, null);
        }

        /// <summary>Whether a map point lies on the border drawn round a multi-selection.</summary>
        public bool HitTestSelecttedBorder(Point viewPoint)
        {
            if (ItemSelecttion.Count <= 1 || SelecttedRectangle.Width <= 0 || SelecttedRectangle.Height <= 0)
                return false;
            var rect = SelecttedRectangle.ToNormalRect();
            var inner = DrawingAsset.ExpandNormalRect(rect, -(float)(SelectionBorder.SelecttedSpace / ZoomFactor_Fast));
            var outer = DrawingAsset.ExpandNormalRect(rect, (float)(SelectionBorder.SelecttedSpace / ZoomFactor_Fast));
            return outer.Contains(viewPoint) && !(inner.Width > 0 && inner.Height > 0 && inner.Contains(viewPoint));
        }

        /// <summary>
        /// The nearest visible path within delta (map units) of a screen point: whether one was
        /// found, the path, the map point on it and the path's direction there (radian).
        /// </summary>
        public Tuple<bool, IPath, Point, double> PathHitTest(Point position, double delta)
        {
            var p = TransPointToView(position);
            var areas = AreaList.GetAreas(Global.Instance.AreaList, new Rect(p.X - delta, p.Y - delta, delta * 2, delta * 2));
            var paths = areas.SelectMany(x => Global.Instance.AreaList.GetMapChildren(x)).Distinct()
                .OfType<IPath>().Where(x => x.GetValidNetwork() && x.GetVisible() && !ItemSelecttion.Contains(x));
            Tuple<bool, IPath, Point, double> best = new Tuple<bool, IPath, Point, double>(false, null, p, 0);
            double bestDist = double.MaxValue;
            foreach (var path in paths)
            {
                if (path.PathMouseNearly(p, out Point onPath, out double radian, delta))
                {
                    var dist = GeometryHelper.Dist(p, onPath);
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        best = new Tuple<bool, IPath, Point, double>(true, path, onPath, radian);
                    }
                }
            }
            return best;
        }

        /// <summary>Selects every unlocked, visible drawing inside the rubber band (SelecttedBorder) whose layer allows selection.</summary>
        public void MultiSelectCalc()
        {
            var band = DrawingAsset.ConvertRectToView(SelecttedBorder).ToNormalRect();
            if (band.Width <= 0 || band.Height <= 0)
                return;
            var areas = AreaList.GetAreas(Global.Instance.AreaList, band);
            var drawings = areas.SelectMany(x => Global.Instance.AreaList.GetMapChildren(x)).Distinct()
                .OfType<ISDrawing>()
                .Where(x => DrawingAsset.GetValidNetwork2(x) && x.GetVisible() && band.Contains(x.Bound) && x.Layer?.IsAllowSelect != false)
                .ToList();
            if (drawings.Count == 0)
                return;
            ItemSelecttion.AddRange(drawings);
            DrawSelecttionRectangle();
        }
        #endregion

        #region Side panels
        /// <summary>Shows the property panel of the selection in the side area.</summary>
        public void PropertyMonitor_Click(object sender, RoutedEventArgs e)
        {
            PropertyMonitor propertyMonitor = new PropertyMonitor();
            ConfigAreaShow(propertyMonitor, false);
            Global.PropertyMonitor = propertyMonitor;
        }

        /// <summary>The layer editor (LayerConfig) in the config area; it closes itself with ConfigAreaClose.</summary>
        private void LayerConfig_Click(object sender, RoutedEventArgs e)
        {
            ConfigAreaShow(new LayerConfig());
        }

        /// <summary>
        /// Shows a panel in the left side area. With closeIfShown, asking again for a panel of the
        /// type already shown closes it (the menus toggle their panel).
        /// </summary>
        public void ConfigAreaShow(UIElement control, bool closeIfShown = true)
        {
            if (closeIfShown && ConfigArea.Children.Count > 0 && ConfigArea.Children[0].GetType() == control.GetType())
            {
                ConfigAreaClose();
                return;
            }
            ConfigArea.Children.Clear();
            ConfigArea.Children.Add(control);
            ConfigArea.Visibility = Visibility.Visible;
        }

        /// <summary>Closes the side panel and leaves full screen if the panel had taken it.</summary>
        public void ConfigAreaClose()
        {
            ConfigArea.Children.Clear();
            ConfigArea.Visibility = Visibility.Collapsed;
            if (ConfigAreaFullScreen)
            {
                ConfigArea.Width = double.NaN;
                ConfigArea.Height = double.NaN;
                CanvasDrawInfo.Height = 22;
                BorderToolsbar.Height = 26;
                ConfigAreaFullScreen = false;
            }
            mainBorder.Focus();
        }

        /// <summary>Shows a panel in the right side area: half the width for the QA centre, else a third.</summary>
        public void ConfigArea2Show(UIElement control)
        {
            ConfigArea2.Children.Clear();
            ConfigArea2.Children.Add(control);
            ConfigArea2.Width = ActualWidth * (control is QACenterFrm ? 0.5 : 0.35);
            ConfigArea2.Height = ContainerGrid.ActualHeight;
            ConfigArea2.Visibility = Visibility.Visible;
        }

        public void ConfigArea2Close()
        {
            ConfigArea2.Children.Clear();
            ConfigArea2.Visibility = Visibility.Collapsed;
            mainBorder.Focus();
        }
        #endregion

        #region Vehicle map editor
        /// <summary>Edits the private map of a vehicle: only its network is shown and edited.</summary>
        public void EnterAgvMapEditor(IAgv agv)
        {
            ItemSelecttion.Clear();
            Global.Instance.AgvMapEditorObject = agv;
            Global.Instance.AgvMapEditorObjectNetWork = (agv.View as AgvView)?.MapNetWork;
            Btn_ExitAgvMapEdit.Visibility = Visibility.Visible;
            Global.Instance.AllDirty = true;
        }

        public void ExitAgvMapEditor()
        {
            ItemSelecttion.Clear();
            Global.Instance.AgvMapEditorObject = null;
            Global.Instance.AgvMapEditorObjectNetWork = null;
            Btn_ExitAgvMapEdit.Visibility = Visibility.Collapsed;
            Global.Instance.AllDirty = true;
        }
        #endregion

        public void OnIsPresentationOnlyChanged()
        {
            IsDraggingEnabled = !IsPresentationOnly;
            BorderToolsbar.Visibility = IsPresentationOnly ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>Undoes the last recorded change.</summary>
        public void Undo() => UnRedo.Instance.Undo();

        #region Start-up
        DateTime SearchTextRecordTime = DateTime.Now;

        /// <summary>
        /// Wires the toolbar lists and the search box once the canvas is in the window, and starts
        /// the search loop (self_Unloaded unwires them).
        /// </summary>
        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            if (textChanged != null)
                return;
            textChanged = (s, a) =>
            {
                // The text a pick from the list writes is not searched again: the new list would clear the pick.
                if (CB_Search.SelectedItem is SearchItem picked && picked.Name == CB_Search.Text)
                    return;
                SearchText = (CB_Search.Text ?? "").Trim();
                SearchTextRecordTime = DateTime.Now;
            };
            CB_Search.AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, textChanged);
            Global.Instance.EditModeChangedEvent += Instance_EditModeChangedEvent;
            DotInfoCollection.Instance.PropertyChanged += Instance_PropertyChanged;
            _ = Task.Run(ForSearch);
        }
        #endregion

        /// <summary>
        /// The U-key quick operation: it follows the canvas selection from its creation on.
        /// </summary>
        public partial class UKeyNavigateType
        {
            public UKeyNavigateType()
            {
                Global.Canvas.ItemSelecttion.SelectionChanged += ItemSelecttion_SelectionChanged;
            }

            public OperatorTypeEnum OperatorType { get; set; } = OperatorTypeEnum.GoTo;

            /// <summary>Pick-and-drop progress: 0 waits for the pick station, 1 for the drop station.</summary>
            public int Step { get; set; } = 0;

            /// <summary>Vehicle names that all go to the next clicked station (multi-vehicle mode).</summary>
            public List<string> AgvCollection { get; set; } = null;

            private Agv GetAgv(string name) => Global.Instance.Agvs.FirstOrDefault(x => x.Name == name);
        }
    }
}
