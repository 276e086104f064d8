namespace BradeZo.Viewer.View
{
    /// <summary>An object of the map or the system, known by its ID (the data lockers of API.LockerConfig/Get/Set are keyed by it).</summary>
    public interface ISystemObj
    {
        Guid ID { get; }
    }
}
