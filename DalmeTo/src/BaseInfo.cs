/*
 * Bundles the device, its current AGV and pallet angles, and the current and previous paths, and
 * derives path entry and exit angles from them. Angles given to the constructor pass through
 * AngleStd, and ToJsonObject exports the four angle values.
 */
using DalmeTo;
using static DalmeTo.GeometryHelper;

namespace DalmeTo
{
    /// <summary>
    /// 基础信息
    /// </summary>
    public class BaseInfo : IBaseInfo
    {
        /// <summary>
        /// 设备
        /// </summary>
        public IMoveableDev Dev { get; set; }

        /// <summary>
        /// 当前Agv角度
        /// </summary>
        public double CurAgvAngle { get; set; }

        /// <summary>
        /// 当前托盘角度
        /// </summary>
        public double CurPalletAngle { get; set; }

        /// <summary>
        /// 当前路径
        /// </summary>
        public IPathDir CurPath { get; set; }

        /// <summary>
        /// 上一路径
        /// </summary>
        public IPathDir PrevPath { get; set; }

        /// <summary>
        /// 路径入口角度
        /// </summary>
        public double PathInAngle => SpecialPathInAngle != null ? SpecialPathInAngle.Value : AngleStd(CurPath.InAngle);

        /// <summary>
        /// 特殊的路径入口角度
        /// </summary>
        public double? SpecialPathInAngle
        {
            // A non-null value here overrides PathInAngle exactly as stored, without AngleStd;
            // setting it back to null restores the angle taken from CurPath.InAngle.
            get => inAngle; set => inAngle = value;
        }
        private double? inAngle;

        /// <summary>
        /// 路径出口角度
        /// </summary>
        public double PathOutAngle => AngleStd(CurPath.OutAngle);

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="curAgvAngle"></param>
        /// <param name="curPalletAngle"></param>
        /// <param name="curPath"></param>
        /// <param name="prevPath"></param>
        public BaseInfo(IMoveableDev dev, double curAgvAngle, double curPalletAngle, IPathDir curPath, IPathDir prevPath)
        {
            Dev = dev;
            // Only the constructor normalizes the angles; values later assigned through the
            // CurAgvAngle or CurPalletAngle setters are kept as given.
            CurAgvAngle = AngleStd(curAgvAngle);
            CurPalletAngle = AngleStd(curPalletAngle);
            CurPath = curPath;
            PrevPath = prevPath;
        }

        public Newtonsoft.Json.Linq.JObject ToJsonObject()
        {
            Newtonsoft.Json.Linq.JObject jsonObj = new Newtonsoft.Json.Linq.JObject();
            jsonObj.Add(new Newtonsoft.Json.Linq.JProperty("CurAgvAngle", this.CurAgvAngle));
            jsonObj.Add(new Newtonsoft.Json.Linq.JProperty("CurPalletAngle", this.CurPalletAngle));
            // PathOutAngle always reads CurPath, and PathInAngle does so whenever
            // SpecialPathInAngle is null, so this export needs a non-null CurPath.
            jsonObj.Add(new Newtonsoft.Json.Linq.JProperty("PathInAngle", this.PathInAngle));
            jsonObj.Add(new Newtonsoft.Json.Linq.JProperty("PathOutAngle", this.PathOutAngle));
            return jsonObj;
        }
    }
}
