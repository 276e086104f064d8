/*
 * TaskIO is the base for one input or output slot of a task item. It holds the slot's metadata,
 * its connections and a string preview for the designer. The typed Value lives in the generic
 * subclasses TaskValueInput<T> and TaskValueOutput<T>. SetValue reaches that Value by reflection,
 * and EditorValueInput reaches it by casting. A connection ties an output's "Value" to an input's
 * "Value" through WhenAnyValue/BindTo. ConnectionsAdd creates that binding, and ConnectionsRemove
 * and Delete undo it. Clone rebuilds the matching generic type from Direction and copies the
 * metadata.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using static BradeZo.Model.Global;
using Newtonsoft.Json.Linq;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using static BradeZo.Model.TaskInfo.Assist;

namespace BradeZo.Model.TaskInfo
{
    /// <summary>
    /// 输入输出对象
    /// 主要用来描述TaskFunc的输入输出
    /// </summary>
    public class TaskIO : NotifyChangedObject,ITaskIO, INotifyPropertyChanged, DalmeTo.ISerialize
    {

        /// <summary>
        /// 该参数是否为必须，若不为必须，则其依赖的输出项若出错，则也不会影响到该节点的执行
        /// </summary>
        public bool Required { get; set; } = false;

        #region EVENT
        /// <summary>
        /// Raised by OnPropertyChanged; the ValuePreview and PendingValid setters notify through
        /// it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion
        #region PROP
        public TaskIODirection Direction { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// TaskIOs.Add sets this to the slot's position in its owning list, and
        /// TaskIOConnection.Serialize writes it out.
        /// </summary>
        public int Idx { get; set; }

        public Type Type { get; set; }

        /// <summary>
        /// 用在新建任务子项Item面板输入框 的类型
        /// </summary>
        public Type EditorType { get; set; }
        /// <summary>
        /// The owning TaskIOs list. TaskIOConnection.Serialize goes through Parent.Parent to reach
        /// the owning task item's ID.
        /// </summary>
        public ITaskIOs Parent { get; set; }

        /// <summary>
        /// 用于新建任务子项Item面板输入框的View
        /// </summary>
        public object View { get; set; }
        /// <summary>
        /// 用于新建任务子项Item面板输出框的View
        /// </summary>
        public object EditorView { get; set; }
        /// <summary>
        /// 用于新建任务子项Item面板输出框中绑定的对象
        /// </summary>
        public object ValueMirror { get; set; }

        private string valuePreview = "";
        public string ValuePreview { get => valuePreview; set { valuePreview = value; OnPropertyChanged("ValuePreview"); } }

        /// <summary>
        /// 用于新建任务子项Item面板输出框中绑定的对象的初始值镜像
        /// </summary>
        public object InitValueMirror { get; set; }

        /// <summary>
        /// Connections this slot takes part in. ConnectionsAdd keeps it free of duplicates.
        /// </summary>
        public SafeListObserverable<ITaskIOConnection> Connections { get; set; } = new SafeListObserverable<ITaskIOConnection>();
        #endregion

        public TaskIO()
        {

        }
        public TaskIO(string name,string description,bool required=true)
        {
            Name = name;
            Required = required;
            Description = description;
        }



        /// <summary>
        /// 新的引用，一般用来赋值（深拷贝）Task时，将旧式的引用保存下来
        /// </summary>
        public TaskIO CloneFrom { get; set; }

        /// <summary>
        /// Cached on the first SetValue call so the reflection lookup runs only once per instance.
        /// </summary>
        internal PropertyInfo ValueProperty { get; set; }
        public bool SetValue(object value)
        {
            // A null value is rejected with false before any reflection happens.
            if (value == null) return false;
            if (ValueProperty == null)
            {
                Type x = GetType();
                ValueProperty = x.GetProperty("Value",
                    BindingFlags.Instance | BindingFlags.Static |
                     BindingFlags.Public | BindingFlags.NonPublic);
            }
            // Only an exact type match or an object-typed Value is accepted. For example, a boxed
            // int offered to a long Value returns false.
            if (value.GetType() == ValueProperty.PropertyType || ValueProperty.PropertyType == typeof(object))
            {
                try
                {
                    ValueProperty.SetValue(this, value);
                }
                catch
                {

                }
                // Returns true once the type check passes, even if the setter threw, because the
                // exception is swallowed above.
                return true;
            }
            return false;
        }
        #region 序列化与反序列化
        /// <summary>
        /// The base adds no fields. TaskValueOutput&lt;T&gt; extends the object with Name, Type and
        /// InitValue.
        /// </summary>
        public virtual JObject Serialize()
        {
            JObject jobj = new JObject();
            return jobj;
        }
        public virtual void Deserialize(object obj,JObject jobj)
        {
        }
        #endregion

        /// <summary>
        /// The generic definition is chosen by Direction and built with this instance's generic
        /// arguments, so a TaskValueOutput&lt;int&gt; with Direction Output clones to a new
        /// TaskValueOutput&lt;int&gt;. Connections, views, CloneFrom and the value are not copied
        /// here; the TaskValueOutput&lt;T&gt; override copies Value and InitValue.
        /// </summary>
        public virtual  TaskIO Clone()
        {
            Type type = null;
            if (Direction == TaskIODirection.Input)
                type = typeof(TaskValueInput<>);
            else if (Direction == TaskIODirection.Output)
                type = typeof(TaskValueOutput<>);
            Type[] types = GetType().GenericTypeArguments;
            Type x = type.MakeGenericType(types);
            var v = Activator.CreateInstance(x) as TaskIO;
            v.Direction = this.Direction;
            v.Name = Name;
            v.Description = Description;
            v.Required = Required;
            v.Idx = Idx;
            v.Type = Type;
            v.EditorType = EditorType;
            return v;
        }


        /// <summary>
        /// Takes effect only when the runtime type is exactly TaskValueInput&lt;T&gt; or
        /// TaskValueOutput&lt;T&gt; for this T, or is TaskValueInput&lt;object&gt;. Sets both Value
        /// and InitValue, so the edited value is also what gets saved.
        /// </summary>
        public void EditorValueInput<T>(T value, Type valueType = null)
        {
            // An input is only written while it has no connections, since a connected input gets
            // its Value from the bound output.
            if (Direction == TaskIODirection.Input)
            {
                if (Connections.Count == 0)
                {
                    // The exact runtime-type test means a subclass of TaskValueInput<T> is not
                    // matched by this branch.
                    if (GetType() == typeof(TaskValueInput<T>))
                    {
                        TaskValueInput<T> x = (TaskValueInput<T>)this;
                        x.Value = (T)value;
                        x.InitValue = value;
                    }
                    else if (this is TaskValueInput<object> o)
                    {
                        o.Value = value;
                        o.InitValue = value;
                    }
                }
            }
            else if (Direction == TaskIODirection.Output)
            {
                if (GetType() == typeof(TaskValueOutput<T>))
                {
                    TaskValueOutput<T> x = (TaskValueOutput<T>)this;
                    x.Value = (T)value;
                    x.InitValue = value;
                }
            }
        }
        
        /// <summary>
        /// 连接器加入
        /// </summary>
        /// <param name="connection"></param>
        public void ConnectionsAdd(ITaskIOConnection connection)
        {
            // The binding request runs on every call, even when the connection is already listed.
            // The TaskIOConnection constructor calls this on both endpoints, so it is issued once
            // per endpoint.
            connection.Output.WhenAnyValue("Value").BindTo(connection.Input, "Value");
            if (!Connections.Contains(connection))
                Connections.Add(connection);
        }
        /// <summary>
        /// 连接器移除
        /// </summary>
        /// <param name="connection"></param>
        public void ConnectionsRemove(ITaskIOConnection connection)
        {
            // The binding is cleared before the list entry is dropped. An unlisted connection is
            // still unbound.
            connection.Output.WhenAnyValue("Value").ClearBindTo(connection.Input, "Value");
            if (Connections.Contains(connection))
                Connections.Remove(connection);
        }
        public void Delete()
        {
            // Delete only clears bindings and leaves the Connections list as it is. Connections
            // with a missing endpoint are skipped.
            Connections.Foreach(connection =>
            {
                if (connection != null && connection.Output != null && connection.Input != null)
                    connection.Output.WhenAnyValue("Value").ClearBindTo(connection.Input, "Value");
            });
        }

        /// <summary>
        /// Starts as true, meaning the shown value is taken as matching the editor type until
        /// something sets it otherwise.
        /// </summary>
        bool pendingValid = true;

        /// <summary>
        /// 输出框的显示 符合编辑器的输入类型，true为符合，False为不符合
        /// </summary>
        public bool PendingValid { get => pendingValid; set { pendingValid = value; OnPropertyChanged("PendingValid"); } } 
    }


}
