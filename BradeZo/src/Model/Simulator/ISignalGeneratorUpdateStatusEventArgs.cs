/*
 * Carries trigger states keyed by int for a signal generator status update; the map starts empty,
 * so a handler never sees null unless a sender replaces it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Reflection.Emit;
using System.Runtime.ConstrainedExecution;
using System.Security.Principal;
using System.Text.Json;

using EnumsNET;

using Modbus.IO;

using NetMQ;

using NLog;

using BradeZo.Model.Commu;
using BradeZo.Model.Simulator.Commu;
using BradeZo.Modules.ElevatorDir;
using SkiaSharp;

namespace BradeZo.Model.Simulator
{
    public class ISignalGeneratorUpdateStatusEventArgs : EventArgs
    {
        public Dictionary<int, bool> Triggers { get; set; } = new Dictionary<int, bool>();
    }
}
