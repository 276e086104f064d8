/*
 * Models one state of a visual state machine as a node with its own child network, framed by an
 * entrance and an exit StateIONode that a StateIOBinding ties to this node's endpoints. Wiring
 * this node's endpoints to another StateMachineNode records the other as a predecessor or
 * successor, and each change refreshes the global state machine collections. At runtime Load
 * starts every state disabled and subscribes to output values; a StateType output turning true
 * hands control to Collection.Next, while Active and Suspend switch a state on or off. Serialize,
 * Deserialize and Clone rebuild the child network, the IO binding, the endpoints and the inner
 * connections, using endpoint IDs or CopyFromID links to rewire them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BradeZo.Dispatch.LowCode.Controls;
using BradeZo.Dispatch.LowCode.Editor;
using BradeZo.Viewer.View;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;

using Microsoft.CodeAnalysis.Emit;
using System.Windows;

namespace BradeZo.Dispatch.LowCode.Nodes.Logic
{
    /// <summary>
    /// A node that is also a state: besides normal node behaviour it keeps links to neighbouring
    /// states and owns a child network (Subnet), which it exposes as a node collection.
    /// </summary>
    public class StateMachineNode : LowCodeNode, IStateInfo, INodesCollection
    {
        /// <summary>
        /// The state machine collection this state belongs to; HaveMain, the MainStateName setter
        /// and the output handler built in Load all read it, and each treats null differently.
        /// </summary>
        public StateMachineCollection Collection { get; set; }


        /// <summary>
        /// 上个状态线程同步锁
        /// </summary>
        private readonly object lockUpperLevelState = new object();

        /// <summary>
        /// 下个状态线程同步锁
        /// </summary>
        private readonly object lockNextLevelState = new object();

        /// <summary>
        /// 上一个状态
        /// </summary>
        public List<StateMachineNode> UpperLevelStates { get; set; } = new List<StateMachineNode>();

        /// <summary>
        /// 下一个状态
        /// </summary>
        public List<StateMachineNode> NextLevelStates { get; set; } = new List<StateMachineNode>();

        /// <summary>
        /// 添加前一个状态
        /// </summary>
        /// <param name="state"></param>
        public void UpperLevelStateAdd(StateMachineNode state)
        {
            // Guards the predecessor list against concurrent edits; the Contains check below keeps
            // each neighbour at most once, so connecting the same pair twice still leaves one
            // entry.
            lock (lockUpperLevelState)
            {
                if (!UpperLevelStates.Contains(state))
                    UpperLevelStates.Add(state);
            }
        }

        /// <summary>
        /// 添加后一个状态
        /// </summary>
        /// <param name="state"></param>
        public void NextLevelStateAdd(StateMachineNode state)
        {
            // Same rule as UpperLevelStateAdd, for successors: a duplicate add is ignored.
            lock (lockNextLevelState)
            {
                if (!NextLevelStates.Contains(state))
                    NextLevelStates.Add(state);
            }
        }

        /// <summary>
        /// 移除前一个状态
        /// </summary>
        /// <param name="state"></param>
        public void UpperLevelStateRemove(StateMachineNode state)
        {
            // Removal only happens when the state is present, so disconnecting an unknown
            // neighbour does nothing.
            lock (lockUpperLevelState)
            {
                if (UpperLevelStates.Contains(state))
                    UpperLevelStates.Remove(state);
            }
        }

        /// <summary>
        /// 移除后一个状态
        /// </summary>
        /// <param name="state"></param>
        public void NextLevelStateRemove(StateMachineNode state)
        {
            // List.Remove drops the first match; since adds never duplicate, that is the only
            // match.
            lock (lockNextLevelState)
            {
                if (NextLevelStates.Contains(state))
                    NextLevelStates.Remove(state);
            }
        }

        /// <summary>
        /// 获取所有前一个节点
        /// </summary>
        public List<StateMachineNode> GetAllUppers()
        {
            // Collects this node and every state reachable by following predecessor links
            // backwards; the result always starts with this node itself.
            List<StateMachineNode> nodes = new List<StateMachineNode>();
            lock (lockUpperLevelState)
            {
                // Only this node's lock object is held; C# lock is reentrant, so the recursive
                // call taking it again on the same thread does not block.
                GetAllUppersForeach(this, nodes);
            }
            return nodes;
        }

        /// <summary>
        /// 获取所有前一个节点的递归函数
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nodes"></param>
        public void GetAllUppersForeach(StateMachineNode node, List<StateMachineNode> nodes)
        {
            lock (lockUpperLevelState)
            {
                // The node is recorded before its neighbours are visited, and the Contains check
                // skips anything already recorded, so cycles end. Example: A's upper is B, B's
                // upper is A; starting at A gives [A, B] and the visit back to A is skipped.
                nodes.Add(node);
                foreach (StateMachineNode sm in node.UpperLevelStates)
                {
                    if (nodes.Contains(sm)) continue;
                    GetAllUppersForeach(sm, nodes);
                }
            }
        }

        /// <summary>
        /// 获取所有后一个节点
        /// </summary>
        public List<StateMachineNode> GetAllNexts()
        {
            // Collects this node and everything reachable along successor links, by the same
            // depth-first walk as GetAllUppers.
            List<StateMachineNode> nodes = new List<StateMachineNode>();
            lock (lockUpperLevelState)
            {
                GetAllNextsForeach(this, nodes);
            }
            return nodes;
        }

        /// <summary>
        /// 获取所有后一个节点递归函数
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nodes"></param>
        public void GetAllNextsForeach(StateMachineNode node, List<StateMachineNode> nodes)
        {
            lock (lockUpperLevelState)
            {
                // Visited check by list lookup makes each step linear in the nodes found so far;
                // cycles such as A to B to A still end after listing each node once.
                nodes.Add(node);
                foreach (StateMachineNode sm in node.NextLevelStates)
                {
                    if (nodes.Contains(sm)) continue;
                    GetAllNextsForeach(sm, nodes);
                }
            }
        }

        /// <summary>
        /// 获取所有相关联的节点
        /// </summary>
        /// <returns></returns>
        public List<StateMachineNode> GetAllRelative()
        {
            // Union of both walks. Each walk contains this node, so it is filtered out, and
            // Distinct drops states reached both ways. Example: for B in A to B to C, nexts give
            // [B, C], uppers give [B, A], and the result is [C, A].
            List<StateMachineNode> nodes = new List<StateMachineNode>();
            nodes.AddRange(GetAllNexts());
            nodes.AddRange(GetAllUppers());
            nodes = nodes.Where(x => x != this).ToList();
            return nodes.Distinct().ToList();
        }

        public override void ConnectCallBack(Endpoint me, Endpoint other)
        {
            // Only links between two state machine nodes change the state graph; links to other
            // node kinds are ignored and trigger no refresh.
            if (other.Parent != null && other.Parent is StateMachineNode sm)
            {
                // A link arriving on this node's input comes from a state that runs before this
                // one, so the other node becomes a predecessor; a link leaving an output makes it
                // a successor.
                if (me.Type == EndpointType.Input)
                {
                    UpperLevelStateAdd(sm);
                }
                else if (me.Type == EndpointType.Output)
                {
                    NextLevelStateAdd(sm);
                }
                // The collections are rebuilt after each graph change, because adding a link may
                // join two groups of states.
                Global.Instance.StateMachineCollectionsRefresh(this);
            }
        }

        public override void DisconnectCallBack(Endpoint me, Endpoint other)
        {
            // Mirrors ConnectCallBack: removes the neighbour recorded for that side, then
            // refreshes the collections, which may split a group.
            if (other.Parent != null && other.Parent is StateMachineNode sm)
            {
                if (me.Type == EndpointType.Input)
                {
                    UpperLevelStateRemove(sm);
                }
                else if (me.Type == EndpointType.Output)
                {
                    NextLevelStateRemove(sm);
                }
                Global.Instance.StateMachineCollectionsRefresh(this);
            }
        }

        /// <summary>
        /// Every instance shows the shared type name; the per-state label is RelativeName.
        /// </summary>
        public override string Name { get => NameDefine; }

        /// <summary>
        /// 相对名称
        /// </summary>
        private string relativeName = "状态";

        /// <summary>
        /// Per-state label. Setting it notifies the node map, when there is one, before raising
        /// property change.
        /// </summary>
        public string RelativeName
        {
            get
            {
                return relativeName;
            }
            set
            {
                relativeName = value;
                if (NodeMapInfo != null) NodeMapInfo.NameChanged();
                OnPropertyChanged(nameof(RelativeName));
            }
        }

        /// <summary>
        /// 禁用标识
        /// </summary>
        private bool disable = false;

        /// <summary>
        /// 禁用
        /// </summary>
        public override bool Disable
        {
            get
            {
                return disable;
            }
            // Spreads the flag into the child network. StateIONode children are forced enabled
            // whatever the value, so the entrance and exit stay usable while the state is off.
            // Other children take the new value, and nested node collections are also switched
            // through LowCodeControl.SetINodesCollectionDisable.
            set
            {
                disable = value;

                // Works on a snapshot of the child list, so changes to Subnet.Nodes during the
                // loop do not break the enumeration.
                var childs = Subnet.Nodes.ToList();
                foreach (LowCodeNode node in childs)
                {
                    if (node is StateIONode)
                    {
                        node.Disable = false;
                    }
                    else
                    {
                        if (node is INodesCollection collection)
                        {
                            LowCodeControl.SetINodesCollectionDisable(collection, disable);
                        }
                        node.Disable = disable;
                    }
                }

                if (NodeMapInfo != null) NodeMapInfo.DisableChanged();
                OnPropertyChanged(nameof(Disable));
            }
        }

        /// <summary>
        /// 是否有主状态
        /// </summary>
        public bool HaveMain
        {
            get
            {
                // True only when this state is in a collection and that collection has a main
                // state; both null cases give false.
                if (Collection == null) return false;
                else if (Collection.MainState == null) return false;
                else return true;
            }
        }

        /// <summary>
        /// 当HaveMain属性有更新时触发
        /// </summary>
        public void HaveMainOnPropertyChanged()
        {
            // HaveMain has no setter and depends on Collection, so code that changes the
            // collection's main state calls this to update bindings.
            OnPropertyChanged("HaveMain");
        }

        /// <summary>
        /// Property name kept as spelled; StateIONode instances are created with the same flag in
        /// CreateFunc and matched by it in Deserialize and Clone.
        /// </summary>
        public bool IsExtrance { get; set; } = false;

        public bool IsExit { get; set; } = false;

        /// <summary>
        /// 是否主状态
        /// </summary>
        private bool isMain = false;
        /// <summary>
        /// Marks this state as the collection's main state; the MainStateName setter checks this
        /// flag.
        /// </summary>
        public bool IsMain
        {
            get
            {
                return isMain;
            }
            set
            {
                isMain = value;
                OnPropertyChanged(nameof(IsMain));
            }
        }

        /// <summary>
        /// 主状态名
        /// </summary>
        private string mainStateName = "";
        public string MainStateName
        {
            get
            {
                return mainStateName;
            }
            set
            {
                // For the main state, the name also renames the owning collection; on other states
                // it is only stored.
                mainStateName = value;
                if (IsMain && Collection != null) Collection.Name = mainStateName;
                OnPropertyChanged(nameof(MainStateName));
            }
        }

        /// <summary>
        /// 激活该子状态
        /// </summary>
        public void Active()
        {
            // Re-enabling goes through the Disable setter, so the child network is re-enabled too,
            // before the inputs are touched.
            Disable = false;
            var input = Inputs.ToList();
            foreach (InputEndpoint endpoint in input)
            {
                endpoint.Disable = false;
                var epoint = endpoint as ValueNodeInput<StateType>;
                if (epoint != null)
                {
                    // Each StateType input is set to false and then to true, so anything watching
                    // Value sees a false-to-true change even if the input already held a true
                    // state.
                    epoint.Value = new StateType() { State = false };
                    epoint.Value = new StateType() { State = true };
                }
            }
        }

        /// <summary>
        /// 休眠该子状态
        /// </summary>
        public void Suspend()
        {
            // Reverse of Active: the whole node and its children are disabled, and every StateType
            // input is left holding false.
            Disable = true;
            var input = Inputs;
            foreach (InputEndpoint endpoint in input)
            {
                endpoint.Disable = true;
                var epoint = endpoint as ValueNodeInput<StateType>;
                if (epoint != null)
                {
                    epoint.Value = new StateType() { State = false };
                }
            }
        }

        /// <summary>
        /// 起始IO节点
        /// </summary>
        public StateIONode EntranceNode { get; set; }

        /// <summary>
        /// 终止IO节点
        /// </summary>
        public StateIONode ExitNode { get; set; }

        /// <summary>
        /// 子节点空间
        /// </summary>
        public Network Subnet { get; set; }

        /// <summary>
        /// 状态输入输出绑定
        /// </summary>
        private StateIOBinding _ioBinding = null;
        /// <summary>
        /// The binding that mirrors this node's endpoints onto the entrance and exit nodes;
        /// CreateFunc, Deserialize and Clone each build one, and Delete releases it.
        /// </summary>
        public StateIOBinding IOBinding { get => _ioBinding; set => _ioBinding = value; }

        /// <summary>
        /// Open generic endpoint types, closed over a runtime Type with MakeGenericType when
        /// endpoints are rebuilt from JSON or copied.
        /// </summary>
        private static Type inputViewModelType = typeof(ValueNodeInput<>);
        private static Type outputViewModelType = typeof(ValueNodeOutput<>);

        /// <summary>
        /// 输入事件
        /// </summary>
        private Action<object, object> actionSelfInput = null;

        /// <summary>
        /// 输出事件
        /// </summary>
        private Action<object, object> actionSelfOutput = null;

        /// <summary>
        /// Builds a fresh child network for a new state: a non-root network owned by this node,
        /// with an entrance node and an exit node placed 500 units to the right, linked to a new
        /// IOBinding and registered globally. The binding then gets one StateType output and one
        /// StateType input, which give the state its default flow endpoints.
        /// </summary>
        public void CreateFunc()
        {

            Network net = new Network();
            Subnet = net;
            net.BelongGroupOrState = this;

            net.IsRoot = false;
            StateIONode stateEntrance = new StateIONode(){ IsExtrance=true};
            StateIONode stateExit = new StateIONode(){IsExit=true};
            // Both IO nodes must be in the network before the binding is built, because the
            // binding is given them directly.
            net.AddNode(stateEntrance);
            net.AddNode(stateExit);

            Subnet = net;
            Global.NetworksAdd(net);


            stateEntrance.Position = Position;
            stateExit.Position = Position + new Vector(500, 0);
            stateEntrance.StateMachine = this;
            stateExit.StateMachine = this;
            EntranceNode = stateEntrance;
            ExitNode = stateExit;

            StateIOBinding binding = new StateIOBinding(this, EntranceNode, ExitNode);
            IOBinding = binding;
            stateEntrance.IOBinding = binding;
            stateExit.IOBinding = binding;

            // The names are crossed on purpose as written: the input endpoint is named "Out" and
            // the output "In". Passing false to the binding calls below keeps these names.
            ValueNodeInput<StateType> stateIn = new ValueNodeInput<StateType>() { Name = "Out" };
            ValueNodeOutput<StateType> stateOut = new ValueNodeOutput<StateType>() { Name = "In" };

            binding.AddNewStateNodeFromOutputConnection(stateOut, false);
            binding.AddNewStateNodeFromInputConnection(stateIn, false);


            if (this == null) return;

            // Redraws this node's endpoint area when a view exists; during construction NodeView
            // may still be null.
            NodeView?.RefreshIOView();
        }

        /// <summary>
        /// A call with no arguments binds to this parameterless constructor, not to the
        /// optional-parameter one, so new StateMachineNode() always builds a fresh child network
        /// before the state is registered.
        /// </summary>
        public StateMachineNode()
        {
            CreateFunc();
            Global.Instance.StateNodesCollectionsAdd(this);
            Global.Instance.StateMachineCollectionsRefresh(this);
        }

        /// <summary>
        /// Passing true skips CreateFunc, leaving Subnet, IO nodes and binding unset; the caller
        /// (Deserialize or Clone) must supply them before the node is used. Registration and
        /// refresh happen in both cases.
        /// </summary>
        public StateMachineNode(bool deserialize=false)
        {
            if (!deserialize)
            {
                CreateFunc();
            }
            
            Global.Instance.StateNodesCollectionsAdd(this);
            Global.Instance.StateMachineCollectionsRefresh(this);
        }

        /// <summary>
        /// Writes the base node data, then the child network, the IDs of the entrance and exit
        /// nodes, the binding and the main-state fields; Deserialize reads these same keys. Name is
        /// replaced with the type name.
        /// </summary>
        public override JObject Serialize()
        {
            JObject job = base.Serialize();
            job["Name"] = NameDefine;

            JObject subNet = Subnet.Serialize();
            job.Add(new JProperty("RelativeName", RelativeName));
            job.Add(new JProperty("SubNet", subNet));
            job.Add(new JProperty("EntranceNodeID", EntranceNode.ID));
            job.Add(new JProperty("ExitNodeID", ExitNode.ID));
            job.Add(new JProperty("IOBinding", IOBinding.Serialize()));
            job.Add(new JProperty("IsMain", IsMain));
            job.Add(new JProperty("MainStateName", MainStateName));
            return job;
        }

        /// <summary>
        /// Rebuilds a state from Serialize output. Returns null when the child network does not
        /// hold exactly two StateIONodes; in that case no endpoints or inner connections are
        /// restored.
        /// </summary>
        public static StateMachineNode Deserialize(JToken node)
        {
            string name = node["Name"].ToString();
            long id = node["ID"].ToObject<long>();
            long parent = node["Parent"].ToObject<long>();
            Point position = node["Position"].ToObject<Point>();

            string type = node["TypeName"].ToString();
            JArray inputs = node["Inputs"] as JArray;
            JArray outputs = node["Outputs"] as JArray;
            string relativeName = "";
            // RelativeName, IsMain and MainStateName are optional keys, so JSON without them still
            // loads with defaults.
            if (node["RelativeName"] != null) relativeName = node["RelativeName"].ToObject<string>();

            var stateNode = new StateMachineNode(true);
            if (node["IsMain"] != null)
            {
                // IsMain is restored before MainStateName, so the MainStateName setter sees the
                // restored flag.
                stateNode.IsMain = node["IsMain"].ToObject<bool>();
            }
            if (node["MainStateName"] !=null)
            {
                stateNode.MainStateName = node["MainStateName"].ToString();
            }

            Network parentNet = Global.GetNetworkFromID(parent);
            stateNode.Parent = parentNet;
            // The parent network is looked up and assigned before the child network is
            // deserialized with this node as its owner.
            Network subNet = Network.Deserialize(node["SubNet"], stateNode);
            long entranceNodeID = node["EntranceNodeID"].ToObject<long>();
            long exitNodeID = node["ExitNodeID"].ToObject<long>();

            // The stored IDs pick out the entrance and exit inside the rebuilt child network; the
            // as-cast gives null if the ID points at another kind of node.
            StateIONode entranceNode = subNet.GetNodeFromID(entranceNodeID) as StateIONode;
            StateIONode exitNode = subNet.GetNodeFromID(exitNodeID) as StateIONode;

            entranceNode.StateMachine = stateNode;
            exitNode.StateMachine = stateNode;

            stateNode.RelativeName = relativeName;
            stateNode.Subnet = subNet;
            stateNode.EntranceNode = entranceNode;
            stateNode.ExitNode = exitNode;
            stateNode.Position = position;
            stateNode.ID = id;
            // Restored IDs are registered so newly issued IDs do not reuse them.
            Global.Instance.IdAdd(id);

            // Entrance and exit are chosen again by their flags for the new binding, independent
            // of the stored IDs.
            var ioNodes = subNet.Nodes.Where(x=>x is StateIONode).ToList().Cast<StateIONode>();
            if(ioNodes.Count() == 2)
            {
                var entrance = ioNodes.Where(x=>x.IsExtrance).FirstOrDefault();
                var exit = ioNodes.Where(x => x.IsExit).FirstOrDefault();
                StateIOBinding binding = new StateIOBinding(stateNode, entrance, exit);
                stateNode.IOBinding = binding;
                entrance.IOBinding = binding;
                exit.IOBinding = binding;
                entrance.Parent = subNet;
                exit.Parent = subNet;

                // inputs
                foreach (JToken ipt in inputs)
                {
                    JObject jobj = ipt as JObject;
                    // Endpoints without a GenericType entry, or whose type name Type.GetType
                    // cannot resolve, are skipped.
                    if (jobj.ContainsKey("GenericType"))
                    {
                        Type t = Type.GetType(ipt["GenericType"].ToString());
                        if (t != null)
                        {
                            InputEndpoint input = Activator.CreateInstance(inputViewModelType.MakeGenericType(t)) as InputEndpoint;
                            input.Name = jobj["Name"].ToString();
                            if (jobj.ContainsKey("ID"))
                            {
                                input.ID = jobj["ID"].ToObject<long>();
                                Global.Instance.IdAdd(input.ID);
                            }
                            // Data endpoints get a value editor and stay visible when connected;
                            // StateType flow endpoints hide their preview. Inputs accept up to 256
                            // links, while each output below allows one.
                            if (t != typeof(StateMachineNode.StateType))
                            {
                                var editor = new StateEndpointEditorVM();
                                input.Editor = editor;
                                input.ConnectionLimit = 256;
                                input.HiddenWhenConnect = false;
                            }
                            else
                            {
                                input.ConnectionLimit = 256;
                                input.HiddenPreview = true;
                            }
                            stateNode.InputsAdd(input);
                        }
                    }
                }

                // outputs
                foreach (JToken opt in outputs)
                {
                    JObject jobj = opt as JObject;
                    if (jobj.ContainsKey("GenericType"))
                    {
                        Type t = Type.GetType(opt["GenericType"].ToString());
                        if (t != null)
                        {
                            OutputEndpoint output = Activator.CreateInstance(outputViewModelType.MakeGenericType(t)) as OutputEndpoint;
                            output.Name = jobj["Name"].ToString();
                            if (jobj.ContainsKey("ID"))
                            {
                                output.ID = jobj["ID"].ToObject<long>();
                                Global.Instance.IdAdd(output.ID);
                            }
                            if (t != typeof(StateMachineNode.StateType))
                            {
                                var editor = new StateEndpointEditorVM();
                                output.Editor = editor;
                                output.ConnectionLimit = 1;
                            }
                            else
                            {
                                output.HiddenPreview = true;
                                output.ConnectionLimit = 1;
                            }
                            stateNode.OutputsAdd(output);
                        }
                    }
                }

                // Gives the IO nodes' endpoints their saved IDs, so saved inner connections, which
                // refer to endpoint IDs, can find them. Endpoints are matched by name, and each
                // matched JSON entry is removed, so two endpoints with the same name take the
                // saved entries in order.
                try
                {
                    // Any exception in this ID pass is caught and ignored; loading then goes on to
                    // restore connections with whatever IDs were set.
                    var ios = node["SubNet"]["Nodes"].Where(x => x["TypeName"].ToString() == "StateIONode").ToList();
                    if (ios.Count == 2)
                    {
                        var children = subNet.Nodes.Where(x=>x is StateIONode).ToList();
                        if (children.Count == 2)
                        {
                            foreach (var ioNode in children)
                            {
                                var iosNew  = ios.Where(x => x["ID"].ToObject<long>() == ioNode.ID).FirstOrDefault();
                                if (iosNew != null)
                                {
                                    var iosNewInputs = iosNew["Inputs"] as JArray;
                                    foreach (var input in ioNode.Inputs)
                                    {
                                        var iptN = iosNewInputs.Where(x => x["Name"].ToString() == input.Name).FirstOrDefault();
                                        iosNewInputs.Remove(iptN);
                                        input.ID = iptN["ID"].ToObject<long>();
                                        Global.Instance.IdAdd(input.ID);
                                    }

                                    var iosNewOutput = iosNew["Outputs"] as JArray;
                                    foreach (var output in ioNode.Outputs)
                                    {
                                        var optN = iosNewOutput.Where(x => x["Name"].ToString() == output.Name).FirstOrDefault();
                                        iosNewOutput.Remove(optN);
                                        output.ID = optN["ID"].ToObject<long>();
                                        Global.Instance.IdAdd(output.ID);
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                { }
                // Inner connections are added last, after all endpoint IDs are in place; entries
                // that Connection.Deserialize returns as null are dropped.
                foreach (JToken cnn in node["SubNet"]["Connections"])
                {
                    Connection connection = Connection.Deserialize(cnn);
                    if (connection != null)
                    {
                        subNet.AddConnection(connection);
                    }
                }

                return stateNode;
            }

            return null;
        }

        /// <summary>
        /// Copies this state with new objects. Every copied node and endpoint keeps its source's ID
        /// in CopyFromID, and these links are used at the end to redraw the inner connections
        /// between the copies.
        /// </summary>
        public override LowCodeNode Clone()
        {
            StateMachineNode stateNode = new StateMachineNode(true);
            stateNode.Parent = Parent;
            stateNode.Position = Position;
            stateNode.CopyFromID = ID;
            stateNode.RelativeName = RelativeName;

            Network net = IOBinding.Subnet;
            // The child network is cloned with the new state as its owner; the new state is built
            // with true, so it has no child network of its own to replace.
            Network childNet = net.Clone(stateNode);

            stateNode.Subnet = childNet;
            var ioNodes = childNet.Nodes.Where(x => x is StateIONode).ToList().Cast<StateIONode>();
            // With other than two IO nodes the clone is returned without a binding, endpoints or
            // inner connections.
            if (ioNodes.Count() == 2)
            {
                var entrance = ioNodes.Where(x => x.IsExtrance).FirstOrDefault();
                var exit = ioNodes.Where(x => x.IsExit).FirstOrDefault();
                stateNode.EntranceNode = entrance;
                stateNode.ExitNode = exit;

                StateIOBinding binding = new StateIOBinding(stateNode,entrance, exit);
                stateNode.IOBinding = binding;
                entrance.IOBinding = binding;
                exit.IOBinding = binding;
                entrance.Parent = childNet;
                exit.Parent = childNet;
                // inputs
                foreach (InputEndpoint ipt in Inputs)
                {
                    // The endpoint's closed generic argument, for example StateType for
                    // ValueNodeInput<StateType>, gives the type for the copy, which gets the same
                    // editor and limit rules as in Deserialize.
                    Type t = ipt.GetType().GenericTypeArguments[0];
                    InputEndpoint input = Activator.CreateInstance(inputViewModelType.MakeGenericType(t)) as InputEndpoint;
                    input.Name = ipt.Name;
                    input.CopyFromID = ipt.ID;
                    if (t != typeof(StateMachineNode.StateType))
                    {
                        var editor = new StateEndpointEditorVM();
                        input.Editor = editor;
                        input.HiddenWhenConnect = false;
                        input.ConnectionLimit = 256;
                    }
                    else
                    {
                        input.HiddenPreview = true;
                        input.ConnectionLimit = 256;
                    }
                    stateNode.InputsAdd(input);
                }
                // outputs
                foreach (OutputEndpoint opt in Outputs)
                {
                    Type t = opt.GetType().GenericTypeArguments[0];
                    OutputEndpoint output = Activator.CreateInstance(outputViewModelType.MakeGenericType(t)) as OutputEndpoint;
                    output.Name = opt.Name;
                    output.CopyFromID = opt.ID;
                    if (t != typeof(StateMachineNode.StateType))
                    {
                        var editor = new StateEndpointEditorVM();
                        output.Editor = editor;
                        output.ConnectionLimit = 1;
                    }
                    else
                    {
                        output.HiddenPreview = true;
                        output.ConnectionLimit = 1;
                    }
                    stateNode.OutputsAdd(output);
                }

                try
                {
                    // Links each IO endpoint in the copy to its source endpoint by name, so
                    // connections that touch the entrance or exit can be remapped. Matched items
                    // are removed from the working list, which pairs same-named endpoints in
                    // order; errors here are swallowed.
                    var ios = net.Nodes.Where(x => x is StateIONode).ToList();
                    var iosNew = childNet.Nodes.Where(x => x is StateIONode).ToList();
                    if (ios.Count == 2)
                    {
                        if (iosNew.Count == 2)
                        {
                            foreach (var ioNodeTmp in ios)
                            {
                                var ioNode = iosNew.Where(x => x.CopyFromID == ioNodeTmp.ID).FirstOrDefault();
                                if (ioNode != null)
                                {
                                    var iptN = ioNode.Inputs.ToList();
                                    foreach (var input in ioNodeTmp.Inputs)
                                    {
                                        var iptTmp = iptN.Where(x => x.Name == input.Name).FirstOrDefault();
                                        iptN.Remove(iptTmp);
                                        iptTmp.CopyFromID = input.ID;
                                    }

                                    var optN = ioNode.Outputs.ToList();
                                    foreach (var output in ioNodeTmp.Outputs)
                                    {
                                        var optTmp = optN.Where(x => x.Name == output.Name).FirstOrDefault();
                                        optN.Remove(optTmp);
                                        optTmp.CopyFromID = output.ID;
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                { }
                // Each original inner connection is recreated between the copies: node IDs are
                // mapped through GetCopyNodeFromCopyID and endpoint IDs through CopyFromID;
                // connections whose ends cannot be found in the copy are skipped.
                foreach(var connection in Subnet.Connections)
                {
                    var inputNode = childNet.GetCopyNodeFromCopyID(connection.InputNodeID);
                    var outputNode = childNet.GetCopyNodeFromCopyID(connection.OutputNodeID);
                    if(inputNode != null && outputNode != null)
                    {
                        var input = inputNode.Inputs.Where(x => x.CopyFromID == connection.InputID).FirstOrDefault();
                        var output = outputNode.Outputs.Where(x => x.CopyFromID == connection.OutputID).FirstOrDefault();
                        if(input !=null && output != null)
                        {
                            var con = new Connection(input, output, false);
                            childNet.AddConnection(con);
                        }
                    }
                }

                return stateNode;
            }
            return stateNode;
        }

        /// <summary>
        /// Runtime setup: builds the value handlers, starts the state disabled while keeping its IO
        /// nodes enabled, and subscribes the handlers to every endpoint's Value.
        /// </summary>
        public override void Load()
        {
            // Input changes are subscribed with an empty handler; they do not trigger anything
            // here.
            actionSelfInput = (obj, val) =>
            {
            };

            // Fires when a StateType output receives a true value: the collection moves on from
            // this state through that output, then every other StateType output is cleared to
            // null, so only one outgoing path stays set. False, null and non-StateType values are
            // ignored.
            actionSelfOutput = (obj, val) =>
            {
                StateType sType = val as StateType;
                if (sType != null)
                {
                    if (sType.State)
                    {
                        ValueNodeOutput<StateType> stateVal = obj as ValueNodeOutput<StateType>;
                        if (stateVal != null)
                        {
                            Collection.Next(this, stateVal);
                            var outs = Outputs.ToList();
                            foreach(var o in outs)
                            {
                                if (o == obj)
                                    continue;
                                ValueNodeOutput<StateType> s = o as ValueNodeOutput<StateType>;
                                if (s != null) s.Value = null;
                            }
                        }
                    }
                }
            };
            // Every state starts suspended; the Disable setter is bypassed for the children here,
            // so the StateIONodes are enabled and all other children disabled without the
            // nested-collection pass.
            Disable = true;

            List<LowCodeNode> children = Subnet.Nodes.ToList();
            foreach (LowCodeNode node in children)
            {
                if (node is StateIONode)
                {
                    node.Disable = false;
                }
                else
                    node.Disable = true;
            }

            List<InputEndpoint> inputs = Inputs.ToList();
            foreach (InputEndpoint input in inputs)
            {
                input.WhenAnyValue("Value").Subscribe(actionSelfInput, false);
            }


            List<OutputEndpoint> outputs = Outputs.ToList();
            foreach (OutputEndpoint output in outputs)
            {
                output.WhenAnyValue("Value").Subscribe(actionSelfOutput, false);
            }
            // Outputs added later (a transition dropped on 添加状态) are subscribed as they come.
            // The handler is detached first, so a repeated Load hooks it only once.
            Outputs.CollectionChanged -= Outputs_CollectionChanged;
            Outputs.CollectionChanged += Outputs_CollectionChanged;
        }

        /// <summary>
        /// Only Add events subscribe new outputs; removed or replaced outputs get no handling here.
        /// </summary>
        private void Outputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                foreach (OutputEndpoint output in e.NewItems)
                    output.WhenAnyValue("Value").Subscribe(actionSelfOutput, false);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Marks the node deleted and takes it out of the global state lists before refreshing, so
        /// the refresh no longer counts it; the child network and then the binding are torn down
        /// afterwards.
        /// </summary>
        public override void Delete()
        {
            DeleteFlag = true;
            Global.Instance.StateNodesCollectionsRemove(this);
            Global.Instance.StateMachineCollectionsRefresh(this);
            Subnet.Delete();
            Dispose();
            if (IOBinding != null) IOBinding.Delete();
        }

        /// <summary>
        /// Static type metadata shared by all state machine nodes: category and colour, display
        /// name, icon glyph and sort order.
        /// </summary>
        public static NodeSort MainType { get; set; } = new FlowControlNodeType { Color = CoreHelper.ToBrush("#3e3e3e") };
        public static string NameDefine { get; set; } = "状态机";
        public static string FIcon { get; set; } = "\uE6A8";
        public static int SortIndex { get; set; } = 3;
        /// <summary>
        /// Reflects over this class's own declared type to list its endpoint properties once, when
        /// the type is first used.
        /// </summary>
        public static List<PropertyInfo> EndpointsProperties { get; set; } = GetAllEndpointsInfo(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// 状态类型，用于创建ValueNodeInput与ValueNodeOutput的类型
        /// </summary>
        public class StateType: IState
        {
            /// <summary>
            /// The payload carried by flow endpoints: true marks a state becoming active (Active
            /// sets it, and Load's output handler reacts to it), while false marks it as off.
            /// </summary>
            public bool State { get; set; }

            public StateType()
            {
            }
        }

        public interface IState
        {
            bool State { get; set; }
        }
    }
}
