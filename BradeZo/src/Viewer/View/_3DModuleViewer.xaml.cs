/*
 * Holds the placement settings of a 3D model file (scale, angle, offset and alpha) together with
 * its animation frames and its mesh-to-cargo-area bindings, and converts them to and from JSON.
 * Serialize writes every field, Deserialize reads them back and rebuilds the frames and bindings,
 * and IClone builds a new instance with its own frame, item, transform and binding objects. The
 * three offsets differ from the other numbers: they pass through API.ToPixelSize on the way out
 * and API.ToWorldSize on the way in, while scale, angle and alpha are stored as they are.
 */
using BradeZo.Model;
using DalmeTo;
using Newtonsoft.Json.Schema;
using MySql.Data.MySqlClient;
using System.Windows;
using Newtonsoft.Json;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using EU = BradeZo.Model;
using System.Windows.Media.Media3D;
using static BradeZo.Model.Navigation.RouteHelper;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Reactive;
using BradeZo.UControl;
using BradeZo;
using SharpCompress;

namespace BradeZo.Viewer.View
{
    public class _3DModuleInfo : ISerialize, ICopiable
    {
        public string ModulePath { get; set; } = "../../Resources/Models/System/ChuanSuoChe.fbx";
        public double XScale { get; set; } = 1;
        public double YScale { get; set; } = 1;
        public double ZScale { get; set; } = 1;
        public double XAngle { get; set; } = 0;
        public double YAngle { get; set; } = 0;
        public double ZAngle { get; set; } = 0;
        public double XOffset { get; set; } = 0;
        public double YOffset { get; set; } = 0;
        public double ZOffset { get; set; } = 0;
        public double Alpha { get; set; } = 1;

        /// <summary>
        /// Pairs a mesh name with a cargo-area name as plain strings; no lookup of either name is
        /// done here.
        /// </summary>
        public class MeshBindingCargoArea
        {
            public string MeshName { get; set; }
            public string CargoAreaName { get; set; }
        }

        public BradeZo.Model.Navigation.RouteHelper.SmartArray<MeshBindingCargoArea> BindingCargoAreas { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<MeshBindingCargoArea>();

        /// <summary>
        /// Frames keep a Parent reference back to this object: Deserialize sets it before each
        /// frame reads itself, and IClone points copied frames at the clone.
        /// </summary>
        public BradeZo.Model.Navigation.RouteHelper.SmartArray<_3DActionFrameType> Frames { get; set; } = new BradeZo.Model.Navigation.RouteHelper.SmartArray<_3DActionFrameType>();

        public JObject Serialize()
        {
            JObject json = new JObject();
            json.Add(new JProperty("ModulePath", ModulePath));
            json.Add(new JProperty("XScale", XScale));
            json.Add(new JProperty("YScale", YScale));
            json.Add(new JProperty("ZScale", ZScale));
            json.Add(new JProperty("XAngle", XAngle));
            json.Add(new JProperty("YAngle", YAngle));
            json.Add(new JProperty("ZAngle", ZAngle));
            // Offsets are written after ToPixelSize and read back with ToWorldSize, so a
            // save-then-load keeps them only as far as those two calls undo each other.
            json.Add(new JProperty("XOffset", API.ToPixelSize(XOffset)));
            json.Add(new JProperty("YOffset", API.ToPixelSize(YOffset)));
            json.Add(new JProperty("ZOffset", API.ToPixelSize(ZOffset)));
            json.Add(new JProperty("Alpha", Alpha));
            // Frames and bindings are written as arrays in the order SmartArray.Foreach visits
            // them, and Deserialize appends them back in that same order.
            JArray frameArr = new JArray();
            Frames.Foreach((frame) =>
            {
                var jsonobj = frame.Serialize();
                frameArr.Add(jsonobj);
            });
            json.Add(new JProperty("Frames", frameArr));
            var arr = new JArray();
            BindingCargoAreas.Foreach((binding) =>
            {
                var o = new JObject();
                o.Add(new JProperty("MeshName", binding.MeshName));
                o.Add(new JProperty("CargoAreaName", binding.CargoAreaName));
                arr.Add(o);
            });
            json.Add(new JProperty("BindingCargoAreas", arr));
            return json;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // Each scalar key is optional: a missing key leaves the current value, so a freshly
            // built object keeps scale 1, angle 0, offset 0 and alpha 1 for anything absent.
            if (jobj["ModulePath"] != null) ModulePath = jobj["ModulePath"].ToObject<string>();
            if (jobj["XScale"] != null) XScale = jobj["XScale"].ToObject<double>();
            if (jobj["YScale"] != null) YScale = jobj["YScale"].ToObject<double>();
            if (jobj["ZScale"] != null) ZScale = jobj["ZScale"].ToObject<double>();
            if (jobj["XAngle"] != null) XAngle = jobj["XAngle"].ToObject<double>();
            if (jobj["YAngle"] != null) YAngle = jobj["YAngle"].ToObject<double>();
            if (jobj["ZAngle"] != null) ZAngle = jobj["ZAngle"].ToObject<double>();
            if (jobj["XOffset"] != null) XOffset = API.ToWorldSize(jobj["XOffset"].ToObject<double>());
            if (jobj["YOffset"] != null) YOffset = API.ToWorldSize(jobj["YOffset"].ToObject<double>());
            if (jobj["ZOffset"] != null) ZOffset = API.ToWorldSize(jobj["ZOffset"].ToObject<double>());
            if (jobj["Alpha"] != null) Alpha = jobj["Alpha"].ToObject<double>();
            // Frames and bindings are appended to the existing lists without clearing them, so
            // deserializing into an instance that already holds frames keeps the old ones and adds
            // the new ones after them.
            if (jobj["Frames"] != null)
            {
                var arr = jobj["Frames"] as JArray;
                foreach (var i in arr)
                {
                    // Only entries carrying a ModulePath key become frames; entries without it add
                    // nothing.
                    if (i["ModulePath"] == null)
                    {

                    }
                    else
                    {
                        // Parent is set before frame.Deserialize runs, and this object is also
                        // passed as its first argument, so the frame can reach its module while
                        // reading itself.
                        _3DActionFrameType frame = new _3DActionFrameType { Parent = this };
                        frame.Deserialize(this, i as JObject);
                        Frames.Add(frame);
                    }

                }
            }
            if (jobj["BindingCargoAreas"] != null)
            {
                var arr = jobj["BindingCargoAreas"] as JArray;
                foreach (var i in arr)
                {
                    // Both keys are required: indexing a missing key yields null, and calling
                    // ToObject on it throws, which stops the load with the bindings read so far
                    // already added.
                    MeshBindingCargoArea area = new MeshBindingCargoArea
                    {
                        MeshName = i["MeshName"].ToObject<string>(),
                        CargoAreaName = i["CargoAreaName"].ToObject<string>(),
                    };
                    BindingCargoAreas.Add(area);
                }
            }
        }
        public ICopiable IClone(object src = null)
        {
            _3DModuleInfo clone = new _3DModuleInfo();
            //目前只需要各种打包、装车过程的动作，所以只需要复制动作这部分的内容即可，几何数据还是原样
            clone.ModulePath = ModulePath;
            clone.XScale = XScale;
            clone.YScale = YScale;
            clone.ZScale = ZScale;
            clone.XAngle = XAngle;
            clone.YAngle = YAngle;
            clone.ZAngle = ZAngle;
            clone.XOffset = XOffset;
            clone.YOffset = YOffset;
            clone.ZOffset = ZOffset;
            clone.Alpha = Alpha;
            // Each frame is rebuilt item by item and transform by transform, so edits to the
            // clone's transforms leave the source untouched. Transforms are copied through
            // _3DTransform.CopyFrom, so only the fields that method copies reach the clone.
            Frames.Foreach((frame) =>
            {
                _3DActionFrameType newFrame = new _3DActionFrameType();
                frame.Items.Foreach((item) =>
                {
                    _3DActionItemType newItem = new _3DActionItemType();
                    newItem.Parent = newFrame;
                    item.Transforms.Foreach((transform) =>
                    {
                        _3DTransform newTransform = new _3DTransform();
                        newTransform.CopyFrom(transform);
                        newItem.Transforms.Add(newTransform);
                    });
                    newFrame.Items.Add(newItem);
                });
                // The copied frame keeps the source frame's ID and Name, so source and clone
                // frames carry equal IDs. Parent points at the clone, while the new items point at
                // the new frame.
                newFrame.ModulePath = frame.ModulePath;
                newFrame.ID = frame.ID;
                newFrame.Parent = clone;
                newFrame.Name = frame.Name;
                clone.Frames.Add(newFrame);
            });
            BindingCargoAreas.Foreach((bca) =>
            {
                MeshBindingCargoArea newBind = new MeshBindingCargoArea();
                newBind.MeshName = bca.MeshName;
                newBind.CargoAreaName = bca.CargoAreaName;
                clone.BindingCargoAreas.Add(newBind);
            });
            return clone;
        }
    }
}
