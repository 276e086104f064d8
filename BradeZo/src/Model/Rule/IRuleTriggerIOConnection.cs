/*
 * A serializable link between two rule trigger ports, holding the input port, the output port and
 * a view.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;

namespace BradeZo.Model.Rule
{
    public interface IRuleTriggerIOConnection:ISerialize
    {
        IRuleTriggerIO Input { get; set; }
        IRuleTriggerIO Output { get; set; }
        object View { get; set; }
    }
}
