/*
 * Control kinds for an info operation: a button or a text box.
 */
namespace BradeZo.Modules.BSFrame
{
    public enum InfoOperateControl
    { Button, TextBox}
}
