namespace DalmeTo.Cache
{
    /// <summary>
    /// Weight of one path entered from one station (TempletePathRatio).
    /// </summary>
    public interface ITempletePathRatio
    {
        IPath Path { get; set; }
        IStation InStation { get; set; }
        IStation OutStation { get; set; }
        int CurRatio { get; set; }
    }

    /// <summary>
    /// A vehicle's path weights (TempletePathRatioCache).
    /// </summary>
    public interface ITempletePathRatioCache
    {
        SmartArray<ITempletePathRatio> Ratios { get; set; }
        IAgv Parent { get; set; }
        ITempletePathRatio GetRatio(IPathDir pathDir);
        ITempletePathRatio GetRatio(IPath path, IStation inStation);
        void ResetRatio(IPathDir pathDir);
        void IncreaseRatio(IAgv agv, IPathDir pathDir, int increasement = 2);
    }
}
