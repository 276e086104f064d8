/*
 * Checks the scheduling kernel against one fixed hand-made map: loading, path shapes, vehicle
 * placement, item edits, cargo changes, task queries, property polling and routing. Every test
 * gets a new class instance, whose constructor clears the process-wide kernel state and loads the
 * map again. Dispose clears it again afterwards. Because the Model, collection and matrix
 * singletons are shared, tests cannot run side by side, which is why parallel execution is turned
 * off for the whole assembly.
 */
using System.Windows;
using DalmeTo;
using DalmeTo.Core;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalmeTo.Tests;

/// <summary>
/// The kernel's jobs on the hand-made map data/map.json: 1-1-1 (0,0) - 1-2-1 (100,0) - 1-3-1 (200,0)
/// - 1-4-1 (300,0) - 1-5-1 (400,0) in a row, 2-2-1 (100,100) hanging off 1-2-1 and 2-4-1 (300,100)
/// off 1-4-1 by a Bezier, 3-1-1 (150,-100) - 3-2-1 (150,100) crossing the row (no station there)
/// and joined to 2-2-1; vehicle "14" on 1-1-1, "16" on 3-1-1; 1-3-1 has the cargo area "托盘位".
/// </summary>
public class KernelTests : IDisposable
{
    /// <summary>
    /// The file is read once per process and shared by all tests; SetItemProperty also reuses the
    /// raw text to build a station message that carries a real ID.
    /// </summary>
    static readonly string MapJson = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "map.json"));
    readonly Program.ClientFunc client = new();

    /// <summary>
    /// Program.Dispose runs before the load so that state left by an earlier test cannot add to the
    /// counts asserted below.
    /// </summary>
    public KernelTests()
    {
        Program.Dispose();
        Global.CreateMapFunc(MapJson);
    }

    public void Dispose() => Program.Dispose();

    static IStation Sta(string mark) => ModelHelper.GetStation(mark);
    /// <summary>
    /// The cast to AgvStruct throws if the named item is any other IAgv type, which keeps the
    /// concrete fields reachable.
    /// </summary>
    static AgvStruct Agv(string name) => (AgvStruct)ModelHelper.GetAgv(name);

    [Fact]
    public void LoadMap_ResolvesStationsPathsVehiclesAndPockets()
    {
        Assert.True(Model.Instance.MapIsReady);
        Assert.Equal(9, Model.Instance.Stations.Count);
        Assert.Equal(8, Model.Instance.Paths.Count);
        Assert.Equal(19, Model.Instance.Items.Count);
        var b = Sta("1-2-1");
        // The names are sorted because the relation order is not fixed. 3-1-1_3-2-1 crosses the
        // row at x = 150 without a station, so it adds no neighbour here.
        Assert.Equal(new[] { "1-1-1", "1-3-1", "2-2-1" }, b.RelationStations.Select(x => x.Mark).OrderBy(x => x));
        // 100 is the length of one row step, the same gap as 1-1-1 (0,0) to 1-2-1 (100,0).
        Assert.Equal(100, MapAnalysisInfo.Instance[0, 1]);
        // The mark is split into row, column and floor, and the floor stays a string.
        Assert.Equal((1, 2, "1"), (b.WareHouseRow, b.WareHouseColumn, b.WareHouseFloor));
        // Four dead ends (1-1-1, 3-1-1, 1-5-1, 2-4-1) make pockets; 1-2-1 > 1-3-1 > 1-4-1 joins two
        // junctions through a station with two paths: a passageway.
        Assert.Equal(4, PocketLinesCollection.Instance.Collections.Count);
        // Single fails if the analysis finds zero or several passageways, so the count is checked
        // as well.
        var passage = (IPassageWays)PassageWaysCollection.Instance.Collections.Single();
        Assert.Contains(Sta("1-3-1"), passage.OrderStations);
        var agv = Agv("14");
        Assert.Same(Sta("1-1-1"), agv.Location.OnStation);
        Assert.Contains(agv, Sta("1-1-1").AgvOns);
        Assert.Equal("T1", agv.AgvType.Name);
        Assert.Equal("托盘位", Sta("1-3-1").CargoAreas.Single().Info.Name);
    }

    /// <summary>The passage ways singleton is a passage ways collection holding the map's passageway.</summary>
    [Fact]
    public void PassageWaysCollection_InstanceHoldsTheMapsPassageway()
    {
        // Typed as object so that IsType checks the exact runtime type of the singleton, not just
        // assignability.
        object instance = PassageWaysCollection.Instance;
        IPassageWays passage = Assert.IsType<PassageWaysCollection>(instance).Collections.Single();
        // The gates are sorted because which end becomes Gate1 is not fixed.
        Assert.Equal(new[] { "1-2-1", "1-4-1" }, new[] { passage.Gate1.Mark, passage.Gate2.Mark }.OrderBy(x => x));
    }

    [Fact]
    public void Bezier_PathShapeRunsFromStartToEnd()
    {
        // The map holds exactly one Bezier path, the one from 1-4-1 to 2-4-1.
        var bezier = Model.Instance.Paths.OfType<BezierPath>().Single();
        // Parameter 0 returns the start point, which must equal 1-4-1's position.
        Assert.True(bezier.GetPosAndTangent(Sta("1-4-1").Position, 0f, out var start, out _));
        Assert.True(bezier.GetPosAndTangent(Sta("1-4-1").Position, 0.5f, out var mid, out var tangent));
        Assert.Equal(new Point(300, 0), start);
        Assert.Equal(330, mid.X, 3);
        Assert.Equal(50, mid.Y, 3);
        // At the midpoint the tangent is π/2, checked to three decimals like the coordinates
        // above.
        Assert.Equal(Math.PI / 2, tangent, 3);
    }

    /// <summary>A straight path is left along the heading it was entered on.</summary>
    [Fact]
    public void OnPathInfo_LineIsLeftAlongItsEntryHeading()
    {
        var line = Model.Instance.Paths.OfType<LinePath>().First();
        // Same relation means the line is run in its own direction, so the exit heading must equal
        // the entry heading.
        var along = new OnPathInfo(line, RelationTypeEnum.Same);
        Assert.Equal(along.InAngle, along.OutAngle, 3);
    }

    /// <summary>An insert before the removals' delayed compaction has run keeps every item.</summary>
    [Fact]
    public void SmartArray_InsertAfterRemovals_KeepsEveryItem()
    {
        var items = new SmartArray<string>();
        foreach (var item in new[] { "a", "b", "c", "d" })
            items.Add(item);
        items.Remove("a");
        items.Remove("b");
        // Inserting at 0 after the two front removals must land before "c", with no removed slot
        // still in between.
        items.Insert(0, "x");
        Assert.Equal(new[] { "x", "c", "d" }, items);
    }

    /// <summary>
    /// Null entries are skipped, and Single requires exactly one bound lock collection per vehicle.
    /// </summary>
    static IAreaLockCollection Footprint(IAgv agv) => Model.Instance.AreaLockCollections.Single(x => x != null && x.Agv == agv && x.IsAgvBound);

    [Fact]
    public async Task ChangeAgvOn_ByPointAndByMark_MovesVehicleAndItsLocks()
    {
        var agv = Agv("14");
        var oldFootprint = Footprint(agv);
        // (202,3) is about 3.6 units from 1-3-1 (200,0), inside the five-unit reach, so the
        // vehicle snaps to the station's exact position.
        await client.ChangeAgvOn("14", new Point(202, 3));
        Assert.Equal("1-3-1", agv.AgvOn);
        Assert.Equal(new Point(200, 0), agv.Position);
        Assert.DoesNotContain(agv, Sta("1-1-1").AgvOns);
        Assert.Contains(agv, Sta("1-3-1").AgvOns);
        // The resource lock moves with the vehicle: the new station holds it and the old one
        // releases it.
        Assert.Same(agv, Sta("1-3-1").ResPoint.LockAgv);
        Assert.Null(Sta("1-1-1").ResPoint.LockAgv);
        Assert.NotEqual(oldFootprint.Bound, Footprint(agv).Bound);

        // The static overload places the vehicle by mark instead of by point.
        await Program.ClientFunc.ChangeAgvOnStatic("14", "2-2-1");
        Assert.Same(Sta("2-2-1"), agv.Location.OnStation);
        Assert.DoesNotContain(agv, Sta("1-3-1").AgvOns);
    }

    /// <summary>
    /// 4.9 units from 1-2-1 is accepted. At 5.1 units the move is refused and the vehicle stays on
    /// 1-1-1, where the reloaded map put it.
    /// </summary>
    [Theory]
    [InlineData(100, 4.9, "1-2-1")]
    [InlineData(100, 5.1, "1-1-1")]
    public async Task ChangeAgvOn_TakesAStationWithinFiveUnitsOnly(double x, double y, string expected)
    {
        await client.ChangeAgvOn("14", new Point(x, y));
        Assert.Equal(expected, Agv("14").AgvOn);
    }

    [Fact]
    public async Task AddAgv_PlacesNewVehicleOnItsStation()
    {
        // The fresh GUID keeps the new vehicle from clashing with a loaded item. The network ID
        // comes from the loaded map, and CargoAreasStrs is itself a JSON string.
        var json = new JObject
        {
            ["Name"] = "20", ["IDStr"] = Guid.NewGuid().ToString(), ["NetworkGUIDStr"] = Model.Instance.Networks[0].ID.ToString(),
            ["AgvTypeName"] = "T1", ["AgvOn"] = "1-5-1", ["PositionS"] = new JObject { ["X"] = 400, ["Y"] = 0 }, ["CargoAreasStrs"] = "[]",
        };
        Assert.True(await client.AddAgv(json.ToString()));
        var agv = Agv("20");
        Assert.Contains(agv, Model.Instance.Items);
        Assert.Equal("T1", agv.AgvType.Name);
        Assert.Contains(agv, Sta("1-5-1").AgvOns);
        // The new vehicle must also be reachable by ID through the item lookup, not just by name.
        Assert.Same(agv, Program.GetItem(Program.TransferItemPropertyTypeEnum.Agv, agv.ID));
    }

    [Fact]
    public async Task SetItemProperty_CopiesSentPropertiesOntoStation()
    {
        // Copying the station's own JSON keeps its IDStr, so the update resolves to the loaded
        // 2-2-1.
        var sent = (JObject)JObject.Parse(MapJson)["Stations"]!.First(x => (string)x["Mark"]! == "2-2-1");
        sent["StaEnable"] = false;
        sent["PositionS"] = new JObject { ["X"] = 110, ["Y"] = 90 };
        Assert.True(await client.SetItemProperty(sent.ToString()));
        var station = Sta("2-2-1");
        Assert.False(station.StaEnable);
        Assert.Equal(new Point(110, 90), station.Position);
        // A message whose ID matches no item reports false.
        Assert.False(await client.SetItemProperty(new JObject { ["IDStr"] = Guid.NewGuid().ToString() }.ToString()));
    }

    /// <summary>
    /// Every change targets the one area on 1-3-1. Quantity defaults to 0 for container and clear
    /// changes.
    /// </summary>
    static string Cargo(AccessHelper.ChangeTypeEnum type, AccessHelper.ChangeCargoTypeEnum change, double quanlity = 0) => new JObject
    {
        ["ChangeType"] = (int)type, ["ChangeCargoType"] = (int)change, ["OwnerID"] = Sta("1-3-1").ID.ToString(), ["CargoAreaName"] = "托盘位",
        ["CargoName"] = "箱子", ["ContainerName"] = "料箱", ["Quanlity"] = quanlity,
    }.ToString();

    static List<IChild> AreaChildren() => Sta("1-3-1").CargoAreas.Single().GetAllChildren();

    /// <summary>
    /// Trace: 2 + 3 merges into one cargo of 5, then 5 − 1 = 4. Asking for 10 removes the cargo and
    /// returns false, and clearing the now empty area also returns false. Adding 4 and reducing
    /// exactly 4 succeeds and empties the area.
    /// </summary>
    [Fact]
    public async Task CargoChanged_AddReduceClearCargo()
    {
        var cargo = AccessHelper.ChangeTypeEnum.Cargo;
        Assert.True(await client.CargoChanged(Cargo(cargo, AccessHelper.ChangeCargoTypeEnum.Add, 2)));
        Assert.True(await client.CargoChanged(Cargo(cargo, AccessHelper.ChangeCargoTypeEnum.Add, 3)));
        Assert.Equal(5, ((ICargo)AreaChildren().Single()).Quanlity);
        Assert.True(await client.CargoChanged(Cargo(cargo, AccessHelper.ChangeCargoTypeEnum.Reduce, 1)));
        Assert.Equal(4, ((ICargo)AreaChildren().Single()).Quanlity);
        // Reducing more than there is removes the cargo and reports the shortage.
        Assert.False(await client.CargoChanged(Cargo(cargo, AccessHelper.ChangeCargoTypeEnum.Reduce, 10)));
        Assert.Empty(AreaChildren());
        Assert.False(await client.CargoChanged(Cargo(cargo, AccessHelper.ChangeCargoTypeEnum.Clear)));
        Assert.True(await client.CargoChanged(Cargo(cargo, AccessHelper.ChangeCargoTypeEnum.Add, 4)));
        Assert.True(await client.CargoChanged(Cargo(cargo, AccessHelper.ChangeCargoTypeEnum.Reduce, 4)));
        Assert.Empty(AreaChildren());
    }

    /// <summary>
    /// A second add still leaves a single Container child, and one reduce empties the area. A
    /// reduce on the empty area fails, while clear after an add succeeds.
    /// </summary>
    [Fact]
    public async Task CargoChanged_ContainerAddReduceClear()
    {
        var container = AccessHelper.ChangeTypeEnum.Container;
        Assert.True(await client.CargoChanged(Cargo(container, AccessHelper.ChangeCargoTypeEnum.Add)));
        Assert.True(await client.CargoChanged(Cargo(container, AccessHelper.ChangeCargoTypeEnum.Add)));
        Assert.IsType<Container>(AreaChildren().Single());
        Assert.False(CargoHelper.IsEmpty(Sta("1-3-1")));
        Assert.True(await client.CargoChanged(Cargo(container, AccessHelper.ChangeCargoTypeEnum.Reduce)));
        Assert.Empty(AreaChildren());
        Assert.False(await client.CargoChanged(Cargo(container, AccessHelper.ChangeCargoTypeEnum.Reduce)));
        Assert.True(await client.CargoChanged(Cargo(container, AccessHelper.ChangeCargoTypeEnum.Add)));
        Assert.True(await client.CargoChanged(Cargo(container, AccessHelper.ChangeCargoTypeEnum.Clear)));
        Assert.Empty(AreaChildren());
    }

    [Fact]
    public async Task QueryTask_ByVehicleAndById()
    {
        // A vehicle with no task yields an empty string, not JSON.
        Assert.Equal("", await client.QueryTask("14"));
        var task = new STask { ID = Guid.NewGuid(), ToMark = "1-5-1", WithAgv = Agv("14"), BlockReason = new BlockReason { Suppose = Suppose.CaseBypassStation } };
        Agv("14").Tasks.Add(task);
        var byName = JObject.Parse(await client.QueryTask("14"));
        Assert.Equal(task.ID, (Guid)byName["ID"]!);
        Assert.Equal("14", (string)byName["WithAgv"]!);
        // The block reason is written as its display text rather than the enum name, and WithAgv
        // is written as the vehicle's name.
        Assert.Equal("避让站点", (string)byName["BlockReason"]!);
        Assert.Equal("1-5-1", (string)JObject.Parse(await client.QueryTask(task.ID))["ToMark"]!);
        Assert.Equal("", await client.QueryTask(Guid.NewGuid()));
    }

    [Fact]
    public async Task VehicleProperties_ArePolledFromTheItemAsNullables()
    {
        var agv = Agv("16");
        // The handler answers only MaxSegmentLength, typed System.Double. For any other name it
        // returns null, which GetProperty passes on as a null nullable.
        agv.GetPropertiesAsyncEvent += (_, e) =>
        {
            var name = (string)JObject.Parse(e.Message)["PName"]!;
            return name == "MaxSegmentLength" ? new JObject { ["PName"] = name, ["Value"] = "12.5", ["TypeFullName"] = "System.Double" }.ToString() : null;
        };
        Assert.Equal(12.5, AccessHelper.GetProperty<double?>(agv, "MaxSegmentLength"));
        Assert.Null(AccessHelper.GetProperty<int?>(agv, "NavigateDepth"));
        // The item's own field is set asynchronously, so the test polls for up to 40 × 100 ms.
        for (int i = 0; i < 40 && agv.MaxSegmentLength != 12.5; i++) await Task.Delay(100);
        Assert.Equal(12.5, agv.MaxSegmentLength);
    }

    [Fact]
    public async Task Navigate_FindsTheRouteAlongTheRow()
    {
        var agv = Agv("14");
        var runtimes = new RunTimeInfoCollection();
        RunTimeInfoHelper.Add<IAgv>(runtimes, agv);
        // The runtime collection holds only vehicle 14. The start and end are the matrix indices
        // of the two stations.
        var vivi = await Navigate.Route(runtimes, new List<string>(), new List<string>(), MapAnalysisInfo.Instance,
            ModelHelper.GetCurrentIndex(Sta("1-1-1")), ModelHelper.GetCurrentIndex(Sta("1-5-1")));
        Assert.NotNull(vivi);
        var route = new Route(vivi, agv);
        Assert.Equal(new[] { "1-1-1", "1-2-1", "1-3-1", "1-4-1", "1-5-1" }, route.Stations.Select(x => x.Mark));
        // 400 is four row steps of 100 units each.
        Assert.Equal(400, route.Distance);
    }
}
