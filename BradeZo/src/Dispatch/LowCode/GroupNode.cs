/*
 * Implements a group node that owns a subnetwork holding two GroupIONode pins, one entry and one
 * exit, which share one GroupIOBinding with the group. Serialize nests the subnetwork's JSON and
 * stores the entry and exit node IDs. Deserialize rebuilds the subnetwork first. Only if that
 * subnetwork holds exactly two IO nodes does it then create the binding, recreate the group's
 * typed endpoints, restore the IO nodes' endpoint IDs by name and add the subnetwork connections.
 * Clone runs through the same steps but pairs copies with originals through CopyFromID.
 */
using Newtonsoft.Json.Linq;
using BradeZo.Dispatch.LowCode.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// 表示编程网络中的分组节点，实现了IGroupNode接口和INodesCollection接口。
    /// </summary>
    public class GroupNode : LowCodeNode, IGroupNode, IGroupInfo, INodesCollection
    {

        /// <summary>
        /// Open generic endpoint types, closed at runtime over each pin's value type; for example
        /// ValueNodeInput&lt;&gt; with typeof(int) becomes ValueNodeInput&lt;int&gt;.
        /// </summary>
        private static Type inputViewModelType = typeof(ValueNodeInput<>);
        private static Type outputViewModelType = typeof(ValueNodeOutput<>);


        public static string NameDefine { get; set; } = "分组";
        public static string FIcon { get; set; } = "\xe883";

        public static NodeSort MainType { get; set; } = new GroupNodeType();
     
        public override string Name => NameDefine;

        public GroupIONode EntranceNode { get; set; }//进口节点
        public GroupIONode ExitNode { get; set; }//出口节点
        public Network Subnet { get; set; }//子网络

        /// <summary>
        /// 相对名称（分组名称）
        /// </summary>
        #region 相对名称（分组名称）
        private string relativeName = "";
        public string RelativeName
        {
            get => relativeName;
            set
            {
                relativeName = value;
                if (NodeMapInfo != null)
                    NodeMapInfo.NameChanged();
                OnPropertyChanged("RelativeName"); 
            }
        }
        #endregion
        
        /// <summary>
        /// 分组注释
        /// </summary>
        #region 分组注释
        private string groupComment = "";
        public string GroupComment
        {
            get => groupComment;
            set
            {
                groupComment = value;
                OnPropertyChanged("GroupComment");
            }
        }
        #endregion

        private GroupIOBinding _ioBinding = null;
        public GroupIOBinding IOBinding { get => _ioBinding; set => _ioBinding = value; }

        public bool IsExtrance { get; set; } = false;
        public bool IsExit { get; set; } = false;

        /// <summary>
        /// 构造方法
        /// </summary>
        public GroupNode() : base()
        {
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// 删除组组件
        /// 将子网内的节点删除
        /// </summary>
        public override void Delete()
        {
            // Deletes the subnetwork's nodes first, then disposes this node, then deletes the
            // binding if there is one. A clone whose subnetwork lacks two IO nodes has no binding,
            // so the null check is needed.
            Subnet.Delete();
            this.Dispose();
            if (IOBinding != null) IOBinding.Delete();
        }

        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        public override JObject Serialize()
        {
            // Expects Subnet, EntranceNode, ExitNode and IOBinding all to be set; if any of them
            // is null, a NullReferenceException is thrown.
            JObject obj = base.Serialize();
            obj["Name"] = NameDefine;
            JObject subnetObj = Subnet.Serialize();


            obj.Add(new JProperty("GroupName", RelativeName));
            obj.Add(new JProperty("GroupComment", GroupComment));
            obj.Add(new JProperty("SubNet", subnetObj));

            // Only the IDs are stored; Deserialize looks both nodes up inside the rebuilt
            // subnetwork.
            obj.Add(new JProperty("EntranceNodeID", this.EntranceNode.ID));
            obj.Add(new JProperty("ExitNodeID", this.ExitNode.ID));

            obj.Add(new JProperty("IOBinding", this.IOBinding.Serialize()));

            return obj;
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static GroupNode Deserialize(JToken node)
        {
            // GroupName and GroupComment are optional and fall back to empty strings; every other
            // key read here must exist.
            string Name = node["Name"].ToString();
            long ID = node["ID"].ToObject<long>();
            long Parent = node["Parent"].ToObject<long>();
            Point? Position = node["Position"].ToObject<Point>();
            string TypeName = node["TypeName"].ToString();
            JArray InputsInfo = node["Inputs"] as JArray;
            JArray OutputsInfo = node["Outputs"] as JArray;

            string GroupName = "";
            if (node["GroupName"] != null)
                GroupName = node["GroupName"].ToObject<string>();
            string GroupComment = "";
            if (node["GroupComment"] != null)
                GroupComment = node["GroupComment"].ToObject<string>();

            GroupNode node1 = new GroupNode();

            //反序列化子网络，传入作为新网络的父节点（减少反序列化时的循环引用）
            Network network = Global.GetNetworkFromID(Parent);
            // Parent has to be set before Network.Deserialize runs, because the new group is
            // passed to it as the subnetwork's owner.
            node1.Parent = network;
            Network subnet = Network.Deserialize(node["SubNet"], node1);

            long entranceID = node["EntranceNodeID"].ToObject<long>();
            long exitID = node["ExitNodeID"].ToObject<long>();
            // The cast is done with "as", so an ID that matches nothing, or matches a node that is
            // not a GroupIONode, leaves the property null.
            GroupIONode entranceNode = subnet.GetNodeFromID(entranceID) as GroupIONode;
            GroupIONode exitNode = subnet.GetNodeFromID(exitID) as GroupIONode;

            node1.RelativeName = GroupName;
            node1.GroupComment = GroupComment;
            node1.Subnet = subnet;
            node1.EntranceNode = entranceNode;
            node1.ExitNode = exitNode;
            node1.Position = (Point)Position;
            node1.ID = ID;

            Global.Instance.IdAdd(ID);

            // The rest of the restore runs only if the subnetwork holds exactly two IO nodes; in
            // any other case the method returns null.
            IEnumerable<GroupIONode> ioNodes = subnet.Nodes.Where(x => x is GroupIONode).ToList().Cast<GroupIONode>();


            //反序列化ioBinding
            if (ioNodes.Count() == 2)
            {
                // Entry and exit are chosen here by their flags, not by the stored IDs. If no node
                // carries a flag, FirstOrDefault yields null and the assignments below throw.
                GroupIONode entranceIO = ioNodes.Where(x => x.IsExtrance).FirstOrDefault();
                GroupIONode exitIO = ioNodes.Where(x => x.IsExit).FirstOrDefault();
                // One binding instance is shared by the group and both IO nodes.
                GroupIOBinding iobinding = new GroupIOBinding(node1, entranceIO, exitIO);
                node1.IOBinding = iobinding;
                entranceIO.IOBinding = iobinding;
                exitIO.IOBinding = iobinding;
                // Overrides the Parent that GroupIONode.Deserialize set from its stored Parent ID.
                entranceIO.Parent = subnet;exitIO.Parent = subnet;

                //添加非抽象类型的引脚
                foreach (JToken input in InputsInfo)
                {
                    JObject inputObj = input as JObject;
                    if (inputObj.ContainsKey("GenericType"))
                    {
                        Type paraTypeNull = Type.GetType(input["GenericType"].ToString());
                        if (paraTypeNull != null)
                        {
                            InputEndpoint endpoint = Activator.CreateInstance(inputViewModelType.MakeGenericType(paraTypeNull)) as InputEndpoint;
                            endpoint.Name = inputObj["Name"].ToString();
                            // The stored ID is optional. When it is present, it replaces the ID
                            // the new endpoint got on construction and is registered with Global.
                            if (inputObj.ContainsKey("ID"))
                            {
                                endpoint.ID = inputObj["ID"].ToObject<long>();
                                Global.Instance.IdAdd(endpoint.ID);
                            }
                            GroupEndpointEditorVM editorVM = new GroupEndpointEditorVM();
                            endpoint.Editor = editorVM;
                            // HiddenWhenConnect is set to false only for input endpoints; the
                            // output loop below leaves the default.
                            endpoint.HiddenWhenConnect = false;
                            node1.InputsAdd(endpoint);
                        }
                    }
                }
                foreach (JToken output in OutputsInfo)
                {
                    JObject outputObj = output as JObject;
                    if (outputObj.ContainsKey("GenericType"))
                    {
                        Type paraTypeNull = Type.GetType(output["GenericType"].ToString());
                        if (paraTypeNull != null)
                        {
                            OutputEndpoint endpoint = Activator.CreateInstance(outputViewModelType.MakeGenericType(paraTypeNull)) as OutputEndpoint;
                            endpoint.Name = outputObj["Name"].ToString();
                            if (outputObj.ContainsKey("ID"))
                            {
                                endpoint.ID = outputObj["ID"].ToObject<long>();
                                Global.Instance.IdAdd(endpoint.ID);
                            }
                            GroupEndpointEditorVM editorVM = new GroupEndpointEditorVM();
                            endpoint.Editor = editorVM;
                            node1.OutputsAdd(endpoint);
                        }
                    }
                }


                #region 添加组节点内部的输入输出连接
                // Any exception in this block is caught and ignored. For example, a null input1
                // when no JSON entry has a matching name stops further ID restoration, but the
                // connections below are still added.
                try
                {
                    // JSON IO nodes are picked out by their TypeName string, and the live IO nodes
                    // by their type; both counts must be two.
                    List<JToken> list1 = node["SubNet"]["Nodes"].Where(x => x["TypeName"].ToString() == "GroupIONode").ToList();
                    if (list1.Count == 2)//网络内部必须要有两个IONode
                    {
                        List<LowCodeNode> list2 = subnet.Nodes.Where(x => x is GroupIONode).ToList();
                        if (list2.Count == 2)
                        {
                            foreach (LowCodeNode ioNode2 in list2)
                            {
                                // Pairs each live IO node with its JSON entry by ID.
                                JToken jsonIONode = list1.Where(x => x["ID"].ToObject<long>() == ioNode2.ID).FirstOrDefault();
                                if (jsonIONode != null)
                                {
                                    JArray ioNode2InputsJsonArray = jsonIONode["Inputs"] as JArray;
                                    foreach (InputEndpoint input2 in ioNode2.Inputs)
                                    {
                                        // Each endpoint takes the first JSON entry with the same
                                        // name, and that entry is then removed. Two inputs named
                                        // "x" with stored IDs 5 and 6 therefore get 5 and then 6,
                                        // in order.
                                        JToken input1 = ioNode2InputsJsonArray.Where(x => x["Name"].ToString() == input2.Name).FirstOrDefault();
                                        ioNode2InputsJsonArray.Remove(input1);
                                        input2.ID = input1["ID"].ToObject<long>();
                                        Global.Instance.IdAdd(input2.ID);
                                    }

                                    JArray ioNode2OutputsJsonArray = jsonIONode["Outputs"] as JArray;
                                    foreach (OutputEndpoint output2 in ioNode2.Outputs)
                                    {
                                        JToken output1 = ioNode2OutputsJsonArray.Where(x => x["Name"].ToString() == output2.Name).FirstOrDefault();
                                        ioNode2OutputsJsonArray.Remove(output1);
                                        output2.ID = output1["ID"].ToObject<long>();
                                        Global.Instance.IdAdd(output2.ID);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // This runs after the ID restoration above, so the IO nodes' endpoints already
                // hold their saved IDs. A null result from Connection.Deserialize is skipped.
                foreach (JToken item in (node["SubNet"]["Connections"] as JArray))
                {
                    //反序列化子网络中每条连接，反序列化时会过滤掉子网络无法连接的节点
                    Connection connection = Connection.Deserialize(item);
                    if (connection != null)
                    {
                        subnet.AddConnection(connection);
                    }
                }
                #endregion
                return node1;
            }

            return null;
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <returns></returns>
        public override LowCodeNode Clone()
        {
            Type t = this.GetType();
            GroupNode node = Activator.CreateInstance(t) as GroupNode;

            // Unlike GroupIONode.Clone, the copy shares the source's parent network.
            node.Parent = this.Parent;
            node.Position = this.Position;
            node.CopyFromID = this.ID;
            node.RelativeName = this.RelativeName;
            node.GroupComment = this.GroupComment;

            // The source subnetwork is taken from IOBinding, so the source must have a binding.
            // Network.Clone receives the new group as the owner of the copy.
            Network originSubnetwork = this.IOBinding.Subnet;
            Network subnetwork = originSubnetwork.Clone(node);
            node.Subnet = subnetwork;


            // Follows the same two-IO-node rule. Without two IO nodes, the clone is returned with
            // no binding, endpoints or connections.
            IEnumerable<GroupIONode> ioNodes = subnetwork.Nodes.Where(x => x is GroupIONode).ToList().Cast<GroupIONode>();

            if (ioNodes.Count() == 2)
            {
                GroupIONode entranceIO = ioNodes.Where(x => x.IsExtrance).FirstOrDefault();
                GroupIONode exitIO = ioNodes.Where(x => x.IsExit).FirstOrDefault();

                node.EntranceNode = entranceIO;
                node.ExitNode = exitIO;

                //创建ioBinding
                GroupIOBinding iobinding = new GroupIOBinding(node, entranceIO, exitIO);
                node.IOBinding = iobinding;
                entranceIO.IOBinding = iobinding;
                exitIO.IOBinding = iobinding;
                entranceIO.Parent = subnetwork;exitIO.Parent = subnetwork;
                //添加输入输出引脚

                //添加非抽象类型的引脚
                foreach (InputEndpoint input in this.Inputs)
                {
                    // Each endpoint must be a constructed generic type; for example,
                    // ValueNodeInput<double> gives double, and a copy of the same closed type is
                    // created.
                    Type paraType = input.GetType().GenericTypeArguments[0];
                    {
                        InputEndpoint endpoint = Activator.CreateInstance(inputViewModelType.MakeGenericType(paraType)) as InputEndpoint;
                        endpoint.Name = input.Name;
                        GroupEndpointEditorVM editorVM = new GroupEndpointEditorVM();
                        endpoint.Editor = editorVM;
                        //记录被复制的原引脚
                        endpoint.CopyFromID = input.ID;
                        endpoint.HiddenWhenConnect = false;
                        node.InputsAdd(endpoint);
                    }
                }
                foreach (OutputEndpoint output in this.Outputs)
                {
                    Type paraType = output.GetType().GenericTypeArguments[0];
                    {
                        OutputEndpoint endpoint = Activator.CreateInstance(outputViewModelType.MakeGenericType(paraType)) as OutputEndpoint;
                        endpoint.Name = output.Name;
                        GroupEndpointEditorVM editorVM = new GroupEndpointEditorVM();
                        endpoint.Editor = editorVM;
                        // Outputs also record their source endpoint, so connections can be matched
                        // on the group's outputs.
                        endpoint.CopyFromID = output.ID;
                        node.OutputsAdd(endpoint);
                    }
                }




                //添加组节点内部的输入输出连接
                try
                {
                    // list1 holds the source IO nodes and list2 their copies. Each copy is found
                    // by a CopyFromID equal to the source's ID. Each copied endpoint then gets the
                    // ID of the source endpoint with the same name, and matched endpoints are
                    // removed so that duplicate names pair up in order. Exceptions are ignored, as
                    // in Deserialize.
                    List<LowCodeNode> list1 = originSubnetwork.Nodes.Where(x => x is GroupIONode).ToList();
                    List<LowCodeNode> list2 = subnetwork.Nodes.Where(x => x is GroupIONode).ToList();
                    if (list1.Count == 2)//网络内部必须要有两个IONode
                    {
                        if (list2.Count == 2)
                        {
                            foreach (LowCodeNode ioNodeTmp in list1)
                            {
                                LowCodeNode ioNode2 = list2.Where(x => x.CopyFromID == ioNodeTmp.ID).FirstOrDefault();
                                if (ioNode2 != null)
                                {
                                    List<InputEndpoint> node2Inputs = ioNode2.Inputs.ToList();
                                    foreach (InputEndpoint input2 in ioNodeTmp.Inputs)
                                    {
                                        InputEndpoint input1 = node2Inputs.Where(x => x.Name == input2.Name).FirstOrDefault();
                                        node2Inputs.Remove(input1);
                                        input1.CopyFromID = input2.ID;
                                    }

                                    List<OutputEndpoint> node2Outputs = ioNode2.Outputs.ToList();
                                    foreach (OutputEndpoint output2 in ioNodeTmp.Outputs)
                                    {
                                        OutputEndpoint output1 = node2Outputs.Where(x => x.Name == output2.Name).FirstOrDefault();
                                        node2Outputs.Remove(output1);
                                        output1.CopyFromID = output2.ID;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Rebuilds each source connection between copied endpoints. Nodes are found by
                // GetCopyNodeFromCopyID, and ports by a CopyFromID equal to the source
                // connection's endpoint IDs. A connection is skipped if any end cannot be found.
                foreach (var connection in this.Subnet.Connections)
                {
                    LowCodeNode input = subnetwork.GetCopyNodeFromCopyID(connection.InputNodeID);
                    LowCodeNode output = subnetwork.GetCopyNodeFromCopyID(connection.OutputNodeID);

                    if (input != null && output != null)
                    {
                        //根据copyID寻找端口
                        InputEndpoint inputPort = input.Inputs.Where(x => x.CopyFromID == connection.InputID).FirstOrDefault();

                        OutputEndpoint outputPort = output.Outputs.Where(x => x.CopyFromID == connection.OutputID).FirstOrDefault();

                        if (inputPort != null && outputPort != null)
                        {
                           Connection conn = new Connection(inputPort, outputPort, false);
                            subnetwork.AddConnection(conn);
                        }

                    }
                }
            }

            return node;
        }

    }
}
