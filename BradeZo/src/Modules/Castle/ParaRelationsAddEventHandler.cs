/*
 * Signature for handlers of a workflow definition's ParaRelationsAdd event.
 */
namespace BradeZo.Modules.Castle
{
    public delegate void ParaRelationsAddEventHandler(object sender, ParaRelationsAddEventArgs e);
}
