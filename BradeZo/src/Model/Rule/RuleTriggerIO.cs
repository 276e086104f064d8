/*
 * Base class for a rule trigger's input or output port, carrying its name, direction, position,
 * value type, owning collection and connections. The typed subclasses RuleTriggerValueInput<T> and
 * RuleTriggerValueOutput<T> supply the actual Value property. SetValue reaches that property
 * through reflection, and Clone recreates the port by rebuilding the same generic type. Adding a
 * connection binds the output's Value to the input's Value through Assist, and Delete clears those
 * bindings. ValuePreview and PendingValid raise PropertyChanged so a view can follow them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using Application = System.Windows.Application;
using StringAlignment = System.Drawing.StringAlignment;

namespace BradeZo.Model.Rule;

public class RuleTriggerIO : Assist.NotifyChangedObject, IRuleTriggerIO
{
    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Connections attached to this port; ConnectionsAdd keeps at most one entry per connection.
    /// </summary>
    public SafeListObserverable<IRuleTriggerIOConnection> Connections { get; set; } = new();

    public RuleTriggerIODirection Direction { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public int Idx { get; set; }

    public Type Type { get; set; }

    /// <summary>
    /// Set by RuleTriggerIOs.Add to the collection the port was added to; that collection's Parent
    /// is the owning trigger.
    /// </summary>
    public IRuleTriggerIOs Parent { get; set; }


    public object View { get; set; }

    public object ValueMirror { get; set; }

    private string valuePreview = "";
    public string ValuePreview
    {
        get => valuePreview;
        set { valuePreview = value; OnPropertyChanged(nameof(ValuePreview)); }
    }

    public object InitValueMirror { get; set; }


    public RuleTriggerIO CloneFrom { get; set; }

    /// <summary>
    /// Cached on the first SetValue call; the lookup is by the name Value on the runtime type, so
    /// it finds the typed subclass's property.
    /// </summary>
    internal PropertyInfo ValueProperty { get; set; }

    /// <summary>
    /// Returns false for null. Assigns only when the value's runtime type equals the property type
    /// exactly or the property is typed object, with no conversion; for example, an int 5 passed to
    /// a RuleTriggerValueInput&lt;double&gt; returns false.
    /// </summary>
    public bool SetValue(object value)
    {
        if (value == null) return false;

        if (ValueProperty == null)
        {
            var t = GetType();
            ValueProperty = t.GetProperty("Value", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance |
                                                   BindingFlags.Static);
        }

        if (value.GetType() == ValueProperty.PropertyType || ValueProperty.PropertyType == typeof(object))
        {
            ValueProperty.SetValue(this, value);
            return true;
        }

        return false;
    }

    public virtual JObject Serialize()
    {
        var json = new JObject();
        return json;
    }

    public virtual void Deserialize(object obj, JObject jobj)
    {
    }

    /// <summary>
    /// Builds a fresh port with the same generic argument, so a RuleTriggerValueOutput&lt;int&gt;
    /// clones into a new RuleTriggerValueOutput&lt;int&gt;. Only the identity fields are copied
    /// here: connections, parent and view are not carried over, and the typed overrides copy Value
    /// and InitValue.
    /// </summary>
    public virtual RuleTriggerIO Clone()
    {
        Type genericType = null;
        if (Direction == RuleTriggerIODirection.Input)
            genericType = typeof(RuleTriggerValueInput<>);
        else if (Direction == RuleTriggerIODirection.Output) genericType = typeof(RuleTriggerValueOutput<>);

        var types = GetType().GenericTypeArguments;
        var defineType = genericType.MakeGenericType(types);

        var ret = Activator.CreateInstance(defineType) as RuleTriggerIO;
        ret.Direction = Direction;
        ret.Name = Name;
        ret.Description = Description;
        ret.Idx = Idx;
        ret.Type = Type;
        return ret;
    }

    public void EditorValueInput<T>(T value,
        Type valueType = null)
    {
        // An input that has connections is skipped, since its value comes from the bound output;
        // outputs are written regardless of connections.
        if (Direction == RuleTriggerIODirection.Input)
        {
            if (Connections.Count == 0)
            {
                // Writes only when the runtime type is exactly the typed port for T; otherwise the
                // call does nothing. Both Value and InitValue are set, so the edited value is also
                // what Serialize stores.
                if (GetType() == typeof(RuleTriggerValueInput<T>))
                {
                    var rtvi = (RuleTriggerValueInput<T>)this;
                    rtvi.Value = value;
                    rtvi.InitValue = value;
                }
            }
        }
        else if (Direction == RuleTriggerIODirection.Output)
        {
            {
                if (GetType() == typeof(RuleTriggerValueOutput<T>))
                {
                    var rtvo = (RuleTriggerValueOutput<T>)this;
                    rtvo.Value = value;
                    rtvo.InitValue = value;
                }
            }
        }
    }

    public void ConnectionsAdd(IRuleTriggerIOConnection connection)
    {
        // The binding is requested before the duplicate check, so it is requested again even when
        // the connection is already listed.
        Assist.BindTo(Assist.WhenAnyValue(connection.Output, "Value"), connection.Input, "Value");

        if (!Connections.Contains(connection))
            Connections.Add(connection);
    }

    public void ConnectionsRemove(IRuleTriggerIOConnection connection)
    {
        Assist.ClearBindTo(Assist.WhenAnyValue(connection.Output, "Value"), connection.Input, "Value");

        if (Connections.Contains(connection))
            Connections.Remove(connection);
    }

    public void Delete()
    {
        // Only the value bindings are cleared; entries stay in Connections, and connections
        // missing either end are passed over.
        Connections.Foreach(connection =>
        {
            if (connection != null && connection.Output != null && connection.Input != null)
                Assist.ClearBindTo(Assist.WhenAnyValue(connection.Output, "Value"), connection.Input, "Value");
            else
            {
            }
        });
    }

    private bool pendingValid = true;
    public bool PendingValid
    {
        get => pendingValid; set { pendingValid = value; OnPropertyChanged(nameof(PendingValid)); }
    }


    public RuleTriggerIO()
    {
    }

    public RuleTriggerIO(string name, string description, bool required = true)
    {
        Name = name;
        Description = description;
    }
}
