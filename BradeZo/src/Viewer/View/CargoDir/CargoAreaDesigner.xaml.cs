/*
 * A WPF control for designing a cargo area: the user can drag a rectangular area, turn it with a
 * corner handle and drag a separate dot handle, and each result is exposed as a bindable property.
 * Every drag follows the same order. Mouse down sets a flag and captures the mouse. The first move
 * records an anchor. Later moves set the position to the saved start plus the total pointer offset
 * from that anchor. Mouse up applies the last offset, clears the anchor and releases capture.
 * Holding Ctrl snaps the area position to steps of 2, the dot handle to steps of 5 and the
 * rotation to steps of 45 degrees.
 */
using BradeZo.Modules.Algorithm;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BradeZo.Viewer.View.CargoDir
{
    /// <summary>
    /// CargoAreaDesigner.xaml 的交互逻辑
    /// </summary>
    public partial class CargoAreaDesigner : UserControl, INotifyPropertyChanged
    {
        #region 事件绑定
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a setter's bare call raises
        /// its own name. The explicit calls raise the names of derived properties that bindings
        /// must refresh too.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private Size ownerSize = new Size(50, 50);
        /// <summary>
        /// The handle position is computed from OwnerPosition, OwnerSize and HandlerSize, so each
        /// of their setters also raises OwnerPositionHandler.
        /// </summary>
        public Size OwnerSize
        {
            get { return ownerSize; }
            set
            {
                ownerSize = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OwnerPositionHandler));
            }
        }
        private Point ownerPosition = new Point(125, 125);
        public Point OwnerPosition
        {
            get { return ownerPosition; }
            set
            {
                ownerPosition = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OwnerPositionHandler));
            }
        }
        private Size areaSize = new Size(40, 40);
        /// <summary>
        /// Width and height are each capped at 300 on their own, so setting (400, 50) stores (300,
        /// 50). There is no lower bound here.
        /// </summary>
        public Size AreaSize
        {
            get { return areaSize; }
            set
            {
                areaSize = value;
                if (areaSize.Width > 300)
                    areaSize = new Size(300, areaSize.Height);
                if (areaSize.Height > 300)
                    areaSize = new Size(areaSize.Width, 300);
                OnPropertyChanged();
                // The rotate handle sits on a circle set by the area's size, so a resize has to
                // move it as well.
                OnPropertyChanged(nameof(AreaRotateHandlerPosition));
            }
        }
        private Point areaPosition = new Point(130, 130);
        public Point AreaPosition
        {
            get { return areaPosition; }
            set
            {
                areaPosition = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AreaRotateHandlerPosition));
            }
        }
        private double areaSelfAngle = 0;
        /// <summary>
        /// Degrees, used by AreaRotateHandlerPosition. The drag handler sets it to the pointer
        /// angle plus 360 minus the corner angle, so the value is not kept in the 0–360 range.
        /// </summary>
        public double AreaSelfAngle
        {
            get { return areaSelfAngle; }
            set
            {
                areaSelfAngle = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AreaRotateHandlerPosition));
            }
        }
        private Size handlerSize = new Size(6, 6);
        public Size HandlerSize
        {
            get { return handlerSize; }
            set
            {
                handlerSize = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OwnerPositionHandler));
            }
        }
        /// <summary>
        /// Top-left point that centres a handler of HandlerSize on the owner's centre. With the
        /// defaults this is 125 + 50/2 − 6/2 = 147 on both axes, which matches the initial
        /// OwnerDotHandlerPosition.
        /// </summary>
        public Point OwnerPositionHandler
        {
            get { return new Point(OwnerPosition.X + OwnerSize.Width/ 2 - HandlerSize.Width / 2, OwnerPosition.Y + OwnerSize.Height/ 2 - HandlerSize.Height / 2); }
        }
        /// <summary>
        /// Uses the same formula as OwnerPositionHandler, but no setter raises a change for this
        /// name.
        /// </summary>
        public Point OwnerPositionTransformCenter
        {
            get { return new Point(OwnerPosition.X + OwnerSize.Width / 2 - HandlerSize.Width / 2, OwnerPosition.Y + OwnerSize.Height / 2 - HandlerSize.Height / 2); }
        }
        /// <summary>
        /// Set only by the dot handler drag events. Its setter raises no other property.
        /// </summary>
        private Point ownerDotHandlerPosition = new Point(147, 147);
        public Point OwnerDotHandlerPosition
        {
            get { return ownerDotHandlerPosition; }
            set { ownerDotHandlerPosition = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Places the rotate handle on the circle through the area's corners, turned AreaSelfAngle
        /// degrees past the direction of the corner at AreaPosition + (Width, 0).
        /// </summary>
        public Point AreaRotateHandlerPosition  
        {
            get
            {
                Point center = AreaPosition + new Vector(AreaSize.Width / 2, AreaSize.Height / 2);
                // Angle in degrees, as given by GeometryHelper, from the centre to the corner at
                // AreaPosition + (Width, 0). Adding it means a zero AreaSelfAngle points the
                // handle along that corner's direction.
                double startSelfAngle = GeometryHelper.RadianToAngle(GeometryHelper.Radian(center, AreaPosition + new Vector(AreaSize.Width, 0), 0));
                // Half the diagonal is the distance from the centre to each corner. For the
                // default 40 by 40 area this is √3200 / 2 ≈ 28.28.
                double startRadius = Math.Sqrt(AreaSize.Width * AreaSize.Width + AreaSize.Height * AreaSize.Height) / 2;
                // The half handler size is subtracted so the point is the handler's top-left
                // rather than its centre. The extra −0.5 on X and +0.5 on Y shift it by half a
                // unit.
                Point className = center + new Vector(startRadius * Math.Cos(GeometryHelper.AngleToRadian(AreaSelfAngle + startSelfAngle)) - HandlerSize.Width / 2 - 0.5,
                    startRadius * Math.Sin(GeometryHelper.AngleToRadian(AreaSelfAngle + startSelfAngle)) - HandlerSize.Height / 2 + 0.5);
                return className;
            } 
        }
        #endregion
        #region 画布事件
        /// <summary>
        /// Set by canvas mouse down and cleared by mouse up. No other handler shown reads it.
        /// </summary>
        bool mousedown = false;
        public CargoAreaDesigner()
        {
            InitializeComponent();
        }
        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mousedown = true;
            this.Focus();

            // Marking the canvas events handled stops them from bubbling further up the element
            // tree.
            e.Handled = true;
        }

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

        private void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
        #endregion
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #region 移动事件
        /// <summary>
        /// Canvas point under the pointer at the first move of an area drag. It is null between
        /// drags, which tells the move handler to re-anchor.
        /// </summary>
        Point? oldPos = null;
        /// <summary>
        /// Area position when the anchor was taken. Each move adds the total offset to this value
        /// instead of adding step by step, so snapping rounds once and errors never add up.
        /// </summary>
        private Point AreaPositionOld = new Point();
        bool areaMouseDownFlag = false;
        private void Area_MouseDown(object sender, MouseButtonEventArgs e)
        {
            areaMouseDownFlag = true;
            // Capture keeps MouseMove and MouseUp coming to RectArea when the pointer leaves it
            // during a fast drag.
            RectArea.CaptureMouse();
        }

        private void Area_MouseMove(object sender, MouseEventArgs e)
        {
            if (areaMouseDownFlag)
            {
                Point newPos = e.GetPosition(MainCanvas);
                var mousePos = e.GetPosition(RectArea);

                if (!oldPos.HasValue)
                {
                    // The first move after a press only records the anchor and does not move the
                    // area. The anchor is the canvas point under the pointer. The start position to
                    // drag from is saved with it.
                    oldPos = newPos;
                    AreaPositionOld = AreaPosition;
                }
                else
                {
                    // The offset is measured from the anchor, not from the last event. This keeps
                    // the area locked to the pointer's travel since the drag began.
                    var moveVector = newPos - oldPos.Value;
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        Point movePoint = AreaPositionOld + moveVector;
                        // Truncating x/2 and multiplying by 2 snaps to even values. For example
                        // 131.7 becomes 65.85, then 65, then 130; −3 becomes −1.5, then −1, then
                        // −2.
                        AreaPosition = new Point(((int)(movePoint.X / 2)) * 2, ((int)(movePoint.Y / 2)) * 2);
                    }
                    else
                    {
                        AreaPosition = AreaPositionOld + moveVector;
                    }
                }
            }
        }

        private void Area_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (areaMouseDownFlag)
            {
                Point newPos = e.GetPosition(MainCanvas);
                var mousePos = e.GetPosition(RectArea);

                // A press and release with no move in between only fills the anchor here. It is
                // cleared below, so a plain click leaves AreaPosition unchanged.
                if (!oldPos.HasValue)
                {
                    oldPos = AreaPosition + new Vector(mousePos.X, mousePos.Y);
                    AreaPositionOld = AreaPosition;
                }
                else
                {
                    var moveVector = newPos - oldPos.Value;
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        Point movePoint = AreaPositionOld + moveVector;
                        AreaPosition = new Point(((int)(movePoint.X / 2)) * 2, ((int)(movePoint.Y / 2)) * 2);
                    }
                    else
                    {
                        AreaPosition = AreaPositionOld + moveVector;
                    }
                }
            }
            // Resetting the flag and anchor is required so that the next press starts a fresh
            // drag. Without it, later moves would be measured from this drag's anchor.
            areaMouseDownFlag = false;
            oldPos = null;
            RectArea.ReleaseMouseCapture();
        }

        #endregion

        #region 旋转事件
        bool areaRotateHandlerMouseDownFlag = false;

        private void AreaRotateHandler_MouseDown(object sender, MouseButtonEventArgs e)
        {
            areaRotateHandlerMouseDownFlag = true;
            // Capture sends the handle's later move and up events to it while the pointer circles
            // outside its small area.
            AreaRotateHandler.CaptureMouse();
        }

        private void AreaRotateHandler_MouseMove(object sender, MouseEventArgs e)
        {

            if (areaRotateHandlerMouseDownFlag)
            {
                Point newPos = e.GetPosition(MainCanvas);
                Point center = AreaPosition + new Vector(AreaSize.Width / 2, AreaSize.Height / 2);
                // The pointer's angle around the area's centre, from GeometryHelper, in its own
                // units. It is converted to degrees below.
                double selfAngle = GeometryHelper.Radian(AreaPosition + new Vector(AreaSize.Width / 2, AreaSize.Height / 2), newPos, 0);

                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    double oldSelfAngle= GeometryHelper.RadianToAngle(selfAngle);
                    // The pointer angle plus 360, minus the corner angle, cancels the corner
                    // offset that AreaRotateHandlerPosition adds back. This is why the handle
                    // follows the pointer.
                    oldSelfAngle=oldSelfAngle + 360 - GeometryHelper.RadianToAngle(GeometryHelper.Radian(center, AreaPosition + new Vector(AreaSize.Width, 0), 0));
                    // The free angle's corner offset is added before truncating to a multiple of
                    // 45. For a square area, a raw 30° gives 75 free and 45 snapped, and a raw
                    // -10° gives 35 free and 0 snapped.
                    AreaSelfAngle = (int)(oldSelfAngle / 45) * 45;
                }
                else
                {
                    // Same sum as the Ctrl branch without snapping. With the pointer exactly along
                    // the corner direction, the result is 360, which puts the handle back on that
                    // corner.
                    AreaSelfAngle = GeometryHelper.RadianToAngle(selfAngle) + 360 - GeometryHelper.RadianToAngle(GeometryHelper.Radian(center, AreaPosition + new Vector(AreaSize.Width, 0), 0));
                }
            }
        }

        private void AreaRotateHandler_MouseUp(object sender, MouseButtonEventArgs e)
        {
            areaRotateHandlerMouseDownFlag = false;
            // Only the flag is cleared: the rotation keeps no anchor, because each move computes
            // the angle from the pointer alone.
            AreaRotateHandler.ReleaseMouseCapture();
        }

        #endregion
        #region 扇形尖角
        bool OwnerDotHandlerMouseDownFlag = false;
        /// <summary>
        /// Anchor for a dot handler drag. It is null between drags and is set on the first move.
        /// </summary>
        Point? OwnerDotHandleroldPos = null;
        Point OwnerDotHandlerPositionOld = new Point();
        private void OwnerDotHandler_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OwnerDotHandlerMouseDownFlag = true;
            OwnerDotHandler.CaptureMouse();
        }

        private void OwnerDotHandler_MouseMove(object sender, MouseEventArgs e)
        {

            if (OwnerDotHandlerMouseDownFlag)
            {
                Point newPos = e.GetPosition(MainCanvas);
                var mousePos = e.GetPosition(OwnerDotHandler);

                if (!OwnerDotHandleroldPos.HasValue)
                {
                    // Unlike the area drag, the anchor here is the handle's stored position plus
                    // the pointer's offset inside the handle element, rather than the canvas
                    // pointer itself.
                    OwnerDotHandleroldPos = OwnerDotHandlerPosition + new Vector(mousePos.X, mousePos.Y);
                    OwnerDotHandlerPositionOld = OwnerDotHandlerPosition;
                }
                else
                {
                    var moveVector = newPos - OwnerDotHandleroldPos.Value;
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        Point movePoint = OwnerDotHandlerPositionOld + moveVector;
                        // Snaps to multiples of 5 by truncation. For example 148.3 becomes 29.66,
                        // then 29, then 145.
                        OwnerDotHandlerPosition = new Point(((int)(movePoint.X / 5)) * 5, ((int)(movePoint.Y / 5)) * 5);
                    }
                    else
                    {
                        OwnerDotHandlerPosition = OwnerDotHandlerPositionOld + moveVector;
                    }
                }
            }
        }

        private void OwnerDotHandler_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (OwnerDotHandlerMouseDownFlag)
            {
                Point newPos = e.GetPosition(MainCanvas);
                var mousePos = e.GetPosition(OwnerDotHandler);

                if (!OwnerDotHandleroldPos.HasValue)
                {
                    OwnerDotHandleroldPos = OwnerDotHandlerPosition + new Vector(mousePos.X, mousePos.Y);
                    OwnerDotHandlerPositionOld = OwnerDotHandlerPosition;
                }
                else
                {
                    var moveVector = newPos - OwnerDotHandleroldPos.Value;
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                    {
                        Point movePoint = OwnerDotHandlerPositionOld + moveVector;
                        OwnerDotHandlerPosition = new Point(((int)(movePoint.X / 5)) * 5, ((int)(movePoint.Y / 5)) * 5);
                    }
                    else
                    {
                        OwnerDotHandlerPosition = OwnerDotHandlerPositionOld + moveVector;
                    }
                }
            }

            // Clearing the flag and anchor after applying the final offset lets the next press
            // start a new drag from the current position.
            OwnerDotHandlerMouseDownFlag = false;
            OwnerDotHandleroldPos = null;
            OwnerDotHandler.ReleaseMouseCapture();
        }
        #endregion
    }
}
