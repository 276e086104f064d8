using System;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;

namespace BradeZo.Modules.Solar
{
    /// <summary>
    /// 轨道类型的公共部分
    /// </summary>
    public abstract class TrackType : ITrackType
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Deserialize replaces this with the saved ID so Track.TypeID still resolves. An entry
        /// saved without ID gets a fresh one on every load, and no track will find it.
        /// </summary>
        public Guid ID { get; set; } = Guid.NewGuid();

        string name = "";
        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged(nameof(Name)); }
        }

        TrackTypeEnum type;
        public TrackTypeEnum Type
        {
            get { return type; }
            // TypeString is derived from Type, so it is notified as well.
            set { type = value; OnPropertyChanged(nameof(Type)); OnPropertyChanged(nameof(TypeString)); }
        }

        /// <summary>
        /// Every value other than Straight shows the curve label.
        /// </summary>
        public string TypeString => Type == TrackTypeEnum.Straight ? "直轨" : "曲轨";

        public override string ToString() => Name;

        public virtual JObject Serialize()
        {
            var jobj = new JObject();
            jobj.Add(new JProperty(nameof(ID), ID));
            jobj.Add(new JProperty(nameof(Name), Name));
            // The enum is saved as its int value, so renumbering TrackTypeEnum changes the meaning
            // of saved files.
            jobj.Add(new JProperty(nameof(Type), (int)Type));
            return jobj;
        }

        public virtual void Deserialize(object obj, JObject jobj)
        {
            if (jobj[nameof(ID)] != null) ID = jobj[nameof(ID)].ToObject<Guid>();
            if (jobj[nameof(Name)] != null) Name = jobj[nameof(Name)].ToString();
            // The int is cast without a range check.
            if (jobj[nameof(Type)] != null) Type = (TrackTypeEnum)jobj[nameof(Type)].ToObject<int>();
        }

        public void Dispose()
        {
            // Dispose drops every subscriber.
            PropertyChanged = null;
        }
    }

    /// <summary>
    /// 直轨：长度（米）
    /// </summary>
    public class StraightTrackType : TrackType
    {
        public StraightTrackType()
        {
            // TrackTypes.Deserialize chooses the class from the same Type field, so the class and
            // the Type read here agree.
            Type = TrackTypeEnum.Straight;
        }

        /// <summary>
        /// Length is in metres; API.ToPixelSize converts it in Track.Pose.
        /// </summary>
        public double Length { get; set; } = 1;

        public override JObject Serialize()
        {
            var jobj = base.Serialize();
            jobj.Add(new JProperty(nameof(Length), Length));
            return jobj;
        }

        public override void Deserialize(object obj, JObject jobj)
        {
            base.Deserialize(obj, jobj);
            // When the key is missing, the default is kept.
            if (jobj[nameof(Length)] != null) Length = jobj[nameof(Length)].ToObject<double>();
        }
    }

    /// <summary>
    /// 曲轨：半径（米），起止角度（度）
    /// </summary>
    public class CurveTrackType : TrackType
    {
        public CurveTrackType()
        {
            Type = TrackTypeEnum.Curve;
        }

        /// <summary>
        /// Radius is in metres and the angles are in degrees; the default is a quarter arc from 0
        /// to 90.
        /// </summary>
        public double Radius { get; set; } = 0.5;
        public double StartAngle { get; set; } = 0;
        public double EndAngle { get; set; } = 90;

        public override JObject Serialize()
        {
            var jobj = base.Serialize();
            jobj.Add(new JProperty(nameof(Radius), Radius));
            jobj.Add(new JProperty(nameof(StartAngle), StartAngle));
            jobj.Add(new JProperty(nameof(EndAngle), EndAngle));
            return jobj;
        }

        public override void Deserialize(object obj, JObject jobj)
        {
            base.Deserialize(obj, jobj);
            if (jobj[nameof(Radius)] != null) Radius = jobj[nameof(Radius)].ToObject<double>();
            if (jobj[nameof(StartAngle)] != null) StartAngle = jobj[nameof(StartAngle)].ToObject<double>();
            if (jobj[nameof(EndAngle)] != null) EndAngle = jobj[nameof(EndAngle)].ToObject<double>();
        }
    }

    /// <summary>
    /// 项目中定义的全部轨道类型，随项目文件保存
    /// </summary>
    public class TrackTypes : IDisposable, DalmeTo.ISerialize
    {
        /// <summary>
        /// Track.Deserialize looks up types here, so this must be read before RailTypes.
        /// </summary>
        public static TrackTypes Instance { get; } = new TrackTypes();

        public SafeListObserverable<ITrackType> Types { get; set; } = new SafeListObserverable<ITrackType>();

        /// <summary>
        /// Types are filled by Deserialize and emptied by Dispose, so Init, which also runs after a
        /// project has been read, leaves them as they are.
        /// </summary>
        public void Init()
        {
        }

        public void Dispose()
        {
            // Each type is disposed before the clear so its PropertyChanged subscribers are
            // dropped.
            Types.Foreach(x => x.Dispose());
            Types.Clear();
        }

        public JObject Serialize()
        {
            var jarr = new JArray();
            Types.Foreach(x => jarr.Add(x.Serialize()));
            return new JObject(new JProperty(nameof(Types), jarr));
        }

        /// <summary>
        /// 按保存的Type建直轨或曲轨
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            // The list is cleared first, so a null jobj or a missing Types key leaves it empty.
            Types.Clear();
            if (jobj?[nameof(Types)] is not JArray jarr) return;
            foreach (JObject item in jarr.OfType<JObject>())
            {
                // A missing Type, or any value other than Curve, gives a StraightTrackType.
                ITrackType type = item[nameof(TrackType.Type)]?.ToObject<int>() == (int)TrackTypeEnum.Curve ? new CurveTrackType() : new StraightTrackType();
                type.Deserialize(this, item);
                Types.Add(type);
            }
        }
    }
}
