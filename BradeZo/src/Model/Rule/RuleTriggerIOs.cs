/*
 * Ordered collection of the ports belonging to one trigger, with lookup by name.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;

namespace BradeZo.Model.Rule;

public class RuleTriggerIOs : IRuleTriggerIOs
{
    /// <summary>
    /// Returns the first port with that name, or null if none matches.
    /// </summary>
    public virtual IRuleTriggerIO this[string name] => IOs.Where(x => x.Name == name).FirstOrDefault();

    public JObject Serialize()
    {
        var json = new JObject();
        return null;
    }

    public void Deserialize(object obj, JObject jobj)
    {
    }

    public IRuleTriggerN Parent { get; set; }

    /// <summary>
    /// Sets the port's Parent and sets its Idx to its list position; for example, the third port
    /// added gets 2. Returns this for chaining.
    /// </summary>
    public IRuleTriggerIOs Add(IRuleTriggerIO io)
    {
        IOs.Add(io);
        io.Parent = this;
        io.Idx = IOs.IndexOf(io);
        return this;
    }

    public void Delete()
    {
        IOs.Foreach(io => { io.Delete(); });
    }

    public SafeList<IRuleTriggerIO> IOs { get; set; } = new();
}
