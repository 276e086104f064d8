/*
 * Defines the connection points of a low-code node graph and the helpers around them. Endpoint
 * holds a current value, its connections and its display state (glyph, colour, one-line preview).
 * EndpointToolkit computes the preview text on background tasks, using BufferTask and
 * PreviewCalcing so that at most one recalculation waits behind a running one. Editor input
 * reaches the endpoint's "Value" property through EditorValueInput, which converts the value and
 * sets it by reflection; EndpointEditor.Deserialize replays saved JSON through that same path.
 * ConnectionsAdd and ConnectionsRemove bind and unbind an output's Value to an input's Value,
 * while NodeMapInfo wraps nodes as sorted tree entries with names, counts and icons.
 */
using static BradeZo.Dispatch.LowCode.Assist;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls;
using BradeZo.Model.Interface;
using BradeZo.Viewer.View;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Net.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xaml;
using System.Xml.Linq;
using System.ComponentModel;

namespace BradeZo.Dispatch.LowCode
{
    public static class EndpointToolkit
    {
        /// <summary>
        /// Builds a task that writes ep.ValuePreview from ep.CurValue, plus a continuation that
        /// hands off to any buffered task, but does not start it; the caller does. With
        /// ShowValuePreview set, the preview is the value's text plus the GetValueName suffix;
        /// otherwise it is the text's first line followed by "...".
        /// </summary>
        public static Task CreatePreviewTask<T>(Endpoint ep)
        {
            var t = new Task(() =>
            {
                // The continuation still runs after this early return, so the queue flags are
                // cleared even when no preview is computed.
                if (ep.HiddenPreview) return;
                if (ep.ShowValuePreview)
                    ep.ValuePreview = ep.CurValue?.ToString() + GetValueName<T>(ep.CurValue);
                else
                {
                    // A null CurValue in this branch leaves ValuePreview unchanged.
                    var s = ep.CurValue?.ToString();
                    if (s != null)
                    {
                        // ReadLine splits on \r, \n or \r\n, so "abc\ndef" gives the preview
                        // "abc...", while an empty string yields a null line and the preview "".
                        using (var reader = new System.IO.StringReader(s))
                        {
                            var firstLine = reader.ReadLine();
                            if (firstLine != null && firstLine != "")
                                ep.ValuePreview = firstLine + "...";
                            else
                                ep.ValuePreview = "";
                        }
                    }
                }
            });
            // When the buffered task itself finishes, the buffer and the flag are cleared. When a
            // first task finishes and a buffered one is waiting, the buffered one is started and
            // the flag stays true. Otherwise the flag is cleared.
            t.ContinueWith(finishedTask =>
            {
                if (finishedTask == ep.BufferTask)
                {
                    ep.BufferTask = null;
                    ep.PreviewCalcing = false;
                }
                if (ep.BufferTask != null)
                {
                    // Start throws InvalidOperationException on a task that was already started,
                    // so only a task still in the Created state is started.
                    if (ep.BufferTask.Status == TaskStatus.Created) ep.BufferTask.Start();
                }
                else
                {
                    ep.PreviewCalcing = false;
                }
            });
            return t;
        }

        /// <summary>
        /// While a preview is running, the first extra request becomes BufferTask and later ones
        /// are merged into it. Requests are not merged into the running task itself. Example: three
        /// calls in quick succession give one running task and one buffered task.
        /// </summary>
        public static void GetValuePreview<T>(this Endpoint ep)
        {
            if (ep.PreviewCalcing)
            {
                if (ep.BufferTask == null)
                    ep.BufferTask = CreatePreviewTask<T>(ep);
            }
            else
            {
                var t = CreatePreviewTask<T>(ep);
                ep.PreviewCalcing = true;
                // A freshly built task is in the Created state, so this starts it immediately.
                if (t.Status == TaskStatus.Created)
                    t.Start();
            }
        }

        /// <summary>
        /// Chooses the suffix by the type argument T, not by the value's runtime type. An IAgv
        /// named A1 yields "\r\n[A1]" and an IStation yields its MarkPoint value in brackets. A
        /// null value, any other T, or a value that does not implement T yields "".
        /// </summary>
        public static String GetValueName<T>(Object value)
        {
            var s = "";
            if (value != null)
            {
                if (typeof(T) == typeof(IAgv))
                {
                    var ag = value as IAgv;
                    if (ag != null)
                        s += $"[{ag.Name}]";
                }
                else if (typeof(T) == typeof(IStation))
                {
                    var ag = value as IStation;
                    if (ag != null)
                        s += $"[{ag.MarkPoint.GetValue().ToString()}]";
                }
            }
            if (s != "")
                return "\r\n" + s;
            else
                return "";
        }
    }

    public class Endpoint : NotifyChangedObject, IEndpoint, System.ComponentModel.INotifyPropertyChanged
    {
        public virtual Action<Endpoint, Object> SetValueFast { get; set; }

        public IEditor EditorView { get; set; }
        public bool PendingValid
        {
            get { return pendingValid; }
            set
            {
                this.OnNotifyChanged<bool>(ref pendingValid, this, value, nameof(PendingValid));
                OnPropertyChanged("PendingValid");
            }
        }
        private bool pendingValid = true;

        public bool HideConnectionEndpoint { get; set; } = false;

        public Endpoint PreviousEndpoint { get; set; } = null;

        public bool ExpertEndpoint { get; set; } = false;

        public string Helper { get; set; } = null;

        private bool hiddenWhenFreeze = false;

        public Endpoint()
        {
            // Property initializers run before this body, so the -1 default on ID is always
            // replaced by the generated id.
            ID = Global.Instance.GetId();
        }

        public virtual void RefreshValuePreview()
        {

        }
        /// <summary>
        /// CurValue is the value the preview tasks read and format.
        /// </summary>
        public object CurValue { get; set; } = null;

        public object PrevValue { get; set; } = null;

        /// <summary>Check if type is numeric.</summary>
        /// <param name="value">Type.</param>
        /// <returns>Check result.</returns>
        public static bool IsNumber(System.Type value)
        {
            // Matches exact types only, so bool, char and enums do not count as numbers. Nullable
            // forms are listed separately because typeof(int?) is a different Type from
            // typeof(int).
            return value == typeof(sbyte)
                   || value == typeof(byte)
                   || value == typeof(short)
                   || value == typeof(ushort)
                   || value == typeof(int)
                   || value == typeof(uint)
                   || value == typeof(long)
                   || value == typeof(ulong)
                   || value == typeof(float)
                   || value == typeof(double)
                   || value == typeof(decimal)
                   || value == typeof(sbyte?)
                   || value == typeof(byte?)
                   || value == typeof(short?)
                   || value == typeof(ushort?)
                   || value == typeof(int?)
                   || value == typeof(uint?)
                   || value == typeof(long?)
                   || value == typeof(ulong?)
                   || value == typeof(float?)
                   || value == typeof(double?)
                   || value == typeof(decimal?);
        }
        /// <summary>
        /// Picks a glyph and colour from ValueType, testing bool first, then numbers, string and
        /// object. Any other type keeps its current FIcon and gets LineNormalColor; a null
        /// ValueType also falls through to that case.
        /// </summary>
        public void CommonFIconAndColor()
        {
            // Matches by substring because the runtime names of generic types carry an arity
            // suffix, as in "ValueNodeInputList`1".
            if (this.GetType().Name.Contains("ValueNodeInputList"))
            {
                IsList = true;
            }
            if (ValueType == typeof(bool) || ValueType == typeof(bool?))
            {
                FIcon = "\xE787";
                FIconColor = LineBoolColor;

            }
            else if (Endpoint.IsNumber(ValueType))
            {
                FIcon = "\xE7B0";
                FIconColor = LineNumberColor;
            }
            else if (ValueType == typeof(string))
            {
                FIcon = "\xE7B1";
                FIconColor = LineStringColor;
            }
            else if (ValueType == typeof(object))
            {
                FIcon = "\xE6C1";
                FIconColor = LineObjectColor;
            }
            else
            {
                FIconColor = LineNormalColor;
            }
        }

        /// <summary>
        /// Returns the first generic argument of the runtime class, for example int for a
        /// ValueNodeInput&lt;int&gt;. A non-generic subclass returns null, even if it derives from
        /// a generic base.
        /// </summary>
        public Type ValueType
        {
            get
            {
                var type = this.GetType();
                if (type.GenericTypeArguments.Count() > 0)
                {
                    return type.GenericTypeArguments[0];
                }
                return null;
            }
        }

        public object Tag { get; set; }

        /// <summary>
        /// These brushes are static, so every endpoint of a category shares the same brush
        /// instance.
        /// </summary>
        public static Brush LineBoolColor = CoreHelper.ToBrush("#c0f090");
        public static Brush LineNumberColor = CoreHelper.ToBrush("#99D4F7");
        public static Brush LineStringColor = CoreHelper.ToBrush("#F3D2FE");
        public static Brush LineObjectColor = CoreHelper.ToBrush("#FFFFB3");
        public static Brush LineNormalColor = CoreHelper.ToBrush("#DBDFFF");

        public static Brush FIconDefaultColor = CoreHelper.ToBrush("#f0f0f0");



        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When the argument is omitted, CallerMemberName supplies the calling member's name; the
        /// setters in this class pass names explicitly.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public bool HiddenWhenFreeze
        {
            get { return hiddenWhenFreeze; }
            set
            {
                hiddenWhenFreeze = value;
                OnPropertyChanged("HiddenWhenFreeze");
            }
        }

        private string valuePreview = "";
        private bool hiddenPreview = false;
        private bool showValuePreview = true;
        public virtual IEndpointView View { get; set; }

        public virtual EndpointType Type { get; set; }

        private string _name = "";
        /// <summary>
        /// Like PendingValid, this notifies twice: once through the base class's OnNotifyChanged
        /// and once through this class's own PropertyChanged event.
        /// </summary>
        public string Name { get => _name; set {

                this.OnNotifyChanged(ref _name, this, value, nameof(Name));
                OnPropertyChanged("Name");

            } }

        public LowCodeNode Parent { get; set; }
        public long ID
        {
            get;
            set;
        } = -1;

        public long CopyFromID { get; set; } = -1;


        public EndpointEditor Editor { get; set; }

        public string Alias { get; set; } = "";

        public ObservableCollection<Connection> Connections { get; set; } = new ObservableCollection<Connection>();

        public int ConnectionLimit { get; set; } = Int32.MaxValue;

        public int SortIndex { get; set; }

        /// <summary>
        /// This is the queue state for EndpointToolkit. PreviewCalcing is true while a preview task
        /// is running, and BufferTask holds the single follow-up task, which is not started until
        /// the running one finishes.
        /// </summary>
        public Task BufferTask { get; set; } = null;

        public bool PreviewCalcing { get; set; } = false;

        public bool HiddenWhenConnect { get; set; } = true;

        public string FIcon { get; set; } = "\xE795";

        public int FIconSize { get; set; } = 13;

        public Brush FIconColor { get; set; } = FIconDefaultColor;

        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string ValuePreview { get => valuePreview; set {
                valuePreview = value;
                OnPropertyChanged("ValuePreview");
            } }
        public bool HiddenPreview { get => hiddenPreview; set {
                hiddenPreview = value;
                OnPropertyChanged("HiddenPreview");
            } }
        public bool ShowValuePreview { get => showValuePreview; set {
                showValuePreview = value;
                OnPropertyChanged("ShowValuePreview");
            } }

        public bool IsList { get; set; } = false;

        /// <summary>
        /// Caps list length in EditorValueInput. When an append makes the count exceed the cap,
        /// element 0 is removed; with 256, the 257th append drops the oldest entry.
        /// </summary>
        public virtual int MaxListCount { get; set; } = 256;

        /// <summary>Validation of type of connection points.</summary>
        /// <param name="output">Output point.</param>
        /// <returns>Validation result.</returns>
        public virtual bool TypeValidCheck(Endpoint output)
        {
            return true;
        }

        /// <summary>
        /// Caches the PropertyInfo for "Value", looked up by name on the runtime type. ClearValue,
        /// SetValue and EditorValueInput all use this cache.
        /// </summary>
        private PropertyInfo ValueProperty = null;

        /// <summary>
        /// Exceptions are swallowed. For example, if the runtime type has no Value property,
        /// GetProperty returns null and the resulting NullReferenceException is caught.
        /// </summary>
        public void ClearValue() {
            try
            {
                if (ValueProperty == null)
                    ValueProperty = this.GetType().GetProperty("Value");
                ValueProperty.SetValue(this, null);
            }
            catch
            {

            }
        }

        /// <summary>
        /// If obj cannot be assigned to the property's type, reflection throws ArgumentException,
        /// which is swallowed here.
        /// </summary>
        public void SetValue(object obj)
        {
            try
            {
                if (ValueProperty == null)
                    ValueProperty = this.GetType().GetProperty("Value");
                ValueProperty.SetValue(this, obj );
            }
            catch
            {

            }
        }
        /// <summary>
        /// Nothing happens while Global.Instance.ChangeNetworkFromBread is set. Inputs accept the
        /// value only when they have no connections, because connected inputs take their value
        /// through the binding. Outputs accept it only when HiddenWhenConnect is false.
        /// Editor.Value mirrors what was stored.
        /// </summary>
        public void EditorValueInput<T>(T value,Type valueType=null)
        {
            if (Global.Instance.ChangeNetworkFromBread) return;
            if (Type == EndpointType.Input)
            {
                if (this.Connections.Count == 0)
                {
                    // Requires an exact runtime type match with the same T. Deserialize calls with
                    // T=string, so a ValueNodeInput<string> takes this typed branch, while a
                    // ValueNodeInput<int> goes through conversion below.
                    if (GetType() == typeof(ValueNodeInput<T>))
                    {
                        ValueNodeInput<T> vn = (ValueNodeInput<T>)(object)this;
                        vn.Value = value;
                        this.Editor.Value = value;
                    }
                    else if (this.IsList)
                    {

                        object ovalue = null;
                        if (ValueProperty == null)
                            ValueProperty = this.GetType().GetProperty("Value");
                        // Derives the element type from the Value property's declared type: its
                        // first generic argument, then that argument's second generic argument.
                        // For example, if Value were List<KeyValuePair<string,int>>, lt would end
                        // as int.
                        Type lt = ValueProperty.PropertyType.GenericTypeArguments.Length > 0 ? ValueProperty.PropertyType.GenericTypeArguments[0] : null;
                        lt = lt.GenericTypeArguments.Length > 0 ? lt.GenericTypeArguments[1] : null;
                        if (lt != null && ConvertTo(value, lt, ref ovalue))
                        {
                            // These methods are found by name on the runtime type. ValueAdd is
                            // invoked with null as its first argument and the converted value as
                            // its second.
                            MethodInfo valueAdd = GetType().GetMethod("ValueAdd");
                            MethodInfo valueRemoveAt = GetType().GetMethod("ValueRemoveAt");
                            MethodInfo GetListCount = GetType().GetMethod("GetListCount");
                            valueAdd.Invoke(this, new object[] { null, ovalue });
                            int count = (int)GetListCount.Invoke(this, new object[] { });
                            if (count > MaxListCount)
                                valueRemoveAt.Invoke(this, new object[] { 0 });
                        }
                        // Editor.Value receives the raw input whether or not the conversion
                        // succeeded.
                        this.Editor.Value = value;
                    }
                    else
                    {
                        if (ValueProperty == null)
                            ValueProperty = this.GetType().GetProperty("Value");
                        object ovalue = null;
                        // Converts to the explicit valueType when one is given (Deserialize passes
                        // the editor's ValueType), otherwise to the declared type of Value. If
                        // ConvertTo returns false, neither Value nor Editor.Value changes.
                        if (ConvertTo(value, valueType==null? ValueProperty.PropertyType : valueType, ref ovalue))
                        {
                            ValueProperty.SetValue(this, ovalue);
                            this.Editor.Value = ovalue;
                        }

                    }

                }
            }
            else if (Type == EndpointType.Output)
            {
                if (HiddenWhenConnect==false)
                {
                    if (GetType() == typeof(ValueNodeOutput<T>))
                    {
                        ValueNodeOutput<T> vn = (ValueNodeOutput<T>)(object)this;
                        vn.Value = value;
                        this.Editor.Value = value;
                    }
                    else
                    {
                        if (ValueProperty == null)
                            ValueProperty = this.GetType().GetProperty("Value");
                        object ovalue = null;
                        if (ConvertTo(value, valueType == null ? ValueProperty.PropertyType : valueType, ref ovalue))
                        {
                            ValueProperty.SetValue(this, ovalue);
                            this.Editor.Value = ovalue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Under the lock, rejects the same instance and also any connection with the same node ids
        /// and the same Input and Output endpoints. Only a new connection is appended and has its
        /// output's Value bound to its input's Value. A binding failure is swallowed, and the
        /// connection stays in the list.
        /// </summary>
        public void ConnectionsAdd(Connection connection)
        {
            lock (lockConnections)
            {
                if (!this.Connections.Contains(connection))
                {
                    var p = Connections.Where(x => x.InputNodeID == connection.InputNodeID && x.OutputNodeID == connection.OutputNodeID && x.Input == connection.Input && x.Output == connection.Output).FirstOrDefault();
                    if (p == null)
                    {
                        this.Connections.Add(connection);
                        try
                        {
                            Assist.BindTo<InputEndpoint>(Assist.WhenAnyValue<OutputEndpoint>(connection.Output, "Value"), connection.Input, "Value");
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {

                    }

                }
            }

        }
        /// <summary>
        /// The binding is cleared even when the connection was not in the list. After the last
        /// connection is removed from an input that has an editor, the editor's value is written
        /// back to the input's Value through EditorValueInput&lt;object&gt;.
        /// </summary>
        public void ConnectionsRemove(Connection connection)
        {
            lock (lockConnections)
            {
                if (this.Connections.Contains(connection))
                    this.Connections.Remove(connection);
                Assist.ClearBindTo<InputEndpoint>(Assist.WhenAnyValue<OutputEndpoint>(connection.Output, "Value"), connection.Input, "Value");
                if (Connections.Count == 0)
                {
                    try
                    {
                        if (this is InputEndpoint && this.Editor != null)
                            this.EditorValueInput<object>(this.Editor.Value, null);
                    }
                    catch
                    {

                    }
                }
            }
        }
        /// <summary>Check that the connection point is already busy.</summary>
        /// <param name="id">The ID of the point.</param>
        /// <returns>Result</returns>
        public bool CheckConnectPoint(long id)
        {
            lock (lockConnections)
            {
                if (Connections.Count == 0) return true;
                for (var i = 0; i < Connections.Count; i++)
                {
                    if (Connections[i].Input.ID == id)
                        return true;
                }

                return false;
            }
        }

        /// <summary>Check whether any connection has a numeric output type.</summary>
        /// <returns>result.</returns>
        public bool CheckConnectPointType()
        {
            lock (lockConnections)
            {
                for (var j = 0; j < Connections.Count; j++)
                {
                    var cpo = Connections[j].Output.ValueType;
                    if (cpo != null && CoreHelper.IsNumber(cpo))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// ConnectionsAdd, ConnectionsRemove and the check methods take this lock. The public
        /// Connections collection itself has no lock of its own.
        /// </summary>
        private readonly object lockConnections = new object();
        /// <summary>Number of connections.</summary>
        /// <returns>Result.</returns>
        public int HaveConnectPointSum()
        {
            lock (lockConnections)
            {
                return Connections.Count;
            }
        }
    }

    /// <summary>
    /// Holds the value shown in an endpoint's editor and converts it to and from JSON. Parent must
    /// be set before Deserialize, which writes back through the parent endpoint.
    /// </summary>
    public class EndpointEditor : IEndpointEditor, System.ComponentModel.INotifyPropertyChanged
    {
        public virtual Type ViewType { get; set; }
        // Create the OnPropertyChanged method to raise the event 
        // The calling member's name will be used as the parameter.
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public Endpoint Parent { get; set; }
        public string Name { get; set; } = "Editor";
        public object Value { get; set; }

        public ObservableCollection<string> Items { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<Object> ItemsObj { get; set; } = new ObservableCollection<object>();

        public virtual System.Type ValueType { get; set; } = null;

        public virtual JObject Serialize()
        {
            // A null value is saved as an empty string with no ValueType entry.
            if (Value == null) return new JObject(new JProperty("Value", ""));
            else
            {

                object ovalue = "";
                Assist.ConvertTo<string>(typeof(string), this.Value.GetType(), this.Value, ref ovalue);
                var jedat = new JObject();
                jedat.Add(new JProperty("Value", ovalue));
                // Records the runtime type's full name; for example, an int value stores
                // "System.Int32".
                jedat.Add(new JProperty("ValueType", this.Value.GetType().FullName));
                return jedat;
            }
        }
        /// <summary>
        /// Conversion from the saved text happens in EditorValueInput, using the editor's ValueType
        /// as the target type. Exceptions, for example from a null Parent, are swallowed.
        /// </summary>
        public virtual void Deserialize(JToken jvalue)
        {
            try
            {
                var jv = jvalue.Value<string>("Value");
                string jvt = jvalue.Value<string>("ValueType");
                Parent.EditorValueInput<string>(jv, ValueType);
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// Wraps a LowCodeNode as an entry in a tree. Belong points to the containing entry, and
    /// Members holds the child entries in sorted order.
    /// </summary>
    public class NodeMapInfo: INotifyPropertyChanged
    {

        // Create the OnPropertyChanged method to raise the event 
        // The calling member's name will be used as the parameter.
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string Name {
            get {
                // A null Node shows a fixed placeholder. A collection node shows
                // "Name[RelativeName]"; any other node shows its plain Name.
                return this.Node != null ? (Node as INodesCollection == null) ? Node.Name : string.Format("{0}[{1}]", Node.Name, (Node as INodesCollection).RelativeName) : "空";
            }
        }
        public string Sum
        {
            get {
                // For a collection node with three subnet entries, this gives "(3)"; any other
                // node gives "".
                return (Node != null ? (Node as INodesCollection == null) ? "" : $"({(Node as INodesCollection).Subnet.Count.ToString()})" : "");
            }
        }

        /// <summary>
        /// Passes the change upward only when the parent is a collection that has a NodeMapInfo;
        /// otherwise the walk stops there.
        /// </summary>
        public void SumCalcPassParent(LowCodeNode node) {
            if (node is INodesCollection && node.NodeMapInfo!=null)
            {
                node.NodeMapInfo.SumChanged();
            }
        }
        /// <summary>
        /// Raises Sum here and recursively on each collection ancestor, through the ParentNode
        /// chain. Node must not be null.
        /// </summary>
        public void SumChanged()
        {
            if (Node.ParentNode != null) {
                SumCalcPassParent(Node.ParentNode);
            }
            OnPropertyChanged("Sum");
        }
        public void NameChanged()
        {
            OnPropertyChanged("Name");
        }
        /// <summary>
        /// Disable is computed from Node, so callers must call this when the node's Disable
        /// changes; nothing raises the notification automatically.
        /// </summary>
        public void DisableChanged() {
            OnPropertyChanged("Disable");
        }
        public bool Disable { get => Node != null ? Node.Disable:false; }
        private string icon = null;
        private Brush iconColor = null;
        /// <summary>
        /// The icon is looked up once, by exact node type, in ControlsMenu.NodesInfoList2 (Item4)
        /// and then cached. If no entry matches, it is "". The cache is not reset if Node is
        /// replaced.
        /// </summary>
        public string Icon { get {
                if (Node == null) return "";
                else
                {
                    if (icon == null)
                    {
                        var lst = ControlsMenu.NodesInfoList2.Where(x => x.Item1 == Node.GetType()).FirstOrDefault();
                        if (lst == null) icon = "";
                        else
                        icon = lst.Item4;
                    }

                        return icon;
                }

            } }
        public Brush IconColor
        {
            get
            {
                // Works like Icon but reads Item5. When there is no node or no matching entry, it
                // falls back to the default light brush, which is then cached.
                if (Node == null) return CoreHelper.ToBrush("#f0f0f0");
                else
                {
                    if (iconColor == null)
                    {
                        var lst = ControlsMenu.NodesInfoList2.Where(x => x.Item1 == Node.GetType()).FirstOrDefault();
                        if (lst == null) iconColor = CoreHelper.ToBrush("#f0f0f0");
                        else
                            iconColor = lst.Item5;
                    }
                    return iconColor;
                }
            }
        }


        public LowCodeNode Node { get; set; }
        public NodeMapInfo Belong { get; set; }
        public ObservableCollection<NodeMapInfo> Members { get; set; } = new ObservableCollection<NodeMapInfo>();
        private readonly object lockMembers = new object();
        /// <summary>
        /// Adds the entry if absent, then sorts Members by child count, then by the icon colour's
        /// text, then by name. Observers see a Clear followed by the re-adds. Belong is set even
        /// when the entry was already present.
        /// </summary>
        public void MembersAdd(NodeMapInfo info)
        {

            lock(lockMembers)
            {
               
                if (!Members.Contains(info))
                    Members.Add(info);
                // OrderBy is lazy, so the result is copied into newOrder before Members is
                // cleared; otherwise the query would read the already emptied collection.
                var orderd =Members.OrderBy(x => x.Members.Count).ThenBy(x=> x.IconColor.ToString()).ThenBy(x => x.Name);

                var newOrder = new ObservableCollection<NodeMapInfo>(orderd);
                Members.Clear();
                CoreHelper.AddRange<NodeMapInfo>(Members, newOrder);

                info.Belong = this;
            }

        }
        /// <summary>
        /// Belong is set to null even if the entry was not a member.
        /// </summary>
        public void MembersRemove(NodeMapInfo info)
        {
            lock (lockMembers)
            {
                if (Members.Contains(info))
                    Members.Remove(info);
                info.Belong = null;
            }
        }
        /// <summary>
        /// The removed entries keep their Belong references.
        /// </summary>
        public void MembersClear()
        {
            lock (lockMembers)
            {
                Members.Clear();
            }
        }

        /// <summary>
        /// Matches by identity or by wrapping the same node. Returns null when nothing matches, and
        /// two entries with null Node also count as a match.
        /// </summary>
        public NodeMapInfo Exist(NodeMapInfo info)
        {
            lock (lockMembers)
            {
                return Members.Where(x => x == info || x.Node == info.Node).FirstOrDefault();
            }
        }

    }
}
