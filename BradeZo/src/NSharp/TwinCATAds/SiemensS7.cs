using System.Collections.Concurrent;
using System.Net.Sockets;

namespace NSharp.TwinCATAds
{
}
