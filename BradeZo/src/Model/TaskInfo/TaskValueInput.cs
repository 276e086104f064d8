/*
 * A typed input port that keeps a current Value and a separate InitValue, mirroring each into
 * TaskIO's untyped mirror properties and raising change notifications. Unless an editor type is
 * given, construction picks a check-box editor for bool or bool? and a text box for anything else.
 * Only InitValue is persisted: Serialize writes it as text together with Name and the type's full
 * name, and Deserialize converts it back and copies it into Value.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Interface;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BradeZo.Model.TaskInfo
{
    public class TaskValueInput<T> : TaskIOInput, ITaskValueIO<T>
    {
        private T _value = default(T);
        public T Value
        {
            get { return _value; }
            set
            {
                // OnNotifyChanged receives the field by ref, together with ValueSender, before the
                // assignment. ValuePreview becomes null for a null value.
                this.OnNotifyChanged<T>(ref _value,ValueSender,value,"Value");
                _value = value;
                ValueMirror = value;
                ValuePreview = value?.ToString();
                OnPropertyChanged("Value");
            }
        }
        private T _initValue = default(T);
        public T InitValue
        {
            get
            {
                return _initValue;
            }
            set
            {
                _initValue = value;
                InitValueMirror = value;
                OnPropertyChanged("InitValue");
            }
        }
        DateTime record = DateTime.Now;
        public TaskValueInput() :
            base()
        {

        }

        public TaskValueInput(string name,string description,bool required = true,Type editorType = null) : 
            base(name,description,required)
        {
            Type = typeof(T);
            EditorType = editorType;
            if (editorType == null)
            {
                if (Type == typeof(bool) || Type == typeof(bool?))
                {
                    EditorType = typeof(View.Task.EditorCheckBox);
                }
                else
                {
                    EditorType= typeof(View.Task.EditorTextBox);
                }
            }
        }

        /// <summary>
        /// Relies on base.Clone producing a TaskValueInput&lt;T&gt;. Both values are copied through
        /// their setters, so the copy's mirrors and notifications update too.
        /// </summary>
        public override TaskIO Clone()
        {
            TaskIO ret = base.Clone();
            TaskValueInput<T> tci = ret as TaskValueInput<T>;
            tci.Value = this.Value;
            tci.InitValue = this.InitValue;
            return ret;
        }
        public override JObject Serialize()
        {
            var ret = base.Serialize();
            object str = "";
            // A null InitValue is written as an empty string.
            if (InitValue != null)
                Assist.ConvertTo<string>(typeof(string), InitValue.GetType(), InitValue,ref str);
            ret.Add(new JProperty("Name", Name));
            ret.Add(new JProperty("Type", Type.FullName));
            ret.Add(new JProperty("InitValue", str));
            return ret;
        }

        public override void Deserialize(object obj,JObject jobj)
        {
            base.Deserialize(obj,jobj);
            string str = jobj["InitValue"].ToString();
            object value = null;
            bool reject = false;
            // An empty stored value is accepted only when T is string. For any other type it is
            // skipped, and InitValue keeps its default.
            if (str == null || str == "")
            {
                if (typeof(T) != typeof(string))
                {
                    reject = true;
                }
                
            }
            if (!reject)
            {
                bool success = false;
                // A conversion exception is swallowed and leaves both values unchanged. On
                // success, Value is set to the loaded InitValue.
                try
                {
                    Assist.ConvertTo<T>(typeof(T), typeof(string), str, ref value);
                    InitValue = (T)value;
                    success = true;
                }
                catch (Exception ex)
                { }
                if (success)
                    Value = InitValue;
            }
        }

    }
}
