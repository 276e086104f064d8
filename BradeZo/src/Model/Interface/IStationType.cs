
namespace BradeZo.Model.Interface
{
    /// <summary>
    /// 停止类型
    /// </summary>
    public interface IStationType
    {
        /// <summary>
        /// 停车站类型名称
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// 具有该类型的站
        /// </summary>
        Global.SafeListObserverable<IStation> Stations { get; set; }
    }
}
