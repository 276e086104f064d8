/*
 * Base class for nodes of a low-code graph: each node owns ordered input and output endpoint
 * collections, a position, view flags and named extra save data, and belongs to a Network.
 * Serialize writes a node to a JObject, and the static Deserialize reads one back, handing group,
 * state machine and pin entries to their own Deserialize methods and otherwise rebuilding a node
 * from its type name. Saved endpoint JSON that cannot be matched at load time is parked in
 * InputJsonBackup/OutputJsonBackup and restored when InputsAdd/OutputsAdd later attach an endpoint
 * with the same name; those calls also replay legacy connection records. IDs come from
 * Global.Instance: the constructor draws a new one, and Deserialize overwrites it with the saved
 * one and registers it. Clone, Dispose and Delete copy or tear down a node together with its
 * editor values and connections.
 */
using static BradeZo.Dispatch.LowCode.Assist;
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Controls;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using static BradeZo.Model.Global;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using static System.Net.Mime.MediaTypeNames;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Media.TextFormatting;
using System.Windows;
using System.Reflection;
using static BradeZo.Dispatch.LowCode.GroupNode;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// 低代码节点的基类
    /// </summary>
    public class LowCodeNode : NotifyChangedObject, ILowCodeNode
    {
        #region // 全局属性

        /// <summary>
        /// Signature of the PositionChanged event, raised by the Position setter with the new
        /// point.
        /// </summary>
        public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);

        /// <summary>
        /// 节点名称
        /// </summary>
        public static string NameDefine { get; set; } = "功能块";

        /// <summary>
        /// 节点图标
        /// </summary>
        public static string FIcon { get; set; } = "\ue883";

        /// <summary>
        /// 节点所属类型
        /// </summary>
        public static NodeSort MainType { get; set; } = new NormalNodeType();

        /// <summary>
        /// 节点是否可用, 未自行声明 CanUse 的节点都列在功能块菜单中
        /// </summary>
        public static bool CanUse { get; set; } = true;

        /// <summary>
        /// 节点排序顺序(用于显示的时候的先后顺序如编辑器)
        /// </summary>
        public static int SortIndex { get; set; } = 999;

        /// <summary>
        /// 端点属性列表
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = new List<PropertyInfo>();

        /// <summary>
        /// 获取类型中所有端点类型的属性
        /// </summary>
        /// <param name="type">节点类型</param>
        /// <returns></returns>
        public static List<PropertyInfo> GetAllEndpointsInfo(Type type)
        {
            // Reflects over every property of the given type, public or not, instance or static,
            // and keeps those whose declared type leads to Endpoint through its base types.
            Type endpointType = typeof(Endpoint);
            List<PropertyInfo> properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).ToList();
            List<PropertyInfo> result = new List<PropertyInfo>();
            foreach (var property in properties)
            {
                //端点类型本身或其三级以内的派生类型
                Type current = property.PropertyType;
                // Checks the property type itself plus at most three base types (depth 0 to 3): a
                // type deriving from Endpoint through three classes matches at depth 3, one
                // deriving through four does not. The walk also stops early when BaseType runs
                // out.
                for (int depth = 0; depth < 4 && current != null; depth++)
                {
                    if (current == endpointType)
                    {
                        result.Add(property);
                        break;
                    }
                    current = current.BaseType;
                }
            }
            // An empty list is returned when no property qualifies; nothing is cached here.
            return result;
        }

        #endregion

        #region // 属性

        /// <summary>
        /// Saved input JSON, kept when the number of inputs built by the node's constructor differs
        /// from the number in the file; InputsAdd(InputEndpoint) looks entries up by name, restores
        /// them and removes each entry it uses.
        /// </summary>
        public JArray InputJsonBackup { get; set; }

        /// <summary>
        /// Output counterpart of InputJsonBackup, filled by Deserialize and drained by
        /// OutputsAdd(OutputEndpoint).
        /// </summary>
        public JArray OutputJsonBackup { get; set; }

        /// <summary>
        /// Raw connection records waiting to be replayed; each InputsAdd(InputEndpoint) and
        /// OutputsAdd(OutputEndpoint) call tries to turn them into connections and drops the ones
        /// it has handled.
        /// </summary>
        [IgnoreSerialize]
        public SafeList<JToken> LegacyJsonConnections { get; set; } = new SafeList<JToken>(); //用于兼容之前的连接方式

        /// <summary>
        /// 节点是否处于状态机中
        /// </summary>
        public bool InStateMachine
        {
            get
            {
                // Recomputed on every read by walking up the parent chain, so the result follows
                // the node when it is moved into or out of a state machine.
                return InStateMachineCalc(this);
            }
        }

        /// <summary>
        /// 确认某个节点是否处于状态机中
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool InStateMachineCalc(LowCodeNode node)
        {
            INodesCollection nodeCollection;

            // A null node ends the walk. This also happens above the top level, because ParentNode
            // is null for nodes in the root network and for nodes without a network.
            if (node == null) return false;

            // A node that is itself a state machine counts as being inside one.
            if (node is StateMachineNode) return true;

            // The walk only continues through parents that are INodesCollection. For example, a
            // node in a group that sits inside a state machine reaches the group first, then the
            // group's parent state machine, and returns true there.
            if (node.ParentNode != null && (nodeCollection = node.ParentNode as INodesCollection) != null)
            {
                if (nodeCollection is StateMachineNode) return true;

                // Recursion depth equals the nesting depth of groups and state machines above the
                // node.
                return InStateMachineCalc(node.ParentNode);
            }

            return false;
        }


        /// <summary>
        /// 该节点是否不可用
        /// </summary>
        private bool disable = false;
        /// <summary>
        /// The setter does nothing for VariateNode: it neither stores the value nor raises a change
        /// notification. For other nodes the flag is pushed down to every input and output
        /// endpoint, then to NodeMapInfo if one is set, and only then does PropertyChanged fire.
        /// </summary>
        [IgnoreSerialize]
        public override bool Disable
        {
            get => disable;
            set
            {
                if (!(this is VariateNode))
                {
                    disable = value;

                    foreach (InputEndpoint input in Inputs)
                    {
                        input.Disable = disable;
                    }

                    foreach (OutputEndpoint output in Outputs)
                    {
                        output.Disable = disable;
                    }

                    if (NodeMapInfo != null)
                        NodeMapInfo.DisableChanged();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Optional link that is told through DisableChanged whenever Disable changes on a node
        /// that is not a VariateNode.
        /// </summary>
        [IgnoreSerialize]
        public NodeMapInfo NodeMapInfo { get; set; } = null;

        /// <summary>
        /// 资源编号
        /// </summary>
        public long ID { get; set; } = -1;

        /// <summary>
        /// 复制自(只有序列化时才会保存, 反序列化时直接忽略)
        /// </summary>
        [IgnoreSerialize]
        public long CopyFromID { get; set; } = -1;

        /// <summary>
        /// 是否未完成赋值的取id方式
        /// </summary>
        private bool lockFlag = false;
        /// <summary>
        /// Serialize writes this flag and Deserialize reads it explicitly, so it round-trips even
        /// though it carries IgnoreSerialize.
        /// </summary>
        [IgnoreSerialize]
        public bool LockFlag
        {
            get => lockFlag;
            set
            {
                lockFlag = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 删除标志
        /// </summary>
        [IgnoreSerialize]
        public bool DeleteFlag { get; set; } = false;

        /// <summary>
        /// 用于某些情况下禁止系统生成新id
        /// </summary>
        [IgnoreSerialize]
        private bool notDetectID = false;
        /// <summary>
        /// Virtual, so subclasses can replace the flag; nothing in this class reads it.
        /// </summary>
        [IgnoreSerialize]
        public virtual bool NotDetectID
        {
            get => notDetectID;
            set => notDetectID = value;
        }

        /// <summary>
        /// 是否显示帮助
        /// </summary>
        [IgnoreSerialize]
        private bool showHelper = false;
        /// <summary>
        /// Like the other flag setters here, this raises PropertyChanged on every set, even when
        /// the value does not change.
        /// </summary>
        [IgnoreSerialize]
        public bool ShowHelper
        {
            get => showHelper;
            set
            {
                showHelper = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 帮助信息
        /// </summary>
        [IgnoreSerialize]
        private string helper = "";
        /// <summary>
        /// Starts empty and is not written by Serialize.
        /// </summary>
        [IgnoreSerialize]
        public string Helper
        {
            get => helper;
            set
            {
                helper = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 是否显示专家模式
        /// </summary>
        [IgnoreSerialize]
        private bool showExpert = false;
        /// <summary>
        /// One of the four view flags that Serialize writes and that Deserialize and Clone carry
        /// over, together with Collapsed, Freeze and LockFlag (Clone copies all of these except
        /// LockFlag).
        /// </summary>
        public bool ShowExpert
        {
            get => showExpert;
            set
            {
                showExpert = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 节点是否折叠
        /// </summary>
        private bool collapsed = false;

        /// <summary>
        /// Saved, restored and copied by Clone in the same way as ShowExpert.
        /// </summary>
        public bool Collapsed
        {
            get => collapsed;
            set
            {
                collapsed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 是否不需要停止执行
        /// </summary>
        private bool freeze = false;
        /// <summary>
        /// Saved, restored and copied by Clone in the same way as ShowExpert.
        /// </summary>
        public bool Freeze
        {
            get => freeze;
            set
            {
                freeze = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 用于标记节点是否完成初始化
        /// </summary>
        private bool inited = false;
        /// <summary>
        /// Clone sets this to true after Init has run on the copy; Deserialize leaves it untouched.
        /// </summary>
        [IgnoreSerialize]
        public bool Inited
        {
            get => inited;
            set
            {
                inited = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 当属性发生改变的时候触发
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Raises PropertyChanged with the caller's member name, supplied by CallerMemberName,
            // which is why the setters above call it without arguments.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 当初始化时触发
        /// </summary>
        public virtual void Init()
        {
            // Replays every non-null editor value into its endpoint through EditorValueInput, so
            // endpoint values match what the editors hold. Endpoints without an editor, or whose
            // editor value is null, are skipped. Clone calls this after copying the editor values.
            lock (lockInputs)
            {
                foreach (InputEndpoint input in Inputs)
                {
                    EndpointEditor editor;
                    if ((editor = input.Editor) != null)
                    {
                        object value = editor.Value;
                        if (value != null)
                        {
                            input.EditorValueInput<object>(value, null);
                        }
                    }
                }
            }

            // Outputs are handled under their own lock, which is taken only after the input lock
            // has been released.
            lock (lockOutputs)
            {
                foreach (OutputEndpoint output in Outputs)
                {
                    EndpointEditor editor;
                    if ((editor = output.Editor) != null)
                    {
                        object value = editor.Value;
                        if (value != null)
                        {
                            output.EditorValueInput<object>(value, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 节点克隆
        /// </summary>
        /// <returns></returns>
        public virtual LowCodeNode Clone()
        {
            // Builds a new instance of the runtime type through its parameterless constructor, so
            // the copy gets its own endpoints from that constructor and a fresh ID. Only position,
            // view flags and editor values are carried over; Parent, NodeView and connections are
            // not.
            var type = GetType();

            var node = Activator.CreateInstance(type) as LowCodeNode;

            node.Position = this.Position;
            // CopyFromID keeps the source node's ID on the copy.
            node.CopyFromID = this.ID;
            node.Collapsed = this.Collapsed;
            node.Freeze = this.Freeze;
            node.ShowExpert = this.ShowExpert;

            //输入端点编辑器复制
            foreach (var input in this.Inputs)
            {
                EndpointEditor editor;
                if ((editor = input.Editor) != null)
                {
                    var value = editor.Value;
                    var editorType = editor.GetType();
                    var editorValueInfo = editorType.GetProperty("Value");

                    // A target input must match on editor type, SortIndex and Name. If none does,
                    // this editor's value is not copied.
                    var newInput = node.Inputs.Where(x => x.Editor != null && x.Editor.GetType() == editorType && x.SortIndex == input.SortIndex && x.Name == input.Name).FirstOrDefault();
                    if (newInput != null && newInput.Editor != null)
                    {
                        // Any exception from setting Value through reflection is swallowed, which
                        // leaves that editor with the value its constructor gave it.
                        try
                        {
                            // Values are copied so that source and copy do not share mutable
                            // editor state. Items controls are cloned, string collections are
                            // rebuilt (strings themselves are immutable), and DatabaseFieldType
                            // collections get a clone of each item. Any other value is assigned as
                            // is, so reference types are shared.
                            if (value is EditableItemsControl itemsControl)
                            {
                                editorValueInfo.SetValue(newInput.Editor, itemsControl.Clone());
                            }
                            else if (value is ObservableCollection<string> strings)
                            {
                                var newstrings = new ObservableCollection<string>();
                                if (strings != null)
                                {
                                    foreach (var item in strings) newstrings.Add(item);
                                }//深拷贝
                                editorValueInfo.SetValue(newInput.Editor, newstrings);
                            }
                            else if (value is ObservableCollection<DatabaseFieldType> databaseFieldTypes)
                            {
                                var newdatabaseFieldTypes = new ObservableCollection<DatabaseFieldType>();
                                if (databaseFieldTypes != null)
                                {
                                    foreach (var item in databaseFieldTypes) newdatabaseFieldTypes.Add(item.Clone());
                                }//深拷贝
                                editorValueInfo.SetValue(newInput.Editor, newdatabaseFieldTypes);
                            }
                            else
                                editorValueInfo.SetValue(newInput.Editor, value);
                        }
                        catch
                        {

                        }

                    }
                }
                // An endpoint's CopyFromID is matched by Name alone, so it is set even for
                // endpoints that have no editor.
                var newInput2 = node.Inputs.Where(x => x.Name == input.Name).FirstOrDefault();

                if (newInput2 != null)
                {
                    newInput2.CopyFromID = input.ID;
                }
            }

            //输出端点编辑器复制
            foreach (var output in this.Outputs)
            {
                EndpointEditor editor;
                if ((editor = output.Editor) != null)
                {
                    var value = editor.Value;
                    Type editorType = editor.GetType();
                    var editorValueInfo = editorType.GetProperty("Value");
                    // Outputs use the same matching rule as inputs: editor type, SortIndex and
                    // Name.
                    var newOutput = node.Outputs.Where(x => x.Editor != null && x.Editor.GetType() == editorType && x.SortIndex == output.SortIndex && x.Name == output.Name).FirstOrDefault();
                    if (newOutput != null && newOutput.Editor != null)
                    {
                        try
                        {
                            // On outputs, items controls are cloned and string collections are
                            // rebuilt. Every other value, DatabaseFieldType collections included,
                            // is assigned as is.
                            if (value is EditableItemsControl itemsControl)
                            {
                                editorValueInfo.SetValue(newOutput.Editor, itemsControl.Clone());
                            }
                            else if (value is ObservableCollection<string> strings)
                            {
                                var newstrings = new ObservableCollection<string>();
                                if (strings != null)
                                {
                                    foreach (var item in strings) newstrings.Add(item);
                                }//深拷贝
                                editorValueInfo.SetValue(newOutput.Editor, newstrings);
                            }
                            else
                                editorValueInfo.SetValue(newOutput.Editor, value);
                        }
                        catch
                        {

                        }
                    }
                }
                // As for inputs, the output's CopyFromID is matched by name only.
                var newOutput2 = node.Outputs.Where(x => x.Name == output.Name).FirstOrDefault();
                if (newOutput2 != null)
                {
                    newOutput2.CopyFromID = output.ID;
                }
            }

            // Init runs only after all editor values have been copied, so the values it pushes
            // into the endpoints are the copied ones; Inited is set afterwards.
            node.Init();
            node.Inited = true;
            return node as LowCodeNode;
        }


        #endregion

        #region // 事件

        /// <summary>
        /// 当属性发生改变的时候触发
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 位置发生改变的时候触发
        /// </summary>
        public event PositionChangedEventHandler PositionChanged;

        #endregion

        #region // 字段

        /// <summary>
        /// 坐标
        /// </summary>
        private Point position = new Point(0, 0);

        /// <summary>
        /// 是否被选中
        /// </summary>
        private bool isSelectted = false;

        /// <summary>
        /// 输入集合锁
        /// </summary>
        private readonly object lockInputs = new object();

        /// <summary>
        /// 输出集合锁
        /// </summary>
        private readonly object lockOutputs = new object();

        #endregion

        #region // 集合

        /// <summary>
        /// 输入集合
        /// </summary>
        public ObservableCollection<InputEndpoint> Inputs { get; set; } = new ObservableCollection<InputEndpoint>();

        /// <summary>
        /// 输出集合
        /// </summary>
        public ObservableCollection<OutputEndpoint> Outputs { get; set; } = new ObservableCollection<OutputEndpoint>();

        /// <summary>
        /// 用于保存的集合
        /// </summary>
        public SafeList<NodeSaveInfo> SaveInfos { get; set; } = new SafeList<NodeSaveInfo>();

        #endregion

        #region // 属性

        /// <summary>
        /// 节点名称
        /// </summary>
        public string NameBase
        {
            // Inside this class NameDefine binds at compile time to LowCodeNode.NameDefine, so
            // NameBase returns the base value even on derived types. Serialize writes this value
            // as Name, and Deserialize compares against it for ordinary nodes.
            get => NameDefine;
        }

        /// <summary>
        /// 节点名称
        /// </summary>
        public virtual string Name
        {
            // Virtual, so subclasses can return their own display name; the base returns the same
            // value as NameBase.
            get => NameDefine;
        }

        /// <summary>
        /// 编号字符串
        /// </summary>
        public string IDStr
        {
            get
            {
                // For example, ID 42 gives "[42]".
                return "[" + ID.ToString() + "]";
            }
        }


        /// <summary>
        /// 节点父对象
        /// </summary>
        public Network Parent { get; set; }

        /// <summary>
        /// 节点父级节点
        /// </summary>
        public LowCodeNode ParentNode
        {
            get
            {
                // Nodes without a network, and nodes whose network is the global root, have no
                // parent node.
                if (Parent == null)
                    return null;

                else if (Parent == Global.Instance.Root)
                    return null;

                // Otherwise the parent node is the group or state machine that owns the network,
                // as reported by BelongGroupOrState.
                return Parent.BelongGroupOrState;
            }
        }

        /// <summary>
        /// 节点宽度
        /// </summary>
        public double Width
        {
            // Zero until a LowCodeControl view is attached; after that the value is the view's
            // rendered ActualWidth.
            get => NodeView == null ? 0 : NodeView.ActualWidth;
        }

        /// <summary>
        /// 节点高度
        /// </summary>
        public double Height
        {
            // Zero until a view is attached; after that the value is the view's rendered
            // ActualHeight.
            get => NodeView == null ? 0 : NodeView.ActualHeight;
        }

        /// <summary>
        /// 坐标
        /// </summary>
        public Point Position
        {
            get => position;
            set
            {
                position = value;

                // PositionChanged fires with the new point before the general PropertyChanged
                // notification.
                if (PositionChanged != null)
                    PositionChanged(this, new PositionChangedEventArgs(position));

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 节点对应的试图对象
        /// </summary>
        public LowCodeControl NodeView { get; set; }

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelectted
        {
            // Selection state only; Serialize does not write it.
            get => isSelectted;
            set
            {
                isSelectted = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region // 构造函数

        public LowCodeNode()
        {
            // Every new node draws an ID from Global.Instance.GetId(), including nodes created by
            // Clone and by Deserialize; Deserialize then replaces it with the saved ID.
            ID = Global.Instance.GetId();
        }

        #endregion

        #region // 外部调用方法

        /// <summary>
        /// 加载关联数据和外围数据，在所有节点数据加载后执行
        /// </summary>
        public virtual void Load()
        {
        }

        /// <summary>
        /// 析构
        /// </summary>
        public virtual void Dispose()
        {
            // Type.GetProperties without FlattenHierarchy lists static properties of the runtime
            // type only. This pass therefore runs for a plain LowCodeNode, or for a subclass that
            // declares its own public EndpointsProperties. Every endpoint named in that list is
            // read from this node and has its subscriptions cleared.
            var endpointPropertyInfo = this.GetType().GetProperties().Where(x => x.Name == "EndpointsProperties").FirstOrDefault();
            if (endpointPropertyInfo != null)
            {
                List<PropertyInfo> endpointProperties = endpointPropertyInfo.GetValue(this) as List<PropertyInfo>;
                foreach (var item in endpointProperties)
                {
                    Endpoint endpoint = item.GetValue(this) as Endpoint;
                    endpoint.ClearSubscribe();
                }
            }

            // Each input's connections are copied with ToList before removal, so the loop does not
            // walk the endpoint's own collection while RemoveConnection may change it. Connections
            // are removed from Global.Instance.CurrentNetwork, not from the node's Parent.
            foreach (var item in Inputs)
            {
                item.ClearSubscribe();
                List<Connection> connections = item.Connections.ToList();
                foreach (var connect in connections)
                {
                    Global.Instance.CurrentNetwork.RemoveConnection(connect);
                }
            }

            // Outputs are released in the same way as inputs: subscriptions are cleared, then a
            // snapshot of their connections is removed from the current network.
            foreach (var item in Outputs)
            {
                item.ClearSubscribe();
                List<Connection> connections = item.Connections.ToList();
                foreach (var connect in connections)
                {
                    Global.Instance.CurrentNetwork.RemoveConnection(connect);
                }
            }
        }

        /// <summary>
        /// 删除事件
        /// </summary>
        public virtual void Delete()
        {
            // DeleteFlag is set first, so it is already true while Dispose and any override of it
            // run.
            DeleteFlag = true;
            Dispose();
        }

        /// <summary>
        /// 序列化节点
        /// </summary>
        /// <returns></returns>
        public virtual JObject Serialize()
        {
            // Writes the node's own fields, its named save data and one entry per endpoint. Parent
            // must be set, because its NetID is written.
            JObject node = new JObject();
            node.Add("Name", this.NameBase);
            node.Add("ID", this.ID);
            // Position is formatted with the invariant culture as "X,Y"; for example, (12.5, 40)
            // becomes "12.5,40" on any locale, so the comma stays the only separator.
            node.Add("Position", string.Format(CultureInfo.InvariantCulture, "{0},{1}", this.Position.X, this.Position.Y));
            node.Add("Parent", this.Parent.NetID);
            // TypeName is the short class name that Deserialize resolves through
            // Global.GetNodeTypeFromName.
            node.Add("TypeName", this.GetType().Name);
            node.Add("Freeze", Freeze);
            node.Add("Collapsed", Collapsed);
            node.Add("LockFlag", LockFlag);
            node.Add("ShowExpert", ShowExpert);

            JArray jobjSaveInfo = new JArray();
            // Entries with null Data, or whose text comes out null or empty, are left out.
            // Otherwise the entry's own Serialize delegate is used when present, and
            // Data.ToString() when not.
            SaveInfos.Foreach(info =>
            {
                if (info.Data == null)
                    return false;

                var jdata = info.Serialize == null ? info.Data.ToString() : info.Serialize(info);
                if (string.IsNullOrEmpty(jdata))
                    return false;

                var jobjData = new JObject();
                jobjData.Add("Name", info.Name);
                jobjData.Add("Serialize", jdata);
                jobjSaveInfo.Add(jobjData);

                return false;
            });

            JArray inputArray = new JArray();
            foreach (var item in this.Inputs)
            {
                JObject inputEndPoint = new JObject();
                inputEndPoint.Add("ID", item.ID);
                inputEndPoint.Add("Name", item.Name);
                // Generic endpoints also record the full name of their first type argument. ID and
                // Name are the keys that Deserialize and InputsAdd use to match entries back.
                if (item.GetType().GenericTypeArguments.Length > 0)
                    inputEndPoint.Add("GenericType", item.GetType().GenericTypeArguments[0].FullName);
                // EditorValue holds whatever the editor's own Serialize returns.
                if (item.Editor != null) inputEndPoint.Add("EditorValue", item.Editor.Serialize());
                inputArray.Add(inputEndPoint);
            }

            JArray outputArray = new JArray();
            foreach (var item in this.Outputs)
            {
                JObject outputEndPoint = new JObject();
                outputEndPoint.Add("ID", item.ID);
                outputEndPoint.Add("Name", item.Name);
                if (item.GetType().GenericTypeArguments.Length > 0)
                    outputEndPoint.Add("GenericType", item.GetType().GenericTypeArguments[0].FullName);
                if (item.Editor != null) outputEndPoint.Add("EditorValue", item.Editor.Serialize());
                outputArray.Add(outputEndPoint);
            }

            node.Add("SaveInfos", jobjSaveInfo);
            node.Add("Inputs", inputArray);
            node.Add("Outputs", outputArray);
            return node;
        }

        /// <summary>
        /// 反序列化节点样式
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static LowCodeNode Deserialize(JToken node)
        {
            // Dispatches on the saved Name. The default NameDefine value builds an ordinary node
            // here; the group, state machine and pin names go to GroupNode, StateMachineNode,
            // GroupIONode and StateIONode. Any other name returns null.
            string name = node["Name"].ToString();
            if (name == "功能块")
            {
                long id = node["ID"].ToObject<long>();
                long parentID = node["Parent"].ToObject<Int64>();
                Point pos = node["Position"].ToObject<Point>();
                string typename = node["TypeName"].ToString();
                var inputs = node["Inputs"] as JArray;
                var outputs = node["Outputs"] as JArray;
                bool freeze = false;
                bool lockFlag = false;
                bool collapsed = false;
                bool showExpert = false;
                // Flags missing from the JSON stay false, so entries written without them still
                // load.
                if (node["Freeze"] != null)
                    freeze = node["Freeze"].ToObject<bool>();
                if (node["LockFlag"] != null)
                    lockFlag = node["LockFlag"].ToObject<bool>();
                if (node["Collapsed"] != null)
                    collapsed = node["Collapsed"].ToObject<bool>();

                if (node["ShowExpert"] != null)
                    showExpert = node["ShowExpert"].ToObject<bool>();

                // The owning network is looked up by the saved Parent NetID and assigned to the
                // node as is.
                Network parent = Global.GetNetworkFromID(parentID);

                Type nodetype = Global.GetNodeTypeFromName(typename);
                // An unresolved TypeName falls through, and the method returns null.
                if (nodetype != null)
                {
                    // The constructor builds the node's default endpoints and draws a fresh ID.
                    // The saved ID then replaces that ID, and IdAdd registers it with
                    // Global.Instance.
                    var lowNode = Activator.CreateInstance(nodetype) as LowCodeNode;
                    Global.Instance.IdAdd(id);
                    lowNode.ID = id;
                    lowNode.Position = pos;
                    lowNode.Parent = parent;
                    lowNode.Freeze = freeze;
                    lowNode.LockFlag = lockFlag;
                    lowNode.Collapsed = collapsed;
                    lowNode.ShowExpert = showExpert;

                    // When the constructor produced a different number of inputs than were saved,
                    // the whole saved array is kept in InputJsonBackup. For example, 3 saved
                    // inputs against 2 created keeps all 3, and the third is restored later when
                    // InputsAdd attaches an endpoint with its name. Equal counts keep no backup,
                    // even if the names differ.
                    List<InputEndpoint> oldInputs = lowNode.Inputs.ToList();
                    if (oldInputs.Count != inputs.Count)
                        lowNode.InputJsonBackup = inputs;

                    foreach (var input in oldInputs)
                    {
                        // Each constructed input takes the first saved entry with the same Name.
                        // Its editor gets Parent set first and then loads EditorValue, and a saved
                        // ID replaces the endpoint's ID and is registered.
                        var json = inputs.Where(x => (x as JObject)["Name"].ToString() == input.Name).FirstOrDefault() as JObject;
                        if (json != null)
                        {
                            EndpointEditor editor;
                            if ((editor = input.Editor) != null)
                            {
                                editor.Parent = input;
                                if (json.ContainsKey("EditorValue"))
                                {
                                    var editorValue = json["EditorValue"];
                                    editor.Deserialize(editorValue);
                                }
                            }

                            if (json.ContainsKey("ID"))
                            {
                                input.ID = json["ID"].ToObject<long>();
                                Global.Instance.IdAdd(input.ID);
                            }
                        }
                    }

                    // Outputs follow the same matching and backup rules as inputs, using
                    // OutputJsonBackup.
                    List<OutputEndpoint> oldOutputs = lowNode.Outputs.ToList();
                    if (oldOutputs.Count != outputs.Count)
                        lowNode.OutputJsonBackup = outputs;

                    foreach (var output in oldOutputs)
                    {
                        var json = outputs.Where(x => (x as JObject)["Name"].ToString() == output.Name).FirstOrDefault() as JObject;
                        if (json != null)
                        {
                            EndpointEditor editor;
                            if ((editor = output.Editor) != null)
                            {
                                editor.Parent = output;
                                if (json.ContainsKey("EditorValue"))
                                {
                                    var editorValue = json["EditorValue"];
                                    editor.Deserialize(editorValue);
                                }
                            }
                            if (json.ContainsKey("ID"))
                            {
                                output.ID = json["ID"].ToObject<long>();
                                Global.Instance.IdAdd(output.ID);
                            }
                        }
                    }

                    // Saved data is matched by Name to NodeSaveInfo entries the node already
                    // holds, then converted with the entry's Deserialize delegate or kept as the
                    // raw string. Any exception ends this step, and the node is returned with the
                    // remaining entries unchanged.
                    try
                    {
                        if (node["SaveInfos"] != null)
                        {
                            var jsaveInfos = node["SaveInfos"] as JArray;
                            foreach (var jdata in jsaveInfos)
                            {
                                var save = jdata as JObject;
                                if (save["Serialize"] != null)
                                {
                                    var saveInfo = lowNode.SaveInfos.Where(x => x.Name == save["Name"].ToString()).FirstOrDefault();
                                    var realData = saveInfo.Deserialize == null ? save["Serialize"].ToString() : saveInfo.Deserialize(saveInfo, save["Serialize"].ToString());
                                    saveInfo.Data = realData;
                                }
                            }
                        }
                    }
                    catch
                    {

                    }

                    return lowNode;
                }
            }
            else if (name == "分组")
            {
                return GroupNode.Deserialize(node);
            }
            else if (name == "状态机")
            {
                return BradeZo.Dispatch.LowCode.Nodes.Logic.StateMachineNode.Deserialize(node);
            }
            else if (name == "引脚")
            {
                return GroupIONode.Deserialize(node);
            }
            else if (name == "跃迁引脚")
            {
                return StateIONode.Deserialize(node);
            }
            // Reached for unrecognised names and for ordinary nodes whose TypeName does not
            // resolve.
            return null;
        }

        /// <summary>
        /// 通过名称和编号获取输入端点
        /// </summary>
        /// <param name="name">端点名称</param>
        /// <param name="id">端点编号</param>
        /// <returns></returns>
        public InputEndpoint GetInputFromNameAndID(string name, long id)
        {
            InputEndpoint inputEndpoint;
            lock (lockInputs)
            {
                // An id of -1 matches any ID, so the lookup falls back to the first input with
                // that name. Otherwise both must match; for example, ("In", 7) finds only the "In"
                // input whose ID is 7.
                if (id != -1)
                    inputEndpoint = Inputs.Where(x => x.Name == name && x.ID == id).FirstOrDefault();
                else
                    inputEndpoint = Inputs.Where(x => x.Name == name).FirstOrDefault();
            }
            return inputEndpoint;
        }

        /// <summary>
        /// 通过名称和编号获取输出端点
        /// </summary>
        /// <param name="name">端点名称</param>
        /// <param name="id">端点编号</param>
        /// <returns></returns>
        public OutputEndpoint GetOutputFromNameAndID(string name, long id)
        {
            OutputEndpoint outputEndpoint;
            lock (lockOutputs)
            {
                // Uses the same -1 wildcard as GetInputFromNameAndID.
                if (id != -1)
                    outputEndpoint = Outputs.Where(x => x.Name == name && x.ID == id).FirstOrDefault();
                else
                    outputEndpoint = Outputs.Where(x => x.Name == name).FirstOrDefault();
            }
            return outputEndpoint;
        }

        /// <summary>
        /// 通过名称获取输入端点
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public InputEndpoint GetInputFromName(string name)
        {
            lock (lockInputs)
            {
                // Returns the first input with that name, or null when none exists.
                return Inputs.Where(x => x.Name == name).FirstOrDefault();
            }
        }

        /// <summary>
        /// 通过名称获取输出端点
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public OutputEndpoint GetOutputFromName(string name)
        {
            lock (lockOutputs)
            {
                return Outputs.Where(x => x.Name == name).FirstOrDefault();
            }
        }

        /// <summary>
        /// 添加结构体
        /// </summary>
        /// <param name="info"></param>
        public void SaveInfosAdd(NodeSaveInfo info)
        {
            // Only entries already present when Deserialize runs can receive saved data, because
            // it matches saved items by Name against this list.
            SaveInfos.Add(info);
        }

        /// <summary>
        /// 移除结构体
        /// </summary>
        /// <param name="info"></param>
        public void SaveInfosRemove(NodeSaveInfo info)
        {
            // A removed entry is no longer written by Serialize.
            SaveInfos.Remove(info);
        }

        /// <summary>
        /// 在输入端点结尾添加输入
        /// </summary>
        /// <param name="input">输入端点</param>
        public void InputsAdd(InputEndpoint input)
        {
            // A null input is ignored.
            if (input == null)
                return;

            lock (lockInputs)
            {
                // Adding an input that is already in Inputs does not duplicate it, but still
                // resets Parent, clears PreviousEndpoint and runs the restore steps below.
                if (!Inputs.Contains(input))
                    Inputs.Add(input);
                input.Parent = this;
                input.PreviousEndpoint = null;
                // Restores a saved editor value and ID that Deserialize parked for an input of
                // this name, then removes that entry so it is used only once.
                if (InputJsonBackup != null && InputJsonBackup.Count > 0)
                {
                    var json = InputJsonBackup.Where(x => (x as JObject)["Name"].ToString() == input.Name).FirstOrDefault() as JObject;
                    if (json != null)
                    {
                        EndpointEditor editor;
                        if ((editor = input.Editor) != null)
                        {
                            editor.Parent = input;
                            if (json.ContainsKey("EditorValue"))
                            {
                                var editorValue = json["EditorValue"];
                                editor.Deserialize(editorValue);
                            }
                        }

                        if (json.ContainsKey("ID"))
                        {
                            input.ID = json["ID"].ToObject<long>();
                            Global.Instance.IdAdd(input.ID);
                        }
                        InputJsonBackup.Remove(json);
                    }
                }
                // Replays legacy records: each one is turned into a Connection and checked against
                // the network named by its ParentID. If that network has no connection with the
                // same input and output node IDs and names, and the record has InputNodeId and
                // OutputNodeId, the connection is added. Records that yield a connection are
                // queued for removal either way; those that yield null stay for a later add.
                if (LegacyJsonConnections != null && LegacyJsonConnections.Count > 0)
                {
                    List<JToken> removes = new List<JToken>();

                    LegacyJsonConnections.Foreach(x =>
                    {
                        var connection = Connection.Deserialize(x);
                        var networkid = x["ParentID"].ToObject<long>();
                        var searchNet = Global.GetNetworkFromID(networkid);
                        if (connection != null)
                        {
                            var inConn = searchNet?.Connections?.Where(x => x.InputNodeID == connection.InputNodeID && x.InputName == connection.InputName && x.OutputNodeID == connection.OutputNodeID && x.OutputName == connection.OutputName).FirstOrDefault();
                            if (inConn == null && connection != null && x["InputNodeId"] != null && x["OutputNodeId"] != null)
                            {
                                long innodeid = x["InputNodeId"].ToObject<long>();
                                long outnodeid = x["OutputNodeId"].ToObject<long>();
                                LowCodeNode innode = searchNet.GetNodeFromID(innodeid);
                                LowCodeNode outnode = searchNet.GetNodeFromID(outnodeid);
                                searchNet.AddConnection(connection);

                                removes.Add(x);
                            }
                            else
                                removes.Add(x);
                        }
                    });

                    // Removal happens only after Foreach has finished, so the list is not changed
                    // while it is being walked.
                    foreach (var remove in removes)
                        LegacyJsonConnections.Remove(remove);
                }
            }
        }

        /// <summary>
        /// 在特定输入端点之后添加
        /// </summary>
        /// <param name="input">输入端点</param>
        /// <param name="previousEndpoint">前一个端点</param>
        public void InputsAdd(InputEndpoint input, InputEndpoint previousEndpoint)
        {
            if (input == null)
                return;

            lock (lockInputs)
            {
                // PreviousEndpoint is set even when the input is already present, and in that case
                // its position is left unchanged. Unlike InputsAdd(InputEndpoint), this overload
                // neither restores saved JSON nor replays legacy connections.
                input.PreviousEndpoint = previousEndpoint;
                if (previousEndpoint == null)
                {
                    if (!Inputs.Contains(input))
                        Inputs.Add(input);
                }
                else
                {
                    if (!Inputs.Contains(input))
                    {
                        // Inserts right after previousEndpoint. With Inputs [A, B, C], adding
                        // after B gives [A, B, new, C] and adding after C gives [A, B, C, new]; a
                        // previousEndpoint not in the list appends.
                        int previousIndex = Inputs.IndexOf(previousEndpoint);
                        if (previousIndex == -1)
                            Inputs.Add(input);
                        else
                        {
                            if (previousIndex + 1 < Inputs.Count)
                                Inputs.Insert(previousIndex + 1, input);
                            else
                                Inputs.Add(input);
                        }
                    }
                }
                input.Parent = this;
            }
        }

        /// <summary>
        /// 移除输入端点
        /// </summary>
        /// <param name="input"></param>
        public void InputsRemove(InputEndpoint input)
        {
            lock (lockInputs)
            {
                // Connections are removed through the network that holds the endpoint's node. A
                // null input changes nothing.
                Network parentNet = input?.Parent?.Parent;
                parentNet?.RemoveConnections(input.Connections);
                if (Inputs.Contains(input))
                    Inputs.Remove(input);
                if (input != null)
                {
                    // Parent is cleared only when that network no longer contains the node;
                    // otherwise the endpoint keeps pointing at it.
                    if (parentNet != null && !parentNet.IsContain(input.Parent))
                        input.Parent = null;
                    input.PreviousEndpoint = null;
                }
            }
        }

        /// <summary>
        /// 清空输入端点
        /// </summary>
        public void InputsClear()
        {
            lock (lockInputs)
            {
                // Each input is detached by the same rules as InputsRemove before the collection
                // is emptied in one step.
                foreach (var input in Inputs)
                {
                    Network parentNet = input?.Parent?.Parent;
                    parentNet?.RemoveConnections(input.Connections);
                    if (parentNet != null && !parentNet.IsContain(input.Parent))
                        input.Parent = null;
                    input.PreviousEndpoint = null;
                }
                Inputs.Clear();
            }
        }

        /// <summary>
        /// 在输出端点结尾添加输出
        /// </summary>
        /// <param name="output">输出端点</param>
        public void OutputsAdd(OutputEndpoint output)
        {
            // A null output is ignored.
            if (output == null)
                return;

            lock (lockOutputs)
            {
                // As with inputs, re-adding a present output does not duplicate it but still
                // resets Parent and PreviousEndpoint and runs the restore steps.
                if (!Outputs.Contains(output))
                    Outputs.Add(output);
                output.Parent = this;
                output.PreviousEndpoint = null;
                // Uses a saved output entry of the same name at most once, removing it from
                // OutputJsonBackup after restoring the editor value and ID.
                if (OutputJsonBackup != null && OutputJsonBackup.Count > 0)
                {
                    var json = OutputJsonBackup.Where(x => (x as JObject)["Name"].ToString() == output.Name).FirstOrDefault() as JObject;
                    if (json != null)
                    {
                        EndpointEditor editor;
                        if ((editor = output.Editor) != null)
                        {
                            editor.Parent = output;
                            if (json.ContainsKey("EditorValue"))
                            {
                                var editorValue = json["EditorValue"];
                                editor.Deserialize(editorValue);
                            }
                        }

                        if (json.ContainsKey("ID"))
                        {
                            output.ID = json["ID"].ToObject<long>();
                            Global.Instance.IdAdd(output.ID);
                        }
                        OutputJsonBackup.Remove(json);
                    }
                }
                // Runs the same legacy connection replay as InputsAdd(InputEndpoint), so a record
                // is tried again on every later add until it is consumed.
                if (LegacyJsonConnections.Count > 0)
                {
                    List<JToken> removes = new List<JToken>();

                    LegacyJsonConnections.Foreach(x =>
                    {
                        var connection = Connection.Deserialize(x);
                        var networkid = x["ParentID"].ToObject<long>();
                        var searchNet = Global.GetNetworkFromID(networkid);
                        if (connection != null)
                        {
                            var inConn = searchNet?.Connections?.Where(x => x.InputNodeID == connection.InputNodeID && x.InputName == connection.InputName && x.OutputNodeID == connection.OutputNodeID && x.OutputName == connection.OutputName).FirstOrDefault();
                            if (inConn == null && connection != null && x["InputNodeId"] != null && x["OutputNodeId"] != null)
                            {
                                long innodeid = x["InputNodeId"].ToObject<long>();
                                long outnodeid = x["OutputNodeId"].ToObject<long>();
                                LowCodeNode innode = searchNet.GetNodeFromID(innodeid);
                                LowCodeNode outnode = searchNet.GetNodeFromID(outnodeid);
                                searchNet.AddConnection(connection);

                                removes.Add(x);
                            }
                            else
                                removes.Add(x);
                        }
                    });

                    foreach (var remove in removes)
                        LegacyJsonConnections.Remove(remove);
                }
            }
        }

        /// <summary>
        /// 在特定输出端点之后添加
        /// </summary>
        /// <param name="output">输出端点</param>
        /// <param name="previousEndpoint">前一个端点</param>
        public void OutputsAdd(OutputEndpoint output, OutputEndpoint previousEndpoint)
        {
            if (output == null)
                return;

            lock (lockOutputs)
            {
                // Mirrors InputsAdd(InputEndpoint, InputEndpoint). Inserting at previousIndex + 1
                // when previousEndpoint is last is the same as appending, since Insert accepts an
                // index equal to Count.
                output.PreviousEndpoint = previousEndpoint;
                if (previousEndpoint == null)
                {
                    if (!Outputs.Contains(output))
                        Outputs.Add(output);
                }
                else
                {
                    if (!Outputs.Contains(output))
                    {
                        int previousIndex = Outputs.IndexOf(previousEndpoint);
                        if (previousIndex == -1)
                            Outputs.Add(output);
                        else
                            Outputs.Insert(previousIndex + 1, output);
                    }
                }
                output.Parent = this;
            }
        }

        /// <summary>
        /// 移除输出端点
        /// </summary>
        /// <param name="output"></param>
        public void OutputsRemove(OutputEndpoint output)
        {
            lock (lockOutputs)
            {
                // Connections go through the network holding the output's node, and a null output
                // changes nothing.
                Network parentNet = output?.Parent?.Parent;
                parentNet?.RemoveConnections(output.Connections);
                if (Outputs.Contains(output))
                    Outputs.Remove(output);
                if (output != null)
                {
                    // As for inputs, Parent is cleared only when the network no longer contains
                    // the node.
                    if (parentNet != null && !parentNet.IsContain(output.Parent))
                        output.Parent = null;
                    output.PreviousEndpoint = null;
                }
            }
        }

        /// <summary>
        /// 清空输出端点
        /// </summary>
        public void OutputsClear()
        {
            lock (lockOutputs)
            {
                // Each output is detached by the same rules as OutputsRemove before the collection
                // is cleared.
                foreach (var output in Outputs)
                {
                    Network parentNet = output?.Parent?.Parent;
                    parentNet?.RemoveConnections(output.Connections);
                    if (parentNet != null && !parentNet.IsContain(output.Parent))
                        output.Parent = null;
                    output.PreviousEndpoint = null;
                }
                Outputs.Clear();
            }
        }

        /// <summary>
        /// 刷新值显示
        /// </summary>
        public void RefreshEndpointValuePreview()
        {
            // Inputs are refreshed under lockInputs and outputs under lockOutputs, with only one
            // lock held at a time.
            lock (lockInputs)
            {
                foreach (var input in Inputs)
                {
                    input.RefreshValuePreview();
                }
            }
            lock (lockOutputs)
            {
                foreach (var output in Outputs)
                {
                    output.RefreshValuePreview();
                }
            }
        }

        /// <summary>
        /// 端点连线成功后执行的回调
        /// </summary>
        /// <param name="me"></param>
        /// <param name="other">另一端的端点</param>
        public virtual void ConnectCallBack(Endpoint me, Endpoint other)
        {

        }

        /// <summary>
        /// 端点断开连接后的回调
        /// </summary>
        /// <param name="me"></param>
        /// <param name="other">另一端的端点</param>
        public virtual void DisconnectCallBack(Endpoint me, Endpoint other)
        {

        }

        #endregion

        #region // 内部类

        /// <summary>
        /// 节点需要保存的附加数据
        /// </summary>
        public class NodeSaveInfo
        {
            /// <summary>
            /// 数据名称
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 数据内容
            /// </summary>
            public object Data { get; set; }

            /// <summary>
            /// 自定义序列化方法
            /// </summary>
            public Func<NodeSaveInfo, string> Serialize { get; set; }

            /// <summary>
            /// 自定义反序列化方法
            /// </summary>
            public Func<NodeSaveInfo, string, object> Deserialize { get; set; }
        }

        #endregion

    }
}
