using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json.Linq;
using BradeZo.Modules.BlankItem;
using static BradeZo.Model.Global;

namespace BradeZo.Modules.Solar
{
    /// <summary>
    /// 切轨状态
    /// </summary>
    public class RailCutting : IRailCutting
    {
        public string Name { get; set; } = "";

        public override string ToString() => Name;

        public JObject Serialize()
        {
            return new JObject(new JProperty(nameof(Name), Name));
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // When the key is absent, Name keeps its current value.
            if (jobj[nameof(Name)] != null) Name = jobj[nameof(Name)].ToString();
        }
    }

    /// <summary>
    /// 一个变换：平移或旋转
    /// </summary>
    public abstract class RailTrans
    {
        public abstract JObject Serialize();

        public static RailTrans FromJson(JObject jobj)
        {
            // The presence of "Radian" marks a rotation; anything else is read as a translation. X
            // and Y must be present in both cases.
            if (jobj["Radian"] != null)
                return new RotateTrans { Center = new Point(jobj["X"].ToObject<double>(), jobj["Y"].ToObject<double>()), Radian = jobj["Radian"].ToObject<double>() };
            return new VectorTrans { Vector = new Vector(jobj["X"].ToObject<double>(), jobj["Y"].ToObject<double>()) };
        }
    }

    /// <summary>
    /// 平移（像素）
    /// </summary>
    public class VectorTrans : RailTrans
    {
        public Vector Vector { get; set; }

        public override JObject Serialize()
        {
            // The keys must stay in step with FromJson. X and Y are shared, and only RotateTrans
            // may write "Radian".
            return new JObject(new JProperty("X", Vector.X), new JProperty("Y", Vector.Y));
        }
    }

    /// <summary>
    /// 绕Center（相对中心的像素坐标）旋转Radian
    /// </summary>
    public class RotateTrans : RailTrans
    {
        public Point Center { get; set; }
        public double Radian { get; set; }

        public override JObject Serialize()
        {
            return new JObject(new JProperty("X", Center.X), new JProperty("Y", Center.Y), new JProperty("Radian", Radian));
        }
    }

    /// <summary>
    /// 按顺序执行的变换
    /// </summary>
    public class Transforms
    {
        public List<RailTrans> Trans { get; set; } = new List<RailTrans>();

        public void Foreach(Action<RailTrans> action)
        {
            // The loop runs over a snapshot, so the action may change Trans without breaking it;
            // such changes do not affect the current pass.
            foreach (var trans in Trans.ToList())
                action(trans);
        }
    }

    /// <summary>
    /// 一条轨道在某个切轨状态下的位姿
    /// </summary>
    public class RailCuttingPosition : DalmeTo.ISerialize
    {
        public RailCuttingPosition()
        {
        }

        public RailCuttingPosition(RailCutting cutting)
        {
            // Only the name is copied; Trans starts empty.
            Name = cutting.Name;
        }

        public string Name { get; set; } = "";
        public Transforms Trans { get; set; } = new Transforms();

        public JObject Serialize()
        {
            // The array keeps Trans order. Order matters because transforms apply in sequence:
            // rotating then translating differs from translating then rotating.
            return new JObject(new JProperty(nameof(Name), Name), new JProperty(nameof(Trans), new JArray(Trans.Trans.Select(x => x.Serialize()))));
        }

        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj[nameof(Name)] != null) Name = jobj[nameof(Name)].ToString();
            // The list is cleared first, so reading replaces the transforms instead of appending
            // to them. Array entries that are not objects are skipped.
            Trans.Trans.Clear();
            if (jobj[nameof(Trans)] is JArray jarr)
                Trans.Trans.AddRange(jarr.OfType<JObject>().Select(RailTrans.FromJson));
        }
    }

    /// <summary>
    /// 复合轨类型：若干轨道和切轨状态；作为空白元素的子对象类型
    /// </summary>
    public class RailType : IRailType
    {
        public string Name { get; set; } = "";
        public SafeListObserverable<ITrack> Tracks { get; set; } = new SafeListObserverable<ITrack>();
        public SafeListObserverable<RailCutting> Cuttings { get; set; } = new SafeListObserverable<RailCutting>();

        public override string ToString() => Name;

        /// <summary>
        /// 以本类型新建一条复合轨，轨道从类型复制
        /// </summary>
        public IBlankChild Factory(Point center)
        {
            // Each rail gets a new ID. The tracks are cloned so that editing a rail's tracks
            // leaves the type unchanged; Cuttings stay on the type.
            var rail = new Rail { ID = Guid.NewGuid(), Type = this, Position = center };
            Tracks.Foreach(track =>
            {
                var clone = track.Clone();
                // The clone keeps the source Parent, so it is replaced here with the new rail.
                clone.Parent = rail;
                rail.Tracks.Add(clone);
            });
            return rail;
        }

        public JObject Serialize()
        {
            var jobj = new JObject();
            jobj.Add(new JProperty(nameof(Name), Name));
            var tracks = new JArray();
            Tracks.Foreach(x => tracks.Add(x.Serialize()));
            jobj.Add(new JProperty(nameof(Tracks), tracks));
            var cuttings = new JArray();
            Cuttings.Foreach(x => cuttings.Add(x.Serialize()));
            jobj.Add(new JProperty(nameof(Cuttings), cuttings));
            return jobj;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj[nameof(Name)] != null) Name = jobj[nameof(Name)].ToString();
            // Track.Deserialize looks up TrackTypes, so TrackTypes must be read before this.
            // Tracks loaded here keep Parent unset.
            Tracks.Clear();
            if (jobj[nameof(Tracks)] is JArray tracks)
            {
                foreach (var item in tracks.OfType<JObject>())
                {
                    var track = new Track();
                    track.Deserialize(this, item);
                    Tracks.Add(track);
                }
            }
            Cuttings.Clear();
            if (jobj[nameof(Cuttings)] is JArray cuttings)
            {
                foreach (var item in cuttings.OfType<JObject>())
                {
                    var cutting = new RailCutting();
                    cutting.Deserialize(this, item);
                    Cuttings.Add(cutting);
                }
            }
        }
    }

    /// <summary>
    /// 项目中定义的复合轨类型；即是空白元素可绑定的子对象类型（Global.BlankTypes）
    /// </summary>
    public class RailTypes : IDisposable, DalmeTo.ISerialize
    {
        /// <summary>
        /// Single shared instance.
        /// </summary>
        public static RailTypes Instance { get; } = new RailTypes();

        public SafeListObserverable<IRailType> Types { get; set; } = new SafeListObserverable<IRailType>();

        /// <summary>
        /// Registers the rail types as the blank items' child types. Types are filled by
        /// Deserialize and emptied by Dispose; Init also runs after a project has been read.
        /// </summary>
        public void Init()
        {
            // BlankTypes holds this same list object, so later Clear and Add on Types show through
            // without another Init. This holds as long as the Types property is not replaced.
            Model.Global.Instance.BlankTypes = Types;
        }

        public void Dispose()
        {
            // Clearing keeps the list object, so the reference held by BlankTypes stays valid.
            Types.Clear();
        }

        public JObject Serialize()
        {
            var jarr = new JArray();
            Types.Foreach(x => jarr.Add(x.Serialize()));
            return new JObject(new JProperty(nameof(Types), jarr));
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // The list is cleared before the check, so a null jobj or a missing Types key leaves
            // it empty.
            Types.Clear();
            if (jobj?[nameof(Types)] is not JArray jarr) return;
            foreach (var item in jarr.OfType<JObject>())
            {
                // Every entry becomes a RailType; no type field is read.
                var type = new RailType();
                type.Deserialize(this, item);
                Types.Add(type);
            }
        }
    }
}
