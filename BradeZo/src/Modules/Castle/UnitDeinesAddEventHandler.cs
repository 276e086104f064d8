/*
 * Signature for handlers of a container's UnitDeinesAdd event, which announces additions.
 */
namespace BradeZo.Modules.Castle
{
    public delegate void UnitDeinesAddEventHandler(object sender, UnitDeinesAddEventArgs e);
}
