// Stand-in for the BradeZo shell's side of the traffic kernel's named pipes (BradeZo src/Model/CommandRunHelper.cs:
// StartRPCServer and its ServerFunc), for running the kernel here, where the WPF shell does not run. Its apphost
// is named BradeZo, as the kernel exits when no process of that name runs.
//   BradeZo <map.json> [<kernel program>]        (default: the DalmeTo program beside this one)
// It serves "ServerFunc": GetMapAsync answers the map file; GetPropertiesAsync answers from the settings the map
// file carries, its "Model" object for the global ones and the vehicle's entry in "Agvs" for a vehicle's ("" when
// it has none; values in the invariant culture, as the shell's CoreHelper.convertToString writes them); every
// Call* callback is printed as "<name> <message>". It starts the kernel as StartRPCServer does, connects to
// "ClientFunc", prints "ready", and sends each line typed on standard input as an IClientFunc call,
// "<method> <JSON object>" or "<method> <word> ...", a station mark standing for its map point in ChangeAgvOn; it
// prints "= <result>" or "! <error>". It ends with its standard input.
using System.Diagnostics;
using System.Globalization;
using System.IO.Pipes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StreamJsonRpc;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: BradeZo <map.json> [<kernel program>]");
    return 2;
}
var map = JObject.Parse(File.ReadAllText(args[0]));
var kernel = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "DalmeTo.exe" : "DalmeTo");

// As StartRPCServer: a kernel already running is joined, else one is started.
var running = Process.GetProcesses().FirstOrDefault(x => x.ProcessName.ToLower() == Path.GetFileNameWithoutExtension(kernel).ToLower());
if (running == null)
{
    var p = new Process();
    p.StartInfo.FileName = kernel;
    p.StartInfo.UseShellExecute = false;
    p.StartInfo.RedirectStandardInput = true;
    p.StartInfo.RedirectStandardOutput = true;
    p.StartInfo.RedirectStandardError = true;
    p.StartInfo.CreateNoWindow = true;
    p.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.WriteLine($"kernel: {e.Data}"); };
    p.Start();
    p.BeginErrorReadLine();
    Console.WriteLine($"kernel started, pid {p.Id}");
}
else
    Console.WriteLine($"kernel running, pid {running.Id}");
_ = Task.Run(async () =>
{
    var stream = new NamedPipeServerStream("ServerFunc", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
    await stream.WaitForConnectionAsync();
    using var rpc = JsonRpc.Attach(stream, new ServerFunc(map));
    await rpc.Completion;
});
var clientStream = new NamedPipeClientStream(".", "ClientFunc", PipeDirection.InOut, PipeOptions.Asynchronous);
await clientStream.ConnectAsync();
using var client = JsonRpc.Attach(clientStream);
Console.WriteLine("ready");

string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line == "") continue;
    var space = line.IndexOf(' ');
    var method = space < 0 ? line : line[..space];
    var rest = space < 0 ? "" : line[(space + 1)..].Trim();
    var words = rest.StartsWith('{') ? new[] { rest } : rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (method == "ChangeAgvOn" && words.Length == 2 && !words[1].Contains(','))
        words[1] = ServerFunc.PointOf(map, words[1]);
    try
    {
        var result = await client.InvokeAsync<JToken>(method, words);
        var text = result is JValue { Value: string s } ? s : result?.ToString(Formatting.None);
        Console.WriteLine($"= {(text?.StartsWith('{') == true ? JToken.Parse(text).ToString(Formatting.None) : text)}");
    }
    catch (Exception e)
    {
        Console.WriteLine($"! {e.Message}");
    }
}
return 0;

/// <summary>The shell's ServerFunc, answered from the map file.</summary>
class ServerFunc : DalmeTo.Program.IServerFunc
{
    readonly JObject map;
    public ServerFunc(JObject map) => this.map = map;

    /// <summary>"x,y" of the station marked mark: its map point, as the shell sends a dragged vehicle's.</summary>
    public static string PointOf(JObject map, string mark)
    {
        var position = map["Stations"]?.FirstOrDefault(x => (string)x["Mark"] == mark)?["PositionS"];
        if (position == null) return mark;
        return FormattableString.Invariant($"{(double)position["X"]},{(double)position["Y"]}");
    }

    public Task<string> GetMapAsync() => Task.FromResult(map.ToString(Formatting.None));

    public Task<string> GetPropertiesAsync(string message)
    {
        var info = JObject.Parse(message);
        var owner = (string)info["TypeName"] == "Global" ? map["Model"] : map["Agvs"]?.FirstOrDefault(x => (string)x["IDStr"] == (string)info["ID"]);
        if (owner?[(string)info["PName"]] is not JValue value) return Task.FromResult("");
        var reply = new JObject { ["PName"] = info["PName"], ["Value"] = value.ToString(CultureInfo.InvariantCulture), ["TypeFullName"] = value.Value?.GetType().FullName };
        return Task.FromResult(reply.ToString(Formatting.None));
    }

    static Task Print(string name, params string[] messages)
    {
        Console.WriteLine($"{name} {string.Join(" ", messages)}");
        return Task.CompletedTask;
    }

    public Task GenerateNewRoute(string cacheRoute, string curRoute) => Print(nameof(GenerateNewRoute), cacheRoute, curRoute);
    public Task CallEnterNewRouteItemAsync(string message) => Print(nameof(CallEnterNewRouteItemAsync), message);
    public Task CallTaskFinishedAsync(string message) => Print(nameof(CallTaskFinishedAsync), message);
    public Task CallRouteFinishedAsync(string message) => Print(nameof(CallRouteFinishedAsync), message);
    public Task CallCreateTaskFromClientAsync(string message) => Print(nameof(CallCreateTaskFromClientAsync), message);
    public Task CallWaitingChangedAsync(string message) => Print(nameof(CallWaitingChangedAsync), message);
    public Task CallRouteInfoChanged(string message) => Print(nameof(CallRouteInfoChanged), message);
}
