/*
 * Holds one remote endpoint, an address and a port, with a free-text name that can serve as a
 * label.
 */
namespace Debugger.PublicAPI.WebHttp
{
    public class RemoteConnections
    {
        public string RemoteAddress { get; set; }
        public int RemotePort { get; set; }

        /// <summary>
        /// 名称（可用作连接ip等备注）
        /// </summary>
        public string Name { get; set; }
    }
}
