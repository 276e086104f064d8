/*
 * Declares ICargoSize: three double dimensions (Width, Length, Height) on top of the
 * DalmeTo.ISerialize contract. No unit or range is fixed for them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Items.RestrictionType;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System.Runtime.CompilerServices;

namespace BradeZo.Items
{
    public interface ICargoSize : DalmeTo.ISerialize
    {
        double Width { get; set; }
        double Length { get; set; }
        double Height { get; set; }
    }

}
