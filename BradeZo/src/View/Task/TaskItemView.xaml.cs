/*
 * Shows one task node on a canvas as a bordered card with its name, flags and a stacked list of
 * input and output endpoint views, and lets the user drag it. Init binds Canvas.Left/Top and the
 * border brush to the TaskItem, builds the endpoint views and subscribes to PositionChanged.
 * Dispose, run on Unloaded, removes that subscription and the border bindings. Assigning
 * ModelAttach swaps in bindings that also react to the attached item's Running state. Mouse
 * handlers move this item alone or, through the canvas view, the whole selection, and size or
 * position changes re-measure the endpoint positions for the Network.
 */
using BradeZo.Converter;
using BradeZo.Model.Interface;
using BradeZo.Model.TaskInfo;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.View.Task;
public partial class TaskItemView : UserControl, IDisposable
{
    /// <summary>
    /// Shared by all node views: the first two brushes mark nodes whose function has one of the two
    /// mapped IO names, and the other three mark running, selected and plain nodes.
    /// </summary>
    static Brush TaskIOBorderBrush = CoreHelper.ToBrush("#2A4364");
    static Brush TaskIOBackground = CoreHelper.ToBrush("#3A5A85");
    static Brush NodeRunningColor = CoreHelper.ToBrush("#FF4000");
    static Brush NodeSelecttedColor = CoreHelper.ToBrush("#FFA500");
    static Brush NodeUnSelecttedColor = CoreHelper.ToBrush("#3D2E64");
    public TaskItem Model { get; set; }
    public NetWork Network { get; set; }
    /// <summary>
    /// Second item whose Running state drives the running flag and the border, and which also
    /// receives AllowRetry changes; null falls back to Model alone.
    /// </summary>
    private TaskItem modelAttach = null;
    public TaskItem ModelAttach
    {
        get => modelAttach;
        set
        {
            modelAttach = value;
            if (modelAttach != null)
            {
                // Old bindings are cleared first so that repeated assignments leave no binding
                // pointing at an earlier attached item.
                BindingOperations.ClearAllBindings(RunningFlag);
                BindingOperations.ClearBinding(mainBorder, Border.BorderBrushProperty);
                RunningFlag.SetBinding(UIElement.VisibilityProperty, new Binding("Running")
                {
                    Source = ModelAttach,
                    Mode = BindingMode.OneWay,
                    Converter = XConverter.BooleanToVisibilityConverter
                });
                // The brush depends on both Model.IsSelectted and ModelAttach.Running, so both are
                // listed as binding sources; the lambda below ignores its argument and reads the
                // two models directly.
                MultiBinding b = new MultiBinding();
                b.Converter = XConverter.FuncToObjectActionMultiConverter;
                b.Mode = BindingMode.OneWay;
                b.Bindings.Add(new Binding("IsSelectted")
                {
                    Source = Model,
                    Mode = BindingMode.OneWay
                });
                b.Bindings.Add(new Binding("Running")
                {
                    Source = ModelAttach,
                    Mode = BindingMode.OneWay
                });
                // Priority is selected, then running, then the IO-function brush, then the plain
                // brush; a node that is selected and running gets NodeSelecttedColor.
                b.ConverterParameter = (Func<object, object>)((a) =>
                {
                    if (Model.IsSelectted)
                        return NodeSelecttedColor;
                    else
                    {
                        if (ModelAttach.Running)
                            return NodeRunningColor;
                        else if (Model?.Func?.Name == CoreHelper.Map("任务输入") || Model?.Func?.Name == CoreHelper.Map("任务输出"))
                            return TaskIOBorderBrush;
                        else
                            return NodeUnSelecttedColor;
                    }
                });
                mainBorder.SetBinding(Border.BorderBrushProperty, b);
            }
            else
            {
                // Without an attached item the running flag is left unbound and the border reacts
                // to selection only.
                BindingOperations.ClearAllBindings(RunningFlag);
                BindingOperations.ClearBinding(mainBorder, Border.BorderBrushProperty);
                MultiBinding c = new MultiBinding();
                c.Converter = XConverter.FuncToObjectActionMultiConverter;
                c.Mode = BindingMode.OneWay;
                c.Bindings.Add(new Binding("IsSelectted")
                {
                    Source = Model,
                    Mode = BindingMode.OneWay
                });
                c.ConverterParameter = (Func<object, object>)((a) =>
                {
                    if (Model.IsSelectted)
                        return NodeSelecttedColor;
                    else
                    {
                        if (Model?.Func?.Name == CoreHelper.Map("任务输入") || Model?.Func?.Name == CoreHelper.Map("任务输出"))
                            return TaskIOBorderBrush;
                        else
                            return NodeUnSelecttedColor;
                    }
                });
                mainBorder.SetBinding(Border.BorderBrushProperty, c);
            }
        }
    }
    public TaskItemView(TaskItem model)
    {
        InitializeComponent();
        Init(model);
    }
    /// <summary>
    /// Unhooks the PositionChanged handler added at the end of Init so the model stops calling into
    /// this view, and drops the border-brush binding.
    /// </summary>
    public void Dispose()
    {
        Model.PositionChanged -= Model_PositionChanged;
        BindingOperations.ClearAllBindings(mainBorder);
    }
    public void Init(TaskItem model)
    {
        Model = model;
        Model.View = this;
        // Nodes for either mapped IO function name get the distinct border and background; the
        // selection binding set later in Init takes over the border.
        if (Model?.Func?.Name == CoreHelper.Map("任务输入") || Model?.Func?.Name == CoreHelper.Map("任务输出"))
        {
            mainBorder.BorderBrush = TaskIOBorderBrush;
            mainBorder.Background = TaskIOBackground;
        }
        // A null Func counts as no wait signal here.
        if (Model?.Func?.WaitSignal ?? false)
            TaskWaitSignal.Visibility = Visibility.Visible;
        else
            TaskWaitSignal.Visibility = Visibility.Collapsed;
        TBK_Name.Text = Model.Func.Name;
        // Endpoints are sorted by Idx, and all inputs go into the shared panel before all outputs;
        // the casts give null for any ITaskIO that is not a TaskIO.
        List<ITaskIO> inputs = Model.Inputs.IOs.OrderBy(x => x.Idx).ToList();
        List<ITaskIO> outputs = Model.Outputs.IOs.OrderBy(x => x.Idx).ToList();
        foreach (var item in inputs)
        {
            TaskInputView input = new TaskInputView(item as TaskIO);
            // Network may still be null when Init runs from the constructor;
            // RefreshEndpointPosition assigns it to each endpoint again every time it runs.
            input.Network = Network;
            SP_Endpoints.Children.Add(input);
        }
        foreach (var item in outputs)
        {
            TaskOutputView output = new TaskOutputView(item as TaskIO);
            output.Network = Network;
            SP_Endpoints.Children.Add(output);
        }
        // Placement follows Model.Position one way, so dragging writes to the model rather than to
        // Canvas.Left or Canvas.Top.
        SetBinding(Canvas.LeftProperty, new Binding("Position.X")
        {
            Source = Model,
            Mode = BindingMode.OneWay
        });
        SetBinding(Canvas.TopProperty, new Binding("Position.Y")
        {
            Source = Model,
            Mode = BindingMode.OneWay
        });
        // Same priority as in ModelAttach but without the running state; assigning ModelAttach
        // later replaces this binding.
        MultiBinding b = new MultiBinding();
        b.Converter = XConverter.FuncToObjectActionMultiConverter;
        b.Mode = BindingMode.OneWay;
        b.Bindings.Add(new Binding("IsSelectted")
        {
            Source = Model,
            Mode = BindingMode.OneWay
        });
        b.ConverterParameter = (Func<object, object>)((a) =>
        {
            if (Model.IsSelectted)
                return NodeSelecttedColor;
            else
            {
                if (Model?.Func?.Name == CoreHelper.Map("任务输入") || Model?.Func?.Name == CoreHelper.Map("任务输出"))
                    return TaskIOBorderBrush;
                else
                    return NodeUnSelecttedColor;
            }
        });
        mainBorder.SetBinding(Border.BorderBrushProperty, b);
        // The retry checkbox panel is shown only for functions that wait for a signal.
        if (Model.Func.WaitSignal)
            SP_Retry.Visibility = Visibility.Visible;
        else
            SP_Retry.Visibility = Visibility.Collapsed;
        Model.PositionChanged += Model_PositionChanged;
    }
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // The attached item's flag wins when present, matching Retry_Checked, which writes to both
        // items.
        CBK_Retry.IsChecked = ModelAttach is not null ? ModelAttach.AllowRetry : Model.AllowRetry;
    }
    /// <summary>
    /// Copies the current Network into each endpoint and asks it to recompute its position;
    /// children that are not TaskIOView are skipped.
    /// </summary>
    public void RefreshEndpointPosition()
    {
        foreach (var item in SP_Endpoints.Children)
        {
            TaskIOView? io = item as TaskIOView;
            if (io is not null)
            {
                io.Network = Network;
                io.GetPosition();
            }
        }
    }
    private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        RefreshEndpointPosition();
    }

    private void Model_PositionChanged(object? sender, PositionChangedEventArgs e)
    {
        RefreshEndpointPosition();
    }

    /// <summary>
    /// mousedown drags only this node, while moveEveryone moves the whole selection through the
    /// canvas view; prevPosition is the grab point relative to mainBorder, with double.MinValue
    /// meaning not set.
    /// </summary>
    bool mousedown = false;
    bool moveEveryone = false;
    Point prevPosition = new Point(double.MinValue, double.MinValue);
    Point pendingMousePosition;
    private void mainBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Double clicks are ignored. Capturing the mouse keeps MouseMove and MouseUp arriving even
        // after the pointer leaves the border.
        if (e.ClickCount == 1)
        {
            prevPosition = e.GetPosition(mainBorder);
            mainBorder.CaptureMouse();
            // The sole selected node drags itself, and a node in a larger selection moves the
            // group; an unselected node is passed to TaskItemSelectted and then moves with the
            // group if Ctrl is held, or alone otherwise.
            if (Network.SelecttedItems.Contains(Model))
            {
                if (Network.SelecttedItems.Count == 1)
                {
                    mousedown = true;
                    Network.CanvasView?.TaskItemSelectted(this);
                }
                else
                {
                    moveEveryone = true;
                }
            }
            else
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    Network.CanvasView?.TaskItemSelectted(this);
                    moveEveryone = true;
                }
                else
                {
                    mousedown = true;
                    Network.CanvasView?.TaskItemSelectted(this);
                }
            }
            e.Handled = true;
        }
    }
    private void mainBorder_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {

    }

    private void mainBorder_MouseMove(object sender, MouseEventArgs e)
    {
        if (mousedown || moveEveryone)
        {
            Point p = e.GetPosition(mainBorder);
            if (prevPosition.X == double.MinValue)
                prevPosition = p;
            // prevPosition is never updated, because the node follows the pointer. Example:
            // grabbed at (10,5), the pointer reaches (13,5) relative to the border, so x is 3 and
            // Position.X grows by 3; the border shifts right and the pointer is back at (10,5)
            // relative to it.
            if (!p.Equals(prevPosition))
            {
                double x = p.X - prevPosition.X;
                double y = p.Y - prevPosition.Y;
                if (!moveEveryone)
                {
                    Model.Position = new Point(Model.Position.X + x, Model.Position.Y + y);
                }
                else
                    Network.CanvasView?.MoveTaskItem(new Vector(x, y));
            }
        }
    }
    private void mainBorder_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // Applies the last movement step as MouseMove does, then always clears both drag flags and
        // releases capture, even when no drag had started.
        if (mousedown || moveEveryone)
        {
            Point p = e.GetPosition(mainBorder);
            if (prevPosition.X == double.MinValue)
                prevPosition = p;
            if (!p.Equals(prevPosition))
            {
                double x = p.X - prevPosition.X;
                double y = p.Y - prevPosition.Y;
                if (!moveEveryone)
                {
                    Model.Position = new Point(Model.Position.X + x, Model.Position.Y + y);
                }
                else
                    Network.CanvasView?.MoveTaskItem(new Vector(x, y));
            }
        }
        this.mousedown = false;
        moveEveryone = false;
        mainBorder.ReleaseMouseCapture();
    }
    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        Dispose();
    }

    private void Retry_Checked(object sender, RoutedEventArgs e)
    {
        // The checkbox state is written to Model and, when present, to ModelAttach so the two stay
        // in step.
        Model.AllowRetry = CBK_Retry.IsChecked.Value;
        if (ModelAttach is not null)
            ModelAttach.AllowRetry = CBK_Retry.IsChecked.Value;
    }
}
