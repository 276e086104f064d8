using System.Globalization;
using System.Windows;
using DalmeTo;
using DalmeTo.Core;
using Xunit;
using static DalmeTo.Tests.RoutingTests;

namespace DalmeTo.Tests;

/// <summary>
/// The map as the shell's GetMapAsync writes it (data/shellmap.json): the shell's default Scale 0.01
/// (metres per map unit), positions in map units, vehicle sizes in metres. A square 1-1-1 (0,0) -
/// 1-2-1 (1000,0) - 2-2-1 (1000,1000) - 2-1-1 (0,1000); vehicle "14" on 1-1-1, so on the paths
/// 1-1-1_1-2-1 and 2-1-1_1-1-1 (AgvOnsStr: names), forbidden on 1-1-1_1-2-1 (ForbiddenAgvsStr:
/// IDs); the control area "C区" covers 2-2-1 and the path 1-2-1_2-2-1 (HitItemsStr: IDs).
/// </summary>
public class ShellMapTests : IDisposable
{
    readonly ShellSide shell = new() { Map = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "shellmap.json")) };
    readonly Program.ClientFunc client = new();

    public ShellMapTests() => shell.Join();
    public void Dispose() => shell.Leave();

    static IStation Sta(string mark) => ModelHelper.GetStation(mark);
    static IPath PathOf(string name) => Model.Instance.Paths.Single(x => x.DefaultName == name);
    static IAgv Agv14 => ModelHelper.GetAgv("14");

    [Fact]
    public void CreateMap_KeepsScaleForbiddenVehiclePathVehiclesAndControlArea()
    {
        Assert.Equal(0.01, Model.Instance.Scale);
        Assert.Equal(new Point(1000, 1000), Sta("2-2-1").Position);
        Assert.Equal((40, 60), (Math.Round(Agv14.Width.ToPixelSize()), Math.Round(Agv14.Length.ToPixelSize())));
        Assert.Equal(new[] { Agv14 }, PathOf("1-1-1_1-2-1").ForbiddenAgvs);
        Assert.Equal(new[] { Agv14 }, PathOf("2-1-1_1-1-1").AgvOns);
        Assert.Empty(PathOf("1-2-1_2-2-1").AgvOns);
        var area = Model.Instance.ControlAreas.Single();
        Assert.Equal(new IItem[] { Sta("2-2-1"), PathOf("1-2-1_2-2-1") }, area.HitItems.OrderBy(x => x is IPath));
        Assert.Same(area, Sta("2-2-1").ControlAreas.Single());
        Assert.Empty(Sta("1-2-1").ControlAreas);
    }

    [Fact]
    public async Task ChangeAgvOn_DraggedVehiclesMapPointLandsItOnTheStation()
    {
        await client.ChangeAgvOn("14", new Point(1002, 997));
        Assert.Equal("2-2-1", Agv14.AgvOn);
        Assert.Equal(new Point(1000, 1000), Agv14.Position);
    }

    [Fact]
    public async Task CreateTask_RoutesAroundThePathTheVehicleIsForbidden()
    {
        var id = Guid.NewGuid();
        await client.CreateTask(TaskJson("14", "1-2-1", id));
        Assert.Equal(new[] { "1-1-1", "2-1-1", "2-2-1", "1-2-1" }, Marks(await shell.Next("GenerateNewRoute", Of(id))));
    }

    /// <summary>The shell writes property values in the invariant culture (CoreHelper.convertToString).</summary>
    [Fact]
    public void GetProperty_ReadsTheShellsValuesInTheInvariantCulture()
    {
        shell.AgvProperties["Scale"] = "0.01";
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(0.01, AccessHelper.GetProperty<double>(nameof(Model.Scale)));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
