using JsonObject = Newtonsoft.Json.Linq.JObject;

namespace DalmeTo
{
    /// <summary>
    /// Snapshot of a vehicle's angles and paths, passed to DecisionRestriction. SpecialPathInAngle,
    /// when set, presumably takes precedence over PathInAngle.
    /// </summary>
    public interface IBaseInfo
    {
        JsonObject ToJsonObject();
        IMoveableDev Dev { get; set; }
        /// <summary>
        /// 载具当前角度
        /// </summary>
        double CurAgvAngle { get; set; }
        /// <summary>
        /// 货叉当前角度
        /// </summary>
        double CurPalletAngle { get; set; }
        /// <summary>
        /// 当前路段
        /// </summary>
        IPathDir CurPath { get; set; }
        /// <summary>
        /// 上一路段
        /// </summary>
        IPathDir PrevPath { get; set; }
        /// <summary>
        /// 路段入站角度
        /// </summary>
        double PathInAngle { get; }
        /// <summary>
        /// 路段出站角度
        /// </summary>
        double PathOutAngle { get; }
        /// <summary>
        /// 特殊的入站角度
        /// </summary>
        double? SpecialPathInAngle { get; set; }
    }
}
