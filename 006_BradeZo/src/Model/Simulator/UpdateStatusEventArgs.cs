using System.Net.WebSockets;
using System.Reflection.Emit;
using System.Text.Json;

using static BradeZo.Agv.TaskTargetController;
using NetMQ;

namespace BradeZo.Model.Simulator
{
}
