/*
 * Read-only window that loads a TaskEntity into its own NetWork and shows it on a task canvas.
 * Window_Loaded links the canvas and the Network both ways, and the canvas's Loaded handler loads
 * SelecttedTask, which must be set before the canvas loads.
 */
using BradeZo.Model.TaskInfo;
using System.Windows;
using System.Windows.Input;

namespace BradeZo.View.Task;

public partial class TaskStructViewer : Window
{
    public NetWork Network { get; set; } = new NetWork();
    public TaskStructViewer(){ InitializeComponent(); }
    public TaskEntity SelecttedTask { get; set; }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        taskCanvas.Network = Network;
        taskCanvas.IsReadOnly = true;
        Network.CanvasView = taskCanvas;
        Network.ContentContainer = taskCanvas.contentContainer;
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
    public void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
        // DragMove returns only after the button is released, so a MouseLeftButtonUp is raised by
        // hand afterwards for any handlers waiting on it.
        DragMove();
        RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left)
        {
            RoutedEvent = MouseLeftButtonUpEvent
        });
    }

    private void taskCanvas_Loaded(object sender, RoutedEventArgs e)
    {
       Global.LoadToNetwork(SelecttedTask, Network);
       SelecttedTask.AttachToView(Network);
    }
}
