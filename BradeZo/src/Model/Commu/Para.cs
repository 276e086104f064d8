/*
 * Holds typed, named parameters and saves them to JSON. Para is the untyped base and ParaValue<T>
 * supplies Value, Min and Max; Para reads and writes Value by reflection, so one code path serves
 * every T. Serialize picks a JSON shape from GenericType, while Deserialize keeps the raw Value
 * text in ValueSerialize and RefreshValue rebuilds the object from it. Referenced objects are
 * resolved by ID from Global.Instance.SimpleSerializes, with a retry every 200 ms through a
 * DelayTask while they are missing. ParaCollection keeps the list, finds parameters by name and
 * type, clones them and updates existing entries from JSON.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QRCoder;
using static BradeZo.Viewer.View.CoreHelper;

namespace BradeZo.Model.Commu
{
    public class Para : ISerialize
    {
        public string Name { get; set; }
        private string showName = "";
        public string ShowName
        {
            // Computed lazily from Name.Map() and cached; assigning an empty string makes the next
            // read map Name again.
            get
            {
                if (showName == "")
                    showName = Name.Map();
                return showName;
            }
            set
            {
                this.showName = value;
            }
        }
        public string Description { get; set; }
        public ParaCollection Parent { get; set; }
        public Type ControlType { get; set; }
        public Type GenericType { get; set; }
        static Type ValueParaType = typeof(ParaValue<>);
        /// <summary>
        /// This instance must be a ParaValue&lt;T&gt;, because the runtime type's first generic
        /// argument is used to build the new ParaValue&lt;T&gt;. The value object is handed over as
        /// is, so a reference-type value such as a list is shared by the original and the clone.
        /// </summary>
        public Para Clone(ParaCollection parent)
        {
            var gt = this.GetType().GenericTypeArguments[0];
            var clone = Activator.CreateInstance(ValueParaType.MakeGenericType(new Type[] { gt })) as Para;
            clone.Name = this.Name;
            clone.Description = this.Description;
            clone.Parent = parent;
            clone.ControlType = this.ControlType;
            clone.GenericType = this.GenericType;
            clone.SetValue(this.GetValue());
            return clone;
        }
        /// <summary>
        /// Cached per instance on first use; the property is looked up by the name Value, which
        /// ParaValue&lt;T&gt; declares.
        /// </summary>
        PropertyInfo valueProperty = null;
        public virtual void SetValue(object val)
        {
            if (valueProperty == null)
                valueProperty = this.GetType().GetProperty("Value", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            valueProperty.SetValue(this, val);
        }
        public virtual object GetValue()
        {
            if (valueProperty == null)
                valueProperty = this.GetType().GetProperty("Value", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return valueProperty.GetValue(this);
        }
        /// <summary>
        /// Writes Name and the simple names of ControlType and GenericType, then Value in a shape
        /// chosen by GenericType. A null value, or a type that matches no branch, leaves Value out.
        /// For example a ParaValue&lt;double&gt; holding 2.5 gives Value 2.5, while a single
        /// ISimpleSerialize object becomes a one-element array.
        /// </summary>
        public JObject Serialize()
        {
            var jobj = new JObject();
            jobj.Add(new JProperty("Name", Name));
            jobj.Add(new JProperty("ControlTypeName", ControlType.Name));
            jobj.Add(new JProperty("GenericTypeName", GenericType.Name));
            object val = GetValue();
            if (val != null)
            {
                if (GenericType == typeof(double))
                {
                    jobj.Add(new JProperty("Value", (double)val));
                }
                else if (GenericType == typeof(DevWithIpInfo))
                {
                    jobj.Add(new JProperty("Value", (val as DevWithIpInfo).Serialize()));
                }
                else if (GenericType == typeof(bool))
                {
                    jobj.Add(new JProperty("Value", (bool)val));
                }
                else if (GenericType == typeof(int))
                {
                    jobj.Add(new JProperty("Value", (int)val));
                }
                else if (GenericType == typeof(string))
                {
                    jobj.Add(new JProperty("Value", (string)val));
                }
                else if (GenericType.GetInterfaces().Contains(typeof(ISimpleSerialize))) //类型实现了自序列化接口
                {
                    var simpleSerialize = val as ISimpleSerialize;
                    var jarr = new JArray();
                    var sjobj = simpleSerialize.SimpleSerialize();
                    sjobj.Add(new JProperty("TypeName", simpleSerialize.GetType().FullName));
                    jarr.Add(sjobj);
                    jobj.Add(new JProperty("Value", jarr));
                }
                else if (GenericType.GenericTypeArguments.Count() > 0 && (GenericType.GetGenericTypeDefinition() == typeof(List<>) || GenericType.GetGenericTypeDefinition() == typeof(Global.SafeList<>) || GenericType.GetGenericTypeDefinition() == typeof(Global.SafeListObserverable<>)))
                {
                    if (GenericType.GenericTypeArguments[0].GetInterfaces().Contains(typeof(ISimpleSerialize)))
                    {
                        var jarr = new JArray();
                        var enm = val as System.Collections.IEnumerable;
                        foreach (var mVal in enm)
                        {
                            ISimpleSerialize ss = mVal as ISimpleSerialize;
                            var sjobj = ss.SimpleSerialize();
                            sjobj.Add(new JProperty("TypeName", mVal.GetType().FullName));
                            jarr.Add(sjobj);
                        }
                        jobj.Add(new JProperty("Value", jarr));
                    }
                    else if (GenericType.GenericTypeArguments[0] == typeof(DevWithIpInfo))
                    {
                        var jarr = new JArray();
                        var enm = val as System.Collections.IEnumerable;
                        foreach (var item in enm)
                        {
                            var p = item as DevWithIpInfo;
                            var jt = p.Serialize();
                            jarr.Add(jt);
                        }
                        jobj.Add(new JProperty("Value", jarr));
                    }
                }
            }
            return jobj;
        }
        public string ValueSerialize { get; set; }

        /// <summary>
        /// Resets the value first, so JSON without Value leaves the parameter cleared. The raw
        /// token text is kept in ValueSerialize so RefreshValue can run again later, and
        /// RefreshValue's errors are swallowed here.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            SetValue(null);
            var jtoken = jobj["Value"];
            // JToken.ToString gives plain text for a number or string and JSON text for objects
            // and arrays, which the branches below parse again.
            ValueSerialize = jobj["Value"]?.ToString();
            if (jtoken != null)
            {
                try
                {
                    RefreshValue();
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Rebuilds the value from ValueSerialize according to GenericType, and does nothing when
        /// ValueSerialize is null or empty. Branches that clear ValueSerialize are finished.
        /// Branches that find none of the referenced objects in Global.Instance.SimpleSerializes
        /// schedule themselves again, so restoring can complete once those objects are registered.
        /// </summary>
        public void RefreshValue()
        {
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
            else if (GenericType == typeof(DevWithIpInfo))
            {
                var tempjobj = JObject.Parse(ValueSerialize);
                DevWithIpInfo temp = new DevWithIpInfo();
                temp.Deserialize(null, tempjobj);
                SetValue(temp);
            }
            else if (GenericType == typeof(int))
            {
                SetValue(ValueSerialize.ToInteger());
            }
            else if (GenericType == typeof(string))
            {
                SetValue(ValueSerialize.ToString());
            }
            else if (GenericType.GetInterfaces().Contains(typeof(ISimpleSerialize))) //类型实现了自序列化接口
            { 
                // Each entry with a TypeName is looked up by its ID, and every match is set, so
                // the last one found wins. val keeps the result of the last such entry, and when
                // it is null a retry is scheduled. ValueSerialize is kept after a match, so a
                // later RefreshValue repeats the lookup; an empty array clears it.
                var jarr = JArray.Parse(ValueSerialize);
                if (jarr.Count != 0)
                {
                    object val = null;
                    foreach (var jitem in jarr)
                    {
                        if (jitem["TypeName"] != null)
                        {
                            var typeName = jitem["TypeName"].ToString();
                            Type type = Type.GetType(typeName);
                            val = Global.Instance.SimpleSerializes.Where(x => x.ID == jitem["ID"].JTokenToGuid() && x.ID != Guid.Empty).FirstOrDefault();
                            if (val != null)
                            {
                                try
                                {
                                    SetValue(val);
                                }
                                catch { }
                            }
                        }
                    }
                    if (val == null)
                    {
                        delayTask.Action(() => { RefreshValue(); });
                    }
                }
                else ValueSerialize = null;
            }
            else if (GenericType.GenericTypeArguments.Count() > 0 && GenericType.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (GenericType.GenericTypeArguments[0].GetInterfaces().Contains(typeof(ISimpleSerialize)))
                {
                    var jarr = JArray.Parse(ValueSerialize);
                    System.Collections.IList obj = null;
                    // Builds a fresh list of the declared type and adds every entry whose ID
                    // resolves. The value is set only if at least one entry resolved; otherwise
                    // the whole array is tried again after 200 ms.
                    obj = Activator.CreateInstance(GenericType) as System.Collections.IList;
                    if (jarr.Count != 0)
                    {
                        foreach (var jitem in jarr)
                        {
                            if (jitem["TypeName"] != null)
                            {
                                var typeName = jitem["TypeName"].ToString();
                                Type type = Type.GetType(typeName);
                                ISimpleSerialize temp = Global.Instance.SimpleSerializes.Where(x => x.ID == jitem["ID"].JTokenToGuid() && x.ID != Guid.Empty).FirstOrDefault();
                                if (temp != null)
                                {
                                    try
                                    {
                                        obj.Add(temp);
                                    }
                                    catch { }
                                }
                            }
                        }
                        if (obj != null && obj.Count > 0)
                        {
                            SetValue(obj);
                            ValueSerialize = null;
                        }
                        else
                        {
                            delayTask.Action(() => { RefreshValue(); });
                        }
                    }
                    else ValueSerialize = null;
                }
                else if (GenericType.GenericTypeArguments[0] == typeof(DevWithIpInfo))
                {
                    // DevWithIpInfo entries need no lookup here: each is rebuilt from its own JSON
                    // and resolves its Dev link through its own delayed retries. The list is
                    // therefore set at once, and it is empty when the array is.
                    var jarr = JArray.Parse(ValueSerialize);
                    System.Collections.IList obj = null;
                    obj = Activator.CreateInstance(GenericType) as System.Collections.IList;
                    if (jarr.Count != 0)
                    {
                        foreach (var jitem in jarr)
                        {
                            DevWithIpInfo temp = new DevWithIpInfo();
                            temp.Deserialize(null, jitem as JObject);
                            obj.Add(temp);
                        }
                    }
                    SetValue(obj);
                    ValueSerialize = null;
                }
            }
            else if (GenericType.GenericTypeArguments.Count() > 0 && (GenericType.GetGenericTypeDefinition() == typeof(Global.SafeList<>) || GenericType.GetGenericTypeDefinition() == typeof(Global.SafeListObserverable<>)))
            {
                // SafeList types are handled by reflection on Add and Count rather than through
                // IList. A missing Count property leaves cnt at 0, which is treated as no matches
                // and retried.
                if (GenericType.GenericTypeArguments[0].GetInterfaces().Contains(typeof(ISimpleSerialize)))
                {
                    var jarr = JArray.Parse(ValueSerialize);
                    System.Collections.IEnumerable obj = null;
                    obj = Activator.CreateInstance(GenericType) as System.Collections.IEnumerable;
                    if (jarr.Count != 0)
                    {
                        var addMethod = GenericType.GetMethod("Add");
                        PropertyInfo cntPI = GenericType.GetProperty("Count", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        foreach (var jitem in jarr)
                        {
                            if (jitem["TypeName"] != null)
                            {
                                var typeName = jitem["TypeName"].ToString();
                                Type type = Type.GetType(typeName);
                                ISimpleSerialize val = Global.Instance.SimpleSerializes.Where(x => x.ID == jitem["ID"].JTokenToGuid() && x.ID != Guid.Empty).FirstOrDefault();
                                if (val != null)
                                {
                                    try
                                    {
                                        if (addMethod != null)
                                        {
                                            addMethod.Invoke(obj, new object[] { val });
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                        int cnt = 0;
                        if (cntPI != null)
                        {
                            cnt = (int)cntPI.GetValue(obj);
                        }

                        // For example, two entries with only one registered ID give cnt 1, so the
                        // value is set and ValueSerialize cleared; with neither registered, a
                        // retry follows.
                        if (obj != null && cnt > 0)
                        {
                            SetValue(obj);
                            ValueSerialize = null;
                        }
                        else
                        {
                            delayTask.Action(() => { RefreshValue(); });
                        }
                    }
                    else ValueSerialize = null;
                }
                else if (GenericType.GenericTypeArguments[0] == typeof(DevWithIpInfo))
                {
                    // The value is set only when an Add method exists, while ValueSerialize is
                    // cleared either way.
                    var jarr = JArray.Parse(ValueSerialize);
                    var obj = Activator.CreateInstance(GenericType);
                    if (obj != null)
                    {
                        var addMethod = GenericType.GetMethod("Add");
                        if (addMethod != null)
                        {
                            if (jarr.Count != 0)
                            {
                                foreach (var jitem in jarr)
                                {
                                    DevWithIpInfo temp = new DevWithIpInfo();
                                    temp.Deserialize(null, jitem as JObject);
                                    addMethod.Invoke(obj, new object[] { temp });
                                }
                            }
                            SetValue(obj);
                        }
                    }
                    ValueSerialize = null;
                }
            }
        }

        /// <summary>
        /// One DelayTask per parameter: scheduling a retry cancels one still pending, so at most
        /// one RefreshValue retry waits at a time.
        /// </summary>
        DelayTask delayTask = new DelayTask(200, false);

        PropertyInfo valueProperty2 = null;
    }
    public class ParaValue<T> : Para
    {
        /// <summary>
        /// GenericType comes from T, e.g. typeof(int) for ParaValue&lt;int&gt;. Serialize and
        /// RefreshValue switch on it, and ParaCollection.Get matches against it.
        /// </summary>
        public ParaValue()
        {
            this.GenericType = this.GetType().GenericTypeArguments[0];
        }
        public T Value { get; set; }
        public T Min { get; set; }
        public T Max { get; set; }
    }
    public class ParaCollection : ISerialize
    {
        public object Parent { get; set; }
        public Global.SafeList<Para> Paras { get; set; } = new Global.SafeList<Para>();
        public void Add(Para para)
        {
            Paras.Add(para);
        }
        public void AddRange(IList<Para> paras)
        {
            Paras.AddRange(paras);
        }
        public void AddRange(params Para[] paras)
        {
            Paras.AddRange(paras);
        }
        /// <summary>
        /// Matches the exact type T and the name ignoring case and surrounding spaces, and returns
        /// null when nothing matches. For example Get&lt;int&gt;(" Port ") finds a
        /// ParaValue&lt;int&gt; named "port" but not a ParaValue&lt;double&gt; of that name.
        /// </summary>
        public ParaValue<T> Get<T>(string name)
        {
            var r = Paras.Where(x => x.GenericType == typeof(T) && x.Name.ToLower().Trim() == name.ToLower().Trim()).FirstOrDefault();
            if (r == null)
                return null;
            return r as ParaValue<T>;
        }
        /// <summary>
        /// Uses the same match as Get but returns the value itself, or default(T) when nothing
        /// matches, e.g. 0 for int and null for string.
        /// </summary>
        public T Take<T>(string name)
        {
            var r = Paras.Where(x => x.GenericType == typeof(T) && x.Name.ToLower().Trim() == name.ToLower().Trim()).FirstOrDefault();
            if (r == null)
                return default(T);
            return (r as ParaValue<T>).Value;
        }
        /// <summary>
        /// Clones every parameter with the new collection as its parent, so each copy's Parent
        /// points at the clone.
        /// </summary>
        public ParaCollection Clone(object parent)
        {
            ParaCollection clone = new ParaCollection();
            clone.Parent = parent;
            Paras.Foreach(para =>
            {
                clone.Add(para.Clone(clone));
            });
            return clone;
        }
        /// <summary>
        /// The array is stored under the runtime type name, e.g. "ParaCollection", and Deserialize
        /// reads the same key.
        /// </summary>
        public JObject Serialize()
        {
            var jobj = new JObject();
            var jarr = new JArray();
            Paras.Foreach(para =>
            {
                jarr.Add(para.Serialize());
            });
            jobj.Add(new JProperty(this.GetType().Name, jarr));
            return jobj;
        }
        /// <summary>
        /// Updates only parameters already in Paras whose Name matches exactly and
        /// case-sensitively, unlike Get. Unknown entries are ignored and no parameter is added. The
        /// JSON must hold an array under the type-name key.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            var jarr = jobj[this.GetType().Name] as JArray;
            foreach (var jitem in jarr)
            {
                string paraName = jitem["Name"].ToString();
                var target = Paras.Where(x => x.Name == paraName).FirstOrDefault();
                if (target != null)
                {
                    target.Deserialize(null, jitem as JObject);
                }
            }
        }
    }
}
