/*
 * Shows the cargo areas of one ICargoAreaOwner in a window and closes as soon as the user picks
 * one, leaving it in SelecttedArea for the caller to read; it stays null if the window is closed
 * without a pick. The list is bound when the window loads, not in the constructor, and custom
 * handlers drag, minimise, maximise and restore the window.
 */
using BradeZo.Items;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BradeZo.Viewer.View.CargoDir
{
    /// <summary>
    /// SpecialCargoAreaSelecttorWin.xaml 的交互逻辑
    /// </summary>
    public partial class SpecialCargoAreaSelecttorWin : Window
    {
        private ComboBox comboBox = null;
        public ICargoArea SelecttedArea { get; set; } = null;

        /// <summary>
        /// Bounds saved just before Max fills the work area, used to restore them on the next call;
        /// all zero until the first maximise.
        /// </summary>
        private double leftPrev = 0;
        private double topPrev = 0;
        private double widthPrev = 0;
        private double heightPrev = 0;

        public SpecialCargoAreaSelecttorWin(ICargoAreaOwner owner)
        {
            InitializeComponent();

            FirstOwner = owner;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // One-way binding: the list follows changes to the owner's CargoAreas, but selecting
            // never writes back.
            LV_Selectted.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("CargoAreas")
            {
                Source = FirstOwner,
                Mode = BindingMode.OneWay
            });
        }

        private ICargoAreaOwner FirstOwner { get; set; }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // DragMove blocks until the button is released; a left-button-up event is then raised
            // by hand so handlers of that event still run.
            this.DragMove();
            this.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
            {
                RoutedEvent = Window.MouseLeftButtonUpEvent
            });
        }

        #region 最大最小关闭
        public bool MaxFlag { get; set; }
        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Toggles between filling the work area and the saved bounds, with MaxFlag recording which
        /// state is current. WindowState is set to Normal first so the new size is applied to a
        /// normal window rather than a system-maximised one.
        /// </summary>
        private void Max(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                leftPrev = Left;
                topPrev = Top;
                widthPrev = ActualWidth;
                heightPrev = ActualHeight;
                Left = SystemParameters.WorkArea.Left;
                Top = SystemParameters.WorkArea.Top;
                Height = SystemParameters.WorkArea.Height;
                Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                // If the saved bounds also cover the work area exactly, it is restored to a fixed
                // 800×600 centred in it, e.g. a 1920×1040 area gives Left 560, Top 220. Otherwise
                // the saved bounds are used.
                if (leftPrev == SystemParameters.WorkArea.Left && topPrev == SystemParameters.WorkArea.Top &&
                    heightPrev == SystemParameters.WorkArea.Height &&
                    widthPrev == SystemParameters.WorkArea.Width
                    )
                {
                    Width = 800;
                    Height = 600;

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
        #endregion

        private void LV_Selectted_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves the window open; only an actual item closes it.
            if (LV_Selectted.SelectedItem == null) return;
            SelecttedArea = LV_Selectted.SelectedItem as ICargoArea;
            e.Handled = true;
            Close();
        }

        private void LV_Selectted_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks presses on the list as handled so they stop bubbling to handlers further up
            // the element tree.
            e.Handled = true;
        }
    }
}
