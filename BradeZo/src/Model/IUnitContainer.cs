/*
 * Declares IUnitContainer: a settable SafeList of FrameUnit, plus GetDefaultIdx, which returns an
 * int with no range fixed here.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;

namespace BradeZo.Model
{
    public interface IUnitContainer
    {
        SafeList<FrameUnit> Units { get; set; }
        int GetDefaultIdx();
    }
}
