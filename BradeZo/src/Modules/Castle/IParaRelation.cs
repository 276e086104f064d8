/*
 * Binds a parameter definition to an action unit definition, either as a constant or as an
 * expression. DoExpression computes the value from a unit collection and a parameter collection.
 * ExpressionFault flags an expression that failed.
 */
using BradeZo.Viewer.View;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace BradeZo.Modules.Castle
{
    /// <summary>
    /// 参数的关联
    /// </summary>
    public interface IParaRelation : ISerialize, INotifyPropertyChanged
    {
        IParaDefine GenerateBy { get; set; }
        ParaTypeEnum ParaType { get; set; }
        IActionUnitDefine DefineParent { get; set; }
        bool ExpressionFault { get; set; }
        string RelationExpression { get; set; }
        Task GenerateExpression();
        Func<UnitCollection, ParaCollection, object> DoExpression { get; set; }
    }
}
