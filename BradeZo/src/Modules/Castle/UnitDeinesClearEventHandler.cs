/*
 * Signature for handlers of a container's UnitDeinesClear event, which announces clearing.
 */
namespace BradeZo.Modules.Castle
{
    public delegate void UnitDeinesClearEventHandler(object sender, UnitDeinesClearEventArgs e);
}
