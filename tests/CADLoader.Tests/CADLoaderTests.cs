using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CADLoader.Tests;

/// <summary>Runs CADLoader.exe under mono on data/plan.dxf, with the arguments the shell passes.</summary>
public class CADLoaderTests
{
    private static readonly string Plan = Path.Combine(AppContext.BaseDirectory, "data", "plan.dxf");

    private static (string Output, int ExitCode) Run(params string[] args)
    {
        // The loader's path comes from the "CADLoaderExe" assembly metadata item; Single throws if
        // the build sets it never or more than once.
        var exe = typeof(CADLoaderTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "CADLoaderExe").Value;
        using var p = new Process();
        p.StartInfo.FileName = "mono";
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.ArgumentList.Add(exe);
        foreach (var a in args) p.StartInfo.ArgumentList.Add(a);
        p.Start();
        // Read all of stdout before WaitForExit: waiting first can block on a full output pipe and
        // never return.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (output, p.ExitCode);
    }

    [Fact]
    public void Layer_ListsEveryLayerInTableOrder()
    {
        // Layer gets a third argument like GetItems; the BadInput case with only "Layer" expects
        // no output at all.
        var (output, _) = Run(Plan, "Layer", " ");
        Assert.Equal("{\"Layers\":[\"0\",\"Walls\",\"Aux\",\"Empty\"]}", JObject.Parse(output).ToString(Formatting.None));
    }

    [Fact]
    public void GetItems_ConvertsTheChosenLayersWithYNegatedAndBounds()
    {
        var (output, _) = Run(Plan, "GetItems", "{\"Layers\":[\"0\",\"Walls\"]}");
        var json = JObject.Parse(output);
        Assert.Equal(
            "[{\"Type\":\"Line\",\"P1\":\"10.46,-20\",\"P2\":\"110,-20\"}," +
            "{\"Type\":\"Arc\",\"P1\":\"60,-50\",\"P2\":\"50,-60\",\"Radius\":10.0}," +
            "{\"Type\":\"Circle\",\"Center\":\"200,-100\",\"Radius\":5.0}," +
            "{\"Type\":\"Text\",\"Position\":\"5,-5\",\"Height\":2.5,\"Text\":\"Dock\"}," +
            // the polyline: a line, then a half circle (bulge 1)
            "{\"Type\":\"Line\",\"P1\":\"0,-100\",\"P2\":\"40,-100\"}," +
            "{\"Type\":\"Arc\",\"P1\":\"40,-100\",\"P2\":\"40,-140\",\"Radius\":20.0}," +
            // the block inserted at (300,50), scale 2, turned 90 degrees
            "{\"Type\":\"Line\",\"P1\":\"300,-50\",\"P2\":\"300,-70\"}," +
            "{\"Type\":\"Line\",\"P1\":\"300,-50\",\"P2\":\"280,-50\"}]",
            json["Items"].ToString(Formatting.None));
        // The bounds come from the converted points. MinX 0 is the polyline start, MaxX 300 is the
        // block, MinY -140 is the polyline arc's end and MaxY -5 is the text. The circle counts by
        // its centre, so MaxX is 200 and not 205.
        Assert.Equal(new[] { 0d, 300, -140, -5 }, new[] { "MinX", "MaxX", "MinY", "MaxY" }.Select(k => (double)json[k]));
    }

    [Theory]
    [InlineData("wrong argument count", "Layer")]
    [InlineData("missing file", "Layer", " ")]
    [InlineData("unreadable file", "Layer", " ")]
    [InlineData("JSON without Layers", "GetItems", "{\"Names\":[\"0\"]}")]
    public void BadInput_PrintsNothing(string useCase, params string[] args)
    {
        var file = Plan;
        if (useCase == "missing file") file = Path.Combine(AppContext.BaseDirectory, "data", "missing.dxf");
        // The test assembly itself is an existing file that is not DXF.
        if (useCase == "unreadable file") file = typeof(CADLoaderTests).Assembly.Location;
        var (output, exitCode) = Run(args.Prepend(file).ToArray());
        // Bad input shows only as empty output; the exit code stays 0, so callers cannot tell
        // failure by it.
        Assert.Equal("", output);
        Assert.Equal(0, exitCode);
    }

    [Fact]
    public void GetItems_LeavesOutUnchosenLayersAndShortLines()
    {
        // Only Walls: the layer-0 circle and text, the Aux line and the block's layer-0 line are
        // absent though the block sits on Walls, and the 1.5 x 1 line on Walls is dropped.
        var (output, _) = Run(Plan, "GetItems", "{\"Layers\":[\"Walls\"]}");
        Assert.Equal(
            "[{\"Type\":\"Line\",\"P1\":\"10.46,-20\",\"P2\":\"110,-20\"}," +
            "{\"Type\":\"Arc\",\"P1\":\"60,-50\",\"P2\":\"50,-60\",\"Radius\":10.0}," +
            "{\"Type\":\"Line\",\"P1\":\"0,-100\",\"P2\":\"40,-100\"}," +
            "{\"Type\":\"Arc\",\"P1\":\"40,-100\",\"P2\":\"40,-140\",\"Radius\":20.0}," +
            "{\"Type\":\"Line\",\"P1\":\"300,-50\",\"P2\":\"280,-50\"}]",
            JObject.Parse(output)["Items"].ToString(Formatting.None));
    }
}
