// Stand-in for the OPC UA stack's core assembly (namespace Opc.Ua): identities, node ids,
// values and browse results as plain data. OPC UA servers command devices and are not
// rebuilt here; the client in OpcUaHelper never connects (see there).
using System.Security.Cryptography.X509Certificates;

namespace Opc.Ua;

/// <summary>Marks an anonymous login.</summary>
public class AnonymousIdentityToken
{
}

/// <summary>Who the client logs in as: anonymous, a user name and password, or a certificate.</summary>
public class UserIdentity
{
    public UserIdentity(AnonymousIdentityToken token) { DisplayName = "Anonymous"; }

    public UserIdentity(string userName, string password)
    {
        DisplayName = userName;
        Password = password;
    }

    public UserIdentity(X509Certificate2 certificate)
    {
        Certificate = certificate;
        DisplayName = certificate?.Subject;
    }

    public string DisplayName { get; }
    public string Password { get; }
    public X509Certificate2 Certificate { get; }
}

/// <summary>A node address in its text form, e.g. "ns=2;s=Channel1.Device1.Tag1".</summary>
public class NodeId
{
    readonly string text;

    public NodeId(string text) { this.text = text ?? throw new ArgumentNullException(nameof(text)); }

    public override string ToString() => text;
    public override bool Equals(object obj) => obj is NodeId other && other.text == text;
    public override int GetHashCode() => text.GetHashCode();
}

/// <summary>A value of any OPC UA type.</summary>
public struct Variant
{
    public Variant(object value) { Value = value; }
    public object Value { get; }
}

/// <summary>A value read from a node.</summary>
public class DataValue
{
    public DataValue(Variant value) { WrappedValue = value; }
    public Variant WrappedValue { get; }
    public object Value => WrappedValue.Value;
}

/// <summary>A data change reported by a subscription.</summary>
public class MonitoredItemNotification
{
    public DataValue Value { get; set; }
}

public enum NodeClass
{
    Unspecified = 0,
    Object = 1,
    Variable = 2,
    Method = 4,
    ObjectType = 8,
    VariableType = 16,
    ReferenceType = 32,
    DataType = 64,
    View = 128,
}

/// <summary>One reference found when browsing a node.</summary>
public class ReferenceDescription
{
    public NodeClass NodeClass { get; set; }
    public string BrowseName { get; set; }
    public string DisplayName { get; set; }
    public NodeId NodeId { get; set; }
}

/// <summary>The error a failed OPC UA service call raises.</summary>
public class ServiceResultException : Exception
{
    public ServiceResultException(string message) : base(message) { }
}
