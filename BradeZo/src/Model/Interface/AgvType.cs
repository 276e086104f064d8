/*
 * Describes one vehicle type's capabilities, geometry and navigation limits, and round-trips them
 * through JSON. Serialize writes each setting under its property name, and Deserialize reads the
 * same keys back, then adds the instance to the list passed in as obj. The Width, Height and
 * CanBePush setters recompute the lock areas of each AGV in Global.Instance.Agvs whose AgvType is
 * this same instance. Deserialize assigns through those setters, so loading geometry also triggers
 * that recalculation. MaxNavigateTime raises any value below 1 to 1.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BradeZo.Model.Interface
{
    public class AgvType : IAgvType, DalmeTo.ISerialize
    {
        /// <summary>
        /// Takes no arguments; every setting starts from its initializer until Deserialize or a
        /// setter changes it.
        /// </summary>
        public AgvType()
        {

        }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool SupportRotate { get; set; }
        public bool SupportOffset { get; set; }
        public bool OneDirectionDev { get; set; }

        public bool AnyAngleRotate { get; set; } = false;
        public bool AnyDirectionOffset { get; set; } = false;


    
        public bool SupportSwing { get; set; } = true;
        public double MaxTurnAngle { get; set; } = 30;

        public int NavigateDepth { get; set; } = 0;

        /// <summary>
        /// 最大导航时间
        /// </summary>
        private double maxNavigateTime = 5;

        public double FrontPBSLength { get; set; } = 2;
        public double BackPBSLength { get; set; } = 0.5;

        /// <summary>
        /// Values below 1 are stored as 1: 0.5 and -3 both become 1, while 7 stays 7. NaN fails the
        /// comparison and is stored as it is.
        /// </summary>
        public double MaxNavigateTime
        {
            get => maxNavigateTime;
            set
            {
                if (value < 1)
                {
                    maxNavigateTime = 1;
                }
                else
                    maxNavigateTime = value;
            }
        }

        private double width = 1;
        /// <summary>
        /// Each assignment recomputes lock areas even when the value does not change.
        /// </summary>
        public double Width
        {
            get => width;
            set
            {
                width = value;
                // Uses reference equality with this instance and takes a snapshot with ToList
                // before the loop calls into each AGV.
                var list = Global.Instance.Agvs.Where(x => x.AgvType == this).ToList();
                foreach (var agv in list)
                {
                    agv.CalcLockAreas(true);
                }
            }
        }



        private double height = 1.8;
        public double Height
        {
            get => height;
            set
            {
                height = value;
                var list = Global.Instance.Agvs.Where(x => x.AgvType == this).ToList();
                foreach (var agv in list)
                {
                    agv.CalcLockAreas(true);
                }
            }
        }
        private bool canBePush = true;
        public bool CanBePush
        {
            get => canBePush;
            set
            {
                canBePush = value;
                var list = Global.Instance.Agvs.Where(x => x.AgvType == this).ToList();
                foreach (var agv in list)
                {
                    agv.CalcLockAreas(true);
                }
            }
        }

        public double SpeedGain { get; set; } = 1;
        /// <summary>
        /// Key names here must match the ones Deserialize reads.
        /// </summary>
        public JObject Serialize()
        {
            // JObject.Add throws on a duplicate property name, so each key may be added only once.
            var jobj = new JObject();
            jobj.Add(new JProperty("Name",Name));
            jobj.Add(new JProperty("Description", Description));
            jobj.Add(new JProperty("SupportRotate", SupportRotate));
            jobj.Add(new JProperty("SupportOffset", SupportOffset));
            jobj.Add(new JProperty("AnyAngleRotate", AnyAngleRotate));
            jobj.Add(new JProperty("AnyDirectionOffset", AnyDirectionOffset));
            jobj.Add(new JProperty("OneDirectionDev", OneDirectionDev));

            jobj.Add(new JProperty("SupportSwing", SupportSwing));
            jobj.Add(new JProperty("MaxTurnAngle", MaxTurnAngle));
            jobj.Add(new JProperty("FrontPBSLength", FrontPBSLength));
            jobj.Add(new JProperty("BackPBSLength", BackPBSLength));

            jobj.Add(new JProperty("Width", Width));
            jobj.Add(new JProperty("Height", Height));
            jobj.Add(new JProperty("CanBePush", CanBePush));

            jobj.Add(new JProperty("SpeedGain", SpeedGain));

            jobj.Add(new JProperty("NavigateDepth", NavigateDepth));
            jobj.Add(new JProperty("MaxNavigateTime", MaxNavigateTime));

            // The offset properties are declared below this method but are written here, and they
            // are read back under the same names.
            jobj.Add(new JProperty("RotateOffsetH", RotateOffsetH));
            jobj.Add(new JProperty("RotateOffsetV", RotateOffsetV));

            jobj.Add(new JProperty("SensorOffsetH", SensorOffsetH));
            jobj.Add(new JProperty("SensorOffsetV", SensorOffsetV));
            return jobj;
        }

        public double RotateOffsetH { get; set; }

        public double RotateOffsetV { get; set; }
        public double SensorOffsetH { get; set; }
        public double SensorOffsetV { get; set; }

        /// <summary>
        /// obj is the collection that receives the loaded type; anything that is not an IList
        /// leaves the instance unregistered.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            // These five keys are read without a presence check, so the input must contain them.
            Name = jobj["Name"].ToObject<string>();
            Description = jobj["Description"].ToObject<string>();
            SupportRotate = jobj["SupportRotate"].ToObject<bool>();
            SupportOffset = jobj["SupportOffset"].ToObject<bool>();
            OneDirectionDev = jobj["OneDirectionDev"].ToObject<bool>();
            // A missing key resets the angle to 30 even if the property held another value before
            // the call.
            MaxTurnAngle = jobj["MaxTurnAngle"] == null ? 30 : (jobj["MaxTurnAngle"]?.ToObject<double>()).Value;
            // The optional keys below overwrite a property only when present, so an absent key
            // keeps the current or initializer value.
            if (jobj["RotateOffsetH"] != null) RotateOffsetH = jobj["RotateOffsetH"].ToObject<double>();
            if (jobj["RotateOffsetV"] != null) RotateOffsetV = jobj["RotateOffsetV"].ToObject<double>();
            if (jobj["SensorOffsetH"] != null) SensorOffsetH = jobj["SensorOffsetH"].ToObject<double>();
            if (jobj["SensorOffsetV"] != null) SensorOffsetV = jobj["SensorOffsetV"].ToObject<double>();
            if (jobj["AnyAngleRotate"] != null) AnyAngleRotate = jobj["AnyAngleRotate"].ToObject<bool>();
            if (jobj["SupportSwing"] != null) SupportSwing = jobj["SupportSwing"].ToObject<bool>();
            if (jobj["AnyDirectionOffset"] != null) AnyDirectionOffset = jobj["AnyDirectionOffset"].ToObject<bool>();
            if (jobj["FrontPBSLength"] != null) FrontPBSLength = jobj["FrontPBSLength"].ToObject<double>();
            if (jobj["BackPBSLength"] != null) BackPBSLength = jobj["BackPBSLength"].ToObject<double>();
            // Assigning through the property runs the lock-area recalculation for any AGV already
            // using this instance.
            if (jobj["Width"] != null) Width = jobj["Width"].ToObject<double>();
            if (jobj["Height"] != null) Height = jobj["Height"].ToObject<double>();
            if (jobj["CanBePush"] != null) CanBePush = jobj["CanBePush"].ToObject<bool>();
            if (jobj["SpeedGain"] != null) SpeedGain = jobj["SpeedGain"].ToObject<double>();
            if (jobj["NavigateDepth"] != null) NavigateDepth = jobj["NavigateDepth"].ToObject<int>();
            // Goes through the clamping setter, so a stored 0 loads as 1.
            if (jobj["MaxNavigateTime"] != null) MaxNavigateTime = jobj["MaxNavigateTime"].ToObject<double>();
            if (obj is IList list) list.Add(this);

        }
    }
}
