/*
 * Holds one graph of low-code nodes and the connections between them, either at the top level or
 * as the sub-network of a group or state-machine node kept in BelongGroupOrState. The add and
 * remove methods keep Nodes, NodeIDList, each node's Parent, the global node map info and the
 * owner's SumChanged notification in step. Collection-change handlers recompute the global node
 * and connection totals across Global.Networks. Serialize writes name, id, root flag, nodes and
 * connections to a JObject; both Deserialize paths rebuild that by registering the network,
 * loading ordinary nodes, then group and state-machine nodes, then connections.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Viewer.View;
using BradeZo.Dispatch.LowCode.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Event data for the PendingConnectionEventHandler delegate declared in Network, carrying the
    /// endpoint a pending connection starts from.
    /// </summary>
    public class PendingConnectionEventArgs : EventArgs
    {
        public Endpoint StartEndpoint { get; set; }
        public PendingConnectionEventArgs(Endpoint startEndpoint) { StartEndpoint = startEndpoint; }
    }

    /// <summary>
    /// Each instance takes its NetID from Global and subscribes its own collection-change handlers
    /// in the constructor; three separate lock objects guard nodes, connections and selection.
    /// </summary>
    public class Network : INetwork, INotifyPropertyChanged, ISerialize
    {
        /// <summary>
        /// Raises PropertyChanged with the caller's member name unless one is passed; the Name
        /// setter passes "Name" explicitly.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The -1 initializer is overwritten by the constructor with
        /// Global.Instance.GetNetworkId(), and again by Deserialize with the stored id.
        /// </summary>
        public long NetID { get; set; } = -1;
        public bool IsRoot { get; set; } = true;

        private string name = "未定义";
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

        /// <summary>
        /// Mirrors the IDs of Nodes; AddNode uses it to keep IDs unique within this network and
        /// IsContain checks it before Nodes.
        /// </summary>
        public ObservableCollection<long> NodeIDList { get; set; } = new ObservableCollection<long>();

        public ObservableCollection<LowCodeNode> Nodes { get; set; } = new ObservableCollection<LowCodeNode>();

        /// <summary>
        /// Searches only this network's top-level Nodes, not sub-networks, and returns null when no
        /// ID matches.
        /// </summary>
        public LowCodeNode GetNodeFromID(long id)
        {
            return Nodes.Where(x => x.ID == id).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first node whose CopyFromID equals id, or null; the overload below searches
        /// a caller-supplied list instead of Nodes.
        /// </summary>
        public LowCodeNode GetCopyNodeFromCopyID(long id)
        {
            return Nodes.Where(x => x.CopyFromID == id).FirstOrDefault();
        }
        public LowCodeNode GetCopyNodeFromCopyID(IList<LowCodeNode> list, long id)
        {
            return list.Where(x => x.CopyFromID == id).FirstOrDefault();
        }

        /// <summary>
        /// Counts leaf nodes recursively: a collection node adds its sub-network's count instead of
        /// itself, so [A, Group{B, C}] gives 1 + 2 = 3 and an empty group adds 0.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                foreach (var node in Nodes)
                {
                    if (node is INodesCollection collection)
                    {
                        count += GetCollectionCount(collection);
                    }
                    else count++;
                }
                return count;
            }
        }

        public int GetCollectionCount(INodesCollection collection)
        {
            int count = 0;
            // Iterates a ToList snapshot of the sub-network's nodes and recurses into nested
            // collections at any depth.
            List<LowCodeNode> nodes = collection.Subnet.Nodes.ToList();

            foreach (var node in nodes)
            {
                if (node is INodesCollection subCollection)
                {
                    int c = GetCollectionCount(subCollection);
                    count += c;
                }
                else count++;
            }
            return count;
        }

        public ObservableCollection<Connection> Connections { get; set; } = new ObservableCollection<Connection>();

        public event PropertyChangedEventHandler PropertyChanged;

        public NetworkView View { get; set; }
        public NetworkViewPrev ViewPrev { get; set; }

        /// <summary>
        /// Owner node when this network is a group or state-machine sub-network, null otherwise;
        /// its NodeMapInfo.SumChanged is called after node and selection changes.
        /// </summary>
        public LowCodeNode BelongGroupOrState { get; set; } = null;

        /// <summary>
        /// Selected nodes of this network; every access in this class goes through
        /// lockSelecttedNodes.
        /// </summary>
        public ObservableCollection<LowCodeNode> SelecttedNodes { get; set; } = new();
        private readonly object lockSelecttedNodes = new();

        /// <summary>
        /// Nodes and Connections have separate locks, so node and connection operations do not
        /// block each other.
        /// </summary>
        private readonly object lockNodes = new();
        private readonly object lockConnections = new();

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public Network Clone(INodesCollection belongs = null)
        {
            // The new network gets a fresh NetID, is attached as the Subnet of belongs only when
            // belongs is also a LowCodeNode, is registered globally, and is then filled by pasting
            // this network's nodes into it.
            Network net = new();
            if (belongs is LowCodeNode node)
            {
                belongs.Subnet = net;
                net.BelongGroupOrState = node;
            }
            Global.NetworksAdd(net);
            Global.Instance.PasteNodes(net, Nodes, true);
            return net;
        }

        /// <summary>
        /// 序列化网络
        /// </summary>
        /// <returns>JObject对象</returns>
        public JObject Serialize()
        {
            // The keys written here are the ones both Deserialize methods read: Name, NetID,
            // IsRoot, Nodes and Connections.
            JObject jobject = new();
            JArray nodesJarry = new();
            JArray connectionsJarry = new();

            jobject.Add(new JProperty("Name", Name));
            jobject.Add(new JProperty("NetID", NetID));
            jobject.Add(new JProperty("IsRoot", IsRoot));

            // Each node writes its own JSON through node.Serialize while the node lock is held.
            lock (lockNodes)
            {
                foreach (var node in Nodes)
                {
                    JObject jn = node.Serialize();
                    //将节点Json存储到JArray里
                    nodesJarry.Add(jn);
                }
            }
            lock (lockConnections)
            {
                foreach (var connect in Connections)
                {
                    // A connection whose Parent is null is left out; RemoveConnection and
                    // ClearConnections set Parent to null.
                    if (connect.Parent == null) continue;

                    JObject jc = connect.Serialize();

                    //将节点连接Json存储到JArray里
                    connectionsJarry.Add(jc);
                }
            }

            jobject.Add(new JProperty("Nodes", nodesJarry));
            jobject.Add(new JProperty("Connections", connectionsJarry));

            return jobject;
        }

        /// <summary>
        /// 反序列化网络到节点
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="jobj">JObject对象</param>
        public void Deserialize(object obj, JObject jobj)
        {
            // Name is optional here, while NetID, IsRoot, Nodes and Connections are read with no
            // null check.
            if (jobj["Name"] != null) Name = jobj["Name"].ToObject<string>();

            long netid = jobj["NetID"].ToObject<long>();
            bool isroot = jobj["IsRoot"].ToObject<bool>();

            JArray nodesJarry = jobj["Nodes"] as JArray;
            JArray connectionsJarry = jobj["Connections"] as JArray;

            // Fills the current instance instead of a new one, so the stored NetID replaces the
            // one assigned in the constructor.
            Network net = this;

            net.NetID = netid;
            net.IsRoot = isroot;

            // The owner is attached before any node is added, so AddNode passes it to
            // NodeMapInfoListAdd and notifies its map info.
            if (obj is INodesCollection collection)
            {
                collection.Subnet = net;
                net.BelongGroupOrState = obj as LowCodeNode;
            }
            Global.NetworksAdd(net);

            List<LowCodeNode> nodes = new();
            // Keep each loaded node's original Collapsed, Freeze and ShowExpert values, which are
            // restored after all connections are added.
            Dictionary<LowCodeNode, bool> oldCollapsedDic = new();
            Dictionary<LowCodeNode, bool> oldFreezeDic = new();
            Dictionary<LowCodeNode, bool> oldShowExpertDic = new();

            //先加载非组的节点，防止组里面节点由于先加载，找不到其它节点连接
            foreach (var nodejs in nodesJarry)
            {
                // Skips entries whose serialized Name exactly matches the group or state-machine
                // name; the second pass takes exactly those, so each entry is loaded once.
                if (nodejs["Name"].ToString() == "分组") continue;
                if (nodejs["Name"].ToString() == "状态机") continue;

                // Entries that LowCodeNode.Deserialize cannot build return null and are skipped;
                // only nodes of this first pass get Init and Inited set here.
                LowCodeNode node = LowCodeNode.Deserialize(nodejs);
                if (node == null) continue;
                node.Init();
                node.Inited = true;
                //添加结点
                if (node != null)
                {
                    // AddNode may give the node a new ID when its stored ID is already in
                    // NodeIDList.
                    net.AddNode(node);
                }

                oldCollapsedDic.Add(node, node.Collapsed);
                oldFreezeDic.Add(node, node.Freeze);
                oldShowExpertDic.Add(node, node.ShowExpert);

                nodes.Add(node);
                // Until the connections are in place each node is expanded, unfrozen and in expert
                // mode; the saved values come back in the final loop.
                node.Collapsed = false;
                node.Freeze = false;
                node.ShowExpert = true;
            }

            //加载组以及状态机节点
            foreach (var nodejs in nodesJarry)
            {
                // Group and state-machine nodes are deserialized and added without the Init call
                // used in the first pass.
                if (nodejs["Name"].ToString() != "分组" && nodejs["Name"].ToString() != "状态机") continue;

                LowCodeNode node = LowCodeNode.Deserialize(nodejs);
                if (node == null) continue;
                //添加结点
                if (node != null)
                {
                    net.AddNode(node);
                }
                oldCollapsedDic.Add(node, node.Collapsed);
                oldFreezeDic.Add(node, node.Freeze);
                oldShowExpertDic.Add(node, node.ShowExpert);

                nodes.Add(node);
                node.Collapsed = false;
                node.Freeze = false;
                node.ShowExpert = true;
            }

            foreach (var connect in connectionsJarry)
            {
                // Connections are rebuilt only after both node passes; AddConnection drops any
                // connection matching one already present.
                Connection connection = Connection.Deserialize(connect);
                //添加节点连接
                if (connection != null)
                {
                    net.AddConnection(connection);
                }
            }

            foreach (var n in nodes)
            {
                // Restore the flags saved before they were overridden during loading.
                n.Collapsed = oldCollapsedDic[n];
                n.Freeze = oldFreezeDic[n];
                n.ShowExpert = oldShowExpertDic[n];
            }

            nodes.Clear();
        }

        /// <summary>
        /// 反序列化网络到节点
        /// </summary>
        /// <param name="net">JToken对象</param>
        /// <param name="belongs">所属节点</param>
        /// <returns></returns>
        public static Network Deserialize(JToken net, INodesCollection belongs = null)
        {
            // Builds a new network in the same order as the instance Deserialize, but attaches it
            // to belongs only when belongs is a LowCodeNode and returns it.
            long netid = net["NetID"].ToObject<long>();
            bool isroot = net["IsRoot"].ToObject<bool>();

            JArray nodesJarry = net["Nodes"] as JArray;
            JArray connectionsJarry = net["Connections"] as JArray;

            // The constructor's NetID is replaced by the stored id two lines below.
            Network network = new();
            if (net["Name"] != null) network.Name = net["Name"].ToObject<string>();

            network.NetID = netid;
            network.IsRoot = isroot;

            if (belongs is LowCodeNode node)
            {
                belongs.Subnet = network;
                network.BelongGroupOrState = node;
            }
            // Registered globally before its nodes load, like the instance version.
            Global.NetworksAdd(network);

            List<LowCodeNode> nodes = new();
            Dictionary<LowCodeNode, bool> oldCollapsedDic = new();
            Dictionary<LowCodeNode, bool> oldFreezeDic = new();
            Dictionary<LowCodeNode, bool> oldShowExpertDic = new();

            //先加载非组的节点，防止组里面节点由于先加载，找不到其它节点连接
            foreach (var nodejs in nodesJarry)
            {
                // First pass: every entry except group and state-machine nodes, each initialized
                // and marked Inited.
                if (nodejs["Name"].ToString() == "分组") continue;
                if (nodejs["Name"].ToString() == "状态机") continue;

                LowCodeNode node1 = LowCodeNode.Deserialize(nodejs);
                if (node1 == null) continue;
                node1.Init();
                node1.Inited = true;
                //添加结点
                if (node1 != null)
                {
                    network.AddNode(node1);
                }

                oldCollapsedDic.Add(node1, node1.Collapsed);
                oldFreezeDic.Add(node1, node1.Freeze);
                oldShowExpertDic.Add(node1, node1.ShowExpert);

                nodes.Add(node1);
                // Same temporary override as the instance version, undone after the connections
                // are added.
                node1.Collapsed = false;
                node1.Freeze = false;
                node1.ShowExpert = true;
            }

            //加载组以及状态机节点
            foreach (var nodejs in nodesJarry)
            {
                // Second pass: only group and state-machine entries, without Init.
                if (nodejs["Name"].ToString() != "分组" && nodejs["Name"].ToString() != "状态机") continue;

                LowCodeNode node1 = LowCodeNode.Deserialize(nodejs);
                if (node1 == null) continue;
                //添加结点
                if (node1 != null)
                {
                    network.AddNode(node1);
                }
                oldCollapsedDic.Add(node1, node1.Collapsed);
                oldFreezeDic.Add(node1, node1.Freeze);
                oldShowExpertDic.Add(node1, node1.ShowExpert);

                nodes.Add(node1);
                node1.Collapsed = false;
                node1.Freeze = false;
                node1.ShowExpert = true;
            }

            // Connections follow the nodes; duplicates are dropped inside AddConnection.
            foreach (var connect in connectionsJarry)
            {
                Connection connection = Connection.Deserialize(connect);
                //添加节点连接
                if (connection != null)
                {
                    network.AddConnection(connection);
                }
            }

            foreach (var n in nodes)
            {
                // Put back each node's saved Collapsed, Freeze and ShowExpert values.
                n.Collapsed = oldCollapsedDic[n];
                n.Freeze = oldFreezeDic[n];
                n.ShowExpert = oldShowExpertDic[n];
            }

            nodes.Clear();
            return network;
        }


        public Point OffsetPrev { get; set; } = new Point(0, 0);
        public delegate void PendingConnectionEventHandler(object sender, PendingConnectionEventArgs e);

        public Network()
        {
            bool flag = ControlsMenu.GetNodesTypeListFlag;
            // The NetID is drawn from the global counter and both collection events are hooked, so
            // every network keeps the global totals current.
            NetID = Global.Instance.GetNetworkId();
            Nodes.CollectionChanged += Nodes_CollectionChanged;
            Connections.CollectionChanged += Connections_CollectionChanged;
        }

        /// <summary>
        /// Recomputes NodesSum and ConnectionsSum over every registered network from top-level
        /// counts, so networks holding 3 and 2 nodes give NodesSum 5; group nodes count as one here
        /// and their contents count in their own networks.
        /// </summary>
        private void Connections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Global.Instance.NodesSum = Global.Networks.Sum(x => x.Nodes.Count);
            Global.Instance.ConnectionsSum = Global.Networks.Sum(x => x.Connections.Count);
        }

        /// <summary>
        /// Same recomputation as for connections, so a change to either collection refreshes both
        /// totals.
        /// </summary>
        private void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Global.Instance.NodesSum = Global.Networks.Sum(x => x.Nodes.Count);
            Global.Instance.ConnectionsSum = Global.Networks.Sum(x => x.Connections.Count);
        }

        /// <summary>
        /// Sets LockFlag on each top-level node, and for collection nodes also locks their contents
        /// through SetINodesCollectionLock; MoveNodes skips locked nodes.
        /// </summary>
        public void Lock()
        {
            lock (lockNodes)
            {
                foreach (var node in Nodes)
                {
                    if (node is INodesCollection sln)
                    {
                        LowCodeControl.SetINodesCollectionLock(sln, true);
                    }
                    node.LockFlag = true;
                }
            }
        }

        /// <summary>
        /// Reverses Lock on the same nodes, clearing LockFlag and unlocking collection contents.
        /// </summary>
        public void Unlock()
        {
            lock (lockNodes)
            {
                foreach (var node in Nodes)
                {
                    if (node is INodesCollection sln)
                    {
                        LowCodeControl.SetINodesCollectionLock(sln, false);
                    }
                    node.LockFlag = false;
                }
            }
        }

        /// <summary>
        /// Tears the network down: deletes and detaches every node, clears both lists, detaches
        /// every connection, then unsubscribes and removes itself from Global.
        /// </summary>
        public void Delete()
        {
            lock (lockNodes)
            {
                foreach (var node in Nodes)
                {
                    node.Delete();
                    node.Parent = null;
                    Global.Instance.NodeMapInfoListRemove(node);
                }
                Nodes.Clear();
                NodeIDList.Clear();
            }
            lock (lockConnections)
            {
                foreach (var c in Connections)
                {
                    c.Parent = null;
                }
                Connections.Clear();
            }
            // Handlers are removed only after the Clear calls, so those clears still refresh the
            // global sums; later changes to this network no longer do.
            Nodes.CollectionChanged -= Nodes_CollectionChanged;
            Connections.CollectionChanged -= Connections_CollectionChanged;
            Global.NetworksRemove(this);
        }

        /// <summary>
        /// 平移节点
        /// </summary>
        /// <param name="offset">偏量</param>
        public void MoveNodes(Vector offset)
        {
            // Distinct ensures a node listed twice moves once; an offset of (10, -5) moves an
            // unlocked node at (100, 100) to (110, 95).
            lock (lockSelecttedNodes)
            {
                List<LowCodeNode> selecttedNodes = SelecttedNodes.Distinct().ToList();
                foreach (var node in selecttedNodes)
                {
                    if (!node.LockFlag) node.Position += offset;
                }
            }
        }

        /// <summary>
        /// Sets IsSelectted even when the node was already in the list, and never adds it twice.
        /// </summary>
        public void AddSelecttedNode(LowCodeNode node)
        {
            lock (lockSelecttedNodes)
            {
                if (!SelecttedNodes.Contains(node)) SelecttedNodes.Add(node);
                node.IsSelectted = true;
                if (BelongGroupOrState != null && BelongGroupOrState.NodeMapInfo != null)
                    BelongGroupOrState.NodeMapInfo.SumChanged();
            }
        }

        /// <summary>
        /// Clears IsSelectted even when the node was not in the list.
        /// </summary>
        public void RemoveSelecttedNode(LowCodeNode node)
        {
            lock (lockSelecttedNodes)
            {
                if (SelecttedNodes.Contains(node)) SelecttedNodes.Remove(node);
                node.IsSelectted = false;
                if (BelongGroupOrState != null && BelongGroupOrState.NodeMapInfo != null)
                    BelongGroupOrState.NodeMapInfo.SumChanged();
            }
        }

        /// <summary>
        /// Clears each node's IsSelectted flag before emptying the list, then notifies the owner
        /// once.
        /// </summary>
        public void ClearSelecttedNodes()
        {
            lock (lockSelecttedNodes)
            {
                foreach (var node in SelecttedNodes) { node.IsSelectted = false; }
                SelecttedNodes.Clear();
                if (BelongGroupOrState != null && BelongGroupOrState.NodeMapInfo != null)
                    BelongGroupOrState.NodeMapInfo.SumChanged();
            }
        }

        /// <summary>
        /// 添加一个Node
        /// </summary>
        /// <param name="node"></param>
        public void AddNode(LowCodeNode node)
        {
            // Adds the node if it is absent, sets its Parent and calls Load, then keeps its ID
            // unique within this network: with NodeIDList [5, 7] and node.ID 7, draws from
            // Global.Instance.GetId until an unused value such as 9 appears and rewrites node.ID.
            lock (lockNodes)
            {
                if (!Nodes.Contains(node)) Nodes.Add(node);
                node.Parent = this;
                node.Load();
                if (NodeIDList.IndexOf(node.ID) == -1) NodeIDList.Add(node.ID);
                else
                {
                    while (true)
                    {
                        long newID = Global.Instance.GetId();
                        if (NodeIDList.IndexOf(newID) == -1)
                        {
                            node.ID = newID;
                            NodeIDList.Add(node.ID);
                            break;
                        }
                    }
                }
                // Registers the node in the global map info under the owning group or state
                // machine, or under null for a network with no owner.
                Global.Instance.NodeMapInfoListAdd(node, BelongGroupOrState);
                if (BelongGroupOrState != null && BelongGroupOrState.NodeMapInfo != null)
                    BelongGroupOrState.NodeMapInfo.SumChanged();
            }
        }

        /// <summary>
        /// 添加节点集合
        /// </summary>
        /// <param name="nodes"></param>
        public void AddNodes(IList<LowCodeNode> nodes)
        {
            // Applies AddNode's steps to each node in turn, including ID reassignment, and
            // notifies the owner once per node.
            lock (lockNodes)
            {
                foreach (var node in nodes)
                {
                    if (!Nodes.Contains(node)) Nodes.Add(node);
                    node.Parent = this;
                    node.Load();
                    if (NodeIDList.IndexOf(node.ID) == -1) NodeIDList.Add(node.ID);
                    else
                    {
                        while (true)
                        {
                            long newID = Global.Instance.GetId();
                            if (NodeIDList.IndexOf(newID) == -1)
                            {
                                node.ID = newID;
                                NodeIDList.Add(node.ID);
                                break;
                            }
                        }
                    }
                    Global.Instance.NodeMapInfoListAdd(node, BelongGroupOrState);
                    if (BelongGroupOrState != null && BelongGroupOrState.NodeMapInfo != null)
                        BelongGroupOrState.NodeMapInfo.SumChanged();
                }
            }
        }

        /// <summary>
        /// 判断节点是否存在于网络中
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool IsContain(LowCodeNode node)
        {
            // Returns true if either the node's ID is in NodeIDList or the instance is in Nodes,
            // so another node sharing that ID also counts as contained.
            lock (lockNodes)
            {
                if (NodeIDList.IndexOf(node.ID) != -1) return true;
                if (Nodes.Contains(node)) return true;
            }
            return false;
        }

        /// <summary>
        /// 移除一个Node，但没删除节点连接线
        /// </summary>
        /// <param name="node"></param>
        public void RemoveNode(LowCodeNode node)
        {
            // Uses Dispose rather than Delete, and leaves connection removal to the connection
            // methods.
            lock (lockNodes)
            {
                if (Nodes.Contains(node)) Nodes.Remove(node);
                node.Parent = null;
                node.Dispose();
                if (NodeIDList.IndexOf(node.ID) != -1) NodeIDList.Remove(node.ID);
                Global.Instance.NodeMapInfoListRemove(node);
                if (BelongGroupOrState != null && BelongGroupOrState.NodeMapInfo != null)
                    BelongGroupOrState.NodeMapInfo.SumChanged();
            }
        }

        /// <summary>
        /// 移除一组Nodes
        /// </summary>
        /// <param name="nodes"></param>
        public void RemoveNodes(IList<LowCodeNode> nodes)
        {
            // Applies RemoveNode's steps to each listed node, notifying the owner once per node.
            lock (lockNodes)
            {
                foreach (var node in nodes)
                {
                    if (Nodes.Contains(node)) Nodes.Remove(node);
                    node.Parent = null;
                    node.Dispose();
                    if (NodeIDList.IndexOf(node.ID) != -1) NodeIDList.Remove(node.ID);
                    Global.Instance.NodeMapInfoListRemove(node);
                    if (BelongGroupOrState != null && BelongGroupOrState.NodeMapInfo != null)
                        BelongGroupOrState.NodeMapInfo.SumChanged();
                }
            }
        }

        /// <summary>
        /// 清空Nodes
        /// </summary>
        public void ClearNodes()
        {
            // Disposes and detaches every node, then clears both lists and notifies the owner
            // once.
            lock (lockNodes)
            {
                foreach (var node in Nodes)
                {
                    node.Parent = null;
                    node.Dispose();
                    Global.Instance.NodeMapInfoListRemove(node);
                }
                Nodes.Clear();
                NodeIDList.Clear();
                if (BelongGroupOrState != null && BelongGroupOrState.NodeMapInfo != null)
                    BelongGroupOrState.NodeMapInfo.SumChanged();
            }
        }

        /// <summary>
        /// 删除一个Node及相关联Connections
        /// </summary>
        /// <param name="node"></param>
        public void DeleteNode(LowCodeNode node)
        {
            // Differs from RemoveNode only in calling node.Delete instead of node.Dispose.
            lock (lockNodes)
            {
                if (Nodes.Contains(node)) Nodes.Remove(node);
                node.Parent = null;
                node.Delete();
                if (NodeIDList.IndexOf(node.ID) != -1) NodeIDList.Remove(node.ID);
                Global.Instance.NodeMapInfoListRemove(node);
                if (BelongGroupOrState != null && BelongGroupOrState.NodeMapInfo != null)
                    BelongGroupOrState.NodeMapInfo.SumChanged();
            }
        }

        /// <summary>
        /// 删除所有Nodes及相关联Connections
        /// </summary>
        public void DeleteNodes()
        {
            // Same as ClearNodes but calls Delete on each node instead of Dispose.
            lock (lockNodes)
            {
                foreach (var node in Nodes)
                {
                    node.Parent = null;
                    node.Delete();
                    Global.Instance.NodeMapInfoListRemove(node);
                }
                Nodes.Clear();
                NodeIDList.Clear();
                if (BelongGroupOrState != null && BelongGroupOrState.NodeMapInfo != null)
                    BelongGroupOrState.NodeMapInfo.SumChanged();
            }
        }

        /// <summary>
        /// 添加一个节点连接
        /// </summary>
        /// <param name="connection"></param>
        public void AddConnection(Connection connection)
        {
            // Rejects the same instance and any connection with equal input and output node IDs
            // and endpoints; on adding, sets Parent and calls ConnectCallBack on the input side's
            // node, then the output side's, each with its own endpoint first.
            lock (lockConnections)
            {
                if (!Connections.Contains(connection))
                {
                    Connection connect = Connections.Where(x =>
                    x.InputNodeID == connection.InputNodeID &&
                    x.OutputNodeID == connection.OutputNodeID &&
                    x.Input == connection.Input &&
                    x.Output == connection.Output).FirstOrDefault();
                    if (connect == null)
                    {
                        Connections.Add(connection);
                        connection.Parent = this;
                        if (connection?.Input?.Parent != null) connection.Input.Parent.ConnectCallBack(connection.Input, connection.Output);
                        if (connection?.Output?.Parent != null) connection.Output.Parent.ConnectCallBack(connection.Output, connection.Input);
                    }
                }
            }
        }

        /// <summary>
        /// 添加节点连接集合
        /// </summary>
        /// <param name="connections"></param>
        public void AddConnections(IList<Connection> connections)
        {
            // Each connection goes through the same duplicate check and callbacks as
            // AddConnection.
            lock (lockConnections)
            {
                foreach (var connection in connections)
                {
                    if (!Connections.Contains(connection))
                    {
                        Connection connect = Connections.Where(x =>
                        x.InputNodeID == connection.InputNodeID &&
                        x.OutputNodeID == connection.OutputNodeID &&
                        x.Input == connection.Input &&
                        x.Output == connection.Output).FirstOrDefault();
                        if (connect == null)
                        {
                            Connections.Add(connection);
                            connection.Parent = this;
                            if (connection?.Input?.Parent != null) connection.Input.Parent.ConnectCallBack(connection.Input, connection.Output);
                            if (connection?.Output?.Parent != null) connection.Output.Parent.ConnectCallBack(connection.Output, connection.Input);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 移除一个节点连接
        /// </summary>
        /// <param name="connection"></param>
        public void RemoveConnection(Connection connection)
        {
            // Detaches the connection from both endpoints and from Connections, disposes its view
            // and clears Parent before the disconnect callbacks run on each endpoint's node.
            lock (lockConnections)
            {
                connection?.Input.ConnectionsRemove(connection);
                connection?.Output.ConnectionsRemove(connection);
                if (Connections.Contains(connection)) Connections.Remove(connection);
                connection?.ConnectionView?.Dispose();
                connection.Parent = null;
                if (connection?.Input?.Parent != null) connection.Input.Parent.DisconnectCallBack(connection.Input, connection.Output);
                if (connection?.Output?.Parent != null) connection.Output.Parent.DisconnectCallBack(connection.Output, connection.Input);
            }
        }

        /// <summary>
        /// 移除节点连接集合
        /// </summary>
        /// <param name="connections"></param>
        public void RemoveConnections(IList<Connection> connections)
        {
            lock (lockConnections)
            {
                // Iterates a copy, so the list passed in can be Connections itself while items are
                // removed from it.
                List<Connection> connects = connections.ToList();
                foreach (var connection in connects)
                {
                    connection?.Input.ConnectionsRemove(connection);
                    connection?.Output.ConnectionsRemove(connection);
                    if (Connections.Contains(connection)) Connections.Remove(connection);
                    connection?.ConnectionView?.Dispose();
                    connection.Parent = null;
                    if (connection?.Input?.Parent != null) connection.Input.Parent.DisconnectCallBack(connection.Input, connection.Output);
                    if (connection?.Output?.Parent != null) connection.Output.Parent.DisconnectCallBack(connection.Output, connection.Input);
                }
            }
        }

        /// <summary>
        /// 清空所有节点连接
        /// </summary>
        public void ClearConnections()
        {
            lock (lockConnections)
            {
                // Iterates a copy while each connection is detached from its endpoints; no
                // disconnect callbacks run here, and the final Clear empties the list in one step.
                List<Connection> connects = Connections.ToList();
                foreach (var connection in connects)
                {
                    connection?.Input.ConnectionsRemove(connection);
                    connection?.Output.ConnectionsRemove(connection);
                    connection?.ConnectionView?.Dispose();
                    connection.Parent = null;
                }
                Connections.Clear();
            }
        }
    }
}
