/*
 * Links this program to an external algorithm process through JSON-RPC over two local named pipes.
 * StartRPCServer stops any earlier process and links, waits until the old server link has cleared
 * ServerRPC, then either adopts a running process with the same name or starts a new one. It then
 * hosts the "ServerFunc" pipe, whose calls are answered by a ServerFunc instance, and connects to
 * the "ClientFunc" pipe to get an IClientFunc proxy. Through ServerFunc the external side pulls
 * the whole map as one JSON snapshot, reads single properties by reflection, and pushes routes,
 * progress, new tasks, finished tasks and wait states, each applied to the Agv found by its name.
 * The extension methods at the top turn cargo, containers and cargo areas into nested JSON that
 * the snapshot embeds as strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Items;
using BradeZo.Model.Interface;
using BradeZo.Model.Navigation;
using BradeZo.Model.TaskInfo;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using StreamJsonRpc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using static BradeZo.Model.CommandRunHelper;
using Task = System.Threading.Tasks.Task;

namespace BradeZo.Model
{
    /// <summary>
    /// Static and never instantiated: the pipes, the RPC objects, the proxy and the process handle
    /// are static, so the program holds at most one algorithm link at a time.
    /// </summary>
    public static class CommandRunHelper
    {
        /// <summary>
        /// Public mutable flag. GetMapAsync clears it when a map upload starts and sets it just
        /// before the snapshot is serialized. Nothing here resets it afterwards, so it reads true
        /// from the end of one upload until the next upload begins.
        /// </summary>
        public static bool ExCallMap = false;
        /// <summary>
        /// Gives a flat two-property object, Name taken from cargo.Info and Quanlity. It has no
        /// Children property, which is how a reader can tell a cargo leaf from a container.
        /// cargo.Info must not be null.
        /// </summary>
        public static JObject GetCargoJObject(this ICargo cargo)
        {
            var jo = new JObject();
            jo.Add(new JProperty("Name", cargo.Info.Name));
            jo.Add(new JProperty("Quanlity", cargo.Quanlity));
            return jo;
        }
        /// <summary>
        /// Recursive: each ICargo child becomes a leaf object and each IContainer child recurses.
        /// For example, container A holding cargo B and container C that holds cargo D gives
        /// {Name:A, Children:[{Name:B}, {Name:C, Children:[{Name:D}]}]}. Children of any other type
        /// are left out. Containment must form a tree, because a container that reaches itself
        /// would recurse without end.
        /// </summary>
        public static JObject GetContainerJObject(this IContainer container)
        {
            var jo = new JObject();
            jo.Add(new JProperty("Name", container.Info.Name));
            jo.Add(new JProperty("Quanlity", container.Quanlity));
            var jaChild = new JArray();
            foreach (var child in container.Children)
            {
                // The cargo test runs first, so an object that implements both interfaces is
                // written as a leaf and its children are not visited.
                if (child is ICargo cargo)
                {
                    var joCargo = GetCargoJObject(cargo);
                    jaChild.Add(joCargo);
                }
                else if (child is IContainer childContainer)
                {
                    var joContainer = GetContainerJObject(childContainer);
                    jaChild.Add(joContainer);
                }
            }
            // Children is written even when it is empty ([]), so every container object has it.
            jo.Add(new JProperty("Children", jaChild));
            return jo;
        }
        /// <summary>
        /// Gives one JSON object per area, in enumeration order. Each object holds the name, Bound
        /// and Position converted to strings, both radian values, and the direct children. Those
        /// children are written the same way GetContainerJObject writes them, cargo first. An empty
        /// area set gives []. GetMapAsync calls ToString on the result and embeds it as a string
        /// field for each Agv and station.
        /// </summary>
        public static JArray GetCargoAreas(this RouteHelper.SmartArray<ICargoArea> cargoAreas)
        {
            var jaAreas = new JArray();
            foreach (var area in cargoAreas)
            {
                var joArea = new JObject();
                joArea.Add(new JProperty("Name", area.Name));
                // Bound and Position go out as strings made by convertToString, not as nested JSON
                // objects.
                joArea.Add(new JProperty("Bound", area.Bound.convertToString()));
                joArea.Add(new JProperty("Position", area.Position.convertToString()));
                joArea.Add(new JProperty("Radian", area.Radian));
                joArea.Add(new JProperty("ChangeRadian", area.ChangeRadian));
                var jaChildren = new JArray();
                foreach (var child in area.Children)
                {
                    // As in GetContainerJObject, the ICargo test comes first, and children of any
                    // other type are skipped.
                    if (child is ICargo cargo)
                    {
                        var joCargo = GetCargoJObject(cargo);
                        jaChildren.Add(joCargo);
                    }
                    else if (child is IContainer container)
                    {
                        var joContainer = GetContainerJObject(container);
                        jaChildren.Add(joContainer);
                    }
                }
                joArea.Add(new JProperty("Children", jaChildren));
                jaAreas.Add(joArea);
            }
            return jaAreas;
        }
        /// <summary>
        /// Only forwards to CargoSize.Serialize, so a size can be written with the same
        /// extension-call style as the other helpers.
        /// </summary>
        public static JObject GetCargoSize(this Items.CargoSize size)
        {
            return size.Serialize();
        }
        /// <summary>
        /// 调用服务端的RPC协议
        /// </summary>
        public static JsonRpc ServerRPC { get; set; }

        /// <summary>
        /// 服务端调用客户端
        /// </summary>
        public static JsonRpc ClientRPC { get; set; }

        /// <summary>
        /// 客户端提供的实际对象
        /// </summary>
        public static IClientFunc ClientRPCObj { get; set; }

        /// <summary>
        /// 客户端准备的算法子进程
        /// </summary>
        public static Process ExProcess { get; set; }

        /// <summary>
        /// 初始化算法计算库
        /// </summary>
        /// <param name="dir">算法执行路径</param>
        public static void StartRPCServer(string dir)
        {
            // This process list is taken before anything is killed. It is used only to find other
            // instances of the algorithm executable.
            var exprocesss = Process.GetProcesses();
            // Any exception raised while killing or disposing is swallowed. The statements after
            // the throwing one in this block are then skipped, and the method goes on to the wait
            // loop.
            try
            {
                //如果算法库已经加载，那么则结束，不能用SLog(会造成InitSLog死循环)
                if (ExProcess != null)
                {
                    // The clean-up below runs only when a process handle is already held, that is,
                    // when this method has run before.
                    ExProcess.Kill();
                    // Matches by executable name without extension, ignoring case. For example,
                    // dir "D:\alg\Solver.exe" matches a running process named "solver" or
                    // "SOLVER".
                    var processs = exprocesss.Where(x => x.ProcessName.ToLower() == Path.GetFileNameWithoutExtension(dir).ToLower()).ToList();
                    if (processs.Count > 0)
                    {
                        foreach (var process in processs)
                        {
                            //结束所有的算法库进程
                            process.Kill();
                        }
                    }
                    // Disposing the server link ends its Completion. The pipe task started on an
                    // earlier call then sets ServerRPC to null, which the wait loop below depends
                    // on. ClientRPCObj is cleared so that no call goes through the old proxy.
                    ServerRPC?.Dispose();
                    ClientRPC?.Dispose();
                    ClientRPCObj = null;
                }
            }
            catch
            {

            }
            // Blocks the calling thread until ServerRPC is null, checking once per second. On a
            // first start ServerRPC was never set, so the loop exits at once. On a restart the
            // loop returns only after the old server connection has completed.
            Task.Run(async () =>
            {
                while (true)
                {
                    if (ServerRPC == null)
                    {
                        break;
                    }
                    await Task.Delay(1000);
                }
            }).GetAwaiter().GetResult();
            // A fresh process list, taken after the kills. If a process with the executable's name
            // is still found, it is adopted and only the pipes are set up again.
            exprocesss = Process.GetProcesses();
            ExProcess = exprocesss.Where(x => x.ProcessName.ToLower() == Path.GetFileNameWithoutExtension(dir).ToLower()).FirstOrDefault();
            if (ExProcess == null)
            {
                try
                {
                    // UseShellExecute must be false to redirect the standard streams.
                    // CreateNoWindow keeps the console hidden.
                    Process p = new Process();
                    p.StartInfo.FileName = dir;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardInput = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                    // Asynchronous reading keeps draining stdout and stderr. No OutputDataReceived
                    // or ErrorDataReceived handler is attached here, so the lines are read and
                    // dropped.
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    // AutoFlush sends anything written to the child's stdin immediately instead of
                    // holding it in a buffer.
                    p.StandardInput.AutoFlush = true;
                    ExProcess = p;
                    // Runs in the background and is not awaited. StartRPCServer returns before the
                    // external process connects, and ServerRPC stays null until it does.
                    Task.Run(async () =>
                    {
                        // Up to the system maximum number of instances may share the "ServerFunc"
                        // name, so a new server pipe can be created before an older one is gone.
                        // This task accepts exactly one connection, then serves it until it ends.
                        NamedPipeServerStream stream = new NamedPipeServerStream("ServerFunc", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                        await stream.WaitForConnectionAsync();
                        // Attach starts listening at once and sends each incoming request to the
                        // matching public method of a new ServerFunc. The using block disposes the
                        // link when it completes.
                        using (var rpc = JsonRpc.Attach(stream, new ServerFunc()))
                        {
                            ServerRPC = rpc;
                            // Completion finishes when the pipe closes or the link is disposed.
                            // ServerRPC is then reset, which releases the wait loop of a later
                            // restart.
                            await rpc.Completion;
                            ServerRPC = null;
                        }
                    });
                    Task.Run(async () =>
                    {
                        // Connects as a client to a pipe named "ClientFunc" on the local machine
                        // ("."). ConnectAsync has no timeout here, so it waits until the external
                        // process creates that pipe.
                        NamedPipeClientStream streamClient = new NamedPipeClientStream(".", "ClientFunc", PipeDirection.InOut, PipeOptions.Asynchronous);
                        await streamClient.ConnectAsync();
                        ClientRPC = JsonRpc.Attach(streamClient);
                        // The proxy turns each IClientFunc call into a JSON-RPC request over
                        // ClientRPC. Until this line runs, both ClientRPC and ClientRPCObj are
                        // null.
                        ClientRPCObj = ClientRPC.Attach<IClientFunc>();
                    });
                    // Shown once the pipe tasks are queued, not once they connect. Exceptions
                    // thrown inside those tasks do not reach the catch below, which covers only
                    // the process start and other synchronous steps.
                    MessageBox.Show("外部算法可执行程序启动成功");
                }
                catch
                {
                    MessageBox.Show("外部算法可执行程序启动失败");
                }
            }
            else
            {
                // Adopted-process branch: the same two pipe tasks as above, without starting a new
                // process.
                try
                {
                    Task.Run(async () =>
                    {
                        NamedPipeServerStream stream = new NamedPipeServerStream("ServerFunc", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                        await stream.WaitForConnectionAsync();
                        using (var rpc = JsonRpc.Attach(stream, new ServerFunc()))
                        {
                            ServerRPC = rpc;
                            await rpc.Completion;
                            ServerRPC = null;
                        }
                    });
                    Task.Run(async () =>
                    {
                        NamedPipeClientStream streamClient = new NamedPipeClientStream(".", "ClientFunc", PipeDirection.InOut, PipeOptions.Asynchronous);
                        await streamClient.ConnectAsync();
                        ClientRPC = JsonRpc.Attach(streamClient);
                        ClientRPCObj = ClientRPC.Attach<IClientFunc>();
                    });
                    MessageBox.Show("外部算法可执行程序启动成功");
                }
                catch
                {
                    MessageBox.Show("外部算法可执行程序启动失败");
                }
            }
        }

        /// <summary>
        /// The object that answers the external process's calls. Each public async method is a
        /// JSON-RPC entry point. Each method contains no await, so its work runs synchronously and
        /// the returned task is already complete. The static ...Inner twins hold that work and can
        /// also be called directly. Most of them look up the Agv by name through API.GetAgv. Some
        /// skip the message when the name is unknown and others assume it exists, as noted on each.
        /// </summary>
        public class ServerFunc : DalmeTo.Program.IServerFunc
        {
            /// <summary>
            /// 上传地图
            /// </summary>
            public async Task<string> GetMapAsync()
            {
                // Cleared before the snapshot is built and set again only just before
                // serialization.
                ExCallMap = false;
                //不能再声明时对Info赋值，会导致静态字段中线程栈数据引用丢失
                DalmeTo.Global.GetMapAsyncReturnInfo info = new DalmeTo.Global.GetMapAsyncReturnInfo();
                // Map-wide switches and scale are copied from the Global singleton one field at a
                // time.
                info.Model = new DalmeTo.Model();
                info.Model.CollisionAreaSize = Global.Instance.CollisionAreaSize;
                info.Model.EnableCollisionArea = Global.Instance.EnableCollisionArea;
                info.Model.EnablePush = Global.Instance.EnablePush;
                info.Model.CollisionOnlyByPlan = Global.Instance.CollisionOnlyByPlan;
                info.Model.Scale = Global.Instance.Scale;
                info.Model.DontRoutingTest = Global.Instance.DontRoutingTest;
                info.Model.UseHardwareAcc = Global.Instance.UseHardwareAcc;
                info.Model.EnablePocketLine = Global.Instance.EnablePocketLine;
                info.Model.EnableSameDirectionRatio = Global.Instance.EnableSameDirectionRatio;
                info.Model.EnableResPoint = Global.Instance.EnableResPoint;
                info.Model.EnableFlowControl = Global.Instance.EnableFlowControl;
                // Each network goes out as its GUID in string form plus its floor number. Agvs,
                // stations and paths refer back to a network by that same string.
                info.Networks = new List<DalmeTo.Network>();
                Global.Instance.Networks.Foreach(network =>
                {
                    var NetworkInfo = new DalmeTo.Network
                    {
                        IDStr = network.GUID.ToString(),
                        WareHouseFloorNumber = network.WareHouseFloorNumber
                    };
                    info.Networks.Add(NetworkInfo);
                });
                // AGV type definitions are copied field by field. Agvs refer to them by Name
                // through AgvTypeName.
                info.AgvTypes = new List<DalmeTo.AgvType>();
                Global.Instance.AgvTypes.Foreach(agvType =>
                {
                    var agvtypeconv = new DalmeTo.AgvType
                    {
                        Name = agvType.Name,
                        Description = agvType.Description,
                        SupportRotate = agvType.SupportRotate,
                        SupportOffset = agvType.SupportOffset,
                        AnyAngleRotate = agvType.AnyAngleRotate,
                        AnyDirectionOffset = agvType.AnyDirectionOffset,
                        OneDirectionDev = agvType.OneDirectionDev,
                        SupportSwing = agvType.SupportSwing,
                        MaxTurnAngle = agvType.MaxTurnAngle,
                        FrontPBSLength = agvType.FrontPBSLength,
                        BackPBSLength = agvType.BackPBSLength,
                        Width = agvType.Width,
                        Height = agvType.Height,
                        SpeedGain = agvType.SpeedGain,
                        NavigateDepth = agvType.NavigateDepth,
                        MaxNavigateTime = agvType.MaxNavigateTime,
                        RotateOffsetH = agvType.RotateOffsetH,
                        RotateOffsetV = agvType.RotateOffsetV,
                        SensorOffsetH = agvType.SensorOffsetH,
                        SensorOffsetV = agvType.SensorOffsetV
                    };
                    info.AgvTypes.Add(agvtypeconv);
                });
                // Cargo-area definitions are copied with a fresh CargoSize. OwnerDot and
                // PositionCache are wrapped in SPoint so they serialize as points.
                info.CargoAreaInfos = new List<DalmeTo.CargoAreaInfo>();
                CargoInfoCollection.Instance.CargoAreaInfos.Foreach(cargoAreaInfo =>
                {
                    var cargoAreaInfoConv = new DalmeTo.CargoAreaInfo
                    {
                        Name = cargoAreaInfo.Name,
                        Size = new DalmeTo.CargoSize()
                        {
                            Height = cargoAreaInfo.Size.Height,
                            Width = cargoAreaInfo.Size.Width,
                            Length = cargoAreaInfo.Size.Length
                        },
                        UseRealSize = cargoAreaInfo.UseRealSize,
                        Angle = cargoAreaInfo.Angle,
                        SelfAngle = cargoAreaInfo.SelfAngle,
                        OwnerDotS = new DalmeTo.SPoint(cargoAreaInfo.OwnerDot),
                        PositionCacheS = new DalmeTo.SPoint(cargoAreaInfo.PositionCache),
                        DistanceCache = cargoAreaInfo.DistanceCache,
                        Distance = cargoAreaInfo.Distance,
                        AngleCache = cargoAreaInfo.AngleCache
                    };
                    info.CargoAreaInfos.Add(cargoAreaInfoConv);
                });
                // Cargo definitions: name, size, and the NotCalcAreaLock switch.
                info.CargoInfos = new List<DalmeTo.CargoInfo>();
                CargoInfoCollection.Instance.CargoInfos.Foreach(cargoInfo =>
                {
                    var cargoIndoConv = new DalmeTo.CargoInfo();
                    cargoIndoConv.Name = cargoInfo.Name;
                    cargoIndoConv.Size = new DalmeTo.CargoSize()
                    {
                        Height = cargoInfo.Size.Height,
                        Width = cargoInfo.Size.Width,
                        Length = cargoInfo.Size.Length
                    };
                    cargoIndoConv.NotCalcAreaLock = cargoInfo.NotCalcAreaLock;
                    info.CargoInfos.Add(cargoIndoConv);
                });
                // Container definitions carry only a name and a size.
                info.ContainerInfos = new List<DalmeTo.ContainerInfo>();
                CargoInfoCollection.Instance.ContainerInfos.Foreach(containerInfo =>
                {
                    var containerIndoConv = new DalmeTo.ContainerInfo();
                    containerIndoConv.Name = containerInfo.Name;
                    containerIndoConv.Size = new DalmeTo.CargoSize()
                    {
                        Height = containerInfo.Size.Height,
                        Width = containerInfo.Size.Width,
                        Length = containerInfo.Size.Length
                    };
                    info.ContainerInfos.Add(containerIndoConv);
                });
                info.Agvs = new List<DalmeTo.AgvStruct>();
                // Writes one flat record per Agv. It includes the position from the view's
                // KeyPoint and the network GUID as both a string and a Guid. The sensor and
                // rotation offsets require agv.View to be an AgvView.
                Global.Instance.Agvs.Foreach(agv =>
                {
                    var agvConv = new DalmeTo.AgvStruct();
                    agvConv.Name = agv.Name;
                    agvConv.IDStr = agv.ID.ToString();
                    agvConv.AgvOn = agv.API.On;
                    agvConv.MaxSegmentLength = agv.MaxSegmentLength;
                    agvConv.MaxSegmentRouteCount = agv.MaxSegmentRouteCount;
                    agvConv.NetworkGUIDStr = agv.Network.GUID.ToString();
                    agvConv.NavigateDepth = agv.NavigateDepth;
                    agvConv.MaxNavigateTime = agv.MaxNavigateTime;
                    agvConv.FirstNavigate = agv.FirstNavigate;
                    agvConv.UseViViRoute = agv.UseViViRoute;
                    agvConv.AdditionQuickNavigate = agv.AdditionQuickNavigate;
                    // Only the names of the supported station types are sent.
                    agvConv.SupportStationTypes = agv.SupportStationTypes.Select(x => x.Name).ToList();
                    agvConv.OnLine = agv.OnLine;
                    agvConv.CanBePush = agv.CanBePush;
                    agvConv.PositionS = new DalmeTo.SPoint(agv.View.KeyPoint);
                    agvConv.NetworkGUID = agv.Network.GUID;
                    agvConv.Width = agv.Width;
                    agvConv.Height = agv.Height;
                    agvConv.SpeedGain = agv.SpeedGain;
                    agvConv.RotateOffsetH = ((AgvView)agv.View).RotateOffsetH;
                    agvConv.RotateOffsetV = ((AgvView)agv.View).RotateOffsetV;
                    agvConv.SensorOffsetH = ((AgvView)agv.View).SensorOffsetH;
                    agvConv.SensorOffsetV = ((AgvView)agv.View).SensorOffsetV;
                    agvConv.Radian = agv.Radian;
                    agvConv.CargoPalletAngle = agv.CargoPalletAngle;
                    // The Agv's cargo areas are stored as JSON text inside a string field, so they
                    // are encoded twice in the final output.
                    agvConv.CargoAreasStrs = agv.CargoAreas.GetCargoAreas().ToString();
                    agvConv.CollisionRunAgvRatio = agv.CollisionRunAgvRatio;
                    agvConv.CollisionBlockAgvRatio = agv.CollisionBlockAgvRatio;
                    agvConv.SameDirectionRouteRatio = agv.SameDirectionRouteRatio;
                    agvConv.DiffDirectionRouteRatio = agv.DiffDirectionRouteRatio;
                    agvConv.CollisionRatio = agv.CollisionRatio;
                    agvConv.EmptyQuick = agv.EmptyQuick.Value;
                    agvConv.RenavigationIncreaseRatio = agv.RenavigationIncreaseRatio;
                    agvConv.AreaLockCalcDist = agv.AreaLockCalcDist;
                    agvConv.EnableShuttleCarMode = agv.EnableShuttleCarMode;
                    // The enum is converted by its number, so both GoToRule enums must use the
                    // same numbering.
                    agvConv.GoToRule = (DalmeTo.GoToRule)agv.GoToRule;
                    agvConv.OffsetRatio = agv.OffsetRatio;
                    agvConv.RotateRatio = agv.RotateRatio;
                    agvConv.WorkAngleChangedRatio = agv.WorkAngleChangedRatio;
                    agvConv.EnablePalletRotateWithDetect = agv.EnablePalletRotateWithDetect;
                    agvConv.TryFrontRun = agv.TryFrontRun;
                    agvConv.ForceUseShortest = agv.ForceUseShortest;
                    agvConv.SupportRotate = agv.SupportRotate;
                    agvConv.SupportOffset = agv.SupportOffset;
                    agvConv.OneDirectionDev = agv.OneDirectionDev;
                    agvConv.SupportSwing = agv.SupportSwing;
                    agvConv.BlockAutoBypass = agv.BlockAutoBypass;
                    agvConv.MaxTurnAngle = agv.MaxTurnAngle;
                    agvConv.AnyAngleRotate = agv.AnyAngleRotate;
                    agvConv.OnlyWithRotateRatio = agv.OnlyWithRotateRatio;
                    agvConv.AnyDirectionOffset = agv.AnyDirectionOffset;
                    // An Agv with no type gets an empty string rather than null.
                    agvConv.AgvTypeName = agv.AgvType == null ? "" : agv.AgvType.Name;
                    agvConv.ExtensionPBSAreaLockOnMoving = agv.ExtensionPBSAreaLockOnMoving;
                    agvConv.ExtensionPBSWidth_Front = agv.ExtensionPBSWidth_Front;
                    agvConv.ExtensionPBSLength_Front = agv.ExtensionPBSLength_Front;
                    agvConv.ExtensionPBSLength_Back = agv.ExtensionPBSLength_Back;
                    agvConv.ExtensionPBSWidth_Back = agv.ExtensionPBSWidth_Back;
                    agvConv.ExtensionPBSLength_Left = agv.ExtensionPBSLength_Left;
                    agvConv.ExtensionPBSWidth_Left = agv.ExtensionPBSWidth_Left;
                    agvConv.ExtensionPBSLength_Right = agv.ExtensionPBSLength_Right;
                    agvConv.ExtensionPBSWidth_Right = agv.ExtensionPBSWidth_Right;
                    agvConv.StepNavigation = agv.StepNavigation;
                    agvConv.AdvanceCalcRouteCount = agv.AdvanceCalcRouteCount;
                    agvConv.AdvanceCalcRouteDistance = agv.AdvanceCalcRouteDistance;
                    info.Agvs.Add(agvConv);
                });
                info.Stations = new List<DalmeTo.StationStruct>();
                Dictionary<IStation, ulong> dicStas = new Dictionary<IStation, ulong>();
                Dictionary<IPath, ulong> dicPaths = new Dictionary<IPath, ulong>();
                ulong idx = 0;
                // Only paths joined to at least two station infos are exported. They get indexes
                // 0, 1, 2, … in the order of Paths. For example, paths A (2 stations), B (1) and C
                // (3) give A=0 and C=1, and B is left out.
                foreach (var path in Global.Instance.Paths.Where(x => x.StationInfos.Count >= 2))
                {
                    dicPaths.Add(path, idx);
                    idx++;
                }
                // Station indexes restart at 0 and follow the order of Stations. The index is
                // stored both on the record and in dicStas, which the path section uses.
                // Dictionary.Add throws if a station appears twice.
                idx = 0;
                Global.Instance.Stations.Foreach(sta =>
                {
                    var staConv = new DalmeTo.StationStruct();
                    staConv.Mark = sta.Mark;
                    staConv.IDStr = sta.ID.ToString();
                    staConv.UIdx = idx;
                    dicStas.Add(sta, idx);
                    idx++;
                    staConv.StaEnable = sta.StaEnable;
                    staConv.NetworkGUIDStr = sta.Network.GUID.ToString();
                    staConv.RotateDirection = (DalmeTo.RotateDirectionEnum)sta.RotateDirection;
                    staConv.PositionS = new DalmeTo.SPoint(sta.Position);
                    staConv.Width = sta.Width;
                    staConv.Height = sta.Height;
                    staConv.CargoPalletAngle = sta.CargoPalletAngle;
                    staConv.CargoAreasStr = sta.CargoAreas.GetCargoAreas().ToString();
                    // StationTypeName stays null when the station has no type.
                    staConv.StationTypeName = sta.StationType?.Name;
                    staConv.EmptyQuick = sta.EmptyQuick.Value;
                    staConv.NeedAck = sta.NeedAck;
                    // The names of the Agvs allowed on this station, joined with commas.
                    staConv.AgvOnsStr = string.Join(",", sta.AgvOns.Select(x => x.Name));
                    staConv.WareHouseFloor = sta.WareHouseFloor;
                    staConv.WareHouseRow = sta.WareHouseRow;
                    staConv.WareHouseColumn = sta.WareHouseColumn;
                    staConv.PathInfosList = new List<DalmeTo.OnPathInfo>();
                    // Path links are kept only for paths that received an index above. Links to
                    // paths with fewer than two stations are dropped, so the station side and the
                    // path side of the snapshot stay consistent.
                    sta.PathInfos.Foreach((info) =>
                    {
                        ulong pathIdx;
                        if (!dicPaths.TryGetValue(info.Path, out pathIdx))
                            return;
                        var onPathInfoConv = new DalmeTo.OnPathInfo();
                        onPathInfoConv.PathID = info.Path.ID.ToString();
                        onPathInfoConv.RelationType = info.RelationType;
                        onPathInfoConv.UIdx = pathIdx;
                        staConv.PathInfosList.Add(onPathInfoConv);
                    });
                    info.Stations.Add(staConv);
                });
                info.Lines = new List<DalmeTo.LinePath>();
                info.Beziers = new List<DalmeTo.BezierPath>();
                info.Arcs = new List<DalmeTo.ArcPath>();
                // Uses the same filter as the indexing loop, so every path here has an entry in
                // dicPaths.
                foreach (var path in Global.Instance.Paths.Where(x => x.StationInfos.Count >= 2))
                {
                    // Mark1 and Mark2 are the marks of the first StartPoint and the first EndPoint
                    // station. Either is null when no such relation exists.
                    string mark1 = path.StationInfos.Where(x => x.RelationType == DalmeTo.RelationTypeEnum.StartPoint).FirstOrDefault()?.StationModel?.Mark;
                    string mark2 = path.StationInfos.Where(x => x.RelationType == DalmeTo.RelationTypeEnum.EndPoint).FirstOrDefault()?.StationModel?.Mark;
                    DalmeTo.PathStruct pathConv = null;
                    // Only LineView, BezierView and ArcView are handled. An exported path must be
                    // one of these for pathConv to be set before the shared fields below are
                    // written.
                    if (path is LineView)
                    {
                        var line = (LineView)path;
                        pathConv = new DalmeTo.LinePath();
                        ((DalmeTo.LinePath)pathConv).P1S = new DalmeTo.SPoint(line.P1);
                        ((DalmeTo.LinePath)pathConv).P2S = new DalmeTo.SPoint(line.P2);
                        pathConv.TypeStr = "Line";
                    }
                    else if (path is BezierView)
                    {
                        var bezier = (BezierView)path;
                        pathConv = new DalmeTo.BezierPath();
                        ((DalmeTo.BezierPath)pathConv).P1S = new DalmeTo.SPoint(bezier.P1);
                        ((DalmeTo.BezierPath)pathConv).P2S = new DalmeTo.SPoint(bezier.P2);
                        ((DalmeTo.BezierPath)pathConv).C1S = new DalmeTo.SPoint(bezier.C1);
                        ((DalmeTo.BezierPath)pathConv).C2S = new DalmeTo.SPoint(bezier.C2);
                        pathConv.TypeStr = "Bezier";
                    }
                    else if (path is ArcView)
                    {
                        var arc = (ArcView)path;
                        pathConv = new DalmeTo.ArcPath();
                        ((DalmeTo.ArcPath)pathConv).P1S = new DalmeTo.SPoint(arc.P1);
                        ((DalmeTo.ArcPath)pathConv).P2S = new DalmeTo.SPoint(arc.P2);
                        pathConv.TypeStr = "Arc";
                        ((DalmeTo.ArcPath)pathConv).Radius = arc.Radius;
                        ((DalmeTo.ArcPath)pathConv).CenterS = new DalmeTo.SPoint(arc.Center);
                        ((DalmeTo.ArcPath)pathConv).P1Angle = arc.P1Angle;
                        ((DalmeTo.ArcPath)pathConv).P2Angle = arc.P2Angle;
                    }
                    // Shared path fields. Network, rotate direction, speed and addition ratio come
                    // from path.Model, which must implement both IItem and IPathModel.
                    pathConv.IDStr = path.ID.ToString();
                    pathConv.UIdx = dicPaths[path];
                    pathConv.Mark1 = mark1;
                    pathConv.Mark2 = mark2;
                    pathConv.NetworkGUIDStr = ((IItem)path.Model).Network.GUID.ToString();
                    pathConv.IsVirtual = path.IsVirtual;
                    pathConv.StartPointRadian = path.StartPointRadian;
                    pathConv.EndPointRadian = path.EndPointRadian;
                    pathConv.PathLength = path.PathLength;
                    pathConv.Direction = (DalmeTo.DirectionEnum)path.Direction;
                    pathConv.RouteEnable = path.RouteEnable;
                    // Again converted by the enum's number.
                    pathConv.RotateDirection = (DalmeTo.RotateDirectionEnum)((IPathModel)path.Model).RotateDirection;
                    pathConv.AgvSpeed = ((IPathModel)path.Model).AgvSpeed;
                    pathConv.PathAdditionRatio = ((IPathModel)path.Model).PathAdditionRatio;
                    pathConv.AgvOnsStr = string.Join(",", path.AgvOns.Select(x => x.Name));
                    int i = 0;
                    pathConv.StationInfosList = new List<DalmeTo.WithStationInfo>();
                    // Each station link records the station's ID and its index from dicStas. A
                    // path whose station is not in Stations raises KeyNotFoundException here.
                    path.StationInfos.Foreach((info) =>
                    {
                        var withStationInfoConv = new DalmeTo.WithStationInfo();
                        withStationInfoConv.StationStr = info.StationModel.ID.ToString();
                        withStationInfoConv.UIdx = dicStas[info.StationModel];
                        withStationInfoConv.RelationTypeInt = (int)info.RelationType;
                        pathConv.StationInfosList.Add(withStationInfoConv);
                        i++;
                    });
                    // Forbidden Agvs are joined by ID, while AgvOnsStr joins names.
                    pathConv.ForbiddenAgvsStr = string.Join(",", path.ForbiddenAgvs.Select(x => x.ID));
                    // The record goes into the list that matches its view type, the same test used
                    // to build it.
                    if (path is LineView)
                        info.Lines.Add((DalmeTo.LinePath)pathConv);
                    else if (path is BezierView)
                        info.Beziers.Add((DalmeTo.BezierPath)pathConv);
                    else if (path is ArcView)
                        info.Arcs.Add((DalmeTo.ArcPath)pathConv);
                }
                info.ControlAreas = new List<DalmeTo.ControlArea>();
                // Control areas are copied field by field. Their type is converted by the enum's
                // number.
                Global.Instance.ControlAreas.Foreach(controlAreas =>
                {
                    var controlAreasConv = new DalmeTo.ControlArea();
                    controlAreasConv.Name = controlAreas.Name;
                    controlAreasConv.ControlType = (DalmeTo.ControlAreaTypeEnum)controlAreas.ControlType;
                    controlAreasConv.CollisionPreventAgvMove = controlAreas.CollisionPreventAgvMove;
                    controlAreasConv.AutoLetCollisionAgvGoToParking = controlAreas.AutoLetCollisionAgvGoToParking;
                    controlAreasConv.AllowMultiPass = controlAreas.AllowMultiPass;
                    controlAreasConv.EnterWait = controlAreas.EnterWait;
                    controlAreasConv.CollisionMaxCapacity = controlAreas.CollisionMaxCapacity;
                    // A path goes by its view's ID, the ID the kernel knows it by (pathConv.IDStr above).
                    controlAreasConv.HitItemsStr = string.Join(",", controlAreas.HitItems.Where(x => x != null).Select(x => (x.View as IPath)?.ID ?? x.ID));
                    info.ControlAreas.Add(controlAreasConv);
                });

                //处理压缩库中的指针地址，这些地址指向了进程中的内存空间，预期外的数据，导致Json化会报以下错误[JsonSerializationException: Self referencing loop detected for property]
                ExCallMap = true;
                var s = Newtonsoft.Json.JsonConvert.SerializeObject(info);
                return s;
            }
            /**
             * 获取地图属性
             */
            public async Task<string> GetPropertiesAsync(string message)
            {
                // RPC entry point. The work runs synchronously in the static twin.
                return GetPropertiesAsyncInner(message);
            }
            /// <summary>
            /// Expects JSON with ID, TypeName and PName, and answers with JSON holding PName, the
            /// value as a string and the property's full type name. A null or empty message, an
            /// unknown type name, no matching object or no such property each give "". Invalid JSON
            /// throws when it is parsed. ID must be a valid Guid even for "Global", which does not
            /// use it.
            /// </summary>
            public static string GetPropertiesAsyncInner(string message)
            {
                if (message != null && message.Length > 0)
                {
                    var jo = JObject.Parse(message);
                    var info = Newtonsoft.Json.JsonConvert.DeserializeObject<DalmeTo.AccessHelper.GetPropertyInfo>(message);
                    if (info != null)
                    {
                        var ID = new Guid(info.ID);
                        var typeName = info.TypeName;
                        var pName = info.PName;
                        object obj = null;
                        // Picks the collection by the record type name from the snapshot. All four
                        // path record names search Paths, and "Global" returns the singleton
                        // itself.
                        if (typeName == "AgvStruct")
                            obj = Global.Instance.Agvs.Where(x => x.ID == ID).FirstOrDefault();
                        else if (typeName == "StationStruct")
                            obj = Global.Instance.Stations.Where(x => x.ID == ID).FirstOrDefault();
                        else if (typeName == "PathStruct" || typeName == "LinePath" || typeName == "BezierPath" || typeName == "ArcPath")
                            obj = Global.Instance.Paths.Where(x => x.ID == ID).FirstOrDefault();
                        else if (typeName == "Global")
                            obj = Global.Instance;
                        if (obj != null)
                        {
                            // Public instance and static properties are both found. The name is
                            // matched with exact case.
                            var pi = obj.GetType().GetProperty(pName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                            if (pi != null)
                            {
                                var value = pi.GetValue(obj);
                                var rObj = new DalmeTo.AccessHelper.GetPropertyReturnInfo();
                                rObj.PName = pName;
                                rObj.Value = value.convertToString();
                                rObj.TypeFullName = pi.PropertyType.FullName;
                                return Newtonsoft.Json.JsonConvert.SerializeObject(rObj);
                            }
                        }
                    }
                }
                return "";
            }
            /**
             * 获取缓存路径
             */
            public async Task GenerateNewRoute(string cacheRoute, string curRoute)
            {
                // RPC entry point. Both arguments are JSON text.
                GenerateNewRouteInner(cacheRoute, curRoute);
            }
            /// <summary>
            /// The cached route is applied first, then the current route. Both texts use the
            /// default JsonConvert mapping of RouteOutputStruct.
            /// </summary>
            public static void GenerateNewRouteInner(string cacheRoute, string curRoute)
            {
                var sosCacheRoute = JsonConvert.DeserializeObject<DalmeTo.RouteOutputStruct>(cacheRoute);
                SetCacheRouteInner(sosCacheRoute);
                var soCurRoute = JsonConvert.DeserializeObject<DalmeTo.RouteOutputStruct>(curRoute);
                SetCurRouteInner(soCurRoute);
            }
            /// <summary>
            /// Replaces the Agv's cached route. First every item of the old cache is removed from
            /// the target lists of its in and out stations' ResPoints. Then a Route is built for
            /// this Agv, linked to its task by UUID string and to the destination station by mark.
            /// Finally only the new last item is added to its out station's target list. An unknown
            /// Agv name changes nothing.
            /// </summary>
            public static void SetCacheRouteInner(DalmeTo.RouteOutputStruct cacheRoute)
            {
                var viviItem = MapAnalysisInfoHelper.ConvertToViViItem(cacheRoute);
                var agv = API.GetAgv(cacheRoute.AgvName);
                if (agv != null)
                {
                    if (agv.CacheRoute != null)
                    {
                        agv.CacheRoute?.Routes?.Foreach((routeItem) =>
                        {
                            routeItem.InStation.ResPoint.AsTargetRouteItemsRemove(routeItem);
                            routeItem.OutStation.ResPoint.AsTargetRouteItemsRemove(routeItem);
                        });
                    }
                    var route = new Route(viviItem, agv);
                    // Null when no task of the Agv has this UUID.
                    route.Task = agv.Tasks.Where(x => x.UUID.ToString() == cacheRoute.TaskID).FirstOrDefault();
                    route.TargetStation = API.GetStation(cacheRoute.DestMark);
                    int i = 0;
                    // Item IDs are copied by position, which assumes the built route keeps the
                    // order and count of the source items. The source must have at least as many
                    // items as the built route, or the index goes out of range.
                    foreach (var routeItem in route.Routes)
                    {
                        var source = cacheRoute.Routes[i];
                        // A non-empty IDStr wins and is parsed as a Guid. Otherwise the
                        // numeric-free ID field is taken as is. For example, IDStr "" falls back
                        // to source.ID.
                        routeItem.ID = string.IsNullOrEmpty(source.IDStr) ? source.ID : new Guid(source.IDStr);
                        i++;
                    }
                    agv.CacheRoute = route;
                    ((BradeZo.Items.Agv)agv).RefreshView();
                    // Only the final item is registered on its out station. This matches the
                    // removal in CallTaskFinishedAsyncInner, which removes only the last item.
                    var last = route?.Routes?.LastOrDefault();
                    last?.OutStation?.ResPoint.AsTargetRouteItemsAdd(last);
                }
            }
            /// <summary>
            /// Same build steps as SetCacheRouteInner, but for the current route. No station target
            /// lists are changed.
            /// </summary>
            public static void SetCurRouteInner(DalmeTo.RouteOutputStruct cacheRoute)
            {
                var viviItem = MapAnalysisInfoHelper.ConvertToViViItem(cacheRoute);
                var agv = API.GetAgv(cacheRoute.AgvName);
                if (agv != null)
                {
                    var route = new Route(viviItem, agv);
                    route.Task = agv.Tasks.Where(x => x.UUID.ToString() == cacheRoute.TaskID).FirstOrDefault();
                    route.TargetStation = API.GetStation(cacheRoute.DestMark);
                    int i = 0;
                    foreach (var routeItem in route.Routes)
                    {
                        var source = cacheRoute.Routes[i];
                        routeItem.ID = string.IsNullOrEmpty(source.IDStr) ? source.ID : new Guid(source.IDStr);
                        i++;
                    }
                    agv.CurRoute = route;
                    ((BradeZo.Items.Agv)agv).RefreshView();
                }
            }
            /// <summary>
            /// RPC entry point for a cached route sent as a single JSON message.
            /// </summary>
            public async Task SetCacheRouteAsync(string message)
            {
                SetCacheRouteAsyncInner(message);
            }
            /// <summary>
            /// Like SetCacheRouteInner, but the message is read by RouteOutputStruct.Deserialize
            /// from a JObject. Item IDs come straight from each source item's ID, with no IDStr
            /// fallback. Station bookkeeping is the same: all old items are removed and the new
            /// last item is added.
            /// </summary>
            public static void SetCacheRouteAsyncInner(string message)
            {
                var jo = JObject.Parse(message);
                DalmeTo.RouteOutputStruct output = new DalmeTo.RouteOutputStruct();
                output.Deserialize(jo);
                var mccOutput = MapAnalysisInfoHelper.ConvertToViViItem(output);
                var agv = API.GetAgv(output.AgvName);
                if (agv != null)
                {
                    if (agv.CacheRoute != null)
                    {
                        agv.CacheRoute?.Routes?.Foreach((routeItem) =>
                        {
                            routeItem.InStation.ResPoint.AsTargetRouteItemsRemove(routeItem);
                            routeItem.OutStation.ResPoint.AsTargetRouteItemsRemove(routeItem);
                        });
                    }
                    var route = new Route(mccOutput, agv);
                    route.Task = agv.Tasks.Where(x => x.UUID.ToString() == output.TaskID).FirstOrDefault();
                    route.TargetStation = API.GetStation(output.DestMark);
                    int i = 0;
                    foreach (var routeItem in route.Routes)
                    {
                        routeItem.ID = output.Routes[i].ID;
                        i++;
                    }
                    agv.CacheRoute = route;
                    ((BradeZo.Items.Agv)agv).RefreshView();
                    var last = route?.Routes?.LastOrDefault();
                    last?.OutStation?.ResPoint.AsTargetRouteItemsAdd(last);
                }
            }
            /// <summary>
            /// RPC entry point for a current route sent as a single JSON message.
            /// </summary>
            public async Task SetCurRouteAsync(string message)
            {
                SetCurRouteAsyncInner(message);
            }
            /// <summary>
            /// Current-route version of SetCacheRouteAsyncInner. Station target lists are left
            /// alone.
            /// </summary>
            public static void SetCurRouteAsyncInner(string message)
            {
                var jo = JObject.Parse(message);
                DalmeTo.RouteOutputStruct output = new DalmeTo.RouteOutputStruct();
                output.Deserialize(jo);
                var mccOutput = MapAnalysisInfoHelper.ConvertToViViItem(output);
                var agv = API.GetAgv(output.AgvName);
                if (agv != null)
                {
                    var route = new Route(mccOutput, agv);
                    route.Task = agv.Tasks.Where(x => x.UUID.ToString() == output.TaskID).FirstOrDefault();
                    route.TargetStation = API.GetStation(output.DestMark);
                    int i = 0;
                    foreach (var routeItem in route.Routes)
                    {
                        routeItem.ID = output.Routes[i].ID;
                        i++;
                    }
                    agv.CurRoute = route;
                    ((BradeZo.Items.Agv)agv).RefreshView();
                }
            }
            public async Task SetCurRouteItem(string message)
            {
            }
            /**
             * 调用来载入一段RouteItem，并且杀死前面的所有Route
             */
            public async Task CallEnterNewRouteItemAsync(string message)
            {
                CallEnterNewRouteItemAsyncInner(message);
            }
            /// <summary>
            /// Both route-item IDs in the message must be valid Guid strings. The Agv must exist
            /// and have a CurRoute, because neither is checked for null here. The current item is
            /// found in CurRoute by comparing ID strings, and is null when no item matches.
            /// </summary>
            public static void CallEnterNewRouteItemAsyncInner(string message)
            {
                DalmeTo.AccessHelper.EnterNewRouteInfo info = JsonConvert.DeserializeObject<DalmeTo.AccessHelper.EnterNewRouteInfo>(message);
                info.CurRouteItem.ID = new Guid(info.CurRouteItem.IDStr);
                info.LastRouteItem.ID = new Guid(info.LastRouteItem.IDStr);
                var agv = API.GetAgv(info.AgvName);
                agv.CurRouteItem = agv.CurRoute.Routes.Where(x => x.ID.ToString() == info.CurRouteItem.IDStr).FirstOrDefault();
                var task = agv.Tasks.Where(x => x.UUID.ToString() == info.TaskID).FirstOrDefault() as TaskEntity;
                if (task != null)
                {
                    // Progress is the finished items' share plus the current item's share scaled
                    // by RoutePercent. For example, 1 finished of 4 with RoutePercent 0.5 gives
                    // (0.25 + 0.25 × 0.5) × 100 = 37.5. With WaitableTaskCount 0 the result is not
                    // a finite number.
                    task.Percent = ((double)task.FinishedTaskItemCount / task.WaitableTaskCount + (1.0 / task.WaitableTaskCount) * info.RoutePercent) * 100;
                }
                if (agv.CurRouteItem != null)
                {
                    // Every item before the current one is marked completed, with UseRatio set to
                    // EndRatio. The loop stops at the first item that EqualsWithCloneFrom the
                    // current one, which is itself left unchanged.
                    foreach (var routeItem in agv.CurRoute.Routes)
                    {
                        if (routeItem.EqualsWithCloneFrom(agv.CurRouteItem))
                        {
                            break;
                        }
                        routeItem.UseRatio = routeItem.EndRatio;
                        routeItem.Completed = true;
                    }
                    ((BradeZo.Items.Agv)agv).EnterNewRouteItemTrigger(agv.CurRouteItem);
                }
            }

            /**
             * 调用来知道Route已经完成
             */
            public async Task CallRouteFinishedAsync(string message)
            {
                CallRouteFinishedAsyncInner(message);
            }
            /// <summary>
            /// Only raises the Agv's route-finished event. The Agv name must exist.
            /// </summary>
            public static void CallRouteFinishedAsyncInner(string message)
            {
                DalmeTo.AccessHelper.RouteFinishedInfo info = Newtonsoft.Json.JsonConvert.DeserializeObject<DalmeTo.AccessHelper.RouteFinishedInfo>(message);
                var agv = API.GetAgv(info.AgvName);
                ((BradeZo.Items.Agv)agv).RouteFinishedEventTrigger();
            }

            /**
             * 调用来知道Task已经完成
             */
            public async Task CallTaskFinishedAsync(string message)
            {
                CallTaskFinishedAsyncInner(message);
            }
            /// <summary>
            /// Sets the task to 100 percent when it is found. Removes the cached route's last item
            /// from its out station's target list, which undoes the addition made when the cache
            /// was set. Then raises route-finished and passes the task on, even when it is null.
            /// The Agv name must exist.
            /// </summary>
            public static void CallTaskFinishedAsyncInner(string message)
            {
                DalmeTo.AccessHelper.TaskFinishedInfo info = Newtonsoft.Json.JsonConvert.DeserializeObject<DalmeTo.AccessHelper.TaskFinishedInfo>(message);
                var agvName = info.AgvName;
                var agv = API.GetAgv(agvName);
                var taskid = info.TaskID;
                var task = ((Agv)agv).Tasks.Where(x => x.UUID.ToString() == taskid).FirstOrDefault();
                if (task != null)
                    task.Percent = 100;
                var lastRouteItem = agv.CacheRoute?.Routes.LastOrDefault();
                lastRouteItem?.OutStation?.ResPoint.AsTargetRouteItemsRemove(lastRouteItem);
                ((Agv)agv).RouteFinishedEventTrigger();
                ((Agv)agv).TaskFinishedIn(task);
            }

            /**
             * 调用客户端来创建任务
             */
            public async Task CallCreateTaskFromClientAsync(string message)
            {
                // RPC entry point. The work runs synchronously in the static twin.
                CallCreateTaskFromClientAsyncInner(message);
            }
            /// <summary>
            /// Repeating a message with the same id creates nothing, because a task with that UUID
            /// is found. Unknown Agv names are ignored. id must be a valid Guid string.
            /// </summary>
            public static void CallCreateTaskFromClientAsyncInner(string message)
            {
                DalmeTo.AccessHelper.CreateTaskInfo info = Newtonsoft.Json.JsonConvert.DeserializeObject<DalmeTo.AccessHelper.CreateTaskInfo>(message);
                var agvName = info.agv;
                var agv = API.GetAgv(agvName);
                var taskInfo = info.TaskInfo;
                var uuid = new Guid(info.id);
                if (agv != null)
                {
                    if (!agv.Tasks.Where(x => x.UUID == uuid).Any())
                    {
                        string dest = info.dest;
                        var goToRule = (Agv.AgvAPI.GoToRule)info.goToRule;
                        var returnobj = agv.GoTo(dest, null, null, taskInfo);  //这里一定要跑reload函数，否则table不会修改
                        // The new task takes the caller's UUID, so later messages that name this
                        // TaskID find it.
                        returnobj.Entity.UUID = uuid;
                        ((Agv)agv).RefreshView();
                        // The log's start point is the mark at the Agv's current location, or
                        // empty when it has none.
                        var start = agv.Location?.OnMarkPoint?.MarkPointValueMirror;
                        SLogHelper.SLogCreate($"创建导航任务 Agv:{agv.Name}, 起点:{start}, 终点:{dest}", SLogTypeEnum.Info, SLogSourceEnum.Task);
                    }
                }
            }

            /**
             * 调用客户端声明拥塞信息，只有调用拥塞之后重跑路径才会生效
             */
            public async Task CallWaitingChangedAsync(string message)
            {
                // RPC entry point. The work runs synchronously in the static twin.
                CallWaitingChangedAsyncInner(message);
            }
            /// <summary>
            /// Copies the waiting state and the real traffic-jam time onto the Agv. A non-empty
            /// Reason is JSON that is parsed into a BlockReason and stored on the Agv. Reason must
            /// not be null. Unknown Agv names are ignored.
            /// </summary>
            public static void CallWaitingChangedAsyncInner(string message)
            {
                DalmeTo.AccessHelper.WaitingChangedInfo info = Newtonsoft.Json.JsonConvert.DeserializeObject<DalmeTo.AccessHelper.WaitingChangedInfo>(message);
                var agvName = info.AgvName;
                var agv = API.GetAgv(agvName);
                if (agv != null)
                {
                    agv.Waiting = info.Waiting;
                    agv.TrafficJamTimeReal = info.TrafficJamTimeReal;
                    if (info.Reason.ToString() != "")
                    {
                        JObject reason = JObject.Parse(info.Reason);
                        RouteHelper.BlockReason br = new RouteHelper.BlockReason();
                        br.Deserialize(agv, reason);
                        ((Agv)agv).CurrentBlockReason = br;
                    }
                    ((Agv)agv).RefreshView();
                }
            }

            /**
             * 内核告知AGV的路线状态（规划后或导航失败时），只有等待状态在此生效
             */
            public async Task CallRouteInfoChanged(string message)
            {
                // RPC entry point. The work runs synchronously in the static twin.
                CallRouteInfoChangedInner(message);
            }
            /// <summary>
            /// Of StatusChangedInfo only AgvName and Waiting are read. Unknown Agv names are
            /// ignored.
            /// </summary>
            public static void CallRouteInfoChangedInner(string message)
            {
                DalmeTo.Program.StatusChangedInfo info = Newtonsoft.Json.JsonConvert.DeserializeObject<DalmeTo.Program.StatusChangedInfo>(message);
                var agv = API.GetAgv(info.AgvName);
                if (agv != null)
                {
                    agv.Waiting = info.Waiting;
                    ((Agv)agv).RefreshView();
                }
            }
        }

        /// <summary>
        /// ClientRPC.Attach turns this interface into the proxy held in ClientRPCObj. Each call is
        /// sent as a JSON-RPC request over the "ClientFunc" pipe to the external process. The two
        /// QueryTask overloads differ only by parameter type, string name versus Guid.
        /// </summary>
        public interface IClientFunc
        {
            /**
             * 刷新
             */
            Task Reload();
            /**
            * 创建任务
            */
            Task CreateTask(string message);

            /**
             * 改变Agv方向
             */
            Task ChangeAgvOn(string agv, Point position);

            /**
             * 进入新的字段
             * 返回：Route状态
             */
            Task<string> EnterNewRouteItem(string agvName, string mark);

            /**
             * 杀死一个agv的所有Route
             */
            Task<bool> KillAllRoute(string agvName);

            /******接口类

             * 首行：功能描述
             * 第2-n行：参数说明（如有）

             *增加Agv实例 msg = {"position":"100,500","width":"100","height":"100","charging":"","supportStationType":"LoadStation"} 
             *Agv单字段：position 实例初始位置 整型|浮点型 ；width 宽度 整型|浮点型 ； height 高度 ；charging 是否充电标记 bool ； supportStationType 支持站点类型 List<string> json数组类型
             */
            Task<bool> AddAgv(string message);

            /**
             * 改变属性值
             * Item单字段：name 属性名；value 属性值；typeName ITem实际类型；guid 实例ID

             *  设置属性值 msg = {"name":"name","value":"192","typeName":"StationStruct","guid":"P..."}
             *字段：name 属性名 ；value 属性值  ；typeName ITem实际类型 ；guid 实例ID
             */
            Task<bool> SetItemProperty(string message);

            /**
             * 通过Agv的名字查询Task
             */
            Task<string> QueryTask(string agvName);

            /**
             * 通过TaskID查询Task
             */
            Task<string> QueryTask(Guid taskID);

            /**
             *  全局查询Task
             */
            Task<string> QueryTaskGlobal(string taskID);

            /**
              * 杀死一个Agv的所有Tasks
              */
            Task<bool> KillAgvAllTasks(string agvName);

            /**
             * 杀死一个Agv的指定Task
             */
            Task<bool> KillAgvTaskByID(string agvName, Guid taskID);

            /**
             * 杀死地图中的Task
             */
            Task<bool> KillTaskByID(Guid taskID);

            /**
              * 货物状态改变
              */
            Task<bool> CargoChanged(string message);
        }
    }
}
