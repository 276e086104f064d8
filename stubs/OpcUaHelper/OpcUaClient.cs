// Stand-in for the OpcUaHelper library (an OPC UA client). An OPC UA server commands devices
// and the OPC UA binary protocol is not rebuilt here: this client never connects.
// ConnectServer fails with a ServiceResultException, Connected stays false, and every read,
// write, browse or subscription throws the same kind of exception, which the shell's callers
// catch and report.
using Opc.Ua;
using Opc.Ua.Client;

namespace OpcUaHelper;

/// <summary>One attribute of a node, as listed by <see cref="OpcUaClient.ReadNoteAttributes"/>.</summary>
public class OpcNodeAttribute
{
    public string Name { get; set; }
    public string Type { get; set; }
    public string StatusCode { get; set; }
    public object Value { get; set; }
}

public class OpcUaClient
{
    string url;

    /// <summary>Who <see cref="ConnectServer"/> logs in as.</summary>
    public UserIdentity UserIdentity { get; set; }

    /// <summary>Always false: the stand-in has no OPC UA protocol.</summary>
    public bool Connected => false;

    /// <summary>Always null: no session is ever opened.</summary>
    public Session Session => null;

    public Task ConnectServer(string serverUrl)
    {
        url = serverUrl;
        return Task.FromException(NotConnected("connect to"));
    }

    public void Disconnect() { }

    public Task<T> ReadNodeAsync<T>(string tag) => Task.FromException<T>(NotConnected($"read {tag} from"));

    public Task<List<DataValue>> ReadNodesAsync(NodeId[] nodeIds)
        => Task.FromException<List<DataValue>>(NotConnected($"read {nodeIds?.Length ?? 0} nodes from"));

    public Task<bool> WriteNodeAsync<T>(string tag, T value) => Task.FromException<bool>(NotConnected($"write {tag} to"));

    public bool WriteNodes(string[] tags, object[] values) => throw NotConnected($"write {tags?.Length ?? 0} nodes to");

    public OpcNodeAttribute[] ReadNoteAttributes(string tag) => throw NotConnected($"read the attributes of {tag} from");

    public ReferenceDescription[] BrowseNodeReference(string tag) => throw NotConnected($"browse {tag} on");

    public void AddSubscription(string key, string tag, Action<string, MonitoredItem, MonitoredItemNotificationEventArgs> callback)
        => throw NotConnected($"subscribe to {tag} on");

    public void RemoveAllSubscription() { }

    ServiceResultException NotConnected(string what)
        => new($"Cannot {what} the OPC UA server {url}: this build has only a stand-in for the OPC UA client, which never connects.");
}
