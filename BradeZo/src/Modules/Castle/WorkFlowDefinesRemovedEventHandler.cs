/*
 * Event handler signature taking a sender and WorkFlowDefinesRemovedEventArgs.
 */
namespace BradeZo.Modules.Castle
{
    public delegate void WorkFlowDefinesRemovedEventHandler(object sender, WorkFlowDefinesRemovedEventArgs e);
}
