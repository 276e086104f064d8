using JsonObject = Newtonsoft.Json.Linq.JObject;

namespace DalmeTo
{
    /// <summary>
    /// 货物
    /// </summary>
    public interface ICargo : IChild
    {
        #region Property
        /// <summary>
        /// 货物信息
        /// </summary>
        ICargoInfo Info { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        double Quanlity { get; set; }
        #endregion
    }
}
