/*
 * Event data holding the single parameter relation that was removed, set once in the constructor
 * and read-only afterward.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Modules.ScriptEditor;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Castle
{
    public class ParaRelationsRemovedEventArgs : EventArgs
    {
        public ParaRelationsRemovedEventArgs(IParaRelation removed)
        {
            Removed = removed;
        }

        public IParaRelation Removed { get; }
    }
}
