 
/*
 * Ties an object to a single route item through its RouteItem property.
 */
namespace DalmeTo
{
    public interface IRouteWith
    {
        
        public IRouteItem RouteItem { get; set; } 
    }
}
