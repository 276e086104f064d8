/*
 * Keeps the editable definition of a workflow and produces runnable WorkFlow instances from it.
 * WorkFlowDefine holds the top-level UnitDefines and a flattened Blocks list that is rebuilt after
 * every insert, removal or load. It raises events so views can follow changes, and it saves and
 * loads itself as JSON. Generate builds a WorkFlow with one Para per relation and one ActionUnit
 * per top-level define, links neighbours and flattens every unit into the flow's Blocks.
 * WorkingFlow names the one generated flow whose progress is shown on the definitions.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using BradeZo.Model;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BradeZo.Modules.Castle
{
    public class WorkFlowDefine : IWorkFlowDefine, IContainer, INotifyPropertyChanged, ISerialize
    {
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event UnitDeinesAddEventHandler UnitDeinesAdd;
        public event UnitDeinesRemovedEventHandler UnitDeinesRemoved;
        public event UnitDeinesClearEventHandler UnitDeinesClear;

        public event ParaRelationsAddEventHandler ParaRelationsAdd;
        public event ParaRelationsRemovedEventHandler ParaRelationsRemoved;

        /// <summary>
        /// Next id to be handed out by GenerateId.
        /// </summary>
        public int GlobalId { get; set; } = 0;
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
        public bool NewCreate { get; set; } = false;
        public SafeList<IParaRelation> ParaRelations { get; set; } = new SafeList<IParaRelation>();
        public SafeList<IActionUnitDefine> UnitDefines { get; set; } = new SafeList<IActionUnitDefine>();
        public SafeList<IActionUnitDefine> Blocks { get; set; } = new SafeList<IActionUnitDefine>();

        /// <summary>
        /// Appends depth-first, each parent before its children: A holding B and C, then D, yields
        /// A, B, C, D. Callers clear Blocks first, since entries are only appended.
        /// </summary>
        public void RefreshAllUnits(IList<IActionUnitDefine> units)
        {
            foreach (var item in units)
            {
                Blocks.Add(item);
                if (item.UnitDefines?.Count > 0)
                    RefreshAllUnits(item.UnitDefines.ToList());
            }
        }

        public bool InsertParaRelation(int idx, IParaRelation child)
        {
            // Always appends at the end; idx is only passed on in the event args.
            ParaRelations.Add(child);
            ParaRelationsAdd?.Invoke(this, new ParaRelationsAddEventArgs(child, idx));
            return true;
        }
        public bool RemoveParaRelation(IParaRelation child)
        {
            ParaRelations.Remove(child);
            ParaRelationsRemoved?.Invoke(this, new ParaRelationsRemovedEventArgs(child));
            return true;
        }

        public bool InsertChild(int idx, IActionUnitDefine child)
        {
            // Blocks is rebuilt before the event fires, so handlers already see the new flattened
            // list.
            WorkFlowHelper.InsertChildStatic(this, idx, child);
            Blocks.Clear();
            RefreshAllUnits(UnitDefines);
            UnitDeinesAdd?.Invoke(this, new UnitDeinesAddEventArgs(child, idx));
            return true;
        }

        public bool RemoveChild(IActionUnitDefine child)
        {
            WorkFlowHelper.RemoveChildStatic(this, child);
            Blocks.Clear();
            RefreshAllUnits(UnitDefines);
            UnitDeinesRemoved?.Invoke(this, new UnitDeinesRemovedEventArgs(child));
            return true;
        }

        /// <summary>
        /// Empties only the unit lists; ParaRelations stay as they are.
        /// </summary>
        public bool Clear()
        {
            UnitDefines.Clear();
            Blocks.Clear();
            UnitDeinesClear?.Invoke(this, new UnitDeinesClearEventArgs());
            return true;
        }

        /// <summary>
        /// Post-increment: the first call returns 0 and leaves GlobalId at 1.
        /// </summary>
        public int GenerateId()
        {
            var id = GlobalId;
            GlobalId++;
            return id;
        }

        /// <summary>
        /// Only top-level UnitDefines are written here, each through its own Serialize.
        /// </summary>
        public JObject Serialize()
        {
            JObject res = new JObject();
            res.Add(new JProperty("Name", Name));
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

        /// <summary>
        /// Expects the keys Name, ParaRelations and UnitDefines. Loaded items are appended to the
        /// existing collections, and GlobalId is not changed here.
        /// </summary>
        public void Deserialize(object obj, JObject jobj)
        {
            this.Name = jobj["Name"].ToString();
            {
                var jarray = jobj["ParaRelations"].ToArray();
                foreach (var item in jarray)
                {
                    var jobjTmp = item as JObject;
                    var p = new ParaRelation();
                    p.Deserialize(this, jobjTmp);
                    this.ParaRelations.Add(p);
                }
            }
            {
                var jarr = jobj["UnitDefines"].ToArray();
                foreach (var item in jarr)
                {
                    var jobjTmp = item as JObject;
                    var childUnit = new ActionUnitDefine();
                    childUnit.Deserialize(this, jobjTmp);
                    childUnit.DirectParent = this;
                    this.UnitDefines.Add(childUnit);
                }
                if (this.UnitDefines.Count >= 2)
                {
                    // Chains neighbouring top-level defines in file order: with three items,
                    // first.Next is second and second.Next is third.
                    for (int i = 1; i < UnitDefines.Count; i++)
                    {                     
                        var prev = UnitDefines[i - 1];
                        var current = UnitDefines[i];
                        prev.Next = current;
                        current.Prev = prev;
                    }
                }
            }

            Blocks.Clear();
            RefreshAllUnits(UnitDefines);
        }

        public IWorkFlow Generate()
        {
            WorkFlow workFlow = new WorkFlow();
            workFlow.GenerateBy = this;
            workFlow.Running = false;
            workFlow.Finished = false;
            workFlow.Enable = true;
            foreach (var paraRelation in ParaRelations)
            {
                var para = new Para();
                para.GenerateBy = paraRelation;
                // A Constant gets its text, and an Expression is evaluated now. Units are
                // generated only afterwards, so blocks lookups give null here, while paras lookups
                // see the parameters added earlier in this loop. Any exception leaves Value null.
                try { para.Value = paraRelation.ParaType == ParaTypeEnum.Constant ? paraRelation.RelationExpression : paraRelation.DoExpression?.Invoke(workFlow.Blocks, workFlow.ParaCs); } catch (Exception) { }
                workFlow.Paras.Add(para);
                workFlow.ParaCs.Paras.Add(para);
            }


            foreach (var unitDifine in UnitDefines)
            {
                // Parent and GenerateBy are assigned again after Generate returns.
                var unit = unitDifine.Generate(workFlow);
                unit.Parent = workFlow;
                unit.GenerateBy = unitDifine;
                workFlow.Units.Add(unit);
            }
            if (workFlow.Units.Count >= 2)
            {
                for (int i = 1; i < workFlow.Units.Count; i++)
                {
                    var prev = workFlow.Units[i - 1];
                    var current = workFlow.Units[i];
                    prev.Next = current;
                    current.Prev = prev;
                }
            }
            workFlow.Blocks.Clear();
            // Lets expressions find every unit, nested ones included, by IDString.
            workFlow.RefreshAllUnits(workFlow.Units);
            return workFlow;
        }

        private IWorkFlow WorkingFlowPrev { get; set; }
        private IWorkFlow workingFlow = null;
        public IWorkFlow WorkingFlow {
            get
            {
                return workingFlow;
            }
            set
            {
                // Switching flows clears the running flag and result text on the top-level
                // defines; ActionUnit.Run writes them again only for units of the new WorkingFlow.
                foreach (var item in UnitDefines)
                {
                    item.EntityRunning = false;
                    item.EntityResultString = "";
                }
                WorkingFlowPrev = workingFlow;
                workingFlow = value;
            }
        }
    }
    public class WorkFlow : IWorkFlow, IDisposable
    {
        public IWorkFlowDefine GenerateBy { get; set; }

        public bool Running { get; set; }
        public bool Enable { get; set; }
        public bool Finished { get; set; }

        public SafeList<IPara> Paras { get; set; } = new SafeList<IPara>();
        public SafeList<IActionUnit> Units { get; set; } = new SafeList<IActionUnit>();
        public UnitCollection Blocks { get; } = new UnitCollection();
        public ParaCollection ParaCs { get; } = new ParaCollection();

        public void RefreshAllUnits(IList<IActionUnit> units)
        {
            foreach (var item in units)
            {
                Blocks.Units.Add(item);
                if (item.Units?.Count > 0)
                    RefreshAllUnits(item.Units.ToList());
            }
        }

        /// <summary>
        /// Runs the top-level units one at a time, awaiting each; nested units run from their
        /// parent unit's Run. Always returns null.
        /// </summary>
        public async Task<IResult> Run(SafeList<IPara> paras)
        {
            foreach (var unit in Units)
            {
                await unit.Run();
            }
            return null;
        }

        public void Dispose()
        {
        }
    }
}
