/*
 * Models a rule entity: a RuleN paired with a graph of trigger nodes that decides whether the rule
 * applies. RuleEntity.Check resets every node's IO values. It then runs each RuleTrigger's
 * CheckFunc against runtime info and writes the result to that node's "输出" output, and reads the
 * answer from the Input of the node named "输出". Value changes on an input call its node's
 * Subscribe callback, which reruns a TriggerLogic's Function. Deserialize and Clone rebuild nodes
 * from global templates matched by Name, attach those input subscriptions, and remap connections
 * by the CloneFrom and Parent references each copy carries.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Model.Rule;
using static BradeZo.Model.Rule.NetWork;
using BradeZo.Viewer.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BradeZo.Model.Interface
{
    /// <summary>
    /// Pairs one rule with the trigger graph that gates it; Enable is stored and serialized but is
    /// not read by Check.
    /// </summary>
    public class RuleEntity : IRuleEntity, DalmeTo.ISerialize, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null) PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// This initializer runs before the constructor body, so the constructor sees a collection
        /// whose own constructor has already added the "输出" node.
        /// </summary>
        public RuleTriggerCollection Triggers { get; set; } = new RuleTriggerCollection();

        public bool Enable { get; set; } = true;
        public RuleEntity()
        {
            // Count is normally already 1 because RuleTriggerCollection's constructor adds the
            // same end node, so this only adds one to an empty list; the lookup needs a template
            // named "输出" in the global TriggerLogics, or FirstOrDefault returns null and Clone
            // throws.
            if (Triggers.Count == 0) Triggers.Triggers.Add(BradeZo.Model.Rule.Global.Instance.TriggerLogics.Where(x => x.Name == "输出").FirstOrDefault().Clone());
        }
        /// <summary>
        /// Makes concurrent Check calls on one entity take turns, because Check writes shared IO
        /// values through Reset and the trigger checks.
        /// </summary>
        private readonly object lockSelf = new object();
        public RuleN Rule {   get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Returns Rule when the trigger graph passes and null when it fails; a graph holding only
        /// the "输出" node returns Rule without running any check.
        /// </summary>
        public RuleN Check(IRunTimeInfoCollection collection)
        {
            lock (lockSelf)
            {
                var item = this;
                // Clears the IO values left by a previous run so they cannot feed into this one.
                item.Triggers.Reset();
                // With only the end node present there are no conditions, so the rule always
                // applies.
                if(item.Triggers==null||(item.Triggers.Count==1&&item.Triggers.Triggers[0].Name=="输出"))
                {
                    return this.Rule;
                }
                var rslt = item.Triggers.Check(collection);
                if (rslt)
                {
                    return this.Rule;
                }
                return null;
            }
        }

        
        /// <summary>
        /// Rule must be set before this is called, because its Serialize is called with no null
        /// check.
        /// </summary>
        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("Name", this.Name));
            jobj.Add(new JProperty("Enable", this.Enable));
            jobj.Add(new JProperty("Rule", this.Rule.Serialize()));
            jobj.Add(new JProperty("Triggers", this.Triggers.Serialize()));

            return jobj;
        }

        public RuleEntity Clone()
        {
            // This entity's graph is detached while it is copied: input subscriptions are dropped
            // and IOs deleted, then both are attached again below. The copy gets its own
            // subscriptions in RuleTriggerCollection.Clone.
            this.Triggers.Triggers.Foreach((trigger) =>
            {
                foreach(var paraIn in trigger.Inputs.IOs)
                {
                    paraIn.WhenAnyValue("Value").UnSubscribe(trigger.Subscribe);
                }
                trigger.Inputs.Delete();
                trigger.Outputs.Delete();
            });
            var rslt = new RuleEntity();
            rslt.Name = this.Name;
            // Each node's Clone builds new ParaInputs and ParaOutputs from io.Clone() results and
            // records the source in CloneFrom, which the collection clone uses to remap
            // connections.
            rslt.Triggers = this.Triggers.Clone();
            rslt.Rule = this.Rule.Clone();
            this.Triggers.Triggers.Foreach((trigger) =>
            {
                foreach (var paraIn in trigger.Inputs.IOs)
                {
                    paraIn.WhenAnyValue("Value").Subscribe(trigger.Subscribe, false);
                }
            });
            // Connections are re-registered on their input IO only, and the null-conditional skips
            // a connection that has no input.
            this.Triggers.Connections.Foreach((connection) => { connection.Input?.ConnectionsAdd(connection); });
            return rslt;
        }

        /// <summary>
        /// Restores Name, Enable, Rule and Triggers from jobj, then adds this entity to obj when
        /// obj is an IList, so a caller can pass the target list as obj.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {          
            this.Name = jobj["Name"]?.ToString();                                
            var purl = jobj["Enable"]?.ToObject<bool>();
            // Enable must be present: a missing key leaves purl null and the cast throws
            // InvalidOperationException.
            this.Enable = (bool)purl;
            if (jobj["Rule"] != null)
            {
                var ruleName = (jobj["Rule"]["Name"]).ToString();
                // The rule is found by name across all rule types in RuleGlobal and cloned, so the
                // JSON only needs the name plus the values ru.Deserialize applies; an unknown name
                // leaves Rule unchanged.
                var rule = RuleGlobal.Instance.RuleTypes.SelectMany(x=>x.Rules).Where(x => x.Name == ruleName).FirstOrDefault();
                if (rule != null)
                {
                    var ru = rule.Clone();
                    ru.Deserialize(this, (JObject)jobj["Rule"]);
                    this.Rule = ru;
                }

            }
            if (jobj["Triggers"] != null)
            {                
                // Triggers.Deserialize clears the default end node and rebuilds the whole graph
                // from the JSON.
                this.Triggers.Deserialize(this, (JObject)jobj["Triggers"]);
            }
            var list = obj as IList;
            list?.Add(this);
        }
        /// <summary>
        /// Builds an entity from copies of a rule and a trigger graph; a null triggers gives a
        /// graph holding only the "输出" node, and Name and Enable keep their defaults of null and
        /// true.
        /// </summary>
        public static RuleEntity Create(RuleN rule,RuleTriggerCollection triggers)
        {
            var r= rule.Clone();
            var t= triggers == null ? new RuleTriggerCollection(): triggers.Clone();
            var rslt = new RuleEntity();
            rslt.Rule = r;
            rslt.Triggers = t == null ? new RuleTriggerCollection() :t;
            return rslt;
        }

        /// <summary>
        /// Detaches each node's input subscriptions and deletes its IO lists, the same teardown
        /// Clone does before copying, but nothing is attached again afterwards.
        /// </summary>
        public void Delete()
        {
            this.Triggers.Triggers.Foreach((trigger) =>
            {
                foreach (var paraIn in trigger.Inputs.IOs)
                {
                    paraIn.WhenAnyValue("Value").UnSubscribe(trigger.Subscribe);
                }
                trigger.Inputs.Delete();
                trigger.Outputs.Delete();
            });
        }
    }
    /// <summary>
    /// Holds the node graph: Triggers are the nodes, and each connection joins an Input IO and an
    /// Output IO whose Parent.Parent is the node that owns them.
    /// </summary>
    public class RuleTriggerCollection : IRuleTriggerCollection, DalmeTo.ISerialize
    {
        public SafeListObserverable<IRuleTriggerN> Triggers { get; set; } = new SafeListObserverable<  IRuleTriggerN>();
        public SafeListObserverable<RuleTriggerIOConnection> Connections { get; set; } = new SafeListObserverable<RuleTriggerIOConnection>();
        public  RuleTriggerCollection():base()
        {
            // Every new collection starts with a clone of the global "输出" logic node, which Check
            // and Reset find by that name as the graph's end point.
            if(Triggers.Count==0) Triggers.Add(BradeZo.Model.Rule.Global.Instance.TriggerLogics.Where(x => x.Name == "输出").FirstOrDefault().Clone());
        }

        public int Count
        {
            get
            {
               return Triggers?.Count??0;
            }
        }
        /// <summary>
        /// Produces an object with a "Triggers" array and a "Connections" array, each built from
        /// the members' own Serialize output.
        /// </summary>
        public  JObject Serialize()
        {
            var jobj = new JObject();
            JArray jarr = new JArray();
            this.Triggers.Foreach((trigger) =>
            {
                var jtrigger = trigger.Serialize();
                jarr.Add(jtrigger);
            });
            jobj.Add(new JProperty("Triggers", jarr));
            jarr = new JArray();
            this.Connections.Foreach((connection) =>
            {
                var jconnection = connection.Serialize();
                jarr.Add(jconnection);
            });
            jobj.Add(new JProperty("Connections", jarr));

            return jobj;
        }

        public  void Deserialize(object obj, JObject jobj)
        {
            // Clearing drops the constructor's default end node, so the saved Triggers array must
            // hold its own "输出" node for Check and Reset to find.
            Triggers.Clear();
            if (jobj["Triggers"] != null)
            {
                var jarr = jobj["Triggers"] as JArray;
                foreach (var item in jarr)
                {
                    var type = item["Type"].ToString();
                    // Type holds the full type name that Serialize wrote; a name that resolves to
                    // neither RuleTrigger nor TriggerLogic, or does not resolve at all, is
                    // skipped.
                    var tp = Type.GetType(type);
                    if (tp == typeof(RuleTrigger))
                    {
                        var name = item["Name"].ToString();
                        // The node is rebuilt from the RuleGlobal.RuleTriggers template with the
                        // same name, which supplies its CheckFunc and IO set; result.Deserialize
                        // then restores position, ID, parameters and per-IO data.
                        var result = RuleGlobal.Instance.RuleTriggers.Where(x => x.Name == name).FirstOrDefault().Clone();
                        result.Deserialize(this, (JObject)item);
                        this.Triggers.Add(result);
                    }
                    if(tp==typeof(TriggerLogic))
                    {
                        var name = item["Name"].ToString();
                        // Logic nodes come from the global TriggerLogics templates, which supply
                        // Function.
                        var result = BradeZo.Model.Rule.Global.Instance.TriggerLogics.Where(x => x.Name == name).FirstOrDefault().Clone();
                        result.Deserialize(this, (JObject)item);
                        this.Triggers.Add(result);
                    }
                }
            }
            // Subscriptions are attached once all nodes exist, so a later value change on any
            // input calls its node's Subscribe callback.
            this.Triggers.Foreach((trigger) =>
            {
                foreach (var paraIn in trigger.Inputs.IOs)
                {
                    paraIn.WhenAnyValue("Value").Subscribe(trigger.Subscribe, false);
                }
            });
            if (jobj["Connections"] != null)
            {
                var jarr = jobj["Connections"] as JArray;

                foreach (var item in jarr)
                {
                    var connection = new RuleTriggerIOConnection();
                    // Each connection is deserialized with this collection passed in, after the
                    // nodes above have been rebuilt.
                    connection.Deserialize(this, item as JObject);
                    this.Connections.Add(connection);
                }
            }

        }

        /// <summary>
        /// Sets every RuleTrigger's "输出" output and every IO of each logic node to false, then the
        /// end node's Input; the graph must contain a node named "输出", since end is used without a
        /// null check.
        /// </summary>
        public void Reset()
        {
            this.Triggers.Foreach((trigger) =>
            {
                if(trigger is RuleTrigger ruleTrigger)
                {
                    ruleTrigger.Outputs["输出"].SetValue(false);
                }else if(trigger is TriggerLogic triggerLogic)
                {
                    triggerLogic.Inputs.IOs.Foreach((io)=>
                    {
                        io.SetValue(false);
                    });
                    triggerLogic.Outputs.IOs.Foreach((io) =>
                    {
                        io.SetValue(false);
                    });
                }
            });
            var end = Triggers.Where(x => x.Name == "输出").FirstOrDefault();
            end.Inputs["Input"]?.SetValue(false);
        }
        /// <summary>
        /// Runs each RuleTrigger's CheckFunc with that node's own Paras and stores the bool on its
        /// "输出" output; logic nodes are not called here, so the end node's Input holds whatever
        /// those SetValue calls lead to through the subscriptions and connections.
        /// </summary>
        public bool Check(IRunTimeInfoCollection collection)
        {
            this.Triggers.Foreach((trigger) =>
            {
                if(trigger is RuleTrigger ruleTrigger)
                {
                    var result=ruleTrigger.CheckFunc(collection, ruleTrigger.Paras);
                    ruleTrigger.Outputs["输出"].SetValue(result);
                }
            });
            var end = this.Triggers.Where(x => x.Name == "输出").FirstOrDefault();
            // ValueMirror is cast to bool, so a missing end node or "Input" IO gives null and the
            // cast throws.
            return (bool)end?.Inputs["Input"]?.ValueMirror;
        }
        /// <summary>
        /// Copies the nodes first, recording each copy's source in CloneFrom, then rebuilds each
        /// connection by mapping its endpoints through CloneFrom to the matching copied IO.
        /// </summary>
        public RuleTriggerCollection Clone()
        {
            RuleTriggerCollection clone = new RuleTriggerCollection();
            // Replacing the list drops the constructor's default end node, so the copy's only end
            // node is the clone of this graph's own.
            clone.Triggers = new SafeListObserverable<IRuleTriggerN>();
            this.Triggers.Foreach((trigger) =>
            {
                var triggerClone = trigger.Clone();
                // CloneFrom is the key the connection pass below uses to find this copy.
                triggerClone.CloneFrom = trigger;
                clone.Triggers.Add(triggerClone);
                // Parent points the copy at the new collection rather than the source graph.
                triggerClone.Parent = clone;
                foreach (var paraIn in triggerClone.Inputs.IOs)
                {                    
                   paraIn.WhenAnyValue("Value").Subscribe(triggerClone.Subscribe,false);
                }
            });

            this.Connections.Foreach((connection) =>
            {
                var cloneConnection = connection.Clone();
                cloneConnection.CloneFrom = connection;
                // connection.Input.Parent.Parent is the node that owns the input IO; it is
                // remapped only when that node belongs to this graph, otherwise the copy keeps
                // whatever Input connection.Clone gave it.
                var exist = this.Triggers.Where(x => x == connection.Input.Parent.Parent).FirstOrDefault();
                if (exist != null)
                {
                    var cloneTrigger = clone.Triggers.Where(x => x.CloneFrom == exist).FirstOrDefault();
                    cloneTrigger.Inputs.Parent = cloneTrigger;
                    // Example: if input IO A was copied as A2, then A2.CloneFrom is A, so a
                    // connection into A is pointed at A2.
                    var cloneIO = cloneTrigger.Inputs.IOs.Where(x => x.CloneFrom == connection.Input).FirstOrDefault();
                    cloneConnection.Input = cloneIO;
                }

                exist = this.Triggers.Where(x => x == connection.Output.Parent.Parent).FirstOrDefault();
                if (exist != null)
                {
                    var cloneTrigger = clone.Triggers.Where(x => x.CloneFrom == exist).FirstOrDefault();
                    cloneTrigger.Outputs.Parent = cloneTrigger;
                    var cloneIO = cloneTrigger.Outputs.IOs.Where(x => x.CloneFrom == connection.Output).FirstOrDefault();
                    cloneConnection.Output = cloneIO;
                }
                // Both endpoint IOs register the copied connection, unlike RuleEntity.Clone, which
                // re-registers only the input side.
                if (cloneConnection.Input != null) cloneConnection.Input.ConnectionsAdd(cloneConnection);
                if (cloneConnection.Output != null) cloneConnection.Output.ConnectionsAdd(cloneConnection);
                clone.Connections.Add(cloneConnection);
            });
            return clone;
        }
    }
    /// <summary>
    /// Logic node whose outputs are produced by Function from its inputs, rerun through Subscribe
    /// whenever an input value changes.
    /// </summary>
    public class TriggerLogic : IRuleTriggerN, DalmeTo.ISerialize, INotifyPropertyChanged
    {
        public string Name { get; set; }
        private string showName = "";
        public string ShowName
        {
            get
            {
                // Computed from Name.Map() on first read and cached, so Name must be set by then;
                // assigning "" makes the next read compute it again.
                if (showName == "") showName = Name.Map();
                return showName;
            }
            set => showName = value;
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null) PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ParaInputs Inputs { get; set; } = new ParaInputs();
        public ParaOutputs Outputs { get; set; } = new ParaOutputs();

        public event PositionChangedEventHandler PositionChanged;
        public object View { get; set; }

        private bool isSelectted = false;
        public bool IsSelectted {
            get => isSelectted;
            set
            {
                isSelectted = value;
                OnPropertyChanged("IsSelectted");
            }
        }
        private System.Windows.Point position = new System.Windows.Point();
        public System.Windows.Point Position
        {
            get => position;
            set
            {
                position = value;
                OnPropertyChanged("Position");
                // Raises both PropertyChanged and PositionChanged with the new point.
                PositionChanged?.Invoke(this, new PositionChangedEventArgs(position));
            }
        }
        public int ID { get; set; }
        /// <summary>
        /// source must be a RuleTriggerIO whose Parent.Parent is this logic node.
        /// </summary>
        public Action<object, object> Subscribe { get; set; } = (source, value) =>
        {
            var o = source as RuleTriggerIO;
            var trigger = o.Parent.Parent as TriggerLogic;
            var collection = trigger.Parent;
            // Reruns Function over the node's full input and output sets; the changed value
            // argument and Function's return value are both unused here.
            trigger.Function(trigger.Inputs, trigger.Outputs);
        };

        public IRuleTriggerN CloneFrom { get ; set ; }
        public RuleTriggerCollection Parent { get ; set ; }

        public TriggerLogic()
        {
            // Takes a fresh ID from the global counter; Deserialize overwrites it when the JSON
            // has one.
            this.ID = BradeZo.Model.Rule.Global.GetID();
        }
        /// <summary>
        /// Copies Name, Function and the IO lists only, so position, selection and Parent are not
        /// copied and the copy keeps the new ID from its constructor.
        /// </summary>
        public IRuleTriggerN Clone()
        {
            var clone=new TriggerLogic();
            clone.Name=this.Name;
            clone.Inputs = new ParaInputs();
            clone.Outputs = new ParaOutputs();
            clone.Inputs.Parent = clone;
            clone.Outputs.Parent = clone;
            clone.Function=this.Function;
            this.Inputs.IOs.Foreach((io) =>
            {
                var ioClone = io.Clone();
                // CloneFrom links each copied IO to its source, which RuleTriggerCollection.Clone
                // uses to remap connections.
                ioClone.CloneFrom = io as RuleTriggerIO;
                clone.Inputs.Add(ioClone);
            });
            this.Outputs.IOs.Foreach((io)=>
            {
                var ioClone = io.Clone();
                ioClone.CloneFrom = io as RuleTriggerIO;
                clone.Outputs.Add(ioClone);
            });
            return clone;
        }

        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("Name", this.Name));
            jobj.Add(new JProperty("ID", this.ID));
            // Written with the invariant culture, for example "10,20" for the point (10,20), so
            // the text does not depend on the current locale.
            jobj.Add(new JProperty("Position", this.Position.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            // RuleTriggerCollection.Deserialize passes this full name to Type.GetType to choose
            // the template list.
            jobj.Add(new JProperty("Type", this.GetType().FullName));
            JArray jarr = new JArray();
            this.Inputs.IOs.Foreach((io) =>
            {
                jarr.Add(io.Serialize());
            });
            jobj.Add(new JProperty("Inputs", jarr));
            jarr = new JArray();
            this.Outputs.IOs.Foreach((io) =>
            {
                jarr.Add(io.Serialize());
            });
            jobj.Add(new JProperty("Outputs", jarr));

            return jobj;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            if (jobj["Position"] != null)
                this.Position = jobj["Position"].ToObject<System.Windows.Point>();
            if (jobj["ID"] != null)
                this.ID = jobj["ID"].ToObject<int>();
            // The ID is passed to Global.RecordID whether it came from the JSON or from the
            // constructor.
            BradeZo.Model.Rule.Global.RecordID(this.ID);

            if (jobj["Inputs"] != null)
            {
                var jarr = jobj["Inputs"] as JArray;
                foreach (var item in jarr)
                {
                    var ioName = item["Name"].ToObject<string>();
                    var ioType = item["Type"].ToObject<string>();
                    // IOs are matched by name against this node's existing template IOs; a JSON IO
                    // with no match, or any error in io.Deserialize, is swallowed by the empty
                    // catch, leaving that template IO as it was.
                    var io = this.Inputs.IOs.Where(x => x.Name == ioName).FirstOrDefault();
                    try
                    {
                        io.Deserialize(this, item as JObject);
                    }
                    catch
                    {

                    }
                }
            }
            if (jobj["Outputs"] != null)
            {
                var jarr = jobj["Outputs"] as JArray;
                foreach (var item in jarr)
                {
                    var ioName = item["Name"].ToObject<string>();
                    var ioType = item["Type"].ToObject<string>();
                    var io = this.Outputs.IOs.Where(x => x.Name == ioName).FirstOrDefault();
                    try
                    {
                        io.Deserialize(this, item as JObject);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Receives this node's inputs and outputs; Clone copies it from the template.
        /// </summary>
        public Func<ParaInputs, ParaOutputs, Object> Function { get; set; }
    }
    /// <summary>
    /// Condition node: CheckFunc evaluates runtime info with Paras, and RuleTriggerCollection.Check
    /// writes the result to the bool output named "输出".
    /// </summary>
    public class RuleTrigger : IRuleTrigger, IRuleTriggerN, DalmeTo.ISerialize, INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ParaInputs Inputs { get; set; } = new ParaInputs();
        public ParaOutputs Outputs { get; set; } = new ParaOutputs();
        private string showName = "";
        public string ShowName
        {
            get
            {
                if (showName == "") showName = Name.Map();
                return showName;
            }
            set => showName = value;
        }

        public RuleN Relation { get; set; }
        public RuleParaCollection Paras { get; set; } = new RuleParaCollection();
        public Func<IRunTimeInfoCollection, RuleParaCollection, bool> CheckFunc {  get; set; }
        public JObject Serialize()
        {
            JObject jobj = new JObject();
            jobj.Add(new JProperty("Name", this.Name));
            jobj.Add(new JProperty("ID",this.ID));
            jobj.Add(new JProperty("Position", this.Position.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            jobj.Add(new JProperty("Type", this.GetType().FullName));
            JArray jarr = new JArray();
            this.Inputs.IOs.Foreach((io) =>
            {
                jarr.Add(io.Serialize());
            });
            jobj.Add(new JProperty("Inputs", jarr));
            jarr = new JArray();
            this.Outputs.IOs.Foreach((io) =>
            {
                jarr.Add(io.Serialize());
            });
            jobj.Add(new JProperty("Outputs", jarr));
            // Unlike logic nodes, condition nodes also save their Paras.
            jobj.Add(new JProperty("Paras", this.Paras.Serialize()));

            return jobj;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            if(jobj["Position"]!=null)
                this.Position = jobj["Position"].ToObject<System.Windows.Point>();
            if(jobj["ID"] != null)
                this.ID = jobj["ID"].ToObject<int>();
            BradeZo.Model.Rule.Global.RecordID(this.ID);
            var jparas = jobj["Paras"];
            // Paras is read with no null check and cast to JObject before being handed to
            // Paras.Deserialize.
            this.Paras.Deserialize(null, (JObject)jparas);
            if (jobj["Inputs"] != null)
            {
                var jarr = jobj["Inputs"] as JArray;
                foreach (var item in jarr)
                {
                    var ioName = item["Name"].ToObject<string>();
                    var ioType = item["Type"].ToObject<string>();
                    var io = this.Inputs.IOs.Where(x=>x.Name==ioName).FirstOrDefault();
                    try
                    {
                        io.Deserialize(this, item as JObject);
                    }catch
                    {

                    }
                }
            }
            if (jobj["Outputs"] != null)
            {
                var jarr = jobj["Outputs"] as JArray;
                foreach (var item in jarr)
                {
                    var ioName = item["Name"].ToObject<string>();
                    var ioType = item["Type"].ToObject<string>();
                    var io = this.Outputs.IOs.Where(x => x.Name == ioName).FirstOrDefault();
                    try
                    {
                        io.Deserialize(this, item as JObject);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Copies Name, Description, Paras and CheckFunc, then rebuilds the IOs from this node's
        /// lists; the constructor's "输出" output is discarded with the replaced ParaOutputs, so the
        /// copy has only the copied outputs.
        /// </summary>
        public IRuleTriggerN Clone()
        {
            var clone=new RuleTrigger();
            clone.Name=this.Name;
            clone.Description=this.Description;
            clone.Paras = this.Paras.Clone(null);
            clone.CheckFunc=this.CheckFunc;
            clone.Inputs=new ParaInputs();
            clone.Outputs=new ParaOutputs();
            clone.Inputs.Parent = clone;
            clone.Outputs.Parent= clone;
            this.Inputs.IOs.Foreach((io) =>
            {
                var ioClone = io.Clone();
                ioClone.CloneFrom = io as RuleTriggerIO;
                clone.Inputs.Add(ioClone);
            });
            this.Outputs.IOs.Foreach((io) =>
            {
                var ioClone = io.Clone();
                ioClone.CloneFrom = io as RuleTriggerIO;
                clone.Outputs.Add(ioClone);
            });
            return clone;
        }

        public Action<object, object> Subscribe { get; set; } = (source, value) =>
        {
            var o = source as RuleTriggerIO;
            var trigger = o.Parent.Parent as RuleTrigger;
            var collection = trigger.Parent;
        };

        /// <summary>
        /// Every condition node gets a fresh ID and a bool output named "输出", which Check and Reset
        /// reach by that name.
        /// </summary>
        public RuleTrigger()
        {
            this.ID = BradeZo.Model.Rule.Global.GetID();
            Outputs.AddO<bool>("输出", "");
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null) PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PositionChangedEventHandler PositionChanged;
        public object View { get; set; }
        public RuleTriggerCollection Parent { get ; set ; }
        public IRuleTriggerN CloneFrom { get ; set ; }

        private bool isSelectted = false;
        public bool IsSelectted
        {
            get => isSelectted;
            set
            {
                isSelectted = value;
                OnPropertyChanged("IsSelectted");
            }
        }
        private System.Windows.Point position = new System.Windows.Point();
        public System.Windows.Point Position
        {
            get => position;
            set
            {
                position = value;
                OnPropertyChanged("Position");
                PositionChanged?.Invoke(this, new PositionChangedEventArgs(position));
            }
        }
        public int ID { get; set; }

    }
}
