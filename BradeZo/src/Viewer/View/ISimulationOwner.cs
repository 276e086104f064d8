namespace BradeZo.Viewer.View
{
    /// <summary>
    /// 带仿真数据的元素（站点的货物生产、消耗仿真）
    /// </summary>
    public interface ISimulationOwner
    {
    }
}
