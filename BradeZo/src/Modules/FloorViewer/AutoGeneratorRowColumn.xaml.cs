/*
 * Asks for a single row or column number plus an invert choice, and returns them through public
 * properties after the window closes. The caller sets WorkMode before showing it, and
 * Window_Loaded then hides the input pair for the other axis. Verify_Click parses only the visible
 * box into Row or Column and copies the checkbox into Invert. Cancel and the close button leave
 * Row and Column at -1 and Invert at false, unless the caller set them. The title-bar handlers
 * move and minimise the window, and toggle a manual maximise that keeps the previous bounds in
 * private fields.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace BradeZo.Modules.FloorViewer
{
    /// <summary>
    /// AutoGeneratorRowColumn.xaml 的交互逻辑
    /// </summary>
    public partial class AutoGeneratorRowColumn : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Chooses which of the two number inputs the dialog shows and which property Verify_Click
        /// fills.
        /// </summary>
        public enum WorkModeEnum
        {
            Row,
            Column
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string SelectedFloorNumber { get; set; } = "";
        /// <summary>
        /// Row and Column stay -1 when the dialog is cancelled or the text is rejected, so -1 marks
        /// that no number was given.
        /// </summary>
        public int Row { get; set; } = -1;
        public int Column { get; set; } = -1;
        public AutoGeneratorRowColumn()
        {
            InitializeComponent();
        }

        public WorkModeEnum WorkMode { get; set; }

        public bool Invert { get; set; } = false;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (WorkMode == WorkModeEnum.Row)
            {
                // Hidden, unlike Collapsed, keeps the space of the hidden pair in the layout, so
                // the visible box does not move.
                TBK_Column.Visibility = Visibility.Hidden;
                TB_Column.Visibility = Visibility.Hidden;
            }
            else if (WorkMode == WorkModeEnum.Column)
            {
                TBK_Row.Visibility = Visibility.Hidden;
                TB_Row.Visibility = Visibility.Hidden;
            }
        }
        
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                
            }
            catch
            {
            }
        }
        
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.DragMove();
            // DragMove returns once the button is released; raising MouseLeftButtonUp afterwards
            // lets handlers that wait for that release still run.
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }

        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        double leftPrev = 0, topPrev = 0, widthPrev = 0, heightPrev = 0;
        public bool MaxFlag { get; set; } = false;
        private void Max(object sender, RoutedEventArgs e)
        {
            // Setting Normal first means the bounds written below take effect on an ordinary
            // window rather than a system-maximised one.
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
                // ActualWidth and ActualHeight give the rendered size, which Width and Height may
                // not hold if they were never set.
                widthPrev = this.ActualWidth;
                heightPrev = this.ActualHeight;

                this.Left = SystemParameters.WorkArea.Left;
                this.Top = SystemParameters.WorkArea.Top;
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                MaxFlag = true;
            }
            else
            {
                if (leftPrev == SystemParameters.WorkArea.Left
                    && topPrev == SystemParameters.WorkArea.Top
                    && heightPrev == SystemParameters.WorkArea.Height
                    && widthPrev == SystemParameters.WorkArea.Width)
                {
                    // With a 1366x728 work area, the 800x600 window lands at Left 283 (683 - 400)
                    // and Top 64 (364 - 300).
                    this.Width = 800;
                    this.Height = 600;
                    this.Left = SystemParameters.WorkArea.Width / 2 - this.Width / 2;
                    this.Top = SystemParameters.WorkArea.Height / 2 - this.Height / 2;
                }
                else
                {
                    this.Left = leftPrev;
                    this.Top = topPrev;
                    this.Height = heightPrev;
                    this.Width = widthPrev;
                }

                MaxFlag = false;
            }
        }

        private void Verify_Click(object sender, RoutedEventArgs e)
        {
            if (WorkMode == WorkModeEnum.Row)
            {
                // Text that CoreHelper.isInteger rejects leaves Row unchanged, so it is still -1
                // on a fresh dialog.
                if (CoreHelper.isInteger(TB_Row.Text))
                    Row = Convert.ToInt32(TB_Row.Text);
            }
            else if (WorkMode == WorkModeEnum.Column)
            {
                if (CoreHelper.isInteger(TB_Column.Text))
                    Column = Convert.ToInt32(TB_Column.Text);
            }
            Invert = CBX_Invert.IsChecked.Value;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
