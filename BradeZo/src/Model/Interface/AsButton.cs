/*
 * Three event-argument types subclass the WPF mouse event arguments without adding members.
 * Handlers can tell a button's mouse-down, mouse-up and mouse-over events apart by type and still
 * read the base mouse data.
 */
using System.Windows;
using System.Windows.Input;

namespace BradeZo.Model.Interface
{
    /// <summary>
    /// Passes the mouse device, timestamp and button straight to the base constructor.
    /// </summary>
    public class AsButton_MouseDownEventArgs : MouseButtonEventArgs
    {
        public AsButton_MouseDownEventArgs(MouseDevice mouse, int timestamp, MouseButton button) : base(mouse, timestamp, button)
        {
        }
    }
    public class AsButton_MouseUpEventArgs : MouseButtonEventArgs
    {
        public AsButton_MouseUpEventArgs(MouseDevice mouse, int timestamp, MouseButton button) : base(mouse, timestamp, button)
        {
        }
    }
    public class AsButton_MouseOverEventArgs : MouseEventArgs
    {
        public AsButton_MouseOverEventArgs(MouseDevice mouse, int timestamp) : base(mouse, timestamp)
        {
        }
    }
}
