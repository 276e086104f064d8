/*
 * Declares IGlobalView, a selectable, deletable map element built on IHandlerOwner and
 * IRenderThing, with a handler collection, a zoom flag and a mouse-wheel hook. IsSelectted repeats
 * IRenderThing's member with the same type, so one class property fills both.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using static BradeZo.Model.Global;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using static BradeZo.Items.CircleDot;

namespace BradeZo.Model
{
    public interface IGlobalView : IHandlerOwner, IRenderThing
    {
        bool IsSelectted { get; set; }
        bool WithZoomAndScale { get; set; }
        bool CanSelect { get; set; }
        HandlerCollection Handlers { get; set; }
        void Delete();
        bool DeleteFlag { get; set; }
        bool OnMouseWheel(int delta);
    }
}
