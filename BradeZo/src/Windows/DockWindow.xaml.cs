using System;
using System.Windows;
using System.Windows.Input;
using BradeZo.Model;

namespace BradeZo.Windows
{
    /// <summary>
    /// The borderless window that holds a floating (Mode Windows) or stand-alone (Mode NotDock)
    /// dock item. The item's DockItemControlBar drives it: Btn_Min_Click, Btn_Max_Click, DragMove.
    /// Dragging a floating item over the main window's left, right or bottom edge shows the
    /// attach hint there, and releasing the mouse docks the item into that panel.
    /// </summary>
    [NotAPI]
    public partial class DockWindow : Window
    {
        public DockWindow()
        {
            InitializeComponent();
        }

        private IDockItem dockItem = null;
        /// <summary>
        /// Setting the item makes its element this window's content.
        /// </summary>
        public IDockItem DockItem
        {
            get => dockItem;
            set
            {
                dockItem = value;
                ContentBorder.Child = value as UIElement;
            }
        }

        /// <summary>
        /// True while the window fills the work area; a window shown with MaxFlag set opens that way.
        /// </summary>
        public bool MaxFlag { get; set; }

        /// <summary>
        /// Set by DockUserControl after DragMove, when it raises the MouseLeftButtonUp that DragMove
        /// consumed.
        /// </summary>
        public bool MouseUpByOutside { get; set; }

        private Rect restoreBounds = Rect.Empty;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (MaxFlag)
            {
                MaxFlag = false;
                Btn_Max_Click();
            }
        }

        public void Btn_Min_Click()
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Fills the work area, or gives back the bounds it had before.
        /// </summary>
        public void Btn_Max_Click()
        {
            WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                restoreBounds = new Rect(Left, Top, ActualWidth, ActualHeight);
                Left = SystemParameters.WorkArea.Left;
                Top = SystemParameters.WorkArea.Top;
                Width = SystemParameters.WorkArea.Width;
                Height = SystemParameters.WorkArea.Height;
                MaxFlag = true;
            }
            else
            {
                if (restoreBounds.IsEmpty || restoreBounds.Width <= 0 || restoreBounds.Height <= 0)
                {
                    Width = dockItem != null ? dockItem.RestoreWidth : Width / 2;
                    Height = dockItem != null ? dockItem.RestoreHeight : Height / 2;
                    Left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - Width) / 2;
                    Top = SystemParameters.WorkArea.Top + (SystemParameters.WorkArea.Height - Height) / 2;
                }
                else
                {
                    Left = restoreBounds.Left;
                    Top = restoreBounds.Top;
                    Width = restoreBounds.Width;
                    Height = restoreBounds.Height;
                }
                MaxFlag = false;
            }
        }

        public void FocusFront()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
            Focus();
        }

        /// <summary>
        /// The attach hint under the mouse: the main window's 200-wide left and right strips and
        /// its 200-high bottom strip. Only floating items can dock.
        /// </summary>
        private MainWindow.ShowAttachBorderEnum AttachBorderUnderMouse()
        {
            MainWindow mainWin = DataModel.mainWin;
            if (mainWin == null || dockItem == null || dockItem.Mode != ModeEnum.Windows || !mainWin.IsVisible)
                return MainWindow.ShowAttachBorderEnum.None;
            FrameworkElement area = mainWin.Grid_MainContent;
            Point pos = Mouse.GetPosition(area);
            if (pos.X < 0 || pos.Y < 0 || pos.X > area.ActualWidth || pos.Y > area.ActualHeight)
                return MainWindow.ShowAttachBorderEnum.None;
            if (pos.X < 200) return MainWindow.ShowAttachBorderEnum.Left;
            if (pos.X > area.ActualWidth - 200) return MainWindow.ShowAttachBorderEnum.Right;
            if (pos.Y > area.ActualHeight - 200) return MainWindow.ShowAttachBorderEnum.Bottom;
            return MainWindow.ShowAttachBorderEnum.None;
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed) return;
            MainWindow.ShowAttachBorderEnum type = AttachBorderUnderMouse();
            if (type != DataModel.mainWin?.GetCurrentAttachBorder())
                DataModel.mainWin?.ShowAttachBorder(type);
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!MouseUpByOutside) return;
            MouseUpByOutside = false;
            MainWindow mainWin = DataModel.mainWin;
            if (mainWin == null) return;
            MainWindow.ShowAttachBorderEnum type = mainWin.GetCurrentAttachBorder();
            mainWin.ShowAttachBorder(MainWindow.ShowAttachBorderEnum.None);
            if (type == MainWindow.ShowAttachBorderEnum.None || dockItem == null || dockItem.Mode != ModeEnum.Windows) return;
            if (type == MainWindow.ShowAttachBorderEnum.Left) dockItem.EmbeddedMode = EmbeddedModeEnum.LeftDock;
            else if (type == MainWindow.ShowAttachBorderEnum.Right) dockItem.EmbeddedMode = EmbeddedModeEnum.RightDock;
            else dockItem.EmbeddedMode = EmbeddedModeEnum.BottomDock;
            mainWin.DockInSide(dockItem);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            DataModel.model?.OpenedWindowsRemove(this);
        }
    }
}
