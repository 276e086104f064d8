using Newtonsoft.Json.Linq;
using BradeZo.Model;
using System.Windows;
using BradeZo.Dispatch.PPT;
using BradeZo.Viewer.View;
using BradeZo.Dispatch;
using BradeZo.Model.Interface;
using System.Linq.Expressions;
using static BradeZo.Viewer.View.Controls.LineView;
using BradeZo.Viewer.View.Controls;

namespace BradeZo.Items
{
}
