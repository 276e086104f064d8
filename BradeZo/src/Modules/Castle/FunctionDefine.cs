/*
 * Describes one kind of callable function: its classify, its async delegate, its parameter
 * definitions and its icon. Generate turns this description into a new unit definition inside a
 * workflow, taking the id from the workflow and attaching one ParaRelation per parameter
 * definition.
 */
using Newtonsoft.Json.Linq;
using static BradeZo.Model.Global;
using BradeZo.Viewer.View;
using System;
using System.Threading.Tasks;

namespace BradeZo.Modules.Castle
{
    public class FunctionDefine : IFunctionDefine, IInfo
    {
        public IClassify Classify { get; set; }
        public string Name { get; set; }
        public Func<IActionUnit, Task<IResult>> Func { get; set; }
        public Func<IActionUnitDefine, bool> Check { get; set; }

        public SafeList<IParaDefine> ParasDefine { get; set; } = new SafeList<IParaDefine>();

        public IResultDefine ResultDefine { get; set; }
        public string Icon { get; set; } = "";
        public string IconColor { get; set; } = "#FFFFFF";

        public bool IsAsync { get; set; } = false;

        public override string ToString()
        {
            return $"FunctionDefine: {Name}, Classify: {Classify.Name}";
        }

        public IActionUnitDefine Generate(IWorkFlowDefine workflow)
        {
            var unitDefine = new ActionUnitDefine();
            unitDefine.GenerateBy = this;
            unitDefine.Parent = workflow;
            // Ids come from the workflow's counter, so units of one workflow get 0, 1, 2 in
            // creation order.
            unitDefine.ID = workflow.GenerateId();
            foreach (var item in ParasDefine)
            {
                // Each new relation starts as a Constant with an empty expression.
                var relation = new ParaRelation();
                relation.DefineParent = unitDefine;
                relation.GenerateBy = item;
                unitDefine.ParaRelations.Add(relation);
            }
            return unitDefine;
        }
    }
}
