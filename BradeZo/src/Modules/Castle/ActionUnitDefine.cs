/*
 * Defines one step of a workflow design as a tree node. Each step holds parameter relations and an
 * ordered list of child steps, and siblings are chained through Prev and Next. Serialize writes
 * the subtree as JSON. Deserialize rebuilds it, looking up each function by name in
 * Global.Instance.FunctionDefines and relinking siblings. Generate walks the same tree to build a
 * runtime ActionUnit tree for one workflow. InsertChild, RemoveChild and Clear raise their events
 * only after the list has changed.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Modules.Castle;
using BradeZo.Viewer.View;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Castle
{
    public class ActionUnitDefine : IActionUnitDefine, IContainer, INotifyPropertyChanged, ISerialize
    {
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// These are plain auto-properties, so unlike Fault, EntityRunning and EntityResultString,
        /// setting them raises no PropertyChanged.
        /// </summary>
        public bool Enable { get; set; } = true;
        public bool Collapsed { get; set; } = false;
        private bool fault = false;

        public event PropertyChangedEventHandler PropertyChanged;
        public event UnitDeinesAddEventHandler UnitDeinesAdd;
        public event UnitDeinesRemovedEventHandler UnitDeinesRemoved;
        public event UnitDeinesClearEventHandler UnitDeinesClear;

        private bool entityRunning = false;
        public bool EntityRunning
        {
            get
            {
                return entityRunning;
            }
            set
            {
                entityRunning = value;
                OnPropertyChanged("EntityRunning");
            }
        }

        private string entityResultString = "";
        public string EntityResultString
        {
            get
            {
                return entityResultString;
            }
            set
            {
                entityResultString = value;
                OnPropertyChanged("EntityResultString");
            }
        }

        public IWorkFlowDefine Parent { get; set; }
        public IContainer DirectParent { get; set; }
        public IFunctionDefine GenerateBy { get; set; }
        /// <summary>
        /// Null while GenerateBy is null.
        /// </summary>
        public IClassify Classify => GenerateBy?.Classify;
        public IActionUnitDefine Prev { get; set; }

        public IActionUnitDefine Next { get; set; }
        public SafeList<IParaRelation> ParaRelations { get; set; } = new SafeList<IParaRelation>();
        public SafeList<IActionUnitDefine> UnitDefines { get; set; } = new SafeList<IActionUnitDefine>();

        public int ID { get; set; }

        /// <summary>
        /// ID 7 gives "b7".
        /// </summary>
        public string IDString => "b" + ID.ToString();

        public string Comments { get; set; }

        public bool Fault
        {
            get
            {
                return fault;
            }
            set
            {
                fault = value;
                OnPropertyChanged("Fault");
            }
        }

        /// <summary>
        /// WorkFlowHelper.InsertChildStatic does the insertion, and the add event then carries the
        /// child and the requested index; returns true in every case.
        /// </summary>
        public bool InsertChild(int idx, IActionUnitDefine child)
        {
            WorkFlowHelper.InsertChildStatic(this, idx, child);
            UnitDeinesAdd?.Invoke(this, new UnitDeinesAddEventArgs(child, idx));
            return true;
        }

        public bool RemoveChild(IActionUnitDefine child)
        {
            WorkFlowHelper.RemoveChildStatic(this, child);
            UnitDeinesRemoved?.Invoke(this, new UnitDeinesRemovedEventArgs(child));
            return true;
        }

        /// <summary>
        /// Empties UnitDefines directly rather than through WorkFlowHelper and raises one clear
        /// event, not one removed event per child; the cleared children keep their own Prev, Next
        /// and DirectParent.
        /// </summary>
        public bool Clear()
        {
            UnitDefines.Clear();
            UnitDeinesClear?.Invoke(this, new UnitDeinesClearEventArgs());
            return true;
        }

        public override string ToString()
        {
            return $"FuncName: {GenerateBy?.Name}, ID: {ID}";
        }

        /// <summary>
        /// Parent, DirectParent, Prev and Next are not written, because Deserialize rebuilds them
        /// from nesting and array order; the function is stored only by name.
        /// </summary>
        public JObject Serialize()
        {
            JObject res = new JObject();
            res.Add(new JProperty("FuncName", GenerateBy?.Name));
            res.Add(new JProperty("ID", ID));
            res.Add(new JProperty("Enable", Enable));
            res.Add(new JProperty("Comments", Comments));
            res.Add(new JProperty("Collapsed", Collapsed));
            {
                JArray jarray = new JArray();
                foreach (var paraRelation in ParaRelations)
                {
                    var jparaRelation = paraRelation.Serialize();
                    jarray.Add(jparaRelation);
                }
                res.Add(new JProperty("ParaRelations", jarray));
            }

            {
                JArray jarray = new JArray();
                foreach (var childUnit in UnitDefines)
                {
                    var actionUnit = childUnit.Serialize();
                    jarray.Add(actionUnit);
                }
                res.Add(new JProperty("UnitDefines", jarray));
            }
            return res;
        }

        public void Deserialize(object obj, JObject jobj)
        {
            // An obj that is not a workflow leaves Parent unchanged. Comments and Collapsed may be
            // missing from the JSON, and Collapsed then defaults to false.
            if (obj is IWorkFlowDefine _parent)
                Parent = _parent;
            ID = jobj["ID"].ToObject<int>();
            Enable = jobj["Enable"].ToObject<bool>();
            Comments = jobj["Comments"]?.ToString();
            Collapsed = jobj["Collapsed"]?.ToObject<bool>() ?? false;
            var funcName = jobj["FuncName"]?.ToString();
            // The first function with a matching name wins; with no match GenerateBy keeps its
            // previous value.
            var funcDefine = Global.Instance.FunctionDefines.Where(x => x.Name == funcName).FirstOrDefault();
            if (funcDefine != null)
                GenerateBy = funcDefine;

            var prArray = jobj["ParaRelations"].ToArray();
            foreach (var item in prArray)
            {
                var jobjTmp = item as JObject;
                var pr = new ParaRelation();
                pr.DefineParent = this;
                // Links each relation to the function's parameter definition with the same
                // DefineName before its own Deserialize runs; this stays null when the function
                // was not found.
                pr.GenerateBy = funcDefine?.ParasDefine.Where(x => x.Name == jobjTmp["DefineName"].ToString()).FirstOrDefault();
                pr.Deserialize(this, jobjTmp);
                ParaRelations.Add(pr);
            }

            var jarr = jobj["UnitDefines"].ToArray();
            foreach (var item in jarr)
            {
                var jobjTmp = item as JObject;
                var childUnit = new ActionUnitDefine();
                // The child gets this step's workflow as Parent, not this step; DirectParent
                // records the containing step.
                childUnit.Deserialize(Parent, jobjTmp);
                childUnit.DirectParent = this;
                this.UnitDefines.Add(childUnit);
            }
            // Children A, B, C give A.Next = B, B.Prev = A, B.Next = C, C.Prev = B; the first
            // child's Prev and the last child's Next are not set.
            if (this.UnitDefines.Count >= 2)
            {
                for (int i = 1; i < UnitDefines.Count; i++)
                {
                    var prev = UnitDefines[i - 1];
                    var current = UnitDefines[i];
                    prev.Next = current;
                    current.Prev = prev;
                }
            }

            // Keeps the next free ID above every loaded ID: ID 12 with GlobalId 10 sets it to 13.
            // Children run this before their parent, so the root's call covers the whole subtree.
            if (Parent.GlobalId <= ID)
                Parent.GlobalId = ID + 1;
        }

        /// <summary>
        /// Builds an idle, synchronous runtime unit linked to this definition, with one Para per
        /// parameter relation and one child per child definition, generated recursively against the
        /// same workflow.
        /// </summary>
        public IActionUnit Generate(IWorkFlow workFlow)
        {
            var actionUnit = new ActionUnit();
            actionUnit.Parent = workFlow;
            actionUnit.GenerateBy = this;
            actionUnit.Running = false;
            actionUnit.Finished = false;
            actionUnit.AsyncMode = false;

            foreach (var paraRelation in ParaRelations)
            {
                var para = new Para();
                para.GenerateBy = paraRelation;
                actionUnit.Paras.Add(para);
            }

            foreach (var unitDifine in UnitDefines)
            {
                var unit = unitDifine.Generate(workFlow);
                unit.GenerateBy = unitDifine;
                actionUnit.Units.Add(unit);
            }

            // Chains the runtime siblings the same way as Deserialize does, so they keep the
            // definition order.
            if (actionUnit.Units.Count >= 2)
            {
                for (int i = 1; i < actionUnit.Units.Count; i++)
                {
                    var prev = actionUnit.Units[i - 1];
                    var current = actionUnit.Units[i];
                    prev.Next = current;
                    current.Prev = prev;
                }
            }
            return actionUnit;
        }
    }
}
