/*
 * A toy image on a ToyPreview canvas that can be moved and resized. On load, Position is bound to
 * Canvas.Left and Canvas.Top, so assigning Position moves the widget through PropertyChanged.
 * Clicking the image toggles selection, showing or hiding a border and two handles. The move
 * handle drags the widget on a 5-pixel grid, and the size handle resizes it symmetrically around
 * the stored centre on a 2-pixel grid. Each drag step is clamped into the canvas by Check, and on
 * release the new centre is stored on the toy as a distance and angle from the canvas centre,
 * together with the size after a resize.
 */
using BradeZo.Items;
using BradeZo.Modules.Algorithm;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using static BradeZo.Viewer.View.ToysSelecttor;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// ToyPreviewWidgets.xaml 的交互逻辑
    /// </summary>
    public partial class ToyPreviewWidgets : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name automatically when no argument is given.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ToysInfoShow ToysInfoShow
        {
            get;set;
        }

        public ToyPreview ParentPreview { get; set; }

        /// <summary>
        /// Starts true, so the first click on the image deselects the widget and hides its handles.
        /// </summary>
        public bool IsSelectted { get; set; } = true;

        /// <summary>
        /// Point is a struct, so Position is always replaced whole, which routes every change
        /// through the setter and its notification.
        /// </summary>
        Point position = new Point(0, 0);

        public ToyPreviewWidgets()
        {
            InitializeComponent();
        }

        public Point Position
        {
            get { return position; }
            set { position = value; OnPropertyChanged("Position"); }
        }

        bool mousedown = false;

        private void Img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mousedown = true;
            IsSelectted=!IsSelectted;
            if(IsSelectted)
            {
                SelecttedBorder.Visibility=Visibility.Visible;
                MovePoint.Visibility = Visibility.Visible;
                SizePoint.Visibility = Visibility.Visible;
            }
            else
            {
                SelecttedBorder.Visibility=Visibility.Hidden;
                MovePoint.Visibility = Visibility.Hidden;
                SizePoint.Visibility = Visibility.Hidden;
            }
            Focus();
            e.Handled = true;
        }

        private void Img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mousedown = false;
            e.Handled = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Img.Source = ToysInfoShow.Image;

            // The binding reads X and Y through this object's Position property, and the
            // "Position" notification makes both bindings re-read it.
            this.SetBinding(Canvas.LeftProperty, new Binding("Position.X") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            this.SetBinding(Canvas.TopProperty, new Binding("Position.Y") { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            // Caches the widget centre that the size handle resizes around. It depends on the
            // actual size being known at load.
            center = Position + new Vector(this.ActualWidth / 2, this.ActualHeight / 2);
            return;
        }

        /// <summary>
        /// 移动点
        /// </summary>

        bool movePoint_mousedown = false;

        private void MovePoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both handles react only while the widget is selected.
            if (!IsSelectted) return;
            movePoint_mousedown = true;
            // Capturing the mouse keeps move events arriving after the cursor leaves the small
            // handle.
            MovePoint.CaptureMouse();
        }

        /// <summary>
        /// Pulls the widget back inside the canvas edge by edge. On a 400 px-wide canvas, a 60 px
        /// widget at X 380 moves to X 340.
        /// </summary>
        public void Check()
        {
            if (Position.X < 0)
                Position = new Point(0, Position.Y);
            if (Position.X + this.ActualWidth > ParentPreview.MainCanvas.ActualWidth)
                Position = new Point(ParentPreview.MainCanvas.ActualWidth - this.ActualWidth, Position.Y);
            if (Position.Y < 0)
                Position = new Point(Position.X, 0);
            if (Position.Y + this.ActualHeight > ParentPreview.MainCanvas.ActualHeight)
                Position = new Point(Position.X, ParentPreview.MainCanvas.ActualHeight - this.ActualHeight);
            return;
        }

        Point center = new Point(0, 0);

        private void MovePoint_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsSelectted) return;
            if (movePoint_mousedown)
            {
                Point position_Temp = e.GetPosition(ParentPreview.MainCanvas);
                // Snaps the cursor down to a multiple of 5: (123.4, 87) becomes (120, 85).
                position_Temp -= new Vector(position_Temp.X % 5, position_Temp.Y % 5);
                // Subtracting half the size places the widget's centre on the snapped cursor
                // point.
                Position = position_Temp + new Vector(-this.ActualWidth / 2, -this.ActualHeight / 2);
                position_Temp = Position + new Vector(this.ActualWidth / 2, this.ActualHeight / 2);
                center = position_Temp;
                Check();
            }
        }

        private void MovePoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsSelectted) return;
            movePoint_mousedown = false;
            MovePoint.ReleaseMouseCapture();
            var position = e.GetPosition(ParentPreview.MainCanvas);
            position -= new Vector(position.X % 5, position.Y % 5);
            Position = position + new Vector(-this.ActualWidth / 2, -this.ActualHeight / 2);
            Check();
            // The centre is taken after Check, so it matches the clamped position that is then
            // saved.
            position = Position + new Vector(this.ActualWidth / 2, this.ActualHeight / 2);
            center = position;
            // These are the distance and angle from the canvas centre that RefreshToys reads when
            // placing the toy.
            ToysInfoShow.Toy.ParentDistance = GeometryHelper.Dist(position, new Point(ParentPreview.MainCanvas.ActualWidth / 2, ParentPreview.MainCanvas.ActualHeight / 2));
            ToysInfoShow.Toy.ParentRadian = GeometryHelper.Radian(new Point(ParentPreview.MainCanvas.ActualWidth / 2, ParentPreview.MainCanvas.ActualHeight / 2), position, 0);
        }

        /// <summary>
        /// 变换大小点
        /// </summary>

        bool sizePoint_mousedown = false;

        private void SizePoint_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsSelectted) return;
            sizePoint_mousedown = true;
            SizePoint.CaptureMouse();
        }

        private void SizePoint_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsSelectted) return;
            if (sizePoint_mousedown)
            {
                Point position_Temp = e.GetPosition(ParentPreview.MainCanvas);
                // Snapping to 2 pixels keeps the doubled width and height even.
                position_Temp -= new Vector(position_Temp.X % 2, position_Temp.Y % 2);
                // The width is twice the horizontal distance to the fixed centre: with center.X
                // 200 and the cursor at 230, the width becomes 60. Abs gives the same width when
                // dragging to the left.
                this.Width = Math.Abs(position_Temp.X - center.X) * 2;
                // Holding Shift forces a square by copying the width into the height.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                    this.Height = this.Width;
                else
                    this.Height = Math.Abs(position_Temp.Y - center.Y) * 2;
                // Recomputes the top-left corner so the centre stays fixed while the size changes.
                Position = center + new Vector(-this.Width / 2, -this.Height / 2);
                Check();
            }
        }

        private void SizePoint_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!IsSelectted) return;
            sizePoint_mousedown = false;
            SizePoint.ReleaseMouseCapture();
            var position = e.GetPosition(ParentPreview.MainCanvas);
            position -= new Vector(position.X % 2, position.Y % 2);
            this.Width = Math.Abs(position.X - center.X) * 2;
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                this.Height = this.Width;
            else
                this.Height = Math.Abs(position.Y - center.Y) * 2;
            Position = center + new Vector(-this.Width / 2, -this.Height / 2);
            Check();
            position = Position + new Vector(this.ActualWidth / 2, this.ActualHeight / 2);
            center = position;
            ToysInfoShow.Toy.ParentDistance = GeometryHelper.Dist(position, new Point(ParentPreview.MainCanvas.ActualWidth / 2, ParentPreview.MainCanvas.ActualHeight / 2));
            ToysInfoShow.Toy.ParentRadian = GeometryHelper.Radian(new Point(ParentPreview.MainCanvas.ActualWidth / 2, ParentPreview.MainCanvas.ActualHeight / 2), position, 0);
            // Stores the new size, which RefreshToys uses as the widget size on the next rebuild.
            ToysInfoShow.Toy.Size = new Size(Width, Height);
        }
    }
}
