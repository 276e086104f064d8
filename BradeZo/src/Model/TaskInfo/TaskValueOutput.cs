/*
 * TaskValueOutput<T> is a typed output slot. Value holds the runtime result and mirrors it into
 * ValueMirror and ValuePreview. InitValue holds the initial value that gets persisted. Serialize
 * writes the name, the type's full name and InitValue as a string. Deserialize converts that
 * string back to T and assigns it to both InitValue and Value. The constructor picks a checkbox
 * editor for bool and a textbox for other types unless an editor type is given.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Model.Interface;
using BradeZo.View.Task;
using System;

namespace BradeZo.Model.TaskInfo
{
    public class TaskValueOutput<T> : TaskIOOutput, ITaskValueIO<T>
    {
        private T _value = default(T);
        public T Value
        {
            get => _value;
            set
            {
                this.OnNotifyChanged(ref _value, ValueSender, value);
                _value = value;
                ValueMirror = value;
                // A null value gives a null preview. The "Value" notification that follows is the
                // property connections watch through WhenAnyValue("Value").
                ValuePreview = value?.ToString();
                OnPropertyChanged("Value");
            }
        }
        public T InitValue { get; set; }
        /// <summary>
        /// InitValue is saved as a string. When InitValue is null, an empty string is
        /// written.
        /// </summary>
        public override JObject Serialize()
        {
            JObject jobj = base.Serialize();
            object val = "";
            // A null InitValue keeps the preset empty string.
            if (InitValue != null)
               Assist.ConvertTo<string>(typeof(string), InitValue.GetType(), InitValue, ref val);
            jobj.Add(new JProperty("Name", Name));
            jobj.Add(new JProperty("Type", Type.FullName));
            jobj.Add(new JProperty("InitValue", val));
            return jobj;
        }
        public override void Deserialize(object obj,JObject jobj)
        {
            base.Deserialize(obj,jobj);
            // Appending "" turns a missing token into "", so val is never null here.
            string val = jobj["InitValue"]+"";
            object targetVal = null;
            bool isErr = false;
            if(val == null || val =="")
            {
                // An empty string is accepted only when T is string. For any other T, InitValue
                // and Value are left unchanged.
                if (typeof(T) != typeof(string))
                {
                    isErr = true;
                }
            }
            if(!isErr)
            {
                bool convertSucc = false;
                try
                {
                    Assist.ConvertTo<T>(typeof(T), typeof(string), val, ref targetVal);
                    InitValue = (T)targetVal;
                    convertSucc = true;
                }
                catch
                {
                }
                // If conversion or the cast fails, InitValue and Value both stay as they were.
                if (convertSucc)
                    Value = InitValue;
            }
        }

        public TaskValueOutput()
        {
        }
        /// <param name="editorType">在设计流程块时,该参数在哪里编辑</param>
        public TaskValueOutput(string name, string description,Type editorType=null) : base(name, description)
        {
            Type = typeof(T);
            EditorType = editorType;
            // With no editor type given, T=bool gets EditorCheckBox and every other T, such as
            // int, gets EditorTextBox.
            if (editorType == null)
            {
                if (Type == typeof(bool))
                    EditorType = typeof(EditorCheckBox);
                else
                    EditorType = typeof(EditorTextBox);
            }
        }

        /// <summary>
        /// The base clone already has this generic type. Assigning Value here also refreshes the
        /// copy's ValueMirror and preview.
        /// </summary>
        public override TaskIO Clone()
        {
            var task =  base.Clone();
            TaskValueOutput<T> io = task as TaskValueOutput<T>;
            io.Value = this.Value;
            io.InitValue = this.InitValue;
            return task;
        }
    }
}
