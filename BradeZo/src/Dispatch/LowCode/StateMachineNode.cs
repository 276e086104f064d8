/*
 * Groups state-machine nodes into a collection that records which node is the main entry state and
 * which is currently active, and defines a pin node that marks where a state is entered or left.
 * The collection guards its States list with one lock and ActiveItem with a second, and every
 * method that takes both takes lockStates first. Start and Run disable the non-main states and
 * fire the main state's trigger input by writing a false StateType and then a true one. Next
 * follows an output's connections to the first connected state node, suspends every other state
 * and activates that node through SwitchActive. StateIONode writes its pin names and entry/exit
 * flags to JSON, and when deserialized it restores its parent, position, ID and flags.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BradeZo.Dispatch.LowCode.Nodes.Logic;
using static BradeZo.Dispatch.LowCode.Nodes.Logic.StateMachineNode;
using BradeZo.Model;

namespace BradeZo.Dispatch.LowCode
{
    public class StateMachineCollection
    {
        public string Name { get; set; }

        /// <summary>
        /// Reads under lockStates so the count is taken between, not during, concurrent adds and
        /// removes.
        /// </summary>
        public int Count
        {
            get
            {
                lock (lockStates)
                {
                    return States.Count;
                }
            }
        }

        /// <summary>
        /// A node that is already present is not added again, but its Collection back-reference is
        /// still set to this collection.
        /// </summary>
        public void StatesNodeAdd(StateMachineNode state)
        {
            lock (lockStates)
            {
                if (!States.Contains(state))
                    States.Add(state);
                state.Collection = this;
            }
        }
        /// <summary>
        /// Collection is cleared even for a node that was not a member; if the removed node was the
        /// active one, ActiveItem is also cleared, under lockActiveItem nested inside lockStates.
        /// </summary>
        public void StatesNodeRemove(StateMachineNode state)
        {
            lock (lockStates)
            {
                if (States.Contains(state))
                    States.Remove(state);
                state.Collection = null;
                lock (lockActiveItem)
                {
                    if (state == ActiveItem)
                        ActiveItem = null;
                }
            }
        }

        public string StateCollectionName { get; set; }

        public List<StateMachineNode> States { get; set; } = new List<StateMachineNode>();

        public StateMachineNode MainState { get; set; } = null;
        /// <summary>
        /// Set by SwitchActive and Run, and cleared when the active node is removed or the
        /// collection is cleared.
        /// </summary>
        public StateMachineNode ActiveItem { get; set; }

        /// <summary>
        /// A non-null node that is not in States leaves everything unchanged; null clears every
        /// IsMain flag, MainState and Name. In both branches every state then gets
        /// HaveMainOnPropertyChanged.
        /// </summary>
        public void SetMain(StateMachineNode node)
        {
            lock (lockStates)
            {
                if (node != null)
                {
                    if (!States.Contains(node))
                        return;
                    // The other nodes are cleared before the new one is set, so afterwards at most
                    // one member of States has IsMain true.
                    var list = States.Where(x => x != node).ToList();
                    foreach (var i in list)
                    {
                        i.IsMain = false;
                    }
                    node.IsMain = true;
                    MainState = node;
                    foreach (var i in States)
                    {
                        i.HaveMainOnPropertyChanged();
                    }
                }
                else
                {
                    var list = States.ToList();
                    foreach (var i in list)
                    {
                        i.IsMain = false;
                    }
                    MainState = null;
                    Name = null;
                    foreach (var i in States)
                    {
                        i.HaveMainOnPropertyChanged();
                    }
                }
            }
        }

        public void StatesNodeClear()
        {
            lock (lockStates)
            {
                // Back-references are detached before the list is emptied, because after Clear the
                // nodes can no longer be reached through States.
                foreach (var node in States)
                {
                    node.Collection = null;
                }
                States.Clear();
                lock (lockActiveItem)
                {
                    ActiveItem = null;
                }
            }
        }

        public bool StatesExist(StateMachineNode state)
        {
            lock (lockStates)
            {
                return States.Where(x => x == state).Count() > 0;
            }
        }

        private readonly object lockStates = new object();
        private readonly object lockActiveItem = new object();

        /// <summary>
        /// Every state is disabled first, then only the first node with IsMain set is enabled.
        /// </summary>
        public void Start()
        {
            lock (lockStates)
            {
                foreach (var node in States)
                {
                    node.Disable = true;
                }
                var e = States.Where(x => x.IsMain).FirstOrDefault();
                if (e != null)
                {
                    e.Disable = false;
                    // The main node is triggered only when it has exactly one input and that input
                    // carries StateType; a main node with more inputs is enabled but not fired,
                    // unlike in Run.
                    if (e.Inputs.Count == 1 && e.Inputs[0] is ValueNodeInput<StateMachineNode.StateType> trigger)
                    {
                        trigger.Value = new StateMachineNode.StateType() { State = false };
                        trigger.Value = new StateMachineNode.StateType() { State = true };
                    }
                }
            }
        }
        /// <summary>
        /// Disables every state and nulls each StateType output; ActiveItem and MainState are left
        /// as they are.
        /// </summary>
        public void Stop()
        {
            lock (lockStates)
            {
                foreach (var node in States)
                {
                    node.Disable = true;
                    foreach (var output in node.Outputs)
                    {
                        if (output is ValueNodeOutput<StateMachineNode.StateType> valueOut)
                        {
                            valueOut.Value = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns before taking any lock when no main state is set. Only the first connection
        /// whose input belongs to a StateMachineNode is followed, because of the break. Exceptions
        /// thrown while switching are caught and discarded.
        /// </summary>
        public void Next(StateMachineNode node, ValueNodeOutput<StateMachineNode.StateType> output)
        {
            if (MainState == null)
                return;
            lock (lockStates)
            lock (lockActiveItem)
            {
                try
                {
                    // Iterates a snapshot, so Suspend or Active changing the connections does not
                    // disturb the loop.
                    var allNext = output.Connections.ToList();
                    foreach (var next in allNext)
                    {
                        if (next.Input is ValueNodeInput<StateMachineNode.StateType> stateNextInput)
                        {
                            var nextParent = stateNextInput.Parent;
                            if (nextParent is StateMachineNode stateNext)
                            {
                                // This thread already holds lockStates, and Monitor locks are
                                // reentrant, so this nested lock does not block.
                                lock (lockStates)
                                {
                                    // Every state except the target is suspended, including the
                                    // current ActiveItem, which SwitchActive then suspends once
                                    // more.
                                    var exceptActive = States.Where(x => x != stateNext).ToList();
                                    foreach (var item in exceptActive)
                                    {
                                        item?.Suspend();
                                    }
                                }
                                SwitchActive(stateNext);
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    
                }
               
            }
        }

        /// <summary>
        /// Takes no lock itself; Next calls it with both locks held. The previous active node is
        /// suspended before the new one is assigned and activated.
        /// </summary>
        public void SwitchActive(StateMachineNode node)
        {
            ActiveItem?.Suspend();
            ActiveItem = node;
            ActiveItem.Active();
        }

        /// <summary>
        /// Differs from Start: it uses MainState rather than searching IsMain, nulls the StateType
        /// outputs of the other states, enables every input of the main state, fires each StateType
        /// input, and sets ActiveItem without calling Active.
        /// </summary>
        public void Run()
        {
            if (MainState == null)
                return;
            lock (lockStates)
            {
                var list = States.Where(x => x != MainState).ToList();
                foreach(var node in list)
                {
                    node.Disable = true;
                    foreach(var output in node.Outputs)
                    {
                        if(output is ValueNodeOutput<StateMachineNode.StateType> valueOut)
                        {
                            valueOut.Value = null;
                        }
                    }
                }
                if (MainState != null)
                {
                    MainState.Disable = false;
                    foreach(var input in MainState.Inputs)
                    {
                        input.Disable = false;

                        if (input is ValueNodeInput<StateMachineNode.StateType> trigger)
                        {
                            trigger.Value = new StateMachineNode.StateType() { State = false };
                            trigger.Value = new StateMachineNode.StateType() { State = true };
                        }
                    }
                    // Recording the main state as active lets the next Next call suspend it
                    // through SwitchActive.
                    ActiveItem = MainState;
                }
            }
        }
    }

    /// <summary>
    /// IsExtrance and IsExit mark the pin as an entry into or an exit from its state.
    /// </summary>
    public class StateIONode : LowCodeNode, IStateInfo, IStateIONode
    {
        public static string NameDefine { get; set; } = "跃迁引脚";

        public static string FIcon { get; set; } = "\ue6dc";

        public override string Name => NameDefine;

        public BradeZo.Dispatch.LowCode.Nodes.Logic.StateMachineNode StateMachine { get; set; }


        private StateIOBinding _ioBinding = null;

        public StateIOBinding IOBinding
        {
            get => _ioBinding;
            set => _ioBinding = value;
        }

        public bool IsExtrance { get; set; } = false;

        public bool IsExit { get; set; } = false;

        public StateIONode() : base() { }

        private bool disable = false;
        public override bool Disable
        {
            get => disable;
            // The value is stored before NodeMapInfo is told, so DisableChanged reads the new
            // state; NodeMapInfo may be null and is then skipped.
            set
            {
                disable = value;
                if (NodeMapInfo != null) NodeMapInfo.DisableChanged();
                OnPropertyChanged("Disable");
            }
        }

        Action<object, object> actionSelfInput = null;
        Action<object, object> actionSelfOutput = null;

        /// <summary>
        /// Subscribes actionSelfInput to the Value of each input and actionSelfOutput to the Value
        /// of each output, iterating copies of the pin lists.
        /// </summary>
        public override void Load()
        {
            actionSelfInput = (object obj, object val) =>
            {
            };
            actionSelfOutput = (object obj, object val) =>
            {
            };
            var list = this.Inputs.ToList();
            foreach (var i in list)
            {
                Assist.Subscribe(Assist.WhenAnyValue<InputEndpoint>(i, "Value"), actionSelfInput, true);
            }
            var listOut = this.Outputs.ToList();
            foreach (var i in listOut)
            {
                Assist.Subscribe(Assist.WhenAnyValue<OutputEndpoint>(i, "Value"), actionSelfOutput, true);
            }
        }

        /// <summary>
        /// Name is overwritten with NameDefine, and pins are stored by name only. JObject.Add
        /// throws if base.Serialize already wrote one of the four added keys.
        /// </summary>
        public override JObject Serialize()
        {
            JObject ret = base.Serialize();

            ret["Name"] = NameDefine;
            var arrayInputs = new JArray();
            foreach (var input in this.Inputs)
            {
                arrayInputs.Add(input.Name);
            }
            var arrayOutputs = new JArray();
            foreach (var output in this.Outputs)
            {
                arrayOutputs.Add(output.Name);
            }
            ret.Add(new JProperty("InputsName", arrayInputs));
            ret.Add(new JProperty("OutputsName", arrayOutputs));
            ret.Add(new JProperty("IsExtrance", IsExtrance));
            ret.Add(new JProperty("IsExit", IsExit));

            return ret;
        }

        /// <summary>
        /// IsExtrance and IsExit are read with ToObject, so a token that lacks either key throws.
        /// The parent network is looked up from the Parent ID, and the ID is registered through
        /// Global.Instance.IdAdd.
        /// </summary>
        public static new StateIONode Deserialize(
             JToken node
            )
        {
            string name = node["Name"].ToString();
            long id = node["ID"].ToObject<long>();
            long parent = node["Parent"].ToObject<long>();
            Point position = node["Position"].ToObject<Point>();
            string typeName = node["TypeName"].ToString();

            var inputs = node["Inputs"] as JArray;
            var outputs = node["Outputs"] as JArray;
            StateIONode ret = new StateIONode();

            bool isExtranceToken = node["IsExtrance"].ToObject<bool>();
            bool isExitToken = node["IsExit"].ToObject<bool>();

            var network = Global.GetNetworkFromID(parent);

            ret.Parent = network;
            ret.Position = position;
            ret.ID = id;
            Global.Instance.IdAdd(id);
            ret.IsExtrance = isExtranceToken;
            ret.IsExit = isExitToken;
            return ret;
        }

        /// <summary>
        /// Creates an instance of the runtime type and keeps the source ID in CopyFromID rather
        /// than copying ID; pins are not copied here.
        /// </summary>
        public override LowCodeNode Clone()
        {
            var type = GetType();
            var ret = Activator.CreateInstance(type) as StateIONode;
            ret.Position = Position;
            ret.CopyFromID = this.ID;
            ret.IsExtrance = this.IsExtrance;
            ret.IsExit = this.IsExit;
            return ret;
        }
    }
}
