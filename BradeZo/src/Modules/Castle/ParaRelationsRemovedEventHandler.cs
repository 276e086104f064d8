/*
 * Signature for handlers of a workflow definition's ParaRelationsRemoved event.
 */
namespace BradeZo.Modules.Castle
{
    public delegate void ParaRelationsRemovedEventHandler(object sender, ParaRelationsRemovedEventArgs e);
}
