/*
 * Signature for handlers of a container's UnitDeinesRemoved event, which announces removals.
 */
namespace BradeZo.Modules.Castle
{
    public delegate void UnitDeinesRemovedEventHandler(object sender, UnitDeinesRemovedEventArgs e);
}
