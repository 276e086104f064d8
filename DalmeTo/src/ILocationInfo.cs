namespace DalmeTo
{
    /// <summary>
    /// At most one of OnStation and OnPath is set; both may be null.
    /// </summary>
    public interface ILocationInfo
    {
        /// <summary>
        /// OnStation OnPath 都可以为nuLL 但是不能同时存在
        /// </summary>
        public IStation OnStation { get; set; }
        public IPath OnPath { get; set; }
    }
}
