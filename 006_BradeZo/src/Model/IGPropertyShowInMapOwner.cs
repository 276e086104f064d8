using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Model.Global;
using BradeZo.Model.Script;
using BradeZo.Modules.Calculate;
using BradeZo.Modules.CircularQueue;
using BradeZo.Modules.CSharp;
using BradeZo.Modules.Debug;
using BradeZo.Viewer.View;
using System.Windows;

namespace BradeZo.Model
{
    /// <summary>
    /// IItem redeclares this same property, so one implementation serves both interfaces.
    /// </summary>
    public interface IGPropertyShowInMapOwner
    {
        GPropertyInMapInfo GPropertyInMapInfo { get; set; }
    }
}
