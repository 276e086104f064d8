/*
 * Base control for dockable content. It keeps the item's mode, title, icon, restore size and
 * position, top-most and fold state, and raises PropertyChanged on each setter so
 * DockItemControlBar's bindings follow them. Init must be called with the content grid and control
 * bar before Fold or Close do anything useful. Init hands the item to the bar, and Close routes
 * back through the bar, which dispatches on Mode to the main window. Dragging and double-click
 * maximise are forwarded to the floating DockWindow when one is attached.
 */
namespace Debugger.Windows
{
    using Debugger.Model;

    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    [NotAPI]
    public class DockUserControl : UserControl, IDockItem, System.ComponentModel.INotifyPropertyChanged
    {
        public DockUserControl()
        {
        }

        /// <summary>
        /// Result of a close request; CloseType starts as Cancel until Close supplies another
        /// value.
        /// </summary>
        public enum CloseTypeEnum
        {
            /// <summary>
            /// 保存
            /// </summary>
            Yes,
            /// <summary>
            /// 不保存
            /// </summary>
            No,
            /// <summary>
            /// 取消
            /// </summary>
            Cancel
        }

        public bool MaxFlag { get; set; } = true;
        private bool transparent = true;
        private ModeEnum mode = ModeEnum.NotDock;
        /// <summary>
        /// Default restore size is 1000 by 800, used until Init supplies the caller's width and
        /// height.
        /// </summary>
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

        public CloseTypeEnum CloseType { get; set; } = CloseTypeEnum.Cancel;

        public event IDockItem.DockItemCloseEventHandler DockItemCloseEvent;
        /// <summary>
        /// 透明窗体
        /// </summary>
        public bool Transparent
        {
            get => transparent; set
            {
                this.transparent = value;
                this.OnPropertyChanged("Transparent");
            }
        }
        /// <summary>
        /// 属性改变函数
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 这个是一个带着CallerMemberName特性的动态函数，这样直接可以通过这个函数获取到被调用的参数属性名，
        /// 这样哪怕数据突然增加，不需要de增加新的OnPropertyChanged函数
        /// </summary>
        /// <param name="propertyName"></param>
        public new void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public bool TopMost { get => topMost; set { this.topMost = value; this.OnPropertyChanged("TopMost"); } }

        public string IconText
        {
            get => iconText; set
            {
                this.iconText = value;
                this.OnPropertyChanged("IconText");
            }
        }
        /// <summary>
        /// Built lazily on first read and then cached. A later IconText change doesn't rebuild an
        /// image already created, unless Icon is assigned directly. When no icon text was given, a
        /// fixed default glyph is written straight into the field without raising IconText.
        /// </summary>
        public DrawingImage Icon
        {
            get
            {
                if (this.icon == null)
                {
                    if (string.IsNullOrEmpty(this.iconText))
                        this.iconText = "&#xe706;";
                    this.icon = (DrawingImage)Debugger.Items.Common.ToIconImage(this.iconText);
                }
                return this.icon;
            }
            set
            {
                this.icon = value;
                this.OnPropertyChanged("Icon");
            }
        }
        public Grid MainGrid { get; set; }
        public DockItemControlBar ControlBar { get; set; }

        /// <summary>
        /// Order matters: properties are set first, so the bar's Init reads the final Title,
        /// IconText, TopMost and MaxFlag. controlBar must be non-null. An empty icon keeps the
        /// current IconText. The bar is always initialised with whole=true.
        /// </summary>
        public void Init(ModeEnum mode, bool fullscreen, double width, double height, string title, string icon, Grid mainGrid, DockItemControlBar controlBar)
        {
            this.Mode = mode;
            this.MaxFlag = fullscreen;
            this.RestoreWidth = width;
            this.RestoreHeight = height;
            this.Title = title;
            if (!string.IsNullOrEmpty(icon)) this.IconText = icon;
            this.MainGrid = mainGrid;
            this.ControlBar = controlBar;
            this.ControlBar.Init(this);
        }

        /// <summary>
        /// 折叠
        /// </summary>
        public virtual bool Fold
        {
            // Resizing happens only in Control mode with MainGrid set, and needs MainGrid to have
            // at least two rows. Row 1 goes to height 0 when folded and back to one star when
            // unfolded; the main window is then asked to recompute the docked side's heights.
            // PropertyChanged is raised in every mode.
            get => fold; set
            {
                this.fold = value;
                if (this.Mode == ModeEnum.Control && this.MainGrid != null)
                {
                    if (this.fold)
                    {
                        this.MainGrid.RowDefinitions[1].Height = new System.Windows.GridLength(0);
                    }
                    else
                    {
                        this.MainGrid.RowDefinitions[1].Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                    }
                    Debugger.Model.DataModel.mainWin.RefreshDockSideHeight(this);
                }
                this.OnPropertyChanged("Fold");
            }
        }
        /// <summary>
        /// 模式
        /// </summary>
        public ModeEnum Mode { get => mode; set { this.mode = value; this.OnPropertyChanged("Mode"); } }
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get => title; set { this.title = value; this.OnPropertyChanged("Title"); } }
        /// <summary>
        /// 恢复宽度
        /// </summary>
        public double RestoreWidth { get => restoreWidth; set { this.restoreWidth = value; this.OnPropertyChanged("RestoreWidth"); } }
        /// <summary>
        /// 恢复高度
        /// </summary>
        public double RestoreHeight { get => restoreHeight; set { this.restoreHeight = value; this.OnPropertyChanged("RestoreHeight"); } }
        /// <summary>
        /// 恢复位置
        /// </summary>
        public Point RestoreLocation { get => restoreLocation; set { this.restoreLocation = value; this.OnPropertyChanged("RestoreLocation"); } }
        /// <summary>
        /// 嵌入模式
        /// </summary>
        public EmbeddedModeEnum EmbeddedMode { get => embeddedMode; set { this.embeddedMode = value; this.OnPropertyChanged("EmbeddedMode"); } }
        public DockWindow DockWin { get => dockWin; set => dockWin = value; }

        /// <summary>
        /// A left double-click toggles maximise on the floating window. Every other press,
        /// including non-left buttons, marks the event handled and starts DragMove. DragMove
        /// returns only after the button is released, and the window doesn't receive that
        /// button-up. A MouseLeftButtonUp is therefore raised on the window, with MouseUpByOutside
        /// set first. DragMove throws when the left button isn't down (for example on a
        /// right-click), and the empty catch absorbs that.
        /// </summary>
        public void MouseLeftButtonDownProcess(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                if (DockWin != null)
                    DockWin.Btn_Max_Click();
            }
            else
            {
                try
                {
                    e.Handled = true;
                    if (DockWin != null)
                    {
                        DockWin.DragMove();
                        DockWin.MouseUpByOutside = true;
                        DockWin.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
                        {
                            RoutedEvent = UIElement.MouseLeftButtonUpEvent
                        });
                    }
                }
                catch { }
            }
        }
        public void ClosingDock()
        {
        }

        /// <summary>
        /// Notifies subscribers with null event args; nothing happens if there are none.
        /// </summary>
        public void CloseDock()
        {
            if (this.DockItemCloseEvent != null)
                this.DockItemCloseEvent(this, null);
        }

        /// <summary>
        /// Records the requested close type before delegating, so handlers reached through the
        /// bar's mode-based close can read it. Requires Init to have set ControlBar.
        /// </summary>
        public void Close(CloseTypeEnum closeType)
        {
            CloseType = closeType;
            ControlBar.Close(null, null);
        }
    }
}
