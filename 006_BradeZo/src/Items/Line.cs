using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.Map;
using BradeZo.Model;
using System.Windows;
using BradeZo.Dispatch.PPT;
using BradeZo.Viewer.View;
using BradeZo.Dispatch;
using static BradeZo.Modules.GPath.GPath;
using BradeZo.Model.Interface;
using StationTask = BradeZo.Modules.Task.StationTask;
using System.Linq.Expressions;
using BradeZo.Model.Manager.PathsManager;
using static BradeZo.Viewer.View.Controls.LineView;
using BradeZo.Viewer.View.Controls;

namespace BradeZo.Items
{
}
