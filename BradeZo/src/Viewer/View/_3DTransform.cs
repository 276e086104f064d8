/*
 * Describes one move of a named mesh as a target position, rotation and scale. It also holds
 * per-axis step values, a duration in seconds, an ID, a matrix, a flag and a completion callback
 * for use while the move plays. CopyFrom, Serialize and Deserialize each handle the mesh name,
 * FromActionSetting and the nine position, rotation and scale values, and CopyFrom also copies
 * Seconds. The step values, ID, matrix, NeedTrans and callback are left out of all three.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Key = System.Windows.Input.Key;

namespace BradeZo.Viewer.View
{
    public class _3DTransform : ISerialize
    {
        public string MeshName { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double RX { get; set; }
        public double RY { get; set; }
        public double RZ { get; set; }
        /// <summary>
        /// Scale defaults to 1 on each axis so that a new transform leaves a mesh at its own size;
        /// position and rotation default to 0.
        /// </summary>
        public double SX { get; set; } = 1;
        public double SY { get; set; } = 1;
        public double SZ { get; set; } = 1;
        public double StepX { get; set; }
        public double StepY { get; set; }
        public double StepZ { get; set; }
        public double StepRX { get; set; }
        public double StepRY { get; set; }
        public double StepRZ { get; set; }
        public double StepSX { get; set; }
        public double StepSY { get; set; }
        public double StepSZ { get; set; }
        public bool FromActionSetting { get; set; } = false;
        public double Seconds { get; set; } = 1;
        public Guid ID { get; set; }
        public _3DMatrix MeshMatrix { get; set; }
        public bool NeedTrans { get; set; }
        public Action FinishedCallback { get; set; }
        public void CopyFrom(_3DTransform from)
        {
            MeshName = from.MeshName;
            FromActionSetting = from.FromActionSetting;
            Seconds = from.Seconds;
            X = from.X;
            Y = from.Y;
            Z = from.Z;
            RX = from.RX;
            RY = from.RY;
            RZ = from.RZ;
            SX = from.SX;
            SY = from.SY;
            SZ = from.SZ;
        }

        public Newtonsoft.Json.Linq.JObject Serialize()
        {
            var json = new Newtonsoft.Json.Linq.JObject();
            json.Add(new Newtonsoft.Json.Linq.JProperty("MeshName", MeshName));
            json.Add(new Newtonsoft.Json.Linq.JProperty("FromActionSetting", FromActionSetting));
            json.Add(new Newtonsoft.Json.Linq.JProperty("X", X));
            json.Add(new Newtonsoft.Json.Linq.JProperty("Y", Y));
            json.Add(new Newtonsoft.Json.Linq.JProperty("Z", Z));
            json.Add(new Newtonsoft.Json.Linq.JProperty("RX", RX));
            json.Add(new Newtonsoft.Json.Linq.JProperty("RY", RY));
            json.Add(new Newtonsoft.Json.Linq.JProperty("RZ", RZ));
            json.Add(new Newtonsoft.Json.Linq.JProperty("SX", SX));
            json.Add(new Newtonsoft.Json.Linq.JProperty("SY", SY));
            json.Add(new Newtonsoft.Json.Linq.JProperty("SZ", SZ));
            return json;
        }

        public void Deserialize(object obj, Newtonsoft.Json.Linq.JObject jobj)
        {
            // Every key except FromActionSetting must be present: a missing key indexes to null
            // and ToObject on it throws, leaving the fields read before it already changed.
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
            // An absent FromActionSetting keeps the current value, which is false for a new
            // instance.
            if (jobj["FromActionSetting"] != null)
                FromActionSetting = jobj["FromActionSetting"].ToObject<bool>();
        }
    }
}
