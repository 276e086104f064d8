/*
 * Holds one typed rule parameter and moves its value between the object and JSON. RuleParaN
 * carries the metadata and works on the value by reflection on the Value property;
 * RuleParaValue<T> supplies that property and records T in GenericType. On load, Deserialize keeps
 * the raw JSON in ValueSerialize, and RefreshValue turns it into a value. List items are resolved
 * by ID against Global.Instance.SimpleSerializes and retried later through a DelayTask while none
 * can be found.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using BradeZo.Viewer.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BradeZo.Model.Interface
{
    //单个传入参数
    public class RuleParaValue<T> : RuleParaN, IRuleParaValue<T>
    {
        public T Value { get; set; }
        public T Min { get; set; }
        public T Max { get; set; }

        public RuleParaValue()
        {
            // GetType() returns the closed RuleParaValue<T>, so its first type argument is T.
            GenericType = this.GetType().GenericTypeArguments[0];
        }
    }

    public class RuleParaN : IRuleParaN, DalmeTo.ISerialize
    {
        public string Name { get; set; }
        string showName = "";
        public string ShowName
        {
            get {
                if (showName == "")
                    showName = CoreHelper.Map(Name);
                return showName;
            }
            set => showName = value;
        }

        public string Description { get; set; }
        public IRuleN Parent { get; set; }
        public Type ControlType { get; set; }
        public Type GenericType { get; set; }

        public RuleParaN Clone(IRuleN parent)
        {
            // Requires the instance to be a closed RuleParaValue<T>; a plain RuleParaN has no
            // generic arguments, so this indexing would throw.
            var type = this.GetType().GenericTypeArguments[0];
            var clone = Activator.CreateInstance(ValueParaType.MakeGenericType(type)) as RuleParaN;
            clone.Name = this.Name;
            clone.Description = this.Description;
            clone.Parent = parent;
            clone.ControlType = this.ControlType;
            clone.GenericType = this.GenericType;
            // The value is carried over by reference, so for a List value the clone and the source
            // share one list instance.
            clone.SetValue(this.GetValue());
            return clone;
        }

        /// <summary>
        /// Cached per instance on first use. The lookup is by name on the runtime type, so it finds
        /// RuleParaValue&lt;T&gt;.Value.
        /// </summary>
        PropertyInfo valueProperty = null;
        public void SetValue(object val)
        {
            if (valueProperty == null)
                valueProperty = this.GetType().GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
            valueProperty.SetValue(this, val);
        }

        public object GetValue()
        {
            if (valueProperty == null)
                valueProperty = this.GetType().GetProperty("Value", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
            return valueProperty.GetValue(this);
        }

        public JObject Serialize()
        {
            JObject jObject = new JObject();
            jObject.Add(new JProperty("Name", Name));
            // Deserialize does not read ControlTypeName or GenericTypeName back.
            jObject.Add(new JProperty("ControlTypeName", ControlType.Name));
            jObject.Add(new JProperty("GenericTypeName", GenericType.Name));
            var val = GetValue();
            // Only double, bool, and lists whose element type implements ISimpleSerialize produce
            // a Value entry. Any other type, or a null value, is saved without one.
            if (val != null)
            {
                if (GenericType == typeof(double))
                {
                    jObject.Add(new JProperty("Value", (double)val));
                }
                else if (GenericType == typeof(bool))
                {
                    jObject.Add(new JProperty("Value", (bool)val));
                }
                else if (GenericType.IsGenericType && GenericType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    if (GenericType.GenericTypeArguments[0].GetInterfaces().Contains(typeof(ISimpleSerialize)))
                    {
                        var array = new JArray();
                        var list = val as System.Collections.IList;
                        foreach (var item in list)
                        {
                            var ssitem = item as ISimpleSerialize;
                            var jssItem = ssitem.SimpleSerialize();
                            // RefreshValue skips saved items that lack TypeName; it finds each
                            // item again by its ID.
                            jssItem.Add(new JProperty("TypeName", item.GetType().FullName));
                            array.Add(jssItem);
                        }
                        jObject.Add(new JProperty("Value", array));
                    }
                }
            }

            return jObject;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // The value is reset first, so a saved entry without a Value leaves the parameter
            // cleared: null, or the zero default for double and bool.
            SetValue(null);
            JToken vToken = jobj["Value"];
            ValueSerialize = jobj["Value"]?.ToString();
            if (vToken != null)
                RefreshValue();
        }

        public string ValueSerialize { get; set; }

        DelayTask delayTask = new DelayTask(200, true);
        public void RefreshValue()
        {
            // Nothing is pending here: either no Value was saved, or an earlier call already
            // resolved it and cleared ValueSerialize.
            if (string.IsNullOrEmpty(ValueSerialize))
                return;
            if (GenericType == typeof(double))
            {
                SetValue(ValueSerialize.ToDouble());
            }
            else if (GenericType == typeof(bool))
            {
                SetValue(ValueSerialize.ToBoolean());
            }
            else if (GenericType.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (GenericType.GenericTypeArguments[0].GetInterfaces().Contains(typeof(ISimpleSerialize)))
                {
                    var array = JArray.Parse(ValueSerialize);
                    System.Collections.IList va = null;
                    // A fresh list of the exact parameter type, for example List<StationView>, so
                    // that SetValue matches the Value property.
                    va = Activator.CreateInstance(GenericType) as System.Collections.IList;
                    if (array.Count != 0)
                    {
                        foreach (var jitem in array)
                        {
                            if (jitem["TypeName"] != null)
                            {
                                string typename = jitem["TypeName"].ToString();
                                var type = Type.GetType(typename);
                                // Items are found by matching their saved ID against the objects
                                // registered in Global.Instance.SimpleSerializes. An empty Guid
                                // never matches, and entries with no match are dropped.
                                var ss = Global.Instance.SimpleSerializes.
                                    Where(x => x.ID == jitem["ID"].JTokenToGuid() && x.ID != Guid.Empty).FirstOrDefault();
                                if (ss != null)
                                {
                                    // Add on the typed list throws for an object of another type,
                                    // so such objects are skipped silently.
                                    try
                                    {
                                        va.Add(ss);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }

                        // Once at least one item resolves, the value is set and ValueSerialize is
                        // cleared so later calls do nothing. For example, three saved items of
                        // which two are found give a list of two.
                        if (va != null && va.Count > 0)
                        {
                            SetValue(va);
                            ValueSerialize = null;
                        }
                        else
                            delayTask.Action(() =>
                            {
                                RefreshValue();
                            });
                    }
                    else
                    {
                        // A saved empty array yields an empty list straight away, with no retry.
                        SetValue(va);
                        ValueSerialize = null;
                    }
                }
            }
        }

        /// <summary>
        /// The open generic definition that Clone uses to build a RuleParaValue&lt;T&gt; with the
        /// same T.
        /// </summary>
        static Type ValueParaType = typeof(RuleParaValue<>);
    }
}
