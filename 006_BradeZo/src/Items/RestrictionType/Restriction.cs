using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Modules.Property;
using BradeZo.Viewer.View;
using System.Windows;
using BradeZo.Model.Navigation;
using BradeZo.Model;
using Microsoft.Web.WebView2.Core;
using static BradeZo.Model.Navigation.RouteHelper;

namespace BradeZo.Items.RestrictionType
{
    /// <summary>
    /// The delegate returns bool. When several handlers are attached, invoking the event directly
    /// yields only the last handler's result.
    /// </summary>
    public delegate bool TestRoutingEventHandler(object sender, TestRoutingEventArgs e);

   
}
