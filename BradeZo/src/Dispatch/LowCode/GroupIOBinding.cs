using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// Pairs each endpoint of a group node with its copy on the group's entrance or exit node. As
    /// in StateIOBinding the key is always an output and the value an input: a group input pairs
    /// with an entrance output, and a group output with an exit input. Values flow from the input
    /// of each pair to its output, and the copy's name drives the group endpoint's name.
    /// </summary>
    public class GroupIOBinding
    {
        ///<summary>组节点</summary>
        public GroupNode GroupNode { get; set; }

        ///<summary>子网入口节点</summary>
        public GroupIONode EntranceNode { get; set; }

        ///<summary>子网出口节点</summary>
        public GroupIONode ExitNode { get; set; }

        ///<summary>组节点所属超网</summary>
        public Network SuperNetwork => this.GroupNode.Parent;

        ///<summary>组节点子网</summary>
        public Network Subnet => this.GroupNode.Subnet ?? this.ExitNode?.Parent;

        /// <summary>输出和对应输入的映射</summary>
        private readonly IDictionary<OutputEndpoint, InputEndpoint> _outputInputMapping = new Dictionary<OutputEndpoint, InputEndpoint>();

        public GroupIOBinding(GroupNode _group, GroupIONode _entranceNode, GroupIONode _exitNode)
        {
            this.GroupNode = _group;
            this.EntranceNode = _entranceNode;
            this.ExitNode = _exitNode;
            // Every port added to the group later gets its paired subnet port here.
            this.GroupNode.Inputs.CollectionChanged += Inputs_CollectionChanged;
            this.GroupNode.Outputs.CollectionChanged += Outputs_CollectionChanged;
        }

        public JObject Serialize()
        {
            var jsonObj = new JObject();
            var MappingListJson = new JArray();
            foreach (var pair in this._outputInputMapping)
            {
                var obj_endpoint = new JObject();
                obj_endpoint.Add(new JProperty("OutputID", pair.Key.Parent.ID));
                obj_endpoint.Add(new JProperty("InputID", pair.Value.Parent.ID));
                obj_endpoint.Add(new JProperty("OutputName", pair.Key.Name));
                obj_endpoint.Add(new JProperty("InputName", pair.Value.Name));
                MappingListJson.Add(obj_endpoint);
            }
            jsonObj.Add(new JProperty("Mapping", MappingListJson));
            return jsonObj;
        }

        private void Outputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)//组的新输出在出口节点得到对应输入
            {
                foreach (var output in e.NewItems)
                {
                    var outputAdded = output as OutputEndpoint;
                    // dynamic picks the generic overload for the runtime ValueNodeOutput<T>. An
                    // output of any other type fails at runtime.
                    InputEndpoint newInput = CreateCompatibleInput((dynamic)outputAdded);
                    // The name flows from the exit input to the group output, so renaming the exit
                    // input renames the group output.
                    newInput.WhenAnyValue(m => m.Name)?.BindTo(outputAdded, vm => vm.Name);
                    BindOutputToInput(outputAdded, newInput);
                    this.ExitNode.InputsAdd(newInput);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var output in e.OldItems)
                    Unbind(output as OutputEndpoint);
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
                UnbindDetached();
        }

        private void Inputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)//组的新输入在入口节点得到对应输出
            {
                foreach (var input in e.NewItems)
                {
                    var inputAdded = input as InputEndpoint;
                    OutputEndpoint newOutput = CreateCompatibleOutput((dynamic)inputAdded);
                    newOutput.WhenAnyValue(m => m.Name)?.BindTo(inputAdded, vm => vm.Name);
                    BindOutputToInput(newOutput, inputAdded);
                    this.EntranceNode.OutputsAdd(newOutput);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var input in e.OldItems)
                {
                    // Group inputs are dictionary values, so the pair is found by scanning.
                    var pair = _outputInputMapping.FirstOrDefault(kvp => kvp.Value == input);
                    if (pair.Key != null) Unbind(pair.Key);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
                UnbindDetached();
        }

        protected virtual void BindOutputToInput(OutputEndpoint output, InputEndpoint input)
        {
            input.WhenAnyValue("Value")?.BindTo(output, "Value"); //输入的值更新时输出的值同时更新
            // Dictionary.Add throws if this output is already paired.
            this._outputInputMapping.Add(output, input);
        }

        /// <summary>
        /// Drops the value and name bindings of one pair and its mapping entry.
        /// </summary>
        private void Unbind(OutputEndpoint output)
        {
            // An output with no pair is ignored.
            if (output == null || !_outputInputMapping.TryGetValue(output, out var input)) return;
            input.WhenAnyValue("Value")?.ClearBindTo(output, "Value");
            // Name bindings are cleared in both directions, which covers whichever direction the
            // pair was set up with.
            input.WhenAnyValue("Name")?.ClearBindTo(output, "Name");
            output.WhenAnyValue("Name")?.ClearBindTo(input, "Name");//解绑名称
            _outputInputMapping.Remove(output);
        }

        /// <summary>
        /// After a clear, drops the pairs whose group endpoint (the output of a group-output pair,
        /// the input of a group-input pair) has left the group.
        /// </summary>
        private void UnbindDetached()
        {
            // ToList takes a snapshot, because Unbind removes entries from the dictionary being
            // filtered.
            foreach (var output in _outputInputMapping.Where(kvp => !GroupNode.Outputs.Contains(kvp.Key) && !GroupNode.Inputs.Contains(kvp.Value)).Select(kvp => kvp.Key).ToList())
                Unbind(output);
        }

        public void Delete()
        {
            // Unbinding and unsubscribing come before the clears, so the clears no longer reach
            // the Reset handling.
            foreach (var output in _outputInputMapping.Keys.ToList())
                Unbind(output);
            GroupNode.Inputs.CollectionChanged -= Inputs_CollectionChanged;
            GroupNode.Outputs.CollectionChanged -= Outputs_CollectionChanged;
            GroupNode.OutputsClear();
            GroupNode.InputsClear();
        }

        /// <summary>
        /// 从外部输出连接时，给组节点追加一个输入
        /// </summary>
        public InputEndpoint AddNewGroupNodeInput(OutputEndpoint outputOutside)
        {
            InputEndpoint inputIntroduced = this.CreateCompatibleInput((dynamic)outputOutside);
            inputIntroduced.HiddenWhenConnect = false;
            // Adding raises Inputs_CollectionChanged, which creates the entrance output and the
            // pair. GetSubnetInlet relies on that.
            this.GroupNode.InputsAdd(inputIntroduced);
            // The new input is already in Inputs, so its own SortIndex counts in the maximum. With
            // existing 0 and 1 and a new input at 0, it gets 2.
            inputIntroduced.SortIndex = this.GroupNode.Inputs.Select(i => i.SortIndex).DefaultIfEmpty(-1).Max() + 1;
            return inputIntroduced;
        }

        /// <summary>
        /// 从外部输入连接时，给组节点追加一个输出
        /// </summary>
        public OutputEndpoint AddNewGroupNodeOutput(InputEndpoint inputOutside)
        {
            OutputEndpoint outputIntroduced = this.CreateCompatibleOutput((dynamic)inputOutside);
            // Adding raises Outputs_CollectionChanged, which creates the exit input and the pair
            // that GetSubnetOutlet reads.
            this.GroupNode.OutputsAdd(outputIntroduced);
            outputIntroduced.SortIndex = this.GroupNode.Outputs.Select(o => o.SortIndex).DefaultIfEmpty(-1).Max() + 1;
            return outputIntroduced;
        }

        /// <summary>
        /// 子网内的输入连到入口时，追加组输入并返回入口上对应的输出
        /// </summary>
        public OutputEndpoint AddNewSubnetEntrance(InputEndpoint inputInside)
        {
            // The clone only supplies the type and name for the group input and is attached to no
            // node.
            var cloneOfInputInside = this.CreateCompatibleOutput((dynamic)inputInside);
            InputEndpoint groupInput = this.AddNewGroupNodeInput(cloneOfInputInside);
            return GetSubnetInlet(groupInput);
        }

        /// <summary>
        /// 子网内的输出连到出口时，追加组输出并返回出口上对应的输入
        /// </summary>
        public InputEndpoint AddNewSubnetExit(OutputEndpoint outputInside)
        {
            var cloneOfOutputInside = this.CreateCompatibleInput((dynamic)outputInside);
            OutputEndpoint groupOutput = this.AddNewGroupNodeOutput(cloneOfOutputInside);
            return GetSubnetOutlet(groupOutput);
        }

        public OutputEndpoint CreateCompatibleOutput<T>(ValueNodeInput<T> input)
        {
            return new ValueNodeOutput<T>() { Name = input.Name, Editor = new Editor.GroupEndpointEditorVM() { IOBinding = this } };
        }

        public OutputEndpoint CreateCompatibleOutput<T>(ValueNodeInputList<T> input)
        {
            // A list input pairs with a single-value output of its element type T.
            return new ValueNodeOutput<T>() { Name = input.Name, Editor = new Editor.GroupEndpointEditorVM() { IOBinding = this } };
        }

        public InputEndpoint CreateCompatibleInput<T>(ValueNodeOutput<T> output)
        {
            return new ValueNodeInput<T>() { Name = output.Name, Editor = new Editor.GroupEndpointEditorVM() { IOBinding = this } };
        }

        #region getter and setter
        /// <summary>
        /// 通过入口的输出获取组节点的对应输入
        /// </summary>
        public InputEndpoint GetGroupNodeInput(OutputEndpoint entranceOutput)
        {
            // The indexer throws if the entrance output has no pair.
            return this._outputInputMapping[entranceOutput];
        }

        /// <summary>
        /// 通过组节点的输入获取子网入口上的输出
        /// </summary>
        public OutputEndpoint GetSubnetInlet(InputEndpoint groupInput)
        {
            // Single throws unless exactly one pair holds this input.
            return this._outputInputMapping.Single(p => p.Value == groupInput).Key;
        }

        /// <summary>
        /// 通过组节点的输出获取子网出口上的输入
        /// </summary>
        public InputEndpoint GetSubnetOutlet(OutputEndpoint groupOutput)
        {
            return this._outputInputMapping[groupOutput];
        }

        /// <summary>
        /// 通过出口的输入获取组节点的对应输出
        /// </summary>
        public OutputEndpoint GetGroupNodeOutput(InputEndpoint exitInput)
        {
            return this._outputInputMapping.Single(p => p.Value == exitInput).Key;
        }
        #endregion
    }
}
