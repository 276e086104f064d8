// Stand-in for the OPC UA stack's client assembly (namespace Opc.Ua.Client): the session and
// subscription types the shell names. OPC UA servers command devices and are not rebuilt
// here; OpcUaHelper's client never opens a session (see there).
namespace Opc.Ua.Client;

/// <summary>An open session with a server.</summary>
public class Session : IDisposable
{
    public void Dispose() { }
}

/// <summary>A node watched by a subscription.</summary>
public class MonitoredItem
{
}

/// <summary>What a monitored item reports; a data change carries a <see cref="MonitoredItemNotification"/>.</summary>
public class MonitoredItemNotificationEventArgs : EventArgs
{
    public MonitoredItemNotificationEventArgs(object notificationValue) { NotificationValue = notificationValue; }

    public object NotificationValue { get; }
}
