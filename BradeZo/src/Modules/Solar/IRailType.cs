/*
 * A serializable blank-item type for rails. It lists its tracks and its available cuttings, both
 * as observable lists.
 */
using static BradeZo.Model.Global;
using BradeZo.Modules.BlankItem;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;

namespace BradeZo.Modules.Solar
{
    public interface IRailType : ISerialize, IBlankType
    {
        string Name { get; set; }
        SafeListObserverable<ITrack> Tracks { get; set; }
        SafeListObserverable<RailCutting> Cuttings { get; set; }
    }
}
