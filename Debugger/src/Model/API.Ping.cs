using System.Net.NetworkInformation;

namespace Debugger.Model
{
    public static partial class API
    {
    }
}
