/*
 * Holds a remote endpoint's address and port together with a name, as plain settable properties
 * with no checks.
 */
namespace BradeZo.PublicAPI.WebHttp
{
    public class RemoteConnections
    {
        public string RemoteAddress { get; set; }

        public int RemotePort { get; set; }

        public string Name { get; set; }
    }
}
