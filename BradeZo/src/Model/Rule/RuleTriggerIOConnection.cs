/*
 * Links an output port to an input port and persists that link. Constructing it with endpoints, or
 * deserializing it, registers it with each end through ConnectionsAdd, which binds the output's
 * Value to the input's Value. Serialize records each end by its owning trigger's ID, index and
 * name. Deserialize looks the trigger up by ID in a RuleTriggerCollection and the port by name, so
 * the triggers must already be loaded.
 */
using BradeZo.Model.Interface;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace BradeZo.Model.Rule;

public class RuleTriggerIOConnection : IRuleTriggerIOConnection
{
    public IRuleTriggerIO Input { get; set; }

    public IRuleTriggerIO Output { get; set; }

    public object View { get; set; }

    public RuleTriggerIOConnection CloneFrom { get; set; }

    /// <summary>
    /// The copy shares the same endpoint ports but does not register with them, so it carries no
    /// binding of its own.
    /// </summary>
    public RuleTriggerIOConnection Clone()
    {
        var ret = new RuleTriggerIOConnection();
        ret.Input = Input;
        ret.Output = Output;
        return ret;
    }

    public JObject Serialize()
    {
        var json = new JObject();
        if (Input != null)
        {
            // Input.Parent is the port collection and its Parent is the trigger, so the ID key is
            // written only when the port sits in a collection owned by a trigger.
            if (Input != null && Input.Parent != null && Input.Parent.Parent != null)
                json.Add(new JProperty("InputParentID", Input.Parent.Parent?.ID));
            json.Add(new JProperty("InputIdx", Input.Idx));
            json.Add(new JProperty("InputName", Input.Name));
        }

        if (Output != null)
        {
            if (Output != null && Output.Parent != null && Output.Parent.Parent != null)
                json.Add(new JProperty("OutputParentID", Output.Parent.Parent?.ID));
            json.Add(new JProperty("OutputIdx", Output.Idx));
            json.Add(new JProperty("OutputName", Output.Name));
        }

        return json;
    }

    public void Deserialize(object obj, JObject jobj)
    {
        if (jobj == null) return;

        // These defaults stand for a missing key; an end whose trigger or port is not found is
        // left null.
        var inputParentID = -1;
        var inputIdx = -1;
        var inputName = "";

        var outputParentID = -1;
        var outputIdx = -1;
        var outputName = "";

        if (jobj["InputParentID"] != null) inputParentID = jobj["InputParentID"].ToObject<int>();

        if (jobj["InputIdx"] != null) inputIdx = jobj["InputIdx"].ToObject<int>();

        if (jobj["InputName"] != null) inputName = jobj["InputName"].ToObject<string>();

        if (jobj["OutputParentID"] != null) outputParentID = jobj["OutputParentID"].ToObject<int>();

        if (jobj["OutputIdx"] != null) outputIdx = jobj["OutputIdx"].ToObject<int>();
        if (jobj["OutputName"] != null) outputName = jobj["OutputName"].ToObject<string>();

        if (obj != null)
        {
            var ruleTriggerCollection = obj as RuleTriggerCollection;

            // Ports are matched by Name within the trigger whose ID matches; the stored indexes
            // take no part in the lookup.
            var inputParent = ruleTriggerCollection.Triggers.Where(x => x.ID == inputParentID).FirstOrDefault();
            var input = inputParent?.Inputs.IOs.Where(x => x.Name == inputName)
                .FirstOrDefault();
            var outputParent = ruleTriggerCollection.Triggers.Where(x => x.ID == outputParentID).FirstOrDefault();
            var output = outputParent?.Outputs.IOs.Where(x => x.Name == outputName)
                .FirstOrDefault();

            // Ends that were not found stay null and are skipped by the ConnectionsAdd calls.
            Input = input;
            Output = output;
            Input?.ConnectionsAdd(this);
            Output?.ConnectionsAdd(this);
        }
    }

    public RuleTriggerIOConnection()
    {
    }

    public RuleTriggerIOConnection(IRuleTriggerIO input, IRuleTriggerIO output)
    {
        Input = input;
        Output = output;

        if (input != null) input.ConnectionsAdd(this);
        if (output != null) output.ConnectionsAdd(this);
    }
}
