/*
 * Shows a borderless dialog that lists the strings in List and lets the user pick some of them.
 * Apply copies the picked strings into Selections and closes. Callers fill List before the window
 * loads and read Selections after it closes. Selections stays empty if the dialog closes without a
 * successful Apply. The other handlers act as a custom title bar: drag, minimize, a maximize
 * toggle, and close.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BradeZo.Model;
using System.Windows.Controls;
using System.Windows.Data;
namespace BradeZo.Viewer.View
{
    /// <summary>
    /// CADLayerLoader.xaml 的交互逻辑
    /// </summary>
    [NotAPI]
    public partial class CADLayerLoader : Window
    {
        public List<string> List { get; set; } = new List<string>();
        public List<string> Selections = new List<string>();
        public CADLayerLoader()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The binding is made at load time and reads List then, so List should already be
            // filled when the window is shown.
            LV.SetBinding(ItemsControl.ItemsSourceProperty, 
                new Binding() { Source = this, Path = new PropertyPath("List"), Mode = BindingMode.OneWay }
                );
        }

        private void LV_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (LV.SelectedItem == null)
            {

            }
        }
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, Apply does nothing and the dialog stays open.
            if (LV.SelectedItem == null)
                return;
            // Selections is replaced with a new list rather than appended to.
            Selections = LV.SelectedItems.Cast<string>().ToList();
            Close();
        }

        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.DragMove();
            // DragMove returns only after the button is released, so a left-button-up event is
            // raised on the window by hand so that up-handlers still run.
            RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(e.MouseDevice, e.Timestamp, System.Windows.Input.MouseButton.Left) { RoutedEvent = Window.MouseLeftButtonUpEvent });
        }
        /// <summary>
        /// True after Max has filled the work area; it decides which branch the next Max call
        /// takes.
        /// </summary>
        public bool MaxFlag { get; set; }
        private void Min(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Bounds saved just before filling the work area; they stay zero until the first maximize.
        /// </summary>
        private double leftPrev = 0;
        private double topPrev = 0;
        private double widthPrev = 0;
        private double heightPrev = 0;
        private void Max(object sender, RoutedEventArgs e)
        {
            // The state goes back to Normal first, so the bounds set below apply to an ordinary
            // window even if it was minimized.
            WindowState = WindowState.Normal;
            if (MaxFlag == false)
            {
                leftPrev = Left;
                topPrev = Top;
                // ActualWidth and ActualHeight are the rendered size, so they hold numbers even if
                // Width or Height was never set.
                widthPrev = ActualWidth;
                heightPrev = ActualHeight;
                // The work area leaves out the taskbar, so the window fills the screen without
                // covering it.
                Left = SystemParameters.WorkArea.Left;
                Top = SystemParameters.WorkArea.Top;
                Height = SystemParameters.WorkArea.Height;
                Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // When the saved bounds fill the work area, it goes to a centred 800x600 instead
                // of them. For example, a 1920x1040 work area gives Left 560 and Top
                // 220.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top && heightPrev == SystemParameters.WorkArea.Height && widthPrev == SystemParameters.WorkArea.Width)
                {
                    Width = 800;
                    Height = 600;
                    // Centring uses only the work area's width and height, not its Left and Top
                    // offset.
                    Left = SystemParameters.WorkArea.Width / 2 - Width / 2;
                    Top = SystemParameters.WorkArea.Height / 2 - Height / 2;
                }
                else
                {
                    Left = leftPrev;
                    Top = topPrev;
                    Height = heightPrev;
                    Width = widthPrev;
                }
                MaxFlag = false;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
