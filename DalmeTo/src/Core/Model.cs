using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DalmeTo.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtoBuf;

namespace DalmeTo
{
    /// <summary>
    /// The kernel's map and settings: one instance (Instance) filled by Global.CreateMapFunc. The
    /// shell builds its own instance to send the settings (GetMapAsyncReturnInfo.Model), so only
    /// the flags cross JSON and protobuf, with the tags of Test/API.cs.
    /// </summary>
    [ProtoContract]
    [JsonObject(MemberSerialization.OptIn)]
    public class Model : IDisposable
    {
        public static Model Instance { get; } = new Model();

        [ProtoMember(1), JsonProperty] public bool EnableResPoint { get; set; }
        [ProtoMember(2), JsonProperty] public bool MapIsReady { get; set; }
        [ProtoMember(3), JsonProperty] public bool EnableFlowControl { get; set; }
        [ProtoMember(4), JsonProperty] public double CollisionAreaSize { get; set; }
        [ProtoMember(5), JsonProperty] public bool PocketLineReady { get; set; }
        [ProtoMember(6), JsonProperty] public bool EnableCollisionArea { get; set; }
        [ProtoMember(7), JsonProperty] public bool EnablePush { get; set; }
        [ProtoMember(8), JsonProperty] public bool CollisionOnlyByPlan { get; set; }
        /// <summary>
        /// Real metres per map unit, as the shell sends it (its default 0.01). 1 until a map is
        /// loaded.
        /// </summary>
        [ProtoMember(9), JsonProperty] public double Scale { get; set; } = 1;
        [ProtoMember(10), JsonProperty] public int NavigateCount { get; set; }
        [ProtoMember(11), JsonProperty] public int NavigateFailedCount { get; set; }
        [ProtoMember(12), JsonProperty] public string NavigatefFailedAgv { get; set; } = "";
        [ProtoMember(13), JsonProperty] public bool DontRoutingTest { get; set; }
        [ProtoMember(14), JsonProperty] public bool UseHardwareAcc { get; set; }
        [ProtoMember(15), JsonProperty] public bool EnablePocketLine { get; set; }
        [ProtoMember(16), JsonProperty] public bool EnableSameDirectionRatio { get; set; }
        /// <summary>
        /// Writes every shell call and answer to the log file (Program.LogInfoFactory).
        /// </summary>
        public bool EnableLog { get; set; }

        public List<IAgv> Agvs { get; set; } = new List<IAgv>();
        public List<IStation> Stations { get; set; } = new List<IStation>();
        public List<IPath> Paths { get; set; } = new List<IPath>();
        /// <summary>Vehicles, stations and paths together, looked up by ID.</summary>
        public List<IItem> Items { get; set; } = new List<IItem>();
        public List<INetwork> Networks { get; set; } = new List<INetwork>();
        public List<IAgvType> AgvTypes { get; set; } = new List<IAgvType>();
        public List<ICargoAreaInfo> CargoAreaInfos { get; set; } = new List<ICargoAreaInfo>();
        public List<ICargoInfo> CargoInfos { get; set; } = new List<ICargoInfo>();
        public List<IContainerInfo> ContainerInfos { get; set; } = new List<IContainerInfo>();
        /// <summary>Every task created through CreateTask, kept after it ends (QueryTaskGlobal).</summary>
        public List<ISTask> Tasks { get; set; } = new List<ISTask>();
        public List<IControlArea> ControlAreas { get; set; } = new List<IControlArea>();
        /// <summary>Area locks of vehicles' footprints and driven routes.</summary>
        public SmartArray<IAreaLockCollection> AreaLockCollections { get; set; } = new SmartArray<IAreaLockCollection>();
        /// <summary>Area locks of routes planned ahead (not yet issued).</summary>
        public SmartArray<IAreaLockCollection> VirtualAreaLockCollections { get; set; } = new SmartArray<IAreaLockCollection>();

        /// <summary>
        /// Drops the map (Program.Dispose before a Reload): vehicles stop their loops and every
        /// list is emptied. The settings stay.
        /// </summary>
        public void Dispose()
        {
            foreach (var agv in Agvs.ToList())
                agv?.Dispose();
            Agvs.Clear();
            Stations.Clear();
            Paths.Clear();
            Items.Clear();
            Networks.Clear();
            AgvTypes.Clear();
            CargoAreaInfos.Clear();
            CargoInfos.Clear();
            ContainerInfos.Clear();
            Tasks.Clear();
            ControlAreas.Clear();
            AreaLockCollections.Clear();
            VirtualAreaLockCollections.Clear();
            PocketLineReady = false;
        }
    }

    public static class ModelHelper
    {
        public static IAgv GetAgv(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return Model.Instance.Agvs.FirstOrDefault(x => x?.Name == name);
        }

        public static IStation GetStation(string mark)
        {
            if (string.IsNullOrEmpty(mark)) return null;
            return Model.Instance.Stations.FirstOrDefault(x => x?.Mark == mark);
        }

        /// <summary>
        /// The station's index in Model.Instance.Stations (its CurrentIdx), -1 for none.
        /// </summary>
        public static int GetCurrentIndex(IStation station)
        {
            if (station == null) return -1;
            return Model.Instance.Stations.IndexOf(station);
        }

        public static double ManhattanDist(Point p1, Point p2) => Math.Abs(p1.X - p2.X) + Math.Abs(p1.Y - p2.Y);

        /// <summary>
        /// Reads the cargo areas the shell writes (CommandRunHelper.GetCargoAreas): each
        /// {Name, Bound "x,y,w,h", Position "x,y", Radian, ChangeRadian, Children}, a child being a
        /// cargo {Name, Quanlity} or a container {Name, Quanlity, Children}. Names are looked up in
        /// the map's cargo area, cargo and container infos.
        /// </summary>
        public static SmartArray<CargoArea> ParseCargoAreas(JArray array)
        {
            var result = new SmartArray<CargoArea>();
            if (array == null) return result;
            foreach (var token in array.OfType<JObject>())
            {
                var name = token["Name"]?.ToString();
                var area = new CargoArea
                {
                    Info = Model.Instance.CargoAreaInfos.FirstOrDefault(x => x.Name == name) as CargoAreaInfo ?? new CargoAreaInfo { Name = name },
                    Radian = token["Radian"]?.ToObject<double>() ?? 0,
                    ChangeRadian = token["ChangeRadian"]?.ToObject<double>() ?? 0,
                };
                if (TryParseNumbers(token["Position"]?.ToString(), 2, out var p))
                {
                    area.Position = new Point(p[0], p[1]);
                    area.PositionS = new SPoint(area.Position);
                }
                if (TryParseNumbers(token["Bound"]?.ToString(), 4, out var b))
                {
                    area.Bound = new Rect(b[0], b[1], b[2], b[3]);
                    area.BoundS = new SRect { X = b[0], Y = b[1], Width = b[2], Height = b[3] };
                }
                ParseChildren(token["Children"] as JArray, area, area.Children);
                result.Add(area);
            }
            return result;
        }

        static void ParseChildren(JArray children, IContainer parent, SmartArray<IChild> into)
        {
            if (children == null) return;
            foreach (var child in children.OfType<JObject>())
            {
                var name = child["Name"]?.ToString();
                var quanlity = child["Quanlity"]?.ToObject<double>() ?? 0;
                if (child["Children"] is JArray grand)
                {
                    var container = new Container
                    {
                        Info = Model.Instance.ContainerInfos.FirstOrDefault(x => x.Name == name),
                        Quanlity = quanlity,
                        ParentContainer = parent,
                        Children = new SmartArray<IChild>()
                    };
                    ParseChildren(grand, container, container.Children);
                    into.Add(container);
                }
                else
                    into.Add(new Cargo { Info = Model.Instance.CargoInfos.FirstOrDefault(x => x.Name == name), Quanlity = quanlity, ParentContainer = parent });
            }
        }

        /// <summary>
        /// Reads count numbers separated by commas, semicolons or blanks (invariant culture).
        /// </summary>
        static bool TryParseNumbers(string text, int count, out double[] values)
        {
            values = null;
            if (string.IsNullOrWhiteSpace(text)) return false;
            var parts = text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != count) return false;
            values = new double[count];
            for (int i = 0; i < count; i++)
                if (!double.TryParse(parts[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out values[i]))
                    return false;
            return true;
        }
    }
}
