/*
 * Keeps the low-code editor's shared state in one object reached through Instance. That state
 * includes the open networks and their totals, id counters, a tree of NodeMapInfo entries that
 * follows nested subnets, copy and paste buffers, editor item registries keyed by ID, and
 * state-machine collections. Each mutable list has its own private lock object, and most add
 * methods skip items already present. CreateNew and Load first empty this state through
 * NetworksClear, then install a Network as Root and CurrentNetwork; Save serializes Root back to
 * indented JSON. PasteNodes clones nodes and rebuilds the links among the clones, and the grid and
 * align methods move the selected nodes of CurrentNetwork.
 */
namespace BradeZo.Dispatch.LowCode;

using BradeZo.Dispatch.LowCode.Controls;
using BradeZo.Dispatch.LowCode.Controls.Editor;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using BradeZo.Viewer.View;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

public class Global : INotifyPropertyChanged
{
    /// <summary>
    /// Each setter below stores the value and then raises PropertyChanged with the property's name,
    /// so bound views update; the counters and PendingFlag follow the same pattern.
    /// </summary>
    public double ConnectionAlpha { get { return connectionAlpha; } set { connectionAlpha = value; OnPropertyChanged("ConnectionAlpha"); } }
    private double connectionAlpha = 1;
    public bool Loading { get; set; } = false;
    /// <summary>
    /// Static shortcut that forwards to the view of CurrentNetworkView; when no view is set, the
    /// null-conditional makes it do nothing.
    /// </summary>
    public static void ShowMessage(string message, string color = "#f0f0f0")
    {
        Instance.CurrentNetworkView?.ShowMessage(message, color);
    }
    /// <summary>
    /// The setters in this class pass the property name explicitly rather than relying on
    /// CallerMemberName.
    /// </summary>
    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Created once when the type is first used; every static helper below reaches per-instance
    /// state through Instance.
    /// </summary>
    private static Global instance = new();
    public static Global Instance { get { return instance; } }
    /// <summary>
    /// Holds only the top-level entries; nested entries sit in each entry's Members, forming a tree
    /// that the lookup and add methods walk recursively.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<NodeMapInfo> NodeMapInfoList { get; set; } = new System.Collections.ObjectModel.ObservableCollection<NodeMapInfo>();
    /// <summary>
    /// Guards NodeMapInfoList; the lookup and add methods re-enter this lock through recursion,
    /// which Monitor allows on the same thread.
    /// </summary>
    private readonly object lockNodeMapInfoList = new object();
    public bool PendingFlag { get { return pendingFlag; } set { pendingFlag = value; OnPropertyChanged("PendingFlag"); } }
    private bool pendingFlag = false;
    /// <summary>
    /// Marks which endpoints may accept a connection that starts at first, or clears all marks when
    /// first is null. The work runs on a pool thread, so the method returns to its caller at the
    /// await and callers cannot wait for the result.
    /// </summary>
    public async void GetConnectionEndpoint(Network network, Endpoint first)
    {
        await Task.Run(() =>
        {
            // With no start endpoint, every input and output of every node is reset to
            // PendingValid true and PendingFlag is cleared.
            if (first == null)
            {
                PendingFlag = false;
                foreach (LowCodeNode n in network.Nodes)
                {
                    foreach (var i in n.Inputs)
                    {
                        i.PendingValid = true;
                    }
                    foreach (var i in n.Outputs)
                    {
                        i.PendingValid = true;
                    }
                }
            }
            else
            {
                // Endpoints on the same side as first (inputs for an input, outputs for an output)
                // all end up false, because nothing connects to its own side. First itself is set
                // back to true after the loop.
                PendingFlag = true;
                foreach (LowCodeNode n in network.Nodes)
                {
                    foreach (Endpoint l in (first is InputEndpoint) ? (n.Inputs.Cast<Endpoint>()) : (n.Outputs.Cast<Endpoint>()))
                    {
                        if (l == first) l.PendingValid = true;
                        l.PendingValid = false;
                    }
                    // Opposite-side endpoints take their validity from
                    // NetworkView.ConnectionValidCheck, checked pairwise against first.
                    foreach (Endpoint l in (first is InputEndpoint) ? (n.Outputs.Cast<Endpoint>()) : (n.Inputs.Cast<Endpoint>()))
                    {
                        if (l == first) l.PendingValid = true;
                        var valid = BradeZo.Dispatch.LowCode.Controls.NetworkView.ConnectionValidCheck(first, l);
                        l.PendingValid = valid;
                    }
                }
                // Runs after both loops so the starting endpoint stays valid even though the
                // same-side loop cleared it.
                first.PendingValid = true;
            }
        });
    }
    /// <summary>
    /// Depth-first search for the entry whose Node is node. A null members argument starts at the
    /// top-level list; each level checks its own entries before descending into any entry's
    /// Members, passing a copied list. Returns null for a null node, an empty level, or no match.
    /// </summary>
    public NodeMapInfo NodeMapInfoListLookUp(LowCodeNode node, IList<NodeMapInfo> members = null)
    {
        if (node == null) return null;
        lock (lockNodeMapInfoList)
        {
            if (members == null)
            {
                // A direct hit at this level wins before any nested search, so a node found at top
                // level is never looked for deeper.
                var ret = NodeMapInfoList.Where(x => x.Node == node).FirstOrDefault();
                if (ret != null) return ret;
                else
                {
                    // Entries with no members are skipped, and the first non-null result from a
                    // subtree ends the search.
                    foreach (var member in NodeMapInfoList)
                    {
                        if (member.Members.Count == 0) continue;
                        var ret1 = NodeMapInfoListLookUp(node, member.Members.ToList());
                        if (ret1 != null) return ret1;
                    }
                }
            }
            else
            {
                // Recursive branch: the same two-step search as above, applied to a member list
                // passed in by the caller.
                if (members.Count == 0) return null;
                var ret = members.Where(x => x.Node == node).FirstOrDefault();
                if (ret != null) return ret;
                else
                {
                    foreach (var member in members)
                    {
                        if (member.Members.Count == 0) continue;
                        var ret1 = NodeMapInfoListLookUp(node, member.Members.ToList());
                        if (ret1 != null) return ret1;
                    }
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Creates a NodeMapInfo for node and links it as node.NodeMapInfo, either at top level (null
    /// parent) or under parent's entry. Afterwards it descends into the node's Subnet so nested
    /// nodes get entries too. A node that already has an entry is not added again.
    /// </summary>
    public void NodeMapInfoListAdd(LowCodeNode node, LowCodeNode parent)
    {
        if (node == null) return;
        lock (lockNodeMapInfoList)
        {
            // Top-level case: after adding, the whole list is rebuilt in sorted order by member
            // count, then IconColor text, then Name. For example, an entry with 0 members comes
            // before one with 2.
            if (parent == null)
            {
                var info = NodeMapInfoListLookUp(node);
                if (info == null)
                {
                    var newinfo = new NodeMapInfo()
                    {
                        Node = node,
                    };
                    node.NodeMapInfo = newinfo;
                    NodeMapInfoList.Add(newinfo);
                    // The list is rebuilt by clearing and refilling the same collection, so
                    // bindings to NodeMapInfoList remain attached to one object.
                    var newlist = NodeMapInfoList.OrderBy(x => x.Members.Count).ThenBy(x => x.IconColor.ToString()).ThenBy(x => x.Name);
                    var newNodeList = new System.Collections.ObjectModel.ObservableCollection<NodeMapInfo>(newlist);
                    NodeMapInfoList.Clear();
                    CoreHelper.AddRange(NodeMapInfoList, newNodeList);
                }
            }
            else
            {
                // If the parent has no entry yet, it is added first using its own ParentNode. This
                // recursion builds the missing chain of ancestors before the child is attached.
                var infoParent = Instance.NodeMapInfoListLookUp(parent);
                if (infoParent == null)
                {
                    // When parent.ParentNode is null, this adds the parent at top level.
                    Instance.NodeMapInfoListAdd(parent, parent.ParentNode);
                    infoParent = Instance.NodeMapInfoListLookUp(parent);
                }
                // Stays null only if the parent could not be added, for example when parent is
                // null at that point; the child is then not added.
                if (infoParent != null)
                {
                    var info = Instance.NodeMapInfoListLookUp(node);
                    if (info == null)
                    {
                        var newinfo = new NodeMapInfo()
                        {
                            Node = node,
                        };
                        node.NodeMapInfo = newinfo;
                        infoParent.MembersAdd(newinfo);
                    }
                }
            }
            // Group-like nodes expose a Subnet; each subnet node is added under
            // Subnet.BelongGroupOrState rather than under node.
            if (node is INodesCollection n)
            {
                if (n.Subnet != null)
                {
                    foreach (var sn in n.Subnet.Nodes)
                    {
                        Instance.NodeMapInfoListAdd(sn, n.Subnet.BelongGroupOrState);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Finds the entry anywhere in the tree and detaches it from its owner. The owner is
    /// info.Belong if the entry is nested, otherwise the top-level list. Its own members stay
    /// attached to it.
    /// </summary>
    public void NodeMapInfoListRemove(LowCodeNode node)
    {
        lock (lockNodeMapInfoList)
        {
            var info = NodeMapInfoListLookUp(node);
            if (info != null)
            {
                if (info.Belong != null) info.Belong.MembersRemove(info);
                else
                {
                    if (NodeMapInfoList.Contains(info)) NodeMapInfoList.Remove(info);
                }
            }
        }

    }
    /// <summary>
    /// Unlike the node overload, this only removes from the top-level list; a nested entry passed
    /// here is left in place.
    /// </summary>
    public void NodeMapInfoListRemove(NodeMapInfo info)
    {
        lock (lockNodeMapInfoList)
        {
            if (NodeMapInfoList.Contains(info)) NodeMapInfoList.Remove(info);
        }
    }
    /// <summary>
    /// Each entry's member tree is cleared before the top-level list is emptied.
    /// </summary>
    public void NodeMapInfoListClear()
    {
        lock (lockNodeMapInfoList)
        {
            foreach (var info in NodeMapInfoList)
            {
                info.MembersClear();
            }
            NodeMapInfoList.Clear();
        }
    }

    public MainView MainWin { get; set; }
    public Network CurrentNetwork { get { return _currentNetwork; } set { _currentNetwork = value; OnPropertyChanged("CurrentNetwork"); } }
    public BradeZo.Dispatch.LowCode.Controls.NetworkView CurrentNetworkView { get { return _currentNetworkView; } set { _currentNetworkView = value; OnPropertyChanged("CurrentNetworkView"); } }
    /// <summary>
    /// Static and shared across the program; lockNetworks guards it and the totals recomputed from
    /// it.
    /// </summary>
    public static List<Network> Networks { get; set; } = new List<Network>();
    private static readonly object lockNetworks = new object();
    public int NetworkSum { get { return networkSum; } set { networkSum = value; OnPropertyChanged("NetworkSum"); } }
    public int NodesSum { get { return nodesSum; } set { nodesSum = value; OnPropertyChanged("NodesSum"); } }
    public int ConnectionsSum { get { return connectionsSum; } set { connectionsSum = value; OnPropertyChanged("ConnectionsSum"); } }
    public int BindSum { get { return bindSum; } set { bindSum = value; OnPropertyChanged("BindSum"); } }
    public int SubscribeSum { get { return subscribeSum; } set { subscribeSum = value; OnPropertyChanged("SubscribeSum"); } }
    public int StateSum { get { return stateSum; } set { stateSum = value; OnPropertyChanged("StateSum"); } }
    private Network _currentNetwork = null;
    private BradeZo.Dispatch.LowCode.Controls.NetworkView _currentNetworkView = null;
    private int networkSum = 0;
    private int nodesSum = 0;
    private int connectionsSum = 0;
    private int bindSum = 0;
    private int subscribeSum = 0;
    private int stateSum = 0;
    /// <summary>
    /// Adds the network if absent, records its NetID, and recomputes the totals from all networks.
    /// NetworkIdAdd runs on every call, even when the network was already listed.
    /// </summary>
    public static void NetworksAdd(Network network)
    {
        lock (lockNetworks)
        {
            if (!Networks.Contains(network)) Networks.Add(network);
            Instance.NetworkIdAdd(network.NetID);
            Instance.NetworkSum = Networks.Count;
            // Totals are recomputed from scratch; for example, two networks with 3 and 5 nodes
            // give NodesSum 8.
            Instance.NodesSum = Networks.Sum(x => x.Nodes.Count);
            Instance.ConnectionsSum = Networks.Sum(x => x.Connections.Count);
        }
    }
    public static void NetworksRemove(Network network)
    {
        lock (lockNetworks)
        {
            if (Networks.Contains(network)) Networks.Remove(network);
            Instance.NetworkIdRemove(network.NetID);
            Instance.NetworkSum = Networks.Count;
            Instance.NodesSum = Networks.Sum(x => x.Nodes.Count);
            Instance.ConnectionsSum = Networks.Sum(x => x.Connections.Count);
        }
    }
    /// <summary>
    /// Tears down every network: the node map is emptied first, outside lockNetworks, then each
    /// network's connections and nodes are deleted and its NetID released.
    /// </summary>
    public static void NetworksClear()
    {
        Instance.NodeMapInfoListClear();
        lock (lockNetworks)
        {
            // Iterates over a copy so that the loop runs over a fixed snapshot while each network
            // is being deleted.
            var ns = Networks.ToList();
            foreach (Network n in ns)
            {
                // Runs once per network inside the loop, so all state-machine collections are
                // emptied on the first pass.
                Instance.StateMachineCollectionsClear();
                n.ClearConnections();
                n.DeleteNodes();
                n.Delete();
                Instance.NetworkIdRemove(n.NetID);
            }
            // With the list empty, the recomputed totals become 0.
            Networks.Clear();
            Instance.NetworkSum = Networks.Count;
            Instance.NodesSum = Networks.Sum(x => x.Nodes.Count);
            Instance.ConnectionsSum = Networks.Sum(x => x.Connections.Count);
            var count = Assist.NotifyInfoList.Count;
        }
    }
    /// <summary>
    /// First network whose NetID matches, or null.
    /// </summary>
    public static Network GetNetworkFromID(long id)
    {
        lock (lockNetworks)
        {
            return Networks.Where(x => x.NetID == id).FirstOrDefault();
        }
    }
    private List<long> global_id = new List<long>();
    private readonly object lock_global_id = new object();
    /// <summary>
    /// Records an id issued elsewhere so that GetId's Max plus one never returns a value at or
    /// below it; duplicates are ignored.
    /// </summary>
    public void IdAdd(long id)
    {
        lock (lock_global_id)
        {
            if (!global_id.Contains(id))
            {
                global_id.Add(id);
            }
        }
    }
    /// <summary>
    /// Issues ids as the largest recorded id plus one and records the result, so ids only grow
    /// until ClearId.
    /// </summary>
    public long GetId()
    {
        lock (lock_global_id)
        {
            // Seeding with 1 means the first id from an empty list is 2; a list holding {1, 5}
            // yields 6.
            if (global_id.Count == 0)
            {
                global_id.Add(1);
            }
            long id = global_id.Max() + 1;
            global_id.Add(id);
            return id;
        }
    }
    public void ClearId()
    {
        lock (lock_global_id)
        {
            global_id.Clear();
        }
    }
    private List<long> global_Network_id = new List<long>();
    private readonly object lock_network_id = new object();
    /// <summary>
    /// Appends without a duplicate check, so an id added twice needs two removals.
    /// </summary>
    public void NetworkIdAdd(long id)
    {
        lock (lock_network_id)
        {
            global_Network_id.Add(id);
        }
    }
    /// <summary>
    /// List.Remove drops only the first occurrence of id.
    /// </summary>
    public void NetworkIdRemove(long id)
    {
        lock (lock_network_id)
        {
            global_Network_id.Remove(id);
        }
    }
    /// <summary>
    /// Same Max plus one scheme as GetId, with 1 seeded when empty. It then skips upward past any
    /// NetID already used by a listed network. For example, with recorded {1, 2} and a network
    /// holding NetID 3, it returns 4. lockNetworks is taken before lock_network_id.
    /// </summary>
    public long GetNetworkId()
    {
        lock (lockNetworks)
        lock (lock_network_id)
        {
            if (global_Network_id.Count == 0)
            {
                global_Network_id.Add(1);
            }
            long id = global_Network_id.Max() + 1;

            // This re-enters the lockNetworks lock already held above, which Monitor permits on
            // the same thread.
            lock (lockNetworks)
            {
                if (Networks != null)
                {
                    // Each step scans all networks for the candidate NetID and stops at the first
                    // unused value.
                    while (true)
                    {
                        int cout = Networks.Where(x => x.NetID == id).Count();
                        if (cout > 0)
                        {
                            id++;
                        }
                        else break;
                    }
                }
            }
            global_Network_id.Add(id);
            return id;
        }
    }
    public void ClearNetworkId()
    {
        lock (lock_network_id)
        {
            global_Network_id.Clear();
        }
    }
    /// <summary>
    /// Adds every node of CurrentNetwork to SelecttedNodes and sets each node's own IsSelectted
    /// flag; CurrentNetwork must be set.
    /// </summary>
    public void SelectAll()
    {
        CoreHelper.AddRange(CurrentNetwork.SelecttedNodes, CurrentNetwork.Nodes);
        foreach (LowCodeNode n in CurrentNetwork.Nodes)
        {
            n.IsSelectted = true;
        }
    }
    /// <summary>
    /// Applies to every node in every listed network, not only CurrentNetwork.
    /// </summary>
    public void ChangeCollaspedAll(bool collasped)
    {
        lock (lockNetworks)
        {
            foreach (Network n in Networks)
            {
                foreach (LowCodeNode node in n.Nodes)
                {
                    node.Collapsed = collasped;
                }
            }
        }
    }
    public Network Root { get; set; }
    public bool ChangeNetworkFromBread { get; set; } = false;
    /// <summary>
    /// Copy buffer of source nodes. The add and remove methods below keep it free of duplicates
    /// under lockCopyNodes, which PasteNodes also holds while cloning.
    /// </summary>
    public List<LowCodeNode> CopyNodes { get; set; } = new List<LowCodeNode>();
    private static readonly object lockCopyNodes = new object();
    /// <summary>
    /// The add overloads skip nodes already in the list, and the remove overloads ignore nodes that
    /// are absent. The paste lists below follow the same rules.
    /// </summary>
    public void CopyNodesAdd(LowCodeNode node)
    {
        lock (lockCopyNodes)
        {
            if (!CopyNodes.Contains(node)) CopyNodes.Add(node);
        }
    }
    public void CopyNodesAdd(IList<LowCodeNode> nodes)
    {
        lock (lockCopyNodes)
        {
            foreach (var node in nodes)
            {
                if (!CopyNodes.Contains(node)) CopyNodes.Add(node);
            }
        }
    }

    public void CopyNodesRemove(LowCodeNode node)
    {
        lock (lockCopyNodes)
        {
            if (CopyNodes.Contains(node)) CopyNodes.Remove(node);
        }
    }
    public void CopyNodesRemove(IList<LowCodeNode> nodes)
    {
        lock (lockCopyNodes)
        {
            foreach (var node in nodes)
            {
                if (CopyNodes.Contains(node)) CopyNodes.Remove(node);
            }
        }
    }
    public void CopyNodesClear()
    {
        lock (lockCopyNodes)
        {
            CopyNodes.Clear();
        }
    }
    /// <summary>
    /// Buffer of nodes produced by a paste, with the same duplicate-free add and remove rules as
    /// CopyNodes.
    /// </summary>
    public List<LowCodeNode> PasteNodesList { get; set; } = new List<LowCodeNode>();
    private static readonly object lockPasteNodesList = new object();
    public void PasteNodesListAdd(LowCodeNode node)
    {
        lock (lockPasteNodesList)
        {
            if (!PasteNodesList.Contains(node)) PasteNodesList.Add(node);
        }
    }
    public void PasteNodesListAdd(IList<LowCodeNode> nodes)
    {
        lock (lockPasteNodesList)
        {
            foreach (var node in nodes)
            {
                if (!PasteNodesList.Contains(node)) PasteNodesList.Add(node);
            }
        }
    }

    public void PasteNodesListRemove(LowCodeNode node)
    {
        lock (lockPasteNodesList)
        {
            if (PasteNodesList.Contains(node)) PasteNodesList.Remove(node);
        }
    }
    public void PasteNodesListRemove(IList<LowCodeNode> nodes)
    {
        lock (lockPasteNodesList)
        {
            foreach (var node in nodes)
            {
                if (PasteNodesList.Contains(node)) PasteNodesList.Remove(node);
            }
        }
    }
    public void PasteNodesListClear()
    {
        lock (lockPasteNodesList)
        {
            PasteNodesList.Clear();
        }
    }
    /// <summary>
    /// Connections produced by a paste, kept under their own lock with the same add and remove
    /// rules.
    /// </summary>
    public List<Connection> PasteConnectionsList { get; set; } = new List<Connection>();
    private static readonly object lockPasteConnectionsList = new object();
    public void PasteConnectionsListAdd(Connection connection)
    {
        lock (lockPasteConnectionsList)
        {
            if (!PasteConnectionsList.Contains(connection)) PasteConnectionsList.Add(connection);
        }
    }
    public void PasteConnectionsListAdd(IList<Connection> connections)
    {
        lock (lockPasteConnectionsList)
        {
            foreach (var connection in connections)
            {
                if (!PasteConnectionsList.Contains(connection)) PasteConnectionsList.Add(connection);
            }
        }
    }

    public void PasteConnectionsListRemove(Connection connection)
    {
        lock (lockPasteConnectionsList)
        {
            if (PasteConnectionsList.Contains(connection)) PasteConnectionsList.Remove(connection);
        }
    }
    public void PasteConnectionsListRemove(IList<Connection> connections)
    {
        lock (lockPasteConnectionsList)
        {
            foreach (var connection in connections)
            {
                if (PasteConnectionsList.Contains(connection)) PasteConnectionsList.Remove(connection);
            }
        }
    }
    public void PasteConnectionsListClear()
    {
        lock (lockPasteConnectionsList)
        {
            PasteConnectionsList.Clear();
        }
    }
    /// <summary>
    /// Serializes Root, which must be set, and returns the JSON with indentation.
    /// </summary>
    public string Save()
    {
        var jobj = Root.Serialize();
        string str = jobj.ToString(Newtonsoft.Json.Formatting.Indented);
        return str;
    }
    /// <summary>
    /// Resets to an empty project: id counters and networks are cleared, a fresh Network becomes
    /// both Root and CurrentNetwork, the breadcrumb is pointed at it, and CurrentProject is
    /// cleared. Any exception is swallowed, leaving whatever state was reached.
    /// </summary>
    public void CreateNew()
    {
        try
        {
            // Counters are cleared before NetworksClear, which releases NetIDs one by one from the
            // already-empty list.
            Instance.ClearId();
            Instance.ClearNetworkId();
            NetworksClear();
            // Setting null first raises a CurrentNetwork change before the new network is
            // assigned.
            CurrentNetwork = null;
            Network network = new Network();
            CurrentNetwork = network == null ? new Network() : network;
            Instance.Root = network;
            // NetworksAdd below also records this NetID, so the id appears twice in the network id
            // list.
            NetworkIdAdd(CurrentNetwork.NetID);
            NetworksAdd(CurrentNetwork);
            MainWin?.SetBreadCrumbPath("Main", network);
            CurrentProject = null;
        }
        catch { }
    }
    public string CurrentProject { get { return currentProject; } set { currentProject = value; OnPropertyChanged("CurrentProject"); } }
    private string currentProject = null;
    /// <summary>
    /// Replaces all networks with one parsed from a JSON string. Loading is true for the duration
    /// and is reset on success and on failure.
    /// </summary>
    public void Load(string jobjStr)
    {
        Global.Instance.CurrentNetworkView?.ShowMessage("正在打开项目", "#f0f0f0");
        Global.Instance.Loading = true;
        try
        {
            NetworksClear();
            CurrentNetwork = null;

            Newtonsoft.Json.Linq.JObject jObject = Newtonsoft.Json.Linq.JObject.Parse(jobjStr);
            Network network = Network.Deserialize(jObject, null);
            // A null result from Deserialize gives an empty CurrentNetwork, but Root takes the
            // returned value unchanged.
            CurrentNetwork = network == null ? new Network() : network;
            Instance.Root = network;
            MainWin?.SetBreadCrumbPath("Main", network);
        }
        catch (Exception ex)
        {
            // Parse or deserialize errors are shown to the user rather than thrown; networks
            // cleared before the error stay cleared.
            Global.ShowMessage("打开项目失败: " + ex.Message, "#f0f0f0");
        }
        Global.Instance.Loading = false;
    }
    /// <summary>
    /// Clones nodes and recreates every connection whose two ends are both among the clones. Clones
    /// and new connections are appended to the out lists, which are created when null; they are
    /// added to network only when copy is true. An empty nodes list returns after the out lists
    /// exist.
    /// </summary>
    public void PasteNodes(Network network, IList<LowCodeNode> nodes, bool copy, ref List<LowCodeNode> nodesOut, ref List<Connection> connectionsOut)
    {
        if(nodesOut == null) nodesOut = new List<LowCodeNode>();
        if(connectionsOut == null) connectionsOut = new List<Connection>();
        if (nodes.Count == 0) return;
        lock (lockCopyNodes)
        {
            List<LowCodeNode> nodesCopy = new List<LowCodeNode>();
            List<Connection> connections = new List<Connection>();
            Dictionary<LowCodeNode, bool> collaspeds = new Dictionary<LowCodeNode, bool>();
            Dictionary<LowCodeNode, bool> freezes = new Dictionary<LowCodeNode, bool>();
            Dictionary<LowCodeNode, bool> showExperts = new Dictionary<LowCodeNode, bool>();
            // Source nodes are deselected. Each clone's Collapsed, Freeze and ShowExpert values
            // are saved and then forced to expanded, unfrozen and expert while links are rebuilt;
            // the saved values are restored at the end.
            foreach (LowCodeNode node in nodes)
            {
                node.IsSelectted = false;
                LowCodeNode nc = node.Clone();
                nodesCopy.Add(nc);
                collaspeds.Add(nc, nc.Collapsed);
                freezes.Add(nc, nc.Freeze);
                showExperts.Add(nc, nc.ShowExpert);
                nc.Collapsed = false;
                nc.Freeze = false;
                nc.ShowExpert = true;
                // Every connection touching a source node is gathered once, including connections
                // to nodes outside the pasted set; those are dropped later when their other end
                // has no clone.
                if (node.Inputs.Count > 0)
                {
                    foreach (InputEndpoint ie in node.Inputs)
                    {
                        foreach (Connection connection in ie.Connections)
                        {
                            if (!connections.Contains(connection))
                            {
                                connections.Add(connection);
                            }
                        }
                    }
                }
                if (node.Outputs.Count > 0)
                {
                    foreach (OutputEndpoint oe in node.Outputs)
                    {
                        foreach (Connection connection in oe.Connections)
                        {
                            if (!connections.Contains(connection))
                            {
                                connections.Add(connection);
                            }
                        }
                    }
                }
            }
            // With copy false, the clones are only returned, not placed into network.
            if (copy) network.AddNodes(nodesCopy);
            nodesOut.AddRange(nodesCopy);

            foreach (Connection connection in connections)
            {
                // Maps each original end to its clone via copy IDs; a null on either side skips
                // the connection.
                LowCodeNode nodein = network.GetCopyNodeFromCopyID(nodesCopy, connection.InputNodeID);
                LowCodeNode nodeout = network.GetCopyNodeFromCopyID(nodesCopy, connection.OutputNodeID);
                if (nodein != null && nodeout != null)
                {
                    InputEndpoint iep = null;
                    OutputEndpoint oep = null;
                    // Endpoints are matched by name when the clone has NotDetectID set, otherwise
                    // by CopyFromID against the original endpoint's ID; no match skips the
                    // connection.
                    if (nodein.NotDetectID) iep = nodein.Inputs.Where(x => x.Name == connection.InputName).FirstOrDefault();
                    else iep = nodein.Inputs.Where(x => x.CopyFromID == connection.InputID).FirstOrDefault();
                    if (nodeout.NotDetectID) oep = nodeout.Outputs.Where(x => x.Name == connection.OutputName).FirstOrDefault();
                    else oep = nodeout.Outputs.Where(x => x.CopyFromID == connection.OutputID).FirstOrDefault();
                    if (iep != null && oep != null)
                    {
                        // Bezier links become a plain Connection. Polyline links become a
                        // ConnectionPolyline that also carries endpoint positions and bend
                        // handlers, and other connection types are not recreated.
                        if (connection.Type == Connection.ConnectionTypeEnum.Bezier)
                        {
                            Connection c = new Connection(iep, oep, false);
                            connectionsOut.Add(c);
                            if (copy) network.AddConnection(c);
                        }
                        else if (connection.Type == Connection.ConnectionTypeEnum.Polyline)
                        {
                            ConnectionPolyline c = new ConnectionPolyline(iep, oep, false);
                            try
                            {
                                // Endpoint view positions are copied from the originals when views
                                // exist; any failure here is ignored so the connection is still
                                // built.
                                if (iep.View != null && oep.View != null)
                                {
                                    if (connection.Input?.View.Position != null) iep.View.Position = connection.Input.View.Position;
                                    if (connection.Output?.View.Position != null) oep.View.Position = connection.Output.View.Position;
                                }
                            }
                            catch { }

                            // Each handler is recreated at its old position, attached to the new
                            // input or output endpoint according to the original handler's
                            // endpoint type, or left unattached.
                            foreach (ConnectionPolylineHandler handler in connection.Handlers)
                            {
                                if (handler.Endpoint is InputEndpoint)
                                {
                                    c.HandlersCreate(iep, null, handler.Position);
                                }
                                else if (handler.Endpoint is OutputEndpoint)
                                {
                                    c.HandlersCreate(oep, null, handler.Position);
                                }
                                else
                                {
                                    c.HandlersCreate(null, null, handler.Position);
                                }
                            }
                            c.Refresh();
                            connectionsOut.Add(c);
                            if (copy) network.AddConnection(c);
                        }
                    }
                }
            }
            // Restores the display flags saved when each clone was made.
            foreach (var node in nodesCopy)
            {
                node.Collapsed = collaspeds[node];
                node.Freeze = freezes[node];
                node.ShowExpert = showExperts[node];
            }
        }
    }
    /// <summary>
    /// Convenience overload that returns only the cloned nodes and discards the rebuilt
    /// connections.
    /// </summary>
    public List<LowCodeNode> PasteNodes(Network network, IList<LowCodeNode> nodes, bool copy = true)
    {
        List<LowCodeNode> nodesCopy = new List<LowCodeNode>();
        List<Connection> connections = new List<Connection>();
        PasteNodes(network, nodes, copy, ref nodesCopy, ref connections);
        return nodesCopy;
    }

    /// <summary>
    /// Registries for editor item objects. Each registry has a dedup add, a remove and a lookup
    /// returning the first item with a matching ID or null, all under its own lock.
    /// </summary>
    public List<BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListView.KVItems> KVItems = new List<BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListView.KVItems>();
    private static readonly object lockKVItems = new object();
    public void KVItemsAdd(BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListView.KVItems items)
    {
        lock (lockKVItems)
        {
            if (!KVItems.Contains(items)) KVItems.Add(items);
        }
    }

    public void KVItemsRemove(BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListView.KVItems items)
    {
        lock (lockKVItems)
        {
            if (KVItems.Contains(items)) KVItems.Remove(items);
        }
    }

    /// <summary>
    /// First registered KVItems whose ID equals id, or null.
    /// </summary>
    public BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListView.KVItems GetKVItems(long id)
    {
        lock (lockKVItems)
        {
            return KVItems.Where(x => x.ID == id).FirstOrDefault();
        }
    }
    /// <summary>
    /// List-box item registry, stored in LVItems and accessed through the LB-named methods.
    /// </summary>
    public List<BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListBox.LBItems> LVItems = new List<BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListBox.LBItems>();
    private static readonly object lockLBItems = new object();
    public void LBItemsAdd(BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListBox.LBItems items)
    {
        lock (lockLBItems)
        {
            if (!LVItems.Contains(items)) LVItems.Add(items);
        }
    }

    public void LBItemsRemove(BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListBox.LBItems items)
    {
        lock (lockLBItems)
        {
            if (LVItems.Contains(items)) LVItems.Remove(items);
        }
    }
    public BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableListBox.LBItems GetLBItems(long id)
    {
        lock (lockLBItems)
        {
            return LVItems.Where(x => x.ID == id).FirstOrDefault();
        }
    }

    /// <summary>
    /// Byte-box item registry with the same add, remove and ID lookup rules.
    /// </summary>
    public List<BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableBytesBox.BytesItems> BytesItems = new List<BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableBytesBox.BytesItems>();
    private static readonly object lockBytesItems = new object();
    public void BytesItemsAdd(BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableBytesBox.BytesItems items)
    {
        lock (lockBytesItems)
        {
            if (!BytesItems.Contains(items)) BytesItems.Add(items);
        }
    }

    public void BytesItemsRemove(BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableBytesBox.BytesItems items)
    {
        lock (lockBytesItems)
        {
            if (BytesItems.Contains(items)) BytesItems.Remove(items);
        }
    }

    public BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableBytesBox.BytesItems GetBytesItems(long id)
    {
        lock (lockBytesItems)
        {
            return BytesItems.Where(x => x.ID == id).FirstOrDefault();
        }
    }
    /// <summary>
    /// Frames-box item registry with the same add, remove and ID lookup rules.
    /// </summary>
    public List<BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableFramesBox.FramesItems> FramesItems = new List<BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableFramesBox.FramesItems>();
    private static readonly object lockFramesItems = new object();
    public void FramesItemsAdd(BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableFramesBox.FramesItems items)
    {
        lock (lockFramesItems)
        {
            if (!FramesItems.Contains(items)) FramesItems.Add(items);
        }
    }

    public void FramesItemsRemove(BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableFramesBox.FramesItems items)
    {
        lock (lockFramesItems)
        {
            if (FramesItems.Contains(items)) FramesItems.Remove(items);
        }
    }

    public BradeZo.Dispatch.LowCode.Controls.Editor.EditorEditableFramesBox.FramesItems GetFramesItems(long id)
    {
        lock (lockFramesItems)
        {
            return FramesItems.Where(x => x.ID == id).FirstOrDefault();
        }
    }
    /// <summary>
    /// Flat set of state-machine nodes with dedup add and guarded remove; separate from
    /// StateMachineCollections.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<StateMachineNode> StateNodesCollections { get; set; } = new System.Collections.ObjectModel.ObservableCollection<StateMachineNode>();
    private readonly object lockStateNodesCollections = new object();
    public void StateNodesCollectionsAdd(StateMachineNode stateNode)
    {
        lock (lockStateNodesCollections)
        {
            if (!StateNodesCollections.Contains(stateNode)) StateNodesCollections.Add(stateNode);
        }
    }
    public void StateNodesCollectionsRemove(StateMachineNode stateNode)
    {
        lock (lockStateNodesCollections)
        {
            if (StateNodesCollections.Contains(stateNode)) StateNodesCollections.Remove(stateNode);
        }
    }
    public void StateNodesCollectionsClear()
    {
        lock (lockStateNodesCollections)
        {
            StateNodesCollections.Clear();
        }
    }
    public System.Collections.ObjectModel.ObservableCollection<StateMachineCollection> StateMachineCollections { get; set; } = new System.Collections.ObjectModel.ObservableCollection<StateMachineCollection>();
    private readonly object lockStateMachineCollections = new object();
    /// <summary>
    /// Before matching, any collection with an empty Name and a MainState carrying a MainStateName
    /// takes that name. A collection named only through its main state can then be found, and the
    /// name is kept afterwards.
    /// </summary>
    public StateMachineCollection GetStateMachineCollectionsFromName(string name)
    {
        lock (lockStateMachineCollections)
        {
            foreach (StateMachineCollection sc in StateMachineCollections)
            {
                if (string.IsNullOrEmpty(sc.Name) && sc.MainState != null && !string.IsNullOrEmpty(sc.MainState.MainStateName))
                {
                    sc.Name = sc.MainState.MainStateName;
                }
            }
            return StateMachineCollections.Where(x => x.Name == name).FirstOrDefault();
        }
    }
    /// <summary>
    /// Each add and remove recomputes StateSum from the collection count.
    /// </summary>
    public void StateMachineCollectionsAdd(StateMachineCollection stateCollections)
    {
        lock (lockStateMachineCollections)
        {
            if (!StateMachineCollections.Contains(stateCollections)) StateMachineCollections.Add(stateCollections);
            StateSum = StateMachineCollections.Count;
        }
    }
    public void StateMachineCollectionsRemove(StateMachineCollection stateCollections)
    {
        lock (lockStateMachineCollections)
        {
            if (StateMachineCollections.Contains(stateCollections)) StateMachineCollections.Remove(stateCollections);
            StateSum = StateMachineCollections.Count;
        }
    }
    public void StateMachineCollectionsClear()
    {
        lock (lockStateMachineCollections)
        {
            foreach (StateMachineCollection sc in StateMachineCollections)
            {
                sc.StatesNodeClear();
            }
            StateMachineCollections.Clear();
            StateSum = StateMachineCollections.Count;
        }
    }

    /// <summary>
    /// True when any collection reports that it contains node.
    /// </summary>
    public bool StateNodeInOneCollection(StateMachineNode node)
    {
        lock (lockStateMachineCollections)
        {
            return StateMachineCollections.Where(x => x.StatesExist(node)).Count() > 0;
        }
    }

    /// <summary>
    /// Regroups the state nodes reachable from node. Node and every node reachable through
    /// UpperLevelStates and NextLevelStates are detached from their collections, and emptied
    /// collections are removed. The non-deleted nodes left without a collection are then gathered
    /// into one new collection.
    /// </summary>
    public void StateMachineCollectionsRefresh(StateMachineNode node)
    {
        lock (lockStateMachineCollections)
        {
            var scoldFind = StateMachineCollections.Where(x => x.StatesExist(node)).FirstOrDefault();
            StateMachineCollection scOld = node.Collection;
            // Node's own collection is left first, and it is dropped if node was its last member.
            if (scOld != null)
            {
                scOld.StatesNodeRemove(node);
                if (scOld.Count == 0) StateMachineCollectionsRemove(scOld);
            }
            // Node is recorded first so the traversal treats it as already visited.
            List<StateMachineNode> nodesCurrent = new List<StateMachineNode>();
            nodesCurrent.Add(node);
            ClearListCollection(node.UpperLevelStates, ref nodesCurrent);
            ClearListCollection(node.NextLevelStates, ref nodesCurrent);

            // A new collection is created only if at least one non-deleted collected node belongs
            // to no collection.
            bool findNewCollection = false;
            foreach (StateMachineNode n in nodesCurrent)
            {
                if (n.DeleteFlag) continue;
                if (StateNodeInOneCollection(n)) continue;
                findNewCollection = true;
            }
            if (!findNewCollection) return;

            // For example, if A links up to B and down to C, and all three sat in collection X,
            // then X empties and is removed, and a new collection holds A, B and C.
            StateMachineCollection scNew = new();
            StateMachineCollectionsAdd(scNew);
            foreach (StateMachineNode n1 in nodesCurrent)
            {
                if (n1.DeleteFlag) continue;
                if (StateNodeInOneCollection(n1)) continue;
                scNew.StatesNodeAdd(n1);
                // A main node names the new collection after its MainStateName; a later main node
                // in the same pass overrides an earlier one.
                if (n1.IsMain)
                {
                    scNew.SetMain(n1);
                    scNew.Name = n1.MainStateName;
                }
                n1.HaveMainOnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Recursive walk over the state graph. listRecord acts as the visited set, so cycles between
    /// upper and next levels end; each newly visited node is detached from its collection, and a
    /// collection left empty is removed.
    /// </summary>
    public void ClearListCollection(List<StateMachineNode> list, ref List<StateMachineNode> listRecord)
    {
        foreach (StateMachineNode n in list)
        {
            // Already visited nodes are skipped, which is what stops the recursion on cycles.
            if (listRecord.Contains(n)) continue;
            listRecord.Add(n);
            StateMachineCollection scn = n.Collection;
            if (scn != null)
            {
                scn.StatesNodeRemove(n);
                if (scn.Count == 0) StateMachineCollectionsRemove(scn);
            }
            if (n.UpperLevelStates != null) ClearListCollection(n.UpperLevelStates, ref listRecord);
            if (n.NextLevelStates != null) ClearListCollection(n.NextLevelStates, ref listRecord);
        }
    }

    // 清除节点上的事件监听
    public void RemoveEventListeners(Network network)
    {
        // Drops every handler on the Nodes and Connections collections of network by clearing
        // their CollectionChanged backing fields through reflection; a null network is ignored.
        if (network == null) return;
        ClearEventInvocations(network.Nodes, "CollectionChanged");
        ClearEventInvocations(network.Connections, "CollectionChanged");
    }

    /// <summary>
    /// Sets the event's backing field to null on obj; if no such field is found, nothing changes.
    /// </summary>
    public static void ClearEventInvocations(object obj, string eventName)
    {
        var field = GetEventField(obj.GetType(), eventName);
        if (field == null)
        {
            return;
        }

        field.SetValue(obj, null);
    }

    /// <summary>
    /// Walks from type up through its base types, returning the first field found, or null when
    /// none is found at any level.
    /// </summary>
    private static System.Reflection.FieldInfo GetEventField(Type type, string eventName)
    {
        System.Reflection.FieldInfo field = null;
        while (type != null)
        {
            // First try: a non-public field with the event's own name whose type is a delegate,
            // which is where field-like events keep their handlers.
            field = type.GetField(eventName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            if (field != null && (field.FieldType == typeof(MulticastDelegate) || field.FieldType.IsSubclassOf(typeof(MulticastDelegate))))
            {
                break;
            }

            // Second try: a non-public field named EVENT_ plus the upper-cased event name,
            // accepted whatever its type.
            field = type.GetField("EVENT_" + eventName.ToUpper(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            if (field != null)
            {
                break;
            }

            type = type.BaseType;
        }

        return field;
    }

    /// <summary>
    /// Resolves a node type from its menu name through ControlsMenu.
    /// </summary>
    public static Type GetNodeTypeFromName(string name)
    {
        Type type = Controls.ControlsMenu.GetNodesFromName(name);
        return type;
    }
    /// <summary>
    /// Returns Item2 of the first EditorTypeList entry whose Item1 equals name, or null when none
    /// matches.
    /// </summary>
    public static Type GetEditorTypeFromName(string name)
    {
        var res = Controls.ControlsMenu.EditorTypeList.Where(x=>x.Item1 == name).FirstOrDefault();
        if (res != null) return res.Item2;
        return null;
    }

    /// <summary>
    /// Step used by the four grid moves below: each press shifts the selected nodes by this many
    /// units on one axis.
    /// </summary>
    private static double GridSpacing = 19.2;
    /// <summary>
    /// 左移
    /// </summary>
    public void MoveLeftInGrid()
    {
        // Each move skips nodes with LockFlag set and asks each moved node's view to refresh its
        // endpoint positions; with no selection it returns at once.
        if (!(Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)) return;
        foreach (var node in Global.Instance.CurrentNetwork.SelecttedNodes)
        {
            if (node.LockFlag) continue;
            // X decreases by GridSpacing; the right, up and down moves change X or Y the same way
            // with the matching sign.
            node.Position = new System.Windows.Point(node.Position.X - GridSpacing, node.Position.Y);
            node?.NodeView?.RefreshEndpointPositionDelay();
        }
    }

    /// <summary>
    /// 右移
    /// </summary>
    public void MoveRightInGrid()
    {
        if (!(Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)) return;
        foreach (var node in Global.Instance.CurrentNetwork.SelecttedNodes)
        {
            if (node.LockFlag) continue;
            node.Position = new System.Windows.Point(node.Position.X + GridSpacing, node.Position.Y);
            node?.NodeView?.RefreshEndpointPositionDelay();
        }
    }

    /// <summary>
    /// 上移
    /// </summary>
    public void MoveTopInGrid()
    {
        if (!(Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)) return;
        foreach (var node in Global.Instance.CurrentNetwork.SelecttedNodes)
        {
            if (node.LockFlag) continue;
            node.Position = new System.Windows.Point(node.Position.X, node.Position.Y - GridSpacing);
            node?.NodeView?.RefreshEndpointPositionDelay();
        }
    }

    /// <summary>
    /// 下移
    /// </summary>
    public void MoveBottomInGrid()
    {
        if (!(Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)) return;
        foreach (var node in Global.Instance.CurrentNetwork.SelecttedNodes)
        {
            if (node.LockFlag) continue;
            node.Position = new System.Windows.Point(node.Position.X, node.Position.Y + GridSpacing);
            node?.NodeView?.RefreshEndpointPositionDelay();
        }
    }
    
    /// <summary>
    /// 左对齐
    /// </summary>
    public void AlignLeft()
    {
        if (!(Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)) return;
        Global.ShowMessage("左对齐", "#f0f0f0");
        // The target edge comes from all selected nodes, locked ones included, although locked
        // nodes are not moved.
        var minleft = Global.Instance.CurrentNetwork.SelecttedNodes.Min(x => x.Position.X);
        foreach (var node in Global.Instance.CurrentNetwork.SelecttedNodes)
        {
            if (node.LockFlag) continue;
            node.Position = new System.Windows.Point(minleft, node.Position.Y);
            node?.NodeView?.RefreshEndpointPositionDelay();
        }
    }

    /// <summary>
    /// 右对齐
    /// </summary>
    public void AlignRight()
    {
        if (!(Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)) return;
        Global.ShowMessage("右对齐", "#f0f0f0");
        // Right edges line up: each unlocked node gets X = max(X + Width) - Width. For example,
        // nodes at X 10 width 100 and X 50 width 40 give 110, and the second moves to X 70.
        var maxright = Global.Instance.CurrentNetwork.SelecttedNodes.Max(x => x.Position.X + x.Width);
        foreach (var node in Global.Instance.CurrentNetwork.SelecttedNodes)
        {
            if (node.LockFlag) continue;
            node.Position = new System.Windows.Point(maxright - node.Width, node.Position.Y);
            node?.NodeView?.RefreshEndpointPositionDelay();
        }
    }

    /// <summary>
    /// 顶对齐
    /// </summary>
    public void AlignTop()
    {
        if (!(Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)) return;
        Global.ShowMessage("顶对齐", "#f0f0f0");
        var mintop = Global.Instance.CurrentNetwork.SelecttedNodes.Min(x => x.Position.Y);
        foreach (var node in Global.Instance.CurrentNetwork.SelecttedNodes)
        {
            if (node.LockFlag) continue;
            node.Position = new System.Windows.Point(node.Position.X, mintop);
            node?.NodeView?.RefreshEndpointPositionDelay();
        }
    }

    /// <summary>
    /// 底对齐
    /// </summary>
    public void AlignBottom()
    {
        if (!(Global.Instance.CurrentNetwork.SelecttedNodes.Count > 0)) return;
        Global.ShowMessage("底对齐", "#f0f0f0");
        // Bottom edges line up with max(Y + Height), each unlocked node being placed at that value
        // minus its own Height.
        var maxbottom = Global.Instance.CurrentNetwork.SelecttedNodes.Max(x => x.Position.Y + x.Height);
        foreach (var node in Global.Instance.CurrentNetwork.SelecttedNodes)
        {
            if (node.LockFlag) continue;
            node.Position = new System.Windows.Point(node.Position.X, maxbottom - node.Height);
            node?.NodeView?.RefreshEndpointPositionDelay();
        }
    }
}
