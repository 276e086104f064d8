/*
 * Stores a mesh's transform (position offset, rotation and scale) plus an optional binding named
 * by BindingCargoArea, which has its own X/Y/Z offset. There are two JSON forms. Serialize writes
 * only the mesh name and the nine transform values. SerializeToPixel also writes the binding
 * fields and FromActionSetting, and passes lengths through ToPixelSize. Deserialize reads back
 * only the fields written by Serialize.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using DalmeTo;

namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 模型矩阵
    /// 集成到Node中
    /// </summary>
    public class _3DMatrix : ISerialize
    {
        /// <summary>
        /// 网格名称
        /// </summary>
        public string MeshName { get; set; }

        /// <summary>
        /// 绑定货物区域，R
        /// </summary>
        public string BindingCargoArea { get; set; }
        /// <summary>
        /// SerializeToPixel always converts these binding offsets with ToPixelSize, whatever
        /// FromActionSetting holds.
        /// </summary>
        public double BindingCargoAreaOffsetX { get; set; }
        public double BindingCargoAreaOffsetY { get; set; }
        public double BindingCargoAreaOffsetZ { get; set; }

        /// <summary>
        /// 来自动作设置
        /// </summary>
        public bool FromActionSetting { get; set; }

        #region 坐标偏移
        /// <summary>
        /// 坐标偏移
        /// </summary>
        public double X { get; set; }
        /// <summary>
        /// 坐标偏移
        /// </summary>
        public double Y { get; set; }
        /// <summary>
        /// 坐标偏移
        /// </summary>
        public double Z { get; set; }
        #endregion

        #region 方向偏移
        /// <summary>
        /// 方向偏移
        /// </summary>
        public double RX { get; set; }
        /// <summary>
        /// 方向偏移
        /// </summary>
        public double RY { get; set; }
        /// <summary>
        /// 方向偏移
        /// </summary>
        public double RZ { get; set; }
        #endregion

        #region 缩放比例
        /// <summary>
        /// 缩放比例
        /// </summary>
        public double SX { get; set; } = 1;
        /// <summary>
        /// 缩放比例
        /// </summary>
        public double SY { get; set; } = 1;
        /// <summary>
        /// 缩放比例
        /// </summary>
        public double SZ { get; set; } = 1;
        #endregion


        /// <summary>
        /// 输出Json字符串
        /// </summary>
        /// <returns></returns>
        public JObject SerializeToPixel()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("MeshName", MeshName));
            // When FromActionSetting is true, X, Y and Z are written unchanged. Otherwise each one
            // goes through ToPixelSize. Rotation and scale are never converted.
            if (FromActionSetting)
            {
                jobj.Add(new JProperty("X", X));
                jobj.Add(new JProperty("Y", Y));
                jobj.Add(new JProperty("Z", Z));
            }
            else
            {
                jobj.Add(new JProperty("X", X.ToPixelSize()));
                jobj.Add(new JProperty("Y", Y.ToPixelSize()));
                jobj.Add(new JProperty("Z", Z.ToPixelSize()));
            }
            jobj.Add(new JProperty("RX", RX));
            jobj.Add(new JProperty("RY", RY));
            jobj.Add(new JProperty("RZ", RZ));
            jobj.Add(new JProperty("SX", SX));
            jobj.Add(new JProperty("SY", SY));
            jobj.Add(new JProperty("SZ", SZ));
            // The binding uses the short keys bca, bcax, bcay and bcaz, and appears only in this
            // form.
            jobj.Add(new JProperty("bca", BindingCargoArea));
            jobj.Add(new JProperty("bcax", BindingCargoAreaOffsetX.ToPixelSize()));
            jobj.Add(new JProperty("bcay", BindingCargoAreaOffsetY.ToPixelSize()));
            jobj.Add(new JProperty("bcaz", BindingCargoAreaOffsetZ.ToPixelSize()));
            jobj.Add(new JProperty("FromActionSetting", FromActionSetting));
            return jobj;
        }
        /// <summary>
        /// 输出Json字符串
        /// </summary>
        /// <returns></returns>
        public JObject Serialize()
        {
            // The values are written as stored, with no pixel conversion, matching what
            // Deserialize reads.
            JObject jobj = new JObject();
            jobj.Add(new JProperty("MeshName", MeshName));
            jobj.Add(new JProperty("X", X));
            jobj.Add(new JProperty("Y", Y));
            jobj.Add(new JProperty("Z", Z));
            jobj.Add(new JProperty("RX", RX));
            jobj.Add(new JProperty("RY", RY));
            jobj.Add(new JProperty("RZ", RZ));
            jobj.Add(new JProperty("SX", SX));
            jobj.Add(new JProperty("SY", SY));
            jobj.Add(new JProperty("SZ", SZ));
            return jobj;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // All ten keys must be present, because ToObject is called on each lookup without a
            // null check. The binding fields and FromActionSetting keep their current values.
            MeshName = jobj["MeshName"].ToObject<string>();
            X = jobj["X"].ToObject<double>();
            Y = jobj["Y"].ToObject<double>();
            Z = jobj["Z"].ToObject<double>();
            RX = jobj["RX"].ToObject<double>();
            RY = jobj["RY"].ToObject<double>();
            RZ = jobj["RZ"].ToObject<double>();
            SX = jobj["SX"].ToObject<double>();
            SY = jobj["SY"].ToObject<double>();
            SZ = jobj["SZ"].ToObject<double>();
        }
    }
}
