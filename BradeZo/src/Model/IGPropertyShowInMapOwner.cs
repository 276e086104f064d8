/*
 * Declares a single settable GPropertyInMapInfo property; IItem extends this interface and
 * declares the same property again.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System.Windows;

namespace BradeZo.Model
{
    public interface IGPropertyShowInMapOwner
    {
        GPropertyInMapInfo GPropertyInMapInfo { get; set; }
    }
}
