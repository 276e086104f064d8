/*
 * Provides a designer surface whose geometry (owner size and position, area size, handler size,
 * and two draggable dot positions) is exposed as properties that raise PropertyChanged, so the
 * XAML can bind to them. OwnerPositionHandler is computed from OwnerPosition, OwnerSize and
 * HandlerSize, so the setters of those inputs also announce it. The rotate-center and
 * sensor-center dots each use the same drag cycle. Mouse-down sets a flag and captures the mouse.
 * The first move records an anchor. Later moves, and the final mouse-up, shift the stored position
 * by the pointer's displacement from that anchor, snapping to a 5-unit grid while Ctrl is held.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime;

namespace BradeZo.View.Configs
{
    /// <summary>
    /// AgvRotateDesigner.xaml 的交互逻辑
    /// </summary>
    public partial class AgvRotateDesigner : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 属性值被定义时发生
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 在定义属性值时发生改变时告知xaml控件
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With CallerMemberName, a call from inside a property with no argument reports that
            // property's name; the setters here pass names explicitly instead. The null check
            // skips raising the event when nothing is listening.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public AgvRotateDesigner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The defaults for owner position, owner size and handler size combine so that the
        /// centered handler point comes out at (145,145), the same as the two dots' starting
        /// positions.
        /// </summary>
        Size ownerSize = new Size(50, 50);
        public Size OwnerSize
        {
            get { return ownerSize; }
            // OwnerPositionHandler is derived from this size, so bindings to it are told to
            // re-read it as well.
            set { ownerSize = value; OnPropertyChanged("OwnerSize"); OnPropertyChanged(nameof(OwnerPositionHandler)); }
        }

        Point ownerPosition = new Point(125, 125);
        public Point OwnerPosition
        {
            get { return ownerPosition; }
            set
            {
                ownerPosition = value;
                OnPropertyChanged("OwnerPosition");
                OnPropertyChanged(nameof(OwnerPositionHandler));
            }
        }

        /// <summary>
        /// Centers the handler box on the owner box: owner origin plus half the owner size, minus
        /// half the handler size. With the defaults, X = 125 + 50/2 - 10/2 = 145, and Y works out
        /// the same.
        /// </summary>
        public Point OwnerPositionHandler
        {
            get
            {
                return new Point(OwnerPosition.X + OwnerSize.Width / 2 - HandlerSize.Width / 2,
                    OwnerPosition.Y + OwnerSize.Height / 2 - HandlerSize.Height / 2);
            }
        }

        /// <summary>
        /// Uses the same formula as OwnerPositionHandler, so with the defaults it also gives
        /// (145,145).
        /// </summary>
        public Point OwnerPositionTransformCenter
        {
            get
            {
                return new Point(OwnerPosition.X + OwnerSize.Width / 2 - HandlerSize.Width / 2,
                   OwnerPosition.Y + OwnerSize.Height / 2 - HandlerSize.Height / 2);
            }
        }

        Size areaSize = new Size(40, 40);
        public Size AreaSize
        {
            get { return areaSize; }
            set
            {
                areaSize = value;
                // Only AreaSize itself is announced, since no computed property in this class
                // reads it.
                OnPropertyChanged("AreaSize");
            }
        }

        Size handlerSize = new Size(10, 10);
        public Size HandlerSize
        {
            get { return handlerSize; }
            // The handler centering subtracts half of this size, so OwnerPositionHandler is
            // announced with it.
            set { handlerSize = value; OnPropertyChanged("HandlerSize"); OnPropertyChanged(nameof(OwnerPositionHandler)); }
        }
        /// <summary>
        /// Backing field for RotateCenterDotHandlerPosition; the rotate-center dot drag handlers
        /// read and write it through that property.
        /// </summary>
        Point rotateCenterDotPosition = new Point(145,145);

        public Point RotateCenterDotHandlerPosition
        {
            get { return rotateCenterDotPosition; }
            set
            {
                rotateCenterDotPosition = value;
                OnPropertyChanged("RotateCenterDotHandlerPosition");

            }
        }
        Point sensorCenterDotHandlerPosition = new Point(145, 145);

        public Point SensorCenterDotHandlerPosition
        {
            get { return sensorCenterDotHandlerPosition; }
            set
            {
                sensorCenterDotHandlerPosition = value;
                OnPropertyChanged("SensorCenterDotHandlerPosition");
            }
        }
        /// <summary>
        /// True between a mouse-down and mouse-up on the canvas.
        /// </summary>
        bool mousedown = false;
        /// <summary>
        /// Focusing the control lets it receive keyboard input after a click, and marking the event
        /// handled keeps it from bubbling to containing elements.
        /// </summary>
        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mousedown = true;
            this.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Every canvas move is marked handled, whether or not a button is down, so parents never
        /// see it.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (mousedown)
            {
            }

            e.Handled = true;
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mousedown = false;
            e.Handled = true;
        }

        /// <summary>
        /// The wheel is swallowed here so scrolling over the designer does not reach a surrounding
        /// scroll container.
        /// </summary>
        private void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {

            e.Handled = true;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Capturing the mouse keeps move and up events coming to this dot even when a fast drag
        /// leaves its bounds.
        /// </summary>
        private void RotateCenterDotHandler_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RotateCenterDotHandlerMouseDownFlag = true;
            RotateCenterDotHandler.CaptureMouse();
        }
        /// <summary>
        /// A null anchor means the current drag has not yet had a move.
        /// RotateCenterDotHandlerPositionOld keeps the dot's position at drag start, so each move
        /// is applied to that fixed start rather than accumulated.
        /// </summary>
        Point? RotateCenterDotHandleroldPos = null;
        Point RotateCenterDotHandlerPositionOld;
        bool RotateCenterDotHandlerMouseDownFlag = false;
        /// <summary>
        /// The first move only records the anchor and leaves the position unchanged. Each later
        /// move sets position = start position + (pointer on MainCanvas - anchor).
        /// </summary>
        private void RotateCenterDotHandler_MouseMove(object sender, MouseEventArgs e)
        {
            if (RotateCenterDotHandlerMouseDownFlag)
            {
                Point mp = e.GetPosition(MainCanvas);
                Point p = e.GetPosition(RotateCenterDotHandler);

                if (RotateCenterDotHandleroldPos == null)
                {
                    // The anchor is the stored position shifted by the pointer's offset inside the
                    // dot, so the grab point is carried along and the dot does not jump to put its
                    // corner under the pointer.
                    RotateCenterDotHandleroldPos = this.RotateCenterDotHandlerPosition + new Vector(p.X, p.Y);
                    RotateCenterDotHandlerPositionOld = this.RotateCenterDotHandlerPosition;
                }
                else
                {
                    Vector newPos = (mp - RotateCenterDotHandleroldPos.Value);
                    bool isctrlpress = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                    // With Ctrl held, each coordinate is truncated to a multiple of 5. For
                    // example, 147.8 becomes (int)29.56 * 5 = 145. Because the cast truncates
                    // toward zero, -3.2 becomes 0 rather than -5.
                    if (isctrlpress)
                    {
                        var p1 = RotateCenterDotHandlerPositionOld + newPos;
                        this.RotateCenterDotHandlerPosition = new Point((int)(p1.X / 5) * 5,
                            (int)(p1.Y / 5) * 5);
                    }
                    else
                        this.RotateCenterDotHandlerPosition = RotateCenterDotHandlerPositionOld + newPos;
                }
            }
        }

        /// <summary>
        /// Applies one last displacement from the release point, then ends the drag. If no move
        /// happened, this only records an anchor that is cleared below, so the position stays as it
        /// was.
        /// </summary>
        private void RotateCenterDotHandler_MouseUp(object sender, MouseButtonEventArgs e)
        {

            if (RotateCenterDotHandlerMouseDownFlag)
            {
                Point mp = e.GetPosition(MainCanvas);
                Point p = e.GetPosition(RotateCenterDotHandler);

                if (RotateCenterDotHandleroldPos == null)
                {
                    RotateCenterDotHandleroldPos = this.RotateCenterDotHandlerPosition + new Vector(p.X, p.Y);
                    RotateCenterDotHandlerPositionOld = this.RotateCenterDotHandlerPosition;
                }
                else
                {
                    Vector newPos = (mp - RotateCenterDotHandleroldPos.Value);
                    bool isctrlpress = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                    if (isctrlpress)
                    {
                        var p1 = RotateCenterDotHandlerPositionOld + newPos;
                        this.RotateCenterDotHandlerPosition = new Point((int)(p1.X / 5) * 5,
                            (int)(p1.Y / 5) * 5);
                    }
                    else
                        this.RotateCenterDotHandlerPosition = RotateCenterDotHandlerPositionOld + newPos;
                }
            }

            // Clearing the flag and anchor makes the next drag start from a fresh anchor, and
            // releasing capture returns mouse input to other elements.
            RotateCenterDotHandlerMouseDownFlag = false;
            RotateCenterDotHandleroldPos = null;
            RotateCenterDotHandler.ReleaseMouseCapture();
        }
        /// <summary>
        /// The sensor-center dot follows the same capture, anchor, delta and Ctrl-snap cycle as the
        /// rotate-center dot, but with its own separate state fields.
        /// </summary>
        private void SensorCenterDotHandler_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SensorCenterDotHandlerMouseDownFlag = true;
            SensorCenterDotHandler.CaptureMouse();
        }
        Point? SensorCenterDotHandleroldPos = null;
        Point SensorCenterDotHandlerPositionOld;
        bool SensorCenterDotHandlerMouseDownFlag = false;
        /// <summary>
        /// The first move records the anchor; later moves set the position to the start position
        /// plus the pointer's canvas displacement, snapped to multiples of 5 while Ctrl is held.
        /// </summary>
        private void SensorCenterDotHandler_MouseMove(object sender, MouseEventArgs e)
        {
            if (SensorCenterDotHandlerMouseDownFlag)
            {
                Point mp = e.GetPosition(MainCanvas);
                Point p = e.GetPosition(SensorCenterDotHandler);

                if (SensorCenterDotHandleroldPos == null)
                {
                    SensorCenterDotHandleroldPos = this.SensorCenterDotHandlerPosition + new Vector(p.X, p.Y);
                    SensorCenterDotHandlerPositionOld = this.SensorCenterDotHandlerPosition;
                }
                else
                {
                    Vector newPos = (mp - SensorCenterDotHandleroldPos.Value);
                    bool isctrlpress = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                    if (isctrlpress)
                    {
                        var p1 = SensorCenterDotHandlerPositionOld + newPos;
                        this.SensorCenterDotHandlerPosition = new Point((int)(p1.X / 5) * 5,
                            (int)(p1.Y / 5) * 5);
                    }
                    else
                        this.SensorCenterDotHandlerPosition = SensorCenterDotHandlerPositionOld + newPos;
                }
            }
        }

        /// <summary>
        /// Applies the final displacement, then clears the flag and anchor and releases capture, so
        /// the next drag starts fresh.
        /// </summary>
        private void SensorCenterDotHandler_MouseUp(object sender, MouseButtonEventArgs e)
        {

            if (SensorCenterDotHandlerMouseDownFlag)
            {
                Point mp = e.GetPosition(MainCanvas);
                Point p = e.GetPosition(SensorCenterDotHandler);

                if (SensorCenterDotHandleroldPos == null)
                {
                    SensorCenterDotHandleroldPos = this.SensorCenterDotHandlerPosition + new Vector(p.X, p.Y);
                    SensorCenterDotHandlerPositionOld = this.SensorCenterDotHandlerPosition;
                }
                else
                {
                    Vector newPos = (mp - SensorCenterDotHandleroldPos.Value);
                    bool isctrlpress = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                    if (isctrlpress)
                    {
                        var p1 = SensorCenterDotHandlerPositionOld + newPos;
                        this.SensorCenterDotHandlerPosition = new Point((int)(p1.X / 5) * 5,
                                (int)(p1.Y / 5) * 5);
                    }
                    else
                        this.SensorCenterDotHandlerPosition = SensorCenterDotHandlerPositionOld + newPos;
                }
            }

            SensorCenterDotHandlerMouseDownFlag = false;
            SensorCenterDotHandleroldPos = null;
            SensorCenterDotHandler.ReleaseMouseCapture();
        }
    }
}
