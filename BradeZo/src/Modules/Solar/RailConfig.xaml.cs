/*
 * Hosts the rail settings window, where a side menu of FButtons swaps configuration pages inside
 * the Container border. Each menu click restores the previously highlighted button and calls Apply
 * on the page being left. It then highlights the clicked button and, by the button's name, builds
 * a fresh TrackTypeConfig or MultiRailConfig. The close, apply and cancel buttons all just close
 * the window.
 */
using AvalonDock.Layout;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Ink;
using BradeZo.UControl;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Solar
{
    /// <summary>
    /// RailConfig.xaml 的交互逻辑
    /// </summary>
    public partial class RailConfig : Window
    {
        /// <summary>
        /// Page currently shown in Container, kept so it can be told to apply its changes before it
        /// is replaced.
        /// </summary>
        ISettingsChild? child = null;

        System.Windows.Media.Brush SelecttedColor = CoreHelper.ToBrush("#2d74ba");
        System.Windows.Media.Brush SelecttedForeColor = CoreHelper.ToBrush("#FFFFFF");
        FButton? selecttedFtn = null;

        #region 构造函数
        public RailConfig()
        {
            InitializeComponent();
        }
        #endregion


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // DragMove returns only once the drag ends, and the left-button-up event is then
            // raised by hand for handlers that wait for it.
            DragMove();
            //松开鼠标按键
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            FButton? item = sender as FButton;
            if (selecttedFtn != null)
            {
                // Copies the clicked button's foreground, which still has the unselected colour
                // because that button is recoloured only further down.
                selecttedFtn.Foreground = item.Foreground;
                selecttedFtn.Background = Brushes.Transparent;
            }
            if (Container.Child != null)
            {
                Container.Child = null;
            }
            if (child != null) child.Apply();
            selecttedFtn = item;
            selecttedFtn.Background = SelecttedColor;
            selecttedFtn.Foreground = SelecttedForeColor ;
            if (selecttedFtn.Name.Contains("Btn_TrackType"))
            {
                // Each click builds a new page instance, so page state is not kept between
                // switches.
                child = new TrackTypeConfig();
            }
            if (selecttedFtn.Name.Contains("Btn_Rail"))
            {
                child = new MultiRailConfig();
            }
            child.Parent = this;
            Container.Child = child as UserControl;

        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
