/*
 * Declares one named parameter with display name, value type and default, and raises
 * PropertyChanged when either name changes. Serialize writes the type by full name and the default
 * as text through CoreHelper. Deserialize reverses this, resolving the type name first with
 * Type.GetType and then by scanning the loaded assemblies.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BradeZo.Modules.Castle
{
    public class ParaDefine : IParaDefine, IDisposable, ISerialize, INotifyPropertyChanged
    {
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string name = "";
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        private string showName = "";
        public string ShowName
        {
            get
            {
                return showName;
            }
            set
            {
                showName = value;
                OnPropertyChanged("ShowName");
            }
        }
        public Type ValueType { get;set; }
        public object DefaultValue { get; set; }

        public JObject Serialize()
        {
            JObject res = new JObject();
            res.Add(new JProperty("Name", Name));
            res.Add(new JProperty("ShowName", ShowName));
            res.Add(new JProperty("ValueType", ValueType?.FullName));
            res.Add(new JProperty("DefaultValue", CoreHelper.convertToString(DefaultValue)));
            return res;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            Name = jobj["Name"].ToString();
            ShowName = jobj["ShowName"]?.ToString();
            // Type.GetType with a name that is not assembly-qualified only searches the calling
            // assembly and the core library, so types from other loaded assemblies are found by
            // the FindLoadedType fallback.
            if(jobj["ValueType"]!= null)
                ValueType = Type.GetType(jobj["ValueType"].ToString()) ?? FindLoadedType(jobj["ValueType"].ToString());
            // DefaultValue is only restored when the type resolved; otherwise it keeps its
            // previous value.
            if (ValueType != null)
                DefaultValue = CoreHelper.fromString(jobj["DefaultValue"].ToString(), ValueType, null);
        }

        private static Type FindLoadedType(string typeName)
        {
            // Returns the first match in load order, or null when no loaded assembly defines the
            // full name.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(typeName);
                if (t != null)
                    return t;
            }
            return null;
        }

        public void Dispose()
        {
        }
    }
}
