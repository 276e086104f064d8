/*
 * Supplies the header bar of a dockable panel and a base control that carries the panel's docking
 * state. DockUserControl stores mode, title, icon, size, position, fold and topmost values, and
 * most of its setters raise PropertyChanged. Its Init fills these values and then calls
 * DockItemControlBar.Init, so ControlBar must be assigned first. The bar binds the visibility of
 * its border and buttons to the item's Mode and TopMost, so a Mode change on the item switches
 * which buttons show. Clicks go to the item's DockWindow or to DataModel.mainWin to dock, undock,
 * close, minimise or maximise, and clicking the border toggles Fold, which resizes the item's grid
 * in Control mode.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BradeZo.Converter;
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.UControl;
using BradeZo.Viewer.View;

namespace BradeZo.Windows
{

    [NotAPI]
    public partial class DockItemControlBar : UserControl
    {
        /// <summary>
        /// Registered without default metadata, so ContentOne stays null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty ContentOneProperty = DependencyProperty.Register("ContentOne", typeof(object), typeof(DockItemControlBar));
        public object ContentOne
        {
            get { return GetValue(ContentOneProperty); }
            set { SetValue(ContentOneProperty, value); }
        }
        public static readonly DependencyProperty ContentOneTemplateProperty = DependencyProperty.Register("ContentOneTemplate", typeof(DataTemplate), typeof(DockItemControlBar));
        public DataTemplate ContentOneTemplate
        {
            get { return (DataTemplate)GetValue(ContentOneTemplateProperty); }
            set { SetValue(ContentOneTemplateProperty, value); }
        }
        
        /// <summary>
        /// Rewraps whatever Content the control holds: the old content goes into a ContentPresenter
        /// inside a Grid inside a Border that stretches both ways, and that Border becomes the new
        /// Content. This Border is a new local object, not the border that BtnInit and the mouse
        /// handlers use.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            Border border = new Border();
            border.VerticalAlignment = VerticalAlignment.Stretch;
            border.HorizontalAlignment = HorizontalAlignment.Stretch;

            Grid g = new Grid();
            ContentPresenter contentPresenter = new ContentPresenter();
            // The old content has to be read before Content is replaced below; read afterwards,
            // the presenter would end up holding the wrapping border itself.
            contentPresenter.Content = this.Content;
            g.Children.Add(contentPresenter);
            border.Child = g;
            this.Content = border;
        }

        public IDockItem DockItem { get => dockItem; set => dockItem = value; }

        /// <summary>
        /// Shared by all bars: hover uses the selected pair, and leaving uses the unselected pair,
        /// or the fold brush while folded.
        /// </summary>
        private static Brush borderUnselecttedBrush = CoreHelper.ToBrush("#60f0f0f0");
        private static Brush trangleUnselecttedBrush = CoreHelper.ToBrush("#c0c0c0");
        private static Brush borderSelecttedBrush = CoreHelper.ToBrush("#f0f0f0");
        private static Brush trangleSelecttedBrush = CoreHelper.ToBrush("#f0f0f0");
        private static Brush trangleFoldBrush = CoreHelper.ToBrush("#ADFF2F");

        private IDockItem dockItem = null;
        public DockItemControlBar()
        {
            InitializeComponent();
            // The bar is its own DataContext, so markup bindings without an explicit source
            // resolve against its own properties, such as ContentOne.
            DataContext = this;
        }

        /// <summary>
        /// Attaches the bar to an item and decides whether the icon column and title show. The left
        /// column is set to zero width and the icon and title collapse when whole is false, when
        /// the parent Grid has more than one column, when the parent StackPanel holds other
        /// children, or when a sole-child StackPanel sits in a Grid with more than one column.
        /// Example: a bar alone in a StackPanel inside a one-column Grid keeps its icon and title.
        /// </summary>
        public void Init(IDockItem dockItem, bool whole = true)
        {
            this.dockItem = dockItem;
            // Assigning each value to itself raises the change notification again when the item's
            // setters notify, as DockUserControl's do, so anything bound to IconText and Title
            // refreshes.
            dockItem.IconText = dockItem.IconText;
            dockItem.Title = dockItem.Title;
            this.TBK_Icon.Text = dockItem.IconText.ToIconFormat();
            this.TBK_Title.Text = dockItem.Title;
            // The bindings are built only after dockItem is stored, because every converter lambda
            // reads dockItem directly.
            BtnInit();
            if (!whole)
            {
                this.MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                TBK_Icon.Visibility = Visibility.Collapsed;
                TBK_Title.Visibility = Visibility.Collapsed;
            }
            else if (this.Parent is Grid parentGrid)
            {
                // 如果主面板是2列因为是主窗体，不需绘制icon和标题，否则是2个连续停靠窗体。主窗体是3列这个条件不成立
                if (parentGrid.ColumnDefinitions.Count > 1)
                {
                    this.MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                    TBK_Icon.Visibility = Visibility.Collapsed;
                    TBK_Title.Visibility = Visibility.Collapsed;
                }
            }
            else if (this.Parent is StackPanel stack)
            {
                if (stack.Children.Count != 1)
                {
                    this.MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                    TBK_Icon.Visibility = Visibility.Collapsed;
                    TBK_Title.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (stack.Parent is Grid parentGrid2)
                    {
                        // 如果主面板是2列因为是主窗体，不需绘制icon和标题，否则是2个连续停靠窗体。主窗体是3列这个条件不成立
                        if (parentGrid2.ColumnDefinitions.Count > 1)
                        {
                            this.MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                            TBK_Icon.Visibility = Visibility.Collapsed;
                            TBK_Title.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
            // Copies the item's stored TopMost and MaxFlag onto an existing window; with no window
            // the values stay only on the item.
            if (dockItem.DockWin != null)
            {
                dockItem.DockWin.Topmost = dockItem.TopMost;
                dockItem.DockWin.MaxFlag = dockItem.MaxFlag;
            }
        }

        /// <summary>
        /// Each converter ignores its bound value and reads dockItem again, so the binding path
        /// only decides when the visibility is re-evaluated. Results by Mode: Control shows the
        /// border and dock button and hides minimise, maximise and topmost; Windows and NotDock do
        /// the reverse; any other value collapses them all.
        /// </summary>
        public void BtnInit()
        {
            border.SetBinding(VisibilityProperty, new Binding { Source = dockItem, Path = new PropertyPath("Mode"), Mode = BindingMode.OneWay, Converter = XConverter.FuncToObjectActionConverter,
                ConverterParameter = new Func<object, object>((a) => {
                    if (dockItem.Mode == ModeEnum.Control) return Visibility.Visible;
                    if (dockItem.Mode == ModeEnum.Windows) return Visibility.Collapsed;
                    if (dockItem.Mode == ModeEnum.NotDock) return Visibility.Collapsed;
                    return Visibility.Collapsed;
                })
            });
            // Bound to both Mode and TopMost, so the topmost button refreshes when either one
            // changes. Besides returning the button's visibility, the lambda picks the button's
            // glyph from TopMost and shows dockModeLine only in Control mode. Example: Mode
            // Windows with TopMost true gives a visible button with the first glyph and a
            // collapsed dockModeLine.
            MultiBinding multiBinding = new MultiBinding();
            multiBinding.Converter = XConverter.FuncToObjectActionMultiConverter;
            multiBinding.Mode = BindingMode.OneWay;
            multiBinding.Bindings.Add(new Binding { Source = dockItem, Path = new PropertyPath("Mode"), Mode = BindingMode.OneWay });
            multiBinding.Bindings.Add(new Binding { Source = dockItem, Path = new PropertyPath("TopMost"), Mode = BindingMode.OneWay });
            multiBinding.ConverterParameter = new Func<object, object>((a) =>
            {
                if (dockItem.TopMost)
                {
                    Btn_TopMostChanged.FIcon3 = "\xE966";
                }
                else
                {
                    Btn_TopMostChanged.FIcon3 = "\xE70B";
                }
                if (dockItem.Mode == ModeEnum.Control)
                {
                    dockModeLine.Visibility = Visibility.Visible;
                    return Visibility.Collapsed;
                }
                if (dockItem.Mode == ModeEnum.Windows)
                {
                    dockModeLine.Visibility = Visibility.Collapsed;
                    return Visibility.Visible;
                }
                if (dockItem.Mode == ModeEnum.NotDock)
                {
                    dockModeLine.Visibility = Visibility.Collapsed;
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;

            });
            BindingOperations.SetBinding(Btn_TopMostChanged, VisibilityProperty, multiBinding);
            Btn_DockChanged.SetBinding(VisibilityProperty, new Binding { Source = dockItem, Path = new PropertyPath("Mode"), Mode = BindingMode.OneWay, Converter = XConverter.FuncToObjectActionConverter,
                ConverterParameter = new Func<object, object>((a) => {
                    if (dockItem.Mode == ModeEnum.Control) return Visibility.Visible;
                    if (dockItem.Mode == ModeEnum.Windows) return Visibility.Collapsed;
                    if (dockItem.Mode == ModeEnum.NotDock) return Visibility.Collapsed;
                    return Visibility.Collapsed;
                })
            });
            Btn_Min.SetBinding(VisibilityProperty, new Binding { Source = dockItem, Path = new PropertyPath("Mode"), Mode = BindingMode.OneWay, Converter = XConverter.FuncToObjectActionConverter,
                ConverterParameter = new Func<object, object>((a) => {
                    if (dockItem.Mode == ModeEnum.Control) return Visibility.Collapsed;
                    if (dockItem.Mode == ModeEnum.Windows) return Visibility.Visible;
                    if (dockItem.Mode == ModeEnum.NotDock) return Visibility.Visible;
                    return Visibility.Collapsed;
                })
            });
            Btn_Max.SetBinding(VisibilityProperty, new Binding { Source = dockItem, Path = new PropertyPath("Mode"), Mode = BindingMode.OneWay, Converter = XConverter.FuncToObjectActionConverter,
                ConverterParameter = new Func<object, object>((a) => {
                    if (dockItem.Mode == ModeEnum.Control) return Visibility.Collapsed;
                    if (dockItem.Mode == ModeEnum.Windows) return Visibility.Visible;
                    if (dockItem.Mode == ModeEnum.NotDock) return Visibility.Visible;
                    return Visibility.Collapsed;
                })
            });
        }

        /// <summary>
        /// Passes the item to the main window's DockOutSide; the dock button only shows in Control
        /// mode.
        /// </summary>
        private void DockChanged(object sender, RoutedEventArgs e)
        {
            DataModel.mainWin.DockOutSide(dockItem);
        }
        
        /// <summary>
        /// Does nothing when there is no window. Otherwise it flips the item's TopMost, applies it
        /// to the window and sets the glyph at once; the TopMost change also re-runs the
        /// multi-binding, which picks the same glyph.
        /// </summary>
        private void TopMostChanged(object sender, RoutedEventArgs e)
        {
            if (dockItem.DockWin != null)
            {
                dockItem.TopMost = !dockItem.TopMost;
                dockItem.DockWin.Topmost = dockItem.TopMost;
                if (dockItem.DockWin.Topmost)
                {
                    Btn_TopMostChanged.FIcon3 = "\xE966";
                }
                else
                {
                    Btn_TopMostChanged.FIcon3 = "\xE70B";
                }
            }
        }
        
        /// <summary>
        /// Minimise and maximise forward to the window's own button handlers and do nothing when no
        /// window exists.
        /// </summary>
        private void Min(object sender, RoutedEventArgs e)
        {
            if (dockItem.DockWin != null) dockItem.DockWin.Btn_Min_Click();
        }

        private void Max(object sender, RoutedEventArgs e)
        {
            if (dockItem.DockWin != null) dockItem.DockWin.Btn_Max_Click();
        }

        /// <summary>
        /// DockUserControl.Close calls this with null arguments, which are never read. Windows mode
        /// calls DockInSide instead of closing; Control mode only calls DockClose; NotDock calls
        /// DockClose and then closes the window if there is one. Any other mode does nothing.
        /// </summary>
        public void Close(object sender, RoutedEventArgs e)
        {
            if (dockItem.Mode == ModeEnum.Windows)
            {
                DataModel.mainWin.DockInSide(dockItem);
            }
            else if (dockItem.Mode == ModeEnum.Control)
            {
                DataModel.mainWin.DockClose(dockItem);
            }
            else if (dockItem.Mode == ModeEnum.NotDock)
            {
                DataModel.mainWin.DockClose(dockItem);
                if (dockItem.DockWin != null) dockItem.DockWin.Close();
            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            border.BorderBrush = borderSelecttedBrush;
            triangle.Fill = trangleSelecttedBrush;
        }

        /// <summary>
        /// While folded, leaving keeps the fold brush on both the border and the triangle, so a
        /// folded bar stays marked after the pointer moves away.
        /// </summary>
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (dockItem.Fold)
            {
                border.BorderBrush = trangleFoldBrush;
                triangle.Fill = trangleFoldBrush;
            }
            else
            {
                border.BorderBrush = borderUnselecttedBrush;
                triangle.Fill = trangleUnselecttedBrush;
            }
        }

        /// <summary>
        /// Toggles Fold on the item; in Control mode, DockUserControl's Fold setter also resizes
        /// its grid. Folding turns the triangle to 0 degrees and paints the fold brush. Unfolding
        /// only turns it to 180, so the hover brushes stay until MouseLeave resets them.
        /// </summary>
        private void border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            dockItem.Fold = !dockItem.Fold;
            if (dockItem.Fold)
            {
                triangleTrans.Angle = 0;
                border.BorderBrush = trangleFoldBrush;
                triangle.Fill = trangleFoldBrush;
            }
            else
            {
                triangleTrans.Angle = 180;
            }
        }

    }


    /// <summary>
    /// Base for dockable content: holds an item's docking state, raises PropertyChanged from most
    /// setters so the control bar's bindings follow, and sends closing through its ControlBar.
    /// </summary>
    [NotAPI]
    public class DockUserControl : UserControl, IDockItem, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raises no notification; it reaches the window's MaxFlag only when the bar's Init runs
        /// while a window exists.
        /// </summary>
        public bool MaxFlag { get; set; } = true;

        public enum CloseTypeEnum { Yes,No,Cancel }

        /// <summary>
        /// Starts as Cancel and changes only through Close(CloseTypeEnum) or direct assignment.
        /// </summary>
        public CloseTypeEnum CloseType { get; set; } = CloseTypeEnum.Cancel;
        
        private bool transparent = true;
        public bool Transparent { get => transparent; set { transparent = value; OnPropertyChanged("Transparent"); } }

        /// <summary>
        /// Values before Init: NotDock mode, a restore size of 1000 by 800 at (0,0), LeftDock
        /// embedded mode, not topmost and not folded.
        /// </summary>
        private ModeEnum mode = ModeEnum.NotDock;
        private double restoreWidth = 1000;
        private double restoreHeight = 800;
        private string title = "自定义窗体";
        private Point restoreLocation = new Point(0, 0);
        private EmbeddedModeEnum embeddedMode = EmbeddedModeEnum.LeftDock;
        private bool topMost = false;
        private string iconText = "";
        private DrawingImage icon = null;
        private bool fold = false;
        private DockWindow dockWin = null;

        public DockUserControl()
        {
            
        }

        public event IDockItem.DockItemCloseEventHandler DockItemCloseEvent;

        #region IObject
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the caller's name when no name is passed, but the setters here
        /// pass it explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public bool TopMost { get => topMost; set { topMost = value; OnPropertyChanged("TopMost"); } }

        public string IconText { get => iconText; set { iconText = value; OnPropertyChanged("IconText"); } }

        public DrawingImage Icon
        {
            // Built on first read and then cached. An empty iconText is first replaced by a
            // default glyph string, written to the field without a notification. A later IconText
            // change does not rebuild an icon that is already cached.
            get
            {
                if (icon == null)
                {
                    if (string.IsNullOrEmpty(iconText)) iconText = "&#xe706;";
                    icon = iconText.ToIconImage();
                }
                return icon;
            }
            set
            {
                icon = value;
                OnPropertyChanged("Icon");
            }
        }

        public Grid MainGrid { get; set; }

        public DockItemControlBar ControlBar { get; set; }

        /// <summary>
        /// Order matters: all state is set before ControlBar.Init, which reads IconText, Title,
        /// TopMost and MaxFlag and binds to Mode. An empty icon argument keeps the current
        /// IconText. Icon = Icon forces the lazy build and then raises the Icon notification.
        /// controlBar is dereferenced, so it cannot be null.
        /// </summary>
        public void Init(ModeEnum mode, bool fullscreen, double width, double height, string title, string icon, Grid mainGrid, DockItemControlBar controlBar)
        {
            Mode = mode;
            MaxFlag = fullscreen;
            RestoreWidth = width;
            RestoreHeight = height;
            Title = title;
            if (!string.IsNullOrEmpty(icon)) IconText = icon;
            Icon = Icon;
            MainGrid = mainGrid;
            ControlBar = controlBar;
            ControlBar.Init(this);
        }

        // 收起状态
        public virtual bool Fold
        {
            get => fold;
            // Stores the value first. Then, only in Control mode with a MainGrid, it sets row 1 to
            // zero height or back to one star, so MainGrid needs at least two rows, and asks the
            // main window to recompute the dock side height. In other modes only the flag and the
            // notification change.
            set
            {
                fold = value;
                if (Mode == ModeEnum.Control && MainGrid != null)
                {
                    if (fold)
                    {
                        MainGrid.RowDefinitions[1].Height = new GridLength(0d);
                    }
                    else
                    {
                        MainGrid.RowDefinitions[1].Height = new GridLength(1.0, GridUnitType.Star);
                    }
                    DataModel.mainWin.RefreshDockSideHeight(this);
                }
                OnPropertyChanged("Fold");
            }
        }

        // 布局模式
        public ModeEnum Mode { 
            get => mode; 
            // This notification re-runs every Mode binding on the control bar, which is how the
            // bar's buttons follow mode changes.
            set
            {
                mode = value;
                OnPropertyChanged("Mode");
            } 
        }

        // 标题
        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        // 宽度，默认值
        public double RestoreWidth
        {
            get => restoreWidth;
            set
            {
                restoreWidth = value;
                OnPropertyChanged("RestoreWidth");
            }
        }

        // 高度，默认值
        public double RestoreHeight
        {
            get => restoreHeight;
            set
            {
                restoreHeight = value;
                OnPropertyChanged("RestoreHeight");
            }
        }

        // 定位点，默认值
        public Point RestoreLocation
        {
            get => restoreLocation;
            set
            {
                restoreLocation = value;
                OnPropertyChanged("RestoreLocation");
            }
        }
        // 内嵌模式
        public EmbeddedModeEnum EmbeddedMode
        {
            get => embeddedMode;
            set{
                embeddedMode = value;
                OnPropertyChanged("EmbeddedMode");
            }
        }

        public DockWindow DockWin { get => dockWin; set => dockWin = value; }

        #region DockUserControl
        /// <summary>
        /// A left double click toggles maximise on the window. Any other press starts DragMove,
        /// which returns after the button is released; MouseUpByOutside is then set and a
        /// left-button-up event is raised on the window by hand. Exceptions, such as the one
        /// DragMove throws when the left button is not down, are swallowed.
        /// </summary>
        public void MouseLeftButtonDownProcess(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                if (DockWin != null) DockWin.Btn_Max_Click();
            }
            else
            {
                try
                {
                    // Marked handled before dragging so the press stops bubbling further up the
                    // element tree.
                    e.Handled = true;
                    if (DockWin != null)
                    {
                        DockWin.DragMove();                                                         //移动
                        DockWin.MouseUpByOutside = true;
                        DockWin.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
                            { RoutedEvent = MouseLeftButtonUpEvent });
                    }
                }
                catch
                { }
            }
        }
        #endregion
        public void ClosingDock()
        {
        }

        public void CloseDock()
        {
            // Raises DockItemCloseEvent with null event arguments; with no subscribers nothing
            // happens.
            if (DockItemCloseEvent != null) DockItemCloseEvent(this, null);
        }

        /// <summary>
        /// Records the close type first, then calls the bar's Close, so what actually happens
        /// depends on Mode.
        /// </summary>
        public void Close(CloseTypeEnum closeType)
        {
            CloseType = closeType;
            ControlBar.Close(null,null);
        }
    }
}
