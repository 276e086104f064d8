/*
 * Implements a horizontal value bar with a draggable thumb named Bar and a ProgressLine fill.
 * Three attached properties (value, maximum, minimum) push into Value, ValueMax and ValueMin, and
 * each of those runs PropertyRefresh to clamp, recompute PercentRate and redraw through
 * SetBarPercent. Drags and clicks go the other way: pointer position becomes a rate, the thumb is
 * redrawn, and Value is derived from the range and written back to the attached value property.
 * The mouse and touch handlers share the isDragging flag.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.UControl;

/// <summary>
/// ControlBar.xaml 的交互逻辑
/// </summary>
public partial class ControlBar : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// The press handlers set this and the release handlers clear it. The move handlers act only
    /// while it is true, and the step handlers ignore input while it is true.
    /// </summary>
    private bool isDragging;

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        if (this.PropertyChanged is not null)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Order matters: the minimum is pulled down to the maximum first, so the value clamp has a
    /// non-inverted range. Example: min 20, max 120, value 70 gives (70-20)/(120-20) = 0.5, so the
    /// fill is half its stored width and the thumb sits at 453. The clamps write fields directly
    /// and raise no notification.
    /// </summary>
    public void PropertyRefresh()
    {
        if (valueMin > valueMax)
        {
            valueMin = valueMax;
        }
        if (value > valueMax)
        {
            value = valueMax;
        }
        if (value < valueMin) 
        {
            value = valueMin;
        }

        // An empty range, where max equals min, would divide by zero, so the rate is pinned to 0.
        if (valueMax - valueMin == 0)
            PercentRate = 0;
        else
            PercentRate = (value - valueMin) / (valueMax - valueMin);

        SetBarPercent();
    }

    public static double GetControlBarValue(DependencyObject obj)
    {
        return (double)obj.GetValue(ControlBarValueProperty);
    }

    public static void SetControlBarValue(DependencyObject obj, double value)
    {
        obj.SetValue(ControlBarValueProperty, value);
    }
    /// <summary>
    /// Registered as attached on ControlBar so hosts can bind it. On a ControlBar, the callback
    /// forwards the new number to Value, which clamps and redraws.
    /// </summary>
    public static readonly DependencyProperty ControlBarValueProperty =
            DependencyProperty.RegisterAttached("ControlBarValue", typeof(double), typeof(ControlBar)
                , new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(ControlBarValueChanged)));
    private static void ControlBarValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        double newValue = GetControlBarValue(d);
        ControlBar bar = d as ControlBar;
        bar.Value = newValue;
    }

    public static double GetControlBarMaxValue(DependencyObject obj)
    {
        return (double)obj.GetValue(ControlBarMaxValueProperty);
    }

    public static void SetControlBarMaxValue(DependencyObject obj, double value)
    {
        obj.SetValue(ControlBarMaxValueProperty, value);
    }
    public static readonly DependencyProperty ControlBarMaxValueProperty =
            DependencyProperty.RegisterAttached("ControlBarMaxValue", typeof(double), typeof(ControlBar)
                , new FrameworkPropertyMetadata(100.0, new PropertyChangedCallback(ControlBarMaxValueChanged)));
    private static void ControlBarMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        double newValue = GetControlBarMaxValue(d);
        ControlBar bar = d as ControlBar;
        bar.ValueMax = newValue;
    }

    public static double GetControlBarMinValue(DependencyObject obj)
    {
        return (double)obj.GetValue(ControlBarMinValueProperty);
    }

    public static void SetControlBarMinValue(DependencyObject obj, double value)
    {
        obj.SetValue(ControlBarMinValueProperty, value);
    }
    public static readonly DependencyProperty ControlBarMinValueProperty =
            DependencyProperty.RegisterAttached("ControlBarMinValue", typeof(double), typeof(ControlBar)
                , new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(ControlBarMinValueChanged)));
    private static void ControlBarMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        double newValue = GetControlBarMinValue(d);
        ControlBar bar = d as ControlBar;
        bar.ValueMin = newValue;
    }

    /// <summary>
    /// Full-length width of the fill, read from the XAML in the constructor; SetBarPercent scales
    /// it by PercentRate.
    /// </summary>
    double progressLineWidth = 0;
    /// <summary>
    /// Drag maths works in a fixed design space. Dividing the parent's rendered width by
    /// originWidth gives the scale k, and maxWidth is the largest thumb offset, which maps to a
    /// rate of 1.
    /// </summary>
    public static readonly double originWidth = 955;
    public static readonly double maxWidth = 906;

    private double value = 0;
    private double valueMax = 100;
    private double valueMin = 0;
    private double percentRate = 0;

    public ControlBar()
    {
        InitializeComponent();

        // This must be read before SetBarPercent runs, because that call overwrites
        // ProgressLine.Width with 0 and the full length would be lost.
        progressLineWidth = this.ProgressLine.Width;
        this.PercentRate = 0;
        SetBarPercent();
    }

    public double Value
    {
        get { return value; }
        set {
            this.value = value;
            PropertyRefresh();
            OnPropertyChanged();
        }
    }

    public double ValueMax
    {
        get { return valueMax; }
        set { valueMax = value; PropertyRefresh(); }
    }

    public double ValueMin
    {
        get { return valueMin; }
        set { valueMin = value; PropertyRefresh(); }
    }

    public double PercentRate
    {
        get { return percentRate; }
        set { percentRate = value; }
    }

    private void Bar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Capturing the mouse keeps move and release events arriving at the thumb even after the
        // pointer leaves it, so a fast drag does not stall.
        isDragging = true;
        
        UIElement element = sender as UIElement;

        element.CaptureMouse();
    }

    private void Bar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        isDragging = false;

        UIElement element = sender as UIElement;
        element.ReleaseMouseCapture();
    }

    /// <summary>
    /// Both visuals come from the same clamped rate: at 0.25 the fill is a quarter of its stored
    /// width and the thumb moves 226.5 to the right.
    /// </summary>
    public void SetBarPercent()
    {
        if (this.PercentRate > 1)
        {
            PercentRate = 1;
        }
        if(this.PercentRate<0)
        {
            PercentRate = 0;
        }

        this.ProgressLine.Width = PercentRate * progressLineWidth;
        TranslateTransform transform = this.Bar.RenderTransform as TranslateTransform;
        transform.X = PercentRate * maxWidth;
    }

    private void Bar_MouseMove(object sender, MouseEventArgs e)
    {
        UIElement element = sender as UIElement;

        if (isDragging && element != null)
        {
            // Pointer X is divided by k to convert it to design units, then half the thumb's width
            // is subtracted so the thumb's centre follows the pointer. Example: a parent 477.5
            // wide gives k 0.5, and a pointer at 200 with a 49-wide thumb gives x = 375.5, a rate
            // of about 0.41.
            double k = this.ParentCtrl.RenderSize.Width / originWidth;

            Point pos = e.GetPosition(this);
            TranslateTransform transform = element.RenderTransform as TranslateTransform;

            double x = pos.X / k - element.RenderSize.Width / 2;

            if (x > maxWidth)
            {
                x = maxWidth;
            }
            else if (x < 0)
            {
                x = 0;
            }
            
            transform.X = x;
            PercentRate = x / maxWidth;

            SetBarPercent();

            // Value's setter clamps and redraws again. Writing the attached property then lets
            // bindings see the result, and its callback hands the same number back to Value.
            Value = PercentRate * (ValueMax - ValueMin) + ValueMin;
            SetControlBarValue(this, Value);
        }
    }

    private void Bar_TouchDown(object sender, TouchEventArgs e)
    {
        isDragging = true;
        
        UIElement element = sender as UIElement;

        element.CaptureTouch(e.TouchDevice);
    }

    private void Bar_TouchUp(object sender, TouchEventArgs e)
    {
        isDragging = false;

        UIElement element = sender as UIElement;
        element.ReleaseTouchCapture(e.TouchDevice);
    }

    private void Bar_TouchMove(object sender, TouchEventArgs e)
    {
        UIElement element = sender as UIElement;

        if (isDragging && element != null)
        {
            double k = this.ParentCtrl.RenderSize.Width / originWidth;

            Point pos = e.GetTouchPoint(this).Position;
            TranslateTransform transform = element.RenderTransform as TranslateTransform;

            double x = pos.X / k - element.RenderSize.Width / 2;

            if (x > maxWidth)
            {
                x = maxWidth;
            }
            else if(x < 0)
            {
                x = 0;
            }

            transform.X = x;
            PercentRate = x / maxWidth;

            SetBarPercent();

            Value = PercentRate * (ValueMax - ValueMin) + ValueMin;
            SetControlBarValue(this, Value);
        }
    }

    /// <summary>
    /// A click nudges the rate by 0.05 toward the side clicked, comparing the click in design units
    /// with the thumb's left offset. Example: with a range of 0..100 at rate 0.4, a click right of
    /// the thumb gives 0.45 and Value 45. SetBarPercent's clamp stops the rate at 0 or 1.
    /// </summary>
    private void Bar_MouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
    {
        if (isDragging)
            return;
        
        double k = this.ParentCtrl.RenderSize.Width / originWidth;

        Point pos = e.GetPosition(this);
        TranslateTransform transform = Bar.RenderTransform as TranslateTransform;

        if (pos.X / k > transform.X)
        {
            PercentRate += 0.05;
            SetBarPercent();
        }
        else
        {
            PercentRate -= 0.05;
            SetBarPercent();
        }

        Value = PercentRate * (ValueMax - ValueMin) + ValueMin;
        SetControlBarValue(this, Value);
    }

    private void Bar_TouchDown2(object sender, TouchEventArgs e)
    {
        if (isDragging)
            return;
        
        double k = this.ParentCtrl.RenderSize.Width / originWidth;

        Point pos = e.GetTouchPoint(this).Position;
        TranslateTransform transform = Bar.RenderTransform as TranslateTransform;

        if (pos.X / k > transform.X)
        {
            PercentRate += 0.05;
            SetBarPercent();
        }
        else
        {
            PercentRate -= 0.05;
            SetBarPercent();
        }

        Value = PercentRate * (ValueMax - ValueMin) + ValueMin;
        SetControlBarValue(this, Value);
        // Marking the touch as handled stops it routing further up the tree; the mouse counterpart
        // leaves its event unhandled.
        e.Handled = true;
    }
}
