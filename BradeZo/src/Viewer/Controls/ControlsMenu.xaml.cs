/*
 * A user control hosted in a Popup, which the constructor stores so the control can close it. A
 * left press on NodesSortList opens ContextMenuMain. Choosing an entry in CurrentUsedList closes
 * both the menu and the popup. UsageNodeItemList holds tuples, and SafetyForUsageNodeItemList
 * walks them under a private lock. The Parent property here hides the inherited
 * FrameworkElement.Parent; only references typed as ControlsMenu see the popup.
 */
using BradeZo.Viewer.View;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace BradeZo.Viewer.Controls;

public partial class ControlsMenu : UserControl
{
    public ControlsMenu(Popup parent)
    {
        InitializeComponent();
        Parent = parent;
    }
    public Popup Parent { get; set; }
    /// <summary>
    /// 站-序号-id-类型-名称
    /// </summary>
    public List<Tuple<int, string, string, Type, Brush>> UsageNodeItemList { get; set; } = [];
    private readonly object lockUsageNodeItemList = new();
    int maxRecordSum = 8;
    private void NodesSortList_MouseDown(object sender, MouseButtonEventArgs e)
    {
#pragma warning disable CA1416
        if (e.ChangedButton == MouseButton.Left)
        {
            ContextMenuMain.IsOpen = true;
            // Marking the press handled keeps it from bubbling to the elements above.
            e.Handled = true;
        }
#pragma warning restore CA1416
    }

    /// <summary>
    /// The lock is held while the action runs on every item. The action must therefore not wait on
    /// another thread that needs the same lock. Access that bypasses this method is not covered by
    /// the lock.
    /// </summary>
    public void SafetyForUsageNodeItemList(Action<Tuple<int, string, string, Type, Brush>> action)
    {
        lock (lockUsageNodeItemList)
        {
            foreach (var item in UsageNodeItemList)
            {
                action(item);
            }
        }
    }
    public Point Position { get; set; }
    private void NodesSortList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.NodesSortList.SelectedItem is null) return;
    }

    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Both selections are reset whenever the control is shown or hidden, so choosing the same
        // entry again still raises SelectionChanged.
        NodesSortList.SelectedItem = null;
        CurrentUsedList.SelectedItem = null;
    }

    private void CurrentUsedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.CurrentUsedList.SelectedItem is null) return;
        ContextMenuMain.IsOpen = false;
        Parent.IsOpen = false;
    }

    private void valueUpDown_TextChanged(object sender, TextChangedEventArgs e)
    {

    }
}
