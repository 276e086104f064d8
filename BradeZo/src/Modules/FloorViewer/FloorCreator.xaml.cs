/*
 * Lets the user enter a floor name. The caller puts a starting value in SelectedFloorNumber before
 * showing the window, Window_Loaded copies it into TB_Name, and Verify_Click writes the edited
 * text back before closing. Cancel and the close button leave SelectedFloorNumber as it was given.
 * The title-bar handlers drag and minimise the window, and toggle a manual maximise that saves and
 * restores its bounds.
 */
using BradeZo.Items;
using BradeZo.Model;
using BradeZo.Viewer.View;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace BradeZo.Modules.FloorViewer
{
    /// <summary>
    /// FloorCreator.xaml 的交互逻辑
    /// </summary>
    public partial class FloorCreator : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Serves as both the input and the result of the dialog; an empty string shows as an empty
        /// box.
        /// </summary>
        public string SelectedFloorNumber { get; set; } = "";
        public FloorCreator()
        {
            InitializeComponent();

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The value is read on Loaded, so it must be set before the window is shown; later
            // changes do not reach the text box.
            TB_Name.Text = SelectedFloorNumber;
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
            // DragMove returns only after the release, so MouseLeftButtonUp is raised here for
            // handlers that expect it.
            RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left) { RoutedEvent = MouseLeftButtonUpEvent });
        }

        private void Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Bounds saved by Max before it maximises, and restored when it toggles back.
        /// </summary>
        double leftPrev = 0, topPrev = 0, widthPrev = 0, heightPrev = 0;
        public bool MaxFlag { get; set; } = false;
        private void Max(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            if (!MaxFlag)
            {
                leftPrev = this.Left;
                topPrev = this.Top;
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
                // If the saved bounds already filled the work area, restoring them would change
                // nothing, so a centred 800x600 size is used instead; a 1600x860 work area gives
                // Left 400 and Top 130.
                if (leftPrev == SystemParameters.WorkArea.Left
                    && topPrev == SystemParameters.WorkArea.Top
                    && heightPrev == SystemParameters.WorkArea.Height
                    && widthPrev == SystemParameters.WorkArea.Width)
                {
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
            // The text is taken as typed, with no trimming or check, so an empty name can come
            // back to the caller.
            SelectedFloorNumber = TB_Name.Text;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
