/*
 * Event handler signature taking a sender and WorkFlowDefinesAddEventArgs.
 */
namespace BradeZo.Modules.Castle
{
    public delegate void WorkFlowDefinesAddEventHandler(object sender, WorkFlowDefinesAddEventArgs e);
}
