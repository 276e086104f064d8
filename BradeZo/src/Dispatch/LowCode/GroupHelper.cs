/*
 * Moves a set of nodes into a new group node with its own subnetwork, and moves them back out
 * again. GroupFactory builds the group, its subnet, an entrance and an exit GroupIONode, and one
 * GroupIOBinding shared by all three. It then sorts the parent network's connections by which ends
 * touch the selection, and replaces each boundary connection with a pair: one link in the parent
 * ending at a group-node endpoint, and one in the subnet ending at the matching inlet or outlet.
 * UnGroupFactory reads those pairs back through the binding, deletes the binding and subnet, and
 * wires the inner endpoints straight to the outer ones in the parent network. Each method
 * registers or removes the subnet in Global.
 */
using BradeZo.Viewer.View;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BradeZo.Dispatch.LowCode {
    /// <summary>
    /// 组和解组的实用工具
    /// </summary>
    public class GroupHelper {

        #region 组合
        /// <summary>
        /// 组合节点
        /// </summary>
        /// <param name="nodesInput">要组合的节点</param>
        /// <param name="network">要组合的节点的父级网络</param>
        /// <returns></returns>
        public static GroupNode GroupFactory(IList<LowCodeNode> nodesInput, Network network) {
            GroupNode groupNode = new GroupNode();
            network.AddNode(groupNode);// 要先加到网络中连带初始化，才能往里加节点和连接（下方）
            var nodes = nodesInput.Where(x => x is not GroupIONode).ToList();// 因为入出口节点自动加到组中了，所以需要过滤掉，免得重复
            Network subnet;
            GroupIONode entranceNode, exitNode;
            Dictionary<InputEndpoint, InputEndpoint> linkedGroupNodeInputs;
            Dictionary<OutputEndpoint, OutputEndpoint> linkedGroupNodeOutputs;
            double averageTopmostY;
            GroupIOBinding groupIOBinding;
            List<Connection> inSelectedConnections, inOutSelectedConnections, outSelectedConnections;

            // When the input held only GroupIONode entries or nothing at all, the group node that
            // was already added is taken back out and null is returned.
            if (nodes == null || nodes.Count == 0) {
                network.RemoveNode(groupNode);
                return null;
            }

            // The subnet is marked non-root and points back to its group through
            // BelongGroupOrState before the two IO nodes are added to it.
            subnet = new Network();
            groupNode.Subnet = subnet;
            subnet.BelongGroupOrState = groupNode;
            subnet.IsRoot = false;

            entranceNode = new GroupIONode { IsExtrance = true };
            exitNode = new GroupIONode { IsExit = true };

            subnet.AddNode(entranceNode);
            subnet.AddNode(exitNode);

            groupNode.Subnet = subnet;

            Global.NetworksAdd(subnet);// 添加到全局子网

            linkedGroupNodeInputs = new Dictionary<InputEndpoint, InputEndpoint>();
            linkedGroupNodeOutputs = new Dictionary<OutputEndpoint, OutputEndpoint>();

            // 设置组的默认坐标为选中节点的平均坐标
            groupNode.Position = new Point(
                nodes.Average(n => n.Position.X) - 0, nodes.Average(n => n.Position.Y) - 0);
            // The group sits at the mean X and mean Y of the selection. The entrance and exit
            // share that mean Y and sit 300 left of the leftmost node and 180 right of the
            // rightmost. Example: nodes at (100, 0) and (500, 200) give the group (300, 100), the
            // entrance (-200, 100) and the exit (680, 100).
            averageTopmostY = nodes.Average(n => n.Position.Y);
            entranceNode.Position = new Point(nodes.Min(n => n.Position.X) - 100 - 200, averageTopmostY);
            exitNode.Position = new Point(nodes.Max(n => n.Position.X) + 100 + 80, averageTopmostY);

            // 指向关系
            groupNode.EntranceNode = entranceNode;
            groupNode.ExitNode = exitNode;

            // 绑定关系
            groupIOBinding = new GroupIOBinding(groupNode, groupNode.EntranceNode, groupNode.ExitNode);
            groupNode.IOBinding = groupIOBinding;
            entranceNode.IOBinding = groupIOBinding;
            exitNode.IOBinding = groupIOBinding;

            // Connections are split by whether Input.Parent and Output.Parent are selected. Both
            // selected makes an internal link, only the input side selected makes an incoming
            // boundary link, and only the output side selected makes an outgoing one. Connections
            // touching neither side stay as they are.
            inSelectedConnections = new List<Connection>();
            inOutSelectedConnections = new List<Connection>();
            outSelectedConnections = new List<Connection>();
            foreach (Connection connection in network.Connections) {
                bool inputSelected = nodes.Contains(connection.Input.Parent);
                bool outputSelected = nodes.Contains(connection.Output.Parent);

                if (inputSelected && outputSelected) {
                    inSelectedConnections.Add(connection);// 连接中的输入节点和输出节点都在选中节点中

                } else {
                    if (inputSelected) {
                        inOutSelectedConnections.Add(connection);// 连接中的输入节点在选中节点中
                    } else if (outputSelected) {
                        outSelectedConnections.Add(connection);// 连接中的输出节点在选中节点中
                    }
                }
            }
            // Keyed by the selected input endpoint, so an input fed by several outside connections
            // gets one group input, created from the output of the first such connection.
            foreach (Connection connection in inOutSelectedConnections) {// 输入侧不可变，输出侧可变
                if (!linkedGroupNodeInputs.ContainsKey(connection.Input)) {
                    linkedGroupNodeInputs[connection.Input] = groupIOBinding.AddNewGroupNodeInput(connection.Output); // 追加组节点的一个新传入端点（不会自动变化，仅当用户手动编辑连接时才变化）
                }
            }
            // Keyed by the selected output endpoint, so an output feeding several outside inputs
            // gets one group output, created from the first of those inputs.
            foreach (Connection connection in outSelectedConnections) {// 输入侧可变，输出侧不可变
                if (!linkedGroupNodeOutputs.ContainsKey(connection.Output)) {
                    linkedGroupNodeOutputs[connection.Output] = groupIOBinding.AddNewGroupNodeOutput(connection.Input); // 追加组节点的一个新传出端点（不会自动变化，仅当用户手动编辑连接时才变化）
                }
            }

            // All three connection sets and the selected nodes leave the parent before the nodes
            // join the subnet.
            network.RemoveConnections(inOutSelectedConnections);
            network.RemoveConnections(outSelectedConnections);
            network.RemoveConnections(inSelectedConnections);
            network.RemoveNodes(nodes);

            groupNode.Subnet.AddNodes(nodes);
            foreach (Connection connection in inSelectedConnections) {
                groupNode.Subnet.AddConnection(new Connection(connection.Input, connection.Output, false));
            }

            // Each incoming boundary link becomes two links. The outer one runs from the original
            // outside output to the group input. The inner one runs from the subnet inlet bound to
            // that group input to the original selected input.
            foreach (Connection inOutSelectedConnection in inOutSelectedConnections) {// 输入侧不可变，输出侧可变
                groupNode.Parent.AddConnection(new Connection(
                    linkedGroupNodeInputs[inOutSelectedConnection.Input],
                    inOutSelectedConnection.Output,// inOutSelectedConnection不能动，可能多个连接共用一个输出端点
                    false));
                groupNode.Subnet.AddConnection(new Connection(
                    inOutSelectedConnection.Input,
                    groupIOBinding.GetSubnetInlet(linkedGroupNodeInputs[inOutSelectedConnection.Input]),
                    false));
            }
            // This mirrors the loop above: the outside input is linked to the group output, and
            // inside the subnet the selected output is linked to the outlet bound to that group
            // output.
            foreach (Connection outSelectedConnection in outSelectedConnections) {// 输入侧可变，输出侧不可变
                groupNode.Parent.AddConnection(new Connection(
                    outSelectedConnection.Input,// outSelectedConnection不能动，可能多个连接共用一个输入端点
                    linkedGroupNodeOutputs[outSelectedConnection.Output],
                    false));
                groupNode.Subnet.AddConnection(new Connection(
                    groupIOBinding.GetSubnetOutlet(linkedGroupNodeOutputs[outSelectedConnection.Output]),
                    outSelectedConnection.Output,
                    false));
            }
            // The group's endpoint display is refreshed only after every boundary endpoint and
            // link exists.
            groupNode?.NodeView.RefreshIOView();
            return groupNode;
        }
        #endregion

        #region 解组
        /// <summary>
        /// The binding and the subnet must still be intact here, because every boundary lookup
        /// below runs before groupIOBinding.Delete().
        /// </summary>
        public static void UnGroupFactory(GroupNode group, Network network) {
            Network parentNetwork = group.Parent;// 即参数 network，组合节点所在的网络
            Network subnetwork = group.Subnet;// 组内的网络
            GroupIOBinding groupIOBinding = group.IOBinding;

            // Each tuple pairs one inner endpoint with all outer endpoints linked to its bound
            // group endpoint. parentConnection holds the subnet links between ordinary nodes.
            List<System.Tuple<OutputEndpoint, InputEndpoint[]>> groupWithMultipleInputData = new List<System.Tuple<OutputEndpoint, InputEndpoint[]>>();
            List<System.Tuple<InputEndpoint, OutputEndpoint[]>> groupWithMultipleOutputData = new List<System.Tuple<InputEndpoint, OutputEndpoint[]>>();
            List<Connection> parentConnection = new List<Connection>();
            // 搜集子网的数据
            foreach (Connection connection in subnetwork.Connections) {
                // The inner link's input is an endpoint on an IO node, so the group output bound
                // to it is looked up and the inputs of all its outer connections are collected.
                // Example: inner output O feeds an outlet bound to group output G, and G links to
                // outside inputs A and B, so (O, [A, B]) is recorded. If G has no outer
                // connections, nothing is recorded and that boundary link is lost.
                if (connection.Input.Parent == groupIOBinding.EntranceNode || connection.Input.Parent == groupIOBinding.ExitNode) {// 用户从组开始连线，实际进入的是子网入口副本节点或子网出口副本节点，连接指向组的副本节点并不指向组
                    InputEndpoint[] combineInputs = groupIOBinding.GetGroupNodeOutput(connection.Input).Connections.Select(c => c.Input).ToArray();// 组的绑定的副本节点不依赖于子网节点存在的，即使子网节点没连接，也会有副本节点，如果是从两个节点出发，指向相同的输入节点，那么副本节点只会有一个，因此需要获取端点副本节点的所有连接
                    if (combineInputs.Length != 0) {
                        groupWithMultipleInputData.Add(System.Tuple.Create(connection.Output, combineInputs));// 情况1：编辑组节点的外部输入连线并没有反应到原 实际 输入端口子网临时节点上（这是内置的，因此只能另行记录下来事后修改边界连线，再删除组、子网和组绑定对象，无法保存这些内容）
                    }

                } else if (connection.Output.Parent == groupIOBinding.EntranceNode || connection.Output.Parent == groupIOBinding.ExitNode) {// 用户从组结束连线，实际进入的是子网入口副本节点或子网出口副本节点，连接指向组的副本节点并不指向组
                    // This handles the inward side the same way: the inner input is paired with
                    // every outside output linked to its bound group input, or dropped if there
                    // are none.
                    OutputEndpoint[] combineOutputs = groupIOBinding.GetGroupNodeInput(connection.Output).Connections.Select(c => c.Output).ToArray();
                    if (combineOutputs.Length != 0) {
                        groupWithMultipleOutputData.Add(System.Tuple.Create(connection.Input, combineOutputs));// 情况2：编辑组节点的一侧外部连线的目标时，临时节点虽然存在连线，但是实际上没用。实际进入的是应有的连线
                    }

                } else {
                    parentConnection.Add(connection);// 即内部连线
                }
            }

            // 使节点默认不会被折叠，避免坐标计算错误
            var nodes = subnetwork.Nodes.Where(node => node != groupIOBinding.EntranceNode && node != groupIOBinding.ExitNode).ToArray();
            // The IO nodes are excluded here. Each remaining node's Collapsed, Freeze and
            // ShowExpert values are saved before being overridden.
            Dictionary<LowCodeNode, bool> stateManualFold = new Dictionary<LowCodeNode, bool>();
            Dictionary<LowCodeNode, bool> stateManualFreeze = new Dictionary<LowCodeNode, bool>();
            Dictionary<LowCodeNode, bool> stateManualShowExpert = new Dictionary<LowCodeNode, bool>();
            foreach (LowCodeNode node in nodes) {
                stateManualFold.Add(node, node.Collapsed);
                stateManualFreeze.Add(node, node.Freeze);
                stateManualShowExpert.Add(node, node.ShowExpert);

                node.Collapsed = false;
                node.Freeze = false;
                node.ShowExpert = true;
            }

            // 计算子网中的节点偏移值，使其还会原来的位置
            double minLeft = nodes.Min(n => n.Position.X),// 计算视为有重叠的情况下的节点坐标
                   minTop = nodes.Min(n => n.Position.Y),
                   maxRight = nodes.Max(n => n.Position.X),
                   maxBottom = nodes.Max(n => n.Position.Y),
                   offsetX = minLeft + (maxRight - minLeft) / 2,
                   offsetY = minTop + (maxBottom - minTop) / 2;
            // The offset is the centre of the bounding box of the node positions. Example: X from
            // 100 to 500 and Y from 0 to 200 give (300, 100); with the group at (1000, 400), a
            // node at (100, 0) moves to (800, 300).
            Vector localCoordinatesOffset = new Vector() {
                X = offsetX,
                Y = offsetY
            };

            // 还原时删除用于显示的物件
            groupIOBinding.Delete();
            // The nodes are cleared out of the subnet before AddNodes places them in the parent
            // network below.
            subnetwork.ClearConnections();
            subnetwork.ClearNodes();

            Global.NetworksRemove(subnetwork);// 移除全局子网

            // 记录组的坐标
            Vector groupViewRect = new Vector() {
                X = group.Position.X,
                Y = group.Position.Y
            };

            // 还原数据
            parentNetwork.RemoveNode(group);
            // This uses the group position copied before the group was removed. Every node shifts
            // by the same vector, so their layout relative to each other is kept.
            foreach (LowCodeNode node in nodes) {
                node.Position = node.Position - localCoordinatesOffset + groupViewRect;// 先偏移到 (0, 0) 再偏移到组的坐标，计算方法完全等于上方计算 offset 位置的减法
            }

            // The internal links are rebuilt as new Connection objects between the same endpoints,
            // now in the parent network.
            parentNetwork.AddNodes(nodes);
            foreach (Connection connection in parentConnection) {// 内部连线
                parentNetwork.AddConnection(new Connection(connection.Input, connection.Output, false));
            }
            // Each recorded inner output is linked directly to every outside input its group
            // output led to, so (O, [A, B]) yields O to A and O to B.
            foreach (var tuple in groupWithMultipleInputData) {
                OutputEndpoint output = tuple.Item1;
                InputEndpoint[] inputs = tuple.Item2;
                var outConnections = inputs.Select(input => new Connection(input, output, false));
                foreach (Connection connection in outConnections) parentNetwork.AddConnection(connection);
            }
            // In the same way, each recorded inner input gets one link from every outside output
            // that fed its group input.
            foreach (var tuple in groupWithMultipleOutputData) {
                OutputEndpoint[] outputs = tuple.Item2;
                InputEndpoint input = tuple.Item1;
                var inputConnections = outputs.Select(output => new Connection(input, output, false));
                foreach (Connection connection in inputConnections) parentNetwork.AddConnection(connection);
            }

            // The saved display states are written back only after the positions and connections
            // are in place.
            foreach (LowCodeNode node in nodes) {
                node.Collapsed = stateManualFold[node];
                node.Freeze = stateManualFreeze[node];
                node.ShowExpert = stateManualShowExpert[node];
            }
        }
        #endregion
    }
}
