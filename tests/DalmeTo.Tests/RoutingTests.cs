using System.Collections.Concurrent;
using System.Diagnostics;
using DalmeTo;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DalmeTo.Tests;

/// <summary>
/// The shell's side of the kernel's calls (Program.ServerRPCObj), in-process: answers GetMapAsync
/// and vehicle properties, and records every callback's message for the test to wait on.
/// </summary>
sealed class ShellSide : Program.IServerFunc
{
    /// <summary>
    /// The map is mutable so Reload can serve a changed map.
    /// </summary>
    public string Map = RoutingTests.MapJson;
    public readonly ConcurrentDictionary<string, string> AgvProperties = new();
    /// <summary>
    /// Callbacks come from the vehicles' loops on other threads, so every access takes the lock.
    /// </summary>
    readonly List<(string Name, JObject Message)> calls = new();

    /// <summary>Puts this side in place and loads its map, as the running program joins them.</summary>
    public void Join()
    {
        Program.Dispose();
        // The shell is set before the map loads, so calls made while loading reach this side.
        Program.ServerRPCObj = this;
        Global.CreateMapFunc(Map);
    }

    /// <summary>Kills the tests' tasks (vehicles left without tasks make no more calls while their loops
    /// wind down) and takes this side away.</summary>
    public void Leave()
    {
        // Take a copy first: killing the tasks changes the lists being walked.
        foreach (var task in Model.Instance.Agvs.SelectMany(x => x.Tasks).ToList())
            task.Kill();
        Program.Dispose();
        // Cleared so tests without a shell do not call into this one.
        Program.ServerRPCObj = null;
    }

    public Task<string> GetMapAsync() => Task.FromResult(Map);
    public Task<string> GetPropertiesAsync(string message)
    {
        var name = (string)JObject.Parse(message)["PName"];
        // An unknown property gives an empty string, and every known value is sent typed as
        // string.
        return Task.FromResult(AgvProperties.TryGetValue(name, out var value) ? new JObject { ["PName"] = name, ["Value"] = value, ["TypeFullName"] = "System.String" }.ToString() : "");
    }
    Task Record(string name, string message)
    {
        lock (calls) calls.Add((name, JObject.Parse(message)));
        return Task.CompletedTask;
    }
    /// <summary>
    /// Only the current route is recorded; the cached route is not checked.
    /// </summary>
    public Task GenerateNewRoute(string cacheRoute, string curRoute) => Record(nameof(GenerateNewRoute), curRoute);
    public Task CallEnterNewRouteItemAsync(string message) => Record(nameof(CallEnterNewRouteItemAsync), message);
    public Task CallTaskFinishedAsync(string message) => Record(nameof(CallTaskFinishedAsync), message);
    public Task CallRouteFinishedAsync(string message) => Record(nameof(CallRouteFinishedAsync), message);
    public Task CallCreateTaskFromClientAsync(string message) => Record(nameof(CallCreateTaskFromClientAsync), message);
    public Task CallWaitingChangedAsync(string message) => Record(nameof(CallWaitingChangedAsync), message);
    public Task CallRouteInfoChanged(string message) => Record(nameof(CallRouteInfoChanged), message);

    public bool Has(string name, Func<JObject, bool> match = null)
    {
        lock (calls) return calls.Any(x => x.Name == name && (match?.Invoke(x.Message) ?? true));
    }

    /// <summary>Takes the earliest recorded call of that name that matches, waiting up to 30 s for it.</summary>
    public async Task<JObject> Next(string name, Func<JObject, bool> match = null)
    {
        // Polls every 20 ms. Calls that do not match stay recorded for a later Next.
        for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end; await Task.Delay(20))
            lock (calls)
            {
                var i = calls.FindIndex(x => x.Name == name && (match?.Invoke(x.Message) ?? true));
                if (i < 0) continue;
                var found = calls[i].Message;
                // A taken call is removed, so the next Next of that name needs a new call.
                calls.RemoveAt(i);
                return found;
            }
        throw new TimeoutException($"no {name}");
    }
}

/// <summary>
/// The kernel's routing jobs on data/map.json (see KernelTests), through Program.ClientFunc with the shell's
/// side in place as in the running program; then the kernel program itself beside the stand-in shell.
/// </summary>
public class RoutingTests : IDisposable
{
    internal static readonly string MapPath = Path.Combine(AppContext.BaseDirectory, "data", "map.json");
    internal static readonly string MapJson = File.ReadAllText(MapPath);
    readonly ShellSide shell = new();
    readonly Program.ClientFunc client = new();

    public RoutingTests() => shell.Join();
    public void Dispose() => shell.Leave();

    static IStation Sta(string mark) => ModelHelper.GetStation(mark);
    static AgvStruct Agv(string name) => (AgvStruct)ModelHelper.GetAgv(name);
    /// <summary>
    /// Kept on one line because Main_ServesTheShellOverThePipesAndLeavesWithIt types it as a single
    /// input line.
    /// </summary>
    internal static string TaskJson(string agv, string dest, Guid id) => new JObject { ["agv"] = agv, ["dest"] = dest, ["id"] = id.ToString() }.ToString(Newtonsoft.Json.Formatting.None);
    /// <summary>Matches the messages about task id (a vehicle of an earlier test may still report once).</summary>
    internal static Func<JObject, bool> Of(Guid id) => x => (string)x["TaskID"] == id.ToString();
    /// <summary>
    /// Each route item gives its FromMark and the last also gives its ToMark: 4 items give 5 marks.
    /// </summary>
    internal static string[] Marks(JObject route) => route["Routes"]!.Select(x => (string)x["FromMark"]!).Append((string)route["Routes"]!.Last!["ToMark"]!).ToArray();

    static async Task Until(Func<bool> condition)
    {
        // The assertion fails once 30 s pass with the condition still false.
        for (var end = DateTime.Now.AddSeconds(30); !condition(); await Task.Delay(20))
            Assert.True(DateTime.Now < end, "condition not met in 30 s");
    }

    /// <summary>Reports the vehicle at each station of its issued route until its task ends.</summary>
    async Task DriveToEnd(string name)
    {
        var agv = Agv(name);
        var dest = agv.Tasks.Single().ToMark;
        while (agv.AgvOn != dest)
        {
            IRouteItem next = null;
            // Later segments are issued only after earlier ones finish, so each step waits for the
            // next uncompleted item of the current route.
            await Until(() => (next = agv.CurRoute?.Routes.FirstOrDefault(x => !x.Completed)) != null);
            await client.EnterNewRouteItem(name, next.OutStation.Mark);
        }
        await shell.Next("CallTaskFinishedAsync", x => (string)x["AgvName"] == name);
    }

    [Fact]
    public async Task CreateTask_PlansTheRouteAndReportsIt()
    {
        var id = Guid.NewGuid();
        await client.CreateTask(TaskJson("14", "1-5-1", id));
        Assert.Equal(new[] { "1-1-1", "1-2-1", "1-3-1", "1-4-1", "1-5-1" }, Marks(await shell.Next("GenerateNewRoute", Of(id))));
        Assert.Equal("1-2-1", (string)(await shell.Next("CallEnterNewRouteItemAsync", Of(id)))["CurRouteItem"]!["OutMark"]);
        var status = await shell.Next("CallRouteInfoChanged", Of(id));
        Assert.Equal(("14", false, "none"), ((string)status["AgvName"], (bool)status["Waiting"], (string)status["BlockReason"]));
        var agv = Agv("14");
        // The five stations of the route make 4 items, all assigned at planning.
        Assert.Equal(4, agv.CacheRoute.Count);
        Assert.All(agv.CacheRoute.Routes, x => Assert.True(x.Assigned));
        // The destination is reserved as soon as the route is planned.
        Assert.Same(agv, Sta("1-5-1").ResPoint.LockAgv);
        Assert.Equal(id, (Guid)JObject.Parse(await client.QueryTask("14"))["ID"]!);
        Assert.Equal("14", (string)JObject.Parse(await client.QueryTask(id))["WithAgv"]);
    }

    [Fact]
    public async Task EnterNewRouteItem_FinishesItemsSegmentBySegmentUntilTheTaskEnds()
    {
        var agv = Agv("14");
        shell.AgvProperties["MaxSegmentRouteCount"] = "2";
        // The property is polled from the shell into the vehicle, so wait until it applies before
        // creating the task.
        await Until(() => agv.MaxSegmentRouteCount == 2);
        var id = Guid.NewGuid();
        await client.CreateTask(TaskJson("14", "1-5-1", id));
        // With at most 2 items per segment, only 1-1-1 to 1-3-1 is issued at first.
        Assert.Equal(new[] { "1-1-1", "1-2-1", "1-3-1" }, Marks(await shell.Next("GenerateNewRoute", Of(id))));
        var first = (string)(await shell.Next("CallEnterNewRouteItemAsync", Of(id)))["CurRouteItem"]!["IDStr"];
        var step = JObject.Parse(await client.EnterNewRouteItem("14", "1-2-1"));
        // RoutePercent counts over the whole route: 1 of 4 items is 0.25.
        Assert.Equal((first, 0.25), ((string)step["LastRouteItem"], (double)step["RoutePercent"]));
        Assert.Same(Sta("1-2-1"), agv.Location.OnStation);
        await client.EnterNewRouteItem("14", "1-3-1");
        Assert.Equal("14", (string)(await shell.Next("CallRouteFinishedAsync"))["AgvName"]);
        // The vehicle's loop issues the rest of the route.
        Assert.Equal(new[] { "1-3-1", "1-4-1", "1-5-1" }, Marks(await shell.Next("GenerateNewRoute", Of(id))));
        await shell.Next("CallEnterNewRouteItemAsync", Of(id));
        await client.EnterNewRouteItem("14", "1-4-1");
        // Arriving at the destination ends the task, and the call returns an empty string.
        Assert.Equal("", await client.EnterNewRouteItem("14", "1-5-1"));
        await shell.Next("CallTaskFinishedAsync", Of(id));
        Assert.Equal("1-5-1", agv.AgvOn);
        Assert.Empty(agv.Tasks);
        var done = JObject.Parse(await client.QueryTaskGlobal(id.ToString()));
        // A finished task is still found globally, together with its finish reason.
        Assert.Equal((true, (int)FinishedReasonEnum.Arrived), ((bool)done["Finished"], (int)done["Reason"]));
    }

    [Fact]
    public async Task KillAllRoute_DropsTheRoutesKeepsTheTaskAndPlansAgain()
    {
        var id = Guid.NewGuid();
        await client.CreateTask(TaskJson("14", "1-5-1", id));
        await shell.Next("GenerateNewRoute", Of(id));
        await client.EnterNewRouteItem("14", "1-2-1");
        Assert.True(await client.KillAllRoute("14"));
        var agv = Agv("14");
        Assert.True(agv.Waiting);
        Assert.True(agv.CacheRoute.Empty);
        // The dropped routes free stations ahead, including the destination's neighbour 1-4-1.
        Assert.Null(Sta("1-4-1").ResPoint.LockAgv);
        Assert.Equal(id, agv.Tasks.Single().ID);
        // Waiting without a route, the vehicle's loop searches again from where it stands.
        Assert.Equal(new[] { "1-2-1", "1-3-1", "1-4-1", "1-5-1" }, Marks(await shell.Next("GenerateNewRoute", Of(id))));
    }

    [Theory]
    [InlineData(nameof(Program.ClientFunc.KillAgvAllTasks))]
    [InlineData(nameof(Program.ClientFunc.KillAgvTaskByID))]
    [InlineData(nameof(Program.ClientFunc.KillTaskByID))]
    public async Task KillingATask_EndsItAndFreesItsRoute(string kill)
    {
        var id = Guid.NewGuid();
        await client.CreateTask(TaskJson("14", "1-5-1", id));
        await shell.Next("GenerateNewRoute", Of(id));
        Assert.True(kill switch
        {
            nameof(Program.ClientFunc.KillAgvAllTasks) => await client.KillAgvAllTasks("14"),
            nameof(Program.ClientFunc.KillAgvTaskByID) => await client.KillAgvTaskByID("14", id),
            _ => await client.KillTaskByID(id),
        });
        await shell.Next("CallTaskFinishedAsync", Of(id));
        var agv = Agv("14");
        Assert.Empty(agv.Tasks);
        Assert.Equal("", await client.QueryTask(id));
        Assert.Equal((int)FinishedReasonEnum.Killed, (int)JObject.Parse(await client.QueryTaskGlobal(id.ToString()))["Reason"]);
        // Nothing of the route stays reserved: only the station the vehicle stands on and its footprint.
        foreach (var mark in new[] { "1-2-1", "1-3-1", "1-4-1", "1-5-1" })
            Assert.True(Sta(mark).ResPoint.LockAgv == null && Sta(mark).ResPoint.RouteItems.Count == 0, mark);
        // Only the bound footprint may stay; no swept-area lock and no virtual one.
        Assert.All(Model.Instance.AreaLockCollections.Where(x => x?.Agv == agv), x => Assert.True(x.IsAgvBound));
        Assert.DoesNotContain(Model.Instance.VirtualAreaLockCollections, x => x?.Agv == agv);
        // So vehicle 16 crosses the row at once.
        var crossing = Guid.NewGuid();
        // 16's path crosses the row at x = 150, between 1-2-1 and 1-3-1, which 14's freed route
        // would have held.
        await client.CreateTask(TaskJson("16", "3-2-1", crossing));
        await shell.Next("GenerateNewRoute", Of(crossing));
    }

    [Fact]
    public async Task QueryTaskGlobal_FindsATaskByIdOnAnyVehicle()
    {
        var id = Guid.NewGuid();
        await client.CreateTask(TaskJson("16", "3-2-1", id));
        var task = JObject.Parse(await client.QueryTaskGlobal(id.ToString()));
        Assert.Equal(("16", "3-2-1", false), ((string)task["WithAgv"], (string)task["ToMark"], (bool)task["Finished"]));
        Assert.Equal("", await client.QueryTaskGlobal(Guid.NewGuid().ToString()));
    }

    [Fact]
    public async Task Reload_TakesTheMapAgainFromTheShell()
    {
        var old = Agv("14");
        var map = JObject.Parse(MapJson);
        map["Agvs"]![0]!["AgvOn"] = "1-3-1";
        map["Agvs"]![0]!["PositionS"] = new JObject { ["X"] = 200, ["Y"] = 0 };
        shell.Map = map.ToString();
        await client.Reload();
        Assert.True(Model.Instance.MapIsReady);
        Assert.NotSame(old, Agv("14"));
        Assert.Contains(Agv("14"), Sta("1-3-1").AgvOns);
        // A reload replaces the vehicles rather than adding to them, so there are still 2.
        Assert.Equal(2, Model.Instance.Agvs.Count);
    }

    [Fact]
    public async Task CallMethod_CallsAVehicleMethodByName()
    {
        var id = Guid.NewGuid();
        await client.CreateTask(TaskJson("14", "1-5-1", id));
        await shell.Next("GenerateNewRoute", Of(id));
        var call = new JObject { ["cmd"] = "CallMethod", ["ID"] = Agv("14").ID, ["TypeName"] = "Agv", ["MName"] = nameof(AgvStruct.EnterNewRouteItem), ["Paras"] = "1-2-1" };
        Assert.Equal("14", (string)JObject.Parse(await client.CallMethod(call.ToString()))["Agv"]);
        Assert.Equal("1-2-1", Agv("14").AgvOn);
        call["MName"] = "NoSuchMethod";
        // An unknown method name gives an empty string.
        Assert.Equal("", await client.CallMethod(call.ToString()));
    }

    [Fact]
    public async Task AreaLocks_KeepCrossingVehiclesApart_TheWaitingOneResumes()
    {
        Guid id14 = Guid.NewGuid(), id16 = Guid.NewGuid();
        await client.CreateTask(TaskJson("14", "1-5-1", id14));
        await client.CreateTask(TaskJson("16", "3-2-1", id16));
        // Whichever plans first gets its route; the other's swept area meets its area locks.
        var first = (string)(await shell.Next("GenerateNewRoute", x => Of(id14)(x) || Of(id16)(x)))["AgvName"];
        var (second, secondId) = first == "14" ? ("16", id16) : ("14", id14);
        var waiting = Agv(second);
        await Until(() => waiting.Waiting && waiting.CurrentBlockReason?.Suppose == Suppose.AreaLocked);
        Assert.Equal(new IAgv[] { Agv(first) }, waiting.CurrentBlockReason.GetBlockAgvs(waiting));
        var status = await shell.Next("CallRouteInfoChanged", x => Of(secondId)(x) && (bool)x["Waiting"]);
        Assert.Equal("区域干涉", (string)status["BlockReason"]);
        // The waiting vehicle gets no route while it is blocked.
        Assert.False(shell.Has("GenerateNewRoute", Of(secondId)));
        await DriveToEnd(first);
        // Once the other has passed, the waiting one gets its route and drives it.
        await shell.Next("GenerateNewRoute", Of(secondId));
        await DriveToEnd(second);
        Assert.Equal(("1-5-1", "3-2-1"), (Agv("14").AgvOn, Agv("16").AgvOn));
    }

    /// <summary>A vehicle whose AreaLockCalcDist is 0 sweeps its path by its own size.</summary>
    [Fact]
    public async Task CreateTask_WithAreaLockCalcDistZero_PlansTheRoute()
    {
        Agv("14").AreaLockCalcDist = 0;
        var id = Guid.NewGuid();
        await client.CreateTask(TaskJson("14", "1-5-1", id));
        Assert.Equal(new[] { "1-1-1", "1-2-1", "1-3-1", "1-4-1", "1-5-1" }, Marks(await shell.Next("GenerateNewRoute", Of(id))));
    }

    [Fact]
    public async Task TaskToAnUnreachableStation_FailsWithItsReason()
    {
        // With the end station disabled no path exists. The task stays open without a route until
        // it is killed.
        Sta("2-4-1").StaEnable = false;
        var id = Guid.NewGuid();
        await client.CreateTask(TaskJson("14", "2-4-1", id));
        var status = await shell.Next("CallRouteInfoChanged", Of(id));
        Assert.Equal("终点资源点无路径", (string)status["BlockReason"]);
        Assert.Null(Agv("14").CacheRoute);
        Assert.False(shell.Has("GenerateNewRoute", Of(id)));
        Assert.True(await client.KillTaskByID(id));
        await shell.Next("CallTaskFinishedAsync", Of(id));
    }

    /// <summary>
    /// Main as the shell runs it: the stand-in shell (stubs/ShellStandIn, a process named BradeZo)
    /// serves ServerFunc from the map file and starts the kernel program; this test types its
    /// IClientFunc calls and reads the callbacks it prints.
    /// </summary>
    [Fact]
    public void Main_ServesTheShellOverThePipesAndLeavesWithIt()
    {
        // The map path is quoted so a path with spaces stays one argument.
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "BradeZo"), $"\"{MapPath}\"") { RedirectStandardInput = true, RedirectStandardOutput = true };
        using var standIn = Process.Start(start)!;
        var lines = new BlockingCollection<string>();
        // Null Data marks the end of the stream and is not added.
        standIn.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Add(e.Data); };
        standIn.BeginOutputReadLine();
        string Next(string prefix)
        {
            // Lines with other prefixes are dropped. Each wait for a line is up to 30 s.
            while (lines.TryTake(out var line, TimeSpan.FromSeconds(30)))
                if (line.StartsWith(prefix)) return line;
            throw new TimeoutException(prefix);
        }
        Process kernel = null;
        try
        {
            // The pid is the line's last word.
            kernel = Process.GetProcessById(int.Parse(Next("kernel started, pid ").Split(' ').Last()));
            Next("ready");
            var id = Guid.NewGuid();
            standIn.StandardInput.WriteLine($"CreateTask {TaskJson("14", "1-3-1", id)}");
            Assert.Contains(id.ToString(), Next("GenerateNewRoute"));
            Assert.Contains("\"OutMark\":\"1-2-1\"", Next("CallEnterNewRouteItemAsync"));
            standIn.StandardInput.WriteLine("EnterNewRouteItem 14 1-2-1");
            Assert.Contains("\"RoutePercent\":0.5", Next("= {"));
            standIn.StandardInput.WriteLine("EnterNewRouteItem 14 1-3-1");
            Assert.Contains(id.ToString(), Next("CallTaskFinishedAsync"));
            standIn.StandardInput.Close();
            Assert.True(standIn.WaitForExit(30000));
            // No process named BradeZo is left, so the kernel ends too.
            Assert.True(kernel.WaitForExit(30000));
        }
        finally
        {
            // Killing both here keeps a failed run from leaving either process alive.
            if (!standIn.HasExited) standIn.Kill();
            if (kernel != null && !kernel.HasExited) kernel.Kill();
        }
    }
}
