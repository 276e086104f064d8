/*
 * Draws the owner's cargo areas as green outlined rectangles on MainCanvas and lets the user drag
 * a small dot handle. Setting Owner subscribes to its CargoAreas collection, and each change calls
 * RefreshCargoAreas. That method removes the rectangles it drew before and builds one per area
 * from its Info, writing the computed positions back into Info's cache fields. The size and
 * position setters raise change notifications for bindings, including for the derived
 * OwnerPositionHandler. Dragging the dot shares a pressed flag, an anchor point and a start
 * position across the handle's MouseDown, MouseMove and MouseUp handlers.
 */
using BradeZo.Items;
using BradeZo.Modules.Algorithm;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace BradeZo.Viewer.View.CargoDir;

/// <summary>
/// CargoAreaShow.xaml 的交互逻辑
/// </summary>
public partial class CargoAreaShow : UserControl, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    private Brush stroke = CoreHelper.ToBrush("#00ff00");
    private Brush fill = CoreHelper.ToBrush("#3000ff00");
    private ICargoAreaOwner owner = null;
    public ICargoAreaOwner Owner { 
        get { return owner; } 
        // The new owner's collection is subscribed and drawn at once, so areas already present
        // appear without waiting for a change. Assigning null leaves the current rectangles on the
        // canvas until the next refresh.
        set
        {
            owner = value;
            if(owner != null)
            {
                owner.CargoAreas.CollectionChanged += CargoAreas_CollectionChanged;
                RefreshCargoAreas();
            }
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// These are the rectangles this control added to MainCanvas, so a refresh removes only these
    /// and leaves other canvas children alone.
    /// </summary>
    private List<Rectangle> Rects = new List<Rectangle>();
    public void RefreshCargoAreas()
    {
        foreach (var item in Rects)
        {
            MainCanvas.Children.Remove(item);
        }
        Rects.Clear();
        if (owner != null && owner.CargoAreas.Count > 0)
        {
            foreach (var item in owner.CargoAreas)
            {
                if(item.Info == null)
                {
                    continue;
                }
                Rectangle rect = new Rectangle();
                // Size is used as pixels directly, while RealSize goes through
                // Model.API.ToPixelSize. In both cases Length becomes the rectangle's height.
                if (!item.Info.UseRealSize)
                {
                    rect.Width = item.Info.Size.Width;
                    rect.Height = item.Info.Size.Length;
                }
                else
                {
                    rect.Width = Model.API.ToPixelSize(item.Info.RealSize.Width);
                    rect.Height = Model.API.ToPixelSize(item.Info.RealSize.Length);
                }
                rect.Stroke = stroke;
                rect.Fill = fill;
                TransformGroup transform = new TransformGroup();
                TranslateTransform position = new TranslateTransform();
                RotateTransform angle = new RotateTransform();
                // Child areas are placed relative to the parent whose Name equals ParentAreaName.
                // The parent's PositionCache is read as it stands, so it reflects this pass only
                // if the parent comes earlier in the collection. If no parent matches, the
                // transforms stay at their defaults and the rectangle is drawn at the canvas
                // origin without rotation.
                if (item.Info.OwnerType == OwnerTypeEnum.CargoArea)
                {
                    var ownerCargoArea = owner.CargoAreas.Where(x => x?.Info?.Name == item.Info.ParentAreaName).FirstOrDefault();
                    if (ownerCargoArea != null)
                    {
                        Point center = item.Info.OwnerDot + new Vector(ownerCargoArea.Info.PositionCache.X, ownerCargoArea.Info.PositionCache.Y);
                        // This adds a polar offset from center, with Angle in degrees and Distance
                        // as the radius. For example, Distance 10 and Angle 90 give an offset of
                        // about (0, 10).
                        Point ownerpos = center + new Vector(item.Info.Distance * Math.Cos(GeometryHelper.AngleToRadian(item.Info.Angle)), item.Info.Distance * Math.Sin(GeometryHelper.AngleToRadian(item.Info.Angle)));
                        item.Info.PositionCache = ownerpos;
                        item.Info.DistanceCache = GeometryHelper.Dist(ownerCargoArea.Info.PositionCache, ownerpos);
                        item.Info.AngleCache = GeometryHelper.Radian(ownerCargoArea.Info.PositionCache, ownerpos);

                        if (!item.Info.UseRealSize)
                        {
                            // Subtracting half the size centres the rectangle on ownerpos plus the
                            // same fixed 150 that the rotation centre uses.
                            position.X = ownerpos.X + 150 - item.Info.Size.Width / 2;
                            position.Y = ownerpos.Y + 150 - item.Info.Size.Length / 2;
                        }
                        else
                        {
                            position.X = ownerpos.X + 150 - Model.API.ToPixelSize(item.Info.RealSize.Width) / 2;
                            position.Y = ownerpos.Y + 150 - Model.API.ToPixelSize(item.Info.RealSize.Length) / 2;
                        }
                        angle.CenterX = ownerpos.X + 150;
                        angle.CenterY = ownerpos.Y + 150;
                        angle.Angle = item.Info.SelfAngle;
                    }
                }
                else
                {
                    // Top-level areas use OwnerDot alone as the polar origin. Only PositionCache
                    // is updated, so DistanceCache and AngleCache keep their earlier values.
                    Point center = item.Info.OwnerDot;
                    Point ownerpos = center + new Vector(item.Info.Distance * Math.Cos(GeometryHelper.AngleToRadian(item.Info.Angle)), item.Info.Distance * Math.Sin(GeometryHelper.AngleToRadian(item.Info.Angle)));

                    item.Info.PositionCache = ownerpos;
                    if (!item.Info.UseRealSize)
                    {
                        position.X = ownerpos.X + 150 - item.Info.Size.Width / 2;
                        position.Y = ownerpos.Y + 150 - item.Info.Size.Length / 2;

                    }
                    else
                    {
                        position.X = ownerpos.X + 150 - Model.API.ToPixelSize(item.Info.RealSize.Width) / 2;
                        position.Y = ownerpos.Y + 150 - Model.API.ToPixelSize(item.Info.RealSize.Length) / 2;

                    }
                    angle.CenterX = ownerpos.X + 150;
                    angle.CenterY = ownerpos.Y + 150;
                    angle.Angle = item.Info.SelfAngle;
                }
                // The translation comes first in the group, so the rotation centre set above is
                // the rectangle's centre and SelfAngle turns it in place.
                transform.Children.Add(position); transform.Children.Add(angle);
                rect.RenderTransform = transform;
                this.MainCanvas.Children.Add(rect);
                Rects.Add(rect);
            }
        }

    }

    private Size ownerSize = new Size(50, 50);
    public Size OwnerSize
    {
        get => ownerSize;
        set
        {
            ownerSize = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(OwnerPositionHandler));
        }
    }
    private Point ownerPosition = new Point(100 + 25, 100 + 25);
    public Point OwnerPosition
    {
        get => ownerPosition;
        set
        {
            ownerPosition = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(OwnerPositionHandler));
        }
    }
    private Size areaSize = new Size(40, 40);
    public Size AreaSize
    {
        get => areaSize;
        set
        {
            areaSize = value;
            OnPropertyChanged();
        }
    }
    private Size handlerSize = new Size(6, 6);
    public Size HandlerSize
    {
        get => handlerSize;
        set
        {
            handlerSize = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(OwnerPositionHandler));
        }
    }

    
    /// <summary>
    /// This is the top-left that centres a handle of HandlerSize on the owner box: position plus
    /// half the owner size minus half the handle size. With the defaults, 125 + 25 - 3 gives (147,
    /// 147), the same as the initial OwnerDotHandlerPosition.
    /// </summary>
    public Point OwnerPositionHandler
    {
        get
        {
            return new Point(OwnerPosition.X + OwnerSize.Width / 2 - HandlerSize.Width / 2, OwnerPosition.Y + OwnerSize.Height / 2 - HandlerSize.Height / 2);
        }
    }
    public Point OwnerPositionTransformCenter
    {
        get
        {
            return new Point(OwnerPosition.X + OwnerSize.Width / 2 - HandlerSize.Width / 2, OwnerPosition.Y + OwnerSize.Height / 2 - HandlerSize.Height / 2);
        }
    }
    private Point ownerDotHandlerPosition = new Point(147, 147);
    public Point OwnerDotHandlerPosition
    {
        get => ownerDotHandlerPosition;
        set
        {
            ownerDotHandlerPosition = value;
            OnPropertyChanged();
        }
    }
    bool mousedown = false;
    public CargoAreaShow()
    {
        InitializeComponent();
    }
    /// <summary>
    /// The canvas takes keyboard focus, and the event is marked handled so it does not bubble to
    /// parent elements. The other canvas mouse handlers stop propagation the same way.
    /// </summary>
    private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
    {
        this.mousedown = true;
        this.Focus();
        e.Handled = true;
    }
    private void Canvas_MouseMove(object sender, MouseEventArgs e)
    {
        if (this.mousedown)
        {

        }
        e.Handled = true;
    }
    private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
    {
        this.mousedown = false;
        e.Handled = true;
    }
    private void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        e.Handled = true;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Any add, remove, replace or reset rebuilds every rectangle, not just the ones that changed.
    /// </summary>
    private void CargoAreas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        RefreshCargoAreas();
    }

    /// <summary>
    /// These fields hold the drag state: the anchor pointer point on MainCanvas (null until the
    /// first move of a drag), the handle position when that anchor was taken, and whether the
    /// button is held.
    /// </summary>
    private Point? OwnerDotHandleroldPos = null;
    private Point OwnerDotHandlerPositionOld = new Point();
    bool OwnerDotHandlerMouseDownFlag=false;
    private void OwnerDotHandler_MouseDown(object sender, MouseButtonEventArgs e)
    {
        OwnerDotHandlerMouseDownFlag = true;
        // Mouse capture keeps move and up events coming to the handle after the pointer leaves it.
        OwnerDotHandler.CaptureMouse();
    }

    private void OwnerDotHandler_MouseMove(object sender, MouseEventArgs e)
    {
        if (OwnerDotHandlerMouseDownFlag)
        {
            Point newPoint = e.GetPosition(MainCanvas);
            Point oldPoint = e.GetPosition(OwnerDotHandler);
            
            // The first move only records the anchor: the stored handle position plus the
            // pointer's offset inside the handle. The handle does not move yet.
            if (OwnerDotHandleroldPos.HasValue == false)
            {
                OwnerDotHandleroldPos = OwnerDotHandlerPosition + new Vector(oldPoint.X, oldPoint.Y);
                OwnerDotHandlerPositionOld = OwnerDotHandlerPosition;
            }
            else
            {
                // Later moves add the pointer's travel since the anchor to the start position, so
                // the handle keeps its grab offset instead of jumping.
                Vector offset = newPoint - OwnerDotHandleroldPos.Value;
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)//按下ctrl
                {
                    Point newshow = OwnerDotHandlerPositionOld + offset;
                    // With Ctrl held, each coordinate is truncated to a multiple of 5. For
                    // example, 13.7 gives 10 and -3.2 gives 0, because the int cast rounds toward
                    // zero.
                    OwnerDotHandlerPosition = new Point((int)(newshow.X / 5) * 5, (int)(newshow.Y / 5) * 5);
                }
                else
                    OwnerDotHandlerPosition = OwnerDotHandlerPositionOld + offset;
            }
        }
    }

    /// <summary>
    /// The release point gets the same update once more, then the flag and anchor are reset so the
    /// next drag takes a new anchor. A press released with no move in between only sets the anchor,
    /// so the position stays unchanged.
    /// </summary>
    private void OwnerDotHandler_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (OwnerDotHandlerMouseDownFlag)
        {
            Point newPoint = e.GetPosition(MainCanvas);
            Point oldPoint = e.GetPosition(OwnerDotHandler);
            
            if (OwnerDotHandleroldPos.HasValue == false)
            {
                OwnerDotHandleroldPos = OwnerDotHandlerPosition + new Vector(oldPoint.X, oldPoint.Y);
                OwnerDotHandlerPositionOld = OwnerDotHandlerPosition;
            }
            else
            {
                Vector offset = newPoint - OwnerDotHandleroldPos.Value;
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)//按下ctrl
                {
                    Point newshow = OwnerDotHandlerPositionOld + offset;
                    OwnerDotHandlerPosition = new Point((int)(newshow.X / 5) * 5, (int)(newshow.Y / 5) * 5);
                }
                else
                    OwnerDotHandlerPosition = OwnerDotHandlerPositionOld + offset;
            }
        }
        OwnerDotHandlerMouseDownFlag = false;
        OwnerDotHandleroldPos = null;
        OwnerDotHandler.ReleaseMouseCapture();
    }
}
