/*
 * Typed input port holding a Value of T and an InitValue used as its stored default. Setting Value
 * notifies through OnNotifyChanged and refreshes the untyped mirror and text preview. Serialize
 * writes InitValue as a string, and Deserialize converts it back through Assist.ConvertTo.
 */
using System;
using System.Resources;
using Newtonsoft.Json.Linq;
using BradeZo.Model.Commu;
using static BradeZo.Model.Global;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using Application = System.Windows.Application;
using Path = System.IO.Path;
using StringAlignment = System.Drawing.StringAlignment;

namespace BradeZo.Model.Rule;

public class RuleTriggerValueInput<T> : RuleTriggerIOInput, IRuleTriggerValueIO<T>
{
    private T _value = default;

    private T _initValue = default;

    private DateTime record = DateTime.Now;

    public T Value
    {
        get => _value;
        set
        {
            // OnNotifyChanged receives ValueSender and a ref to the field. The assignment after it
            // makes sure the field holds the new value, and the mirror and preview string follow;
            // the preview is null when the value is null.
            this.OnNotifyChanged(ref _value, ValueSender, value);
            _value = value; ValueMirror = value; ValuePreview = value?.ToString(); OnPropertyChanged(nameof(Value));
        }
    }

    public T InitValue
    {
        get => _initValue;
        set
        {
            _initValue = value; InitValueMirror = value; OnPropertyChanged(nameof(InitValue));
        }
    }

    public override JObject Serialize()
    {
        var json = base.Serialize();
        object initValue = "";
        // A null InitValue is stored as an empty string.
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
        // An empty stored string is converted only when T is string. For other types it leaves
        // InitValue unchanged: with T int, "" keeps the current InitValue, while "5" is converted.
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

    public RuleTriggerValueInput()
    {
    }

    public RuleTriggerValueInput(string name, string description, bool required = true, Type editorType = null) :
        base(name, description, required)
    {

        // Type records T so Serialize can write its full name and Clone can copy it.
        Type = typeof(T);

        
    }

    public override RuleTriggerIO Clone()
    {
        var ret = base.Clone();
        var rtvi = ret as RuleTriggerValueInput<T>;
        // Assigning through Value fires the clone's change notifications.
        rtvi.Value = Value;
        rtvi.InitValue = InitValue;
        return ret;
    }
}
