/*
 * Keeps a state machine node's ports paired with ports on an entrance node and an exit node. The
 * three-argument constructor subscribes to the state machine's Inputs and Outputs collections.
 * Each input added there gets a new output on EntranceNode, and each added output gets a new input
 * on ExitNode. Values and names are bound between each pair, and the pair is recorded in one
 * output-to-input dictionary. Remove, Reset, Delete and Dispose undo those bindings and
 * subscriptions. The Add methods create ports from an outside endpoint and return their subnet
 * counterparts, the getters look pairs up in either direction, and Serialize writes every pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace BradeZo.Dispatch.LowCode
{
    /// <summary>
    /// The mapping holds two kinds of pairs: state machine output to exit-node input, and
    /// entrance-node output to state machine input. Lookups by output use the dictionary key
    /// directly; lookups by input scan every pair.
    /// </summary>
    public class StateIOBinding
    {
        ///<summary>特殊节点</summary>
        public Nodes.Logic.StateMachineNode StateMachine { get; set; }

        ///<summary>和此状态通过输入端口联系的输出端口程序类型视为状态的入口类型</summary>
        public StateIONode EntranceNode { get; set; }

        ///<summary>和此状态通过输入端口联系的输出端口程序类型视为状态的出口类型</summary>
        public StateIONode ExitNode { get; set; }

        ///<summary>特殊节点所属超网</summary>
        public Network SuperNetwork => this.StateMachine.Parent;

        ///<summary>特殊节点子网</summary>
        public Network Subnet => this.ExitNode?.Parent;

        /// <summary>输出和对应输入的映射</summary>
        private readonly IDictionary<OutputEndpoint, InputEndpoint> _outputInputMapping = new Dictionary<OutputEndpoint, InputEndpoint>();

        /// <summary>
        /// Leaves StateMachine, EntranceNode and ExitNode null and attaches no handlers, so none of
        /// the collection syncing happens for an instance built this way.
        /// </summary>
        public StateIOBinding() 
        {
        }
        /// <summary>
        /// Writes one JSON object per mapping pair under "Mapping", in dictionary enumeration
        /// order. Each endpoint is identified by its parent node's ID plus its own name, so a pair
        /// is four values.
        /// </summary>
        public JObject Serialize()
        {
            var jsonObj = new JObject();
            var MappingListJson = new JArray();
            foreach (var pair in this._outputInputMapping)
            {
                var output = pair.Key;
                var input = pair.Value;

                var obj_endpoint = new JObject();
                obj_endpoint.Add(new JProperty("OutputID",output.Parent.ID));
                obj_endpoint.Add(new JProperty("InputID",input.Parent.ID));
                obj_endpoint.Add(new JProperty("OutputName",output.Name));
                obj_endpoint.Add(new JProperty("InputName",input.Name));
                
                MappingListJson.Add(obj_endpoint);
            }
            jsonObj.Add(new JProperty("Mapping",MappingListJson));
            return jsonObj;
        }

        /// <summary>
        /// Only this constructor subscribes to the collection events; Dispose or Delete must be
        /// called to detach them, or the state machine keeps this binding alive and keeps notifying
        /// it.
        /// </summary>
        public StateIOBinding(Nodes.Logic.StateMachineNode _state,StateIONode _entranceNode,StateIONode _exitNode)
        {
            this.StateMachine = _state;
            this.EntranceNode = _entranceNode;
            this.ExitNode = _exitNode;
            this.StateMachine.Inputs.CollectionChanged += Inputs_CollectionChanged;
            this.StateMachine.Outputs.CollectionChanged += Outputs_CollectionChanged;
        }

        private void Outputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An output added to the state machine gets a matching input on the exit node. Data
            // reaching that exit input is then forwarded out of the state machine output.
            if (e.Action == NotifyCollectionChangedAction.Add)//将自身的输出加入至超网络
            {
                foreach (var output in e.NewItems)
                {
                    //生成新的输入
                    var outputAdded = output as OutputEndpoint;
                    // The dynamic cast lets the runtime pick CreateCompatibleInput<T> from the
                    // output's actual ValueNodeOutput<T> type. Any other OutputEndpoint type fails
                    // at runtime binding. Default haveEditor is used, so the new input is a bool?
                    // port with an editor.
                    InputEndpoint newInput = CreateCompatibleInput((dynamic)outputAdded);//绑定新节点的名称变化
                    // Binds the new input's Name onto the added output's Name, so renaming the
                    // exit-side port renames the state machine port.
                    newInput.WhenAnyValue(m => m.Name)?.BindTo(outputAdded, vm => vm.Name);
                    BindOutputToInput(outputAdded, newInput);//绑定两个端口
                    // The pair is recorded before the input joins the exit node, so the mapping
                    // already holds it when the node sees the new input.
                    this.ExitNode.InputsAdd(newInput);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var output in e.OldItems)
                {
                    // The indexer throws KeyNotFoundException if the removed output was never
                    // mapped. All three possible bindings between the pair are cleared before the
                    // mapping entry goes.
                    this._outputInputMapping[output as OutputEndpoint].WhenAnyValue("Value")?.ClearBindTo(output, "Value");
                    this._outputInputMapping[output as OutputEndpoint].WhenAnyValue("Name")?.ClearBindTo(output, "Name");
                    output.WhenAnyValue("Name")?.ClearBindTo(this._outputInputMapping[output as OutputEndpoint], "Name");//解绑名称
                    this._outputInputMapping.Remove(output as OutputEndpoint);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset walks whatever outputs the sender collection still holds and unbinds each
                // one through its mapped input.
                ObservableCollection<OutputEndpoint> outputCollection = sender as ObservableCollection<OutputEndpoint>;
                foreach (var output in outputCollection)
                {
                    InputEndpoint input = this._outputInputMapping[output];
                    input.WhenAnyValue("Value")?.ClearBindTo(output, "Value");
                    input.WhenAnyValue("Name")?.ClearBindTo(output, "Name");
                    output.WhenAnyValue("Name")?.ClearBindTo(input, "Name");//解绑名称
                    this._outputInputMapping.Remove(output);
                }
            }
        }

        private void Inputs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An input added to the state machine gets a matching output on the entrance node,
            // from which the subnet reads the value arriving at the state machine.
            if (e.Action == NotifyCollectionChangedAction.Add)//将自身的输入加入至超网络
            {
                foreach (var input in e.NewItems)
                {
                    //生成输出
                    var inputAdded = input as InputEndpoint;
                    // Same runtime overload selection as for outputs; a non-ValueNodeInput<T>
                    // endpoint fails here.
                    OutputEndpoint newOutput = CreateCompatibleOutput((dynamic)inputAdded);

                    //绑定新节点的名称变化
                    newOutput.WhenAnyValue(m => m.Name)?.BindTo(inputAdded, vm => vm.Name);
                    
                    BindOutputToInput(newOutput, inputAdded);
                    // Mapping is recorded before the output joins EntranceNode, so GetSubnetInlet
                    // can find it right after InputsAdd returns.
                    this.EntranceNode.OutputsAdd(newOutput);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var input in e.OldItems)
                {
                    // Inputs are mapping values, so the pair is found by a linear scan; First
                    // throws InvalidOperationException when no pair holds this input.
                    KeyValuePair<OutputEndpoint, InputEndpoint> pair = _outputInputMapping.First(kvp => kvp.Value == (input as InputEndpoint));
                    input.WhenAnyValue("Value")?.ClearBindTo(pair.Key, "Value");
                    input.WhenAnyValue("Name")?.ClearBindTo(pair.Key, "Name");
                    pair.Key.WhenAnyValue("Name")?.ClearBindTo(input, "Name"); //解绑名称
                    // Removing a KeyValuePair goes through ICollection<KeyValuePair>, which
                    // removes the entry only when both key and value match.
                    this._outputInputMapping.Remove(_outputInputMapping.First(kvp => kvp.Value == (input as InputEndpoint)));
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Same unbinding as the Remove branch, but over the inputs still in the sender
                // collection.
                ObservableCollection<InputEndpoint> inputCollection = sender as ObservableCollection<InputEndpoint>;
                foreach (var input in inputCollection)
                {
                    KeyValuePair<OutputEndpoint, InputEndpoint> pair = _outputInputMapping.First(kvp => kvp.Value == input);
                    pair.Value.WhenAnyValue("Value")?.ClearBindTo(pair.Key, "Value");
                    pair.Value.WhenAnyValue("Name")?.ClearBindTo(pair.Key, "Name");
                    pair.Key.WhenAnyValue("Name")?.ClearBindTo(pair.Value, "Name"); //解绑名称
                    this._outputInputMapping.Remove(_outputInputMapping.First(kvp => kvp.Value == input));
                }
            }
        }

        /// <summary>
        /// Binds the input's Value onto the output's Value, so setting the input pushes the value
        /// to its paired output. Dictionary.Add throws ArgumentException if this output is already
        /// mapped. Subclasses overriding this must still record the pair, since every lookup and
        /// removal depends on it.
        /// </summary>
        protected virtual void BindOutputToInput(OutputEndpoint output, InputEndpoint input)
        {
            input.WhenAnyValue("Value")?.BindTo(output, "Value"); //设置当更新输入的值时输出的值也会被同时更新的单绑定
            this._outputInputMapping.Add(output, input);
        }
        /// <summary>
        /// Only detaches the handlers; existing bindings and mapping entries stay in place.
        /// </summary>
        public void Dispose()
        {
            StateMachine.Inputs.CollectionChanged -= Inputs_CollectionChanged;
            StateMachine.Outputs.CollectionChanged -= Outputs_CollectionChanged;
        }

        /// <summary>
        /// Unbinds every state machine port first, then clears the ports, then detaches the
        /// handlers. Every current port must be in the mapping, or First or the indexer throws
        /// partway through.
        /// </summary>
        public void Delete()
        {
            //清除输入用的绑定
            foreach (var input in StateMachine.Inputs)
            {
                KeyValuePair<OutputEndpoint, InputEndpoint> pair = _outputInputMapping.First(kvp => kvp.Value == input);
                pair.Value.WhenAnyValue("Value")?.ClearBindTo(pair.Key, "Value");
                pair.Value.WhenAnyValue("Name")?.ClearBindTo(pair.Key, "Name");
                pair.Key.WhenAnyValue("Name")?.ClearBindTo(pair.Value, "Name"); //解绑名称
                this._outputInputMapping.Remove(_outputInputMapping.First(kvp => kvp.Value == input));
            }
            //清除输出用的绑定
            foreach (var output in StateMachine.Outputs)
            {
                InputEndpoint input = this._outputInputMapping[output];
                input.WhenAnyValue("Value")?.ClearBindTo(output, "Value");
                input.WhenAnyValue("Name")?.ClearBindTo(output, "Name");
                output.WhenAnyValue("Name")?.ClearBindTo(input, "Name");//解绑名称
                this._outputInputMapping.Remove(output);
            }
            //清除输入输出端口
            StateMachine.OutputsClear();
            StateMachine.InputsClear();

            //清除绑定
            StateMachine.Inputs.CollectionChanged -= Inputs_CollectionChanged;
            StateMachine.Outputs.CollectionChanged -= Outputs_CollectionChanged;
        }

        /// <summary>
        /// 从状态机节点的输出点击连接输出端口
        /// </summary>
        /// <returns></returns>
        public InputEndpoint AddNewStateNodeFromOutputConnection(OutputEndpoint outputOutside,bool haveEditor = true)
        {
            // Creates a state machine input typed to match the outside output; haveEditor decides
            // between a bool? port with an editor and a StateType port without one.
            InputEndpoint inputIntroduced = this.CreateCompatibleInput((dynamic)outputOutside,haveEditor);
            this.StateMachine.InputsAdd(inputIntroduced);
            // SortIndex becomes one more than the largest index on the state machine's inputs,
            // including this newly added one. For example, existing indices 0, 1 and 2 give 3.
            // With no inputs DefaultIfEmpty(-1) yields 0.
            inputIntroduced.SortIndex = this.StateMachine.Inputs.Select(i => i.SortIndex)
                                                                .DefaultIfEmpty(-1)
                                                                .Max() + 1;
            return inputIntroduced;
        }
        /// <summary>
        /// 从状态机节点的输入点击连接输入端口
        /// </summary>
        /// <returns></returns>
        public OutputEndpoint AddNewStateNodeFromInputConnection(InputEndpoint inputOutside,bool haveEditor = true)
        {
            // Mirror of the input case: a compatible output is added to the state machine and
            // given the next SortIndex on its outputs.
            OutputEndpoint outputIntroduced = this.CreateCompatibleOutput((dynamic)inputOutside,haveEditor);
            this.StateMachine.OutputsAdd(outputIntroduced);
            outputIntroduced.SortIndex = this.StateMachine.Outputs.Select(o => o.SortIndex)
                                                                  .DefaultIfEmpty(-1)
                                                                  .Max() + 1;
            return outputIntroduced;
        }
        /// <summary>
        /// 分割的子网络添加输出到输出的连接入口
        /// </summary>
        /// <param name="inputOutside"></param>
        /// <returns>子网络的入口</returns>
        public OutputEndpoint AddNewSubnetEntrance(InputEndpoint inputOutside, bool haveEditor = true)
        {
            // Builds a stand-alone output matching inputOutside, then adds a state machine input
            // matching that output. The Inputs handler pairs that input with a new entrance
            // output, which GetSubnetInlet returns.
            var cloneOfOutputOutside = this.CreateCompatibleOutput((dynamic)inputOutside, haveEditor);
            InputEndpoint outlet = this.AddNewStateNodeFromOutputConnection(cloneOfOutputOutside,haveEditor);
            return GetSubnetInlet(outlet);
        }
        /// <summary>
        /// 子网络添加输入到输入的连接出口
        /// </summary>
        /// <param name="outputOutside"></param>
        /// <returns>子网络的出口</returns>
        public InputEndpoint AddNewSubnetExit(OutputEndpoint outputOutside, bool haveEditor = true)
        {
            // Builds a stand-alone input matching outputOutside, then adds a state machine output
            // matching it. The Outputs handler pairs that output with a new exit input, which
            // GetSubnetOutlet returns.
            var cloneOfInputOutside = this.CreateCompatibleInput((dynamic)outputOutside, haveEditor);
            OutputEndpoint entrance = this.AddNewStateNodeFromInputConnection(cloneOfInputOutside,haveEditor);
            return GetSubnetOutlet(entrance);
        }

        /// <summary>
        /// 创建一个类型匹配的状态机节点输出
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public OutputEndpoint CreateCompatibleOutput<T>(ValueNodeInput<T> input, bool haveEditor = true)
        {
            // T only selects this overload for the runtime type; the new output's value type comes
            // from haveEditor alone. Outputs allow one connection.
            if (haveEditor)
            {
                // Inside this branch haveEditor is always true, so the editor is always created
                // and points back to this binding.
                return new ValueNodeOutput<bool?>()
                {
                    Name = input.Name,
                    Editor = haveEditor == true ? new Editor.StateEndpointEditorVM() { IOBinding = this } : null,
                    ConnectionLimit = 1
                };
            }
            else
            {
                return new ValueNodeOutput<Nodes.Logic.StateMachineNode.StateType>()
                {
                    Name = input.Name,
                    Editor = null,
                    ConnectionLimit = 1,
                    HiddenPreview = true,
                };
            }
        }

        /// <summary>
        /// 创建一个类型匹配的状态机节点输入
        /// </summary>
        /// <param name="output"></param>
        /// <returns></returns>
        public InputEndpoint CreateCompatibleInput<T>(ValueNodeOutput<T> output, bool haveEditor = true)
        {
            // Same choice as CreateCompatibleOutput, but inputs allow up to 256 connections.
            if (haveEditor)
            {
                return new ValueNodeInput<bool?>()
                {
                    Name = output.Name,
                    Editor = haveEditor == true ? new Editor.StateEndpointEditorVM() { IOBinding = this } : null,
                    ConnectionLimit = 256
                };
            }
            else
            {
                return new ValueNodeInput<Nodes.Logic.StateMachineNode.StateType>()
                {
                    Name = output.Name,
                    Editor = null,
                    ConnectionLimit = 256,
                    HiddenPreview = true,
                };
            }
        }

        #region getter and setter
        /// <summary>
        /// 获取状态机节点的对应输入，通过入口的输出
        /// </summary>
        /// <param name="entranceOutput"></param>
        /// <returns></returns>
        public InputEndpoint GetStateNodeInput(OutputEndpoint entranceOutput)
        {
            // Key lookup: throws KeyNotFoundException if entranceOutput is not a mapped output.
            return this._outputInputMapping[entranceOutput];
        }

        /// <summary>
        /// 获取子网的入口，通过入口的输入
        /// </summary>
        /// <param name="entranceInput"></param>
        /// <returns></returns>
        public OutputEndpoint GetSubnetInlet(InputEndpoint entranceInput)//输入的类型是此子网的入口
        {
            // Reverse lookup over all pairs; Single throws InvalidOperationException if no pair,
            // or more than one, holds this input.
            return this._outputInputMapping.Single(p => p.Value == entranceInput).Key;
        }

        /// <summary>
        /// 获取子网的出口，通过节点的输出
        /// </summary>
        /// <param name="exitOutput"></param>
        /// <returns></returns>
        public InputEndpoint GetSubnetOutlet(OutputEndpoint exitOutput)//输出的类型是此子网的出口
        {
            // Same key lookup as GetStateNodeInput, used from the state machine output side.
            return this._outputInputMapping[exitOutput];
        }

        /// <summary>
        /// 获取状态机节点的对应输出，通过出口的输入
        /// </summary>
        /// <param name="exitInput"></param>
        /// <returns></returns>
        public OutputEndpoint GetStateNodeOutput(InputEndpoint exitInput)
        {
            // Same reverse scan as GetSubnetInlet, used from the exit input side.
            return this._outputInputMapping.Single(p => p.Value == exitInput).Key;
        }
        #endregion
    }
}
