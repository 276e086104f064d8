using System.Net.WebSockets;
using System.Reflection.Emit;
using System.Text.Json;

using NetMQ;

namespace BradeZo.Model.Simulator
{
}
