namespace DalmeTo
{
    /// <summary>
    /// A station at one end of a path (WithStationInfo).
    /// </summary>
    public interface IWithStationInfo
    {
        IStation Station { get; set; }
        string StationStr { get; set; }
        RelationTypeEnum RelationType { get; set; }
        int RelationTypeInt { get; set; }
        ulong UIdx { get; set; }
    }
}
