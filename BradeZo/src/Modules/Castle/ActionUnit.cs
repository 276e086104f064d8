/*
 * Runtime steps of a workflow: each ActionUnit runs its define's function delegate, passing itself
 * in, and may then run its nested Units in order. Functions read parameters by name through
 * GetParaValue, which returns constant text or calls a compiled expression with the parent flow's
 * Blocks and ParaCs. Those two lookups are UnitCollection, keyed by unit IDString, and
 * ParaCollection, keyed by parameter name.
 */
using static BradeZo.Model.Global;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BradeZo.Modules.Castle
{
    public class ActionUnit : IActionUnit, IDisposable
    {
        public IActionUnitDefine GenerateBy { get; set; }
        public IWorkFlow Parent { get; set; }
        public SafeList<IPara> Paras { get; set; } = new SafeList<IPara>();
        public SafeList<IActionUnit> Units { get; set; } = new SafeList<IActionUnit>();
        public int ID => GenerateBy.ID;
        public bool Running { get; set; }
        public bool Finished { get; set; }
        public bool AsyncMode { get; set; }
        public IActionUnit Prev { get; set; }
        public IActionUnit Next { get; set; }
        public Exception Exception { get; set; }
        public IResult Result { get; set; }
        /// <summary>
        /// Always returns null; the outcome is kept in Result, where UnitCollection exposes it to
        /// expressions. Nothing runs when the define is marked Fault.
        /// </summary>
        public async Task<IResult> Run()
        {
            if (GenerateBy.Fault)
                return null;
            if (GenerateBy?.GenerateBy != null)
            {
                // Display state on the define is only touched for units of the flow the define
                // holds as WorkingFlow.
                if (Parent.GenerateBy.WorkingFlow == Parent)                
                    GenerateBy.EntityRunning = true;
                Result = await GenerateBy.GenerateBy.Func.Invoke(this);

                // Exception holds the state of the function's last GetParaValue call, so a failed
                // parameter read stores the error message instead of the result.
                if (Parent.GenerateBy.WorkingFlow == Parent && Exception == null)
                    GenerateBy.EntityResultString = Result?.Value?.ToString();
                else
                    GenerateBy.EntityResultString = Exception?.Message;

                // Under "流程" or "循环" the children run once, in order, only when Value is boolean
                // true; other functions run their children only when IsAsync.
                if (GenerateBy.GenerateBy.Classify.Name == "流程" || GenerateBy.GenerateBy.Classify.Name == "循环")
                {
                    if (Result?.Value is true)
                    {
                        foreach (var unit in Units)
                        {
                            await unit.Run();
                        }
                    }
                }
                else
                {
                    if (GenerateBy.GenerateBy.IsAsync)
                    {
                        foreach (var unit in Units)
                        {
                            await unit.Run();
                        }
                    }
                }
            }
            return null;
        }

        public object this[string paraName]
        {
            get
            {
                return GetParaValue(paraName);
            }
        }

        /// <summary>
        /// Resets Exception on every call. A Constant parameter returns its RelationExpression text
        /// unchanged. An Expression with text calls the compiled delegate, and gives null while
        /// none is compiled. Any exception, including an unknown name, is stored in Exception and
        /// yields null.
        /// </summary>
        public object GetParaValue(string paraName)
        {
            object res = null;
            Exception = null;
            try
            {
                var para = Paras.Where(x => x.GenerateBy.GenerateBy.Name == paraName)?.FirstOrDefault();
                if (para.GenerateBy.ParaType == ParaTypeEnum.Constant)
                    return para.GenerateBy.RelationExpression;
                if (!string.IsNullOrEmpty(para.GenerateBy.RelationExpression))
                    res = para.GenerateBy.DoExpression?.Invoke(Parent.Blocks, Parent.ParaCs);
            }
            catch (Exception ex)
            {
                Exception = ex;
            }
            return res;
        }

        public void Dispose()
        {
        }
    }
    public class ParaCollection
    {
        public List<IPara> Paras { get; set; } = new List<IPara>();

        public object this[string name]
        {
            get
            {
                return Paras.Where(x => x.GenerateBy.GenerateBy.Name == name)?.FirstOrDefault()?.Value;
            }
        }
        public void Clear()
        {
            Paras.Clear();
        }
    }

    public class UnitCollection
    {
        public List<IActionUnit> Units { get; set; } = new List<IActionUnit>();
        public object this[string idString]
        {
            get
            {
                // Null when no unit has this IDString or it has produced no Result yet.
                return Units.Where(x => x.GenerateBy.IDString == idString)?.FirstOrDefault()?.Result?.Value;
            }
        }

        public void Clear()
        {
            Units.Clear();
        }
    }
}
