/*
 * Typed output port holding a Value of T, with notification, mirror and preview handled as in the
 * input port. InitValue here is a plain property with no mirror and no change event. Serialize and
 * Deserialize store InitValue as a string, converted through Assist.ConvertTo.
 */
using System;
using BradeZo.Model.Interface;
using Newtonsoft.Json.Linq;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System.Resources;
using Path = System.IO.Path;
using StringAlignment = System.Drawing.StringAlignment;


namespace BradeZo.Model.Rule;

public class RuleTriggerValueOutput<T> : RuleTriggerIOOutput, IRuleTriggerValueIO<T>
{
    private T _value = default(T);
    public T Value
    {
        get => _value;
        set
        {
            // Same order as the input port: notify with ValueSender, then store the field and
            // refresh the untyped mirror and preview text.
            this.OnNotifyChanged(ref _value, ValueSender, value);
            _value = value; ValueMirror = value; ValuePreview = value?.ToString(); OnPropertyChanged(nameof(Value));
        }
    }


    public T InitValue { get; set; }

    public override Newtonsoft.Json.Linq.JObject Serialize()
    {
        var json = base.Serialize();
        object initValue = "";
        if (InitValue != null)
            Assist.ConvertTo<string>(typeof(string), InitValue.GetType(), InitValue, ref initValue);

        json.Add(new JProperty("Name", Name));
        json.Add(new JProperty("Type", Type.FullName));
        json.Add(new JProperty("InitValue", initValue));
        return json;
    }

    public override void Deserialize(object obj, JObject jobj)
    {
        base.Deserialize(obj, jobj);

        var valueStr = jobj["InitValue"].ToString();
        object initValue = null;
        var computeContinue = false;
        // For non-string T, an empty string leaves InitValue as it is; for string T, the empty
        // string is passed to the conversion.
        if (valueStr == null || valueStr == "")
        {
            if (typeof(T) != typeof(string))
                computeContinue = true;
        }


        if (!computeContinue)
        {
            Assist.ConvertTo<T>(typeof(T), typeof(string), valueStr, ref initValue);
            InitValue = (T)initValue;
        }
    }

    public RuleTriggerValueOutput()
    {
    }

    public RuleTriggerValueOutput(string name, string description,
        Type editorType = null) : base(name, description)
    {
        // Type records T for Serialize and Clone.
        Type = typeof(T);
    }

    public override RuleTriggerIO Clone()
    {
        var ret = base.Clone();
        var rtvo = ret as RuleTriggerValueOutput<T>;
        // The current Value is copied as well as InitValue onto the new port.
        rtvo.Value = Value;
        rtvo.InitValue = InitValue;
        return ret;
    }
}
